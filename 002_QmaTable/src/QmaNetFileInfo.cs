using System;
using System.Net.Security;
using System.Xml;
using UnityEngine;


public class QmaNetFileInfo : QmaConfigFile
{
	// ========================================================================
	//    変数
	// ========================================================================	
	private bool m_bDirty = false;
	private long m_ContentsLength = 0;
	private string m_LastModified = string.Empty;


	// ========================================================================
	//    関数
	// ========================================================================	
	
	private QmaNetFileInfo(string dir, string name) : base(QmaConfigFile.Mode.DummyHeader)
	{
		// Defaults are set before Load, so a missing or unreadable file leaves a length of -1 and
		// an empty date and marks the record dirty.
		contentsLength = -1;
		lastModified = string.Empty;
		
		if(Load(dir, name) == false)
		{
			m_bDirty = true;
		}
	}
	
	public static QmaNetFileInfo Create(string dir, string name)
	{
		QmaNetFileInfo file = new QmaNetFileInfo(dir, name);
		return file;
	}

	public long contentsLength
	{
		get
		{
			return m_ContentsLength;
		}
		set
		{
			// Assigning the current value leaves the dirty flag untouched.
			if(m_ContentsLength != value)
			{
				m_ContentsLength = value;
				m_bDirty = true;
			}
		}
	}

	public string lastModified
	{
		get
		{
			return m_LastModified;
		}
		set
		{
			// The dirty flag is set only when the new string compares unequal to the stored one.
			if(m_LastModified.CompareTo(value) != 0)
			{
				m_LastModified = value;
				m_bDirty = true;
			}
		}
	}
	
	// ========================================================================
	//    プロテクト
	// ========================================================================	
	
	// ダーティフラグ
	protected override bool IsDirty()
	{
		return m_bDirty;
	}

	// セーブ後処理
	protected override void PostSave()
	{
		m_bDirty = false;
	}
	
	// XMLパース
	protected override bool Parse(XmlDocument xml)
	{
		XmlNode node = xml.SelectSingleNode("file/Content-Length");
		if(node != null)
		{
			// long.Parse throws on a non-numeric value.
			contentsLength = long.Parse(node.InnerText);
		}

		node = xml.SelectSingleNode("file/Last-Modified");
		if(node != null)
		{
			lastModified = node.InnerText;
		}
		// Values just read match what is on disk, so the dirty marks set by the setters above are
		// cleared.
		m_bDirty = false;
		return true;
	}

	protected override XmlNode MakeXmlNode(XmlDocument xml)
	{
		XmlNode root = xml.CreateElement("file");
		
		XmlNode child = root.AppendChild(xml.CreateElement("Content-Length"));
		child.InnerText = contentsLength.ToString();

		child = root.AppendChild(xml.CreateElement("Last-Modified"));
		child.InnerText = lastModified;

		return root;
	}
}
