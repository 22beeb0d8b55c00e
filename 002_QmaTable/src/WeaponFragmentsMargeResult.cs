/*
 * Shows the result of merging a fragment into a weapon. Start reads the base weapon, the weapon
 * after the merge, the material fragment and a 1-based skill slot number from the scene arguments,
 * or takes cache entries when there are none. It then sets up the 3D weapon model and hooks the
 * next button to leave the scene. OnEnable replays the merge animation, and OnAnimStart fills the
 * material thumbnail and the result text with the merged weapon's stats and one skill. ClearEvents
 * hides the text box and removes every next-button listener.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using QmaTableTypes;
using Thumbnail;
using static Master;
using static ObjNullChecker;
using GameObjectExtensions;

public class WeaponFragmentsMargeResult : MyPageSceneBase
{
    [SerializeField, NotNull, Header("GameObjects")]
    private Transform m_transformBaseRoot = null;
    [SerializeField, NotNull]
    private Transform m_transformSozaiRoot = null;

    [SerializeField, NotNull]
    private GameObject m_objBase = null;
    [SerializeField, NotNull]
    private FragmentsThumbnail m_objSozai = null;

    [SerializeField, NotNull]
    private GameObject m_objTextBox = null;
    [SerializeField, NotNull]
    private Text m_textMessage = null;

    [SerializeField, NotNull]
    private Animator m_animator = null;
    [SerializeField, NotNull]
    private Button m_button = null;

    [SerializeField, NotNull, Header("Assets")]
    private WeaponModelDisplay m_prefabWeaponModelDisplay = null;

    /// <summary>
    /// Created from the prefab on the first SetBaseWeaponBefore call and reused by later calls.
    /// </summary>
    private WeaponModelDisplay m_weaponModelDisplay = null;

    private uint m_beforeLv = default(uint);
    private uint m_beforeAtk = default(uint);
    private uint m_beforeDef = default(uint);
    private uint m_beforeTec = default(uint);
    private uint m_beforeExp = default(uint);
    private uint m_afterLv = default(uint);
    private uint m_afterAtk = default(uint);
    private uint m_afterDef = default(uint);
    private uint m_afterTec = default(uint);
    private uint m_afterExp = default(uint);

    /// <summary>
    /// 1-based slot the skill was set into; OnAnimStart subtracts 1 from it to index the skill
    /// list.
    /// </summary>
    private int m_slotNumber = 0;

    private QmaWeaponInstanceData m_weaponBaseData = new QmaWeaponInstanceData();
    private QmaWeaponInstanceData m_weaponDataMargeAfter = new QmaWeaponInstanceData();
    private QmaFragmentsData m_materialFragmentsData = new QmaFragmentsData();

    private UnityEngine.Events.UnityEvent m_onEndAnim = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// Material fragment drawn by OnAnimStart; Start replaces it with the scene argument or a cache
    /// entry.
    /// </summary>
    private QmaFragmentsData m_sozaiFragments = new QmaFragmentsData();

    /// <summary>
    /// 武器合成の画面の次へボタンイベント
    /// </summary>
    public UnityEngine.UI.Button.ButtonClickedEvent OnClickNext
    {
        // Exposes the next button's click event; Start adds ExitScene to it, and ClearEvents
        // removes every listener, that one included.
        get
        {
            return m_button.onClick;
        }
    }

    /// <summary>
    /// 合成される武器の情報をセット
    /// </summary>
    /// <param name="data"></param>
    public void SetBaseWeaponBefore( QmaWeaponInstanceData data )
    {
        // Exp is passed as 0, so the stored level is the one FindFromExp returns for 0 exp.
        SetBaseWeaponBefore(data.Atk, data.Def, data.Tec, 0, data.Detail);
    }

    /// <summary>
    /// 合成される武器の合成前の性能を設定
    /// </summary>
    /// <param name="atk"></param>
    /// <param name="def"></param>
    /// <param name="tec"></param>
    /// <param name="exp"></param>
    /// <param name="weaopnDetail"></param>
    public void SetBaseWeaponBefore( uint atk, uint def, uint tec, uint exp, WeaponDetail weaopnDetail )
    {
        // Only the first call instantiates the display, keeping its local placement under the base
        // root; later calls just change the weapon shown.
        if( m_weaponModelDisplay == null )
        {
            GameObject go = GameObject.Instantiate( m_prefabWeaponModelDisplay.gameObject ) as GameObject;
            go.transform.SetParent( m_transformBaseRoot, false );
            m_weaponModelDisplay = go.GetComponent<WeaponModelDisplay>();
        }

        m_weaponModelDisplay.SetWeapon( weaopnDetail );

        // Level is derived from exp through the common level table.
        CommonLevelDetail lv = CommonLevelAccessor.FindFromExp(exp);

        m_beforeLv = lv.level;
        m_beforeAtk = atk;
        m_beforeDef = def;
        m_beforeTec = tec;
        m_beforeExp = exp;
    }

    /// <summary>
    /// 合成される武器の合成後の情報を設定
    /// </summary>
    /// <param name="afterData"></param>
    public void SetBaseWeaponAfter( QmaWeaponInstanceData afterData )
    {
        SetBaseWeaponAfter(0, 0, 0, 0);
    }

    /// <summary>
    /// 合成される武器の合成後の性能を設定。
    /// </summary>
    /// <param name="atk"></param>
    /// <param name="def"></param>
    /// <param name="tec"></param>
    /// <param name="exp"></param>
    public void SetBaseWeaponAfter( uint atk, uint def, uint tec, uint exp )
    {
        CommonLevelDetail lv = CommonLevelAccessor.FindFromExp(exp);

        m_afterLv = lv.level;
        m_afterAtk = atk;
        m_afterDef = def;
        m_afterTec = tec;
        m_afterExp = exp;
    }

    /// <summary>
    /// 武器合成に使われたフラグメントをセット
    /// </summary>
    /// <param name="data"></param>
    public void SetSozaiFragments( QmaFragmentsData data )
    {
        SetSozaiFragments(default(FragmentsDetail));
    }

    /// <summary>
    /// 武器合成に使われたフラグメントをセット
    /// </summary>
    /// <param name="fragmentsDetail"></param>
    public void SetSozaiFragments( FragmentsDetail fragmentsDetail )
    {
    }

    public void ClearEvents()
    {
        m_objTextBox.SetGraphicsEnableRecursively( false );
        m_button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Old thumbnails under the material root are destroyed first, so repeated calls do not pile
    /// them up. The text is then built from the merged weapon: its name, the three bonus stats
    /// separated by full-width spaces, and one skill's name with its parsed description.
    /// </summary>
    public void OnAnimStart()
    {
        foreach(Transform trans in m_transformSozaiRoot)
        {
            GameObject.Destroy( trans.gameObject );
        }

        FragmentsThumbnail thumb = Thumbnail.Factory.CreateFragmentsThumbnail( m_transformSozaiRoot, Thumbnail.Factory.ThumbnailSize.Normal );
        thumb.buttonState = FragmentsThumbnail.ButtonState.View;
        thumb.SetFromDetail(m_sozaiFragments.Detail);
        thumb.SetRectType( ThumbnailBase.RectType.Default );
        thumb.thumbnailNameVisible = false;

        string atk = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "：" + m_weaponDataMargeAfter.Atk + "　";
        string dev = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "：" + m_weaponDataMargeAfter.Def + "　";
        string tec = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpTec) + "：" + m_weaponDataMargeAfter.Tec + "\n";

        List<uint> skillList = m_weaponDataMargeAfter.GetAllSkillList();
        string skill = string.Empty;

        // With every skill slot filled, the chosen slot's skill is shown, e.g. MaxSkill 3, three
        // skills and slot 2 read index 1. Otherwise the last skill in the list is shown, e.g. two
        // skills read index 1. In both cases the list needs at least one skill.
        if (skillList.Count == m_weaponBaseData.MaxSkill)
        {
            skill += SkillAccessor.Find(skillList[(m_slotNumber - 1)]).name + "　\n";
            skill += StringUtil.QMCRichTextParse(SkillAccessor.Find(skillList[(m_slotNumber - 1)]).description) + "\n";   
        }
        else
        {
            skill += SkillAccessor.Find(skillList[(skillList.Count - 1)]).name + "　\n";
            skill += StringUtil.QMCRichTextParse(SkillAccessor.Find(skillList[(skillList.Count - 1)]).description) + "\n";
        }
        
        string msg = m_weaponDataMargeAfter.Detail.name + "　" + atk + dev + tec + skill;
        m_textMessage.text = msg;
    }
    // Use this for initialization
    protected override IEnumerator Start()
    {
        // Hashtable passed in from the previous scene; all four keys must be present, because
        // unboxing a missing "setSkillSlotNumber" value to int throws.
        var sceneArg = userData.sceneArg as System.Collections.Hashtable;
        QmaFragmentsData materialData = new QmaFragmentsData();

        if (sceneArg != null)
        {
            m_weaponBaseData = (QmaWeaponInstanceData)sceneArg[ "baseWeaponData" ];
            m_weaponDataMargeAfter = (QmaWeaponInstanceData)sceneArg["baseWeaponDataAfter"];
            m_sozaiFragments = (QmaFragmentsData)sceneArg[ "materialFragmentsData" ];
            m_slotNumber = (int)sceneArg[ "setSkillSlotNumber" ];
        }
        else
        {
            // With no scene arguments, the third cached weapon and fragment are used, so each
            // cache needs at least three entries.
            m_weaponBaseData = ResponseCacheBase<WeaponCache>.Instance.List[ 2 ];
            m_sozaiFragments = ResponseCacheBase<FragmentsCache>.Instance.List[ 2 ];
        }

        SetBaseWeaponBefore( m_weaponBaseData );
        SetSozaiFragments(materialData);

        m_button.onClick.AddListener( ExitScene );

        SoundPlayer.PlaySe("SD_SYNTH1");

        // The base scene's startup runs only after this scene's data and button are set up.
        yield return base.Start();
    }

    /// <summary>
    /// 合成アニメ再生
    /// </summary>
    private void OnEnable()
    {
        // Each time the object is enabled, the text graphics come back on, the base object is
        // hidden and the combine animation replays from its start on layer 0.
        m_objTextBox.SetGraphicsEnableRecursively( true );
        m_objBase.gameObject.SetActive( false );
        m_animator.Play( "Fragments_combine_enshutu", 0, 0 );
    }

    private void ExitScene()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        Exit();
    }
}
