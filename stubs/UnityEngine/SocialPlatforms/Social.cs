// Stand-in for Unity's social API: the active platform (a plugin may install its own) keeps the requests it gets and answers only when a test completes them.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Routes the static Social calls to a swappable platform whose local user holds authentication
	/// callbacks until CompleteAuthentication answers them all with one result.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	public class Local : ISocialPlatform
	{
		public sealed class User : ILocalUser
		{
			public bool authenticated { get; set; }
			public readonly List<Action<bool>> pending = new List<Action<bool>>();
			public void Authenticate(Action<bool> callback) { pending.Add(callback); }

			public void CompleteAuthentication(bool success)
			{
				authenticated = success;
				var cbs = pending.ToArray();
				pending.Clear();
				foreach (var cb in cbs) cb?.Invoke(success);
			}
		}

		readonly User user = new User();
		public readonly Dictionary<string, double> progress = new Dictionary<string, double>();
		public int achievementsUIShown { get; private set; }
		public ILocalUser localUser { get { return user; } }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			this.progress[achievementID] = progress;
			callback?.Invoke(user.authenticated);
		}

		public void ShowAchievementsUI() { achievementsUIShown++; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new Local();
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}
