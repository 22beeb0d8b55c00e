using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// ScrollRectが表示領域に侵入したか、退出したかを監視するインターフェース
/// </summary>
public interface IOnScrollRectIntersectNotifyHandler : IEventSystemHandler
{
	/// <summary>
	/// 表示範囲に侵入した時に呼ばれる関数
	/// </summary>
	void OnScrollRectViewportEnter();

	/// <summary>
	/// 表示範囲から退出した時に呼ばれる関数
	/// </summary>
	void OnScrollRectViewportExit();
}
