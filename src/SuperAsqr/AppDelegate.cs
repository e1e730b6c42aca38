/*
 * Sets up the application: the constructor signs in the user when permitted, sizes the back buffer
 * to 1080 wide with a height matching the device's aspect ratio, and fixes portrait orientation.
 * ApplicationDidFinishLaunching then configures the director, design resolution and asset search
 * paths, loads settings and translations, and starts on the splash scene. Going to the background
 * pauses music and the director; returning resumes both.
 */
using CocosDenshion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Cocos2D;
using SuperAsqr_Android;

namespace SuperAsqr {
	public class AppDelegate : CCApplication {

		/// <summary>
		/// The width and height we're running in.
		/// </summary>
		private int preferredWidth;
		private int preferredHeight;
		CCPoint MyScreenSize;

		public AppDelegate (Microsoft.Xna.Framework.Game game, GraphicsDeviceManager graphics) : base( game, graphics ) {
			if (OnlineManager.HasAndroidGetAccountsPermission())
			{
				OnlineManager.SignInUser();
			}
			// Registers this instance as the shared application.
			CCApplication.s_pSharedApplication = this;
			graphics.IsFullScreen = false;
			preferredWidth = 1920; 
			preferredHeight = 1080;
			MyScreenSize = new CCPoint( preferredWidth, preferredHeight );
			// Full screen is turned off just above, so the window size comes from the device
			// display instead of the 1920x1080 values.
			if (graphics.IsFullScreen == false)
			{
				MainActivity.Instance.GetDisplaySize(out int width, out int height);
				MyScreenSize = new CCPoint(width, height);

				// Keeps the display's aspect ratio at a fixed width of 1080, e.g. a 720x1280
				// display gives 1280 / 720 * 1080 = 1920.
				int correctHeight = (int)( MyScreenSize.Y / MyScreenSize.X * 1080 );
				preferredWidth = 1080;
				preferredHeight = correctHeight;
				graphics.PreferredBackBufferWidth = this.preferredWidth;
				graphics.PreferredBackBufferHeight = this.preferredHeight;
			}
			
			CCDrawManager.InitializeDisplay(game, graphics, DisplayOrientation.Portrait | DisplayOrientation.PortraitDown);
			graphics.PreferMultiSampling = false;

			IAPManager.Instance.Init();
		}

		public override bool InitInstance () {

			return base.InitInstance();
		}

		/// <summary>
		/// This is our entry point and where all of our initial game specific setup goes.
		/// </summary>
		public override bool ApplicationDidFinishLaunching () {
			CCDirector pDirector = CCDirector.SharedDirector;

			pDirector.SetOpenGlView();
			pDirector.Projection = CCDirectorProjection.Projection2D;

			CCResolutionPolicy resolutionType = CCResolutionPolicy.ShowAll;
			// ShowAll fits the whole design area on screen, letterboxing when the aspect ratios
			// differ.
			CCDrawManager.SetDesignResolutionSize( preferredWidth, preferredHeight, resolutionType );

			// Search paths let later code load assets by bare file name.
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Graphics" );
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Levels" );
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Sound" );
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Music" );
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Physics" );
			CCContentManager.SharedContentManager.SearchPaths.Add( @"Translation" );

			//set the animations every 60th second
			pDirector.AnimationInterval = 1.0 / 60;

			// Settings and translations are loaded before the first scene is shown.
			General.Update();
			GameState.LoadSettings();
			Translation.Initialize();
			General.UpdateLocalNotifications( false );

			// Gamepad input is enabled only when not on mobile.
			CCDirector.SharedDirector.GamePadEnabled = General.IsMobile == false;

			pDirector.RunWithScene( new SplashScene() );
			return true;
		}

		/// <summary>
		/// Called when the application goes to the background.
		/// </summary>
		public override void ApplicationDidEnterBackground () {
			CCSimpleAudioEngine.SharedEngine.PauseBackgroundMusic();
			CCDirector.SharedDirector.Pause();
		}

		/// <summary>
		/// Called when the application goes to the front.
		/// </summary>
		public override void ApplicationWillEnterForeground () {

			CCSimpleAudioEngine.SharedEngine.ResumeBackgroundMusic();
			CCDirector.SharedDirector.Resume();
		}
	}
}
