/*
 * Loads a sprite into a UI Image asynchronously while showing a shared spinner prefab over it.
 * ImageAsyncManager.LoadSpriteAsync, also reached through the Image extension method, attaches or
 * reuses an ImageAsync component. It then runs that component's CoLoadImage coroutine on a manager
 * object that it creates on demand. When loading ends the component removes itself, which also
 * destroys its spinner. The manager drops dead entries from its list and destroys itself once the
 * list is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI.Image にのみアタッチする
/// </summary>
[RequireComponent(typeof(Image))]
public class ImageAsync : MonoBehaviour
{
	/// <summary>
	/// 共通
	/// </summary>
	static GameObject m_assetLoadImage = null;
	
	GameObject m_objLoad = null;
	Image m_image = null;
	Image image
	{
		get
		{
			if(m_image == null) { m_image = GetComponent<Image>(); }
			return m_image;
		}
	}

	IEnumerator CoLoadCommonPrefab()
	{
		// The spinner prefab is static, so it is loaded once and shared by every ImageAsync.
		if( m_assetLoadImage == null ) {
		    AbAsyncLoadRequest async = AbUtil.CreateResourceDefaultAsync<GameObject>("SceneData/Common/LOADING_s.prefab");
			yield return new WaitWhile(()=>{ return async.isDone==false; });
			m_assetLoadImage = async.GetAsset<GameObject>();
		}
	}

	public IEnumerator CoLoadImage(string path)
	{
		string assetPath = path;
		yield return CoLoadCommonPrefab();

		// スピナーの描画
		if( m_assetLoadImage != null )
		{
			if( m_objLoad != null ) { Destroy(m_objLoad); }
			m_objLoad = UnityEngine.Object.Instantiate(m_assetLoadImage);
			RectTransform rectLoad = m_objLoad.GetComponent<RectTransform>();
			rectLoad.anchoredPosition = Vector2.zero;
			rectLoad.anchorMin		  = new Vector2(0.0f, 0.0f);
			rectLoad.anchorMax		  = new Vector2(1.0f, 1.0f);
			rectLoad.pivot			  = new Vector2(0.5f, 0.5f);
			rectLoad.SetParent(this.transform, false);

			RectTransform myRect = this.gameObject.GetComponent<RectTransform>();
			if( myRect!=null )
			{
				// Uses the smaller of the image's sizeDelta width and height for both axes; for
				// example, 200 by 100 gives 100 by 100.
				float size = Mathf.Min(myRect.sizeDelta.x, myRect.sizeDelta.y);
				rectLoad.sizeDelta = new Vector2(size, size);
			}
		}

		// 画像の描画
		if( image != null )
		{
			// スピナーと重なってしまうので、非表示にしておく
			image.enabled = false;

			AbAsyncLoadRequest async = AbUtil.CreateResourceDefaultAsync<Sprite>(assetPath);
			// If no request could be created, the previous sprite is kept, but the image is still
			// shown again below.
			if (async != null)
			{
				yield return new WaitWhile(() => { return async.isDone == false; });
				image.sprite = async.GetAsset<Sprite>();
			}
			
			// スピナー非表示
			if( m_objLoad != null )
			{
				m_objLoad.SetActive(false);
			}

			// 表示
			image.enabled = true;
		}

		// Removing the component triggers OnDestroy, which destroys the spinner instance.
		Destroy(this);
	}

	void OnDestroy()
	{
		Destroy();
	}

	private void Destroy()
	{
		if ( m_objLoad != null ) {
			Destroy(m_objLoad);
		}
	}
}

/// <summary>
/// 拡張メソッドの定義
/// </summary>
public static class ImageAsyncExtension
{
    public static void LoadSpriteAsync( this Image image, string path )
    {
	    if( image == null ) {
		    return;
	    }
        ImageAsyncManager.LoadSpriteAsync( image, path );
    }
}

/// <summary>
/// ImageAsyncのマネージャー
/// </summary>
public class ImageAsyncManager : MonoBehaviour
{
	static ImageAsyncManager	m_self = null;
	static public void Init()
	{
		if( m_self == null )
		{
			GameObject go = new GameObject("ImageAsyncManager");
			m_self		  = go.AddComponent<ImageAsyncManager>();
		}
	}

	List<ImageAsync> m_imageAsyncList = new List<ImageAsync>();

	/// <summary>
	/// 可視化した画像をコルーチンで遅延ロード
	/// </summary>
	/// <param name="image"></param>
	/// <param name="path"></param>
	static public void LoadSpriteAsync( Image image, string path )
	{
		Init();

		if( image == null ) {
			return;
		}

		// ImageAsyncのコンポーネントを付加
		ImageAsync imgAsync = image.gameObject.GetComponent<ImageAsync>() ?? image.gameObject.AddComponent<ImageAsync>();
		m_self.StartCoroutine( imgAsync.CoLoadImage(path) );
		m_self.m_imageAsyncList.Add( imgAsync );
	}

	void Update()
	{
		// コンポーネント付加中の画像が0個なら、自身を消す
		if( m_imageAsyncList.Count == 0 )
		{
			// The count is checked before pruning, so the manager is destroyed on the frame after
			// its last entry is removed.
			Destroy( this.gameObject );
			return;
		}

		// コンポーネント付加中の画像を回して、nullを見つければ誰かが消したと判断し削除
		for( int i=m_imageAsyncList.Count-1; 0<=i; --i ) {
		    if ( m_imageAsyncList[i] == null || m_imageAsyncList[i].gameObject == null ) {
				m_imageAsyncList.RemoveAt( i );
		    }
		}
	}

	private void OnDestroy()
	{
		// Clearing the static reference lets the next Init create a new manager.
		m_self = null;
	}
}
