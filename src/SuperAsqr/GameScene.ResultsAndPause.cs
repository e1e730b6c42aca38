/*
 * Builds the end-of-round screen once the menu back layer has slid in, and handles the buttons and
 * pause box around it. For a completed single-player level it settles any active challenge,
 * records orbs and stars, unlocks achievements, advances CurrentLevel and saves, then animates
 * stars and the Play, Retry and Home menus. Survival rounds get Retry and Home. Other multiplayer
 * rounds list players by score and offer only Home. CalculateEarnedStars and CalculatePlayerRanks
 * supply the star count and the score order used by these screens and by the fireworks check. The
 * tap handlers use the fade layers as a busy gate and MenuManager as shared focus state, and
 * RetryTapped depends on the level advance made here.
 */
using Cocos2D;
using CocosDenshion;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SuperAsqr
{
    public partial class GameScene: CCScene,KTMXLayerDelegate,IMessageBackCallback,IMultiPlayerCallback
    {
        /// <summary>
        /// Runs when the menu back layer finishes moving in. It picks one of three result layouts
        /// from GameType, SinglePlayerType and MultiPlayerType, then decides on fireworks and shows
        /// MyLogoNode.
        /// </summary>
        private void MenuBackLayerMoveInFinished(CCNode sender)
        {

            // Stays empty in the Levels branch; it is filled by the other two branches, and the
            // fireworks check only indexes it for online games.
            List<int> sortedPlayerNos = new List<int>();


            // The pre-start prompts are hidden so they do not overlap the results.
            MyReadyLogo.Visible = false;
            MyPressLabel.Visible = false;
            MyASprite.Visible = false;
            MyToStartLabel.Visible = false;
            // Levels branch: the only path that changes saved progress, moving CurrentLevel on by
            // one and calling SaveSettings.
            if (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Levels)
            {

                MyCompletedLogo.StopAllActions();
                MyCompletedLogo.Scale = 0.75f;
                // The logo starts one and a half screen widths to the right; moving it by minus
                // one width over 0.5 s ends it at the horizontal centre, with its top near the top
                // of the back layer.
                MyCompletedLogo.Position = new CCPoint(MyScreenSize.Width * 3 / 2, MyMenuBackLayer.PositionY + MyMenuBackLayer.ContentSize.Height - MyCompletedLogo.ContentSize.Height / 2);
                MyCompletedLogo.Visible = true;
                var aCompletedAction = new CCEaseSineOut(new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width, 0f)));
               
                MyCompletedLogo.RunAction(aCompletedAction);




                // aDelay holds back the menus, stars and voice until any challenge banner has
                // finished; it stays 0 when no challenge is completed.
                float aDelay = 0;
                bool aIsCompleted = false;
                int aExtraGetOrbCount = 0;
                switch (GameState.Challenge)
                {
                    case Challenges.CompleteLevelX:
                        // ChallengeData is split on ';' and fields 1 and 2 are read. Here the
                        // challenge counts as done while the level just finished is at or below
                        // field 1, and the reward is field 2 orbs.
                        int aMaxLevel = int.Parse(GameState.ChallengeData.Split(";")[1]);
                        if (GameState.CurrentLevel <= aMaxLevel)
                        {
                            aExtraGetOrbCount = int.Parse(GameState.ChallengeData.Split(";")[2]);
                            aIsCompleted = true;
                        }
                        break;
                    case Challenges.CollectXPowerOrbs:
                        // ChallengeCounter adds up orbs over runs, but completion is tested
                        // against this run's MyCollectedEnergyOrbs only. The reward is field 1
                        // times field 2: data with fields 20 and 5 pays 20 * 5 = 100 orbs.
                        GameState.ChallengeCounter += MyCollectedEnergyOrbs;
                        int aMaxOrbs = int.Parse(GameState.ChallengeData.Split(";")[1]);

                        if (MyCollectedEnergyOrbs >= aMaxOrbs)
                        {
                            aExtraGetOrbCount = aMaxOrbs * int.Parse(GameState.ChallengeData.Split(";")[2]);
                            aIsCompleted = true;
                        }
                        break;
                }
                if (aIsCompleted)
                {

                    CCLabelBMFont aCompletedLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.ChallengeCompleted], "Font.fnt");
                    aCompletedLabel.Scale = 0.5f;
                    aCompletedLabel.AnchorPoint = new CCPoint(0.5f, 0);
                    MyMenuBackLayer.AddChild(aCompletedLabel);


                    CCLabelBMFont aGetOrbLabel = new CCLabelBMFont("+" + aExtraGetOrbCount.ToString(), "Font.fnt");
                    aGetOrbLabel.AnchorPoint = new CCPoint(0, 1);
                    aGetOrbLabel.Scale = 0.5f;
                    MyMenuBackLayer.AddChild(aGetOrbLabel);

                    CCSprite aOrbSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Orb.png"));
                    aOrbSprite.AnchorPoint = new CCPoint(0, 0.5f);
                    aOrbSprite.Scale = 2;
                    MyMenuBackLayer.AddChild(aOrbSprite);

                    // aX centres the combined width of the "+N" label and the orb. With a 1000
                    // wide screen, a 60 wide label and a 40 wide orb after scaling, aX = (1000 -
                    // 60 - 40) / 2 = 450, so the label ends at 450 and the orb at 510.
                    float aY = (MyMenuBackLayer.ContentSize.Height - MyCompletedLogo.ContentSize.Height) / 2;
                    float aX = (MyScreenSize.Width - aGetOrbLabel.ContentSize.Width * aGetOrbLabel.Scale - aOrbSprite.ContentSize.Width * aOrbSprite.Scale) / 2;

                    // All three nodes start one screen width to the left of their final place, so
                    // the shared slide of +Width lands them there. The completed label ends at
                    // Width / 2.
                    aCompletedLabel.Position = new CCPoint(-MyScreenSize.Width / 2, aY);
                    aGetOrbLabel.Position = new CCPoint(aX - MyScreenSize.Width, aY);

                    // The "+N" label is anchored at its top and the orb at its vertical middle, so
                    // lowering the orb by half the label's scaled height lines the orb up with the
                    // middle of the text.
                    aOrbSprite.Position = new CCPoint(aX + aGetOrbLabel.ContentSize.Width * aGetOrbLabel.Scale - MyScreenSize.Width, aY - aGetOrbLabel.ContentSize.Height * aGetOrbLabel.Scale / 2);

                    var aSlideIn = new CCEaseSineOut (new CCMoveBy(0.5f, new CCPoint(MyScreenSize.Width, 0)));
                    var aDelay1 = new CCDelayTime(0.5f);
                    var aFadeTo = new CCFadeTo(0.5f, 0);
                    var aRemove = new CCRemoveSelf();

                    // The first two nodes get copies because one action instance can only run on
                    // one node; the orb runs the originals.
                    aCompletedLabel.RunAction(new CCSequence((CCEaseSineOut)aSlideIn.Copy(), (CCDelayTime)aDelay1.Copy(), (CCFadeTo)aFadeTo.Copy(), (CCRemoveSelf)aRemove.Copy()));
                    aGetOrbLabel.RunAction(new CCSequence((CCEaseSineOut)aSlideIn.Copy(), (CCDelayTime)aDelay1.Copy(), (CCFadeTo)aFadeTo.Copy(), (CCRemoveSelf)aRemove.Copy()));
                    aOrbSprite.RunAction(new CCSequence(aSlideIn, aDelay1, aFadeTo, aRemove));
                    // 0.5 + 0.5 + 0.5 = 1.5 s: slide, hold and fade. The removal adds nothing.
                    aDelay = aSlideIn.Duration + aDelay1.Duration + aFadeTo.Duration;
                    if (GameState.PlaySound)
                        CCSimpleAudioEngine.SharedEngine.PlayEffect("Yay");

                    // The thresholds use >=, so a count that skips past a threshold still unlocks
                    // every lower one; repeat unlock calls are left to OnlineManager.
                    GameState.CompletedChallenges++;
                    if (GameState.CompletedChallenges >= 1)
                        OnlineManager.UnlockAchievement("CHALLENGES_1_ACHIEVEMENT_ID");
                    if (GameState.CompletedChallenges >= 5)
                        OnlineManager.UnlockAchievement("CHALLENGES_5_ACHIEVEMENT_ID");
                    if (GameState.CompletedChallenges >= 10)
                        OnlineManager.UnlockAchievement("CHALLENGES_10_ACHIEVEMENT_ID");
                    if (GameState.CompletedChallenges >= 25)
                        OnlineManager.UnlockAchievement("CHALLENGES_25_ACHIEVEMENT_ID");
                    if (GameState.CompletedChallenges >= 50)
                        OnlineManager.UnlockAchievement("CHALLENGES_50_ACHIEVEMENT_ID");

                    // The reward goes into PurchasedOrbs, and the challenge is cleared so it
                    // cannot be completed again on the next level.
                    GameState.PurchasedOrbs += aExtraGetOrbCount;
                    GameState.Challenge = Challenges.None;
                    GameState.ChallengeData = string.Empty;
                    GameState.ChallengeCounter = 0;

                }

                
                
                // The leaderboard is sent ten times the total orb count after this level's count
                // is stored.
                GameState.SetLevelOrbCount(MyCollectedEnergyOrbs);
                OnlineManager.SetLeaderboardScore("ORBS_LEADERBOARD_ID", GameState.GetTotalOrbCount() * 10);

                MyEarnedStars = CalculateEarnedStars();
                GameState.SetLevelStarCount(MyEarnedStars);
                int aStarCount = GameState.GetAllStarCount();
                // The REACH_LEVEL unlocks use >= and so fire on every later level too; the LEVEL_n
                // unlocks need CurrentLevel to equal n exactly. All of these read the level just
                // played, before the increment below.
                if (GameState.CurrentLevel == 1 && MyEarnedStars == 3)
                    OnlineManager.UnlockAchievement("LEVEL_1_THREE_STARS_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 5)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_5_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 15)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_15_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 25)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_25_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 50)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_50_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 75)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_75_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel >= 100)
                    OnlineManager.UnlockAchievement("REACH_LEVEL_100_ACHIEVEMENT_ID");

                if (aStarCount >= 10)
                    OnlineManager.UnlockAchievement("STARS_10_ACHIEVEMENT_ID");
                if (aStarCount >= 25)
                    OnlineManager.UnlockAchievement("STARS_25_ACHIEVEMENT_ID");
                if (aStarCount >= 50)
                    OnlineManager.UnlockAchievement("STARS_50_ACHIEVEMENT_ID");
                if (aStarCount >= 100)
                    OnlineManager.UnlockAchievement("STARS_100_ACHIEVEMENT_ID");
                if (aStarCount >= 175)
                    OnlineManager.UnlockAchievement("STARS_175_ACHIEVEMENT_ID");
                if (aStarCount >= 300)
                    OnlineManager.UnlockAchievement("STARS_300_ACHIEVEMENT_ID");

                if (GameState.CurrentLevel == 7)
                    OnlineManager.UnlockAchievement("LEVEL_7_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 10)
                    OnlineManager.UnlockAchievement("LEVEL_10_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 20)
                    OnlineManager.UnlockAchievement("LEVEL_20_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel ==22 )
                    OnlineManager.UnlockAchievement("LEVEL_22_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 30)
                    OnlineManager.UnlockAchievement("LEVEL_30_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 38)
                    OnlineManager.UnlockAchievement("LEVEL_38_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel ==51 )
                    OnlineManager.UnlockAchievement("LEVEL_51_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 56)
                    OnlineManager.UnlockAchievement("LEVEL_56_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 62 )
                    OnlineManager.UnlockAchievement("LEVEL_62_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel ==71)
                    OnlineManager.UnlockAchievement("LEVEL_71_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 78)
                    OnlineManager.UnlockAchievement("LEVEL_78_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 83)
                    OnlineManager.UnlockAchievement("LEVEL_83_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 91)
                    OnlineManager.UnlockAchievement("LEVEL_91_ACHIEVEMENT_ID");
                if (GameState.CurrentLevel == 97)
                    OnlineManager.UnlockAchievement("LEVEL_97_ACHIEVEMENT_ID");


                // After this step CurrentLevel names the next level. Play starts it as is, and
                // Retry steps it back by one.
                GameState.CurrentLevel++;
                if (GameState.CurrentLevel > GameState.HighestLevel)
                    GameState.HighestLevel = GameState.CurrentLevel;
                GameState.SaveSettings();

                // Play starts one screen width right of its rest place, and Retry and Home start
                // off the left edge, Retry one button height above Home. AnimateMenu brings them
                // in 0.1 s apart after aDelay.
                MyPlayMenu.Position = new CCPoint(MyButtonGap + MyScreenSize.Width, MyMenuBackLayer.PositionY + MyButtonGap);
                MyRetryMenu.Position = new CCPoint(MyButtonGap - MyScreenSize.Width / 2, MyMenuBackLayer.PositionY + MyButtonGap + General.MenuButtonHeight);
                MyHomeMenu.Position = new CCPoint(MyButtonGap - MyScreenSize.Width / 2, MyMenuBackLayer.PositionY + MyButtonGap);

            

                MyPlayMenu.Visible = true;
                MyRetryMenu.Visible = true;
                MyHomeMenu.Visible = true;
                AnimateMenu(MyPlayMenu, aDelay + 0, true, false);
                AnimateMenu(MyRetryMenu, aDelay + 0.1f, true, true);
                AnimateMenu(MyHomeMenu, aDelay + 0.2f, true, true);

                // The old focus map is cleared before Home, Retry and Play are linked to one
                // another for directional focus. Home is the back item and Play is focused first.
                MenuManager.Clear();
                MenuManager.MenuItems.Add(MyHomeButton, new MenuManagerItem(MyHomeButton, null, MyPlayButton, MyRetryButton, null));
                MenuManager.MenuItems.Add(MyRetryButton, new MenuManagerItem(MyRetryButton, null, MyPlayButton, null, MyHomeButton));
                MenuManager.MenuItems.Add(MyPlayButton, new MenuManagerItem(MyPlayButton, MyHomeButton, null, null, null));
                MenuManager.BackItem = MenuManager.MenuItems[MyHomeButton];
                MenuManager.SetCurrentItem(MenuManager.MenuItems[MyPlayButton], true);




                #region Stars


                CCSpriteFrame aFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Star_Big.png");
                // Stars are spaced 1.5 frame widths apart and centred on the screen: with 3 stars,
                // frame width 100 and screen 1000, posX runs 350, 500, 650. With 0 stars the loop
                // does not run.
                float posX = MyScreenSize.Width / 2 - (MyEarnedStars - 1) * aFrame.Rect.Size.Width * 0.75f;
                for (int i = 1; i <= MyEarnedStars; i++)
                {
                    CCSprite aSprite = new CCSprite(aFrame);
                    // Every star starts hidden at the centre at 0.1 scale and then pops to its
                    // slot.
                    aSprite.Position = new CCPoint(MyScreenSize.Width / 2, MyMenuBackLayer.PositionY + MyMenuBackLayer.ContentSize.Height / 2 + General.MenuButtonHeight / 4);
                    aSprite.Visible = false;
                    aSprite.Scale = 0.1f;

                    // Each star appears 0.1 s after the one before, 0.3 s after the challenge
                    // banner.
                    var aDelay1 = new CCDelayTime(aDelay + 0.3f + 0.1f * i);
                    var aShow = new CCShow();
                    var aScale = new CCEaseSineOut(new CCScaleTo(0.1f, 1)) ;
                    var aMove = new CCEaseSineOut(new CCMoveTo(0.1f, new CCPoint(posX, aSprite.Position.Y)));

                    // Each pulse cycle lasts (1.25 + 0.1i) + 0.5 + 0.5 + (1.25 - 0.1i) = 3.5 s for
                    // every star, so the 0.1 s stagger stays the same on every repeat.
                    var aDelay2 = new CCDelayTime(1.25f + 0.1f * i);
                    var aScale1 = new CCEaseSineOut (new CCScaleTo(0.5f, 1.25f));
                    var aScale2 = new CCEaseSineIn (new CCScaleTo(0.5f, 1f)) ;
                    var aDelay3 = new CCDelayTime(1.25f - 0.1f * i);
                    var aRepeat = new CCRepeatForever(new CCSequence(aDelay2, aScale1, aScale2, aDelay3));
                    var aSequence = new CCSequence(aDelay1, aShow, new CCSpawn(aScale, aMove), aRepeat);
                    aSprite.RunAction(aSequence);
                   
                    MyCollectedStars.Add(aSprite);
                    MyLogoNode.AddChild(aSprite);


                    posX += aFrame.Rect.Size.Width * 1.5f;
                }

                // The voice is run as an action on the completed logo so it waits for aDelay like
                // the stars.
                if (GameState.PlaySound && MyEarnedStars > 0)
                {
                    var aDelay1 = new CCDelayTime(aDelay);
                    string aSoundFile = string.Empty;
                    switch (MyEarnedStars)
                    {
                        case 1: aSoundFile = "GoodVoice"; break;
                        case 2: aSoundFile = "GreatVoice"; break;
                        // CCRandom.Next(100) > 50 picks "ExcellentVoice" for 51 to 99, otherwise
                        // "MarvellousVoice".
                        case 3: aSoundFile = CCRandom.Next(100) > 50 ? "ExcellentVoice" : "MarvellousVoice"; break;
                    }
                    var aSound = new CCPlaySound(aSoundFile, true, -1f);
                    MyCompletedLogo.RunAction(new CCSequence(aDelay1, aSound));
                   
                }
                #endregion
               

                // The level counter on AdManager goes up once for each completed level.
                AdManager.Instance.LevelCounter++;

                // CurrentLevel has already been increased, so minus one reports the level just
                // completed.
                Analytics.TrackEvent("Level Completed", new Dictionary<string, string> { { "LevelNo", (GameState.CurrentLevel - 1).ToString() } });


            }
            else if (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival
                || GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival)
            {
                // Survival branch: the results logo slides in like the completed logo. Its y still
                // uses MyCompletedLogo's height.
                MyResultsLogo.StopAllActions();
                MyResultsLogo.Position = new CCPoint(MyScreenSize.Width * 3 / 2, MyMenuBackLayer.PositionY + MyMenuBackLayer.ContentSize.Height - MyCompletedLogo.ContentSize.Height / 2);
                MyResultsLogo.Visible = true;
                var aCompletedAction =new CCEaseSineOut( new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width, 0f)));
               
                MyResultsLogo.RunAction(aCompletedAction);
                // The ranks are not shown in this branch; they are only used by the fireworks
                // check below.
                sortedPlayerNos = CalculatePlayerRanks();

                MyRetryMenu.Visible = true;
                MyHomeMenu.Visible = true;
                MyPlayMenu.Visible = false;

                
                // Home enters from the left and Retry from the right on the same row. Play stays
                // hidden, so Retry gets initial focus.
                MyHomeMenu.Position = new CCPoint(MyButtonGap - MyScreenSize.Width / 2, MyMenuBackLayer.PositionY + MyButtonGap);
                MyRetryMenu.Position = new CCPoint(MyButtonGap + MyScreenSize.Width, MyMenuBackLayer.PositionY + MyButtonGap);

               
                AnimateMenu(MyHomeMenu, 0f, true,true);
                AnimateMenu(MyRetryMenu, 0.1f, true, false);

                MenuManager.Clear();
                MenuManager.MenuItems.Add(MyHomeButton, new MenuManagerItem(MyHomeButton, null, MyRetryButton, null, null));
                MenuManager.MenuItems.Add(MyRetryButton, new MenuManagerItem(MyRetryButton, MyHomeButton, null, null, null));


                MenuManager.BackItem = MenuManager.MenuItems[MyHomeButton];
                MenuManager.SetCurrentItem(MenuManager.MenuItems[MyRetryButton], true);
            }
            else
            {
                // Remaining multiplayer types: a ranked list of players is shown, and Home is the
                // only button.
                MyResultsLogo.StopAllActions();
                MyResultsLogo.Position = new CCPoint(MyScreenSize.Width * 3 / 2, MyMenuBackLayer.PositionY + MyMenuBackLayer.ContentSize.Height - MyCompletedLogo.ContentSize.Height / 2);
                MyResultsLogo.Visible = true;
                var aCompletedAction = new CCEaseSineOut( new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width, 0f)));
               
                MyResultsLogo.RunAction(aCompletedAction);

                //Rank
                sortedPlayerNos = CalculatePlayerRanks();
                 
                // The list starts at one sixteenth of the screen height and steps down half a
                // label height for each entry.
                float posY = MyScreenSize.Height / 16;
                // aTurn counts the small-text entries from 1 and sets both their animation delay
                // and the Race star count. aRank numbers every entry from 1.
                int aTurn = 1;
                int aRank = 0;
                for (int i = 0; i < sortedPlayerNos.Count; i++)
                {
                    // In Race only the top-ranked entry gets the large rank, name and star
                    // display. The rest are listed as smaller text.
                    if (GameState.MultiPlayerType == MultiPlayerTypes.Race && i == 0)
                    {

                        var aPlayer = GameState.Players[sortedPlayerNos[i]];
                        CCLabelBMFont aRankLabel = CreateLabel("-");
                        aRank++;
                        aRankLabel.Text = aRank.ToString();

                        CCLabelBMFont aNameLabel = CreateLabel(aPlayer.PlayerName);
                        aRankLabel.Scale = 0.75f;
                        aNameLabel.Scale = 0.75f;
                        AnimateLabel(aRankLabel, new CCPoint(-MyScreenSize.Width / 4, MyScreenSize.Height / 12), 0.1f, aRankLabel.Scale);
                        AnimateLabel(aNameLabel, new CCPoint(-MyScreenSize.Width / 4, MyScreenSize.Height / 12 - aRankLabel.ContentSize.Height * 0.75f), 0.3f, aNameLabel.Scale);

                        MyLogoNode.AddChild(aRankLabel);
                        MyLogoNode.AddChild(aNameLabel);

                        // At i == 0 aTurn is still 1, so the winner gets MaxPlayers - 1 stars:
                        // with 4 players, 3 stars.
                        MyEarnedStars = KMultiPlayer.MaxPlayers - aTurn;
                        #region Stars
                        // Stars are one Play-button width apart and centred on the left quarter of
                        // the screen.
                        float posX = MyScreenSize.Width / 4 - (MyEarnedStars - 1) * MyPlayButton.ContentSize.Width * 0.5f;
                        // One sprite per earned star, centred on the left quarter point.
                        for (int j = 0; j < MyEarnedStars; j++)
                        {
                            CCSprite aSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Star_Big.png"));
                            aSprite.Position = new CCPoint(MyScreenSize.Width / 2, MyScreenSize.Height / 2);
                            aSprite.Visible = false;
                            aSprite.Scale = 0.1f;

                            var aDelay1 = new CCDelayTime(0.5f + 0.1f * j);
                            var aShow = new CCShow();
                          

                            // Over 2 s each star moves from the screen centre to just below the
                            // winner's name with an elastic ease, ending at 0.6 scale.
                            var aScale1 = new CCEaseElasticOut(new CCScaleTo(2f, 0.6f)) ;
                            var aMove1 = new CCEaseElasticOut(new CCMoveTo(2f, new CCPoint(posX, aNameLabel.PositionY - aNameLabel.ContentSize.Height)));

                            var aSequence = new CCSequence(aDelay1, aShow, new CCSpawn(aScale1, aMove1));

                            aSprite.RunAction(aSequence);

                            MyCollectedStars.Add(aSprite);
                            MyLogoNode.AddChild(aSprite);


                            posX += MyPlayButton.ContentSize.Width;
                        }
                        #endregion
                    }
                    else
                    {

                        string aText = GameState.Players[sortedPlayerNos[i]].PlayerName;
                        aRank++;
                        // The rank number comes before the name in the same label.
                        aText = aRank.ToString() + " " + aText;

                        CCLabelBMFont aNameLabel = CreateLabel(aText);
                        aNameLabel.Scale = 0.5f;
                        // Each later entry slides in 0.2 s after the one before.
                        AnimateLabel(aNameLabel, new CCPoint(MyScreenSize.Width / 4, posY), aTurn * 0.2f, aNameLabel.Scale);
                        MyLogoNode.AddChild(aNameLabel);
                        aTurn++;
                        posY -= aNameLabel.ContentSize.Height / 2;
                    }




                }


                // Retry is hidden here, so Home becomes both the back item and the focused item.
                MyRetryMenu.Visible = false;
                MyPlayMenu.Visible = false;
                MyHomeMenu.Visible = true;

              
                MyHomeMenu.Position = new CCPoint(MyButtonGap - MyScreenSize.Width / 2, MyMenuBackLayer.PositionY + MyButtonGap);

               
                AnimateMenu(MyHomeMenu, 0f, true,true);

                MenuManager.Clear();
                MenuManager.MenuItems.Add(MyHomeButton, new MenuManagerItem(MyHomeButton, null, null, null, null));
                MenuManager.BackItem = MenuManager.MenuItems[MyHomeButton];
                MenuManager.SetCurrentItem(MenuManager.MenuItems[MyHomeButton], true);


                // An online game leaves its room as soon as the final ranking is on screen.
                if (GameState.GameType == GameTypes.OnlineMultiPlayer)
                {
                    KMultiPlayer.LeaveRoom();

                }
            }


            // && binds tighter than ||, so fireworks play for a three-star single-player result,
            // for any local multiplayer game, or online only when the top-ranked player is local.
            // sortedPlayerNos[0] is read only in the online case, where CalculatePlayerRanks
            // always adds the local player.
            if (GameState.GameType == GameTypes.SinglePlayer
                && MyEarnedStars == 3 ||
                GameState.GameType == GameTypes.LocalMultiPlayer ||
                 (GameState.GameType == GameTypes.OnlineMultiPlayer && IsLocalPlayer(GameState.Players[sortedPlayerNos[0]])))
            {
                MyFireWorksNode.Visible = true;
                // Five fireworks are queued: the first after 0.75 s, and each later one a random
                // CCRandom.Next(50) tenths of a second after the one before.
                float aDelay = 0.75f;
                for (int i = 0; i < 5; i++)
                {
                    CreateFireWork(aDelay);
                    aDelay += CCRandom.Next(50) / 10f;
                }
                

            }

           

            MyLogoNode.Visible = true;

        }

        /// <summary>
        /// Stars are the share of the level's orbs that was collected, times 3 and rounded down: 7
        /// of 10 gives floor(2.1) = 2, and only all 10 gives 3. A level with no orbs counts as 3
        /// stars.
        /// </summary>
        private int CalculateEarnedStars()
        {
            if (MyTotalEnergyOrbs <= 0)
                return 3;
            return (int)Math.Floor(MyCollectedEnergyOrbs / (float)MyTotalEnergyOrbs * 3);
        }
        /// <summary>
        /// Returns player numbers ordered by descending Score through insertion. Each player goes
        /// in front of the first placed player with a strictly lower score, or is appended. Ties
        /// therefore keep the earlier-placed player ahead: with scores A 5, B 8, C 5 the result is
        /// B, A, C.
        /// </summary>
        private List<int> CalculatePlayerRanks()
        {

            List<int> aSortedPlayerNos = new List<int>();
            int[] aPlayerNos = GameState.Players.Keys.ToArray();
            // Online, the local player is seeded first and skipped in the loop, so it wins every
            // tie and is passed only by strictly higher scores.
            if (GameState.GameType == GameTypes.OnlineMultiPlayer)
            {
                aSortedPlayerNos.Add(KMultiPlayer.PlayerNo);
                for (int i = 0; i < GameState.Players.Count; i++)
                {
                    int aPlayerNo = aPlayerNos[i];
                    if (aPlayerNos[i] == KMultiPlayer.PlayerNo)
                        continue;
                    bool aAdded = false;
                    for (int j = 0; j < aSortedPlayerNos.Count; j++)
                    {
                        if (GameState.Players[aPlayerNo].Score > GameState.Players[aSortedPlayerNos[j]].Score)
                        {
                            aSortedPlayerNos.Insert(j, aPlayerNo);
                            aAdded = true;
                            break;
                        }
                    }
                    if (!aAdded)
                    {
                        aSortedPlayerNos.Add(aPlayerNo);
                    }
                }

            }
            else
            {
                // Offline, the first key in enumeration order seeds the list and settles ties the
                // same way.
                for (int i = 0; i < GameState.Players.Count; i++)
                {
                    int aPlayerNo = aPlayerNos[i];
                    if (aSortedPlayerNos.Count == 0)
                    {
                        aSortedPlayerNos.Add(aPlayerNo);

                    }
                    else
                    {
                        bool aAdded = false;
                        for (int j = 0; j < aSortedPlayerNos.Count; j++)
                        {
                            if (GameState.Players[aPlayerNo].Score > GameState.Players[aSortedPlayerNos[j]].Score)
                            {
                                aSortedPlayerNos.Insert(j, aPlayerNo);
                                aAdded = true;
                                break;
                            }
                        }
                        if (!aAdded)
                        {
                            aSortedPlayerNos.Add(aPlayerNo);
                        }
                    }


                }
            }

            return aSortedPlayerNos;

        }

        /// <summary>
        /// Taps are ignored while the fade layer is animating or a message box is already open.
        /// </summary>
        private void PauseTapped(CCMenuItem sender)
        {
            if (MyFadeLayer.NumberOfRunningActions() > 0 || KMessageBox.IsShown)
                return;

            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

            ShowPauseMenu();

        }
        /// <summary>
        /// MyCurrentPauseAlert works as a one-box gate: the box opens only while it is -1 unless
        /// force is set, and it is set to 1 so repeated calls don't stack boxes until it is reset.
        /// The non-short-circuit | evaluates both operands, which has no effect here.
        /// </summary>
        private void ShowPauseMenu(bool force = false)
        {
            if (MyCurrentPauseAlert == -1 | force)
            {

                MyCurrentPauseAlert = 1;
                KMessageBox aMessageBox = new KMessageBox()
                {
                    Title = Translation.Sentences[SentenceDefinitions.PausedCaption],
                    Message = Translation.Sentences[SentenceDefinitions.PausedDescription]


                };
                // The buttons are added in the order Resume, Touch Sensitivity, Exit; Resume is
                // the only one given true flags.
                aMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.Resume], true, true);
                aMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.TouchSensitivity], false, false);

                aMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.Exit], false, false);
                aMessageBox.Show();
            }

        }
        private void HomeTapped(CCMenuItem sender)
        {
            // Ignored while either fade layer is animating, so a tap during a transition cannot
            // start a second one.
            if (MyFadeLayer.NumberOfRunningActions() > 0 || MyTopFadeLayer.NumberOfRunningActions() > 0)
                return;


            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

            // Online survival stays in its room for Retry, so it is left here.
            if (KMultiPlayer.State == Photon.Realtime.ClientState.Joined)
                KMultiPlayer.LeaveRoom();
            // MenuManager is cleared before the scene starts moving back to the menu.
            MenuManager.Clear();
            StartMoveToMenu();
        }
        private void RetryTapped(CCMenuItem sender)
        {
            if (MyFadeLayer.NumberOfRunningActions() > 0 || MyTopFadeLayer.NumberOfRunningActions() > 0)
                return;


            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

            // CurrentLevel was advanced when a completed level's results were shown, so it is
            // stepped back to replay the same level. Survival never advanced it.
            if (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Levels)
                GameState.CurrentLevel--;

            // Focus and the back item are released before the map is cleared.
            MenuManager.SetCurrentItem(null, true);
            MenuManager.BackItem = null;

            MenuManager.Clear();
            MoveToGame();
        }
        /// <summary>
        /// Unlike RetryTapped, CurrentLevel is not stepped back, so this starts the level after the
        /// one just finished.
        /// </summary>
        private void PlayTapped(CCMenuItem sender)
        {
            if (MyFadeLayer.NumberOfRunningActions() > 0 || MyTopFadeLayer.NumberOfRunningActions() > 0)
                return;


            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

            MenuManager.SetCurrentItem(null, true);
            MenuManager.BackItem = null;

            MenuManager.Clear();
            MoveToGame();

        }
        private void ShieldTapped(CCMenuItem sender)
        {
            // Ignored while the tapped item is still running an action.
            if (sender.NumberOfRunningActions() > 0)
                return;
            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("MenuClick");

            // The native message box is awaited on a background task, so this handler returns at
            // once.
            Task.Run(async () =>
            {
                // The spend option appears only when the total orb count is at least 100, so index
                // 2 can only be returned then. Line breaks in the Watch Ad text become spaces, and
                // '#' in the spend text becomes 100.
                int? aActionNo = await Microsoft.Xna.Framework.Input.MessageBox.Show(Translation.Sentences[SentenceDefinitions.GetShieldCaption], Translation.Sentences[SentenceDefinitions.GetShieldDescription], GameState.GetTotalOrbCount() >= 100 ? new string[] { Translation.Sentences[SentenceDefinitions.Back], Translation.Sentences[SentenceDefinitions.WatchAd].Replace("\n", " "), Translation.Sentences[SentenceDefinitions.SpendXPowerOrbs].Replace("#", "100") } : new string[] { Translation.Sentences[SentenceDefinitions.Back], Translation.Sentences[SentenceDefinitions.WatchAd].Replace("\n", " ") });
                switch (aActionNo)
                {
                    // Index 1 plays a rewarded video for the shield offer; index 0 (Back) or a
                    // null result does nothing.
                    case 1://Watch
                        AdManager.Instance.ShowVideo(RewardedAdLocations.ShieldOpportunity);
                        break;
                    // The cost is recorded as 100 SpentOrbs and saved before the reward flag is
                    // set.
                    case 2:
                        GameState.SpentOrbs += 100;
                        GameState.SaveSettings();
                        General.IsRewarded = true;
                        // MobileRewardShieldOffer is handed to ScheduleOnce with no delay instead
                        // of being called from the task.
                        ScheduleOnce(MobileRewardShieldOffer, 0);
                        break;
                }

            }

                );
        }


    }
}
