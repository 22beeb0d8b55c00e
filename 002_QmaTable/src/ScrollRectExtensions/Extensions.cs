/*
 * Adds ScrollRect helpers. A coroutine slides the content along an AnimationCurve so that a target
 * point moves onto the viewport's position, and its overloads for a Transform or a world position
 * forward to it. Another helper finds the content child nearest the viewport. The last converts a
 * world point to normalized scroll coordinates.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ScrollRectExtensions
{
	public static class Extensions
	{

		/// <summary>
		/// ターゲット・移動曲線指定で、ScrollRectを移動させる
		/// </summary>
		public static IEnumerator CoStartScroll(this ScrollRect scrollRect, Vector3 targetWorldPosition, AnimationCurve curve, UnityAction onScrollEnd = null)
		{
			// A curve with fewer than two keys ends the coroutine at once, without calling
			// onScrollEnd.
			if( curve.length == 0 || curve.length == 1 ) yield break;

			Keyframe firstKey = curve.keys[0];
			Keyframe lastKey  = curve.keys[curve.length-1];
			float firstTime = firstKey.time;
			float lastTime  = lastKey.time;
			float startTime = Time.timeSinceLevelLoad;
			float elapsedTime = 0f;

			Vector2 startPosition;
			Vector2 endPosition;
			startPosition = (Vector2)scrollRect.content.position;
			// The end position shifts the content by the target's offset from the viewport
			// position. Content at (0,0), target at (300,100) and viewport at (100,100) give
			// (-200,0).
			endPosition = (Vector2)scrollRect.content.position - (Vector2)(targetWorldPosition - scrollRect.viewport.position);

			while( elapsedTime < lastTime ) {
				// The curve is sampled at seconds since the scroll began, clamped to the last
				// key's time, so the final frame evaluates exactly there and the loop then exits.
				// The curve value blends the positions: 0 is the start and 1 is the end.
				elapsedTime = Mathf.Min( lastTime, Time.timeSinceLevelLoad - startTime );

				Vector2 currentPosition = scrollRect.content.position;
				currentPosition.x = startPosition.x + ( endPosition.x - startPosition.x ) * curve.Evaluate( elapsedTime );
				currentPosition.y = startPosition.y + ( endPosition.y - startPosition.y ) * curve.Evaluate( elapsedTime );

				// Z is kept from the content's current position.
				scrollRect.content.position = new Vector3( currentPosition.x, currentPosition.y, scrollRect.content.position.z );

				yield return null;
			}

			// Runs only after the loop reaches the last key's time.
			if( onScrollEnd != null ) onScrollEnd();

			yield break;
		}

		/// <summary>
		/// ターゲット・移動曲線指定で、ScrollRectを移動させる
		/// </summary>
		public static IEnumerator CoStartScroll(this ScrollRect scrollRect, Transform target, AnimationCurve curve, UnityAction onScrollEnd = null)
		{
			yield return CoStartScroll( scrollRect, target.position, curve, onScrollEnd );
		}


		public static IEnumerator CoStartScrollByWorldPosition(this ScrollRect scrollRect, Vector3 targetWorldPosition, AnimationCurve curve, UnityAction onScrollEnd = null)
		{
			yield return CoStartScroll(scrollRect, targetWorldPosition, curve, onScrollEnd);
		}

		/// <summary>
		/// ScrollRectの中心にもっとも近い子要素を探す.
		/// </summary>
		public static Transform FindCenterObject( this ScrollRect scrollRect, bool bIgnoreNonActiveObj = false )
		{
			Transform centerObj		= null;								// ScrollRect内でカーソルに最も近いオブジェクト
			float   minDistance		= float.MaxValue;					// カーソルに最も近いオブジェクトの距離
			Vector3 viewCenterPos	= scrollRect.viewport.position;		// ScrollRectの表示部分の中心位置

			// Distance uses world x and y only. On a tie the earlier child wins, and an empty
			// content, or one whose children are all skipped, gives null.
			foreach( Transform child in scrollRect.content )
			{
				if( bIgnoreNonActiveObj == true && child.gameObject.activeInHierarchy == false ) continue;			// 非表示のものは見ない

				float distance = Vector2.Distance( viewCenterPos, child.position );
				if( distance < minDistance )
				{
					centerObj   = child;		// カーソルから最も近いオブジェクトの変更
					minDistance = distance;		// 距離の更新
				}
			}

			return centerObj;
		}

		/// <summary>
		/// ScrollRect.Contentの座標系においてのワールド座標の座標を、ScrollRectの正規化位置に変換する
		/// </summary>
		public static Vector2 ConvertWorldToNomalizedPositionInContent(this ScrollRect scrollRect, Vector3 worldPosition)
		{
			Vector2 Adr = scrollRect.content.InverseTransformPoint( worldPosition );									// RectTransfromのローカルに変換した後の座標
			// The content's own position is its pivot, the local origin, so subtracting pivot
			// times size gives the local bottom-left corner.
			Vector2 Bsr = scrollRect.content.InverseTransformPoint( scrollRect.content.position );						// 左下基準のRectTransの絶対座標を算出
			Bsr.x = Bsr.x - scrollRect.content.pivot.x * scrollRect.content.rect.width;
			Bsr.y = Bsr.y - scrollRect.content.pivot.y * scrollRect.content.rect.height;

			Vector2 C = Vector2.zero;
			C.x = Adr.x - Bsr.x;
			C.y = Adr.y - Bsr.y;

			// Diの大きさはスライドできる長さ（scrollRect.content.rect.width と scrollRect.content.rect.height 分だけ左下からスライドできる）

			// X→Y と計算
			// C の長さから Viewport 分を引くことで Di を算出
			C.x += scrollRect.viewport.rect.xMin;																		// C 座標を Viewport の左下のルートに合わせる
			C.y += scrollRect.viewport.rect.yMin;																		// C 座標を Viewport の左下のルートに合わせる

			Vector2 D = new Vector2();
			D.x = scrollRect.content.rect.width  - scrollRect.viewport.rect.width;										// X軸におけるスライド可能な大きさを算出
			D.y = scrollRect.content.rect.height - scrollRect.viewport.rect.height;										// Y軸におけるスライド可能な大きさを算出

			Vector2 Result = Vector2.zero;

			if( !float.IsInfinity( D.x ) && !float.IsNaN( D.x ) && D.x != 0 )
			{
				Result.x = C.x / D.x;											// X 座標が決定
			}
			else
			{
				// With no scrollable length the offset is returned unscaled rather than divided by
				// zero.
				Result.x = C.x;													// 大きさが 0 の際は直値
			}
			if( !float.IsInfinity( D.y ) && !float.IsNaN( D.y ) && D.y != 0 )
			{
				Result.y = C.y / D.y;											// Y 座標が決定
			}
			else
			{
				Result.y = C.y;													// 大きさが 0 の際は直値
			}


			return Result;
		}
	}
}
