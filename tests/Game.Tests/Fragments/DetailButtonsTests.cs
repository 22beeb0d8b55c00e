/*
 * Follows the fragment detail opened from a character's equip screen to the screens its buttons
 * lead to. The constructor prepares the scene content the flow needs: footer cursors, the My Page
 * layout, a reward panel on the detail, and active list objects on the composition and limit break
 * screens. Equipped sets up the fragments, and DetailFromEquip walks My Page to the detail.
 * Transited checks that My Page closed the equip stack and opened the chosen screen with the
 * fragment as its base.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Characters;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	/// <summary>My Page with its scene content, the fragment detail opened from the equip screen, the screens its buttons lead to.</summary>
	public class DetailButtonsTests : CharactersTest
	{
		public DetailButtonsTests()
		{
			// Gives each footer button a Cursol RectTransform child.
			foreach (var b in new[] { "home", "party", "labo", "market", "gacha", "mission" }) Child<RectTransform>(Get<Component>(SingletonBehaviour<FooterMenu>.Instance, b), "Cursol");
			MyPage.MyPageHubTests.MyPageLayout(Fill);
			SceneContent("FragmentsDetials", root =>
			{
				root.GetComponent<FragmentsDetails>().m_rewardTextObj.AddComponent<FragmentsDetailsRewardPanel>();
			});
			foreach (var t in new[] { "FragmentsComposition", "FragmentsLimitBreak" })
				SceneContent(t, root =>
				{
					var screen = root.GetComponent<MyPageSceneBase>();
					// Serialized placeholders start inactive, so the objects these screens use are
					// switched on. Composition also needs its item list, and limit break needs an
					// item info component.
					foreach (var f in new[] { "m_baseListRect", "m_combineUI", "m_combineButton", "m_afterStatusRoot", "m_gaugeRoot" }) Get<Component>(screen, f).gameObject.SetActive(true);
					if (screen is FragmentsComposition) Get<Component>(screen, "m_itemList").gameObject.SetActive(true);
					else Get<GameObject>(screen, "m_itemTypeObj").AddComponent<FragmentsLimitBreakItemInfo>();
				});
		}

		static string State(global::MyPage page) => Get<FSM.StateMachine>(page, "m_fsm").GetState().name;

		/// <summary>My Page's first visit with its start-up events closed, then its fragments button, the character, the long tap on the equipped fragment, until its zoom art is shown.</summary>
		FragmentsDetails DetailFromEquip(ulong serial)
		{
			// Resets the stored time of the last successful My Page call to the default DateTime
			// before loading My Page.
			Set(typeof(global::MyPage), "m_myPageApiLastCallSuccsessDateTime", new System.DateTime());
			SceneManager.LoadSceneAsync("MyPage", LoadSceneMode.Additive);
			var page = Find<global::MyPage>();
			// The start-up popups are closed in the order they appear: beginner missions, the
			// dialog, two pages of login bonus, transit settings and the last webview window.
			// After that, My Page reaches Main.
			Click(Find<WebviewWindow>(w => Get<TextMeshProUGUI>(w, "title").text == "Beginner missions").Close);
			Click(Get<Button>(Find<DialogMetis>(), "close"));
			var lb = Find<LoginBonusListType>();
			Until(() => Get<List<GameObject>>(lb, "m_bonusItemList").Count > 0);
			Frames(2);
			Click(Get<Button>(lb, "m_nextButton"));
			Click(Get<Button>(lb, "m_nextButton"));
			Find<TransitSettingWindow>().CloseAction();
			Click(Find<WebviewWindow>(w => Get<TextMeshProUGUI>(w, "title").text == "オススメ情報").Close);
			Until(() => State(page) == "Main");
			Frames(5);

			Click(Get<Button>(page, "m_buttonCharaEquip"));
			var list = Find<CharaList>();
			Until(() => Get<RectTransform>(list, "m_listRoot").GetComponentsInChildren<CharacterThumbnail>().Length > 0);
			Tap(Get<RectTransform>(list, "m_listRoot").GetComponentsInChildren<CharacterThumbnail>().Single(t => t.charaId == QmaEnums.CharaId.Serious));
			var equip = Find<CharaEquip>();
			FragmentsThumbnail thumb = null;
			// Waits for the equipped fragment's thumbnail, matched by serial, in the equip
			// screen's card list.
			Until(() => (thumb = Get<RectTransform>(equip, "cardRoot").GetComponentsInChildren<FragmentsThumbnail>().FirstOrDefault(t => t.serialId == serial)) != null);
			Frames(5);
			Get<LongTapButton>(thumb, "m_button").onLongTap.Invoke();
			var detail = Find<FragmentsDetails>();
			// The detail is ready once its composition button is interactable and its zoom art is
			// set.
			Until(() => Get<Button>(detail, "m_compositionButton").interactable && Get<GameObject>(detail, "m_detailsZoomPrefab") != null);
			return detail;
		}

		/// <summary>A fragment equipped on Serious and another one free; the detail of the equipped one, opened from My Page.</summary>
		FragmentsDetails Equipped(out ulong serial, out ulong other)
		{
			var frag = Fragment(10101);
			// A second fragment of the same master entry stays unequipped, giving the base screens
			// a candidate other than the base.
			other = (ulong)(long)Fragment(10101)["serial_id"];
			frag["equip_chara_id"] = 1L;
			// The character at index 1 gets the first fragment in slot 1, matching its
			// equip_chara_id of 1.
			Player.Characters[1]["fragments"] = new List<object> { new Dictionary<string, object> { ["slot"] = 1L, ["serial_id"] = frag["serial_id"] } };
			Refresh();
			return DetailFromEquip(serial = (ulong)(long)frag["serial_id"]);
		}

		/// <summary>My Page has closed the equip screen's stack (detail, equip, list) and opened the screen with the fragment as base, at its materials.</summary>
		static T Transited<T>(ulong serial) where T : MyPageSceneBase
		{
			var scene = Find<T>();
			Until(() => Get<RectTransform>(scene, "m_baseListRect").GetComponentsInChildren<ThumbnailBase>(true).Length > 0);
			Assert.Equal(serial, Get<QmaFragmentsData>(scene, "m_baseFragmentsData").SerialId);
			Assert.Equal(scene.parentScene, Find<global::MyPage>());
			Assert.Equal("SubScene", State(Find<global::MyPage>()));
			// From the list onwards the three scenes load in order, then unload in reverse before
			// the target screen loads.
			Assert.Equal(new[] { "load CharaList", "load CharaEquip", "load FragmentsDetials", "unload FragmentsDetials", "unload CharaEquip", "unload CharaList", "load " + typeof(T).Name }, UnityPlayer.Host.Scenes.SkipWhile(x => x != "load CharaList"));
			Assert.Empty(Errors);
			return scene;
		}

		[Fact]
		public void Composition_OnTheDetailFromTheEquipScreen_GoesThroughMyPageToEnhanceWithThatBase()
		{
			var detail = Equipped(out var serial, out var other);
			Click(Get<Button>(detail, "m_compositionButton"));
			var scene = Transited<FragmentsComposition>(serial);
			// The base itself is left out, so the other fragment is the only one listed.
			Assert.Equal(new[] { other }, Get<RectTransform>(scene, "m_baseListRect").GetComponentsInChildren<FragmentsThumbnail>(true).Select(t => t.serialId));
		}

		[Fact]
		public void Back_OnTheDetailFromTheEquipScreen_ShowsItsZoomArt_AndReturnsToTheEquipScreen()
		{
			var detail = Equipped(out _, out _);
			// The zoom art is an instantiated copy named for master 10101.
			Assert.Equal("c10101_ev(Clone)", Get<GameObject>(detail, "m_detailsZoomPrefab").name);
			Click(detail.m_backButton);
			Until(() => UnityPlayer.Host.Scenes.Contains("unload FragmentsDetials"));
			// Going back unloads only the detail; the equip screen stays loaded.
			Assert.True(SceneManager.GetSceneByName("CharaEquip").isLoaded);
			Assert.Empty(Errors);
		}

		[Fact]
		public void LimitBreak_OnTheDetailFromTheEquipScreen_GoesThroughMyPageToLimitBreakWithThatBase()
		{
			var detail = Equipped(out var serial, out var other);
			Click(Get<Button>(detail, "m_limitBreakButton"));
			var scene = Transited<FragmentsLimitBreak>(serial);
			Assert.Contains(other, Get<RectTransform>(scene, "m_baseListRect").GetComponentsInChildren<FragmentsThumbnail>(true).Select(t => t.serialId));
		}
	}
}
