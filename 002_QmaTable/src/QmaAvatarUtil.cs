/*
 * Locates avatar part resources inside asset bundles and edits the materials of instantiated
 * parts. Lookups walk the search paths in order and ask the callback for base folders. In each
 * folder they try three file name suffixes and return the first resource, or async request, that
 * exists. The material helpers clone materials, swap textures or shaders and set a toon shade
 * cubemap.
 */
using UnityEngine;
using System.Collections.Generic;
using QmaEnums;

public class QmaAvatarUtil : MonoBehaviour
{
	/// <summary>
	/// Avatar素材検索PATH生成delegate
	/// </summary>
	/// <param name="item">検索項目</param>
	/// <returns>検索するPathのString配列</returns>
	public delegate string[] PathGenCallback(AssetBundleManager.SearchPath item);

	/// <summary>
	/// The first match wins: search paths are tried in list order, then each base folder the
	/// callback returns, in order. The result is null when nothing matches, including for an empty
	/// list.
	/// </summary>
	public static T CreatePartsResource<T>(List<AssetBundleManager.SearchPath> aspItemList, string name, string ext, string prefix, string sexCode, PathGenCallback cb) where T : UnityEngine.Object
	{
		for (int i = 0; i < aspItemList.Count; ++i) {
			string[] pathList = cb (aspItemList [i]);
			for (int j = 0; j < pathList.Length; ++j) {
				T o = CreatePartsResource<T>(aspItemList[i].ab, name, ext, pathList[j], prefix, sexCode);
				if (o != null) {
					return o;
				}
			}
		}
		return null;
	}

	public static AbAsyncLoadRequest CreatePartsResourceAsync<T>(List<AssetBundleManager.SearchPath> aspItemList, string name, string ext, string prefix, string sexCode, PathGenCallback cb) where T : UnityEngine.Object
	{
		for (int i = 0; i < aspItemList.Count; ++i) {
			string[] pathList = cb (aspItemList [i]);
			for (int j = 0; j < pathList.Length; ++j) {
				AbAsyncLoadRequest req = CreatePartsResourceAsync<T>(aspItemList[i].ab, name, ext, pathList[j], prefix, sexCode);
				if (req != null) {
					return req;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Tries the suffixes in a fixed order. With pathBase "p/", name "hat", prefix "x", sexCode "f"
	/// and ext "prefab", the candidates are "p/hat_x.prefab", then "p/hat_f.prefab", then
	/// "p/hat_zzz.prefab".
	/// </summary>
	private static T CreatePartsResource<T>(string ab, string name, string ext, string pathBase, string prefix, string sexCode) where T : UnityEngine.Object
	{
		string path = pathBase + name + "_" + prefix + "." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResource<T>(ab, path);
		}
		path = pathBase + name + "_" + sexCode + "." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResource<T>(ab, path);
		}
		path = pathBase + name + "_zzz." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResource<T>(ab, path);
		}
		return null;
	}

	/// <summary>
	/// Uses the same suffix order as the synchronous version; a request is created only for a path
	/// already known to be in the bundle.
	/// </summary>
	private static AbAsyncLoadRequest CreatePartsResourceAsync<T>(string ab, string name, string ext, string pathBase, string prefix, string sexCode) where T : UnityEngine.Object
	{
		string path = pathBase + name + "_" + prefix + "." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResourceAsync<T>(ab, path);
		}
		path = pathBase + name + "_" + sexCode + "." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResourceAsync<T>(ab, path);
		}
		path = pathBase + name + "_zzz." + ext;
		if (AssetBundleManager.ContainsResource(ab, path)) {
			return AssetBundleManager.CreateResourceAsync<T>(ab, path);
		}
		return null;
	}

	public static void CloneMaterials(GameObject obj)
	{
		// GetComponentsInChildren skips inactive children by default, so their renderers keep
		// their current materials.
		Renderer[] renderList = obj.GetComponentsInChildren<Renderer>();
		foreach (Renderer i in renderList) {
			Material[] materials = new Material[i.materials.Length];
			for (int j = 0; j < materials.Length; ++j) {
				materials [j] = Instantiate<Material> (i.materials [j]);
			}
			i.materials = materials;
		}
	}

	public static void ReplaceTexture(GameObject obj, Texture tex, Texture texSkin, bool bAlphaMode)
	{
		Renderer[] renderList = obj.GetComponentsInChildren<Renderer>();
		foreach (Renderer i in renderList) {
			// In alpha mode, every material whose name lacks _noalpha gets the ToonBasic_ZWriteOn
			// shader. Separately, materials named with _skin take texSkin and all others take tex.
			Material[] materials = i.materials;
			foreach (Material m in materials) {
				if (bAlphaMode == true) {
					if (m.name.IndexOf ("_noalpha") < 0) {
						m.shader = AbUtil.CreateResourceDefault<Shader>("Shaders/ToonBasic_ZWriteOn.shader");
					}
				}
				if (m.name.IndexOf ("_skin") >= 0) {
					m.mainTexture = texSkin;
				} else {
					m.mainTexture = tex;
				}
			}
		}
	}

	public static void ReplaceCubemap(GameObject obj, string nameTex)
	{
		Cubemap v = global::QmaTable.AvatarCubeMapTable.GetCubemap (nameTex);
		// When no cubemap is found for the name, nothing is changed.
		if (v != null) {
			Renderer[] renderList = obj.GetComponentsInChildren<Renderer>();
			foreach (Renderer i in renderList) {
				Material[] materials = i.materials;
				foreach (Material m in materials) {
					//	毛などにしか無いので肌に当てると残念なことになる
					if (m.name.IndexOf ("_skin") >= 0) {
						continue;
					}
					m.SetTexture ("_ToonShade", v);
				}
			}
		}
	}
}
