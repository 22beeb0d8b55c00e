// Stand-in for Google Play Games' PlayGamesPlatform: keeps activation, sign-in state and achievement steps; callbacks wait until a test answers them.
using System;
using System.Collections.Generic;

namespace GooglePlayGames
{
	/// <summary>
	/// Counts achievement steps in memory and holds each callback until AnswerPending, unlike
	/// Google Play Games, which calls it when the service replies.
	/// </summary>
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;
		readonly List<Action<bool>> pending = new List<Action<bool>>();

		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }
		public static bool Activated { get; private set; }
		public bool SignedIn { get; set; }
		public Dictionary<string, int> AchievementSteps { get; } = new Dictionary<string, int>();

		public static PlayGamesPlatform Activate()
		{
			Activated = true;
			return Instance;
		}

		public void SignOut() { SignedIn = false; }

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			AchievementSteps.TryGetValue(achievementID, out int n);
			AchievementSteps[achievementID] = n + steps;
			if (callback != null) pending.Add(callback);
		}

		public void SetStepsAtLeast(string achievementID, int steps, Action<bool> callback)
		{
			AchievementSteps.TryGetValue(achievementID, out int n);
			AchievementSteps[achievementID] = Math.Max(n, steps);
			if (callback != null) pending.Add(callback);
		}

		public void AnswerPending(bool success)
		{
			var list = pending.ToArray();
			pending.Clear();
			foreach (var cb in list) cb(success);
		}
	}
}
