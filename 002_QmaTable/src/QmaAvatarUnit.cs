/*
 * Builds a character avatar under this GameObject from asset-bundle prefabs and textures: a
 * skeleton first, then body, face, glasses, a head with hair pieces, bare hands, and accessory
 * slots for the head, hands, torso areas and a spellbook. Skeleton transforms are indexed by name
 * in m_BoneMap, and each later part is either rebound to those bones or parented to a named one.
 * Each slot pairs an id with an instance, and sometimes with an info row. Synchronous Change
 * methods swap a part at once, while the Async variants run one coroutine per slot and report
 * through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameObjectExtensions;
using AvatarPartsInfoList = QmaTableTypes.AvatarPartsInfoList;

/// <summary>
/// Parts are created as children of this transform or of skeleton bones. The Async paths rely on
/// StartCoroutine, so they need this behaviour to be on an active GameObject.
/// </summary>
public class QmaAvatarUnit : MonoBehaviour {
	#region ==== Enum

	/// <summary>
	/// Selects which accessory field pair co_ChageAccEx writes its result to. The spellbook value
	/// is only passed along to co_ChageAccSpellbook.
	/// </summary>
	private enum EXTYPE {
		EXTYPE_BODY,
		EXTYPE_WEST,
		EXTYPE_BACK,
		EXTYPE_HIP,
		EXTYPE_WHOLE,
		EXTYPE_SPELLBOOK,
	}

	public enum LoadType {
		Sync,
		Async,
	}

	/// <summary>
	/// Progress of one LoadAsync. It is None while the skeleton request is pending, and DispOk once
	/// the skeleton is instantiated and the part loads are issued. It becomes Finish when
	/// loadAsyncEndCheck has counted every part.
	/// </summary>
	public enum AsyncState {
		None,
		DispOk,
		Finish,
	}

	public enum HANDTYPE {
		HANDTYPE_LEFT,
		HANDTYPE_RIGHT,
	}

	/// <summary>
	/// Values from NORMAL through PURPLE index s_HandModelInfo directly, so the rows of that table
	/// must stay in this order. HANDMODELMAX equals the row count, 24.
	/// </summary>
	private enum HANDMODEL {
		HANDMODEL_NORMAL,
		HANDMODEL_KAKUTO,
		HANDMODEL_MEDIC,
		HANDMODEL_WDRESS_WHITE,
		HANDMODEL_WDRESS_PINK,
		HANDMODEL_WDRESS_GREEN,
		HANDMODEL_ARMORLE_00,
		HANDMODEL_ARMORLE_01,
		HANDMODEL_ARMORFULL_01,
		HANDMODEL_PMAL,
		HANDMODEL_PTHA,
		HANDMODEL_ARMORBUSHI,
		HANDMODEL_WHITE,
		HANDMODEL_3RDP,
		HANDMODEL_TEKKOU_BLACK,
		HANDMODEL_TEKKOU_WHITE,
		HANDMODEL_BLACK,
		HANDMODEL_BLUE,
		HANDMODEL_RED,
		HANDMODEL_GREEN,
		HANDMODEL_YELLOW,
		HANDMODEL_ORANGE,
		HANDMODEL_VIOLET,
		HANDMODEL_PURPLE,
		HANDMODELMAX,
		HANDMODELNONE = -1,
	}

	private enum HEADTYPE {
		HEADTYPE_HEAD0,
		HEADTYPE_HEAD1,
		HEADTYPE_HEAD2,
		HEADTYPE_HEAD3,
	}

	/// <summary>
	/// The order of these values matters. GetHeadConfig combines configurations with Math.Max, so a
	/// later value outranks an earlier one. For example, OffAll (6) beats OffRibbon1 (3), which
	/// beats Covered1 (1) and Def (0).
	/// </summary>
	private enum HeadConfig {
		Def,
		Covered1,
		Covered2,
		OffRibbon1,
		OffRibbon2,
		OffRibbon1_2,
		OffAll,
	}

	public delegate void LoadAsyncEndCallback();

	/// <summary>
	/// Shared completion tracker. It is returned to the caller of LoadAsync and travels as user
	/// data into each load callback. skeletonLoadCallBack sets loadCounter, and it then counts down
	/// once per finished part.
	/// </summary>
	public class AsyncParameter {
		public int loadCounter;
		public AsyncState state;
		public LoadAsyncEndCallback callback;

		public AsyncParameter() {
			loadCounter = 0;
			state = AsyncState.None;
		}
	}

	#endregion

	#region ==== member variable

	//==============================================
	[SerializeField]
	protected QmaEnums.CharaId m_IdChara;						// キャラクター

	/// <summary>
	/// Serialized ids of the parts to build. Load and LoadAsync overwrite them, and the Change
	/// methods keep them in step with what is equipped. For accessory slots, an id of 0 leaves the
	/// slot empty.
	/// </summary>
	[SerializeField]
	protected uint m_AcidBody;									// [BODY]
	[SerializeField]
	protected uint m_AcidAccHead0;                              // [ACCESSARY]HEAD0
	[SerializeField]
	protected uint m_AcidAccHead1;                              // [ACCESSARY]HEAD1
	[SerializeField]
	protected uint m_AcidAccHead2;                              // [ACCESSARY]HEAD2
	[SerializeField]
	protected uint m_AcidAccHead3;                              // [ACCESSARY]HEAD3
	[SerializeField]
	protected uint m_AcidAccHandL;								// [ACCESSARY]HandL
	[SerializeField]
	protected uint m_AcidAccHandR;								// [ACCESSARY]HandR
	[SerializeField]
	protected uint m_AcidAccBody;								// [ACCESSARY]BODY
	[SerializeField]
	protected uint m_AcidAccWest;                               // [ACCESSARY]WEST
	[SerializeField]
	protected uint m_AcidAccBack;								// [ACCESSARY]BACK
	[SerializeField]
	protected uint m_AcidAccHip;                                // [ACCESSARY]HIP
	[SerializeField]
	protected uint m_AcidAccWhole;                              // [ACCESSARY]WHOLE
	[SerializeField]
	protected QmaEnums.QuizGenre m_IdAccSpellbook;					// [ACCESSARY]魔圏チケット


	/// <summary>
	/// m_Prefix and m_Code come from CharaData for m_IdChara. m_Code_Prefix joins them with an
	/// underscore, so code "c" and prefix "p" give "c_p". That joined value names the character's
	/// own model and texture directory.
	/// </summary>
	private string m_Prefix;									// キャラクタープレフィックス
	private string m_Code;										// キャラクターコード
	private string m_Code_Prefix;
	/// <summary>
	/// Holds either "zzb" or "zzg", chosen by whether m_Code contains "b". It names the shared
	/// directory searched after the character's own one.
	/// </summary>
	private string m_SexCommonCode;
	// リソースキャッシュ

	protected GameObject m_ObjSkeleton;                          // skeletonPrefabインスタンスセット
	/// <summary>
	/// Info row of the equipped body. Its special flags choose the bare-hand model, can hide hands,
	/// face, glasses or hair, and feed the head configuration. The four head accessory infos below
	/// feed the same checks and are reset to default when their slot is emptied.
	/// </summary>
	private QmaAvatar.AvatarPartsInfo m_InfoBody;                   // Body情報.
																	// ACCESSARY情報
	private QmaAvatar.AvatarPartsInfo m_InfoAccHead0;               // Acc1情報.
	private QmaAvatar.AvatarPartsInfo m_InfoAccHead1;               // Acc2情報.
	private QmaAvatar.AvatarPartsInfo m_InfoAccHead2;               // Acc3情報.
	private QmaAvatar.AvatarPartsInfo m_InfoAccHead3;               // Acc4情報.

	// 各パーツオブジェクト
	private GameObject m_ObjBody;								// Body.
	private GameObject m_ObjFace;								// face.
	private GameObject m_ObjHead;								// head.
	/// <summary>
	/// These head sub-objects are children of m_ObjHead, found by name when the head prefab is
	/// instantiated, and SetHeadConfig toggles them. SetHeadConfig does nothing until the head,
	/// default and covered objects are set. The ribbon objects are optional and null-checked on
	/// use.
	/// </summary>
	private GameObject m_ObjHead_Def;							// head毛あり.
	private GameObject m_ObjHead_Ribbon1;						// head リボン1.
	private GameObject m_ObjHead_Ribbon2;						// head リボン2.
	private GameObject m_ObjHead_Coverd1;						// head 被り物あり1.
	private GameObject m_ObjHead_Coverd2;						// head 被り物あり2.
	private GameObject m_ObjGlass;								// glass.
	private GameObject m_ObjHandL;								// handL.
	private GameObject m_ObjHandR;								// handR.
	protected GameObject m_ObjAccHandL;                          // Acc:HandL.
	protected GameObject m_ObjAccHandR;                          // Acc:HandR.
	private GameObject m_ObjAccHead0;                           // Acc:HEAD0.
	private GameObject m_ObjAccHead1;							// Acc:Head1
	private GameObject m_ObjAccHead2;                           // Acc.HEAD2.
	private GameObject m_ObjAccHead3;                           // Acc.HEAD3.
	private GameObject m_ObjAccBody;							// Acc.BODY.
	private GameObject m_ObjAccWest;							// Acc.WEST.
	private GameObject m_ObjAccBack;							// Acc.背中.
	private GameObject m_ObjAccHip;								// Acc.腰.
	private GameObject m_ObjAccWhole;							// Acc.WHOLE.
	private GameObject m_ObjAccSpellBook;						// Spellbook.

	/// <summary>
	/// Cache of the child Animators, filled only by UpdateAnimators. The animation helpers loop
	/// over it, so it is null until a load has run. Parts added later are reached only after the
	/// next refresh.
	/// </summary>
	private Animator[] m_Anims;

	/// <summary>
	/// True while an accessory mesh is equipped on that hand. CalcHandFist reads it to choose the
	/// fist or open bare-hand model.
	/// </summary>
	private bool m_bFistHandL;									// 左手グーかどうか
	private bool m_bFistHandR;									// 右手グーかどうか
	/// <summary>
	/// Bone the hand accessory was parented to, or this transform when the joint name is not in
	/// m_BoneMap. It is cleared when the accessory is removed and by Clear.
	/// </summary>
	protected Transform m_TransDefaultHandL;                    // 左手の標準の親Transform
	protected Transform m_TransDefaultHandR;                    // 右手の標準の親Transform

	/// <summary>
	/// One running coroutine per slot, kept so that a new async request for the same slot can stop
	/// the previous one. The hand accessory fields are also reset to null when their coroutine
	/// ends, and co_ChageBody polls them to wait for that.
	/// </summary>
	private IEnumerator coChangeBody;
	private IEnumerator coChangeHandL;
	private IEnumerator coChangeHandR;
	private IEnumerator coChangeAccHandL;
	private IEnumerator coChangeAccHandR;
	private IEnumerator coChangeAccHead0;
	private IEnumerator coChangeAccHead1;
	private IEnumerator coChangeAccHead2;
	private IEnumerator coChangeAccHead3;
	private IEnumerator coChangeAccBody;
	private IEnumerator coChangeAccWest;
	private IEnumerator coChangeAccBack;
	private IEnumerator coChangeAccHip;
	private IEnumerator coChangeAccWhole;
	private IEnumerator coChangeAccSpellBook;

	//==============================================
	// リソース検索先
	// 非UnityアプリのasetBundleのtableカテゴリ"avatar"に入っています。
	private List<AssetBundleManager.SearchPath> m_AssetSearchList;

	// ボーン名称マップ
	protected Dictionary<string, Transform> m_BoneMap = new Dictionary<string, Transform>();
	#endregion

	#region ==== member method

	/// <summary>
	/// 読み込んだcharacterId
	/// </summary>
	public QmaEnums.CharaId idChara { get { return m_IdChara; } }
	/// <summary>
	/// 読み込んだidBody
	/// </summary>
	public uint idBody { get { return m_AcidBody; } }
	/// <summary>
	/// 読み込んだidAccHandL
	/// </summary>
	public uint idAccHandL { get { return m_AcidAccHandL; } }
	/// <summary>
	/// 読み込んだidAccHandR
	/// </summary>
	public uint idAccHandR { get { return m_AcidAccHandR; } }
	/// <summary>
	/// 読み込んだAcc0
	/// </summary>
	public uint idAccHead0 { get { return m_AcidAccHead0; } }
	/// <summary>
	/// 読み込んだAcc1
	/// </summary>
	public uint idAccHead1 { get { return m_AcidAccHead1; } }
	/// <summary>
	/// 読み込んだAcc2
	/// </summary>
	public uint idAccHead2 { get { return m_AcidAccHead2; } }
	/// <summary>
	/// 読み込んだAcc3
	/// </summary>
	public uint idAccHead3 { get { return m_AcidAccHead3; } }
	/// <summary>
	/// 読み込んだAccBody
	/// </summary>
	public uint idAccBody { get { return m_AcidAccBody; } }
	/// <summary>
	/// 読み込んだIdAccWest
	/// </summary>
	public uint idAccWest { get { return m_AcidAccWest; } }
	/// <summary>
	/// 読み込んだAccBack
	/// </summary>
	public uint idAccBack { get { return m_AcidAccBack; } }
	/// <summary>
	/// 読み込んだAccHip
	/// </summary>
	public uint idAccHip { get { return m_AcidAccHip; } }
	/// <summary>
	/// 読み込んだAccWhole
	/// </summary>
	public uint idAccWhole { get { return m_AcidAccWhole; } }
	/// <summary>
	/// 読み込んだSpellbook
	/// </summary>
	public QmaEnums.QuizGenre isAccSpellBook { get { return m_IdAccSpellbook; } }

	/// <summary>
	/// アニメーター配列
	/// </summary>
	protected Animator[] Anims {
		get { return m_Anims; }
	}

	// Inspector側読み込み
	// m_Idxxx.csvから
	public virtual void LoadInspectorSetting()
	{
		// Rebuilds from the serialized ids. Load takes the right hand before the left, which is
		// why the arguments are passed in this order.
		Load(m_IdChara, m_AcidBody, m_AcidAccHandR, m_AcidAccHandL, m_AcidAccHead0, m_AcidAccHead1, m_AcidAccHead2, m_AcidAccHead3,
				m_AcidAccBody, m_AcidAccWest, m_AcidAccBack, m_AcidAccHip, m_AcidAccWhole, m_IdAccSpellbook);
	}


	// 読み込み・生成(同期)
	// m_Idxxxセット
	public void Load(
		QmaEnums.CharaId _idChara, uint _idBody, uint _idAccHandR, uint _idAccHandL, uint _idAccHead0, uint _idAccHead1, uint _idAccHead2,
		uint _idAccHead3, uint _idAccBody, uint _idAccWest, uint _idAccBack, uint _idAccHip, uint _idAccWhole, QmaEnums.QuizGenre _isAccSpellBook)
	{
		// Stores every id, replaces an empty head0 id with the character default, and then
		// rebuilds the whole avatar through the private Load. Example: for Riel with _idAccHead0
		// equal to 0, head0 becomes GetDefaultAccHead0's value before any part is built.
		m_IdChara	 = _idChara;

		// ACCESSARY
		m_AcidBody  = _idBody;
		m_AcidAccHandR		= _idAccHandR;
		m_AcidAccHandL		= _idAccHandL;
		m_AcidAccHead0	= _idAccHead0;
		m_AcidAccHead1	= _idAccHead1;
		m_AcidAccHead2	= _idAccHead2;
		m_AcidAccHead3		= _idAccHead3;
		m_AcidAccBody	= _idAccBody;
		m_AcidAccWest		= _idAccWest;
		m_AcidAccBack	= _idAccBack;
		m_AcidAccHip		= _idAccHip;
		m_AcidAccWhole	= _idAccWhole;
		m_IdAccSpellbook	= _isAccSpellBook;

		if (m_AcidAccHead0 == 0) {
			m_AcidAccHead0 = GetDefaultAccHead0();
		}

		if (m_AcidAccWhole == 0) {
			m_AcidAccWhole = GetDefaultAccWest();
		}
		Load();
	}

	/// <summary>
	/// Destroys all current parts, then builds in a fixed order: skeleton, body, face, glasses,
	/// head, hands, head accessories, other accessories, spellbook, and finally the Animator cache.
	/// The order matters because parts bind to bones from the skeleton, and the bare hands choose
	/// their model from the body's info.
	/// </summary>
	private void Load() {

		// Clearing first also empties m_BoneMap. MakeBoneMap fills that map with Add, which would
		// throw on the repeated bone names of a second skeleton.
		Clear();

		m_Prefix = CharaData.Get(m_IdChara).Prefix;
		m_Code = CharaData.Get(m_IdChara).GenderIdName;
		m_Code_Prefix = m_Code + "_" + m_Prefix;

		// Any "b" anywhere in the gender code selects "zzb", and anything else selects "zzg". For
		// example, a code "xb1" gives "zzb" and "xg1" gives "zzg".
		if (m_Code.IndexOf("b") >= 0) {
			m_SexCommonCode = "zzb";
		}
		else {
			m_SexCommonCode = "zzg";
		}

		// Search paths of the "avatar" category. Every part lookup below receives this list, plus
		// a lambda that appends part directories to each entry's path.
		m_AssetSearchList = QmaTable.AssetsSearchPathTable.Get("avatar");

		// ---------------------------------------
		// 骨を読んでからボーンの取得の対象となるのでskeletonが一番最初
		// / skeleton
		GameObject objSkeletonPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, "skeleton", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/chara/" + m_Code_Prefix + "/"
			};

			return strArray;
		});

		// The skeleton is attached with worldPositionStays false, so it keeps its prefab-local
		// offsets relative to this object. Position and rotation are then reset to zero
		// explicitly.
		m_ObjSkeleton = GameObject.Instantiate(objSkeletonPrefab) as GameObject;
		m_ObjSkeleton.transform.SetParent(this.transform, false);
		m_ObjSkeleton.transform.localPosition = Vector3.zero;
		m_ObjSkeleton.transform.localEulerAngles = Vector3.zero;
		// Indexes every transform under the skeleton by name, inactive ones included. BoneAssign
		// and the joint lookups of accessories depend on this map, which is why the skeleton is
		// built first.
		MakeBoneMap(m_ObjSkeleton.transform);

		// Body(Skeleton配下になるため、SkeletonPrefabロードのあと)
		// nullの時はセットしない or キャラクターデフォルトセット
		// 元々セットしていたIdは保存しておき、ロードし直しをするときはキャラクター変更などするとき
		uint _IdBody = m_AcidBody;
		// m_ObjBody is already null after Clear, and the id is zeroed here, so ChangeBody's
		// same-id shortcut cannot return early. ChangeBody stores the id again before its lookup.
		m_AcidBody = 0;
		// The body is built before hands and head. ChangeBody's own hand and head updates find no
		// objects yet and do nothing, and the later hand builds choose their model from the
		// m_InfoBody set here.
		ChangeBody(_IdBody, false);

		// アニメーションコールバック
		QmaAvatarFaceAnimReceiver avatarFaceAnimCB = m_ObjSkeleton.GetComponentInChildren<QmaAvatarFaceAnimReceiver>();

		// / x_face
		{
			// The face lookup lists three directories: the character's own, the shared
			// m_SexCommonCode one, and zzz. The face's first Renderer is handed to the skeleton's
			// QmaAvatarFaceAnimReceiver, so the skeleton prefab must contain that component.
			GameObject objFacePrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, "x_face", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/",
					paramItem.path + "model/chara/" + m_SexCommonCode + "/",
					paramItem.path + "model/chara/zzz/"
				};

				return strArray;
			});

			m_ObjFace = InstantiateAvatarParts(objFacePrefab, this.transform, false);

			Renderer faceRenderer = m_ObjFace.GetComponentInChildren<Renderer>();
			avatarFaceAnimCB.SetFaceRenderer(faceRenderer);
		}

		// / x_glasses
		{
			GameObject objGlassPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, "x_glasses", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/"
				};

				return strArray;
			});

			// Glasses are optional. A missing prefab leaves m_ObjGlass null, and
			// UpdatePartsOffState skips null parts.
			if (objGlassPrefab != null) {
				m_ObjGlass = InstantiateAvatarParts(objGlassPrefab, this.transform, false);
			}

		}

		// / x_head_def の x_head_def
		{
			GameObject objHeadPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, "x_head_def", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/"
				};

				return strArray;
			});

			m_ObjHead = InstantiateAvatarParts(objHeadPrefab, this.transform, false);
			// Sorts the head's renderers into sub-objects by name substring. "x_ribbon2" and
			// "x_head_covered2" are tested before "x_ribbon" and "x_head_covered", which they
			// contain, so a renderer named x_ribbon2 lands in Ribbon2 rather than Ribbon1. When
			// several renderers match one test, the last one wins.
			Renderer[] renderArray = m_ObjHead.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderArray) {
				if (r.gameObject.name.IndexOf("x_head_def") >= 0) {
					m_ObjHead_Def = r.gameObject;
				}
				else if (r.gameObject.name.IndexOf("x_ribbon2") >= 0) {
					m_ObjHead_Ribbon2 = r.gameObject;
				}
				else if (r.gameObject.name.IndexOf("x_ribbon") >= 0) {
					m_ObjHead_Ribbon1 = r.gameObject;
				}
				else if (r.gameObject.name.IndexOf("x_head_covered2") >= 0) {
					m_ObjHead_Coverd2 = r.gameObject;
				}
				else if (r.gameObject.name.IndexOf("x_head_covered") >= 0) {
					m_ObjHead_Coverd1 = r.gameObject;
				}
			}
		}

		// 初期化
		SetHeadConfig(HeadConfig.Def);
		// キャラクター & Hairチェック
		SetHeadConfig(GetHeadConfig());

		// Hand系
		ChangeAccHandR(m_AcidAccHandR, true);
		// Hands are built after the body so ChangeHand can read m_InfoBody. Each call also builds
		// that side's bare hand, unless the accessory id has no info row for this character.
		ChangeAccHandL(m_AcidAccHandL, true);

		// HEAD系
		ChangeAccHead0(m_AcidAccHead0, true);
		ChangeAccHead1(m_AcidAccHead1, true);
		ChangeAccHead2(m_AcidAccHead2, true);
		ChangeAccHead3(m_AcidAccHead3, true);

		// EXIT系
		ChangeAccBody(m_AcidAccBody, true);
		// Every slot is forced because its stored id already equals the requested one. Without
		// bForce, the same-id checks would return before building anything after Clear.
		ChangeAccWest(m_AcidAccWest, true);
		ChangeAccBack(m_AcidAccBack, true);
		ChangeAccHip(m_AcidAccHip, true);
		ChangeAccWhole(m_AcidAccWhole, true);

		// Called with two arguments, C# picks the overload that needs no optional parameter filled
		// in. This is therefore the synchronous ChangeAccSpellbook(id, bForce), not the callback
		// version.
		ChangeAccSpellbook(m_IdAccSpellbook, true);

		// Refreshed last so the cache includes the animators of every part built above.
		UpdateAnimators();
	}


	// 読み込み・生成(非同期)
	public AsyncParameter LoadAsync(
		QmaEnums.CharaId _idChara, uint _idBody, uint _idAccHandR, uint _idAccHandL, uint _idAccHead0, uint _idAccHead1, uint _idAccHead2,
		uint _idAccHead3, uint _idAccBody, uint _idAccWest, uint _idAccBack, uint _idAccHip, uint _idAccWhole, QmaEnums.QuizGenre _idAccSpellBook, LoadAsyncEndCallback _callback = null)
	{
		// Handles ids and clearing the same way Load does, but only the skeleton is requested
		// here. The tracker is returned at once with state None, and skeletonLoadCallBack
		// continues the build when the skeleton arrives.
		m_IdChara	 = _idChara;

		// ACCESSARY
		m_AcidBody  = _idBody;
		m_AcidAccHandR		= _idAccHandR;
		m_AcidAccHandL		= _idAccHandL;
		m_AcidAccHead0	= _idAccHead0;
		m_AcidAccHead1	= _idAccHead1;
		m_AcidAccHead2	= _idAccHead2;
		m_AcidAccHead3		= _idAccHead3;
		m_AcidAccBody	= _idAccBody;
		m_AcidAccWest		= _idAccWest;
		m_AcidAccBack	= _idAccBack;
		m_AcidAccHip		= _idAccHip;
		m_AcidAccWhole	= _idAccWhole;
		m_IdAccSpellbook	= _idAccSpellBook;

		if (m_AcidAccHead0 == 0) {
			m_AcidAccHead0 = GetDefaultAccHead0();
		}

		if (m_AcidAccWhole == 0) {
			m_AcidAccWhole = GetDefaultAccWest();
		}

		Clear();

		m_Prefix = CharaData.Get(m_IdChara).Prefix;
		m_Code = CharaData.Get(m_IdChara).GenderIdName;
		m_Code_Prefix = m_Code + "_" + m_Prefix;

		if (m_Code.IndexOf("b") >= 0) {
			m_SexCommonCode = "zzb";
		}
		else {
			m_SexCommonCode = "zzg";
		}

		m_AssetSearchList = QmaTable.AssetsSearchPathTable.Get("avatar");

		//--------------------------------------------------------
		AsyncParameter parameter = new AsyncParameter();
		parameter.callback = _callback;

		// skelton
		AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, "skeleton", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/chara/" + m_Code_Prefix + "/"
			};

			return strArray;
		});
		// If no skeleton request can be made, nothing else is loaded and the returned tracker
		// stays at None with its callback never called.
		if(req != null) {
			SingletonBehaviour<LoadAsyncCallback>.Instance.Request(req, parameter, skeletonLoadCallBack);
		}
		return parameter;
	}

	/// <summary>
	/// Runs when the skeleton asset is ready. It instantiates and indexes the skeleton as Load
	/// does, marks the tracker DispOk, and then issues every remaining part at once.
	/// </summary>
	private void skeletonLoadCallBack(LoadAsyncCallback.RequestInfo info) {

		AsyncParameter parameter = info.UserData as AsyncParameter;
		GameObject objSkeletonPrefab = info.Request.GetAsset<GameObject>();

		m_ObjSkeleton = GameObject.Instantiate(objSkeletonPrefab) as GameObject;
		m_ObjSkeleton.transform.SetParent(this.transform, false);
		m_ObjSkeleton.transform.localPosition = Vector3.zero;
		m_ObjSkeleton.transform.localEulerAngles = Vector3.zero;
		MakeBoneMap(m_ObjSkeleton.transform);

		parameter.state = AsyncState.DispOk;

		// There is one count per completion reported below: body 1, face, head and glasses 3, two
		// hands 2, four head slots 4, five torso-area slots 5, and the spellbook 1. That gives
		// 1+3+2+4+5+1 = 16. Adding or removing a part means changing this number to match.
		parameter.loadCounter = 16;

		// Body(Skeleton配下になるため、SkeletonPrefabロードのあと)
		// nullの時はセットしない or キャラクターデフォルトセット
		// 元々セットしていたIdは保存しておき、ロードし直しをするときはキャラクター変更などするとき
		uint _IdBody = m_AcidBody;
		m_AcidBody = 0;
		// The body coroutine reports only after it has reloaded both hand accessories and waited
		// for the head objects. This single count therefore covers that extra work as well.
		ChangeBodyAsync(_IdBody, false, () => {
			loadAsyncEndCheck(parameter);
		});

		// / x_face
		{
			AbAsyncLoadRequest request = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, "x_face", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/",
					paramItem.path + "model/chara/" + m_SexCommonCode + "/",
					paramItem.path + "model/chara/zzz/"
				};

				return strArray;
			});

			if(request != null) {
				SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, parameter, faceLoadCallBack);
			} else {
				// A part whose request cannot be made is counted off directly, without the Finish
				// check. A later completion performs that check.
				parameter.loadCounter--;
			}
		}

		// / x_head_def の x_head_def
		{
			AbAsyncLoadRequest request = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, "x_head_def", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/"
				};

				return strArray;
			});

			if(request != null) {
				SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, parameter, headLoadCallBack);
			} else {
				parameter.loadCounter--;
			}
		}

		// / x_glasses
		{
			AbAsyncLoadRequest request = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, "x_glasses", "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/"
				};

				return strArray;
			});

			if(request != null) {
				SingletonBehaviour<LoadAsyncCallback>.Instance.Request(request, parameter, glassLoadCallBack);
			} else { 
				parameter.loadCounter--;
			}
		}

		// Hand系
		ChangeAccHandRAsync(m_AcidAccHandR, true, () => {
			loadAsyncEndCheck(parameter);
		});
		// Each async change calls its callback on every path, including unchanged ids, empty ids
		// and ids with no info row, so each of these still counts toward the 16.
		ChangeAccHandLAsync(m_AcidAccHandL, true, () => {
			loadAsyncEndCheck(parameter);
		});

		// HEAD系
		ChangeAccHead0Async(m_AcidAccHead0, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccHead1Async(m_AcidAccHead1, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccHead2Async(m_AcidAccHead2, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccHead3Async(m_AcidAccHead3, true, () => {
			loadAsyncEndCheck(parameter);
		});

		// EXIT系
		ChangeAccBodyAsync(m_AcidAccBody, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccWestAsync(m_AcidAccWest, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccBackAsync(m_AcidAccBack, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccHipAsync(m_AcidAccHip, true, () => {
			loadAsyncEndCheck(parameter);
		});
		ChangeAccWholeAsync(m_AcidAccWhole, true, () => {
			loadAsyncEndCheck(parameter);
		});

		//魔圏チケットリスト
		ChangeAccSpellbook(m_IdAccSpellbook, true, () => {
			loadAsyncEndCheck(parameter);
		});

		// This runs before any part load has finished, so it captures only the skeleton. Each
		// async change refreshes the cache again when it completes.
		UpdateAnimators();
	}

	/// <summary>
	/// Instantiates the face and wires its renderer to the skeleton's face animation receiver. The
	/// skeleton exists here because this request is issued from skeletonLoadCallBack.
	/// </summary>
	private void faceLoadCallBack(LoadAsyncCallback.RequestInfo info) {

		AsyncParameter parameter = info.UserData as AsyncParameter;
		GameObject objFacePrefab = info.Request.GetAsset<UnityEngine.GameObject>();

		m_ObjFace = InstantiateAvatarParts(objFacePrefab, this.transform, false);

		Renderer faceRenderer = m_ObjFace.GetComponentInChildren<Renderer>();
		QmaAvatarFaceAnimReceiver avatarFaceAnimCB = m_ObjSkeleton.GetComponentInChildren<QmaAvatarFaceAnimReceiver>();
		avatarFaceAnimCB.SetFaceRenderer(faceRenderer);

		loadAsyncEndCheck(parameter);
	}

	/// <summary>
	/// Applies the same name sort as the synchronous head load, followed only by the Def
	/// configuration. The final configuration comes from the body and head accessory coroutines,
	/// which wait for these head objects before calling SetHeadConfig.
	/// </summary>
	private void headLoadCallBack(LoadAsyncCallback.RequestInfo info) {

		AsyncParameter parameter = info.UserData as AsyncParameter;
		GameObject objHeadPrefab = info.Request.GetAsset<UnityEngine.GameObject>();

		m_ObjHead = InstantiateAvatarParts(objHeadPrefab, this.transform, false);
		Renderer[] renderArray = m_ObjHead.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderArray) {
			if (r.gameObject.name.IndexOf("x_head_def") >= 0) {
				m_ObjHead_Def = r.gameObject;
			}
			else if (r.gameObject.name.IndexOf("x_ribbon2") >= 0) {
				m_ObjHead_Ribbon2 = r.gameObject;
			}
			else if (r.gameObject.name.IndexOf("x_ribbon") >= 0) {
				m_ObjHead_Ribbon1 = r.gameObject;
			}
			else if (r.gameObject.name.IndexOf("x_head_covered2") >= 0) {
				m_ObjHead_Coverd2 = r.gameObject;
			}
			else if (r.gameObject.name.IndexOf("x_head_covered") >= 0) {
				m_ObjHead_Coverd1 = r.gameObject;
			}
		}

		SetHeadConfig(HeadConfig.Def);

		loadAsyncEndCheck(parameter);
	}

	/// <summary>
	/// Counts as one completion even when no glasses prefab exists.
	/// </summary>
	private void glassLoadCallBack(LoadAsyncCallback.RequestInfo info) {

		AsyncParameter parameter = info.UserData as AsyncParameter;
		GameObject objGlassPrefab = info.Request.GetAsset<UnityEngine.GameObject>();

		if(objGlassPrefab != null) {
			m_ObjGlass = InstantiateAvatarParts(objGlassPrefab, this.transform, false);
		}

		loadAsyncEndCheck(parameter);
	}

	/// <summary>
	/// 非同期ロードの終了チェックカウントを減らし0かどうかで処理
	/// </summary>
	private void loadAsyncEndCheck(AsyncParameter _parameter) {

		// Example: with 16 pending, fifteen calls bring the counter down to 1 and return. The
		// sixteenth reaches 0, sets Finish and fires the callback once.
		_parameter.loadCounter--;

		if (0 < _parameter.loadCounter) {
			return;
		}

		// The callback runs if it is static (null Target) or if its target does not compare equal
		// to null. A destroyed UnityEngine.Object target compares equal to null through Unity's
		// overloaded Equals, so a callback on a destroyed component is dropped.
		_parameter.state = AsyncState.Finish;

		// モデル構築が完了したら引数に渡されたものを遅延呼び出し。
		// 引数が nullならもちろん何もしません。
		if (_parameter.callback != null && (_parameter.callback.Target == null || !_parameter.callback.Target.Equals(null)))
		   _parameter.callback();
	}

	/// <summary>
	/// Destroys at once rather than at the end of the frame, so a reload in the same frame starts
	/// from an empty hierarchy. The == null test uses Unity's overload, so a child already
	/// destroyed with its parent is skipped. The ref parameter clears the caller's field.
	/// </summary>
	private void SafeDestroyImmediate(ref GameObject obj) {
		if (obj == null) {
			return;
		}
		GameObject.DestroyImmediate(obj.gameObject);
		obj = null;
	}

	/// <summary>
	/// アバターパーツ削除
	/// </summary>
	public void Clear() {
		// The head sub-objects are children of m_ObjHead, so once the head is destroyed their
		// checks see null and only their fields are cleared. The skeleton is destroyed after the
		// parts that may hang from its bones.
		m_BoneMap.Clear();
		m_TransDefaultHandL = null;
		m_TransDefaultHandR = null;
		SafeDestroyImmediate(ref m_ObjBody);
		SafeDestroyImmediate(ref m_ObjFace);
		SafeDestroyImmediate(ref m_ObjHead);
		SafeDestroyImmediate(ref m_ObjHead_Def);
		SafeDestroyImmediate(ref m_ObjHead_Ribbon1);
		SafeDestroyImmediate(ref m_ObjHead_Ribbon2);
		SafeDestroyImmediate(ref m_ObjHead_Coverd1);
		SafeDestroyImmediate(ref m_ObjHead_Coverd2);
		SafeDestroyImmediate(ref m_ObjHandL);
		SafeDestroyImmediate(ref m_ObjHandR);
		SafeDestroyImmediate(ref m_ObjAccHandL);
		SafeDestroyImmediate(ref m_ObjAccHandR);
		SafeDestroyImmediate(ref m_ObjAccHead0);
		SafeDestroyImmediate(ref m_ObjAccHead1);
		SafeDestroyImmediate(ref m_ObjAccHead2);
		SafeDestroyImmediate(ref m_ObjAccHead3);
		SafeDestroyImmediate(ref m_ObjAccBody);
		SafeDestroyImmediate(ref m_ObjAccWest);
		SafeDestroyImmediate(ref m_ObjAccBack);
		SafeDestroyImmediate(ref m_ObjAccHip);
		SafeDestroyImmediate(ref m_ObjAccWhole);
		SafeDestroyImmediate(ref m_ObjAccSpellBook);
		SafeDestroyImmediate(ref m_ObjSkeleton);
	}

	/// <summary>
	/// アニメーター配列更新
	/// </summary>
	void UpdateAnimators() {
		// GetComponentsInChildren without includeInactive skips inactive objects. Animators on
		// hidden parts are left out until a refresh after they are shown.
		m_Anims = GetComponentsInChildren<Animator>();
	}

	/// <summary>
	/// メイン(キャラクター用)アニメーター取得
	/// </summary>
	/// <returns></returns>
	public Animator GetMainAnimator() {
		// Returns the Animator on the skeleton root, or null before a skeleton exists.
		if (m_ObjSkeleton == null) {
			return null;
		}
		return m_ObjSkeleton.GetComponent<Animator>();
	}

	/// <summary>
	/// アニメーションのセット(Trigger)
	/// </summary>
	/// <param name="name">Name.</param>
	public void SetAnimationTrigger(string name) {
		// Sends the trigger to every cached animator. Null entries are parts destroyed since the
		// last refresh, and they are skipped.
		foreach (Animator a in m_Anims) {
			if (a != null) {
				a.SetTrigger(name);
			}
		}
	}

	/// <summary>
	/// アニメーションTriggerチェック
	/// </summary>
	/// <returns>true：Triggerされている, false：Triggerされていない</returns>
	/// <param name="name">Name.</param>
	public bool IsAnimatorTriggerOn(string name) {
		// Reads the parameter with GetBool and returns true as soon as any animator reports it
		// set. It returns false when none does or the cache is empty.
		foreach (Animator a in m_Anims) {
			if (a != null) {
				bool ret = a.GetBool(name);
				if (ret == true) { return true; }
			}
		}
		return false;
	}

	/// <summary>
	/// アニメーションのセット(Play)
	/// </summary>
	/// <param name="name">Name.</param>
	public void PlayAnimation(string name) {
		foreach (Animator a in m_Anims) {
			if (a != null) {
				a.Play(name);
			}
		}
	}

	public void PlayAnimationState(string name) {
		foreach (Animator a in m_Anims) {
			if (a != null) {
				// Unlike PlayAnimation, this names layer 0 explicitly.
				a.Play(name, 0);
			}
		}
	}

	/// <summary>
	/// (Integer)アニメーションのセット
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="val">Value.</param>
	public void SetAnimationInteger(string name, int val) {
		foreach (Animator a in m_Anims) {
			if (a != null) {
				a.SetInteger(name, val);
			}
		}
	}


	/// <summary>
	/// キャラクターアニメーションコントローラの変更
	/// </summary>
	public void ChangeSkeletonAnimationController(string _name)
	{
		// Loads the controller by tag from the "avatar" category. It assigns it only to the first
		// cached animator whose object name contains "skeleton_", so part animators keep their
		// controllers. If no name matches, nothing changes.
		RuntimeAnimatorController  controller = AbUtil.CreateResourceTag<RuntimeAnimatorController>("avatar", _name);

		for (int i = 0; i < m_Anims.Length; i++) {

			Animator anim = m_Anims[i];
			// スケルトンアニメ以外スルー
			if (!anim.transform.name.Contains("skeleton_")) { continue;}
			anim.runtimeAnimatorController = controller;
			break;
		}
	}


	#region ==== 手のグー/パー

	/// <summary>
	/// 左手がグーなのかどうか取得
	/// </summary>
	/// <returns><c>true</c>, if hand fist L was calced, <c>false</c> otherwise.</returns>
	/// <param name="hand">Hand.</param>
	public virtual bool CalcHandFist(HANDTYPE hand) {
		// Virtual so a subclass can decide the pose. ChangeAccHand and co_ChageAccHand first store
		// the equipment-based flag, then build the bare hand from this method's result.
		if (hand == HANDTYPE.HANDTYPE_LEFT) {
			return m_bFistHandL;
		}
		return m_bFistHandR;
	}
	#endregion

	#region ==== ChangeBody

	// [BODY]を変更する
	// / x_C_SSS(SKIN)_YY
	//   	- x_C_SSS(SKIN)_YY
	//   - x_mesh_body
	//--    - x_mesh_handL(handM)
	//--   - x_mesh_handR(handM)
	// YYがBODY::Bodyで、名前からroot配下を探す。
	public void ChangeBody(uint id, bool bForce = false) {
		// Returns early only when the id is unchanged and a body object exists. bForce does not
		// bypass this check; it only affects the removal below.
		if (m_AcidBody == id && m_ObjBody != null) {
			return;
		}

		// 外す
		if (bForce || m_ObjBody != null) {
			// GameObject.Destroy is deferred to the end of the frame, so the old body stays in the
			// hierarchy until then while the new one is added.
			GameObject.Destroy(m_ObjBody);
			m_ObjBody = null;
		}

		// なかったら終了
		m_AcidBody = id;
		List<AssetBundleManager.SearchPath> searchList = QmaTable.AssetsSearchPathTable.Get("avatar");
		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListBody().FindFromItemId(m_AcidBody);
		// SelectPartsInfo picks the row for the current character. When none exists, the method
		// returns with the body removed and m_AcidBody already set to the new id.
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

		if (_Info == null) { return; }
		m_InfoBody = (QmaAvatar.AvatarPartsInfo)_Info;

		// mesh
		GameObject objMeshPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(searchList, m_InfoBody.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/acc_body/"
			};

			return strArray;
		});

		// skin
		Texture skinTexturePrefab = QmaAvatarUtil.CreatePartsResource<Texture>(searchList, m_InfoBody.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "texture/acc_body/"
			};

			return strArray;
		});

		if (objMeshPrefab != null) {
			// The body clones its materials (last argument true) before its textures are replaced.
			m_ObjBody = InstantiateAvatarParts(objMeshPrefab, this.transform, true);
			if (skinTexturePrefab != null) {

				Texture tex = null;
				// IsPrivate decides the second texture. A skin texture whose name ends in the
				// character prefix is used as it is; otherwise the character's "x_skin" texture is
				// looked up. Both textures go to ReplaceTexture together with the Alpha flag.
				if (IsPrivate(skinTexturePrefab)) {
					tex = skinTexturePrefab;
				}
				else {
					tex = CreateSkinTextureResource(searchList, "x_skin");
				}

				QmaAvatarUtil.ReplaceCubemap(m_ObjBody, m_InfoBody.nameTexture);
				QmaAvatarUtil.ReplaceTexture(m_ObjBody, skinTexturePrefab, tex, m_InfoBody.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
			}


			// The bare hands exist only after they have been built, which is not yet the case
			// during the first Load. ChangeHand applies the same Off flags when it creates them.
			if (m_ObjHandL) {
				m_ObjHandL.SetActive(!_Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffHandL));
			}

			if (m_ObjHandR) {
				m_ObjHandR.SetActive(!_Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffHandR));
			}

		}

		// Recomputes hair and hidden parts from the new body's flags. It also refreshes the
		// animator cache, since the body may bring its own animators.
		SetHeadConfig(GetHeadConfig());
		UpdatePartsOffState();
		UpdateAnimators();
	}


	/// <summary>
	/// 非同期処理
	/// </summary>
	/// <param name="id"></param>
	/// <param name="bForce"></param>
	/// <param name="callback"></param>
	public void ChangeBodyAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {

		// Completes at once when this body is already loaded. Otherwise any running body coroutine
		// is stopped, without its callback being called, and the new one starts.
		if (m_AcidBody == id && m_ObjBody != null) {
			if(callback != null) {
				callback();
			}
			return;
		}

		if(coChangeBody != null) {
			StopCoroutine(coChangeBody);
		}
		coChangeBody = co_ChageBody(id, bForce, callback);
		StartCoroutine(coChangeBody);
	}

	/// <summary>
	/// Loads the mesh and then the texture, waiting on each request, and only then swaps the body,
	/// so the old body stays in place while loading. It then waits for the bare hands, rebuilds
	/// both hand accessories, waits for the head objects, and applies the hair, hidden-part and
	/// animator updates before calling back.
	/// </summary>
	private IEnumerator co_ChageBody(uint id, bool bForce, LoadAsyncEndCallback callback = null) {
		// なかったら終了
		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListBody().FindFromItemId(id);
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

		// An id with no info row leaves the current body and m_AcidBody untouched, and still calls
		// the callback.
		if(_Info == null) {
			if (callback != null) {
				callback();
			}
			yield break;
		}

		GameObject body = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/acc_body/"
				};
				return strArray;
			});
			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				body = req.GetAsset<GameObject>();
			}
		}

		Texture tex = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "texture/acc_body/"
				};
				return strArray;
			});

			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				tex = req.GetAsset<Texture>();
			}
		}

		if (body != null) {
			// The new body inherits the old body's layer. With no previous body it gets layer 0.
			int layerNum = 0;
			if (m_ObjBody != null) {
				layerNum = m_ObjBody.layer;
				GameObject.Destroy(m_ObjBody);
				m_ObjBody = null;
			}
			m_ObjBody = InstantiateAvatarParts(body, this.transform, true);
			m_ObjBody.SetLayerRecursively(layerNum);
			m_AcidBody = id;
			m_InfoBody = _Info.Value;

			if (tex != null) {
				Texture resultTex = null;
				if (IsPrivate(tex)) {
					resultTex = tex;
				} else {
					resultTex = CreateSkinTextureResource(m_AssetSearchList, "x_skin");
				}

				QmaAvatarUtil.ReplaceCubemap(m_ObjBody, m_InfoBody.nameTexture);
				QmaAvatarUtil.ReplaceTexture(m_ObjBody, tex, resultTex, m_InfoBody.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
			}

			// 後のRHandのために待つ
			while (m_ObjHandL == null || m_ObjHandR == null) {
				yield return null;
			}

			// Hands flagged OffHandL or OffHandR by the new body are deactivated here. The hand
			// rebuild below applies the same flags to the new hand objects.
			m_ObjHandL.SetActive(!_Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffHandL));
			m_ObjHandR.SetActive(!_Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffHandR));

		}
		// Both hand accessories are reloaded after a body change, which also rebuilds the bare
		// hands from the new body's glove model. Hand loads already running finish first.
		while (coChangeAccHandL != null || coChangeAccHandR != null) {
			yield return null;
		}
		// Local flags are set by the two callbacks, so the coroutine resumes only after both hand
		// coroutines report. These completions are separate from any LoadAsync counter.
		bool finishR = false, finishL = false;
		ChangeAccHandLAsync(m_AcidAccHandL, true, () => {
			finishL = true;
		});
		ChangeAccHandRAsync(m_AcidAccHandR, true, () => {
			finishR = true;
		});

		while (!finishL || !finishR) {
			yield return null;
		}

		// Waits for the head sub-objects, which LoadAsync creates at the same time, so that
		// SetHeadConfig is not skipped by its null guard.
		while(m_ObjHead == null || m_ObjHead_Def == null || m_ObjHead_Coverd1 == null || m_ObjHead_Coverd1 == null) {
			yield return null;
		}
		SetHeadConfig(GetHeadConfig());
		UpdatePartsOffState();
		UpdateAnimators();

		if (callback != null) {
			callback();
		}
	}
	#endregion
	#region ==== ChangeAccHand

	/// <summary>
	/// [ACCESSARY]HandLを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHandL(uint id, bool bForce = false) {
		// Passes the left-hand fields by reference, so the shared ChangeAccHand updates the id,
		// instance and parent bone in place.
		ChangeAccHand(ref m_AcidAccHandL, ref m_ObjAccHandL, ref m_TransDefaultHandL, id, HANDTYPE.HANDTYPE_LEFT, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]HandRを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHandR(uint id, bool bForce = false) {
		ChangeAccHand(ref m_AcidAccHandR, ref m_ObjAccHandR, ref m_TransDefaultHandR, id, HANDTYPE.HANDTYPE_RIGHT, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// Removes the current hand accessory and records the id. For a nonzero id it loads mesh and
	/// texture, parents the mesh to the joint bone named in the info row, and marks the hand as a
	/// fist. It finally rebuilds that side's bare hand in fist or open pose; id 0 leaves the hand
	/// empty and open.
	/// </summary>
	void ChangeAccHand(ref uint idDst, ref GameObject objDst, ref Transform transDefDst, uint id, HANDTYPE lrDir, bool bForce) {
		if (!bForce && idDst == id) {
			return;
		}

		// 外す
		int layer = 0;
		if (objDst != null) {
			layer = objDst.layer;
			GameObject.Destroy(objDst);
			objDst = null;
		}
		transDefDst = null;

		idDst = id;

		bool bFist = false;
		if (idDst > 0) {
			List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListHand().FindFromItemId(idDst);
			QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

			// With no info row for this character, the method returns here after the old accessory
			// was removed. The fist flag and the bare hand are left as they were.
			if (_Info == null) { return; }

			// 左手右手チェック
			if (lrDir == HANDTYPE.HANDTYPE_LEFT) {
				if ((_Info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandL) != QmaAvatar.EquipPartsFlag.HandL) {
					; // L/Rの情報がANYだった場合は許容する(IDが16598番)
				}
			} else {
				if ((_Info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandR) != QmaAvatar.EquipPartsFlag.HandR) {
					; // L/Rの情報がANYだった場合は許容する(IDが16598番)
				}
			}

			GameObject objMeshPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {

				if(lrDir == HANDTYPE.HANDTYPE_LEFT) {
					string[] strArray = new string[] {
						paramItem.path + "model/acc_handL/"
					};
					return strArray;
				} else {
					string[] strArray = new string[] {
						paramItem.path + "model/acc_handR/"
					};
					return strArray;
				}
			});

			// The texture search lists both hand directories for either side, while the mesh
			// searches only the side's own directory.
			Texture tex = QmaAvatarUtil.CreatePartsResource<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "texture/acc_handL/",
					paramItem.path + "texture/acc_handR/"
				};
				return strArray;
			});

			if (objMeshPrefab != null) {
				// Falls back to this transform when the joint name is not in m_BoneMap. The chosen
				// parent is kept in transDefDst.
				transDefDst = m_BoneMap.ContainsKey( _Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform;
				objDst = InstantiateAvatarParts(objMeshPrefab, transDefDst, true);
				objDst.SetLayerRecursively(layer);
				if (tex != null) {
					QmaAvatarUtil.ReplaceCubemap(objDst, _Info.Value.nameTexture);
					QmaAvatarUtil.ReplaceTexture(objDst, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
				}

				bFist = true; // 装備したのでグー
			}

			// エフェクトチェック
			if (objDst != null) {
				// Object names containing "_R_" get an extra effect prefab under the accessory,
				// with a path built from the name. For example, "w_R_1" loads
				// "Effect/Prefab/wp/w_R_1_ef.prefab". A missing effect is ignored.
				int idxR = _Info.Value.nameObject.IndexOf("_R_");
				if (idxR >= 0) {
					string path = "Effect/Prefab/wp/" + _Info.Value.nameObject + "_ef.prefab";
					GameObject obj = AbUtil.CreateResourceDefault<GameObject>(path);
					if (obj != null) {
						//インスタンス生成
						GameObject objNew = GameObject.Instantiate(obj);
						objNew.transform.SetParent(objDst.transform, false);
					}
				}
			} // エフェクトチェック
		} // なかったら終了
		if (lrDir == HANDTYPE.HANDTYPE_LEFT) {
			m_bFistHandL = bFist;
		}
		else {
			m_bFistHandR = bFist;
		}

		// Read back through the virtual CalcHandFist, so an override can replace the stored pose
		// before the hand is rebuilt.
		bFist = CalcHandFist(lrDir);  // 手の状態即反映
		ChangeHand(lrDir, bFist);
	}

	void ChangeHand(HANDTYPE lrDir, bool bFist) {
		if (lrDir == HANDTYPE.HANDTYPE_LEFT) {
			ChangeHand(ref m_ObjHandL, lrDir, bFist);
		}
		else {
			ChangeHand(ref m_ObjHandR, lrDir, bFist);
		}
	}

	/// <summary>
	/// Picks the bare-hand model and skin texture from m_InfoBody's hand model and the pose, loads
	/// both, then replaces the hand object while keeping its layer. The model is searched in the
	/// character, shared and zzz directories, and a missing texture is allowed.
	/// </summary>
	void ChangeHand(ref GameObject obj, HANDTYPE lrDir, bool bFist) {
		string nameBody = CalcHandResourceName(m_InfoBody, lrDir, bFist);
		GameObject objMeshPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, nameBody, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/chara/" + m_Code_Prefix + "/",
				paramItem.path + "model/chara/" + m_SexCommonCode + "/",
				paramItem.path + "model/chara/zzz/"
			};
			return strArray;
		});

		// skin
		string nameTex = CalcHandTextureResourceName(m_InfoBody, bFist);
		Texture skinTexturePrefab = CreateSkinTextureResource(m_AssetSearchList, nameTex); //欠けてもOK

		// 外す
		int layer = 0;
		if (obj != null) {
			layer = obj.layer;
			GameObject.Destroy(obj);
			obj = null;
		}

		if (objMeshPrefab != null) {
			obj = InstantiateAvatarParts(objMeshPrefab, this.transform, false);
			obj.SetLayerRecursively(layer);
			QmaAvatarUtil.ReplaceTexture(obj, skinTexturePrefab, skinTexturePrefab, false);
		}

		// チェック
		if (obj != null) {
			// A body flagged OffHandL or OffHandR keeps that hand deactivated.
			if (m_InfoBody.HaveSpecialFlag(lrDir == HANDTYPE.HANDTYPE_LEFT ? QmaAvatar.SpecialFlag.OffHandL : QmaAvatar.SpecialFlag.OffHandR)) {
				obj.SetActive(false);
			}
		}
	}

	// 非同期処理
	public void ChangeAccHandLAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccHandAsync(ref m_AcidAccHandL, ref coChangeAccHandL, id, HANDTYPE.HANDTYPE_LEFT, bForce, callback);
	}

	public void ChangeAccHandRAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccHandAsync(ref m_AcidAccHandR, ref coChangeAccHandR, id, HANDTYPE.HANDTYPE_RIGHT, bForce, callback);
	}

	/// <summary>
	/// Unless forced, a same-id request completes immediately. Otherwise the side's running
	/// coroutine is stopped and replaced, so the latest request wins.
	/// </summary>
	void ChangeAccHandAsync(ref uint idDst, ref IEnumerator coChangeAccHand, uint id, HANDTYPE handType, bool bForce, LoadAsyncEndCallback callback) {
		if (!bForce && idDst == id) {

			if (callback != null) {
				callback();
			}

			return;
		}

		if(coChangeAccHand != null) {
			StopCoroutine(coChangeAccHand);
		}
		coChangeAccHand = co_ChageAccHand(id, handType, bForce, callback);
		StartCoroutine(coChangeAccHand);
	}

	/// <summary>
	/// Unlike ChangeAccHand, the old accessory is removed only once the new one is instantiated,
	/// through UpdateIdAndObject, which carries the layer over. After setting the fist flag it
	/// starts the bare-hand rebuild and waits for it. It then clears this side's coroutine field
	/// before calling back.
	/// </summary>
	IEnumerator co_ChageAccHand(uint id, HANDTYPE handType, bool bForce, LoadAsyncEndCallback callback) {
		
		bool bFist = false;

		if (id > 0) {
			List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListHand().FindFromItemId(id);
			QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

			if (_Info == null) {
				// Clears the side's coroutine field on this early exit too, so co_ChageBody, which
				// waits for it, can proceed.
				if (handType == HANDTYPE.HANDTYPE_LEFT) { coChangeAccHandL = null; } else { coChangeAccHandR = null; }
				if (callback != null) {
					callback();
				}
				yield break;
			}

			// 左手右手チェック
			if (handType == HANDTYPE.HANDTYPE_LEFT) {
				if ((_Info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandL) != QmaAvatar.EquipPartsFlag.HandL) {
					; // L/Rの情報がANYだった場合は許容する(IDが16598番)
				}
			} else {
				if ((_Info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandR) != QmaAvatar.EquipPartsFlag.HandR) {
					; // L/Rの情報がANYだった場合は許容する(IDが16598番)
				}
			}

			GameObject res = null;
			{
				AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {

					if(handType == HANDTYPE.HANDTYPE_LEFT) {
						string[] strArray = new string[] {
							paramItem.path + "model/acc_handL/"
						};
						return strArray;
					} else {
						string[] strArray = new string[] {
							paramItem.path + "model/acc_handR/"
						};
						return strArray;
					}
				});



				if (req != null) {
					yield return new WaitWhile(() => {
						return !req.isDone;
					});
					res = req.GetAsset<GameObject>();
				}
			}

			Texture tex = null;
			{
				AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
					string[] strArray = new string[] {
						paramItem.path + "texture/acc_handL/",
						paramItem.path + "texture/acc_handR/"
					};
					return strArray;
				});

				if (req != null) {
					yield return new WaitWhile(() => {
						return !req.isDone;
					});
					tex = req.GetAsset<Texture>();
				}
			}

			if(res != null) {
				Transform transDef = m_BoneMap.ContainsKey( _Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform;
				GameObject obj = InstantiateAvatarParts(res, transDef, true);
				if (tex != null) {
					QmaAvatarUtil.ReplaceCubemap(obj, _Info.Value.nameTexture);
					QmaAvatarUtil.ReplaceTexture(obj, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
				}

				if (handType == HANDTYPE.HANDTYPE_LEFT) {
					UpdateIdAndObject(ref m_AcidAccHandL, ref m_ObjAccHandL, id, obj);
					m_TransDefaultHandL = transDef;
				} else if(handType == HANDTYPE.HANDTYPE_RIGHT){
					UpdateIdAndObject(ref m_AcidAccHandR, ref m_ObjAccHandR, id, obj);
					m_TransDefaultHandR = transDef;
				}

				bFist = true; // 装備したのでグー
				// エフェクトチェック
				int idxR = _Info.Value.nameObject.IndexOf("_R_");
				if (idxR >= 0) {
					string path = "Effect/Prefab/wp/" + _Info.Value.nameObject + "_ef.prefab";
					GameObject resObj = AbUtil.CreateResourceDefault<GameObject>(path);
					if (resObj != null) {
						//インスタンス生成
						GameObject objNew = GameObject.Instantiate(resObj);
						objNew.transform.SetParent(obj.transform, false);
					}
				}
			}
		} else {
			// Id 0 removes the accessory and its parent bone, and the hand is then rebuilt open.
			if (handType == HANDTYPE.HANDTYPE_LEFT) {
				UpdateIdAndObject(ref m_AcidAccHandL, ref m_ObjAccHandL, id, null);
				m_TransDefaultHandL = null;
			} else if(handType == HANDTYPE.HANDTYPE_RIGHT) {
				UpdateIdAndObject(ref m_AcidAccHandR, ref m_ObjAccHandR, id, null);
				m_TransDefaultHandR = null;
			}
		}

		if (handType == HANDTYPE.HANDTYPE_LEFT) {
			m_bFistHandL = bFist;
		} else {
			m_bFistHandR = bFist;
		}

		bFist = CalcHandFist(handType);  // 手の状態即反映

		bool finish = false;
		if (handType == HANDTYPE.HANDTYPE_LEFT) {
			ChangeHandAsync(ref coChangeHandL, handType, bFist, () => {
				finish = true;
			});
		} else if (handType == HANDTYPE.HANDTYPE_RIGHT) {
			ChangeHandAsync(ref coChangeHandR, handType, bFist, () => {
				finish = true;
			});
		}

		while (!finish) {
			yield return null;
		}
		if (handType == HANDTYPE.HANDTYPE_LEFT) { coChangeAccHandL = null; } else { coChangeAccHandR = null; }

		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Stops any running bare-hand build for this side before starting a new one, so only the
	/// latest pose is applied.
	/// </summary>
	void ChangeHandAsync(ref IEnumerator coChangeHand, HANDTYPE handType, bool bFist, LoadAsyncEndCallback callback) {

		if(coChangeHand != null) {
			StopCoroutine(coChangeHand);
		}
		coChangeHand = co_ChageHand(handType, bFist, callback);
		StartCoroutine(coChangeHand);
	}

	/// <summary>
	/// Loads the hand model asynchronously and the skin texture synchronously. It instantiates the
	/// new hand before destroying the old one, and gives the new hand the old one's layer.
	/// </summary>
	IEnumerator co_ChageHand(HANDTYPE handType, bool bFist, LoadAsyncEndCallback callback) {
		string name = CalcHandResourceName(m_InfoBody, handType, bFist);
		GameObject res = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, name, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/chara/" + m_Code_Prefix + "/",
					paramItem.path + "model/chara/" + m_SexCommonCode + "/",
					paramItem.path + "model/chara/zzz/"
				};
				return strArray;
			});

			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				res = req.GetAsset<GameObject>();
			}
		}
		// skin
		string nameTex = CalcHandTextureResourceName(m_InfoBody, bFist);
		Texture tex = CreateSkinTextureResource(m_AssetSearchList, nameTex); //欠けてもOK

		if (res != null) {
			GameObject obj = InstantiateAvatarParts(res, this.transform, false);
			QmaAvatarUtil.ReplaceTexture(obj, tex, tex, false);

			int layer = 0;
			if (handType == HANDTYPE.HANDTYPE_LEFT) {
				if (m_ObjHandL != null) {
					layer = m_ObjHandL.layer;
					GameObject.Destroy(m_ObjHandL);
					m_ObjHandL = null;
				}
				m_ObjHandL = obj;
				m_ObjHandL.SetLayerRecursively(layer);
			} else {
				if (m_ObjHandR != null) {
					layer = m_ObjHandR.layer;
					GameObject.Destroy(m_ObjHandR);
					m_ObjHandR = null;
				}
				m_ObjHandR = obj;
				m_ObjHandR.SetLayerRecursively(layer);
			}

			// チェック
			if (obj != null) {
				if (m_InfoBody.HaveSpecialFlag(handType == HANDTYPE.HANDTYPE_LEFT ? QmaAvatar.SpecialFlag.OffHandL : QmaAvatar.SpecialFlag.OffHandR)) {
					obj.SetActive(false);
				}
			}


		}

		// The hand may carry animators, so the cache is refreshed before calling back.
		UpdateAnimators();

		if (callback != null) {
			callback();
		}
	}

	#region ==== ChangeHand Util

	/// <summary>
	/// [BODY]:specialからGroveの種類を判定取得
	/// </summary>
	/// <returns><c>true</c>, if grove setting was specialed, <c>false</c> otherwise.</returns>
	HANDMODEL GetHandModel(QmaAvatar.AvatarPartsInfo info) {
		// Checks flags in a fixed order and returns the first match, so a body with several hand
		// flags uses the earliest one listed. With no hand flag it returns NORMAL.
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandKakuto)) return HANDMODEL.HANDMODEL_KAKUTO;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandMedic)) return HANDMODEL.HANDMODEL_MEDIC;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandWdressW)) return HANDMODEL.HANDMODEL_WDRESS_WHITE;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandWdressP)) return HANDMODEL.HANDMODEL_WDRESS_PINK;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandWdressG)) return HANDMODEL.HANDMODEL_WDRESS_GREEN;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandArmorB)) return HANDMODEL.HANDMODEL_ARMORLE_00;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandArmorC)) return HANDMODEL.HANDMODEL_ARMORLE_01;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandArmorFull)) return HANDMODEL.HANDMODEL_ARMORFULL_01;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandMalariya)) return HANDMODEL.HANDMODEL_PMAL;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandThanders)) return HANDMODEL.HANDMODEL_PTHA;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandSamurai)) return HANDMODEL.HANDMODEL_ARMORBUSHI;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveWhite)) return HANDMODEL.HANDMODEL_WHITE;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.Hand3Rdp)) return HANDMODEL.HANDMODEL_3RDP;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.Hand3Rdp)) return HANDMODEL.HANDMODEL_3RDP;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandTekkouBlack)) return HANDMODEL.HANDMODEL_TEKKOU_BLACK;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandTekkouWhite)) return HANDMODEL.HANDMODEL_TEKKOU_WHITE;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveBlack)) return HANDMODEL.HANDMODEL_BLACK;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveBlue)) return HANDMODEL.HANDMODEL_BLUE;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveRed)) return HANDMODEL.HANDMODEL_RED;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveGreen)) return HANDMODEL.HANDMODEL_GREEN;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveYellow)) return HANDMODEL.HANDMODEL_YELLOW;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveOrange)) return HANDMODEL.HANDMODEL_ORANGE;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGroveViolet)) return HANDMODEL.HANDMODEL_VIOLET;
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HandGrovePurple)) return HANDMODEL.HANDMODEL_PURPLE;
		return HANDMODEL.HANDMODEL_NORMAL;
	}

	/// <summary>
	/// One row per HANDMODEL value: left and right model names plus a shared texture name for the
	/// open pose, then the same three for the fist pose.
	/// </summary>
	private struct HandModelInfo {
		public string modelHandLNormal;
		public string modelHandRNormal;
		public string textureNormal;
		public string modelHandLFist;
		public string modelHandRFist;
		public string textureFist;

		public HandModelInfo(
			string modelHandLNormal, string modelHandRNormal, string textureNormal,
			string modelHandLFist, string modelHandRFist, string textureFist) {
			this.modelHandLNormal = modelHandLNormal;
			this.modelHandRNormal = modelHandRNormal;
			this.textureNormal = textureNormal;
			this.modelHandLFist = modelHandLFist;
			this.modelHandRFist = modelHandRFist;
			this.textureFist = textureFist;
		}
	}

	/// <summary>
	/// Indexed by (int)HANDMODEL, so row i must match enum value i. Several rows reuse the def or
	/// kakuto meshes and differ only in their texture.
	/// </summary>
	HandModelInfo[] s_HandModelInfo = new HandModelInfo[] {
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_def_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_def_fist"),
		new HandModelInfo("x_handL_kakuto_normal",		"x_handR_kakuto_normal",		"x_hand_kakuto_normal",			"x_handL_kakuto_fist",		"x_handR_kakuto_fist",		"x_hand_kakuto_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_medic_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_medic_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_wdress_white_normal",	"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_wdress_white_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_wdress_pink_normal",	"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_wdress_pink_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_wdress_green_normal",	"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_wdress_green_fist"),
		new HandModelInfo("x_handL_kakuto_normal",		"x_handR_kakuto_normal",		"x_hand_armorle_00_normal",		"x_handL_kakuto_fist",		"x_handR_kakuto_fist",		"x_hand_armorle_00_fist"),
		new HandModelInfo("x_handL_kakuto_normal",		"x_handR_kakuto_normal",		"x_hand_armorle_01_normal",		"x_handL_kakuto_fist",		"x_handR_kakuto_fist",		"x_hand_armorle_01_fist"),
		new HandModelInfo("x_handL_kakuto_normal",		"x_handR_kakuto_normal",		"x_hand_armorfull01_normal",	"x_handL_kakuto_fist",		"x_handR_kakuto_fist",		"x_hand_armorfull01_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_pmal_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_pmal_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_ptha_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_ptha_fist"),
		new HandModelInfo("x_handL_kakuto_normal",		"x_handR_kakuto_normal",		"x_hand_armorbushi_normal",		"x_handL_kakuto_fist",		"x_handR_kakuto_fist",		"x_hand_armorbushi_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_white_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_white_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_3rdp_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_3rdp_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_tekkou_black_normal",	"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_tekkou_black_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_tekkou_white_normal",	"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_tekkou_white_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_black_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_black_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_blue_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_blue_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_red_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_red_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_green_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_green_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_yellow_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_yellow_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_orange_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_orange_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_violet_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_violet_fist"),
		new HandModelInfo("x_handL_def_normal",			"x_handR_def_normal",			"x_hand_purple_normal",			"x_handL_def_fist",			"x_handR_def_fist",			"x_hand_purple_fist"),
	};

	/// <summary>
	/// Example: a body with HandArmorB maps to HANDMODEL_ARMORLE_00 (6). Row 6 gives
	/// "x_handL_kakuto_fist" for a left fist and "x_handR_kakuto_normal" for an open right hand.
	/// </summary>
	string CalcHandResourceName(QmaAvatar.AvatarPartsInfo info, HANDTYPE lrDir, bool bFist) {
		HandModelInfo handModelInfo = s_HandModelInfo[(int)GetHandModel(info)];
		if (lrDir == HANDTYPE.HANDTYPE_LEFT) {
			if (bFist) {
				return handModelInfo.modelHandLFist;
			} else {
				return handModelInfo.modelHandLNormal;
			}
		} else {
			if (bFist) {
				return handModelInfo.modelHandRFist;
			} else {
				return handModelInfo.modelHandRNormal;
			}
		}
	}

	/// <summary>
	/// The texture does not depend on the side. Row 6 yields "x_hand_armorle_00_fist" or
	/// "x_hand_armorle_00_normal".
	/// </summary>
	string CalcHandTextureResourceName(QmaAvatar.AvatarPartsInfo info, bool bFist) {
		HandModelInfo handModelInfo = s_HandModelInfo[(int)GetHandModel(info)];
		if (bFist) {
			return handModelInfo.textureFist;
		} else  {
			return handModelInfo.textureNormal;
		}
	}

	#endregion
	#endregion

	#region ==== ChangeAccHead

	/// <summary>
	/// [ACCESSARY]HEAD0を変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHead0(uint id, bool bForce = false) {
		// In the synchronous path only head slot 0 passes bCheckHair true, so only head0 changes
		// recompute the head configuration here. Every slot still updates hidden parts and the
		// animator cache.
		ChangeAccHead(ref m_AcidAccHead0, ref m_ObjAccHead0, ref m_InfoAccHead0, id, bForce, true);
		UpdatePartsOffState();
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]HEAD1を変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHead1(uint id, bool bForce = false) {
		ChangeAccHead(ref m_AcidAccHead1, ref m_ObjAccHead1, ref m_InfoAccHead1, id, bForce, false);
		UpdatePartsOffState();
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]HEAD2を変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHead2(uint id, bool bForce = false) {
		ChangeAccHead(ref m_AcidAccHead2, ref m_ObjAccHead2, ref m_InfoAccHead2, id, bForce, false);
		UpdatePartsOffState();
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]HEAD3を変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHead3(uint id, bool bForce = false) {
		ChangeAccHead(ref m_AcidAccHead3, ref m_ObjAccHead3, ref m_InfoAccHead3, id, bForce, false);
		UpdatePartsOffState();
		UpdateAnimators();
	}

	// 各Accessory系変更(Head)
	// YYがBODY::Bodyで、名前からroot配下を探す。
	// / x_(leg|waist|head|torso|hand)_C_SSS(SKIN)_AAA
	//   	- x_(leg|waist|head|torso|hand)_C_SSS(SKIN)
	//     - (-mesh-) または Bone media_head(???)   ※mesh側はBODYのように名付ける
	// YYがBODY::Bodyで、名前からroot配下を探す。
	void ChangeAccHead(ref uint idDst, ref GameObject objDst, ref QmaAvatar.AvatarPartsInfo infoDst, uint id, bool bForce, bool bCheckHair) {
		// Removes the slot's part and stores the id. For a nonzero id with an info row, it loads
		// mesh and texture from the four head directories and parents the mesh to the joint bone
		// or this transform. The info row goes into infoDst so that IsOff and GetHeadConfig see
		// its flags.
		if (!bForce && idDst == id) {
			return;
		}

		// 外す
		int layer = 0;
		if (objDst != null) {
			layer = objDst.layer;
			GameObject.Destroy(objDst);
			objDst = null;
		}

		idDst = id;

		// Zero removes the part and clears the stored info for this slot.
		if (idDst == 0) {
			infoDst = default(QmaAvatar.AvatarPartsInfo);
			if (bCheckHair) {
				SetHeadConfig(GetHeadConfig());
			}
			return;
		}

		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListHead().FindFromItemId(idDst);
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

		if (_Info == null) { return; }
		infoDst = (QmaAvatar.AvatarPartsInfo)_Info;

		GameObject objMeshPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/acc_head00/",
				paramItem.path + "model/acc_head01/",
				paramItem.path + "model/acc_head02/",
				paramItem.path + "model/acc_head03/"
			};
			return strArray;
		});

		// テクスチャがあれば
		Texture tex = QmaAvatarUtil.CreatePartsResource<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "texture/acc_head00/",
				paramItem.path + "texture/acc_head01/",
				paramItem.path + "texture/acc_head02/",
				paramItem.path + "texture/acc_head03/"
			};
			return strArray;
		});

		if (objMeshPrefab != null) {
			objDst = InstantiateAvatarParts(objMeshPrefab, m_BoneMap.ContainsKey(_Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform, false);
			objDst.SetLayerRecursively(layer);
			if (tex != null) {
				QmaAvatarUtil.ReplaceCubemap(objDst, _Info.Value.nameTexture);
				QmaAvatarUtil.ReplaceTexture(objDst, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));

			}
		}

		// hairチェック
		if (bCheckHair) {
			SetHeadConfig(GetHeadConfig());
		}
	}

	public void ChangeAccHead0Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		
		// An empty head0 request is turned into the character default. For Riel, head0 therefore
		// cannot be emptied through this method; for other characters the default is 0 and the
		// request stays 0.
		if(id == 0) {
			id = GetDefaultAccHead0();
		}

		
		ChangeAccHeadAsync(ref m_AcidAccHead0, ref coChangeAccHead0, id, HEADTYPE.HEADTYPE_HEAD0, bForce, true, callback);
	}

	public void ChangeAccHead1Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccHeadAsync(ref m_AcidAccHead1, ref coChangeAccHead1, id, HEADTYPE.HEADTYPE_HEAD1, bForce, true, callback);
	}

	public void ChangeAccHead2Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccHeadAsync(ref m_AcidAccHead2, ref coChangeAccHead2, id, HEADTYPE.HEADTYPE_HEAD2, bForce, true, callback);
	}

	public void ChangeAccHead3Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccHeadAsync(ref m_AcidAccHead3, ref coChangeAccHead3, id, HEADTYPE.HEADTYPE_HEAD3, bForce, true, callback);
	}

	/// <summary>
	/// Completes at once for an unchanged id unless forced. Otherwise the slot's coroutine is
	/// restarted, so the latest request wins.
	/// </summary>
	void ChangeAccHeadAsync(ref uint idDst, ref IEnumerator coChangeAccHead, uint id, HEADTYPE headType, bool bForce, bool bCheckHair, LoadAsyncEndCallback callback) {
		if (!bForce && idDst == id) {
			if (callback != null) {
				callback();
			}
			return;
		}

		if(coChangeAccHead != null) {
			StopCoroutine(coChangeAccHead);
		}
		coChangeAccHead = co_ChageAccHead(id, headType, bForce, bCheckHair, callback);
		StartCoroutine(coChangeAccHead);
	}

	/// <summary>
	/// Loads mesh and texture before touching the slot, then swaps the instance and stores id and
	/// info together. When hair is checked, it waits for the head sub-objects, which may still be
	/// loading during LoadAsync, before setting the head configuration.
	/// </summary>
	IEnumerator co_ChageAccHead(uint id, HEADTYPE headType, bool bForce, bool bCheckHair, LoadAsyncEndCallback callback) {
		// Zero removes the part and clears the stored info for this slot, as in ChangeAccHead.
		if (id == 0) {
			switch (headType) {
			case HEADTYPE.HEADTYPE_HEAD0:
				UpdateIdAndObject(ref m_AcidAccHead0, ref m_ObjAccHead0, id, null);
				m_InfoAccHead0 = default(QmaAvatar.AvatarPartsInfo);
				break;
			case HEADTYPE.HEADTYPE_HEAD1:
				UpdateIdAndObject(ref m_AcidAccHead1, ref m_ObjAccHead1, id, null);
				m_InfoAccHead1 = default(QmaAvatar.AvatarPartsInfo);
				break;
			case HEADTYPE.HEADTYPE_HEAD2:
				UpdateIdAndObject(ref m_AcidAccHead2, ref m_ObjAccHead2, id, null);
				m_InfoAccHead2 = default(QmaAvatar.AvatarPartsInfo);
				break;
			case HEADTYPE.HEADTYPE_HEAD3:
				UpdateIdAndObject(ref m_AcidAccHead3, ref m_ObjAccHead3, id, null);
				m_InfoAccHead3 = default(QmaAvatar.AvatarPartsInfo);
				break;
			}
			if (bCheckHair) {
				SetHeadConfig(GetHeadConfig());
			}
			UpdatePartsOffState();
			UpdateAnimators();
			if (callback != null) {
				callback();
			}
			yield break;
		}
		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListHead().FindFromItemId(id);
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

		if (_Info == null) {
			if (callback != null) {
				callback();
			}
			yield break;
		}

		GameObject res = null; 
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/acc_head00/",
					paramItem.path + "model/acc_head01/",
					paramItem.path + "model/acc_head02/",
					paramItem.path + "model/acc_head03/"
				};
				return strArray;
			});
			if(req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				res = req.GetAsset<GameObject>();
			}
		}

		Texture tex = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "texture/acc_head00/",
					paramItem.path + "texture/acc_head01/",
					paramItem.path + "texture/acc_head02/",
					paramItem.path + "texture/acc_head03/"
				};
				return strArray;
			});
			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				tex = req.GetAsset<Texture>();
			}
		}

		// objDst stays null when the mesh failed to load. UpdateIdAndObject then still removes the
		// old part and stores the new id, and the info row is stored as well.
		GameObject objDst = null;
		if(res != null) {
			objDst = InstantiateAvatarParts(res, m_BoneMap.ContainsKey(_Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform, false);
			if (tex != null) {
				QmaAvatarUtil.ReplaceCubemap(objDst, _Info.Value.nameTexture);
				QmaAvatarUtil.ReplaceTexture(objDst, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
			}
		}

		switch (headType) {
		case HEADTYPE.HEADTYPE_HEAD0:
			UpdateIdAndObject(ref m_AcidAccHead0, ref m_ObjAccHead0, id, objDst);
			m_InfoAccHead0 = _Info.Value;
			break;
		case HEADTYPE.HEADTYPE_HEAD1:
			UpdateIdAndObject(ref m_AcidAccHead1, ref m_ObjAccHead1, id, objDst);
			m_InfoAccHead1 = _Info.Value;
			break;
		case HEADTYPE.HEADTYPE_HEAD2:
			UpdateIdAndObject(ref m_AcidAccHead2, ref m_ObjAccHead2, id, objDst);
			m_InfoAccHead2 = _Info.Value;
			break;
		case HEADTYPE.HEADTYPE_HEAD3:
			UpdateIdAndObject(ref m_AcidAccHead3, ref m_ObjAccHead3, id, objDst);
			m_InfoAccHead3 = _Info.Value;
			break;
		}

		// hairチェック
		if (bCheckHair) {
			// 後で呼ばれるものを待つ
			while (m_ObjHead == null || m_ObjHead_Def == null || m_ObjHead_Coverd1 == null || m_ObjHead_Coverd1 == null) {
				yield return null;
			}
			SetHeadConfig(GetHeadConfig());
		}

		UpdatePartsOffState();
		UpdateAnimators();

		if (callback != null) {
			callback();
		}

	}

	#endregion

	#region ==== ChangeAccEx

	/// <summary>
	/// [ACCESSARY]BODYを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccBody(uint id, bool bForce = false) {
		ChangeAccEx(ref m_AcidAccBody, ref m_ObjAccBody, id, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]WESTを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccWest(uint id, bool bForce = false) {
		ChangeAccEx(ref m_AcidAccWest, ref m_ObjAccWest, id, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]BACKを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccBack(uint id, bool bForce = false) {
		ChangeAccEx(ref m_AcidAccBack, ref m_ObjAccBack, id, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]HIPを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccHip(uint id, bool bForce = false) {
		ChangeAccEx(ref m_AcidAccHip, ref m_ObjAccHip, id, bForce);
		UpdateAnimators();
	}

	/// <summary>
	/// [ACCESSARY]WHOLEを変更
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void ChangeAccWhole(uint id, bool bForce = false) {
		ChangeAccEx(ref m_AcidAccWhole, ref m_ObjAccWhole, id, bForce);
		UpdateAnimators();
	}

	// その他Accessory系変更
	// (EXTYPE::-)
	//--- ACC_BASIC 
	//---   - x_SSSSSS_EXTYPE(???)
	//---     - x_SSSSSS_EXTYPE
	// YYがACCESSARYでityenで、名前からroot配下を探す。
	//--- ACC_TORSO
	//--- x_SSSSSS_EXTYPE
	//-----   - x_SSSSSS_EXTYPE
	void ChangeAccEx(ref uint idDst, ref GameObject objDst, uint id, bool bForce) {
		// Shared by the five torso-area slots; a slot is only the field pair passed by reference.
		// Every slot searches acc_EXbasic and acc_EXtorso, and the removed part's layer is kept.
		// No info row is stored, so these parts never affect hair or hidden-part flags.
		if (!bForce && idDst == id) {
			return;
		}

		// 外す
		int layer = 0;
		if (objDst != null) {
			layer = objDst.layer;
			GameObject.Destroy(objDst);
			objDst = null;
		}

		idDst = id;

		if (idDst == 0) {
			return;
		}

		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListAccessary().FindFromItemId(idDst);
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);

		if (_Info == null) { return; }

		GameObject objMeshPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/acc_EXbasic/",
				paramItem.path + "model/acc_EXtorso/"
			};
			return strArray;
		});
		Texture tex = QmaAvatarUtil.CreatePartsResource<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "texture/acc_EXbasic/",
				paramItem.path + "texture/acc_EXtorso/"
			};
			return strArray;
		});

		if (objMeshPrefab != null) {
			objDst = InstantiateAvatarParts(objMeshPrefab, m_BoneMap.ContainsKey(_Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform, false);
			objDst.SetLayerRecursively(layer);
			if (tex != null) {
				QmaAvatarUtil.ReplaceCubemap(objDst, _Info.Value.nameTexture);
				QmaAvatarUtil.ReplaceTexture(objDst, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));

			}
		}
	}
	#endregion

	#region ==== ChangeAccSpellbook

	/// <summary>
	/// Maps the genre to a fixed left-hand book prefab and parents it to the "LeftHand_Book" bone
	/// when present, otherwise to this transform. Genres outside the eight listed throw.
	/// </summary>
	public void ChangeAccSpellbook(QmaEnums.QuizGenre id, bool bForce = false) {
		if (!bForce && m_IdAccSpellbook == id) {
			return;
		}

		// 外す
		int layer = 0;
		if (m_ObjAccSpellBook != null) {
			layer = m_ObjAccSpellBook.layer;
			GameObject.Destroy(m_ObjAccSpellBook);
			m_ObjAccSpellBook = null;
		}

		m_IdAccSpellbook = id;
		string _prefabName = string.Empty;
		switch (m_IdAccSpellbook) {

		case QmaEnums.QuizGenre.Nongenre:
			_prefabName = "book01_000_L";
			break;
		case QmaEnums.QuizGenre.Sports:
			_prefabName = "book01_001_L";
			break;
		case QmaEnums.QuizGenre.Rikei:
			_prefabName = "book01_002_L";
			break;
		case QmaEnums.QuizGenre.Bunkei:
			_prefabName = "book01_003_L";
			break;
		case QmaEnums.QuizGenre.Shakai:
			_prefabName = "book01_004_L";
			break;
		case QmaEnums.QuizGenre.Lifestyle:
			_prefabName = "book01_005_L";
			break;
		case QmaEnums.QuizGenre.Geinou:
			_prefabName = "book01_006_L";
			break;
		case QmaEnums.QuizGenre.Anime:
			_prefabName = "book01_007_L";
			break;
		default:
			throw new Exception();
		}

		GameObject objPrefab = QmaAvatarUtil.CreatePartsResource<GameObject>(m_AssetSearchList, _prefabName, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
			string[] strArray = new string[] {
				paramItem.path + "model/acc_handL/",
				paramItem.path + "model/acc_handR/"
			};
			return strArray;
		});


		if (objPrefab != null) {

			string nameBody = "LeftHand_Book";
			m_ObjAccSpellBook = InstantiateAvatarParts(objPrefab, m_BoneMap.ContainsKey(nameBody) ? m_BoneMap[nameBody] : this.transform, false);
			m_ObjAccSpellBook.SetLayerRecursively(layer);
		}
		UpdateAnimators();
	}

	// 非同期処理
	public void ChangeAccBodyAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccExAsync(ref m_AcidAccBody, ref coChangeAccBody, id, EXTYPE.EXTYPE_BODY, bForce, callback);
	}

	public void ChangeAccWestAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccExAsync(ref m_AcidAccWest, ref coChangeAccWest, id, EXTYPE.EXTYPE_WEST, bForce, callback);
	}

	public void ChangeAccBackAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccExAsync(ref m_AcidAccBack, ref coChangeAccBack, id, EXTYPE.EXTYPE_BACK, bForce, callback);
	}

	public void ChangeAccHipAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		ChangeAccExAsync(ref m_AcidAccHip, ref coChangeAccHip, id, EXTYPE.EXTYPE_HIP, bForce, callback);
	}

	public void ChangeAccWholeAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null) {

		// GetDefaultAccWhole returns 0, so with the shown defaults this substitution keeps 0 and
		// the slot is emptied.
		if(id == 0) {
			id = GetDefaultAccWhole();
		}

		ChangeAccExAsync(ref m_AcidAccWhole, ref coChangeAccWhole, id, EXTYPE.EXTYPE_WHOLE, bForce, callback);
	}

	/// <summary>
	/// Completes at once for an unchanged id unless forced. Otherwise the slot's coroutine is
	/// stopped and replaced.
	/// </summary>
	void ChangeAccExAsync(ref uint idDst, ref IEnumerator coChangeAccEx, uint id, EXTYPE exType, bool bForce, LoadAsyncEndCallback callback) {
		if (!bForce && idDst == id) {
			if (callback != null) {
				callback();
			}

			return;
		}

		if(coChangeAccEx != null) {
			StopCoroutine(coChangeAccEx);
		}
		coChangeAccEx = co_ChageAccEx(id, exType, bForce, callback);
		StartCoroutine(coChangeAccEx);
	}

	/// <summary>
	/// exType only selects which field pair receives the result; loading is the same for every
	/// slot. If the mesh fails to load, the slot keeps its old part and id.
	/// </summary>
	IEnumerator co_ChageAccEx(uint id, EXTYPE exType, bool bForce, LoadAsyncEndCallback callback) {
		// Zero removes the part, as in ChangeAccEx.
		if (id == 0) {
			switch (exType) {
			case EXTYPE.EXTYPE_BODY:
				UpdateIdAndObject(ref m_AcidAccBody, ref m_ObjAccBody, id, null);
				break;
			case EXTYPE.EXTYPE_WEST:
				UpdateIdAndObject(ref m_AcidAccWest, ref m_ObjAccWest, id, null);
				break;
			case EXTYPE.EXTYPE_BACK:
				UpdateIdAndObject(ref m_AcidAccBack, ref m_ObjAccBack, id, null);
				break;
			case EXTYPE.EXTYPE_HIP:
				UpdateIdAndObject(ref m_AcidAccHip, ref m_ObjAccHip, id, null);
				break;
			case EXTYPE.EXTYPE_WHOLE:
				UpdateIdAndObject(ref m_AcidAccWhole, ref m_ObjAccWhole, id, null);
				break;
			}
			UpdateAnimators();
			if (callback != null) {
				callback();
			}
			yield break;
		}
		List<QmaAvatar.AvatarPartsInfo> infoList = QmaAvatar.GetAvatarPartsInfoListAccessary().FindFromItemId(id);
		QmaAvatar.AvatarPartsInfo? _Info = SelectPartsInfo(infoList);


		if (_Info == null) {
			if (callback != null) {
				callback();
			}
			yield break;
		}

		GameObject res = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, _Info.Value.nameObject, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/acc_EXbasic/",
					paramItem.path + "model/acc_EXtorso/"
				};
				return strArray;
			});
			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				res = req.GetAsset<GameObject>();
			}
		}

		Texture tex = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<Texture>(m_AssetSearchList, _Info.Value.nameTexture, "png", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "texture/acc_EXbasic/",
					paramItem.path + "texture/acc_EXtorso/"
				};
				return strArray;
			});
			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				tex = req.GetAsset<Texture>();
			}
		}

		if(res != null) {
			GameObject obj = InstantiateAvatarParts(res, m_BoneMap.ContainsKey(_Info.Value.nameJoint) ? m_BoneMap[_Info.Value.nameJoint] : this.transform, false);
			if (tex != null) {
				QmaAvatarUtil.ReplaceCubemap(obj, _Info.Value.nameTexture);
				QmaAvatarUtil.ReplaceTexture(obj, tex, null, _Info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
			}

			switch (exType) {
			case EXTYPE.EXTYPE_BODY:
				UpdateIdAndObject(ref m_AcidAccBody, ref m_ObjAccBody, id, obj);
				break;
			case EXTYPE.EXTYPE_WEST:
				UpdateIdAndObject(ref m_AcidAccWest, ref m_ObjAccWest, id, obj);
				break;
			case EXTYPE.EXTYPE_BACK:
				UpdateIdAndObject(ref m_AcidAccBack, ref m_ObjAccBack, id, obj);
				break;
			case EXTYPE.EXTYPE_HIP:
				UpdateIdAndObject(ref m_AcidAccHip, ref m_ObjAccHip, id, obj);
				break;
			case EXTYPE.EXTYPE_WHOLE:
				UpdateIdAndObject(ref m_AcidAccWhole, ref m_ObjAccWhole, id, obj);
				break;
			}
		}
		UpdateAnimators();

		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Only calls that pass a third argument reach this overload. Two-argument calls resolve to the
	/// synchronous one, as in Load.
	/// </summary>
	public void ChangeAccSpellbook(QmaEnums.QuizGenre id, bool bForce = false, LoadAsyncEndCallback callback = null) {
		if (!bForce && m_IdAccSpellbook == id) {
			if (callback != null) {
				callback();
			}

			return;
		}

		if(coChangeAccSpellBook != null) {
			StopCoroutine(coChangeAccSpellBook);
		}
		coChangeAccSpellBook = co_ChageAccSpellbook(id, EXTYPE.EXTYPE_SPELLBOOK, bForce, callback);
		StartCoroutine(coChangeAccSpellBook);
	}

	/// <summary>
	/// The book prefab is searched in the hand accessory directories and parented to
	/// "LeftHand_Book" or this transform. The id is stored, and the old book replaced with its
	/// layer kept, only when the prefab loads.
	/// </summary>
	IEnumerator co_ChageAccSpellbook(QmaEnums. QuizGenre id, EXTYPE exType, bool bForce, LoadAsyncEndCallback callback) {

		string prefab_name = string.Empty;
		switch (id) {

		case QmaEnums.QuizGenre.Nongenre:
			prefab_name = "book01_000_L";
			break;
		case QmaEnums.QuizGenre.Sports:
			prefab_name = "book01_001_L";
			break;
		case QmaEnums.QuizGenre.Rikei:
			prefab_name = "book01_002_L";
			break;
		case QmaEnums.QuizGenre.Bunkei:
			prefab_name = "book01_003_L";
			break;
		case QmaEnums.QuizGenre.Shakai:
			prefab_name = "book01_004_L";
			break;
		case QmaEnums.QuizGenre.Lifestyle:
			prefab_name = "book01_005_L";
			break;
		case QmaEnums.QuizGenre.Geinou:
			prefab_name = "book01_006_L";
			break;
		case QmaEnums.QuizGenre.Anime:
			prefab_name = "book01_007_L";
			break;
		default:
			throw new Exception();
		}

		GameObject res = null;
		{
			AbAsyncLoadRequest req = QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(m_AssetSearchList, prefab_name, "prefab", m_Prefix, m_SexCommonCode, (AssetBundleManager.SearchPath paramItem) => {
				string[] strArray = new string[] {
					paramItem.path + "model/acc_handL/",
					paramItem.path + "model/acc_handR/"
				};
				return strArray;
			});
			if (req != null) {
				yield return new WaitWhile(() => {
					return !req.isDone;
				});
				res = req.GetAsset<GameObject>();
			}
		}

		if(res != null) {
			string nameBody = "LeftHand_Book";
			GameObject obj = InstantiateAvatarParts(res, m_BoneMap.ContainsKey(nameBody) ? m_BoneMap[nameBody] : this.transform, false);
			UpdateIdAndObject(ref m_IdAccSpellbook, ref m_ObjAccSpellBook, id, obj);
		}
		UpdateAnimators();

		if (callback != null) {
			callback();
		}
	}

	#endregion

	// パーツの表示・非表示反映
	void UpdatePartsOffState() {
		// Hides head, glasses or face when the body or any head accessory carries the matching Off
		// flag. Because this runs after SetHeadConfig, an OffHair flag on a head accessory wins
		// even when the body's covered flag made GetHeadConfig activate a covered head.
		if (m_ObjHead) {
			m_ObjHead.SetActive(!IsOffHair());
		}

		if (m_ObjGlass) {
			m_ObjGlass.SetActive(!IsOffGlass());
		}

		if (m_ObjFace) {
			m_ObjFace.SetActive(!IsOffFace());
		}
	}

	/// <summary>
	/// Generic so it serves both uint slots and the QuizGenre spellbook. It destroys the previous
	/// instance and adopts obj, which may be null to empty the slot. The adopted object gets the
	/// previous instance's layer, or 0 if there was none.
	/// </summary>
	void UpdateIdAndObject<IdType>(ref IdType idDst, ref GameObject objDst, IdType id, GameObject obj) {
		int layer = 0;
		if (objDst != null) {
			layer = objDst.layer;
			GameObject.Destroy(objDst);
			objDst = null;
		}
		idDst = id;
		objDst = obj;

		if (objDst != null) {
			objDst.SetLayerRecursively(layer);
		}
	}

	/// <summary>
	/// 髪の毛を表示indept
	/// </summary>
	/// <returns><c>true</c>, if off hair index was possible, <c>false</c> otherwise.</returns>
	bool IsOffHair() { return IsOff(QmaAvatar.SpecialFlag.OffHair); }
	bool IsOffGlass() { return IsOff(QmaAvatar.SpecialFlag.OffGlass); }
	bool IsOffFace() { return IsOff(QmaAvatar.SpecialFlag.OffFace); }
	/// <summary>
	/// ORs the flag across the body and all four head slots. An emptied head slot holds default
	/// info.
	/// </summary>
	bool IsOff(QmaAvatar.SpecialFlag flag) {
		bool bOff = false;

		bOff |= m_InfoBody.HaveSpecialFlag(flag);
		bOff |= m_InfoAccHead0.HaveSpecialFlag(flag);
		bOff |= m_InfoAccHead1.HaveSpecialFlag(flag);
		bOff |= m_InfoAccHead2.HaveSpecialFlag(flag);
		bOff |= m_InfoAccHead3.HaveSpecialFlag(flag);

		return bOff;
	}
	#endregion

	#region ==== private method

	// リソース生成
	Texture CreateSkinTextureResource(List<AssetBundleManager.SearchPath> aspItemList, string name) {
		// For each search path in order, tries the character directory with the m_Prefix file
		// prefix, then the shared directory, then zzz, and returns the first texture found.
		// Example: with "x_skin", m_Code_Prefix "c_p" and prefix "p", it first checks path +
		// "texture/chara/c_p/p_x_skin.png". Returns null when nothing is found.
		for (int i = 0; i < aspItemList.Count; i++) {
			string pathResourceTag = aspItemList[i].path + "texture/chara/" + m_Code_Prefix + "/" + m_Prefix + "_" + name + ".png";
			if (AssetBundleManager.ContainsResource(aspItemList[i].ab, pathResourceTag)) {
				return AssetBundleManager.CreateResource<Texture>(aspItemList[i].ab, pathResourceTag);
			}
			pathResourceTag = aspItemList[i].path + "texture/chara/" + m_SexCommonCode + "/" + m_SexCommonCode + "_" + name + ".png";
			if (AssetBundleManager.ContainsResource(aspItemList[i].ab, pathResourceTag)) {
				return AssetBundleManager.CreateResource<Texture>(aspItemList[i].ab, pathResourceTag);
			}
			pathResourceTag = aspItemList[i].path + "texture/chara/zzz/zzz_" + name + ".png";
			if (AssetBundleManager.ContainsResource(aspItemList[i].ab, pathResourceTag)) {
				return AssetBundleManager.CreateResource<Texture>(aspItemList[i].ab, pathResourceTag);
			}
		}
		return null;
	}

	// << Object生成共通化 >>
	// パーツオブジェクト生成
	GameObject InstantiateAvatarParts(GameObject res, Transform parent, bool bCloneMaterial) {
		// Parts whose root has no Animator are skinned to the shared skeleton by BoneAssign, and a
		// direct child named "daiza" is removed. Parts with their own Animator keep their own
		// bones. Transform.Find with a plain name looks only at direct children.
		GameObject obj = GameObject.Instantiate(res, parent, false) as GameObject;
		
		Animator animator = obj.GetComponent<Animator>();
		if (animator == null) {
			BoneAssign(obj);

			// daizaは削除
			Transform trDaiza = obj.transform.Find("daiza");
			if (trDaiza != null) {
				GameObject.Destroy(trDaiza.gameObject);
			}

		}

		// Material複製(パーツはShader変更を含めSharedでは多いため実体化する)
		if (bCloneMaterial) {
			// Cloning gives the part its own material instances, so changes made to them later do
			// not reach the shared prefab materials.
			QmaAvatarUtil.CloneMaterials(obj);
		}
		return obj;
	}

	// ハイブリッドの対象システム
	// CHARAindexの対象キャラのパーツ情報list
	// 単純モデルの場合に使用
	// avatarPartsList.csv専用
	QmaAvatar.AvatarPartsInfo? SelectPartsInfo(List<QmaAvatar.AvatarPartsInfo> list) {
		// Picks the info row for the current character, passing the character id cast to uint.
		return AvatarPartsInfoList.SelectPartsInfo(list, (uint)m_IdChara);
	}

	// ボーン取得名称マップ生成
	void MakeBoneMap(Transform root) {
		// Includes inactive transforms. Names must be unique, since Dictionary.Add throws on a
		// repeated key.
		Transform[] transArray = root.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < transArray.Length; i++) {
			m_BoneMap.Add(transArray[i].name, transArray[i]);
		}
	}

	// ボーンアサイン
	void BoneAssign(GameObject obj) {
		// Rebuilds each SkinnedMeshRenderer's bone array by name against m_BoneMap, keeping the
		// indices the mesh weights refer to. Bones without a match, and null entries, become null.
		// Example: a part bone named "Spine" is replaced at the same index by the skeleton's
		// "Spine" transform, and the root bone is replaced only when its name is found.
		SkinnedMeshRenderer[] smrArray = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		for (int i = 0; i < smrArray.Length; i++) {
			// ボーン更新対象になるオブジェクト
			Transform[] target = new Transform[smrArray[i].bones.Length];

			for (int ii = 0; ii < target.Length; ii++) {
				if (smrArray[i].bones[ii] == null) {
					continue;
				}

				if (m_BoneMap.ContainsKey(smrArray[i].bones[ii].name)) {
					target[ii] = m_BoneMap[smrArray[i].bones[ii].name];

				}
				else {
					target[ii] = null;
				}
			}

			if (smrArray[i].rootBone != null) {
				if (m_BoneMap.ContainsKey(smrArray[i].rootBone.name)) {
					smrArray[i].rootBone = m_BoneMap[smrArray[i].rootBone.name];

				}
			}
			// The bones getter returns a copy, so the new array takes effect only through this
			// assignment.
			smrArray[i].bones = target;
		}
	}

	// 髪の処理
	HeadConfig GetHeadConfig() {
		// 何もなければDef
		// キャラクターに関係なく被り物があれば被り物
		HeadConfig ret = CalcHeadConfig(m_InfoBody);
		// A covered configuration from the body returns at once. Otherwise the highest value
		// across body and head slots wins. Example: body Def (0), head0 Covered1 (1) and head1
		// OffRibbon1 (3) give 3, so the ribbon-off configuration replaces a head accessory's
		// covering.
		if (ret == HeadConfig.Covered1 || ret == HeadConfig.Covered2) {
			return ret;
		}
		ret = (HeadConfig)Math.Max((int)ret, (int)CalcHeadConfig(m_InfoAccHead0));
		ret = (HeadConfig)Math.Max((int)ret, (int)CalcHeadConfig(m_InfoAccHead1));
		ret = (HeadConfig)Math.Max((int)ret, (int)CalcHeadConfig(m_InfoAccHead2));
		ret = (HeadConfig)Math.Max((int)ret, (int)CalcHeadConfig(m_InfoAccHead3));
		return ret;
	}

	// 髪の処理
	HeadConfig CalcHeadConfig(QmaAvatar.AvatarPartsInfo info) {
		// オフなら常にオフ
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffHair)) {
			// Precedence within one row is OffHair, then Covered1, then Covered2, then the current
			// character's ribbon flags. A character without a case, or a row without its flag,
			// gives Def.
			return HeadConfig.OffAll;
		}

		// 好きに被り物があるならかぶり物
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HairCoverd1)) {
			return HeadConfig.Covered1;
		}
		if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.HairCoverd2)) {
			return HeadConfig.Covered2;
		}

		// 後は好きなキャラクターのものならキャラクター用
		HeadConfig ret = HeadConfig.Def;
		switch (m_IdChara) {
		case QmaEnums.CharaId.Leon:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonLeo)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Serious:
			// セリオスは無し
			break;
		case QmaEnums.CharaId.Kaile:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonKai)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Lask:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonLas)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Thanders:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonTha)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Taiga:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonTai)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Yu:
			// ユウは無し
			break;
		case QmaEnums.CharaId.Hald:
			// 主人公は無し
			break;
		case QmaEnums.CharaId.Rick:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonRic)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Ruquia:
			// ルキアは無し
			break;
		case QmaEnums.CharaId.Shalon:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonSha)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Clala:
			// クララは無し
			break;
		case QmaEnums.CharaId.Aloe:
			// For characters with two ribbons, both flags give OffRibbon1_2, and a single flag
			// turns off only the matching ribbon.
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonAlo1) && info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonAlo2)) {
				ret = HeadConfig.OffRibbon1_2;
			} else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonAlo1)) {
				ret = HeadConfig.OffRibbon1;
			} else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonAlo2)) {
				ret = HeadConfig.OffRibbon2;
			}
			break;
		case QmaEnums.CharaId.Malariya:
			// マラリヤは無し
			break;
		case QmaEnums.CharaId.Yuri:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonYur1) && info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonYur2)) {
				ret = HeadConfig.OffRibbon1_2;
			}
			else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonYur1)) {
				ret = HeadConfig.OffRibbon1;
			}
			else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonYur2)) {
				ret = HeadConfig.OffRibbon2;
			}
			break;
		case QmaEnums.CharaId.Yangyang:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonYan)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Riel:
			// リエルは無し
			break;
		case QmaEnums.CharaId.Aiko:
			// アイコは無し
			break;
		case QmaEnums.CharaId.Media:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonMed)) {
				ret = HeadConfig.OffRibbon1;
			}
			break;
		case QmaEnums.CharaId.Myu:
			if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonMyu1) && info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonMyu2)) {
				ret = HeadConfig.OffRibbon1_2;
			}
			else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonMyu1)) {
				ret = HeadConfig.OffRibbon1;
			}
			else if (info.HaveSpecialFlag(QmaAvatar.SpecialFlag.OffRibbonMyu2)) {
				ret = HeadConfig.OffRibbon2;
			}
			break;
		case QmaEnums.CharaId.Maya:
			// マヤは無し
			break;
		default:
			break;
		}
		return ret;
	}

	void SetHeadConfig(HeadConfig config) {
		// Does nothing until the head and its default and covered sub-objects exist, which is why
		// the async coroutines wait for them. Every case except OffAll sets the full visibility of
		// the sub-objects; OffAll only hides m_ObjHead, leaving the children as the previous
		// configuration set them.
		if (!m_ObjHead || !m_ObjHead_Def || !m_ObjHead_Coverd1 || !m_ObjHead_Coverd1) {
			return;
		}

		switch (config) {
		case HeadConfig.Def:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(true);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(true); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(true); }
			m_ObjHead_Coverd1.SetActive(false);
			m_ObjHead_Coverd2.SetActive(false);
			break;
		case HeadConfig.Covered1:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(false);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(false); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(false); }
			m_ObjHead_Coverd1.SetActive(true);
			m_ObjHead_Coverd2.SetActive(false);
			break;
		case HeadConfig.Covered2:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(false);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(false); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(false); }
			m_ObjHead_Coverd1.SetActive(false);
			m_ObjHead_Coverd2.SetActive(true);
			break;
		case HeadConfig.OffRibbon1:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(true);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(false); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(true); }
			m_ObjHead_Coverd1.SetActive(false);
			m_ObjHead_Coverd2.SetActive(false);
			break;
		case HeadConfig.OffRibbon2:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(true);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(true); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(false); }
			m_ObjHead_Coverd1.SetActive(false);
			m_ObjHead_Coverd2.SetActive(false);
			break;
		case HeadConfig.OffRibbon1_2:
			m_ObjHead.SetActive(true);
			m_ObjHead_Def.SetActive(true);
			if (m_ObjHead_Ribbon1 != null) { m_ObjHead_Ribbon1.SetActive(false); }
			if (m_ObjHead_Ribbon2 != null) { m_ObjHead_Ribbon2.SetActive(false); }
			m_ObjHead_Coverd1.SetActive(false);
			m_ObjHead_Coverd2.SetActive(false);
			break;
		case HeadConfig.OffAll:
			m_ObjHead.SetActive(false);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Splits the texture name at underscores and compares the last token with m_Prefix. Example:
	/// with prefix "p", "a_b_p" is private and "a_b_q" is not. Split always returns at least one
	/// element.
	/// </summary>
	bool IsPrivate(Texture tex) {
		string[] strings = tex.name.Split('_');
		if (strings.Length > 0 && strings[strings.Length - 1] == m_Prefix) {
			return true;
		}
		return false;
	}

	#endregion

	/// <summary>
	/// Sets every slot from its default getter and rebuilds through the private Load. m_IdChara is
	/// kept, so the character-dependent defaults use the current character.
	/// </summary>
	public void LoadDefaultSet()
	{
		m_AcidBody = GetDefaultBody();
		m_AcidAccHead0 = GetDefaultAccHead0();
		m_AcidAccHead1 = GetDefaultAccHead1();
		m_AcidAccHead2 = GetDefaultAccHead2();
		m_AcidAccHead3 = GetDefaultAccHead3();
		m_AcidAccHandL = GetDefaultAccHandL();
		m_AcidAccHandR = GetDefaultAccHandR();
		m_AcidAccBody = GetDefaultAccBody();
		m_AcidAccWest = GetDefaultAccWest();
		m_AcidAccBack = GetDefaultAccBack();
		m_AcidAccHip = GetDefaultAccHip();
		m_AcidAccWhole = GetDefaultAccWhole();
		m_IdAccSpellbook = GetDefaultAccSpellbook();

		Load();

	}

	/// <summary>
	/// Returns a fixed body id, the same for every character.
	/// </summary>
	public uint GetDefaultBody()
	{
        //春服
        return 343; 
	}

	public uint GetDefaultAccHandL()
	{
		return 0;
	}

	public uint GetDefaultAccHandR()
	{
		return 0;
	}

	/// <summary>
	/// Only Riel gets a nonzero default. Load and ChangeAccHead0Async substitute it for a head0 id
	/// of 0.
	/// </summary>
	public uint GetDefaultAccHead0()
	{

		switch (m_IdChara) {

		case QmaEnums.CharaId.Riel:
			return 10339; //ティアラ(リエルだけ付ける)

		default:
			return 0;

		}

	}

	public uint GetDefaultAccHead1()
	{
		return 0;
	}

	public uint GetDefaultAccHead2()
	{
		return 0;
	}

	public uint GetDefaultAccHead3()
	{
		return 0;
	}

	public uint GetDefaultAccBody()
	{
		return 0;
	}

	/// <summary>
	/// Only Riel, Aiko and Media get a nonzero default here; every other character gets 0.
	/// </summary>
	public uint GetDefaultAccWest()
	{
		switch (m_IdChara) {

		case QmaEnums.CharaId.Riel:
			return 30011; //ドレスポンチョ(リエルだけ付ける)
		case QmaEnums.CharaId.Aiko:
			return 30322; //白衣
		case QmaEnums.CharaId.Media:
			return 30323; //医療ベルト
		default:
			return 0;

		}
	}

	public uint GetDefaultAccBack()
	{
		return 0;
	}

	public uint GetDefaultAccHip()
	{
		return 0;
	}

	public uint GetDefaultAccWhole()
	{
		return 0;
	}

	/// <summary>
	/// Nongenre maps to a listed book prefab, so the default spellbook never reaches the throwing
	/// branch.
	/// </summary>
	public QmaEnums.QuizGenre GetDefaultAccSpellbook()
	{
		return QmaEnums.QuizGenre.Nongenre;
	}
}
