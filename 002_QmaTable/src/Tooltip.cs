/*
 * Shows one speech-balloon description beside a target RectTransform on a canvas, with a static
 * `_instance` so that a new tooltip destroys the previous one in `Awake`. `Create` clones the
 * prefab and calls `SetParameter`, which resolves a `TooltipDisplayArea`, places the object at the
 * target and forces a layout rebuild. It then starts `CoAdjustPosition`, which at end of frame
 * flips the balloon below the target if its top would pass the area's top, and slides it sideways
 * to stay inside the area. After that, `Update` closes the tooltip on a touch that begins off the
 * balloon's collider or on any touch move. `LateUpdate` closes it when the target is destroyed
 * and, in follow mode, keeps it on the target's top or bottom edge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Tooltip : MonoBehaviour
{
    #region 定数・列挙子

    /// <summary> Tooltipプレファブのアセットパス </summary>
    static readonly string TooltipPrefabPath = "SceneData/Common/Tooltip.prefab";

    /// <summary> 吹き出しの方向タイプ </summary>
    enum DispType
    {
        Upper,  // 上向き
        Bottom, // 下向き
    }

    #endregion

    #region メンバ定義

    /// <summary> インスタンス管理 </summary>
    private static Tooltip _instance;
    /// <summary> 吹き出し側の情報 </summary>
    [SerializeField]
    private RectTransform _rtBalloon;
    /// <summary> テキスト領域の矩形 </summary>
    [SerializeField]
    private RectTransform _rtTextArea;
    /// <summary> 説明文 </summary>
    [SerializeField]
    private TextMeshProUGUI _description;
    /// <summary> ポップ制御アニメータ </summary>
    [SerializeField]
    private Animator _animPop;
    /// <summary> 表示領域の矩形情報 </summary>
    private RectTransform _rtDispArea;
    /// <summary> 吹き出しのコライダー </summary>
    private Collider2D _collider;
    /// <summary> Tooltip表示領域を管理するコンポーネント </summary>
    private TooltipDisplayArea _dispArea;
    /// <summary> 親になるキャンバス </summary>
    private Canvas _canvas;
    /// <summary> 対象になる矩形 </summary>
    private RectTransform _rtTarget;
    /// <summary> 初回調整を行ったか </summary>
    private bool _execFirstAdjust;
    /// <summary> 追従対象のTransform位置にあわせる </summary>
    private bool _followTargetTransform;
    /// <summary> 前回の対象Tr位置 </summary>
    private Vector3 _prevTargetPos = Vector3.zero;
    /// <summary> 吹き出しの方向 </summary>
	private DispType _dispType;

    #endregion

    #region プロパティ

    #endregion

    #region publicメソッド

    /// <summary>
    /// 生成(1)(通常用)
    /// </summary>
    /// <param name="rectTransform">対象になるRectTransformコンポーネント</param>
    /// <param name="dispArea">表示領域(null時は自動取得を行う)</param>
    /// <param name="canvas">親になるキャンバス</param>
    /// <param name="description">説明文</param>
    /// <returns>インスタンス</returns>
    public static Tooltip Create(RectTransform rectTransform, TooltipDisplayArea dispArea, Canvas canvas, string description)
	{
        // When the prefab is active, the clone's Awake runs inside Instantiate, so any previous
        // tooltip is already scheduled for destruction before the new one gets its parameters.
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(TooltipPrefabPath);
        GameObject tgtNew = GameObject.Instantiate(prefab) as GameObject;
        Tooltip tooltip = tgtNew.GetComponent<Tooltip>();
        // Uses the first overload, so follow mode comes from the display area's
        // enableFollowTransform setting.
        tooltip.SetParameter(rectTransform, dispArea, canvas, description);
		return tooltip;
	}

    /// <summary>
    /// 表示を消す
    /// </summary>
    public static void Hide()
    {
        // Hide does nothing when no tooltip is open.
        if (_instance == null)
        {
            return;
        }
        _instance.Delete();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // インスタンス破棄
        if (_instance != null)
        {
            // Only one tooltip may exist at a time, so a newly created one replaces the old one.
            GameObject.Destroy(_instance.gameObject);
        }
        _instance = this;
        // The balloon's collider is the only hit that keeps the tooltip open in Update.
        _collider = _rtBalloon.gameObject.GetComponent<Collider2D>();
        // 効果音
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

    }

    /// <summary>
    /// 破棄時
    /// </summary>
    private void OnDestroy()
    {
        // Destroy is deferred, so the replaced tooltip's OnDestroy runs after the new Awake has
        // already set _instance; this check keeps it from clearing the reference to the newer
        // tooltip.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        if (_instance == null)
        {
            return;
        }

        // The world conversion below uses the canvas's worldCamera, so the canvas needs a camera
        // assigned.
        QMAInput.TouchInfo info = QMAInput.GetSingleTouch();
        if (info != null)
        {
            if (info.phase == TouchPhase.Began)
            {
                // A touch that starts on the balloon keeps it open, and a touch that starts
                // anywhere else closes it; a drag (Moved) always closes it, for example when the
                // user scrolls.
                Collider2D col = Physics2D.OverlapPoint(_canvas.worldCamera.ScreenToWorldPoint(info.currentPosition));
                if (col != null && col == _collider)
                {
                    return;
                }
                // 範囲外：削除
                this.Delete();
            }
            else if (info.phase == TouchPhase.Moved)
            {
                // 削除
                this.Delete();
            }
        }
    }

    /// <summary>
    /// 遅延更新
    /// </summary>
    private void LateUpdate()
    {
        if (_instance == null)
        {
            return;
        }
        // Unity reports a destroyed target as null, so the tooltip closes together with its
        // target.
        if (_rtTarget == null)
        {
            this.Delete();
            return;
        }
        // Waits for the first adjustment because _dispType is only decided in AdjustVertical. For
        // example, a target 100 high with lossyScale.y 0.01 gives diffY 0.5, so the object sits
        // 0.5 above the target's pivot (Upper) or 0.5 below it (Bottom).
        if (_followTargetTransform && _execFirstAdjust)
        {
            Vector3 pos = _rtTarget.position;
            Rect rc = _rtTarget.rect;
            float diffY = rc.height * 0.5f * _rtTarget.lossyScale.y;
            if (_dispType == DispType.Upper)
            {
                pos.y += diffY;
            }
            else
            {
                pos.y -= diffY;
            }
            this.gameObject.transform.position = pos;
        }
	}
    /// <summary>
    /// 削除
    /// </summary>
    private void Delete()
    {
        // Clearing _instance right away makes Update and LateUpdate return early for the rest of
        // this frame, since Destroy only takes effect later.
        GameObject.Destroy(_instance.gameObject);
        _instance = null;
    }

    /// <summary>
    /// 初期情報を設定(1)
    /// </summary>
    /// <param name="rectTransform">対象になるRectTransformコンポーネント</param>
    /// <param name="dispArea">表示領域(null時は自動取得を行う)</param>
    /// <param name="canvas">親になるキャンバス</param>
    /// <param name="description">説明文</param>
    public void SetParameter(RectTransform rectTransform, TooltipDisplayArea dispArea, Canvas canvas, string description)
    {
        _rtTarget = rectTransform;
        _canvas = canvas;
        _description.text = description;
        // With no area given, the canvas's own TooltipDisplayArea is used, and one is added to the
        // canvas if it has none.
        if (dispArea == null)
        {
            TooltipDisplayArea displayArea = canvas.gameObject.GetComponent<TooltipDisplayArea>();
            if (displayArea == null)
            {
                displayArea = canvas.gameObject.AddComponent<TooltipDisplayArea>();
            }
            _dispArea = displayArea;
        }
        else
        {
            _dispArea = dispArea;
        }
        _rtDispArea = _dispArea.GetComponent<RectTransform>();
        // Only this overload can turn on follow mode.
        _followTargetTransform = _dispArea.enableFollowTransform;
        // The tooltip is parented to the canvas before it is positioned, so the world position set
        // next is kept.
        this.gameObject.transform.SetParent(_canvas.transform, false);

        FollowTargetTransform();

        // 生成を行った後に即座に強制再計算させることで
        // バルーンのRectSizeを限りなく正確に取れるようにする。
        ForceRebuildLayout();
    }

    /// <summary>
    /// 対象Trの位置にあわせる
    /// </summary>
    public void FollowTargetTransform()
    {
        // Places the object at the target's top centre whatever its pivot. Example: a target of
        // 200x80 with canvas scale 0.01 and pivot (0.5,0.5) at (1,2) gives adjW 2 and adjH 0.8, so
        // x = 1+1-1 = 1 and y = 2+0.8-0.4 = 2.4.
        float adjWidth = _rtTarget.rect.width * _canvas.transform.lossyScale.x;
        float adjHeight = _rtTarget.rect.height * _canvas.transform.lossyScale.y;
        Vector3 v = _rtTarget.position;
        v.x += adjWidth * 0.5f;
        v.y += adjHeight;
        // 表示領域外で生成が行われる場合の轍回避として固定値を入れておく
        v.z = +10000.0f;
        // 吹き出しのピボットにあわせた位置を取得
        v.x -= adjWidth * _rtTarget.pivot.x;
        // The temporary z of 10000 lasts only until CoAdjustPosition replaces it with the parent's
        // z at end of frame.
        v.y -= adjHeight * _rtTarget.pivot.y;
        this.gameObject.transform.position = v;
    }

    /// <summary>
    /// 初期情報を設定()
    /// </summary>
    /// <param name="rectTransform">対象になるRectTransformコンポーネント</param>
    /// <param name="adjustWorldSize">指定サイズ分だけ対象Trから相対オフセットを設ける(原点は上にあわせる)</param>
    /// <param name="dispArea">表示領域(null時は自動取得を行う)</param>
    /// <param name="canvas">親になるキャンバス</param>
    /// <param name="description">説明文</param>
    public void SetParameter(RectTransform rectTransform, Vector2 adjustWorldSize, TooltipDisplayArea dispArea, Canvas canvas, string description)
    {
        _rtTarget = rectTransform;
        _canvas = canvas;
        _description.text = description;
		// This overload never follows the target, whatever the display area says.
		_followTargetTransform = false;

        if (dispArea == null)
        {
            TooltipDisplayArea displayArea = null;
            // ScrollRectの場合、Contentが無限ViewになるのでScrollRect.gameObject.GetComponentInChildrenを呼んでも
            // 正し親が拾えない(と思われる)のでこのような実装に
            displayArea = _rtTarget.GetComponentInParent<TooltipDisplayArea>();
            if (displayArea == null)
            {
                ScrollRect rect = _rtTarget.GetComponentInParent<ScrollRect>();
                if (rect != null)
                {
                    Transform trView = rect.transform.Find("Viewport");
                    if (trView != null)
                    {
                        displayArea = trView.GetComponent<TooltipDisplayArea>();
                        if (displayArea == null)
                        {
                            displayArea = trView.gameObject.AddComponent<TooltipDisplayArea>();
                        }
                    }
                }
            }

            if (displayArea == null)
            {
                displayArea = canvas.gameObject.GetComponent<TooltipDisplayArea>();
                if (displayArea == null)
                {
                    displayArea = canvas.gameObject.AddComponent<TooltipDisplayArea>();
                }
            }
            _dispArea = displayArea;
        }
        else
        {

            _dispArea = dispArea;
        }

        // The area's RectTransform gives the bounds that AdjustVertical and AdjustHorizontal clamp
        // against.
        _rtDispArea = _dispArea.GetComponent<RectTransform>();

        this.gameObject.transform.SetParent(_canvas.transform, false);
        // The offset is scaled by the canvas, so adjustWorldSize (10,50) at canvas scale 0.01
        // moves the tooltip +0.1 and +0.5 from the target's pivot.
        Vector3 v = _rtTarget.position;
        v.x += adjustWorldSize.x * _canvas.transform.lossyScale.x;
        v.y += adjustWorldSize.y * _canvas.transform.lossyScale.y;
        // 表示領域外で生成が行われる場合の轍回避として固定値を入れておく
        v.z = +10000.0f;
        this.gameObject.transform.position = v;

        // 生成を行った後に即座に強制再計算させることで
        // バルーンのRectSizeを限りなく正確に取れるようにする。
        ForceRebuildLayout();
    }

    /// <summary>
    /// レイアウト計算行いつつ描画計算処理を行う
    /// </summary>
    private void ForceRebuildLayout()
	{
        // Rebuilding the balloon's layout and the canvases first lets the balloon rect match its
        // text before it is measured; StartCoroutine needs an active GameObject.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rtBalloon);
        Canvas.ForceUpdateCanvases();
        StartCoroutine(CoAdjustPosition());
    }

    /// <summary>
    /// 位置調整を行う
    /// </summary>
    /// <returns>コルーチン</returns>
    private IEnumerator CoAdjustPosition()
    {
        // レイアウトの計算がLateUpdateで行われているため
        // EndOfFrame後処理で計算を行わせる
        yield return new WaitForEndOfFrame();

        // 吹き出しが常に手前になるようにz位置を調整
        Vector3 gameObjPos = this.gameObject.transform.position;
        // The tooltip takes the z of its parent canvas.
        gameObjPos.z = this.gameObject.transform.parent.position.z;
        this.gameObject.transform.position = gameObjPos;
        // Vertical runs first because it may move the whole object, and that moves the balloon;
        // Horizontal then measures the balloon where it ended up.
        AdjustVertical();
        AdjustHorizontal();

        // 1度処理を行ったことにする
        _execFirstAdjust = true;
    }

    /// <summary>
    /// 縦方向位置を調整
    /// </summary>
    private void AdjustVertical()
    {
        // 矩形領域情報を算出
        float heightRect = _rtDispArea.rect.height * 0.5f * _rtDispArea.transform.lossyScale.y;
        // 吹き出しのy方向最大値
        float balloonMaxPositionY = _rtBalloon.position.y + _rtBalloon.rect.height * _rtBalloon.lossyScale.y;
        // 矩形y方向上限値
        float dispAreaMaxPositionY = _rtDispArea.position.y + heightRect;
        // 上に吹き出しを表示するか
        string animeName = "upper";
		_dispType = DispType.Upper;
        // Treats the balloon's top as its position plus its full scaled height, and the area's top
        // as its centre plus half its height. Example: an area at y 0, height 1000 and scale 0.01
        // has its top at 5; a balloon at 4.5 with height 80 reaches 5.3, so it flips to Bottom at
        // the target's pivot minus half the target's height.
        if (balloonMaxPositionY >= dispAreaMaxPositionY)
        {
            Vector3 v = _rtTarget.position;
            v.y -= _rtTarget.rect.height * 0.5f * _rtTarget.lossyScale.y;
            this.gameObject.transform.position = v;
            animeName = "bottom";
            _dispType = DispType.Bottom;
        }
        // The pop animation is triggered only on the first adjustment.
        if (!_execFirstAdjust)
        {
            _animPop.SetTrigger(animeName);
        }
    }

    /// <summary>
	/// 横方向位置を調整
	/// </summary>
	private void AdjustHorizontal()
	{
		// Both values are half of the scaled widths, even though they are named for heights.
		float balloonHeightHalf = _rtBalloon.rect.width * 0.5f * _rtBalloon.lossyScale.x;
		float dispAreaHeightHalf = _rtDispArea.rect.width * 0.5f * _rtDispArea.lossyScale.x;

		// 吹き出しの左右それぞれの端を算出する
		float balloonLeftEndPos = _rtBalloon.position.x - balloonHeightHalf;
		float dispAreaLeftEndPos = _rtDispArea.position.x - dispAreaHeightHalf;
		float balloonRightEndPos = _rtBalloon.position.x + balloonHeightHalf;
		float dispAreaRightEndPos = _rtDispArea.position.x + dispAreaHeightHalf;

        // 矩形からはみ出した場合のズレを算出
        Vector3 vec = _rtBalloon.position;

        // Both edge checks use the unshifted balloon edges. Example: with area edges at [-5,5], a
        // balloon centred at 4.2 with half-width 1.5 has its right edge at 5.7, so it shifts by
        // -0.7 to 3.5.
        if (balloonLeftEndPos < dispAreaLeftEndPos)
		{
			// 吹き出しが表示領域の左端よりはみ出た時
            vec.x -= (balloonLeftEndPos - dispAreaLeftEndPos);
		}
		if (balloonRightEndPos > dispAreaRightEndPos)
		{
			// 吹き出しが表示領域の右端よりはみ出た時
			vec.x -= (balloonRightEndPos - dispAreaRightEndPos);
		}
        // Only the balloon child moves; the root object stays anchored to the target.
        _rtBalloon.position = vec;
    }

	#endregion

}
