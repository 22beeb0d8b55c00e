using System.Collections.Generic;
using System.Linq;
using Game.Tests.Fragments;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Characters
{
	/// <summary>Signed in with the boot bundles and tables loaded, the footer in common; the first four characters in the deck, two fragment slots open.</summary>
	public abstract class CharactersTest : FragmentsTest
	{
		protected CharactersTest()
		{
			foreach (var c in Player.Characters) c["fragments_slot"] = 2L;
			Refresh();
			SceneContent("CharaEquip", root => EquipLayout(root.GetComponent<CharaEquip>()));
			SceneContent("PartyCreate", root => PartyLayout(root.GetComponent<PartyCreate>()));
			SceneContent("CharaList", root => Get<RectTransform>(root.GetComponent<CharaList>(), "m_listRoot").gameObject.SetActive(true));
		}

		/// <summary>A fragment the player owns, in the server's state.</summary>
		protected Dictionary<string, object> Fragment(long id = 10101, long atk = 40, long def = 30)
		{
			var f = new Dictionary<string, object> { ["serial_id"] = Server.State.NewId(), ["fragments_id"] = id, ["level"] = 1L, ["rank"] = 0L, ["exp"] = 0L, ["atk"] = atk, ["def"] = def, ["get_date"] = "2026-01-01 00:00:00" };
			Player.Fragments.Add(f);
			return f;
		}

		/// <summary>A character the player owns outside the deck, in the server's state.</summary>
		protected void Own(QmaEnums.CharaId id) => Player.Characters.Add(new Dictionary<string, object> { ["chara_id"] = (long)id, ["level"] = 1L, ["hp"] = 300L, ["atk"] = 100L, ["def"] = 80L, ["tec"] = 60L,
			["mnd"] = 50L, ["deck_pos"] = 0L, ["fragments_slot"] = 2L, ["fragments"] = new List<object>(), ["weapon"] = new Dictionary<string, object>(), ["avatar"] = new List<object>(), ["skill"] = new List<object>() });

		protected void Refresh() => Send(f => GameRequest.User.GetUserData(f, null, null));

		protected static void Tap(Thumbnail.ThumbnailBase t) => Click(Get<LongTapButton>(t, "m_button"));

		/// <summary>A child of that name holding the component.</summary>
		protected static T Child<T>(Component parent, string name) where T : Component
		{
			var o = new GameObject(name, typeof(RectTransform));
			o.transform.SetParent(parent.transform, false);
			return o.GetComponent<T>() ?? o.AddComponent<T>();
		}

		/// <summary>What the equip scene holds: the deck icons, the tab buttons' label, backgrounds and cursor, the buttons' labels, the after-status rows, the recommend window in its animated root.</summary>
		internal static void EquipLayout(CharaEquip equip)
		{
			foreach (var f in new[] { "content", "cardRoot" }) Get<RectTransform>(equip, f).gameObject.SetActive(true);
			var deck = Get<GameObject>(equip, "deckRoot");
			Set(equip, "charaIconList", Enumerable.Range(1, 4).Select(i => Child<Image>(deck.transform, "chara" + i)).ToList());
			for (int i = 1; i <= 5; i++)
			{
				var tab = Get<Button>(equip, "tabButton" + i);
				Child<TextMeshProUGUI>(tab, "TextMeshPro Text");
				foreach (var n in new[] { "Image", "Image_kisekae", "Cursol" }) Child<RectTransform>(tab, n);
			}
			foreach (var b in new[] { "modeChangeButton", "equipButton" }) Child<TextMeshProUGUI>(Get<Button>(equip, b), "TextMeshPro Text");
			AfterStatusLayout(Get<AfterStatus>(equip, "afterStatus"));
			StatusTableLayout(Get<StatusTable>(equip, "statusTable"));
			var window = Get<RecommendWindow>(equip, "recommendWindow");
			window.transform.SetParent(Get<GameObject>(equip, "recommendWindowRoot").transform, false);
			window.transform.parent.gameObject.AddComponent<Animator>();
			foreach (var f in new[] { "beforeRoot", "afterRoot" }) Get<GameObject>(window, f).SetActive(true);
			AfterStatusLayout(Get<AfterStatus>(window, "afterStatus"));
			window.gameObject.SetActive(true);
		}

		/// <summary>What the party scene holds: the list roots shown, the feature buttons' cursors, the after-status rows.</summary>
		static void PartyLayout(PartyCreate party)
		{
			foreach (var f in new[] { "deckRoot", "partyRoot" }) Get<RectTransform>(party, f).gameObject.SetActive(true);
			foreach (var b in new[] { "atkButton", "defButton", "hpButton", "tecButton", "mndButton" }) Child<RectTransform>(Get<Button>(party, b), "Cursol");
			AfterStatusLayout(Get<AfterStatus>(party, "afterStatus"));
			StatusTableLayout(Get<StatusTable>(party, "statusTable"));
		}

		/// <summary>What the status table prefab holds: its first tab, the card, param and skill row templates with their parts; shown.</summary>
		internal static void StatusTableLayout(StatusTable table)
		{
			var tab = Child<Button>(Get<GameObject>(table, "m_tagGroupObj").transform, "tab");
			Child<TextMeshProUGUI>(tab, "Text_name");
			Child<RectTransform>(tab, "on");
			var card = Get<GameObject>(table, "m_CdNodeObj").transform;
			Child<TextMeshProUGUI>(Child<RectTransform>(card, "Status_param"), "Text_name");
			foreach (var n in new[] { "Status_skill", "Status_element" }) Child<RectTransform>(card, n);
			var param = Get<GameObject>(table, "m_StParamObj").transform;
			foreach (var n in new[] { "Text_name", "Text_now", "Text_after" }) Child<TextMeshProUGUI>(param, n);
			Child<Image>(param, "icon");
			Child<RectTransform>(param, "Text_colon");
			foreach (var n in new[] { "Text_name", "Text_after" }) Child<TextMeshProUGUI>(Get<GameObject>(table, "m_StSkillObj").transform, n);
			table.gameObject.SetActive(true);
		}

		/// <summary>What the after-status prefab holds: its grid, its row templates' texts, icon, arrow and colon; shown as in its scene.</summary>
		static void AfterStatusLayout(AfterStatus status)
		{
			foreach (var row in new[] { "m_paramObj", "m_skillObj", "m_changeObj" }.Select(f => Get<GameObject>(status, f).transform))
			{
				foreach (var n in new[] { "Text_name", "Text_now", "Text_after" }) Child<TextMeshProUGUI>(row, n);
				Child<Image>(row, "icon");
				foreach (var n in new[] { "arrow", "colon" }) Child<RectTransform>(row, n);
			}
			status.gameObject.AddComponent<GridLayoutGroup>();
			status.gameObject.SetActive(true);
		}
	}
}
