/*
 * Simulates a CPU player: Setup looks up an accuracy range and think-time ranges in master data by
 * enum value and wraps them in Excellence and Personality. The Exec methods start coroutines that
 * wait the think time and then store an answer, and callers yield the Wait methods until the
 * matching finish flag is set. Setup must run before any Exec method, since they read the objects
 * it creates.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// CPUのバトルユニット定義
/// </summary>
public class BattleUnitCom : MonoBehaviour, BattleUnit
{
	/// <summary>
	/// Values start at 1 because they are used as master data keys in Setup.
	/// </summary>
	public enum ExcellenceType
	{
		Excellent = 1,
		Normal = 2,
		Poor = 3,

		Max = Poor
	}

	public enum PersonalityType
	{
		Speedy = 1,
		Normal = 2,
		Slowly = 3,

		Max = Slowly
	}

	private ExcellenceType _excellenceType;
	private PersonalityType _personalityType;

	private Excellence _excellence;
	private Personality _personality;

	private EventChoices.ChoiceState _choiceState;
	private QuizBase.JUDGE _quizJudge;
	/// <summary>
	/// When true, each quiz answer draws a new accuracy rate; otherwise the rate drawn at
	/// construction stays.
	/// </summary>
	private bool _enableChangeAccuracyRate;
	private bool _isAnswerFinish;
	private bool _isTwoChoicesFinish;
	
	public class Excellence
	{
		uint _min;
		uint _max;
		uint _accuracyRate;

		public Excellence(QmaTableTypes.BotExcellenceDetail detail)
		{
			// The rate is drawn once from the range here and kept until ChangeAccuracyRate is
			// called again.
			_min = detail.accuracy_rate_min;
			_max = detail.accuracy_rate_max;
			
			// Randomを生成する都合、毎回Randomを使い呼び出す必要がある
			ChangeAccuracyRate();
		}

		public uint accuracyRate
		{
			get { return _accuracyRate; }
		}

		public void ChangeAccuracyRate()
		{
			_accuracyRate = (uint)Random.Range(_min, _max);
		}

		public QuizBase.JUDGE QuizAnswer()
		{
			// per runs from 0 to 99, so an accuracy rate of 70 is correct for per values 0 to 69,
			// which is 70 out of 100.
			int per = Random.Range(0, 100);
			return (_accuracyRate > per ? QuizBase.JUDGE.CORRECT : QuizBase.JUDGE.WRONG);
		}
	}

	public class Personality
	{
		float _normalMin;
		float _normalMax;
		float _normalThinkTime;
		float _unisonMin;
		float _unisonMax;
		float _unisonThinkTime;

		public Personality(QmaTableTypes.BotPersonalityDetail detail)
		{
			_normalMin = detail.normal_think_time_min;
			_normalMax = detail.normal_think_time_max;
			_unisonMin = detail.unison_think_time_min;
			_unisonMax = detail.unison_think_time_max;
			
			// Randomを生成する都合、毎回Randomを使い呼び出す必要がある
			ChangeNormalThinkTime();
			ChangeUnisonThinkTime();
		}
		
		public float normalThinkTime
		{
			get { return _normalThinkTime; }
		}

		public float unisonThinkTime
		{
			get { return _unisonThinkTime; }
		}

		public void ChangeNormalThinkTime()
		{
			// Float Random.Range includes both ends, so the think time can equal min or max.
			_normalThinkTime = Random.Range(_normalMin, _normalMax);
		}

		public void ChangeUnisonThinkTime()
		{
			_unisonThinkTime = Random.Range(_unisonMin, _unisonMax);
		}
		
	}
	
	public ExcellenceType excellenceType
	{
		get { return _excellenceType; }
		set { _excellenceType = value; }
	}

	public PersonalityType personalityType
	{
		get { return _personalityType; }
		set { _personalityType = value; }
	}

	public EventChoices.ChoiceState choiceState
	{
		get { return _choiceState; }
	}

	public QuizBase.JUDGE quizJudge
	{
		get { return _quizJudge; }
	}

	public bool enableChangeAccuracyRate
	{
		set { _enableChangeAccuracyRate = value; }
	}

	public bool isAnswerFinish
	{
		get { return _isAnswerFinish; }
	}
	

	public void Setup(ExcellenceType excellenceType, PersonalityType personalityType)
	{
		_excellenceType = excellenceType;
		_personalityType = personalityType;
		
		// マスターから情報を取得、型を作成
		QmaTableTypes.BotExcellenceDetail excellence = Master.BotExcellenceAccessor.Find((uint)_excellenceType);
		QmaTableTypes.BotPersonalityDetail personality = Master.BotPersonalityAccessor.Find((uint)_personalityType);
		_excellence = new Excellence(excellence);
		_personality = new Personality(personality);

		// All answer state is reset, so results from an earlier quiz are not carried over.
		_choiceState = EventChoices.ChoiceState.None;
		_quizJudge = QuizBase.JUDGE.NOT_INPUT;
		_enableChangeAccuracyRate = false;
		_isAnswerFinish = false;
		_isTwoChoicesFinish = false;
	}

	
	private void Start()
	{
	}

	public void QuizStart()
	{
	}

	public void QuizAnswerCorrect()
	{
	}

	public void QuizAnswerWrong()
	{
	}

	//新人研修2選択の回答を選択し保持する(同期無し)
	public EventChoices.ChoiceState GetTwoChoicesAnswer()
	{
		//90%の確率で正解選択肢を、10%の確率で不正解選択肢を選択する
		int per = Random.Range(0, 100);
		// Values 11 to 99 give Choice1, which is 89 of 100 rather than 90.
		return per > 10 ? EventChoices.ChoiceState.Choice1 : EventChoices.ChoiceState.Choice2;
	}

	public void ExecTwoChoicesAnswer()
	{
		StartCoroutine(CoTwoChoicesAnswer());
	}

	//新人研修2選択の回答を思考時間待ってから決定する
	public IEnumerator CoTwoChoicesAnswer()
	{
		// The choice is cleared first, so choiceState reads None while the CPU is still thinking.
		_choiceState = EventChoices.ChoiceState.None;
		_isTwoChoicesFinish = false;
		// Uses the normal think time; the unison time is only used by unison quizzes.
		yield return new WaitForSeconds(_personality.normalThinkTime);
		_choiceState = GetTwoChoicesAnswer();
		_isTwoChoicesFinish = true;
	}

	//新人研修2選択の回答の決定を待つ
	public IEnumerator WaitTwoChoicesFinish()
	{
		// Resumes only after CoTwoChoicesAnswer sets the finish flag.
		yield return new WaitWhile(() => (_isTwoChoicesFinish == false));
	}

	public void ExecQuizAnswer()
	{
		// The flag is cleared before the coroutine starts, so a WaitAnswerFinish begun right after
		// this call does not return early.
		_isAnswerFinish = false;
		StartCoroutine(CoQuizAnswer());
	}

	// クイズの回答を決定した後時間待つ
	public IEnumerator CoQuizAnswer()
	{
		_isAnswerFinish = false;
		yield return CoQuizAnswer_Impl(_personality.normalThinkTime);
	}


	// 統率クイズの回答開始
	public void ExecUnisonQuizAnswer()
	{
		_isAnswerFinish = false;
		StartCoroutine(CoUnisonQuizAnswer());
	}

	public IEnumerator CoUnisonQuizAnswer()
	{
		_isAnswerFinish = false;
		yield return CoQuizAnswer_Impl(_personality.unisonThinkTime);
	}



	// クイズの回答を決定した後誤差等を考慮して回答まで時間待つ
	private IEnumerator CoQuizAnswer_Impl(float thinkTime)
	{
		// The rate is redrawn only when enabled, before the think time starts.
		if (_enableChangeAccuracyRate)
		{
			_excellence.ChangeAccuracyRate();
		}

		// The judge reads NOT_INPUT during the think time, so it is never read before the answer
		// is decided.
		_quizJudge = QuizBase.JUDGE.NOT_INPUT;
		_isAnswerFinish = false;

		yield return new WaitForSeconds(thinkTime);

		// The judge is decided only after the wait, and then the finish flag is set.
		_quizJudge = _excellence.QuizAnswer();
		_isAnswerFinish = true;
	}

	//クイズ回答の決定を待つ
	public IEnumerator WaitAnswerFinish()
	{
		yield return new WaitWhile(() => (_isAnswerFinish == false));
	}
}
