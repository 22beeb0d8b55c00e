/*
 * Creates copies of a hidden template image, fills each copy with a sprite and places it under one
 * of nine anchor transforms. Every copy is tracked so that RemoveAll can destroy them together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryStageImagePopupManager : MonoBehaviour
{
    private class PopupOne
    {
        public GameObject m_obj;
        public Image m_itemImage;
    }

    [SerializeField]
    private Transform m_positionUpLeft;
    [SerializeField]
    private Transform m_positionUpCenter;
    [SerializeField]
    private Transform m_positionUpRight;
    [SerializeField]
    private Transform m_positionLeft;
    [SerializeField]
    private Transform m_positionCenter;
    [SerializeField]
    private Transform m_positionRight;
    [SerializeField]
    private Transform m_positionBottomLeft;
    [SerializeField]
    private Transform m_positionBottomCenter;
    [SerializeField]
    private Transform m_positionBottomRight;
    [SerializeField]
    private GameObject m_srcPopupImage;

    private Transform[] m_positions;

    private List<PopupOne> m_activePopups = new List<PopupOne>();

    /// <summary>
    /// The template stays hidden. The array order must match the PopupPos values, because
    /// PopupImage indexes it with the enum cast to int.
    /// </summary>
    private void Awake()
    {
        m_srcPopupImage.SetActive(false);
        m_positions = new[]
        {
            m_positionUpLeft,
            m_positionUpCenter,
            m_positionUpRight,
            m_positionLeft,
            m_positionCenter,
            m_positionRight,
            m_positionBottomLeft,
            m_positionBottomCenter,
            m_positionBottomRight,
        };
    }
    /// <summary>
    /// A copy without an "ItemImage" child is destroyed straight away and is not tracked. Parenting
    /// with worldPositionStays false places the copy by its local values relative to the chosen
    /// anchor.
    /// </summary>
    public void PopupImage(QScript.Function.ADV.PopupPos pos, Sprite sprite)
    {
        PopupOne one = new PopupOne();
        one.m_obj = Instantiate(m_srcPopupImage);

        Transform target = one.m_obj.transform.Find("ItemImage");
        if (target == null) {
            Destroy(one.m_obj);
            return;
        }
        one.m_obj.SetActive(true);
        one.m_itemImage = target.GetComponent<Image>();
        m_activePopups.Add(one);

        one.m_itemImage.sprite = sprite;
        one.m_obj.transform.SetParent(m_positions[(int)pos], false);
    }
    /// <summary>
    /// Destroys every tracked copy and empties the list, so a later call does nothing.
    /// </summary>
    public void RemoveAll()
    {
        for(int i = 0; i < m_activePopups.Count; ++i)
        {
            Destroy(m_activePopups[i].m_obj);
        }
        m_activePopups.Clear();
    }
}
