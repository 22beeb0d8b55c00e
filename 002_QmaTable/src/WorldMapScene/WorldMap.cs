/*
 * Links this world's dungeon records from master data to icons placed in the scene, matching them
 * by icon name. Initialize must run first. It shows the matched icons, gives them an id and name,
 * routes each icon's selection into one shared event, and records them in m_dictDungeons. Every
 * later call reads that dictionary and silently ignores ids missing from it. SetNewestDungeon
 * keeps a single marker on the newest dungeon.
 */
using System.Collections.Generic;

using UnityEngine;

namespace WorldMapScene
{
	public class WorldMap : MonoBehaviour
	{
		[ObjNullChecker.NotNull]
		[Header("GameObjects")]
		[SerializeField]
		DungeonIconNormal[] m_normalDungeonIcons;

		[ObjNullChecker.NotNull]
		[Header("Assets")]
		[SerializeField]
		GameObject m_prefabNextBig;

		/// <summary>
		/// Holds the current marker, which each SetNewestDungeon call replaces.
		/// </summary>
		GameObject m_objNextBig;

		EventDungeonSelect m_eventDungeonSelected = new EventDungeonSelect();

		Dictionary<uint, DungeonIconBase> m_dictDungeons = new Dictionary<uint, DungeonIconBase>();

		void Start()
		{
		}

		public void Initialize(uint worldId)
		{
			m_dictDungeons.Clear();
			var worldDungeons = Master.WorldDungeonAccessor.FindWorldDungeons(worldId);

			// Every icon is hidden first, so icons with no matching record stay hidden.
			for (int index = 0; index < m_normalDungeonIcons.Length; index++)
			{
				m_normalDungeonIcons[index].gameObject.SetActive(false);
				var find = worldDungeons.FindIndex((_detail) =>
				{
					return _detail.icon == m_normalDungeonIcons[index].dungeonIconName;
				});
				if (0 <= find)
				{
					m_normalDungeonIcons[index].gameObject.SetActive(true);
					m_normalDungeonIcons[index].dungeonId = worldDungeons[find].dungeon_id;
					m_normalDungeonIcons[index].dungeonName = worldDungeons[find].name;
					m_normalDungeonIcons[index].AddOnSelectedEvent((uint _dungeonId) =>
					{
						m_eventDungeonSelected.Invoke(_dungeonId);
					});

					// Add throws if two matched icons carry the same dungeon id.
					m_dictDungeons.Add(worldDungeons[find].dungeon_id, m_normalDungeonIcons[index]);
				}
			}
		}

		public void SetDungeonEnables(uint[] dungeonIds)
		{
			// Disabling all first leaves only the listed ids visible; listed ids with no icon are
			// skipped.
			SetDungeonEnableAll(false);
			for (int index = 0; index < dungeonIds.Length; index++)
			{
				SetDungeonEnable(dungeonIds[index], true);
			}
		}

		void SetDungeonEnable(uint _dungeonId, bool _enable)
		{
			if (!m_dictDungeons.ContainsKey(_dungeonId)) return;
			m_dictDungeons[_dungeonId].gameObject.SetActive(_enable);
		}

		void SetDungeonEnableAll(bool _enable)
		{
			foreach (var pair in m_dictDungeons)
			{
				pair.Value.gameObject.SetActive(_enable);
			}
		}

		public void SetNewestDungeon(uint dungeonId)
		{
			if (!m_dictDungeons.ContainsKey(dungeonId)) return;

			if (m_objNextBig != null)
			{
				GameObject.Destroy(m_objNextBig);
				m_objNextBig = null;
			}

			var dungeon = m_dictDungeons[dungeonId];
			m_objNextBig = new GameObject("NextBig");

			m_objNextBig.transform.SetParent(transform, false);
			// The world position is set after parenting, so the holder lands on the icon whatever
			// the parent's transform is.
			m_objNextBig.transform.position = dungeon.transform.position;

			GameObject obj = Instantiate(m_prefabNextBig, m_objNextBig.transform, false);
			// The prefab sits 120 units above the icon inside the holder.
			obj.transform.localPosition = new Vector3(0.0f, 120.0f, 0.0f);
		}

		public void UpdateDungeonBadges()
		{
			foreach (var icon in m_dictDungeons.Values)
			{
				icon.UpdateBadge();
			}
		}

		public DungeonIconBase GetDungeonByDungeonId(uint dungeonId)
		{
			if (!m_dictDungeons.ContainsKey(dungeonId)) return null;
			return m_dictDungeons[dungeonId];
		}

		public void AddOnDungeonSelectEvent(UnityEngine.Events.UnityAction<uint> action)
		{
			m_eventDungeonSelected.AddListener(action);
		}

		public void SelectedDungeon(uint selectedDungeonId)
		{
			if (!m_dictDungeons.ContainsKey(selectedDungeonId)) return;
			m_dictDungeons[selectedDungeonId].Push();
		}

		public void SetSelectSeEnable(bool bEnable)
		{
			foreach (var keyValue in m_dictDungeons)
			{
				keyValue.Value.SeOn = bEnable;
			}
		}
	}
}
