/*
 * Fills m_listRoot with one copy of ShopAvatarItemButton for each entry in the static headItems
 * table, showing its name and price. Tapping an entry writes its name and description into the
 * preview window. If no dialog is open, the tap also creates the confirmation coroutine. Update
 * advances that coroutine by hand, one MoveNext per frame, and drops it when it ends. The Yes and
 * No buttons store their answer in userData.sceneReturn.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopAvatar : MyPageSceneBase
{

    private class ItemInfo
    {
        public string name;
        public string explain;
        public int price;
    }

    /// <summary>
    /// A fixed catalogue of head items, which UpdateItemList shows in array order.
    /// </summary>
    private static readonly ItemInfo[] headItems = new ItemInfo[]
    {
        new ItemInfo
        {
            name = "布の帽子",
            price = 50,
            explain = "布で作られた手作りの帽子。温かい"
        },
        new ItemInfo
        {
            name = "ヘルメット",
            price = 100,
            explain = "軍で使用されているヘルメット"
        },
        new ItemInfo
        {
            name = "のっぽな帽子",
            price = 100,
            explain = "器用さの上がる不思議な古い帽子"
        },
        new ItemInfo
        {
            name = "わくわく帽子",
            price = 100,
            explain = "器用さの上がる不思議な比較的新しい帽子"
        }
    };

    public ShopAvatarItemButton m_objItemButton;

    public PreviewWindow        m_previewWindow;

    public RectTransform        m_listRoot;

    /// <summary>
    /// Holds the running confirmation dialog or null. While it is non-null, item taps do not start
    /// another dialog.
    /// </summary>
    IEnumerator m_coDialog;


    protected override IEnumerator Start()
    {
        UpdateItemList(headItems);
        yield return base.Start();
    }
    protected override void Update()
    {
        base.Update();
        // The coroutine is advanced here instead of through StartCoroutine, so yielded objects
        // such as WaitForEndOfFrame are not waited on. Each yield costs exactly one Update.
        if ( null != m_coDialog
             && !m_coDialog.MoveNext()
            )
        {
            m_coDialog = null;
        }
    }
    void UpdateItemList(ItemInfo[] itemInfos)
    {
        foreach (Transform child in m_listRoot)
        {
            // Destroy takes effect at the end of the frame, so the old children are still under
            // m_listRoot while the new ones are added.
            GameObject.Destroy(child.gameObject);
        }

        for ( int i = 0; i < itemInfos.Length; ++i )
        {
            // Declared inside the loop, so each click handler captures its own entry instead of
            // the last one.
            var itemInfo = itemInfos[i];
            var ins = GameObject.Instantiate(m_objItemButton.gameObject);
            var button = ins.GetComponent<ShopAvatarItemButton>();
            button.itemName.text  = itemInfo.name;
            button.itemPrice.text = itemInfo.price.ToString();
            button.button.onClick.AddListener(
                () => {
                    m_previewWindow.itemName.text = itemInfo.name;
                    m_previewWindow.itemExplain.text = itemInfo.explain;
                    if (null == m_coDialog)
                    {
                        m_coDialog = CoDialog();
                    }
                }
            );
            // Passing false lets the copy lay itself out relative to m_listRoot instead of keeping
            // its world placement.
            ins.transform.SetParent(	
                m_listRoot,
                false
            );
        }
    }

    IEnumerator CoDialog()
    {
        // The dialog is parented to the first Canvas found under this object, which must exist.
        var canvas = this.gameObject.GetComponentInChildren<Canvas>();
        var dialog = Dialog.CreateWithoutCanvas(canvas.gameObject);
        dialog.SetTitle("購入確認");
        dialog.SetMessage(
            "\n" + "賞品名とか消費数とかの確認文言" + "\n" +
            "購入しますか？"
        );
        dialog.AddButton(
            Dialog.Button.Yes,
            () => {
                m_previewWindow.gameObject.transform.SetParent(this.gameObject.transform, false);
                userData.sceneReturn = "Yes";
            },
            true
        );
        dialog.AddButton(
            Dialog.Button.No,
            () => {
                m_previewWindow.gameObject.transform.SetParent(this.gameObject.transform, false);
                userData.sceneReturn = "No";
            },
            true
        );

        // Polled once per Update. After a button is chosen, the coroutine takes one more step and
        // finishes.
        while (!dialog.IsSelected())
        {
            yield return new WaitForEndOfFrame();
        }


        yield return null;

    }

    [System.Serializable]
    public class PreviewWindow
    {
        [SerializeField]
        private GameObject  m_obj;
        [SerializeField]
        private Text        m_itemName;
        [SerializeField]
        private Text        m_itemExplain;
        [SerializeField]
        private Button      m_buttonBuy;

        public GameObject   gameObject { get { return m_obj; } }
        public Text         itemName { get { return m_itemName; } }
        public Text         itemExplain { get { return m_itemExplain; } }
        public Button       buttonBuy { get { return m_buttonBuy; } }
    }
}
