/*
 * Runs an arrow battle event. A signboard scrolls in and arrows are fired in one of five patterns
 * drawn from master data. Unless the pattern is Damage, a quiz about those arrows follows, then an
 * arrow animation plays on each of the four players and HP damage is applied for every wrong
 * answer. Start picks the pattern, builds the matching Actor subclass, places the player arrows
 * and loads the quiz node, then hands control to CoScenario. The actors read the answer from the
 * shared _node and call back into ShootArrow3D or ShootArrowUi. _successCnt, set by the judge
 * coroutines, later scales the damage in ShootArrowToPlayers.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public class BattleArrow : BattleEventBase
{
	/// <summary>
	/// Pattern is the probability-table key read by CalcEventPattern.
	/// </summary>
	private struct MasterDataKey
	{
		public static readonly string Pattern		= "pattern";
		public static readonly string Reward		= "rewardNum";
		public static readonly string TreasureType	= "treasureType";
	};
	private struct Key
	{
		// ベルのみ使用
		public static readonly string Choice = "choice";
	};

	/// <summary>
	/// JudgeResultMulti writes this player's choice under TableKey.Choice and reads every player's
	/// choice back from the party data under Key.Choice.
	/// </summary>
	private struct TableKey
	{
		// ベルのみ使用
		public static readonly string Choice = "choice";
	};
	
	// オブジェクト
	[HeaderAttribute("クイズ用")]
	[SerializeField]
	private GameObject _objArrow3DUsedQuestion;
	[SerializeField]
	private ArrowObject _objArrowUiUsedQuestion;
	[HeaderAttribute("矢オブジェクト")]
	[HeaderAttribute("プレイヤーダメージ用")]
	[SerializeField]
	private GameObject[] _objArrowUsedPlayers = new GameObject[4];

	// 移動速度
	[HeaderAttribute("矢が進む速度")]
	[SerializeField]
	private float _arrowSpeedPerFrame = 0; 

	// テクスチャ
	[HeaderAttribute("矢テクスチャ[赤]")]
	[SerializeField]
	private Texture _arrowTex = null;
	// オブジェクト親
	[HeaderAttribute("矢オブジェクト追加先")]
	[SerializeField]
	private Transform _arrowHolder;

	// 生成位置
	[HeaderAttribute("矢オブジェクト生成Y座標調整[基準位置+差分*パターン(ランダム)分ずらす]")]
	[HeaderAttribute("問題用3D矢基準Y座標")]
	[SerializeField]
	private float _baseHeightArrow3D;
	/// <summary>
	/// ShootArrow3D adds this step times a float Random.Range(0, pattern) to the base height, so
	/// the 0.4 and 3.0 defaults give an offset anywhere from 0 to 1.2.
	/// </summary>
	[HeaderAttribute("問題用3D矢Y座標間隔差分")]
	[SerializeField]
	private float _diffHeightArrow3D = 0.4f;
	[HeaderAttribute("問題用3D矢Y座標パターン")]
	[SerializeField]
	private float _heightPatternArrow3D = 3.0f;

	/// <summary>
	/// ShootArrowUi computes Y as Screen.height*base + Screen.height*diff*Random.Range(0, pattern);
	/// on a 1080-pixel screen the defaults give 648 plus 0 to 226.8.
	/// </summary>
	[HeaderAttribute("問題用2D矢画面全体に対しての基準Y座標割合(画面下端基準)")]
	[SerializeField]
	private float _baseHeightRateArrow2D = 0.6f;
	[HeaderAttribute("問題用2D矢画面全体に対しての座標間隔差分割合")]
	[SerializeField]
	private float _diffHeighRatetArrow2D = 0.07f;
	[HeaderAttribute("問題用2D矢座標パターン")]
	[SerializeField]
	private float _heightPatternArrow2D = 3.0f;

	// 看板
	[HeaderAttribute("看板オブジェクト")]
	[SerializeField]
	private GameObject _objSignboard;
	[HeaderAttribute("看板移動 開始/終了 位置")]
	[SerializeField]
	private Transform _transSignBoardStart;
	[SerializeField]
	private Transform _transSignBoardEnd;

	[SerializeField]
	private Transform _stageAttach;
	
	// 調整
	[HeaderAttribute("時間調整")]
	[HeaderAttribute("にぎやかし矢を発射後の待ち時間")]
	[SerializeField]
	private float _waitTimeOfAdventArrow;
	[HeaderAttribute("熟語パターン時の矢UI生成間隔")]
	[SerializeField]
	private float _spanTimeOfCreateArrowUi;

	private EventPattern _pattern;
	private Actor _actor;
	// 使用クイズデータ
	private XmlNode _node;
	// 問題の正解数
	private uint _successCnt;
	
	[SerializeField]
	private GameEventFlyText	_flyText		= null;
	[SerializeField]
	private Transform			_flyTextPos		= null;
	[SerializeField]
	private Canvas				_canvas			= null;

	/// <summary>
	/// Besides selecting the actor, LotteryQuiz casts this value to int as the quiz sub-type, so
	/// the member order (Normal=0 to Damage=4) is significant.
	/// </summary>
	private enum EventPattern {
		Normal,		// 赤矢だけ全部避ける
		Red,		// 赤矢赤矢の全部避け
		Ward,		// 単語回答
		Idiomatic,	// 熟語回答
		Damage,		// ダメージがプレイヤー全員に
	};

	// 矢の判定
	private enum ArrowType
	{
		Normal,
		Red,
		Max
	};

	// 矢の発射演出
	private abstract class Actor
	{
		protected BattleArrow _outer;

		public Actor(BattleArrow outer)
		{
			_outer = outer;
		}

		public abstract IEnumerator Execute();
	}

	// 3D矢を発射する(本数回答)
	private class ActorCount : Actor
	{
		public ActorCount(BattleArrow outer) : base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			List<ArrowType> typeList = new List<ArrowType>();
			// Normal: the answer is the total arrow count and 0 to 5 of them (int Range excludes
			// 6) are red; for example answer "8" with redCnt 3 gives 3 red and 5 normal arrows.
			if (_outer._pattern == EventPattern.Normal)
			{
				int redCnt = UnityEngine.Random.Range(0, 6);
				int totalCnt = int.Parse(_outer.AnswerText());
				for (int i = 0; i < redCnt; i++)
				{
					typeList.Add(ArrowType.Red);
				}
				for (int i = 0; i < totalCnt - redCnt; i++)
				{
					typeList.Add(ArrowType.Normal);
				}
			}
			else if (_outer._pattern == EventPattern.Red)
			{
				// Red: the answer is the red count and the total is drawn from 5, 10, 15 or 20;
				// for example answer 4 with total 10 gives 4 red and 6 normal.
				int redCnt = int.Parse(_outer.AnswerText());
				for (int i = 0; i < redCnt; i++)
				{
					typeList.Add(ArrowType.Red);
				}
				int[] totalPatterns = new int[] { 5, 10, 15, 20 };
				int totalCnt = totalPatterns[UnityEngine.Random.Range(0, totalPatterns.Length)];
				for (int i = 0; i < totalCnt - redCnt; i++)
				{
					typeList.Add(ArrowType.Normal);
				}
			}

			// Shuffling mixes red and normal arrows so their firing order gives no hint.
			UtilsMath.RandomShuffle<ArrowType>(typeList);

			// One 3D arrow is spawned every 0.2 seconds; the coroutine ends after the last spawn
			// without waiting for the flights to finish.
			for (int i = 0; i < typeList.Count; i++)
			{
				_outer.ShootArrow3D(typeList[i]);
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	// 単語付きの矢UIを発射する
	private class ActorWard : Actor
	{
		public ActorWard(BattleArrow outer) : base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			yield return new WaitForSeconds(0.7f);

			// isEnd is flipped by the ArrowObject callback, and the WaitWhile below keeps the
			// scenario from moving on to the quiz until that arrow reports.
			bool isEnd = false;
			ArrowObject.Callback cb = delegate(){ isEnd = true; };
			string dispText = _outer.AnswerText();
			_outer.ShootArrowUi(dispText, cb);

			yield return new WaitWhile(()=>{return !isEnd;});
		}
	}

	// 一文字ずつの矢UIをばらばらの順で発射する
	private class ActorIdiomatic : Actor
	{
		public ActorIdiomatic(BattleArrow outer) : base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			yield return new WaitForSeconds(0.7f);

			// Every character gets its own arrow, and each arrow's callback increments cntEnd; the
			// wait below holds until all arrows have reported, then pauses 0.5 seconds.
			int cntEnd = 0;
			ArrowObject.Callback cb = delegate(){ cntEnd++; };

			string answer = _outer.AnswerText();
			List<char> charList = new List<char>();
			for (int i = 0; i < answer.Length; i++)
			{
				charList.Add(answer[i]);
			}
			UtilsMath.RandomShuffle<char>(charList);

			for (int i = 0; i < charList.Count; i++)
			{
				_outer.ShootArrowUi(charList[i].ToString(), cb);
				yield return new WaitForSeconds(_outer._spanTimeOfCreateArrowUi);
			}

			yield return new WaitWhile(()=>{return cntEnd < charList.Count;});
			yield return new WaitForSeconds(0.5f);
		}
	}

	// 全員に矢を当ててダメージ
	private class ActorDamage : Actor
	{
		public ActorDamage(BattleArrow outer) : base(outer)
		{
		}

		public override IEnumerator Execute()
		{
			// With zero correct players and every judgement WRONG, all four arrows play "failed"
			// and the damage multiplier is the full 4.
			_outer._successCnt = 0;
			QuizBase.JUDGE[] failedData = new QuizBase.JUDGE[]
			{
				QuizBase.JUDGE.WRONG,
				QuizBase.JUDGE.WRONG,
				QuizBase.JUDGE.WRONG,
				QuizBase.JUDGE.WRONG,
			};
			yield return _outer.ShootArrowToPlayers(failedData);
		}
	}

	private void CalcEventPattern()
	{
		// Draws a pattern weighted by the "pattern" probability table in the event parameters.
		_pattern = eventParameter.CalcProbTable<EventPattern>(MasterDataKey.Pattern);
	}

	private void CreateActor()
	{
		 // Normal and Red share ActorCount, which branches on _pattern itself; a value outside the
		 // enum leaves _actor unassigned.
		 switch (_pattern)
		{
		case EventPattern.Normal:
		case EventPattern.Red:
			_actor = new ActorCount(this);
			break;
		case EventPattern.Ward:
			_actor = new ActorWard(this);
			break;
		case EventPattern.Idiomatic:
			_actor = new ActorIdiomatic(this);
			break;
		case EventPattern.Damage:
			_actor = new ActorDamage(this);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Each player arrow's localPosition is set to the player's world position converted into the
	/// arrow parent's space, so the arrow animation plays over that player.
	/// </summary>
	private void InitializePosition()
	{
		// 看板初期化
		_objSignboard.transform.localPosition = _transSignBoardStart.position;
		// プレイヤーオブジェクト初期化
		for (int i = 0; i < 4; i++)
		{
			BattleUnitPlayer player = stage.GetBattlePlayerFromViewIndex(i);
			// 座標取得
			Vector3 pos = player.transform.position;
			// 親のワールド座標からの位置
			Transform parent = _objArrowUsedPlayers[i].transform.parent;
			// 位置補正
			_objArrowUsedPlayers[i].transform.localPosition = parent.InverseTransformPoint(pos);
		}
	}
	
	/// <summary>
	/// Waits for the base Start first. The pattern must be drawn before CreateActor and
	/// LotteryQuiz, which both read it, and the quiz node must be loaded before CoScenario runs an
	/// actor that reads the answer.
	/// </summary>
	private IEnumerator Start()
	{
		yield return base.Start();

		CalcEventPattern();
		CreateActor();
		InitializePosition();

		LotteryQuiz();

		StartCoroutine(CoScenario());
	}

	protected override void OnQuizStart()
	{
		base.OnQuizStart();
		
		// 残り時間の設定をしておく
		m_QuizBase.SetQuizTimerCount(10f);
	}

	private IEnumerator CoScenario()
	{
		stage.stageCamera.SetCameraModeNormalPlayer();
		stage.RunScene();
		_objSignboard.SetActive(true);

		// 看板を移動
		bool isMoveEnd = false;
		// RunGlobal moves the signboard to the end point at the background scroll speed; its
		// callback sets isMoveEnd, which the WaitWhile polls.
		GamePlayStage.RunEndCallback cb = delegate(){ isMoveEnd = true;};
		IEnumerator runHnd = stage.RunGlobal(
			_objSignboard.transform,
			_transSignBoardEnd.position,
			stage.stageBg.scrollSpeed,
			false,
			cb
		);
		StartCoroutine(runHnd);
		yield return new WaitWhile(()=>{return !isMoveEnd;});
		stage.NeutralScene();

		// 画面をシェイク
		yield return ShakeScreen();
		// 驚かせる
		stage.PlayerSurprised();
		yield return new WaitForSeconds(0.3f);

		// 矢の発射
		yield return _actor.Execute();

		// The Damage pattern has already applied its damage inside ActorDamage, so it skips the
		// quiz and rewards and goes straight to Exit.
		if(_pattern != EventPattern.Damage)
		{
			// クイズ
			yield return Question();

			// 正解判定
			yield return JudgeResult();

			// 配布報酬の算出
            uint rewardNum = (_successCnt > 0) ? BattleEventBase.s_FixedNum : 0;
			// クイズ結果の送信(ここで終了通知)
			SetOutput(
				QmaEnums.EventResult.RewardEvent,
				EventBattleType.NoBattle,
				rewardNum
			);

			if (rewardNum > 0)
			{
				yield return scene.rewardItemManager.CoFallRewardItem(
						s_BoxRarity,
						(int)rewardNum,
						delegate()
						{
						}
					);
			}

		}
		Exit();
	}

	private void LotteryQuiz()
	{
		// No quiz is loaded for Damage, so _node stays null and AnswerText returns an empty
		// string.
		if(_pattern == EventPattern.Damage)
			return;

		QuizSearch search = QuizSearch.Instance;
		// The pattern's int value selects the arrow quiz sub-type, and the draw uses the shared
		// s_Rand.
		search.Initialize(QuizSearch.EventQuizPattern.Arrow, (int)_pattern);
		TextAsset textAsset = search.SearchGenreAndQuizType();
		_node = search.Load(textAsset, s_Rand);
	}

	private IEnumerator Question()
	{
		stage.stageCamera.SetCameraModeQuiz();

		// クイズ管理
		QuizSearch quizsearch = QuizSearch.Instance;
		quizsearch.Initialize(_node);
		CoroutineOutParameter<BattleBase.QuizResult> quizResult = new CoroutineOutParameter<BattleBase.QuizResult>();

		// The correctness read later in JudgeResultSingle and JudgeResultMulti comes from
		// QuizBase.jJudge.
		yield return CoExecQuiz(_node, false, null, quizResult);
	}

	private string AnswerText()
	{
		// Returns the inner text of the node's "answer" child, or an empty string when no quiz
		// node is loaded.
		return ((_node != null) ? _node.SelectSingleNode("answer").InnerText : string.Empty);
	}

	/// <summary>
	/// Gathers the inner text of every "disttext" child in document order, or returns null when no
	/// quiz node is loaded.
	/// </summary>
	private List<string> ChoicesText()
	{
		if (_node == null) { return null; }

		List<string> texts = new List<string>();

		XmlNodeList nodeList = _node.SelectNodes("disttext");
		for (int i = 0; i < nodeList.Count; i++)
		{
			XmlNode node = nodeList.Item(i);
			texts.Add(node.InnerText);
		}
		return texts;
	}

	private GameObject CreateArrow3D(ArrowType type)
	{
		var obj = GameObject.Instantiate(_objArrow3DUsedQuestion) as GameObject;
		obj.SetActive(true);

		// タイプがREDの場合はテクスチャ変更
		if(type == ArrowType.Red)
		{
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				Transform child = obj.transform.GetChild(i);

				QmaAvatarUtil.CloneMaterials(child.gameObject);
				QmaAvatarUtil.ReplaceTexture(child.gameObject, _arrowTex, null, false);
				QmaAvatarUtil.ReplaceCubemap(child.gameObject, _arrowTex.name);
			}
		}
		return obj;
	}

	private GameObject ShootArrow3D(ArrowType type)
	{
		// 矢3D生成
		float height =  _diffHeightArrow3D * UnityEngine.Random.Range(0, _heightPatternArrow3D);

		var obj = CreateArrow3D(type);
		obj.transform.parent = _arrowHolder;
		obj.transform.localPosition = new Vector3(0,_baseHeightArrow3D + height ,0);

		// アニメ設定
		Animator anime = obj.GetComponent<Animator>();
		// The "always" trigger starts the flight animation on the new arrow.
		anime.SetTrigger("always");
		return obj;
	}

	private ArrowObject ShootArrowUi(string str, ArrowObject.Callback callback)
	{
		// 矢2D生成
		ArrowObject obj = ArrowObject.Instantiate(_objArrowUiUsedQuestion);
        obj.gameObject.SetActive(true);
		// Passing false keeps the prefab's local layout when it is reparented under the canvas.
		obj.transform.SetParent(_canvas.transform, false);
		
		float height =  (Screen.height * _baseHeightRateArrow2D) + (Screen.height * _diffHeighRatetArrow2D) * UnityEngine.Random.Range(0, _heightPatternArrow2D);

		var rectTransform = obj.GetComponent<RectTransform>();
		var diffSize = rectTransform.anchorMax - rectTransform.anchorMin;
		// The arrow runs horizontally from half its anchor span before the left edge to half its
		// span past the right edge, at the random height computed above.
		var limitTransform = new Vector2(-(diffSize.x/2) ,height);
		var limitInverse = new Vector2(Screen.width + (diffSize.x/2),height);

		obj.Initialize(_canvas, limitTransform, limitInverse, _arrowSpeedPerFrame, str);
		obj.SetCallback(callback);

		return obj;
	}

	private IEnumerator JudgeResult()
	{
		// カメラ戻す
		stage.stageCamera.SetCameraModeNormalPlayer();
		yield return new WaitForSeconds(0.2f);

		// multiMode chooses between the single-player path, which copies one judgement to all four
		// players, and the path that syncs answers across the party.
		if (multiMode)
		{
			yield return JudgeResultMulti();
		}
		else
		{
			yield return JudgeResultSingle();
		}
	}

	private IEnumerator JudgeResultSingle()
	{
		// 正解者数
		IEnumerator handle = null;
		// A single player's result counts for all four slots, so _successCnt is either 4 (no
		// damage) or 0 (damage times 4); the effect handle is only yielded after the arrows and a
		// 0.8-second pause.
		if (QuizBase.jJudge == QuizBase.JUDGE.CORRECT)
		{
			_successCnt = 4;
			handle = scene.playEffect.CoSuccessEffect();
		}
		else
		{
			_successCnt = 0;
			handle = scene.playEffect.CoFailedEffect();
		}

		// 判定用配列作成
		QuizBase.JUDGE[] judges = new QuizBase.JUDGE[]
		{
			QuizBase.jJudge,
			QuizBase.jJudge,
			QuizBase.jJudge,
			QuizBase.jJudge,
		};
		yield return ShootArrowToPlayers(judges);
		
		// 点数
		yield return new WaitForSeconds(0.8f);

		// 結果表示
		yield return handle;
	}

	private IEnumerator JudgeResultMulti()
	{
		var choices = new PartyMemberChoices();
		// Sends this player's judgement and 4-choice selection, then shows a loading view until
		// every party member's data is synced.
		choices.Setup(m_WsGameControl, QmaWsVarName.RoomEvent.WaitQuizAnswer);
		
		var table = new QmaHashtable();
		table.AddHashValue(PartyRecvData.Key.QuizJudge, (int)QuizBase.jJudge);
		table.AddHashValue(BattleArrow.TableKey.Choice, Quiz4taku.choice);
		choices.SetChoices(table);
		
		ShowLoadingView();
		yield return new WaitWhile(()=>{return !choices.IsSyncFinish();});
		HideLoadingView();

		// ParseRecvData supplies the correct count and each player's judgement; players with no
		// choice are logged with the "not choice" default text.
		var partyData = ParseRecvData(choices);
		_successCnt = (uint)partyData._correctCnt;
		string DefaultText = GetString("EVENT_BATTLE_MESSAGE_NOT_CHOICE");
		string[] ptAnsAry = GetHashValueWithFormat(partyData, DefaultText, BattleArrow.Key.Choice, new TextFormatFunc(delegate(string text){return text;}));
		for (int ii = 0; ii < ptAnsAry.Length; ++ii)
		{
			string userName = scene.GetPlayerName(ii);
			AddBattleLogLabelFormat("EVENT_BATTLE_PLAYER_CHOICE", userName, ptAnsAry[ii]);
		}
		
        yield return DisplayPlayersAnswer(partyData, DefaultText, BattleArrow.Key.Choice, new TextFormatFunc(delegate(string text){return text;}));

		// 矢の発射
		yield return ShootArrowToPlayers(partyData._quizJudges);

		// 点数
		yield return new WaitForSeconds(1f);

		// 結果表示
		yield return scene.playEffect.CoResultEffectMulti(_successCnt);
	}

	/// <summary>
	/// 全員に矢アニメを行う。
	/// </summary>
	/// <returns>IEnumerator handle</returns>
	/// <param name="judges">全プレイヤーの解答・正誤データ</param>
	private IEnumerator ShootArrowToPlayers(QuizBase.JUDGE[] judges)
	{
		int cntEnd = 0;
		AnimationEvent.EventCallback cb = delegate( AnimationEvent ae, string[] param )
		{
			// 終了以外は無視
			if( param[ 0 ].CompareTo( "end" ) != 0 )
			{
				return;
			}
			cntEnd++;
		};

		// 矢アニメ
		for(int ii = 0; ii < 4; ++ii)
		{
			GameObject obj = _objArrowUsedPlayers[ii];
			obj.SetActive(true);
			string animeName = judges[ii] == QuizBase.JUDGE.CORRECT ? "success" : "failed";
			// アニメ切り替え
			Animator anime = obj.GetComponent<Animator>();
			anime.SetTrigger(animeName);
			
			// プレイヤー毎にイベント感知
			AnimationEvent ae= obj.GetComponent<AnimationEvent>();
			ae.AddEventCallback(cb);
		}
		
		yield return new WaitWhile( () => {return cntEnd < 4;} );

		// ダメージ判定
		float percent = eventParameter.GetDamage("failed").GetValue(0);
		int damage = scene.playerStatus.CalcPercentDamageFromMaxHp(percent);
		damage *= 4 - (int)_successCnt;
		if (damage > 0)
		{
			scene.playerStatus.BeginDamage();
			scene.playerStatus.AddDamageSafe(damage);
			stage.DamageFlyTextToPlayer((uint)damage);
			AddBattleLogLabelFormat("EVENT_ARROW_MESSAGE_DAMAGE", damage);
			scene.playerStatus.EndDamage();
		}
	}
}
