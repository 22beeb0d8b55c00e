/*
 * Shows one picture in a thumbnail, loaded asynchronously either as a sprite into m_image or as a
 * prefab instantiated under this object. Each SetFrom* method picks a source, stamps
 * m_loadTookTime and queues a request with LoadAsyncCallback. CallbackIconLoadEnd or
 * CallbackFragmentsPrefabLoadEnd then installs the result and fires the listener registered
 * through SetOnImageLoadEndEvent. m_lastLoadSpritePath remembers the last requested path so a
 * repeat call with that path skips the reload, and DestroyFragmentsPrefab clears it together with
 * any prefab instance. Initialize should run before reuse so that a stale sprite, prefab or
 * listener does not carry over.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Thumbnail {

	//=====================================================

	/// <summary>
	/// 画像エレメント
	/// </summary>
	public class ElementIllust : ThumbnailElement {

		/// <summary>
		/// 画像フラグメンツ
		/// </summary>
		public enum FragmentsIllustSize {
			/// <summary>
			/// Size passed to SetFromFragmentsId; FragmentsAssetUtils.ThumbSizeToFragmentsSize maps
			/// it to the asset size that the path helpers use.
			/// </summary>
			ThumbnailSS	= 0,
			ThumbnailS	= 1,
			Thumbnail	= 2,
			Event		= 3,

			/// <summary>
			/// Alias of ThumbnailS (value 1), not a separate size.
			/// </summary>
			Default = ThumbnailS,
		}

		/// <summary>
		/// 画像出現アニメーションの時間
		/// </summary>
		private const float UseAppearAnimTookTime = 0.5f;
		/// <summary>
		/// Length in seconds of the alpha fade in CoAppearImage, which runs only when loading took
		/// at least UseAppearAnimTookTime.
		/// </summary>
		private const float AppearAnimTime = 0.3f;

		//-----------------------------------------------------

		[SerializeField]
		[Header("アイテム画像")]
		private Image m_image;

		/// <summary>
		/// Time.time when the latest load began; CallbackIconLoadEnd compares it with the current
		/// time to decide whether to fade in.
		/// </summary>
		private float m_loadTookTime;
		/// <summary>
		/// Last requested bundle or fragments path; an equal path skips reloading, and the prefab
		/// callback drops results whose path no longer matches.
		/// </summary>
		private string m_lastLoadSpritePath;

		/// <summary>
		/// Instance of a loaded fragments prefab, parented under this transform; m_image is hidden
		/// while it is shown.
		/// </summary>
		private GameObject m_objFragmentsPrefab;
		/// <summary>
		/// First Image inside that instance, kept so SetFillAmmount can fill it as well.
		/// </summary>
		private Image m_imageFragmentsPrefab;

		/// <summary>
		/// Holds at most one listener, since SetOnImageLoadEndEvent clears it before adding;
		/// invoked when a sprite or prefab load finishes.
		/// </summary>
		private UnityEvent m_onImageLoadEnd = new UnityEvent();

		//=====================================================

		/// <summary>
		/// 読み込んでいる画像 アイテム画像
		/// </summary>
		public Sprite sprite { get { return m_image.sprite; } }

		/// <summary>
		/// フラグメンツのフィルアマウント
		/// </summary>
		public float fillAmount {
			// Write-only; forwards to the sprite Image and to the prefab's Image when there is
			// one.
			set { SetFillAmmount(value); }
		}

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();

			// 画像が残ってると他の画像に一度変更されて
			// 元の代入SetItemId時の画像に戻る時に
			// 対象の画像が削除されているかもしれないため
			m_image.sprite = null;
			m_image.enabled = false;

			// Also nulls m_lastLoadSpritePath, so the next call with any path loads again.
			DestroyFragmentsPrefab();

			m_onImageLoadEnd.RemoveAllListeners();

			// Restores full fill in case an earlier use left a partial value.
			SetFillAmmount(1.0f);
		}

		//-----------------------------------------------------

		/// <summary>
		/// リセット
		/// </summary>
		private void Reset () {
			base.Reset();

			// Editor-time Reset message; wires m_image to the first child Image.
			m_image = GetComponentInChildren<Image>();
			m_lastLoadSpritePath = null;
		}

		//-----------------------------------------------------

		/// <summary>
		/// 画像の読み込み完了時
		/// </summary>
		/// <param name="_onLoadEnd"></param>
		public void SetOnImageLoadEndEvent (UnityAction _onLoadEnd) {
			// 前回のリスナーの除去
			m_onImageLoadEnd.RemoveAllListeners();

			// 新しいリスナーの追加
			m_onImageLoadEnd.AddListener(_onLoadEnd);
		}

		/// <summary>
		/// パスからスプライトを設定
		/// </summary>
		public void SetFromAssetBundlePath (string path) {

            // Same path as last time: no new load, just re-enable the Image, which may still hold
            // the sprite from that earlier request.
            if (m_lastLoadSpritePath != null && m_lastLoadSpritePath == path) {
				m_image.enabled = true;
                return;
            }

			// A null or empty path only hides the Image; the stored path and sprite stay.
			if (path == null || path == string.Empty) {
				m_image.enabled = false;
				return;
			}

			m_loadTookTime = Time.time;
			// Hidden until CallbackIconLoadEnd delivers the new sprite, so the old one is not
			// shown meanwhile.
			m_image.enabled = false;

			// Because this also nulls m_lastLoadSpritePath, the new path has to be stored after
			// it.
			DestroyFragmentsPrefab();

			m_lastLoadSpritePath = path;

			AbAsyncLoadRequest request = null;

			request = AbUtil.CreateResourceDefaultAsync<Sprite>(path);
			SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, null, CallbackIconLoadEnd);
		}

		/// <summary>
		/// 破壊
		/// </summary>
		private void DestroyFragmentsPrefab () {
			if(m_objFragmentsPrefab != null) {
				Destroy(m_objFragmentsPrefab);
				m_objFragmentsPrefab = null;
			}
			m_imageFragmentsPrefab = null;
			m_lastLoadSpritePath = null;
		}
		//-----------------------------------------------------

		/// <summary>
		/// アイテムIDから設定
		/// </summary>
		public void SetFromItemId (uint _itemId) {

			m_loadTookTime = Time.time;
			// Item icons use the Medium size; the sprite arrives in CallbackIconLoadEnd, and
			// m_lastLoadSpritePath is left as it was.
			var request = IconUtility.item.GetSpriteFromIdAsync(IconUtility.IconSize.Medium, _itemId);
			SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, null, CallbackIconLoadEnd);
		}

		/// <summary>
		/// キャラクターIDから設定
		/// </summary>
		public void SetFromCharacterId (QmaEnums.CharaId _charaId) {

			m_loadTookTime = Time.time;
			// Same flow as SetFromItemId, using the character icon table.
			var request = IconUtility.chara.GetSpriteFromIdAsync(IconUtility.IconSize.Medium, _charaId);
			SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, null, CallbackIconLoadEnd);
		}

		/// <summary>
		/// フラグメンツIDから設定
		/// </summary>
		public void SetFromFragmentsId (uint _id, FragmentsIllustSize size = FragmentsIllustSize.ThumbnailS, bool bUseLuminuns = false) {

			m_loadTookTime = Time.time;

			// Id 0 means nothing to show: hide and skip the master lookup.
			if (_id == 0) {
				m_image.enabled = false;
				return;
			}

			var fragments = Master.FragmentsAccessor.Find(_id);
			var sizeEnum  = FragmentsAssetUtils.ThumbSizeToFragmentsSize(size);
			var prefabName = fragments.prefab_name;

			string bundlePath = null;
			string path		  = null;
			
			// FragmentsSize.Event と同じもの
			// FragmentsSize.New の場合、他アッセト（chara/illst_prefab）を使用するため同じもの
			if (FragmentsAssetUtils.FragmentsSize.Event <= sizeEnum ) {
				bundlePath = FragmentsAssetUtils.GetFragmentsAssetName(prefabName, sizeEnum);
				path	   = FragmentsAssetUtils.GetFragmentsIllustFullPathWithoutExt(prefabName, sizeEnum);

				// Luminous variant loads a prefab (GameObject) instead of a flat sprite and
				// finishes in CallbackFragmentsPrefabLoadEnd.
				if (bUseLuminuns) {
					path += ".prefab";

					if (m_lastLoadSpritePath != null && m_lastLoadSpritePath == path) {
						return;
					}

					DestroyFragmentsPrefab();

					// Stored before the request, because the callback gets the path as user data
					// and compares it with this field.
					m_lastLoadSpritePath = path;
					var reqfrags = AssetBundleManager.CreateResourceAsync<GameObject>(bundlePath, path);
					SingletonBehaviour<LoadAsyncCallback>.Instance.Request(reqfrags, path, CallbackFragmentsPrefabLoadEnd);
				} else {
					// Flat sprite variant, finished by CallbackIconLoadEnd; the path is stored at
					// the end of the method.
					path += ".png";

					if (m_lastLoadSpritePath != null && m_lastLoadSpritePath == path) {
						return;
					}

					DestroyFragmentsPrefab();

					var reqfrags = AssetBundleManager.CreateResourceAsync<Sprite>(bundlePath, path);
					SingletonBehaviour<LoadAsyncCallback>.Instance.Request(reqfrags, path, CallbackIconLoadEnd);
				}

			} else {

				// Smaller sizes use the relative illust path; the same prefab/png split and
				// duplicate checks follow.
				path =  FragmentsAssetUtils.GetFragmentsIllustPathWithoutExt(prefabName, sizeEnum);

				if (bUseLuminuns) {
					path += ".prefab";

					if (m_lastLoadSpritePath != null && m_lastLoadSpritePath == path) {
						return;
					}

					DestroyFragmentsPrefab();

					m_lastLoadSpritePath = path;
					var reqfrags = AbUtil.CreateResourceDefaultAsync<GameObject>(path);
					SingletonBehaviour<LoadAsyncCallback>.Instance.Request(reqfrags, path, CallbackFragmentsPrefabLoadEnd);
				} else {

					path += ".png";

					if (m_lastLoadSpritePath != null && m_lastLoadSpritePath == path) {
						return;
					}

					DestroyFragmentsPrefab();

					var reqfrags = AbUtil.CreateResourceDefaultAsync<Sprite>(path);
					SingletonBehaviour<LoadAsyncCallback>.Instance.Request(reqfrags, path, CallbackIconLoadEnd);
				}
			}

			// Needed for both png branches, whose DestroyFragmentsPrefab call nulled the path; the
			// prefab branches already set this value.
			m_lastLoadSpritePath = path;
		}

		/// <summary>
		/// 武器IDから設定
		/// </summary>
		public void SetFromWeaponId (uint _id) {

			m_loadTookTime = Time.time;

			// Id 0 hides the Image but keeps the last path, so a later call with the same weapon
			// path only re-enables it.
			if(_id == 0) {
				m_image.enabled = false;
				return;
			}

			var name = IconUtility.weapon.GetName(_id);
			var path = IconUtility.weapon.GetPath(IconUtility.IconSize.Medium, name);
			// SetFromAssetBundlePath restarts m_loadTookTime unless the path is unchanged.
			SetFromAssetBundlePath(path);
		}

        /// <summary>
        /// クイズジャンルから設定
        /// </summary>
        public void SetFromQuizGenre(QmaEnums.QuizGenre _genre) {
            m_loadTookTime = Time.time;
            
		    // No zero check here: every genre value, cast to uint, is turned into a name and a
		    // path.
		    var name = IconUtility.genre.GetName((uint)_genre);
       	    var path = IconUtility.genre.GetPath(IconUtility.IconSize.Medium, name);

            SetFromAssetBundlePath(path);
        }
		
		/// <summary>
		/// アバターIDから設定
		/// </summary>
		public void SetFromAvatarId (uint _avatarId) {

			m_loadTookTime = Time.time;

			// Same zero handling as SetFromWeaponId, using the customized icon table.
			if(_avatarId == 0) {
				m_image.enabled = false;
				return;
			}

			var name = IconUtility.customized.GetName(_avatarId);
			var path = IconUtility.customized.GetPath(IconUtility.IconSize.Medium, name);
			SetFromAssetBundlePath(path);
		}

		//-----------------------------------------------------

		// フィルアマウントを設定
		private void SetFillAmmount (float _fillAmmount) {

			m_image.fillAmount = _fillAmmount;
			if (m_imageFragmentsPrefab != null) {
				m_imageFragmentsPrefab.fillAmount = _fillAmmount;
			}
		}
		//=====================================================

		/// <summary>
		/// アイコンの読み込みが終了した時
		/// </summary>
		private void CallbackIconLoadEnd (LoadAsyncCallback.RequestInfo _info) {
			// The sprite may be null if loading failed; listeners are invoked either way.
			m_image.sprite = _info.Request.GetAsset<Sprite>();
			m_onImageLoadEnd.Invoke();

			//=====================================

			if (m_image.sprite != null) {
				m_image.enabled = true; // 表示

				// Cancels a fade still running from an earlier load and restores full opacity, so
				// a fast load shows at alpha 1 at once.
				StopCoroutine("CoAppearImage");
				m_image.color = Color.white;

				// Unity cannot start a coroutine on an inactive object, hence the hierarchy check.
				// Example: request at 10.0 s and callback at 10.7 s gives 0.7 ≥ 0.5, so it fades;
				// a callback at 10.2 s gives 0.2, so it does not.
				if (gameObject.activeInHierarchy && UseAppearAnimTookTime <= Time.time - m_loadTookTime) { // 読み込みに時間がかかっている場合はフェードに使用
					StartCoroutine("CoAppearImage");
				}
			}
		}

		private void CallbackFragmentsPrefabLoadEnd(LoadAsyncCallback.RequestInfo _info) {
			var prefab = _info.Request.GetAsset<GameObject>();
			// Failed load: nothing is instantiated and the current picture stays.
			if (prefab == null) {
				var path = string.Empty;
				if (_info.UserData != null) {
					path = _info.UserData as string;
				}
				return;
			}

			// User data carries the requested path; if a newer request has replaced
			// m_lastLoadSpritePath, this result is discarded.
			if (_info.UserData as string != m_lastLoadSpritePath) {
				return;
			}
			if (m_objFragmentsPrefab != null) {
				Destroy(m_objFragmentsPrefab);
			}
			// Replaces any earlier instance, so only one prefab copy lives under this element.
			m_objFragmentsPrefab = Instantiate(prefab) as GameObject;
			m_onImageLoadEnd.Invoke();


			if (m_objFragmentsPrefab != null) {
				m_image.enabled = false;

				// 親を決める
				m_objFragmentsPrefab.transform.SetParent(this.transform, false);

				// フラグメンツIllust内の画像設定
				m_imageFragmentsPrefab = m_objFragmentsPrefab.gameObject.GetComponentInChildren<Image>();

                // Copies the current fill from m_image so the new prefab matches the last
                // fillAmount set.
                SetFillAmmount(m_image.fillAmount);
			}
		}

		/// <summary>
		/// 画像のフェードインアニメーション
		/// </summary>
		private IEnumerator CoAppearImage () {

			// Linear alpha from 0 at time 0 to 1 at 0.3 s; for example, 0.15 s gives alpha 0.5.
			var curve = AnimationCurve.Linear(0f, 0f, AppearAnimTime, 1f);

			// The delegate gets the elapsed time, and each call rewrites the color with the
			// curve's alpha.
			yield return Utils.CoWaitTime(AppearAnimTime, delegate( float elapsedTime ) {
				m_image.color = new Color(1, 1, 1, curve.Evaluate(elapsedTime));
			}, null);
		}

	}
}
