/*
 * Runs the round lifecycle of the game scene: rotating background music, the ready screen and the
 * multiplayer countdown, the hero start animation, hero hits, and level or session completion.
 * Control passes through chained cocos2d action sequences whose CCCallFuncN callbacks move
 * MyGameState forward. In single player the order is MoveReadyIn (ReadyMoveIn), then
 * ReadyMoveInFinished (TapToStart), then StartGame (StartAnimation), then StartGameFinished
 * (InGame). In multiplayer the order is StartMultiplayerGame, then StartGameCountDown, then
 * CountDownFinished, then StartGame. Hits enter EndGame, and EndGameFinished, called with the
 * finished hero node, restarts, completes, respawns or ends the session. State is shared through
 * the static GameState settings and the scene's My* nodes, and most slides use relative moves from
 * positions reset just before.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using CocosDenshion;
using Cocos2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SuperAsqr
{   
    public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
    {
        #region Messages

        void UpdateMusic()
        {
            // While a track is still playing this returns at once, so neither the track number nor
            // MyMusicCounter changes.
            if (CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying())
            {
                return;
            }
            if (GameState.PlayMusic && !GameState.PlaysIPodMusic) 
            {
                // Cycles the track number through 1 to 4. For example, 3 becomes 4, and 4 becomes
                // 5 and then wraps to 1. The new number is saved before the track starts, and the
                // same number picks both the title frame and the "InGame" asset.
                GameState.CurrentMusicNo++;
                if (GameState.CurrentMusicNo > 4) GameState.CurrentMusicNo = 1;
                GameState.SaveSettings();
                CCSprite tMusicSprite = new CCSprite(
                    CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Text_Music" + 
                        GameState.CurrentMusicNo.ToString() + ".png"));
                // The title panel is a black layer at alpha 64, 20 units wider and taller than the
                // title sprite. It is placed with its left edge at the screen width, just off the
                // right side.
                MyMusicNameLayer = new CCLayerColor(new CCColor4B(0, 0, 0, 64), 
                    tMusicSprite.ContentSize.Width + (20), tMusicSprite.ContentSize.Height + (20));
                MyMusicNameLayer.Position = new CCPoint(MyScreenSize.Width, 0);
                AddChild(MyMusicNameLayer, 100);
                tMusicSprite.Position = new CCPoint(MyMusicNameLayer.ContentSize.Width / 2, 
                    MyMusicNameLayer.ContentSize.Height / 2);
                MyMusicNameLayer.AddChild(tMusicSprite);
                // The panel slides left by its own width in 0.5 s, waits 3 s, slides back out in
                // 0.5 s, and is then handed to RemoveMusicNameLayer. This totals 4 s.
                CCEaseSineOut tEaseMoveIn = new CCEaseSineOut(
                    new CCMoveBy(0.5f, 
                        new CCPoint(-MyMusicNameLayer.ContentSize.Width, 0)));
                CCDelayTime tDelay = new CCDelayTime(3.0f);
                CCEaseSineIn tEaseMoveOut = new CCEaseSineIn(
                    new CCMoveBy(0.5f, new CCPoint(MyMusicNameLayer.ContentSize.Width, 0)));
                CCCallFuncN tCallFunction = new CCCallFuncN(RemoveMusicNameLayer);
                CCSequence tSequence = new CCSequence(tEaseMoveIn, tDelay, tEaseMoveOut, tCallFunction);
                MyMusicNameLayer.RunAction(tSequence);
                // The title fade is timed against the panel slide. It waits 0.5 s until the
                // slide-in ends, fades in over 0.25 s, holds 2.5 s and fades out over 0.25 s. That
                // ends at 3.5 s, exactly when the slide-out begins.
                tMusicSprite.Opacity = 0;
                CCDelayTime tDelayFadeIn = new CCDelayTime(0.5f);
                CCFadeTo tFadeTo = new CCFadeTo(0.25f, 255);
                CCDelayTime tDelayFadeOut = new CCDelayTime(2.5f);
                CCFadeTo tFadeOutTo = new CCFadeTo(0.25f, 0);
                CCSequence tSequence2 = new CCSequence(tDelayFadeIn, tFadeTo, tDelayFadeOut, tFadeOutTo);
                tMusicSprite.RunAction(tSequence2);
                CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume = 0.8f;
                CCSimpleAudioEngine.SharedEngine.PlayBackgroundMusic("InGame" + GameState.CurrentMusicNo.ToString(), true);                
            }
            // Restarting the counter marks when the current track began. EndGameFinished compares
            // it with Music_Duration to decide whether to fade the music out.
            MyMusicCounter = 0.0f;
        }

        /// <summary>
        /// Plays a 3, 2, 1, GO countdown using four independent sequences staggered by delays of 0,
        /// 1, 2 and 3 s. Only the GO sequence ends by calling CountDownFinished, which starts the
        /// game about 4 s after this call.
        /// </summary>
        void StartGameCountDown()
        {
            // CCMoveBy is relative, so every logo is reset to a quarter of the screen height
            // before each countdown. Each then rises by another quarter to the centre; without the
            // reset, a second countdown would start from wherever the last one ended.
            My1Logo.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 4);
            My2Logo.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 4);
            My3Logo.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 4);
            MyGoLogo.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 4);

            CCShow tShow1 = new CCShow();
            CCCallFuncN tSound1 = new CCCallFuncN(PlayCountDown1Sound);
            // The scale and the rise run together inside a CCSpawn over 1 s with elastic easing.
            // The logo is hidden once both finish, just as the next number appears.
            CCEaseElasticOut tGrow1 = new CCEaseElasticOut(new CCScaleTo(1.0f, 1.0f));
            CCEaseElasticOut tMove1 = new CCEaseElasticOut(new CCMoveBy(1.0f, 
                new CCPoint(0,MyScreenSize.Height / 4)));
            CCSpawn tEase1 = new CCSpawn(tGrow1, tMove1);
            CCHide tHide1 = new CCHide();
            CCSequence tSequence1 = new CCSequence(tShow1, tSound1, tEase1, tHide1);
            My3Logo.RunAction(tSequence1);

            CCDelayTime tDelay2 = new CCDelayTime(1.0f);
            CCShow tShow2 = new CCShow();
            CCCallFuncN tSound2 = new CCCallFuncN(PlayCountDown1Sound);
            CCEaseElasticOut tGrow2 = new CCEaseElasticOut(new CCScaleTo(1.0f, 1.0f));
            CCEaseElasticOut tMove2 = new CCEaseElasticOut(new CCMoveBy(1.0f, 
                new CCPoint(0, MyScreenSize.Height / 4)));
            CCSpawn tEase2 = new CCSpawn(tGrow2, tMove2);
            CCHide tHide2 = new CCHide();
            CCSequence tSequence2 = new CCSequence(tDelay2, tShow2,  tSound2, tEase2, tHide2);
            My2Logo.RunAction(tSequence2);

            CCDelayTime tDelay3 = new CCDelayTime(2.0f);
            CCShow tShow3 = new CCShow();
            CCCallFuncN tSound3 = new CCCallFuncN(PlayCountDown1Sound);
            CCEaseElasticOut tGrow3 = new CCEaseElasticOut(new CCScaleTo(1.0f, 1.0f));
            CCEaseElasticOut tMove3 = new CCEaseElasticOut(new CCMoveBy(1.0f, 
                new CCPoint(0,MyScreenSize.Height / 4)));
            CCSpawn tEase3 = new CCSpawn(tGrow3, tMove3);
            CCHide tHide3 = new CCHide();
            CCSequence tSequence3 = new CCSequence(tDelay3, tShow3, tSound3, tEase3, tHide3);
            My1Logo.RunAction(tSequence3);

            CCDelayTime tDelay4 = new CCDelayTime(3.0f);
            CCShow tShow4 = new CCShow();
            CCCallFuncN tSound4 = new CCCallFuncN(PlayCountDown2Sound);
            CCEaseElasticOut tGrow4 = new CCEaseElasticOut(new CCScaleTo(1.0f, 1.0f));
            CCEaseElasticOut tMove4 = new CCEaseElasticOut(new CCMoveBy(1.0f, 
                new CCPoint(0, MyScreenSize.Height / 4)));
            CCSpawn tEase4 = new CCSpawn(tGrow4, tMove4);
            CCHide tHide4 = new CCHide();
            CCCallFuncN tFinished = new CCCallFuncN(CountDownFinished);
            CCSequence tSequence4 = new CCSequence(tDelay4, tShow4, tSound4, 
                tEase4, tHide4, tFinished);
            MyGoLogo.RunAction(tSequence4);

            // The spoken "get ready" plays immediately, alongside the first count-down beep from
            // the "3" sequence.
            if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("GetReadyVoice");
            MyLogoNode.Visible = true;
        }

        void PlayCountDown1Sound(CCNode sender)
        {
            if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("CountDown1");
        }

        void PlayCountDown2Sound(CCNode sender)
        {
            if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("CountDown2");
        }

        void CountDownFinished(CCNode sender)
        {
            StartGame();
        }
            
        /// <summary>
        /// Resets the data-send timer, fades the fade layer out over 0.5 s, slides the text panel
        /// in and starts the countdown, which leads on to StartGame.
        /// </summary>
        void StartMultiplayerGame()
        {
            MyDataSendCounter = 0.0f;

            CCFadeOut tFadeOut = new CCFadeOut(0.5f);

            MyFadeLayer.RunAction(tFadeOut);

            MoveTextBackground(true);

            StartGameCountDown();
        }

        /// <summary>
        /// Slides the text panel in from the right or out to the left. Moving in, it starts at x =
        /// screen width and 3/8 of the screen height and moves left by one screen width to x = 0 in
        /// 0.25 s, fading to alpha 192 over 0.5 s. Moving out, it moves left by another screen
        /// width while fading to 0, then hides. The move-out therefore assumes the panel is resting
        /// at x = 0.
        /// </summary>
        void MoveTextBackground(
                        bool moveIn)
        {
            if (moveIn)
            {
                MyTextBackLayer.Visible = true;
                MyTextBackLayer.Opacity = 0;
                MyTextBackLayer.Position = new CCPoint(MyScreenSize.Width, 
                                                MyScreenSize.Height * 3.0f / 8.0f);

                CCEaseSineOut tEaseIn = new CCEaseSineOut(
                    new CCMoveBy(0.25f, 
                        new CCPoint(-MyScreenSize.Width, 0.0f)));
                CCFadeTo tFadeIn = new CCFadeTo(0.5f, 192);

                MyTextBackLayer.RunAction(new CCSpawn(tEaseIn, tFadeIn));
            }
            else
            {
                CCEaseSineIn tEaseOut = new CCEaseSineIn(
                    new CCMoveBy(0.25f,
                        new CCPoint(-MyScreenSize.Width, 0.0f)));

                CCFadeTo tFadeOut = new CCFadeTo(0.5f, 0);

                CCHide tHide = new CCHide();

                MyTextBackLayer.RunAction(new CCSequence(new CCSpawn(tEaseOut, tFadeOut), tHide));
            }
        }

        /// <summary>
        /// Mirror of MoveTextBackground: this panel enters from the left and leaves to the right.
        /// Its y is taken from MyTextBackLayer's current y minus its own height, so
        /// MoveTextBackground(true) has to set that y first, as MoveReadyIn does.
        /// </summary>
        void MoveShieldButtonBackground(
                        bool moveIn)
        {
            if (moveIn)
            {
                MyShieldButtonLayer.Visible = true;
                MyShieldButtonLayer.Opacity = 0;
                MyShieldButtonLayer.Position = new CCPoint(-MyScreenSize.Width, 
                    MyTextBackLayer.PositionY - MyShieldButtonLayer.ContentSize.Height);

                CCEaseSineOut tEaseIn = new CCEaseSineOut(
                    new CCMoveBy(0.25f,
                        new CCPoint(MyScreenSize.Width, 0.0f)));
                CCFadeTo tFadeIn = new CCFadeTo(0.5f, 192);

                MyShieldButtonLayer.RunAction(new CCSpawn(tEaseIn, tFadeIn));
            }
            else
            {
                CCEaseSineIn tEaseOut = new CCEaseSineIn(
                    new CCMoveBy(0.25f,
                        new CCPoint(MyScreenSize.Width, 0.0f)));

                CCFadeTo tFadeOut = new CCFadeTo(0.5f, 0);

                CCHide tHide = new CCHide();

                MyShieldButtonLayer.RunAction(new CCSequence(new CCSpawn(tEaseOut, tFadeOut), tHide));
            }
        }

        void StartMultiPlayerSession()
        {
            // A centre anchor with x at half the screen width centres the level label horizontally
            // and keeps its current y.
            MyLevelLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
            MyLevelLabel.Position = new CCPoint(MyScreenSize.Width / 2.0f, MyLevelLabel.PositionY);

            MyMultiPlayerGameCompleted = false;
            // The session counter starts at (3 * 60) + 1 = 181. The multiplayer session goes
            // straight to StartGame without the ready screen.
            MyMultiPlayerGameCounter = (3 * 60) + 1;
            StartGame();
        }

        /// <summary>
        /// Animates the level layer in from a random zoom. CCRandom.Next(100) gives 0 to 99, so
        /// values 50 to 99 start at scale 10 and 0 to 49 start at 0.1, an even split. Both cases
        /// ease to scale 0.5 while rotating from -135 to 0 over 1 s.
        /// </summary>
        void AnimateLevelEntry()
        {
            int tRandomNo = CCRandom.Next(100);
            MyLevelZoomLayer.Scale = tRandomNo >= 50 ? 10.0f : 0.1f;
            MyLevelZoomLayer.Rotation = -135.0f;
            CCEaseSineOut tEase = new CCEaseSineOut(new CCScaleTo(1.0f, 1.0f / 2.0f));
            // Tag 99 lets StartGame find and stop this scale action if the player starts early, so
            // it cannot fight StartGame's own scale to 1.0. The rotation is untagged and keeps
            // running.
            tEase.Tag = 99;
            CCEaseSineOut tEaseRotate = new CCEaseSineOut(new CCRotateTo(1.0f, 0.0f));

            MyLevelZoomLayer.RunAction(tEase);
            MyLevelZoomLayer.RunAction(tEaseRotate);
        }

        /// <summary>
        /// Shows the single-player ready screen. The state stays ReadyMoveIn until the logo
        /// finishes sliding in, when ReadyMoveInFinished switches it to TapToStart.
        /// </summary>
        void MoveReadyIn()
        {
            MenuManager.Clear();

            MyGameState = GameStates.ReadyMoveIn;
            MyCompletedLogo.Visible = false;
            MyPlayMenu.Visible = false;
            MyRetryMenu.Visible = false;
            MyHomeMenu.Visible = false;

            // The ready logo starts at 1.5 screen widths and moves left by one width, ending at
            // the screen centre. For example, with an 800-unit width it goes from 1200 to 400 in
            // 0.5 s, while the fade layer fades out over the same 0.5 s.
            MyReadyLogo.Position = new CCPoint(MyScreenSize.Width * 1.5f, MyScreenSize.Height / 2);
            MyReadyLogo.Scale = 0.75f;
            MyReadyLogo.Visible = false;
            MyLogoNode.Visible = true;

            CCShow tShowLogo = new CCShow();
            CCEaseSineOut tMoveIn = new CCEaseSineOut(new CCMoveBy(0.5f, 
                new CCPoint(-MyScreenSize.Width, 0)));
            CCCallFuncN tCallMoveInFinished = new CCCallFuncN(ReadyMoveInFinished);
            CCSequence tShowLogoSequence = new CCSequence(tShowLogo, tMoveIn, tCallMoveInFinished);
            CCFadeOut tFadeOut = new CCFadeOut(0.5f);
            MyReadyLogo.RunAction(tShowLogoSequence);
            MyFadeLayer.RunAction(tFadeOut);

            // Lays out the "press", A button and "to start" items in one row with two 5-unit gaps,
            // giving 10 in all. The x computed here is half the space left over. For example, on
            // an 800-wide screen with scaled widths 200, 40 and 150, x = (800 - 200 - 40 - 150 -
            // 10) / 2 = 200. The A sprite then goes at 405 and "to start" at 450, all one
            // ready-logo height below the centre line.
            float tTextWidth = (MyScreenSize.Width - 
                (MyPressLabel.ContentSize.Width * MyPressLabel.Scale) - 
                MyASprite.ContentSize.Width - (MyToStartLabel.ContentSize.Width * MyToStartLabel.Scale)
                - 10.0f) / 2.0f;
            MyPressLabel.Position = new CCPoint(tTextWidth, MyScreenSize.Height / 2.0f - MyReadyLogo.ContentSize.Height);
            MyASprite.Position = new CCPoint(MyPressLabel.PositionX + 
                MyPressLabel.ContentSize.Width * MyPressLabel.Scale + 5f, 
                MyScreenSize.Height / 2.0f - MyReadyLogo.ContentSize.Height);
            MyToStartLabel.Position = new CCPoint(MyASprite.PositionX + MyASprite.ContentSize.Width + 5f,
                MyScreenSize.Height / 2.0f - MyReadyLogo.ContentSize.Height);
            // The keyboard or pad prompt is shown only off mobile.
            MyPressLabel.Visible = !General.IsMobile;
            MyASprite.Visible = !General.IsMobile;
            MyToStartLabel.Visible = !General.IsMobile;

            MoveTextBackground(true);

            // On mobile, when a rewarded video is available, the shield offer slides in from -3/4
            // of the screen width by one width, ending at +1/4 width. StartGame later slides it
            // right by one more width to take it off screen.
            if ((General.IsMobile) && (AdManager.Instance.HasRewardedVideo))
            {
                MyShieldMenu.Position = new CCPoint(-MyScreenSize.Width * 3.0f / 4.0f, 0);
                MyShieldMenu.Visible = true;
                CCEaseSineOut tEaseMoveIn = new CCEaseSineOut(new CCMoveBy(0.5f, 
                    new CCPoint(MyScreenSize.Width, 0)));
                MyShieldMenu.RunAction(tEaseMoveIn);

                MoveShieldButtonBackground(true);
            }

            if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("GetReadyVoice");
        }

        /// <summary>
        /// Settles the rewarded-shield offer, with the float parameter unused. A shield power-up is
        /// created for the local player only when General.IsRewarded is true. The shield panel is
        /// hidden and the analytics event is sent with the level number in both outcomes.
        /// </summary>
        public void MobileRewardShieldOffer(
            float time)
        {
            if (General.IsRewarded == true)
            {
                CreatePowerUp(GetLocalPlayer(), PowerUps.ShieldPowerUp);
                if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("Yay");
            }
            MyShieldButtonLayer.Visible = false;

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Shield Opportunity",
                                new Dictionary<string, string> {

                                    {"LevelNo", GameState.CurrentLevel.ToString()}
                                    });
        }

        void ReadyMoveInFinished(CCNode sender)
        {
            MyGameState = GameStates.TapToStart;
        }

        /// <summary>
        /// Clears the ready UI and sends the heroes in. The state becomes StartAnimation here and
        /// changes to InGame only when StartGameFinished runs for the local hero.
        /// </summary>
        void StartGame()
        {
            MoveTextBackground(false);
            // Stopping the ready logo's actions first keeps an unfinished slide-in from running
            // alongside the slide-out. The slide-out moves it from the centre one width further
            // left and then hides it.
            MyReadyLogo.StopAllActions();
            MyFadeLayer.Visible = false;
            CCEaseSineIn tMoveOut = new CCEaseSineIn(new CCMoveBy(0.5f, 
                new CCPoint(-MyScreenSize.Width, 0)));
            CCHide tHide = new CCHide();
            MyReadyLogo.RunAction(new CCSequence(tMoveOut, tHide));

            // The logo node is hidden only after 0.5 s, the same length as the ready logo's
            // slide-out.
            CCDelayTime tDelay = new CCDelayTime(0.5f);
            CCHide tHideLogo = new CCHide();
            MyLogoNode.RunAction(new CCSequence(tDelay, tHideLogo));

            // Only a visible shield offer is withdrawn. It goes right by one screen width, from
            // +1/4 width to off screen, together with its panel.
            if ((General.IsMobile) && (MyShieldMenu.Visible))
            {
                MyShieldMenu.StopAllActions();
                CCEaseSineIn tEaseMoveOut = new CCEaseSineIn(new CCMoveBy(0.5f, 
                    new CCPoint(MyScreenSize.Width, 0)));
                CCHide tHide1 = new CCHide();
                MyShieldMenu.RunAction(new CCSequence(tEaseMoveOut, tHide1));

                MoveShieldButtonBackground(false);
            }

            MyPressLabel.Visible = false;
            MyASprite.Visible = false;
            MyToStartLabel.Visible = false;

            // The keys are copied to an array and indexed by position. In race multiplayer each
            // hero is flagged IsRacing, which EndGameFinished later checks before respawning it.
            int[] tPlayerNos = GameState.Players.Keys.ToArray<int>();
            for (int i = 0; i < GameState.Players.Count; i++)
            {
                HeroSprite tHero = GameState.Players[tPlayerNos[i]];
                if ((GameState.GameType != GameTypes.SinglePlayer) &&
                    (GameState.MultiPlayerType == MultiPlayerTypes.Race))
                {
                    tHero.IsRacing = true;
                }
                RunHeroAnimation(tHero, true, 255);
            }
            // If the entry animation is still running, its tagged scale action is stopped so the
            // new 0.5 s scale to 1.0 is the only one changing the scale.
            if (MyLevelZoomLayer.NumberOfRunningActions() > 0)
            {
                CCAction tActionToStop = MyLevelZoomLayer.GetActionByTag(99);
                MyLevelZoomLayer.StopAction(tActionToStop);
            }
            CCEaseSineIn tEase = new CCEaseSineIn(new CCScaleTo(0.5f, 1.0f));
            MyLevelZoomLayer.RunAction(tEase);

            if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("HeroEnter");
            MenuManager.Clear();
            if (General.IsMobile)
            {
                // On mobile the touch pad state is replaced with a fresh one, so no touch input
                // carries over from the ready screen.
                MyTouchState = new GamePadState();
            }
            if (!GameState.RemoveAds)
            {
                AdManager.Instance.SetBannerVisibility(false);
            }
            MyGameState = GameStates.StartAnimation;
        }

        /// <summary>
        /// Any node can finish its start animation, but only the local player's hero moves the
        /// state to InGame. On mobile, level 1 also starts the finger tutorial at that point.
        /// </summary>
        void StartGameFinished(CCNode sender)
        {
            if (sender != GetLocalPlayer()) 
            {
                return;
            }
            MyGameState = GameStates.InGame;
            if ((General.IsMobile) && (GameState.CurrentLevel == 1))
            {
                StartFingerTutorialAnimation();
            }
        }

        /// <summary>
        /// Handles a hit on a hero according to its current power-up. A shield absorbs the hit, the
        /// two grace states ignore it, and anything else becomes an explosion or a race hit.
        /// </summary>
        void EndGame(HeroSprite hero)
        {
            switch (hero.PowerUp)
            {
                case PowerUps.ShieldPowerUp:
                    {
                        // The shield is removed at once and again through the callback after the 2
                        // s, 5-blink sequence. PowerUp is set to PostShieldPowerUp only after the
                        // first call, so hits during the blink land in the ignored grace case.
                        RemoveShield(this, hero);

                        CCBlink tBlink = new CCBlink(2.0f, 5);
                        CCCallFuncND tRemoveShield = new CCCallFuncND(RemoveShield, hero);
                        CCSequence tSequence = new CCSequence(tBlink, tRemoveShield);
                        hero.RunAction(tSequence);
                        if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("Shatter");
                        hero.PowerUp = PowerUps.PostShieldPowerUp;
                    }
                    break;
                // The grace states after a shield hit and after a race hit ignore the hit completely.
                case PowerUps.PostShieldPowerUp:
                case PowerUps.PostRaceHitPowerUp:
                    break;
                default:
                    {
                        // In online play the local explosion is also sent to the other players as
                        // a PlayerExplosion event.
                        if (GameState.GameType == GameTypes.OnlineMultiPlayer)
                        {
                            Hashtable tEvent = new Hashtable();
                            tEvent.Add("D", true);
                            KMultiPlayer.SendData(true, tEvent, 
                            MultiPlayerDatas.PlayerExplosion, false);
                        }
                        // In race multiplayer a hit plays the race-hit animation and grants the
                        // PostRaceHit grace state instead of an explosion. Only single player
                        // moves the whole game to GameOver; other multiplayer modes leave the
                        // state alone.
                        if ((GameState.GameType != GameTypes.SinglePlayer) &&
                            (GameState.MultiPlayerType == MultiPlayerTypes.Race))
                        {
                        RunHeroRaceHitAnimation(hero);
                        hero.PowerUp = PowerUps.PostRaceHitPowerUp;
                        }
                        else
                        {
                        RunHeroExplosionAnimation(hero);
                        if (GameState.GameType == GameTypes.SinglePlayer)
                        {
                          MyGameState = GameStates.GameOver;
                        }
                        }
                        if (GameState.PlaySound) 
                        {
                            CCSimpleAudioEngine.SharedEngine.PlayEffect("Explode");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs when a hero's end animation finishes, with that hero as the sender. It hides the
        /// hero, stops rumble on the local player's pad, and then branches on the game type and
        /// mode.
        /// </summary>
        void EndGameFinished(CCNode sender)
        {
            HeroSprite tHero = (HeroSprite)sender;
            tHero.Visible = false;
            if (IsLocalPlayer(tHero))
            {
                if (GameState.GameType == GameTypes.SinglePlayer)
                {
                    // Single player stops vibration on the primary player's pad, while multiplayer
                    // uses the hero's own player number.
                    GamePad.SetVibration(MenuManager.PrimaryPlayerIndex, 0, 0);
                }
                else
                {
                    GamePad.SetVibration(tHero.PlayerNo, 0, 0);
                }
            }
            if (GameState.GameType == GameTypes.SinglePlayer)
            {
                switch (GameState.SinglePlayerType)
                {
                    case SinglePlayerTypes.Levels:
                        // In level mode the fade layer fades in over 0.5 s before
                        // FailedFadeInFinished calls GotoNextLevel(0.0f).
                        MyFadeLayer.Visible = true;
                        CCFadeIn tFadeIn = new CCFadeIn(0.5f);
                        CCCallFuncN tCallFadeInFinished = new CCCallFuncN(FailedFadeInFinished);
                        CCSequence tFadeInSequence = new CCSequence(tFadeIn, tCallFadeInFinished);
                        MyFadeLayer.RunAction(tFadeInSequence);
                        // The music is faded out only when it has played for more than 90 seconds.
                        if (MyMusicCounter > Music_Duration)
                        {
                            Schedule(FadeOutMusic);
                        }
                        break;
                    case SinglePlayerTypes.Survival:
                        CompleteGame();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (GameState.MultiPlayerType)
                {
                    // The session ends only when no hero is still playing. This hero is marked out
                    // first, and any other hero still playing returns early. For example, with
                    // three players the first two to finish return here, and the third reaches
                    // CompleteMultiPlayerSession.
                    case MultiPlayerTypes.MultiSurvival:
                        tHero.IsPlaying = false;
                        int[] tPlayerNos = GameState.Players.Keys.ToArray<int>();
                        for (int i = 0; i < GameState.Players.Count; i++)
                        {
                            if (GameState.Players[tPlayerNos[i]].IsPlaying) return;
                        }
                        CompleteMultiPlayerSession();
                        break;
                    case MultiPlayerTypes.Race:
                        // In race mode a hero that is still racing is reset, put back at its start
                        // position and animated in again, instead of being removed.
                        if (tHero.IsRacing)
                        {
                            tHero.ResetHero();
                            tHero.Position = tHero.StartPosition;
                            RunHeroAnimation(tHero, true, 255);
                        }
                        break;
                    default:
                        break;
                }

            }
        }

        void FailedFadeInFinished(CCNode tSender)
        {
            GotoNextLevel(0.0f);
        }

        /// <summary>
        /// In level mode this plays the exit animation and sets Completed. In survival mode it
        /// skips the animation and goes straight to the completion menu. Any other game type does
        /// nothing here.
        /// </summary>
        void CompleteGame()
        {
            if ((GameState.GameType == GameTypes.SinglePlayer) && 
                (GameState.SinglePlayerType == SinglePlayerTypes.Levels))
            {
                HeroSprite tHero = GetLocalPlayer();
                // Over 0.5 s the hero scales by 5, turns 180 degrees and fades out together, then
                // CompleteGameFinished shows the menu. A decal child, if present, fades and hides
                // alongside it.
                CCScaleBy tGrow = new CCScaleBy(0.5f, 5.0f);
                CCRotateBy tSpin = new CCRotateBy(0.5f, 180.0f);
                CCFadeOut tFadeOut = new CCFadeOut(0.5f);
                CCSpawn tEaseOut = new CCSpawn(tGrow, tSpin, tFadeOut);
                CCCallFuncN tCompleted = new CCCallFuncN(CompleteGameFinished);
                CCSequence tSequence = new CCSequence(tEaseOut, tCompleted);
                tHero.RunAction(tSequence);

                CCSprite tSprite = tHero.GetChildByTag(HeroSprite.DecalTag) as CCSprite;
                if (tSprite != null)
                {
                    CCFadeTo tFadeTo = new CCFadeTo(0.5f, 0);
                    CCHide tHide = new CCHide();
                    tSprite.RunAction(new CCSequence(tFadeTo, tHide));
                }
                CCEaseSineOut tZoomOut = new CCEaseSineOut(new CCScaleTo(0.5f, 0.5f));
                MyLevelZoomLayer.RunAction(tZoomOut);
                if (GameState.PlaySound) CCSimpleAudioEngine.SharedEngine.PlayEffect("HeroLeave");
                // A sound id of 0 means no clock tick is playing. The id is reset after stopping
                // so the tick is not stopped twice.
                if ((GameState.PlaySound) && (MyClockTickSoundId > 0))
                {
                    CCSimpleAudioEngine.SharedEngine.StopEffect(MyClockTickSoundId);
                    MyClockTickSoundId = 0;
                }
                if ((General.IsMobile) && (tHero.PowerUp == PowerUps.ShieldPowerUp))
                {
                    RemoveShield(this, tHero);
                }
                MyGameState = GameStates.Completed;

            }
            else if ((GameState.GameType == GameTypes.SinglePlayer) && 
                (GameState.SinglePlayerType == SinglePlayerTypes.Survival))
            {
                CompleteGameFinished(null);
            }
        }

        /// <summary>
        /// The node argument is not read, so the survival path can pass null. In single player the
        /// menu panel enters from the right at a quarter (mobile) or an eighth of the screen
        /// height, slides to x = 0 and fades to 192 over 0.5 s before MenuBackLayerMoveInFinished
        /// runs. In any other game type control passes to CheckMultiPlayerSessionCompleted.
        /// </summary>
        void CompleteGameFinished(CCNode tNode)
        {
            if (GameState.GameType == GameTypes.SinglePlayer)
            {
                MyMenuBackLayer.Position = new CCPoint(MyScreenSize.Width, (General.IsMobile) ? 
                    MyScreenSize.Height / 4 : MyScreenSize.Height / 8);
                MyMenuBackLayer.Visible = true;
                MyMenuBackLayer.Opacity = 0;
                CCEaseSineOut tEaseIn = new CCEaseSineOut(
                    new CCMoveBy(0.5f,
                        new CCPoint(-MyScreenSize.Width, 0.0f)));
                CCFadeTo tFadeIn = new CCFadeTo(0.5f, 192);
                CCCallFuncN tCallFinished = new CCCallFuncN(MenuBackLayerMoveInFinished);
                CCSequence tSequence = new CCSequence(new CCSpawn(tEaseIn, tFadeIn), tCallFinished);
                MyMenuBackLayer.RunAction(tSequence);
            }
            else
            {
                CheckMultiPlayerSessionCompleted();
            }
        }

        #endregion
    }
}
