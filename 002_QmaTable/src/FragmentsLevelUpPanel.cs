/*
 * Drives the fragment level-up screen: one base fragment thumbnail plus a list of material
 * fragments capped at the number of Image slots found under the material root in Start. SetBase,
 * AddSozai, RemoveSozai and ClearSozai all end in UpdateDisplay, which recomputes the exp gauge,
 * level preview, slot sprites, required Magica and whether the level-up button is interactable.
 * Start must run before materials are added, because until it fills m_imageSozaiList the cap is
 * zero and AddSozai rejects everything. SetUserMagica should precede changes so the button check
 * uses current Magica.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


// かけら強化パネル描画制御
public class FragmentsLevelUpPanel : MonoBehaviour
{

	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header("GameObjects")]
	// 現在Lvテキスト
	private Text m_textLvBefore = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 増減Lvテキスト
	private Text m_textLvAfter = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 経験値獲得テキスト
	private Text m_textGetExp = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	//必要Magica
	private Text m_textNeedMoney = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// ヘルプメッセージオブジェクト
	private GameObject m_textHelpMessage = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 経験値ゲージ
	private QMAGaugeExp m_gaugeExp = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 一括削除ボタン
	private Button m_buttonRemoveAll = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// レベルアップボタン
	private Button m_buttonLevelUp = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 強化対象かけら親オブジェクト
	private Transform m_transformBaseRoot = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// 素材かけら親オブジェクト
	private Transform m_transformSozaiRoot = default;

	[SerializeField]
	[ObjNullChecker.NotNull]
	// かけら強化 ベース削除ボタン
	private GameObject m_baseRemoveObj = default;

	/// <summary>
	/// 素材かけら情報
	/// </summary>
	public class LevelUpFragmentsInfo
	{
		public Sprite sprite;
		public QmaFragmentsData instanceData = new QmaFragmentsData();
	}

	/// <summary>
	/// 素材かけらのタッチイベント
	/// </summary>
	public class OnFragmentsTouchEvent : UnityEvent<LevelUpFragmentsInfo>
	{ }

	// 必要Magica
	public uint NeedMagica
	{
		get 
		{
			uint constLvAfter = 0;
			// Reads the value back from the label; text that does not parse as a uint yields 0.
			uint.TryParse(m_textNeedMoney.text, out constLvAfter);
			return constLvAfter; 
		}
		set { m_textNeedMoney.text = UtilsMath.Clamp(value, 0, uint.MaxValue).ToString(); }
	}

	// 一括解除ボタン
	public Button.ButtonClickedEvent OnRemoveAll { get { return m_buttonRemoveAll.onClick; } }

	// レベルアップボタン
	public Button.ButtonClickedEvent OnLevelUP { get { return m_buttonLevelUp.onClick; } }

	// 素材かけら最大数
	public int LvUpCountMax { get { return m_imageSozaiList.Count; } }

	// 素材かけらタッチイベント
	public OnFragmentsTouchEvent OnIconTouch { get { return m_onIconTouch; } }

	// 基礎かけらタッチイベント
	public Button.ButtonClickedEvent OnTouchBaseFragments { get { return m_nodeBase.OnTouchBaseFragments; } }

	/// <summary>
	/// ゲームイベント受け取りのクリア
	/// </summary>
	public void ClearEvents()
	{
		// Also drops the ClearAll listener that Start attached to the remove-all button, so it
		// must be re-added for that button to keep clearing the panel.
		OnRemoveAll.RemoveAllListeners();
		OnLevelUP.RemoveAllListeners();
	}

	/// <summary>
	/// 強化前レベル設定
	/// </summary>
	public void SetLevelBefore(uint beforeLv, int level)
	{
		// Clamped to 0..level, e.g. beforeLv 12 with level 10 stores and shows 10; UpdateDisplay
		// re-clamps the stored value against LevelMax each time.
		m_lvBefore = UtilsMath.Clamp(beforeLv, 0,(uint) level);
		m_textLvBefore.text = m_lvBefore.ToString();
	}

	/// <summary>
	/// 強化後レベル設定
	/// </summary>
	public void SetLevelAfter(uint afterLv, int level)
	{
		m_lvAfter = UtilsMath.Clamp(afterLv, 0, (uint)level);
		m_textLvAfter.text = m_lvAfter.ToString();
	}
	
	/// <summary>
	/// 所持Magica設定
	/// </summary>
	public void SetUserMagica(uint magica)
	{
		// 所持Magica保存
		m_userMagica = magica;
	}

	/// <summary>
	/// 素材かけらの追加
	/// </summary>
	public void AddSozai(LevelUpFragmentsInfo info)
	{
		// Full once the material count reaches the slot count; the info is then discarded after a
		// red popup.
		if (LvUpCountMax <= m_itemInfos.Count)
		{
			PopupMessage message = ScreenInfo.CreatePopupMessage();
			message.SetMessage("同時に強化できる上限を超えています");
			message.SetColor(PopupMessage.Color.Red);
			return;
		}
		m_itemInfos.Add(info);
		UpdateDisplay();
	}

	/// <summary>
	/// 素材かけらの削除（シリアルID指定）
	/// </summary>
	public void RemoveSozai(ulong serialId)
	{
		// Removes every entry with that serial, duplicates included; the display refreshes even
		// when nothing matched.
		m_itemInfos.RemoveAll(info => info.instanceData.SerialId == serialId);
		UpdateDisplay();
	}

	/// <summary>
	/// 必要Magica取得
	/// </summary>
	public uint GetNeedMagica()
	{
		uint needMagica = 0;

		foreach (LevelUpFragmentsInfo info in m_itemInfos)
		{
			needMagica += info.instanceData.NeedMagica;
		}
		return needMagica;
		
	}

	/// <summary>
	/// 素材かけらシリアルの取得
	/// </summary>
	/// <returns> The sozai serials.</returns>
	public List<ulong> GetSozaiSerials()
	{
		var serials = new List<ulong>();
		for (int i = 0; i < m_itemInfos.Count; ++i)
		{
			serials.Add(m_itemInfos[i].instanceData.SerialId);
		}
		return serials;
	}

	/// <summary>
	/// 素材かけらデータの取得
	/// </summary>
	public List<QmaFragmentsData> GetSozaiDatas()
	{
		var datas = new List<QmaFragmentsData>();
		for (int i = 0; i < m_itemInfos.Count; ++i)
		{
			datas.Add(m_itemInfos[i].instanceData);
		}
		return datas;
	}

	/// <summary>
	/// 素材かけら情報リストの取得
	/// </summary>
	public List<LevelUpFragmentsInfo> GetLvUpItemInfos()
	{
		// Returns the internal list itself, so edits made through it skip UpdateDisplay.
		return m_itemInfos;
	}
	/// <summary>
	/// 強化元かけらのセット
	/// </summary>
	public void SetBase(GameObject fragmentsObj, QmaFragmentsData fragmentsData)
	{
		ClearBase();

		m_nodeBase = fragmentsObj.GetComponent<FragmentsThumbnailPrefub>();
		// A serial of 0 keeps the thumbnail as m_nodeBase without parenting or showing it;
		// UpdateDisplay then counts base exp as 0 and keeps the level-up button disabled.
		if (fragmentsData.SerialId != 0)
		{
			m_nodeBase.transform.SetParent(m_transformBaseRoot, false);
			m_nodeBase.SetData(fragmentsData);
			m_nodeBase.DispStatusFlag = false;
			m_nodeBase.gameObject.SetActive(true);
			m_nodeBase.SetFragmentsRank();
			m_nodeBase.LevelDisp = true;
			SetBaseFragmentsRemoveButton(true);
		}

		

		

		UpdateDisplay();
	}

	/// <summary>
	/// ベースかけら解除ボタンの表示設定
	/// </summary>
	public void SetBaseFragmentsRemoveButton(bool bDisp)
	{
		m_baseRemoveObj.SetActive(bDisp);
	}

	/// <summary>
	/// ベースかけらの取得
	/// </summary>
	public QmaFragmentsData GetBaseData()
	{
		return m_nodeBase.InstanceData;
	}

	/// <summary>
	/// ベースかけらクリア
	/// </summary>
	public void ClearBase()
	{
		// 強化先かけらが設定されているなら、小アイコンを削除
		if (m_nodeBase != null)
		{
			// Every child of the base root is destroyed, not just the stored thumbnail; Destroy
			// takes effect at the end of the frame.
			foreach (Transform child in m_transformBaseRoot)
			{
				Destroy(child.gameObject);
			}
			m_nodeBase = null;
		}
	}

	/// <summary>
	/// 素材かけらクリア
	/// </summary>
	public void ClearSozai()
	{
		//枠は削除しない
		m_itemInfos.Clear();
		// The gauge's pending added exp is reset before the slots are redrawn.
		m_gaugeExp.SetAddExp(0);
		UpdateDisplay();
	}

	/// <summary>
	/// テキストのクリア
	/// </summary>
	public void ClearTexts()
	{
		m_textLvBefore.text = string.Empty;
		m_textLvAfter.text = string.Empty;
		m_textGetExp.text = string.Empty;
		// Set to "0" rather than blank so the NeedMagica getter reads 0.
		m_textNeedMoney.text = "0";
	}


	/// <summary>
	/// 全クリア
	/// </summary>
	public void ClearAll()
	{
		// ClearBase runs first so the UpdateDisplay inside ClearSozai takes the no-base path and
		// clears gauge and texts.
		ClearBase();
		ClearSozai();
		ClearTexts();
	}

	/// <summary>
	/// 表示更新
	/// </summary>
	void UpdateDisplay()
	{
		// With no base, slot sprites, the button and the help message keep their last state.
		if (m_nodeBase == null)
		{
			m_gaugeExp.Clear();
			ClearTexts();
			return;
		}

		SetLevelBefore(m_lvBefore, m_nodeBase.InstanceData.LevelMax);
		SetLevelAfter(m_lvAfter, m_nodeBase.InstanceData.LevelMax);

		uint baseFragmentsExp = 0;
		if (m_nodeBase.InstanceData.SerialId != 0)
		{
			baseFragmentsExp = m_nodeBase.InstanceData.Exp;
		}


		uint sozaiFragmentsExp = 0;
        for (int i = 0; i < m_itemInfos.Count; i++)
		{
            // 素材かけらの経験値を加算
            sozaiFragmentsExp += (uint)m_itemInfos[i].instanceData.getExpRarity();
		}

		uint totalExp = baseFragmentsExp + sozaiFragmentsExp;
		// The gauge starts at the base's exp and previews the materials' exp on top, capped at the
		// base's LevelMax.
		m_gaugeExp.SetExp(baseFragmentsExp);
		m_gaugeExp.SetLvCap((uint)m_nodeBase.InstanceData.LevelMax);
		m_gaugeExp.PlaySetAddExp(sozaiFragmentsExp, null, null, null);


		//Lv表示
		m_textLvBefore.text = $"獲得経験値{sozaiFragmentsExp}\nLv{m_nodeBase.InstanceData.Level} → Lv{m_nodeBase.InstanceData.CalcLv(totalExp)}\n";

		var commonLevelDetail = Master.CommonLevelAccessor.Find(m_nodeBase.InstanceData.CalcLv(totalExp) );
		var nextCommonLevelDetail = Master.CommonLevelAccessor.Find(commonLevelDetail.level + 1);
		// Exp still missing to the level after the one totalExp reaches: need_exp 1000 with
		// totalExp 950 gives 50.
		m_addExp = nextCommonLevelDetail.need_exp - totalExp;
		// The whole preview goes into the before label above, e.g. 300 material exp taking a level
		// 4 base to level 6 shows "獲得経験値300" then "Lv4 → Lv6", so the after and exp labels are
		// blanked.
		m_textLvAfter.text = string.Empty;
		m_textGetExp.text = string.Empty;

			for (int i = 0; i < m_imageSozaiList.Count; i++)
			{
				// Slot i shows material i's sprite; slots past the material count get the
				// empty-slot sprite loaded by path.
				if (m_itemInfos.Count <= i)
				{
					string labelingResName = "SceneData/Common/texture/EmptySlot.png";

					Sprite labelingRes = AbUtil.CreateResourceDefault<Sprite>(labelingResName);
					m_imageSozaiList[i].sprite = labelingRes;
				}
				else
				{
					m_imageSozaiList[i].sprite = m_itemInfos[i].sprite;
				}
			}


		//テスト的に所持Magica以下に調整
		if ((0 < m_itemInfos.Count) && ((m_nodeBase.InstanceData.SerialId) != 0) && (GetNeedMagica() <= m_userMagica)) 
		{
			// 素材設定してて、基礎かけら設定してて、所持Magica足りてるならレベルアップボタン有効化
			m_buttonLevelUp.interactable = true;
		}
		else
		{ 
			// レベルアップボタン無効化
			m_buttonLevelUp.interactable = false;
		}

		// かけら素材1個以上で「消さないよ」メッセージを隠す
		if (m_itemInfos.Count == 0)
		{ 
			m_textHelpMessage.SetActive(true);
		}
		else
		{
			m_textHelpMessage.SetActive(false);
		}

		// 必要Magica
		m_textNeedMoney.text = GetNeedMagica().ToString();

        // ステータスを非表示
        m_nodeBase.Status = false;
	}

	/// <summary>
	/// パネルの初期化
	/// </summary>
	void Start()
	{
		

		// Only children carrying an Image become slots; clicks map by sibling index, which matches
		// slot and material order only while every child of the root has an Image.
		foreach (Transform child in m_transformSozaiRoot)
		{
			if (null != child.GetComponent<Image>())
			{
				// タッチイベント登録
				EventTrigger trigger = child.gameObject.AddComponent<EventTrigger>();
				EventTrigger.Entry pointerClickEntry = new EventTrigger.Entry();
				pointerClickEntry.eventID = EventTriggerType.PointerClick;
				// The sibling index is read at click time, so reordering children changes which
				// material a slot reports.
				pointerClickEntry.callback.AddListener((eventData) => { OnPanelClick(child.GetSiblingIndex()); });
				trigger.triggers.Add(pointerClickEntry);

				// 素材かけら描画位置の保持
				m_imageSozaiList.Add(child.GetComponent<Image>());
			}
		}

		NeedMagica = 0;

		OnRemoveAll.AddListener(() => ClearAll());

		m_gaugeExp.Clear();
		m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);
		m_gaugeExp.SetPreviewMode(true);
		m_gaugeExp.SetDispLevel(true);
		m_gaugeExp.SetDispLestExp(true);
		m_gaugeExp.SetDispPlayLvUp(false);
		m_gaugeExp.SetDispPlayLvUpParam(false);

		UpdateDisplay();
	}

	/// <summary>
	/// 素材かけらパネルクリック
	/// </summary>
	/// <param name="siblingIdx">Sibling index.</param>
	void OnPanelClick(int siblingIdx)
	{
		// Clicks on empty slots are ignored; a filled slot raises OnIconTouch with that material's
		// info.
		if (siblingIdx < m_itemInfos.Count)
		{
			m_onIconTouch.Invoke(m_itemInfos[siblingIdx]);
		}
	}

	// 現在LV
	private uint m_lvBefore;

	// 強化後LV
	private uint m_lvAfter;

	// 所持Magica
	private uint m_userMagica;

	//============================

	// 対象（ベース）かけらプレハブ
	private FragmentsThumbnailPrefub m_nodeBase;

	// 得られる経験値
	private uint m_addExp;
	// 素材情報リスト
	private List<LevelUpFragmentsInfo> m_itemInfos = new List<LevelUpFragmentsInfo>();

	// 素材かけら画像リスト
	private List<Image> m_imageSozaiList = new List<Image>();

	// 素材かけらタッチイベント
	private OnFragmentsTouchEvent m_onIconTouch = new OnFragmentsTouchEvent();
}
