// Stand-in for Unity's Social sign-in and leaderboard service: the local player signs in, scores and progress are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null) callback(true);
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		static LocalUser user = new LocalUser();
		static readonly Dictionary<string, List<long>> scores = new Dictionary<string, List<long>>();
		static readonly List<Achievement> achievements = new List<Achievement>();

		// Called by Engine.Reset: a fresh service with nobody signed in.
		internal static void ResetState()
		{
			user = new LocalUser();
			scores.Clear();
			achievements.Clear();
		}

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			List<long> list;
			if (!scores.TryGetValue(board, out list)) scores[board] = list = new List<long>();
			list.Add(score);
			if (callback != null) callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Achievement a = achievements.FirstOrDefault(x => x.id == achievementID);
			if (a == null) achievements.Add(a = new Achievement { id = achievementID });
			a.percentCompleted = Math.Max(a.percentCompleted, progress);
			if (callback != null) callback(true);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(achievements.Select(a => new Achievement { id = a.id, percentCompleted = a.percentCompleted }).ToArray<IAchievement>());
		}

		/// <summary>
		/// Writes each board's scores, highest first, to the console. Unity shows the platform's
		/// leaderboard interface instead.
		/// </summary>
		public static void ShowLeaderboardUI()
		{
			if (scores.Count == 0) Console.Out.WriteLine("Leaderboards: no scores");
			foreach (var board in scores)
				Console.Out.WriteLine("Leaderboard " + board.Key + ": " + string.Join(", ", board.Value.OrderByDescending(s => s)));
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}
}
