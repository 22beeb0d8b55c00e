/*
 * Speech bubble for an answer, driven by the Animator bools "in" and "out". Awake sets "out" so
 * the bubble starts closed. Play sets the text and calls In; a positive time makes In start a
 * coroutine that calls Out after that delay. SetPosition turns a world point seen by a model
 * camera into an anchored position on the canvas, allowing for the screen size and the offsets
 * reported by AspectRatioKeeperManager. IsVisible judges visibility by local scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FukidashiAnswer : MonoBehaviour
{
    [SerializeField] [ObjNullChecker.NotNull] [Header("GameObject")] private Text text;
    [SerializeField] [ObjNullChecker.NotNull] private Animator controller;
    [SerializeField] [ObjNullChecker.NotNull] private GameObject checkMark;
    [SerializeField] [ObjNullChecker.NotNull] private Canvas canvas;
    [SerializeField] [ObjNullChecker.NotNull] private RectTransform rootTransform;

    [SerializeField] [Header("Option")] private bool enableCheckMark = true;

    /** [プロパティ] チェックマークを表示するか */
    public bool EnableCheckMark
    {
        get { return enableCheckMark; }
        set
        {
            enableCheckMark = value;
            // Applies at once, so the check mark follows the property without waiting for any
            // other call.
            checkMark.SetActive(enableCheckMark);
        }
    }

	// スタート前の初期化
	void Awake ()
    {
        Out();
    }

    //-------------------------------
    // [SetText]
    // @param   _text   表示テキスト
    // @return  なし
    //-------------------------------
    public void SetText(string _text)
    {
        text.text = _text;
    }

    //-------------------------------
    // [In]
    // @param   _outTime    戻るまでの時間(0は戻らない)
    // @return  なし
    //-------------------------------
    public void In(float _outTime = 0)
    {
        controller.SetBool("in", true);
        if(_outTime > 0)
        {
            // Every call with a positive time starts its own timer and none are stopped, so a
            // shorter timer from an earlier call can close the bubble first.
            IEnumerator co = checkOut(_outTime);
            StartCoroutine(co);
        }
    }

    //-------------------------------
    // [Out]
    // @param   なし
    // @return  なし
    //-------------------------------
    public void Out()
    {
        controller.SetBool("out", true);
    }

    //-------------------------------
    // [Play]
    // @param   _text    吹き出しに表示するテキスト
    // @param   _outTime 吹き出しを表示してから戻るまでの時間　0以下は戻らない
    // @return  なし
    //-------------------------------
    public void Play(string _text, float _outTime = 0)
    {
        SetText(_text);
        In(_outTime);
    }
    
    //-------------------------------
    // [SetPosition]
    // @param   _worldPosition  世界座標
    // @param   _modelCamera    モデルを映すカメラ
    // @return  なし
    //-------------------------------
    public void SetPosition(Vector3 _worldPosition, Camera _modelCamera)
    {
        AspectRatioKeeperManager.Info info = AspectRatioKeeperManager.GetInfo();

        // CanvasのRectTransformを取得
        RectTransform uguiTransform = canvas.GetComponent<RectTransform>();

        // UI画面のサイズ
        Vector2 uguiSize = uguiTransform.sizeDelta;
        RectTransform selfRect = this.gameObject.GetComponent<RectTransform>();
        Vector3 pos = _modelCamera.WorldToScreenPoint(_worldPosition);
        
        // Subtracts info.m_SpaceW2 and m_SpaceH2 from the screen point before dividing by screenW
        // and screenH to get a 0 to 1 fraction.
        pos.x -= info.m_SpaceW2;
        pos.y -= info.m_SpaceH2;

        Vector3 viewportPosition = new Vector3(pos.x / info.screenW, pos.y / info.screenH, 0);
        // Maps the fraction to canvas units centred on the middle; a size of (1080, 1920) and
        // fraction (0.5, 0.25) give (0, -480).
        Vector2 localPosition = new Vector3(uguiSize.x * viewportPosition.x - (uguiSize.x * 0.5f), uguiSize.y * viewportPosition.y - (uguiSize.y * 0.5f));

        // 微調整
        localPosition -= rootTransform.anchoredPosition;

        // 設定
        selfRect.anchoredPosition = localPosition;
    }
    
    public bool IsVisible()
    {
        bool ret = false;
        Vector3 scale = this.gameObject.transform.localScale;
        // Visible when the product of the x and y scales is positive: a zero scale counts as
        // hidden, while two negative scales count as visible.
        ret = scale.x * scale.y > 0;
        return ret;
    }

    private IEnumerator checkOut(float _time)
    {
        yield return new WaitForSeconds(_time);
        Out();
    }
}
