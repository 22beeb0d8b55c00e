/*
 * Test menu that lists story script files as buttons and plays the chosen one through AddSubScene
 * under the name Story. Start sets the script directory, hooks both load-mode toggles to
 * ReloadList and turns the master toggle on. Clicking a file button stores its normalized path in
 * m_currentArgs and runs CoStoryPlay, which wipes to black, waits for the sub-scene's end callback
 * and wipes back. While the Story scene is loaded, OnGUI hides the menu canvas and offers quit and
 * replay buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// ストーリーのテスト
/// </summary>
public class StoryTest : MyPageSceneBase
{
	public enum ReadType
	{
		File,		// ファイルを直接参照
		Master,		// マスターから参照
	}

	/// <summary>
	/// Wraps one instantiated button prefab; each property looks up its child by name on every
	/// access. The prefab must contain Button_Play, Button_OpenExcel and Image_BG children, or the
	/// access throws.
	/// </summary>
	private class ScriptButton
	{
		private GameObject m_obj;

		public ScriptButton(GameObject go)
		{
			m_obj = go;
		}

		public Transform transform
		{
			get
			{
				return m_obj.transform;
			}
		}

		public Button buttonPlay
		{
			get
			{
				return m_obj.transform.Find("Button_Play").GetComponent<Button>();
			}
		}

		public Button buttonOpenExcel
		{
			get
			{
				return m_obj.transform.Find("Button_OpenExcel").GetComponent<Button>();
			}
		}

		public Color buttonColor
		{
			set
			{
				m_obj.transform.Find("Image_BG").GetComponent<Image>().color = value;
			}
		}

		public Text buttonText
		{
			get
			{
				return buttonPlay.GetComponentInChildren<Text>();
			}
		}

		/// <summary>
		/// Searches the whole button object, unlike buttonText, which searches only under
		/// Button_Play.
		/// </summary>
		public Text text
		{
			get
			{
				return m_obj.GetComponentInChildren<Text>();
			}
		}
	}

	private bool m_bBooted = false;
	private const string AB_ROOT = "Assets/Bundle/v1/Story/script";
	private string m_rootDir = string.Empty;
	private string m_currentDir = string.Empty;
	private Story.Args m_currentArgs = new Story.Args();
	private bool m_bListReloadRequest = false;
	/// <summary>
	/// Each path property recomputes its full path on every read; all of them sit under
	/// Excel2Script, beside the project's Assets folder.
	/// </summary>
	public string ROOT_DIR { get { return Path.GetFullPath(Application.dataPath + "/../Excel2Script"); } }
	public string CONV_BAT { get { return Path.GetFullPath(ROOT_DIR + "/Excel2Script.bat"); } }
	public string CONV_BAT_FORCE { get { return Path.GetFullPath(ROOT_DIR + "/Excel2Script_force.bat"); } }
	public string SCRIPT_DIR { get { return Path.GetFullPath(ROOT_DIR + "/Script"); } }
	public string EXCEL_DIR { get { return Path.GetFullPath(ROOT_DIR + "/Excel"); } }
	/// <summary>
	/// The color properties parse a fixed HTML color string on every read.
	/// </summary>
	public Color DIR_COLOR { get { Color col = new Color(); ColorUtility.TryParseHtmlString("#FEF8B6FF", out col); return col; } }
	public Color SCRIPT_COLOR { get { Color col = new Color(); ColorUtility.TryParseHtmlString("#C8E4EBFF", out col); return col; } }
	public Color LAST_PLAY_COLOR { get { Color col = new Color(); ColorUtility.TryParseHtmlString("#41BCDBFF", out col); return col; } }

	public Transform m_buttonRoot;
	public GameObject m_scriptButtonSrc;
	public GameObject m_canvas;
	public Toggle m_toggleLoadFromFile;
	public Toggle m_toggleLoadFromMaster;
	public Button m_buttonConvert;
	public Button m_buttonConvert_force;
	public GameObject m_objNowLoading;
	private string[] m_scriptFiles = new string[0];

	void Awake()
	{
		base.Awake();
	}

	IEnumerator Start()
	{
		m_rootDir = ROOT_DIR;

		// Ends the wipe and stops all sound whenever a scene named Story unloads, whether through
		// quit or replay.
		SceneManager.sceneUnloaded += (scene =>
		{
			if (scene.name == "Story")
			{
				ScreenInfo.WipeOut();
				SoundPlayer.StopAll();
			}
		});

		// リスト読み込み方法変更
		m_toggleLoadFromMaster.onValueChanged.AddListener((_on =>
		{
			ReloadList();
		}));

		// リスト読み込み方法変更
		m_toggleLoadFromFile.onValueChanged.AddListener((_on =>
		{
			ReloadList();
		}));

		// SetDataDir must run before the toggle is switched on, because the reload that follows
		// reads m_currentDir.
		SetDataDir(SCRIPT_DIR);

		// ボタンの初期化
		InitConvertButton();
		m_toggleLoadFromFile.interactable = true;
		m_toggleLoadFromMaster.interactable = true;
		// Setting isOn fires onValueChanged, and so ReloadList, only if the value actually
		// changes.
		m_toggleLoadFromMaster.isOn = true;

		m_bBooted = true;

		yield break;
	}

	private string NormalizePath(string path, bool bAssetBundle)
	{
		string newPath = path;
		newPath = Path.GetFullPath(path);

		// Asset bundle mode reduces the path to its part under the script root. For example, on
		// Windows C:\p\Assets\Bundle\v1\Story\script\j_start1.txt becomes
		// C:/p/Assets/Bundle/v1/Story/script/j_start1.txt, then
		// Assets/Bundle/v1/Story/script/j_start1.txt, then j_start1.txt.
		if (bAssetBundle)
		{
			// scprit_dicのpathのままにしなければならないのでリネーム
			// j_start1.txt => scprit_dic/j_start1.txt に

			// AssertBundle読み込み用のパスに変更
			if (Path.DirectorySeparatorChar != '/')
			{
				newPath = newPath.Replace(Path.DirectorySeparatorChar, '/');
			}

			// AssertBundle以下のパスにしておく
			int nIndex = newPath.LastIndexOf(AB_ROOT);
			// A match at index 0 is already rooted at AB_ROOT, and -1 means no match, so only a
			// later match trims the leading part.
			if (0 < nIndex)
			{
				newPath = newPath.Substring(nIndex);
			}

			// AssetBundle化するとassets以下のパスが消える
			newPath = newPath.Replace("Assets/Bundle/v1/Story/script/", string.Empty);
		}

		return newPath;
	}

	private void SetDataDir(string path)
	{
		m_currentDir = NormalizePath(path, false);

		// Without this fallback, Directory.GetFiles in RealodFileList would throw on a missing
		// directory.
		if (Directory.Exists(m_currentDir) == false)
		{
			m_currentDir = Application.persistentDataPath;
		}
	}

	private void InitConvertButton()
	{
		m_buttonConvert.gameObject.SetActive(false);
		m_buttonConvert_force.gameObject.SetActive(false);
	}

	void Update()
	{
		base.Update();

		if (m_bListReloadRequest)
		{
			ReloadList();
			m_bListReloadRequest = false;
		}
	}

	void OnGUI()
	{
		if (m_bBooted == false)
		{
			return;
		}

		// Checked on every GUI event: the menu canvas is hidden while the Story scene is loaded
		// and shown again once it is gone.
		if (SceneManager.GetSceneByName("Story").isLoaded)
		{
			m_canvas.SetActive(false);
			if (GUILayout.Button("終了") || Input.GetKeyUp(KeyCode.Escape))
			{
				SceneManager.UnloadSceneAsync("Story");
			}
			if (GUILayout.Button("初めから再生"))
			{
				SceneManager.UnloadSceneAsync("Story");
				SceneManager.UnloadSceneAsync("Story");
				StartCoroutine(CoStoryPlay(m_currentArgs));
			}
		}
		else
		{
			m_canvas.SetActive(true);
			if (Directory.Exists(m_currentDir) == false)
			{
				GUILayout.Label("スクリプトディレクトリが存在しません(" + m_currentDir + ")");
				return;
			}
		}
	}

	private void DestroyAllScenarioButton()
	{
		// エピソードボタン削除
		foreach(Transform obj in m_buttonRoot)
		{
			Destroy(obj.gameObject);
		}
	}

	private void ReloadList()
	{
		// The file toggle wins when both are on; the master branch only clears the buttons.
		if (m_toggleLoadFromFile.isOn)
		{
			RealodFileList();
		}
		else if(m_toggleLoadFromMaster.isOn)
		{
			RealodFileListFromMaster();
		}
	}

	public void RealodFileListFromMaster()
	{
		DestroyAllScenarioButton();
	}

	public void RealodFileList()
	{
		DestroyAllScenarioButton();

		List<ScriptButton> scrButtonList = new List<ScriptButton>();
		List<string> scrLists = new List<string>();

		// スクリプト一覧を読み直し
		m_scriptFiles = Directory.GetFiles(m_currentDir, "*.txt");

		for (int i = 0; i < m_scriptFiles.Length; ++i)
		{
			// Copied on each iteration so each click lambda captures its own index instead of the
			// shared loop variable.
			int scrIdx = i;
			ScriptButton sb = AddButton(m_scriptFiles[scrIdx], "再生", true, SCRIPT_COLOR, (ScriptButton button) =>
			{
				button.buttonColor = LAST_PLAY_COLOR;

				// Normalized at click time, so the master toggle's state at that moment decides
				// whether the path is reduced for asset bundles.
				string initParam = NormalizePath(m_scriptFiles[scrIdx], m_toggleLoadFromMaster.isOn);

				m_currentArgs = new Story.Args();
				m_currentArgs.scriptPath = initParam;
				StartCoroutine(CoStoryPlay(m_currentArgs));
			});
			scrLists.Add(NormalizePath(m_scriptFiles[scrIdx], m_toggleLoadFromMaster.isOn));
			scrButtonList.Add(sb);
		}


		// 名前順に並べる
		scrButtonList.Sort((_thumb0, _thumb1)
			=> StrCmpLogicalW(_thumb0.text.text, _thumb1.text.text));
		// Setting each button's sibling index to its sorted position reorders the children under
		// m_buttonRoot to match.
		for (int i = scrButtonList.Count - 1; 0 <= i; --i)
		{
			scrButtonList[i].transform.SetSiblingIndex(i);
		}
	}

	/// <summary>
	/// Only the end callback passed to AddSubScene sets bStoryEnd, so the coroutine stays suspended
	/// until the sub-scene reports completion.
	/// </summary>
	private IEnumerator CoStoryPlay(Story.Args args)
	{
		bool bStoryEnd = false;

		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return new WaitWhile(() => ScreenInfo.IsWipeSync() == false);

		AddSubScene("Story", args, (_userData =>
		{
			bStoryEnd = true;
		}));
		
		yield return new WaitWhile(() => bStoryEnd == false);

		// 終わったら画面を戻す
		ScreenInfo.WipeOut();
		yield return new WaitWhile(() => ScreenInfo.IsWipeSync() == false);
	}

	private ScriptButton AddButton(string path, string buttonText, bool isFileSystem, Color buttonColor, UnityAction<ScriptButton> action)
	{
		// Each call instantiates the prefab unparented, then moves it under m_buttonRoot while
		// keeping its local values.
		ScriptButton scriptButton = new ScriptButton(Instantiate(m_scriptButtonSrc));

		scriptButton.buttonText.text = buttonText;
		scriptButton.buttonColor = buttonColor;
		scriptButton.buttonPlay.onClick.AddListener(() =>
		{
			action(scriptButton);
		});

		// File system entries show only the file name and the Excel button; other entries show the
		// path as given and hide that button.
		if (isFileSystem)
		{
			scriptButton.text.text = Path.GetFileName(path);
			scriptButton.buttonOpenExcel.gameObject.SetActive(true);
			scriptButton.transform.gameObject.SetActive(true);
		}
		else
		{
			scriptButton.text.text = path;
			scriptButton.buttonOpenExcel.gameObject.SetActive(false);
		}

		scriptButton.transform.SetParent(m_buttonRoot, false);

		return scriptButton;
	}

	/// <summary>
	/// Native Windows comparer used by the sort in RealodFileList; it returns a negative, zero or
	/// positive value like Compare.
	/// </summary>
	[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
	static extern int StrCmpLogicalW(string x, string y);


	public void OpenExplorer()
	{
	}

	public void OpenScriptDir()
	{
	}

	public void OpenExcelDir()
	{
	}
}
