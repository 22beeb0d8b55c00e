/*
 * Wraps a ScrollRect that holds a WorldMap found under the world root. It forwards dungeon state
 * calls to that map and re-raises the map's dungeon selections through one replaceable listener.
 * Initialize must run first, because every forwarding method uses the m_worldMap it sets.
 * FocusDungeon jumps the scroll to a dungeon icon, CoFocusDungeon scrolls there along a linear
 * curve, and the zoom coroutines animate the content scale over 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using ScrollRectExtensions;

namespace WorldMapScene
{
	public class WorldMapScroll : MonoBehaviour
	{
		[SerializeField]
		[HeaderAttribute("GameObjects")]
		[NotNull]
		private ScrollRect m_scrollRectWorld = null;
		public ScrollRect ScrollView
		{
			get { return m_scrollRectWorld; }
		}

		[SerializeField]
		[NotNull]
		private Transform m_transformWorldRoot = null;

		private WorldMap m_worldMap = null;

		/// <summary>
		/// UnityEvent&lt;uint&gt; is generic, so this concrete subclass is declared to create an
		/// instance.
		/// </summary>
		private class OnDungeonSelectEvent : UnityEvent<uint> { }
		private OnDungeonSelectEvent m_onSelectDungeon = new OnDungeonSelectEvent();


		void Start()
		{
		}


		public void Initialize(uint worldId)
		{
			m_worldMap = m_transformWorldRoot.GetComponentInChildren<WorldMap>();

			if(m_worldMap)
			{
				// The map's selections are routed through m_onSelectDungeon, so a later
				// SetOnDungeonSelectEvent changes the handler without registering again on the
				// map.
				m_worldMap.AddOnDungeonSelectEvent((uint _dungeonId) => m_onSelectDungeon.Invoke(_dungeonId));
			}
			else
			{
				Destroy(gameObject);
			}

			m_worldMap.Initialize(worldId);
		}
		public void UpdateDungeonBadge()
		{
			m_worldMap.UpdateDungeonBadges();
		}

		public void SetDungeonEnables(uint[] dungeonIdList)
		{
			m_worldMap.SetDungeonEnables(dungeonIdList);
		}

		public void SetNewestDungeon(uint _dungeonId)
		{
			m_worldMap.SetNewestDungeon(_dungeonId);
		}

		public void SetOnDungeonSelectEvent(UnityAction<uint> action)
		{
			// Clearing first keeps exactly one listener at a time.
			m_onSelectDungeon.RemoveAllListeners();
			m_onSelectDungeon.AddListener(action);
		}

		public void SelectDungeon(uint dungeonId)
		{
			m_worldMap.SelectedDungeon(dungeonId);
		}

		/// <summary>
		/// Raises the selection event directly, without going through the map.
		/// </summary>
		public void SelectDungeonImmidiate(uint dungeonId)
		{
			m_onSelectDungeon.Invoke(dungeonId);
		}

		public void SetScrollEnable(bool enable)
		{
			m_scrollRectWorld.enabled = enable;
		}
		public void SetSelectSeEnable(bool bEnable)
		{
			m_worldMap.SetSelectSeEnable(bEnable);
		}

		public void FocusDungeon(uint selectedDungeonId)
		{
			DungeonIconBase selectedDungeon = m_worldMap.GetDungeonByDungeonId(selectedDungeonId);
			if (null == selectedDungeon)
			{
				return;
			}
			Transform target = selectedDungeon.transform;
			// Only y is clamped to the 0..1 range, so the view never scrolls past the vertical
			// ends of the content. x is used as converted.
			Vector2 normalizedPos = m_scrollRectWorld.ConvertWorldToNomalizedPositionInContent(target.position);
			normalizedPos.y = Mathf.Clamp(normalizedPos.y, 0f, 1f);

			m_scrollRectWorld.normalizedPosition = normalizedPos;
		}

		public IEnumerator CoFocusDungeon(uint selectedDungeonId, float focusTime)
		{
			DungeonIconBase selectedDungeon = m_worldMap.GetDungeonByDungeonId(selectedDungeonId);
			if (null == selectedDungeon)
			{
				yield break;
			}
			// The curve runs from 0 to 1 over focusTime seconds, for example 0.2 seconds when
			// called from CoFocusAndSelectDungeon.
			AnimationCurve curve = AnimationCurve.Linear(0f, 0f, focusTime, 1f);
			Transform target = selectedDungeon.transform;
			Vector2 normalizedPos = m_scrollRectWorld.ConvertWorldToNomalizedPositionInContent(target.position);
			normalizedPos.y = Mathf.Clamp(normalizedPos.y, 0f, 1f);

			// The caller resumes only after the scroll coroutine has finished, which lets
			// CoFocusAndSelectDungeon raise its selection event after the scroll.
			yield return StartCoroutine(m_scrollRectWorld.CoStartScroll(target, curve, null));
		}

		private IEnumerator CoFocusAndSelectDungeon(uint selectedDungeonId)
		{
			yield return CoFocusDungeon(selectedDungeonId, 0.2f);
			m_onSelectDungeon.Invoke(selectedDungeonId);
		}

		private IEnumerator CoZoomIn()
		{
			yield return Utils.CoWaitTime(0.1f, delegate (float elapsedTime)
			{
				// The scale rises linearly from 1 at 0 s to 3 at 0.1 s, so at 0.05 s the content
				// is scaled 2x.
				m_scrollRectWorld.content.localScale = AnimationCurve.Linear(0f, 1f, 0.1f, 3f).Evaluate(elapsedTime) * Vector2.one;
			});
			yield return null;
		}

		private IEnumerator CoZoomOut()
		{
			yield return Utils.CoWaitTime(0.1f, delegate (float elapsedTime)
			{
				// The scale falls linearly from 1 to 0.5, which gives 0.75 halfway through.
				m_scrollRectWorld.content.localScale = AnimationCurve.Linear(0f, 1f, 0.1f, 0.5f).Evaluate(elapsedTime) * Vector2.one;
			});
			yield return null;
		}

		private IEnumerator CoZoomDefault()
		{
			yield return Utils.CoWaitTime(0.1f, delegate (float elapsedTime)
			{
				// Start and end values are both 1, so the scale stays at 1 for the whole 0.1
				// seconds.
				m_scrollRectWorld.content.localScale = AnimationCurve.Linear(0f, 1f, 0.1f, 1f).Evaluate(elapsedTime) * Vector2.one;
			});
			yield return null;
		}
	}
}
