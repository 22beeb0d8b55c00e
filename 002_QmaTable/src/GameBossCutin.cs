/*
 * Plays the boss cut-in. Create loads the prefab into the canvas, moves the enemy body under
 * boss_root, puts it on the cut-in layer, starts its CutIn animation and fills in the name and
 * subtitle. Start then runs a coroutine that waits for the animation to end, calls the parent
 * callback and marks the cut-in finished. Skip reaches the same finished state early and clears
 * the callback. CoWaitAnimation lets callers yield until either of these happens.
 */
using System.Collections;
using GameObjectExtensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボスカットイン
/// </summary>
public class GameBossCutin : MonoBehaviour
{
    /// <summary>
    /// アニメーション
    /// </summary>
    [SerializeField]
    private Animator _anim;

    /// <summary>
    /// ゲームプレイシーン
    /// </summary>
    private GamePlayScene _scene;

    /// <summary>
    /// 親クラスへのコールバック
    /// </summary>
    private ReturnParentCallback _cb;

    /// <summary>
    /// アニメーションの再生が終了したか
    /// </summary>
    private bool _isAnimEnd = false;

    /// <summary>
    /// プロパティ: 親クラスへのコールバック
    /// </summary>
    public ReturnParentCallback callback { set { _cb = value; } }

    /// <summary>
    /// 親オブジェクトへコールバックするための型
    /// </summary>
    public delegate void ReturnParentCallback();

    void Awake()
    {
        // Takes the first GamePlayScene in the scene; if there is none, the index throws.
        GamePlayScene[] obj = FindObjectsOfType<GamePlayScene>();
        _scene = obj[0];
    }

	/// <summary>
	/// 演出開始
	/// </summary>
	void Start()
    {
        StartCoroutine(CoPlayAnimation());
    }

    /// <summary>
    /// 生成
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="enemyBody"></param>
    /// <param name="monsterDetail"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public static GameBossCutin Create(Canvas canvas, EnemyBody enemyBody
                             , QmaTableTypes.DungeonMonsterDetail monsterDetail
                             , ReturnParentCallback callback)
    {
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>("SceneData/Quiz/BossCutin/BossCutin.prefab");

        // 生成
        GameObject createObj = Instantiate(prefab) as GameObject;
        // Passing false keeps the prefab's local layout inside the canvas.
        createObj.transform.SetParent(canvas.transform, false);

        // 表示モデル設定
        var p = enemyBody.transform.parent;
        // The enemy body is reparented under the prefab's boss_root child with its local transform
        // kept, so it appears inside the cut-in. Layer 5 set just below is Unity's built-in UI
        // layer.
        enemyBody.transform.SetParent(createObj.transform.Find("boss_root"), false);

        // シーン上のレイヤー保存
        var orgLayer = enemyBody.gameObject.layer;

        // カットイン用レイヤーに変更
        enemyBody.gameObject.SetLayerRecursively(5);

        // 再生
        enemyBody.Play(EnemyBody.Anime.CutIn);

        // 表示
        createObj.transform.Find("Text/BossName").GetComponent<Text>().text = monsterDetail.name;
        // The boss name and the subtitle text both come from the monster detail record.
        createObj.transform.Find("Text/SubTitle").GetComponent<Text>().text = monsterDetail.cutin;

        GameBossCutin cmp = createObj.GetComponent<GameBossCutin>();
        cmp.callback = callback;
        return cmp;
    }

    /// <summary>
    /// 演出コルーチン
    /// </summary>
    /// <returns></returns>
    IEnumerator CoPlayAnimation()
    {
        // The callback fires only after the animation on this object has ended, and _isAnimEnd is
        // set after the callback returns.
        yield return Utils.WaitAnimEnd(gameObject);

        if (_cb != null)
        {
            _cb();
        }
        _isAnimEnd = true;
    }

    /// <summary>
    /// アニメーションが終了するまで待つ
    /// </summary>
    public IEnumerator CoWaitAnimation()
    {
        // Polls once per frame until either the animation has ended or Skip has been called.
        yield return new WaitWhile(() =>
        {
            return !_isAnimEnd;
        });
    }

    /// <summary>
    /// スキップ
    /// </summary>
    public void Skip()
    {
		// Skip fires the skip trigger, calls the callback at once and clears it, so a later end of
		// the animation does not call it again.
		_anim.SetTrigger("skip");

        if (_cb != null)
        {
            _cb();
            _cb = null; // 多重発行しないように
        }

        _isAnimEnd = true;
    }
}
