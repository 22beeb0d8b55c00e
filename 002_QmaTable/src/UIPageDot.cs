/*
 * Draws a page indicator as one UI Text string of dot characters. Rich-text color tags mark one
 * dot with the active color and the others with the inactive color. Setup and SetActiveIndex check
 * and store the dot count and active index, then rebuild the text. OnValidate clamps edits made in
 * the inspector. ExecuteInEditMode makes it update in the editor as well.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIPageDot : MonoBehaviour
{
    /// <summary>
    /// Zero-based index of the highlighted dot, kept below m_NumDot.
    /// </summary>
    [Header("アクティブ位置")]
    [SerializeField]
    uint m_IdxActive = 0;

    [Header("色")]
    [SerializeField]
    string m_ColorActive = "white";
    [SerializeField]
    string m_ColorNotActive = "grey";

    [Header("ドット数")]
    [SerializeField]
    uint m_NumDot = 1;

    Text m_Text;

    private void GetTextComponent()
    {
        if(m_Text == null)
        {
            m_Text = GetComponent<Text>();
            if(m_Text == null)
            {
                Debug.LogErrorFormat("{0} has no Text component", gameObject.name);
            }
        }
    }

   void Awake()
    {
        GetTextComponent();   
    }

    void Start()
    {
        UpdateText();
    }

   /// <summary>
   /// Throws ArgumentException when num is zero or cur is not below num, before any field changes.
   /// </summary>
   public void Setup(uint num, uint cur)
    {
        GetTextComponent();
        if(num == 0 || cur >= num)
        {
            throw new ArgumentException();
        }

        m_NumDot = num;
        m_IdxActive = cur;

        UpdateText();
    }

    public void SetActiveIndex(uint cur)
    {
        if (m_NumDot == 0 || cur >= m_NumDot)
        {
            throw new ArgumentException();
        }

        // An unchanged index skips rebuilding the text.
        if(m_IdxActive == cur)
        {
            return;
        }

        m_IdxActive = cur;
        UpdateText();
    }

    /// <summary>
    /// Clamps inspector edits so UpdateText's unsigned arithmetic stays in range. Example: 3 dots
    /// with index 5 becomes index 2, and 0 dots becomes 1.
    /// </summary>
    void OnValidate()
    {
        if (m_NumDot == 0)
        {
            m_NumDot = 1;
        }

        if (m_IdxActive >= m_NumDot)
        {
            m_IdxActive = m_NumDot - 1;
        }
    }

   /// <summary>
   /// Builds the inactive run before the active dot, the active dot, then the inactive run after
   /// it. Example: 4 dots with index 1 gives idxPost = 4 - 1 - 1 = 2, so one inactive dot, one
   /// active dot and two inactive dots. The unsigned subtraction depends on the index being below
   /// the count.
   /// </summary>
   void UpdateText()
    {
        StringBuilder sb = new StringBuilder();

        string strTagActive = "<color=" + m_ColorActive + ">";
        string strTagNotActive = "<color=" + m_ColorNotActive + ">";
        string strTagEnd = "</color>";
        string strDot = "●";

        // pre
        if (m_IdxActive > 0)
        {
            sb.Append(strTagNotActive);
            for (int i = 0; i < m_IdxActive; i++)
            {
                sb.Append(strDot);
            }
            sb.Append(strTagEnd);
        }

        // active
        sb.Append(strTagActive);
        sb.Append(strDot);
        sb.Append(strTagEnd);

        // post
        uint idxPost = m_NumDot - m_IdxActive - 1;
        if (idxPost > 0)
        {
            sb.Append(strTagNotActive);
            for (int i = 0; i < idxPost; i++)
            {
                sb.Append(strDot);
            }
            sb.Append(strTagEnd);
        }

        m_Text.text = sb.ToString();
    }

}
