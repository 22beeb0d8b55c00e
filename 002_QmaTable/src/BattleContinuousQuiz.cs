/*
 * Runs a timed quiz event in which each party member advances through rows of event areas as their
 * correct-answer count grows toward _quizQuota. Start attaches a hit collider to every player and,
 * in multi mode, waits at a shared sync point. Question runs a countdown alongside back-to-back
 * quizzes until time is up. Each frame, Update reads every PlayerProgress, plays its judge
 * animation and runs the player one area forward whenever _src is behind _dest. In multi mode,
 * SyncPlayersProgressMulti and StopSyncProgress copy the other members' counts into those records.
 * ResultEffect then scores the party, applies damage and scrolls the stage on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BattleContinuousQuiz : BattleEventBase
{
    /// <summary>
    /// Coroutine started when a running player touches an area prop; it gets that player and their
    /// progress record.
    /// </summary>
    protected delegate IEnumerator HitPropCallback(BattleUnitPlayer player, PlayerProgress progress);

    /// <summary>
    /// Update copies _hitCallback into each prop's PauseFunc, so it must be assigned before the
    /// first prop can fire; invoking a null delegate throws.
    /// </summary>
    protected HitPropCallback HitCallback { set { _hitCallback = value; } }
    protected enum QuizQuota
    {
        Two,
        Three,
        Max
    }
    /// <summary>
    /// Sync point name passed to every CoSendSyncAndWait call, so all members meet at the same
    /// barrier.
    /// </summary>
    protected const string SyncName = "_syncQuotaQuizEvent";
    /// <summary>
    /// Seconds used as Question's default limit and always as the quiz timer maximum in
    /// OnQuizStart.
    /// </summary>
    protected const float DefaultTimeLimit = 30.0f;

    [Header("オブジェクトフィールド情報")]
    [SerializeField]
    protected Transform _propHolderStartPos;
    [SerializeField]
    protected Transform _propHolderEndPos;
    [SerializeField]
    protected GameObject _propHolder;

    [Space(10)]
    [Header("プレイヤーあたり判定オブジェクト")]
    [SerializeField]
    protected Collider _playerCollider;

    [Space(10)]
    [Header("正解数表示オブジェクト")]
    [SerializeField]
    protected GameObject _objAnswerCount;
    /// <summary>
    /// Found in Question; SetCorrectCount writes to it, so it stays null unless Question ran with
    /// _objAnswerCount set.
    /// </summary>
    protected Text _correctText;

    [Space(10)]
    [Header("フライテキスト情報")]
    [SerializeField]
    protected GameEventFlyText _flytext;
    [SerializeField]
    protected Transform _flyTextPos;

    [Space(10)]
    [Header("マルチモード時の通信同期周期")]
    protected float _syncPlayerDataSpan = 1.0f;

    /// <summary>
    /// Set only by StartCountDown and cleared only in Start; it ends both the quiz loop and the
    /// sync loop.
    /// </summary>
    protected bool _isTimeUp;
    /// <summary>
    /// Remaining seconds of the shared time limit, counted down by StartCountDown.
    /// </summary>
    protected float _timeCounter;
    protected IEnumerator _quizLoopHandle;
    protected IEnumerator _syncHandle;
    /// <summary>
    /// Indexed as [row][view slot]: _safetyAreas gives run targets and _propAreas gives the props
    /// between them.
    /// </summary>
    protected QuotaEventArea _eventArea;
    /// <summary>
    /// Created only in multi mode; every sync method reads or writes it.
    /// </summary>
    protected PartyMemberChoicesMultiTime _choices;

    /// <summary>
    /// Correct answers needed to reach the last row; reset to 0 in Start.
    /// </summary>
    protected int _quizQuota;
    /// <summary>
    /// Local player's count, sent to the other members on each sync round.
    /// </summary>
    protected int _quizCorrectCnt;
    protected bool IsTimeUp { get { return _isTimeUp; } }
    protected int _damage;
    /// <summary>
    /// Latest local judgement to send; the sync loop resets it to NOT_INPUT after sending, so each
    /// judgement goes out once.
    /// </summary>
    protected QuizBase.JUDGE _judgeWork;
    /// <summary>
    /// Number of slots that reached the quota, counted in ResultEffect. ShiftStageObject and
    /// StartWordAnimation both read it later.
    /// </summary>
    protected int _successCnt;
    protected int _resultEffectEndCnt;

    protected PlayerProgress[] _eachPlayerProgress;
    protected Collider[] _playerColliders = new Collider[Const.Party.MemberMax];
    private HitPropCallback _hitCallback;

    /// <summary>
    /// Per-slot movement state. _src is the next area row to run to, and _dest is the row to stop
    /// at. _runHandle is non-null while a run is in progress. _coMoveHandle holds a failing
    /// player's move during ShiftStageObject.
    /// </summary>
    protected class PlayerProgress
    {
        public int _src;
        public int _dest;
        public int _correctCnt;
        public QuizBase.JUDGE _judge;
        public IEnumerator _runHandle;
        public IEnumerator _coMoveHandle;

        public PlayerProgress()
        {
        }
        /// <summary>
        /// Leaves _src untouched, so runs already made are kept and Update only covers the
        /// remaining gap.
        /// </summary>
        public void SetParameter(int dest, int correctCnt, QuizBase.JUDGE judge)
        {
            _dest = dest;
            _correctCnt = correctCnt;
            _judge = judge;
        }
    }
    /// <summary>
    /// One record is created for every slot up front, so Update and the sync code can index any
    /// slot before data arrives.
    /// </summary>
    protected void Awake()
    {
        base.Awake();

        _eachPlayerProgress = new PlayerProgress[Const.Party.MemberMax];
        for (int i = 0; i < Const.Party.MemberMax; i++)
        {
            _eachPlayerProgress[i] = new PlayerProgress();
        }
    }
    /// <summary>
    /// In multi mode the sync callback discards queued choices data, so later exchanges start from
    /// an empty queue.
    /// </summary>
    protected new IEnumerator Start()
    {
        yield return base.Start();

        if (multiMode)
        {
            _choices = new PartyMemberChoicesMultiTime();
            _choices.Setup(m_WsGameControl, QmaWsVarName.RoomEvent.ChoicesMultiTime);

            // 同時スタートのための最初同期
            // CPU戦以外はオンラインでの同時スタートを保証する
            yield return m_WsGameControl.CoSendSyncAndWait(SyncName, null, true, tag =>
            {
                m_WsGameControl.partyDataQueue.ClearRecvData("choices_multi_time@" + QmaWsVarName.RoomEvent.ChoicesMultiTime);
            }, true);
        }

        // Slots are filled by origin index; each collider sits at its player's local origin and
        // moves with it.
        for (int i = 0; i < Const.Party.MemberMax; i++)
        {
            Collider col = Instantiate(_playerCollider);
            BattleUnitPlayer player = stage.GetBattlePlayerFromOriginIndex(i);

            col.transform.parent = player.transform;
            col.gameObject.SetActive(true);
            col.transform.localPosition = Vector3.zero;

            _playerColliders[i] = col;
        }

        _quizQuota = 0;
        _quizCorrectCnt = 0;
        _isTimeUp = false;
    }
    /// <summary>
    /// Slots are walked by view index. A missing player skips the slot without consuming its judge
    /// or starting a run.
    /// </summary>
    protected void Update()
    {
        for(int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
        {
            PlayerProgress progress = _eachPlayerProgress[viewIdx];
            BattleUnitPlayer player = stage.GetBattlePlayerFromViewIndex(viewIdx);
            if (player == null) continue;

            switch(progress._judge)
            {
                case QuizBase.JUDGE.CORRECT:
                    // Pleasure plays only past the quota, for example a count of 4 against a quota
                    // of 3.
                    if(progress._correctCnt > _quizQuota)
                    {
                        // 千鳥足（チャンピオン成功）
                        player.AnimPleasure();
                    }
                    break;
                case QuizBase.JUDGE.WRONG:
                    // 唸る（不正解）
                    player.AnimWrong();
                    break;
            }
            // Consumed here so a reported judgement animates once, not every frame.
            progress._judge = QuizBase.JUDGE.NOT_INPUT;

            // Only one run per slot at a time. For example, with _src 0 and _dest 2, the player
            // runs to row 0 and _src becomes 1. When that run ends, the next frame runs to row 1
            // and _src becomes 2, and then movement stops.
            if (progress._src == progress._dest) continue;
            if (progress._runHandle != null) continue;

            player.AnimRun();
            Transform src = player.transform;
            Vector3 dest = _eventArea._safetyAreas[progress._src][viewIdx].position;
            // Clearing _runHandle lets the next frame start the following step.
            GamePlayStage.RunEndCallback cb = delegate ()
            {
                StopCoroutine(progress._runHandle);
                progress._runHandle = null;
                player.AnimNeutral();
            };
            progress._runHandle = stage.RunGlobal(src, dest, stage.stageBg.scrollSpeed, true, cb);

            GameObject prop = _eventArea._propAreas[progress._src][viewIdx];
            EventAreaProp areaProp = prop.GetComponent<EventAreaProp>();
            // A PauseFunc is attached only once per prop. A prop that already has one, such as the
            // empty delegate ResultEffect sets, never starts _hitCallback.
            if(areaProp != null && areaProp.PauseFunc == null)
            {
                areaProp.PauseFunc = delegate ()
                {
                    StartCoroutine(_hitCallback(player, progress));
                };
            }
            // The target row was read before this increment, so _src now counts rows already
            // started.
            progress._src++;
            StartCoroutine(progress._runHandle);
        }
    }
    protected override void OnQuizStart()
    {
        base.OnQuizStart();
        m_QuizBase.SetQuizTimerMaxCount(DefaultTimeLimit);
        // Passes elapsed time, not remaining time. For example, with 18 of 30 seconds left, the
        // timer is set to 12.
        m_QuizBase.SetQuizTimerCount(DefaultTimeLimit - _timeCounter);
    }
    /// <summary>
    /// Scrolls the stage while moving the event area to _propHolderEndPos. It returns to neutral
    /// only after the move callback sets isMoveEnd.
    /// </summary>
    protected IEnumerator MoveEventArea()
    {
        stage.RunScene();

        bool isMoveEnd = false;
        GamePlayStage.RunEndCallback cb = delegate ()
        {
            isMoveEnd = true;
        };
        StartCoroutine(stage.RunGlobal(_eventArea._eventAreaParent.transform, _propHolderEndPos.position, stage.stageBg.scrollSpeed, false, cb));

        yield return new WaitWhile(() => !isMoveEnd);
        stage.NeutralScene();
    }
    IEnumerator StartCountDown(float timeLimit)
    {
        _timeCounter = timeLimit;
        while(true)
        {
            // Clamped at zero, so _isTimeUp is set exactly once and the coroutine ends.
            _timeCounter = Mathf.Max(_timeCounter - Time.deltaTime, 0.0f);
            if (_timeCounter <= 0.0f)
            {
                _isTimeUp = true;
                yield break;
            }
            yield return null;
        }
    }
    /// <summary>
    /// For example, a quota of 3 shows "0" and "/3". The countdown runs in parallel, so time can
    /// expire in the middle of a question.
    /// </summary>
    protected IEnumerator Question(int quota, float timeLimit = DefaultTimeLimit, uint difficultyId = 0x2711)
    {
        // オブジェクトから正解数を取得
        if (_objAnswerCount != null)
        {
            GameObject curCorrectNum = _objAnswerCount.transform.Find("CurCorrectNum").gameObject;
            _correctText = curCorrectNum.GetComponent<Text>();
            _correctText.text = "0";
            GameObject maxCorrectNum = _objAnswerCount.transform.Find("MaxCorrectNum").gameObject;
            Text text = maxCorrectNum.GetComponent<Text>();
            text.text = "/" + quota.ToString();
        }
        if (_objAnswerCount != null) _objAnswerCount.SetActive(true);
        StartCoroutine(StartCountDown(timeLimit));

        yield return Question_impl(difficultyId);
    }
    IEnumerator Question_impl(uint difficultyId)
    {
        while (true)
        {
            CoroutineOutParameter<QuizResult> quizResult = new CoroutineOutParameter<QuizResult>();
            yield return CoExecQuizWithDifficulty(difficultyId, quizResult);
            // Time-up is checked only after a quiz finishes and this pause passes, so the current
            // question always completes.
            yield return new WaitForSeconds(0.5f);

            if (_isTimeUp)
            {
                if (_objAnswerCount != null) _objAnswerCount.SetActive(false);
                Scene quizScene = SceneManager.GetSceneByName("QuizOX");
                // 全プレイヤーの中から、誰か未回答であれば待つ
                yield return new WaitWhile(() => { bool flg = true; return (quizScene.IsValid() == flg); });
                yield break;
            }
        }
    }
    /// <summary>
    /// Requires _correctText, which Question sets.
    /// </summary>
    protected void SetCorrectCount(int cnt) { _correctText.text = cnt.ToString(); }

    /// <summary>
    /// Does nothing in single mode. In multi mode it waits at the barrier and then starts the
    /// periodic exchange.
    /// </summary>
    protected IEnumerator StartSyncProgress()
    {
        if (multiMode)
        {
            yield return m_WsGameControl.CoSendSyncAndWait(SyncName, null, true, tag =>
            {
                m_WsGameControl.partyDataQueue.ClearRecvData("choices_multi_time@" + QmaWsVarName.RoomEvent.ChoicesMultiTime);
            }, true);
            _syncHandle = SyncPlayersProgressMulti();
            StartCoroutine(_syncHandle);
        }
    }
    /// <summary>
    /// Time-up is tested only at the start of a round, so a round in progress always finishes its
    /// barrier and wait.
    /// </summary>
    IEnumerator SyncPlayersProgressMulti()
    {
        while(!IsTimeUp)
        {
            QmaHashtable table = new QmaHashtable();
            table.Add(HashKey.CorrectCnt, _quizCorrectCnt);
            table.Add(HashKey.QuizJudge, (int)_judgeWork);
            _choices.SetChoices(table);
            _judgeWork = QuizBase.JUDGE.NOT_INPUT;

            for (int i=0; i < scene.party.GetMemberCount(); i++)
            {
                string idPlayer = scene.party.GetStatusFromView(i).idPlayer;
                PartyMemberChoicesMultiTime.ChoiceData item = _choices.GetChoices(idPlayer);
                // Members with no received data yet keep their previous progress.
                if (item == null) continue;
                
                Dictionary<string, object> last_choice = item.last_choice as Dictionary<string, object>;
                // Values go through ToString and int.Parse, so any boxed number is accepted; a
                // non-numeric value throws FormatException.
                int correctCnt = int.Parse(last_choice[HashKey.CorrectCnt].ToString());
                QuizBase.JUDGE quizJudge = (QuizBase.JUDGE)int.Parse(last_choice[HashKey.QuizJudge].ToString());
                // SetParameter takes (dest, correctCnt, judge), so the quota-clamped value goes
                // into _dest and the raw count into _correctCnt. With quota 3 and a reported count
                // of 5, _dest becomes 3 and _correctCnt becomes 5.
                _eachPlayerProgress[i].SetParameter(Mathf.Min(correctCnt, _quizQuota), correctCnt, quizJudge);
            }

            yield return m_WsGameControl.CoSendSyncAndWait(SyncName, null, false, tag =>
            {
                m_WsGameControl.partyDataQueue.ClearRecvData("choices_multi_time@" + QmaWsVarName.RoomEvent.ChoicesMultiTime);
            }, true);
            yield return new WaitForSeconds(_syncPlayerDataSpan);
        }
    }
    /// <summary>
    /// Does a final blocking barrier and data exchange, then waits until every slot's runs have
    /// caught up. ResultEffect therefore sees settled positions.
    /// </summary>
    protected IEnumerator StopSyncProgress()
    {
        if (multiMode)
        {
            yield return m_WsGameControl.CoSendSyncAndWait(SyncName, null, true, null, true);

            QmaHashtable table = new QmaHashtable();
            table.Add(HashKey.CorrectCnt, _quizCorrectCnt);
            table.Add(HashKey.QuizJudge, (int)_judgeWork);
            PartyRecvData ptData = new PartyRecvData(null);
            yield return WaitSyncData(table, ptData);
            for (int j = 0; j < ptData._data.Count; j++)
            {
                Dictionary<string, object> last_choice = ptData[j]._choices;
                // Results are placed by _indexOfParty rather than by their order in the list.
                int idx = ptData[j]._indexOfParty;
                PlayerProgress progress = _eachPlayerProgress[idx];
                int correctCnt = int.Parse(last_choice[HashKey.CorrectCnt].ToString());
                QuizBase.JUDGE quizJudge = (QuizBase.JUDGE)int.Parse(last_choice[HashKey.QuizJudge].ToString());
                progress._correctCnt = correctCnt;
                progress._dest = Mathf.Min(correctCnt, _quizQuota);
                progress._judge = quizJudge;
            }

            // True only when no slot is behind its target and none is running. Untouched slots
            // pass with both values at 0.
            System.Func<bool> waitRunEnd = () =>
            {
                for (int i = 0; i < Const.Party.MemberMax; i++)
                {
                    PlayerProgress progress = _eachPlayerProgress[i];
                    if (progress._src != progress._dest) return false;
                    if (progress._runHandle != null) return false;
                }
                return true;
            };
            yield return new WaitWhile(() => !waitRunEnd());
        }
    }
    /// <summary>
    /// Started by the "faild" prop callback. It stops a failing player's extra run half a second
    /// after contact, leaving them partway.
    /// </summary>
    IEnumerator RunStop(PlayerProgress progress)
    {
        yield return new WaitForSeconds(0.5f);
        StopCoroutine(progress._runHandle);
        progress._runHandle = null;
    }
    /// <summary>
    /// Slots whose _dest equals the quota count as successes. Each other slot gets one extra step
    /// whose prop stops the run instead of calling _hitCallback.
    /// </summary>
    protected IEnumerator ResultEffect()
    {
        _successCnt = 0;
        _resultEffectEndCnt = 0;

        for (int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
        {
            PlayerProgress progress = _eachPlayerProgress[viewIdx];
            if (progress._dest == _quizQuota)
            {
                _successCnt++;
                continue;
            }

            // あと一歩で成功
            progress._dest++;

            GameObject prop = _eventArea._propAreas[progress._src][viewIdx];
            EventAreaProp areaProp = prop.GetComponent<EventAreaProp>();
            // A non-null no-op makes Update skip attaching _hitCallback to this prop.
            areaProp.PauseFunc = delegate () { };
            areaProp.SetCallback(delegate ()
            {
                StartCoroutine(RunStop(progress));
            }, "faild");
        }

        System.Func<bool> waitRunEnd = () =>
        {
            for (int i = 0; i < Const.Party.MemberMax; i++)
            {
                PlayerProgress progress = _eachPlayerProgress[i];
                if (progress._src != progress._dest) return false;
                if (progress._runHandle != null) return false;
            }
            return true;
        };
        yield return new WaitWhile(() => !waitRunEnd());

        float percent = eventParameter.GetDamage("failed").GetValue(0);
        int baseDamage = scene.playerStatus.CalcPercentDamageFromMaxHp(percent);
        // The percentage comes from the "failed" damage entry and is converted against max HP.
        // Single mode deals the full amount unless the success count is 4. Multi mode scales by
        // failures, so one success deals 3 × base.
        if (! multiMode) _damage = (_successCnt == 4) ? 0 : baseDamage;
        else             _damage = baseDamage * (4 - _successCnt);
        if (_damage > 0)
        {
            scene.playerStatus.BeginDamage();
            scene.playerStatus.AddDamageSafe(_damage);
            stage.DamageFlyTextToPlayer((uint)_damage);
            AddBattleLogLabelFormat("EVENT_LANCE_MESSAGE_DAMAGE", _damage);
            scene.playerStatus.EndDamage();
        }
        yield return new WaitForSeconds(1.5f);

        // 全エリアオブジェクト削除
        foreach (var areaProps in _eventArea._propAreas)
        {
            for (int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
            {
                EventAreaProp prop = areaProps[viewIdx].GetComponent<EventAreaProp>();
                // Only the EventAreaProp component is destroyed; the area objects stay.
                Destroy(prop);
            }
        }

        if (multiMode)
        {
            // With no successes in multi mode, there is no shift and no camera reset.
            if (_successCnt == 0) yield break;

            yield return ShiftStageObject();

            for(int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
            {
                PlayerProgress progress = _eachPlayerProgress[viewIdx];
                if (progress._correctCnt >= _quizQuota) continue;

                BattleUnitPlayer player = stage.GetBattlePlayerFromViewIndex(viewIdx);
                Transform dest = stage.objPlayerIdlePositions[viewIdx];
                player.AnimRun();
                // After the shift, players below the quota run back to their idle spots at a fixed
                // speed.
                StartCoroutine(stage.RunGlobal(player.transform, dest.transform.position, 3.5f, false, null));
            }
            stage.stageCamera.SetCameraModeNormalPlayer();
        }
        else
        {
            if (_successCnt != 0)
            {
                for (int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
                {
                    PlayerProgress progress = _eachPlayerProgress[viewIdx];
                    if (progress._correctCnt >= _quizQuota) continue;

                    // 失敗プレイヤーを一足状態の場所へ
                    progress._src = Mathf.Min(progress._src, _quizQuota - 1);
                    progress._dest = _quizQuota;
                }
                yield return new WaitWhile(() => !waitRunEnd());

                yield return ShiftStageObject();
                yield return new WaitForSeconds(0.1f);
                stage.stageCamera.SetCameraModeNormalPlayer();
            }
        }
        yield return null;
    }
    /// <summary>
    /// Scrolls the background at eight times its speed. Players at or above the quota run to their
    /// idle positions, while the others and the event area drift +10 on x. Everything stops once
    /// the completion count reaches _successCnt.
    /// </summary>
    IEnumerator ShiftStageObject()
    {
        float scrollSpeedOrg = stage.stageBg.scrollSpeed;
        float NewScrollSpeed = scrollSpeedOrg * 8;
        stage.stageBg.scrollSpeed = NewScrollSpeed;
        stage.stageBg.SetScroll(true);

        int shiftEndCnt = 0;
        GamePlayStage.RunEndCallback cb = delegate ()
        {
            shiftEndCnt++;
        };
        for (int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
        {
            PlayerProgress progress = _eachPlayerProgress[viewIdx];
            BattleUnitPlayer player = stage.GetBattlePlayerFromViewIndex(viewIdx);

            if (progress._correctCnt >= _quizQuota)
            {
                // 成功したプレイヤーは前方へ待機
                Transform dest = stage.objPlayerIdlePositions[viewIdx];
                IEnumerator hnd = stage.RunGlobal(player.transform, dest.transform.position, stage.stageBg.scrollSpeed, false, cb);
                StartCoroutine(hnd);
                progress._coMoveHandle = null;
            }
            else
            {
                // 失敗プレイヤーは今いる位置をキープする
                Vector3 dest = player.transform.position;
                dest.x += 10.0f;
                IEnumerator hnd = stage.RunGlobal(player.transform, dest, stage.stageBg.scrollSpeed, false, null);
                StartCoroutine(hnd);
                progress._coMoveHandle = hnd;
            }
        }

        Vector3 stageDestPos = _eventArea._eventAreaParent.transform.position;
        stageDestPos.x += 10.0f;
        IEnumerator shiftHnd = stage.RunGlobal(_eventArea._eventAreaParent.transform, stageDestPos, stage.stageBg.scrollSpeed, false, null);
        StartCoroutine(shiftHnd);

        // Only successful players' runs increment shiftEndCnt.
        yield return new WaitWhile(() => shiftEndCnt < _successCnt);

        stage.stageBg.scrollSpeed = scrollSpeedOrg;
        stage.stageBg.SetScroll(false);
        // Stops the area's drift and, below, every failing player's drift, so everything halts
        // together when scrolling ends.
        StopCoroutine(shiftHnd);

        for (int viewIdx = 0; viewIdx < Const.Party.MemberMax; viewIdx++)
        {
            PlayerProgress progress = _eachPlayerProgress[viewIdx];
            if (progress._coMoveHandle != null)
            {
                StopCoroutine(progress._coMoveHandle);
                progress._coMoveHandle = null;
            }
        }
    }
    /// <summary>
    /// The player animation depends on _successCnt, so this needs ResultEffect to have run first.
    /// The single-mode word depends only on the local count.
    /// </summary>
    protected void StartWordAnimation()
    {
        // ワード
        if (multiMode)
        {
            scene.playEffect.StartResultEffectMulti((uint)_successCnt);
        }
        else
        {
            if (_quizCorrectCnt >= _quizQuota)
            {
                scene.playEffect.PlaySuccessEffect();
            }
            else
            {
                scene.playEffect.PlayFailedEffect();
            }
        }

        // プレイヤーアニメーション
        if (_successCnt > 0)
        {
            StartCoroutine(stage.PlayerPleasure());
        }
        else
        {
            StartCoroutine(stage.PlayerWrong());
        }
    }
    /// <summary>
    /// Each slot is nulled after its object is destroyed, so a second call skips every slot.
    /// </summary>
    protected void RemovePlayerColliders()
    {
        for (int i = 0; i < _playerColliders.Length; i++)
        {
            Collider col = _playerColliders[i];
            if (col == null) continue;
            col.transform.parent = null;
            _playerColliders[i] = null;
            Destroy(col.gameObject);
        }
    }

    /// <summary>
    /// Keys shared by the tables sent and the dictionaries read back; both sides must use the same
    /// strings.
    /// </summary>
    public static class HashKey
    {
        public const string CorrectCnt = "correctCnt";
        public const string QuizJudge = "quizJudge";
    }
}
