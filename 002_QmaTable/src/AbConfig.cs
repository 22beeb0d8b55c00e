/*
 * Reads an encrypted XML asset bundle list, either from a file on disk or from a downloaded byte
 * buffer, and keeps one ABInfo per ab node plus the list's timestamp. Each Create overload builds
 * an instance and returns null when its Load fails. Each Load first stores a hex hash of the raw
 * bytes in m_FileHash and then hands over to the base class. Parse fills m_List and m_Timestamp
 * from the XmlDocument. Writing is not supported: IsDirty always reports false and MakeXmlNode
 * throws.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System;

public class AbConfig : QmaConfigFile
{
    /// <summary>
    /// ファイル名
    /// </summary>
    public static string filename = "ablist.xml";

    /// <summary>
    /// AssetBundle情報
    /// </summary>
    public struct ABInfo
    {
        public string name;
        public uint crc;
        public bool compress;   // 圧縮?
        public bool encrypt;    // 暗号化?
        public long size;
        public int offset;
        public byte[] hash;
        public AssetBundleType type;
        public string[] tag;

        public ABInfo(string _name, uint _crc, AssetBundleType _type, bool _compress, bool _encrypt, long _size, int _offset, byte[] _hash, string _tag)
        {
            name = _name;
            crc = _crc;
            type = _type;
            compress = _compress;
            encrypt = _encrypt;
            size = _size;
            offset = _offset;
            hash = _hash;
            // Splitting means "a,b" gives {"a","b"}, and an empty string gives a one-element array
            // holding an empty string, so tag is never an empty array; _tag must not be null.
            this.tag = _tag.Split(','); // tag属性はコンマ区切りでとっていることに注意
        }

        /// <summary>
        /// 有効なデータか判定
        /// </summary>
        /// <returns>If true then it is valid</returns>
        public bool IsValid() {
            // Debug-only bundles are the one case reported invalid, and Parse drops invalid
            // entries from the list.
            if (IsDebug()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 起動時に読み込むアセットか判定
        /// </summary>
        /// <returns>読み込む場合はtrue、そうでない場合はfalse</returns>
        public bool IsBootToLoad() {
            return type == AssetBundleType.Boot;
        }

        /// <summary>
        /// デバッグ専用アセットか判別
        /// </summary>
        /// <returns>True:デバッグ専用/False:製品版</returns>
        public bool IsDebug()
        {
            return AbUtil.IsDebugAsset(name);
        }
    }

	/// <summary>
	/// Set only by the download Load, and only after the base load succeeds, to the buffer
	/// reference that was passed in.
	/// </summary>
	public byte[]	m_OriginData;
    private string m_FileHash;
    private DateTime m_Timestamp;
    private List<ABInfo> m_List = new List<ABInfo>();

    /// <summary>
    /// AssetBundleの種類
    /// </summary>
    public enum AssetBundleType
    {
        /// <summary>
        /// 起動時にロードするアセット
        /// </summary>
        Boot = 1,
        /// <summary>
        /// 遅延時にロードするアセット
        /// </summary>
        Deferred = 2,
        /// <summary>
        /// 遅延時に落としてロードするアセット(2017秋)
        /// </summary>
        DeferredDL = 3,
    }

    private AbConfig() : base(QmaConfigFile.Mode.Encrypted) { }

    public static AbConfig Create()
    {
        AbConfig config = new AbConfig();

        if (!config.Load()) {
            return null;
        }

        return config;
    }

    public static AbConfig Create(string dir, string filename)
    {
        AbConfig config = new AbConfig();

        if (!config.Load(dir, filename)) {
            return null;
        }

        return config;
    }

    public static AbConfig Create(ref byte[] data, string dir, string filename)
    {
        AbConfig config = new AbConfig();

        if (!config.Load(ref data, dir, filename)) {
            return null;
        }

        return config;
    }

    protected bool Load()
    {
        // The save path comes from AbUtil for list-type assets; only its directory is passed on,
        // paired with the static filename.
        string abSaveDirPath = AbUtil.GetAssetBundleSavePath(filename, AbUtil.AssetType.List);
        string dir = Path.GetDirectoryName(abSaveDirPath);

        // ファイルが存在するかチェック
        if (!File.Exists(abSaveDirPath)) {
            return false;
        }

        using (Stream stream = new FileStream(abSaveDirPath, FileMode.Open, FileAccess.Read)) {
            this.m_FileHash = Utils.ByteArrayToHexString(Utils.GetStreamHash(stream));
        }

        // Calls the base Load directly, so the existence check and hashing in this class's
        // two-argument override are not run a second time.
        if (!base.Load(dir, filename)) {
            return false;
        }

        return true;
    }

    // ExData領域の場合
    protected override bool Load(string dir, string filename)
    {
        string abSaveDirPath = Path.Combine(dir, filename);

        // ファイルが存在するかチェック
        if (!File.Exists(abSaveDirPath)) {
            return false;
        }

        using (Stream stream = new FileStream(abSaveDirPath, FileMode.Open, FileAccess.Read)) {
            this.m_FileHash = Utils.ByteArrayToHexString(Utils.GetStreamHash(stream));
        }

        if (!base.Load(dir, filename)) {
            return false;
        }

        return true;
    }

    // ダウンロードの場合
    protected override bool Load(ref byte[] data, string dir, string name)
    {
        // The hash is taken over the buffer before the base load sees it, so it reflects the bytes
        // exactly as received.
        this.m_FileHash = Utils.ByteArrayToHexString(Utils.GetMemoryHash(ref data));

        if (!base.Load(ref data, dir, name)) {
            return false;
        }

		this.m_OriginData = data;

        return true;
    }
	
	protected override bool IsDirty()
	{
		return	false;
	}

    protected override void PostSave()
    {
    }

    protected override bool Parse(XmlDocument xml) {
        // Any exception makes the whole parse return false, for example a missing required node
        // (InnerText on null), a bad number or an unknown type name; entries added before the
        // failure stay in m_List.
        try {
            XmlNodeList abList = xml.SelectNodes("ablist/ab");

            for (int i = 0; i < abList.Count; i++) {
                XmlNode ab = abList.Item(i);

                XmlNode compressNode = ab.SelectSingleNode("compress");
                bool fCompress = false;

                XmlNode encryptNode = ab.SelectSingleNode("encrypt");
                bool fEncrypt = false;
                // Encrypt is optional and defaults to false when the node is absent.
                if (encryptNode != null) {
                    fEncrypt = ParseBool(encryptNode.InnerText);
                }

                XmlNode tagNode = ab.SelectSingleNode("tag");
                string	strTag = string.Empty;
                if (tagNode != null) {
					strTag = tagNode.InnerText;
                }

                ABInfo info = new ABInfo(
                    ab.SelectSingleNode("name").InnerText,
                    uint.Parse(ab.SelectSingleNode("crc").InnerText),
					(AssetBundleType)Enum.Parse(typeof(AssetBundleType), ab.SelectSingleNode("type").InnerText),
                    fCompress,
                    fEncrypt,
                    long.Parse(ab.SelectSingleNode("size").InnerText),
                    int.Parse(ab.SelectSingleNode("offset").InnerText),
                    Utils.HexStringToByteArray(ab.SelectSingleNode("hash").InnerText),
                    strTag);
                if (info.IsValid()) {
                    this.m_List.Add(info);
                }
            }

            XmlNode timeStampNode = xml.SelectSingleNode("ablist/timestamp");
            // The timestamp is required; a missing node throws and is caught below, failing the
            // parse even when all entries were read.
            this.m_Timestamp = DateTime.Parse(timeStampNode.InnerText);
        }
        catch (Exception) {
            return false;
        }

        return true;
    }

    private bool ParseBool(string str) {
        // 数値で表現されていた場合の対応
        if (str.Length == 1) {
            int i = int.Parse(str);
            return i != 0 ? true : false;
        }

        return bool.Parse(str);
    }

    protected override XmlNode MakeXmlNode(XmlDocument xml)
    {
        throw new Exception("Read only");
    }

    public string fileHash
    {
        get { return this.m_FileHash; }
    }

    public DateTime timestamp
    {
        get { return this.m_Timestamp; }
    }

    public List<ABInfo> list
    {
        get { return this.m_List; }
    }
}
