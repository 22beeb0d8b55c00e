/*
 * Holds debug panel references and static flags for the gameplay scene. Its query properties all
 * return false and its setters discard their input, so callers read every debug option as off. Its
 * one effect is restoring Time.timeScale to 1 when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>ゲーム中のデバッグ制御クラス</summary>
public class GamePlayDebug : MonoBehaviour
{
    #region public

    [SerializeField] GameObject m_PageTop;
    [SerializeField] GameObject m_Status;
    [SerializeField] Toggle m_TglSkipQuiz;
    [SerializeField] Text m_TxtStatus;

    #endregion

    #region private
    
    /// <summary>
    /// Static, so shared by every instance and kept across scene loads.
    /// </summary>
    static bool open_page = false;
    static bool skip_quiz = false;
    static bool disp_status = false; 
    static bool use_sp_gauge_full = false;

    GamePlayScene m_Scene;

    bool m_DestroyPlayer; // プレイヤーを倒す
    bool m_DestroyEnemy; // 敵を倒す

    #endregion public

    #region MonoBehaviour

    // 初期化
    void Start()
    {
    }

    // 毎フレーム更新
    void Update()
    {
    }

    void OnDisable()
    {
        // Returns the game to normal speed whenever this component is disabled or its object is
        // destroyed.
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Always false, so quizzes are never skipped through this flag.
    /// </summary>
    public bool isSkipQuiz
    {
        get { return false; }
    }

    public bool destroyEnemy
    {
        get { return false; }
        set { }
    }

    public bool destroyPlayer
    {
        get { return false; }
        set { }
    }

    public bool isUseSpGaugeFullDebug
    {
        get { return false; }
    }

    public void OnPageEnable(Toggle toggle)
    {
    }

    public void OnDebugEnemyDestroy()
    {
    }

    public void OnDebugChangeSpeed(Toggle toggle)
    {
    }

    public void OnDebugDestroyPlayer()
    {
    }

    public void OnDebugSpGaugeMax()
    {
    }

    public void OnDebugStatusDispAlways(Toggle tgl)
    {
    }

    #endregion

}
