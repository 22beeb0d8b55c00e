using System.Collections.Generic;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests.Fragments
{
	/// <summary>The fragment thumbnails' elements; lists that code adds hold no prefab references, as in Unity; fragments owned through the server.</summary>
	public abstract class FragsellTest : FragmentsTest
	{
		protected FragsellTest()
		{
			StopOnException = true;
			EngineLoop.Added = c => { if (c is ThumbnailListBase) foreach (var f in new[] { "m_assetSortMenu", "m_assetSortFilterButton", "m_assetCycleButton" }) Set(c, f, null); };
			ThumbnailContent("GetObjCacheFragments");
			Number((GameObject)typeof(Factory).GetMethod("GetObjCacheFragments", Any).Invoke(null, null));
			EngineLoop.Prefabs["FragmentsThumbnail_L.prefab"] = go =>
			{
				foreach (var t in new[] { typeof(ElementSelect), typeof(ElementLock), typeof(ElementNew), typeof(ElementDisable) }) new GameObject(t.Name, t).transform.SetParent(go.transform, false);
				Number(go);
				go.AddComponent<FragmentsThumbnail>();
			};
		}

		/// <summary>The select element's order number text.</summary>
		static void Number(GameObject prefab)
		{
			var select = prefab.GetComponentInChildren<ElementSelect>(true);
			var number = new GameObject("Text Number", typeof(TextMeshProUGUI));
			number.transform.SetParent(select.transform, false);
			Set(select, "m_textNumber", new[] { number.GetComponent<TextMeshProUGUI>() });
		}

		/// <summary>What the detail scene file holds: the reward panel on the panel template, the lock toggle in the lock row.</summary>
		protected void DetailScene() => SceneContent("FragmentsDetials", root =>
		{
			var detail = root.GetComponent<FragmentsDetails>();
			detail.m_rewardTextObj.AddComponent<FragmentsDetailsRewardPanel>();
			var toggle = Get<UnityEngine.UI.Toggle>(detail, "m_lockToggle");
			toggle.transform.SetParent(Get<GameObject>(detail, "m_lockObj").transform, false);
			toggle.gameObject.SetActive(true);
		});

		/// <summary>A tap on a toggle.</summary>
		protected static void Touch(UnityEngine.UI.Toggle t) => t.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });

		protected void Refresh() => Send(f => GameRequest.User.GetUserData(f, null, null));
	}
}
