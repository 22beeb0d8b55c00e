//機能追加「ゲームオブジェクト編」
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameObjectExtensions
{	
	public static class Extensions
	{
		/// <summary>
		/// 子オブジェクト取得
		/// </summary>
		public static GameObject FindChild(this GameObject o, string name )
		{
			// Transform.Find looks only at direct children unless the name holds a '/' path. It
			// returns null when the child is absent, and this method passes that on as a null
			// GameObject.
			Transform trans = o.transform.Find( name );
			if( trans == null ) return null;
			
			return trans.gameObject;
		}

		/// <summary>
		/// レイヤ設定(指定オブジェクトとその全子オブジェクトに設定)
		/// </summary>
		public static void SetLayerRecursively(this GameObject o, string name)
		{
			// Sets this object first, then recurses depth-first through every descendant.
			o.layer = LayerMask.NameToLayer( name );

			foreach( Transform child in o.transform )
			{
				SetLayerRecursively (child.gameObject, name);
			}
		}

		/// <summary>
		/// レイヤ設定(指定オブジェクトとその全子オブジェクトに設定)
		/// </summary>
		public static void SetLayerRecursively(this GameObject o, int layerIndex)
		{
			o.layer = layerIndex;

			foreach( Transform child in o.transform )
			{
				SetLayerRecursively (child.gameObject, layerIndex);
			}
		}

		/// <summary>
		/// 指定名子ゲームオブジェクト取得
		/// </summary>
		public static GameObject FindChildRecursively(this GameObject o, string name)
		{
			// Depth-first search that checks each child before its subtree and stops at the first
			// hit. A match inside an earlier child's subtree therefore wins over a later sibling,
			// and the object itself is never compared.
			GameObject result = null;

			foreach( Transform child in o.transform )
			{
				if (child.name == name)
				{
					result = child.gameObject;
				}
				else
				{
					result = FindChildRecursively (child.gameObject, name );
				}

				if( result != null ) break;
			}

			return result;
		}

		/// <summary>
		/// Tコンポーネントを持つゲームオブジェクトの取得
		/// </summary>
		public static List<GameObject> FindChildRecursively<T>(this GameObject o)
		{
			// Collects every descendant that has a T component, in depth-first pre-order with each
			// parent listed before its own children; o itself is excluded.
			var result = new List<GameObject>();
			foreach( Transform child in o.transform )
			{
				if( child.GetComponent<T>() != null )
				{
					result.Add(child.gameObject);
				}
				result.AddRange( FindChildRecursively<T>(child.gameObject) );
			}
			return result;
		}

		/// <summary>
		/// レンダラー表示設定
		/// </summary>
		public static void SetRendererEnableRecursively(this GameObject o, bool bEnable)
		{
			// 自分自身のレンダラー
			var ims = o.GetComponents<Renderer>();
			for( int j = 0; j < ims.Length; j++ )
			{
				ims[j].enabled = bEnable;
			}

			// 子供達のレンダラー
			ims = o.GetComponentsInChildren<Renderer>(true);
			// Passing true also returns o's own renderers and those on inactive children, so this
			// loop repeats the one above and covers the whole tree.
			for( int j = 0; j < ims.Length; j++ )
			{
				ims[j].enabled = bEnable;
			}
		}

		/// <summary>
		/// レンダラー表示設定
		/// </summary>
		public static void SetGraphicsEnableRecursively(this GameObject o, bool bEnable )
		{
			// 自分自身のレンダラー
			var im = o.GetComponents<Graphic>();
			foreach( var component in im )
			{
				component.enabled = bEnable;
			}

			// 子供達のレンダラー
			im = o.GetComponentsInChildren<Graphic>(true);
			foreach( var component in im )
			{
				component.enabled = bEnable;
			}
		}


		/// <summary>
		/// 指定名かつ指定コンポーネントのオブジェクトを探します .
		/// ENBA : 指定したコンポーネントは必ず所持するツリー内で使ってください。
		/// </summary>
		public static ComponentType FindChildWithComponent<ComponentType>( this GameObject o, string name )where ComponentType : Component
		{
			ComponentType[] comArr = FindChildrenWithComponent<ComponentType>(o, name);

			// Returns null when no object matches or when more than one does, so only a unique
			// match comes back.
			if( comArr == null || 1 < comArr.Length  ) return null;

			return comArr[0];
		}

		/// <summary>
		/// 指定名かつ指定コンポーネントのオブジェクトを探します .
		/// ENBA : 指定したコンポーネントは必ず所持するツリー内で使ってください。
		/// </summary>
		public static ComponentType[] FindChildrenWithComponent<ComponentType>( this GameObject o, string name )where ComponentType : Component
		{
			// 指定コンポーネントを持つオブジェクトを全て探す
			ComponentType[] coms = o.GetComponentsInChildren<ComponentType>(true);
			// Both an empty component search and an empty name filter yield null rather than an
			// empty array.
			if( coms.Length == 0 ) return null;

			coms = Array.FindAll( coms, ( com ) => com.name == name );
			if( coms.Length == 0 ) return null;

			return coms;
		}
	}
}
