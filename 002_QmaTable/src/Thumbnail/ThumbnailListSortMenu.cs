/*
 * A sort-and-filter menu for thumbnail lists. Callers add filter and sort entries with AddFilter
 * and AddSort, then run CoPlay, which sets up the SortFilterManager once, plays the "in"
 * animation, and waits for OK, Cancel or the back key. Only OK saves the toggle choices. Each
 * CoPlay starts by restoring the last saved choices, so anything changed and then cancelled is
 * dropped. The Get methods read the current selection, using group indices that shift or become -1
 * when a group has no entries.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Thumbnail
{
public class ThumbnailListSortMenu : MonoBehaviour
{
    /// <summary>
    /// Members are Descend (value 0) then Ascend (value 1); GetSortOrder returns Descend when the
    /// order group has been removed.
    /// </summary>
    public enum SortOrder
    {
        Descend,
        Ascend,
    }

    [SerializeField]
    private SortFilterManager m_sortFilterManager;

    [SerializeField]
    private Button m_buttonOk;

    [SerializeField]
    private Button m_buttonCancel;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private Transform m_parentFilters;

    [SerializeField]
    private Transform m_parentSorts;

    [SerializeField]
    private Transform m_parentSortOrder;
    
    /// <summary>
    /// Template for filter entries. Awake hides it, and AddFilter activates each clone made from
    /// it.
    /// </summary>
    [SerializeField]
    private GameObject m_objFilterToggle;

    /// <summary>
    /// Template for sort entries. It is handled like the filter template, but its clones go under
    /// m_parentSorts.
    /// </summary>
    [SerializeField]
    private GameObject m_objSortToggle;

    [SerializeField]
    private SortFilterToggle m_toggleAcend;

    [SerializeField]
    private SortFilterToggle m_toggleDecend;

    [SerializeField]
    private TextMeshProUGUI m_textTitleFilter;

    [SerializeField]
    private TextMeshProUGUI m_textTitleSort;
    
    /// <summary>
    /// 初期化済みかどうか
    /// </summary>
    bool m_bInitialized;

    /// <summary>
    /// フィルタのSortFilterManager内のインデックス
    /// </summary>
    int m_idxToggleFilter = 0;

    /// <summary>
    /// ソートのSortFilterManager内のインデックス
    /// </summary>
    int m_idxToggleSorts = 1;

    /// <summary>
    /// オーダーのSortFilterManager内のインデックス
    /// </summary>
    int m_idxToggleSortOrder = 2;

    /// <summary>
    /// サウンド用フラグ
    /// </summary>
    bool m_flagSe = false;

    /// <summary>
    /// オーダーボタンの表示フラグ
    /// </summary>
    bool m_flagActiveSortOrder = true;



    /// <summary>
    /// Hides the two templates so they are not shown as options themselves; only the clones made by
    /// AddFilter and AddSort are shown.
    /// </summary>
    public void Awake()
    {
        m_objFilterToggle.SetActive(false);
        m_objSortToggle.SetActive(false);
    }

    /// <summary>
    /// Plays the selection sound only when flag is true and m_flagSe is set, so it stays silent
    /// while CoPlay is setting toggles up or closing.
    /// </summary>
    public void se(bool flag)
    {

        if (flag && m_flagSe)
        {
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        }
    }


    /// <summary>
    /// The menu is shown again on each call; _onExit receives true only when OK closed it.
    /// </summary>
    public IEnumerator CoPlay(UnityAction<bool> _onExit)
    {
        gameObject.SetActive(true);

        // Sound stays off while the saved choices are applied and the intro animation plays, so
        // only changes the user makes are heard.
        m_flagSe = false;

        // The one-time setup, including the order-toggle listeners, runs on the first call only,
        // so repeated calls do not stack those listeners.
        if(m_bInitialized == false)
        {
            m_sortFilterManager.Initialize();

            // Every filter starts switched on; the SaveChoiceToggles call below stores that as the
            // first saved state.
            var all = m_parentFilters.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < all.Length; i++)
            {
                all[i].isOn = true;
            }

            m_bInitialized = true;

            // フィルターとソートが1つもないなら、非表示にしておく
            m_sortFilterManager.SaveChoiceToggles();
            var a = m_sortFilterManager.GetSelectTogglesIndex(0);
            // With no filter group, the sort and order groups move down one place. For example,
            // sorts go from index 1 to 0 and order goes from 2 to 1.
            if (a.Length == 0)
            {
                m_parentFilters.gameObject.SetActive(false);
                m_idxToggleFilter   = -1;
                m_idxToggleSorts    = 0;
                m_idxToggleSortOrder    = 1;
            }
            var b = m_sortFilterManager.GetSelectTogglesIndex(1);
            // An empty result for group 1 hides both the sort list and the order toggles and marks
            // both indices -1. GetSelectSort then falls back to 0 and GetSortOrder falls back to
            // Descend.
            if( b.Length ==0 )
            {
                m_parentSorts.gameObject.SetActive(false);
                m_parentSortOrder.gameObject.SetActive( false );
                m_idxToggleSorts    = -1;
                m_idxToggleSortOrder    = -1;
            }
            // SetActiveSortOrder is only read here, so it has to be called before the first CoPlay
            // to take effect.
            if(m_flagActiveSortOrder == false)
            {
                m_parentSortOrder.gameObject.SetActive( false );
            }

            m_toggleAcend.onValueChanged.AddListener(val=> {
                if (val && m_flagSe)
                {
                    SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                }
            });
            m_toggleDecend.onValueChanged.AddListener(val => {
                if (val && m_flagSe)
                {
                    SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                }
            });
        }

        // Restores the last saved choices, which undoes any edits from a session that ended with
        // Cancel or the back key.
        m_sortFilterManager.ReflectSavedChoiceToggles();

        m_animator.SetTrigger( "in" );
        // Waits one frame so the animator has entered the triggered state before normalizedTime is
        // read; otherwise the previous state's value could end the wait at once.
        yield return null;

        yield return new WaitWhile( ()=> m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f );


        m_flagSe = true;


        var bExit = false;
        var bOk = false;

        // Clears earlier OK listeners so each call leaves exactly one OK handler that writes to
        // this call's local flags.
        m_buttonOk.onClick.RemoveAllListeners();

        // OK
        m_buttonOk.onClick.AddListener(
            ()=>
            {
                bExit = true;
                bOk = true;
                m_sortFilterManager.SaveChoiceToggles();
                Hide();
            }
        );
        // cancel
        m_buttonCancel.onClick.AddListener(
            () =>
            {
                bExit = true;
                Hide();
            }
            );
        // 戻るキー
        BackKeyManager.Instance.Regist("sortmenu",()=>{
            bExit = true;
            Hide();
        });


        //終わるまで待つ
        yield return new WaitWhile( () => !bExit );

        m_flagSe = false;

        _onExit.Invoke(bOk);

        yield return null;

        // Hide has already deactivated the object, so this only waits for the animation while the
        // animator still reports itself initialized.
        if (m_animator.isInitialized)
        {

            yield return new WaitWhile(() => m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
        }
    }


    public int[] GetSelectFilters()
    {
        return m_sortFilterManager.GetSelectTogglesIndex( m_idxToggleFilter );
    }

    /// <summary>
    /// Returns the first selected sort index, or 0 when none is selected or the sort group was
    /// removed.
    /// </summary>
    public int GetSelectSort()
    {
        var ls = m_sortFilterManager.GetSelectTogglesIndex(m_idxToggleSorts);
        if (0 < ls.Length)
        {
            return ls[0];
        }
        return 0;
    }

    public SortOrder GetSortOrder()
    { 
        if( 0 <= m_idxToggleSortOrder )
        {
            return m_sortFilterManager.GetSelectToggle<SortOrder>(m_idxToggleSortOrder);
        }
        return SortOrder.Descend;
    }

    /// <summary>
    /// worldPositionStays is false, so the clone takes the parent's layout space. A filter plays
    /// the sound on every change, on or off, while sound is enabled.
    /// </summary>
    public void AddFilter( string _name )
    {
        var obj     = Instantiate(m_objFilterToggle);
        obj.SetActive(true);
        obj.transform.SetParent(m_parentFilters, false);
        var text    = obj.GetComponentInChildren<TextMeshProUGUI>();
        if( text != null )
        {
            text.text   = _name;
        }
        var toggle  = obj.GetComponentInChildren<SortFilterToggle>();
        toggle.onValueChanged.AddListener( val=> {
            if (m_flagSe)
            {
                SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
            }
        });
    }

    /// <summary>
    /// This also re-shows the order toggles that CoPlay may have hidden. Unlike a filter, a sort
    /// plays the sound only when it is switched on.
    /// </summary>
    public void AddSort( string _name )
    {
        var obj     = Instantiate(m_objSortToggle);
        obj.SetActive(true);
        obj.transform.SetParent(m_parentSorts, false);
        m_parentSortOrder.gameObject.SetActive( true );
        var text    = obj.GetComponentInChildren<TextMeshProUGUI>();
        if( text != null )
        {
            text.text   = _name;
        }
        var toggle  = obj.GetComponentInChildren<SortFilterToggle>();
        toggle.onValueChanged.AddListener( val=> {
            if (val && m_flagSe)
            {
                SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
            }
        });
    }

    public void SetActiveSortOrder( bool flag )
    {
        m_flagActiveSortOrder   = flag;
    }

    public void SetTitleFilter( string  str )
    {
        m_textTitleFilter.text  = str;
    }

    public void SetTitleSort( string  str )
    {
        m_textTitleSort.text    = str;
    }

    /// <summary>
    /// Resets the "in" trigger so a trigger that was not consumed cannot replay the intro the next
    /// time the menu is opened.
    /// </summary>
    void Hide()
    {
        BackKeyManager.Instance.Unregist("sortmenu");
        m_animator.ResetTrigger("in");
        gameObject.SetActive(false);
    }

}

}
