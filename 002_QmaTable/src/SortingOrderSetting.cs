/*
 * Pushes an inspector-set sorting order and layer onto the Renderer on the same object, and
 * re-applies them whenever the serialized values change, also in edit mode. The prev fields record
 * the last applied values, so Update writes to the renderer only after a change.
 */
using UnityEngine;

[
	RequireComponent( typeof( Renderer ) ),
	ExecuteInEditMode,
	DisallowMultipleComponent
]
/// <summary>
/// 描画順の設定.
/// <para>CanvasのRenderModeがScreenSpaceOverlayかScreenSpaceCameraの場合は、この設定を使用する必要はない。</para>
/// <para>WorldSpaceの場合に必要になる</para>
/// </summary>
public class SortingOrderSetting : MonoBehaviour
{
	[SerializeField]
	private int sortingOrder;
	[SerializeField]
	private string sortingLayer = "Default";
	private int prevSortingOrder;
	private string prevSortingLayer = "Default";
	private Renderer renderer;

	public int SortingOrder
	{
		set
		{
			// Writes the renderer, the serialized field and the prev value together, so Update
			// sees no difference afterwards. This needs the renderer cached by OnEnable first.
			this.renderer.sortingOrder = this.sortingOrder = this.prevSortingOrder = value;
		}

		get
		{
			return this.renderer.sortingOrder;
		}
	}

	public string SortingLayer
	{
		set
		{
			this.renderer.sortingLayerName = this.sortingLayer = this.prevSortingLayer = value;
		}

		get
		{
			return this.renderer.sortingLayerName;
		}
	}

	void OnEnable()
	{
		this.renderer = this.GetComponent<Renderer>();
		this.SortingOrder = this.sortingOrder;
		this.SortingLayer = this.sortingLayer;
	}

	void OnDisable()
	{
		this.renderer.sortingOrder = 0;
		this.renderer.sortingLayerName = "Default";
	}

	// Update is called once per frame
	void Update ()
	{
		if( this.sortingOrder != this.prevSortingOrder ){
			this.SortingOrder = this.sortingOrder;
		}
		if( this.sortingLayer != this.prevSortingLayer ){
			this.SortingLayer = this.sortingLayer;
		}
	}
}
