/*
 * A static wrapper around a Google Play GameHelper that is built for MainActivity.Instance in the
 * static constructor. Achievements, leaderboard scores, the user name and the overlays are passed
 * to the helper only while it is not SignedOut. Otherwise they do nothing, or GetUserName returns
 * "Player". Sign-in also needs the Android GET_ACCOUNTS permission. When that permission is
 * missing, SignInUser only asks for it and returns without signing in. UpdateMultiplayer blocks
 * its caller until another thread clears the shared flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Cocos2D;
using GooglePlay.Services.Helpers;
using Microsoft.Xna.Framework.Input;
using SuperAsqr_Android;

namespace SuperAsqr
{
	public class OnlineManager
	{
		public static bool IsInvitedToGame { get; set; }

		public static string InvitationData { get; set; }

		public static string GameDataSeparator = "$";

		static bool MyOnlineAvailability = true;

        public static GooglePlay.Services.Helpers.GameHelper GooglePlayHelper = null;

        public static bool UpdateMultiplayerFlag = true;

        /// <summary>
        /// This runs before the first use of any member, so MainActivity.Instance has to be set
        /// before OnlineManager is touched.
        /// </summary>
        static OnlineManager()
        {
            IsInvitedToGame = false;

            InvitationData = null;
			GooglePlayHelper = new GooglePlay.Services.Helpers.GameHelper(MainActivity.Instance);
			GooglePlayHelper.GravityForPopups = GravityFlags.Top | GravityFlags.CenterHorizontal;
        }

		public static void UnlockAchievement(string achievementId)
		{
			if (!GooglePlayHelper.SignedOut)
			{
				GooglePlayHelper.UnlockAchievement(achievementId);
			}
		}

		static void ShowLocalAchievementOverlay(string achievementText)
		{
		}

		public static void SetLeaderboardScore(string leaderboardId, int score)
		{
			if (!GooglePlayHelper.SignedOut)
			{
				GooglePlayHelper.SubmitScore(leaderboardId, score);
				return;
			}
		}

		public static UserSignInState GetUserSignInState()
		{
			if (!GooglePlayHelper.SignedOut)
			{
				return UserSignInState.SignedIn;
			}
			return UserSignInState.SignedOut;
		}

		public static void SignInUser()
		{
			// SignIn is reached only when the permission is already granted. A permission request
			// made below does not lead to a sign-in in this call.
			bool canSignIn = false;

			if (HasAndroidGetAccountsPermission())
			{
				canSignIn = true;
			}
			else
			{
                // Should we show an explanation?
                if (ActivityCompat.ShouldShowRequestPermissionRationale(MainActivity.Instance, Android.Manifest.Permission.GetAccounts))
				{
					// The menu scene is paused while the explanation is shown. The same scene
					// check decides whether it is resumed after the box is dismissed.
					if (CCDirector.SharedDirector.RunningScene is MenuScene)
					{
						CCDirector.SharedDirector.Pause();
					}

					// The work runs on a task so the caller is not blocked by the await. The
					// permission request is made only after the user closes the box.
					Task.Run(async () =>
					{
						await MessageBox.Show("Account Permission", "Account permission is required to sign in to Google Play.", new string[] { "Ok" });

						if (CCDirector.SharedDirector.RunningScene is MenuScene)
						{
							CCDirector.SharedDirector.Resume();
						}

						ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.GetAccounts }, 9999);					
						
					});
					
				}
				else
					ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.GetAccounts }, 9999);		
			}

			if (canSignIn)
			{
				GooglePlayHelper.SignIn();
			}
		}

		public static bool HasAndroidGetAccountsPermission()
		{
			return ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.GetAccounts) == Android.Content.PM.Permission.Granted;
		}

		public static string GetUserName()
		{
			if (!GooglePlayHelper.SignedOut)
			{
				return GooglePlayHelper.GetUserName();
			}
			return "Player";
		}

		public static void ShowGamerProfile(string profileId)
		{

		}

		public static void ShowInviteFriendsDialog()
		{

		}

		/// <summary>
		/// The forceUpdate argument does not affect the result, which is the stored availability
		/// field.
		/// </summary>
		public static bool IsOnlineAvailable(bool forceUpdate = false)
		{
			return MyOnlineAvailability;
		}

		public static bool IsNetworkAvailable()
		{
			return true;
		}

		public static void CheckGameInvitation()
		{
			bool IsNewlyInvited = IsInvitedToGame;
		}

		public static void ShowLeaderboards()
		{
			if (!GooglePlayHelper.SignedOut)
			{
				GooglePlayHelper.ShowAllLeaderBoardsIntent();
			}
		}

		public static void ShowAchievements()
		{
			if (!GooglePlayHelper.SignedOut)
			{
				GooglePlayHelper.ShowAchievements();
			}
		}

        /// <summary>
        /// The flag is set to true first, so a false left over from an earlier run does not end the
        /// wait at once. The loop then checks every 100 ms until the flag is cleared elsewhere.
        /// </summary>
        public static void UpdateMultiplayer()
        {
            UpdateMultiplayerFlag = true;

            while (UpdateMultiplayerFlag)
            {
                Thread.Sleep(100);
            }
        }

    }
}
