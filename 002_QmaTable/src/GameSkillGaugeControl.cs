/*
 * Creates and manages four skill gauge buttons, one for each party origin index. Setup clones the
 * template button for each slot and initializes it from party status or from SkillSerializeData
 * saved by Serialize. It also hooks each button's full-state callback and click to this class
 * together with the slot index. The first click is recorded as the firing slot and disables all
 * buttons until CancelSkillFire. The other methods pass gauge changes and queries on to a slot
 * after checking that it has been created, and in multiplayer mode only the local player's button
 * can be enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameSkillGaugeControl : MonoBehaviour
{
    /// <summary>
    /// Gauge values per slot, indexed by origin index; Setup reads both arrays at index 0 to 3, so
    /// each needs at least four entries.
    /// </summary>
    [System.Serializable]
    public class SkillSerializeData
    {
        public int[] gaugeCur;
        public int[] gaugeMax;
    }

    [SerializeField]
    SnapshotController m_Snapshot = null;
    [SerializeField]
    GamePlayResource m_Resource = null;

    [SerializeField]
    Transform m_ObjSkillRoot = null;
    [SerializeField]
    GameSkillGaugeButton m_ObjSkillButonOrg = null;

    QmaWsGameControl m_WsGameControl;

    GameSkillGaugeButton[] m_ObjSkillButon;

    /// <summary>
    /// A value of 0 or more selects multiplayer mode and names the slot moved to the front.
    /// </summary>
    int m_IdxMultiPlayer;

    public delegate void SkillGaugeCallback(int idx, bool isFull);
    SkillGaugeCallback m_Callback;

    /// <summary>
    /// -1 means no skill has been fired; otherwise this holds the origin index of the first button
    /// clicked.
    /// </summary>
    int m_IdxSkillFire = -1;

    bool isMultiMode
    {
        get
        {
            return m_IdxMultiPlayer >= 0;
        }
    }

    public GameSkillGaugeButton[] skillGaugeButtons
    {
        get { return m_ObjSkillButon; }
    }

    void Awake()
    {
        // Looked up once here; in multiplayer mode SetEnableSkillButton reads the local player's
        // slot through it.
        m_WsGameControl = FindObjectOfType<QmaWsGameControl>();
    }

    public IEnumerator Setup(BattleParty party, int idxMultiPlayer,
        SkillSerializeData serializeData, SkillGaugeCallback callback)
    {
        m_IdxMultiPlayer = idxMultiPlayer;
        m_Callback = callback;

        m_ObjSkillButon = new GameSkillGaugeButton[4];
        for (int i = 0; i < 4; ++i)
        {
            m_ObjSkillButon[i] = Instantiate(m_ObjSkillButonOrg);
            m_ObjSkillButon[i].transform.SetParent(m_ObjSkillRoot, false);

            BattleMemberStatus status = party.GetStatusFromOrigin(i);
            int cur = 0;
            int max = status.GetSpGaugeMax();
            // Saved values replace both the current value and the maximum, so a restored gauge
            // keeps its saved maximum instead of the status value.
            if (serializeData != null)
            {
                cur = serializeData.gaugeCur[i];
                max = serializeData.gaugeMax[i];
            }

            // Slots are built one at a time, and while a slot's snapshot loads the later slots are
            // still null, so IsSettingup reports false for them.
            yield return m_ObjSkillButon[i].CoInitialize(m_Snapshot, m_Resource, status, cur, max,
                new IngameChatActionBool<int>(Callback, i).OnAction);
            m_ObjSkillButon[i].SetEvent(
                new IngameChatAction<int>(OnSkillFire, i).OnAction);
        }
        if (m_IdxMultiPlayer != -1)
        {
            // Moves the local player's button to the first position under the skill root.
            m_ObjSkillButon[m_IdxMultiPlayer].transform.SetAsFirstSibling();
        }
        // All buttons end setup disabled until a caller enables them.
        SetEnableSkillButton(false);
        m_ObjSkillButonOrg.gameObject.SetActive(false);
    }

    public bool IsSettingup(int idxOrigin)
    {
        // Needs the array created by Setup; a slot counts as set up as soon as its button has been
        // cloned.
        return m_ObjSkillButon[idxOrigin] != null;
    }

    void Callback(bool isFull, int idxOrigin)
    {
        if (m_Callback != null)
        {
            m_Callback(idxOrigin, isFull);
        }
    }

    /// <summary>
    /// Slots not yet created are saved as 0 and 0, so both arrays always hold four entries.
    /// </summary>
    public SkillSerializeData Serialize()
    {
        SkillSerializeData serializeData = new SkillSerializeData();
        serializeData.gaugeCur = new int[4];
        serializeData.gaugeMax = new int[4];

        for (int i = 0; i < 4; ++i)
        {
            if (IsSettingup(i))
            {
                serializeData.gaugeCur[i] = m_ObjSkillButon[i].gaugeCur;
                serializeData.gaugeMax[i] = m_ObjSkillButon[i].gaugeMax;
            }
            else
            {
                serializeData.gaugeCur[i] = 0;
                serializeData.gaugeMax[i] = 0;
            }
        }
        return serializeData;
    }

    void OnSkillFire(int idxOrigin)
    {
        // Only the first click counts; later clicks are ignored until CancelSkillFire sets the
        // index back to -1.
        if (m_IdxSkillFire < 0)
        {
            m_IdxSkillFire = idxOrigin;
            SoundPlayer.PlaySe("SD_OK");
            for (int i = 0; i < m_ObjSkillButon.Length; ++i)
            {
                if (IsSettingup(i))
                {
                    m_ObjSkillButon[i].SetButtonEnable(false);
                }
            }
        }
    }

    /// <summary>
    /// スキル発動ボタンの有効化
    /// </summary>
    /// <param name="isOn">有効/無効</param>
    public void SetEnableSkillButton(bool isOn)
    {
        if (isMultiMode)
        {
            // Each button still reacts only when its gauge is full, so isOn allows a press rather
            // than forcing one.
            int idxOrigin = m_WsGameControl.party.GetMyselfOriginIndex();
            for (int i = 0; i < m_ObjSkillButon.Length; ++i)
            {
                if (IsSettingup(i))
                {
                    m_ObjSkillButon[i].SetButtonEnable((i == idxOrigin) ? isOn : false);
                }
            }
        }
        else
        {
            for (int i = 0; i < m_ObjSkillButon.Length; ++i)
            {
                if (IsSettingup(i))
                {
                    m_ObjSkillButon[i].SetButtonEnable(isOn);
                }
            }
        }
    }

    /// <summary>
    /// スキルゲージアニメーションを待つ
    /// </summary>
    public IEnumerator SyncSkillGaugeAnime()
    {
        for (int i = 0; i < m_ObjSkillButon.Length; ++i)
        {
            if (IsSettingup(i))
            {
                // The lambda reads the loop variable i, and each wait finishes before i advances,
                // so it checks the button of the current pass.
                yield return new WaitWhile(() => { return !m_ObjSkillButon[i].isSyncGaugeAnim; });
            }
        }
    }

    public int GetSkillFireIndex() { return m_IdxSkillFire; }

    public void CancelSkillFire()
    {
        m_IdxSkillFire = -1;
    }

    public void AddSkillGauge(int idxOrigin, int add)
    {
        if (IsSettingup(idxOrigin))
        {
            m_ObjSkillButon[idxOrigin].AddGaugeValue(add);
        }
    }

    public void SetSkillGaugeMax(int idxOrigin)
    {
        if (IsSettingup(idxOrigin))
        {
            m_ObjSkillButon[idxOrigin].SetGaugeMax();
        }
    }

    public void SetSkillGaugeValue(int idxOrigin, int gauge)
    {
        if (IsSettingup(idxOrigin))
        {
            m_ObjSkillButon[idxOrigin].SetGaugeValue(gauge);
        }
    }

    public int GetSkillGaugeValue(int idxOrigin)
    {
        if (IsSettingup( idxOrigin)) { return m_ObjSkillButon[idxOrigin].gaugeCur; }
        return 0;
    }

    public int GetSkillGaugeMax(int idxOrigin)
    {
        if (IsSettingup(idxOrigin)) { return m_ObjSkillButon[idxOrigin].gaugeMax; }
        return 0;
    }

    public bool IsSkillGaugeFull(int idxOrigin)
    {
        // A slot not yet set up reads 0 for both values and therefore counts as full.
        if (GetSkillGaugeMax(idxOrigin) == GetSkillGaugeValue(idxOrigin))
        {
            return true;
        }
        return false;
    }

    public void ClearSkillGauge(int idxOrigin)
    {
        if (IsSettingup(idxOrigin))
        {
            m_ObjSkillButon[idxOrigin].ClearGauge();
        }
    }
}
