/*
 * Drives a weapon fragment slot panel through a small state machine that a coroutine, started in
 * Start, checks once per frame. Tapping the thumbnail built by SetEvent switches to
 * FragmentsChoice, which runs the selection coroutine of the list given through SetFragmentsList.
 * A nonzero result stores the chosen fragment, enables the buttons and switches to SkillListSet.
 * That state builds one slot object per skill, shows the needed magica and goes back to Wait. The
 * remove and change buttons clear the chosen fragment and its skill slots again, and SetEvent must
 * run before any of these paths.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using Thumbnail;
using System.Collections.Generic;
using QmaTableTypes;
using static LoadAsyncCallback;
using static Master;
using static ObjNullChecker;

public class WeaponFragmentsMargeMarqueeList : MonoBehaviour
{
    /// <summary>
    /// States read by FragmentsChoiceCorutine; SkillListSet lasts one step, because SetSkillList
    /// switches to Wait when it finishes.
    /// </summary>
    public enum SlotChoiceState
    {
        Wait,
        FragmentsChoice,
        SkillListSet,
    }

    /// <summary>
    /// Written only through SetFragmentsChoiceMode, whether from the ChoiceState setter, a
    /// thumbnail tap, a selection result or SetSkillList.
    /// </summary>
    private SlotChoiceState currentState = SlotChoiceState.Wait;

    [SerializeField, NotNull, Header("GameObjects")]
    private Button m_chengeSlotButton;
    [SerializeField, NotNull]
    private Button m_removeFragmentsButton;
    [SerializeField, NotNull]
    private Text m_skillText;
    [SerializeField, NotNull]
    private GameObject m_posFragments;
    [SerializeField, NotNull]
    private Transform m_deathblowSlotRoot;
    [SerializeField, NotNull]
    private Canvas m_canvas;
    [SerializeField, NotNull]
    private TooltipDisplayArea m_tooltipDisplayArea;
    [SerializeField, NotNull]
    private Animator m_anim;
    [SerializeField, NotNull]
    private Text m_needMagicaText;

    /// <summary>
    /// Magica the chosen fragment needs; taken from NeedMagica in SetSkillList and set back to 0 by
    /// RemoveFragments, ResetDispInfo and Start.
    /// </summary>
    private uint m_magica;

    /// <summary>
    /// Write-only, so callers can switch the mode from outside; the polling coroutine acts on the
    /// new state on its next check.
    /// </summary>
    public SlotChoiceState ChoiceState
    {
        set
        {
            SetFragmentsChoiceMode( value );
        }
    }

    private void SetFragmentsChoiceMode( SlotChoiceState state )
    {
        currentState = state;
    }

    public string SetSkillName
    {
        set
        {
            m_skillText.text = value;
        }
    }

    public uint Magica
    {
        get
        {
            return m_magica;
        }
    }


    private Thumbnail.FragmentsList m_fragmentsList = null;

    /// <summary>
    /// Id returned by the selection coroutine; a result of 0 means nothing was chosen and is never
    /// stored here.
    /// </summary>
    private ulong m_setFragmentsID = 0;
    private QmaFragmentsData m_setFragmentsData;

    /// <summary>
    /// True only after a nonzero selection result; cleared at the start of each FragmentsChoice
    /// pass and by RemoveFragments.
    /// </summary>
    private bool m_bChoiceFragments = false;

    public QmaFragmentsData FragmentsData
    {
        get
        {
            return m_setFragmentsData;
        }
    }

    public bool ChoiceFragments
    {
        get
        {
            return m_bChoiceFragments;
        }
        set
        {
            m_bChoiceFragments = value;
        }
    }
    
    /// <summary>
    /// Created by SetEvent and null until then; the selection callback, RemoveFragments, ChangeSlot
    /// and ResetDispInfo all write to it.
    /// </summary>
    private FragmentsThumbnail m_materialFragmentsThumb = null;
    private EventTrigger.Entry m_baseChoiceEvent;

    /// <summary>
    /// Runs for the life of the component. In FragmentsChoice it waits for the whole selection to
    /// finish before checking again, so one selection cannot start twice. If no list has been
    /// given, CoFragmentsChoice ends at once with the state unchanged, and the choice is tried
    /// again on the next frame.
    /// </summary>
    IEnumerator FragmentsChoiceCorutine()
    {
        while (true)
        {
            switch (currentState)
            {
                case SlotChoiceState.Wait:
                    break;
                case SlotChoiceState.FragmentsChoice:
                    m_bChoiceFragments = false;
                    yield return StartCoroutine(CoFragmentsChoice());
                    break;
                case SlotChoiceState.SkillListSet:
                    SetSkillList();
                    break;
            }
            // Yielding on every pass, Wait included, keeps the loop to one check per frame.
            yield return null;
        }
    }
    
    /// <summary>
    /// 武器ラベル選択機の設定
    /// </summary>
    /// <param name="_list">エディタから設定できないのでPageSelecteShopから呼んで下さい。</param>
    public void SetFragmentsList(Thumbnail.FragmentsList _list)
    {
        m_fragmentsList = _list;
    }

    /// <summary>
    /// 武器ラベル選択機の所持品の有無の取得
    /// </summary>
    /// <returns></returns>
    public bool GetFragmentsList()
    {
        bool exists = false;
        if (m_fragmentsList != null)
        {
            exists = true;
        }
        return exists;
    }

    /// <summary>
    /// 装備ラベルの選択を行うコルーチン。FragmentsからCoFragmentsChoiceで呼び出し。
    /// </summary>
    public IEnumerator CoFragmentsChoice()
    {
        // Waits for the list's selection coroutine; its first callback gets the chosen fragment
        // id, and 0 sends the panel back to Wait without touching the current choice.
        var _list = m_fragmentsList;
        if (_list != null)
        {
            yield return m_fragmentsList.CoSelectWeaponFragmentsCombineSozai(
                _result =>
                {
                    if (_result != 0)
                    {
                        m_bChoiceFragments = true;
                        m_setFragmentsID = _result;
                        // Full fragment data is looked up by id in the response cache;
                        // SetSkillList later reads FragmentsId and NeedMagica from it.
                        m_setFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_setFragmentsID);

                        m_removeFragmentsButton.interactable = true;
                        m_chengeSlotButton.interactable = true;

                        m_materialFragmentsThumb.SetFromInstance(m_setFragmentsData);
                        m_materialFragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
                        m_materialFragmentsThumb.SetRectType(ThumbnailBase.RectType.Square);
                        // The next check of the state builds the skill slots for this fragment.
                        SetFragmentsChoiceMode(SlotChoiceState.SkillListSet);
                    }
                    else
                    {
                        SetFragmentsChoiceMode(SlotChoiceState.Wait);
                    }
                },
                serialId =>
                {
                } );

            // The list object is destroyed after every selection, whether or not something was
            // chosen, so a new list must be given through SetFragmentsList before the next choice.
            Destroy( m_fragmentsList.gameObject );
        }
    }

    /// <summary>
    /// サムネイルのパスの設定
    /// </summary>
    /// <param name="cardPath"></param>
    /// <returns></returns>
    public static string GetThumbnailPrefubFilePath(string cardPath)
    {
        // For example "abc" gives "Card/abc_th_s.png".
        string path = "Card/" + cardPath + "_th_s.png";
        return path;
    }

    private void CallbackSetBaseImage(RequestInfo _info)
    {
        //材料ちゃんのセットは必要ないので続き無し
    }

    /// <summary>
    /// セットされた武器ラベルの性能・スロット・スキルリストの設定
    /// </summary>
    private void SetSkillList()
    {
        // Old slots are removed first; Destroy takes effect at the end of the frame, so they
        // vanish after the new ones appear.
        ResetSkillList();

        //スキルリストを更新
        uint fragmentId = m_setFragmentsData.FragmentsId;
        List<FragmentsWeaponSlotDetail> skillList = FragmentsWeaponSlotAccessor.GetSkillList(fragmentId);
        // One DeathblowSlot prefab instance per skill in the fragment's slot list, parented
        // without keeping its world position so it lays out under the root, and given the canvas
        // and tooltip area for its tooltip.
        for (int i = 0; i < skillList.Count; i++)
        {
            var m_skillSlotObject = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/DeathblowSlot.prefab");
            GameObject deathblow = Instantiate(m_skillSlotObject);
            deathblow.gameObject.SetActive(true);
            deathblow.transform.SetParent(m_deathblowSlotRoot, false);
            DeathblowSlot deathblowSlot = deathblow.GetComponent<DeathblowSlot>();

            SkillDetail skillDetail = SkillAccessor.Find(skillList[i].skill_id);
            deathblowSlot.SetParameter(skillDetail, m_canvas, m_tooltipDisplayArea);
        }
        // Magica exposes this same value to callers.
        m_magica = m_setFragmentsData.NeedMagica;
        m_needMagicaText.text = m_magica.ToString();
        uint userMagica = ResponseCacheBase<UserDataCache>.Instance.Get().Magica;
        // Going back to Wait makes this a one-time step, so the slots are not rebuilt every frame.
        SetFragmentsChoiceMode( SlotChoiceState.Wait );
    }

    private void ResetSkillList()
    {
        // Destroy only marks each child for removal at the end of the frame, so destroying them
        // does not disturb this loop over the children.
        foreach (Transform child in m_deathblowSlotRoot)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Full clear: unlike ChangeSlot it also disables the remove button, sets the shown magica to 0
    /// and clears ChoiceFragments.
    /// </summary>
    private void RemoveFragments()
    {
        m_setFragmentsData = null;
        m_materialFragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumb.SetRectType(ThumbnailBase.RectType.Square);
        m_removeFragmentsButton.interactable = false;
        m_magica = 0;
        m_needMagicaText.text = m_magica.ToString();
        m_bChoiceFragments = false;

        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        ResetSkillList();
    }

    /// <summary>
    /// Clears the chosen fragment and its skill slots but leaves the buttons, the magica text and
    /// ChoiceFragments as they are.
    /// </summary>
    private void ChangeSlot()
    {
        m_setFragmentsData = null;
        m_materialFragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumb.SetRectType(ThumbnailBase.RectType.Square);

        foreach ( Transform child in m_deathblowSlotRoot ) 
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// 表示情報をリセット
    /// </summary>
    public void ResetDispInfo()
    {
        m_materialFragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumb.SetRectType(ThumbnailBase.RectType.Square);
        ChangeSlot();
        ResetWindowAnimator();
        m_removeFragmentsButton.interactable = false;
        m_magica = 0;
        m_needMagicaText.text = m_magica.ToString();
    }

    /// <summary>
    /// Animコントローラー起動
    /// </summary>
    public void ResetWindowAnimator()
    {
        // Plays the state on layer 0 from normalized time 0, restarting it even if it is already
        // playing.
        m_anim.Play("slide_up_out", 0, 0);
    }

    /// <summary>
    /// イベントと画像の設定
    /// </summary>
    /// <returns></returns>
    public FragmentsThumbnail SetEvent()
    {
        m_materialFragmentsThumb = Thumbnail.Factory.CreateFragmentsThumbnail(m_posFragments.transform,
        Thumbnail.Factory.ThumbnailSize.Normal
        );
        
        // タップした時の振る舞い
        m_materialFragmentsThumb.onTap.AddListener(
            (_weaponThumnail) =>
            {
                SoundPlayer.PlaySe("SD_MODE_SELECT");
                // The polling coroutine sees this state on its next frame and starts the
                // selection.
                SetFragmentsChoiceMode( SlotChoiceState.FragmentsChoice );
            }
        );

        m_materialFragmentsThumb.buttonState = FragmentsThumbnail.ButtonState.Empty;
        m_materialFragmentsThumb.SetRectType(ThumbnailBase.RectType.Square);
        
        return m_materialFragmentsThumb;
    }

    public void SetChengeSlotButtonEvent(UnityEngine.Events.UnityAction action)
    {
        m_chengeSlotButton.onClick.AddListener(action);
    }

    public void SetFragmentsChoiseState()
    {
        SetFragmentsChoiceMode( SlotChoiceState.FragmentsChoice );
    }

    public void Start()
    {
        // ChangeSlot is added here, so it runs on every click together with any action added
        // through SetChengeSlotButtonEvent.
        m_chengeSlotButton.onClick.AddListener(ChangeSlot);
        m_removeFragmentsButton.onClick.AddListener(RemoveFragments);

        m_magica = 0;
        m_needMagicaText.text = m_magica.ToString();
        foreach ( Transform child in m_deathblowSlotRoot ) 
        {
            Destroy(child.gameObject);
        }

        m_chengeSlotButton.interactable = true;
        // The remove button stays disabled until a fragment is chosen.
        m_removeFragmentsButton.interactable = false;

        StartCoroutine( FragmentsChoiceCorutine() );
    }

}
