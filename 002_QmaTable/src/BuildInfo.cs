/*
 * Holds build metadata strings serialized into an asset and exposes them through a lazily loaded
 * singleton; Dump joins them into one multi-line string for display.
 */
using UnityEngine;

public class BuildInfo : ScriptableObject {
	private const string BuildInfoAssetName = "BuildInfo";
	private const string BuildInfoResourcePath = "Resources/BuildInfo";
    private const string BuildInfoAssetPath = "Assets/Resources/BuildInfo.asset";

	// ビルドNo yyyyMMddhhmmss
    [SerializeField] private string m_buildNo = string.Empty;

	// ビルド時刻
    [SerializeField] private string m_buildTime = string.Empty; 
	// Gitのハッシュ値
    [SerializeField] private string m_scmId= string.Empty; 
	// Gitのコミット時刻
    [SerializeField] private string m_commitTime = string.Empty; 
	// Configuration
	[SerializeField] private string m_configuration = string.Empty; 

	public string	buildNo {
		get {
			return m_buildNo;
		}
	}

	public string	buildTime {
		get {
			return m_buildTime;
		}
	}

	public string	scmId {
		get {
			return m_scmId;
		}
	}

	public string	commitTime {
		get {
			return m_commitTime;
		}
	}
	public string	configuration {
		get {
			return m_configuration;
		}
	}

	static BuildInfo m_instance = null;
    public static BuildInfo Instance
    {
        get
        {
            if (m_instance != null) {
                return m_instance;
            }
            // Loaded from Resources by name and cached; when no such asset exists, a fresh
            // instance is created and cached instead, so every field then reads as an empty
            // string.
            m_instance = Resources.Load<BuildInfo> (BuildInfoAssetName);
            if (m_instance == null) {
                m_instance = ScriptableObject.CreateInstance<BuildInfo> ();
			}
            return m_instance;
        }
    }

	public string	Dump() {
		// Labels are in Japanese; the values appear in the order build number, build time, commit
		// time, hash, configuration.
		return string.Format("ビルドNo:{0}\nビルド時刻{1}\nコミット時刻:{2}\nGitハッシュ:{3}\nビルド構成{4}", 
			buildNo, buildTime, commitTime, scmId, configuration);
	}

}
