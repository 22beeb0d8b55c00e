/*
 * Keeps the player id, token and registration flag in account.xml under
 * Application.persistentDataPath, stored in QmaConfigFile's DummyHeader format. GetInstance
 * creates the single instance and loads it on first use. Each property setter marks the data
 * dirty, so the inherited Save writes only after a change. A missing or unreadable file leaves the
 * defaults from SetInitialSetting in place, already marked dirty, so the next Save creates the
 * file.
 */
using System.Text;
using System.Xml;

using UnityEngine;

public class QmaAccountFile : QmaConfigFile
{
        public string token
        {
                set {
                        m_Token = value;
                        m_bDirty = true;
                }
                get { return m_Token; }
        }

        public string player_id
        {
                set {
                        m_PlayerId = value;
                        m_bDirty = true;
                }
                get { return m_PlayerId; }
        }
        public bool is_regist_user
        {
                set {
                        m_RegistUser = value;
                        m_bDirty = true;
                }
                get {
                        return m_RegistUser;
                }
        }
        

        private bool    m_bDirty;
        private string  m_PlayerId;
        private string  m_Token;
        private bool    m_RegistUser;

        private static QmaAccountFile s_Instance = null;

        private QmaAccountFile()
            : base(QmaConfigFile.Mode.DummyHeader)
        {
        }

        public static QmaAccountFile GetInstance()
        {
                // Load runs only on first access; later calls return the same instance, even if
                // its load failed.
                if (s_Instance == null) {
                        s_Instance = new QmaAccountFile();
                        s_Instance.Load();
                }
                return s_Instance;
        }

        protected bool Load()
        {
                string dir = Application.persistentDataPath;
                string name = "account.xml";
                if (!base.Load(dir, name)) {
                        // The defaults are set both when the file is absent and when Parse rejects
                        // it.
                        SetInitialSetting();
                        return false;
                }
                return true;
        }

        protected override bool IsDirty()
        {
                return m_bDirty;
        }

        protected override void PostSave()
        {
                m_bDirty = false;
        }

        protected override bool Parse(XmlDocument xml)
        {
                try {
                        m_bDirty = false;
                        XmlNode easy_node = xml.SelectSingleNode("account");
                        if (easy_node == null) {
                                return false;
                        }

                        // All three elements are required: ReadXmlNode throws on a missing one,
                        // the catch returns false, and Load then falls back to the defaults.
                        m_Token = ReadXmlNode<string>(easy_node, "token");
                        m_PlayerId = ReadXmlNode<string>(easy_node, "player_id");
                        // regist_user is read back through Convert.ChangeType, which accepts the
                        // True or False text that MakeXmlNode writes.
                        m_RegistUser = ReadXmlNode<bool>(easy_node, "regist_user");

                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append("\nplayer_id : " + m_PlayerId);
                        stringBuilder.Append("\ntoken : " + m_Token);
                        stringBuilder.Append("\nregist_user: " + m_RegistUser);
                } catch (System.Exception) {
                        return false;
                }

                return true;
        }

        protected override XmlNode MakeXmlNode(XmlDocument xml)
        {
                XmlNode account_node = xml.CreateElement("account");
                account_node.AppendChild(xml.CreateElement("token")).InnerText = m_Token;
                account_node.AppendChild(xml.CreateElement("player_id")).InnerText = m_PlayerId;
                account_node.AppendChild(xml.CreateElement("regist_user")).InnerText = m_RegistUser.ToString();
                return account_node;
        }

        protected void SetInitialSetting()
        {
                m_PlayerId = string.Empty;
                m_Token = string.Empty;
                m_RegistUser = false;
                m_bDirty = true;
        }

        public void Clear()
        {
                SetInitialSetting();
                // Save writes at once, because SetInitialSetting marked the data dirty.
                Save();
        }
}
