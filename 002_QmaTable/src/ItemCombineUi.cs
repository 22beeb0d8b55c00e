/*
 * Drives a two-slot combine screen with a base slot and a material slot, filling each with
 * thumbnails that `Factory` creates under the serialized slot objects. Call
 * `SetFragmentsCompositionData` or `SetWeaponCompositionData` first. The setters and resets use
 * the thumbnails these create, and the fragments setup also stores the two remove callbacks that
 * the fragments resets invoke. Each material setter shows one thumbnail kind and hides the other,
 * then writes "count / max" through `MaterialCountUpdate`. Tapping a thumbnail resets its slot,
 * and a base reset always resets the material slot too.
 */
using UnityEngine;
using System.Collections.Generic;

using Thumbnail;
using UnityEngine.Events;
using TMPro;
using static ObjNullChecker;

public class ItemCombineUI : MonoBehaviour
{
    /// <summary>
    /// Parent for the base-slot thumbnails; the material slot object below is the parent for both
    /// the material fragments thumbnail and the material item thumbnail, and only one of those is
    /// active at a time.
    /// </summary>
    [SerializeField][NotNull] private GameObject m_baseSlotObj = null;
    [SerializeField][NotNull] private GameObject m_materialSlotObj = null;

    [SerializeField][NotNull] private TextMeshProUGUI m_modeText = null;

    /// <summary>
    /// Shown only by `SetBaseFragmentsData` and hidden by both base-slot resets.
    /// </summary>
    [SerializeField][NotNull] private GameObject m_baseNameObj = null;
    [SerializeField][NotNull] private TextMeshProUGUI m_baseNameText = null;

    /// <summary>
    /// Hidden at setup in limit-break mode and by the resets; the material setters switch it back
    /// on.
    /// </summary>
    [SerializeField][NotNull] private TextMeshProUGUI m_materialCountText = null;

    /// <summary>
    /// Created only by `SetWeaponCompositionData`, so it stays null on the fragments path.
    /// </summary>
    private WeaponThumbnail m_baseWeaponThumbnail;
    private WeaponThumbnail m_materialWeaponThumbnail;

    /// <summary>
    /// Created only by `SetFragmentsCompositionData`, together with `m_materialItemThumbnail`; the
    /// weapon path leaves all three null.
    /// </summary>
    private FragmentsThumbnail m_baseFragmentsThumbnail;
    private FragmentsThumbnail m_materialFragmentsThumbnail;

    private ItemThumbnail m_materialItemThumbnail;

    /// <summary>
    /// Denominator of the count label and the upper bound checked by `SetMaterialFragmentsData` and
    /// `SetCompositionMateriaiItemData`; `SetLimitBreakMaterialItemData` sets it to 0 when given an
    /// empty list.
    /// </summary>
    private uint m_maxMaterialCount;
    /// <summary>
    /// Invoked unconditionally by the fragments resets, so a fragments reset before setup throws
    /// `NullReferenceException`.
    /// </summary>
    private UnityAction m_baseRemoveAction;
    private UnityAction m_materialRemoveAction;

    /// <summary>
    /// Write-only; with a max of 5, assigning 3 shows "3 / 5".
    /// </summary>
    private int MaterialCountUpdate
    {
        set
        {
            string maxText = value.ToString() + " / " + m_maxMaterialCount.ToString();
            m_materialCountText.text = maxText;
        }
    }

    /// <summary>
    /// Any mode other than these two leaves the previous label text in place.
    /// </summary>
    private void SetModeString(QmaEnums.CompositinMode _mode)
    {
        switch (_mode)
        {
            case QmaEnums.CompositinMode.FragmentsComposition:
                 m_modeText.text = "合成";
                break;

            case QmaEnums.CompositinMode.FragmentsLimitBreak:
                m_modeText.text = "限界突破";
                break;
        }
    }

    /// <summary>
    /// 合成情報を更新する
    /// </summary>
    /// <param name="_maxMaterialCount"></param>
    public void SetMaterialMaxCount(uint _maxMaterialCount)
    {
        m_maxMaterialCount = _maxMaterialCount;
        // Rewrites the label against the new max, e.g. "0 / 10".
        MaterialCountUpdate = 0;
    }

    /// <summary>
    /// UI表示を合成仕様に変更する
    /// </summary>
    public void SetFragmentsCompositionData(uint _maxMaterialCount, QmaEnums.CompositinMode _mode, UnityAction _baseAction, UnityAction _materialAction)
    {
        SetModeString(_mode);

        // Stored before the resets below, because those resets write the label and invoke these
        // callbacks.
        m_maxMaterialCount = _maxMaterialCount;
        m_baseRemoveAction = _baseAction;
        m_materialRemoveAction = _materialAction;

        m_baseFragmentsThumbnail = Factory.CreateFragmentsThumbnail(m_baseSlotObj.transform, Factory.ThumbnailSize.Normal);
        m_baseFragmentsThumbnail.onTap.AddListener
        (
            (ThumbnailBase _fragmentsThumnail) =>
            {
                // A tap on the base thumbnail clears both slots, since the base reset also resets
                // the material slot.
                ResetBaseFragmentsSlot();
            }
        );

        m_materialFragmentsThumbnail = Factory.CreateFragmentsThumbnail(m_materialSlotObj.transform, Factory.ThumbnailSize.Normal);
        m_materialFragmentsThumbnail.onTap.AddListener
        (
            (ThumbnailBase _fragmentsThumnail) =>
            {
                ResetMaterialFragmentsSlot();
            }
        );

        // The item thumbnail shares the material parent; tapping it runs the fragments material
        // reset, which hides it as well.
        m_materialItemThumbnail = Factory.CreateItemThumbnail(m_materialSlotObj.transform);
        m_materialItemThumbnail.onTap.AddListener
        (
            (ThumbnailBase _itemThumnail) =>
            {
                ResetMaterialFragmentsSlot();
            }
        );

        //素材アイテムは長押しで情報を表示しない
        m_materialItemThumbnail.gameObject.SetActive(false);
        m_materialItemThumbnail.SeLongTap = null;


        // Runs after all three thumbnails exist, because the material reset touches the item
        // thumbnail. Setup fires the material callback, then the base callback, then the material
        // callback again.
        ResetBaseFragmentsSlot();
        ResetMaterialFragmentsSlot();

        MaterialCountUpdate = 0;

        // Only hides the label here; a later material setter turns it back on.
        if (_mode == QmaEnums.CompositinMode.FragmentsLimitBreak)
        {
            m_materialCountText.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// 基礎データのフラグメンツをセットする
    /// </summary>
    /// <param name="_data"></param>
    public void SetBaseFragmentsData(QmaFragmentsData _data)
    {
        m_baseFragmentsThumbnail.SetFromInstance(_data);
        m_baseFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
        m_baseFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_baseFragmentsThumbnail.gameObject.SetActive(true);

        // Reads `_data.Detail.name`, so `_data` must be non-null.
        m_baseNameText.text = _data.Detail.name;
        m_baseNameObj.SetActive(true);
    }
    
    /// <summary>
    /// 素材データのフラグメンツを ID から初期化する
    /// </summary>
    /// <param name="_materialId"></param>
    public void SetCompositionMaterialFromID(ulong _materialId, uint _materialNum, uint _setItemNum = 0)
    {
        // These five composite-item IDs are looked up as items in `ItemCache` by a `uint` key. Any
        // other nonzero ID is looked up as a fragments instance, and 0 clears the slot.
        if
        (
            _materialId == (ulong)QmaEnums.FragmentsLevelUpSetting.CompositeItemNormal ||
            _materialId == (ulong)QmaEnums.FragmentsLevelUpSetting.CompositeItemRare ||
            _materialId == (ulong)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperRare ||
            _materialId == (ulong)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperSuperRare ||
            _materialId == (ulong)QmaEnums.FragmentsLevelUpSetting.CompositeItemUltimateRare
        )
        {
            m_materialFragmentsThumbnail.gameObject.SetActive(false);

            QmaItemInstanceData instanceData = ResponseCacheBase<ItemCache>.Instance.Find((uint)_materialId);
            m_materialItemThumbnail.SetFromInstance(instanceData);
            m_materialItemThumbnail.buttonState = ItemThumbnail.ButtonState.Get;
            m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
            m_materialItemThumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
            m_materialItemThumbnail.itemNum = _setItemNum;
            m_materialItemThumbnail.gameObject.SetActive(true);

            int maxText = (int)Mathf.Clamp((float)_materialNum, 0.0f, (float)m_maxMaterialCount);
            // Uses `_materialNum` as given, so 7 against a max of 5 reads "7 / 5".
            MaterialCountUpdate = (int)_materialNum;

            m_materialCountText.gameObject.SetActive(true);
        }

        else if
        (
            _materialId != 0
        )
        {
            m_materialItemThumbnail.gameObject.SetActive(false);

            QmaFragmentsData instanceData = ResponseCacheBase<FragmentsCache>.Instance.Find(_materialId);
            // When the cache has no entry, the fragments thumbnail and the label keep their
            // previous state and only the item thumbnail has been hidden.
            if (instanceData != null)
            {
                m_materialFragmentsThumbnail.SetFromInstance(instanceData);
                m_materialFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
                m_materialFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
                m_materialFragmentsThumbnail.gameObject.SetActive(true);

                int maxText = (int)Mathf.Clamp((float)_materialNum, 0.0f, (float)m_maxMaterialCount);
                // Clamped to 0..max here, so 7 against a max of 5 reads "5 / 5".
                MaterialCountUpdate = maxText;

                m_materialCountText.gameObject.SetActive(true);
            }
        }
        else
        {
            // An ID of 0 goes through the full reset, which also invokes the material remove
            // callback.
            ResetMaterialFragmentsSlot();
        }
    }

    /// <summary>
    /// 素材 Fragments データをセットする
    /// </summary>
    /// <param name="_materialList"></param>
    public void SetMaterialFragmentsData(List<ulong> _materialList)
    {
        m_materialItemThumbnail.gameObject.SetActive(false);

        if(_materialList.Count == 0)
        {
            SetNoDataThumbnail();
        }

        else if(_materialList.Count <= m_maxMaterialCount)
        {
            // Only the last entry is displayed; for 3 entries with a max of 5 it shows index 2 and
            // "3 / 5".
            int index = (_materialList.Count - 1);

            //1 つのみ表示する
            QmaFragmentsData instanceData = ResponseCacheBase<FragmentsCache>.Instance.Find(_materialList[index]);
            if (instanceData != null)
            {
                m_materialFragmentsThumbnail.SetFromInstance(instanceData);
                m_materialFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
                m_materialFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
                m_materialFragmentsThumbnail.gameObject.SetActive(true);

                int maxText = (int)Mathf.Clamp((float)_materialList.Count, 0.0f, (float)m_maxMaterialCount);
                MaterialCountUpdate = maxText;

                m_materialCountText.gameObject.SetActive(true);
            }

            else
            {
                SetNoDataThumbnail();
            }
        }
    }

    /// <summary>
    /// 対象の素材を表示しない
    /// </summary>
    private void SetNoDataThumbnail()
    {
        // Unlike `ResetMaterialFragmentsSlot`, this leaves the item thumbnail alone and invokes no
        // callback.
        m_materialFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialFragmentsThumbnail.gameObject.SetActive(false);

        MaterialCountUpdate = 0;
        m_materialCountText.gameObject.SetActive(false);
    }

    /// <summary>
    /// 素材 LimitBreakデータをセットする
    /// </summary>
    /// <param name="_materialList"></param>
    /// <param name="_itemCount"></param>
    public void SetLimitBreakMaterialItemData(List<ulong> _materialList, uint _itemCount)
    {
        m_materialFragmentsThumbnail.gameObject.SetActive(false);

        if (_materialList.Count == 0)
        {
            m_materialItemThumbnail.buttonState = ItemThumbnail.ButtonState.Get;
            m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
            m_materialItemThumbnail.gameObject.SetActive(false);

            // Zeroing the max makes later label text read against 0, e.g. "0 / 0".
            m_maxMaterialCount = 0;
            MaterialCountUpdate = 0;
            m_materialCountText.gameObject.SetActive(false);

            //近くのアイテムが表示されてるかもしれないので
            return;
        }

        // Only the first list entry is shown, looked up by its value cast to `uint`.
        QmaItemInstanceData instanceData = ResponseCacheBase<ItemCache>.Instance.Find((uint)_materialList[0]);
        m_materialItemThumbnail.SetFromInstance(instanceData);
        m_materialItemThumbnail.buttonState = ItemThumbnail.ButtonState.Get;
        m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialItemThumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
        m_materialItemThumbnail.itemNum = _itemCount;
        m_materialItemThumbnail.gameObject.SetActive(true);

        int maxText = (int)Mathf.Clamp((float)_itemCount, 0.0f, (float)m_maxMaterialCount);
        // The label shows `_itemCount` unclamped.
        MaterialCountUpdate = (int)_itemCount;

        m_materialCountText.gameObject.SetActive(true);
    }

    /// <summary>
    /// 素材アイテムをセットする
    /// </summary>
    /// <param name="_materialId"></param>
    /// <param name="_itemNum"></param>
    public void SetCompositionMateriaiItemData(ulong _materialId, uint _itemNum)
    {
        m_materialFragmentsThumbnail.gameObject.SetActive(false);

        // A zero count hides the item thumbnail and the label and returns early.
        if (_itemNum == 0)
        {
            m_materialItemThumbnail.buttonState = ItemThumbnail.ButtonState.Get;
            m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
            m_materialItemThumbnail.gameObject.SetActive(false);

            MaterialCountUpdate = 0;
            m_materialCountText.gameObject.SetActive(false);

            //近くのアイテムが表示されてるかもしれないので
            return;
        }

        // A count above the max leaves the item thumbnail as it was, so an earlier item stays
        // visible. This method never writes the count label; `SetCompositionMaterialItemCount`
        // does that.
        if (_itemNum <= m_maxMaterialCount)
        {
            QmaItemInstanceData instanceData = ResponseCacheBase<ItemCache>.Instance.Find((uint)_materialId);
            m_materialItemThumbnail.SetFromInstance(instanceData);
            m_materialItemThumbnail.buttonState = ItemThumbnail.ButtonState.Get;
            m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
            m_materialItemThumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
            m_materialItemThumbnail.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 素材アイテム数をセットする
    /// </summary>
    /// <param name="_itemCount"></param>
    public void SetCompositionMaterialItemCount(uint _itemCount)
    {
        int maxText = (int)Mathf.Clamp((float)_itemCount, 0.0f, (float)m_maxMaterialCount);
        // Unclamped, and the label is switched on even in limit-break mode.
        MaterialCountUpdate = (int)_itemCount;

        m_materialCountText.gameObject.SetActive(true);
    }

    /// <summary>
    /// 対象のベースフラグメンツスロットをリセットする
    /// </summary>
    public void ResetBaseFragmentsSlot()
    {
        m_baseFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_baseFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_baseFragmentsThumbnail.gameObject.SetActive(false);

        m_baseNameObj.SetActive(false);

        // The material reset runs first, so its callback fires before the base callback below.
        ResetMaterialFragmentsSlot();

        MaterialCountUpdate = 0;

        m_baseRemoveAction.Invoke();
    }

    /// <summary>
    /// 対象の素材フラグメンツスロットをリセットする
    /// </summary>
    public void ResetMaterialFragmentsSlot()
    {
        m_materialFragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialFragmentsThumbnail.gameObject.SetActive(false);

        // The item thumbnail is hidden too, because it occupies the same material slot.
        m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialItemThumbnail.gameObject.SetActive(false);

        MaterialCountUpdate = 0;
        m_materialCountText.gameObject.SetActive(false);

        m_materialRemoveAction.Invoke();
    }

    /// <summary>
    /// Clears only the item thumbnail; the fragments thumbnail is left as is, but the material
    /// callback still fires.
    /// </summary>
    public void ResetMaterialItemSlot()
    {
        m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialItemThumbnail.gameObject.SetActive(false);

        MaterialCountUpdate = 0;
        m_materialCountText.gameObject.SetActive(false);

        m_materialRemoveAction.Invoke();
    }

    /// <summary>
    /// Sets no mode text, max or callbacks, and the weapon resets invoke no callbacks.
    /// </summary>
    public void SetWeaponCompositionData()
    {
        m_baseWeaponThumbnail = Factory.CreateWeaponThumbnail(m_baseSlotObj.transform);
        m_baseWeaponThumbnail.onTap.AddListener
        (
            (ThumbnailBase _weaponThumnail) =>
            {
                ResetBaseWeaponSlot();
            }
        );

        m_materialWeaponThumbnail = Factory.CreateWeaponThumbnail(m_materialSlotObj.transform);
        m_materialWeaponThumbnail.onTap.AddListener
        (
            (ThumbnailBase _weaponThumnail) =>
            {
                ResetMaterialWeaponSlot();
            }
        );

        ResetBaseWeaponSlot();
        ResetMaterialWeaponSlot();

        MaterialCountUpdate = 0;
    }

    /// <summary>
    /// 対象のベースフラグメンツスロットをリセットする
    /// </summary>
    public void ResetBaseWeaponSlot()
    {
        m_baseWeaponThumbnail.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
        m_baseWeaponThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_baseWeaponThumbnail.gameObject.SetActive(false);

        m_baseNameObj.SetActive(false);

        // Clearing the base weapon also clears the material weapon.
        ResetMaterialWeaponSlot();
    }

    /// <summary>
    /// 対象の素材フラグメンツスロットをリセットする
    /// </summary>
    public void ResetMaterialWeaponSlot()
    {
        m_materialWeaponThumbnail.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
        m_materialWeaponThumbnail.SetRectType(ThumbnailBase.RectType.Square);
        m_materialWeaponThumbnail.gameObject.SetActive(false);

        // Guarded because the weapon path never creates the item thumbnail.
        if (m_materialItemThumbnail != null)
        {
            m_materialItemThumbnail.SetRectType(ThumbnailBase.RectType.Square);
            m_materialItemThumbnail.gameObject.SetActive(false);
        }

        MaterialCountUpdate = 0;
    }
}
