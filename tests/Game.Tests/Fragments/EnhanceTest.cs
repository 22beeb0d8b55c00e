using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Fragments
{
	/// <summary>The enhance and limit break screens; fragments and items owned through the server.</summary>
	public abstract class EnhanceTest : FragmentsTest
	{
		/// <summary>Opens the screen (with the arguments a caller passes) and what its scene file holds: panels shown, the limit break's item row template; once its list is there.</summary>
		protected T OpenScreen<T>(System.Collections.Hashtable args = null) where T : MyPageSceneBase
		{
			SceneContent(typeof(T).Name, root =>
			{
				var screen = root.GetComponent<T>();
				foreach (var f in new[] { "m_baseListRect", "m_combineUI", "m_combineButton", "m_afterStatusRoot", "m_gaugeRoot" }) Get<Component>(screen, f).gameObject.SetActive(true);
				if (screen is FragmentsComposition) Get<Component>(screen, "m_itemList").gameObject.SetActive(true);
				else Get<GameObject>(screen, "m_itemTypeObj").AddComponent<FragmentsLimitBreakItemInfo>();
			});
			var scene = Open<T>(typeof(T).Name, args);
			Until(() => Thumbs(scene).Length > 0);
			Frames(10);
			return scene;
		}

		protected static ThumbnailBase[] Thumbs(Component scene) => Get<RectTransform>(scene, "m_baseListRect").GetComponentsInChildren<ThumbnailBase>(true);
		protected static ThumbnailBase Thumb(Component scene, ulong serial) => Thumbs(scene).Single(t => t.serialId == serial && t.kind == ThumbnailBase.Kind.Fragments);
		protected static ThumbnailBase ItemThumb(Component scene, uint item) => Thumbs(scene).Single(t => t.itemId == item && t.kind == ThumbnailBase.Kind.Item);
		protected static bool Interactable(ThumbnailBase t) => Get<LongTapButton>(t, "m_button").interactable;

		/// <summary>A tap on the thumbnail, then the list rebuilt for the next step.</summary>
		protected static void Tap(ThumbnailBase t)
		{
			Click(Get<LongTapButton>(t, "m_button"));
			Frames(10);
		}

		protected static ExecutionButton Decide(Component scene) => Get<ExecutionButton>(scene, "m_combineButton");

		/// <summary>The decide button pressed; the confirmation dialog once its buttons are in.</summary>
		protected static Dialog Confirm(Component scene)
		{
			Click(Decide(scene).Button);
			Frames(3);
			return TopDialog();
		}
		protected static Button DialogButton(string label) => TopDialog().GetComponentsInChildren<Button>().First(b => b.GetComponentsInChildren<TMP_Text>().Any(t => t.text == label));

		protected void Item(long id, long num) => Player.Items.Add(new Dictionary<string, object> { ["item_id"] = id, ["num"] = num });

		protected void Refresh()
		{
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}
	}
}
