/*
 * Builds UI thumbnails for characters, items, customize items, fragments and weapons, and turns
 * reward data into the matching thumbnail. Character, item and customize-item thumbnails are
 * cloned from their prefab on every call. Fragments and weapon thumbnails come from lazily created
 * pools, which clone a cached prefab when empty. Every create path parents the clone under the
 * caller's transform, zeroes its local position and calls Initialize before returning it.
 * ReturnPool sends finished thumbnails back to their pool or destroys them, and ClearPool destroys
 * whatever the pools still hold.
 */
using System;
using UnityEngine;
namespace Thumbnail
{
	public static class Factory
	{
		/// <summary>
		/// Most idle instances each pool keeps; ThumbnailPool.Return destroys any instance handed
		/// back once 200 are already queued.
		/// </summary>
		const int FragmentsThumbPoolMax = 200;
		const int WeaponThumbPoolMax = 200;

		/// <summary>
		/// Only the fragments and weapon prefabs are kept in the fields below; the other paths are
		/// passed to AbUtil.CreateResourceDefault on each create call.
		/// </summary>
		const string CharaThumbPath = "SceneData/Common/Thumbnail/CharacterThumbnail.prefab";
		const string ItemThumbPath = "SceneData/Common/Thumbnail/ItemThumbnail.prefab";
		const string CustomizeItemThumbPath = "SceneData/Common/Thumbnail/CustomizeItemThumbnail.prefab";
		const string FragmentsThumbPath = "SceneData/Common/Thumbnail/FragmentsThumbnail.prefab";
		const string FragmentsLargeThumbPath = "SceneData/Common/Thumbnail/FragmentsThumbnail_L.prefab";
		const string WeaponThumbPath = "SceneData/Common/Thumbnail/WeaponThumbnail.prefab";

		/// <summary>
		/// Cached prefab assets, filled on first use by the getters below; the create methods also
		/// read their RectTransform as the reference anchor and pivot.
		/// </summary>
		private static GameObject m_objCacheFragments = null;
		private static GameObject m_objCacheWeapon = null;

		/// <summary>
		/// Created on the first matching create call and kept for the rest of the run; ClearPool
		/// empties them but leaves them in place, so later calls refill the same pools.
		/// </summary>
		private static ThumbnailPool<WeaponThumbnail> m_wpThumbPool = null;
		private static ThumbnailPool<FragmentsThumbnail> m_frThumbPool = null;
		private static ThumbnailPool<CustomizeItemThumbnail> m_avatarThumbPool = null;

		/// <summary>
		/// Only CreateFragmentsThumbnail reads this; Large selects a separate prefab and illust
		/// size.
		/// </summary>
		public enum ThumbnailSize
		{
			Normal,
			Large
		}

		/// <summary>
		/// Loads the prefab once; Unity's overloaded == also treats a destroyed asset as null, so
		/// it is loaded again in that case.
		/// </summary>
		private static GameObject GetObjCacheFragments()
		{
			if(m_objCacheFragments == null){
				m_objCacheFragments = AbUtil.CreateResourceDefault<GameObject>(FragmentsThumbPath);
			}
			return m_objCacheFragments;
		}
		private static GameObject GetObjCacheWeapon()
		{
			if(m_objCacheWeapon == null){
				m_objCacheWeapon = AbUtil.CreateResourceDefault<GameObject>(WeaponThumbPath);
			}
			return m_objCacheWeapon;
		}

		/// <summary>
		/// The prefab must carry a CharacterThumbnail component, otherwise GetComponent yields null
		/// and the Initialize call throws.
		/// </summary>
		public static CharacterThumbnail CreateCharacterThumbnail(Transform parent)
		{
			GameObject asset = AbUtil.CreateResourceDefault<GameObject>(CharaThumbPath);

			GameObject obj = UnityEngine.Object.Instantiate(asset);
			// Passing false keeps the prefab's local values, so the thumbnail is laid out in the
			// parent's space rather than keeping its world position.
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			CharacterThumbnail thumbnailBase = obj.GetComponent<CharacterThumbnail>();
			thumbnailBase.Initialize();
			return thumbnailBase;
		}


		public static ItemThumbnail CreateItemThumbnail(Transform parent)
		{
			GameObject asset = AbUtil.CreateResourceDefault<GameObject>(ItemThumbPath);

			GameObject obj = UnityEngine.Object.Instantiate(asset);
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			ItemThumbnail thumbnailBase = obj.GetComponent<ItemThumbnail>();
			thumbnailBase.Initialize();
			return thumbnailBase;
		}

		public static CustomizeItemThumbnail CreateCustomizeItemThumbnail(Transform parent)
		{
			GameObject asset = AbUtil.CreateResourceDefault<GameObject>(CustomizeItemThumbPath);

			GameObject obj = UnityEngine.Object.Instantiate(asset);
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			CustomizeItemThumbnail thumbnailBase = obj.GetComponent<CustomizeItemThumbnail>();
			thumbnailBase.Initialize();
			return thumbnailBase;
		}

		/// <summary>
		/// Normal thumbnails are drawn from the shared pool; Large ones are always fresh clones of
		/// the large prefab and skip the pool.
		/// </summary>
		public static FragmentsThumbnail CreateFragmentsThumbnail(Transform parent, ThumbnailSize thumbnailSize = ThumbnailSize.Normal)
		{
			// The pool is built on the first call, whatever size is requested, and its generator
			// clones the cached normal prefab only when no idle instance is queued.
			if(m_frThumbPool == null){
				m_frThumbPool = new ThumbnailPool<FragmentsThumbnail>();
				m_frThumbPool.Initialize("FrThumbPool", FragmentsThumbPoolMax);
				m_frThumbPool.SetGenerateFunc( () => 
					{
						GameObject prefab = GameObject.Instantiate(GetObjCacheFragments());
						return prefab.GetComponent<FragmentsThumbnail>();
					} );
			}

			GameObject obj = null;
			// A pooled instance may be a reused one that was deactivated under the pool's manager
			// object; Get reactivates it.
			if(thumbnailSize == ThumbnailSize.Normal){
				if(m_frThumbPool != null){
					obj = m_frThumbPool.Get().gameObject;
				} else {
					obj = GameObject.Instantiate(GetObjCacheFragments());
				}
			} else {
				GameObject asset = AbUtil.CreateResourceDefault<GameObject>(FragmentsLargeThumbPath);

				obj = GameObject.Instantiate(asset);
			}

            // A reused instance may have had its anchors or pivot changed by an earlier user, so
            // they are reset from the normal prefab. The cache is filled only once the pool's
            // generator has run, so a Large request made before any Normal one skips this copy.
            if (m_objCacheFragments != null)
            {
                RectTransform rectTransform = obj.GetComponent<RectTransform>();
                RectTransform objRectTransform = m_objCacheFragments.GetComponent<RectTransform>();

                if (rectTransform != null && objRectTransform != null)
                {
                    rectTransform.anchorMin = objRectTransform.anchorMin;
                    rectTransform.anchorMax = objRectTransform.anchorMax;
                    rectTransform.pivot = objRectTransform.pivot;
                }
            }
			// Scale is reset as well as position, because a recycled instance keeps whatever scale
			// it was given under its previous parent.
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localRotation = default(Quaternion);
			FragmentsThumbnail thumbnailBase = obj.GetComponent<FragmentsThumbnail>();
			thumbnailBase.Initialize();
			// Applied after Initialize, and only for Large; normal thumbnails keep the illust size
			// that Initialize leaves.
			if ( thumbnailSize == ThumbnailSize.Large ) {
				thumbnailBase.SetIllustSize( ElementIllust.FragmentsIllustSize.Thumbnail );
			}
			return thumbnailBase;
		}

		/// <summary>
		/// Same flow as the Normal fragments path: pooled or newly cloned instance, anchors and
		/// pivot reset from the cached prefab, transform reset, then Initialize.
		/// </summary>
		public static WeaponThumbnail CreateWeaponThumbnail(Transform parent)
		{
			if(m_wpThumbPool == null){
				m_wpThumbPool = new ThumbnailPool<WeaponThumbnail>();
				m_wpThumbPool.Initialize("WpThumbPool", WeaponThumbPoolMax);
				m_wpThumbPool.SetGenerateFunc( () => 
				{
					GameObject prefab = GameObject.Instantiate(GetObjCacheWeapon());
					return prefab.GetComponent<WeaponThumbnail>();
				} );
			}

			GameObject obj = null;
			if(m_wpThumbPool != null){
				obj = m_wpThumbPool.Get().gameObject;
			} else {
				obj = GameObject.Instantiate(GetObjCacheWeapon());
			}

			// m_objCacheWeapon is non-null only after the pool's generator has cloned from it at
			// least once.
			if(m_objCacheWeapon != null){
				RectTransform rectTransform = obj.GetComponent<RectTransform>();
				RectTransform objRectTransform = m_objCacheWeapon.GetComponent<RectTransform>();

				if(rectTransform != null && objRectTransform != null){
					rectTransform.anchorMin = objRectTransform.anchorMin;
					rectTransform.anchorMax = objRectTransform.anchorMax;
					rectTransform.pivot = objRectTransform.pivot;
				}
			}
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localRotation = default(Quaternion);
			WeaponThumbnail thumbnailBase = obj.GetComponent<WeaponThumbnail>();
			thumbnailBase.Initialize();
			return thumbnailBase;
		}
		/// <summary>
		/// Unpacks every field of the reward record into the detailed overload, so both overloads
		/// produce the same thumbnail.
		/// </summary>
		public static ThumbnailBase CreateRewardThumbnail( Transform _parent, QmaRewardInstanceData _rewardData )
		{
			return CreateRewardThumbnail (
				_parent,
				_rewardData.Category,
				_rewardData.Id,
				_rewardData.ExId,
				_rewardData.Num,
				_rewardData.IsNew,
				_rewardData.IsDirect,
				_rewardData.ExParam );
		}
		/// <summary>
		/// Picks the thumbnail type from the category and fills it either from a cached owned
		/// instance or from master data. A category with no case below leaves thumb null, and the
		/// method returns null. Example: category Weapon, _ex_id 0, _id 5 skips the cache and shows
		/// master weapon 5.
		/// </summary>
		public static ThumbnailBase CreateRewardThumbnail( Transform _parent, QmaEnums.ItemCategory _categoryType, uint _id, ulong _ex_id, uint _num,
			bool _is_new = false, bool _is_direct = true, RewardExParam _ex_param = null )
		{
			ThumbnailBase thumb = null;

			switch( _categoryType )
			{
			// These four categories share the plain item thumbnail, showing the item id and the
			// count in _num.
			case( QmaEnums.ItemCategory.Stone ):
			case( QmaEnums.ItemCategory.Item ):
			case( QmaEnums.ItemCategory.Magica ):
			case( QmaEnums.ItemCategory.GachaPoint ):
				{
					ItemThumbnail item_t = Factory.CreateItemThumbnail( _parent );
					item_t.SetItem( _id );
					item_t.itemNum = _num;
					item_t.buttonState = ItemThumbnail.ButtonState.Get;

					thumb = item_t;
				}
				break;
			case( QmaEnums.ItemCategory.Weapon ):
				{
					WeaponThumbnail wp_t = CreateWeaponThumbnail( _parent );
					wp_t.buttonState = WeaponThumbnail.ButtonState.Get;

					// ExIdのインスタンスがあるか検索
					QmaWeaponInstanceData wp_data = ( _ex_id == 0 ) ? null : WeaponCache.Instance.Find( _ex_id );

					// An _ex_id of 0 is never looked up. A cached instance shows the owned weapon
					// with no character attached; otherwise the master entry for _id is used.
					if( wp_data != null )
					{
						wp_t.SetFromInstance( wp_data, QmaEnums.CharaId.Invalid );
					}
					else
					{
						// ない場合はマスタから
						wp_t.SetFromDetail( Master.WeaponAccessor.Find( _id ) );

						// ExParamがある場合はそれを使って上書きする
						if( _ex_param != null && _ex_param.HasExParam() && _ex_param.Category == _categoryType )
						{
							// Skills from the extra parameters are added to the master weapon's
							// slots, and only when the parameters are for this same category.
							for( int i = 0; i < _ex_param.ExParamWeapon.skills.Count; i++ )
							{
								wp_t.SkillSlots.AddSkill( _ex_param.ExParamWeapon.skills[i] );
							}
						}
					}

					thumb = wp_t;
				}
				break;
			case( QmaEnums.ItemCategory.Fragments ):
				{
					FragmentsThumbnail fr_t = CreateFragmentsThumbnail( _parent );
					fr_t.buttonState = FragmentsThumbnail.ButtonState.Get;

					// ExIdのインスタンスがあるか検索
					QmaFragmentsData fr_data = ( _ex_id == 0 ) ? null : FragmentsCache.Instance.Find( _ex_id );

					// The owned instance wins when the cache has it; master data plus extra
					// parameters are used only when _ex_id is 0 or not cached.
					if( fr_data != null )
					{
						fr_t.SetFromInstance( fr_data );
					}
					else
					{
						// ない場合はマスタから
						fr_t.SetFromDetail( Master.FragmentsAccessor.Find( _id ) );

						// ExParamがある場合はそれを使って上書きする
						if( _ex_param != null && _ex_param.HasExParam() && _ex_param.Category == _categoryType )
						{
							// ExIdが無い場合のみ上書き処理
							uint lv = _ex_param.ExParamFragments.lv;
							uint rank = _ex_param.ExParamFragments.rank;

							// The extra level is shown as the experience needed for that level in
							// the common level table, and the extra rank replaces the custom
							// level, which is made visible.
							fr_t.exp = Master.CommonLevelAccessor.Find( lv ).need_exp;
							fr_t.CustomLevel.level = rank;
							fr_t.CustomLevel.Visible = true;
						}
					}

					thumb = fr_t;
				}
				break;

			// Avatar rewards are always taken from master avatar data by _id; _ex_id, _num and the
			// extra parameters are not read here.
			case( QmaEnums.ItemCategory.Avatar ):
			{
				CustomizeItemThumbnail item_t = Factory.CreateCustomizeItemThumbnail (_parent);

				item_t.state = CustomizeItemThumbnail.State.Get;

				item_t.SetFromDetail (Master.AvatarItemAccessor.Find (_id));

				thumb = item_t;
				}
				break;
			}

			// Common settings for every type built above: square shape, the new badge, and the
			// present flag.
			if( thumb != null )
			{
				thumb.SetRectType( ThumbnailBase.RectType.Square );

				thumb.isNew = _is_new;
				// A reward that is not direct is flagged as a present.
				thumb.isPresent = !_is_direct;
			}

			return thumb;
		}

		/// <summary>
		/// Tries the fragments, weapon and customize-item pools in that order. A thumbnail whose
		/// type matches no existing pool is destroyed at once.
		/// </summary>
		public static void ReturnPool( ThumbnailBase thumbnailBase )
		{
			var frThumbBase = thumbnailBase as FragmentsThumbnail;
			if(frThumbBase != null && m_frThumbPool != null){
				m_frThumbPool.Return(frThumbBase);

				// Clearing the local reference stops the later casts and the destroy at the end
				// from acting on an object already handed to a pool.
				thumbnailBase = null;
			}
			var wpThumbBase = thumbnailBase as WeaponThumbnail;
			if(wpThumbBase != null && m_wpThumbPool != null){
				m_wpThumbPool.Return(wpThumbBase);

				thumbnailBase = null;
			}
			var avatarThumbBase = thumbnailBase as CustomizeItemThumbnail;
			if(avatarThumbBase != null && m_avatarThumbPool != null){
				m_avatarThumbPool.Return(avatarThumbBase);

				thumbnailBase = null;
			}

			// Reached for character, item and large or unpooled thumbnails, and for any type whose
			// pool has not been created.
			if(thumbnailBase != null){
				UnityEngine.GameObject.DestroyImmediate(thumbnailBase.gameObject);
			}
		}

		/// <summary>
		/// Destroys only the idle instances still queued in each pool; thumbnails currently out in
		/// the UI are untouched.
		/// </summary>
		public static void ClearPool()
		{
			if(m_avatarThumbPool != null) {
				m_avatarThumbPool.Clear();
			}

			if(m_frThumbPool != null){
				m_frThumbPool.Clear();
			}

			if(m_wpThumbPool != null){
				m_wpThumbPool.Clear();
			}
		}
	}
}
