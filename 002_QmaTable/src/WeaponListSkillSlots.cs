/*
 * Builds a weapon's skill slot row by cloning two template slots, one for unique skills and one
 * for free skills, under the templates' shared parent. New unique slots are placed ahead of the
 * free slots in sibling order. Each clone is kept in a list for its kind, so it can be fetched by
 * index, counted, and destroyed by ClearAll. Start hides the templates, while each clone is
 * activated as it is made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

public class WeaponListSkillSlots : MonoBehaviour
{
	[SerializeField, NotNull] [Header("GameObjects")]
	private WeaponListSkillSlotFree m_objSkillSlotFree;	// フリースロットプレハブ
	[SerializeField, NotNull]
	private WeaponListSkillSlotUniq m_objSkillSlotUniq;	// ユニークスロットプレハブ

	// 現在持ってるスキルリスト
	private List<WeaponListSkillSlotFree>	m_listSkillFree = new List<WeaponListSkillSlotFree>();
	private List<WeaponListSkillSlotUniq>	m_listSkillUniq = new List<WeaponListSkillSlotUniq>();

	// Use this for initialization
	void Start ()
	{
		// The templates stay in the hierarchy as hidden sources for clones, so only the clones
		// appear in the row.
		m_objSkillSlotFree.gameObject.SetActive( false );
		m_objSkillSlotUniq.gameObject.SetActive( false );
	}

	// 全部掃除
	public void ClearAll()
	{
		// Unity's Destroy takes effect at the end of the frame, so these objects can still be
		// found this frame, while the lists are emptied right away.
		foreach( WeaponListSkillSlotFree item in m_listSkillFree )
		{
			Destroy( item.gameObject );
		}

		foreach( WeaponListSkillSlotUniq item in m_listSkillUniq )
		{
			Destroy( item.gameObject );
		}

		m_listSkillFree.Clear();
		m_listSkillUniq.Clear();
	}

	// フリーリストの設定

	// フリースロット追加
	public WeaponListSkillSlotFree	AddFreeSkill()
	{
		GameObject inst = Instantiate( m_objSkillSlotFree.gameObject );
		inst.SetActive( true );
		inst.transform.SetParent( m_objSkillSlotFree.transform.parent, false );
		// A free slot goes after every unique slot and every earlier free slot. Example: with 2
		// unique slots and 1 free slot already made, the new slot is placed at index 3.
		int siblingIndex = this.m_listSkillUniq.Count + this.m_listSkillFree.Count;
		inst.transform.SetSiblingIndex( siblingIndex );

		WeaponListSkillSlotFree script = inst.GetComponent<WeaponListSkillSlotFree>();
		m_listSkillFree.Add( script );

		return script;
	}

	// フリースロット取得
	public WeaponListSkillSlotFree	GetFreeSkill( int idx )
	{
		// An index past the end returns null. A negative index is not checked here and reaches the
		// list indexer, which throws.
		if( m_listSkillFree.Count <= idx )
		{
			return null;
		}

		return m_listSkillFree[ idx ];
	}

	// フリースロット数取得
	public uint	GetFreeSkillNum()
	{
		return ( uint )m_listSkillFree.Count;
	}

	// フリースロットのスロット数取得
	public int GetFreeSkillHoleNum()
	{
		// Gives the same count as GetFreeSkillNum, but as an int.
		return m_listSkillFree.Count;
	}

	// フリースロットの使用中スロット数取得
	public uint GetFreeSkillUsedHoleNum()
	{
		// A slot counts as used when its icon sprite is not null, so used plus empty always equals
		// the number of free slots.
		uint usedCount = 0;
		for ( int i = 0; i < m_listSkillFree.Count; i++ )
		{
			if ( null != m_listSkillFree[ i ].SkillIcon )
			{
				usedCount++;
			}
		}

		return usedCount;
	}

	// フリースロットの空きスロット数取得
	public uint GetFreeSkillEmptyHoleNum()
	{
		uint emptyCount = 0;
		for ( int i = 0; i < m_listSkillFree.Count; i++ )
		{
			if ( null == m_listSkillFree[ i ].SkillIcon )
			{
				emptyCount++;
			}
		}

		return emptyCount;
	}

	// ユニークリストの設定
	
	// ユニークスロット追加
	public WeaponListSkillSlotUniq	AddUniqSkill()
	{
		GameObject inst = Instantiate( m_objSkillSlotUniq.gameObject );
		inst.SetActive( true );
		inst.transform.SetParent( m_objSkillSlotUniq.transform.parent, false );
		// A unique slot is placed at the number of unique slots already made, which is ahead of
		// the free slots. Adding one after free slots exist moves each free slot back by one.
		int siblingIndex = this.m_listSkillUniq.Count;
		inst.transform.SetSiblingIndex( siblingIndex );

		WeaponListSkillSlotUniq script = inst.GetComponent<WeaponListSkillSlotUniq>();
		m_listSkillUniq.Add( script );
		
		return script;
	}
	
	// ユニークスロット取得
	public WeaponListSkillSlotUniq	GetUniqSkill( int idx )
	{
		if( m_listSkillUniq.Count <= idx )
		{
			return null;
		}
		
		return m_listSkillUniq[ idx ];
	}
	
	// ユニークスロット数取得
	public uint	GetUniqSkillNum()
	{
		return ( uint )m_listSkillUniq.Count;
	}
}
