using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests.Fragments
{
	/// <summary>Fragments owned through the server.</summary>
	public abstract class FragsellTest : FragmentsTest
	{
		protected FragsellTest()
		{
			StopOnException = true;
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
