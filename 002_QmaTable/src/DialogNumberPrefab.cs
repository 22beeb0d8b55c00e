/*
 * A modal dialog lets the player pick a count with plus/minus buttons or a slider, shows the
 * item's thumbnail, and reports the result through a callback before destroying itself. One of the
 * two initializers must run first. It seeds the count, sets the slider range, rebinds the buttons
 * with the bounds captured in their lambdas, and registers the back key. The buttons and the
 * slider both write to nowCnt and the label. Closing by button or back key unregisters the key,
 * calls the callback, plays a sound and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Thumbnail;
/// <summary>
/// 数値入力ダイアログ
/// </summary>
public class DialogNumberPrefab : MonoBehaviour
{
    [SerializeField, ObjNullChecker.NotNull]
    private Button closeButton = null;
    [SerializeField, ObjNullChecker.NotNull]
    private Button okButton = null;
    [SerializeField, ObjNullChecker.NotNull]
    private Button plusButton = null;
    [SerializeField, ObjNullChecker.NotNull]
    private Button minusButton = null;
    [SerializeField, ObjNullChecker.NotNull]
    private Slider slider = null;
    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI countText = null;
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject thumbnailPosition = null;

    /// <summary>
    /// Holds the count shown in countText. Both the buttons and the slider update it, and it is
    /// passed to the callback on close.
    /// </summary>
    uint nowCnt = 0;
    /// <summary>
    /// _isClose is true when the dialog is dismissed with the close button or the back key, and
    /// false when it is confirmed with OK.
    /// </summary>
    public delegate void CloseCallback(bool _isClose, uint _cnt);

    CloseCallback endCallback = null;

    /// <summary>
    /// backKeyEvent is registered with BackKeyManager under this key, and the same key is
    /// unregistered on close.
    /// </summary>
    private string BACK_KEY = "DialogNumberPrefabBackKey";

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="_qmaItemInstanceData"></param>
    /// <param name="_defaultCnt"></param>
    /// <param name="_endCallback"></param>
    public void InitializeFromInstance(QmaItemInstanceData _qmaItemInstanceData, uint _defaultCnt, CloseCallback _endCallback)
    {
        nowCnt = _defaultCnt;
        countText.text = "" + nowCnt;
        endCallback = _endCallback;

        slider.minValue = 0;
        // The slider runs from 0 to the item's Num.
        slider.maxValue = _qmaItemInstanceData.Num;
        slider.value = nowCnt;

        // Each button's listeners are removed before one is added, so a repeat initialization does
        // not stack duplicate handlers on them.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => onTapCloseEvent(true));
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() => onTapCloseEvent(false));
        plusButton.onClick.RemoveAllListeners();
        // The bounds are captured here, so onTapCount clamps against 0 and the item's Num.
        plusButton.onClick.AddListener(() => onTapCount(true,0,_qmaItemInstanceData.Num));
        minusButton.onClick.RemoveAllListeners();
        minusButton.onClick.AddListener(() => onTapCount(false,0,_qmaItemInstanceData.Num));
        slider.onValueChanged.AddListener(onValuChange);

        // With a Num of 0 or less, the step buttons are disabled. onValuChange is already
        // attached, so any value change caused by setting normalizedValue also updates nowCnt and
        // the label.
        if (_qmaItemInstanceData.Num <= 0)
        {
            plusButton.interactable = false;
            minusButton.interactable = false;
            slider.normalizedValue = 1f;
        }

        //サムネイル
        ItemThumbnail thumbnail = Factory.CreateItemThumbnail(thumbnailPosition.transform);
        thumbnail.SetFromInstance(_qmaItemInstanceData);
        thumbnail.SetInteractable(false);
        thumbnail.buttonState = ItemThumbnail.ButtonState.Get;

        SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY, backKeyEvent);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="_itemDetail"></param>
    /// <param name="_defaultCnt"></param>
    /// <param name="_min"></param>
    /// <param name="_max"></param>
    /// <param name="_endCallback"></param>
    public void InitializeFromDetail(QmaTableTypes.ItemDetail _itemDetail, uint _defaultCnt, uint _min, uint _max, CloseCallback _endCallback)
    {
        nowCnt = _defaultCnt;
        countText.text = "" + nowCnt;
        endCallback = _endCallback;

        // Unlike the instance variant, the caller supplies the range.
        slider.minValue = _min;
        slider.maxValue = _max;
        slider.value = nowCnt;

        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => onTapCloseEvent(true));
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() => onTapCloseEvent(false));
        plusButton.onClick.RemoveAllListeners();
        plusButton.onClick.AddListener(() => onTapCount(true, _min, _max));
        minusButton.onClick.RemoveAllListeners();
        minusButton.onClick.AddListener(() => onTapCount(false, _min, _max));
        slider.onValueChanged.AddListener(onValuChange);

        // An empty or inverted range, for example _min 5 and _max 5, disables the step buttons and
        // moves the slider to its maximum end.
        if (_min >= _max)
        {
            plusButton.interactable = false;
            minusButton.interactable = false;
            slider.normalizedValue = 1f;
        }

        //サムネイル
        ItemThumbnail thumbnail = Factory.CreateItemThumbnail(thumbnailPosition.transform);
        thumbnail.SetFromDetail(_itemDetail);
        thumbnail.buttonState = ItemThumbnail.ButtonState.Get;
        thumbnail.thumbnailNameVisible = true;
        

        SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY, backKeyEvent);
    }

    /// <summary>
    /// 増減ボタンイベント
    /// </summary>
    /// <param name="_isPlus">true:＋ false:-</param>
    private void onTapCount(bool _isPlus,uint _min,uint _max)
    {
        // Steps nowCnt by one, then clamps it to _min and _max, and finally to at least 1. The
        // buttons therefore never leave 0 even when _min is 0. For example, with min 0, max 5 and
        // count 1, minus gives 0, which then becomes 1.
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        if (_isPlus)
        {
            nowCnt++;
        }
        else
        {
            nowCnt--;
        }

        if (_min > nowCnt)
        {
            nowCnt = _min;
        }

        if (_max < nowCnt)
        {
            nowCnt = _max;
        }

        if (0 >= nowCnt)
        {
            nowCnt = 1;
        }

        // Setting slider.value fires onValueChanged when the value changes, which runs
        // onValuChange with the same number.
        slider.value = nowCnt;
        countText.text = "" + nowCnt;
    }

    /// <summary>
    /// ダイアログ終了
    /// </summary>
    /// <param name="_isClose"></param>
    private void onTapCloseEvent(bool _isClose)
    {
        // The key is unregistered before anything else, so BACK_KEY is released on every close
        // path, including the back key itself.
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY);

        // The callback is skipped in three cases: it is null, its Target is null (a static
        // method), or its Target is a destroyed Unity object, which UnityEngine.Object's Equals
        // reports as equal to null.
        if (null != endCallback && null != endCallback.Target && !endCallback.Target.Equals(null))
        {
            endCallback(_isClose, nowCnt);
        }
        if(_isClose)
        {
            SoundPlayer.PlaySe("SD_TEACHER2");
        }
        else
        {
            SoundPlayer.PlaySe("SD_MODE_SELECT");
        }

        // The dialog removes itself, and callers get the result only through the callback.
        Destroy(this.gameObject);
    }

    private void onValuChange(float _value)
    {
        // The float slider value is truncated into the count, so 3.7 becomes 3.
        nowCnt = (uint)_value;
        countText.text = "" + nowCnt;
    }

    private void backKeyEvent()
    {
        // The back key acts like the close button, with _isClose set to true.
        onTapCloseEvent(true);
    }
}
