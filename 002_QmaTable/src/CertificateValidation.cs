/*
 * Checks server certificates for HTTPS requests against a small set of certificates loaded from
 * Unity Resources text assets. Init fills a static collection once. The validation callback then
 * adds that collection to a fresh X509Chain's extra store, builds the chain for the server
 * certificate, and accepts it only when every chain status flag is in an allowed set. The Print
 * helpers render policy, status, chain elements and certificate details as indented text blocks,
 * four spaces deeper per level. Init must run before the callback, because the callback reads the
 * static collection.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Text;
using System.Net;
using UnityEngine;

/// <summary>
/// All state is static, so the instance constructor has nothing to set up and all callers share one
/// certificate collection.
/// </summary>
public class CertificateValidation
{
    //-------------------

    /// <summary>
    /// 検証用証明書
    /// </summary>
    static X509Certificate2Collection s_CertificateList = null;

    public CertificateValidation()
    {
    }


	//-------------------

	// ========================================================================
	//    関数
	// ========================================================================	

	/// <summary>
	/// 初期化
	/// </summary>
	public static void Init()
	{
		// 未設定の場合
		if (null == s_CertificateList)
		{
			// メモリ確保
			s_CertificateList = new X509Certificate2Collection();
	
			// 利用する証明書を登録
			s_CertificateList.Add(CreateCertificate("certs/GeoTrustSslCA_G3"));
			// Certificates are added only on the first call, because later calls find the
			// collection non-null and skip loading. If a load throws, the collection stays
			// assigned with whatever was added before it, and later calls do not retry.
			s_CertificateList.Add(CreateCertificate("certs/GeoTrustGlobalCA"));

		}
	}

	/// <summary>
	/// 証明書作成
	/// </summary>
	static X509Certificate2 CreateCertificate(string path)
	{
		// ロードする証明書名を変えることで、複数の証明書に対応している。
		TextAsset certsTxt = Resources.Load(path) as TextAsset;

		// Resources.Load yields null when nothing exists at the path, and the 'as' cast yields
		// null when the asset is not a TextAsset; both cases end in an exception naming the path.
		if (null == certsTxt)
		{
			throw new Exception("load error : " + path);
		}
		// The asset's text is encoded to ASCII bytes, which the X509Certificate2 constructor then
		// parses; a malformed asset throws from that constructor.
		byte[] bytes = Encoding.ASCII.GetBytes(certsTxt.text);

		// 証明書オブジェクトをメモリ展開用オブジェクトに登録
		X509Certificate2 cerificate = new X509Certificate2(bytes);
		return cerificate;
	}



// -------------------

	/// <summary>
	/// 検証用証明書リスト取得
	/// </summary>
	static X509Certificate2Collection GetCertificateList()
	{
		// Returns null until Init has run.
		return s_CertificateList;
	}



	/// <summary>
	/// 証明書検証コールバック処理
	/// </summary>
	/// <remarks>
	/// Unityの既知の事象(#483371)から、AssetBundle（～/assetbundles/）は独自のチェーン検証を行わない。
	/// </remarks>
	/// <param name="sender">WWWオブジェクト</param>
	/// <param name="certificate">証明書</param>
	/// <param name="chain">検証用チェーン</param>
	/// <param name="sslPolicyErrors">ポリシーエラー</param>
	public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		// Any error already reported by the platform's own check, such as a name mismatch, a
		// missing certificate or chain errors, rejects the certificate before the custom chain is
		// built.
		if (sslPolicyErrors != SslPolicyErrors.None)
		{
			return false;
		}
		
		var reqs = sender as HttpWebRequest;
		// For an HttpWebRequest sender whose URI contains '/assetbundles/' anywhere, the
		// certificate is accepted once the policy check above has passed, and no custom chain is
		// built.
		if (null != reqs && reqs.RequestUri.ToString().IndexOf("/assetbundles/") >= 0)
		{
			return true;
		}

		// The supplied chain is not consulted. A new chain gets its own policy, with the loaded
		// certificates as extra candidates for intermediates and roots.
		var chain2 = new X509Chain();

		chain2.ChainPolicy.ExtraStore.AddRange(GetCertificateList());
		// Offline revocation uses only locally cached data and covers only the server certificate,
		// so a missing revocation list yields RevocationStatusUnknown, which the loop below
		// tolerates.
		chain2.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
		chain2.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
		chain2.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

		try
		{
			// The 'as' cast yields null when the callback receives a plain X509Certificate.
			// PrintCertificate returns early on null, and any exception from Build rejects the
			// certificate through the catch.
			PrintCertificate(certificate as X509Certificate2);
			chain2.Build(certificate as X509Certificate2);
		}
		catch(Exception)
		{
			return false;
		}
		PrintChain(chain2);

		if (chain2.ChainStatus.Length == 0)
		{
			return false;
		}
		
		// Every status entry must be RevocationStatusUnknown or UntrustedRoot. For example, a
		// chain reporting UntrustedRoot alone passes, while one that also reports NotTimeValid is
		// rejected.
		for (int i = 0; i < chain2.ChainStatus.Length; i++)
		  {
			if (chain2.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown
				&& chain2.ChainStatus[i].Status != X509ChainStatusFlags.UntrustedRoot)
			{
				return false;
			}
		}

		return true;
	}



	/// <summary>
	/// 証明書チェーン情報
	/// </summary>
	/// <param name="chain">チェーン情報</param>
	private static void PrintChain(X509Chain chain)
	{
		// Collects policy, overall status and per-element details into one builder, each block
		// starting with no indent.
		StringBuilder SB = new StringBuilder();

		PrintChainPolicy(SB, chain.ChainPolicy, string.Empty);
		PrintChainStatus(SB, chain.ChainStatus, string.Empty);
		PrintChainElements(SB, chain, string.Empty);
	}

	/// <summary>
	/// 証明書情報
	/// </summary>
	/// <param name="cert">証明書情報</param>
	private static void PrintCertificate(X509Certificate2 cert)
	{
		if (cert == null)
		{
			return;
		}

		StringBuilder SB = new StringBuilder();
		PrintX509Certificate2(SB, cert, string.Empty);
	}

	/// <summary>
	/// チェーンポリシー情報
	/// </summary>
	/// <param name="sb">文字列</param>
	/// <param name="policy">ポリシー</param>
	/// <param name="indent">段付け文字列</param>
	private static void PrintChainPolicy(StringBuilder sb, X509ChainPolicy policy, string indent)
	{
		sb.Append(indent + "chain policy{\n");
		string indent1 = indent + "    ";

		sb.Append(indent1 + "ApplicationPolicy{\n");
		// Each OID is written as 'FriendlyName : Value' on its own line, one level deeper than the
		// block heading.
		for (int i = 0; i < policy.ApplicationPolicy.Count; i++)
		{
			sb.Append(indent1 + "    " + policy.ApplicationPolicy[i].FriendlyName + " : " + policy.ApplicationPolicy[i].Value + "\n");
		}
		sb.Append(indent1 + "}\n");

		sb.Append(indent1 + "CertificatePolicy{\n");
		for (int i = 0; i < policy.CertificatePolicy.Count; i++)
		{
			sb.Append(indent1 + "    " + policy.CertificatePolicy[i].FriendlyName + " : " + policy.CertificatePolicy[i].Value + "\n");
		}
		sb.Append(indent1 + "}\n");

		sb.Append(indent1 + "ExtraStore{\n");
		// Every extra-store certificate is rendered as a nested X509Certificate2 block two levels
		// in.
		for (int i = 0; i < policy.ExtraStore.Count; i++)
		{
			X509Certificate2 cert = policy.ExtraStore[i];
			PrintX509Certificate2(sb, cert, indent1 + "    ");
		}
		sb.Append(indent1 + "}\n");

		sb.Append(indent1 + "RevocationFlag : " + policy.RevocationFlag + "\n");
		sb.Append(indent1 + "RevocationMode : " + policy.RevocationMode + "\n");
		sb.Append(indent1 + "UrlRetrievalTimeout : " + policy.UrlRetrievalTimeout + "\n");
		sb.Append(indent1 + "VerificationFlags : " + policy.VerificationFlags + "\n");
		sb.Append(indent1 + "VerificationTime : " + policy.VerificationTime + "\n");
		sb.Append(indent + "}\n");
	}



	/// <summary>
	/// チェーン状態情報
	/// </summary>
	/// <param name="sb">文字列</param>
	/// <param name="chainStatus">チェーン状態</param>
	/// <param name="indent">段付け文字列</param>
	private static void PrintChainStatus(StringBuilder sb, X509ChainStatus[] chainStatus, string indent)
	{
		sb.Append(indent + "chain status{\n");

		for (int i = 0; i < chainStatus.Length; i++)
		{
			sb.Append(indent + "    " + chainStatus[i].Status + "\n");
		}
		sb.Append(indent + "}\n");
	}

	/// <summary>
	/// チェーン要素
	/// </summary>
	/// <param name="sb">文字列</param>
	/// <param name="chain">チェーン情報</param>
	/// <param name="indent">段付け文字列</param>
	private static void PrintChainElements(StringBuilder sb, X509Chain chain, string indent)
	{
		// Elements are numbered from 0, giving headings such as 'chain element0{'. Each element
		// holds its certificate and its own status list one level deeper.
		for (int i = 0; i < chain.ChainElements.Count; i++)
		{
			X509ChainElement element = chain.ChainElements[i];

			sb.Append(indent + "chain element" + i + "{\n");
			sb.Append(indent + "    " + "Information : " + element.Information + "\n");
			PrintX509Certificate2(sb, element.Certificate, indent + "    ");
			PrintChainStatus(sb, element.ChainElementStatus, indent + "    ");
			sb.Append(indent + "}\n");
		}
	}

	/// <summary>
	/// 証明書情報
	/// </summary>
	/// <param name="sb">文字列</param>
	/// <param name="cert">証明書情報</param>
	/// <param name="indent">段付け文字列</param>
	private static void PrintX509Certificate2(StringBuilder sb, X509Certificate2 cert, string indent)
	{
		// Writes a brace-delimited block whose field lines sit one level (four spaces) inside the
		// heading; for example, an indent of four spaces gives field lines that start with eight.
		sb.Append(indent + "X509Certificate2{\n");

		string indent1 = indent + "    ";
		sb.Append(indent1 + "FriendlyName : " + cert.FriendlyName + "\n");
		sb.Append(indent1 + "IssuerName : " + cert.IssuerName.Name + "\n");
		sb.Append(indent1 + "SubjectName : " + cert.SubjectName.Name + "\n");
		sb.Append(indent1 + "NotBefore : " + cert.NotBefore + "\n");
		sb.Append(indent1 + "NotAfter : " + cert.NotAfter + "\n");
		sb.Append(indent1 + "HasPrivateKey : " + cert.HasPrivateKey + "\n");
		sb.Append(indent1 + "SignatureAlgorithm : " + cert.SignatureAlgorithm.FriendlyName + " : " + cert.SignatureAlgorithm.Value + "\n");
		sb.Append(indent1 + "SerialNumber : " + cert.SerialNumber + "\n");
		sb.Append(indent1 + "Archived : " + cert.Archived + "\n");
		sb.Append(indent1 + "Version : " + cert.Version + "\n");
		sb.Append(indent1 + "Thumbprint : " + cert.Thumbprint + "\n");
		sb.Append(indent + "}\n");
	}

	/// <summary>
	/// 証明書情報
	/// </summary>
	/// <param name="cert">証明書情報</param>
	/// <param name="indent">段付け文字列</param>
	private static void PrintX509Certificate2(X509Certificate2 cert, string indent)
	{
		// Convenience overload that renders into a builder of its own.
		StringBuilder sb = new StringBuilder();
		PrintX509Certificate2(sb, cert, indent);
	}

	/// <summary>
	/// 段付け文字列
	/// </summary>
	private static string indenet_one = "    ";
}
