using System.Collections.Generic;
using System.Linq;
using Thumbnail;
using UnityEngine;

namespace Game.Tests.Lists
{
	/// <summary>Signed in with the tables loaded; the list test scene, whose lists its code adds (so they have no sort menu).</summary>
	public abstract class ListsTest : Fragments.FragmentsTest
	{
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

		/// <summary>A finger's tap on the thumbnail's button: enter, down, up, click.</summary>
		protected static void Tap(ThumbnailBase thumb)
		{
			var b = Get<LongTapButton>(thumb, "m_button");
			var e = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
			b.OnPointerEnter(e); b.OnPointerDown(e); b.OnPointerUp(e); b.OnPointerClick(e);
		}

		protected ulong Fragment(long fragmentsId, long level = 1, long rank = 0, string got = "2026-01-01 00:00:00")
		{
			var id = Server.State.NewId();
			Player.Fragments.Add(new Dictionary<string, object> { ["serial_id"] = id, ["fragments_id"] = fragmentsId, ["level"] = level, ["rank"] = rank, ["exp"] = 0L, ["get_date"] = got });
			return (ulong)id;
		}

		protected void Refresh() => Send(f => GameRequest.User.GetUserData(f, null, null));
	}
}
