using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// インフィニティスクロールの各アイテムが画面端にいるときに呼ばれます
/// </summary>
public interface IScrollRectConveyorItem : IEventSystemHandler
{
	/// <summary>
	/// リスト先頭のアイテムを、先頭に追加する時の処理を行います
	/// </summary>
	void OnAddHead(int itemIdx);

	/// <summary>
	/// リスト末尾のアイテムを、末尾に追加する時の処理を行います
	/// </summary>
	void OnAddTail(int itemIdx);
}
