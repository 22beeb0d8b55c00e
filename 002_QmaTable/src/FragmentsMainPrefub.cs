/*
 * Builds the main fragment card. Rarity is mapped to a card prefab path, the prefab is loaded
 * either directly or through the LoadAsyncCallback singleton, and the illustration is set from
 * "Card/<name>_th.png". On the async path, CreateMainFragmentsNode instantiates the prefab, calls
 * SetData to reset the display and create the gauge, starts the sprite load, and gives the object
 * to the caller before the sprite arrives. Instances expose the exp gauge and switches for the
 * level and rank displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// WeaponMainPrefubを元に作成。
/// </summary>
public class FragmentsMainPrefub : MonoBehaviour
{

	[SerializeField]
	[NotNull]
	[Header("GameObjects")]
	private GameObject m_fragmentsObj;
	[SerializeField][NotNull] private Image m_fragmentsCardImage;
	[SerializeField] private GameObject m_fragmentsLevelObj;
	[SerializeField][NotNull] private Transform m_levelGaugeExpRoot;
	[SerializeField][NotNull] private Image m_rankImage;
	private bool m_bDataInputed = false;
	private bool m_bIconLoaded = false;
	private QMAGaugeExp m_levelGaugeExp;
	private QmaFragmentsData m_instanceData = new QmaFragmentsData();

	public QmaFragmentsData InstanceData {
		get {
			return m_instanceData;
		}
	}


	public Sprite Icon {
		get {
			var dstImage = m_fragmentsCardImage.GetComponent<Image>();
			return dstImage.sprite;
		}
		set {
			var dstImage = m_fragmentsCardImage.GetComponent<Image>();
			dstImage.sprite = value;
		}
	}
	public void Awake() {

	}
	public static string GetFragmentsMainPrefubPath(QmaEnums.Rarity rarity) {
		string CARDSET_ROOT = "SceneData/Common/";
		string EXTENTION = ".prefab";
		var cardUtilCardRootWeapon = "Card_N";
		string resPath = string.Empty;

		// A rarity without a case keeps Card_N; SuperRare gives "SceneData/Common/Card_SR.prefab".
		switch (rarity) {
			case QmaEnums.Rarity.Normal:
				cardUtilCardRootWeapon = "Card_N";
				break;
			case QmaEnums.Rarity.Rare:
				cardUtilCardRootWeapon = "Card_R";
				break;
			case QmaEnums.Rarity.SuperRare:
				cardUtilCardRootWeapon = "Card_SR";
				break;
			case QmaEnums.Rarity.SuperSuperRare:
				cardUtilCardRootWeapon = "Card_SSR";
				break;
			case QmaEnums.Rarity.UltimateRare:
				cardUtilCardRootWeapon = "Card_UR";
				break;
		}

		resPath = CARDSET_ROOT + cardUtilCardRootWeapon + EXTENTION;

		return resPath;
	}
	/// <summary>
	/// そのままカードを作成
	/// </summary>
	/// <param name="id">Identifier.</param>
	public static GameObject GetFragmentsMainPrefub(int id, bool bDispLevel, QmaFragmentsData fragmentData) {
		// Loads and instantiates right away. The illustration is found by the fixed child path
		// "button/card_image/Image", so the prefab must have that child.
		var res = AbUtil.CreateResourceDefault<GameObject>(GetFragmentsMainPrefubPath(fragmentData.Detail.rarity));
		var root = GameObject.Instantiate(res);

		// イメージ
		string filePath = GetMainPrefubFilePath(fragmentData.Detail.prefab_name);
		var assetSprite = AbUtil.CreateResourceDefault<Sprite>(filePath);
		var illustObj = root.transform.Find("button/card_image/Image").gameObject;
		var img = illustObj.GetComponent<Image>();
		img.sprite = assetSprite;
		return root;
	}
	public static GameObject GetFragmentsPrefub(QmaFragmentsData fragmentData) {
		// Returns the loaded asset itself, not an instance.
		var res = AbUtil.CreateResourceDefault<GameObject>(GetFragmentsMainPrefubPath(fragmentData.Detail.rarity));
		return res;
	}
	public static GameObject InstantiateFragmentsGameObject(QmaFragmentsData fragmentData) {
		return InstantiateFragmentsGameObject(fragmentData.Detail.rarity, fragmentData.Detail.prefab_name);
	}
	public static GameObject InstantiateFragmentsGameObject(QmaEnums.Rarity _rarity, string _prefabName) {
		// Same as the card builder above, but sets the sprite through SetIconSprite, which skips a
		// missing sprite.
		var res = AbUtil.CreateResourceDefault<GameObject>(GetFragmentsMainPrefubPath(_rarity));
		var fragmentObject = GameObject.Instantiate(res);

		// イメージ
		string filePath = GetMainPrefubFilePath(_prefabName);
		var assetSprite = AbUtil.CreateResourceDefault<Sprite>(filePath);
		FragmentsMainPrefub prefabScript = fragmentObject.GetComponent<FragmentsMainPrefub>();
		prefabScript.SetIconSprite(assetSprite);
		return fragmentObject;
	}

	public static System.Collections.IEnumerator LoadAsyncFragmentsObject(string path, Action<GameObject> callback) {
		var resReq = AbUtil.CreateResourceDefaultAsync<GameObject>(path);
		// Polls once per frame until the load finishes.
		while (!resReq.isDone) {
			yield return 0;
		}
		var FragmentsNodeObj = GameObject.Instantiate(resReq.GetAsset<GameObject>());

		// The callback is skipped when its target compares equal to null, as a destroyed Unity
		// object does; the instance is still created.
		if (callback != null && !callback.Target.Equals(null)) {
			callback(FragmentsNodeObj);
		}
	}

	/// <summary>
	/// コルーチンを使用しない（ようなもの）遷移でCardSetを作ります。
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="callback">Callback.</param>
	private static void LoadAsyncFragmentsObjectNonCoroutine(string path, Action<GameObject> callback) {
		var resReq = AbUtil.CreateResourceDefaultAsync<GameObject>(path);

		// The singleton waits for the request and runs the lambda, so the caller needs no
		// coroutine.
		SingletonBehaviour<LoadAsyncCallback>.Instance.Request(resReq, null, (_info)=>{
			var FragmentsNodeObj = GameObject.Instantiate(_info.Request.GetAsset<GameObject>());

			// 追加
			if (callback != null && !callback.Target.Equals(null)) {
				callback(FragmentsNodeObj);
			}
		});
	}

	public static System.Collections.IEnumerator LoadAsyncFragmentsSprite(string path, Action<Sprite> callback) {
		var resReq = AbUtil.CreateResourceDefaultAsync<Sprite>(path);
		while (!resReq.isDone) {
			yield return 0;
		}
		// Waits one more frame after loading before reading the asset.
		yield return 0;
		var cardSprite = resReq.GetAsset<Sprite>();
		if (callback != null) {
			callback(cardSprite);
		}
	}

	/// <summary>
	/// コルーチンを使用しない（ようなもの）遷移でCardSetを作ります。
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="callback">Callback.</param>
	private static void LoadAsyncFragmentsSpriteNonCoroutine(string path, Action<Sprite> callback) {
		var resReq = AbUtil.CreateResourceDefaultAsync<Sprite>(path);
		SingletonBehaviour<LoadAsyncCallback>.Instance.Request(resReq, null, (_info) =>{
			var cardSprite = _info.Request.GetAsset<Sprite>();
			// 追加
			if (callback != null) {
				callback(cardSprite);
			}
		});
	}

	// カードの場所を指定する
	public static string GetMainPrefubFilePath(string cardPath) {
		// For example, "x" becomes "Card/x_th.png".
		string path = "Card/" + cardPath + "_th.png";

		return path;
	}
	public static string GetZoomMainImageFilePath(QmaFragmentsData fragmentData) {
		return ("Card/" + fragmentData.Detail.prefab_name + "_ev.png");
	}

	public void SetIconSprite(Sprite cardSprite) {// UIに画像を設定する

		// Unity's bool conversion skips a missing or destroyed image or sprite, leaving the old
		// sprite in place.
		if (m_fragmentsCardImage
			&& cardSprite
		) {
			m_fragmentsCardImage.sprite = cardSprite;
		}
	}

	public bool LevelDisp {
		set {
			// Both true and false hide the level object; only the gauge root follows the value.
			if (m_fragmentsLevelObj != null) {
			m_fragmentsLevelObj.SetActive (false);
			}
			m_levelGaugeExpRoot.gameObject.SetActive (value);
		}
	}

	public void SetData(QmaFragmentsData data) {
		m_instanceData = data;
		m_bDataInputed = true;

		ResetFragmentsDisp();
	}


	public void ResetFragmentsDisp() {

		// 演出非表示
		LevelDisp = false;	// こっちはゲージ
		RankDisp = false;

		// オブジェクトを再生成
		if (m_levelGaugeExp == null) {
			// The gauge is created once and reused on later resets.
			m_levelGaugeExp = QMAGaugeExp.CreateGauge(m_levelGaugeExpRoot);
		}
	}

	// ランク判定


	public bool RankDisp {
		set {
			m_rankImage.gameObject.SetActive (value);
		}
	}


	public void SetFragmentsRank() {

		RankDisp = true;

		string RESOURCE_ROOT = "SceneData/Common/texture/";

		string tex_image = string.Empty;
		string resPath = string.Empty;
		// Ranks 1 to 3 map to their star texture; rank 2 gives point_star_on_2.png.
		switch (m_instanceData.Rank) {
			case (int)FragmentsRank.Rank1:
				tex_image = "point_star_on_1.png";
				break;
			case (int)FragmentsRank.Rank2:
				tex_image = "point_star_on_2.png";
				break;
			case (int)FragmentsRank.Rank3:
				tex_image = "point_star_on_3.png";
				break;
		}

		resPath = RESOURCE_ROOT + tex_image;

		m_rankImage.sprite = AbUtil.CreateResourceDefault<Sprite>(resPath);
	}

	public static void CreateMainFragmentsNode(QmaFragmentsData _fragmentsData,Action<GameObject,QmaFragmentsData> _callback) {

		string strCardPath = string.Empty;

		strCardPath = GetFragmentsMainPrefubPath(_fragmentsData.Detail.rarity);

		// The data and callback are packed into a Hashtable that travels through the load into
		// loadEndFragmentsMainPrefab.
		Hashtable fragmentsInfo = new Hashtable();
		fragmentsInfo["fragmentsData"] = _fragmentsData;
		fragmentsInfo["callback"] = _callback;
		LoadAsyncFragmentsObjectNonCoroutine(
			strCardPath,
			(_assetObj) => {
				loadEndFragmentsMainPrefab(
					_assetObj,
					fragmentsInfo
				);
			});
	}

	private static void loadEndFragmentsMainPrefab(GameObject _assetObj,object _data)
	{
		var fragmentsInfo = _data as Hashtable;
		var _fragmentsData =  fragmentsInfo["fragmentsData"] as QmaFragmentsData;
		var _callback = fragmentsInfo["callback"] as Action<GameObject,QmaFragmentsData>;

		if (_fragmentsData != null) {
			var fragmentsPrefub = _assetObj.GetComponent<FragmentsMainPrefub> ();
			// SetData runs before the icon request, so the card's gauge exists by the time the
			// caller's callback reads it.
			fragmentsPrefub.SetData (_fragmentsData);

			//------------------------------------
			// 画像
			string filePath = GetMainPrefubFilePath(_fragmentsData.Detail.prefab_name);

			LoadAsyncFragmentsSpriteNonCoroutine(
				filePath,
				(assetSprite) => {
					// The sprite arrives later, and the card may have been destroyed by then.
					if (!fragmentsPrefub.Equals(null)) {
						fragmentsPrefub.SetIconSprite(assetSprite);
					}
				});
		}


		if (_callback != null || !_callback.Target.Equals(null)) {
			_callback(_assetObj, _fragmentsData);
		} else {
			GameObject.DestroyObject(_assetObj);
			_assetObj = null;
		}
	}



	/// <summary>
	/// Preview mode shows a static level and exp; the float exp is cast to uint, dropping any
	/// fraction.
	/// </summary>
	public void SetLvGauge(float exp) {

		LevelDisp = true;

		m_levelGaugeExp.Clear();
		m_levelGaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);
		m_levelGaugeExp.SetPreviewMode(true);
		m_levelGaugeExp.SetDispLevel(true);
		m_levelGaugeExp.SetDispLestExp(false);

		m_levelGaugeExp.SetExp((uint)exp);
	}

	/// <summary>
	/// Sets the gauge to the starting exp with no added exp and no preview, ready for PlaySetAddExp
	/// to animate.
	/// </summary>
	public void SetGauge(uint gaugeExpBefore)
	{
		m_levelGaugeExp.SetDispLestExp(false);

		m_levelGaugeExp.SetPreviewMode(false);

		m_levelGaugeExp.SetDispPlayLvUp(false);

		m_levelGaugeExp.SetDispPlayLvUpParam(false);

		m_levelGaugeExp.SetExp(gaugeExpBefore);

		m_levelGaugeExp.SetAddExp(0);
	}

	public QMAGaugeExp GetGeugeExp()
	{
		return m_levelGaugeExp;
	}

	private enum FragmentsRank {
		Rank1 = 1, Rank2 = 2, Rank3 = 3 
	}
}
