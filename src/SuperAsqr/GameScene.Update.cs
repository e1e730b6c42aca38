/*
 * Runs the scene's per-frame game logic, with Update as the entry point that drives the other
 * methods. Each frame it ticks the ad counter, handles start and pause input, and pumps the online
 * session. While InGame it then runs survival spawns, the time-attack energy drain, race borders
 * closing in, each local hero's move, collision, scroll zone, speed and trail, and then lasers,
 * bombs and detectors. In race mode it knocks out racers outside the rectangle between the four
 * borders and ends the round when one or none is left. A round ends through EndRaceSession, a
 * winner presentation and RaceSessionResultsFinished, which restarts the countdown. Finally
 * UpdateLevelMapPosition scrolls MyLevelMap after the leading heroes, using the shared
 * MyScrollZones, lap and zone indices that UpdateHeroScrollZone keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cocos2D;
using CocosDenshion;
using Microsoft.Xna.Framework.Input;

using ExitGames.Client.Photon;

namespace SuperAsqr
{
  public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
  {
    /// <summary>
    /// Three independent countdowns, in seconds of frame time. When one drops below zero and its
    /// list still holds layers, a random layer is shown through ProcessSurvivalLayer and the
    /// countdown restarts at 10 (enemies), 15 (laser guns) or 5 (gems). A countdown whose list is
    /// empty keeps falling below zero and is not reset.
    /// </summary>
    void UpdateSurvivalMode(float time)
    {
      MySurvivalEnemyCounter -= time;
      MySurvivalGemCounter -= time;
      MySurvivalLaserGunCounter -= time;

      if (MySurvivalEnemyCounter < 0 && MySurvivalEnemyLayers.Count > 0)
      {
        int enemyLayerIndex = CCRandom.Next(MySurvivalEnemyLayers.Count);

        KTMXLayer layer = MySurvivalEnemyLayers[enemyLayerIndex];
        ProcessSurvivalLayer(layer);
        // Enemy and laser gun layers also apply their layer properties to the foreground layer;
        // gem layers do not.
        ProcessProperties(MyLevelForeLayer, layer.Properties);
        // Removing the layer means each enemy layer spawns at most once: with three layers, the
        // fourth expiry finds an empty list and does nothing.
        MySurvivalEnemyLayers.RemoveAt(enemyLayerIndex);

        MySurvivalEnemyCounter = 10;
      }
      if (MySurvivalLaserGunCounter < 0 && MySurvivalLaserGunLayers.Count > 0)
      {
        int laserGunLayerIndex = CCRandom.Next(MySurvivalLaserGunLayers.Count);

        KTMXLayer layer = MySurvivalLaserGunLayers[laserGunLayerIndex];
        ProcessSurvivalLayer(layer);
        ProcessProperties(MyLevelForeLayer, layer.Properties);
        MySurvivalLaserGunLayers.RemoveAt(laserGunLayerIndex);

        MySurvivalLaserGunCounter = 15;
      }
      if (MySurvivalGemCounter < 0 && MySurvivalGemLayers.Count > 0)
      {
        int gemLayerIndex = CCRandom.Next(MySurvivalGemLayers.Count);

        KTMXLayer layer = MySurvivalGemLayers[gemLayerIndex];
        ProcessSurvivalLayer(layer);

        // Gem layers are never removed, so the same gem layer can be picked again on a later
        // expiry.
        MySurvivalGemCounter = 5;
      }
    }
    /// <summary>
    /// Callback whose data must be a KTMXLayer; every child is cast to KTileSprite. Each tile fades
    /// to zero opacity over one second and then runs ResetTile.
    /// </summary>
    void StopSurvivalLayer(CCNode sender, object data)
    {
      KTMXLayer layer = (KTMXLayer)data;

      // Declared outside the loop so that afterwards it holds the last child of the layer.
      KTileSprite tileSprite = null;
      for (int i = 0; i < layer.Children.Count; i++)
      {
        tileSprite = (KTileSprite)layer.Children[i];

        if (tileSprite != null)
        {
          CCFadeTo fade = new CCFadeTo(1.0f, 0);
          CCCallFuncND resetTile = new CCCallFuncND(ResetTile, tileSprite);

          tileSprite.RunAction(new CCSequence(fade, resetTile));
        }
      }

      if (tileSprite != null)
      {
        // Marks the last tile so its ResetTile hides the whole layer. Setting the tag after the
        // actions start still works because ResetTile only runs once the one-second fade is over.
        // An empty layer gets no mark and is not hidden.
        tileSprite.Tag = 99999;
      }
    }
    void ResetTile(CCNode sender, object data)
    {
      KTileSprite tileSprite = (KTileSprite)data;
      // The parent is read first because an enemy sprite is removed from it below, and the hiding
      // step still needs the layer.
      KTMXLayer parentLayer = (KTMXLayer)tileSprite.Parent;

      // An enemy tile is written back into the layer, and the sprite is dropped from MyEnemies and
      // the scene.
      if (tileSprite.TileNo == Tiles.Enemy)
      {
        parentLayer.SetTileAt(tileSprite.TileLocation, tileSprite.TileNo);

        MyEnemies.Remove(tileSprite);
        tileSprite.RemoveFromParentAndCleanup(true);
      }

      // Only the tile marked by StopSurvivalLayer reaches this, so the layer turns invisible once
      // its last tile has faded.
      if (tileSprite.Tag == 99999)
      {
        parentLayer.Visible = false;
      }
    }

    /// <summary>
    /// Per-frame entry point; time is the frame's elapsed seconds. Later steps depend on earlier
    /// ones: heroes move before the race check, and the map is positioned last from the heroes'
    /// final positions.
    /// </summary>
    public override void Update(float time)
    {
      // This range check depends on the order of the GameStates values, from ReadyMoveIn to InGame.
      if ((MyGameState >= GameStates.ReadyMoveIn && MyGameState <= GameStates.InGame)) { AdManager.Instance.Counter -= time; }

      // Runs in every game state, before any game logic.
      MenuManager.Update(time);

      UpdateExplosionItemsShadows();
      UpdateFireWorkShadows();

      // This pad is read only for start and pause; each hero's movement input is read in
      // UpdateHeroSprite.
      GamePadState aDevice = GamePad.GetState(MenuManager.PrimaryPlayerIndex);

      #region input
      // Start and pause are single-player only. The pause test relies on the same enum order as
      // the ad counter, so every state up to InGame can open the pause menu.
      if (GameState.GameType == GameTypes.SinglePlayer && MyGameState == GameStates.TapToStart && (aDevice.Buttons.A == ButtonState.Pressed || aDevice.Buttons.X == ButtonState.Pressed))
      {
        StartGame();
      }
      else if (GameState.GameType == GameTypes.SinglePlayer && MyGameState <= GameStates.InGame && aDevice.Buttons.Start == ButtonState.Pressed)
      {
        ShowPauseMenu(false);
      }
      #endregion

      #region update multi player
      if (GameState.GameType == GameTypes.OnlineMultiPlayer)
      {
        // Pumped every frame and in every state while online, before the in-game logic runs.
        KMultiPlayer.Update();
      }
      #endregion

      if (GameState.ShowShadow)
      {
        UpdateEnemyShadows();
      }

      // These counters grow in every game state, not only InGame.
      MyMusicCounter += time;
      MyTileUpdateCounter += time;

      if (MyGameState == GameStates.InGame)
      {
        #region single player survival && multiplayer survival
        // Survival means single-player Survival, or MultiSurvival in any game type other than
        // single player. The same test is repeated for scoring and in UpdateLevelMapPosition.
        if ((GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival)
            || (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival))
        {
          UpdateSurvivalMode(time);
        }
        #endregion

        #region time attack timer
        // Time attack, desktop only: energy drains one unit per second and the orb display is
        // refreshed.
        if (!General.IsMobile && GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Levels)
        {
          MyCurrentEnergy -= time;
          UpdateEnergyOrbLevel();

          // MyClockTickSoundId stays non-zero once the looping tick starts, so the effect is not
          // restarted every frame below 5.
          if (MyCurrentEnergy <= 5 && GameState.PlaySound && MyClockTickSoundId == 0)
          {
            MyClockTickSoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("ClockTick", true, -1f);
          }

          if (MyCurrentEnergy <= 0)
          {
            EndGame(GetLocalPlayer());
            // The early return skips the rest of the frame, including the race check and the map
            // update.
            return;
          }
        }
        #endregion

        #region borders fade out/up
        // After 60 seconds of racing, the borders slide in over the next 60. For example, at 90
        // seconds percentage is (90 - 60) / 60 = 0.5, so the left border sits at minus half its
        // width. From 120 seconds on they stay fully in, which shrinks the race rectangle.
        if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.Race)
        {
          MyBorderCounter += time;
          if (MyBorderCounter > 60)
          {
            float percentage = MyBorderCounter > 120 ? 1 : (MyBorderCounter - 60) / 60;
            MyBorders[0].Position = new CCPoint(-MyBorders[0].ContentSize.Width * (1 - percentage), 0);
            MyBorders[1].Position = new CCPoint(0, MyScreenSize.Height - (MyBorders[1].ContentSize.Height * percentage));
            MyBorders[2].Position = new CCPoint(MyScreenSize.Width - (MyBorders[2].ContentSize.Width * percentage), 0);
            MyBorders[3].Position = new CCPoint(0, -MyBorders[3].ContentSize.Height * (1 - percentage));
          }
        }
        #endregion

        // Only local heroes are moved here. Offline every hero counts as local, so all of them are
        // updated.
        foreach (KeyValuePair<int, HeroSprite> aKeyValue in GameState.Players)
        {
          HeroSprite aHeroSprite = aKeyValue.Value;

          if (IsLocalPlayer(aHeroSprite))
          {
            #region update var hero player basics
            // A hidden hero is still updated while it holds PostShieldPowerUp.
            if (aHeroSprite.Visible || aHeroSprite.PowerUp == PowerUps.PostShieldPowerUp)
            {
              #region first process survival
              if ((GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival) || (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival))
              {
                // Survival scoring is 100 points per second; the label shows the truncated value,
                // so 2.5 seconds gives 250.
                aHeroSprite.Score += (100 * time);
                MyScoreLabels[aHeroSprite.PlayerNo].Text = ((int)aHeroSprite.Score).ToString();
              }
              #endregion

              #region Update Player
              // Collision and zone checks see the position just moved to. The speed change below
              // only affects the next frame's move.
              UpdateHeroSprite(aHeroSprite, time);
              #endregion

              #region check hero collision
              CheckHeroCollision(aHeroSprite, time);
              #endregion

              #region check zone scrolling
              UpdateHeroScrollZone(aHeroSprite);
              #endregion

              #region update hero's speed
              // Down loses one unit per second until it settles at 1 and becomes NoSpeed. Up gains
              // one per second up to 1.25 and becomes Steady, so reaching 1.25 from 1 takes 0.25
              // seconds. Other states leave CurrentSpeed unchanged.
              switch (aHeroSprite.SpeedState)
              {
                case SpeedStates.Down:
                  aHeroSprite.CurrentSpeed -= time;
                  if (aHeroSprite.CurrentSpeed <= 1)
                  {
                    aHeroSprite.CurrentSpeed = 1;
                    aHeroSprite.SpeedState = SpeedStates.NoSpeed;
                  }
                  break;

                case SpeedStates.Up:
                  aHeroSprite.CurrentSpeed += time;
                  if (aHeroSprite.CurrentSpeed >= 1.25f)
                  {
                    aHeroSprite.CurrentSpeed = 1.25f;
                    aHeroSprite.SpeedState = SpeedStates.Steady;
                  }
                  break;
              }
              #endregion

              #region update shadows
              UpdateHeroShadow(aHeroSprite);
              #endregion
            }
            #endregion
          }
        }

        #region move laser guns
        // Weapons and detectors are updated once per frame, after all heroes have moved.
        UpdateLaserGuns(time);
        #endregion

        #region move lazer beams
        UpdateLaserBeams();
        #endregion

        #region update bombs
        UpdateBombs();
        #endregion

        #region update enemy detectors
        UpdateDetectorEnemies();
        #endregion
      }

      // Runs in the same frame right after the in-game block, so heroes are tested at their new
      // positions. The race rectangle is in map coordinates, the same space as hero positions.
      if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.Race && MyGameState == GameStates.InGame)
      {
        int activeCountRacers = 0;
        CCRect raceRect = GetRaceRect();
        foreach (KeyValuePair<int, HeroSprite> aKeyValue in GameState.Players)
        {
          HeroSprite aHeroSprite = aKeyValue.Value;
          // A racer caught outside the shrinking border is knocked out. Online, the other players
          // are told with PlayerRaceElimination.
          if (IsLocalPlayer(aHeroSprite) && aHeroSprite.IsRacing && raceRect.ContainsPoint(aHeroSprite.Position) == false)
          {
            aHeroSprite.IsRacing = false;
            RunHeroExplosionAnimation(aHeroSprite);

            if (GameState.GameType == GameTypes.OnlineMultiPlayer)
            {
              Hashtable anEvent = new Hashtable();
              anEvent.Add("D", true);
              KMultiPlayer.SendData(true, anEvent, MultiPlayerDatas.PlayerRaceElimination, true);
            }
          }
          else if (aHeroSprite.IsRacing)
          {
            // Racers counted here include remote heroes still racing.
            activeCountRacers++;
          }
        }

        // Offline, the round ends when one racer is left, or none if the last ones went out
        // together. Online, the round end is not decided here.
        if (activeCountRacers <= 1 && GameState.GameType != GameTypes.OnlineMultiPlayer)
        {
          EndRaceSession();
        }

        if (GameState.GameType == GameTypes.OnlineMultiPlayer)
        {
          // When the session update reports failure, the game disconnects, shows an alert and
          // moves to MultiPlayerError. That state stops all InGame processing from the next frame
          // on.
          if(!UpdateMultiplayerSession())
          {
            KMultiPlayer.Disconnect();

            KMessageBox alert = new KMessageBox()
            {
              Title = "Connection Error!",
              Message = "An error occured with the connection to the server. You'll return to the menu."
            };
            alert.AddButton(string.Empty, true, true);
            MyCurrentPauseAlert = 3;
            alert.Show();
            MyGameState = GameStates.MultiPlayerError;
          }
        }
      }

      // Called every frame, but it acts only while InGame outside survival modes.
      UpdateLevelMapPosition();
    }
    

    /// <summary>
    /// Without scroll zones, the map simply follows the local hero. With zones, the first pass
    /// finds the leading lap and zone, and the second pass collects map positions for every hero in
    /// exactly that lap and zone. Among those, the one furthest behind in the zone's direction is
    /// chosen. The step toward it is clamped to half a tile per frame, and the map is never moved
    /// against the directions the zone allows.
    /// </summary>
    void UpdateLevelMapPosition()
    {
      if ((GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival) || (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival))
      {
        return;
      }
      if (MyGameState != GameStates.InGame)
      {
        return;
      }

      if (MyScrollZones.Count == 0)
      {
        MyLevelMap.Position = GetLevelMapPositionForHero(GetLocalPlayer(), true, true, true, true);
        return;
      }

      int raceLap = -1;
      int zoneIndex = -1;
      bool zoneZeroFound = false;

      List<CCPoint> someMapPositions = new List<CCPoint>();
      // Two passes over the same heroes; the second pass needs the lap and zone that the first one
      // settles.
      for (int i = 0; i < 2; i++)
      {
        foreach (KeyValuePair<int, HeroSprite> pair in GameState.Players)
        {
          HeroSprite aHeroSprite = pair.Value;

          if (i == 0)
          {
            // The >= keeps raising raceLap. A hero on a later lap sets the zone, even a lower one,
            // and a zone 0 found on an earlier lap no longer counts.
            if (aHeroSprite.RaceLap >= raceLap)
            {
              if (aHeroSprite.ScrollZoneIndex > zoneIndex || aHeroSprite.RaceLap > raceLap)
              {
                // Trace: A at lap 0 zone 3, then B at lap 1 zone 1. A gives lap 0 and zone 3. B
                // has a higher lap, so the flag is cleared and the result is lap 1 and zone 1.
                zoneZeroFound &= aHeroSprite.RaceLap == raceLap;
                zoneIndex = aHeroSprite.ScrollZoneIndex;
              }

              raceLap = aHeroSprite.RaceLap;

              if (zoneIndex == 0)
              {
                zoneZeroFound = true;
              }
            }
          }
          else
          {
            if (aHeroSprite.RaceLap == raceLap && aHeroSprite.ScrollZoneIndex == zoneIndex)
            {
              someMapPositions.Add(GetLevelMapPositionForHero(aHeroSprite, true, true, true, true));
            }
          }
        }

        //review if zone 0 was found and there is a later zone but it is set on another lap
        if (i == 0 && zoneZeroFound && zoneIndex == MyScrollZones.Count - 1)
        {
          // With four zones, if the flag is set and the chosen zone is 3, zone 0 of the same lap
          // is followed instead. The second pass then collects only heroes in zone 0.
          zoneIndex = 0;
        }
      }

      // zoneIndex can still be -1 here if every hero reports a scroll zone below 0, and
      // someMapPositions[0] below then throws.
      ScrollZone aZone = MyScrollZones[zoneIndex];
      float aValueX = someMapPositions[0].X;
      float aValueY = someMapPositions[0].Y;

      // In a Right zone the smallest X is kept and in a Left zone the largest; likewise Up keeps
      // the smallest Y and Down the largest. A zone with several flags applies each one.
      for (int i = 1; i < someMapPositions.Count; i++)
      {
        CCPoint aValue = someMapPositions[i];

        if ((aZone.Right && aValue.X < aValueX) || (aZone.Left && aValue.X > aValueX))
        {
          aValueX = aValue.X;
        }

        if ((aZone.Up && aValue.Y < aValueY) || (aZone.Down && aValue.Y > aValueY))
        {
          aValueY = aValue.Y;
        }
      }

      #region correct extreme sliding
      // Caps the map's movement at half a tile per axis per frame. With TileWidth 64, a target 100
      // units left of the current X moves the map only 32 units this frame.
      if (aValueX < MyLevelMap.PositionX && MyLevelMap.PositionX - aValueX > MyLevelMap.TileWidth / 2)
      {
        aValueX = MyLevelMap.PositionX - (MyLevelMap.TileWidth / 2);
      }
      else if (aValueX > MyLevelMap.PositionX && aValueX - MyLevelMap.PositionX > MyLevelMap.TileWidth / 2)
      {
        aValueX = MyLevelMap.PositionX + (MyLevelMap.TileWidth / 2);
      }

      if (aValueY < MyLevelMap.PositionY && MyLevelMap.PositionY - aValueY > MyLevelMap.TileHeight / 2)
      {
        aValueY = MyLevelMap.PositionY - (MyLevelMap.TileHeight / 2);
      }
      else if (aValueY > MyLevelMap.PositionY && aValueY - MyLevelMap.PositionY > MyLevelMap.TileHeight / 2)
      {
        aValueY = MyLevelMap.PositionY + (MyLevelMap.TileHeight / 2);
      }
      #endregion

      #region change value based on perspective
      // Left allows X to grow and Right allows it to shrink; Down allows Y to grow and Up allows
      // it to shrink. A move in any direction the zone does not allow is cancelled for that axis.
      if (!aZone.Left && aValueX > MyLevelMap.PositionX)
      {
        aValueX = MyLevelMap.PositionX;
      }
      if (!aZone.Right && aValueX < MyLevelMap.PositionX)
      {
        aValueX = MyLevelMap.PositionX;
      }
      if (!aZone.Down && aValueY > MyLevelMap.PositionY)
      {
        aValueY = MyLevelMap.PositionY;
      }
      if (!aZone.Up && aValueY < MyLevelMap.PositionY)
      {
        aValueY = MyLevelMap.PositionY;
      }
      #endregion

      MyLevelMap.Position = new CCPoint(aValueX, aValueY);
    }
    /// <summary>
    /// Converts the hero position into a tile location with the Y axis flipped. For example, Height
    /// 20, TileHeight 32 and Y 100 give 20 - 3.125, truncated to row 16. The lowest-indexed zone
    /// containing that tile wins. A hero outside every zone keeps its previous index.
    /// </summary>
    void UpdateHeroScrollZone(HeroSprite heroSprite)
    {
      if (MyScrollZones.Count > 0)
      {
        int aTileX = (int)(heroSprite.Position.X / MyLevelMap.TileWidth);
        int aTileY = (int)(MyLevelMap.Height - heroSprite.Position.Y / MyLevelMap.TileHeight);
        CCPoint aTileLocation = new CCPoint(aTileX, aTileY);

        for (int i = 0; i < MyScrollZones.Count; i++)
        {
          ScrollZone aScrollZone = MyScrollZones[i];
          if (aScrollZone.Zone.ContainsPoint(aTileLocation))
          {
            if (i == 0 && heroSprite.ScrollZoneIndex == MyScrollZones.Count - 1)
            {
              // A lap is counted only on the step from the last zone straight into zone 0, which
              // the lap ordering in UpdateLevelMapPosition relies on.
              heroSprite.RaceLap++;
            }

            heroSprite.ScrollZoneIndex = i;
            break;
          }
        }
      }
    }

    void UpdateHeroShadow(HeroSprite heroSprite)
    {
      // Trails are drawn only at scale exactly 1, so the threshold below is always 48 units of
      // movement.
      if (GameState.ShowShadow && heroSprite.Scale == 1)
      {
        if (CCPoint.Distance(heroSprite.Position, heroSprite.LastShadowPosition) > 48 * heroSprite.Scale)
        {
          // Ghost copy of the hero's current frame at 64 of 255 opacity. It fades out and halves
          // in scale over 0.5 seconds, then RemoveShadow takes it away.
          CCSprite shadowSprite = new CCSprite(heroSprite.Texture, heroSprite.TextureRect);
          shadowSprite.Position = heroSprite.Position;
          shadowSprite.Rotation = heroSprite.Rotation;
          shadowSprite.Scale = heroSprite.Scale;
          shadowSprite.Color = heroSprite.Color;
          shadowSprite.Opacity = 64;

          // Z-order 9999 puts hero ghosts just below enemy ghosts, which use 10000.
          MyPlayerNode.AddChild(shadowSprite, 9999);

          CCFadeTo fade = new CCFadeTo(0.5f, 0);
          CCScaleTo scale = new CCScaleTo(0.5f, heroSprite.Scale * 0.5f);
          CCCallFuncN cleanup = new CCCallFuncN(RemoveShadow);

          shadowSprite.RunAction(new CCSequence(new CCSpawn(fade, scale), cleanup));

          // Updated only when a ghost is dropped, so the distance builds up across frames until it
          // passes 48.
          heroSprite.LastShadowPosition = heroSprite.Position;
        }
      }
    }
    void UpdateEnemyShadows()
    {
    }
    /// <summary>
    /// Same trail as the hero's, but drawn from a named frame in the shared sprite-frame cache. The
    /// distance threshold is a parameter (default 48) that is not scaled by the sprite's scale.
    /// </summary>
    void UpdateEnemyShadow(KTileSprite enemySprite, string spriteFrameName, float distance = 48)
    {
      if (CCPoint.Distance(enemySprite.Position, enemySprite.LastShadowPosition) > distance)
      {
        CCSprite shadowSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(spriteFrameName));
        shadowSprite.Position = enemySprite.Position;
        shadowSprite.Rotation = enemySprite.Rotation;
        shadowSprite.Scale = enemySprite.Scale;
        shadowSprite.Color = enemySprite.Color;
        shadowSprite.Opacity = 64;

        MyPlayerNode.AddChild(shadowSprite, 10000);

        CCFadeTo fade = new CCFadeTo(0.5f, 0);
        CCScaleTo scale = new CCScaleTo(0.5f, enemySprite.Scale * 0.5f);
        CCCallFuncN cleanup = new CCCallFuncN(RemoveShadow);

        shadowSprite.RunAction(new CCSequence(new CCSpawn(fade, scale), cleanup));

        enemySprite.LastShadowPosition = enemySprite.Position;
      }
    }
    /// <summary>
    /// Inner rectangle between the four borders. Border 0 is left, 1 top, 2 right and 3 bottom.
    /// Subtracting the map position converts from screen to map space: with the map at X -100 and a
    /// left border at -20 that is 40 wide, the rectangle starts at map X 120.
    /// </summary>
    CCRect GetRaceRect()
    {
      float x = -MyLevelMap.PositionX + MyBorders[0].PositionX + MyBorders[0].ContentSize.Width;
      float y = -MyLevelMap.PositionY + MyBorders[3].PositionY + MyBorders[3].ContentSize.Height;
      float width = MyBorders[2].PositionX - (MyBorders[0].PositionX + MyBorders[0].ContentSize.Width);
      float height = MyBorders[1].PositionY - (MyBorders[3].PositionY + MyBorders[3].ContentSize.Height);

      return new CCRect(x, y, width, height);
    }
    /// <summary>
    /// The first hero still racing, in Players order, wins; offline this runs with at most one
    /// racer left. The winner is reset and hidden and gains a point. Five points complete the
    /// session. Otherwise a three-second presentation plays and then hands over to
    /// RaceSessionResultsFinished.
    /// </summary>
    void EndRaceSession()
    {
      HeroSprite winningHeroSprite = null;
      foreach (KeyValuePair<int, HeroSprite> aKeyValue in GameState.Players)
      {
        HeroSprite aHeroSprite = aKeyValue.Value;

        if (aHeroSprite.IsRacing)
        {
          winningHeroSprite = aHeroSprite;
          break;
        }
      }

      // When the last racers leave the race area together, none is left: the round is a draw and
      // starts again with no score. A knock-out told after the round has ended changes nothing.
      if (winningHeroSprite == null)
      {
        if (MyGameState == GameStates.InGame)
        {
          MyGameState = GameStates.MultiPlayerRaceSessionEnd;
          MoveTextBackground(true);
          // With no winner, the round restarts from the local player's checkpoint through the same
          // callback the presentation uses.
          RaceSessionResultsFinished(null, GetLocalPlayer());
        }
        return;
      }

      winningHeroSprite.ResetHero();
      winningHeroSprite.Visible = false;
      winningHeroSprite.Score++;

      MyScoreLabels[winningHeroSprite.PlayerNo].Text = ((int)winningHeroSprite.Score).ToString();

      // Race score only changes by whole points here, so the equality test meets 5 exactly.
      if (winningHeroSprite.Score == 5)
      {
        CompleteMultiPlayerSession();
      }
      else
      {
        MoveTextBackground(true);

        #region winner presentation
        MyRaceWinnerLabel.Text = winningHeroSprite.PlayerName + " won..";
        // The label starts off-screen at 1.25 screen widths and slides half a width in, to 0.75
        // widths, before sliding back out.
        MyRaceWinnerLabel.Position = new CCPoint(MyScreenSize.Width * 1.25f, MyScreenSize.Height / 2);
        MyRaceWinnerLabel.Visible = true;

        MyRaceWinnerSprite.TextureRect = winningHeroSprite.TextureRect;
        // Hero positions are in map space, so adding the map position gives the hero's screen
        // position as the sprite's starting point.
        MyRaceWinnerSprite.Position = winningHeroSprite.Position + MyLevelMap.Position;
        MyRaceWinnerSprite.Scale = winningHeroSprite.Scale;
        MyRaceWinnerSprite.Visible = true;

        #region actions
        CCEaseSineOut labelMoveIn = new CCEaseSineOut(new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width / 2, 0)));
        CCDelayTime labelDelay = new CCDelayTime(2);
        CCEaseSineIn labelMoveOut = new CCEaseSineIn(new CCMoveBy(0.5f, new CCPoint(MyScreenSize.Width / 2, 0)));
        CCHide labelHide = new CCHide();

        MyRaceWinnerLabel.RunAction(new CCSequence(labelMoveIn, labelDelay, labelMoveOut, labelHide));

        CCEaseSineOut spriteMoveIn = new CCEaseSineOut(new CCMoveTo(0.5f, new CCPoint(MyScreenSize.Width / 4, MyScreenSize.Height / 2)));
        CCEaseSineOut spriteScaleUp = new CCEaseSineOut(new CCScaleTo(0.5f, 10));
        CCDelayTime spriteDelay = new CCDelayTime(2);
        CCEaseSineIn spriteMoveOut = new CCEaseSineIn(new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width / 2, 0)));
        CCHide spriteHide = new CCHide();
        CCCallFuncND sessionResultsFinished = new CCCallFuncND(RaceSessionResultsFinished, winningHeroSprite);

        // 0.5 seconds in, 2 seconds held and 0.5 seconds out: the sequence lasts 3 seconds, the
        // same length as the three full turns that run alongside it.
        MyRaceWinnerSprite.RunAction(new CCSequence(new CCSpawn(spriteMoveIn, spriteScaleUp), spriteDelay, spriteMoveOut, spriteHide, sessionResultsFinished));

        MyRaceWinnerSprite.RunAction(new CCRotateBy(3, 360f * 3));

        MyLogoNode.Visible = true;

        if (GameState.PlaySound)
        {
          if (IsLocalPlayer(winningHeroSprite))
          {
            CCSimpleAudioEngine.SharedEngine.PlayEffect("Yay");
          }
          else
          {
            CCSimpleAudioEngine.SharedEngine.PlayEffect("Oh");
          }
        }
        #endregion
        MyGameState = GameStates.MultiPlayerRaceSessionEnd;
        #endregion
      }
    }
    /// <summary>
    /// Data must be a HeroSprite; its checkpoint index sets the start positions for the next round.
    /// Resetting the border counter makes the borders wait another 60 seconds before closing in
    /// again.
    /// </summary>
    void RaceSessionResultsFinished(CCNode sender, object data)
    {
      HeroSprite winningHeroSprite = (HeroSprite)data;
      SetPlayerRaceStartPositions(winningHeroSprite.CheckPointIndex);

      MyBorderCounter = 0;

      #region move borders back out
      // These targets match the percentage-0 positions in Update, so the closing-in resumes
      // smoothly from fully out.
      MyBorders[0].RunAction(new CCEaseSineOut(new CCMoveTo(0.5f, new CCPoint(-MyBorders[0].ContentSize.Width, 0))));
      MyBorders[1].RunAction(new CCEaseSineOut(new CCMoveTo(0.5f, new CCPoint(0, MyScreenSize.Height))));
      MyBorders[2].RunAction(new CCEaseSineOut(new CCMoveTo(0.5f, new CCPoint(MyScreenSize.Width, 0))));
      MyBorders[3].RunAction(new CCEaseSineOut(new CCMoveTo(0.5f, new CCPoint(0, -MyBorders[3].ContentSize.Height))));
      #endregion

      CCPoint heroPosition = GetLocalPlayer().Position;
      // Centres the local hero on screen: the map is offset by the hero's negated position plus
      // half the screen size.
      CCPoint mapPosition = new CCPoint(-heroPosition.X + MyScreenSize.Width / 2, -heroPosition.Y + MyScreenSize.Height / 2);
      MyLevelMap.RunAction(new CCEaseSineOut(new CCMoveTo(0.5f, mapPosition)));

      StartGameCountDown();
    }

    /// <summary>
    /// updates the player sprite
    /// moves the player and uses the powerup
    /// </summary>
    void UpdateHeroSprite(HeroSprite aHeroSprite, float time)
    {
      // Movement stays zero and nothing fires when the platform is not mobile and no gamepad is
      // available. Online, the primary pad is used; offline, each hero reads the pad matching its
      // PlayerNo.
      float changeInX = 0;
      float changeInY = 0;
      bool didFireTrigger = false;

      #region set changeX and changeY
      if (General.IsMobile || General.GetAvailableGamePadCount() > 0)
      {
        GamePadState aDevice = General.IsMobile ? MyTouchState : (GameState.GameType == GameTypes.OnlineMultiPlayer) ? GamePad.GetState(MenuManager.PrimaryPlayerIndex) : GamePad.GetState(aHeroSprite.PlayerNo);

        // Squaring with the sign kept gives finer control near the centre: a stick at 0.5 gives
        // 0.25, while -1 stays -1.
        float aDevX = (float)Math.Pow(aDevice.ThumbSticks.Left.X, 2);
        float aDevY = (float)Math.Pow(aDevice.ThumbSticks.Left.Y, 2);
        if (aDevice.ThumbSticks.Left.X < 0)
        {
          aDevX *= -1;
        }
        if (aDevice.ThumbSticks.Left.Y < 0)
        {
          aDevY *= -1;
        }

        // The D-pad is used only when the stick is at rest. Left takes priority over Right and
        // Down over Up.
        if (aDevX == 0 && aDevY == 0)
        {
          if (aDevice.DPad.Left == ButtonState.Pressed)
          {
            aDevX = -1;
          }
          else if (aDevice.DPad.Right == ButtonState.Pressed)
          {
            aDevX = 1;
          }
          if (aDevice.DPad.Down == ButtonState.Pressed)
          {
            aDevY = -1;
          }
          else if (aDevice.DPad.Up == ButtonState.Pressed)
          {
            aDevY = 1;
          }
        }

        // While a boost is active, the boosted axis moves at least CurrentSpeed in the boost
        // direction. An Up boost of 1.25 turns stick Y 0.36, or even -1, into 1.25; a stronger
        // push in the same direction is kept.
        if (aHeroSprite.SpeedState != SpeedStates.NoSpeed)
        {
          switch (aHeroSprite.SpeedDirection)
          {
            case SpeedDirections.SpeedDirection_Up:
              if (aHeroSprite.CurrentSpeed > aDevY)
              {
                aDevY = aHeroSprite.CurrentSpeed;
              }
              break;

            case SpeedDirections.SpeedDirection_Down:
              if (aHeroSprite.CurrentSpeed > Math.Abs(aDevY))
              {
                aDevY = -aHeroSprite.CurrentSpeed;
              }
              break;

            case SpeedDirections.SpeedDirection_Right:
              if (aHeroSprite.CurrentSpeed > aDevX)
              {
                aDevX = aHeroSprite.CurrentSpeed;
              }
              break;

            case SpeedDirections.SpeedDirection_Left:
              if (aHeroSprite.CurrentSpeed > Math.Abs(aDevX))
              {
                aDevX = -aHeroSprite.CurrentSpeed;
              }
              break;
          }
        }

        // Full deflection moves 8 units per frame, scaled by SlowDownMultiplier. The step does not
        // depend on frame time.
        changeInX = 8 * aHeroSprite.SlowDownMultiplier * aDevX;
        changeInY = 8 * aHeroSprite.SlowDownMultiplier * aDevY;

        // Fires only on the frame X changes from released to pressed, so holding the button fires
        // once.
        didFireTrigger = aDevice.Buttons.X == ButtonState.Pressed && aHeroSprite.LastGamePadState.Buttons.X == ButtonState.Released;
        aHeroSprite.LastGamePadState = aDevice;
      }
      #endregion
      // Scales both axes by the same fraction, so the direction is kept while each axis stays
      // under TileHeight / 2.1 or TileWidth / 2.1. With TileHeight 32 the limit is about 15.24: a
      // Y step of 20 gives a fraction of 0.762, and X shrinks by the same fraction.
      if (Math.Abs(changeInY) >= MyLevelMap.TileHeight / 2.1)
      {
        float aFraction = MyLevelMap.TileHeight / 2.1f / Math.Abs(changeInY);
        changeInY *= aFraction;
        changeInX *= aFraction;
      }
      if (Math.Abs(changeInX) >= MyLevelMap.TileWidth / 2.1)
      {
        float aFraction = MyLevelMap.TileWidth / 2.1f / Math.Abs(changeInX);
        changeInY *= aFraction;
        changeInX *= aFraction;
      }

      float aX = aHeroSprite.Position.X + changeInX;
      float aY = aHeroSprite.Position.Y + changeInY;

      #region Update Sprite

      aHeroSprite.LastPosition = aHeroSprite.Position;
      aHeroSprite.Position = new CCPoint(aX, aY);

      float rotation = aHeroSprite.Rotation;
      if (changeInX != 0 || changeInY != 0)
      {
        // Heading in degrees, truncated to an integer. Moving right gives atan2(0, -8) = 180, so
        // -180 - 90 = -270; against a current rotation of 0 the wrap below turns that into 90.
        rotation = (int)((-1) * CCMathHelper.ToDegrees((float)Math.Atan2(aHeroSprite.LastPosition.Y - aHeroSprite.Position.Y, aHeroSprite.LastPosition.X - aHeroSprite.Position.X)) - 90);

        if (changeInX != 0 && changeInY != 0)
        {
          // The aim used for powerups changes only on diagonal moves; straight moves keep the
          // previous aim.
          aHeroSprite.DirectionAngle = rotation;
        }

        // Turning takes the shorter way round and is limited to 5 degrees per frame, so a
        // 90-degree turn takes 18 frames.
        float aConvertDiff = rotation - aHeroSprite.Rotation;
        if (aConvertDiff > 180) rotation -= 360;
        if (aConvertDiff < -180) rotation += 360;

        if (rotation > aHeroSprite.Rotation)
        {
          if (rotation - aHeroSprite.Rotation > 5)
          {
            aHeroSprite.Rotation += 5;
          }
          else
          {
            aHeroSprite.Rotation = rotation;
          }
        }
        else
        {
          if (rotation - aHeroSprite.Rotation < -5)
          {
            aHeroSprite.Rotation -= 5;
          }
          else
          {
            aHeroSprite.Rotation = rotation;
          }
        }
      }
      #endregion

      #region use hero's powerup
      if (didFireTrigger)
      {
        switch (aHeroSprite.PowerUp)
        {
          case PowerUps.BombPowerUp:
            // The bomb's unit vector is rotated 180 degrees away from the laser's, so bombs go the
            // opposite way to lasers. Powerups other than these two do nothing here.
            CCPoint aBombDirection = CCPoint.RotateByAngle(aHeroSprite.Position + new CCPoint(0, 1), aHeroSprite.Position, -1 * (CCMathHelper.ToRadians(aHeroSprite.DirectionAngle - 180))) - aHeroSprite.Position;
            ShootPlayerBomb(aHeroSprite, aHeroSprite.Position, aBombDirection);
            break;
          case PowerUps.LaserPowerUp:
            CCPoint aLaserDirection = CCPoint.RotateByAngle(aHeroSprite.Position + new CCPoint(0, 1), aHeroSprite.Position, -1 * (CCMathHelper.ToRadians(aHeroSprite.DirectionAngle))) - aHeroSprite.Position;
            ShootPlayerLaser(aHeroSprite, aHeroSprite.Position, aLaserDirection);
            break;
        }
      }
      #endregion

      if (GameState.GameType == GameTypes.OnlineMultiPlayer)
      {
        if (IsLocalPlayer(aHeroSprite))
        {
          //send the data!
          MyDataSendCounter += time;

          if (MyDataSendCounter >= MyDataSendInterval)
          {
            Hashtable anEvent = new Hashtable();
            // Sends the position from before this frame's move, plus the move itself, both divided
            // by MyDataScaleRatio. R is the target heading, not the sprite's current rotation.
            anEvent.Add("X", (aHeroSprite.PositionX - changeInX) / MyDataScaleRatio);
            anEvent.Add("Y", (aHeroSprite.PositionY - changeInY) / MyDataScaleRatio);
            anEvent.Add("R", rotation);
            anEvent.Add("Q", changeInX / MyDataScaleRatio);
            anEvent.Add("W", changeInY / MyDataScaleRatio);

            KMultiPlayer.SendData(false, anEvent, MultiPlayerDatas.PlayerMove, false);

            MyDataSendCounter = 0;
          }
        }
      }
    }

    private bool IsLocalPlayer(HeroSprite heroSprite)
    {
      // Offline every hero is local; online only the hero whose PlayerNo matches the session's
      // player number is local.
      return GameState.GameType != GameTypes.OnlineMultiPlayer || (GameState.GameType == GameTypes.OnlineMultiPlayer && heroSprite.PlayerNo == KMultiPlayer.PlayerNo);
    }
    private HeroSprite GetLocalPlayer()
    {
      // Players is keyed by player number. Offline the key is the primary pad index cast to int.
      if (GameState.GameType == GameTypes.OnlineMultiPlayer)
      {
        return GameState.Players[KMultiPlayer.PlayerNo];
      }
      else
      {
        return GameState.Players[(int)MenuManager.PrimaryPlayerIndex];
      }
    }
  }
}
