/*
 * Lets a reward prefab be previewed from the inspector during play. Editing m_itemCategory or m_id
 * calls SetReward on m_rewardPrefab with the new values, so the prefab updates without any other
 * code.
 */
using UnityEngine;
using QmaEnums;

public class RewardTest : MonoBehaviour {

	#region Serialize Fields
	[ SerializeField ]
	[ ObjNullChecker.NotNull ]
	[ Header( "GameObjects" ) ]
	public RewardPrefab m_rewardPrefab;

	public uint m_serialId;
	#endregion

	#region Debug Fields
	[ Header( "Debug" ) ]	public ItemCategory m_itemCategory = ItemCategory.Avatar;

	public uint m_id = 100200;
	#endregion

    #region System callbacks
    void Start()
    {
    }

    void Update()
    {
    }
    #endregion

	/// <summary>
	/// Called on validate
	/// </summary>
	void OnValidate() {
		// Unity also runs OnValidate outside play mode, such as when the script loads or a value
		// changes in the editor, so the prefab is left alone then.
		if( Application.isPlaying == false ) {
			return;
		}
		m_rewardPrefab.SetReward( m_itemCategory, m_id );
	}

    void OnGUI()
    {
       
    }
}
