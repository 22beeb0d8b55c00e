/*
 * Drives the battle scene's on-screen presentation: the start banner, correct and wrong answer
 * effects, win and lose banners, and four kinds of cut-in (fragment skill, special move, unison
 * attack, boss entry). Awake hides every template object. CoLoadActiveSkillCutin must finish
 * before CoFragmentsCutin, because it builds the per-member thumbnail lists that the cut-in looks
 * up by member and skill index. Most effects are coroutines that instantiate or show a prefab,
 * wait for its animation through Utils.WaitAnimEnd, then give back any borrowed units or
 * transforms and destroy what they created. The Play and Start methods run the matching coroutine
 * without waiting for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameObjectExtensions;

/// <summary>
/// ゲームプレイ演出のスクリプト
/// </summary>
public class GamePlayEffect : MonoBehaviour
{
	[SerializeField]
	Canvas m_Canvas;

	[Header("文字エフェクト")]
	[SerializeField]
	GameObject	m_ObjStatEffect = null;
	[SerializeField]
	GameObject	m_ObjSuccess = null;
	[SerializeField]
	GameObject	m_ObjFailed = null;
	[SerializeField]
	GameObject	m_ObjWin = null;
	[SerializeField]
	GameObject	m_ObjLose = null;
	[SerializeField]
	QuizJudge	m_ObjJudge = null;

	[Header("文字エフェクト親")]
	[SerializeField]
	Transform	m_WordEffectParent = null;
	[SerializeField]
	Transform	m_WordEffectParentEvent = null;

	[Header("アクティブスキル発動カットイン")]
	[SerializeField]
	GameObject	m_ObjActiveSkillCutin = null;
	TextMeshProUGUI	m_TextActiveSkillCutinName = null;

	GamePlayScene m_Scene;

	public QuizJudge quizJudge { get { return m_ObjJudge; } }

	/// <summary>
	/// Outer list follows the order of the status array given to CoLoadActiveSkillCutin, inner list
	/// follows each member's fragment order; CoFragmentsCutin indexes it with idxOriginMember and
	/// GetSillIndex, so those must use the same order. Nothing in this class clears it, so a second
	/// load call appends further lists after the first.
	/// </summary>
	List<List<Thumbnail.FragmentsThumbnail>> m_Fragments = new List<List<Thumbnail.FragmentsThumbnail>>() { };

	//=========================================================================================
	//初期化
	//=========================================================================================
	void Awake()
	{
		// GamePlayScene must sit on the same GameObject; m_Scene supplies the voice player, stage
		// units, party data and canvas used below.
		m_Scene = GetComponent<GamePlayScene>();
		// These objects act as templates: CoResultAnim clones them and activates only the clone,
		// while CoStartEffect toggles the start object itself.
		m_ObjStatEffect.SetActive(false);
		m_ObjSuccess.SetActive(false);
		m_ObjFailed.SetActive(false);
		m_ObjWin.SetActive(false);
		m_ObjLose.SetActive(false);

		m_ObjActiveSkillCutin.SetActive(false);
	}
	//=========================================================================================
	//カットイン処理
	//=========================================================================================

	//フラグメンツカットインに必要な情報のダウンロード
	public IEnumerator CoLoadActiveSkillCutin(BattleMemberStatus[] status)
    {
		// Paths are fixed inside the cut-in prefab; if Find returns null, reading the text
		// component below throws.
		Transform tCard = m_ObjActiveSkillCutin.transform.Find("all_pos/card");
		Transform tName = m_ObjActiveSkillCutin.transform.Find("all_pos/Image/Text_skill");
		m_TextActiveSkillCutinName = tName.gameObject.GetComponent<TextMeshProUGUI>();

		//フラグメンツサムネイル生成
		int cntTotalFragments = 0;
		int cntFragments = 0;

		for (int iMember = 0; iMember < status.Length; iMember++)
		{
			List<Thumbnail.FragmentsThumbnail> fth = new List<Thumbnail.FragmentsThumbnail>() { };

			for (int iFragments = 0; iFragments < status[iMember].fragments.Count; iFragments++)
			{
				// Thumbnails are first created under this object and are moved under the card node
				// only after every member is processed.
				Thumbnail.FragmentsThumbnail thumb = Thumbnail.Factory.CreateFragmentsThumbnail(transform, Thumbnail.Factory.ThumbnailSize.Large);
				QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find(status[iMember].fragments[iFragments].fragments_id);
				thumb.UseLuminous = true;
				thumb.SetFromDetail(detail);
				thumb.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
				thumb.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
				thumb.thumbnailNameVisible = false;
				// cntFragments rises once per finished illustration load, while cntTotalFragments
				// counts the thumbnails created.
				thumb.SetOnIllustLoadEndEvent(() => cntFragments++);

				fth.Add(thumb);

				cntTotalFragments++;
			}

			// One list is added per member even when it has no fragments, so the outer index stays
			// equal to the member index.
			m_Fragments.Add(fth);
		}

		for (int loop = 0; loop < m_Fragments.Count; loop++)
		{
			for (int j = 0; j < m_Fragments[loop].Count; j++)
			{
				// Passing false keeps each thumbnail's local layout relative to the card node; all
				// stay hidden until a cut-in shows one.
				m_Fragments[loop][j].transform.SetParent(tCard, false);
				m_Fragments[loop][j].gameObject.SetActive(false);
			}
		}

		//ロード待ち
		yield return null;
	}

	//アクティブスキルカットイン
	public IEnumerator CoFragmentsCutin(ActivationSkillList skillList, int idxOrigin = -1)
	{
		// With an empty skill list the cut-in object is never touched.
		if (skillList.allList.Count == 0)
		{
			yield break; //条件にあったスキルが無ければカットイン表示はしない
		}

		// The cut-in object is shared, so a second call waits here until the running cut-in hides
		// it, then plays afterwards.
		if (m_ObjActiveSkillCutin.activeSelf)
		{
			yield return new WaitWhile(() => m_ObjActiveSkillCutin.activeSelf);
		}

		m_ObjActiveSkillCutin.SetActive(true);
		Animator anim = m_ObjActiveSkillCutin.GetComponent<Animator>();

		//フラグメンツサムネイルをカットインを表示したいキャラのものだけ表示する
		for (int loopMember = 0; loopMember < m_Fragments.Count; loopMember++)
		{
			for (int loop = 0; loop < m_Fragments[loopMember].Count; loop++)
			{
				// Every thumbnail is hidden first so only the one for the current skill shows.
				m_Fragments[loopMember][loop].gameObject.SetActive(false);
			}
		}

		//アクティブスキルの数ループ
		bool isPlayVoice = false;
		// Each skill that passes all four filters plays its own cut-in, one after another.
		for (int loop = 0; loop < skillList.allList.Count; loop++)
		{
			if (skillList.allList[loop].activationType != SkillActivationType.Activation)
			{
				continue; //発動スキル以外は対象外
			}

			// The default idxOrigin of -1 accepts every member; for example idxOrigin 2 keeps only
			// skills whose idxOriginMember is 2.
			if ((idxOrigin >= 0) && (idxOrigin != skillList.allList[loop].idxOriginMember))
			{
				continue; //指定のキャラのカットインではないものは対象外
			}

			if (skillList.allList[loop].GetSkillFrom() != BattleSkillInfo.SkillFrom.Fragments)
			{
				continue; //フラグメンツスキル以外は対象外
			}

			QmaTableTypes.SkillEffectDetail skillEffectDetail = Master.SkillEffectAccessor.Find(
				skillList.allList[loop].condition,
				skillList.allList[loop].effect_type);

			if (skillEffectDetail.enable_cutin == false)
			{
				continue; //カットインの必要がないものは対象外
			}

			QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find(skillList.allList[loop].skill_id);

			m_TextActiveSkillCutinName.text = StringUtil.QMCRichTextParse(skillDetail.name);

			int idxMember = skillList.allList[loop].idxOriginMember;
			int idxFragments = skillList.allList[loop].GetSillIndex();

			//ボイス再生
			if (!isPlayVoice)
			{
				// The voice plays only once per call, for the member of the first qualifying
				// skill.
				m_Scene.battleVoice.PlayVoiceFromOrignIndex(idxMember, QmaEnums.BattleVoiceSituationType.FragmentsCutin);
				isPlayVoice = true;
			}

			m_Fragments[idxMember][idxFragments].gameObject.SetActive(true);
			// The loop waits until the trigger is consumed by the animator, then waits for the
			// state it started to end.
			anim.SetTrigger("cutin");
			//演出終了待ち
			yield return (new WaitWhile(() => anim.GetBool("cutin")));
			yield return Utils.WaitAnimEnd(anim);

			// Hidden again so the next skill's thumbnail shows alone.
			m_Fragments[idxMember][idxFragments].gameObject.SetActive(false);
		}

		
		// Hiding the object also releases any call waiting for the cut-in to finish.
		m_ObjActiveSkillCutin.SetActive(false);
		yield return null;
	}

    //=========================================================================================
    //ひっさつわざカットイン
    //=========================================================================================

    public IEnumerator CoHissatuwazaSkillCutin( int idxOrigin, string sp_skill_name)
	{
		// The stage is indexed by view position, so the origin index is converted first.
		BattleUnitPlayer unit = m_Scene.stage.GetBattlePlayerFromViewIndex(
			m_Scene.party.ConvertIndexOriginToView(idxOrigin));

		GameObject cutin = Instantiate(
			AbUtil.CreateResourceDefault<GameObject>("SceneData/Quiz/Hissatuwaza/Hissatuwaza.prefab"));
		cutin.transform.SetParent(m_Canvas.transform, false);

		Transform tPlayer = cutin.transform.Find("player");
		{
			BattleMemberStatus status = m_Scene.party.GetStatusFromOrigin(idxOrigin);

			// The character prefab is chosen by the character's GenderIdName and placed under the
			// cut-in's cutIn node.
			string male_prefab = "SceneData/Quiz/Hissatuwaza/Hissatuwaza_" + CharaData.Get(unit.idChara).GenderIdName + ".prefab";
			GameObject prob = Instantiate(
			AbUtil.CreateResourceDefault<GameObject>(male_prefab));

			prob.transform.SetParent(
				tPlayer.Find("cutIn"),
				false);

			Text playerName = tPlayer.Find("PlayerName/NamePlate").GetComponent<Text>();
			playerName.text = status.name;
		}

		// The switcher is set up with the cut-in's model root and the battle unit, and after the
		// animation it is restored before being destroyed.
		CutinCharaSwitcher ccs = gameObject.AddComponent<CutinCharaSwitcher>();
		ccs.Setup(tPlayer.Find("model/root").gameObject, unit);

		{
			Text sentenceText = tPlayer.Find("Text/MagicName").GetComponent<Text>();
			sentenceText.text = sp_skill_name;
		}
		yield return Utils.WaitAnimEnd(cutin);

		ccs.Restore();
		Destroy(ccs);

		// The unit is returned to its neutral pose and reaches it before the cut-in is destroyed.
		unit.AnimNeutral();
		yield return unit.WaitForNuetral();

		Destroy(cutin);
	}


	//=========================================================================================
	//合体魔法カットイン
	//=========================================================================================

	public IEnumerator CoUnisonQuizCutin()
	{
		GameObject cutin = Instantiate(
			AbUtil.CreateResourceDefault<GameObject>("SceneData/Quiz/UnisonAttack/UnisonAttack.prefab"));
		cutin.transform.SetParent(m_Canvas.transform, false);

		// Order runs from player4 down to player1, so view index 0 fills unison_player4 and view
		// index 3 fills unison_player1.
		string[] parents = new string[]
		{
			"unison_player4/",
			"unison_player3/",
			"unison_player2/",
			"unison_player1/",
		};
		// Only the local player's voice plays for the unison finish.
		m_Scene.battleVoice.PlayVoiceFromOrignIndex(m_Scene.party.GetMyselfOriginIndex(), QmaEnums.BattleVoiceSituationType.UnizonFinish);

		List<CutinCharaSwitcher> ccsList = new List<CutinCharaSwitcher>();
		// Exactly four view slots are read; the party must provide a status and stage unit for
		// each.
		for (int loop = 0; loop < 4; loop++)
		{
			BattleMemberStatus status = m_Scene.party.GetStatusFromView(loop);
			string prefab = "SceneData/Quiz/UnisonAttack/Unison_" + CharaData.Get(status.idChara).GenderIdName + ".prefab";
			GameObject prob = Instantiate(
			AbUtil.CreateResourceDefault<GameObject>(prefab));
			prob.transform.SetParent(
				cutin.transform.Find(parents[loop] + "cutIn"),
				false);
			SetCutinNamePlate(
				cutin.transform.Find(parents[loop] + "PlayerName/NamePlate").gameObject,
				status.name);

			BattleUnitPlayer unit = m_Scene.stage.GetBattlePlayerFromViewIndex(loop);
			CutinCharaSwitcher ccs = gameObject.AddComponent<CutinCharaSwitcher>();
			ccs.Setup(
				cutin.transform.Find(parents[loop] + "model/root").gameObject,
				unit);
			ccsList.Add(ccs);
		}

		yield return Utils.WaitAnimEnd(cutin);

		for (int loop = 0; loop < 4; loop++)
		{
			ccsList[loop].Restore();
			Destroy(ccsList[loop]);
		}

		Destroy(cutin);
	}

	//=========================================================================================
	//ボスカットイン
	//=========================================================================================
	public IEnumerator CoBossEnterCutin(EnemyBody enemyBody, QmaTableTypes.DungeonMonsterDetail monsterDetail)
	{
		GameObject cutin = Instantiate(
		AbUtil.CreateResourceDefault<GameObject>("SceneData/Quiz/BossCutin/BossCutin.prefab"));
		cutin.transform.SetParent(m_Canvas.transform, false);

		// The original parent and layer are kept so the boss can be put back after the cut-in.
		var parent = enemyBody.transform.parent;
		enemyBody.transform.SetParent(cutin.transform.Find("boss_root"), false);

		var layer = enemyBody.gameObject.layer;

		// Layer 5 is Unity's built-in UI layer, so the boss model renders in the cut-in.
		Extensions.SetLayerRecursively(enemyBody.gameObject, 5);

		enemyBody.Play(EnemyBody.Anime.CutIn);

		cutin.transform.Find("Text/BossName").GetComponent<Text>().text = monsterDetail.name;
		cutin.transform.Find("Text/SubTitle").GetComponent<Text>().text = monsterDetail.cutin;



		yield return Utils.WaitAnimEnd(cutin);

		// Parent and layer are restored, and the looping animation resumes.
		enemyBody.transform.SetParent(parent, false);
		Extensions.SetLayerRecursively(enemyBody.gameObject, layer);

		enemyBody.Play(EnemyBody.Anime.Loop);

		Destroy(cutin);
	}
	//=========================================================================================
	//プレーヤー名カットインのセット
	//=========================================================================================
	void SetCutinNamePlate(GameObject _obj, string _name)
	{
		var text = _obj.GetComponent<Text>();
		text.text = _name;
	}

	//=========================================================================================
	//カットイン共通
	//=========================================================================================
	IEnumerator CoResultAnim(GameObject obj, string symbol = "")
	{
		// A copy is made so the template stays inactive and can be reused.
		obj = UnityEngine.Object.Instantiate(obj);
		obj.transform.SetParent(m_WordEffectParent.transform, false);

		obj.SetActive(true);

		// An empty symbol skips the sound effect.
		if (symbol.CompareTo(string.Empty) != 0)
		{
			SoundPlayer.PlaySe(symbol);
		}

		var anim = obj.GetComponent<Animator>();
		yield return Utils.WaitAnimEnd(anim);

		Destroy(obj.gameObject);
	}

	//=========================================================================================
	//正解の演出
	//=========================================================================================
	public IEnumerator CoSuccessEffect()
	{
		yield return CoResultAnim(m_ObjSuccess, "SD_DAN_FANFARE");
	}

	/// <summary>
	/// Starts the effect without waiting for it; CoSuccessEffect is the awaitable form.
	/// </summary>
	public void PlaySuccessEffect()
	{
		StartCoroutine(this.CoSuccessEffect());
	}

	public IEnumerator CoFailedEffect()
	{
		yield return CoResultAnim(m_ObjFailed, "SD_DAN_FAIL");
	}

	public void PlayFailedEffect()
	{
		StartCoroutine(this.CoFailedEffect());
	}

	//=========================================================================================
	//クイズ結果演出
	//=========================================================================================

	public IEnumerator CoWinEffect()
	{
		yield return CoResultAnim(m_ObjWin);
	}

	public IEnumerator CoLoseEffect()
	{
		yield return CoResultAnim(m_ObjLose);
	}

	public void PlayLoseEffect()
	{
		StartCoroutine(this.CoLoseEffect());
	}


	public IEnumerator CoResultEffectMulti(uint successCnt)
	{
		yield break;
	}

	public void StartResultEffectMulti(uint successCnt)
	{
		StartCoroutine(this.CoResultEffectMulti(successCnt));
	}

	//スタート演出
	public IEnumerator CoStartEffect()
	{
		// Unlike the result effects, the start banner is shown and hidden directly, not cloned.
		m_ObjStatEffect.SetActive(true);
		yield return Utils.WaitAnimEnd(m_ObjStatEffect);
		m_ObjStatEffect.SetActive(false);
	}

    /// <summary>
    /// The heal effect is placed under StatusPlayer on the scene's canvas, not under m_Canvas.
    /// </summary>
    public GameEffect PartyHealEffect()
    {
		//親設定
		Transform eParent = m_Scene.canvas.transform.Find("StatusPlayer");
		//エフェクト作成
		return GameEffect.CreateSingle("Prefab/sp/sp_heal_L_UI", eParent);
    }

}
