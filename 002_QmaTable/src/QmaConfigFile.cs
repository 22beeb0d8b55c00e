/*
 * Reads and writes XML settings files on disk in one of four formats: plain text, gzip, AES over
 * gzip, or AES over 96 random bytes followed by the gzip data. A subclass supplies the content
 * through Parse and MakeXmlNode and tracks changes through IsDirty and PostSave. Load reads the
 * file and hands the document to Parse; Save builds a fresh document from MakeXmlNode and writes
 * it only when IsDirty is true. The static Read and Write helpers do the format conversion and
 * also work on their own. The ReadXmlNode helpers give subclasses typed access to child elements.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Xml;

using UnityEngine;

public abstract class QmaConfigFile
{
        public enum Mode
        {
                Plane = 0,
                Compressed = 1,
                Encrypted = 2,
                DummyHeader = 3,
        }

        // 先頭に付けるダミーデータのサイズ
        private static readonly int dummyHeaderSize = 96;

        private string  m_Dir;
        private string  m_Name;
        /// <summary>
        /// This is the target of Save. It is set only by the three-argument constructor or by Load,
        /// so an instance built with the mode-only constructor has to be loaded before it is saved.
        /// </summary>
        private string  m_Path;
        /// <summary>
        /// Set only when a file was read and Parse accepted it.
        /// </summary>
        private bool    m_bLoaded;
        private Mode    m_Mode;

        protected abstract bool IsDirty();
        protected abstract void PostSave();
        protected abstract bool Parse(XmlDocument xml);
        protected abstract XmlNode MakeXmlNode(XmlDocument xml);

        protected QmaConfigFile(Mode mode)
        {
                m_Mode = mode;
        }

        protected QmaConfigFile(Mode mode, string dir, string name)
        {
                m_Mode = mode;
                m_Dir = dir;
                m_Name = name;
                m_Path = Path.Combine(m_Dir, m_Name);
        }

        public bool IsLoaded()
        {
                return m_bLoaded;
        }

        protected virtual string MakePass()
        {
                // The default password is the file name, and MakeSalt derives the salt from it
                // through Utils.MakeSalt; subclasses can override both.
                return m_Name;
        }

        protected virtual byte[] MakeSalt()
        {
                return Utils.MakeSalt(m_Name);
        }

        protected Mode mode
        {
                get { return m_Mode; }
        }

        // ローカル設定ファイルから名前を取得（エディタ・スタンドアロンのみ）
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("UNITY_STANDALONE")]
        protected static void GetLocalSettingName(ref string name, string element)
        {
                // The file is read in plain mode from one level above Application.dataPath. Any
                // failure, such as a missing file, leaves name unchanged, and the Conditional
                // attributes drop calls to this method in other builds.
                try {
                        XmlDocument xml = Read(Mode.Plane, Application.dataPath, "../localsettings.xml", string.Empty, null);
                        XmlNode node = xml.SelectSingleNode("localsettings/" + element);
                        if (node != null) {
                                name = node.InnerText;
                        }
                } catch (Exception) {
                        // 読めなければ名前はそのまま
                }
        }

        protected virtual bool Load(string dir, string name)
        {
                m_Dir = dir;
                m_Name = name;
                m_Path = Path.Combine(m_Dir, name);
                try {
                        // A missing file is not an error here; the method simply returns false, as
                        // it does after any exception from reading or parsing.
                        if (File.Exists(m_Path)) {
                                XmlDocument xml = Read(m_Mode, m_Dir, m_Name, MakePass(), MakeSalt());
                                if (xml != null && Parse(xml)) {
                                        m_bLoaded = true;
                                }
                        }
                } catch (Exception) {
                        // 読み込み失敗
                }
                return m_bLoaded;
        }

        protected virtual bool Load(ref byte[] data, string dir, string name)
        {
                m_Dir = dir;
                m_Name = name;
                m_Path = Path.Combine(m_Dir, name);
                try {
                        // Only isolated storage, XML and IO exceptions are caught in this
                        // overload; any other exception reaches the caller.
                        XmlDocument xml = Read(ref data, m_Mode, MakePass(), MakeSalt());
                        if (Parse(xml)) {
                                m_bLoaded = true;
                        }
                } catch (IsolatedStorageException) {
                } catch (XmlException) {
                } catch (IOException) {
                }
                return m_bLoaded;
        }

        public void Save()
        {
                try {
                        // An unchanged file is not rewritten.
                        if (!IsDirty()) {
                                return;
                        }
                        XmlDocument xml = new XmlDocument();
                        XmlDeclaration declaration = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
                        XmlNode root = MakeXmlNode(xml);
                        // The declaration is appended before the root, so it comes first in the
                        // document.
                        xml.AppendChild(declaration);
                        xml.AppendChild(root);
                        Write(m_Path, m_Mode, xml, MakePass(), MakeSalt(), true);
                        // PostSave runs only after Write returned, so a failed write keeps the
                        // data dirty for the next Save, while the exception itself is swallowed.
                        PostSave();
                } catch (Exception) {
                        // 保存失敗
                }
        }

        public static XmlDocument Read(Mode mode, string dir, string name, string pass, byte[] salt)
        {
                byte[] data;
                string path = Path.Combine(dir, name);
                using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        data = new byte[stream.Length];
                        int readSize = stream.Read(data, 0, (int)stream.Length);
                        // A short read throws instead of parsing a partial file.
                        if (readSize != (int)stream.Length) {
                                throw new Exception("file length not equal");
                        }
                }
                return Read(ref data, mode, pass, salt);
        }

        public static XmlDocument Read(ref byte[] data, Mode mode, string pass, byte[] salt)
        {
                byte[] plain = data;
                // Plane mode matches no case and uses the bytes as they are.
                switch (mode) {
                case Mode.DummyHeader:
                        {
                                // This reverses Write: decrypt, drop the random header, then
                                // decompress; for example, 1096 decrypted bytes leave a 1000-byte
                                // body.
                                byte[] decrypted = Utils.DecryptAes(data, 0, pass, salt);
                                int bodySize = decrypted.Length - dummyHeaderSize;
                                byte[] body = new byte[bodySize];
                                Array.Copy(decrypted, dummyHeaderSize, body, 0, bodySize);
                                plain = Utils.DecodeGZip(body);
                        }
                        break;
                case Mode.Encrypted:
                        plain = Utils.DecodeGZip(Utils.DecryptAes(data, 0, pass, salt));
                        break;
                case Mode.Compressed:
                        plain = Utils.DecodeGZip(data);
                        break;
                }

                string text = new UTF8Encoding(false).GetString(plain);
                XmlDocument xml = new XmlDocument();
                // With no resolver, external DTDs or entities are not fetched while loading.
                xml.XmlResolver = null;
                xml.Load(new StringReader(text));
                return xml;
        }

        public static void Write(string path, Mode mode, XmlDocument xml, string pass, byte[] salt, bool bDump = true)
        {
                switch (mode) {
                case Mode.Plane:
                        // FileMode.Create replaces any existing file, here and in writeBytes.
                        using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false))) {
                                        xml.Save(writer);
                                }
                        }
                        break;
                case Mode.Compressed:
                        writeBytes(path, Utils.EncodeGZip(toBytes(xml)));
                        break;
                case Mode.Encrypted:
                        writeBytes(path, Utils.EncryptAes(Utils.EncodeGZip(toBytes(xml)), pass, salt));
                        break;
                case Mode.DummyHeader:
                        {
                                byte[] compressed = Utils.EncodeGZip(toBytes(xml));
                                byte[] withHeader = new byte[compressed.Length + dummyHeaderSize];
                                // The random bytes fill the first 96 bytes and the compressed XML
                                // follows them, so Read can skip exactly that many after
                                // decrypting.
                                MakeDummyData(ref withHeader, 0, dummyHeaderSize);
                                Array.Copy(compressed, 0, withHeader, dummyHeaderSize, compressed.Length);
                                writeBytes(path, Utils.EncryptAes(withHeader, pass, salt));
                        }
                        break;
                }
        }

        // XMLをUTF8のバイト列に変換
        private static byte[] toBytes(XmlDocument xml)
        {
                using (StringWriter writer = new StringWriter()) {
                        xml.Save(writer);
                        // The XML is first written to a string, and that text is then encoded as
                        // UTF-8.
                        return new UTF8Encoding(false).GetBytes(writer.ToString());
                }
        }

        // バイト列をファイルへ書き出し
        private static void writeBytes(string path, byte[] data)
        {
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                        stream.Write(data, 0, data.Length);
                }
        }

        private static void MakeDummyData(ref byte[] data, int offset, int length)
        {
                // A new System.Random is made on each call; these bytes only pad the file, and
                // Read discards them.
                System.Random random = new System.Random();
                for (int i = 0; i < length; i++) {
                        data[offset + i] = (byte)random.Next(0, 256);
                }
        }

        protected T ReadXmlNode<T>(XmlNode node, string path)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        // A missing element throws, which lets a Parse implementation reject the
                        // file; the Default and Try variants return the default value or false
                        // instead.
                        throw new Exception();
                }
                // Convert.ChangeType turns the element text into T, so for example "True" becomes
                // true for bool; text that does not convert throws.
                return (T)Convert.ChangeType(child.InnerText, typeof(T));
        }

        protected T ReadXmlNodeDefault<T>(XmlNode node, string path, T default_value)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        return default_value;
                }
                return (T)Convert.ChangeType(child.InnerText, typeof(T));
        }

        protected bool TryReadXmlNode<T>(ref T dst, XmlNode node, string path)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        return false;
                }
                // dst is left untouched when the element is missing.
                dst = (T)Convert.ChangeType(child.InnerText, typeof(T));
                return true;
        }

        protected T ReadXmlNodeEnum<T>(XmlNode node, string path)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        throw new Exception();
                }
                // Enum.Parse accepts the member name, matched case-sensitively, or its numeric
                // value as text.
                return (T)Enum.Parse(typeof(T), child.InnerText);
        }

        protected T ReadXmlNodeEnumDefault<T>(XmlNode node, string path, T default_value)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        return default_value;
                }
                return (T)Enum.Parse(typeof(T), child.InnerText);
        }

        protected bool TryReadXmlNodeEnum<T>(ref T dst, XmlNode node, string path)
        {
                XmlNode child = node.SelectSingleNode(path);
                if (child == null) {
                        return false;
                }
                dst = (T)Enum.Parse(typeof(T), child.InnerText);
                return true;
        }
}
