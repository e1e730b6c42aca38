/*
 * Builds and runs the play screen for one level. The constructor loads the sprite sheets and
 * physics shapes, creates the entity lists, and stacks the visual layers by z-order: background,
 * level zoom layer (70), borders (80), HUD strips (85), fade (90), text and menu backs (91),
 * fireworks (92), logos (95), completion screen (96) and a top fade (1000000). It then preloads
 * sound effects when sound is on, registers itself for message-box and online callbacks, schedules
 * the per-frame update and loads the level. On mobile, while in game, the touch handlers turn a
 * finger drag into a virtual thumbstick held in MyTouchState, the same GamePadState form a
 * controller produces. No touch handler runs its logic while KMessageBox is shown.
 */
using System.Collections.Generic;
using Cocos2D;
using Microsoft.Xna.Framework.Input;

namespace SuperAsqr
{
    public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
    {
        private const int Max_LaserCount = 5;
        private const int Max_BombCount = 3;
        private const int Music_Duration = 90;
        /// <summary>
        /// Smoothing weight used in TouchMoved: each new stick reading counts 95% and the previous
        /// filtered reading 5%.
        /// </summary>
        private const float kFilterFactor = 0.95f;
        private GameStates MyGameState;
        private CCSize MyScreenSize;
        private float MyDataSendInterval = .1f;
        private float MyMusicCounter;
        private int MyCurrentPauseAlert;
        private float MyCurrentEnergy;
        private int MyTotalEnergyOrbs;
        private int MyCollectedEnergyOrbs;
        private int MyClockTickSoundId;
        private int MyEnergyCollectSoundId;
        private float MyButtonGap;
        private int MyEnemyMoveSoundId;
        private int MyMineOnSoundId;
        private float MySurvivalEnemyCounter;
        private float MySurvivalGemCounter;
        private float MySurvivalLaserGunCounter;
        private int MyEarnedStars;
        private List<KTileSprite> MyEnemies;
        private List<CCSprite> MyCollectedStars;
        private List<string> MyCollisions;
        private List<KTileSprite> MySpeedUps;
        private List<CCSprite> MyRedDoorBlocks;
        private List<KTileSprite> MyLaserGuns;
        private List<KTileSprite> MyLaserBeams;
        private List<HeroSprite> MyBombs;
        private List<KTileSprite> MyDetectorEnemies;
        private List<HiddenEnemy> MyHiddenEnemies;
        private List<CCRect> MyCheckPoints;
        private List<ScrollZone> MyScrollZones;
        private Dictionary<int, CCLabelBMFont> MyScoreLabels;
        private List<CCLayerColor> MyBorders;
        private List<FireWorkSprite> MyFireWorks;
        private List<KTileSprite> MyPowerUps;
        /// <summary>
        /// Holds a list of rectangles for each point key, alongside the single rectangle per point
        /// in MyDetectorEnemyAreas.
        /// </summary>
        private Dictionary<CCPoint, List<CCRect>> MyLaserGunAreas;
        private Dictionary<CCPoint, CCRect> MyDetectorEnemyAreas;
        private List<KTMXLayer> MySurvivalEnemyLayers, MySurvivalGemLayers, MySurvivalLaserGunLayers;
        private CCLayerColor MyBackground;
        private KTMXMap MyLevelMap;
        private KTMXLayer MyLevelForeLayer;
        private KTMXLayer MyLevelBackLayer;
        private CCLayer MyLevelZoomLayer;
        private CCSpriteBatchNode MyPlayerNode;
        private CCSpriteBatchNode MyFireWorksNode;
        private CCLayerColor MyMusicNameLayer;
        private AnimLayer MyAnimationLayer;
        private CCLayerColor MyFadeLayer, MyTopFadeLayer, MyTextBackLayer, MyMenuBackLayer;
        private CCLayer MyLogoNode;
        private CCSprite MyReadyLogo, MyCompletedLogo, MyResultsLogo, My1Logo, My2Logo, My3Logo, MyGoLogo;
        private AsqrMenuItem MyPlayButton, MyHomeButton, MyRetryButton;
        private CCMenu MyPlayMenu, MyHomeMenu, MyRetryMenu;
        private CCLabelBMFont MyPressLabel, MyToStartLabel;
        private CCSprite MyASprite;
        private CCLayerColor MyItemsLayer;
        private CCLabelBMFont MyLevelLabel;
        private CCLayerColor MyEnergyOrbLevelBar;
        private CCSprite MyOrbSprite;
        private CCLabelBMFont MyOrbCountLabel;
        private CCLayer MyGameCompletedNode;
        private CCLabelBMFont MyGameCompletedLabel;
        private AsqrMenuItem MyBackButton;
        private CCMenu MyBackMenu;
        private CCLabelBMFont MyRaceWinnerLabel;
        private CCSprite MyRaceWinnerSprite;
        private CCSprite MyFingerSprite;
        private CCMenuItem MyPauseMenuItem;
        private CCMenu MyPauseMenu;
        private int MyAfterAdState;
        /// <summary>
        /// Set only for online multiplayer, as the reciprocal of GameState.MultiPlayerScaleFactor;
        /// a factor of 2 gives 0.5.
        /// </summary>
        private float MyDataScaleRatio;
        private float MyDataSendCounter;
        private bool MyMultiPlayerGameCompleted;
        private float MyMultiPlayerGameCounter;
        private float MyTileUpdateCounter;
        private List<FireWorkSprite> MyExplosionItems;
        private float MyBorderCounter;
        /// <summary>
        /// Virtual thumbstick built from touch input on mobile. It is rebuilt on every in-game
        /// TouchMoved and reset to a default GamePadState on TouchEnded.
        /// </summary>
        private GamePadState MyTouchState;
        private CCLayerColor MyShieldButtonLayer;
        private AsqrMenuItem MyShieldButton;
        private CCMenu MyShieldMenu;
        /// <summary>
        /// True from TouchBegan until TouchEnded, but only for touches that arrive while no message
        /// box is shown.
        /// </summary>
        private bool MyTouched;
        /// <summary>
        /// Screen point the virtual stick is measured from. It is set where the finger lands,
        /// dragged along when the finger moves too far, and reset to Zero on release.
        /// </summary>
        private CCPoint MyTouchCenterLocation = CCPoint.Zero;
        public GameScene()
        {
            base.TouchEnabled = true;
            this.MyScreenSize = CCDirector.SharedDirector.WinSize;
            this.MyLevelForeLayer = null;
            this.MyLevelBackLayer = null;
            this.MyLevelMap = null;
            this.MyClockTickSoundId = 0;
            this.MyEnergyCollectSoundId = 0;
            // These two sound ids start at -1, while the clock-tick and energy-collect ids above
            // start at 0.
            this.MyCurrentPauseAlert = -1;
            this.MyButtonGap = 2f;
            this.MyEnemyMoveSoundId = -1;
            this.MyMineOnSoundId = -1;
            // The frames must be in the shared cache before any SpriteFrameByName lookup below,
            // since every sprite here is built from these sheets by frame name.
            CCSpriteFrameCache.SharedSpriteFrameCache.AddSpriteFramesWithFile("SpriteSheet.plist");
            CCSpriteFrameCache.SharedSpriteFrameCache.AddSpriteFramesWithFile("TextSheet.plist");
            KShapeCache.SharedShapeCache.AddShapesFromFile("Content/Physics/Physics.xml");
            this.MyBackground = new CCLayerColor(new CCColor4B(246, 246, 246, 255));
            this.AddChild(this.MyBackground);
            this.MyAnimationLayer = new AnimLayer();
            this.AddChild(this.MyAnimationLayer);
            this.MyEnemies = new List<KTileSprite>();
            this.MyCollectedStars = new List<CCSprite>();
            this.MyCollisions = new List<string>();
            this.MySpeedUps = new List<KTileSprite>();
            this.MyRedDoorBlocks = new List<CCSprite>();
            this.MyLaserGuns = new List<KTileSprite>();
            this.MyLaserBeams = new List<KTileSprite>();
            this.MyBombs = new List<HeroSprite>();
            this.MyDetectorEnemies = new List<KTileSprite>();
            this.MyBorders = new List<CCLayerColor>();
            this.MyFireWorks = new List<FireWorkSprite>();
            this.MyHiddenEnemies = new List<HiddenEnemy>();
            this.MyCheckPoints = new List<CCRect>();
            this.MyScrollZones = new List<ScrollZone>();
            this.MyScoreLabels = new Dictionary<int, CCLabelBMFont>();
            this.MyPowerUps = new List<KTileSprite>();
            this.MyLaserGunAreas = new Dictionary<CCPoint, List<CCRect>>();
            this.MyDetectorEnemyAreas = new Dictionary<CCPoint, CCRect>();
            this.MySurvivalEnemyLayers = new List<KTMXLayer>();
            this.MySurvivalGemLayers = new List<KTMXLayer>();
            this.MySurvivalLaserGunLayers = new List<KTMXLayer>();
            this.MyExplosionItems = new List<FireWorkSprite>();
            // A centre anchor means scaling this layer zooms around its middle rather than its
            // bottom-left corner.
            this.MyLevelZoomLayer = new CCLayer();
            this.MyLevelZoomLayer.AnchorPoint = new CCPoint(.5f, .5f);
            this.AddChild(this.MyLevelZoomLayer, 70);
            // Creates four hidden border strips at z 80, above the level layer. Types 0 and 2 are
            // quarter-width and full-height, and types 1 and 3 are full-width and quarter-height;
            // on an 800x480 screen that is 200x480 and 800x120. Their positions are not set here.
            for (int aScreenType = 0; aScreenType < 4; aScreenType++)
            {
                float aWidth;
                float aHeight;
                if (aScreenType == 0 || aScreenType == 2)
                {
                    aWidth = this.MyScreenSize.Width / 4;
                    aHeight = this.MyScreenSize.Height;
                }
                else
                {
                    aWidth = this.MyScreenSize.Width;
                    aHeight = this.MyScreenSize.Height / 4;
                }
                CCLayerColor aBorder = new CCLayerColor(new CCColor4B(246, 246, 246, 255), aWidth, aHeight);
                aBorder.Visible = false;
                this.AddChild(aBorder, 80);
                this.MyBorders.Add(aBorder);
            }
            // When the top cut-out size is positive, a semi-transparent strip (alpha 192) of that
            // height covers the top of the screen at the HUD's z-order.
            int aCutOutSize = General.GetTopCutOutSize();
            if (aCutOutSize > 0)
            {
                CCLayerColor aCutOut = new CCLayerColor(new CCColor4B(246, 246, 246, 192), this.MyScreenSize.Width, aCutOutSize);
                aCutOut.Position = new CCPoint(0, this.MyScreenSize.Height - aCutOut.ContentSize.Height);
                this.AddChild(aCutOut, 85);
            }
            this.MyItemsLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 192), this.MyScreenSize.Width, 96);
            // The 96-high items bar sits directly below the cut-out. With a 480 screen height and
            // no cut-out its bottom is at y 384.
            this.MyItemsLayer.Position = new CCPoint(0, this.MyScreenSize.Height - aCutOutSize - this.MyItemsLayer.ContentSize.Height);
            this.AddChild(this.MyItemsLayer, 85);
            // The level label, orb progress bar and, on mobile, the pause button, orb counter and
            // stars exist only in single-player Levels mode. Code that touches these fields must
            // expect them to be null in other modes.
            if (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Levels)
            {
                this.MyLevelLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Level] + " : 1", "Font.fnt");
                this.MyLevelLabel.AnchorPoint = new CCPoint(0, .5f);
                this.MyLevelLabel.Scale = .35f;
                this.MyLevelLabel.Position = new CCPoint(5, this.MyItemsLayer.ContentSize.Height / 2);
                this.MyItemsLayer.AddChild(this.MyLevelLabel);
                // The bar is three quarters of the screen width on mobile and half of it
                // otherwise. Its height is half the items bar, 48.
                this.MyEnergyOrbLevelBar = new CCLayerColor(new CCColor4B(213, 48, 238, 128), General.IsMobile ? this.MyScreenSize.Width * .75f : this.MyScreenSize.Width / 2, this.MyItemsLayer.ContentSize.Height / 2);
                this.MyItemsLayer.AddChild(this.MyEnergyOrbLevelBar);
                if (General.IsMobile)
                {
                    // Centred vertically inside the items bar ((96 - 48) / 2 = 24), starting a
                    // quarter of the way across the screen, and hidden at first.
                    this.MyEnergyOrbLevelBar.Position = new CCPoint(this.MyScreenSize.Width / 4, (this.MyItemsLayer.ContentSize.Height - this.MyEnergyOrbLevelBar.ContentSize.Height) / 2);
                    this.MyEnergyOrbLevelBar.Visible = false;
                    this.MyPauseMenuItem = new CCMenuItemSprite(new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Pause.png")), new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Pause.png")), this.PauseTapped);
                    // Keeps the button's right margin equal to its top and bottom margins inside
                    // the bar. With an 800 width and a 64-wide sprite: x = 800 - 32 - (96 - 64) /
                    // 2 = 752.
                    this.MyPauseMenuItem.Position = new CCPoint(this.MyScreenSize.Width - this.MyPauseMenuItem.ContentSize.Width / 2 - (this.MyItemsLayer.ContentSize.Height - this.MyPauseMenuItem.ContentSize.Width) / 2,
                        this.MyItemsLayer.ContentSize.Height / 2);
                    this.MyPauseMenu = new CCMenu(this.MyPauseMenuItem);
                    // A zero menu position lets the item's position above be read directly in
                    // items-bar coordinates.
                    this.MyPauseMenu.Position = CCPoint.Zero;
                    this.MyItemsLayer.AddChild(this.MyPauseMenu);
                    this.MyOrbSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Orb.png"));
                    // The orb icon is right-anchored and the count label left-anchored at the same
                    // x (11/32 of the width), so the icon ends exactly where the "0/0" text
                    // begins.
                    this.MyOrbSprite.AnchorPoint = new CCPoint(1, .5f);
                    this.MyOrbSprite.Position = new CCPoint(this.MyItemsLayer.ContentSize.Width * 11 / 32, this.MyItemsLayer.ContentSize.Height / 2);
                    this.MyItemsLayer.AddChild(this.MyOrbSprite);
                    this.MyOrbCountLabel = new CCLabelBMFont("0/0", "Font.fnt");
                    this.MyOrbCountLabel.AnchorPoint = new CCPoint(0, .5f);
                    this.MyOrbCountLabel.Scale = .35f;
                    this.MyOrbCountLabel.Position = new CCPoint(this.MyItemsLayer.ContentSize.Width * 11 / 32, this.MyItemsLayer.ContentSize.Height / 2);
                    this.MyItemsLayer.AddChild(this.MyOrbCountLabel);
                    // Three dimmed stars (opacity 64) tagged 1, 2 and 3 are centred at 11/16 of
                    // the bar width, one star width apart, so each can be looked up on the items
                    // bar by its tag.
                    CCSpriteFrame aStarFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Star_Medium.png");
                    CCSprite aStar = new CCSprite(aStarFrame);
                    aStar.Tag = 1;
                    aStar.Position = new CCPoint(this.MyItemsLayer.ContentSize.Width * 11 / 16 - aStar.ContentSize.Width, this.MyItemsLayer.ContentSize.Height / 2);
                    aStar.Opacity = 64;
                    this.MyItemsLayer.AddChild(aStar);
                    aStar = new CCSprite(aStarFrame);
                    aStar.Tag = 2;
                    aStar.Position = new CCPoint(this.MyItemsLayer.ContentSize.Width * 11 / 16, this.MyItemsLayer.ContentSize.Height / 2);
                    aStar.Opacity = 64;
                    this.MyItemsLayer.AddChild(aStar);
                    aStar = new CCSprite(aStarFrame);
                    aStar.Tag = 3;
                    aStar.Opacity = 64;
                    aStar.Position = new CCPoint(this.MyItemsLayer.ContentSize.Width * 11 / 16 + aStar.ContentSize.Width, this.MyItemsLayer.ContentSize.Height / 2);
                    this.MyItemsLayer.AddChild(aStar);
                }
            }
            // Opaque and visible from the start, so the level is hidden under it until this layer
            // is changed.
            this.MyFadeLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255));
            this.AddChild(this.MyFadeLayer, 90);
            this.MyTopFadeLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255));
            this.MyTopFadeLayer.Visible = false;
            // Its z-order of 1000000 keeps it above every other child of the scene, including
            // menus and logos.
            this.AddChild(this.MyTopFadeLayer, 1000000);
            this.MyTextBackLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255), this.MyScreenSize.Width, this.MyScreenSize.Height / 4);
            this.MyTextBackLayer.Visible = false;
            this.AddChild(this.MyTextBackLayer, 91);
            // The menu backing covers half the screen height on mobile and three quarters
            // elsewhere.
            this.MyMenuBackLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 255), this.MyScreenSize.Width, General.IsMobile ? this.MyScreenSize.Height / 2 : this.MyScreenSize.Height * 3 / 4);
            this.MyMenuBackLayer.Visible = false;
            this.AddChild(this.MyMenuBackLayer, 91);
            this.MyFireWorksNode = new CCSpriteBatchNode("SpriteSheet.png");
            this.MyFireWorksNode.Visible = false;
            this.AddChild(this.MyFireWorksNode, 92);
            this.MyLogoNode = new CCLayer();
            this.MyLogoNode.Visible = false;
            this.AddChild(this.MyLogoNode, 95);
            this.My1Logo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_1.png"));
            this.My1Logo.Visible = false;
            this.MyLogoNode.AddChild(this.My1Logo);
            this.My2Logo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_2.png"));
            this.My2Logo.Visible = false;
            this.MyLogoNode.AddChild(this.My2Logo);
            this.My3Logo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_3.png"));
            this.My3Logo.Visible = false;
            this.MyLogoNode.AddChild(this.My3Logo);
            this.MyGoLogo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_Go.png"));
            this.MyGoLogo.Visible = false;
            this.MyLogoNode.AddChild(this.MyGoLogo);
            // The Ready and Completed sprites take the frame name from the current language value,
            // so a frame must exist for each language that can be selected.
            this.MyReadyLogo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_Ready_" + GameState.Language.ToString() + ".png"));
            this.MyReadyLogo.Visible = false;
            this.MyLogoNode.AddChild(this.MyReadyLogo);
            this.MyPressLabel = new CCLabelBMFont("Press", "Font.fnt");
            this.MyPressLabel.AnchorPoint = new CCPoint(0, .5f);
            this.MyPressLabel.Scale = .25f;
            this.MyPressLabel.Visible = false;
            this.MyLogoNode.AddChild(this.MyPressLabel);
            this.MyASprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Controller_A.png"));
            this.MyASprite.AnchorPoint = new CCPoint(0, .5f);
            this.MyASprite.Visible = false;
            this.MyLogoNode.AddChild(this.MyASprite);
            this.MyToStartLabel = new CCLabelBMFont("to Start", "Font.fnt");
            this.MyToStartLabel.AnchorPoint = new CCPoint(0, .5f);
            this.MyToStartLabel.Scale = .25f;
            this.MyToStartLabel.Visible = false;
            this.MyLogoNode.AddChild(this.MyToStartLabel);
            this.MyCompletedLogo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_Completed_" + GameState.Language.ToString() + ".png"));
            this.MyCompletedLogo.Visible = false;
            this.MyLogoNode.AddChild(this.MyCompletedLogo);
            this.MyRaceWinnerLabel = new CCLabelBMFont("", "Font.fnt");
            this.MyRaceWinnerLabel.Scale = .5f;
            this.MyRaceWinnerLabel.Visible = false;
            this.MyLogoNode.AddChild(this.MyRaceWinnerLabel);
            this.MyRaceWinnerSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Hero.png"));
            this.MyRaceWinnerSprite.Visible = false;
            this.MyLogoNode.AddChild(this.MyRaceWinnerSprite);
            this.MyResultsLogo = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_Results.png"));
            this.MyResultsLogo.Visible = false;
            this.MyLogoNode.AddChild(this.MyResultsLogo);
            // General.CreateMenu fills the button and menu fields through ref. Home and Retry are
            // half the screen width minus twice the gap (4 units in total) and one button height
            // tall. Next Level is twice as tall and uses a 0.75 scale.
            this.MyLogoNode.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.MainMenu], ref this.MyHomeButton, ref this.MyHomeMenu, this.HomeTapped,
                new CCSize(this.MyScreenSize.Width / 2 - this.MyButtonGap * 2, General.MenuButtonHeight - this.MyButtonGap * 2), .5f));
            this.MyLogoNode.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.Retry], ref this.MyRetryButton, ref this.MyRetryMenu, this.RetryTapped,
                new CCSize(this.MyScreenSize.Width / 2 - this.MyButtonGap * 2, General.MenuButtonHeight - this.MyButtonGap * 2), .5f));
            this.MyLogoNode.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.NextLevel], ref this.MyPlayButton, ref this.MyPlayMenu, this.PlayTapped,
                new CCSize(this.MyScreenSize.Width / 2 - this.MyButtonGap * 2, General.MenuButtonHeight * 2 - this.MyButtonGap * 2), .75f));
            // All three result menus start hidden on the hidden logo node.
            this.MyPlayMenu.Visible = false;
            this.MyRetryMenu.Visible = false;
            this.MyHomeMenu.Visible = false;
            this.MyGameCompletedNode = new CCLayer();
            this.MyGameCompletedNode.Visible = false;
            this.AddChild(this.MyGameCompletedNode, 96);
            this.MyGameCompletedLabel = this.CreateLabel("To be Continued..");
            this.MyGameCompletedNode.AddChild(this.MyGameCompletedLabel);
            // This Menu button calls HomeTapped, the same handler as the Main Menu button.
            this.MyGameCompletedNode.AddChild(General.CreateMenu("Menu", ref this.MyBackButton, ref this.MyBackMenu, this.HomeTapped,
                new CCSize(this.MyScreenSize.Width / 2 - this.MyButtonGap * 2, this.MyScreenSize.Height / 4 - this.MyButtonGap * 2), 1));
            // The shield button exists only on mobile. Elsewhere MyShieldButtonLayer,
            // MyShieldButton and MyShieldMenu stay null.
            if (General.IsMobile)
            {
                this.MyShieldButtonLayer = new CCLayerColor(new CCColor4B(246, 246, 246, 192), this.MyScreenSize.Width, General.MenuButtonHeight);
                this.MyShieldButtonLayer.Visible = false;
                this.AddChild(this.MyShieldButtonLayer, 95);
                this.MyShieldButtonLayer.AddChild(General.CreateMenu(Translation.Sentences[SentenceDefinitions.GetShield], ref this.MyShieldButton, ref this.MyShieldMenu, this.ShieldTapped,
                    new CCSize(this.MyScreenSize.Width / 2 - this.MyButtonGap * 2, General.MenuButtonHeight - this.MyButtonGap * 2), .5f));
                this.MyShieldMenu.Visible = false;
            }
            this.MyMusicCounter = 10000f;
            // Effects are preloaded only when sound is enabled, and the preloaded set is fixed by
            // the names listed here.
            if (GameState.PlaySound)
            {
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Explode");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("HeroEnter");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("HeroLeave");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("EnergyCollect");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("MineOn");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("SwitchOn");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("ShieldOn");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Shatter");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Laser");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("EnemyReveal");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("FireworkExplosion");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("FireworkLaunch");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("CountDown1");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("CountDown2");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("GetReadyVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("ExcellentVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("ShieldVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Yay");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Oh");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("BombShoot");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("Alarm");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("ClockTick");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("GoodVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("GreatVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("MarvellousVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("LaserVoice");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("EnemyMove");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("LaserGunOn");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("LaserGunOff");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("ElectricLoop");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("StarCollect_1");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("StarCollect_2");
                CocosDenshion.CCSimpleAudioEngine.SharedEngine.PreloadEffect("StarCollect_3");
            }
            // The message-box callback is a single static slot, so building this scene replaces
            // whatever handler was registered before.
            KMessageBox.Callback = this;
            // The multiplayer callback and data scale ratio are set only for online games. In
            // other modes MyDataScaleRatio stays 0.
            if (GameState.GameType == GameTypes.OnlineMultiPlayer)
            {
                KMultiPlayer.Callback = this;
                this.MyDataScaleRatio = 1f / GameState.MultiPlayerScaleFactor;
            }
            // The update is scheduled and both callbacks are registered before LoadLevel runs, so
            // the scene is fully wired when level loading starts.
            this.ScheduleUpdate();
            this.LoadLevel();
        }
        public override bool TouchBegan(CCTouch touch)
        {
            // While a message box is shown the touch is declined by returning false, and none of
            // the state below changes.
            if (KMessageBox.IsShown)
            {
                return false;
            }
            this.MyTouched = true;
            // In the Menu or TapToStart state any touch starts the game. Only in game on mobile
            // does a touch anchor the virtual stick.
            if (this.MyGameState == GameStates.Menu || this.MyGameState == GameStates.TapToStart)
            {
                this.StartGame();
            }
            else if (General.IsMobile && this.MyGameState == GameStates.InGame)
            {
                // The point where the finger lands becomes the stick centre, so the stick reads
                // zero until the finger moves.
                this.MyTouchCenterLocation = touch.Location;
                if (this.MyFingerSprite != null)
                {
                    // The finger hint fades out over 0.25 s. Tag 99 lets a fade still running from
                    // an earlier touch be stopped first, so fade-in and fade-out never run
                    // together.
                    this.MyFingerSprite.StopActionByTag(99);
                    CCFadeTo aFadeTo = new CCFadeTo(.25f, 0);
                    aFadeTo.Tag = 99;
                    this.MyFingerSprite.RunAction(aFadeTo);
                }
            }
            return base.TouchBegan(touch);
        }
        public override void TouchMoved(CCTouch touch)
        {
            if (KMessageBox.IsShown)
            {
                return;
            }
            if (General.IsMobile && this.MyGameState == GameStates.InGame)
            {
                // The radius unit is r = 8 + TouchSensitivity * 8. When the finger is more than 2r
                // from the centre, the centre is pulled along the drag direction until the
                // distance is exactly 2r. With sensitivity 1, r = 16; a finger 40 away moves the
                // centre 8 toward it.
                CCPoint aDirection = touch.Location - this.MyTouchCenterLocation;
                float aLength = aDirection.Length;
                if (aLength > (8 + GameState.TouchSensitivity * 8) * 2)
                {
                    this.MyTouchCenterLocation += (aDirection / aLength) * (aLength - (8 + GameState.TouchSensitivity * 8) * 2);
                }
                // Dividing the offset by r puts the stick in units of r, so after the clamp above
                // its length is at most 2.
                CCPoint aStick = new CCPoint((touch.Location.X - this.MyTouchCenterLocation.X) / (8 + GameState.TouchSensitivity * 8), (touch.Location.Y - this.MyTouchCenterLocation.Y) / (8 + GameState.TouchSensitivity * 8));
                // Blends 95% of the new reading with 5% of the previous stored one. Going from 0
                // to a raw 2 gives 0.95 * 2 + 0.05 * 0 = 1.9.
                float x = aStick.X * kFilterFactor + (1f - kFilterFactor) * this.MyTouchState.ThumbSticks.Left.X;
                float y = aStick.Y * kFilterFactor + (1f - kFilterFactor) * this.MyTouchState.ThumbSticks.Left.Y;
                // Only the left stick carries input. The right stick and both triggers are zero,
                // and BigButton is passed as a pressed button.
                this.MyTouchState = new GamePadState(new Microsoft.Xna.Framework.Vector2(x, y), Microsoft.Xna.Framework.Vector2.Zero, 0f, 0f, Buttons.BigButton);
            }
            base.TouchMoved(touch);
        }
        public override void TouchEnded(CCTouch touch)
        {
            if (KMessageBox.IsShown)
            {
                return;
            }
            // Skipped when the touch ends while a message box is shown, because of the early
            // return above.
            this.MyTouched = false;
            if (General.IsMobile && this.MyGameState == GameStates.InGame)
            {
                // A default GamePadState zeroes the stick and releases every button, and the
                // centre goes back to Zero until the next finger-down.
                this.MyTouchState = new GamePadState();
                this.MyTouchCenterLocation = CCPoint.Zero;
                if (this.MyFingerSprite != null)
                {
                    // The finger hint fades back to full opacity over 0.25 s, again stopping any
                    // earlier tag-99 fade first.
                    this.MyFingerSprite.StopActionByTag(99);
                    CCFadeTo aFadeTo = new CCFadeTo(.25f, 255);
                    aFadeTo.Tag = 99;
                    this.MyFingerSprite.RunAction(aFadeTo);
                }
            }
            base.TouchEnded(touch);
        }
    }
}
