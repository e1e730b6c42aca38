/*
 * Checks local notifications, challenges and the news feed by moving the simulated device clock
 * and reading what NotificationManager.Posted holds. A challenge notification must arrive a day
 * after the start and a reminder later. Opening the challenge notification starts a challenge
 * whose data fills in its text, and finishing level 1 pays the challenge reward only when it is
 * met. The news test serves its feed from a temporary folder through the SUPERASQR_NEWS_URL
 * environment variable. It checks the download, the reuse of the stored feed within its interval,
 * and a start with an unreachable feed.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Android.App;
using Xunit;

namespace SuperAsqr.Tests
{
	public class NotificationTests
	{
		/// <summary>
		/// Ids under which the reminder and the challenge are posted.
		/// </summary>
		private const int ReminderId = 1;
		private const int ChallengeId = 2;
		private const int F5 = 62, F6 = 63;

		/// <summary>
		/// Looks an id up in Posted under a lock on that dictionary and returns null when nothing
		/// is posted under it.
		/// </summary>
		private static Notification Shown(int id)
		{
			lock (NotificationManager.Posted)
			{
				return NotificationManager.Posted.TryGetValue(id, out Notification notification) ? notification : null;
			}
		}

		[Fact]
		public void StartSchedulesAChallengeForTomorrowAndAReminder()
		{
			using (App app = App.Start())
			{
				app.Run(0.5f);
				// Posts made during startup are cleared, so only those fired by the clock change
				// count.
				NotificationManager.Posted.Clear();

				// Just over one day fires the challenge but not the reminder; two more days, about
				// 3.01 in all, fire the reminder.
				Device.AdvanceClock(TimeSpan.FromDays(1.01));
				app.RunUntil(() => Shown(ChallengeId) != null);
				Notification challenge = Shown(ChallengeId);
				Assert.Contains(challenge.Title, new[] { Translation.Sentences[SentenceDefinitions.ChallengeNotificationCaption1], Translation.Sentences[SentenceDefinitions.ChallengeNotificationCaption2] });
				Assert.Null(Shown(ReminderId));

				Device.AdvanceClock(TimeSpan.FromDays(2));
				app.RunUntil(() => Shown(ReminderId) != null);
				Assert.Equal(Translation.Sentences[SentenceDefinitions.GeneralNotificationCaption], Shown(ReminderId).Title);
				Assert.Equal(Translation.Sentences[SentenceDefinitions.GeneralNotificationDescription], Shown(ReminderId).Text);
			}
		}

		/// <summary>
		/// The user lets a day pass (F5) and taps the newest notification (F6).
		/// </summary>
		[Fact]
		public void OpeningTheChallengeNotificationStartsItsChallenge()
		{
			using (App app = App.Start())
			{
				app.Run(0.5f);
				app.PressKey(F5);
				app.RunUntil(() => Shown(ChallengeId) != null);
				Notification notification = Shown(ChallengeId);
				Assert.Equal(Challenges.None, GameState.Challenge);

				app.PressKey(F6);
				Assert.Null(Shown(ChallengeId));
				Assert.NotEqual(Challenges.None, GameState.Challenge);

				// ChallengeData is "name;first;second". For example, "CompleteLevelX;1;25" puts 1
				// in place of "#" and 25 in place of "$" in the description.
				string[] data = GameState.ChallengeData.Split(';');
				Assert.Equal(GameState.Challenge.ToString(), data[0]);
				SentenceDefinitions description = GameState.Challenge == Challenges.CompleteLevelX ?
					SentenceDefinitions.CompleteLevelXNotificationDescription : SentenceDefinitions.CollectXPowerOrbsNotificationDescription;
				Assert.Equal(Translation.Sentences[description].Replace("#", data[1]).Replace("$", data[2]), notification.Text);
			}
		}

		/// <summary>
		/// Level 1 (3 orbs, all collected on the way to the goal) completed with a running challenge:
		/// met, it adds its reward to the orbs, shows "Challenge completed", counts it and ends; not
		/// met, nothing changes.
		/// </summary>
		[Theory]
		[InlineData("CompleteLevelX;1;25", 25)]
		[InlineData("CollectXPowerOrbs;3;2", 6)]
		[InlineData("CollectXPowerOrbs;4;2", 0)]
		public void ACompletedLevelThatMeetsTheChallengeEarnsItsReward(string data, int reward)
		{
			using (App app = LevelTests.StartLevel(1))
			{
				GameState.Challenge = Enum.Parse<Challenges>(data.Split(';')[0]);
				GameState.ChallengeData = data;
				System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
				// Texts are collected every frame, so a briefly shown "Challenge completed" is
				// still caught.
				app.EachFrame += () => texts.AddRange(app.VisibleTexts());
				LevelTests.CompleteLevel1(app);

				// The level's three orbs always count; the reward is added on top, 25, 6 or 0 in
				// the cases above.
				Assert.Equal(3 + reward, GameState.GetTotalOrbCount());
				Assert.Equal(reward > 0 ? 1 : 0, GameState.CompletedChallenges);
				Assert.Equal(reward > 0, texts.Contains(Translation.Sentences[SentenceDefinitions.ChallengeCompleted]));
				// An unmet challenge keeps running.
				Assert.Equal(reward > 0 ? Challenges.None : Challenges.CollectXPowerOrbs, GameState.Challenge);
			}
		}

		[Fact]
		public void StartFetchesTheNewsFeedOncePerIntervalAndSurvivesAnUnreachableOne()
		{
			string folder = Path.Combine(Path.GetTempPath(), "SuperAsqr.News." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// The image sits beside the feed, and the feed's item URL points to it as a file URI.
			File.WriteAllBytes(Path.Combine(folder, "Other.png"), new byte[] { 1, 2, 3 });
			string feed = Path.Combine(folder, "Ads.xml");
			File.WriteAllText(feed, "<Items UpdateInterval=\"24\"><Item Id=\"7\" AppId=\"OtherGame\" File=\"Other.png\" URL=\"" +
				new Uri(Path.Combine(folder, "Other.png")).AbsoluteUri + "\" DownloadURL=\"market://details?id=other.game\" NewsFile=\"OtherNews.png\" /></Items>");

			// Stored copies from earlier runs are deleted so that this start has to download them.
			IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
			foreach (string file in new[] { "Ads.xml", "Other.png" })
			{
				if (storage.FileExists(file))
				{
					storage.DeleteFile(file);
				}
			}

			Environment.SetEnvironmentVariable("SUPERASQR_NEWS_URL", new Uri(feed).AbsoluteUri);
			try
			{
				App app = App.Start();
				app.RunUntil(() => !NewsManager.IsUpdating && storage.FileExists("Ads.xml"), 120f);
				Assert.True(storage.FileExists("Other.png"));
				NewsManager.LoadLocalData();
				Assert.True(NewsManager.HasNewNews);

				// Within the interval the stored feed is kept.
				File.WriteAllText(feed, "<Items UpdateInterval=\"24\"></Items>");
				app = app.Restart();
				app.Run(1f);
				Assert.False(NewsManager.IsUpdating);
				NewsManager.LoadLocalData();
				Assert.Single(NewsManager.News);

				storage.DeleteFile("Ads.xml");
				// With no stored feed and a missing source, the start still reaches the menu and
				// stores nothing.
				Environment.SetEnvironmentVariable("SUPERASQR_NEWS_URL", new Uri(Path.Combine(folder, "Missing.xml")).AbsoluteUri);
				app = app.Restart();
				app.RunUntil(() => !NewsManager.IsUpdating);
				app.RunUntil(() => app.Scene is MenuScene);
				Assert.False(storage.FileExists("Ads.xml"));
				app.Dispose();
			}
			finally
			{
				// Clearing the variable keeps later tests off this feed.
				Environment.SetEnvironmentVariable("SUPERASQR_NEWS_URL", null);
			}
		}
	}
}
