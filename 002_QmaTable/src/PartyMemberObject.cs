/*
 * Loads one party avatar. CoCreate clears the unit, waits for its async load with the character's
 * equipment, copies this object's layer to every child, and then sets the created flag that
 * IsCreated and Start wait on.
 */
using GameObjectExtensions;
using UnityEngine;

public class PartyMemberObject : MonoBehaviour
{
	#region guiUnityPins
	[SerializeField, Header("GameObjects"), ObjNullChecker.NotNull]
	private QmaAvatarGameUnit m_unit;
	#endregion

	#region privateメンバー変数
	bool
		m_bIsCreated;
	#endregion

	#region publicプロパティ
	public QmaAvatarGameUnit unit
	{
		get { return this.m_unit; }
	}
	#endregion

	#region 実装メソッド
	System.Collections.IEnumerator Start()
	{
		yield return new WaitWhile(() => !this.IsCreated());
	}

	public System.Collections.IEnumerator CoCreate(QmaCharacterInstanceData charaData)
	{
		// An Invalid character leaves the member uncreated, so IsCreated stays false.
		if (charaData.CharaId == QmaEnums.CharaId.Invalid)
		{
			m_bIsCreated = false;
			yield break;
		}

		m_unit.Clear();
		var async = m_unit.LoadWithGameSettingAsync(charaData.CharaId, charaData.EquipSet, false, CharaVoiceController.LoadType.Menu);
		yield return new WaitWhile(() => !(async.state == QmaAvatarUnit.AsyncState.Finish));

        this.gameObject.SetLayerRecursively(this.gameObject.layer);
		m_bIsCreated = true;
	}

	public bool IsCreated()
	{
		return m_bIsCreated;
	}
	#endregion
}
