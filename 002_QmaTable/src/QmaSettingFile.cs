/*
 * Holds the app's persistent settings: the first-asset-download flag, sound switch and volumes,
 * push switch, per-policy revisions, a free-form key/value store, and the fps and graphics
 * choices. It is a lazily created singleton stored as setting.xml under
 * Application.persistentDataPath. GetInstance constructs and loads once, and Load falls back to
 * defaults when the base load fails. Parse and MakeXmlNode are the two halves of the file format;
 * IsDirty and PostSave report and reset the change flag that the overrides share. Most setters
 * mark the object dirty only when the stored value actually changes.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
/// <summary>
/// アプリケーション・ゲームの設定ファイル
/// </summary>
/// <remarks>
/// 主な役割<br/>
/// ・プロダクトの根幹に関わる情報<br/>
/// ・ユーザの設定情報<br/>
/// </remarks>
//_____________________________________________________________________________
public class QmaSettingFile : QmaConfigFile
{
    private static QmaSettingFile s_Instance = null;

    //-------------------------------------------------------------------------
    /// <summary>
    /// シングルトンのインスタンス取得
    /// </summary>
    /// <returns>インスタンス</returns>
    //.........................................................................
    public static QmaSettingFile GetInstance()
    {
        // The first call creates and loads the instance; later calls return the same object
        // without touching the file.
        if (s_Instance == null)
        {
            s_Instance = new QmaSettingFile();
            s_Instance.Load();
        }
        return s_Instance;
    }
    //=========================================================================

    private bool m_bDirty;                                                      // DIRTYフラグ
    private bool m_bDownloadedFirstAsset;                                       // 初回のアセットダウンロードが完了したか。
    private bool m_bSoundOnOff;                                                 // サウンドのオンオフ設定
    private int m_BgmVolume;                                                    // BGMの音量
    private int m_SeVolume;                                                     // SEの音量
    private int m_VoiceVolume;                                                  // Voiceの音量
    private bool m_PushOnOff;                                                   // プッシュ通知のオンオフ設定
    /// <summary>
    /// After either SetInitialSetting or Parse, this holds an entry for every PolicyKind value,
    /// which GetPolicyRev and MakeXmlNode depend on.
    /// </summary>
    private Dictionary<GameRequest.Policy.PolicyKind, int> m_PolicyRev;       // 各PolicyのRevision
    /// <summary>
    /// Serialized to JSON and stored as text inside a single XML element.
    /// </summary>
    private Dictionary<string, object> m_SaveData;                              // セーブデータ（キー・バリュー）
    private FpsUtil.FpsSetting    m_FpsOpt;                                     // fps設定
    private ResoUtil.ResoSetting  m_GraphOpt;                                   // グラフィクス設定

    //-------------------------------------------------------------------------
    /// <summary>
    /// コンストラクタ
    /// </summary>
    //.........................................................................
    private QmaSettingFile()
        : base(QmaConfigFile.Mode.DummyHeader)
    {
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// ロード
    /// </summary>
    /// <returns>true:成功</returns>
    //.........................................................................
    protected bool Load()
    {
        bool ret = false;

        string fileName = "setting.xml";
        // Reads setting.xml from the persistent data path using the base class's loader.
        ret = base.Load(Application.persistentDataPath, fileName);
        if (ret == false)
        {
            // Defaults leave m_bDirty true, so IsDirty reports that these values still need to be
            // written.
            SetInitialSetting();
        }

        return ret;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 保存の必要性をチェック
    /// </summary>
    /// <returns>true:保存の必要あり</returns>
    //.........................................................................
    protected override bool IsDirty()
    {
        return m_bDirty;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 保存後処理
    /// </summary>
    //.........................................................................
    protected override void PostSave()
    {
        // Clears the flag after a write so IsDirty stays false until a value changes again.
        m_bDirty = false;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// XML解析処理
    /// </summary>
    /// <param name="xml">XMLルート</param>
    //.........................................................................
    protected override bool Parse(XmlDocument xml)
    {
        try
        {
            // Every field is reset to its default before reading. Clearing the dirty flag
            // afterward marks the in-memory values as matching the file.
            SetInitialSetting();
            m_bDirty = false;

            TryReadXmlNode(ref m_bDownloadedFirstAsset, xml, "setting/downloaded_first_asset");

            // If there is no option element, all option values keep the defaults set above.
            XmlNode optionNode = xml.SelectSingleNode("setting/option");
            if (optionNode != null)
            {
                TryReadXmlNode(ref m_bSoundOnOff, optionNode, "sound_on_off");
                TryReadXmlNode(ref m_BgmVolume, optionNode, "sound_bgm_volume");
                TryReadXmlNode(ref m_SeVolume, optionNode, "sound_se_volume");
                TryReadXmlNode(ref m_VoiceVolume, optionNode, "sound_voice_volume");
                TryReadXmlNode(ref m_PushOnOff, optionNode, "push_on_off");
                TryReadXmlNodeEnum(ref m_GraphOpt, optionNode, "graphic_quality");
                TryReadXmlNodeEnum(ref m_FpsOpt, optionNode, "fps");
            }

            // Replaces the default map. Kinds absent from the file are then added back with
            // revision 0.
            m_PolicyRev = new Dictionary<GameRequest.Policy.PolicyKind, int>();
            XmlNode policyNode = xml.SelectSingleNode("setting/policy");
            if (policyNode != null)
            {
                XmlNodeList policyNodeList = policyNode.SelectNodes("policy");
                foreach (XmlNode node in policyNodeList)
                {
                    GameRequest.Policy.PolicyKind kind = 
                        (GameRequest.Policy.PolicyKind)Enum.Parse( typeof(GameRequest.Policy.PolicyKind),
                                                                   ReadXmlNode<string>(node, "kind") );
                    int rev = ReadXmlNode<int>(node, "rev");
                    // Add throws if the file lists the same kind twice, and any exception in this
                    // block makes Parse return false.
                    m_PolicyRev.Add(kind, rev);
                }
            }
            // Fills in kinds the file does not mention. For example, if the file lists two kinds
            // and the enum has three, the third gets revision 0.
            foreach (GameRequest.Policy.PolicyKind kind in Enum.GetValues(typeof(GameRequest.Policy.PolicyKind)))
            {
                if (!m_PolicyRev.ContainsKey(kind))
                {
                    m_PolicyRev.Add(kind, 0);
                }
            }

            XmlNode saveDataNode = xml.SelectSingleNode("setting/savedata");
            if (saveDataNode != null)
            {
                // The data element holds the whole key/value store as one JSON string.
                string saveDataJson = ReadXmlNode<string>(saveDataNode, "data");
                m_SaveData = MiniJSON.Json.Deserialize(saveDataJson) as Dictionary<string, object>;
            }
        }
        catch (Exception )
        {
            // Any failure returns false. Fields keep the defaults plus whatever was read before
            // the exception.
            return false;
        }

        return true;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// XMLノード生成
    /// </summary>
    /// <param name="xml">XMLドキュメント</param>
    /// <returns>生成したXMLノード</returns>
    //.........................................................................
    protected override XmlNode MakeXmlNode(XmlDocument xml)
    {
        XmlNode setting = xml.CreateElement("setting");
                // bool.ToString writes "True" or "False" here.
                setting.AppendChild(xml.CreateElement("downloaded_first_asset")).InnerText = m_bDownloadedFirstAsset.ToString();

                XmlNode option = setting.AppendChild(xml.CreateElement("option"));
                    option.AppendChild(xml.CreateElement("sound_on_off")).InnerText = m_bSoundOnOff.ToString();
                    option.AppendChild(xml.CreateElement("sound_bgm_volume")).InnerText = m_BgmVolume.ToString();
                    option.AppendChild(xml.CreateElement("sound_se_volume")).InnerText = m_SeVolume.ToString();
                    option.AppendChild(xml.CreateElement("sound_voice_volume")).InnerText = m_VoiceVolume.ToString();
                    option.AppendChild(xml.CreateElement("push_on_off")).InnerText = m_PushOnOff.ToString();
                    // The two enum settings are written by name, not by number.
                    option.AppendChild(xml.CreateElement("graphic_quality")).InnerText = m_GraphOpt.ToString();
                    option.AppendChild(xml.CreateElement("fps")).InnerText = m_FpsOpt.ToString();

                XmlNode policyDataList = setting.AppendChild(xml.CreateElement("policy"));
                    foreach (GameRequest.Policy.PolicyKind kind in Enum.GetValues(typeof(GameRequest.Policy.PolicyKind)))
                    {
                        XmlNode policyData = policyDataList.AppendChild(xml.CreateElement("policy"));
                            // The kind is written as its integer value, which Enum.Parse in Parse
                            // accepts when reading.
                            policyData.AppendChild(xml.CreateElement("kind")).InnerText = ((int)kind).ToString();
                            // The indexer throws if a kind is missing, which is why every kind is
                            // always kept in m_PolicyRev.
                            policyData.AppendChild(xml.CreateElement("rev")).InnerText = m_PolicyRev[kind].ToString();
                    }

                XmlNode saveDataList = setting.AppendChild(xml.CreateElement("savedata"));
                    string saveDataJson = MiniJSON.Json.Serialize(m_SaveData);
                        saveDataList.AppendChild(xml.CreateElement("data")).InnerText = saveDataJson;
        return setting;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 初期設定
    /// </summary>
    //.........................................................................
    protected void SetInitialSetting()
    {
        m_bDownloadedFirstAsset = false;
        m_bSoundOnOff = true;
        // Volumes start at 8, within the 0 to 10 range the volume setters enforce.
        m_BgmVolume = 8;
        m_SeVolume = 8;
        m_VoiceVolume = 8;
        m_PushOnOff = true;
        m_PolicyRev = new Dictionary<GameRequest.Policy.PolicyKind, int>();
        foreach (GameRequest.Policy.PolicyKind kind in Enum.GetValues(typeof(GameRequest.Policy.PolicyKind)))
        {
            m_PolicyRev.Add(kind, 0);
        }
        m_SaveData = new Dictionary<string, object>();
        m_FpsOpt = FpsUtil.FpsSetting.Middle;
        m_GraphOpt = ResoUtil.ResoSetting.Middle;
        // Marked dirty so freshly created defaults count as unsaved.
        m_bDirty = true;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// クリア
    /// </summary>
    //.........................................................................
    public void Clear()
    {
        SetInitialSetting();
        // Resets everything and writes it immediately, including the key/value store, which
        // becomes empty.
        Save();
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 初回アセットダウンロードチェック
    /// </summary>
    /// <value>初回アセットダウンロードチェック</value>
    //.........................................................................
    public bool downloaded_first_asset
    {
        get { return m_bDownloadedFirstAsset; }
        set
        {
            // The condition amounts to value differing from the stored flag, so setting the same
            // value does not mark the object dirty.
            if ((m_bDownloadedFirstAsset == true && value == false) ||
                (m_bDownloadedFirstAsset == false && value == true))
            {
                m_bDownloadedFirstAsset = value;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// サウンドオンオフ設定
    /// </summary>
    //.........................................................................
    public bool sound_on
    {
        get { return m_bSoundOnOff; }
        set
        {
            if ((m_bSoundOnOff == true && value == false) ||
                (m_bSoundOnOff == false && value == true))
            {
                m_bSoundOnOff = value;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// BGMサウンド音量設定
    /// </summary>
    //.........................................................................
    public int sound_bgm_volume
    {
        get { return m_BgmVolume; }
        set
        {
            int vol = value;
            // Clamps to 0 to 10: 15 becomes 10 and -3 becomes 0. Storing a value equal to the
            // current one leaves the dirty flag untouched.
            if (value < 0) vol = 0;
            else if (value > 10) vol = 10;

            if (m_BgmVolume != vol)
            {
                m_BgmVolume = vol;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// SEサウンド音量設定
    /// </summary>
    //.........................................................................
    public int sound_se_volume
    {
        get { return m_SeVolume; }
        set
        {
            int vol = value;
            // Same 0 to 10 clamp as the BGM volume.
            if (vol < 0) vol = 0;
            else if (value > 10) vol = 10;

            if (m_SeVolume != vol)
            {
                m_SeVolume = vol;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// Voiceサウンド音量設定
    /// </summary>
    //.........................................................................
    public int sound_voice_volume
    {
        get { return m_VoiceVolume; }
        set
        {
            int vol = value;
            // Same 0 to 10 clamp as the other volumes.
            if (vol < 0) vol = 0;
            else if (vol > 10) vol = 10;

            if (m_VoiceVolume != vol)
            {
                m_VoiceVolume = vol;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// プッシュ通知オンオフ設定
    /// </summary>
    //.........................................................................
    public bool push_on
    {
        get { return m_PushOnOff; }
        set
        {
            if ((m_PushOnOff == true && value == false) ||
                (m_PushOnOff == false && value == true))
            {
                m_PushOnOff = value;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 各ポリシーリビジョン取得
    /// </summary>
    /// <param name="kind">ポリシー種類</param>
    /// <returns>ポリシーリビジョン</returns>
    //.........................................................................
    public int GetPolicyRev(GameRequest.Policy.PolicyKind kind)
    {
        // Looks the kind up directly. Every kind is present after loading or defaults, so a
        // defined kind does not throw.
        return m_PolicyRev[kind];
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// 各ポリシーリビジョン設定
    /// </summary>
    /// <param name="kind">ポリシー種類</param>
    /// <param name="rev">ポリシーリビジョン</param>
    //.........................................................................
    public void SetPolicyRev(GameRequest.Policy.PolicyKind kind, int rev)
    {
        // Revisions only go up, and kinds not in the map are ignored. With 3 stored, rev 2 is
        // ignored and rev 5 is stored and marks the object dirty.
        if (m_PolicyRev.ContainsKey(kind))
        {
            if (m_PolicyRev[kind] < rev)
            {
                m_PolicyRev[kind] = rev;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// セーブデータ設定
    /// </summary>
    /// <param name="key">キー</param>
    /// <param name="value">保存データ</param>
    //.........................................................................
    public void SetSaveData(string key, object value)
    {
        // Adds or overwrites the entry, and marks the object dirty even when the new value equals
        // the old one.
        if (m_SaveData.ContainsKey(key))
        {
            m_SaveData[key] = value;
        }
        else
        {
            m_SaveData.Add(key, value);
        }
        m_bDirty = true;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// セーブデータ取得
    /// </summary>
    /// <param name="key">キー</param>
    /// <returns>保存データ</returns>
    //.........................................................................
    public object GetSaveData(string key)
    {
        object value = null;
        // A missing key returns null, the same as a key whose stored value is null.
        if (m_SaveData.ContainsKey(key))
        {
            value = m_SaveData[key];
        }
        return value;
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// FPS設定
    /// </summary>
    //.........................................................................
    public FpsUtil.FpsSetting fpsOption
    {
        get { return m_FpsOpt; }
        set
        {
            // 念のため想定外の値は弾く
            FpsUtil.FpsSetting vol = value;
            // Any value other than the three known ones, such as an out-of-range cast number, is
            // stored as Middle.
            if( vol != FpsUtil.FpsSetting.High &&
                vol != FpsUtil.FpsSetting.Middle &&
                vol != FpsUtil.FpsSetting.Low)
            {
                vol = FpsUtil.FpsSetting.Middle;
            }

            if (m_FpsOpt != vol)
            {
                m_FpsOpt = vol;
                m_bDirty = true;
            }
        }
    }
    //=========================================================================

    //-------------------------------------------------------------------------
    /// <summary>
    /// グラフィック設定
    /// </summary>
    //.........................................................................
    public ResoUtil.ResoSetting graphicQualityOption
    {
        get { return m_GraphOpt; }
        set
        {
            // 念のため想定外の値は弾く
            ResoUtil.ResoSetting vol = value;
            // As with fpsOption, an unknown value falls back to Middle before the change check.
            if( vol != ResoUtil.ResoSetting.Low &&
                vol != ResoUtil.ResoSetting.Middle &&
                vol != ResoUtil.ResoSetting.High)
            {
                vol = ResoUtil.ResoSetting.Middle;
            }

            if (m_GraphOpt != vol)
            {
                m_GraphOpt = vol;
                m_bDirty   = true;
            }

        }
    }
}
