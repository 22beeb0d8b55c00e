using UnityEngine;

/// <summary>
/// Tooltip吹き出しを表示する領域を管理するコンポーネント
/// </summary>
public class TooltipDisplayArea : MonoBehaviour
{
	#region メンバ定義

	/// <summary> 対象Tr位置に合わせる</summary>
	[SerializeField]
	private bool _enableFollowTransform;

	/// <summary> オブジェクトの初期座標 </summary>
	private UnityEngine.Vector3 _orgPos3D;

	#endregion

	/// <summary>
	/// 対象Tr位置に合わせる
	/// </summary>
	public bool enableFollowTransform
	{
		get
		{
			return _enableFollowTransform;
		}
	}

	/// <summary>
	/// 初期座標の取得
	/// </summary>
	public Vector3 originalPosition3D
	{
		get
		{
			return _orgPos3D;
		}
	}

	#region Unityイベント実装

	/// <summary>
	/// 初回Tick前更新
	/// </summary>
	private void Awake()
	{
		RectTransform rtTr = this.gameObject.GetComponent<RectTransform>();
		// anchoredPosition is a Vector2 and becomes a Vector3 with z 0, captured before anything
		// moves this object.
		_orgPos3D = rtTr.anchoredPosition;
	}
	#endregion



}
