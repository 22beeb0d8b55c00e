/*
 * Drives the weapon-mix result presentation. Callers first store the base weapon's before and
 * after values, the ingredient weapon list and the great-success flag. OnAnimStart and
 * OnAnimGaugeStart then read those stored values. OnAnimStart builds the level-up message when the
 * level rose, rebuilds the ingredient icons by cloning an inactive template, and toggles the
 * great-success visuals. OnAnimGaugeStart animates the exp gauge by the difference between the
 * after and before exp. OnEnable resets the visuals and restarts the animator, so the setters must
 * run before the animation reaches its events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ObjNullChecker;
using GameObjectExtensions;

/// <summary>
/// 武器リスト合成アニメーション
/// </summary>

public class WeaponListMixAnim : MonoBehaviour
{
    [SerializeField, NotNull, Header("GameObjects")]
    private Transform m_transformBaseRoot = null;
    [SerializeField, NotNull]
    private Transform m_transformSozaiRoot = null;
    [SerializeField, NotNull]
    private WeaponListMixAnimSozai m_objSozai = null;
    [SerializeField, NotNull]
    private GameObject m_objTextBox = null;
    [SerializeField, NotNull]
    private Text m_textMessage = null;
    [SerializeField, NotNull]
    private GameObject m_objDaiseikou = null;
    [SerializeField, NotNull]
    private GameObject m_objLevelUp = null;
    [SerializeField, NotNull]
    private Animator m_animator = null;
    [SerializeField, NotNull]
    private Button m_button = null;
    [SerializeField, NotNull]
    private QMAGaugeExp m_gaugeExp = null;
    [SerializeField, NotNull, Header("Assets")]
    private WeaponModelDisplay m_prefabWeaponModelDisplay = null;
    /// <summary>
    /// Created lazily on the first SetBaseWeaponBefore call and reused afterwards, so later calls
    /// only swap the displayed weapon.
    /// </summary>
    private WeaponModelDisplay m_weaponModelDisplay = null;
    /// <summary>
    /// Before values come from SetBaseWeaponBefore and after values from SetBaseWeaponAfter.
    /// OnAnimStart and OnAnimGaugeStart compare the two sets, so both setters must run before those
    /// events.
    /// </summary>
    private UInt32 m_beforeLv = 0;
    private UInt32 m_beforeAtk = 0;
    private UInt32 m_beforeDef = 0;
    private UInt32 m_beforeTec = 0;
    private UInt32 m_beforeExp = 0;
    private UInt32 m_afterLv = 0;
    private UInt32 m_afterAtk = 0;
    private UInt32 m_afterDef = 0;
    private UInt32 m_afterTec = 0;
    private UInt32 m_afterExp = 0;
    /// <summary>
    /// Read only by OnAnimStart; it stays false until SetIsDaiseikou is called.
    /// </summary>
    private bool m_bDaiseikou = false;
    private QmaWeaponInstanceData m_weaponDataMixAfter = new QmaWeaponInstanceData();
    private UnityEvent m_onEndAnim = new UnityEvent();
    /// <summary>
    /// SetSozaiWeapons stores the caller's list reference rather than a copy. OnAnimStart creates
    /// one icon per entry.
    /// </summary>
    private List<QmaTableTypes.WeaponDetail> m_sozaiWeapons = new List<QmaTableTypes.WeaponDetail>();

    /// <summary>
    /// 次へボタンのイベント
    /// </summary>
    public Button.ButtonClickedEvent OnClickNext
    {
        get
        {
            // This is the button's own event, so ClearEvents removes any listener added through
            // it.
            return m_button.onClick;
        }
    }

    /// <summary>
    /// 合成前設定
    /// </summary>
    public void SetBaseWeaponBefore(QmaWeaponInstanceData data)
    {
        // Exp is passed as 0 here, so the stored before level is whatever the level table returns
        // for 0 exp.
        SetBaseWeaponBefore(data.Atk, data.Def, data.Tec, 0, data.Detail);
    }

    public void SetBaseWeaponBefore(UInt32 atk, UInt32 def, UInt32 tec, UInt32 exp, QmaTableTypes.WeaponDetail weaopnDetail)
    {
        // The display is instantiated once under the base root with worldPositionStays false, so
        // it takes the root's local layout.
        if (null == m_weaponModelDisplay)
        {
            // 武器ディスプレイ
            GameObject objectModelDisplay = Instantiate(m_prefabWeaponModelDisplay.gameObject);
            objectModelDisplay.transform.SetParent(m_transformBaseRoot, false);
            m_weaponModelDisplay = objectModelDisplay.GetComponent<WeaponModelDisplay>();
        }

        m_weaponModelDisplay.SetWeapon(weaopnDetail);

        // マスターから計算するので経験値からレベルを求める
        var commonLevel = Master.CommonLevelAccessor.FindFromExp(exp);
        m_beforeLv = commonLevel.level;
        m_beforeAtk = atk;
        m_beforeDef = def;
        m_beforeTec = tec;
        m_beforeExp = exp;
    }


    /// <summary>
    /// 合成後設定
    /// </summary>
    public void SetBaseWeaponAfter(QmaWeaponInstanceData afterData)
    {
        SetBaseWeaponAfter(0u, 0u, 0u, 0u);
    }

    public void SetBaseWeaponAfter(UInt32 atk, UInt32 def, UInt32 tec, UInt32 exp)
    {
        // マスターから計算するので経験値からレベルを求める
        var commonLevel = Master.CommonLevelAccessor.FindFromExp(exp);
        m_afterLv = commonLevel.level;
        m_afterAtk = atk;
        m_afterDef = def;
        m_afterTec = tec;
        m_afterExp = exp;
    }

    /// <summary>
    /// 具材武器のリスト
    /// </summary>
    public void SetSozaiWeapons(List<QmaWeaponInstanceData> datas)
	{
        List<QmaTableTypes.WeaponDetail> weaponDetails = new List<QmaTableTypes.WeaponDetail>();
        // Only each weapon's Detail is kept, which is all the ingredient icons read.
        for (Int32 ii = 0; ii < datas.Count; ii++)
		{
            weaponDetails.Add(datas[ii].Detail);
        }

        SetSozaiWeapons(weaponDetails);
    }

    public void SetSozaiWeapons(List<QmaTableTypes.WeaponDetail> weaponDetails)
    {
        m_sozaiWeapons = weaponDetails;
    }

    /// <summary>
    /// 大成功のオン/オフを設定
    /// </summary>
    public void SetIsDaiseikou(bool isDaiseikou)
    {
        m_bDaiseikou = isDaiseikou;
    }

    /// <summary>
    /// イベント解除
    /// </summary>
    public void ClearEvents()
    {
        // Besides removing the click listeners, this hides the text box graphics. The gauge and
        // the ingredient icons are left as they are.
        m_objTextBox.SetGraphicsEnableRecursively(false);
        m_button.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// アニメーションが始まったときのイベント
    /// </summary>
    public void OnAnimStart()
    {
        // The gauge starts in plain mode at the before exp with nothing added, which is the value
        // OnAnimGaugeStart later animates from.
        m_gaugeExp.SetDispLestExp(false);
        m_gaugeExp.SetPreviewMode(false);
        m_gaugeExp.SetDispPlayLvUp(false);
        m_gaugeExp.SetDispPlayLvUpParam(false);
        m_gaugeExp.SetExp(m_beforeExp);
        m_gaugeExp.SetAddExp(0);
        // Example: before level 3 and after level 5 gives a level line formatted with 3 and 5. Atk
        // rising from 10 to 14 then adds a line with 4. Stats that stayed equal or fell add no
        // line, and the comparison keeps the unsigned subtraction from wrapping.
        if (m_beforeLv < m_afterLv)
        {
            // 前のレベルより今のレベルが大きければレベルアップしているので表示する
            string strMessage = string.Empty;
            // The trailing newline here, plus the leading newline of each stat line, leaves a
            // blank line before the first stat.
            strMessage =
                string.Format(Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT"), 
                m_beforeLv, m_afterLv)
                + "\n";

            // 合成後パラメータと比較して増加したものに関しては追加テキストする
            if (m_beforeAtk < m_afterAtk)
            {
                strMessage +=
                    "\n"
                    + string.Format(
                        Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),
                        Master.StringAccessor.Get("WORD_ATK_JP"),
                        m_afterAtk - m_beforeAtk);
            }

            if (m_beforeDef < m_afterDef)
            {
                strMessage +=
                    "\n"
                    + string.Format(
                        Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),
                        Master.StringAccessor.Get("WORD_DEF_JP"),
                        m_afterDef - m_beforeDef);
            }

            if (m_beforeTec < m_afterTec)
            {
                strMessage +=
                    "\n"
                    + string.Format(
                        Master.StringAccessor.Get("WEAPON_LIST_MIX_RESULT_STATUS"),
                        Master.StringAccessor.Get("WORD_TEC_JP"),
                        m_afterTec - m_beforeTec);
            }

            m_textMessage.text = strMessage;
            // The level-up object is toggled through renderers and the text box through UI
            // graphics; each is switched separately.
            m_objLevelUp.SetRendererEnableRecursively(true);
            m_objTextBox.SetGraphicsEnableRecursively(true);
        }
        else
        {
            // 表示しない
            m_objLevelUp.SetRendererEnableRecursively(false);
            m_objTextBox.SetGraphicsEnableRecursively(false);
        }

        // 具材をセット
        // すでにリストがある場合破棄
        foreach(Transform trans in m_transformSozaiRoot)
        {
            // テンプレート以外を破棄する
            if (trans != m_objSozai.transform)
                Destroy(trans.gameObject);
        }
        for (Int32 ii = 0; ii < m_sozaiWeapons.Count; ii++)
        {
            // The template is inactive after OnEnable, so each clone starts inactive and is
            // activated here. SetParent with false keeps its local layout values.
            GameObject nmenuObj = Instantiate(m_objSozai.gameObject);
            nmenuObj.SetActive(true);
            nmenuObj.transform.SetParent(m_transformSozaiRoot, false);
            var sozai = nmenuObj.GetComponent<WeaponListMixAnimSozai>();
            sozai.SetSozaiWeapon(m_sozaiWeapons[ii]);
        }

        // Both renderers and UI graphics are toggled, so either kind of visual under the object
        // follows the flag.
        if (m_bDaiseikou)
        {
            // 大成功
            m_objDaiseikou.SetRendererEnableRecursively(true);
            m_objDaiseikou.SetGraphicsEnableRecursively(true);
        }
        else
        {
            m_objDaiseikou.SetRendererEnableRecursively(false);
            m_objDaiseikou.SetGraphicsEnableRecursively(false);
        }
    }

    /// <summary>
    /// 演出側経験値ゲージスタートイベント
    /// </summary>
    /// <param name="gaugeExtendTime"></param>
    public void OnAnimGaugeStart(float gaugeExtendTime)
    {
        // Adds the exp difference on top of the before exp set in OnAnimStart. The middle callback
        // ignores its parameters and turns the text box graphics back on.
        m_gaugeExp.PlaySetAddExp(m_afterExp - m_beforeExp,
            null,
            (from, to) =>
            {
                m_objTextBox.SetGraphicsEnableRecursively(true);

                return;
            },
            null);
        return;
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Notify enabled
    /// </summary>
    private void OnEnable()
    {
        // Runs on every enable, hiding the message and level-up visuals and emptying the gauge.
        m_objTextBox.SetGraphicsEnableRecursively(false);
        m_objLevelUp.SetRendererEnableRecursively(false);

        m_gaugeExp.Clear();

        // テンプレートは非アクティブに
        m_objSozai.gameObject.SetActive(false);

        // Layer 0 at normalized time 0 restarts the state from its beginning, even if it was
        // already playing.
        m_animator.Play("Fragments_combine_enshutu", 0, 0f);
    }
}
