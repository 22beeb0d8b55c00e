/*
 * Button that shows a price and colours it by whether the user's Magica in the user data cache
 * covers it. Initialize stores the callback, hooks the tap and starts a coroutine that rechecks
 * the balance every second, so the display follows balance changes. Setting Price rechecks at
 * once. A tap with too little Magica shows a red popup, but the callback still gets a Result that
 * carries IsFailed and the price, so the caller decides what happens next.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections;

public class ExecutionButton : MonoBehaviour
{
    /// <summary>
    /// Passed to the callback: IsFailed is true when the balance was short at the last check, and
    /// Price is the price shown.
    /// </summary>
    public struct Result
    {
        public bool IsFailed;
        public uint Price;
    }

    [SerializeField] [ObjNullChecker.NotNull] [Header("Objects")] private TextMeshProUGUI text;
    [SerializeField] [ObjNullChecker.NotNull] private TextMeshProUGUI label;
    [SerializeField] [ObjNullChecker.NotNull] private Button button;
    private uint price = 0;
    private UnityAction<Result> callback;
    private bool missingPointFlg;

    public string Label
    {
        set { label.text = value; }
    }

    public Button Button
    {
        get { return button; }
    }

    public uint Price
    {
        get
        {
            return price;
        }

        set
        {
            price = value;
            updatePrice();
        }
    }

    private void Awake()
    {

    }

    public void Initialize(UnityAction<Result> _callback)
    {
        callback = _callback;
        missingPointFlg = false;
        button.onClick.AddListener(onTapButton);
        updatePrice();

        StartCoroutine("checkPrice");
    }

    /// <summary>
    /// Runs until the object is disabled or destroyed, refreshing the flag and colour once per
    /// second.
    /// </summary>
    private IEnumerator checkPrice()
    {
        while (true)
        {
            updatePrice();
            yield return new WaitForSeconds(1.0f);
        }
    }

    private void updatePrice()
    {
        uint magica = ResponseCacheBase<UserDataCache>.Instance.Get().Magica;
        // An equal balance counts as enough: Magica 100 against price 100 is not missing.
        missingPointFlg = magica < price;
        Color textColor = ColorDefine.Get("DefaultPoint");

        if (missingPointFlg)
        {
            textColor = ColorDefine.Get("MissingPoint");
        }

        text.text = price + string.Empty;
        text.color = textColor;
    }

    private void onTapButton()
    {
        // ポイント不足
        if (missingPointFlg)
        {
            PopupMessage popup = ScreenInfo.CreatePopupMessage();
            popup.SetMessage(Master.StringAccessor.Get("NOT_ENOUGH_MAGICA"));
            popup.SetColor(PopupMessage.Color.Red);
        }

        // アクションが設定されていたら実行
        if (callback != null && callback.Target != null && !callback.Target.Equals(null))
        {
            SoundPlayer.PlaySe("SD_MODE_SELECT");
            Result res;
            res.IsFailed = missingPointFlg;
            res.Price = price;
            callback(res);
        }
    }
}
