/*
 * Copies the sorting layer and sorting order of the nearest Canvas on this object or a parent,
 * plus an offset, onto every Renderer on this object and its children. It runs when the component
 * is reset in the editor, on enable if the flag is set, and whenever UpdateSettings is called.
 */
using UnityEngine;

/// <summary>
/// SortingOrderをCanvasのSortingOrderから自動で設定する
/// </summary>
[ExecuteInEditMode]
public class SortingOrderSettingFromParentCanvasRecursive : MonoBehaviour
{
	[SerializeField]
	private bool enableRuntimeUpdateOnEnable;
	private Renderer[] renderers;
	private Canvas canvas;

	/// <summary>
	/// インスペクタでは編集させない
	/// </summary>
	[SerializeField,HideInInspector]
	/// <summary>
	/// Rendererのローカルオーダー調整するための値
	/// </summary>
	private int orderInLayerOffset = 0;

	// Preview
	public Renderer[] TargetRenderers { get{ return this.renderers; } }
	public Canvas TargetCanvas { get{ return this.canvas; } }

	public int OrderInLayerOffset
	{
		get { return this.orderInLayerOffset; }
		set { this.orderInLayerOffset = value; }
	}

	#region Event
	void OnEnable()
	{
		if(this.enableRuntimeUpdateOnEnable){
			this.UpdateSettings();
		}
	}

	void Reset()
	{
		UpdateSettings();
	}

	void OnDisable()
	{
	}

	void Update ()
	{
	}
	#endregion

	public void UpdateSettings()
	{
		#region 取得

		// Renderers are cached even when no Canvas is found, so TargetRenderers still reports
		// them.
		this.renderers = this.GetComponentsInChildren<Renderer>();
		// 親から辿ってCanvasがあったらそのsortingOrderを利用する
		this.canvas = this.GetComponentInParent<Canvas>();

		if(null == this.canvas){
			return;
		}

		#endregion

		for(int i=0; i<renderers.Length; ++i){
			// Example: a canvas order of 10 with an offset of 2 gives every renderer order 12.
			renderers[i].sortingOrder = this.canvas.sortingOrder + orderInLayerOffset;
			renderers[i].sortingLayerName = canvas.sortingLayerName;
		}
	}
}
