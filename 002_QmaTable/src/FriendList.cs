using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// フレンドリスト画面
/// </summary>
public class FriendList : MyPageSceneBase
{
	/// <summary>
	/// 開始処理
	/// </summary>
	/// <returns></returns>
	protected override IEnumerator Start()
	{
		// Only passes through to the base class; this screen adds no work of its own.
		yield return base.Start();

	}

    /// <summary>
    /// 更新処理
    /// </summary>
	protected override void Update()
	{
		base.Update();

	}
}
