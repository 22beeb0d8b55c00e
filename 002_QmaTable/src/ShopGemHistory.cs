/*
 * Shows the player's gem purchase history one month and one page at a time. Open registers a
 * back-key handler, fills the dropdown with months from the current server month back to the
 * registration month, and requests page 1 of the newest month. Changing the month, or tapping next
 * or previous, requests another page with the same callback. getHistoryEndCallback clears the
 * previous rows, clones the hidden baseNode template once per history entry into
 * ShopGemHistoryItem rows, and refreshes the page counters and arrow buttons. nowPage, totalPage
 * and select are shared by all these paths, and a response that carries page numbers overwrites
 * them.
 */
using static Master;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 購入履歴
/// </summary>
public class ShopGemHistory : MonoBehaviour
{
    /// <summary>
    /// Month selector. Its labels match dropdownNameList index for index, and closing it reports
    /// the chosen index to closeDropdown.
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private DropDown dropDown;

    /// <summary>
    /// Template row, kept inactive. It is cloned under its own parent for each history entry, and
    /// every other child of that parent is treated as a disposable row.
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject baseNode;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button closeButton;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Animator historyAnimator;

    /// <summary>
    /// Activated only by the response to the request made in Open, together with the in trigger on
    /// historyAnimator.
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject histryActiveRoot;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI nowPageText;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI maxPageText;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button nextPage;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button prevPage;

    //バックキー用の名前
    private string BACK_KEY_NAME = "ShopGemHistory";

    //現在のページ。
    private int nowPage = 1;

    //全ページ数。
    private int totalPage = 1;

    /// <summary>
    /// Months offered in the dropdown, newest first; rebuilt on every Open.
    /// </summary>
    private List<DropDownName> dropdownNameList;
    /// <summary>
    /// Month whose history is shown. closeDropdown compares it by reference to skip a repeated
    /// request for the same month.
    /// </summary>
    private DropDownName select;

    /// <summary>
    /// 履歴を閉じる
    /// </summary>
    private void close(RequestParameter _parameter)
    {
        // Removes the back-key entry that Open registered under the same name.
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_NAME);
    }

    /// <summary>
    /// 開始
    /// </summary>
    private void Start()
    {
        // The template itself is never shown; only its clones are activated.
        this.baseNode.SetActive(false);

        this.closeButton.onClick.AddListener(
            () =>
            {
                #region タップ音
                SoundPlayer.PlaySe("SD_TEACHER2");
                #endregion

                //バックキー取り消し
                this.close(null);
            }
        );

        this.nextPage.onClick.AddListener(this.onTapNext);
        this.prevPage.onClick.AddListener(this.onTapPrev);
    }

    public void Open()
    {
        // The back key goes through the close button's listeners, so it plays the same sound and
        // unregisters itself just as a tap does.
        SingletonBehaviour<BackKeyManager>.Instance.Regist(
                BACK_KEY_NAME,
                () =>
                {
                    this.closeButton.onClick.Invoke();
                }
            );

        dropdownNameList = this.getDropDownList();

        var labelList = new List<string>();

        // Labels are added in list order, so dropdown index i always refers to
        // dropdownNameList[i].
        for (int i = 0; i < dropdownNameList.Count; i++)
        {
            labelList.Add(dropdownNameList[i].Name);
        }

        dropDown.Labels = labelList;


        dropDown.ChangeIndex(0);
        dropDown.CloseCallBack = this.closeDropdown;

        // Open always starts at page 1 of the newest month. init is true only here, which makes
        // the callback activate the panel and play its in animation.
        nowPage = 1;
        select = dropdownNameList[0];
        bool init = true;
        GameRequest.Billing.GetChargeHistory(select.GetDateString(), this.nowPage, this.getHistoryEndCallback, init, this.close);
    }

    private void getHistoryEndCallback(RequestParameter _parameter)
    {
        // On an error the existing rows are left as they were, and OK closes through the close
        // button's listeners.
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);

            dialog.AddButtonSetOK(
                () =>
                {
                    this.closeButton.onClick.Invoke();
                });

            return;
        }

        // Read back as the init flag: true only for the request from Open, false for month or page
        // changes.
        bool init = (bool)_parameter.UserData;


        // Every sibling except the template is destroyed. Unity defers destruction to the end of
        // the frame, so childCount and the indices do not shift while this loop runs.
        for (int j = 0; j < this.baseNode.transform.parent.childCount; j++)
        {
            var child = this.baseNode.transform.parent.GetChild(j);

            if (this.baseNode.GetInstanceID() == child.gameObject.GetInstanceID())
            {
                continue;
            }

            GameObject.DestroyObject(child.gameObject);
            child = null;
        }

        Hashtable response = _parameter.Response;

        // A missing or non-dictionary result adds no rows, but the page labels and arrows are
        // still refreshed from the current counters.
        if (response.ContainsKey("result") && response["result"] is IDictionary)
        {
            Hashtable result = new Hashtable(response["result"] as IDictionary);

            if (result.ContainsKey("page"))
            {
                // The value is converted through its string form, so it parses the same way
                // whatever type the response stores it as.
                this.nowPage = Int32.Parse(result["page"] + string.Empty);
            }

            if (result.ContainsKey("page_max"))
            {
                this.totalPage = Int32.Parse(result["page_max"] + string.Empty);
            }

            if (result.ContainsKey("history"))
            {
                var listitem = result["history"] as IList;

                for (int i = 0; i < listitem.Count; i++)
                {
                    Dictionary<string, object> dict = listitem[i] as Dictionary<string, object>;


                    var price = float.Parse(dict["price"] + string.Empty);
                    // order_date must match this pattern exactly; any other layout makes
                    // ParseExact throw.
                    var order_date = DateTime.ParseExact(dict["order_date"] + string.Empty, "yyyy-MM-dd HH:mm:ss", null);
                    var order_add_vm_amounts = UInt32.Parse(dict["order_add_vm_amounts"] + string.Empty);
                    var order_vm_amounts = UInt32.Parse(dict["order_vm_amounts"] + string.Empty);

                    var order_add_vm_amounts_free = UInt32.Parse(dict["order_add_vm_amounts_free"] + string.Empty);
                    var order_vm_amounts_free = UInt32.Parse(dict["order_vm_amounts_free"] + string.Empty);

                    //購入可能履歴を1つ作る
                    GameObject instance = GameObject.Instantiate<GameObject>(this.baseNode, this.baseNode.transform.parent);
                    // Clones keep the template's name instead of the "(Clone)" suffix that
                    // Instantiate adds.
                    instance.transform.name = instance.name = this.baseNode.name;
                    instance.SetActive(true);

                    var Component = instance.GetComponent<ShopGemHistoryItem>();

                    // A positive price marks a paid purchase and shows the paid amounts. A price
                    // of zero or less shows the *_free amounts and flags the row as free.
                    if (price > 0)
                    {
                        Component.Day = order_date;
                        Component.Add = order_add_vm_amounts;
                        Component.Rest = order_vm_amounts;
                        Component.IsFree = false;
                    }
                    else
                    {
                        Component.Day = order_date;
                        Component.Add = order_add_vm_amounts_free;
                        Component.Rest = order_vm_amounts_free;
                        Component.IsFree = true;
                    }
                }
            }
        }

        this.nowPageText.text = this.nowPage + string.Empty;
        this.maxPageText.text = this.totalPage + string.Empty;

        // Example: page 2 of 3 shows both arrows, page 3 of 3 shows only previous, and page 1 of 1
        // shows neither.
        this.nextPage.gameObject.SetActive(totalPage > 1 && nowPage < totalPage);
        this.prevPage.gameObject.SetActive(nowPage > 1);

        if (init)
        {
            this.histryActiveRoot.SetActive(true);

            this.historyAnimator.SetTrigger("in");
        }
    }

    private List<DropDownName> getDropDownList()
    {
        var names = new List<DropDownName>();

        // The day is fixed to 1 so the loop below, which also starts on the first of a month,
        // lands exactly on the registration month and includes it.
        var beg = new DateTime(
                ResponseCacheBase<UserDataCache>.Instance.Get().RegistDatetime.Year
                ,ResponseCacheBase<UserDataCache>.Instance.Get().RegistDatetime.Month
                ,1
            );

        var now = ServerTime.GetDateTime;
        // Steps back one month at a time from the current server month. If registration was three
        // months before the current month, four entries result, newest first.
        for (var aDate = new DateTime(now.Year, now.Month, 1, 0, 0, 0); aDate >= beg; aDate = aDate.AddMonths(-1))
        {
            var aName = new DropDownName();
            aName.Name = aDate.Year + "年" + aDate.Month + "月";
            aName.Datetime = aDate;

            names.Add(aName);
        }

        return names;
    }

    private void closeDropdown(int _index)
    {
        // Re-selecting the month already shown sends no request.
        if (select == dropdownNameList[_index])
        {
            return;
        }

        select = dropdownNameList[_index];
        // A new month always starts again from page 1.
        nowPage = 1;
        bool init = false;
        GameRequest.Billing.GetChargeHistory(select.GetDateString(), this.nowPage, this.getHistoryEndCallback, init, this.close);
    }


    /// <summary>
    /// 次のページへ
    /// </summary>
    private void onTapNext()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        // The page is raised before the request is sent; the response's page value replaces it
        // when present.
        nowPage++;
        bool init = false;
        GameRequest.Billing.GetChargeHistory(select.GetDateString(), this.nowPage, this.getHistoryEndCallback, init, this.close);

    }



    /// <summary>
    /// 前のページへ
    /// </summary>
    private void onTapPrev()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        // Reachable only while prevPage is visible, that is while nowPage is greater than 1.
        nowPage--;
        bool init = false;
        GameRequest.Billing.GetChargeHistory(select.GetDateString(), this.nowPage, this.getHistoryEndCallback, init, this.close);


    }

    private class DropDownName
    {
        public string Name;
        public DateTime Datetime;

        public string GetDateString()
        {
            // The month is sent as a four-digit year followed by a two-digit month, with no
            // separator.
            return Datetime.ToString("yyyyMM");
        }
    }


}
