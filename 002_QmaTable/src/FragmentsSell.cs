/*
 * Runs the fragment sell screen. The user picks up to SELL_MAX_COUNT fragments through a
 * FragmentsList chooser. onSelect copies the picks into sellRequestList and redraws the slots, the
 * count and the total price. onSell opens a confirmation dialog before sending
 * GameRequest.Fragments.Sell; rare, levelled or limit-broken picks add warning lines and a
 * checkbox to that dialog. After a successful response, sellEndCallback empties the selection,
 * syncs the header and shows the amount earned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Thumbnail;

public class FragmentsSell : MyPageSceneBase
{
    /// <summary>
    /// Upper bound on picks, passed to the chooser in onTapList.
    /// </summary>
    private const int SELL_MAX_COUNT = 20;

    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("GameObject")]
    private GameObject sellHelp;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Text sellCountText;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Text priceText;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Canvas canvas;

    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("Button")]
    private Button reset;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button sell;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private List<GameObject> sellList = new List<GameObject>();

    private Thumbnail.FragmentsList fragmentsList;

    /// <summary>
    /// Serial IDs currently chosen for sale. The chooser receives this as the starting selection,
    /// and the sell request sends it.
    /// </summary>
    private List<ulong> sellRequestList;

    /// <summary>
    /// Total from the last onSelect, shown in the confirmation text.
    /// </summary>
    private uint sellPrice;

    private void Awake()
    {
    }

    override protected IEnumerator Start()
    {
        sellRequestList = new List<ulong>();

        reset.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
            // Reset goes through onSelect with an empty list, so the slots, texts and buttons are
            // all reset together.
            onSelect(new List<ulong>());
        });

        sell.onClick.AddListener(onSell);
        // Draws the empty state before base.Start runs.
        onSelect(new List<ulong>());

        yield return base.Start();

        // Created only after base.Start finishes, so onTapList ignores slot taps until then.
        fragmentsList = Thumbnail.FragmentsList.Create(canvas.transform);
        fragmentsList.SetStackScene(this);
    }

    private void Close(RequestParameter _parameter)
    {
    }

    /// <summary>
    /// 左メニュー部分をタップした際の処理
    /// </summary>
    private void onTapList()
    {
        if (fragmentsList == null)
        {
            return;
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // The chooser's result comes back through onSelect, which redraws the whole screen.
        StartCoroutine(fragmentsList.CoSelectSell(sellRequestList, SELL_MAX_COUNT, onSelect, null));
    }

    /// <summary>
    /// 選択数、売却金額を整形
    /// </summary>
    private void onSelect(List<ulong> _list)
    {
        sellRequestList.Clear();
        sellRequestList.AddRange(_list);
        createList(sellRequestList);

        sellCountText.text = _list.Count + string.Empty;
        // The help text shows only when nothing is selected; reset and sell are enabled only when
        // at least one fragment is picked.
        sellHelp.SetActive(_list.Count <= 0);

        reset.interactable = _list.Count > 0;
        sell.interactable = _list.Count > 0;

        // Sums SellPrice over the picks, skipping serials missing from the cache. Example: prices
        // 100 and 250 give 350; an unknown serial adds nothing.
        uint price = 0;
        for (int i = 0; i < _list.Count; ++i)
        {
            ulong index = _list[i];

            QmaFragmentsData data = ResponseCacheBase<FragmentsCache>.Instance.Find(index);
            if (data == null)
            {
                continue;
            }

            price += data.SellPrice;
        }
        priceText.text = price + string.Empty;
        sellPrice = price;
    }

    /// <summary>
    /// 選択したフラグメントにレア度３以上のフラグメントが含まれるか
    /// </summary>
    private bool checkRarity(List<ulong> _select)
    {
        // 何かしらの理由でレア度３以上だった場合
        bool result = false;

        for (int i = 0; i < _select.Count; ++i)
        {
            QmaFragmentsData data = ResponseCacheBase<FragmentsCache>.Instance.Find(_select[i]);
            // Uses a SuperRare threshold, higher than the Rare threshold in
            // FragmentsSelectWindow.CheckAlert. The scan stops at the first match.
            if ((int)data.Detail.rarity < (int)QmaEnums.Rarity.SuperRare)
            {
                continue;
            }
            result = true;
            break;
        }
        return result;
    }

    /// <summary>
    /// 選択したフラグメントにレベルが２以上のフラグメントが含まれるか
    /// </summary>
    private bool checklevel(List<ulong> _select)
    {
        bool result = false;

        for (int i = 0; i < _select.Count; ++i)
        {
            QmaFragmentsData data = ResponseCacheBase<FragmentsCache>.Instance.Find(_select[i]);
            // Matches any fragment at level 2 or above; the scan stops at the first match.
            if (data.Level < 2)
            {
                continue;
            }
            result = true;
            break;
        }
        return result;
    }

    /// <summary>
    /// 選択したフラグメントに限界突破したフラグメントが含まれるか
    /// </summary>
    private bool checkLimitbreak(List<ulong> _select)
    {
        bool result = false;

        for (int i = 0; i < _select.Count; ++i)
        {
            QmaFragmentsData data = ResponseCacheBase<FragmentsCache>.Instance.Find(_select[i]);
            // Any rank above 0 counts as limit-broken.
            if (data.Rank <= 0)
            {
                continue;
            }
            result = true;
            break;
        }
        return result;
    }

    /// <summary>
    /// 売却処理
    /// </summary>
    private void onSell()
    {
        // onSelect already disables the button for an empty selection; this check also covers
        // direct calls.
        if (sellRequestList.Count <= 0)
        {
            return;
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        Dialog dialog = Dialog.CreateWithoutCanvas();

        dialog.SetTitle(Dialog.Title.Confirm);
        bool rarResult = checkRarity(sellRequestList);
        bool lebResult = checklevel(sellRequestList);
        bool limResult = checkLimitbreak(sellRequestList);

        // Any warning switches to a No/Yes dialog with a checkbox; otherwise a plain yes/no dialog
        // is used.
        if (rarResult || lebResult || limResult)
        {
            string text = Master.StringAccessor.GetFormat("FRAGMENTS_SELL_CONFIRM", sellRequestList.Count, sellPrice);

            // Each warning is prepended, so the final text reads: rarity warning, level warning,
            // limit-break warning, then the confirm line.
            if (limResult)
            {
                text = Master.StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS") + text;
            }
            if (lebResult)
            {
                text = Master.StringAccessor.Get("SELL_LEVEL_FRAGMENTS") + text;
            }
            if (rarResult)
            {
                text = Master.StringAccessor.Get("SELL_RARE_FRAGMENTS") + text;
            }

            List<Button> buttons = new List<Button>();
            // No is added first and has no action attached.
            dialog.AddButton(Master.StringAccessor.Get("DIALOG_NO"));
            dialog.SetMessage(text);

            buttons.Add(
                dialog.AddButton(Master.StringAccessor.Get("DIALOG_YES"), () => {
                GameRequest.Fragments.Sell(sellRequestList, sellEndCallback, null, Close);
            }));

            // Only the Yes button is passed to SetActiveCheckBox, together with the checkbox
            // label.
            dialog.SetActiveCheckBox(buttons, Master.StringAccessor.Get("SELL_CHECKBOX"));
        }
        else
        {
            dialog.SetMessage(Master.StringAccessor.GetFormat("FRAGMENTS_SELL_CONFIRM", sellRequestList.Count, sellPrice));
            dialog.AddButtonSetYesNo(() =>
            {
                GameRequest.Fragments.Sell(sellRequestList, sellEndCallback, null, Close);
            });
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");
    }

    /// <summary>
    /// 売却終了時処理
    /// </summary>
    private void sellEndCallback(RequestParameter _parameter)
    {
        //通信エラー処理
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            // On error only an error dialog appears; the selection and price stay as they were.
            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            return;
        }

        // On success the selection is cleared first, then the header values are refreshed.
        onSelect(new List<ulong>());
        HeaderStatus.SyncUserParameter();

        var hash = _parameter.Response;
        // The earned amount is shown only when the response holds a result dictionary with
        // get_magica; that value is parsed through its string form.
        if (hash.ContainsKey("result") && hash["result"] is IDictionary)
        {
            var result = new Hashtable((IDictionary)hash["result"]);

            if (result.ContainsKey("get_magica"))
            {
                uint price = uint.Parse(result["get_magica"] + string.Empty);
                Dialog dialog = Dialog.CreateWithoutCanvas();
                dialog.SetTitle(Dialog.Title.Result);
                dialog.SetMessage(Master.StringAccessor.GetFormat("SELL_RESULT", price));
                dialog.AddButtonSetOK();
            }
        }
    }

    /// <summary>
    /// UIの生成
    /// </summary>
    private void createList(List<ulong> _selectList)
    {
        // Unity defers object destruction until the end of the frame. The children counted here
        // therefore stay in place while the loop runs, and they sit next to the new thumbnails
        // until then.
        for (int i = 0; i < sellList.Count; ++i)
        {
            GameObject content = sellList[i];
            for (int j = 0; j < content.transform.childCount; ++j)
            {
                Transform child = content.transform.GetChild(j);
                GameObject.DestroyObject(child.gameObject);
                child = null;
            }
        }

        // Creates one new thumbnail per slot. Slot i shows the i-th pick; slots past the end of
        // the list, or holding serial 0, show Empty. Picks beyond the slot count are not drawn.
        for (int i = 0; i < sellList.Count; ++i)
        {
            GameObject content = sellList[i];
            FragmentsThumbnail thumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(content.transform, Thumbnail.Factory.ThumbnailSize.Normal);
            // Every slot, empty or filled, opens the chooser when tapped.
            thumbnail.onTap.AddListener(_fragmentsThumbnail => {
                onTapList();
                });

            if ((_selectList == null) || (_selectList.Count <= i))
            {
                thumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
            }
            else
            {
                ulong i_serialId = _selectList[i];

                if (i_serialId <= 0)
                {
                    thumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
                }
                else
                {
                    QmaFragmentsData instance = ResponseCacheBase<FragmentsCache>.Instance.Find(i_serialId);

                    //呪文画像適用
                    thumbnail.SetFromInstance(instance);

                    thumbnail.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
                }
            }
        }
    }
}
