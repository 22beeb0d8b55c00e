/*
 * Moves the stage camera between preset views, one CameraParameter per CameraMode indexed by the
 * enum value, so m_Parameter needs at least seven entries. Start snaps to Party through
 * InitCamera. SetCameraMode later only stores the new mode and clears latch. Update then eases the
 * viewport rect, the bottom border, the local position and the orthographic size toward the preset
 * until switchTime has passed, snaps exactly and sets latch again. Viewport sizes come from
 * AspectRatioKeeperManager's screen info tested against each preset's aspect limits, and
 * ExecuteInEditMode makes Start and Update run in the editor too.
 */
using System.Collections;
using UnityEngine;

/// <summary>  ゲーム中のカメラ制御クラス  </summary>
[ExecuteInEditMode]
public class GamePlayCamera : MonoBehaviour
{
    #region 構造体
    /// <summary>
    /// Per-mode preset: cameraHKeep is the share of screen height the view keeps, and the two
    /// limits bound the width-to-visible-height ratio CalcViewPort accepts without cropping.
    /// </summary>
    [System.Serializable]
    private struct CameraParameter
    {
        [UnityEngine.Tooltip("カメラ座標")] public Vector3 pos;                 // カメラ座標
        [UnityEngine.Tooltip("カメラサイズ")] public float size;                // カメラサイズ
        [UnityEngine.Tooltip("縦長スクリーン時の最大アスペクトレシオ")]
        // 縦長スクリーン時の最大アスペクトレシオ
        public float cameraHMin;
        [UnityEngine.Tooltip("横長スクリーン時の最大アスペクトレシオ")]
        // 横長スクリーン時の最大アスペクトレシオ
        public float cameraHMax;
        [Range(0.0f, 1.0f), UnityEngine.Tooltip("画面の境目0～1")]
        // 画面の境目0～1
        public float cameraHKeep;
    }
    #endregion // 構造体
    #region 列挙型
    /// <summary>  モード  </summary>
    public enum CameraMode
    {
        Party,  // モンスターパーティカメラ
        Emey,   // モンスターカメラ
        Quiz,   // クイズカメラ
        Player1,// プレイヤー1カメラ
        Player2,// プレイヤー2カメラ
        Player3,// プレイヤー3カメラ
        Player4,// プレイヤー4カメラ
    }
    #endregion // 列挙型

    #region public
    /// <summary>  カメラ  </summary>
    public Camera stageCamera;                                                  // カメラ
    /// <summary>  カメラシェイク  </summary>
    public Animator stageCameraShakeAnimator;                                   // カメラシェイク
    /// <summary>  カメラの親  </summary>
    public Transform stageCameraTrans;                                          // カメラの親
    #endregion // public
    #region inspecotorに表示する変数
    /// <summary>  カメラモード切替時間(sec)  </summary>
    [Header("カメラモード切替時間(sec)")]
    [SerializeField]
    float switchTime = 0.18f;                                                   // カメラモード切替時間(sec)
    #endregion // inspecotorに表示する値
    #region inspecotorで非表示の変数
    #region AspectKeeper用
    /// <summary>  現在の比率(調整用)  </summary>
    [SerializeField]
    private float nowRatio;                                                     // 現在の比率(調整用)
    #endregion
    /// <summary>  モード  </summary>
    [Header("カメラモード")]
    [SerializeField]
    private CameraMode m_Mode = CameraMode.Party;                               // モード
    /// <summary>  カメラパラメータ  </summary>
    [SerializeField]
    private CameraParameter[] m_Parameter;                                      // カメラパラメータ
    /// <summary>  カメラ切り替え完了制御  </summary>
    private bool latch = false;                                                 // カメラ切り替え完了制御
    /// <summary>  切り替え時間カウントタイマー  </summary>
    private float timer = 0f;                                                   // 切り替え時間カウントタイマー
    /// <summary>  画面の高さ調整  </summary>
    private float border = 0f;                                                  // 画面の高さ調整
    #endregion // inspecotorで非表示の変数

    #region プロパティ
    /// <summary>  カメラモード  </summary>
    public CameraMode mode { get { return m_Mode; } }
    #endregion // プロパティ

    #region パラメータ操作
    /// <summary>  パラメータ取得  </summary>
    /// <param name="mode">カメラモード</param>
    /// <returns>指定したモードのパラメータ</returns>
    private CameraParameter GetParameter(CameraMode mode)
    {
        // There is no bounds check, so a mode whose index is past the array's end throws.
        return m_Parameter[(int)mode];
    }
    #endregion // パラメータ操作
    #region コールバック
    /// <summary>  調整用バリデーション  </summary>
    private void OnValidate()
    {
        // Inspector guard: a minimum above its maximum is pulled down to the maximum, so the range
        // test in CalcViewPort is never empty.
        for (int i = 0; i < m_Parameter.Length; ++i)
        {
            if (m_Parameter[i].cameraHMin > m_Parameter[i].cameraHMax)
            {
                m_Parameter[i].cameraHMin = m_Parameter[i].cameraHMax;
            }
        }
    }

    /// <summary>  初期化メソッド  </summary>
    private void Start()
    {
        // Always starts in Party whatever mode was serialized, and InitCamera applies it at once
        // with no easing.
        m_Mode = CameraMode.Party;
        InitCamera();
    }

    /// <summary>  カメラ保アニメーションとか  </summary>
    private void Update()
    {
        // latch false means a switch is in progress; once it is set, Update does nothing until
        // SetCameraMode clears it.
        if (!latch)
        {
            timer += Time.deltaTime;
            // Past switchTime the timer is clamped and every value is set exactly to the preset,
            // removing whatever the easing left over.
            if (timer > switchTime)
            {
                timer = switchTime;
                latch = true;
                var param = GetParameter(m_Mode);
                SetCameraViewport(CalcViewPort(m_Mode), param.cameraHKeep);
                stageCameraTrans.localPosition = CalcTrans(m_Mode);
                stageCamera.orthographicSize = GetParameter(m_Mode).size;
                border = param.cameraHKeep;
            }
            else
            {
                // 時間割合
                float ratio = switchTime == 0f ? 1f : timer / switchTime;
                // Each frame moves the fraction timer/switchTime of the remaining gap, so the
                // motion is not linear: with switchTime 0.18, a frame at timer 0.09 covers half of
                // what is left, and the final snap closes the rest.
                var param = GetParameter(m_Mode);
                // VPポート
                Vector2 newViewPort = CalcViewPort(m_Mode);
                float newBorder = param.cameraHKeep;
                // セットトランス
                Vector3 newPos = CalcTrans(m_Mode);
                // 現在のVPポートを取得
                var viewPort = new Vector2(stageCamera.rect.width, stageCamera.rect.height);
                // 計算
                var nextSize = viewPort + (newViewPort - viewPort) * ratio;
                // border is eased alongside the viewport because SetCameraViewport uses it to
                // place the rect vertically, and GetCurrentH reports it mid-switch.
                border = border + (newBorder - border) * ratio;
                // セット
                SetCameraViewport(nextSize, border);
                // 現在のトランスを取得
                var nextPos = stageCameraTrans.localPosition + (newPos - stageCameraTrans.localPosition) * ratio;
                stageCameraTrans.localPosition = nextPos;
                // 今のサイズを取得
                float nextSize2 = stageCamera.orthographicSize + (param.size - stageCamera.orthographicSize) * ratio;
                stageCamera.orthographicSize = nextSize2;
            }
        }
    }
    #endregion // コールバック

    #region カメラ制御
    /// <summary>  カメラの初期化  </summary>
    private void InitCamera()
    {
        // VPポート
        Vector2 newViewPort = CalcViewPort(m_Mode);
        // 境目
        border = GetParameter(m_Mode).cameraHKeep;
        // 最新の値をセット
        SetCameraViewport(newViewPort, border);
        stageCameraTrans.localPosition = CalcTrans(m_Mode);

        // nowRatio records screen width over visible height, the same quantity CalcViewPort
        // compares with the preset limits.
        AspectRatioKeeperManager.Info mgrInfo = AspectRatioKeeperManager.GetInfo();
        nowRatio = mgrInfo.screenW / (mgrInfo.screenH * border);

        stageCamera.orthographicSize = GetParameter(m_Mode).size;
        // Marks the view as settled so Update does not begin easing from the start-up values.
        latch = true;
    }
    /// <summary>  クイズ時の画面サイズの計算  </summary>
    public Vector2 CalcViewPortQuizMode()
    {
        return CalcViewPort(CameraMode.Quiz);
    }
    /// <summary>  画面サイズの計算  </summary>
    /// <param name="mode">カメラモード</param>
    /// <returns>viewPortの開放幅</returns>
    private Vector2 CalcViewPort(CameraMode mode)
    {
        var param = GetParameter(mode);
        return CalcViewPort(param.cameraHMin, param.cameraHMax, param.cameraHKeep);
    }
    /// <summary>  画面サイズの計算  </summary>
    /// <param name="ratioMin">縦長デバイス最大比</param>
    /// <param name="ratioMax">横長デバイス最大比</param>
    /// <param name="keepH">表示画面の縦幅</param>
    /// <returns>viewPortの開放幅</returns>
    private static Vector2 CalcViewPort(float ratioMin, float ratioMax, float keepH)
    {
        var mgrInfo = AspectRatioKeeperManager.GetInfo();
        Vector2 screenSize = new Vector2(mgrInfo.screenW, mgrInfo.screenH);

        // deviceRatio is width over visible height; a 1080×1920 screen with keepH 0.5 gives 1080 /
        // 960 = 1.125.
        float deviceRatio = screenSize.x / (screenSize.y * keepH);
        var visiableSize = screenSize.y * keepH;

        // Inside the limits the view spans the full width and keepH of the height, scaled by
        // screenH against the real Screen.height.
        if (deviceRatio >= ratioMin && deviceRatio <= ratioMax)
        {
            float height = screenSize.y / Screen.height * keepH;
            return new Vector2(1, height);
        }
        else if (deviceRatio < ratioMin)
        {
            //横幅が足りないケース
            float width = screenSize.x / ratioMin / screenSize.y;
            // With screenW 1080, screenH 1920 and ratioMin 1.5 the height is 1080 / 1.5 / 1920 =
            // 0.375 at full width.
            return new Vector2(1f, width);
        }
        else
        {
            // Too wide: height stays keepH and width becomes visible height × ratioMax / screenW;
            // the 1.125 example with ratioMax 1.0 gives 960 / 1080 ≈ 0.889, which
            // SetCameraViewport then centres.
            float width = visiableSize * ratioMax / screenSize.x;
            return new Vector2(width, keepH);
        }
    }
    /// <summary>  カメラ座標の計算  </summary>
    /// <param name="mode">カメラモード</param>
    /// <returns>座標の平行移動量</returns>
    private Vector3 CalcTrans(CameraMode mode)
    {
        // Same lookup as GetParameter, returning the preset's local position for stageCameraTrans.
        return m_Parameter[(int)mode].pos;
    }

    /// <summary>  カメラのViewPortの設定  </summary>
    /// <param name="size">ViewPortの開放幅</param>
    private void SetCameraViewport(Vector2 size, float under)
    {
        AspectRatioKeeperManager.Info mgrInfo = AspectRatioKeeperManager.GetInfo();
        // under becomes a fraction of the real Screen.height: m_SpaceH1 plus the kept share of
        // screenH.
        under = (mgrInfo.m_SpaceH1 + mgrInfo.screenH * under) / Screen.height;
        // x centres the rect; y normally puts the rect's top at the screen top (1 - size.y), and
        // when under exceeds size.y the expression reduces to 1 - under, lowering the rect so its
        // bottom sits at 1 - under.
        stageCamera.rect = new Rect((1f - size.x) * 0.5f, under > size.y ? 1f - size.y - (under - size.y) : 1f - size.y, size.x, size.y);
    }

    #region カメラモード変更
    /// <summary>  クイズカメラに変更  </summary>
    public void SetCameraModeQuiz()
    {
        SetCameraMode(CameraMode.Quiz);
    }
    /// <summary>  プレイヤーカメラに変更  </summary>
    public void SetCameraModeNormalPlayer()
    {
        SetCameraMode(CameraMode.Party);
    }
    /// <summary>  敵カメラに変更  </summary>
    public void SetCameraModeNormalEnemy()
    {
        SetCameraMode(CameraMode.Emey);
    }
    #endregion
    /// <summary>  カメラの視点位置モードの変更  </summary>
    /// <param name="mode">カメラモード</param>
    public void SetCameraMode(CameraMode mode)
    {
        // Asking for the current mode is ignored, so a switch already in progress is not
        // restarted; otherwise easing starts again from the camera's present values.
        if (m_Mode != mode)
        {
            // 各モードに応じた切替位置へ
            m_Mode = mode;
            latch = false;
            timer = 0f;
        }
    }

    /// <summary>  カメラ切り替え制御の取得(注意！完了制御であり、切り替え中断ではない)  </summary>
    /// <returns>切り替え完了前：false,完了後：true</returns>
    public bool IsCameraLatch()
    {
        // Becomes true on the frame Update snaps to the preset.
        return latch;
    }
    /// <summary>  カメラ切り替えコルーチン  </summary>
    /// <returns>コルーチン</returns>
    public IEnumerator WaitForCameraLatch()
    {
        // Finishes once latch is true, letting a coroutine wait for the frame that snaps the
        // camera.
        yield return new WaitWhile(() => { return !IsCameraLatch(); });
    }

    /// <summary>  カメラ座標計算  </summary>
    /// <param name="pos">元ポジション</param>
    /// <returns>UI座標系に変換した座標情報</returns>
    public Vector3 Stage2UIPosition(Vector3 pos)
    {
        var stageCharaPoint = stageCamera.WorldToScreenPoint(pos);
        // スクリーン座標の座標を計算
        // 左端0から右端1を-1から1に変換
        float px = ((stageCharaPoint.x / Screen.width) - 0.5f) * 2f;
        // 下端0から上端1を-1から1に変換
        float py = ((stageCharaPoint.y / Screen.height) - 0.5f) * 2f;
        // キャンバスのルートで計算
        float aspect = Screen.width / (float)Screen.height;
        const float centerAspect = (9 / (float)16);
        float aspectRate = aspect / centerAspect;  // どんなに縦に長いスクリーンでも適応する
        // On a 9:16 screen such as 1080×1920 the rate is 1 and x spans ±512; a 3:4 screen gives
        // 0.75 / 0.5625 ≈ 1.333 and about ±683, while y always spans ±960 and the screen centre
        // maps to (0, 0).
        px *= 512f * aspectRate;
        py *= 960f;

        return new Vector3(px, py, 0);
    }
    /// <summary>  現在の縦の大きさ比率取得  </summary>
    /// <returns>縦幅比率</returns>
    public float GetCurrentH()
    {
        // During a switch this is the eased value, not the target preset's cameraHKeep.
        return border;
    }
    #endregion // カメラ制御
}
