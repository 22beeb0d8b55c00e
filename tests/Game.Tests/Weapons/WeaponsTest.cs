using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests.Weapons
{
	/// <summary>Signed in with the tables loaded; weapons seeded in the server's state.</summary>
	public abstract class WeaponsTest : Fragments.FragmentsTest
	{
		/// <summary>A weapon the player owns, in the server's state; Refresh lets the game read it back.</summary>
		protected Dictionary<string, object> Weapon(long weaponId, long level = 0, bool locked = false, int skills = 0, long maxSkill = 0)
		{
			var w = new Dictionary<string, object> { ["serial_id"] = Server.State.NewId(), ["weapon_id"] = weaponId, ["weapon_base_id"] = weaponId, ["level"] = level, ["atk"] = 120L,
				["lock"] = locked ? 1L : 0L, ["max_skill"] = maxSkill, ["skill"] = Enumerable.Range(0, skills).Select(i => (object)new Dictionary<string, object> { ["skill_id"] = 1L }).ToList(),
				["get_date"] = "2026-01-01 00:00:00" };
			Player.Weapons.Add(w);
			return w;
		}

		/// <summary>A child of that name holding the component (a plain RectTransform when none is asked).</summary>
		protected static GameObject Child(Component parent, string name, params System.Type[] with)
		{
			var o = new GameObject(name, with.Prepend(typeof(RectTransform)).ToArray());
			o.transform.SetParent(parent.transform, false);
			return o;
		}

		/// <summary>What the status table prefab holds: the first tab, the card, param, skill and level row templates with their named parts.</summary>
		protected static void StatusTableLayout(StatusTable table)
		{
			var text = typeof(TMPro.TextMeshProUGUI);
			var tab = Child(Get<GameObject>(table, "m_tagGroupObj").transform, "tab", typeof(Button));
			Child(tab.transform, "Text_name", text);
			Child(tab.transform, "on");
			var card = Get<GameObject>(table, "m_CdNodeObj").transform;
			Child(Child(card, "Status_param").transform, "Text_name", text);
			Child(card, "Status_skill");
			Child(card, "Status_element");
			var param = Get<GameObject>(table, "m_StParamObj").transform;
			foreach (var n in new[] { "Text_name", "Text_now", "Text_after" }) Child(param, n, text);
			Child(param, "icon", typeof(Image));
			Child(param, "Text_colon");
			var skill = Get<GameObject>(table, "m_StSkillObj").transform;
			foreach (var n in new[] { "Text_name", "Text_after" }) Child(skill, n, text);
		}

		/// <summary>The sell screen as its scene holds it (sort menu, list and slot areas shown), its list built.</summary>
		protected WeaponSell2 OpenSell()
		{
			Refresh();
			SceneContent("WeaponSell2", root =>
			{
				var sell = root.GetComponent<WeaponSell2>();
				SortMenu(sell).gameObject.SetActive(true);
				foreach (var n in new[] { "m_rectTransformThumbList", "m_transformWeaponRoot" }) Get<Transform>(sell, n).gameObject.SetActive(true);
			});
			var s = Open<WeaponSell2>("WeaponSell2");
			Until(() => Get<ThumbnailListBase>(s, "m_thumbList") != null);
			return s;
		}

		protected static List<WeaponThumbnail> Listed(WeaponSell2 sell) => Get<List<ThumbnailBase>>(Get<ThumbnailListBase>(sell, "m_thumbList"), "m_thumbnailList").Cast<WeaponThumbnail>().ToList();
		protected static WeaponThumbnail Listed(WeaponSell2 sell, Dictionary<string, object> w) => Listed(sell).Single(t => t.serialId == Serial(w));

		protected void Refresh() => Send(f => GameRequest.User.GetUserData(f, null, null));

		protected static ulong Serial(Dictionary<string, object> w) => (ulong)(long)w["serial_id"];
	}
}
