/*
 * Registers asset bundle names, reads each one through AbJobRead and then loads all its assets;
 * Dispose unloads every registered name and clears the list. Names accumulate across CoRead calls,
 * so each call rereads all earlier names too.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 遅延アセットセットアップ処理
/// </summary>
public class AbDeferredSetup : System.IDisposable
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
        for (int loop = 0; loop < this.m_AbList.Count; loop++) {
			AbConfig.ABInfo info = AbSetup.FindAbInfo (this.m_AbList [loop]);
			if (info.name == null) {
				// An entry with no name, as in a default ABInfo, stops the loop and skips every
				// later name.
				yield break;
			}

			AbJobRead cmd = new AbJobRead (info);
			yield return cmd.CoExecute ();

			var bbehaviour = AssetBundleManager.Get (info.name);
			bbehaviour.LoadAllAssets ();
        }
    }
}
