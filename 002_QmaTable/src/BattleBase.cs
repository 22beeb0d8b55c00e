/*
 * Base for battle scene flows. Awake caches the play scene, the stage, the treasure-ball manager,
 * the sibling BattleStdCommon and an optional network game controller, and that controller's
 * presence decides multi or single mode. Battles run as coroutines: one loads the BattleStd scene
 * with monster data, and another loads a quiz scene, polls QuizBase each frame until the quiz ends
 * or a skill fire aborts it, and packs the outcome into a QuizResult. Subclasses react through the
 * OnQuiz hooks and CheckQuizAbort. Battle outcome counters are static fields shared by every
 * instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using static Master;
using UnityEngine.SceneManagement;
using GameEffects;

public abstract class BattleBase : SceneFlowBase
{
	protected GamePlayScene scene;
	protected GamePlayStage stage;
	protected TreasureBallManager treasureBallManager;

	protected QuizBase m_QuizBase;
	/// <summary>
	/// Index of the party unit whose skill fire aborted the current quiz. RunQuiz resets it to -1
	/// and CheckQuizAbort sets it, so -1 means no skill fired.
	/// </summary>
	private int m_IdxSkillFireUnit;
	protected BattleStdCommon m_BattleStdCommon;

	/// <summary>
	/// Filled by OnQuizAnswerResult when the answer is judged, and keeps the previous quiz's value
	/// until then.
	/// </summary>
	private float m_earlyAnswerBonus = 0f;
	protected float earlyAnswerBonus { get { return m_earlyAnswerBonus; } }

	/// <summary>
	/// These read through m_BattleStdCommon.currentMonster, so they need BattleStdCommon on the
	/// same object and a current monster already set.
	/// </summary>
	protected string enemyName { get { return currentMonsterDetail.name; } }
	protected bool isBoss { get { return m_BattleStdCommon.isBoss; } }
	protected QmaTableTypes.DungeonMonsterDetail currentMonsterDetail { get { return m_BattleStdCommon.currentMonster.detail; } }
	protected QmaDungeonRoomInstanceData.Monster currentMonster { get { return m_BattleStdCommon.currentMonster.monsterData.monster; } }

	protected QmaWsGameControl m_WsGameControl;

	protected virtual void Awake()
	{
		base.Awake();

		// GamePlayScene 探して保存
		var game_scenes = GameObject.FindObjectsOfType<GamePlayScene>() as GamePlayScene[];
		// Each lookup takes element 0 of FindObjectsOfType, so at least one instance of each type
		// must exist when Awake runs, or the index throws.
		this.scene = game_scenes[0];

		// GamePlayStage 探して保存
		var game_stages = GameObject.FindObjectsOfType<GamePlayStage>() as GamePlayStage[];
		this.stage = game_stages[0];

		var ins_managers = GameObject.FindObjectsOfType<TreasureBallManager>() as TreasureBallManager[];
		this.treasureBallManager = ins_managers[0];

		this.m_BattleStdCommon = GetComponent<BattleStdCommon>();

		// This is null when no controller exists, and multiMode and singleMode are derived from
		// that null check.
		m_WsGameControl = GameObject.FindObjectOfType<QmaWsGameControl>();
	}

	protected void Start()
	{
		// Encount時のsceneが対応
		// Encount中はGameSceneが見れないので、ここに置いておく
		battleResult = BattleResult.Clear;
		// Only battleResult and the coin and item counters are reset here. playerStep,
		// countSpecialSkill and totalDamage keep their values.
		num_coin = 0;
		num_item = 0;
	}

	protected bool multiMode { get { return this.m_WsGameControl != null; } }
	protected bool singleMode { get { return this.m_WsGameControl == null; } }

	#region Battle/各戦闘の基本処理

	protected IEnumerator CoExecBattleEnemy(System.Collections.Generic.List<BattleMonsterData> monsterData, int seed)
	{
		yield return Utils.UnloadUnusedAssets();

		yield return co_scene(
			"BattleStd",
			CoSceneOption.SceneEnd,
			(Scene scene, LoadSceneMode mode) =>
			{
				// SceneManagementのAPIで制御する場合、これより先でシーン内のオブジェクトは省かれる
				// なので、先駆けてシーン内のデータを設定しておく。
				var battle_std_common = GameObject.FindObjectOfType<BattleStdCommon>();
				// The seed feeds a new System.Random, so the same seed and monster list give
				// BattleStdCommon the same random sequence.
				battle_std_common.SetMonsterSettings(monsterData, new System.Random(seed));
			});
	}

	/// <summary>
	/// These are static, so every BattleBase instance shares them and they keep their values while
	/// scenes load and unload.
	/// </summary>
	public static uint playerStep = 1;
	public static BattleResult battleResult = BattleResult.Clear;
	public static uint num_coin = 0;
	public static uint num_item = 0;
	public static uint countSpecialSkill = 0;
	/// <summary>
	/// Holds one total per slot, four entries in all, and nothing in this class clears it.
	/// </summary>
	public static ulong[] totalDamage = new ulong[4];

	public enum BattleResult
	{
		Clear,
		Failed
	}

	/// <summary>
	/// Snapshot of one quiz built by RunQuiz. choice is ";;" when time ran out or the quiz was
	/// aborted, and idxSkillFire stays -1 unless a skill fire aborted it.
	/// </summary>
	public struct QuizResult
	{
		public bool bAbort;
		public int idQuiz;
		public string choice;
		public QmaEnums.QuizGenre genre;
		public QuizBase.JUDGE judge;
		public int idxSkillFire;
		public float useTime;

		// スキル使用状況
		public bool bUsedHpkaifuku;
		public bool bUsedJikanencho;
		public bool bUsedLorvivel;
		public bool bUsedZettaikaito;

		public QuizResult(
			bool _bAbort,
			int _idQuiz,
			string _choice,
			QmaEnums.QuizGenre _genre,
			QuizBase.JUDGE _judge,
			int _idxSkillFire,
			float _useTime,
			// スキル使用状況
			bool _bUsedHpkaifuku,
			bool _bUsedJikanencho,
			bool _bUsedLorvivel,
			bool _bUsedZettaikaito)
		{
			bAbort = _bAbort;
			idQuiz = _idQuiz;
			choice = _choice;
			genre = _genre;
			judge = _judge;
			idxSkillFire = _idxSkillFire;
			useTime = _useTime;

			// スキル使用状況
			bUsedHpkaifuku = _bUsedHpkaifuku;
			bUsedJikanencho = _bUsedJikanencho;
			bUsedLorvivel = _bUsedLorvivel;
			bUsedZettaikaito = _bUsedZettaikaito;
		}
	}
	public  delegate void QUIZ_SETTING_CALLBACK(QuizBase quizBase);

	protected IEnumerator CoExecNormalQuiz(CoroutineOutParameter<QuizResult> result)
	{
		// Uses the scene's current difficulty. CoExecQuizWithDifficulty does the actual work.
		var difficulty = scene.quizDifficulty;
		yield return CoExecQuizWithDifficulty(difficulty, result);
	}

	// ザコ戦の戦闘でのクイズ処理	//BattleNormalMixのコピー
	protected IEnumerator CoExecQuizWithDifficulty(uint difficulty, CoroutineOutParameter<QuizResult> result)
	{
		//-- クイズの出題
		CoroutineOutParameter<GamePlayScene.GET_QUIZ_RESULT> outQuiz = new CoroutineOutParameter<GamePlayScene.GET_QUIZ_RESULT>();
		// Waits until GamePlayScene hands back a quiz node for this difficulty. The node is then
		// run with no spell book and no settings callback.
		yield return scene.CoGetQuiz(difficulty, outQuiz );


		// クイズのノードを取得
		XmlNode nodeQuiz = outQuiz.output.node;
		yield return CoExecQuiz(nodeQuiz, false, null, result);
	}

	// Quiz開始
	protected IEnumerator CoExecQuiz(XmlNode nodeQuiz, bool isSpellBook, QUIZ_SETTING_CALLBACK cb, CoroutineOutParameter<QuizResult> result, bool saveQuizHistory=true)
	{
		yield return Utils.UnloadUnusedAssets();

		// Holds the quiz back while the retire prompt is open.
		if( this.scene.isRetireAsking){
			yield return new WaitWhile (() => { return this.scene.isRetireAsking; });
		}

		//クイズの準備
		var quizsearch = QuizSearch.Instance;
		quizsearch.Initialize( nodeQuiz );

		// クイズ遷移を引く
		QmaEnums.QuizType type = (QmaEnums.QuizType)System.Enum.Parse( typeof( QmaEnums.QuizType ), nodeQuiz.SelectSingleNode ("type").InnerText );
		string sceneName = Utils.GetQuizSceneName(type);

		//====================================================================
		//   Quiz起動
		//====================================================================
		QuizBase.Initialize(0, 0, 0);
		ScreenInfo.SetActiveGuardFilter(false);

		yield return RunQuiz( sceneName, isSpellBook, cb, result );

		if (!result.output.bAbort && saveQuizHistory)
		{
			// Aborted quizzes are not recorded. The time is stored as whole milliseconds, so a
			// useTime of 2.5 becomes 2500.
			scene.AddQuizHistory(result.output.idQuiz, result.output.choice, result.output.judge, (ulong)(result.output.useTime * 1000));
		}
	}

	/// <summary>
	/// Returns 0 when the item cache has no entry for the id, and the item's count otherwise.
	/// </summary>
	uint GetItemNum( uint idItem )
	{
		QmaItemInstanceData item = ResponseCacheBase<ItemCache>.Instance.Find(idItem);
		if (item == null)
		{
			return 0;
		}
		return item.Num;
	}

	/// <summary>
	/// Loads the quiz scene, hands the QuizBase found there the spell book flag and the optional
	/// callback, then polls once per frame. Afterwards it unloads the scene, calls OnQuizEnd and
	/// updates the answer chain.
	/// </summary>
	protected IEnumerator RunQuiz(string sceneName, bool isSpellBook, QUIZ_SETTING_CALLBACK cb, CoroutineOutParameter<QuizResult> result)
	{
		// Reset so that a skill index left over from an earlier quiz is not reported in this
		// result.
		m_IdxSkillFireUnit = -1;

		yield return co_scene(
			sceneName,
			CoSceneOption.LoadEnd,
			(Scene scene, LoadSceneMode mode) =>
			{
				// ここはシーンロード直後に呼ばれる
				// (BattleBase->QuizBase :DontDestroy)
				m_QuizBase = GameObject.FindObjectOfType<QuizBase>();

				m_QuizBase.SetSpellBook(isSpellBook);

				if (cb != null)
				{
					cb(m_QuizBase);
				}
			});

		OnQuizStart();

		QuizBase.JUDGE judgePrev = QuizBase.JUDGE.NOT_INPUT;
		bool bDecide = false;
		bool bAbort = false;

		
		do
		{
			// 解答結果を表示
			if (judgePrev != QuizBase.jJudge && judgePrev == QuizBase.JUDGE.NOT_INPUT)
			{
				OnQuizAnswerResult(QuizBase.jJudge);
				judgePrev = QuizBase.jJudge;
			}

			// 解答上げ/決定
			if (!bDecide && m_QuizBase.GetIsDecide())
			{
				OnQuizDecide();
				bDecide = true;
			}

			// Abort is checked only while no judge has been seen, so a skill fired after judgment
			// does not cut the quiz short.
			if(judgePrev == QuizBase.JUDGE.NOT_INPUT)
			{
				if ( CheckQuizAbort())
				{
					// Quiz中断
					bAbort = true;
					break;
				}
			}

			yield return new WaitForEndOfFrame();
		}
		while (!QuizBase.bIsQuizEnd && ! bAbort);

		{
			int idQuiz = m_QuizBase.GetQuizID();

			// All four skill-use flags are set to false here.
			result.output = new QuizResult( bAbort, idQuiz, (QuizBase.jJudge == QuizBase.JUDGE.TIME_UP || bAbort) ? ";;" : m_QuizBase.GetChoiceString(), m_QuizBase.GetGenre(), QuizBase.jJudge, m_IdxSkillFireUnit, m_QuizBase.GetUseTime(),
				false,
				false,
				false,
				false);
		}

		m_QuizBase = null;

		yield return SceneManager.UnloadSceneAsync( sceneName );

		// クイズ終っての結果表示
		OnQuizEnd();

		//----------------------------------------------
		// スキル発射時は、コンボ対象外とする
		if (bAbort || m_IdxSkillFireUnit >= 0)
		{

		}
		else if (QuizBase.jJudge == QuizBase.JUDGE.CORRECT)
		{
			// On abort or skill fire the chain is left unchanged. A correct answer adds one, so a
			// chain of 3 becomes 4, and any other judge, such as time up, sets it to 0.
			scene.chainInfo.SetChain(scene.chainInfo.chain+1);
		}
		else
		{
			scene.chainInfo.SetChain( 0 );
		}

		// Yields true for a completed quiz and false for an abort. Callers read the details from
		// result.output.
		yield return !bAbort;
	}

	/// <summary>
	/// Splits total into length equal integer parts and adds the division remainder to one randomly
	/// chosen part, so the parts always sum to total. For example, total 10 and length 3 give 3,3,3
	/// with a sum of 9, and the leftover 1 goes to a random slot, giving something like 3,4,3.
	/// </summary>
	protected int [] SeparateValue( int total, int length)
	{
		int[] arrayResult = new int[length];
		int totalSeparate = 0;
		
		for (int i=0;i<length;++i)
		{
			arrayResult[i] = total/length;
			totalSeparate += arrayResult[i];
		}
		
		if (totalSeparate != total)
		{
			arrayResult[ UnityEngine.Random.Range( 0, arrayResult.Length)] += total - totalSeparate;
		}
		
		return arrayResult;
	}

	#endregion

	#region クイズ中の処理
	// クイズ処理後の結果画面を仕込んだり
	protected virtual void OnQuizStart(){}

	protected virtual void OnQuizEnd(){}
	protected virtual void OnQuizDecide(){}

	protected virtual void OnQuizAnswerResult(QuizBase.JUDGE judge)
	{
		// The bonus is multiplied by 100 and truncated for display, so 0.357 shows as 35.
		m_QuizBase.GetEarlyAnswerBonus( out m_earlyAnswerBonus );

		// 正解時のみ素早い正解表示
		if (judge == QuizBase.JUDGE.CORRECT)
		{
			m_QuizBase.ShowEarlySolve( (int)(m_earlyAnswerBonus * 100) );
		}
	}

	// 中断するクイズであるか
	// 各クイズクラスでオーバーライドして処理を記述する
	protected virtual bool CheckQuizAbort()
	{
		// A non-negative index from the skill gauge means a skill is being fired. It is stored for
		// the QuizResult, which also keeps the answer chain unchanged.
		int idxSkill = scene.skillGauge.GetSkillFireIndex();
		if (idxSkill >= 0)
		{
			m_IdxSkillFireUnit = idxSkill;
			return true;
		}
		return false;
	}
	#endregion

	protected IEnumerator ConsumeQuizItem(QuizResult result)
	{
		yield break;
	}

	protected IEnumerator ConsumeItem( uint idItem )
	{
		// Sends a UseItem request and waits for it. On error it shows the server error dialog,
		// waits until it closes and ends. On success the loop condition is false, so it ends after
		// the first request.
		ResponseCallback cb;
		do
		{
			cb = new ResponseCallback();
			GameRequest.Dungeon.UseItem(
				idItem,
				cb.Callback,
				null,
				cb.CloseCallback);

			yield return cb.CoWaitForFinish();

			if( cb.isError ){
				Dialog dlg = QmaRequest.CreateErrorDialog( cb.response, this.gameObject );
				dlg.AddButtonSetOK(null);
				yield return new WaitWhile (() => { return dlg != null; });
				yield break;
			}
		}while(cb.isError);
	}

	#region 戦闘ログ
	// 戦闘ログの文字列を出す
	public void AddBattleLog(string message)
	{
		// Each call replaces the fly text message rather than appending to it.
		scene.battleLogFlyText.message = message;
	}

	public void AddBattleLogLabel(string label)
	{
		scene.battleLogFlyText.message = StringAccessor.Get(label);
	}

	public void AddBattleLogLabelFormat(string label, params object[] args)
	{
		scene.battleLogFlyText.message = StringAccessor.GetFormat(label, args);
	}
	#endregion

	/// <summary>
	/// Builds one RecvData per party member whose choices convert to a dictionary. Members whose
	/// lookup throws or returns another type are skipped. The list is then sorted by party index.
	/// </summary>
	protected PartyRecvData ParseRecvData(PartyMemberChoices choices)
	{
		List<RecvData> rtDataList = new List<RecvData>();

		for (int viewIdx = 0; viewIdx < m_WsGameControl.party.GetMemberCount(); viewIdx++)
		{
			string pid = m_WsGameControl.party.GetStatusFromOrigin(viewIdx).idPlayer;
			Dictionary<string, object> _convChoices;
			try
			{
				_convChoices = choices.GetChoices(pid) as Dictionary<string, object>;
			}
			catch (System.Exception)
			{
				_convChoices = null;
			}

			if (_convChoices == null) { continue; }

			int num = m_WsGameControl.party.GetViewIndexFromPlayerId(pid);
			RecvData rtData = new RecvData();
			rtData._indexOfParty = num;
			rtData._uid = pid;
			rtData._choices = _convChoices;

			rtDataList.Add(rtData);
		}

		rtDataList.Sort(
			delegate(RecvData lh, RecvData rh)
			{
				return lh._indexOfParty - rh._indexOfParty;
			});

		return new PartyRecvData(rtDataList);
	}

	protected delegate string TextFormatFunc(string text);

	protected string[] GetHashValueWithFormat(PartyRecvData ptData, string defaultText, string key, TextFormatFunc func)
	{
		// Party slots with no member keep defaultText. The four slots line up with party indexes 0
		// to 3.
		string[] dmgStr = {defaultText,defaultText,defaultText,defaultText};

		for (int i = 0; i < 4; i++)
		{
			var tmp = ptData.AccessByPartyIndex(i);
			if (tmp == null) { continue; }

			// The key must exist in that member's choices, because the RecvData indexer reads the
			// dictionary directly and a missing key throws.
			dmgStr[tmp._indexOfParty] = func(tmp[key].ToString());
		}

		return dmgStr;
	}


#region スペシャルスキル

	public IEnumerator CoExecSpecialSkillEffect(string spSkillName, int idx, BattleStdCommon.SpecialSkillEffectInfo specialSkillEffectInfo)
	{
		//--- ダメージ系
		scene.enemyStatus.BeginDamage();
		if (specialSkillEffectInfo.addDamage != 0)
		{
			scene.enemyStatus.AddDamage((int) specialSkillEffectInfo.addDamage);
			var elemInfo = new GameFlyTextPlayer.ElementInfo()
			{
				damage = specialSkillEffectInfo.addDamage,
			};
			m_BattleStdCommon.DamageFlyTextToEnemy(elemInfo, false);
			AddBattleLogLabelFormat("BATTLE_STD_ACTIVATE_MAGIC_DAMAGE", enemyName);
		}

		if (specialSkillEffectInfo.addCounter != 0)
		{
		    SoundPlayer.PlaySe("SD_TEKI_TURN");
		    scene.enemyAttackTimer.Add(specialSkillEffectInfo.addCounter);
		}

		//--- 回復系
		if (specialSkillEffectInfo.recovery != 0)
		{
		    scene.playerStatus.RecoverHp(specialSkillEffectInfo.recovery);
	        stage.RecoveryFlyText((uint)specialSkillEffectInfo.recovery, 0);
			AddBattleLogLabel("BATTLE_STD_ACTIVATE_MAGIC_RECOVER");
		}

		//--- 状態異常系
		if (specialSkillEffectInfo.damageBlock != 0)
		{
		    scene.chargeSkillList.AddSpCountdown(SkillKeys.KEY_SP_DAMAGE_BLOCK, (int)specialSkillEffectInfo.damageBlock);
			AddBattleLogLabel("BATTLE_STD_ACTIVATE_MAGIC_BLOCK");
            stage.flyTextStandby.blockStandby = true;
        }
		if (specialSkillEffectInfo.damageReflection != 0)
		{
		    scene.chargeSkillList.AddSpCountdown(SkillKeys.KEY_SP_DAMAGE_REFLECTION, (int)specialSkillEffectInfo.damageReflection);
			AddBattleLogLabel("BATTLE_STD_ACTIVATE_MAGIC_REFLECT");
            stage.flyTextStandby.reflectStandby = true;
        }

		scene.enemyStatus.EndDamage();

		// Waits one frame before the coroutine finishes.
		yield return null;
	}
#endregion
}
