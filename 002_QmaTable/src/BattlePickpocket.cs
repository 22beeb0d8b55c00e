/*
 * Runs a roadside event where the player is asked whether to help. Start hides the success and
 * failure objects and waits for the base start. It then spawns an NPC from a prefab under npcRoot,
 * waits for its model to load and puts it at the start point. Only then does it launch the
 * scenario coroutine. The scenario plays a walk-then-neutral camera beat, shows a two-option
 * choice and ends the event through Exit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// イベントバトル・すれ違いざまにスリ
/// </summary>
public class BattlePickpocket : BattleEventBase
{
    [SerializeField] private Canvas uiCanvas;
    [SerializeField] private GameFlyText flytext;
    [SerializeField] private Transform transFlyTextPlayer;
    [SerializeField] private Transform transFlyTextEnemy;
    [Header("NPC移動開始・終了位置")]
    [SerializeField] private Transform posNpcStart;
    [SerializeField] private Transform posNpcEnd;
    [SerializeField] private GameObject npcRoot;
    [SerializeField] private GameObject prefabNpc;
    [SerializeField, Space(20)] private GameObject objSuccess;   // スリ成功
    [SerializeField] private GameObject objFailed;     // スリ失敗

    private int cntResult;
    private int cntHit;
    private int damage;
    private EnemyBody m_NpcEb;

    [Header("イベントパターン")]
    [SerializeField] private Pattern pattern;
    /// <summary>
    /// イベントパターン
    /// </summary>
    public enum Pattern
    {
    }


    IEnumerator Start()
    {
        objSuccess.SetActive(false);
        objFailed.SetActive(false);

        yield return base.Start(); // ★重要

        // The instance is parented with worldPositionStays false and gets its model loaded first;
        // it is moved to posNpcStart only after CoEnemyLoad finishes, so the start position is
        // applied to the loaded body.
        m_NpcEb = Object.Instantiate(prefabNpc.gameObject).GetComponent<EnemyBody>();
        m_NpcEb.transform.SetParent(npcRoot.transform, false);
        yield return m_NpcEb.CoLoadEnemy("Enemies/boss_001");
        m_NpcEb.transform.position = posNpcStart.position;

        // The scenario runs as its own coroutine so Start itself ends here.
        StartCoroutine(co_scenario());
    }


    IEnumerator co_scenario()
    {
        stage.stageCamera.SetCameraModeNormalPlayer();
        stage.WalkScene();
        // A single end-of-frame wait separates WalkScene from NeutralScene.
        yield return new WaitForEndOfFrame();
        stage.NeutralScene();
        yield return new WaitForSeconds(2.0f);

        {
            bool bOpen = false;

            string[] choices = { "助ける", "助けない" };

            CoroutineOutParameter<EventChoices.ChoiceState> result = new CoroutineOutParameter<EventChoices.ChoiceState>();
            // The choice coroutine writes its outcome into result.output, which is read only after
            // it has finished; Choice2 is passed alongside the 15f value.
            yield return CoExecChoices(transform, "助けますか？", choices, 15f, EventChoices.ChoiceState.Choice2, result);
            // Only Choice1, the first label in choices, sets bOpen; any other outcome takes the
            // branch below.
            if (result.output == EventChoices.ChoiceState.Choice1)
            {
                bOpen = true;
            }

            if (!bOpen)
            {
                // イベント終了
                stage.stageCamera.SetCameraModeNormalPlayer();
                stage.WalkScene();
                yield return new WaitForEndOfFrame();
                stage.NeutralScene();

                Exit();
            }
        }


        Exit();
    }


    /// <summary>
    /// フライテキスト作成
    /// </summary>
    /// <param name="message"></param>
    /// <param name="bPosPlayer"></param>
    /// <returns></returns>
    private GameObject FlyText(string message, bool bPosPlayer)
    {
        // The anchor transform is chosen by bPosPlayer: the player anchor when true, the enemy
        // anchor otherwise.
        return GameFlyText.Create(flytext, Vector3.zero,
                                         bPosPlayer ? transFlyTextPlayer : transFlyTextEnemy,
                                         message,
                                         "damage", 0, false, false).gameObject;
    }


}
