/*
 * Builds the left-hand and right-hand weapon models for a weapon id under this object's transform.
 * The weapon id is resolved to a base id and then to the hand item ids. Each hand picks its parts
 * info, finds its prefab and texture through QmaAvatarUtil, instantiates the prefab and may attach
 * an effect prefab. The synchronous path returns and stores each hand directly; the coroutine path
 * runs both hands at once, stores them inactive and signals completion through isDone.
 * assetSearchList must be filled before either hand loader runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QmaEnums;

public class QmaAvatarWeaponModel : MonoBehaviour {
	/// <summary>
	/// Read by both hand loaders; only LoadWeaponModel and LoadWeaponModelAsync fill it, from the
	/// avatar search path table.
	/// </summary>
	private List<AssetBundleManager.SearchPath> assetSearchList;

	public GameObject objHandL;
	public GameObject objHandR;
	public bool isDone;

	public void LoadWeaponModel(uint idWeapon)
	{
		QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(idWeapon);
		QmaTableTypes.WeaponStatusDetail weaponStatusDetail = Master.WeaponStatusAccessor.Find(weaponDetail.weapon_base_id);
		// A base id of 0 means no weapon; the method returns without setting either hand or
		// isDone.
		if (weaponStatusDetail.weapon_base_id == 0) {
			return;
		}
		assetSearchList = QmaTable.AssetsSearchPathTable.Get ("avatar");

		// weapon
		objHandL = LoadAccHand(weaponStatusDetail.avatar_lhand, this.transform, QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT, 0);
		objHandR = LoadAccHand(weaponStatusDetail.avatar_rhand, this.transform, QmaAvatarUnit.HANDTYPE.HANDTYPE_RIGHT, 0);

		isDone = true;
	}

	public IEnumerator LoadWeaponModelAsync(uint idWeapon)
	{
		QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(idWeapon);
		QmaTableTypes.WeaponStatusDetail weaponStatusDetail = Master.WeaponStatusAccessor.Find(weaponDetail.weapon_base_id);
		if (weaponStatusDetail.weapon_base_id == 0) {
			yield return null;
		}

		assetSearchList = QmaTable.AssetsSearchPathTable.Get ("avatar");

		isDone = false;
		// Both hands load concurrently; yielding on op1 and then op2 finishes only after both
		// coroutines have ended.
		var op1 = StartCoroutine(LoadAccHandAsync(weaponStatusDetail.avatar_lhand, this.transform, QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT, 0));
		var op2 = StartCoroutine(LoadAccHandAsync(weaponStatusDetail.avatar_rhand, this.transform, QmaAvatarUnit.HANDTYPE.HANDTYPE_RIGHT, 0));
		yield return op1;
		yield return op2;
		isDone = true;
	}

	public GameObject LoadAccHand(uint id, Transform transParent, QmaAvatarUnit.HANDTYPE lrDir, uint idChara)
	{
		GameObject obj = null;

		// The weapon loaders pass idChara 0, so that character entry supplies the prefix and
		// gender code used as file name suffixes.
		string prefix = CharaData.Get((CharaId)idChara).Prefix;
		string code = CharaData.Get((CharaId)idChara).GenderIdName;

		List<QmaAvatar.AvatarPartsInfo> info_list = QmaAvatar.GetAvatarPartsInfoListHand().FindFromItemId(id);
		QmaAvatar.AvatarPartsInfo? info = QmaTableTypes.AvatarPartsInfoList.SelectPartsInfo(info_list, idChara);
		// No parts info for this item and character means no model.
		if (!info.HasValue) {
			return null;
		}
		if (lrDir == QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT) {
			if ((info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandL) != QmaAvatar.EquipPartsFlag.HandL) {
				;
			}
		} else {
			if ((info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandR) != QmaAvatar.EquipPartsFlag.HandR) {
				;
			}
		}

		// The prefab is searched only in the folder for the requested hand.
		GameObject res = global::QmaAvatarUtil.CreatePartsResource<GameObject>(assetSearchList, info.Value.nameObject, "prefab", prefix, code, delegate(AssetBundleManager.SearchPath paramItem) {
			if (lrDir == QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT) {
				return new string[]{ paramItem.path + "model/acc_handL/" };
			} else {
				return new string[]{ paramItem.path + "model/acc_handR/" };
			}
		});

		// The texture is searched in both hand folders, left first, with prefix zzz and an empty
		// gender code. For texture name t this tries t_zzz.png, then t_.png, then t_zzz.png again
		// in each folder.
		Texture tex = global::QmaAvatarUtil.CreatePartsResource<Texture>(assetSearchList, info.Value.nameTexture, "png", "zzz", string.Empty, delegate(AssetBundleManager.SearchPath paramItem) {
			return new string[]{ paramItem.path + "texture/acc_handL/", paramItem.path + "texture/acc_handR/" };
		});

		if (res != null) {
			obj = InstantiateAvatarParts(res, transParent, true);
			if (tex != null) {
				// The cubemap and texture are applied only when a texture was found; alpha mode
				// follows the part's Alpha flag.
				QmaAvatarUtil.ReplaceCubemap (obj, info.Value.nameTexture);
				QmaAvatarUtil.ReplaceTexture (obj, tex, null, info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
			} else {
				;
			}
		} else {
			;
		}

		//伸びるやつのAB
		if (obj != null) {
			int nameFindLFlag = info.Value.nameObject.IndexOf("_R_");
			// Names containing _R_ get an effect prefab named after the object, attached as a
			// child with its local transform kept.
			if (nameFindLFlag >= 0) {
				var strEffPath = "Effect/Prefab/wp/" + info.Value.nameObject + "_ef.prefab";
				var objEfBase = AbUtil.CreateResourceDefault<GameObject>(strEffPath);
				if(objEfBase != null)
				{
					GameObject objEfInstance =  GameObject.Instantiate(objEfBase) as GameObject;
					objEfInstance.transform.SetParent( obj.transform, false );
				}
			}
		}

		return obj;
	}

	public IEnumerator LoadAccHandAsync(uint id, Transform transParent, QmaAvatarUnit.HANDTYPE lrDir, uint idChara)
	{
		GameObject obj = null;

		string prefix = CharaData.Get((CharaId)idChara).Prefix;
		string code = CharaData.Get((CharaId)idChara).GenderIdName;

		List<QmaAvatar.AvatarPartsInfo> info_list = QmaAvatar.GetAvatarPartsInfoListHand().FindFromItemId(id);
		QmaAvatar.AvatarPartsInfo? info = QmaTableTypes.AvatarPartsInfoList.SelectPartsInfo(info_list, idChara);
		if (!info.HasValue) {
			yield break;
		}
		if (lrDir == QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT) {
			if ((info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandL) != QmaAvatar.EquipPartsFlag.HandL) {
				;
			}
		} else {
			if ((info.Value.equipPart & QmaAvatar.EquipPartsFlag.HandR) != QmaAvatar.EquipPartsFlag.HandR) {
				;
			}
		}

		AbAsyncLoadRequest res = global::QmaAvatarUtil.CreatePartsResourceAsync<GameObject>(assetSearchList, info.Value.nameObject, "prefab", prefix, code, delegate(AssetBundleManager.SearchPath paramItem) {
			if (lrDir == QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT) {
				return new string[]{ paramItem.path + "model/acc_handL/" };
			} else {
				return new string[]{ paramItem.path + "model/acc_handR/" };
			}
		});
		// Without a prefab request, the hand is left as it was and nothing else is loaded.
		if (res == null) {
			yield break;
		}

		AbAsyncLoadRequest tex = global::QmaAvatarUtil.CreatePartsResourceAsync<Texture>(assetSearchList, info.Value.nameTexture, "png", "zzz", string.Empty, delegate(AssetBundleManager.SearchPath paramItem) {
			return new string[]{ paramItem.path + "texture/acc_handL/", paramItem.path + "texture/acc_handR/" };
		});

		// The effect request starts before any waiting, so all three loads overlap; the waits then
		// run one after another.
		AbAsyncLoadRequest eff = null;
		int nameFindLFlag = info.Value.nameObject.IndexOf("_R_");
		if (nameFindLFlag >= 0) {
			var strEffPath = "Effect/Prefab/wp/" + info.Value.nameObject + "_ef.prefab";
			eff = AbUtil.CreateResourceDefaultAsync<GameObject>(strEffPath);
		}

		yield return new WaitWhile(delegate() {
			return (res.isDone == false);
		});
		if (tex != null) {
			yield return new WaitWhile(delegate() {
				return tex.isDone == false;
			});
		}
		if (eff != null) {
			yield return new WaitWhile ( delegate () {
				return eff.isDone == false;
					} );
				}

		obj = InstantiateAvatarParts(res.GetAsset<GameObject>(), transParent, true);
		if (tex != null) {
			QmaAvatarUtil.ReplaceCubemap (obj, info.Value.nameTexture);
			QmaAvatarUtil.ReplaceTexture (obj, tex.GetAsset<Texture>(), null, info.Value.HaveSpecialFlag(QmaAvatar.SpecialFlag.Alpha));
		}

		//伸びるやつのインスタンス化
		if (eff != null) {
			GameObject efInstance = GameObject.Instantiate( eff.GetAsset<GameObject>() );
			efInstance.transform.SetParent( obj.transform, false );
		}

		// Unlike the synchronous path, the async result is kept inactive and written straight into
		// the hand field.
		obj.SetActive(false);
		if (lrDir == QmaAvatarUnit.HANDTYPE.HANDTYPE_LEFT) {
			objHandL = obj;
		} else {
			objHandR = obj;
		}
	}

	private static GameObject InstantiateAvatarParts(GameObject res, Transform parent, bool bCloneMaterial)
	{
		GameObject obj = UnityEngine.GameObject.Instantiate( res ) as GameObject;
		obj.transform.SetParent( parent, false );
		Animator animator = obj.GetComponent<Animator>();
		if (animator == null) {
			// Without an Animator, a direct child named daiza is destroyed; Destroy takes effect
			// at the end of the frame, so the child still exists when this method returns.
			Transform trNodeDaiza = obj.transform.Find("daiza");
			if (trNodeDaiza != null) {
				Destroy(trNodeDaiza.gameObject);
			}
		} else {
		}
		if (bCloneMaterial == true) {
			QmaAvatarUtil.CloneMaterials(obj);
		}
		return obj;
	}
}
