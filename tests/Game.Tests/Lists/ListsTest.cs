using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Lists
{
	/// <summary>Signed in with the tables loaded; every list that is added holds its sort menu prefab's layout; the thumbnail prefabs hold their elements; the list test scene open.</summary>
	public abstract class ListsTest : Fragments.FragmentsTest
	{
		protected ListsTest()
		{
			EngineLoop.Added = c => { if (c is ThumbnailListBase list) ListLayout(list); };
			foreach (var cache in new[] { "GetObjCacheFragments", "GetObjCacheWeapon" }) ThumbnailLayout(cache);
		}

		/// <summary>What a thumbnail prefab holds: its elements, the select marker's number text, the weapon background's sprites.</summary>
		static void ThumbnailLayout(string cache)
		{
			ThumbnailContent(cache);
			var prefab = (GameObject)typeof(Factory).GetMethod(cache, Any).Invoke(null, null);
			prefab.GetComponentInChildren<LongTapButton>(true).gameObject.SetActive(true);
			var select = prefab.GetComponentInChildren<ElementSelect>(true);
			if (Get<TextMeshProUGUI[]>(select, "m_textNumber")?.Length > 0) return;
			var number = new GameObject("Text Number", typeof(TextMeshProUGUI));
			number.transform.SetParent(select.transform, false);
			Set(select, "m_textNumber", new[] { number.GetComponent<TextMeshProUGUI>() });
			if (cache != "GetObjCacheWeapon") return;
			var bg = new GameObject("bg", typeof(ElementWeaponBackGround)).GetComponent<ElementWeaponBackGround>();
			bg.transform.SetParent(prefab.transform, false);
			Set(bg, "m_assetSprites", Enumerable.Range(0, 6).Select(i => Sprite.Create(null, default, default)).ToList());
		}

		/// <summary>What the list prefab holds: its sort/filter button and its sort menu.</summary>
		public static void ListLayout(ThumbnailListBase list)
		{
			Get<GameObject>(list, "m_assetSortFilterButton").AddComponent<Button>();
			Get<Transform>(list, "m_transformSrotFilterButton").gameObject.SetActive(true);
			SortMenuLayout(Get<ThumbnailListSortMenu>(list, "m_assetSortMenu"));
		}

		/// <summary>The list test scene, its list area shown.</summary>
		protected static ThumbnailListTest Scene()
		{
			Load("ThumbnailListTest");
			var scene = Find<ThumbnailListTest>();
			Get<RectTransform>(scene, "m_targetContent").gameObject.SetActive(true);
			return scene;
		}

		protected static ThumbnailListBase List(ThumbnailListTest scene) => Get<ThumbnailListBase>(scene, "m_thumbList");
		protected static List<T> Shown<T>(ThumbnailListBase list) where T : ThumbnailBase => list.content.GetComponentsInChildren<T>().ToList();

		/// <summary>The list's sort menu as the sort/filter button opens it, once its "in" animation is over.</summary>
		protected static ThumbnailListSortMenu OpenMenu(ThumbnailListBase list)
		{
			var menu = Get<ThumbnailListSortMenu>(list, "m_sortMenu");
			Click(Get<Button>(list, "m_buttonSortFilter"));
			Until(() => Get<bool>(menu, "m_flagSe"));
			return menu;
		}

		/// <summary>The toggles of one menu row (filters, sorts, order) in their order.</summary>
		protected static SortFilterToggle[] Toggles(ThumbnailListSortMenu menu, string row) => Get<Transform>(menu, row).GetComponentsInChildren<SortFilterToggle>();

		/// <summary>A finger's tap on the thumbnail's button: enter, down, up, click.</summary>
		protected static void Tap(ThumbnailBase thumb)
		{
			var b = Get<LongTapButton>(thumb, "m_button");
			var e = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
			b.OnPointerEnter(e); b.OnPointerDown(e); b.OnPointerUp(e); b.OnPointerClick(e);
		}

		protected static void Tap(Toggle t) => t.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });

		protected ulong Fragment(long fragmentsId, long level = 1, long rank = 0, string got = "2026-01-01 00:00:00")
		{
			var id = Server.State.NewId();
			Player.Fragments.Add(new Dictionary<string, object> { ["serial_id"] = id, ["fragments_id"] = fragmentsId, ["level"] = level, ["rank"] = rank, ["exp"] = 0L, ["get_date"] = got });
			return (ulong)id;
		}

		protected void Refresh() => Send(f => GameRequest.User.GetUserData(f, null, null));
	}
}
