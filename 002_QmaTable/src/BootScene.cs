using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Assertions;

using QmaEnums;

public class BootScene : SceneFlowBase {
	[SerializeField] private Dropdown doropDownAbMode = null;
	[SerializeField] private Dropdown doropNetworkProfile = null;
	[SerializeField] private Toggle tglUseProxy = null;
	[SerializeField] private Text version = null;
	[SerializeField] private Text buildInfo = null;
	[SerializeField] private Button btnDelAccount = null;
	[SerializeField] private GameObject confirmDialog = null;

	public static AbSetup.Mode assetBundleSetupMode = AbSetup.Mode.Network;
	private static List<Object> chache = new List<Object>();

	void Awake() {
		version.text = string.Format("Ver {0}\n", Application.version);
		buildInfo.text = BuildInfo.Instance.Dump();
	}

	private IEnumerator CoSetupAssetBundleMode() {
		BootScene.assetBundleSetupMode = AbSetup.Mode.Network;
		yield return null;
	}

	public static NetBuildTarget CalcNetworkEnvironmentTarget() {
#if UNITY_EDITOR
		if (AbSetup.IsMode (AbSetup.Mode.AssetBundleOnEditor)) {
			// ABのときはNBDの値に依存しないので適当に
			return NetBuildTarget.Product;
		}
#endif
		return NetBuildTarget.Product;
	}

	public static bool CalcNetworkEnvironmentUseProxy() {
#if UNITY_EDITOR
		if (AbSetup.IsMode (AbSetup.Mode.AssetBundleOnEditor)) {
			// ABのときはfiddler使わせない
			return false;
		}
#endif
		return false;
	}

	private void SetupNetworkEnvironment() {
		doropNetworkProfile.value = (int)CalcNetworkEnvironmentTarget();
		tglUseProxy.isOn = CalcNetworkEnvironmentUseProxy();
	}

	private void SetupNetworkEnvironmentForReboot() {
		NetEnvironment env = FindObjectOfType<NetEnvironment> ();
		doropNetworkProfile.value = (int)env.Target;
		tglUseProxy.isOn = env.UseProxy;
	}

	IEnumerator Start() {
		SingletonBehaviour<QmaRequest>.Instance.RefreshAccount ();
		if (GameRequest.Account.AlreadyRegist () == false) {
			btnDelAccount.interactable = false;
		}
		yield return CoSetupAssetBundleMode();
		if (RootScene.RebootCount () == 0) {
			SetupNetworkEnvironment ();
		} else {
			SetupNetworkEnvironmentForReboot ();
		}
		doropDownAbMode.value = (int)BootScene.assetBundleSetupMode;
		ScreenInfo.WipeOut ();
	}

	private void HideMenu() {
		GameObject.Find("MenuTop").SetActive(false);
	}
	private void ShowMenu() {
		GameObject.Find("MenuTop").SetActive(true);
	}

	public void OnBootNetwork() {
		NetEnvironment env = FindObjectOfType<NetEnvironment> ();
		env.Target = (NetBuildTarget)doropNetworkProfile.value;
		env.UseProxy = tglUseProxy.isOn;
		SingletonBehaviour<QmaRequest>.Instance.RefreshAccount ();		// ネットワーク環境初期化
		SingletonBehaviour<QmaRequest>.Instance.SwitchUrl = string.Empty;
		HideMenu ();
		StartCoroutine (co_scenario (true));
	}

	public void OnAccountDelete() {
		VisibleConfirnDialog (true);
	}

	public void ExecAccountDelete() {
		Utils.DeleteAccount ();
		btnDelAccount.interactable = false;
	}

	public void VisibleConfirnDialog(bool visible) {
		confirmDialog.SetActive(visible);
	}

	private IEnumerator co_scenario(bool bNetEnable) {
		if (Application.genuine == false) {
			Application.Quit();
			yield break;
		}

		BootScene.assetBundleSetupMode = (AbSetup.Mode)doropDownAbMode.value;
		yield return CoExitWithWipe (ScreenInfo.WipePattern.White, false, QmaEnums.TipsType.Other);
	}


	public static IEnumerator PreloadAssets(Dialog dialog) {
		string[] list = new string[]{
#if UNITY_EDITOR
			"Editor/Shader/ToonBasic_ZWriteOn.shader",
			"Editor/Shader/ToonBasic.shader",
			"Editor/Shader/ToonBasic_Multiply_ZWO.shader",
			"Editor/Shader/ToonBasic_Multiply.shader",
			"Editor/Shader/ToonBasic_OpaqueZTest.shader",
#endif
			"unit/motion/chara/commonController.controller",
		};
		for( int loop = 0; loop < list.Length; loop++ ) {
			if ( dialog != null ) {
				dialog.SetTitle(string.Empty);
				dialog.SetMessage("プリロード中・・・\n" + list[loop] + "\n(" + (loop + 1) + " / " + list.Length + ")");
			}
			var req = AbUtil.CreateResourceDefaultAsync<RuntimeAnimatorController>(list[loop]);
			yield return new WaitWhile(()=>req.isDone == false);
			chache.Add( req.GetAsset<Object>() );
		}
		yield return null;
	}


	public static void LoadPreset(QmaTable.StringAccessor stringTableData) {
		ColorDefine.LoadPreset();
		QmaTable.StringAccessor.Load(stringTableData);
	}

	public static void LoadTable() {
		QmaTable.AssetsSearchPathTable.Load ();
		QmaTable.AvatarPartsTable.Load ();
		QmaTable.AvatarCubeMapTable.Load ();
		ColorDefine.Load ();
		Master.Load ();
	}

	public static void UnloadTable() {
		QmaTable.AssetsSearchPathTable.Unload ();
		QmaTable.AvatarPartsTable.Unload ();
		QmaTable.AvatarCubeMapTable.Unload ();
		ColorDefine.UnLoad();
		Master.Unload ();
	}
	/// <summary>
	/// シーンの読み込みが終わった時点で呼び出されます
	/// </summary> 
	[RuntimeInitializeOnLoadMethod]
	static void OnRuntimeMethodLoad() {
		QualitySettings.vSyncCount = 1;
	}
	/// <summary>
	/// 外部領域にAssetBundleが存在するか調べる
	/// </summary> 
	/// <returns>If exsits return true else return false</returns>
	private static bool IsExistsAssetBundleExternal() {
		var path = AbUtil.GetExStorageAssetBundlePath(AbDownloadAbListBase.filename);
		if (System.IO.File.Exists(path)) {
			return true;
		}
		return false;
	}
}
