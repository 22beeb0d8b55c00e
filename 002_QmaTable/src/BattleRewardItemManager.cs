/*
 * Turns battle rewards into falling treasure boxes that become light balls flying to the footer.
 * CreateRewardItems spawns boxes of one rarity. The first box goes to the top drop slot and each
 * later one goes to a random unused slot. The effect sequence starts the falldown animations one
 * at a time and waits until _movingRewards is empty. It then starts every vanish animation and,
 * after a delay, emits one ball per box from that box's position. _movingRewards is shared by the
 * falldown and vanish coroutines as the set of boxes still animating. _effectEndNum counts balls
 * that have reached the footer, and WaitEffectEnd fires the caller's callback once it reaches the
 * reward count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleRewardItemManager : MonoBehaviour
{
    /// <summary>
    /// Sets the number of drop slots and the exclusive upper bound of the random slot pick.
    /// </summary>
    public const uint FallRewardItemMax = 5;

    [Header("報酬モデル[普/鉄/魔]")]
    [SerializeField] private GameObject[] _objRewardModel = new GameObject[4];
    [Header("報酬をAddする親")]
    [SerializeField, ObjNullChecker.NotNull] private Transform _parent;
    [Header("報酬落下終了座標")]
    [SerializeField] private Transform[] _falldownPositions = new Transform[FallRewardItemMax];

    [Header("待ち時間調整")]
    [Space(3)]
    [Header("宝箱落下間隔")]
    [SerializeField] float _treasureBoxFallSpan = 0.3f;
    [Header("宝箱落下終了後、開封アニメーション開始までの待ち時間")]
    [SerializeField] float _delayTimeOfOpenAnimation = .0f;
    [Header("宝箱開封後、光球生成までの遅延時間")]
    [SerializeField] float _ballCreateDelayTime = .0f;
    [Header("各光球の上昇アニメーション開始までのバラつき")]
    [SerializeField] float _delayTimeOfRiseAnimStart = .0f;
    [Header("宝箱開封後、宝箱消滅アニメーション開始までの遅延時間")]
    [SerializeField] float _vanishStartDelayTime = .0f;
    [Header("全部の処理が終わった後に待つ時間")]
    [SerializeField] float _delayTimeOfAllSequenceEnd = 2.0f;

    /// <summary>
    /// Offset of each drop slot from slot 0, filled in by Start.
    /// </summary>
    private Vector3[] _diffLengthFromCenter;

    private GamePlayScene _scene;

    private struct TriggerName
    {
        public static string Falldown = "falldown";
        public static string Vanish = "vanish";
    }

    private struct StateName
    {
        public static string Falldown = "takarabakoFalldown";
        public static string Open = "takarabakoOpen";
        public static string VanishOpen = "takarabakoVanishOpen";
        public static string Vanish = "takarabakoVanish";
    }

    /// <summary>
    /// Boxes whose falldown or vanish animation is still playing; the sequences wait until this is
    /// empty.
    /// </summary>
    private List<TreasureBox> _movingRewards = new List<TreasureBox>();

    // 報酬用宝箱を生成、再生するクラス。
    public class TreasureBox
    {
        GameObject _gameObject;
        QmaEnums.RewardRarity _type;

        public TreasureBox(GameObject go, QmaEnums.RewardRarity type)
        {
            _gameObject = go;
            _type = type;
        }

        public GameObject gameObject { get { return _gameObject; } }
        public QmaEnums.RewardRarity type { get { return _type; } }
    }

    TreasureBallManager _treasureBallManager;
    private int _effectEndNum;

    // 汎用
    public delegate void Callback();

    /// <summary>
    /// 宝箱が落ちてくる間隔を取得
    /// </summary>
    public float treasureBoxFallSpan
    {
        get { return _treasureBoxFallSpan; }
    }

    /// <summary>
    /// ペットなどの親になるオブジェクトの取得
    /// </summary>
    public Transform attach {
        get { return _parent; }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    void Start()
    {
        GamePlayScene[] gamePlayScenes = FindObjectsOfType<GamePlayScene>();
        // Takes the first scene found; an empty result throws on the index.
        _scene = gamePlayScenes[0];

        TreasureBallManager[] treasureBallManagers = FindObjectsOfType<TreasureBallManager>();
        _treasureBallManager = treasureBallManagers[0];

        _diffLengthFromCenter = new Vector3[_falldownPositions.Length];
        for (int i = 0; i < _diffLengthFromCenter.Length; i++)
        {
            // Slot 0 maps to Vector3.zero. A slot 2 units below slot 0 maps to (0,-2,0).
            _diffLengthFromCenter[i] = _falldownPositions[i].position - _falldownPositions[0].position;
        }
    }

    /// <summary>
    /// 報酬アイテムを生成
    /// </summary>
    /// <param name="type">報酬の種類</param>
    /// <returns></returns>
    private TreasureBox CreateRewardItem(QmaEnums.RewardRarity type)
    {
        // A rarity whose value is 1 picks element 0.
        GameObject go = Instantiate(_objRewardModel[((int)type) - 1]);//Inspector上では普通ROなので-1している
        QmaAvatarUtil.CloneMaterials(go.gameObject);
        go.transform.SetParent(_parent, false);
        go.transform.localPosition = Vector3.zero;
        // Kept hidden until CoRewardItemFalldown activates it.
        go.SetActive(false);
        return new TreasureBox(go, type);
    }

    /// <summary>
    /// 報酬アイテムの複数生成（落下場所指定なし）
    /// </summary>
    /// <param name="type">宝箱の種類</param>
    /// <param name="fallRewardNum">何個落とすか</param>
    /// <returns></returns>
    List<TreasureBox> CreateRewardItems(QmaEnums.RewardRarity type, int fallRewardNum)
    {
        List<int> ignoreIdxList = new List<int>();
        List<TreasureBox> rewardItems = new List<TreasureBox>();

        // Slot 0 goes to the first box and slots 1 to 4 are handed out without repeats, so the
        // retry loop below only ends while an unused slot remains, which holds for up to
        // FallRewardItemMax boxes.
        for (int i = 0; i < fallRewardNum; i++)
        {
            TreasureBox treasure = CreateRewardItem(type);
            rewardItems.Add(treasure);

            if (i == 0) // 最初は一番上。
            {
                treasure.gameObject.transform.position = _falldownPositions[0].position;
                ignoreIdxList.Add(0);
            }
            else  //2つ目以降はランダムに振り分け
            {
                Func<int> fnc = () =>
                {
                    int result = 0;
                    do
                    {
                        // The integer Range excludes its max, so with FallRewardItemMax at 5 this
                        // yields 1 to 4.
                        result = UnityEngine.Random.Range(1, (int)FallRewardItemMax);
                    } while (ignoreIdxList.Contains(result));
                    return result;
                };
                int idx = fnc();
                treasure.gameObject.transform.position = _falldownPositions[idx].position;
                ignoreIdxList.Add(idx);
            }

            if (i < fallRewardNum - 1)
            {
                AnimationEventPropBehavior aep = treasure.gameObject.GetComponent<AnimationEventPropBehavior>();
                aep.AddCallback((ae, param) =>
                {

                });
            }
        }
        return rewardItems;
    }

    /// <summary>
    /// 報酬アイテムを落下させて、光球に変える手続きのコルーチン
    /// </summary>
    /// <param name="fallRewardNum">落ちてくるアイテムの数</param>
    /// <param name="type">落下させたいrarity</param>
    /// <returns></returns>
    public IEnumerator CoFallRewardItem(QmaEnums.RewardRarity type, int fallRewardNum, Callback cb)
    {
        // With zero rewards the callback fires at once and nothing is spawned.
        if (fallRewardNum == 0)
        {
            if (cb != null)
            {
                cb.Invoke();
            }
            yield break;
        }

        // Reset before spawning so WaitEffectEnd counts only the balls from this run.
        _effectEndNum = 0;
        List<TreasureBox> rewardItems = CreateRewardItems(type, fallRewardNum);
        yield return CoEffectSequence(rewardItems, type, () => { });

        // Started separately, so this coroutine ends after the visual sequence while cb fires
        // later, once every ball has arrived.
        StartCoroutine(WaitEffectEnd(fallRewardNum, cb));
    }

    /// <summary>
    /// 報酬をエネミーの位置に生成する。（カード一括アウトで必要）
    /// </summary>
    /// <param name="type">報酬のレアリティ</param>
    /// <param name="fallRewardNum">報酬の数</param>
    /// <param name="enemy">エネミーのコンポーネント</param>
    /// <returns></returns>
    public List<TreasureBox> CreateRewardItemsToEnemy(QmaEnums.RewardRarity type, int fallRewardNum, EnemyBody enemy)
    {
        List<TreasureBox> rewardItems = CreateRewardItems(type, fallRewardNum);
        Vector3 enemyPos = enemy.GetDestroyEffectPosition();
        // Every box is shifted by the same offset, so the first box lands on the enemy's
        // destroy-effect position and the slot layout is kept.
        Vector3 diff = enemyPos - rewardItems[0].gameObject.transform.position;
        for (int i = 0; i < rewardItems.Count; i++)
        {
            rewardItems[i].gameObject.transform.position += diff;
        }
        return rewardItems;
    }

    public IEnumerator CoCreateRewardItemsToEnemy(QmaEnums.RewardRarity type, int fallRewardNum, EnemyBody enemy, Callback cb = null)
    {
        _effectEndNum = 0;
        List<TreasureBox> rewardItems = CreateRewardItemsToEnemy(type, fallRewardNum, enemy);
        yield return CoEffectSequence(rewardItems, type, () => { });
        // Unlike CoFallRewardItem, this waits for the ball count inline, so the coroutine ends
        // only after cb.
        yield return WaitEffectEnd(fallRewardNum, cb);
    }

    /// <summary>
    /// 報酬アイテムの複数生成・ペアレント指定
    /// </summary>
    /// <param name="type">宝箱の種類</param>
    /// <param name="fallRewardNum">何個生成するか</param>
    /// <param name="parent">親にするオブジェクトのトランスフォーム</param>
    /// <returns></returns>
    List<TreasureBox> CreateRewardItemsAndSetParent(QmaEnums.RewardRarity type, int fallRewardNum, Transform parent)
    {
        List<TreasureBox> rewards = CreateRewardItems(type, fallRewardNum);
        for (int i = 0; i < rewards.Count; i++)
        {
            // With worldPositionStays false the local position is kept, so the slot positions set
            // earlier are now read relative to the new parent.
            rewards[i].gameObject.transform.SetParent(parent, false);
        }
        return rewards;
    }

    /// <summary>
    /// 報酬アイテムの複数生成・ペアレント指定のコルーチン
    /// </summary>
    /// <param name="type">報酬の種類</param>
    /// <param name="fallRewardNum">何個生成するか</param>
    /// <param name="parent">親にするオブジェクトのトランスフォーム</param>
    /// <returns></returns>
    public IEnumerator CoCreateRewardItemsAndSetParent(QmaEnums.RewardRarity type, int fallRewardNum, Transform parent, Callback cb)
    {
        List<TreasureBox> rewards = CreateRewardItemsAndSetParent(type, fallRewardNum, parent);
        // Here cb goes to the sequence and runs when each box's falldown ends. The ball counter is
        // neither reset nor awaited.
        yield return CoEffectSequence(rewards, type, cb);
    }

    /// <summary>
    /// 報酬処理から光球を飛ばす処理までの全文コルーチン
    /// </summary>
    /// <param name="rewardItems">生成したアイテムのリスト</param>
    /// <param name="type">報酬のrarity</param>
    /// <param name="cb">コールバックファンクション</param>
    /// <returns></returns>
    public IEnumerator CoEffectSequence(List<TreasureBox> rewardItems, QmaEnums.RewardRarity type, Callback cb)
    {
        yield return CoEffectSequence1(rewardItems, type, cb);
        yield return CoEffectSequence2(rewardItems, type);
    }

    public IEnumerator CoEffectSequence1(List<TreasureBox> rewardItems, QmaEnums.RewardRarity type, Callback cb)
    {
        //落下開始
        {
            int i = 0;
            while (i < rewardItems.Count)
            {
                // StartCoroutine runs up to the first yield at once, so the box is already in
                // _movingRewards before the wait below checks the list.
                StartCoroutine(CoRewardItemFalldown(rewardItems[i], cb));
                yield return new WaitForSeconds(_treasureBoxFallSpan);
                i++;
            }
        }

        // Waits until every box has finished its falldown state.
        yield return new WaitWhile(() =>
        {
            return _movingRewards.Count > 0;
        });

        yield return new WaitForSeconds(_delayTimeOfOpenAnimation);
    }

    public IEnumerator CoEffectSequence2(List<TreasureBox> rewardItems, QmaEnums.RewardRarity type)
    {
        //宝箱の消滅を開始
        var i = 0;
        while (i < rewardItems.Count)
        {
            // Every vanish starts in the same frame, with no stagger.
            StartCoroutine(CoRewardItemVanish(rewardItems[i]));
            i++;
        }

        //光球を生成、落下
        yield return new WaitForSeconds(0.1f);
        // Emission runs separately. The wait below tracks only the vanish animations.
        StartCoroutine(CoEmmitTreasureBall(type, rewardItems));

        yield return new WaitWhile(() =>
        {
            return _movingRewards.Count > 0;
        });
        yield return new WaitForSeconds(_delayTimeOfAllSequenceEnd);
    }


    private IEnumerator CoRewardItemFalldown(TreasureBox reward, Callback cb)
    {
        reward.gameObject.SetActive(true);
        Animator anim = reward.gameObject.GetComponent<Animator>();
        anim.SetTrigger(TriggerName.Falldown);
        // Registered after the trigger and removed once the falldown state ends.
        _movingRewards.Add(reward);
        
        SoundPlayer.PlaySe("SD_T_APPEAR");
        // Magic boxes play an extra sound on top of the normal appear sound.
        if(reward.type == QmaEnums.RewardRarity.Magic) { SoundPlayer.PlaySe("SD_T_RARE_APPEAR1"); }

        yield return Utils.WaitAnimEnd(anim, StateName.Falldown);

        //ここに行くということは落下していってつもなにかにぶつかって消滅を開始したという状態
        cb();
        //vanishは外でやることにする。
        _movingRewards.Remove(reward);
    }

    //光球を生成し、それぞれのデバイスに飛ばす
    private IEnumerator CoEmmitTreasureBall(QmaEnums.RewardRarity type, List<TreasureBox> objList)
    {
        yield return new WaitForSeconds(_ballCreateDelayTime);

        for (int i = 0; i < objList.Count; i++)
        {
            Vector3 startPoint = objList[i].gameObject.transform.position;
            TreasureBallController tbc = _treasureBallManager.Emmit(startPoint);
            // Balls start rising in a stagger. With a spread of 0.1, boxes 0, 1 and 2 wait 0, 0.1
            // and 0.2 seconds.
            tbc._delayTime = _delayTimeOfRiseAnimStart * i;
            tbc._isActive = true;
            tbc._arg = objList[i].type;
            // Runs when a ball arrives. It passes the box rarity stored in _arg to the footer and
            // advances the count that WaitEffectEnd checks.
            tbc._cb = (object rewardType) => {
                PlayTreasureGetAnim();
                _scene.footer.AddItem((QmaEnums.RewardRarity)rewardType);
                _effectEndNum++;
            };
        }
    }

    //宝箱の消滅を開始するコルーチン
    private IEnumerator CoRewardItemVanish(TreasureBox reward)
    {
        Animator anim = reward.gameObject.GetComponent<Animator>();
        anim.Play(StateName.Vanish);
        SoundPlayer.PlaySe("SD_T_VANISH");
        _movingRewards.Add(reward);
        yield return Utils.WaitAnimEnd(anim, StateName.Vanish);
        // The box leaves the moving list when its animation ends, but its GameObject lives on for
        // the ball lifetime before it is destroyed.
        _movingRewards.Remove(reward);

        yield return new WaitForSeconds(_treasureBallManager.BallAliveTime());
        Destroy(reward.gameObject);
    }

    //光球を生成から帰還までの待機を待ち、報酬処理を完了とする。
    private IEnumerator WaitEffectEnd(int fallRewardNum, Callback cb)
    {
        // Checked every frame until enough balls have reported back.
        yield return new WaitWhile(() =>
        {
            // The count is reset by each caller before its sequence starts.
            return _effectEndNum < fallRewardNum;
        });
        if (cb != null) { cb(); }
    }

    public void PlayTreasureGetAnim()
    {
        _scene.footer.PlayTreasureGetAnim();
    }
}
