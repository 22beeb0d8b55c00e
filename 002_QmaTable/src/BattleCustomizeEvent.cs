/*
 * Runs an event battle from scripts named in eventDetail.extra. Start splits that comma list and
 * plays each name in the script engine, set up with a CustomizeEventCommands bound to this object,
 * then exits the event. The public methods are the operations offered to it. Those returning
 * IEnumerator run their work through CoWait, which starts it as a separate coroutine on this
 * object and waits for it to finish. Quiz, choice, battle and reward steps record outcomes in
 * fields that ExitEvent turns into the event result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スクリプトで進行するイベントバトル
/// </summary>
public class BattleCustomizeEvent : BattleEventBase
{
	private const string PropPathRoot = "SceneData/";
	private const string SmokeEffect = "SceneData/GamePlay/Multi/prefab/Multi_escape.prefab";
	/// <summary>
	/// Seconds passed to the enemy serif display and to the two-choice prompt.
	/// </summary>
	private const float SerifTimeout = 2.0f;
	private const float ChoiceTime = 15.0f;

	[SerializeField]
	private GameEventFlyText flytext;
	[SerializeField]
	private Transform transFlyTextPlayer;
	[SerializeField]
	private Transform transFlyTextEnemy;

	private BattleEventScriptEngine m_ScriptEngine;
	private Dictionary<string, GameObject> m_Props = new Dictionary<string, GameObject>();
	private string m_PrecedingChoice;
	/// <summary>
	/// Stays NOT_INPUT until a quiz has run.
	/// </summary>
	private QuizBase.JUDGE m_PrecedingJudge = QuizBase.JUDGE.NOT_INPUT;
	private int m_QuizCorrectCnt;
	private bool m_IsBattled;
	/// <summary>
	/// Set by FallTreasureBox and read by ExitEvent.
	/// </summary>
	private bool m_IsRewarded;
	/// <summary>
	/// Guards ExitEvent so the output is set and Exit is called once.
	/// </summary>
	private bool m_IsExit;

	public BattleEventScriptEngine scriptEngine { get { return m_ScriptEngine; } }

	protected override void Awake()
	{
		base.Awake();
		// Added in Awake so the engine exists before Start initializes it.
		m_ScriptEngine = gameObject.AddComponent<BattleEventScriptEngine>();
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
		m_ScriptEngine.Initialize(new CustomizeEventCommands(this));
		var scripts = new Queue<string>();
		// A null extra yields no scripts. Blank entries are dropped and names are trimmed, so "a,
		// ,b" plays a and then b.
		foreach (string name in (eventDetail.extra ?? string.Empty).Split(','))
		{
			if (name.Trim().Length > 0)
			{
				scripts.Enqueue(name.Trim());
			}
		}
		yield return m_ScriptEngine.CoScriptPlay(scripts);
		// Runs after all scripts end; if something already called ExitEvent, the guard makes this
		// a no-op.
		ExitEvent();
	}

	public void WalkScene()
	{
		stage.WalkScene();
	}

	public void NeutralScene()
	{
		stage.NeutralScene();
	}

	public IEnumerator CoWaitTime(float time)
	{
		return CoWait(new WaitForSeconds(time));
	}

	/// <summary>
	/// A prop made by CreateProp takes precedence over a same-named object in the hierarchy. A
	/// destroyed prop falls back to the hierarchy search.
	/// </summary>
	public GameObject propsAccessor(string name)
	{
		GameObject obj;
		if (m_Props.TryGetValue(name, out obj) && obj != null)
		{
			return obj;
		}
		Transform trans = FindTransform(transform, name);
		return trans != null ? trans.gameObject : null;
	}

	public void CreateProp(string relativePath, string name)
	{
		GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(PropPathRoot + relativePath);
		if (prefab == null)
		{
			Debug.LogErrorFormat("{0} : の読み込みに失敗", relativePath);
			return;
		}
		// The new prop is instantiated before the old one is destroyed, so a failed load leaves
		// the old prop in place.
		GameObject obj = Instantiate(prefab);
		obj.name = name;
		obj.transform.SetParent(transform, false);
		obj.SetActive(true);
		if (m_Props.ContainsKey(name) && m_Props[name] != null)
		{
			Destroy(m_Props[name]);
		}
		m_Props[name] = obj;
	}

	public void SetPropPosition(string name, string anchorPositionName)
	{
		GameObject obj = propsAccessor(name);
		Transform anchor = FindAnchor(anchorPositionName);
		if (obj == null || anchor == null)
		{
			return;
		}
		// Only the position is set; rotation is kept.
		obj.transform.position = anchor.position;
	}

	public IEnumerator MoveTo(Transform trans, string anchorPositionName, float speedPerSec, bool isEnableQuaternion)
	{
		return CoWait(CoMoveTo(trans, anchorPositionName, speedPerSec, isEnableQuaternion));
	}

	private IEnumerator CoMoveTo(Transform trans, string anchorPositionName, float speedPerSec, bool isEnableQuaternion)
	{
		Transform anchor = FindAnchor(anchorPositionName);
		if (anchor == null)
		{
			yield break;
		}
		// A missing anchor ends the move at once, after FindAnchor has logged a warning.
		yield return stage.RunGlobal(trans, anchor.position, speedPerSec, isEnableQuaternion);
	}

	public IEnumerator MoveToMT(Transform trans, Vector3 position, float speedPerSec, bool isEnableQuaternion)
	{
		return CoWait(CoMoveToMT(trans, position, speedPerSec, isEnableQuaternion));
	}

	private IEnumerator CoMoveToMT(Transform trans, Vector3 position, float speedPerSec, bool isEnableQuaternion)
	{
		// Unlike MoveTo, this takes a world position directly instead of an anchor name.
		yield return stage.RunGlobal(trans, position, speedPerSec, isEnableQuaternion);
	}

	public void AddSerifText(string text)
	{
		scene.serif.Append(text);
	}

	public IEnumerator ShowSerifText()
	{
		return CoWait(CoShowSerifText());
	}

	private IEnumerator CoShowSerifText()
	{
		scene.serif.ShowEnemySerifText(SerifTimeout);
		// SerifTimeout is passed to the display, and the wait lasts until the display reports it
		// is no longer shown.
		yield return new WaitWhile(() => scene.serif.disp);
	}

	public void SetBattleLog(string message)
	{
		AddBattleLog(message);
	}

	public IEnumerator ExecuteNormalQuiz()
	{
		return CoWait(CoExecuteNormalQuiz());
	}

	private IEnumerator CoExecuteNormalQuiz()
	{
		var result = new CoroutineOutParameter<QuizResult>();
		yield return CoExecNormalQuiz(result);
		yield return CoQuizEnd(result.output);
	}

	public IEnumerator ExecuteQuizWithDifficulty(string difficulty)
	{
		return CoWait(CoExecuteQuizWithDifficulty(difficulty));
	}

	private IEnumerator CoExecuteQuizWithDifficulty(string difficulty)
	{
		uint value;
		if (!uint.TryParse(difficulty, out value))
		{
			Debug.LogErrorFormat("難易度が不正です : {0}", difficulty);
			yield break;
		}
		var result = new CoroutineOutParameter<QuizResult>();
		yield return CoExecQuizWithDifficulty(value, result);
		yield return CoQuizEnd(result.output);
	}

	private IEnumerator CoQuizEnd(QuizResult result)
	{
		m_PrecedingJudge = result.judge;
		// Single play counts 1 for a correct answer and 0 otherwise. In multi mode this is
		// replaced by the party correct count from the synced data.
		m_QuizCorrectCnt = result.judge == QuizBase.JUDGE.CORRECT ? 1 : 0;
		if (multiMode)
		{
			var data = new QmaHashtable();
			data.AddHashValue(PartyRecvData.Key.QuizJudge, (int)result.judge);
			var ptData = new PartyRecvData(null);
			yield return WaitSyncData(data, ptData);
			m_QuizCorrectCnt = ptData._correctCnt;
		}
	}

	public void SetCameraMode(string mode)
	{
		switch (mode)
		{
		case "quiz":
			stage.stageCamera.SetCameraModeQuiz();
			break;
		case "player":
			stage.stageCamera.SetCameraModeNormalPlayer();
			break;
		case "enemy":
			stage.stageCamera.SetCameraModeNormalEnemy();
			break;
		default:
			Debug.LogWarningFormat("カメラモードが不正です : {0}", mode);
			break;
		}
	}

	public IEnumerator ExecutePtChoices2(string msg, string choice1, string choice2)
	{
		return CoWait(CoExecutePtChoices2(msg, choice1, choice2));
	}

	private IEnumerator CoExecutePtChoices2(string msg, string choice1, string choice2)
	{
		string[] choices = { choice1, choice2 };
		var result = new CoroutineOutParameter<EventChoices.ChoiceState>();
		AddBattleLogLabelFormat("EVENT_BATTLE_QUESTION_WITH_TWO_CHOICES", msg, choice1, choice2);
		yield return CoExecChoices(transform, msg, choices, ChoiceTime, EventChoices.ChoiceState.Choice2, result);
		// The result maps to an index counted from Choice1, so Choice2 gives 1 and choice2. Any
		// state outside the two gives an empty choice.
		int idx = (int)result.output - (int)EventChoices.ChoiceState.Choice1;
		m_PrecedingChoice = (0 <= idx && idx < choices.Length) ? choices[idx] : string.Empty;
		AddBattleLog(m_PrecedingChoice);
	}

	public string GetPrecedingResultChoice()
	{
		return m_PrecedingChoice;
	}

	public string GetProcedingResultAnswer()
	{
		// Returns the judge enum's name, for example CORRECT, or NOT_INPUT before any quiz.
		return m_PrecedingJudge.ToString();
	}

	public IEnumerator ExecuteNormalBattle()
	{
		return CoWait(CoExecuteNormalBattle());
	}

	private IEnumerator CoExecuteNormalBattle()
	{
		// Set before the battle starts, so ExitEvent treats it as a battle even if the event exits
		// during it.
		m_IsBattled = true;
		yield return CoExecBattleNormalEnemy();
	}

	public void ExecuteQuizResultEffect()
	{
		if (multiMode)
		{
			// Multi mode shows the party count; single mode picks success or failure from the last
			// judge.
			scene.playEffect.StartResultEffectMulti((uint)m_QuizCorrectCnt);
		}
		else if (m_PrecedingJudge == QuizBase.JUDGE.CORRECT)
		{
			scene.playEffect.PlaySuccessEffect();
		}
		else
		{
			scene.playEffect.PlayFailedEffect();
		}
	}

	public IEnumerator FallTreasureBox()
	{
		return CoWait(CoFallTreasureBox());
	}

	private IEnumerator CoFallTreasureBox()
	{
		m_IsRewarded = true;
		// Uses the static box rarity and count; the completion callback does nothing.
		yield return scene.rewardItemManager.CoFallRewardItem(s_BoxRarity, (int)s_FixedNum, () => { });
	}

	public void ExitEvent()
	{
		if (m_IsExit)
		{
			return;
		}
		m_IsExit = true;
		// A win counts only when a battle was run and ended in Clear.
		bool win = m_IsBattled && battleResult == BattleResult.Clear;
		// Reward with a won battle gives RewardBattleEvent, and reward alone gives RewardEvent. A
		// battle without a reward gives RewardBattle, win or not, and neither gives None.
		QmaEnums.EventResult result =
			m_IsRewarded ? (win ? QmaEnums.EventResult.RewardBattleEvent : QmaEnums.EventResult.RewardEvent)
			: m_IsBattled ? QmaEnums.EventResult.RewardBattle : QmaEnums.EventResult.None;
		// s_FixedNum is granted only when there was a reward or a win, so a lost battle without a
		// reward gives 0.
		SetOutput(result, m_IsBattled ? EventBattleType.Rand : EventBattleType.NoBattle, (m_IsRewarded || win) ? s_FixedNum : 0);
		Exit();
	}

	public void PlayPartyMotion(string type)
	{
		// "surprised" uses the stage's own reaction; any other type is sent as a trigger to every
		// party slot.
		if (type == "surprised")
		{
			stage.PlayerSurprised();
			return;
		}
		for (int i = 0; i < Const.Party.MemberMax; i++)
		{
			stage.GetBattlePlayerFromOriginIndex(i).avatar.SetAnimationTrigger(type);
		}
	}

	public IEnumerator Prologue(string relativePath, string name, string srcPosName, string destPosName, float speedPerSec, bool isEnableQuaternion)
	{
		return CoWait(CoPrologue(relativePath, name, srcPosName, destPosName, speedPerSec, isEnableQuaternion));
	}

	private IEnumerator CoPrologue(string relativePath, string name, string srcPosName, string destPosName, float speedPerSec, bool isEnableQuaternion)
	{
		CreateProp(relativePath, name);
		SetPropPosition(name, srcPosName);
		GameObject obj = propsAccessor(name);
		if (obj == null)
		{
			yield break;
		}
		yield return MoveTo(obj.transform, destPosName, speedPerSec, isEnableQuaternion);
	}

	public void ShakeScreen(uint type)
	{
		// Not waited on: the shake runs alongside whatever the caller does next.
		StartCoroutine(CoShakeScreen(type));
	}

	public void VanishWithSmokeEffect(string objName)
	{
		GameObject obj = propsAccessor(objName);
		if (obj == null)
		{
			return;
		}
		GameEffect.CreateSingle(SmokeEffect, transform, obj.transform);
		SoundPlayer.PlaySe("SD_SMOKE1");
		// The object is hidden at once, so the smoke covers its disappearance.
		obj.SetActive(false);
	}

	public IEnumerator FlyTextLogToPlayer(string message)
	{
		return CoWait(CoFlyTextLogToPlayer(message));
	}

	private IEnumerator CoFlyTextLogToPlayer(string message)
	{
		AddBattleLog(message);
		yield return WaitWhileNull(GameEventFlyText.Create(flytext, Vector3.zero, transFlyTextPlayer, message).gameObject);
	}

	public IEnumerator FlyTextLogToEnemy(string message)
	{
		return CoWait(CoFlyTextLogToEnemy(message));
	}

	private IEnumerator CoFlyTextLogToEnemy(string message)
	{
		AddBattleLog(message);
		yield return WaitWhileNull(GameEventFlyText.Create(flytext, Vector3.zero, transFlyTextEnemy, message).gameObject);
	}

	public IEnumerator FadeOutModel(string objName, float fadeTime)
	{
		// The fades are returned directly, not through CoWait, so they run inside the caller's
		// coroutine.
		return CoFade(objName, fadeTime, 1.0f, 0.0f, false);
	}

	public IEnumerator FadeOutSprite(string objName, float fadeTime)
	{
		return CoFade(objName, fadeTime, 1.0f, 0.0f, true);
	}

	public IEnumerator FadeInModel(string objName, float fadeTime)
	{
		return CoFade(objName, fadeTime, 0.0f, 1.0f, false);
	}

	public IEnumerator FadeInSprite(string objName, float fadeTime)
	{
		return CoFade(objName, fadeTime, 0.0f, 1.0f, true);
	}

	public IEnumerator CommandPlayerSpGaugeUp()
	{
		return CoWait(CoCommandPlayerSpGaugeUp());
	}

	private IEnumerator CoCommandPlayerSpGaugeUp()
	{
		for (int i = 0; i < Const.Party.MemberMax; i++)
		{
			scene.skillGauge.SetSkillGaugeMax(i);
		}
		// All slots are set first, then a single shared gauge animation is awaited.
		yield return scene.skillGauge.SyncSkillGaugeAnime();
	}

	public IEnumerator CommandPlayerSpGaugeDown()
	{
		return CoWait(CoCommandPlayerSpGaugeDown());
	}

	private IEnumerator CoCommandPlayerSpGaugeDown()
	{
		for (int i = 0; i < Const.Party.MemberMax; i++)
		{
			scene.skillGauge.ClearSkillGauge(i);
		}
		yield return scene.skillGauge.SyncSkillGaugeAnime();
	}

	public IEnumerator CommandPlayerHpRecoverDirect()
	{
		return CoWait(CoCommandPlayerHpRecoverDirect());
	}

	private IEnumerator CoCommandPlayerHpRecoverDirect()
	{
		uint recovery = (uint)scene.playerStatus.CalcPercentDamageFromMaxHp(eventParameter.GetDamage("recover").GetValue(0));
		scene.playerStatus.RecoverHp(recovery);
		yield return stage.CoRecoveryFlyText(recovery, 0);
	}

	public IEnumerator CommandPlayerHpDamageSafe()
	{
		return CoWait(CoCommandPlayerHpDamageSafe());
	}

	private IEnumerator CoCommandPlayerHpDamageSafe()
	{
		int damage = scene.playerStatus.CalcPercentDamageFromMaxHp(eventParameter.GetDamage("failed").GetValue(0));
		// The damage is applied between BeginDamage and EndDamage, and the fly text is shown
		// before the wrong-answer reaction is awaited.
		scene.playerStatus.BeginDamage();
		scene.playerStatus.AddDamageSafe(damage);
		stage.DamageFlyTextToPlayer((uint)damage);
		scene.playerStatus.EndDamage();
		yield return stage.PlayerWrong();
	}

	private Transform FindAnchor(string name)
	{
		// Searches this object first, then the stage, including inactive children.
		Transform anchor = FindTransform(transform, name) ?? FindTransform(stage.transform, name);
		if (anchor == null)
		{
			Debug.LogWarningFormat("アンカーがありません : {0}", name);
		}
		return anchor;
	}

	private static Transform FindTransform(Transform root, string name)
	{
		// The first match in GetComponentsInChildren order wins, and root itself is checked too.
		foreach (Transform trans in root.GetComponentsInChildren<Transform>(true))
		{
			if (trans.name == name)
			{
				return trans;
			}
		}
		return null;
	}

	/// <summary>
	/// routine may be an IEnumerator or a yield instruction such as WaitForSeconds. It runs as its
	/// own coroutine through CoThen, and this loop polls the flag once per frame.
	/// </summary>
	private IEnumerator CoWait(object routine)
	{
		bool end = false;
		StartCoroutine(CoThen(routine, () => end = true));
		while (!end)
		{
			yield return null;
		}
	}

	private static IEnumerator CoThen(object routine, System.Action end)
	{
		// Yielding the routine object makes Unity run or wait on it inside this coroutine before
		// end is called.
		yield return routine;
		end();
	}

	private IEnumerator CoFade(string objName, float fadeTime, float from, float to, bool isSprite)
	{
		GameObject obj = propsAccessor(objName);
		if (obj == null)
		{
			yield break;
		}
		// Activated first, so a fade-in of a hidden object can be seen.
		obj.SetActive(true);
		for (float time = 0.0f; ; time += Time.deltaTime)
		{
			// A zero or negative fadeTime sets the final alpha at once. Otherwise, for example,
			// 0.25 s into a 0.5 s fade gives a rate of 0.5 and alpha halfway between from and to.
			float rate = fadeTime > 0.0f ? Mathf.Clamp01(time / fadeTime) : 1.0f;
			SetAlpha(obj, Mathf.Lerp(from, to, rate), isSprite);
			if (rate >= 1.0f)
			{
				break;
			}
			yield return null;
		}
	}

	private static void SetAlpha(GameObject obj, float alpha, bool isSprite)
	{
		if (isSprite)
		{
			foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true))
			{
				Color color = sprite.color;
				color.a = alpha;
				sprite.color = color;
			}
			return;
		}
		foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>(true))
		{
			// Sprites are left to the sprite path, so a model fade does not touch them.
			if (renderer is SpriteRenderer)
			{
				continue;
			}
			// Reading materials gives this renderer its own copies, so other objects sharing the
			// material are not faded.
			foreach (Material material in renderer.materials)
			{
				Color color = material.color;
				color.a = alpha;
				material.color = color;
			}
		}
	}
}
