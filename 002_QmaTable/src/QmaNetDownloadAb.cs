/*
 * Starts a keep-alive file download of an asset bundle into a folder chosen from the bundle name
 * and from the URI's file name. The download begins as soon as Create constructs the object,
 * through the base file downloader.
 */
using System.Net.Security;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

// アセットバンドルのダウンロード
public class QmaNetDownloadAb : QmaNetDownloadFile
{
	// ========================================================================
	//    関数
	// ========================================================================	
	private QmaNetDownloadAb(string uri, string dstDir, string name) : base(uri, QmaNet.GetProxy(), dstDir, name,true)
	{}

	public static QmaNetDownloadAb Create(string abname,string uri)
	{
		string fileName = System.IO.Path.GetFileName(uri);
		bool bIsDebug = AbUtil.IsDebugAsset(abname);
		string groupCode = AbFolderGroup.CalcGroupCode(fileName);
		string dstDir;
		// Debug assets all share the 'debug' folder; other bundles go into a folder named by the
		// group code derived from the file name.
		if (bIsDebug)
		{
			// デバッグ用フォルダ
			dstDir = System.IO.Path.Combine(AbUtil.GetAssetBundleSavePathRoot(),"debug");
		}
		else
		{
			dstDir = System.IO.Path.Combine(AbUtil.GetAssetBundleSavePathRoot(),groupCode);
		}
		QmaNetDownloadAb download = new QmaNetDownloadAb(uri,dstDir,fileName);
		return download;
	}
}
