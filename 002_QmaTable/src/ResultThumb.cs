/*
 * Holds one reward's parameters and builds its thumbnail. Callers store the category, id, count
 * and flags with the setters, then call makeThumb. makeThumb replaces any earlier thumbnail with a
 * new one from Thumbnail.Factory and sets the new and present marks on it. Fragment thumbnails
 * also get master detail and a long-tap handler that opens the scene's fragment detail.
 */
using UnityEngine;

public class ResultThumb : MonoBehaviour
{
    Thumbnail.ThumbnailBase m_thumb = null;
    QmaEnums.ItemCategory m_itemCategory;
    uint m_id;
    /// <summary>
    /// Defaults are a count of 1 and a direct reward; these are used if setNum or setIsDirect is
    /// never called.
    /// </summary>
    uint m_num = 1;
    ulong m_ex_id;
    bool m_isNew;
    bool m_isDirect = true;
    RewardExParam m_exParam;
    DungeonResult.GameResult m_scene = null;

    float m_scale = 1.0f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setReward(QmaEnums.ItemCategory itemCategory, uint id)
    {
        m_itemCategory = itemCategory;
        m_id = id;
    }

    public void setNum(uint num)
    {
        m_num = num;
    }

    public void setExId(ulong ex_id)
    {
        m_ex_id = ex_id;
    }

    public void setIsNew(bool is_new)
    {
        m_isNew = is_new;
    }

    public void setIsDirect(bool is_direct)
    {
        m_isDirect = is_direct;
    }

    /// <summary>
    /// Applied to this object's scale at the next makeThumb, not immediately.
    /// </summary>
    public void setScale( float scale ) {        
        m_scale = scale;
    }

    public void setRewardExParam(RewardExParam exParam)
    {
        // The argument is stored, so GetRewardExParam returns it after
        // this call.
        m_exParam = exParam;
    }

    public void setScene(DungeonResult.GameResult scene)
    {
        m_scene = scene;
    }

    //外から操作用
    public QmaEnums.ItemCategory getItemCategory() {
        return m_itemCategory;
    }
    public uint getItemId() {
        return m_id;
    }
    public ulong getItemExId() {
        return m_ex_id;
    
    }
    public bool getIsNew() {
        return m_isNew;
    }

    public RewardExParam GetRewardExParam()
    {
        return m_exParam;
    }

    public void longtap(Thumbnail.ThumbnailBase m) {
        // Needs setScene to have been called, because m_scene starts null.
        m_scene.CallOtherFragmentDetail(m_id, m_ex_id);
    }

    public void makeThumb() {
        Transform parent = this.transform;
        // Only x and y are scaled; z stays 1.
        parent.localScale = new Vector3(m_scale, m_scale, 1);

        if (m_thumb != null)
        {
            // The old thumbnail is destroyed so repeated calls do not pile up thumbnails.
            GameObject.Destroy(m_thumb.gameObject);
        }
        m_thumb = Thumbnail.Factory.CreateRewardThumbnail(parent, m_itemCategory, m_id, m_ex_id, m_num, m_isNew, m_isDirect, m_exParam);

        if (m_thumb is Thumbnail.ItemThumbnail)
        {
            Thumbnail.ItemThumbnail objTyped = m_thumb as Thumbnail.ItemThumbnail;
            objTyped.isNew = m_isNew;
            // Present is the inverse of direct: a reward that was not given directly is marked as
            // a present.
            objTyped.isPresent = m_isDirect == true ? false : true;
        }
        else if (m_thumb is Thumbnail.WeaponThumbnail)
        {
            Thumbnail.WeaponThumbnail objTyped = m_thumb as Thumbnail.WeaponThumbnail;
            objTyped.isNew = m_isNew;
            objTyped.isPresent = m_isDirect == true ? false : true;
        }
        else if (m_thumb is Thumbnail.FragmentsThumbnail)
        {
            Thumbnail.FragmentsThumbnail objTyped = m_thumb as Thumbnail.FragmentsThumbnail;
            // Fragment thumbnails take their display data from the fragments master entry for
            // m_id.
            var fragmentsDetail = Master.FragmentsAccessor.Find(m_id);
            objTyped.SetFromDetail(fragmentsDetail);

            objTyped.isNew = m_isNew;
            objTyped.isPresent = m_isDirect == true ? false : true;
            objTyped.SetCollisionEnable(true);

            // The listener is added to the newly created thumbnail, so rebuilding does not stack
            // handlers on one object.
            objTyped.onLongTap.AddListener(longtap);
        }
        else if (m_thumb is Thumbnail.CustomizeItemThumbnail)
        {
            Thumbnail.CustomizeItemThumbnail objTyped = m_thumb as Thumbnail.CustomizeItemThumbnail;
            objTyped.isNew = m_isNew;
            objTyped.isPresent = m_isDirect == true ? false : true;
        }
        else
        {
            // 報酬種別に不正
        }
    }
}
