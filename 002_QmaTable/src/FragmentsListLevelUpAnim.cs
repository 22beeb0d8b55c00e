/*
 * Plays the training result animation for a fragment card. Callers pass in the before and after
 * stats, the material fragments, the success kind and the rewards through the Set methods. The
 * animator then calls OnAnimStart and OnAnimGaugeStart as animation events. OnAnimStart writes the
 * result message, decides whether the rank and skill go up, and spawns one card for each material.
 * OnAnimGaugeStart runs the exp gauge, whose level-up callback shows the level-up effect and, when
 * flagged, the skill-up effect, each at most once per OnEnable. The base card loads
 * asynchronously, so m_baseFragments and m_gaugeExp are only set once its load callback has run.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GameObjectExtensions;
using static ObjNullChecker;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 特訓演出用
/// </summary>
public class FragmentsListLevelUpAnim : MonoBehaviour
{
	//-----Noreference
	[SerializeField][NotNull] [Header("GameObjects")] private Transform m_transformBaseRoot;
	[SerializeField][NotNull] private Transform m_transformSozaiRoot;
	[SerializeField][NotNull] private FragmentsListLevelUpAnimSozai m_objSozai;
	[SerializeField][NotNull] private GameObject m_objTextBox;
	[SerializeField][NotNull] private Text m_textMessage;
	[SerializeField][NotNull] private GameObject m_objSeikou;
	[SerializeField][NotNull] private GameObject m_objDaiseikou;
	[SerializeField][NotNull] private GameObject m_objLevelUp;
	[SerializeField][NotNull] private GameObject m_objSkillUp;
	[SerializeField][NotNull] private GameObject m_objRankUp;
	[SerializeField][NotNull] private Animator m_animator;
	[SerializeField][NotNull] private Button m_button;

	/// <summary>
	/// Replaced by the loaded base card's component inside the load callback of
	/// SetBaseFragmentsBefore. OnAnimStart and OnAnimGaugeStart use it, so that load must finish
	/// before the animation events fire.
	/// </summary>
	private FragmentsMainPrefub m_baseFragments = new FragmentsMainPrefub();
	private List<QmaFragmentsData> m_sozaiFragments = new List<QmaFragmentsData>();
	private QmaFragmentsData m_fragmentsDataLvUpBase = new QmaFragmentsData();
	private QmaFragmentsData m_fragmentsDataLvUpAfter = new QmaFragmentsData();
	private List<GameObject> m_sozaiRoot = new List<GameObject>();
	private List<FragmentsThumbnailPrefub> m_sozaiObj = new List<FragmentsThumbnailPrefub>();
	private List<QmaRewardInstanceData> m_rewardObj = new List<QmaRewardInstanceData>();

	/// <summary>
	/// Before and after levels come from the level table through the exp value, not from a
	/// passed-in level. The stat values are stored as given so that OnAnimStart can print the
	/// positive differences.
	/// </summary>
	private uint m_beforeLv;
	private uint m_beforeHp;
	private uint m_beforeAtk;
	private uint m_beforeDef;
	private uint m_beforeTec;
	private uint m_beforeExp;
	private uint m_afterLv;
	private uint m_afterHp;
	private uint m_afterAtk;
	private uint m_afterDef;
	private uint m_afterTec;
	private uint m_afterExp;

	// 演出用
	private bool m_bDaiseikou;
	/// <summary>
	/// Set by any non-null reward list and not cleared in this class; m_rewardObj also keeps
	/// appending across calls.
	/// </summary>
	private bool m_bReward;
	private UnityEvent m_onEndAnim = new UnityEvent();

	// Rank
	private bool m_bRank;

	// LevelUp
	private bool m_bDispLvUp;
	/// <summary>
	/// One-shot guards, reset in OnEnable, so each effect starts only once even if the gauge
	/// reports several level-ups.
	/// </summary>
	private bool m_bDispSkillUp;

	// スキルLvUp
	private List<uint> m_skillList = new List<uint>();
	/// <summary>
	/// Decided in OnAnimStart and read by CallbackLevelUp, so OnAnimStart must run before the gauge
	/// plays.
	/// </summary>
	private bool m_bSkillUp;
	private int m_skillUpLv;

	// Gauge
	private QMAGaugeExp m_gaugeExp;

	private GameObject m_baseFragmentsObj;

	#region public public function
	/// <summary>
	/// Returns the button's own event, so listeners added here are the ones ClearEvents removes.
	/// </summary>
	public Button.ButtonClickedEvent OnClickNext {
		get {
			return m_button.onClick;
		}
	}


	public void SetBaseFragmentsBefore(QmaFragmentsData data) {
		// The overload reads Exp from the same data that is also used to load the card.
		SetBaseFragmentsBefore(data.Hp, data.Atk, data.Def, data.Tec, data.Exp, data);
	}

	public void SetBaseFragmentsBefore(uint hp, uint atk, uint def, uint tec, uint exp, QmaFragmentsData fragmentsData) {

		// 前の表示を削除
		foreach (Transform n in m_transformBaseRoot) {
			// Removes the previous base card so that repeated setups don't stack cards under the
			// root.
			UnityEngine.Object.Destroy(n.gameObject);
		}


		// The callback receives the same data passed in here. m_fragmentsDataLvUpBase, which
		// OnAnimStart reads for rank and skill, is therefore only valid after the load completes.
		FragmentsMainPrefub.CreateMainFragmentsNode(fragmentsData, (_assetObj,_fragmentsData) =>
		{
			m_baseFragments = _assetObj.GetComponent<FragmentsMainPrefub>();
			m_baseFragmentsObj = _assetObj;
			// worldPositionStays false makes the card take the root's local layout instead of
			// keeping its spawn position.
			m_baseFragmentsObj.transform.SetParent(m_transformBaseRoot, false);

			FragmentsMainPrefub fragmentsPrefub = m_baseFragmentsObj.GetComponent<FragmentsMainPrefub>();
			fragmentsPrefub.LevelDisp = true;
			m_fragmentsDataLvUpBase = _fragmentsData;
			m_gaugeExp = m_baseFragments.GetGeugeExp();

		});

		// 各値を保存
		var levelDataBefore = Master.CommonLevelAccessor.FindFromExp(exp);
		m_beforeLv = levelDataBefore.level;
		m_beforeHp = hp;
		m_beforeAtk = atk;
		m_beforeDef = def;
		m_beforeTec = tec;
		m_beforeExp = exp;
	}

	public void SetBaseFragmentsAfter(QmaFragmentsData afterData) {
		SetBaseFragmentsAfter(afterData.Hp, afterData.Atk, afterData.Def, afterData.Tec, afterData.Exp);
	}

	public void SetBaseFragmentsAfter(uint hp, uint atk, uint def, uint tec, uint exp) {

		// 各値を保存
		var levelDataBefore = Master.CommonLevelAccessor.FindFromExp(exp);
		m_afterLv = levelDataBefore.level;
		m_afterHp = hp;
		m_afterAtk = atk;
		m_afterDef = def;
		m_afterTec = tec;
		m_afterExp = exp;
	}

	public void SetSozaiFragments(List<QmaFragmentsData> datas) {
		m_sozaiFragments = datas;
	}

	public void SetIsDaiseikou(bool isDaiseikou) {
		m_bDaiseikou = isDaiseikou;
	}

	public void SetFragmentsReward(System.Collections.IList rewardList) {

		// Entries that aren't Dictionary<string,object> reach Parse as null through the as cast.
		if (rewardList != null) {
			m_bReward = true;

			for (int i = 0; i < rewardList.Count; i++) {

				Dictionary<string,object> rewardResult = rewardList[i] as Dictionary<string,object>;

				QmaRewardInstanceData data = new QmaRewardInstanceData();
				data.Parse(rewardResult);
				m_rewardObj.Add(data);
			}
		}
	}

	public void ClearEvents() {

		m_objTextBox.SetGraphicsEnableRecursively(false);
		// Drops every click listener, including those added through OnClickNext.
		m_button.onClick.RemoveAllListeners();

	}

	public void ClearFragmentsPrefub() {

		if(m_baseFragmentsObj) {
			// Destroy is deferred to the end of the frame, so detaching first leaves the root
			// empty at once for anything that walks its children this frame.
			m_transformBaseRoot.transform.DetachChildren();
			UnityEngine.Object.Destroy(m_baseFragmentsObj);
			m_baseFragmentsObj = null;
		}
	}

	// アニメーションイベント
	public void OnAnimStart() {

		// Exp
		m_baseFragments.SetGauge(m_beforeExp);

		//　結果
		if (m_beforeLv < m_afterLv) {

			string strResultLvAfter = string.Empty;
			// Runs only when the level rose. The stat checks compare first, so the unsigned
			// subtraction only prints gains; for example, Hp 100 to 120 prints 20.
			strResultLvAfter = string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT"),m_beforeLv,m_afterLv)+"\n";

			// ステータス
			if (m_beforeHp < m_afterHp) {
				strResultLvAfter += string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),Master.StringAccessor.Get("WORD_HP_JP"),(m_afterHp - m_beforeHp));
			}

			if (m_beforeAtk < m_afterAtk) {
				// Only stats after the first that grew get a full-width space in front, so with no
				// Hp gain the line starts with that space before Atk.
				strResultLvAfter += "　" + string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),Master.StringAccessor.Get("WORD_ATK_JP"),(m_afterAtk - m_beforeAtk));
			}

			if (m_beforeDef < m_afterDef) {
				strResultLvAfter += "　" + string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),Master.StringAccessor.Get("WORD_DEF_JP"),(m_afterDef - m_beforeDef));
			}

			if (m_beforeTec < m_afterTec) {
				strResultLvAfter += "　" + string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),Master.StringAccessor.Get("WORD_TEC_JP"),(m_afterTec - m_beforeTec));
			}

			string strReward = string.Empty;

			// 練習帳取得時のレアリティ別ボーナス（暫定処理）
			if (m_bReward) {
				for (int i = 0; i < m_rewardObj.Count; i++) {
					// Counts are joined with no separator; for example, rewards of 2 and 3 give
					// "2個3個".
					strReward += m_rewardObj[i].Num.ToString() + "個";
				}

				strResultLvAfter = strResultLvAfter + strReward;
			}


			m_textMessage.text = strResultLvAfter;
			m_objTextBox.SetGraphicsEnableRecursively(true);	
		}
		else {
			// With no level gain only the fixed exp text is shown, and rewards are not added.
			m_textMessage.text = "経験値獲得";

			m_objTextBox.SetGraphicsEnableRecursively(true);
		}

		//強化するかどうか
	
			// レアリティランク上げれるか
			var fragmentsRank = m_fragmentsDataLvUpBase.Rank;
		m_bRank = false;
		if (fragmentsRank < 3) {
			// Only a base below rank 3 can rank up. Each material with the base's FragmentsId adds
			// one; for example, a rank 2 base with one duplicate becomes 3.
			for(int i = 0;i < m_sozaiFragments.Count;i++) {
				if (m_sozaiFragments[i].FragmentsId == m_fragmentsDataLvUpBase.FragmentsId) {
					m_bRank = true;
					fragmentsRank += 1;
				} else if (m_bRank == false) {
					m_bRank = false;
				}
			}
		}


		// レア度上昇
		m_animator.SetInteger("rank",0);

		if (m_bRank) {
			// Two duplicates on a rank 2 base give 4, which the clamp cuts to 3.
			fragmentsRank = Mathf.Clamp(fragmentsRank,0,3);
			if (m_fragmentsDataLvUpBase.Rank == 1 && fragmentsRank == 3) {
				// A rank 1 base that would reach 3 with two duplicates sends rank 1 to the
				// animator.
				fragmentsRank = 1;
			}

			m_animator.SetInteger("rank",fragmentsRank);
		}

		m_objRankUp.SetRendererEnableRecursively(m_bRank);

			// スキルレベル上昇
			if (IsSkillLevelUp() && m_afterLv/15u > m_fragmentsDataLvUpBase.SkillLevel) {
				if (m_fragmentsDataLvUpBase.SkillLevel != m_fragmentsDataLvUpBase.SkillLevelMax) {
					m_bSkillUp = true;
				} else {
					m_bSkillUp = false;
				}
			} 
			else if (m_fragmentsDataLvUpBase.Detail.rarity == QmaEnums.Rarity.UltimateRare && m_afterLv == m_fragmentsDataLvUpBase.LevelMax) {
				m_bSkillUp = true;
			}
			else {
				m_bSkillUp = false;
			}

		// 素材表示
		foreach(Transform n in m_transformSozaiRoot) {
			// Clears the material cards from a previous run.
			UnityEngine.Object.Destroy(n.gameObject);
		}

		// 素材Obj位置はアニメーターが設定
		for(int i = 0;i < m_sozaiFragments.Count;i++) {
			// Clones the hidden template once per material; the animator, not this code, places
			// the clones.
			var obj = UnityEngine.Object.Instantiate(m_objSozai.gameObject);
			obj.SetActive(true);
			obj.transform.SetParent(m_transformSozaiRoot, false);
			FragmentsListLevelUpAnimSozai root = obj.GetComponent<FragmentsListLevelUpAnimSozai>();
			root.SetSozaiFragments(m_sozaiFragments[i]);
			m_objSozai.gameObject.SetActive(false);
		}

		// 成功 or 大成功の表示
		if(m_bDaiseikou) {
			m_objSeikou.SetRendererEnableRecursively(false);
			m_objSeikou.SetGraphicsEnableRecursively(false);
			m_objDaiseikou.SetRendererEnableRecursively(true);
			m_objDaiseikou.SetGraphicsEnableRecursively(true);
		} else {
			m_objSeikou.SetRendererEnableRecursively(true);
			m_objSeikou.SetGraphicsEnableRecursively(true);
			m_objDaiseikou.SetRendererEnableRecursively(false);
			m_objDaiseikou.SetGraphicsEnableRecursively(false);
		}
	}

	// アニメーションイベント
	public void OnAnimGaugeStart(float gaugeExtendTime) {


		// Gauge演出
		uint addLv = m_afterLv - m_beforeLv;

		// One segment per level crossed plus the starting one; levels 3 to 5 give 3 segments.
		var gaugeValueSets = new QMAGauge.MultiValueSet[addLv + 1];

		for (int i = 0;i< gaugeValueSets.Length;i++) {
			//次の必要経験値との差分を取る

			var beforeExp = Master.CommonLevelAccessor.Find(m_beforeLv + (uint)i);
			// Each segment spans need_exp of level L to L+1. For 3 to 5 that gives: starting exp
			// to need(4), need(4) to need(5), then need(5) to final exp.
			var addExp = Master.CommonLevelAccessor.Find(m_beforeLv + (uint)(i+1));

			gaugeValueSets[i].min = beforeExp.need_exp;
			gaugeValueSets[i].max = addExp.need_exp;

			// 経験値
			if (i == 0) { // 始点
				gaugeValueSets[i].valueFrom = m_beforeExp;
			} else {
				gaugeValueSets[i].valueFrom = beforeExp.need_exp;
			}

			if (i == gaugeValueSets.Length - 1) {	// 終点
				gaugeValueSets[i].valueTo = m_afterExp;
			} else {
				gaugeValueSets[i].valueTo = addExp.need_exp;
			}
		}
			
		// 経験値計算
		m_gaugeExp.PlaySetAddExp(m_afterExp - m_beforeExp,
			(fromLv, toLv)=> { 
				CallbackLevelUp(toLv);
			},
			(x,y)=>{
				// 天井
			},
			null
		);

	}

	public void OnRewardAnimStart() {
		// 天井Lv
		if (m_afterLv % 10u != 0 && m_afterLv == m_fragmentsDataLvUpBase.LevelMax) {
		}
	}
	#endregion

	#region Unity function
	void OnEnable() {
		// Hides every overlay and the template, then restarts the start state at time 0, so each
		// enable replays from a clean state.
		m_objTextBox.SetGraphicsEnableRecursively(false);
		m_objLevelUp.SetActive(false);
		m_objSkillUp.SetActive(false);
		m_objRankUp.SetRendererEnableRecursively(false);
		m_objSozai.gameObject.SetActive(false);

		// Animatorは子のAnimatorもスタートさせるので注意
		m_animator.Play("combine_fragments_start",0,0);

		m_bDispLvUp = false;
		m_bDispSkillUp = false;
	}
	#endregion

	#region private functuon
	/// <summary>
	/// Reloads m_skillList and returns true at the first skill with a nonzero level; an empty list
	/// gives false.
	/// </summary>
	private bool IsSkillLevelUp() {

		bool bRet = false;

		m_skillList = Master.FragmentsAccessor.GetSkillList(m_fragmentsDataLvUpBase.Detail.fragments_id);

		for(int i = 0;i < m_skillList.Count; i++) {
			var skillData = Master.SkillAccessor.Find(m_skillList[i]);
			if (skillData.level != 0) {
				bRet = true;
				break;
			}

		}



		return bRet;
	}


	void CallbackLevelUp(uint toLv) {

		// Only the first level-up callback turns on every child MeshRenderer and restarts each
		// child Animator at "levelup" from time 0.
		if (m_bDispLvUp == false) {
			m_objLevelUp.SetActive(true);

			var renderObj = m_objLevelUp.GetComponentsInChildren<MeshRenderer>();
			var animObjs = m_objLevelUp.GetComponentsInChildren<Animator>();
			for (int i = 0; i < renderObj.Length; i++) {
				renderObj[i].enabled = true;	
			}
			for (int i = 0; i < animObjs.Length; i++) {
				animObjs[i].Play("levelup", 0, 0);	
			}
			m_bDispLvUp = true;
		} 

		// スキルレベルアップ判定
		// デフォのスキルの分
		if ((m_bDispSkillUp == false) && (m_bSkillUp == true)) {
			CallbackSkillUp(toLv);
		}

	}

	private void CallbackSkillUp(uint toLv) {

		// A callback for level 30 qualifies, while one for level 31 does not unless 31 is the
		// fragment's max level.
		if (toLv % 15u == 0 || toLv == m_fragmentsDataLvUpBase.LevelMax) {
			// Lvの天井に達している
			//  ⇒ スキルLvアップを演出
			m_objSkillUp.SetActive(true);

			var renderObj = m_objSkillUp.GetComponentsInChildren<MeshRenderer>();
			var animObjs = m_objSkillUp.GetComponentsInChildren<Animator>();
			for (int i = 0; i < renderObj.Length; i++) {
				renderObj[i].enabled = true;	
			}
			for (int i = 0; i < animObjs.Length; i++) {
				animObjs[i].Play("levelup", 0, 0);	
			}
			m_bDispSkillUp = true;
		}
	}

	#endregion
}
