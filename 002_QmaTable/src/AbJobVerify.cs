/*
 * Checks one saved package file against its list entry as a thread job. AbJobVerify asks its
 * VerifyJobParam for the path. It fails when the file is absent or its length differs from the
 * listed size. When the param's bFull is set, it also reads the file and compares its hash with
 * the listed one. VerifyJobParamAssetSavePath maps a package name to its hashed file in the save
 * folder. The finish, error and progress fields are volatile so another thread polling them sees
 * the writes.
 */
using System;
using System.IO;

/// <summary>
/// Verifies bundles in the save folder; the debug flag of the name picks the folder.
/// </summary>
class VerifyJobParamAssetSavePath : VerifyJobParam
{
    bool m_bFull;

    public VerifyJobParamAssetSavePath(bool bFull)
    {
        this.m_bFull = bFull;
    }

    public override bool bFull { get { return this.m_bFull; } }

    public override string MakaPath(string name)
    {
        // IsDebugAsset is given the plain name, while only the file name part of the path is
        // hashed.
        return AbUtil.GetAssetBundleSavePath(Utils.MakeHashName(name), AbUtil.IsDebugAsset(name) ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);
    }
}

/// <summary>
/// Checks one saved package against the list: its size, and with bFull also its hash.
/// </summary>
class AbJobVerify : AbThreadJobBase
{
    AbConfig.ABInfo m_Info;
    VerifyJobParam m_Param;
    volatile bool m_bFinish = false;
    volatile bool m_bError = false;
    volatile float m_fProgress = 0f;

    public AbJobVerify(AbConfig.ABInfo info, VerifyJobParam param)
    {
        this.m_Info = info;
        this.m_Param = param;
    }

    public AbConfig.ABInfo info { get { return this.m_Info; } }

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress { get { return this.m_fProgress; } }

    override public void Execute()
    {
        try
        {
            string path = this.m_Param.MakaPath(this.m_Info.name);
            FileInfo file = new FileInfo(path);
            // A missing file, or one of any other length, fails without being read. A size match
            // with bFull false counts as a pass.
            if (!file.Exists || file.Length != this.m_Info.size)
            {
                this.m_bError = true;
            }
            else if (this.m_Param.bFull)
            {
                byte[] hash;
                using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    hash = Utils.GetStreamHash(stream);
                }
                this.m_bError = !Utils.CompareBytes(ref hash, ref this.m_Info.hash);
            }
        }
        catch (Exception)
        {
            // Any exception marks the job failed instead of escaping the job, for example a file
            // removed between the check and the open.
            this.m_bError = true;
        }
        // Progress and finish are written after the error flag, so a reader that sees isFinish
        // also sees the final isError.
        this.m_fProgress = 1f;
        this.m_bFinish = true;
    }
}
