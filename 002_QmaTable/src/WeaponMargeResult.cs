/*
 * Shows the result of combining weapons into a base weapon. Start reads the base weapon, its
 * after-combine data and the material weapons from the scene argument Hashtable, shows the base
 * weapon's model and stores the material details. OnEnable restarts the combine animation and
 * hides the material template. OnAnimStart then builds one material entry per stored detail and
 * writes the result text from the after-combine data. The button leaves the scene, and ClearEvents
 * hides the text box and removes every button listener.
 */
using System.Collections;
using System.Collections.Generic;
using GameObjectExtensions;
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Thumbnail;
using TMPro;

public class WeaponMargeResult : MyPageSceneBase
{

    [SerializeField, NotNull, Header("GameObjects")]
    Transform m_transformBaseRoot;
    [SerializeField, NotNull]
    Transform m_transformSozaiRoot;
    [SerializeField, NotNull]
    WeaponListMixAnimSozai m_objSozai;

    [SerializeField, NotNull]
    GameObject m_objTextBox;
    [SerializeField, NotNull]
    Text m_textMessage;
    [SerializeField, NotNull]
    Text m_textPlusMessage;
    [SerializeField, NotNull]
    Animator m_animator;
    [SerializeField, NotNull]
    Button m_button;


    [SerializeField, NotNull, Header("Assets")]
    WeaponModelDisplay m_prefabWeaponModelDisplay;

    /// <summary>
    /// Created from m_prefabWeaponModelDisplay on the first SetBaseWeaponBefore call and reused by
    /// later calls.
    /// </summary>
    WeaponModelDisplay m_weaponModelDisplay;



    uint m_beforeLv = 0;
    uint m_beforeAtk = 0;
    uint m_beforeDef = 0;
    uint m_beforeTec = 0;
    uint m_beforeExp = 0;

    uint m_afterLv = 0;
    uint m_afterAtk = 0;
    uint m_afterDef = 0;
    uint m_afterTec = 0;
    uint m_afterExp = 0;


    /// <summary>
    /// Both default to empty instances; only Start replaces them from the scene argument.
    /// </summary>
    QmaWeaponInstanceData m_weaponBaseData = new QmaWeaponInstanceData();
    QmaWeaponInstanceData m_weaponDataMargeAfter = new QmaWeaponInstanceData();

    UnityEvent m_onEndAnim = new UnityEvent();

    /// <summary>
    /// Hands out the button's own onClick event, so listeners added here sit beside ExitScene and
    /// are removed by ClearEvents.
    /// </summary>
    public UnityEngine.UI.Button.ButtonClickedEvent OnClickNext
    {
        get { return m_button.onClick; }

    }





    public void SetBaseWeaponBefore(QmaWeaponInstanceData data)
    {
        SetBaseWeaponBefore(data.Atk, data.Def, data.Tec, 0, data.Detail);
    }
    /// <summary>
    /// The level is not passed in but looked up from exp in the master level table.
    /// </summary>
    public void SetBaseWeaponBefore(uint atk, uint def, uint tec, uint exp, QmaTableTypes.WeaponDetail weaopnDetail)
    {
        if (m_weaponModelDisplay == null)
        {
            GameObject go = Object.Instantiate(m_prefabWeaponModelDisplay.gameObject);
            go.transform.SetParent(m_transformBaseRoot, false);
            m_weaponModelDisplay = go.GetComponent<WeaponModelDisplay>();
        }

        m_weaponModelDisplay.SetWeapon(weaopnDetail);

        QmaTableTypes.CommonLevelDetail detail = Master.CommonLevelAccessor.FindFromExp(exp);
        m_beforeLv = detail.level;
        m_beforeAtk = atk;
        m_beforeDef = def;
        m_beforeTec = tec;
        m_beforeExp = exp;
    }
    public void SetBaseWeaponAfter(QmaWeaponInstanceData afterData)
    {
        SetBaseWeaponAfter(0, 0, 0, 0);

    }
    public void SetBaseWeaponAfter(uint atk, uint def, uint tec, uint exp)
    {
        QmaTableTypes.CommonLevelDetail detail = Master.CommonLevelAccessor.FindFromExp(exp);
        m_afterLv = detail.level;
        m_afterAtk = atk;
        m_afterDef = def;
        m_afterTec = tec;
        m_afterExp = exp;
    }


    public void SetSozaiWeapons(List<QmaWeaponInstanceData> datas)
    {
        List<QmaTableTypes.WeaponDetail> details = new List<QmaTableTypes.WeaponDetail>();

        for (int i = 0; i < datas.Count; i++)
        {
            details.Add(datas[i].Detail);

        }
        SetSozaiWeapons(details);

    }

    /// <summary>
    /// Keeps the given list itself, so later changes by the caller show up when OnAnimStart builds
    /// the entries.
    /// </summary>
    public void SetSozaiWeapons(List<QmaTableTypes.WeaponDetail> weaponDetails)
    {
        m_sozaiWeapons = weaponDetails;


    }


    List<QmaTableTypes.WeaponDetail> m_sozaiWeapons = new List<QmaTableTypes.WeaponDetail>();
    public void ClearEvents()
    {
        m_objTextBox.SetGraphicsEnableRecursively(false);
        m_button.onClick.RemoveAllListeners();
    }

    public void OnAnimStart()
    {
        // Removes entries from an earlier run; Unity destroys objects at the end of the frame, so
        // the loop over the children is not disturbed.
        foreach (Transform child in m_transformSozaiRoot)
        {
            if (child != m_objSozai.transform)
            {
                Destroy(child.gameObject);
            }
        }

        for(int i = 0; i < m_sozaiWeapons.Count; i++)
        {
            // The template may already be inactive after OnEnable, so each clone is activated
            // explicitly; worldPositionStays false makes it take the root's local layout.
            GameObject go = Instantiate(m_objSozai.gameObject);
            go.SetActive(true);
            go.transform.SetParent(m_transformSozaiRoot,false);
            WeaponListMixAnimSozai newSozai = go.GetComponent<WeaponListMixAnimSozai>();
            newSozai.SetSozaiWeapon(m_sozaiWeapons[i]);
        }

        m_objSozai.gameObject.SetActive(false);



        string messsageAtk = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "：" + m_weaponDataMargeAfter.Atk + "　"; 
        string messsageDef = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "：" + m_weaponDataMargeAfter.Def + "　"; 
        string messsageTek = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpTec) + "：" + m_weaponDataMargeAfter.Tec + "　"; 

        m_textMessage.text = m_weaponDataMargeAfter.Detail.name + "　" + messsageAtk + messsageDef + messsageTek;
        // E.g. a combined level of 3 shows "＋3".
        m_textPlusMessage.text = "＋" + m_weaponDataMargeAfter.level.ToString();
    }
    /// <summary>
    /// Without a scene argument the base weapon is the cached weapon at index 2, the material list
    /// stays empty and the after-combine data keeps its default.
    /// </summary>
    protected override IEnumerator Start()
    {


        Hashtable sceneArg = userData.sceneArg as Hashtable;

        List<QmaWeaponInstanceData> materialList = new List<QmaWeaponInstanceData>();
        if (sceneArg != null)
        {
            m_weaponBaseData = (QmaWeaponInstanceData)sceneArg["baseWeaponData"];
            m_weaponDataMargeAfter = (QmaWeaponInstanceData)sceneArg["baseWeaponDataAfter"];
            materialList = (List<QmaWeaponInstanceData>)(sceneArg["materialWeaponData"]);
        }
        else
        {
            //デバッグ用
            m_weaponBaseData = ResponseCacheBase<WeaponCache>.Instance.List[2];
        }
        SetBaseWeaponBefore(m_weaponBaseData);
        SetSozaiWeapons(materialList);

        // Added before base.Start, so the button already leaves the scene once setup has run.
        m_button.onClick.AddListener(ExitScene);
        SoundPlayer.PlaySe("SD_SYNTH1");
        yield return base.Start();
    }
    /// <summary>
    /// Runs each time the object is enabled: it turns the text box graphics back on after
    /// ClearEvents and plays the combine state from normalized time 0 on layer 0.
    /// </summary>
    private void OnEnable()
    {
        m_objTextBox.SetGraphicsEnableRecursively(true);
        m_objSozai.gameObject.SetActive(false);

        m_animator.Play("Fragments_combine_enshutu", 0, 0);
    }
    void ExitScene()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        Exit();
    }
}
