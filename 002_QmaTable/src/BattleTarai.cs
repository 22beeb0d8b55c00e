/*
 * Runs a falling-basin event battle: Start hides the template basin, waits for the base setup,
 * then Initialize draws one EventPattern from the master-data probability table and builds the
 * matching EventActor before CoScenario plays the sequence. CoScenario brings in the signboard,
 * shakes the screen, runs the actor's Execute, then writes the reward or no-reward outcome and
 * exits. The quiz actor drops basins whose count and colours come from the loaded quiz's answer,
 * asks the quiz and hands over to JudgeQuizResult, which plays per-slot success or failure
 * animations and damage. cntResult, cntHit and cntFallEnd are shared counters that coroutines
 * increment and waiting loops poll, so each wave resets them before it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// タライイベントのバトル
/// </summary>
public class BattleTarai : BattleEventBase
{
	// ダメージ表[0:全体割合, 1:固定]
	private enum DamageTableIndex
	{
		/// <summary>
		/// The numeric value of each member is the column passed to GetValue on the "failed" damage
		/// row in CalcDamage.
		/// </summary>
		Parcent,
		Fixed
	}

	// タイミング調整用
	#region Tarai TimingParams Properties

	/// <summary> 1つ目のタライが落ちて次のオブジェクトが落ちてくるまでの遅延時間 </summary>
	[Header("タイミング調整用"), Space(3f), Header("1つ目のタライが落ちて次のオブジェクトが落ちてくるまでの遅延時間")]
	[SerializeField]
	private float _delayTimeOfFirstTaraiAfter = 0.8f;

	/// <summary> クイズ終了後、カメラがプレイヤーによった後成功/失敗判定に入るまでの遅延時間 </summary>
	[Header("クイズ終了後、カメラがプレイヤーによった後成功/失敗判定に入るまでの遅延時間")]
	[SerializeField]
	private float _delayTimeOfResultSequence = 0.8f;

	/// <summary> マルチモード時、回答のふきだし表示後タライを落下させるまでの待ち時間 </summary>
	[Header("マルチモード時、回答のふきだし表示後タライを落下させるまでの待ち時間")]
	[SerializeField]
	private float _delayTimeOfFallTaraiToPlayers = 0.8f;

	/// <summary> マルチモード時、タライ落下後に成功/失敗表示をするまでの待ち時間 </summary>
	[Header("マルチモード時、タライ落下後に成功/失敗表示をするまでの待ち時間")]
	[SerializeField]
	private float _delayTimeOfDisplayWardEffect = 0.7f;

	/// <summary> マルチモード時、成功/失敗を表示したあとの待ち時間 </summary>
	[Header("マルチモード時、成功/失敗を表示したあとの待ち時間")]
	[SerializeField]
	private float _waitTimeOfWardEffect = 3f;

	#endregion

	[SerializeField]
	private TaraiObject objTaraiOrg;
	[SerializeField]
	private GameObject objGround;
	[SerializeField]
	private GameObject objKanban;
	[SerializeField]
	private GameObject[] objTaraiPlayer;

	[SerializeField]
	private Transform posKanbanStart;
	[SerializeField]
	private Transform posKanbanEnd;

	[SerializeField, Header("タライテクスチャ[鉄/金/銀/赤]")]
	private Texture[] taraiColorTexs;

	[SerializeField]
	private Vector3 taraiOffset = new Vector3(0f, 0f, 0f);
	[SerializeField]
	private Vector3 taraiRandom = new Vector3(0f, 0f, 0f);
	[SerializeField]
	private Vector3 taraiRandomRot = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Counts the per-slot QuizSuccess and QuizFailed coroutines that have finished; WaitEffectEnd
	/// waits until it reaches 4.
	/// </summary>
	private int cntResult = 0;
	/// <summary>
	/// Counts "hit" animation events in the current wave; only the first one plays the hit sound.
	/// </summary>
	private int cntHit = 0;
	/// <summary>
	/// Counts basins that have finished falling, incremented by FallEndCallback and compared with
	/// the planned basin count.
	/// </summary>
	private int cntFallEnd = 0;
	// どれだけのプレイヤーがクイズに正解したか
	private int cntCorrect = 0;

	/// <summary>
	/// Drawn once in Initialize; it picks the actor and also decides the damage formula and whether
	/// a reward is computed.
	/// </summary>
	private EventPattern pattern;
	private EventActor actor;
	// 全員が選択した回答を保管
	#region Multi

	private PartyMemberChoices choices;
	/// <summary>
	/// Hash key under which the local player's chosen answer is sent to and read back from the
	/// party.
	/// </summary>
	public static class Key
	{
		public const string Choice = "choice";
	}

	#endregion Multi

	// マスターデータ[event_tarai_pattern]内の値を渡す
	// バトル中の選択肢番号定義はlua示す
	public static class MasterDataKey
	{
		public const string Pattern = "pattern";
		public const string TreasureBoxType = "treasureType";
		public const string Reward = "rewardNum";
	}

	// マスターデータ[event_tarai_pattern]のpatternカラム
	// 404.PngList マスターデータ修正で、enumを修正した場合イベント処理の値に差異が発生する。
	// よって、新規で追加してマスターにも新規行を追加
	// 旧バージョンのクライアントから、新規行のものを受け取った場合、クライアント上ゲームが落ちないよう、各EventActorのExecute中に
	// 「バージョンアップを行ってください」のようなメッセージを表示すること
	private enum EventPattern
	{
		TaraiQuiz_Normal = 0,
		TaraiQuiz_Red = 1,
		TaraiQuiz_GoldAndSilver = 2,
		Damage = 3,
		TreasureBox = 4,
	}

	// タライオブジェクト生成時に分別される種類を区別するために存在
	private enum TaraiTexType
	{
		/// <summary>
		/// The order must match taraiColorTexs, because CreateTarai uses the numeric value as the
		/// texture index; Max is the exclusive upper bound for random colour picks, giving 0 to 3.
		/// </summary>
		Iron = 0,
		Gold,
		Silver,
		Red,
		Max
	}

	/// <summary>
	/// The template basin is hidden before anything else so it never shows; only clones made by
	/// CreateTarai are activated.
	/// </summary>
	protected IEnumerator Start()
	{
		objTaraiOrg.gameObject.SetActive(false);
		yield return base.Start();

		Initialize();
		StartCoroutine(CoScenario());
	}

	private void Initialize()
	{
		// Choices are only built in multi mode, so MultiModeResultSequence is the only code that
		// touches them.
		if (multiMode)
		{
			choices = new PartyMemberChoices();
		}

		CalcEventPattern();

		CreateEventActor();

		// The signboard starts at posKanbanStart and is moved to posKanbanEnd later by
		// AdventSignboard.
		objKanban.transform.position = posKanbanStart.position;
		for (int i = 0; i < objTaraiPlayer.Length; i++)
		{
			// Each player basin's animation events are bound with its slot index i, which
			// EventCallback receives as paramCb to find the player to hit.
			AnimationEvent ae = objTaraiPlayer[i].GetComponent<AnimationEvent>();
			ae.AddEventCallback(new AnimationEvent.EventCallback(
				new AnimeEventCallbackWithParam(EventCallback, i).Callback)
			);
			objTaraiPlayer[i].SetActive(false);
		}
	}

	// 選択肢テーブルを消化して、パターンを算出する
	private void CalcEventPattern()
	{
		// Draws a weighted random EventPattern from the "pattern" entries of the event parameters.
		this.pattern = eventParameter.CalcProbTable<EventPattern>(MasterDataKey.Pattern);
	}

	// パターンに応じたイベント処理を生成
	private void CreateEventActor()
	{
		// The three quiz patterns share one actor, which reads the pattern again to choose basin
		// colours.
		switch (this.pattern)
		{
		case EventPattern.TaraiQuiz_Normal:
		case EventPattern.TaraiQuiz_Red:
		case EventPattern.TaraiQuiz_GoldAndSilver:
			this.actor = new EventActorTaraiQuiz(this);
			break;
		case EventPattern.Damage:
			this.actor = new EventActorDamage(this);
			break;
		case EventPattern.TreasureBox:
			this.actor = new EventActorTreasureBox(this);
			break;
		default:
			break;
		}
	}

	protected override void OnQuizStart()
	{
		base.OnQuizStart();
		// The quiz answer timer for this event is set to 10 seconds.
		m_QuizBase.SetQuizTimerMaxCount(10.0F);
	}

	private TaraiObject CreateTarai(int idxTex)
	{
		// idxTex is a TaraiTexType value, so taraiColorTexs must hold the iron, gold, silver and
		// red textures in that order.
		TaraiObject		inst	=Instantiate(objTaraiOrg);
		Texture			tex		=taraiColorTexs[idxTex];
		QmaAvatarUtil.CloneMaterials(inst.gameObject);
		QmaAvatarUtil.ReplaceTexture(inst.gameObject, tex, null, false);
		QmaAvatarUtil.ReplaceCubemap(inst.gameObject, tex.name);
		return	inst;
	}

	private IEnumerator CoScenario()
	{
		// 最初はプレイヤー２を見せてから、登球広告、そのあと戻す
		stage.stageCamera.SetCameraModeNormalPlayer();
		stage.RunScene();
		yield return AdventSignboard();

		stage.NeutralScene();
		yield return new WaitForSeconds(0.2f);
		// 動画監督より
		yield return ShakeScreen();

		yield return actor.Execute();

		// 結果を出力
		if (pattern != EventPattern.Damage)
		{
			// In multi mode the reward is granted if at least one party member was correct; in
			// single play it depends only on the local judge.
			var result =
				multiMode ?
					cntCorrect > 0 ? QmaEnums.EventResult.RewardEvent : QmaEnums.EventResult.None
					: QuizBase.jJudge == QuizBase.JUDGE.CORRECT ? QmaEnums.EventResult.RewardEvent : QmaEnums.EventResult.None;

			// A reward always uses s_FixedNum as its count; no reward gives 0.
			uint rewardNum = result != QmaEnums.EventResult.None ? s_FixedNum : 0;
			
			SetOutput(result, EventBattleType.NoBattle, rewardNum);

			if (result == QmaEnums.EventResult.RewardEvent)
			{
				yield return FallRewardTreasureBox();
			}
		}
		else
		{
			// The damage pattern never yields a reward, whatever happened during the sequence.
			SetOutput(QmaEnums.EventResult.None, EventBattleType.NoBattle, 0);
		}

		Exit();
		yield break;
	}

	private IEnumerator AdventSignboard()
	{
		objKanban.SetActive(true);
		// Slides the signboard to posKanbanEnd at the background scroll speed and waits for the
		// move to finish.
		yield return stage.RunGlobal(objKanban.transform, posKanbanEnd.position, stage.stageBg.scrollSpeed);
	}

	// 正解か不正解かで終了演出分ける
	private IEnumerator JudgeQuizResult()
	{
		if (multiMode)
		{
			yield return MultiModeResultSequence();
		}
		else
		{
			stage.stageCamera.SetCameraModeNormalPlayer();
			yield return new WaitForSeconds(_delayTimeOfResultSequence);

			if (QuizBase.jJudge != QuizBase.JUDGE.CORRECT)
			{
				// 飛び回り演出
				yield return FailedSequence();
			}
			else
			{
				yield return SuccessSequence();
			}
		}
	}

	private IEnumerator MultiModeResultSequence()
	{
		// Sends this player's judge and chosen answer to the party, then waits until every
		// member's result has been synced before anything is shown.
		choices.Setup(m_WsGameControl, QmaWsVarName.RoomEvent.WaitQuizAnswer);

		var quizResult = new QmaHashtable();
		quizResult.AddHashValue(PartyRecvData.Key.QuizJudge, (int)QuizBase.jJudge);
		quizResult.AddHashValue(Key.Choice, Quiz4taku.choice);
		choices.SetChoices(quizResult);

		yield return new WaitWhile(() => !choices.IsSyncFinish());

		var partyData = ParseRecvData(choices);
		this.cntCorrect = partyData._correctCnt;
		// The damage is one unit per wrong member; for example 1 correct gives CalcDamage(3), and
		// 4 correct gives 0, so every damage step below is skipped.
		int damage = CalcDamage(4 - this.cntCorrect);

		stage.stageCamera.SetCameraModeNormalPlayer();
		yield return new WaitForSeconds(_delayTimeOfResultSequence);

		// 全員の結果を表示
		{
			string DefaultText = GetString("EVENT_BATTLE_MESSAGE_NOT_CHOICE");
			string[] ptAnsAry = GetHashValueWithFormat(partyData, DefaultText, Key.Choice, (text) => text);

			for (int i = 0; i < ptAnsAry.Length; i++)
			{
				var name = scene.GetPlayerName(i);
				AddBattleLogLabelFormat("EVENT_BATTLE_PLAYER_CHOICE", name, ptAnsAry[i]);
			}

			// Shows each member's answer bubble, using the "not chosen" text for members who gave
			// none.
			yield return DisplayPlayersAnswer(partyData, DefaultText, Key.Choice, (text) => text);
		}

		cntResult = 0;
		cntHit = 0;
		// BeginDamage is only called when there is damage, so it always pairs with the
		// EndDamageEffect call further down.
		if (damage > 0) { scene.playerStatus.BeginDamage(); }

		// The four slot coroutines are started without waiting, so all basins fall together;
		// timing from here is driven by the fixed waits below.
		for (var i = 0; i < 4; i++)
		{
			if (partyData._quizJudges[i] == QuizBase.JUDGE.CORRECT)
			{
				StartCoroutine(QuizSuccess(i));
			}
			else
			{
				StartCoroutine(QuizFailed(i));
			}
		}
		// Each sound effect plays once for the whole party rather than once per slot, so identical
		// sounds do not stack.
		if (cntCorrect > 0) { StartCoroutine(PlaySuccessSe()); }
		if (cntCorrect < 4) { StartCoroutine(PlayFailedSe()); }
		if (damage > 0) { AddDamage(damage); }

		// タライ落下ポーズ
		yield return new WaitForSeconds(_delayTimeOfFallTaraiToPlayers);
		for (var i = 0; i < 4; i++)
		{
			// 判定結果で判定ボイス再生
			if (partyData._quizJudges[i] == QuizBase.JUDGE.CORRECT)
			{
				PlaySuccessVoice(i);
			}
			else
			{
				PlayFailedVoice(i);
			}
		}

		if (damage > 0) { EndDamageEffect(); }

		// 判定表示
		yield return new WaitForSeconds(_delayTimeOfDisplayWardEffect);
		// Counters are cleared again because the slot coroutines started above have been counting
		// while this sequence waited.
		this.cntResult = 0;
		this.cntHit = 0;
		scene.playEffect.StartResultEffectMulti((uint)cntCorrect);
		yield return new WaitForSeconds(_waitTimeOfWardEffect);
	}

	// カメラで映しながら、正解アニメーションをさせる
	private IEnumerator SuccessSequence()
	{
		// Clears the counters so that WaitEffectEnd counts only the four QuizSuccess coroutines
		// started here.
		cntResult = 0;
		cntHit = 0;
		scene.playEffect.PlaySuccessEffect();
		for (int i = 0; i < 4; i++)
		{
			StartCoroutine(QuizSuccess(i, true));
		}
		// Only one voice, from a random slot 0 to 3, is played on success.
		PlaySuccessVoice(Random.Range(0, 4));
		yield return WaitEffectEnd();
	}

	// カメラを映しながら、不正解アニメーションをさせる
	private IEnumerator FailedSequence()
	{
		// Starts the failure animation in all four slots and plays the voice after 0.8 seconds;
		// FailedSequence then deals a single damage unit.
		yield return StartDamageEffect();

		AddDamage(CalcDamage(1));

		yield return WaitEffectEnd();
		EndDamageEffect();
		cntResult = 0;
		cntHit = 0;

		scene.playEffect.PlayFailedEffect();

		yield return new WaitForSeconds(2f);
	}

	// 正解の際の挙動
	// idx → プレイヤー側から見たスロット番号
	private IEnumerator QuizSuccess(int idx, bool isPlaySe = false)
	{
		BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(idx);
		objTaraiPlayer[idx].SetActive(true);
		Animator anim = objTaraiPlayer[idx].GetComponent<Animator>();
		anim.SetTrigger("success");

		if (isPlaySe)
		{
			StartCoroutine(PlaySuccessSe());
		}

		yield return new WaitForSeconds(2.3f);	// マジックナンバー, 動画見た限りこれくらい, アニメーション尺秒数ベタ
		// Success is counted after a fixed 2.3-second wait instead of waiting for the animation to
		// end.
		cntResult++;
	}

	// 不正解の際の挙動
	// idx → プレイヤー側から見たスロット番号
	private IEnumerator QuizFailed(int idx, bool isPlaySe = false)
	{
		BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(idx);
		unit.QuizAnswerWrong();

		// 呼吸をずらすように調整
		float MaxDelayTime = 0.3f;
		// Each slot waits its own random 0 to 0.3 seconds before the basin drops, so the four
		// failures do not land in the same frame.
		float delayTime = UnityEngine.Random.Range(0.0f, MaxDelayTime);
		yield return new WaitForSeconds(delayTime);

		objTaraiPlayer[idx].SetActive(true);
		Animator anim = objTaraiPlayer[idx].GetComponent<Animator>();
		anim.SetTrigger("failed");

		if (isPlaySe)
		{
			StartCoroutine(PlayFailedSe());
		}

		// cntResult is raised only once the "tarai_failed" animation state has finished, which is
		// what WaitEffectEnd relies on.
		yield return Utils.WaitAnimEnd(anim, "tarai_failed");
		cntResult++;
	}

	private IEnumerator StartDamageEffect(bool isRandomVoice = true)
	{
		scene.playerStatus.BeginDamage();
		for (int i = 0; i < 4; i++)
		{
			StartCoroutine(QuizFailed(i, isPlaySe: true));
		}

		yield return new WaitForSeconds(0.8f);	// 次から発声開始を調整, マジックナンバー, 

		// ランダムで大丈夫
		if (isRandomVoice)
		{
			PlayFailedVoice(UnityEngine.Random.Range(0, 4));
		}
		else
		{
			for (int i = 0, max = 4; i < max; i++)
			{
				PlayFailedVoice(i);
			}
		}
	}

	// プレイヤーからみたスロット1 ~ 4についてのクイズフェード演出完了を待つ
	private IEnumerator WaitEffectEnd()
	{
		// Returns the wait object itself rather than running as an iterator; the condition is
		// polled each frame while a caller yields it.
		return new WaitWhile(() => cntResult < 4);
	}

	// 全員のダメージ演出予約〆
	private void EndDamageEffect()
	{
		scene.playerStatus.EndDamage();
	}

	// 全員分判定SEが重なるように
	private IEnumerator PlaySuccessSe()
	{
		yield return new WaitForSeconds(0.3f);	//！！動画監督準拠、基本セリフ開始タイミングは次になるため0.3秒にしてみます
		SoundPlayer.PlaySe("SD_TARAI_HIT3");
	}

	// 全員分判定SEが重なるように
	private IEnumerator PlayFailedSe()
	{
		SoundPlayer.PlaySe("SD_TARAI_S");
		yield return null;
	}

	// ダメージ加算
	private void AddDamage(int damage)
	{
		scene.playerStatus.AddDamageSafe(damage);
		stage.DamageFlyTextToPlayer((uint)damage);
		AddBattleLogLabelFormat("EVENT_TARAI_MESSAGE_DAMAGE", damage);
	}

	// ダメージ計算
	private int CalcDamage(int pow)
	{
		// The damage pattern uses the fixed value column; every other pattern converts the percent
		// column into damage from max HP.
		int damage = 0;
		if (pattern == EventPattern.Damage)
		{
			damage = eventParameter.GetDamage("failed").GetValue((int)DamageTableIndex.Fixed);
		}
		else
		{
			float damage_parcent = eventParameter.GetDamage("failed").GetValue((int)DamageTableIndex.Parcent);
			damage = scene.playerStatus.CalcPercentDamageFromMaxHp(damage_parcent);
		}

		// pow multiplies the single-unit damage; for example a fixed value of 50 with pow 4 gives
		// 200.
		damage *= pow;

		return damage;
	}

	// タライ落下後にコール
	private void FallEndCallback()
	{
		// Called by each basin when it finishes falling; FallTaraiAll waits on this count.
		cntFallEnd++;
	}

	// 被弾アニメーション
	private void EventCallback(AnimationEvent ae, string[] param, object paramCb)
	{
		// Only animation events whose first parameter is "hit" are handled; paramCb is the slot
		// index bound in Initialize.
		if (param[0].CompareTo("hit") == 0)
		{
			int idx = (int)paramCb;
			if (cntHit == 0)
			{
				SoundPlayer.PlaySe("SD_TARAI_HIT");
			}
			stage.GetBattlePlayerFromViewIndex(idx).AnimDamage();
			cntHit++;
		}
	}

	// タライの落下位置をランダム化
	private void DisplaceWithRandomOffset(GameObject obj, float offsetY = 0)
	{
		// X and Z are each picked within plus or minus taraiRandom, and Y is fixed at offsetY; for
		// example a taraiRandom.x of 2 gives an X between -2 and 2, added to taraiOffset.
		obj.transform.localPosition =
			taraiOffset +
			new Vector3(
				UnityEngine.Random.Range(-taraiRandom.x, taraiRandom.x),
				offsetY,
				UnityEngine.Random.Range(-taraiRandom.z, taraiRandom.z));
	}

	// タライの角度をランダム化
	private void DisplaceWithRandomRot(GameObject obj)
	{
		// Each axis angle is picked within plus or minus the matching taraiRandomRot component, as
		// local Euler angles.
		obj.transform.localEulerAngles =
			new Vector3(
				UnityEngine.Random.Range(-taraiRandomRot.x, taraiRandomRot.x),
				UnityEngine.Random.Range(-taraiRandomRot.y, taraiRandomRot.y),
				UnityEngine.Random.Range(-taraiRandomRot.z, taraiRandomRot.z));
	}

	// 報酬の宝箱を落下させる
	private IEnumerator FallRewardTreasureBox()
	{
		// Drops s_FixedNum reward items of rarity s_BoxRarity and waits for the drop; the
		// completion callback does nothing.
		yield return scene.rewardItemManager.CoFallRewardItem(s_BoxRarity, (int)s_FixedNum,
			() => { /* do nothing */ });
	}

	// 最初のタライを落下開始する
	private IEnumerator FallTaraiFirst(TaraiTexType texType)
	{
		// The fall counter is reset here, so every sequence must drop its first basin through this
		// method before any others.
		cntFallEnd = 0;
		// 最初だけズラす
		TaraiObject obj = CreateTarai((int)texType);
		Vector3 TaraiFallStartPos = new Vector3(0f, 10f, 0f);

		obj.transform.SetParent(objGround.transform);
		// The first basin always starts 10 units above taraiOffset with no random offset or
		// rotation, unlike the later ones.
		obj.transform.localPosition = taraiOffset + TaraiFallStartPos;
		obj.gameObject.SetActive(true);
		obj.SetCallback(FallEndCallback);
		stage.PlayerSurprised();

		yield return new WaitForSeconds(_delayTimeOfFirstTaraiAfter);
	}

	#region EventActor

	/// <summary>
	/// ここからLvと描写の違いによるタライイベントの挙動を移設
	/// </summary>
	private abstract class EventActor
	{
		/// <summary>
		/// The owning battle; each actor reaches the shared counters and helpers through it.
		/// </summary>
		protected BattleTarai _outer = null;

		public abstract IEnumerator Execute();

		public EventActor(BattleTarai outer)
		{
			this._outer = outer;
		}
	}

	/// <summary>
	/// クイズ発生系
	/// </summary>
	private class EventActorTaraiQuiz : EventActor
	{
		XmlNode node = null;
		int _fallTaraiNum;

		private static readonly Vector3 TaraiFallStartPos = new Vector3(0f, 10f, 0f);

		public EventActorTaraiQuiz(BattleTarai outer)
				: base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			// The draw uses s_Rand and sets the basin count; the Normal pattern later replaces it
			// with the answer value.
			int[] FallTaraiNumTable = { 5, 10, 15, 20 };
			this._fallTaraiNum = FallTaraiNumTable[s_Rand.Next(0, FallTaraiNumTable.Length)];

			// タライ落とす前にクイズは内容は決定しておく
			LotteryQuiz();
			// LotteryQuiz must run first, because FallTarai reads the loaded quiz's answer text to
			// decide the basins.
			yield return FallTarai();

			yield return new WaitForSeconds(0.15f);

			// 次はクイズ
			yield return Question();

			// 終了演出
			yield return _outer.JudgeQuizResult();
		}

		// クイズを抽選する
		private void LotteryQuiz()
		{
			// The search is set up for this event type with the pattern number, so the quiz pool
			// depends on the drawn pattern.
			QuizSearch quizsearcher = QuizSearch.Instance;
			quizsearcher.Initialize(
				QuizSearch.EventQuizPattern.Tarai,
				(int)_outer.pattern
			);

			TextAsset data = quizsearcher.SearchGenreAndQuizType();
			this.node = quizsearcher.Load(data, s_Rand);
		}

		// タライの数や色を決定して落下する
		private IEnumerator FallTarai()
		{
			var texIdxList		=new List<TaraiTexType>();
			var ignoreTexList	=new List<TaraiTexType>();

			// クイズ毎に別処理
			switch (_outer.pattern)
			{
			case EventPattern.TaraiQuiz_Normal:
				// For Normal quizzes the answer is the basin count itself, for example answer "12"
				// drops 12 basins.
				this._fallTaraiNum = int.Parse(AnswerText());
				break;
			case EventPattern.TaraiQuiz_Red:
			{
				// 赤たらいイベントでは指定された数落とす、それ以外の数はすべて鉄タライ
				int idx = int.Parse(AnswerText());
				// Adds as many red basins as the answer states; the remaining count is filled with
				// other colours.
				for (int i=0; i<idx; i++)
				{
					texIdxList.Add(TaraiTexType.Red);
				}

				// Red is excluded from the random fill, so the number of red basins equals the
				// answer exactly.
				ignoreTexList.Add(TaraiTexType.Red);
				break;
			}
			case EventPattern.TaraiQuiz_GoldAndSilver:
			{
				// 金銀タライでは指定された数を金、銀の順番で落とし、それ以外はすべて鉄タライ
				Regex rex = new Regex("[0-9]+");
				// The first number found in the answer is the gold count and the second is the
				// silver count.
				var matches = rex.Matches(AnswerText());

				// matches[0] → 金, matches[1] → 銀
				for (int i = 0; i < int.Parse(matches[0].Value); i++)
				{
					texIdxList.Add(TaraiTexType.Gold);
				}
				for (int i = 0; i < int.Parse(matches[1].Value); i++)
				{
					texIdxList.Add(TaraiTexType.Silver);
				}

				ignoreTexList.Add(TaraiTexType.Silver);
				ignoreTexList.Add(TaraiTexType.Gold);
				break;
			}
			}

			// Keeps drawing random colours until one is not in ignoreTexList, so the fill never
			// adds the colours being asked about.
			Func<TaraiTexType> randomEnableTex =
				() =>
				{
					TaraiTexType	texType;
					do
					{
						texType =(TaraiTexType)Random.Range(0, (int)TaraiTexType.Max);
					}
					while (ignoreTexList.Contains(texType) );
					return texType;
				};

			// 指定した数で足りない者はランダムで決定
			for (int i=texIdxList.Count; i<_fallTaraiNum; i++)
			{
				// Fills up to the planned count; for example a red answer of 3 with 10 basins adds
				// 7 basins chosen from iron, gold and silver.
				texIdxList.Add(randomEnableTex());
			}

			// The shuffle places the asked-about colours at random positions in the drop order.
			UtilsMath.RandomShuffle(texIdxList);

			// Entry 0 is dropped by FallTaraiFirst, so FallTaraiAll starts from index 1.
			yield return _outer.FallTaraiFirst(texIdxList[0]);
			yield return FallTaraiAll(texIdxList, ignoreTexList);
		}

		// タライの落下命令を投げる
		private IEnumerator FallTaraiAll(List<TaraiTexType> texIdxList, List<TaraiTexType> ignoreTexList)
		{
			var displaceWidth	=_outer.taraiRandom;
			var displaceRot		=_outer.taraiRandomRot;

			// Drops the remaining basins 0.25 seconds apart; for 10 basins that is 9 more over
			// 2.25 seconds.
			for (int i = 1; i < _fallTaraiNum; i++)
			{
				TaraiObject obj = _outer.CreateTarai((int)texIdxList[i]);

				// レイキャストで判定するので親を設定してから位置を変更する
				obj.transform.SetParent(_outer.objGround.transform);
				_outer.DisplaceWithRandomOffset
								(
									obj.gameObject,
									TaraiFallStartPos.y
								);
				_outer.DisplaceWithRandomRot(obj.gameObject);
				obj.gameObject.SetActive(true);
				// 落下完了コール設定する
				obj.SetCallback(_outer.FallEndCallback);
				// The final wait compares against the full planned count, so the first basin
				// dropped in FallTaraiFirst is counted as well.
				yield return new WaitForSeconds(0.25f);
			}
			// 全タライ落下完了を待つ
			yield return new WaitWhile(() => _outer.cntFallEnd != this._fallTaraiNum);
		}

		// クイズ
		private IEnumerator Question()
		{
			// Switches the camera before loading the stored quiz node and running the quiz.
			_outer.stage.stageCamera.SetCameraModeQuiz();

			// 回答をセット
			QuizSearch quizsearch = QuizSearch.Instance;
			quizsearch.Initialize(this.node);

			var result = new CoroutineOutParameter<BattleBase.QuizResult>();
			// The quiz result object is not read here; JudgeQuizResult reads the judge afterwards.
			yield return _outer.CoExecQuiz(this.node, false, null, result, false);
		}

		// 回答テキストを取得
		private string AnswerText()
		{
			// Returns the quiz's answer element text, or an empty string when no quiz is loaded.
			return this.node != null ? this.node.SelectSingleNode("answer").InnerText : string.Empty;
		}

	}

	/// <summary>
	/// ダメージイベント
	/// </summary>
	private class EventActorDamage : EventActor
	{

		public EventActorDamage(BattleTarai outer)
				: base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			// タライ落下
			int taraiTexIdx = Random.Range(0, (int)TaraiTexType.Max);
			// Drops one basin of a random colour, from values 0 to 3.
			yield return _outer.FallTaraiFirst((TaraiTexType)taraiTexIdx);

			// ほとんど同時に落すので、落下完了を待たない
			// ので、最初の状態で数秒待つ
			yield return new WaitForSeconds(2.5f);
			// Clears the counter so that WaitEffectEnd counts only the four failure animations
			// started next.
			_outer.cntResult = 0;
			yield return new WaitForSeconds(1f);

			// ダメージ演出
			yield return _outer.StartDamageEffect(_outer.multiMode ? false : true);

			if (_outer.multiMode)
			{
				// In multi mode all four voices play and damage is four units; in single play one
				// random voice plays and damage is one unit.
				_outer.AddDamage(_outer.CalcDamage(4));
			}
			else
			{
				_outer.AddDamage(_outer.CalcDamage(1));
			}
			// ダメージ判定を一人目の被弾にあわせて表示する
			yield return _outer.WaitEffectEnd();
			_outer.EndDamageEffect();

			// 全員の被弾後少し待って、判定に移行
			yield return new WaitForSeconds(1.5f);	// マジックナンバー, 示しなかったので、なんとなくタイミング
		}

	}

	/// <summary>
	/// 宝箱落下イベント
	/// </summary>
	private class EventActorTreasureBox : EventActor
	{

		public EventActorTreasureBox(BattleTarai outer)
				: base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			int taraiTexIdx = Random.Range(0, (int)TaraiTexType.Max);
			yield return _outer.FallTaraiFirst((TaraiTexType)taraiTexIdx);

			// ほとんど同時に落すので、落下完了を待たない
			// ので、最初の状態で数秒待つ
			yield return new WaitForSeconds(2.5f);	// マジックナンバー, 示しなかったので、なんとなくタイミング

			// The box falls after a fixed 2.5 seconds without waiting for the basin to land.
			yield return _outer.FallRewardTreasureBox();
		}

	}

	#endregion
}
