// Stand-in for the GooglePlay.Services.Helpers.GameHelper sign-in helper of Google Play Games: signed out
// until SignIn(), then signed in as the device's account (the user running the program). It keeps the
// unlocked achievements and the best score of each leaderboard, and prints them when the game asks to
// show them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;

namespace GooglePlay.Services.Helpers
{
	public class GameHelper
	{
		private readonly List<string> MyUnlockedAchievements = new List<string>();
		private readonly Dictionary<string, long> MyLeaderboardScores = new Dictionary<string, long>();
		private string MyUserName;

		public GameHelper(Activity activity)
		{
		}

		public GravityFlags GravityForPopups { get; set; }

		public bool SignedOut
		{
			get { return MyUserName == null; }
		}

		public IReadOnlyList<string> UnlockedAchievements
		{
			get { return MyUnlockedAchievements.ToArray(); }
		}

		/// <summary>
		/// The best score submitted to each leaderboard.
		/// </summary>
		public IReadOnlyDictionary<string, long> LeaderboardScores
		{
			get { return new Dictionary<string, long>(MyLeaderboardScores); }
		}

		public void SignIn()
		{
			if (SignedOut)
			{
				MyUserName = Environment.UserName;
				Console.WriteLine("Google Play Games: signed in as " + MyUserName);
			}
		}

		public string GetUserName()
		{
			return MyUserName;
		}

		public void UnlockAchievement(string achievementId)
		{
			if (!SignedOut && !MyUnlockedAchievements.Contains(achievementId))
			{
				MyUnlockedAchievements.Add(achievementId);
			}
		}

		public void SubmitScore(string leaderboardId, long score)
		{
			if (!SignedOut && (!MyLeaderboardScores.TryGetValue(leaderboardId, out long best) || score > best))
			{
				MyLeaderboardScores[leaderboardId] = score;
			}
		}

		public void ShowAchievements()
		{
			if (SignedOut)
			{
				return;
			}
			Console.WriteLine("Google Play Games: achievements of " + MyUserName + " (" + MyUnlockedAchievements.Count + " unlocked)");
			foreach (string achievement in MyUnlockedAchievements)
			{
				Console.WriteLine("  " + achievement);
			}
		}

		public void ShowAllLeaderBoardsIntent()
		{
			if (SignedOut)
			{
				return;
			}
			Console.WriteLine("Google Play Games: leaderboards of " + MyUserName);
			if (MyLeaderboardScores.Count == 0)
			{
				Console.WriteLine("  (no scores)");
			}
			foreach (KeyValuePair<string, long> score in MyLeaderboardScores.OrderBy(pair => pair.Key, StringComparer.Ordinal))
			{
				Console.WriteLine("  " + score.Key + ": " + score.Value);
			}
		}
	}
}
