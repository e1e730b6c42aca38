/*
 * Runs the game's menu scene: a timed logo intro, a press-to-start prompt, a set of menu pages
 * (main, game type, single-player mode, level picker, settings, credits, multiplayer mode,
 * match-making, store and store item browser), and finally the hand-off to GameScene. Pages change
 * through a two-step handshake. A tap handler sets MyNextMenu and calls a Hide method, which sets
 * MyCurrentMenu to GameMenu_Changing and slides the buttons out; the last slide calls
 * ShowNextMenu, which dispatches to a Show method whose last slide calls SetCurrentMenu, and the
 * tap handlers ignore input until then. Show methods also rebuild MenuManager's neighbour map so
 * gamepads can move between buttons. Update polls gamepads and pumps KMultiPlayer, whose callbacks
 * carry online match-making through connect, join, countdown and start, while store purchases
 * change orb totals and flags in GameState directly or through IAPManager results that arrive
 * later.
 */
using Cocos2D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Collections;
using CocosDenshion;

namespace SuperAsqr
{
	/// <summary>
	/// Besides being the scene, the class receives MenuManager focus changes through
	/// MenuManagerDelegate and Photon client events through IMultiPlayerCallback. The constructor
	/// registers it for both, and MoveToGameScene removes those registrations before the scene is
	/// replaced.
	/// </summary>
	public class MenuScene : CCScene, MenuManagerDelegate, IMultiPlayerCallback
	{
		/// <summary>
		/// Captured once in the constructor; every position and button size in the scene is
		/// computed as a fraction of this snapshot.
		/// </summary>
		private CCSize MyScreenSize;

		/// <summary>
		/// Temporary nodes owned by whichever page is showing: credit lines from ShowCreditsText
		/// and level stars from UpdateLevelStars. Both empty it with RemoveFromParentAndCleanup
		/// before refilling, so each also removes whatever the other left behind.
		/// </summary>
		private List<CCNode> MyItems;
		/// <summary>
		/// Phase of the scene, from the intro's Menu_Entry through Menu_PressA and Menu_Regular to
		/// the multiplayer phases and Menu_MovingToGameScene. Update compares it with &lt; against
		/// Menu_LocalMultiPlayer, so the declared order of MenuStates matters.
		/// </summary>
		private MenuStates MyMenuState;
		/// <summary>
		/// Page that currently accepts input. Tap handlers return when it is at or below
		/// GameMenu_Changing in the enum's order, so it holds Changing while pages slide and
		/// becomes a real page only in SetCurrentMenu or ShowCreditsMenu.
		/// </summary>
		private GameMenus MyCurrentMenu;
		/// <summary>
		/// Destination page: set by tap handlers before hiding, read by ShowNextMenu to pick the
		/// Show method, and copied into MyCurrentMenu once that page's entry slide ends.
		/// </summary>
		private GameMenus MyNextMenu;
		/// <summary>
		/// Seconds left in the online start countdown; -1 marks that MultiPlayerCountDown is not
		/// scheduled, which MatchMakingBackTapped and UpdateMultiPlayerUsers check before
		/// unscheduling.
		/// </summary>
		private float MyMultiPlayerCounter = 0f;
		/// <summary>
		/// Gamepad count last seen on the local match-making page; Update rebuilds the roster only
		/// when the live count differs from it.
		/// </summary>
		private int MyLocalPlayerCount = 0;

		private CCLayerColor MyBackground;
		/// <summary>
		/// Full-screen cover in the background colour. It hides everything created before it during
		/// the intro, fades out, and later fades back in above all layers before the switch to
		/// GameScene.
		/// </summary>
		private CCLayerColor MyFadeLayer;
		private AnimLayer MyAnimationLayer;

		/// <summary>
		/// Band behind every menu page. Its height is set once in the constructor and afterwards
		/// changed only through ScaleY in ChangeMenuBackLayerHeight; it also parents the store's
		/// orb balance sprite and label.
		/// </summary>
		private CCLayerColor MyMenuBackLayer;
		/// <summary>
		/// Half-transparent overlay with a processing label, shown while an in-app purchase or
		/// restore is pending; ProcessInAppPurchaseResult and ProcessInAppRestore hide it again.
		/// </summary>
		private CCLayerColor MyInAppPurchaseLayer;
		private CCLabelBMFont MyProcessingLabel;

		private CCLayer MyLogolayer;
		private CCSprite MyLogo;
		private CCSprite MyLogoASprite;
		private CCSprite MyLogoAShadowSprite;
		private CCLayerGradient MyLeftLine;
		private CCLayerGradient MyRightLine;

		private CCLayer MyMainMenuLayer;
		private CCMenu MyPlayMenu;
		private CCMenu MyStoreMenu;
		private CCMenu MySettingsMenu;
		private AsqrMenuItem MyPlayButton;
		private AsqrMenuItem MyStoreButton;
		private AsqrMenuItem MySettingsButton;

		private CCLayer MyBottomLayer;
		private CCSprite MyMainControllerASprite;
		private CCSprite MyMainControllerBSprite;
		private CCLabelBMFont MyMainExitBackLabel;
		private CCLabelBMFont MyMainSelectLabel;
		private CCLabelBMFont MyMainCopyrightLabel;

		private CCLayer MyGameTypeMenuLayer;
		private AsqrMenuItem MySinglePlayerButton;
		private AsqrMenuItem MyLocalMultiPlayerButton;
		private AsqrMenuItem MyOnlineMultiPlayerButton;
		private AsqrMenuItem MyGameTypeBackButton;
		private CCMenu MySinglePlayerMenu;
		private CCMenu MyLocalMultiPlayerMenu;
		private CCMenu MyOnlineMultiPlayerMenu;
		private CCMenu MyGameTypeBackMenu;

		private CCLayer MySinglePlayerModeLayer;
		private AsqrMenuItem MyLevelsModeButton;
		private AsqrMenuItem MySingleSurvivalModeButton;
		private AsqrMenuItem MySinglePlayerModeBackButton;
		private CCMenu MyLevelsModeMenu;
		private CCMenu MySingleSurvivalModeMenu;
		private CCMenu MySinglePlayerModeBackMenu;

		private CCLayer MyLevelMenuLayer;
		private CCLabelBMFont MyLevelLabel;
		private CCLabelBMFont MyLevelNoLabel;
		private AsqrMenuItem MyDecreaseButton;
		private AsqrMenuItem MyIncreaseButton;
		private AsqrMenuItem MyStartButton;
		private AsqrMenuItem MyLevelBackButton;
		private CCMenu MyDecreaseMenu;
		private CCMenu MyIncreaseMenu;
		private CCMenu MyStartMenu;
		private CCMenu MyLevelBackMenu;

		private CCLayer MySettingsMenuLayer;
		private AsqrMenuItem MyMusicButton;
		private AsqrMenuItem MySoundButton;
		private AsqrMenuItem MyScoresButton;
		private AsqrMenuItem MyCreditsButton;
		private AsqrMenuItem MySettingsBackButton;
		private CCMenu MyMusicMenu;
		private CCMenu MySoundMenu;
		private CCMenu MyScoresMenu;
		private CCMenu MyCreditsMenu;
		private CCMenu MySettingsBackMenu;

		private CCLayer MyMultiPlayerModeLayer;
		private AsqrMenuItem MyRaceModeButton;
		private AsqrMenuItem MyMultiSurvivalModeButton;
		private AsqrMenuItem MyQuestionButton;
		private AsqrMenuItem MyMultiPlayerModeBackButton;
		private CCMenu MyRaceModeMenu;
		private CCMenu MyMultiSurvivalModeMenu;
		private CCMenu MyQuestionMenu;
		private CCMenu MyMultiPlayerModeBackMenu;

		private CCLayer MyMultiPlayerLayer;
		private CCLabelBMFont MyMultiPlayerLabel;
		private AsqrMenuItem MyMultiPlayerStartButton;
		private AsqrMenuItem MyMultiPlayerBackButton;
		private CCMenu MyMultiPlayerStartMenu;
		private CCMenu MyMultiPlayerBackMenu;
		/// <summary>
		/// Holds the four roster slots of the match-making page; UpdateMultiPlayerUsers empties and
		/// refills it on every call.
		/// </summary>
		private CCLayer MyMultiPlayerPlayersLayer;

		private CCLayer MyCreditsLayer;
		private int MyCreditsCurrentLine;

		private CCLayer MyStoreMainLayer;
		private CCLabelBMFont MyStoreItemNameLabel;
		private CCLabelBMFont MyStoreItemDescriptionLabel;
		/// <summary>
		/// Preview of the store item on display, replaced on every UpdateStoreMenuItem call and set
		/// back to null when the item browser closes.
		/// </summary>
		private CCSprite MyStoreItemSprite;
		private CCLabelBMFont MyStoreOrbCountLabel;
		private CCSprite MyStoreOrbCountSprite;
		private AsqrMenuItem MyDecalsButton;
		private AsqrMenuItem MyPowerOrbsButton;
		private AsqrMenuItem MyRemoveAdsButton;
		private AsqrMenuItem MyRestorePurchasesButton;
		private AsqrMenuItem MyStoreMainBackButton;
		private CCMenu MyDecalsMenu;
		private CCMenu MyPowerOrbsMenu;
		private CCMenu MyRemoveAdsMenu;
		private CCMenu MyRestorePurchasesMenu;
		private CCMenu MyStoreMainBackMenu;

		private CCLayer MyStoreSubLayer;
		private AsqrMenuItem MyStoreSubPreviousItemButton;
		private AsqrMenuItem MyStoreSubNextItemButton;
		private AsqrMenuItem MyStoreSubBuySelectButton;
		private AsqrMenuItem MyStoreSubBackButton;
		private CCMenu MyStoreSubPreviousItemMenu;
		private CCMenu MyStoreSubNextItemMenu;
		private CCMenu MyStoreSubBuySelectMenu;
		private CCMenu MyStoreSubBackMenu;
		/// <summary>
		/// Check mark shown over the preview when the displayed decal is the one stored in
		/// GameState.CurrentDecalId.
		/// </summary>
		private CCSprite MyStoreSelectedItemSprite;
		/// <summary>
		/// Category of the store list being browsed; DecalsTapped or PowerOrbsTapped sets it before
		/// the item browser opens.
		/// </summary>
		private StoreItemCategory MyCurrentStoreCategory;
		/// <summary>
		/// Position in GameState.StoreItems[MyCurrentStoreCategory]. ShowSubStoreMenu resets it to
		/// 0, and the previous and next buttons are hidden at the ends so it stays inside the list.
		/// </summary>
		private int MyCurrentStoreItemIndex;

		#region MenuScene Constructor
		/// <summary>
		/// Builds every page up front with its layer hidden, starts the intro and registers
		/// callbacks. After this, pages are only shown, hidden and repositioned, not rebuilt.
		/// </summary>
		public MenuScene()
		{
			// Needed for TouchBegan to run; that is how a touch screen dismisses the
			// press-to-start prompt and the credits.
			TouchEnabled = true;

			// Get screen size
			MyScreenSize = CCDirector.SharedDirector.WinSize;

			// Set default values
			MyMenuState = MenuStates.Menu_Entry;
			// Both start as Changing, so no tap handler acts until the main menu's entry slide
			// calls SetCurrentMenu.
			MyCurrentMenu = GameMenus.GameMenu_Changing;
			MyNextMenu = GameMenus.GameMenu_Changing;

			// Load sprite sheet
			CCSpriteFrameCache.SharedSpriteFrameCache.AddSpriteFramesWithFile("SpriteSheet.plist");
			// The frames registered from the plist all point into this texture; the flag marks its
			// pixels as premultiplied by alpha, which affects how sprites drawn from it blend.
			CCTextureCache.SharedTextureCache.TextureForKey("SpriteSheet.png").HasPremultipliedAlpha = true;

			// Items needing cleanup on exit
			MyItems = new List<CCNode>();

			// Add the Background
			MyBackground = new CCLayerColor(new CCColor4B(246, 246, 246, 255));
			// Children at equal z are drawn in the order they were added. The background, star
			// field, menu band and fade layer come here, and the logo and every menu layer are
			// added later, above them. That is why the fade layer covers the background during the
			// intro while the logo fading in stays visible.
			AddChild(MyBackground);

			// Add the Star Field
			MyAnimationLayer = new AnimLayer();
			AddChild(MyAnimationLayer);
			MyAnimationLayer.CreateRandomAnimation();

			// Add back layer that shows for the entire menu
			MyMenuBackLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255),
				MyScreenSize.Width, (int)(General.IsMobile ? MyScreenSize.Height / 3f : MyScreenSize.Height / 2f));
			// The band just created spans the screen width and a third of its height on mobile, or
			// half elsewhere; on a 1280 × 720 desktop that is 360 high. It stays hidden until
			// StartTheMainMenu slides it in.
			MyMenuBackLayer.Visible = false;
			AddChild(MyMenuBackLayer);

			// Add the Fade Layer
			MyFadeLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255));
			// Drawn above the band but below the logo and menu layers created next.
			AddChild(MyFadeLayer);

			// Order matters here. CreateMainMenu sets the position the later page layers copy, and
			// the band must already exist before the match-making and store pages read its size or
			// add children to it.
			CreateLogoItems();
			CreateMainMenu();
			CreateGameTypeMenu();
			CreateSinglePlayerModeMenu();
			CreateLevelMenu();
			CreateSettingsMenu();
			CreateCreditsMenu();
			CreateMultiPlayerModeMenu();
			CreateMatchMakingMenu();
			CreateMainStoreMenu();
			CreateSubStoreMenu();
			CreateBottomLine();
			// Starts the intro timeline; taps and pads are not acted on until LogoEntryFinished
			// runs at its end.
			AnimateLogoEntry();
			// Fills the shared store catalogue before any store page can read it.
			InitializeStoreItems();

			// Added after every menu layer, so it is drawn over them; opacity 128 lets the menu
			// show through at half strength.
			MyInAppPurchaseLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255), MyScreenSize.Width, MyScreenSize.Height);
			MyInAppPurchaseLayer.Opacity = 128;
			MyInAppPurchaseLayer.Visible = false;
			AddChild(MyInAppPurchaseLayer);

			MyProcessingLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Processing] + "...", "Font.fnt");
			MyProcessingLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyProcessingLabel.Position = new CCPoint(MyScreenSize.Width / 2f, MyScreenSize.Height / 2f);
			MyInAppPurchaseLayer.AddChild(MyProcessingLabel);

			// Preloading keeps the first menu click from waiting on a file load.
			CCSimpleAudioEngine.SharedEngine.PreloadEffect("MenuClick");

			// Music starts only when enabled, when GameState.PlaysIPodMusic is not set, and when
			// nothing is already playing. Coming back from a game therefore does not restart the
			// track from the top.
			if (GameState.PlayMusic && !GameState.PlaysIPodMusic && !CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying())
			{
				CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume = 0.8f;
				CCSimpleAudioEngine.SharedEngine.PlayBackgroundMusic("Menu", true);
			}

			// Makes Update run each frame; it carries all gamepad input and multiplayer pumping
			// for this scene.
			ScheduleUpdate();

			// From here the scene receives multiplayer events and menu focus changes;
			// MoveToGameScene clears both before the scene is replaced.
			KMultiPlayer.Callback = this;
			MenuManager.SetDelegate(this);

		}

		/// <summary>
		/// Rebuilds GameState.StoreItems as two lists, decals and power orbs. Judging by how the
		/// rest of the scene reads them, the arguments are name, description, orb value, icon
		/// frame, item type and id. Decal ids are the values kept in PurchasedStoreItemIds and
		/// CurrentDecalId.
		/// </summary>
		private void InitializeStoreItems()
		{
			// Clearing first lets a second construction of the scene add the category keys again
			// instead of finding them already present.
			GameState.StoreItems.Clear();
			MyCurrentStoreCategory = StoreItemCategory.Decals;
			MyCurrentStoreItemIndex = 0;

			GameState.StoreItems.Add(StoreItemCategory.Decals, new List<StoreItem>());
			GameState.StoreItems.Add(StoreItemCategory.PowerOrbs, new List<StoreItem>());

			// Index 0 has an empty id, which UpdateStoreMenuItem treats as owned, so it is
			// labelled Select rather than Buy. The decal list holds 50 entries in all, indices 0
			// to 49.
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("None", "", 0, "", StoreItemType.GameItem, string.Empty));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 1", "1000 Orbs", 1000, "Skull_1.png", StoreItemType.GameItem, "S_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 2", "1000 Orbs", 1000, "Skull_2.png", StoreItemType.GameItem, "S_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 3", "1500 Orbs", 1500, "Skull_3.png", StoreItemType.GameItem, "S_3"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 4", "1500 Orbs", 1500, "Skull_4.png", StoreItemType.GameItem, "S_4"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 5", "2000 Orbs", 2000, "Skull_5.png", StoreItemType.GameItem, "S_5"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Skull 6", "2000 Orbs", 2000, "Skull_6.png", StoreItemType.GameItem, "S_6"));

			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 1", "1000 Orbs", 1000, "Mask_1.png", StoreItemType.GameItem, "M_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 2", "1000 Orbs", 1000, "Mask_2.png", StoreItemType.GameItem, "M_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 3", "1500 Orbs", 1500, "Mask_3.png", StoreItemType.GameItem, "M_3"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 4", "1500 Orbs", 1500, "Mask_4.png", StoreItemType.GameItem, "M_4"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 5", "2000 Orbs", 2000, "Mask_5.png", StoreItemType.GameItem, "M_5"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Mask 6", "2000 Orbs", 2000, "Mask_6.png", StoreItemType.GameItem, "M_6"));

			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 1", "1000 Orbs", 1000, "Hat_1.png", StoreItemType.GameItem, "H_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 2", "1000 Orbs", 1000, "Hat_2.png", StoreItemType.GameItem, "H_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 3", "1500 Orbs", 1500, "Hat_3.png", StoreItemType.GameItem, "H_3"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 4", "1500 Orbs", 1500, "Hat_4.png", StoreItemType.GameItem, "H_4"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 5", "2000 Orbs", 2000, "Hat_5.png", StoreItemType.GameItem, "H_5"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 6", "2000 Orbs", 2000, "Hat_6.png", StoreItemType.GameItem, "H_6"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 7", "2500 Orbs", 2500, "Hat_7.png", StoreItemType.GameItem, "H_7"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 8", "2500 Orbs", 2500, "Hat_8.png", StoreItemType.GameItem, "H_8"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 9", "3000 Orbs", 3000, "Hat_9.png", StoreItemType.GameItem, "H_9"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Hat 10", "3000 Orbs", 3000, "Hat_10.png", StoreItemType.GameItem, "H_10"));

			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 1", "1000 Orbs", 1000, "Beard_1.png", StoreItemType.GameItem, "B_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 2", "1000 Orbs", 1000, "Beard_2.png", StoreItemType.GameItem, "B_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 3", "1500 Orbs", 1500, "Beard_3.png", StoreItemType.GameItem, "B_3"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 4", "1500 Orbs", 1500, "Beard_4.png", StoreItemType.GameItem, "B_4"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 5", "2000 Orbs", 2000, "Beard_5.png", StoreItemType.GameItem, "B_5"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 6", "2000 Orbs", 2000, "Beard_6.png", StoreItemType.GameItem, "B_6"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 7", "2500 Orbs", 2500, "Beard_7.png", StoreItemType.GameItem, "B_7"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Beard 8", "2500 Orbs", 2500, "Beard_8.png", StoreItemType.GameItem, "B_8"));

			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 1", "1000 Orbs", 1000, "Emoji_1.png", StoreItemType.GameItem, "E_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 2", "1000 Orbs", 1000, "Emoji_2.png", StoreItemType.GameItem, "E_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 3", "1500 Orbs", 1500, "Emoji_3.png", StoreItemType.GameItem, "E_3"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 4", "1500 Orbs", 1500, "Emoji_4.png", StoreItemType.GameItem, "E_4"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 5", "2000 Orbs", 2000, "Emoji_5.png", StoreItemType.GameItem, "E_5"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Emoji 6", "2000 Orbs", 2000, "Emoji_6.png", StoreItemType.GameItem, "E_6"));

			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Anchor", "2000 Orbs", 2000, "Anchor_1.png", StoreItemType.GameItem, "A_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Clubs", "1500 Orbs", 1500, "Clubs_1.png", StoreItemType.GameItem, "C_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Diamond", "1500 Orbs", 1500, "Diamond_1.png", StoreItemType.GameItem, "D_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Heart", "1500 Orbs", 1500, "Heart_1.png", StoreItemType.GameItem, "HE_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Spades", "1500 Orbs", 1500, "Spades_1.png", StoreItemType.GameItem, "SP_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Explosion", "2500 Orbs", 2500, "Explosion_1.png", StoreItemType.GameItem, "EX_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Ghost 1", "2500 Orbs", 2500, "Ghost_1.png", StoreItemType.GameItem, "G_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Ghost 2", "3000 Orbs", 3000, "Ghost_2.png", StoreItemType.GameItem, "G_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Grenade", "3000 Orbs", 3000, "Grenade_1.png", StoreItemType.GameItem, "GR_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Rocket 1", "2500 Orbs", 2500, "Rocket_1.png", StoreItemType.GameItem, "R_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Rocket 2", "3000 Orbs", 3000, "Rocket_2.png", StoreItemType.GameItem, "R_2"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Shuriken", "3000 Orbs", 3000, "Shuriken_1.png", StoreItemType.GameItem, "SH_1"));
			GameState.StoreItems[StoreItemCategory.Decals].Add(new StoreItem("Ying Yang", "3000 Orbs", 3000, "YingYang_1.png", StoreItemType.GameItem, "Y_1"));

			// The power-orb list holds 7 entries: two ad-reward entries with empty ids, then five
			// in-app products whose ids ProcessInAppItem matches to add orbs.
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem(Translation.Sentences[SentenceDefinitions.EarnFreePowerOrbs], Translation.Sentences[SentenceDefinitions.ByWatchingAds], 0,
				"WatchAd_Grey.png", StoreItemType.VideoOfferItem, string.Empty));
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem(Translation.Sentences[SentenceDefinitions.EarnFreePowerOrbs], Translation.Sentences[SentenceDefinitions.ByCompletingOffers], 0,
			"OfferWall_Grey.png", StoreItemType.OfferWallItem, string.Empty));
			// For these entries the id is the platform product id passed to
			// IAPManager.PurchaseProduct; the orb amount actually credited is parsed from that id
			// in ProcessInAppItem.
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem("1000 Orbs", "0.99 USD", 1000, "Orbs_1.png", StoreItemType.InAppItem, "iap_sasqr_orbs1000"));
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem("3500 Orbs", "2.99 USD", 3000, "Orbs_2.png", StoreItemType.InAppItem, "iap_sasqr_orbs3500"));
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem("6000 Orbs", "4.99 USD", 7500, "Orbs_3.png", StoreItemType.InAppItem, "iap_sasqr_orbs6000"));
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem("13500 Orbs", "9.99 USD", 20000, "Orbs_4.png", StoreItemType.InAppItem, "iap_sasqr_orbs13500"));
			GameState.StoreItems[StoreItemCategory.PowerOrbs].Add(new StoreItem("30000 Orbs", "19.99 USD", 20000, "Orbs_5.png", StoreItemType.InAppItem, "iap_sasqr_orbs30000"));
		}

		/// <summary>
		/// Creates the intro sprites inside MyLogolayer; AnimateLogoEntry positions and animates
		/// them.
		/// </summary>
		private void CreateLogoItems()
		{
			// Create Logo Layer
			MyLogolayer = new CCLayer();
			AddChild(MyLogolayer);

			// Create Logo Sprites
			MyLogo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Logo.png"));
			MyLogolayer.AddChild(MyLogo);

			MyLogoASprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(General.IsMobile ? "Hand.png" : "Controller_A.png"));
			// Placed at z 100 with its shadow copy at z 99, so the pulsing shadow is drawn behind
			// it; the shadow shares the same display frame.
			MyLogolayer.AddChild(MyLogoASprite, 100);

			MyLogoAShadowSprite = new CCSprite(MyLogoASprite.DisplayFrame);
			MyLogoAShadowSprite.Visible = false;
			MyLogolayer.AddChild(MyLogoAShadowSprite, 99);

			// Two short gradient bars, an eighth of the screen wide and 4 high. Each is opaque at
			// the end nearer the centre sprite and transparent at its outer end.
			MyLeftLine = new CCLayerGradient(new CCColor4B(136, 136, 136, 0), new CCColor4B(136, 136, 136, 255), new CCPoint(1f, 0f));
			MyLeftLine.ContentSize = new CCSize(MyScreenSize.Width / 8, 4f);
			MyLogolayer.AddChild(MyLeftLine);

			MyRightLine = new CCLayerGradient(new CCColor4B(136, 136, 136, 255), new CCColor4B(136, 136, 136, 0), new CCPoint(1f, 0f));
			MyRightLine.ContentSize = new CCSize(MyScreenSize.Width / 8, 4f);
			MyLogolayer.AddChild(MyRightLine);

		}

		/// <summary>
		/// Intro timeline, all timed from logoDelay. The logo fades in over 3.5 s. Then the centre
		/// sprite appears, rises by its own height while fading in over 1 s and starts an endless
		/// attention loop, and the side bars slide inward while fading in. Meanwhile the fade layer
		/// fades out over 1 s, and LogoEntryFinished enables input at about 4.5 s.
		/// </summary>
		private void AnimateLogoEntry()
		{
			MyLogo.Visible = true;
			MyLogoASprite.Visible = false;
			MyLeftLine.Visible = false;
			MyRightLine.Visible = false;

			MyLogo.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 2);
			// Starts below the logo by half the logo's height plus two of its own heights; the 1 s
			// rise later brings it one own height closer.
			MyLogoASprite.Position = new CCPoint(MyLogo.PositionX, MyLogo.PositionY - MyLogo.ContentSize.Height / 2f - 2f * MyLogoASprite.ContentSize.Height);

			// The bars start two sprite widths to each side, at the height the sprite reaches
			// after rising, and each then moves one width inward. The left bar's right end goes
			// from x − 2w to x − w, where w is the sprite width.
			MyLeftLine.Position = new CCPoint(MyLogoASprite.PositionX - MyLogoASprite.ContentSize.Width * 2f - MyLeftLine.ContentSize.Width,
				MyLogoASprite.PositionY + MyLogoASprite.ContentSize.Height);
			MyRightLine.Position = new CCPoint(MyLogoASprite.PositionX + MyLogoASprite.ContentSize.Width * 2f,
				MyLogoASprite.PositionY + MyLogoASprite.ContentSize.Height);

			float logoDelay = 3.5f;

			MyLogo.Opacity = 0;
			CCFadeTo fadeAction = new CCFadeTo(logoDelay, 255);
			MyLogo.RunAction(fadeAction);

			// Shrink a sprite and grow it & vice versa in a loop

			MyLogoASprite.Scale = 0.75f;
			// The loop's scale targets below are taken from this 0.75, so the big pulse reaches
			// 0.9375 and the small one 0.825.
			MyLogoASprite.Opacity = 0;

			CCDelayTime showDelay = new CCDelayTime(logoDelay);
			CCShow showAction = new CCShow();
			CCFadeTo fadeInAction = new CCFadeTo(1f, 255);

			// loopDelay runs once after the entry rise, repeatDelay starts every cycle, and
			// nextLoopAction fires the shadow pulse in CreateNextLogoALoopAction.
			CCDelayTime loopDelay = new CCDelayTime(0.7f);
			CCDelayTime repeatDelay = new CCDelayTime(3.825f);
			CCCallFunc nextLoopAction = new CCCallFunc(CreateNextLogoALoopAction);

			// Mobile cycle: a 3.325 s wait, growth to 1.25× and back at 0.25 s each way, a shadow
			// pulse, then a 1.1× bump of 0.1 s each way, 4.025 s in all. Other platforms only wait
			// 3.825 s and pulse the shadow. 100000 repetitions outlast any visit; on desktop that
			// is roughly 106 hours.
			CCSequence loopAction = null;
			if (General.IsMobile)
			{
				// Shortened before the sequence is built, which offsets part of the mobile cycle's
				// extra 0.7 s of scaling.
				repeatDelay.Duration -= 0.5f;
				// If Mobile grow the sprite and shrink periodically
				CCEaseSineOut loopScaleOutAction = new CCEaseSineOut(new CCScaleTo(0.25f, MyLogoASprite.Scale * 1.25f));
				CCEaseSineIn loopScaleInAction = new CCEaseSineIn(new CCScaleTo(0.25f, MyLogoASprite.Scale));
				CCEaseSineOut loopSmallScaleOutAction = new CCEaseSineOut(new CCScaleTo(0.1f, MyLogoASprite.Scale * 1.1f));
				CCEaseSineIn loopSmallScaleInAction = new CCEaseSineIn(new CCScaleTo(0.1f, MyLogoASprite.Scale));

				loopAction = new CCSequence(loopDelay, new CCRepeat(new CCSequence(repeatDelay, loopScaleOutAction, loopScaleInAction, nextLoopAction,
					loopSmallScaleOutAction, loopSmallScaleInAction), 100000));
			}
			else
			{
				// If not mobile show the shadow pulse periodically
				loopAction = new CCSequence(loopDelay, new CCRepeat(new CCSequence(repeatDelay, nextLoopAction), 100000));
			}

			// The shadow starts at the sprite's scale; each pulse resets it again before growing.
			MyLogoAShadowSprite.Scale = MyLogoASprite.Scale;

			CCEaseSineOut moveAction = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(0, MyLogoASprite.ContentSize.Height)));

			// A cocos2d action instance runs on one node at a time, so the shared templates are
			// copied for each node. The last users, the right bar and the fade layer, take the
			// originals.
			MyLogoASprite.RunAction(new CCSequence(showDelay.Copy() as CCDelayTime, showAction.Copy() as CCShow,
				new CCSpawn(moveAction, fadeInAction.Copy() as CCFadeTo), loopAction));

			MyLeftLine.Opacity = 0;
			CCEaseSineOut leftLineMoveAction = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(MyLogoASprite.ContentSize.Width, 0)));
			MyLeftLine.RunAction(new CCSequence(showDelay.Copy() as CCDelayTime, showAction.Copy() as CCShow,
				new CCSpawn(leftLineMoveAction, fadeInAction.Copy() as CCFadeTo)));

			MyRightLine.Opacity = 0;
			CCEaseSineOut rightLineMoveAction = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(-MyLogoASprite.ContentSize.Width, 0)));
			// Uses showAction and fadeInAction themselves, now that every copy of them has been
			// taken.
			MyRightLine.RunAction(new CCSequence(showDelay.Copy() as CCDelayTime, showAction,
				new CCSpawn(rightLineMoveAction, fadeInAction)));

			CCFadeTo fadeOutAction = new CCFadeTo(1f, 0);
			CCHide hideAction = new CCHide();
			CCCallFuncN nextAction = new CCCallFuncN(LogoEntryFinished);
			// The fade layer waits the same 3.5 s, so the menu background is revealed as the
			// sprite and bars appear. Hiding it afterwards keeps it out of drawing until
			// RunGameEntryAnimation shows it again.
			MyFadeLayer.RunAction(new CCSequence(showDelay, fadeOutAction, hideAction, nextAction));
		}

		/// <summary>
		/// Shadow pulse: snaps the shadow onto the sprite at opacity 64, then over 1 s scales it to
		/// 1.25 while fading it to 0, and finally hides it. On mobile the sprite is back at 0.75
		/// when this fires, so the shadow grows from 0.75 to 1.25.
		/// </summary>
		private void CreateNextLogoALoopAction()
		{
			MyLogoAShadowSprite.Position = MyLogoASprite.Position;
			MyLogoAShadowSprite.Visible = true;
			MyLogoAShadowSprite.Scale = MyLogoASprite.Scale;
			MyLogoAShadowSprite.Opacity = 64;

			CCEaseSineOut logoAShadowScaleOutAction = new CCEaseSineOut(new CCScaleTo(1f, 1.25f));
			CCFadeTo logoAShadowFadeOutAction = new CCFadeTo(logoAShadowScaleOutAction.Duration, 0);
			CCHide logoAShadowHideAction = new CCHide();
			MyLogoAShadowSprite.RunAction(new CCSequence(new CCSpawn(logoAShadowScaleOutAction, logoAShadowFadeOutAction), logoAShadowHideAction));
		}

		/// <summary>
		/// From here on, TouchBegan and Update accept the press that opens the main menu.
		/// </summary>
		private void LogoEntryFinished(CCNode sender)
		{
			MyMenuState = MenuStates.Menu_PressA;
		}
		#endregion

		#region MenuScene Events
		/// <summary>
		/// Handles two scene-wide taps: any touch at the prompt opens the main menu, and any touch
		/// on the credits page returns to settings. Every touch still passes on to the base class.
		/// </summary>
		public override bool TouchBegan(CCTouch touch)
		{
			if (MyMenuState == MenuStates.Menu_PressA)
			{
				if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
				StartTheMainMenu();
			}
			else if (MyMenuState == MenuStates.Menu_Regular && MyCurrentMenu == GameMenus.GameMenu_Credits)
			{
				if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
				CreditsBackTapped();
			}

			return base.TouchBegan(touch);
		}

		/// <summary>
		/// Runs each frame. MenuManager goes first. During the prompt only a pad scan follows;
		/// otherwise it handles the B button for credits and the main page, pumps the multiplayer
		/// client, and counts local gamepads.
		/// </summary>
		public override void Update(float time)
		{
			// MenuManager handles pad navigation and activation of the focused button, using the
			// map the current page registered.
			MenuManager.Update(time);

			if (MyMenuState == MenuStates.Menu_PressA)
			{
				// Checks pad slots 0 to 3 and takes the first connected pad that holds A or Start;
				// later slots are not checked that frame.
				for (int i = 0; i < 4; i++)
				{
					GamePadCapabilities padCaps = GamePad.GetCapabilities(i);

					if (padCaps.IsConnected)
					{
						GamePadState state = GamePad.GetState(i);
						GamePadButtons buttons = state.Buttons;

						if (buttons.A != ButtonState.Pressed && buttons.Start != ButtonState.Pressed)
							continue;

						// That pad's buttons drive the menus from now on, and in single player it
						// also gives the player number in CreatePlayerSprites.
						MenuManager.PrimaryPlayerIndex = (PlayerIndex)i;

						if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

						StartTheMainMenu();
						return;
					}
				}

				// Nothing else runs until the press, so B cannot quit during the prompt.
				return;
			}

			GamePadCapabilities primaryCaps = GamePad.GetCapabilities(MenuManager.PrimaryPlayerIndex);
			// With the primary pad unplugged, a default state is used whose buttons all read
			// released, so the B checks below do nothing.
			GamePadState primaryState = primaryCaps.IsConnected ? GamePad.GetState(MenuManager.PrimaryPlayerIndex) : new GamePadState();

			if (MyMenuState == MenuStates.Menu_Regular && MyCurrentMenu == GameMenus.GameMenu_Credits)
			{
				GamePadButtons primaryButtons = primaryState.Buttons;

				// B on the credits page goes back to settings. CreditsBackTapped moves
				// MyCurrentMenu away from Credits at once, so a held B does not fire again next
				// frame.
				if (primaryButtons.B == ButtonState.Pressed)
				{
					if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
					CreditsBackTapped();
				}
			}

			// B on the main page ends the director.
			if (MyMainMenuLayer.Visible)
			{
				GamePadButtons primaryButtons = primaryState.Buttons;
				if (primaryButtons.B == ButtonState.Pressed)
				{
					if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
					CCDirector.SharedDirector.End();
				}
			}

			// Photon's client is pumped only in states ordered before Menu_LocalMultiPlayer, which
			// depends on the declared order of MenuStates.
			if (MyMenuState < MenuStates.Menu_LocalMultiPlayer)
			{
				KMultiPlayer.Update();
			}

			// On the local match-making page the roster follows pads being plugged in or out. Only
			// a change in count rebuilds it, so a steady count costs just the count query each
			// frame.
			if (GameState.GameType == GameTypes.LocalMultiPlayer &&
				 MyMenuState == MenuStates.Menu_LocalMultiPlayer)
			{
				// Check Gamepads
				int tGamepadCount = General.GetAvailableGamePadCount();
				if (tGamepadCount != MyLocalPlayerCount)
				{
					MyLocalPlayerCount = tGamepadCount;
					UpdateMultiPlayerUsers();
				}
			}
		}
		#endregion

		#region Menu Logic
		/// <summary>
		/// Leaves the prompt. It stops the intro loops, moves the logo up, sends the sprite and
		/// bars out, and slides the menu band in from the right; once the band arrives, the main
		/// menu and bottom line appear.
		/// </summary>
		private void StartTheMainMenu()
		{
			// Stopping first keeps the endless loops and pending pulses from fighting the exit
			// moves started below.
			MyLeftLine.StopAllActions();
			MyRightLine.StopAllActions();
			MyLogoASprite.StopAllActions();
			MyLogoAShadowSprite.StopAllActions();

			// Move Logo up, move logo 'A' down and do final scale, fade out sub lines

			CCEaseSineOut logoExitAction = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(0, MyMenuBackLayer.ContentSize.Height / 2)));
			// Lifts the logo by half the band's height so it sits above the band once the band is
			// centred.
			MyLogo.RunAction(logoExitAction);

			CCFadeTo fadeOutAction = new CCFadeTo(0.25f, 0);
			CCHide hideOutAction = new CCHide();

			CCEaseSineOut logoAExitAction = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(0, -MyLogoASprite.ContentSize.Height)));

			CCEaseSineOut leftLineExitAction = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(-MyLogoASprite.ContentSize.Width, 0)));
			CCEaseSineOut rightLineExitAction = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(MyLogoASprite.ContentSize.Width, 0)));

			MyLeftLine.RunAction(new CCSequence(new CCSpawn(fadeOutAction.Copy() as CCFadeTo, leftLineExitAction), hideOutAction.Copy() as CCHide));
			MyRightLine.RunAction(new CCSequence(new CCSpawn(fadeOutAction.Copy() as CCFadeTo, rightLineExitAction), hideOutAction.Copy() as CCHide));
			MyLogoASprite.RunAction(new CCSequence(new CCSpawn(fadeOutAction, logoAExitAction), hideOutAction));

			// Slide in the back layer and put the main menu on top of it
			MyMenuBackLayer.Visible = true;
			// Starts one screen width to the right, vertically centred. On a 1280 × 720 desktop
			// the 360-high band sits at y 180, spanning 180 to 540, and CreateMainMenu's layer
			// origin, a quarter of the height, lands on the same 180.
			MyMenuBackLayer.Position = new CCPoint(MyScreenSize.Width, MyScreenSize.Height / 2 - MyMenuBackLayer.ContentSize.Height / 2);

			CCEaseSineOut enterBackAction = new CCEaseSineOut(new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width, 0)));
			CCFadeTo fadeInAction = new CCFadeTo(0.5f, 192);
			CCCallFuncN backEnterAction = new CCCallFuncN(StartShowingMainMenu);
			// Slides left into place over 0.5 s while fading from opaque to 192;
			// StartShowingMainMenu runs when it arrives.
			MyMenuBackLayer.RunAction(new CCSequence(new CCSpawn(enterBackAction, fadeInAction), backEnterAction));
			MyLogoAShadowSprite.Visible = false;

			// Set now, so further taps or pad presses while the band slides do not start this
			// again.
			MyMenuState = MenuStates.Menu_Regular;

			// Sign-in is started only from the signed-out state; other sign-in states are left
			// alone.
			if (OnlineManager.GetUserSignInState() == UserSignInState.SignedOut)
			{
				OnlineManager.SignInUser();
			}

			// The banner is shown only while the ad-removal purchase is not owned.
			if (!GameState.RemoveAds)
			{
				AdManager.Instance.SetBannerVisibility(true);
			}
		}
        #endregion

        #region Main Menu
        /// <summary>
        /// Called by the band's entry sequence once the band has arrived.
        /// </summary>
        private void StartShowingMainMenu(CCNode sender)
		{
			ShowMainMenu();
			ShowBottomLine();
		}

		/// <summary>
		/// Builds the main page. Its layer origin is a third of the screen height on mobile and a
		/// quarter elsewhere, which is the band's bottom edge; the other page layers copy this
		/// position.
		/// </summary>
		private void CreateMainMenu()
		{
			// Create layer that will hold the main menu
			MyMainMenuLayer = new CCLayer();
			MyMainMenuLayer.Position = new CCPoint(0f, (int)(General.IsMobile ? MyScreenSize.Height / 3 : MyScreenSize.Height / 4));
			MyMainMenuLayer.Visible = false;
			AddChild(MyMainMenuLayer);

			// Create Menu Buttons
			if (General.IsMobile)
			{
				// On mobile, Play goes straight to LevelsModeTapped and skips the game type and
				// single-player mode pages; elsewhere PlayTapped opens the game type page. Play is
				// two rows high, the other two buttons one row each.
				MyMainMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Play], ref MyPlayButton, ref MyPlayMenu, LevelsModeTapped,
					new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));
			}
			else
			{
				MyMainMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Play], ref MyPlayButton, ref MyPlayMenu, PlayTapped,
					new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));
			}

			// General.CreateMenu fills the button and menu fields through the ref arguments and
			// returns the node added here.
			MyMainMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Settings], ref MySettingsButton, ref MySettingsMenu, SettingsTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			MyMainMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Store], ref MyStoreButton, ref MyStoreMenu, StoreTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// Places the buttons off-screen, slides them in with staggered delays and registers pad
		/// navigation. Play starts one width to the right and ends in the right half; Settings and
		/// Store start half a width to the left and end in the left half.
		/// </summary>
		private void ShowMainMenu()
		{
			MyNextMenu = GameMenus.GameMenu_Main;

			MyPlayMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);
			MySettingsMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap + General.MenuButtonHeight);
			MyStoreMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);

			// AnimateMenu moves a menu by half a screen width: true moves it right, false left.
			// Store's slide is the last to finish, at 0.45 s, so it carries SetCurrent.
			AnimateMenu(MyPlayMenu, 0f, true, false);
			AnimateMenu(MySettingsMenu, 0.1f, true, true);
			AnimateMenu(MyStoreMenu, 0.2f, true, true, MenuActions.MenuAction_SetCurrent);

			MyMainMenuLayer.Visible = true;

			// The MenuManagerItem arguments after the button read as left, right, up and down
			// neighbours, matching this layout: Play on the right, Settings above Store on the
			// left.
			MenuManager.Clear();
			MenuManager.MenuItems.Add(MyPlayButton, new MenuManagerItem(MyPlayButton, MySettingsButton, null, null, null));
			MenuManager.MenuItems.Add(MySettingsButton, new MenuManagerItem(MySettingsButton, null, MyPlayButton, null, MyStoreButton));
			MenuManager.MenuItems.Add(MyStoreButton, new MenuManagerItem(MyStoreButton, null, MyPlayButton, MySettingsButton, null));
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyPlayButton]);

			// The main page is the one whose B hint reads Exit, because B quits here. The B sprite
			// is placed again to the left of the right-anchored label, since the label's width
			// changes with its text.
			MyMainExitBackLabel.Text = "Exit";
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width - 5f, MyMainControllerASprite.PositionY);
		}

		/// <summary>
		/// Clearing pad focus first keeps a held button from activating a page that is leaving.
		/// </summary>
		private void HideMainMenu()
		{
			MenuManager.SetCurrentItem(null);

			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MyPlayMenu, 0f, false, true);
			AnimateMenu(MySettingsMenu, 0.1f, false, false);
			// Reversed directions send the buttons back off-screen; Store finishes last, at 0.45
			// s, and calls ShowNextMenu.
			AnimateMenu(MyStoreMenu, 0.2f, false, false, MenuActions.MenuAction_ShowNext);
		}
		#endregion

		#region Bottom Line
		private void CreateBottomLine()
		{
			// Create layer that will hold the bottom line
			MyBottomLayer = new CCLayer();
			MyBottomLayer.Visible = false;
			AddChild(MyBottomLayer);

			// Create A to Select
			MyMainControllerASprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Controller_A.png"));
			MyMainControllerASprite.AnchorPoint = new CCPoint(0f, 0.5f);
			// The row's centre is 5 above the bottom plus half the A sprite's height; every hint
			// shares this y.
			MyMainControllerASprite.Position = new CCPoint(5f, 5f + MyMainControllerASprite.ContentSize.Height / 2);
			MyMainControllerASprite.Visible = !General.IsMobile;
			MyBottomLayer.AddChild(MyMainControllerASprite);

			// Create Select Label
			MyMainSelectLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Select], "Font.fnt");
			MyMainSelectLabel.Scale = 0.25f;
			MyMainSelectLabel.AnchorPoint = new CCPoint(0f, 0.5f);
			MyMainSelectLabel.Position = new CCPoint(MyMainControllerASprite.PositionX + MyMainControllerASprite.ContentSize.Width + 5f,
				MyMainControllerASprite.PositionY);
			MyMainSelectLabel.Visible = !General.IsMobile;
			MyBottomLayer.AddChild(MyMainSelectLabel);

			// Create Back Label
			MyMainExitBackLabel = new CCLabelBMFont("Exit", "Font.fnt");
			MyMainExitBackLabel.Scale = 0.25f;
			MyMainExitBackLabel.AnchorPoint = new CCPoint(1f, 0.5f);
			MyMainExitBackLabel.Position = new CCPoint(MyScreenSize.Width - 5f, MyMainControllerASprite.PositionY);
			MyMainExitBackLabel.Visible = !General.IsMobile;
			MyBottomLayer.AddChild(MyMainExitBackLabel);

			// Create B for Back
			MyMainControllerBSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Controller_B.png"));
			MyMainControllerBSprite.AnchorPoint = new CCPoint(1f, 0.5f);
			// Its right edge sits 5 left of the label's scaled left edge; the label itself is
			// anchored on its right at screen width minus 5.
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - (MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width) - 5f,
				MyMainControllerASprite.PositionY);
			MyMainControllerBSprite.Visible = !General.IsMobile;
			MyBottomLayer.AddChild(MyMainControllerBSprite);

			// Create Copyright Label
			MyMainCopyrightLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Copyright], "Font.fnt");
			MyMainCopyrightLabel.Scale = 0.25f;
			MyMainCopyrightLabel.Position = new CCPoint(MyScreenSize.Width / 2, MyMainControllerASprite.PositionY);
			MyBottomLayer.AddChild(MyMainCopyrightLabel);
		}

		private void ShowBottomLine()
		{
			MyBottomLayer.Visible = true;
			// Starts half a screen below and rises into place over 0.5 s.
			MyBottomLayer.Position = new CCPoint(0, -MyScreenSize.Height / 2);

			CCEaseSineOut downAction = new CCEaseSineOut(new CCMoveBy(0.5f, new CCPoint(0, MyScreenSize.Height / 2)));
			MyBottomLayer.RunAction(downAction);
		}
		#endregion

		#region Game Type Menu
		/// <summary>
		/// Builds the game type page at the main page's position, so pages swap within the band.
		/// </summary>
		private void CreateGameTypeMenu()
		{
			// Create layer that will hold the main menu
			MyGameTypeMenuLayer = new CCLayer();
			MyGameTypeMenuLayer.Position = MyMainMenuLayer.Position;
			MyGameTypeMenuLayer.Visible = false;
			AddChild(MyGameTypeMenuLayer);

			// Create Top-Left Single-Player Menu Button
			MyGameTypeMenuLayer.AddChild(General.CreateMenu("Single Player", ref MySinglePlayerButton, ref MySinglePlayerMenu, SinglePlayerTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2),
				0.5f));

			// Create Bottom-Left LocalMultiPlayer Menu Button
			MyGameTypeMenuLayer.AddChild(General.CreateMenu("Local MultiPlayer", ref MyLocalMultiPlayerButton, ref MyLocalMultiPlayerMenu, LocalMultiPlayerTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2),
				0.5f));

			// Create Top-Right MultiPlayer Menu Button
			MyGameTypeMenuLayer.AddChild(General.CreateMenu("Online MultiPlayer", ref MyOnlineMultiPlayerButton, ref MyOnlineMultiPlayerMenu, OnlineMultiPlayerTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2),
				0.5f));

			// Create Center Bottom Back Menu Button
			MyGameTypeMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyGameTypeBackButton, ref MyGameTypeBackMenu, GameTypeBackTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// Single Player and Back slide in from the left to the left column, the two multiplayer
		/// buttons from the right to the right column. The last slide, Local at 0.55 s, carries
		/// SetCurrent.
		/// </summary>
		private void ShowGameTypeMenu()
		{
			MyNextMenu = GameMenus.GameMenu_GameType;

			MySinglePlayerMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap + General.MenuButtonHeight);
			MyGameTypeBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);
			MyLocalMultiPlayerMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap + General.MenuButtonHeight);
			MyOnlineMultiPlayerMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);

			AnimateMenu(MySinglePlayerMenu, 0f, true, true);
			AnimateMenu(MyOnlineMultiPlayerMenu, 0.1f, true, false);
			AnimateMenu(MyGameTypeBackMenu, 0.2f, true, true);
			AnimateMenu(MyLocalMultiPlayerMenu, 0.3f, true, false, MenuActions.MenuAction_SetCurrent);

			MyGameTypeMenuLayer.Visible = true;

			MenuManager.Clear();
			// Two-by-two grid: Single above Back on the left, Local above Online on the right.
			MenuManager.MenuItems.Add(MySinglePlayerButton, new MenuManagerItem(MySinglePlayerButton, null, MyLocalMultiPlayerButton, null, MyGameTypeBackButton));
			MenuManager.MenuItems.Add(MyGameTypeBackButton, new MenuManagerItem(MyGameTypeBackButton, null, MyOnlineMultiPlayerButton, MySinglePlayerButton, null));
			MenuManager.MenuItems.Add(MyLocalMultiPlayerButton, new MenuManagerItem(MyLocalMultiPlayerButton, MySinglePlayerButton, null, null, MyOnlineMultiPlayerButton));
			MenuManager.MenuItems.Add(MyOnlineMultiPlayerButton, new MenuManagerItem(MyOnlineMultiPlayerButton, MyGameTypeBackButton, null, MyLocalMultiPlayerButton, null));
			// Registers Back as MenuManager's back item for this page.
			MenuManager.BackItem = MenuManager.MenuItems[MyGameTypeBackButton];
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MySinglePlayerButton]);

			// Switches the hint from Exit to Back and re-anchors the B sprite to the label's new
			// width.
			MyMainExitBackLabel.Text = Translation.Sentences[SentenceDefinitions.Back];
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width - 5f, MyMainControllerASprite.PositionY);
		}

		/// <summary>
		/// Mirror of ShowGameTypeMenu; Local leaves last, at 0.55 s, and triggers ShowNextMenu.
		/// </summary>
		private void HideGameTypeMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MySinglePlayerMenu, 0f, false, false);
			AnimateMenu(MyOnlineMultiPlayerMenu, 0.1f, false, true);
			AnimateMenu(MyGameTypeBackMenu, 0.2f, false, false);
			AnimateMenu(MyLocalMultiPlayerMenu, 0.3f, false, true, MenuActions.MenuAction_ShowNext);
		}
		#endregion

		#region Level Menu
		/// <summary>
		/// Builds the level picker: the Level caption and number on the left half, − and + flanking
		/// them, and Start and Back on the right. ShowLevelMenu replaces the number text.
		/// </summary>
		private void CreateLevelMenu()
		{
			// Create layer that will hold the level menu
			MyLevelMenuLayer = new CCLayer();
			MyLevelMenuLayer.Position = MyMainMenuLayer.Position;
			MyLevelMenuLayer.Visible = false;
			AddChild(MyLevelMenuLayer);

			// Create Level Label
			MyLevelLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Level], "Font.fnt");
			MyLevelLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyLevelLabel.Scale = 0.25f;
			MyLevelMenuLayer.AddChild(MyLevelLabel);

			// Create Level Number Label
			MyLevelNoLabel = new CCLabelBMFont("00", "Font.fnt");
			MyLevelNoLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyLevelNoLabel.Scale = 0.5f;
			MyLevelMenuLayer.AddChild(MyLevelNoLabel);

			// Create Decrease Menu Button
			MyLevelMenuLayer.AddChild(General.CreateMenu("-", ref MyDecreaseButton, ref MyDecreaseMenu, DecreaseTapped,
				new CCSize(MyScreenSize.Width / 8 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));

			// Create Increase Menu Button
			MyLevelMenuLayer.AddChild(General.CreateMenu("+", ref MyIncreaseButton, ref MyIncreaseMenu, IncreaseTapped,
				new CCSize(MyScreenSize.Width / 8 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));

			// Create Start Menu Button
			MyLevelMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Start], ref MyStartButton, ref MyStartMenu, StartTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Back Menu Button
			MyLevelMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyLevelBackButton, ref MyLevelBackMenu, LevelBackTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// Opens the level picker after clamping GameState.CurrentLevel and choosing which arrows
		/// to show.
		/// </summary>
		private void ShowLevelMenu()
		{
			MyNextMenu = GameMenus.GameMenu_Level;

			// The labels start a quarter width off-screen to the left and slide half a width right
			// to x = width/4, the centre of the left half.
			MyLevelLabel.Position = new CCPoint(-MyScreenSize.Width / 4, General.ButtonGap + General.MenuButtonHeight * 1.5f);
			MyLevelNoLabel.Position = new CCPoint(-MyScreenSize.Width / 4, General.ButtonGap + General.MenuButtonHeight);

			// − ends at ButtonGap and + at ButtonGap + 3/8 of the width, each an eighth of the
			// width wide, so the number at width/4 sits between them.
			MyDecreaseMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);
			MyIncreaseMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 8, General.ButtonGap);

			// Back sits above Start on the right half; both enter from off-screen right.
			MyLevelBackMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap + General.MenuButtonHeight);
			MyStartMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);

			// One template serves both labels; the first label gets copies, since an action runs
			// on one node at a time.
			CCEaseSineOut animEnterAction = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(MyScreenSize.Width / 2, 0)));
			CCDelayTime delayAction = new CCDelayTime(0.1f);

			MyLevelLabel.RunAction(new CCSequence(delayAction.Copy() as CCDelayTime, animEnterAction.Copy() as CCEaseSineOut));
			MyLevelNoLabel.RunAction(new CCSequence(delayAction, animEnterAction));

			AnimateMenu(MyIncreaseMenu, 0f, true, true);
			AnimateMenu(MyLevelBackMenu, 0.2f, true, false);
			AnimateMenu(MyStartMenu, 0.3f, true, false);
			// − finishes last, at 0.65 s, and carries SetCurrent.
			AnimateMenu(MyDecreaseMenu, 0.4f, true, true, MenuActions.MenuAction_SetCurrent);

			MyLevelMenuLayer.Visible = true;

			// Keeps a saved level beyond the level count from being shown.
			if (GameState.CurrentLevel > GameState.TotalLevelCount)
			{
				GameState.CurrentLevel = GameState.TotalLevelCount;
			}

			MyLevelNoLabel.Text = GameState.CurrentLevel.ToString("00");

			// Level 1 shows only +. At or beyond the highest unlocked level, or at the level
			// count, only − shows. Anything between shows both. The level 1 test comes first;
			// since LevelsModeTapped opens this page only when HighestLevel is above 1, level 1
			// still offers +.
			if (GameState.CurrentLevel == 1)
			{
				MyIncreaseMenu.Visible = true;
				MyDecreaseMenu.Visible = false;
			}
			else if (GameState.CurrentLevel >= GameState.HighestLevel || GameState.CurrentLevel >= GameState.TotalLevelCount)
			{
				MyIncreaseMenu.Visible = false;
				MyDecreaseMenu.Visible = true;
			}
			else
			{
				MyIncreaseMenu.Visible = true;
				MyDecreaseMenu.Visible = true;
			}

			// Draws the star row with a 0.5 s head start; SetCurrentMenu calls UpdateLevelStars
			// again once the page is current.
			UpdateLevelStars(0.5f);

			MenuManager.Clear();
			// Grid: − sits left of +, + left of Start, and Back above Start; Back and Start also
			// lead left to +. OnMenuChanged redirects focus that lands on a hidden arrow.
			MenuManager.MenuItems.Add(MyIncreaseButton, new MenuManagerItem(MyIncreaseButton, MyDecreaseButton, MyStartButton, null, null));
			MenuManager.MenuItems.Add(MyDecreaseButton, new MenuManagerItem(MyDecreaseButton, null, MyIncreaseButton, null, null));
			MenuManager.MenuItems.Add(MyLevelBackButton, new MenuManagerItem(MyLevelBackButton, MyIncreaseButton, null, null, MyStartButton));
			MenuManager.MenuItems.Add(MyStartButton, new MenuManagerItem(MyStartButton, MyIncreaseButton, null, MyLevelBackButton, null));
			MenuManager.BackItem = MenuManager.MenuItems[MyLevelBackButton];
			// Focus starts on Start, so A begins the chosen level straight away.
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyStartButton]);
		}

		/// <summary>
		/// Mirror of ShowLevelMenu; + leaves last, at 0.65 s, and triggers ShowNextMenu.
		/// </summary>
		private void HideLevelMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			// Slides both labels back half a width to the left after 0.1 s.
			CCEaseSineIn animExitAction = new CCEaseSineIn(new CCMoveBy(0.25f, new CCPoint(-MyScreenSize.Width / 2, 0)));
			CCDelayTime delayAction = new CCDelayTime(0.1f);

			MyLevelLabel.RunAction(new CCSequence(delayAction.Copy() as CCDelayTime, animExitAction.Copy() as CCEaseSineIn));
			MyLevelNoLabel.RunAction(new CCSequence(delayAction, animExitAction));

			AnimateMenu(MyDecreaseMenu, 0f, false, false);
			AnimateMenu(MyLevelBackMenu, 0.2f, false, true);
			AnimateMenu(MyStartMenu, 0.3f, false, true);
			AnimateMenu(MyIncreaseMenu, 0.4f, false, false, MenuActions.MenuAction_ShowNext);

			// Removes the stars at once instead of sliding them out.
			while (MyItems.Count > 0)
			{
				MyItems[0].RemoveFromParentAndCleanup(true);
				MyItems.RemoveAt(0);
			}
		}
		#endregion

		#region Settings Menu
		/// <summary>
		/// Builds settings: a quarter-wide, double-height Back at the far left, Music above Sound
		/// in the second quarter, and Google Play above Credits on the right half. The Music and
		/// Sound captions show the saved state; their tap handlers rewrite them.
		/// </summary>
		private void CreateSettingsMenu()
		{
			// Create layer that will hold the Settings menu
			MySettingsMenuLayer = new CCLayer();
			MySettingsMenuLayer.Position = MyMainMenuLayer.Position;
			MySettingsMenuLayer.Visible = false;
			AddChild(MySettingsMenuLayer);

			MySettingsMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MySettingsBackButton, ref MySettingsBackMenu, SettingsBackTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 0.5f));
			MySettingsMenuLayer.AddChild(General.CreateMenu(GameState.PlayMusic ? Translation.Sentences[SentenceDefinitions.Music] + " : " + Translation.Sentences[SentenceDefinitions.On] :
				Translation.Sentences[SentenceDefinitions.Music] + " : " + Translation.Sentences[SentenceDefinitions.Off], ref MyMusicButton, ref MyMusicMenu, MusicTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.3f));
			MySettingsMenuLayer.AddChild(General.CreateMenu(GameState.PlaySound ? Translation.Sentences[SentenceDefinitions.Sound] + " : " + Translation.Sentences[SentenceDefinitions.On] :
				Translation.Sentences[SentenceDefinitions.Sound] + " : " + Translation.Sentences[SentenceDefinitions.Off], ref MySoundButton, ref MySoundMenu, SoundTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.3f));
			MySettingsMenuLayer.AddChild(General.CreateMenu("Google Play", ref MyScoresButton, ref MyScoresMenu, ScoresTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
			MySettingsMenuLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Credits], ref MyCreditsButton, ref MyCreditsMenu, CreditsTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		private void ShowSettingsMenu()
		{
			MyNextMenu = GameMenus.GameMenu_Settings;

			// Back ends at ButtonGap, Music and Sound at ButtonGap + width/4, and the right column
			// at ButtonGap + width/2.
			MySettingsBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);
			MyMusicMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 4, General.ButtonGap + General.MenuButtonHeight);
			MySoundMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 4, General.ButtonGap);
			MyScoresMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap + General.MenuButtonHeight);
			MyCreditsMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);

			AnimateMenu(MyMusicMenu, 0, true, true);
			AnimateMenu(MyScoresMenu, 0.1f, true, false);
			AnimateMenu(MySoundMenu, 0.2f, true, true);
			AnimateMenu(MyCreditsMenu, 0.3f, true, false);
			AnimateMenu(MySettingsBackMenu, 0.4f, true, true, MenuActions.MenuAction_SetCurrent);

			MySettingsMenuLayer.Visible = true;

			MenuManager.Clear();
			// Back leads right to Music. Music and Sound lead left to Back and right to the Google
			// Play and Credits buttons beside them.
			MenuManager.MenuItems.Add(MySettingsBackButton, new MenuManagerItem(MySettingsBackButton, null, MyMusicButton, null, null));
			MenuManager.MenuItems.Add(MyMusicButton, new MenuManagerItem(MyMusicButton, MySettingsBackButton, MyScoresButton, null, MySoundButton));
			MenuManager.MenuItems.Add(MySoundButton, new MenuManagerItem(MySoundButton, MySettingsBackButton, MyCreditsButton, MyMusicButton, null));
			MenuManager.MenuItems.Add(MyScoresButton, new MenuManagerItem(MyScoresButton, MyMusicButton, null, null, MyCreditsButton));
			MenuManager.MenuItems.Add(MyCreditsButton, new MenuManagerItem(MyCreditsButton, MySoundButton, null, MyScoresButton, null));
			MenuManager.BackItem = MenuManager.MenuItems[MySettingsBackButton];
			// Focus starts on Music rather than Back.
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyMusicButton]);

			MyMainExitBackLabel.Text = Translation.Sentences[SentenceDefinitions.Back];
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width - 5f, MyMainControllerASprite.PositionY);
		}

		/// <summary>
		/// Back leaves first and Music last, at 0.65 s; Music's slide triggers ShowNextMenu.
		/// </summary>
		private void HideSettingsMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MySettingsBackMenu, 0f, false, false);
			AnimateMenu(MyScoresMenu, 0.1f, false, true);
			AnimateMenu(MySoundMenu, 0.2f, false, false);
			AnimateMenu(MyCreditsMenu, 0.3f, false, true);
			AnimateMenu(MyMusicMenu, 0.4f, false, false, MenuActions.MenuAction_ShowNext);
		}
		#endregion

		#region Credits Menu
		/// <summary>
		/// Only the container; ShowCreditsText fills it with one page of lines at a time.
		/// </summary>
		private void CreateCreditsMenu()
		{
			// Create layer that will hold the Credits menu
			MyCreditsLayer = new CCLayer();
			MyCreditsLayer.Position = MyMainMenuLayer.Position;
			MyCreditsLayer.Visible = false;
			AddChild(MyCreditsLayer);
		}

		/// <summary>
		/// Opens credits without a slide. It sets MyCurrentMenu itself so taps and B work at once,
		/// clears pad focus and hides the A Select hint, since nothing on this page is selectable.
		/// </summary>
		private void ShowCreditsMenu()
		{
			MyCurrentMenu = GameMenus.GameMenu_Credits;

			MyCreditsCurrentLine = -1;
			ShowCreditsText(null);

			MyCreditsLayer.Visible = true;

			MenuManager.Clear();
			MyMainControllerASprite.Visible = false;
			MyMainSelectLabel.Visible = false;
		}

		/// <summary>
		/// Closes credits. Children are removed with cleanup and pending actions stopped, then
		/// ShowNextMenu runs straight away, so settings slides in without an exit slide first.
		/// </summary>
		private void HideCreditsMenu()
		{
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			// Clear only drops the references; the labels themselves are removed with the layer's
			// children on the next line.
			MyItems.Clear();
			MyCreditsLayer.RemoveAllChildrenWithCleanup(true);
			// Cancels the layer's pending 4 s call to ShowCreditsText, so no new page appears
			// after leaving.
			MyCreditsLayer.StopAllActions();
			MyCreditsLayer.Visible = false;

			ShowNextMenu(null);

			// Restores the hints hidden in ShowCreditsMenu, on platforms other than mobile.
			MyMainControllerASprite.Visible = !General.IsMobile;
			MyMainSelectLabel.Visible = !General.IsMobile;
		}

		/// <summary>
		/// Shows the next credits page and schedules itself again 4 s later. CreditsText is read as
		/// pages of lines separated by "#" entries, wrapping to the start after the last entry, so
		/// the credits loop until the player leaves. The text must contain a "#" or the read loop
		/// does not end.
		/// </summary>
		private void ShowCreditsText(CCNode sender)
		{
			// Removes the previous page's labels, or any level stars still registered.
			while (MyItems.Count > 0)
			{
				MyItems[0].RemoveFromParentAndCleanup(true);
				MyItems.RemoveAt(0);
			}

			const float lineScale = 0.5f;
			float linesHeight = 0f;

			// Its parity picks the side each line enters from: even from the left, odd from the
			// right. It starts at the index before the page; on the first page −1 % 2 is −1 in C#,
			// so the first line enters from the right.
			int lastCreditsLine = MyCreditsCurrentLine;

			while (true)
			{
				MyCreditsCurrentLine++;

				if (MyCreditsCurrentLine >= Translation.CreditsText.Length) MyCreditsCurrentLine = 0;

				string creditsLine = Translation.CreditsText[MyCreditsCurrentLine];

				// The separator itself is not shown; the next page starts after it.
				if (creditsLine == "#") break;

				CCLabelBMFont tItem = new CCLabelBMFont(creditsLine, "Font.fnt");
				MyItems.Add(tItem);

				linesHeight += tItem.ContentSize.Height * lineScale;
			}

			// Lines are stacked downward from ButtonGap plus the page's total scaled height, so
			// the last line's bottom sits at ButtonGap.
			float nextY = General.ButtonGap + linesHeight;
			int index = 0;

			foreach (CCLabelBMFont item in MyItems)
			{
				// The z order is the line's y, so higher lines draw above lower ones.
				MyCreditsLayer.AddChild(item, (int)nextY);

				// Anchored at top centre and started half a width off one side; the 1 s move of
				// one screen width ends every line at the centre, width/2.
				item.Position = new CCPoint(lastCreditsLine % 2 == 0 ? -MyScreenSize.Width / 2 : MyScreenSize.Width * 3 / 2, nextY);
				item.Visible = false;

				item.AnchorPoint = new CCPoint(0.5f, 1f);
				item.Scale = lineScale;

				// Line i appears after 0.1·i s, slides for 1 s, waits 2 − 0.1·i s and fades for 1
				// s. Every line therefore ends its fade at 4 s: for i = 3, 0.3 + 1 + 1.7 + 1 = 4.
				// That matches the layer's 4 s delay below.
				CCDelayTime delayAction = new CCDelayTime(0.1f * index);
				CCShow showAction = new CCShow();
				CCEaseSineOut moveAction = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(lastCreditsLine % 2 == 0 ? MyScreenSize.Width : -MyScreenSize.Width, 0f)));
				CCDelayTime fadeOutDelayAction = new CCDelayTime(4f - 0.1f * index - 1f - 1f);
				CCFadeTo fadeOutAction = new CCFadeTo(1f, 0);

				CCSequence actionSequence = new CCSequence(delayAction, showAction, moveAction, fadeOutDelayAction, fadeOutAction);
				item.RunAction(actionSequence);

				nextY -= item.ContentSize.Height * lineScale;
				index++;

				// Blank lines do not flip the side, so the alternation counts visible lines only.
				if (item.Text != " ") lastCreditsLine++;
			}

			// The next page comes 4 s later, just as this page has faded out.
			CCDelayTime delayActionFinal = new CCDelayTime(4f);
			CCCallFuncN callAction = new CCCallFuncN(ShowCreditsText);
			MyCreditsLayer.RunAction(new CCSequence(delayActionFinal, callAction));
		}

		/// <summary>
		/// Back from credits: plays the click, targets settings and closes credits immediately.
		/// </summary>
		private void CreditsBackTapped()
		{
			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Settings;
			HideCreditsMenu();
		}
		#endregion

		#region Tapped Events
		/// <summary>
		/// Toggles music, saves the setting, rewrites the button's captions and starts or stops the
		/// menu track to match.
		/// </summary>
		private void MusicTapped(CCMenuItem sender)
		{
			// Ignores the tap while pages are changing; most tap handlers below open with the same
			// guard.
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			// The click above was played before the toggle, under the sound setting, which this
			// does not change.
			GameState.PlayMusic = !GameState.PlayMusic;
			GameState.SaveSettings();
			// The captions live in named children of the button, a normal and a selected layer
			// with a label each. Both are rewritten so the button shows the same text whether
			// focused or not.
			CCLayerColor selectedLayer = (CCLayerColor)MyMusicButton.GetChildByName("SelectedLayer");
			CCLabelBMFont selectedLabel = (CCLabelBMFont)selectedLayer.GetChildByName("SelectedLabel");

			CCLayerColor normalLayer = (CCLayerColor)MyMusicButton.GetChildByName("NormalLayer");
			CCLabelBMFont normalLabel = (CCLabelBMFont)normalLayer.GetChildByName("NormalLabel");

			normalLabel.Text = GameState.PlayMusic ? Translation.Sentences[SentenceDefinitions.Music] + " : " + Translation.Sentences[SentenceDefinitions.On] :
				Translation.Sentences[SentenceDefinitions.Music] + " : " + Translation.Sentences[SentenceDefinitions.Off];
			selectedLabel.Text = normalLabel.Text;

			// Turning music on restarts the menu track unless GameState.PlaysIPodMusic is set;
			// turning it off stops any playing track.
			if (GameState.PlayMusic && !GameState.PlaysIPodMusic)
			{
				CCSimpleAudioEngine.SharedEngine.PlayBackgroundMusic("Menu", true);
			}
			else if (CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying())
			{
				CCSimpleAudioEngine.SharedEngine.StopBackgroundMusic();
			}
		}

		/// <summary>
		/// Toggles sound effects the way MusicTapped toggles music.
		/// </summary>
		private void SoundTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			// The click uses the setting from before the toggle, so turning sound off still clicks
			// and turning it on does not.
			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			GameState.PlaySound = !GameState.PlaySound;
			GameState.SaveSettings();
			CCLayerColor selectedLayer = (CCLayerColor)MySoundButton.GetChildByName("SelectedLayer");
			CCLabelBMFont selectedLabel = (CCLabelBMFont)selectedLayer.GetChildByName("SelectedLabel");

			CCLayerColor normalLayer = (CCLayerColor)MySoundButton.GetChildByName("NormalLayer");
			CCLabelBMFont normalLabel = (CCLabelBMFont)normalLayer.GetChildByName("NormalLabel");

			normalLabel.Text = GameState.PlaySound ? Translation.Sentences[SentenceDefinitions.Sound] + " : " + Translation.Sentences[SentenceDefinitions.On] :
				Translation.Sentences[SentenceDefinitions.Sound] + " : " + Translation.Sentences[SentenceDefinitions.Off];
			selectedLabel.Text = normalLabel.Text;
		}

		/// <summary>
		/// Opens a chooser for achievements or leaderboards, first signing the user in when needed.
		/// </summary>
		private void ScoresTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			// When signed out, the tap only starts sign-in; the user taps again afterwards to
			// reach the chooser.
			if (OnlineManager.GetUserSignInState() == UserSignInState.SignedOut)
			{
				OnlineManager.SignInUser();
				return;
			}

			// The director stays paused while the dialog is open and resumes when it returns.
			CCDirector.SharedDirector.Pause();

			// The dialog is awaited on a thread-pool task, so the tap handler returns at once.
			Task.Run(async () =>
			{
				int? tButton = await MessageBox.Show("Google Play", Translation.Sentences[SentenceDefinitions.ScoresMessageBoxDescription],
					new string[] { Translation.Sentences[SentenceDefinitions.Achievements], Translation.Sentences[SentenceDefinitions.LeaderBoards],
					Translation.Sentences[SentenceDefinitions.Back]});

				CCDirector.SharedDirector.Resume();

				// null means no button index came back; 0 is Achievements, 1 Leaderboards, and 2,
				// Back, does nothing.
				if (tButton == null) return;

				if (tButton == 0)
				{
					OnlineManager.ShowAchievements();
				}
				else if (tButton == 1)
				{
					OnlineManager.ShowLeaderboards();
				}
			});
		}
        #endregion

        #region Settings Sub-Menu Tapped
		/// <summary>
		/// Leaves settings for the main page.
		/// </summary>
		private void SettingsBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Main;
			HideSettingsMenu();
		}

		/// <summary>
		/// Leaves settings for credits; ShowNextMenu then opens the credits page.
		/// </summary>
		private void CreditsTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Credits;
			HideSettingsMenu();
		}
		#endregion

		#region Play Sub-Menu Tapped
		/// <summary>
		/// Desktop Play: leaves the main page for the game type page.
		/// </summary>
		private void PlayTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_GameType;
			HideMainMenu();
		}
		#endregion

		#region Settings Tapped
		/// <summary>
		/// Leaves the main page for settings.
		/// </summary>
		private void SettingsTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Settings;
			HideMainMenu();
		}
		#endregion

		#region Store Sub-Menu Tapped
		/// <summary>
		/// Leaves the main page for the store's first page.
		/// </summary>
		private void StoreTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_MainStore;
			HideMainMenu();
		}
		#endregion

		#region Game Type Sub-Menu Tapped
		/// <summary>
		/// Records the game type before leaving, since later pages and CreatePlayerSprites branch
		/// on GameState.GameType.
		/// </summary>
		private void SinglePlayerTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.GameType = GameTypes.SinglePlayer;
			MyNextMenu = GameMenus.GameMenu_SinglePlayerMode;
			HideGameTypeMenu();
		}

		/// <summary>
		/// Online games share the multiplayer mode page with local ones; ShowMatchMakingMenu later
		/// branches on the type recorded here.
		/// </summary>
		private void OnlineMultiPlayerTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.GameType = GameTypes.OnlineMultiPlayer;
			MyNextMenu = GameMenus.GameMenu_MultiPlayerMode;
			HideGameTypeMenu();
		}

		/// <summary>
		/// Same as the online handler except for the recorded type.
		/// </summary>
		private void LocalMultiPlayerTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.GameType = GameTypes.LocalMultiPlayer;
			MyNextMenu = GameMenus.GameMenu_MultiPlayerMode;
			HideGameTypeMenu();
		}

		/// <summary>
		/// Back from the game type page to the main page.
		/// </summary>
		private void GameTypeBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Main;
			HideGameTypeMenu();
		}
		#endregion

		#region Level sub menu tapped
		/// <summary>
		/// Steps to the next level, hides + when that level is the highest unlocked or the last,
		/// and redraws the star row without delay.
		/// </summary>
		private void IncreaseTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.CurrentLevel++;

			MyLevelNoLabel.Text = GameState.CurrentLevel.ToString("00");

			// For example, with HighestLevel 5, stepping from 4 to 5 hides + and moves focus to
			// Start, so pad focus does not stay on a hidden button.
			if (GameState.CurrentLevel == GameState.HighestLevel || GameState.CurrentLevel == GameState.TotalLevelCount)
			{
				MyIncreaseMenu.Visible = false;
				MenuManager.SetCurrentItem(MenuManager.MenuItems[MyStartButton]);
			}
			else
			{
				MyIncreaseMenu.Visible = true;
			}

			MyDecreaseMenu.Visible = true;
			UpdateLevelStars(0f);
		}

		/// <summary>
		/// Steps back one level; at level 1 it hides − and moves focus to Start. + is shown again
		/// after any step down.
		/// </summary>
		private void DecreaseTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.CurrentLevel--;

			MyLevelNoLabel.Text = GameState.CurrentLevel.ToString("00");

			if (GameState.CurrentLevel == 1)
			{
				MyDecreaseMenu.Visible = false;
				MenuManager.SetCurrentItem(MenuManager.MenuItems[MyStartButton]);
			}
			else
			{
				MyDecreaseMenu.Visible = true;
			}

			MyIncreaseMenu.Visible = true;
			UpdateLevelStars(0f);
		}

		/// <summary>
		/// Starts the chosen level; Changing and the moving state block further taps and pad input.
		/// </summary>
		private void StartTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			MyCurrentMenu = GameMenus.GameMenu_Changing;
			MyMenuState = MenuStates.Menu_MovingToGameScene;

			RunGameEntryAnimation();
		}

		/// <summary>
		/// Mobile reaches the picker from the main page and other platforms from the single-player
		/// mode page, so Back returns to the matching one.
		/// </summary>
		private void LevelBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = General.IsMobile ? GameMenus.GameMenu_Main : GameMenus.GameMenu_SinglePlayerMode;
			HideLevelMenu();
		}

		/// <summary>
		/// Leaves the menu. It builds the player list, fades the cover in above everything over 0.5
		/// s, holds for 0.5 s and then calls MoveToGameScene, while FadeOutMusic lowers the music
		/// each frame.
		/// </summary>
		private void RunGameEntryAnimation()
		{
			// No button keeps pad focus during the fade.
			MenuManager.Clear();
			CreatePlayerSprites();
			// Detaches the scene from KMultiPlayer's callback before the fade begins.
			KMultiPlayer.Callback = null;

			MyFadeLayer.Visible = true;
			// Raised to z 10000 so it covers the menu layers added after it, which it sat beneath
			// during the intro.
			ReorderChild(MyFadeLayer, 10000);
			// Runs every frame until the music has faded out.
			Schedule(FadeOutMusic);

			CCFadeIn fadeInAction = new CCFadeIn(0.5f);
			CCDelayTime delayAction = new CCDelayTime(0.5f);
			CCCallFuncN entryEndAction = new CCCallFuncN(MoveToGameScene);
			CCSequence actionSequence = new CCSequence(fadeInAction, delayAction, entryEndAction);
			MyFadeLayer.RunAction(actionSequence);
		}

		/// <summary>
		/// Fills GameState.Players, keyed by player number, according to the game type.
		/// </summary>
		private void CreatePlayerSprites()
		{
			GameState.Players.Clear();

			switch (GameState.GameType)
			{
				// One hero, keyed by the pad that pressed A or Start at the prompt.
				case GameTypes.SinglePlayer:
					{
						HeroSprite tHeroSprite = new HeroSprite();
						tHeroSprite.PlayerNo = (int)MenuManager.PrimaryPlayerIndex;
						GameState.Players.Add(tHeroSprite.PlayerNo, tHeroSprite);
					}

					break;

				// One hero per connected pad in slots 0 to 3, keyed by slot and named in slot
				// order. With pads in slots 0 and 2, keys 0 and 2 are named Player 1 and Player 2.
				case GameTypes.LocalMultiPlayer:
					{
						int playerCounter = 0;

						for (int i = 0; i < 4; i++)
						{
							GamePadCapabilities padCaps = GamePad.GetCapabilities(i);

							if (padCaps.IsConnected)
							{
								playerCounter++;
								HeroSprite tHeroSprite = new HeroSprite();
								tHeroSprite.PlayerName = "Player " + playerCounter;
								tHeroSprite.PlayerNo = i;
								GameState.Players.Add(i, tHeroSprite);
							}
						}
					}

					break;

				// One hero per player in the Photon room, keyed by actor number and named by
				// nickname.
				case GameTypes.OnlineMultiPlayer:
					{
						var tPlayers = KMultiPlayer.Players.Values.ToList();
						for (int i = 0; i < tPlayers.Count; i++)
						{
							var tPlayer = tPlayers[i];
							HeroSprite tHeroSprite = new HeroSprite();
							tHeroSprite.PlayerName = tPlayer.NickName;
							tHeroSprite.PlayerNo = tPlayer.ActorNumber;
							GameState.Players.Add(tHeroSprite.PlayerNo, tHeroSprite);
						}
					}

					break;
			}
		}

		/// <summary>
		/// Redraws the star row under the level number, with as many stars as
		/// GameState.GetLevelStarCount returns; each star pops in after delay + 0.1·i s.
		/// </summary>
		private void UpdateLevelStars(float delay)
		{
			// Remove previously added stars

			while (MyItems.Count > 0)
			{
				MyItems[0].RemoveFromParentAndCleanup(true);
				MyItems.RemoveAt(0);
			}

			CCSpriteFrame tMediumStarFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Star_Medium.png");

			int tLevelStarCount = GameState.GetLevelStarCount();
			// Stars end at half scale, so each is half a frame wide. Starting (n − 1)/4 frame
			// widths left of the label and stepping half a width centres the row on it: with 3
			// stars and a 64-wide frame the offsets are −32, 0 and +32. The label's x is read as
			// it stands now, so during its slide-in the row targets the start position;
			// SetCurrentMenu redraws the row after the label arrives.
			float tPosX = MyLevelNoLabel.Position.X - (tLevelStarCount - 1) * tMediumStarFrame.Rect.Size.Width / 4f;

			for (int i = 1; i <= tLevelStarCount; i++)
			{
				CCSprite starSprite = new CCSprite(tMediumStarFrame);
				// Each star starts at a tenth of its size at width/4 and grows to half scale while
				// moving to its slot in 0.1 s.
				starSprite.Position = new CCPoint(MyScreenSize.Width / 4f, General.ButtonGap + General.MenuButtonHeight / 2);
				starSprite.Visible = false;
				starSprite.Scale = 0.1f;

				CCDelayTime delayAction = new CCDelayTime(delay + 0.1f * i);
				CCShow showAction = new CCShow();
				CCEaseSineOut scaleAction = new CCEaseSineOut(new CCScaleTo(0.1f, 0.5f));
				CCEaseSineOut moveAction = new CCEaseSineOut(new CCMoveTo(0.1f, new CCPoint(tPosX, starSprite.PositionY)));

				CCSequence actionSequence = new CCSequence(delayAction, showAction, new CCSpawn(scaleAction, moveAction));

				starSprite.RunAction(actionSequence);

				MyItems.Add(starSprite);
				MyLevelMenuLayer.AddChild(starSprite);

				tPosX += tMediumStarFrame.Rect.Size.Width / 2f;
			}
		}
		#endregion

		#region Store Sub-Menu 
		/// <summary>
		/// Builds the store's first page. Decals is two rows high once ads are removed, since
		/// Remove Ads then no longer takes the lower row.
		/// </summary>
		private void CreateMainStoreMenu()
		{
			// Create layer that will hold the main menu
			MyStoreMainLayer = new CCLayer();
			MyStoreMainLayer.Position = MyMainMenuLayer.Position;
			MyStoreMainLayer.Visible = false;
			AddChild(MyStoreMainLayer);

			// Create Top-Left Decals Menu Button
			MyStoreMainLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Decals], ref MyDecalsButton, ref MyDecalsMenu, DecalsTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight * (GameState.RemoveAds ? 2 : 1) - General.ButtonGap * 2), 0.5f));

			// Create Bottom-Left RemoveAds Menu Button
			MyStoreMainLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.RemoveAds], ref MyRemoveAdsButton, ref MyRemoveAdsMenu, RemoveAdsTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Top-Right PowerOrbs Menu Button
			MyStoreMainLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.PowerOrbs], ref MyPowerOrbsButton, ref MyPowerOrbsMenu, PowerOrbsTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.3f));

			// Create Middle-Right RestorePurchases Menu Button
			MyStoreMainLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.RestorePurchases], ref MyRestorePurchasesButton, ref MyRestorePurchasesMenu, RestorePurchasesTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.3f));

			// Create Bottom-Right Back Menu Button
			MyStoreMainLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyStoreMainBackButton, ref MyStoreMainBackMenu, StoreBackTapped,
				new CCSize(MyScreenSize.Width / 4 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 0.5f));

			// Create Orb Count Sprite
			MyStoreOrbCountSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Orb.png"));
			// The orb balance widgets go on the band, not this layer, so they stay in place while
			// store pages slide and remain visible across both store pages.
			MyStoreOrbCountSprite.AnchorPoint = CCPoint.Zero;
			MyStoreOrbCountSprite.Position = new CCPoint(General.ButtonGap * 2, General.MenuButtonHeight * 2);
			MyStoreOrbCountSprite.Visible = false;
			MyMenuBackLayer.AddChild(MyStoreOrbCountSprite);

			// Create Orb Count Label
			MyStoreOrbCountLabel = new CCLabelBMFont("0", "Font.fnt");
			MyStoreOrbCountLabel.Scale = 0.25f;
			MyStoreOrbCountLabel.AnchorPoint = CCPoint.Zero;
			MyStoreOrbCountLabel.Visible = false;
			MyStoreOrbCountLabel.Position = new CCPoint(General.ButtonGap * 4f + MyStoreOrbCountSprite.ContentSize.Width, MyStoreOrbCountSprite.PositionY);
			MyMenuBackLayer.AddChild(MyStoreOrbCountLabel);
		}

		/// <summary>
		/// Places and slides in the store buttons, registers pad navigation around the optional
		/// Remove Ads button and shows the current orb balance.
		/// </summary>
		private void ShowMainStoreMenu()
		{
			MyNextMenu = GameMenus.GameMenu_MainStore;

			// With ads on, Decals sits in the upper row above Remove Ads; with them removed it
			// takes the lower row at double height.
			MyDecalsMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap + (!GameState.RemoveAds ? General.MenuButtonHeight : 0));
			MyRemoveAdsMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);
			// Power Orbs sits above Restore Purchases in the second quarter, and Back is a
			// double-height button in the first.
			MyPowerOrbsMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 4, General.ButtonGap + General.MenuButtonHeight);
			MyRestorePurchasesMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 4, General.ButtonGap);
			MyStoreMainBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);

			AnimateMenu(MyPowerOrbsMenu, 0, true, true);
			AnimateMenu(MyRestorePurchasesMenu, 0.1f, true, true);
			AnimateMenu(MyDecalsMenu, 0.2f, true, false);

			// With ads removed, Back moves up to the 0.3 s slot so it is still the last to finish
			// and carries SetCurrent.
			if (GameState.RemoveAds)
			{
				MyRemoveAdsMenu.Visible = false;
				AnimateMenu(MyStoreMainBackMenu, 0.3f, true, true, MenuActions.MenuAction_SetCurrent);
			}
			else
			{
				AnimateMenu(MyRemoveAdsMenu, 0.3f, true, false);
				AnimateMenu(MyStoreMainBackMenu, 0.4f, true, true, MenuActions.MenuAction_SetCurrent);
			}

			MyStoreMainLayer.Visible = true;

			MenuManager.Clear();
			MenuManager.MenuItems.Add(MyStoreMainBackButton, new MenuManagerItem(MyStoreMainBackButton, null, MyPowerOrbsButton, null, null));
			MenuManager.MenuItems.Add(MyPowerOrbsButton, new MenuManagerItem(MyPowerOrbsButton, MyStoreMainBackButton, MyDecalsButton, null, 
				MyRestorePurchasesButton));
			// Restore Purchases leads right to Remove Ads, or to Decals when that button is gone.
			MenuManager.MenuItems.Add(MyRestorePurchasesButton, new MenuManagerItem(MyRestorePurchasesButton, MyStoreMainBackButton, 
				GameState.RemoveAds ? MyDecalsButton : MyRemoveAdsButton, MyPowerOrbsButton, null));
			MenuManager.MenuItems.Add(MyDecalsButton, new MenuManagerItem(MyDecalsButton, MyPowerOrbsButton, null, null, 
				GameState.RemoveAds ? null : MyRemoveAdsButton));

			if (!GameState.RemoveAds)
			{
				MenuManager.MenuItems.Add(MyRemoveAdsButton, new MenuManagerItem(MyRemoveAdsButton, MyRestorePurchasesButton, null, 
					MyDecalsButton, null));
			}

			MenuManager.BackItem = MenuManager.MenuItems[MyStoreMainBackButton];
			// Focus starts on Decals.
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyDecalsButton]);

			MyMainExitBackLabel.Text = Translation.Sentences[SentenceDefinitions.Back];
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width - 5f, 
				MyMainControllerASprite.PositionY);

			// Refreshed on each visit; ShowNextMenu hides the balance only when going back to the
			// main page.
			MyStoreOrbCountLabel.SetString(GameState.GetTotalOrbCount().ToString());
			MyStoreOrbCountLabel.Visible = true;
			MyStoreOrbCountSprite.Visible = true;
		}

		/// <summary>
		/// Mirror of ShowMainStoreMenu with reversed delays; Power Orbs, at 0.55 s, is the last out
		/// and triggers ShowNextMenu.
		/// </summary>
		private void HideMainStoreMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MyPowerOrbsMenu, 0.3f, false, false, MenuActions.MenuAction_ShowNext);
			AnimateMenu(MyRestorePurchasesMenu, 0.2f, false, false);
			AnimateMenu(MyDecalsMenu, 0.1f, false, true);

			if (GameState.RemoveAds)
			{
				AnimateMenu(MyStoreMainBackMenu, 0f, false, false);
			}
			else
			{
				AnimateMenu(MyRemoveAdsMenu, 0.2f, false, true);
				AnimateMenu(MyStoreMainBackMenu, 0f, false, false);
			}
		}
        #endregion

        #region Store Sub-Menu Events
        /// <summary>
        /// Builds the item browser: the preview and labels centred, Back and &lt; on the left, &gt;
        /// and Buy/Select on the right. The label texts are placeholders until UpdateStoreMenuItem
        /// sets them.
        /// </summary>
        private void CreateSubStoreMenu()
		{
			// Create layer that will hold the Store Sub menu
			MyStoreSubLayer = new CCLayer();
			MyStoreSubLayer.Position = MyMainMenuLayer.Position;
			MyStoreSubLayer.Visible = false;
			AddChild(MyStoreSubLayer);

			// Create item name label
			MyStoreItemNameLabel = new CCLabelBMFont("Store Item", "Font.fnt");
			MyStoreItemNameLabel.Scale = 0.25f;
			MyStoreItemNameLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyStoreItemNameLabel.Visible = false;
			MyStoreSubLayer.AddChild(MyStoreItemNameLabel);

			// Create item description label
			MyStoreItemDescriptionLabel = new CCLabelBMFont("100 Orbs", "Font.fnt");
			MyStoreItemDescriptionLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyStoreItemDescriptionLabel.Scale = 0.25f;
			MyStoreItemDescriptionLabel.Visible = false;
			MyStoreSubLayer.AddChild(MyStoreItemDescriptionLabel);

			// Create Selected Item Sprite
			MyStoreSelectedItemSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("SelectedItem_Check.png"));
			MyStoreSelectedItemSprite.Visible = false;
			MyStoreSubLayer.AddChild(MyStoreSelectedItemSprite);

			// Create Store Sub Previous Item Menu Button
			MyStoreSubLayer.AddChild(General.CreateMenu("<", ref MyStoreSubPreviousItemButton, ref MyStoreSubPreviousItemMenu, SubStorePreviousTapped,
				new CCSize(MyScreenSize.Width / 8 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));

			// Create Store Sub Next Item Menu Button
			MyStoreSubLayer.AddChild(General.CreateMenu(">", ref MyStoreSubNextItemButton, ref MyStoreSubNextItemMenu, SubStoreNextTapped,
				new CCSize(MyScreenSize.Width / 8 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));

			// Create Store Sub Buy/Select Item Menu Button
			MyStoreSubLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Buy], ref MyStoreSubBuySelectButton, ref MyStoreSubBuySelectMenu, 
				SubStoreBuySelectTapped,
				new CCSize(MyScreenSize.Width * 3 / 16 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 0.5f));

			// Create Store Sub Back Item Menu Button
			MyStoreSubLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyStoreSubBackButton, ref MyStoreSubBackMenu, SubStoreBackTapped,
				new CCSize(MyScreenSize.Width * 3 / 16 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// Opens the item browser at the first item of the chosen category.
		/// </summary>
		private void ShowSubStoreMenu()
		{
			MyCurrentStoreItemIndex = 0;
			UpdateStoreMenuItem();

			MyNextMenu = GameMenus.GameMenu_SubStore;

			MyStoreItemNameLabel.Position = new CCPoint(MyScreenSize.Width / 2, General.ButtonGap + General.MenuButtonHeight * 1.75f);
			MyStoreItemDescriptionLabel.Position = new CCPoint(MyScreenSize.Width / 2, General.ButtonGap * 15);
			// End positions as fractions of the width: Back 0–3/16, < 3/16–5/16, > 11/16–13/16 and
			// Buy 13/16–1, leaving the middle for the preview.
			MyStoreSubBuySelectMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width * 21f / 16, General.ButtonGap);
			MyStoreSubNextItemMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width * 19f / 16, General.ButtonGap);
			MyStoreSubPreviousItemMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width * 5f / 16, General.ButtonGap);
			MyStoreSubBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);
			// The check mark sits 96 to the right of centre, beside the preview.
			MyStoreSelectedItemSprite.Position = new CCPoint(MyScreenSize.Width / 2 + 96, General.ButtonGap + General.MenuButtonHeight * 1.5f);

			MyStoreItemNameLabel.Visible = true;
			MyStoreItemDescriptionLabel.Visible = true;

			AnimateMenu(MyStoreSubNextItemMenu, 0, true, false);
			AnimateMenu(MyStoreSubPreviousItemMenu, 0.1f, true, true);
			AnimateMenu(MyStoreSubBuySelectMenu, 0.2f, true, false);
			AnimateMenu(MyStoreSubBackMenu, 0.3f, true, true, MenuActions.MenuAction_SetCurrent);

			MyStoreSubLayer.Visible = true;

			MenuManager.Clear();
			// A single row chained left to right: Back, <, >, Buy. Focus starts on Buy.
			MenuManager.MenuItems.Add(MyStoreSubBuySelectButton, new MenuManagerItem(MyStoreSubBuySelectButton, MyStoreSubNextItemButton, null, null, null));
			MenuManager.MenuItems.Add(MyStoreSubNextItemButton, new MenuManagerItem(MyStoreSubNextItemButton, MyStoreSubPreviousItemButton, MyStoreSubBuySelectButton, null, null));
			MenuManager.MenuItems.Add(MyStoreSubPreviousItemButton, new MenuManagerItem(MyStoreSubPreviousItemButton, MyStoreSubBackButton, MyStoreSubNextItemButton, null, null));
			MenuManager.MenuItems.Add(MyStoreSubBackButton, new MenuManagerItem(MyStoreSubBackButton, null, MyStoreSubPreviousItemButton, null, null));
			MenuManager.BackItem = MenuManager.MenuItems[MyStoreSubBackButton];
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyStoreSubBuySelectButton]);

			MyMainExitBackLabel.Text = Translation.Sentences[SentenceDefinitions.Back];
			MyMainControllerBSprite.Position = new CCPoint(MyMainExitBackLabel.PositionX - MyMainExitBackLabel.Scale * MyMainExitBackLabel.ContentSize.Width - 5f, 
				MyMainControllerASprite.PositionY);
		}

		/// <summary>
		/// Slides the browser out, hides its labels and check mark, and removes the preview so the
		/// next visit builds a new one.
		/// </summary>
		private void HideStoreSubMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			// < leaves last, at 0.55 s, and triggers ShowNextMenu.
			AnimateMenu(MyStoreSubPreviousItemMenu, 0.3f, false, false, MenuActions.MenuAction_ShowNext);
			AnimateMenu(MyStoreSubNextItemMenu, 0.2f, false, true);
			AnimateMenu(MyStoreSubBuySelectMenu, 0.1f, false, true);
			AnimateMenu(MyStoreSubBackMenu, 0f, false, false);

			MyStoreItemNameLabel.Visible = false;
			MyStoreItemDescriptionLabel.Visible = false;
			MyStoreSelectedItemSprite.Visible = false;

			if (MyStoreItemSprite != null)
			{
				MyStoreItemSprite.RemoveFromParentAndCleanup(true);
				MyStoreItemSprite = null;
			}
		}

		/// <summary>
		/// Shows the item at the current category and index. It sets the caption and description,
		/// builds a new preview that pops in, updates the check mark and the Buy/Select caption for
		/// the item's type and ownership, and decides whether &lt; and &gt; are offered.
		/// </summary>
		private void UpdateStoreMenuItem()
		{
			StoreItem tStoreItem = GameState.StoreItems[MyCurrentStoreCategory][MyCurrentStoreItemIndex];

			MyStoreItemNameLabel.SetString(tStoreItem.Name);
			MyStoreItemDescriptionLabel.SetString(tStoreItem.Description);

			// The old preview is removed from the layer, or only cleaned up if already detached,
			// before a new one replaces it.
			if (MyStoreItemSprite != null)
			{
				if (MyStoreItemSprite.Parent != null)
				{
					MyStoreItemSprite.RemoveFromParent();
				}
				else
				{
					MyStoreItemSprite.Cleanup();
				}

				MyStoreItemSprite = null;
			}

			MyStoreItemSprite = new CCSprite();

			// Decals are previewed on the hero: a hero sprite rocking ±50° forever, with the
			// decal's _Big frame centred on it at quarter scale. The entry with no icon shows the
			// bare hero.
			if (tStoreItem.ItemType == StoreItemType.GameItem && MyCurrentStoreCategory == StoreItemCategory.Decals)
			{
				MyStoreItemSprite.DisplayFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Hero.png");

				CCEaseSineOut firstTurnOutAction = new CCEaseSineOut(new CCRotateBy(1f, -50));
				CCEaseSineIn firstTurnInAction = new CCEaseSineIn(new CCRotateBy(1f, 50));
				CCEaseSineOut secondTurnOutAction = new CCEaseSineOut(new CCRotateBy(1f, 50));
				CCEaseSineIn secondTurnInAction = new CCEaseSineIn(new CCRotateBy(1f, -50));
				CCRepeatForever foreverAction = new CCRepeatForever(new CCSequence(firstTurnOutAction, firstTurnInAction, secondTurnOutAction, secondTurnInAction));
				MyStoreItemSprite.RunAction(foreverAction);

				if (tStoreItem.Icon != string.Empty)
				{
					// The big variant's name is derived by replacing .png, so Skull_3.png becomes
					// Skull_3_Big.png.
					CCSprite tStoreItemIconSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(tStoreItem.Icon.Replace(".png", "_Big.png")));
					tStoreItemIconSprite.Scale = 0.25f;
					tStoreItemIconSprite.Position = new CCPoint(MyStoreItemSprite.ContentSize.Width / 2, MyStoreItemSprite.ContentSize.Height / 2);
					MyStoreItemSprite.AddChild(tStoreItemIconSprite);
				}
			}
			else
			{
				MyStoreItemSprite.DisplayFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(tStoreItem.Icon);
			}

			MyStoreItemSprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyStoreItemSprite.Position = new CCPoint(MyScreenSize.Width / 2, General.MenuButtonHeight);
			MyStoreSubLayer.AddChild(MyStoreItemSprite);

			if (MyCurrentStoreCategory == StoreItemCategory.Decals)
			{
				MyStoreSelectedItemSprite.Visible = (GameState.CurrentDecalId == tStoreItem.Id);
			}
			else
			{
				MyStoreSelectedItemSprite.Visible = false;
			}

			MyStoreItemSprite.Scale = 0f;

			// Pops from 0 to 4× for decals and to 1× for power-orb icons, in 0.1 s.
			CCEaseSineOut scaleAction = new CCEaseSineOut(new CCScaleTo(0.1f, MyCurrentStoreCategory == StoreItemCategory.Decals ? 4f : 1f));
			MyStoreItemSprite.RunAction(scaleAction);

			// Same named children as in MusicTapped; both captions are set so the button reads the
			// same whether focused or not.
			CCLayerColor selectedLayer = (CCLayerColor)MyStoreSubBuySelectButton.GetChildByName("SelectedLayer");
			CCLayerColor normalLayer = (CCLayerColor)MyStoreSubBuySelectButton.GetChildByName("NormalLayer");
			CCLabelBMFont normalLabel = (CCLabelBMFont)normalLayer.GetChildByName("NormalLabel");
			CCLabelBMFont selectedLabel = (CCLabelBMFont)selectedLayer.GetChildByName("SelectedLabel");

			switch (tStoreItem.ItemType)
			{
				case StoreItemType.VideoOfferItem:
					normalLabel.SetString(Translation.Sentences[SentenceDefinitions.WatchAd]);
					selectedLabel.SetString(Translation.Sentences[SentenceDefinitions.WatchAd]);

					break;

				case StoreItemType.OfferWallItem:
					normalLabel.SetString(Translation.Sentences[SentenceDefinitions.OffersList]);
					selectedLabel.SetString(Translation.Sentences[SentenceDefinitions.OffersList]);

					break;

				case StoreItemType.GameItem:
					// Items with an empty id, or an id in PurchasedStoreItemIds, are owned and
					// read Select; the rest read Buy.
					if (tStoreItem.Id == string.Empty || GameState.PurchasedStoreItemIds.Contains(tStoreItem.Id))
					{
						normalLabel.SetString(Translation.Sentences[SentenceDefinitions.Select]);
						selectedLabel.SetString(Translation.Sentences[SentenceDefinitions.Select]);
					}
					else
					{
						normalLabel.SetString(Translation.Sentences[SentenceDefinitions.Buy]);
						selectedLabel.SetString(Translation.Sentences[SentenceDefinitions.Buy]);
					}

					break;

				case StoreItemType.InAppItem:
					normalLabel.SetString(Translation.Sentences[SentenceDefinitions.Buy]);
					selectedLabel.SetString(Translation.Sentences[SentenceDefinitions.Buy]);

					break;
			}

			// Hides > on the last item and < on the first; with 50 decals, > disappears at index
			// 49. The step handlers rely on this to keep the index in range.
			MyStoreSubNextItemMenu.Visible = MyCurrentStoreItemIndex < GameState.StoreItems[MyCurrentStoreCategory].Count - 1;
			MyStoreSubPreviousItemMenu.Visible = MyCurrentStoreItemIndex > 0;
		}

		/// <summary>
		/// Steps to the previous item; &lt; is hidden at index 0.
		/// </summary>
		private void SubStorePreviousTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			MyCurrentStoreItemIndex--;
			UpdateStoreMenuItem();
		}

		/// <summary>
		/// Steps to the next item; &gt; is hidden on the last one.
		/// </summary>
		private void SubStoreNextTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			MyCurrentStoreItemIndex++;
			UpdateStoreMenuItem();
		}

		/// <summary>
		/// Acts on the displayed item by type. Ad entries show a video or offer wall, in-app items
		/// start a platform purchase, and orb-priced decals are bought after confirmation or
		/// selected when already owned.
		/// </summary>
		private void SubStoreBuySelectTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			// Captured for the dialogs below.
			StoreItem MyStoreItem = GameState.StoreItems[MyCurrentStoreCategory][MyCurrentStoreItemIndex];

			if (MyStoreItem.ItemType == StoreItemType.VideoOfferItem)
			{
				if (AdManager.Instance.HasRewardedVideo)
				{
					AdManager.Instance.ShowVideo(RewardedAdLocations.MenuFreeOrbs);
				}
				else
				{
					// Fire-and-forget notice on a pool task; the menu stays usable meanwhile.
					Task.Run(async () =>
					{
						await MessageBox.Show(Translation.Sentences[SentenceDefinitions.NoAdsAvailableCaption],
							Translation.Sentences[SentenceDefinitions.NoAdsAvailableDescription],
							new string[] { Translation.Sentences[SentenceDefinitions.Ok] });
					});
				}
			}
			else if (MyStoreItem.ItemType == StoreItemType.OfferWallItem)
			{
				if (AdManager.Instance.HasOfferwall)
				{
					AdManager.Instance.ShowOfferwall();
				}
				else
				{
					Task.Run(async () =>
					{
						await MessageBox.Show(Translation.Sentences[SentenceDefinitions.NoOffersAvailableCaption],
							Translation.Sentences[SentenceDefinitions.NoOffersAvailableDescription],
							new string[] { Translation.Sentences[SentenceDefinitions.Ok] });
					});
				}
			}
			else if (MyStoreItem.ItemType == StoreItemType.InAppItem)
			{
				// The overlay and disabled buttons stay until ProcessInAppPurchaseResult reports
				// back.
				MyInAppPurchaseLayer.Visible = true;
				EnableDisableMenuButtons(false);

				IAPManager.Instance.PurchaseProduct(MyStoreItem.Id);
			}
			else if (MyStoreItem.ItemType == StoreItemType.GameItem)
			{
				if (!GameState.PurchasedStoreItemIds.Contains(MyStoreItem.Id))
				{
					// Purchase an Item

					if (GameState.GetTotalOrbCount() < MyStoreItem.Value)
					{
						// Not enough orbs for the item's value: only a notice is shown.
						Task.Run(async () =>
						{
							await MessageBox.Show(Translation.Sentences[SentenceDefinitions.NotEnoughPowerOrbsCaption],
								Translation.Sentences[SentenceDefinitions.NotEnoughPowerOrbsDescription],
								new string[] { Translation.Sentences[SentenceDefinitions.Ok] });
						});
					}
					else
					{
						Task.Run(async () =>
						{
							// "#" in the translated text becomes the item's name and "$" its orb
							// value, for example "Skull 3" and 1500.
							int? tResult = await MessageBox.Show(Translation.Sentences[SentenceDefinitions.PurchaseConfirmationCaption],
							Translation.Sentences[SentenceDefinitions.PurchaseConfirmationDescription].Replace("#", MyStoreItem.Name).Replace("$",
							MyStoreItem.Value.ToString()),
							new string[] { Translation.Sentences[SentenceDefinitions.Yes], Translation.Sentences[SentenceDefinitions.No]});

							if (tResult == 0)
							{
								// Button 0 is Yes. The purchase is handed to the scene's scheduler
								// instead of running on the dialog's pool thread. PurchaseGameItem
								// reads the item at the current index again, not this captured
								// one.
								ScheduleOnce(PurchaseGameItem, 0f);
							}
						});
					}
				}
				else
				{
					// Select a decal
					if (MyCurrentStoreCategory == StoreItemCategory.Decals &&
						GameState.CurrentDecalId != MyStoreItem.Id)
					{
						// Selecting an owned decal saves it and refreshes the page so the check
						// mark shows; re-selecting the current decal does nothing.
						GameState.CurrentDecalId = MyStoreItem.Id;
						GameState.SaveSettings();
						UpdateStoreMenuItem();

						if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
					}
				}
			}

			// Sent for every tap on this button whatever the branch did, including notices and
			// declined confirmations.
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Purchase Item", new Dictionary<string, string> { { "ItemId", MyStoreItem.Id }, { "ItemType", MyStoreItem.ItemType.ToString() } });
		}

		/// <summary>
		/// Scheduled completion of an orb purchase: marks the item owned, charges its value to
		/// SpentOrbs, saves, and refreshes the button caption and the balance.
		/// </summary>
		private void PurchaseGameItem(float time)
		{
			StoreItem tStoreItem = GameState.StoreItems[MyCurrentStoreCategory][MyCurrentStoreItemIndex];

			GameState.PurchasedStoreItemIds.Add(tStoreItem.Id);
			// The balance shown comes from GameState.GetTotalOrbCount, read again after this
			// change.
			GameState.SpentOrbs += tStoreItem.Value;

			GameState.SaveSettings();
			UpdateStoreMenuItem();
			MyStoreOrbCountLabel.SetString(GameState.GetTotalOrbCount().ToString());

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
		}

		private void SubStoreBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_MainStore;
			HideStoreSubMenu();
		}

		private void DecalsTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyCurrentStoreCategory = StoreItemCategory.Decals;
			MyNextMenu = GameMenus.GameMenu_SubStore;
			HideMainStoreMenu();
		}

		private void PowerOrbsTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyCurrentStoreCategory = StoreItemCategory.PowerOrbs;
			MyNextMenu = GameMenus.GameMenu_SubStore;
			HideMainStoreMenu();
		}

		private void RemoveAdsTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyInAppPurchaseLayer.Visible = true;
			EnableDisableMenuButtons(false);

			IAPManager.Instance.PurchaseProduct("iap_sasqr_removeads");
		}

		private void RestorePurchasesTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			MyInAppPurchaseLayer.Visible = true;
			EnableDisableMenuButtons(false);

			IAPManager.Instance.RestorePurchases(true);
		}

		/// <summary>
		/// Locks or unlocks the buttons of the current store page while a purchase is pending; on
		/// any other page it does nothing. The same page must still be current when it is called
		/// again with true.
		/// </summary>
		private void EnableDisableMenuButtons(bool enable)
		{
			switch (MyCurrentMenu)
			{
				case GameMenus.GameMenu_MainStore:
					MyRemoveAdsButton.Enabled = enable;
					MyDecalsButton.Enabled = enable;
					MyPowerOrbsButton.Enabled = enable;
					MyRestorePurchasesButton.Enabled = enable;
					MyStoreMainBackButton.Enabled = enable;
					break;

				case GameMenus.GameMenu_SubStore:
					MyStoreSubNextItemButton.Enabled = enable;
					MyStoreSubPreviousItemButton.Enabled = enable;
					MyStoreSubBuySelectButton.Enabled = enable;
					MyStoreSubBackButton.Enabled = enable;
					break;
			}
		}

		/// <summary>
		/// Takes a scheduler-style time argument and runs after an in-app purchase ends. It credits
		/// the product only when IAPManager reports it purchased; the overlay and buttons are
		/// released either way.
		/// </summary>
		public void ProcessInAppPurchaseResult(float time)
		{
			if (IAPManager.Instance.Purchased)
			{
				ProcessInAppItem(IAPManager.Instance.ProductId);

				if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
			}

			MyInAppPurchaseLayer.Visible = false;
			EnableDisableMenuButtons(true);
		}

		/// <summary>
		/// Reapplies every purchase IAPManager found, hides the overlay, and shows the restored
		/// notice even when none were found.
		/// </summary>
		public void ProcessInAppRestore(float time)
		{
			if (IAPManager.Instance.PreviousPurchases.Count > 0)
			{
				foreach (Plugin.InAppBilling.InAppBillingPurchase purchase in IAPManager.Instance.PreviousPurchases)
				{
					ProcessInAppItem(purchase.ProductId);
				}
			}

			MyInAppPurchaseLayer.Visible = false;
			EnableDisableMenuButtons(true);

			Task.Run(async () =>
			{
				await MessageBox.Show(Translation.Sentences[SentenceDefinitions.PurchasesRestoredCaption],
					Translation.Sentences[SentenceDefinitions.PurchasesRestoredDescription],
					new string[] { Translation.Sentences[SentenceDefinitions.Ok] });
			});

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
		}

		/// <summary>
		/// Applies one purchased product id; ids not listed here are ignored.
		/// </summary>
		private void ProcessInAppItem(string productId)
		{
			switch (productId)
			{
				case "iap_sasqr_removeads":
					// Remove the ads..
					if (MyRemoveAdsMenu.Visible)
					{
						// While the Remove Ads button is still showing, the store's first page is
						// rearranged on the spot. The button is hidden, and Decals grows to two
						// rows and moves to the lower row, the layout ShowMainStoreMenu uses once
						// ads are removed.
						MyRemoveAdsMenu.Visible = false;

						CCLayerColor selectedLayer = (CCLayerColor)MyDecalsButton.GetChildByName("SelectedLayer");
						CCLayerColor normalLayer = (CCLayerColor)MyDecalsButton.GetChildByName("NormalLayer");
						CCLabelBMFont normalLabel = (CCLabelBMFont)normalLayer.GetChildByName("NormalLabel");
						CCLabelBMFont selectedLabel = (CCLabelBMFont)selectedLayer.GetChildByName("SelectedLabel");

						// The selected layer is kept two gaps shorter than the normal one. Both
						// labels move to the middle of the new heights, the selected one a gap
						// lower.
						selectedLayer.ContentSize = new CCSize(selectedLayer.ContentSize.Width, General.MenuButtonHeight * 2 - General.ButtonGap * 4);
						normalLayer.ContentSize = new CCSize(normalLayer.ContentSize.Width, General.MenuButtonHeight * 2 - General.ButtonGap * 2);

						normalLabel.PositionY = normalLayer.ContentSize.Height / 2;
						selectedLabel.PositionY = selectedLayer.ContentSize.Height / 2 - General.ButtonGap;

						MyDecalsMenu.PositionY = General.ButtonGap;
					}

					GameState.RemoveAds = true;
					GameState.SaveSettings();

					break;

				// Orb products: the amount comes from the digits after "iap_sasqr_orbs" in the id,
				// not from the catalogue's value; iap_sasqr_orbs3500 adds 3500 to PurchasedOrbs.
				case "iap_sasqr_orbs1000":
				case "iap_sasqr_orbs3500":
				case "iap_sasqr_orbs6000":
				case "iap_sasqr_orbs13500":
				case "iap_sasqr_orbs30000":
					{
						// Power Orbs

						int tOrbCount = int.Parse(productId.Replace("iap_sasqr_orbs", ""));
						GameState.PurchasedOrbs += tOrbCount;

						GameState.SaveSettings();
						MyStoreOrbCountLabel.SetString(GameState.GetTotalOrbCount().ToString());
					}

					break;
			}
		}

		public void ProcessRewardedVideo(float time)
		{
			// Rewarded-video result: when General.IsRewarded is set, adds 4 plus CCRandom.Next(4)
			// orbs, saves, and refreshes the balance.
			if (General.IsRewarded)
			{
				// Add Orbs
				GameState.PurchasedOrbs += 4 + CCRandom.Next(4);
				GameState.SaveSettings();
				MyStoreOrbCountLabel.SetString(GameState.GetTotalOrbCount().ToString());

				if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
			}
		}

		/// <summary>
		/// Offer-wall result: with a positive reward it adds nothing itself; it saves settings,
		/// refreshes the balance and plays the reward sound.
		/// </summary>
		public void ProcessRewardedOfferWall(float time)
		{
			if (General.IsRewarded && General.AdReward > 0)
			{
				GameState.SaveSettings();
				MyStoreOrbCountLabel.SetString(GameState.GetTotalOrbCount().ToString());

				if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
			}
		}

		/// <summary>
		/// Back from the store to the main page; ShowNextMenu then also hides the orb balance.
		/// </summary>
		private void StoreBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_Main;
			HideMainStoreMenu();
		}
		#endregion

		#region Single Player Mode 
		/// <summary>
		/// Builds the single-player mode page: a two-row Levels button on the right, and Survival
		/// above Back on the left.
		/// </summary>
		private void CreateSinglePlayerModeMenu()
		{
			// Create layer that will hold the main menu
			MySinglePlayerModeLayer = new CCLayer();
			MySinglePlayerModeLayer.Position = MyMainMenuLayer.Position;
			MySinglePlayerModeLayer.Visible = false;
			AddChild(MySinglePlayerModeLayer);

			// Create Top-Left Levels Menu Button
			MySinglePlayerModeLayer.AddChild(General.CreateMenu("Levels", ref MyLevelsModeButton, ref MyLevelsModeMenu, LevelsModeTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight * 2 - General.ButtonGap * 2), 1f));

			// Create Bottom-Right Survival Menu Button
			MySinglePlayerModeLayer.AddChild(General.CreateMenu("Survival", ref MySingleSurvivalModeButton, ref MySingleSurvivalModeMenu, SurvivalModeTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Center Bottom Back Menu Button
			MySinglePlayerModeLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MySinglePlayerModeBackButton, ref MySinglePlayerModeBackMenu,
				SinglePlayerModeBackTapped, new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// Shared by the mobile main page's Play and the desktop Levels button.
		/// </summary>
		private void LevelsModeTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			GameState.SinglePlayerType = SinglePlayerTypes.Levels;

			// With more than level 1 unlocked the picker opens; otherwise the game starts at
			// GameState.CurrentLevel straight away.
			if (GameState.HighestLevel > 1)
			{
				MyNextMenu = GameMenus.GameMenu_Level;

				// Hides whichever page the tap came from.
				if (General.IsMobile)
					HideMainMenu();
				else
					HideSinglePlayerModeMenu();
			}
			else
			{
				MyCurrentMenu = GameMenus.GameMenu_Changing;
				MyMenuState = MenuStates.Menu_MovingToGameScene;

				RunGameEntryAnimation();
			}
		}

		/// <summary>
		/// Shared by the single-player and multiplayer mode pages. The game type recorded earlier
		/// decides between starting a solo survival game and going to match-making.
		/// </summary>
		private void SurvivalModeTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			if (GameState.GameType == GameTypes.SinglePlayer)
			{
				GameState.SinglePlayerType = SinglePlayerTypes.Survival;

				MyCurrentMenu = GameMenus.GameMenu_Changing;
				MyMenuState = MenuStates.Menu_MovingToGameScene;

				RunGameEntryAnimation();
			}
			else
			{
				GameState.MultiPlayerType = MultiPlayerTypes.MultiSurvival;
				MyNextMenu = GameMenus.GameMenu_MatchMaking;
				HideMultiPlayerModeMenu();
			}
		}

		/// <summary>
		/// Back to the game type page.
		/// </summary>
		private void SinglePlayerModeBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_GameType;
			HideSinglePlayerModeMenu();
		}

		/// <summary>
		/// Levels slides in from the right, Survival and Back from the left; Survival's slide, last
		/// at 0.45 s, carries SetCurrent.
		/// </summary>
		private void ShowSinglePlayerModeMenu()
		{
			MyNextMenu = GameMenus.GameMenu_SinglePlayerMode;

			MyLevelsModeMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);
			MySingleSurvivalModeMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap + General.MenuButtonHeight);
			MySinglePlayerModeBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);

			AnimateMenu(MyLevelsModeMenu, 0f, true, false);
			AnimateMenu(MySinglePlayerModeBackMenu, 0.1f, true, true);
			AnimateMenu(MySingleSurvivalModeMenu, 0.2f, true, true, MenuActions.MenuAction_SetCurrent);

			MySinglePlayerModeLayer.Visible = true;

			MenuManager.Clear();
			// Levels leads left to Survival and down to Back, Back and Survival lead right to
			// Levels, and Survival sits above Back.
			MenuManager.MenuItems.Add(MyLevelsModeButton, new MenuManagerItem(MyLevelsModeButton, MySingleSurvivalModeButton, null, null, MySinglePlayerModeBackButton));
			MenuManager.MenuItems.Add(MySinglePlayerModeBackButton, new MenuManagerItem(MySinglePlayerModeBackButton, null, MyLevelsModeButton, MySingleSurvivalModeButton, null));
			MenuManager.MenuItems.Add(MySingleSurvivalModeButton, new MenuManagerItem(MySingleSurvivalModeButton, null, MyLevelsModeButton, null, MySinglePlayerModeBackButton));
			MenuManager.BackItem = MenuManager.MenuItems[MySinglePlayerModeBackButton];
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyLevelsModeButton]);
		}

		/// <summary>
		/// Mirror of ShowSinglePlayerModeMenu; Survival leaves last and triggers ShowNextMenu.
		/// </summary>
		private void HideSinglePlayerModeMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MyLevelsModeMenu, 0f, false, true);
			AnimateMenu(MySinglePlayerModeBackMenu, 0.1f, false, false);
			AnimateMenu(MySingleSurvivalModeMenu, 0.2f, false, false, MenuActions.MenuAction_ShowNext);
		}
		#endregion

		#region MultiPlayer Mode Menu
		/// <summary>
		/// Builds the multiplayer mode page: Race above Back on the left, Survival above ??? on the
		/// right.
		/// </summary>
		private void CreateMultiPlayerModeMenu()
		{
			// Create layer that will hold the main menu
			MyMultiPlayerModeLayer = new CCLayer();
			MyMultiPlayerModeLayer.Position = MyMainMenuLayer.Position;
			MyMultiPlayerModeLayer.Visible = false;
			AddChild(MyMultiPlayerModeLayer);

			// Create Top-Left Race Menu Button
			MyMultiPlayerModeLayer.AddChild(General.CreateMenu("Race", ref MyRaceModeButton, ref MyRaceModeMenu, RaceModeTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Bottom-Right Survival Menu Button
			MyMultiPlayerModeLayer.AddChild(General.CreateMenu("Survival", ref MyMultiSurvivalModeButton, ref MyMultiSurvivalModeMenu, SurvivalModeTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Top-Right Question Menu Button
			MyMultiPlayerModeLayer.AddChild(General.CreateMenu("???", ref MyQuestionButton, ref MyQuestionMenu, QuestionTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));

			// Create Center Bottom Back Menu Button
			MyMultiPlayerModeLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyMultiPlayerModeBackButton,
				ref MyMultiPlayerModeBackMenu, MultiPlayerModeBackTapped, new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2,
				General.MenuButtonHeight - General.ButtonGap * 2), 0.5f));
		}

		/// <summary>
		/// The left buttons enter from the left and the right ones from the right; ???, at 0.55 s,
		/// carries SetCurrent.
		/// </summary>
		private void ShowMultiPlayerModeMenu()
		{
			MyNextMenu = GameMenus.GameMenu_MultiPlayerMode;

			MyRaceModeMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap + General.MenuButtonHeight);
			MyMultiPlayerModeBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);
			MyMultiSurvivalModeMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap + General.MenuButtonHeight);
			MyQuestionMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);

			AnimateMenu(MyRaceModeMenu, 0f, true, true);
			AnimateMenu(MyMultiSurvivalModeMenu, 0.1f, true, false);
			AnimateMenu(MyMultiPlayerModeBackMenu, 0.2f, true, true);
			AnimateMenu(MyQuestionMenu, 0.3f, true, false, MenuActions.MenuAction_SetCurrent);

			MyMultiPlayerModeLayer.Visible = true;

			MenuManager.Clear();
			// Two-by-two grid matching the layout, with focus starting on Race.
			MenuManager.MenuItems.Add(MyRaceModeButton, new MenuManagerItem(MyRaceModeButton, null, MyMultiSurvivalModeButton, null, MyMultiPlayerModeBackButton));
			MenuManager.MenuItems.Add(MyMultiPlayerModeBackButton, new MenuManagerItem(MyMultiPlayerModeBackButton, null, MyQuestionButton, MyRaceModeButton, null));
			MenuManager.MenuItems.Add(MyMultiSurvivalModeButton, new MenuManagerItem(MyMultiSurvivalModeButton, MyRaceModeButton, null, null, MyQuestionButton));
			MenuManager.MenuItems.Add(MyQuestionButton, new MenuManagerItem(MyQuestionButton, MyMultiPlayerModeBackButton, null, MyMultiSurvivalModeButton, null));
			MenuManager.BackItem = MenuManager.MenuItems[MyMultiPlayerModeBackButton];
			MenuManager.SetCurrentItem(MenuManager.MenuItems[MyRaceModeButton]);
		}

		/// <summary>
		/// Slides the page out; ??? leaves last and triggers ShowNextMenu.
		/// </summary>
		private void HideMultiPlayerModeMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MyRaceModeMenu, 0f, false, false);
			AnimateMenu(MyMultiSurvivalModeMenu, 0.1f, false, true);
			AnimateMenu(MyMultiPlayerModeBackMenu, 0.2f, false, false);
			AnimateMenu(MyQuestionMenu, 0.3f, false, true, MenuActions.MenuAction_ShowNext);

			if (MyNextMenu == GameMenus.GameMenu_MatchMaking)
			{
				// Heading to match-making, the band is set to half the screen height plus
				// 2·ButtonGap + height/8. That is the room CreateMatchMakingMenu's lowered layer
				// uses; HideMatchMakingMenu shrinks the band again.
				ChangeMenuBackLayerHeight(0.25f, MyScreenSize.Height / 2 + 2 * General.ButtonGap + MyScreenSize.Height / 8, 0f);
			}
		}

		/// <summary>
		/// Records Race and goes to match-making.
		/// </summary>
		private void RaceModeTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			GameState.MultiPlayerType = MultiPlayerTypes.Race;
			MyNextMenu = GameMenus.GameMenu_MatchMaking;
			HideMultiPlayerModeMenu();
		}

		private void QuestionTapped(CCMenuItem sender)
		{
		}

		/// <summary>
		/// Back to the game type page.
		/// </summary>
		private void MultiPlayerModeBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			MyNextMenu = GameMenus.GameMenu_GameType;
			HideMultiPlayerModeMenu();
		}
		#endregion

		#region MatchMaking Menu 
		/// <summary>
		/// Builds the match-making page: Back and Start, each an eighth of the screen high, a
		/// status label and the roster layer.
		/// </summary>
		private void CreateMatchMakingMenu()
		{
			// Create layer that will hold the main menu
			MyMultiPlayerLayer = new CCLayer();
			// Lowered by 2·ButtonGap + height/8, the same extra height the band gains in
			// HideMultiPlayerModeMenu, so these buttons sit in that added room.
			MyMultiPlayerLayer.Position = new CCPoint(MyMainMenuLayer.PositionX, MyMainMenuLayer.PositionY - 2 * General.ButtonGap - MyScreenSize.Height / 8);
			MyMultiPlayerLayer.Visible = false;
			AddChild(MyMultiPlayerLayer);

			// Create Bottom-Right Start Menu Button
			MyMultiPlayerLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Start], ref MyMultiPlayerStartButton, ref MyMultiPlayerStartMenu, 
				MatchMakingStartTapped,
				new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, MyScreenSize.Height / 8 - General.ButtonGap * 2), 0.5f));

			// Create Bottom-Left Back Menu Button
			MyMultiPlayerLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Back], ref MyMultiPlayerBackButton, ref MyMultiPlayerBackMenu,
				MatchMakingBackTapped, new CCSize(MyScreenSize.Width / 2 - General.ButtonGap * 2, MyScreenSize.Height / 8 - General.ButtonGap * 2), 0.5f));

			MyMultiPlayerLabel = new CCLabelBMFont("Connecting..", "Font.fnt");
			MyMultiPlayerLabel.Scale = 0.35f;
			MyMultiPlayerLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			MyMultiPlayerLabel.Position = new CCPoint(MyScreenSize.Width / 2, MyMenuBackLayer.ContentSize.Height / 2);
			MyMultiPlayerLayer.AddChild(MyMultiPlayerLabel);

			MyMultiPlayerPlayersLayer = new CCLayer();
			MyMultiPlayerLayer.AddChild(MyMultiPlayerPlayersLayer);
		}

		/// <summary>
		/// Online: hides the buttons and roster, fades in a Connecting label and starts connecting;
		/// OnMultiPlayerStateChange drives the rest. Local: shows the page and roster straight
		/// away.
		/// </summary>
		private void ShowMatchMakingMenu()
		{
			if (GameState.GameType == GameTypes.OnlineMultiPlayer)
			{
				MyMultiPlayerBackMenu.Visible = false;
				MyMultiPlayerStartMenu.Visible = false;
				MyMultiPlayerPlayersLayer.Visible = false;
				MyMultiPlayerLabel.Visible = true;
				MyMultiPlayerLabel.Position = new CCPoint(MyScreenSize.Width / 2, MyMenuBackLayer.ContentSize.Height / 2);
				MyMultiPlayerLabel.Text = "Connecting..";

				MyMultiPlayerLabel.StopAllActions();
				MyMultiPlayerLabel.Opacity = 0;

				CCFadeTo fadeInAction = new CCFadeTo(0.5f, 255);
				MyMultiPlayerLabel.RunAction(fadeInAction);

				MyMultiPlayerLayer.Visible = true;

				// No countdown is running yet.
				MyMultiPlayerCounter = -1f;
				MyMenuState = MenuStates.Menu_MultiPlayerConnect;
				// Uses the signed-in platform user name for the Photon session.
				KMultiPlayer.UserName = OnlineManager.GetUserName();
				KMultiPlayer.Connect(null);
			}
			else
			{
				MyMultiPlayerBackMenu.Visible = false;
				MyMultiPlayerStartMenu.Visible = false;

				MyMultiPlayerLayer.Visible = true;
				MyMultiPlayerLabel.Visible = true;

				// This state makes Update watch the pad count.
				MyMenuState = MenuStates.Menu_LocalMultiPlayer;

				RunMultiPlayerMenuEntryAnimation();
				UpdateMultiPlayerUsers();
				// Stored after the roster is built, so Update rebuilds it only on a later change.
				MyLocalPlayerCount = General.GetAvailableGamePadCount();
			}
		}

		/// <summary>
		/// Slides Back and Start out; Start, at 0.35 s, triggers ShowNextMenu even when it is
		/// hidden.
		/// </summary>
		private void HideMatchMakingMenu()
		{
			MenuManager.SetCurrentItem(null);
			MyCurrentMenu = GameMenus.GameMenu_Changing;

			AnimateMenu(MyMultiPlayerBackMenu, 0f, false, false);
			AnimateMenu(MyMultiPlayerStartMenu, 0.1f, false, true, MenuActions.MenuAction_ShowNext);

			if (MyNextMenu == GameMenus.GameMenu_MultiPlayerMode)
			{
				// Going back to the mode page, the band shrinks to half the screen height after
				// 0.45 s, once the buttons have gone.
				ChangeMenuBackLayerHeight(0.25f, MyScreenSize.Height / 2, 0.45f);
			}
		}

		/// <summary>
		/// Shows the waiting state with Back sliding in, and moves the label up to leave room for
		/// the roster. Back's slide sets MyCurrentMenu through SetCurrent.
		/// </summary>
		private void RunMultiPlayerMenuEntryAnimation()
		{
			MyMultiPlayerBackMenu.Visible = true;
			MyMultiPlayerPlayersLayer.Visible = true;
			MyMultiPlayerLabel.Text = "Waiting for Players..";
			MyMultiPlayerLabel.Position = new CCPoint(MyScreenSize.Width / 2, MyMenuBackLayer.ContentSize.Height * 3.5f / 4);
			MyMultiPlayerStartMenu.Visible = false;
			// SetCurrentMenu copies this when Back's slide ends.
			MyNextMenu = GameMenus.GameMenu_MatchMaking;
			MyMultiPlayerBackMenu.Position = new CCPoint(General.ButtonGap - MyScreenSize.Width / 2, General.ButtonGap);

			AnimateMenu(MyMultiPlayerBackMenu, 0f, true, true, MenuActions.MenuAction_SetCurrent);
			UpdateMultiPlayerMenu();
		}

		/// <summary>
		/// Local start: level 1, buttons hidden, then the game entry.
		/// </summary>
		private void MatchMakingStartTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");
			CreateGameProperties();
			MyMultiPlayerStartMenu.Visible = false;
			MyMultiPlayerBackMenu.Visible = false;
			MyMultiPlayerLabel.Text = "Starting Game..";
			RunGameEntryAnimation();
		}

		/// <summary>
		/// Online: shows Disconnecting, stops any countdown, and leaves the room or disconnects;
		/// OnMultiPlayerStateChange hides the page once disconnected. Local: hides the page at
		/// once.
		/// </summary>
		private void MatchMakingBackTapped(CCMenuItem sender)
		{
			if (MyCurrentMenu <= GameMenus.GameMenu_Changing) return;

			if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

			if (GameState.GameType == GameTypes.OnlineMultiPlayer)
			{
				MyMultiPlayerBackMenu.Visible = false;
				MyMultiPlayerStartMenu.Visible = false;
				MyMultiPlayerPlayersLayer.Visible = false;
				MyMultiPlayerLabel.Visible = true;
				MyMultiPlayerLabel.Position = new CCPoint(MyScreenSize.Width / 2, MyMenuBackLayer.ContentSize.Height / 2);
				MyMultiPlayerLabel.Text = "Disconnecting..";

				MyMultiPlayerLabel.StopAllActions();
				MyMultiPlayerLabel.Opacity = 0;

				CCFadeTo fadeInAction = new CCFadeTo(0.5f, 255);
				MyMultiPlayerLabel.RunAction(fadeInAction);

				// Only unschedules a countdown that is running.
				if (MyMultiPlayerCounter != -1f)
				{
					Unschedule(MultiPlayerCountDown);
				}

				MyMenuState = MenuStates.Menu_MultiPlayerDisconnect;
				MyCurrentMenu = GameMenus.GameMenu_Changing;

				// Inside a room it leaves first, and OnMultiPlayerStateChange disconnects when
				// Leaving is reported; otherwise it disconnects directly.
				if (KMultiPlayer.State == Photon.Realtime.ClientState.Joined)
				{
					KMultiPlayer.LeaveRoom();
				}
				else
				{
					KMultiPlayer.Disconnect();
				}
			}
			else
			{
				MyCurrentMenu = GameMenus.GameMenu_Changing;
				MyNextMenu = GameMenus.GameMenu_MultiPlayerMode;
				HideMatchMakingMenu();

				MyMenuState = MenuStates.Menu_Regular;
			}
		}
		#endregion

		#region Menu Navigation
		/// <summary>
		/// Runs at the end of a hide slide, or directly from HideCreditsMenu. It hides the page
		/// layers and opens MyNextMenu's page. The single-player mode and store layers stay
		/// visible, but their hide methods have already slid their buttons off-screen.
		/// </summary>
		private void ShowNextMenu(CCNode sender)
		{
			MyMainMenuLayer.Visible = false;
			MyGameTypeMenuLayer.Visible = false;
			MyLevelMenuLayer.Visible = false;
			MySettingsMenuLayer.Visible = false;
			MyCreditsLayer.Visible = false;
			MyMultiPlayerModeLayer.Visible = false;
			MyMultiPlayerLayer.Visible = false;

			// The orb balance stays up between the two store pages and goes away on returning to
			// the main page.
			if (MyNextMenu == GameMenus.GameMenu_Main)
			{
				MyStoreOrbCountLabel.Visible = false;
				MyStoreOrbCountSprite.Visible = false;
			}

			switch (MyNextMenu)
			{
				case GameMenus.GameMenu_Main:
					ShowMainMenu();
					break;
				case GameMenus.GameMenu_GameType:
					ShowGameTypeMenu();
					break;
				case GameMenus.GameMenu_Level:
					ShowLevelMenu();
					break;
				case GameMenus.GameMenu_Settings:
					ShowSettingsMenu();
					break;
				case GameMenus.GameMenu_Credits:
					ShowCreditsMenu();
					break;
				case GameMenus.GameMenu_SinglePlayerMode:
					ShowSinglePlayerModeMenu();
					break;
				case GameMenus.GameMenu_MultiPlayerMode:
					ShowMultiPlayerModeMenu();
					break;
				case GameMenus.GameMenu_MatchMaking:
					ShowMatchMakingMenu();
					break;
				case GameMenus.GameMenu_MainStore:
					ShowMainStoreMenu();
					break;
				case GameMenus.GameMenu_SubStore:
					ShowSubStoreMenu();
					break;
			}
		}
		#endregion

		#region AnimateMenu
		/// <summary>
		/// End of an entry slide: the page becomes current and accepts input. The level page
		/// redraws its stars now that its number label has arrived.
		/// </summary>
		private void SetCurrentMenu(CCNode sender)
		{
			MyCurrentMenu = MyNextMenu;

			if (MyCurrentMenu == GameMenus.GameMenu_Level)
			{
				UpdateLevelStars(0f);
			}
		}

		/// <summary>
		/// Slides one menu by half a screen width after a delay: directionLeft true moves it right,
		/// false left. Entries ease out and exits ease in, both over 0.25 s. A requested callback
		/// runs after this menu's move, so callers attach it to the slide that ends last; delays of
		/// 0, 0.1 and 0.2 put it at 0.45 s.
		/// </summary>
		private void AnimateMenu(CCMenu menu, float delay, bool enter, bool directionLeft, MenuActions menuAction = MenuActions.MenuAction_None)
		{
			float moveAmount = directionLeft ? MyScreenSize.Width / 2 : -MyScreenSize.Width / 2;
			CCActionEase moveAction;

			if (enter)
			{
				moveAction = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(moveAmount, 0)));
			}
			else
			{
				moveAction = new CCEaseSineIn(new CCMoveBy(0.25f, new CCPoint(moveAmount, 0)));
			}

			CCDelayTime delayAction = new CCDelayTime(delay);

			switch (menuAction)
			{
				case MenuActions.MenuAction_SetCurrent:
					CCCallFuncN setMenuAction = new CCCallFuncN(SetCurrentMenu);
					menu.RunAction(new CCSequence(delayAction, moveAction, setMenuAction));

					break;

				case MenuActions.MenuAction_ShowNext:
					CCCallFuncN showMenuAction = new CCCallFuncN(ShowNextMenu);
					menu.RunAction(new CCSequence(delayAction, moveAction, showMenuAction));

					break;

				default:
					menu.RunAction(new CCSequence(delayAction, moveAction));
					break;
			}
		}
		#endregion

		#region MenuManagerDelegate
		/// <summary>
		/// Redirects pad focus that lands on a hidden level arrow. At the highest level + is
		/// hidden: moving left from Start lands on +, which sends focus on to −, and moving right
		/// from − lands on +, which sends it to Start.
		/// </summary>
		public void OnMenuChanged(MenuManagerItem oldItem, MenuManagerItem newItem)
		{
			// Nothing to redirect when focus is being set for the first time or cleared.
			if (newItem == null || oldItem == null) return;

			if (newItem.MenuItem == MyIncreaseButton && !MyIncreaseMenu.Visible)
			{
				if (oldItem.MenuItem == MyStartButton)
				{
					MenuManager.SetCurrentItem(MenuManager.MenuItems[MyDecreaseButton]);
				}
				else if (oldItem.MenuItem == MyDecreaseButton)
				{
					MenuManager.SetCurrentItem(MenuManager.MenuItems[MyStartButton]);
				}
			}
			else if (newItem.MenuItem == MyDecreaseButton && !MyDecreaseMenu.Visible)
			{
				// With − hidden at level 1: coming from Back, focus goes to +; coming from +, it
				// goes to Back.
				if (oldItem.MenuItem == MyLevelBackButton)
				{
					MenuManager.SetCurrentItem(MenuManager.MenuItems[MyIncreaseButton]);
				}
				else if (oldItem.MenuItem == MyIncreaseButton)
				{
					MenuManager.SetCurrentItem(MenuManager.MenuItems[MyLevelBackButton]);
				}
			}
		}
		#endregion
		
		#region MultiPlayer
		/// <summary>
		/// Handles room events during match-making.
		/// </summary>
		public void OnMultiPlayerEvent(ExitGames.Client.Photon.EventData e)
		{
			switch (e.Code)
			{
				// Any change to the players rebuilds the roster, which also restarts the
				// countdown.
				case Photon.Realtime.EventCode.PropertiesChanged:
				case Photon.Realtime.EventCode.Join:
				case Photon.Realtime.EventCode.Leave:

					UpdateMultiPlayerUsers();

					// A full room starts the game at once, without waiting for the countdown.
					if (KMultiPlayer.Players.Count == KMultiPlayer.MaxPlayers)
					{
						// The room is full, start the game
						MyMultiPlayerCounter = -1f;
						Unschedule(MultiPlayerCountDown);

						GameState.GameType = GameTypes.OnlineMultiPlayer;
						RunMultiPlayerGameEntryAnimation();
					}

					break;

				// A custom event code; its value must differ from the Photon codes above, since C#
				// rejects duplicate case values.
				case MultiPlayerDatas.GameProperties:

					// The host has sent the message to start the game
					GameState.CurrentLevel = (int)KMultiPlayer.LastEventData["L"];
					// The level comes from the host under key "L", as SendStartSignalToPlayers
					// sends it.
					MyMenuState = MenuStates.Menu_MovingToGameScene;

					RunGameEntryAnimation();

					break;
			}
		}

		public void OnMultiPlayerOpResponse(ExitGames.Client.Photon.OperationResponse e)
		{
		}

		/// <summary>
		/// Connection chain for online match-making. Connected to the master server → join a random
		/// room → joined → show the roster. Leaving → disconnect → Disconnected → back to the mode
		/// page if the player asked to leave.
		/// </summary>
		public void OnMultiPlayerStateChange(Photon.Realtime.ClientState oldState, Photon.Realtime.ClientState newState)
		{
			switch (newState)
			{
				case Photon.Realtime.ClientState.ConnectedToMasterServer:
					KMultiPlayer.JoinRandomRoom();
					break;

				case Photon.Realtime.ClientState.Leaving:
					KMultiPlayer.Disconnect();
					break;

				// Only a join during the connect phase opens the roster page.
				case Photon.Realtime.ClientState.Joined:
					if (MyMenuState == MenuStates.Menu_MultiPlayerConnect)
					{
						RunMultiPlayerMenuEntryAnimation();
					}

					break;

				// Only a disconnect the player asked for returns to the mode page.
				case Photon.Realtime.ClientState.Disconnected:

					if (MyMenuState == MenuStates.Menu_MultiPlayerDisconnect)
					{
						MyCurrentMenu = GameMenus.GameMenu_Changing;
						MyNextMenu = GameMenus.GameMenu_MultiPlayerMode;
						HideMatchMakingMenu();

						MyMenuState = MenuStates.Menu_Regular;
					}

					break;
			}
		}

		/// <summary>
		/// Rebuilds the four roster slots from the Photon players online or from connected pads
		/// locally, then chooses between countdown, Start button and waiting.
		/// </summary>
		private void UpdateMultiPlayerUsers()
		{
			if (MyMultiPlayerPlayersLayer.ChildrenCount > 0)
			{
				MyMultiPlayerPlayersLayer.RemoveAllChildrenWithCleanup(true);
			}

			// Any running online countdown is stopped here and restarted below if the room still
			// holds more than one player, so each join or leave restarts it from the top.
			if (MyMultiPlayerCounter != -1f && GameState.GameType == GameTypes.OnlineMultiPlayer)
			{
				MyMultiPlayerCounter = -1f;
				Unschedule(MultiPlayerCountDown);
			}

			// Slots sit at 1/5, 2/5, 3/5 and 4/5 of the width.
			float tPosX = MyScreenSize.Width / 5;
			float tSpriteScale = 3f;

			Photon.Realtime.Player[] tPlayers = KMultiPlayer.Players.Values.ToArray();

			// The local count is pads rather than players; slots fill in order regardless of which
			// pad slots are in use.
			int tPlayerCount = GameState.GameType == GameTypes.OnlineMultiPlayer ? tPlayers.Length : General.GetAvailableGamePadCount();

			for (int i = 0; i < 4; i++)
			{
				if (tPlayerCount > i)
				{
					string tPlayerName;

					if (GameState.GameType == GameTypes.OnlineMultiPlayer)
					{
						tPlayerName = tPlayers[i].NickName;
					}
					else
					{
						tPlayerName = "Player " + (i + 1).ToString();
					}

					string tPlayerImage = "Hero.png";

					// The first slot uses Hero.png and slot i uses Hero{i+1}.png, for example
					// Hero3.png for the third.
					if (i > 0)
					{
						tPlayerImage = "Hero" + (i + 1).ToString() + ".png";
					}

					CCSprite playerSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(tPlayerImage));
					// Each filled slot is drawn at 3× scale, rocking forever like the store
					// preview.
					playerSprite.Position = new CCPoint(tPosX, MyMenuBackLayer.ContentSize.Height * 2.5f / 4);
					playerSprite.Scale = tSpriteScale;
					MyMultiPlayerPlayersLayer.AddChild(playerSprite);

					CCEaseSineOut firstTurnOutAction = new CCEaseSineOut(new CCRotateBy(1f, -50));
					CCEaseSineIn firstTurnInAction = new CCEaseSineIn(new CCRotateBy(1f, 50));
					CCEaseSineOut secondTurnOutAction = new CCEaseSineOut(new CCRotateBy(1f, 50));
					CCEaseSineIn secondTurnInAction = new CCEaseSineIn(new CCRotateBy(1f, -50));
					CCRepeatForever foreverAction = new CCRepeatForever(new CCSequence(firstTurnOutAction, firstTurnInAction, secondTurnOutAction, secondTurnInAction));
					playerSprite.RunAction(foreverAction);

					CCLabelBMFont playerInfo = new CCLabelBMFont(tPlayerName, "Font.fnt");
					playerInfo.Scale = 0.35f;
					// The name sits three sprite heights below the sprite's centre, matching the
					// 3× scale.
					playerInfo.Position = new CCPoint(playerSprite.PositionX, playerSprite.PositionY - playerSprite.ContentSize.Height * tSpriteScale);
					MyMultiPlayerPlayersLayer.AddChild(playerInfo);
				}
				else
				{
					// An empty slot shows "?".
					CCLabelBMFont unknown = new CCLabelBMFont("?", "Font.fnt");
					unknown.Scale = 0.5f;
					unknown.Position = new CCPoint(tPosX, MyMenuBackLayer.ContentSize.Height * 2.5f / 4);
					MyMultiPlayerPlayersLayer.AddChild(unknown);
				}

				tPosX += MyScreenSize.Width / 5;
			}

			if (GameState.GameType == GameTypes.OnlineMultiPlayer && tPlayers.Length > 1)
			{
				// Set to 6 while the label already reads 5, so "5" stays about 2 s and each later
				// number about 1 s; the game starts roughly 6 s after the last roster change.
				MyMultiPlayerCounter = 6f;
				Schedule(MultiPlayerCountDown);
				MyMultiPlayerLabel.Text = "Starting Game in..5";
			}
			else if (GameState.GameType == GameTypes.LocalMultiPlayer && tPlayerCount > 1)
			{
				// Start slides in from the right each time the count changes while two or more
				// pads are connected.
				MyMultiPlayerStartMenu.Visible = true;
				MyMultiPlayerStartMenu.Position = new CCPoint(General.ButtonGap + MyScreenSize.Width, General.ButtonGap);
				AnimateMenu(MyMultiPlayerStartMenu, 0f, true, false);
				UpdateMultiPlayerMenu();
				MyMultiPlayerLabel.Text = "Ready to Start..";
			}
			else
			{
				MyMultiPlayerLabel.Text = "Waiting for Players..";
				MyMultiPlayerStartMenu.Visible = false;
				UpdateMultiPlayerMenu();
			}
		}

		/// <summary>
		/// Rebuilds pad navigation for match-making: Back and Start side by side when a local game
		/// can start, otherwise Back alone.
		/// </summary>
		private void UpdateMultiPlayerMenu()
		{
			MenuManager.Clear();

			if (GameState.GameType == GameTypes.LocalMultiPlayer && General.GetAvailableGamePadCount() > 1)
			{
				MenuManager.MenuItems.Add(MyMultiPlayerBackButton, new MenuManagerItem(MyMultiPlayerBackButton, null, MyMultiPlayerStartButton, null, null));
				MenuManager.MenuItems.Add(MyMultiPlayerStartButton, new MenuManagerItem(MyMultiPlayerStartButton, MyMultiPlayerBackButton, null, null, null));
				MenuManager.SetCurrentItem(MenuManager.MenuItems[MyMultiPlayerStartButton]);
			}
			else
			{
				MenuManager.MenuItems.Add(MyMultiPlayerBackButton, new MenuManagerItem(MyMultiPlayerBackButton, null, null, null, null));
				MenuManager.SetCurrentItem(MenuManager.MenuItems[MyMultiPlayerBackButton]);
			}

			// Back is also MenuManager's back item here, in both layouts.
			MenuManager.BackItem = MenuManager.MenuItems[MyMultiPlayerBackButton];
		}
		
		/// <summary>
		/// Subtracts the elapsed time each frame, changing the label only when the whole-second
		/// part changes. Below zero, the host sets the level and sends it; other clients wait for
		/// that message in OnMultiPlayerEvent.
		/// </summary>
		private void MultiPlayerCountDown(float time)
		{
			float tCurrentMultiPlayerCounter = MyMultiPlayerCounter;
			MyMultiPlayerCounter -= time;

			if (MyMultiPlayerCounter < 0)
			{
				// Start the game
				MyMultiPlayerCounter = -1f;
				Unschedule(MultiPlayerCountDown);
				MyMultiPlayerLabel.Text = "Starting Game..";

				GameState.GameType = GameTypes.OnlineMultiPlayer;

				if (KMultiPlayer.IsHost)
				{
					CreateGameProperties();
					SendStartSignalToPlayers();
				}
			}
			else if ((int)MyMultiPlayerCounter != (int)tCurrentMultiPlayerCounter)
			{
				MyMultiPlayerLabel.Text = "Starting Game in.." + ((int)MyMultiPlayerCounter).ToString();
			}
		}

		/// <summary>
		/// Sets level 1 for multiplayer starts made from this scene.
		/// </summary>
		private void CreateGameProperties()
		{
			GameState.CurrentLevel = 1;
		}

		/// <summary>
		/// Closes the room so no one joins after the start, then broadcasts the level under key
		/// "L".
		/// </summary>
		private void SendStartSignalToPlayers()
		{
			KMultiPlayer.SetCurrentRoomOpen(false);

			ExitGames.Client.Photon.Hashtable tGameProperties = new ExitGames.Client.Photon.Hashtable();
			tGameProperties.Add("L", GameState.CurrentLevel);
			KMultiPlayer.SendData(true, tGameProperties, MultiPlayerDatas.GameProperties, true);
		}

		/// <summary>
		/// Room full: hides the buttons and enters the game.
		/// </summary>
		private void RunMultiPlayerGameEntryAnimation()
		{
			MyMultiPlayerBackMenu.Visible = false;
			MyMultiPlayerStartMenu.Visible = false;
			MyMultiPlayerLabel.Text = "Starting Game..";
			RunGameEntryAnimation();
		}

		/// <summary>
		/// Animates the band's height by scaling it vertically and moving it by half the change,
		/// optionally after a delay. With a 360-high band, ButtonGap 10 and a 720-high screen,
		/// growing to 470 gives a factor of about 1.31 and moves the band 55 down; shrinking back
		/// to 360 moves it 55 up.
		/// </summary>
		private void ChangeMenuBackLayerHeight(float duration, float newHeight, float delay = 0f)
		{
			// The factor is taken against the unscaled height, since CCScaleTo sets an absolute
			// scale.
			float tHeightFactor = newHeight / MyMenuBackLayer.ContentSize.Height;
			// Uses the currently scaled height, so a second call starts from where the first
			// ended.
			float moveAmount = (MyMenuBackLayer.ContentSize.Height * MyMenuBackLayer.ScaleY - newHeight) / 2;

			CCScaleTo changeHeightAction = new CCScaleTo(duration, 1, tHeightFactor);
			CCMoveBy moveAction = new CCMoveBy(duration, new CCPoint(0, moveAmount));

			if (delay > 0f)
			{
				MyMenuBackLayer.RunAction(new CCSequence(new CCDelayTime(delay), new CCSpawn(changeHeightAction, moveAction)));
			}
			else
			{
				MyMenuBackLayer.RunAction(new CCSpawn(changeHeightAction, moveAction));
			}
		}
		#endregion
		
		#region AV Effects
		/// <summary>
		/// Lowers the music volume by twice the frame time each frame; from 0.8 at 60 fps that
		/// takes about 24 frames, 0.4 s. When the next step would reach zero, it stops the track,
		/// resets the volume to 0.8 for the next playback and unschedules itself.
		/// </summary>
		private void FadeOutMusic(float time)
		{
			if (CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume > time * 2f)
			{
				CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume -= (time * 2f);
			}
			else
			{
				CCSimpleAudioEngine.SharedEngine.StopBackgroundMusic();
				CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume = 0.8f;
				Unschedule(FadeOutMusic);
			}
		}
		#endregion

		#region MenuScene Deconstructor
		/// <summary>
		/// End of the entry fade: detaches the message box, menu and multiplayer callbacks from
		/// this scene, then replaces it with a new GameScene.
		/// </summary>
		private void MoveToGameScene(CCNode sender)
		{
			KMessageBox.Callback = null;
			MenuManager.SetDelegate(null);
			KMultiPlayer.Callback = null;

			CCScene tGameScene = new GameScene();
			CCDirector.SharedDirector.ReplaceScene(tGameScene);
		}

		/// <summary>
		/// Drops the references to temporary nodes before the base cleanup runs.
		/// </summary>
		public override void Cleanup()
		{
			MyItems.Clear();
			base.Cleanup();
		}
		#endregion

	}
}
