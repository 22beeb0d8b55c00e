/*
 * Runs package setup as one coroutine started from Start. At boot it fetches the list and the key
 * file from the source the mode picks, retrying through an error dialog. An append run instead
 * reuses the list already held, or falls back to AbConfig.Create. It then picks the targets,
 * verifies them on two thread slots and downloads the rest on four slots, verifying again after
 * each failed download until nothing is left. The finished list goes into static fields read by
 * FindAbInfo and the size and version queries. At boot it is also written to disk before the Boot
 * packages are read. Picking restart in an error dialog sets m_bAbort, and the coroutine stops
 * without setting end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

/// <summary>
/// Fetches the package list, verifies the saved packages, downloads what is missing or stale,
/// saves the list and, at boot, reads the Boot packages. Callers poll progress, stepMessage and end.
/// </summary>
public class AbSetup : MonoBehaviour
{
    public enum Mode
    {
        Network,
        CDN,
        StreamingAssets,
        AssetBundleOnEditor,
    }

    /// <summary>
    /// Parallel slots for downloads and for boot reads. Verification uses its own count below.
    /// </summary>
    const int NumDownloadSlot = 4;
    const int NumVerifySlot = 2;
    /// <summary>
    /// Bytes per megabyte, used for the rounded-up sizes shown to the user.
    /// </summary>
    const long MegaByte = 1024 * 1024;

    /// <summary>
    /// Statics outlive each instance: the mode set by the last factory call, and the list and
    /// version from the last finished setup.
    /// </summary>
    static Mode s_Mode = Mode.Network;
    static AbConfig s_Config = null;
    static string s_AbListVersion = string.Empty;

    bool m_bBoot;
    string[] m_DlList;
    /// <summary>
    /// Cleared after the first confirmation, so retries after a failed download do not ask again.
    /// </summary>
    bool m_bConfirm;
    bool m_bDownloadFull;
    bool m_bVerifyFull;
    float m_Progress = 0f;
    string m_StepMessage = string.Empty;
    bool m_bEnd = false;
    /// <summary>
    /// True while a dialog waits for the user, so callers polling isDispDialog can tell.
    /// </summary>
    bool m_bDispDialog = false;
    /// <summary>
    /// Set by restart in the error dialog or by a failed boot read; each wait point checks it and
    /// leaves the coroutine.
    /// </summary>
    bool m_bAbort = false;

    public float progress { get { return this.m_Progress; } }
    public string stepMessage { get { return this.m_StepMessage; } }
    public bool end { get { return this.m_bEnd; } }
    public bool isDispDialog { get { return this.m_bDispDialog; } }

    /// <summary>
    /// Also sets the static mode, so the choice affects IsMode and every other instance.
    /// </summary>
    public static AbSetup AddComponentBoot(GameObject go, Mode mode, bool bConfirm, bool bDownloadFull, bool bVerifyFull)
    {
        AbSetup setup = go.AddComponent<AbSetup>();
        s_Mode = mode;
        setup.m_bBoot = true;
        setup.m_bConfirm = bConfirm;
        setup.m_bDownloadFull = bDownloadFull;
        setup.m_bVerifyFull = bVerifyFull;
        return setup;
    }

    /// <summary>
    /// An append setup has no full-download flag: only the names in list are checked and fetched.
    /// </summary>
    public static AbSetup AddComponentAppend(GameObject go, Mode mode, string[] list, bool bConfirm, bool bVerifyFull)
    {
        AbSetup setup = go.AddComponent<AbSetup>();
        s_Mode = mode;
        setup.m_bBoot = false;
        setup.m_DlList = list;
        setup.m_bConfirm = bConfirm;
        setup.m_bVerifyFull = bVerifyFull;
        return setup;
    }

    public static bool IsMode(Mode mode)
    {
        return s_Mode == mode;
    }

    /// <summary>
    /// Linear search by name. With no list, or no match, it returns a new default ABInfo rather
    /// than null.
    /// </summary>
    public static AbConfig.ABInfo FindAbInfo(string name)
    {
        if (s_Config != null)
        {
            for (int i = 0; i < s_Config.list.Count; ++i)
            {
                if (s_Config.list[i].name == name)
                {
                    return s_Config.list[i];
                }
            }
        }
        return new AbConfig.ABInfo();
    }

    public static string GetAbListVersion()
    {
        return s_AbListVersion;
    }

    /// <summary>
    /// With s_Config cleared, append setups fall back to AbConfig.Create and
    /// NeedDownloadSizeDeferredDL returns 0.
    /// </summary>
    public static void ClearAbListVersion()
    {
        s_AbListVersion = string.Empty;
        s_Config = null;
    }

    /// <summary>
    /// Megabytes (rounded up) still to fetch for DeferredDL packages that are missing or incomplete.
    /// </summary>
    public static long NeedDownloadSizeDeferredDL()
    {
        if (s_Config == null)
        {
            return 0;
        }
        long size = 0;
        VerifyJobParam param = new VerifyJobParamAssetSavePath(false);
        for (int i = 0; i < s_Config.list.Count; ++i)
        {
            AbConfig.ABInfo info = s_Config.list[i];
            if (info.type != AbConfig.AssetBundleType.DeferredDL)
            {
                continue;
            }
            // Only the length is compared, not the hash, so a file of the listed size counts as
            // done.
            FileInfo file = new FileInfo(param.MakaPath(info.name));
            if (!file.Exists || file.Length != info.size)
            {
                size += info.size;
            }
        }
        // Ceiling division: 1 byte gives 1, exactly 1048576 gives 1, and 1048577 gives 2.
        return (size + MegaByte - 1) / MegaByte;
    }

    void Start()
    {
        StartCoroutine(CoMain());
    }

    Mode SourceMode()
    {
        // Network has no source of its own: it downloads from the CDN.
        return (s_Mode == Mode.Network) ? Mode.CDN : s_Mode;
    }

    IEnumerator CoMain()
    {
        // The source is CDN, StreamingAssets or AssetBundleOnEditor, never Network.
        Mode mode = SourceMode();
        // Folders are created before any file is written or probed.
        MakeDirectories();
        // local supplies the previous hashes that SameHash compares against.
        AbConfig local = AbConfig.Create();
        AbConfig config = null;

        if (this.m_bBoot)
        {
            while (config == null)
            {
                this.m_StepMessage = "データを確認しています";
                // CDN and StreamingAssets have their own loaders. Any other source, including
                // AssetBundleOnEditor, uses the external one.
                AbDownloadAbListBase dlList = (mode == Mode.CDN) ? new AbDownloadAbListFromCDN()
                    : (mode == Mode.StreamingAssets) ? (AbDownloadAbListBase)new AbDownloadAbListFromStreamingAssets() : new AbDownloadAbListFromExternal();
                yield return dlList.CoDownload();
                if (dlList.isError || dlList.config == null)
                {
                    // A failed or empty fetch loops until it succeeds or the user restarts.
                    yield return CoErrorDialog(dlList.statusCode, dlList.exception);
                    if (this.m_bAbort) yield break;
                    continue;
                }
                config = dlList.config;
            }
            // The key file is fetched after the list and retried the same way; only its success
            // matters here.
            while (true)
            {
                AbDownloadKeyDatBase dlKey = (mode == Mode.CDN) ? new AbDownloadKeyDatFromCDN()
                    : (mode == Mode.StreamingAssets) ? (AbDownloadKeyDatBase)new AbDownloadKeyDatFromStreamingAssets() : new AbDownloadKeyDatFromExternal();
                yield return dlKey.CoDownload();
                if (!dlKey.isError)
                {
                    break;
                }
                yield return CoErrorDialog(dlKey.statusCode, dlKey.exception);
                if (this.m_bAbort) yield break;
            }
        }
        else
        {
            // An append run prefers the list kept by an earlier setup and never fetches a new one.
            config = (s_Config != null) ? s_Config : local;
            // If neither list exists, the storage error dialog repeats, and local is rebuilt on
            // each retry.
            while (config == null)
            {
                yield return CoErrorDialog(QmaRequestStatus.Code.StorageError, null);
                if (this.m_bAbort) yield break;
                config = local = AbConfig.Create();
            }
        }

        // Targets are picked once, so every later pass re-verifies the same set.
        List<AbConfig.ABInfo> targets = CollectTargets(config);
        while (true)
        {
            List<AbConfig.ABInfo> dlList = null;
            // CoVerify deletes stale files before handing back what to fetch, so an empty list
            // means every target passed.
            yield return CoVerify(targets, local, (list) => { dlList = list; });
            if (dlList.Count == 0)
            {
                break;
            }
            if (this.m_bConfirm)
            {
                yield return CoConfirmDialog(dlList);
                this.m_bConfirm = false;
            }

            this.m_StepMessage = "データをダウンロードしています";
            this.m_Progress = 0f;
            AbDownloadDataScheduler scheduler = new AbDownloadDataScheduler(NumDownloadSlot, this, mode, dlList);
            // The displayed progress follows the scheduler each time a slot completes.
            yield return scheduler.CoExecute((slot) => { this.m_Progress = scheduler.progress; });
            if (scheduler.statusCode == QmaRequestStatus.Code.OK)
            {
                break;
            }
            // After a failure, the next pass compares against config itself. SameHash then matches
            // every target, so partial files are checked by size and not deleted for a hash
            // change.
            yield return CoErrorDialog(scheduler.statusCode, scheduler.exception);
            if (this.m_bAbort) yield break;
            // Stale files are already deleted, so what is left on disk is resumed.
            local = config;
        }

        if (this.m_bBoot)
        {
            // Only boot writes the list, from its original bytes, and only after every download
            // has succeeded.
            File.WriteAllBytes(AbUtil.GetAssetBundleSavePath(AbConfig.filename, AbUtil.AssetType.List), config.m_OriginData);
        }
        s_Config = config;
        // The version string is the list timestamp as fourteen digits, from year to seconds.
        s_AbListVersion = config.timestamp.ToString("yyyyMMddHHmmss");

        if (this.m_bBoot)
        {
            // The Boot packages are read only after s_Config holds the new list.
            yield return CoReadBoot(config);
            if (this.m_bAbort) yield break;
        }

        this.m_Progress = 1f;
        this.m_bEnd = true;
    }

    List<AbConfig.ABInfo> CollectTargets(AbConfig config)
    {
        List<AbConfig.ABInfo> targets = new List<AbConfig.ABInfo>();
        // A non-full param is enough here, since it only builds the path for the existence test.
        VerifyJobParam param = new VerifyJobParamAssetSavePath(false);
        for (int i = 0; i < config.list.Count; ++i)
        {
            AbConfig.ABInfo info = config.list[i];
            if (!this.m_bBoot)
            {
                // Entries whose names are not in m_DlList are skipped; names in m_DlList that the
                // list lacks are ignored.
                if (Array.IndexOf(this.m_DlList, info.name) >= 0)
                {
                    targets.Add(info);
                }
                continue;
            }
            // DeferredDL packages come with a full download, or to update one fetched before.
            if (info.type != AbConfig.AssetBundleType.DeferredDL || this.m_bDownloadFull || File.Exists(param.MakaPath(info.name)))
            {
                targets.Add(info);
            }
        }
        return targets;
    }

    /// <summary>
    /// Gives the packages to download. A package whose hash changed since the saved list, or whose
    /// complete file fails verification, is deleted first so it is not resumed.
    /// </summary>
    IEnumerator CoVerify(List<AbConfig.ABInfo> targets, AbConfig local, Action<List<AbConfig.ABInfo>> result)
    {
        this.m_StepMessage = "データを検証しています";
        this.m_Progress = 0f;
        VerifyJobParam param = new VerifyJobParamAssetSavePath(this.m_bVerifyFull);
        List<AbConfig.ABInfo> dlList = new List<AbConfig.ABInfo>();
        List<AbConfig.ABInfo> verifyList = new List<AbConfig.ABInfo>();
        for (int i = 0; i < targets.Count; ++i)
        {
            AbConfig.ABInfo info = targets[i];
            string path = param.MakaPath(info.name);
            // Missing files go straight to download without a check.
            if (!File.Exists(path))
            {
                dlList.Add(info);
            }
            else if (!SameHash(local, info))
            {
                // The package file and its .info companion are both removed, so nothing of the old
                // version is resumed.
                DeleteFile(path);
                dlList.Add(info);
            }
            else
            {
                // Only files that are present with an unchanged hash go through the threaded
                // check.
                verifyList.Add(info);
            }
        }

        int idx = 0;
        int cntDone = 0;
        // The job factory reads and advances idx under the lock, so two calls never take the same
        // entry.
        object mutex = new object();
        AbJobThreadScheduler scheduler = new AbJobThreadScheduler(NumVerifySlot);
        yield return scheduler.CoExecute(() =>
        {
            lock (mutex)
            {
                return (idx < verifyList.Count) ? new AbJobVerify(verifyList[idx++], param) : null;
            }
        }, (job) =>
        {
            AbJobVerify verify = job as AbJobVerify;
            if (verify.isError)
            {
                string path = param.MakaPath(verify.info.name);
                // A shorter file is kept so the download can resume it. A file at or past the
                // listed size that failed is wrong and is deleted. For example, with size 100, a
                // 60-byte file stays and a failing 100-byte file goes.
                if (new FileInfo(path).Length >= verify.info.size)
                {
                    DeleteFile(path);
                }
                dlList.Add(verify.info);
            }
            ++cntDone;
            // Progress counts only the threaded checks; for example, 3 of 4 done gives 0.75.
            this.m_Progress = (float)cntDone / verifyList.Count;
        });
        // result is called once, after the scheduler coroutine has ended.
        result(dlList);
    }

    /// <summary>
    /// Returns false when there is no previous list or the name is new, which sends the package to
    /// deletion and download.
    /// </summary>
    static bool SameHash(AbConfig local, AbConfig.ABInfo info)
    {
        if (local == null)
        {
            return false;
        }
        for (int i = 0; i < local.list.Count; ++i)
        {
            AbConfig.ABInfo old = local.list[i];
            if (old.name == info.name)
            {
                return Utils.CompareBytes(ref old.hash, ref info.hash);
            }
        }
        return false;
    }

    /// <summary>
    /// File.Delete ignores a missing file, so either file may be absent.
    /// </summary>
    static void DeleteFile(string path)
    {
        File.Delete(path);
        File.Delete(path + ".info");
    }

    /// <summary>
    /// Creates the debug folder and one folder per group under the save root. Folders that already
    /// exist are left as they are.
    /// </summary>
    static void MakeDirectories()
    {
        Directory.CreateDirectory(AbUtil.GetAssetBundleSavePath(null, AbUtil.AssetType.Debug));
        for (int i = 0; i < AbFolderGroup.group_list.Length; ++i)
        {
            Directory.CreateDirectory(Path.Combine(AbUtil.GetAssetBundleSavePathRoot(), AbFolderGroup.group_list[i]));
        }
    }

    IEnumerator CoReadBoot(AbConfig config)
    {
        this.m_StepMessage = "データを読み込んでいます";
        // Only entries for which IsBootToLoad is true are read, and packages already held by
        // AssetBundleManager are skipped.
        List<AbConfig.ABInfo> list = config.list.FindAll((info) => info.IsBootToLoad() && !AssetBundleManager.Contains(info.name));
        int idx = 0;
        bool bError = false;
        AbJobIEnumeratorScheduler scheduler = new AbJobIEnumeratorScheduler(NumDownloadSlot, this);
        // bError collects every failed read; the remaining reads are not stopped early.
        yield return scheduler.CoExecute(
            () => (idx < list.Count) ? new AbJobRead(list[idx++]) : null,
            null,
            (slot, job) => { bError |= job.isError; });
        if (bError)
        {
            // A package that verified but does not read is broken: reboot and verify everything.
            bool bClosed = false;
            this.m_bDispDialog = true;
            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetTitle(Dialog.Title.Caution);
            dialog.SetMessage(QmaRequestStatus.GetStatusMessage(QmaRequestStatus.Code.StorageError));
            dialog.AddButtonSetOK(() => { bClosed = true; });
            yield return new WaitWhile(() => !bClosed);
            // m_bAbort makes CoMain stop before it sets end, leaving the reboot request to take
            // over.
            this.m_bAbort = true;
            RootScene.RebootRequest(false, false, true);
        }
    }

    IEnumerator CoConfirmDialog(List<AbConfig.ABInfo> dlList)
    {
        long size = 0;
        for (int i = 0; i < dlList.Count; ++i)
        {
            size += dlList[i].size;
        }
        bool bOk = false;
        this.m_bDispDialog = true;
        Dialog dialog = Dialog.CreateWithoutCanvas();
        dialog.SetTitle(Master.StringAccessor.Get("DIALOG_NET_DOWNLOAD_NOTICE_TITLE"));
        // The total is rounded up, so 1.5 MB is shown as 2 MB.
        dialog.SetMessage(string.Format("{0}MBのデータをダウンロードします", (size + MegaByte - 1) / MegaByte));
        dialog.AddButtonSetOK(() => { bOk = true; });
        // Only OK is offered, so the download cannot be declined here.
        yield return new WaitWhile(() => !bOk);
        this.m_bDispDialog = false;
    }

    /// <summary>
    /// Retry returns to the caller; the other button reboots and sets m_bAbort.
    /// </summary>
    IEnumerator CoErrorDialog(QmaRequestStatus.Code code, WebException exception)
    {
        bool bClosed = false;
        this.m_bDispDialog = true;
        Dialog dialog = Dialog.CreateWithoutCanvas();
        dialog.SetTitle(Dialog.Title.ConnectionFailed);
        dialog.SetMessage(QmaRequestStatus.GetStatusMessage(code, exception));
        dialog.AddButton(Master.StringAccessor.Get("DIALOG_RETRY"), () => { bClosed = true; });
        // The second button's label depends on whether the title scene is showing.
        dialog.AddButton(Master.StringAccessor.Get(RootScene.isInTitle ? "DIALOG_RESTART" : "DIALOG_TOTITLE"), () =>
        {
            this.m_bAbort = true;
            bClosed = true;
            RootScene.RebootRequest();
        });
        yield return new WaitWhile(() => !bClosed);
        this.m_bDispDialog = false;
    }
}
