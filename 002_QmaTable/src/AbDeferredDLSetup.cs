/*
 * Registers asset bundle names, reads each one through AbJobRead and then loads all its assets.
 * Any names whose read failed are handed to the AssetDownloadSilent scene for download. Dispose
 * unloads every registered name, failed ones included, and clears the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 遅延アセットセットアップ処理
/// </summary>
public class AbDeferredDLSetup : System.IDisposable
{
	private List<string> m_AbList = new List<string>();

	public void Dispose()
	{
		for (int i = 0; i < this.m_AbList.Count; i++) {
			AssetBundleManager.Unload(this.m_AbList[i], false);
		}

		this.m_AbList.Clear();
	}
    
	/// <summary>
	/// 引数に指定されたアセットの登録を行い、アセットセットアップを行います
	/// </summary>
	/// <param name="name">AssetBundleの名前</param>
	public IEnumerator CoRead(string name)
	{
		this.m_AbList.Add(name);
		// The list accumulates across calls, so a second CoRead reads the earlier names again
		// before the new ones.
		yield return CoRead();
	}

	/// <summary>
	/// 引数に指定されたアセット一覧を登録し、アセットセットアップを行います
	/// </summary>
	/// <param name="names">AssetBundle名のリスト</param>
	public IEnumerator CoRead(string[] names)
	{
		for (int i = 0; i < names.Length; i++) {
			this.m_AbList.Add(names[i]);
		}
		yield return CoRead();
	}

    /// <summary>
    /// 登録したアセットの読み込みを行います。
    /// </summary>
    private IEnumerator CoRead()
    {
		List<string> m_NoReadList = new List<string> ();
        for (int loop = 0; loop < this.m_AbList.Count; loop++) {
			AbConfig.ABInfo info = AbSetup.FindAbInfo (this.m_AbList [loop]);
			if (info.name == null) {
				// An entry with no name, as in a default ABInfo, ends the whole coroutine: later
				// names are skipped and the download scene is never opened.
				yield break;
			}

			AbJobRead cmd = new AbJobRead (info);
			yield return cmd.CoExecute ();
			if (cmd.isError == true) {
				m_NoReadList.Add (this.m_AbList [loop]);
			} else {
				var bbehaviour = AssetBundleManager.Get (info.name);
				bbehaviour.LoadAllAssets ();
			}
        }

		if ( m_NoReadList.Count != 0 ) {
			yield return SceneFlowBase.co_scene( "AssetDownloadSilent", SceneFlowBase.CoSceneOption.SceneEnd, (scene,mode)=>{
				AssetDownloadSilent downloadSilent = UnityEngine.Object.FindObjectOfType<AssetDownloadSilent>();
				downloadSilent.InitializeDefrredDownloadMode( m_NoReadList.ToArray() );
			});
		}
    }
}
