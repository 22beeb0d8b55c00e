/*
 * Keeps an in-memory map from string keys to response texts and persists it through the
 * QmaConfigFile base, constructed with Mode.Plane. A single lazily created instance owns the map.
 * Add, Update and Delete each call Save right after changing it, while Search reads from memory
 * only. MakeXmlNode and Parse are the two directions of one format: a <list> element with one
 * child per key, each holding a URL-escaped <value>.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// 偽レスポンス管理クラス
/// </summary>
public class FakeResponse : QmaConfigFile
{
    private static FakeResponse instance = null;
    /// <summary>
    /// Creates the instance and runs Initialize on first access, so the map exists before any
    /// caller receives the instance.
    /// </summary>
    public static FakeResponse Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FakeResponse();
                instance.Initialize();
            }
            return (FakeResponse)instance;
        }
    }

    private FakeResponse() : base(QmaConfigFile.Mode.Plane)
    {
    }

    //----------------------------------------
    // フィールド
    //----------------------------------------
    private Dictionary<string, string> fakeList;
    public Dictionary<string, string> FakeList { get { return fakeList; } }

    //----------------------------------------
    // 処理
    //----------------------------------------
    public void Initialize()
    {
        fakeList = new Dictionary<string, string>();
    }

    //----------------------------------------
    // Xml関連
    //----------------------------------------
    /// <summary>
    /// ファイル変更チェック
    /// </summary>
    protected override bool IsDirty()
    {
        // Returns true unconditionally, reporting the data as changed on every check.
        return true;
    }

    protected override void PostSave()
    {
    }

    /// <summary>
    /// Xmlノードの作成
    /// </summary>
    protected override XmlNode MakeXmlNode(XmlDocument xml)
    {
        // Each key becomes an element name, so it must be a valid XML name or CreateElement
        // throws. Escaping the value lets arbitrary response text round-trip, and Parse unescapes
        // it.
        XmlNode nodeFake = xml.CreateElement("list");

        foreach (string key in fakeList.Keys)
        {
            string param = fakeList[key];
            param = WWW.EscapeURL(param);
            XmlNode nodeParams = nodeFake.AppendChild(xml.CreateElement(key));
            nodeParams.AppendChild(xml.CreateElement("value")).InnerText = param;
        }

        return nodeFake;
    }

    /// <summary>
    /// 解析
    /// </summary>
    protected override bool Parse(XmlDocument xml)
    {
        bool ret_val = true;

        // Clears first so the file contents fully replace the map; if two elements share a name,
        // the later value wins.
        fakeList.Clear();

        /// listタグを探して、ノード情報を取得
        XmlNode fakeNode = xml.SelectSingleNode("list");
        
        for (int i = 0; i < fakeNode.ChildNodes.Count; i++)
        {
            XmlNode childroot = fakeNode.ChildNodes[i];        
            string key = childroot.Name;
            string param = childroot.SelectSingleNode("value").InnerText;
            param = WWW.UnEscapeURL(param);
            fakeList[key] = param;
        }
        
        return ret_val;
    }

    /// <summary>
    /// Reads the named file from the application's persistent data directory.
    /// </summary>
    public void Load(string _fileName)
    {
        Load(Application.persistentDataPath, _fileName);
    }
    private void save()
    {
        Save();
    }

    /// <summary>
    /// An existing key is left as is and nothing is saved; Update is the way to overwrite.
    /// </summary>
    public void Add(string _key, ref string _responseText)
    {
        if(null == fakeList)
        {
            return;
        }
        if( fakeList.ContainsKey(_key) )
        {
            return;
        }
        fakeList.Add(_key, _responseText);
        save();
    }
    public void Delete(string _key)
    {
        if(null == fakeList)
        {
            return;
        }
        // Removing an absent key changes nothing, but the map is still saved.
        fakeList.Remove(_key);
        save();
    }
    public void Update(string _key, ref string _responseText)
    {
        if(null == fakeList)
        {
            return;
        }
        if( fakeList.ContainsKey(_key) )
        {
            fakeList[_key] = _responseText;
            save();
        }
        else
        {
            Add(_key, ref _responseText);
        }
        
    }
    /// <summary>
    /// _responseText is left untouched when the key is absent, so callers can preset a fallback
    /// before calling.
    /// </summary>
    public void Search(string _key, ref string _responseText)
    {
        if(null == fakeList)
        {
            return;
        }
        if( ! fakeList.ContainsKey(_key) )
        {
            return;
        }
        _responseText = fakeList[_key];
    }
}
