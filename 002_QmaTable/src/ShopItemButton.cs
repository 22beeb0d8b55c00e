/*
 * Fills in one shop product button: title, description, end time, remaining purchase count, image,
 * and a price label. Each setter drives one label or plate and hides it for certain billing kinds
 * or values; PurchaseKindUnlimited in particular hides the description plate, the end time and the
 * purchase-limit plate. The button and the price label are exposed for the caller to wire up and
 * fill.
 */
using System;
using static Master;
using QmaEnums;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemButton : MonoBehaviour
{
    /// <summary>
    /// 商品の価格表示
    /// </summary>
    public TMPro.TextMeshProUGUI itemPrice { get { return m_textPrice; } }

    /// <summary>
    /// ボタン本体
    /// </summary>
    public Button button { get { return m_button; } }

    /// <summary>
    /// 説明文の設定
    /// </summary>
    /// <param name="_kind">ポイントの種類</param>
    /// <param name="_description">説明文</param>
    public void SetExplain(Billing _kind, string _description)
    {
        // The plate is shown only for a non-empty description on a kind other than Unlimited; the
        // text is assigned either way.
        exBasePlate.SetActive(0 < _description.Length && _kind != Billing.PurchaseKindUnlimited);
        m_textExplain.text = _description;
    }

    /// <summary>
    /// 終了日時の設定
    /// </summary>
    /// <param name="_kind">ポイントの種類</param>
    /// <param name="_endTime">終了日時</param>
    public void SetEndTime(Billing _kind, DateTime _endTime)
    {
        var _isIndefinite = Utils.IsIndefinite(_endTime);

        // デイリー系か無期限であれば非表示
        m_textEndTime.gameObject.SetActive(!_isIndefinite && _kind != QmaEnums.Billing.PurchaseKindUnlimited);

        // The date is appended with +=, so it follows whatever text the label already holds. For
        // LimitedDaily the label can be visible without a date being added.
        if (!_isIndefinite && _kind != Billing.PurchaseKindLimitedDaily)
        {
            m_textEndTime.text += string.Empty + _endTime.ToString("yyyy/MM/dd HH:mm") + "まで";
        }
    }

    /// <summary>
    /// 商品名の設定
    /// </summary>
    /// <param name="_kind">ポイントの種類</param>
    /// <param name="_title">商品名</param>
    public void SetTitle(Billing _kind, string _title)
    {
        var _newTitle = _title;

        m_textTitle.text = _newTitle;
    }

    /// <summary>
    /// 購入残り回数の設定
    /// </summary>
    /// <param name="_kind">ポイントの種類</param>
    /// <param name="_restNum">残り回数</param>
    public void SetRestnum(Billing _kind, int _restNum)
    {
        // Example: a limited kind with 3 remaining shows the plate and formats 3 into
        // INAPP_BUY_LIMIT. With 0 remaining, or for Unlimited, the plate is hidden and its text is
        // left unchanged.
        m_buyCountBasePlate.SetActive(_kind != Billing.PurchaseKindUnlimited && 0 < _restNum);

        if (_kind != Billing.PurchaseKindUnlimited && 0 < _restNum)
        {
            m_textBuyCount.text = StringAccessor.GetFormat("INAPP_BUY_LIMIT", _restNum);
        }
    }

    /// <summary>
    /// 画像の設定
    /// </summary>
    /// <param name="_name">商品の画像名</param>
    public void SetImage(string _name)
    {
        // Example: a _name of gem01 loads SceneData/Icon/large/gem01.png.
        var _sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Icon/large/" + _name + ".png");

        m_imageItem.sprite = _sprite;
    }

    /// <summary> 商品名テキスト</summary>
    [SerializeField] private TMPro.TextMeshProUGUI m_textTitle;

    /// <summary> 説明文テキストベース</summary>
    [SerializeField] private GameObject exBasePlate;

    /// <summary> 説明文テキスト</summary>
    [SerializeField] private TMPro.TextMeshProUGUI m_textExplain;

    /// <summary> 終了日時テキスト</summary>
    [SerializeField] private TMPro.TextMeshProUGUI m_textEndTime;

    /// <summary> 購入制限テキストベース</summary>
    [SerializeField] private GameObject m_buyCountBasePlate;

    /// <summary> 残り購入回数テキスト</summary>
    [SerializeField] private TMPro.TextMeshProUGUI m_textBuyCount;

    /// <summary> 購入料金テキスト</summary>
    [SerializeField] private TMPro.TextMeshProUGUI m_textPrice;

    /// <summary> 商品アイテム画像</summary>
    [SerializeField] private Image m_imageItem;

    /// <summary> ボタン本体</summary>
    [SerializeField] private Button m_button;
}
