/*
 * Tears down one level's state and builds the next from a TMX map, and also handles the shield
 * power-up and the per-player score row. GotoNextLevel either shows an interstitial ad or calls
 * LoadLevel. LoadLevel clears every tracked list, detaches the heroes and the old map, and picks a
 * TMX file from the game type and level number. It then has ProcessLayer turn Fore-layer tile ids
 * into hero sprites, physics shapes and tracked lists, places players and the map for the mode,
 * and schedules ScheduledStartGameCall a quarter second later. The shield sprite lives as child
 * tag 3 of a hero, and RemoveShield finds it by that tag and stops the looped sound whose id
 * CreateShieldPowerUp stored on the hero.
 */
using System;
using System.Linq;
using Java.Lang;
using Cocos2D;
using CocosDenshion;
using ExitGames.Client.Photon;

namespace SuperAsqr
{
    public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
    {
        #region Event Handlers

        /// <summary>
        /// Adds a pulsing Shield sprite centred on the hero, with tag 3 so RemoveShield can find
        /// it. Each pulse fades to full opacity over 1s, then down to 64 over 1s.
        /// </summary>
        private void CreateShieldPowerUp(HeroSprite heroSprite)
        {
            var shieldSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Shield.png"));
            shieldSprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
            shieldSprite.Position = new CCPoint(heroSprite.ContentSize.Width / 2, heroSprite.ContentSize.Height / 2);
            shieldSprite.Tag = 3;
            heroSprite.AddChild(shieldSprite);

            // Starts fully transparent so the first fade-in rises from invisible.
            shieldSprite.Opacity = 0;

            var fadeIn = new CCFadeTo(1f, 255);
            var fadeOut = new CCFadeTo(1f, 64);

            if (General.IsMobile)
            {
                // On mobile the pulse repeats forever, and the return skips the sound block below.
                // Nothing in this method removes the shield on mobile.
                shieldSprite.RunAction(new CCRepeatForever(new CCSequence(fadeIn, fadeOut)));
                return;
            }
            else
            {
                // Five pulses of 2s each give a 10 second shield before RemoveShield runs.
                var repeater = new CCRepeat(new CCSequence(fadeIn, fadeOut), 5);

                // CCCallFuncND hands heroSprite to RemoveShield as its data argument.
                var removeShield = new CCCallFuncND(RemoveShield, heroSprite);
                shieldSprite.RunAction(new CCSequence(repeater, removeShield));
            }

            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.PlayEffect("ShieldVoice");
                // The effect id is stored on the hero so RemoveShield can stop this exact sound.
                heroSprite.PowerUpSoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("ShieldOn", true, -1f);
            }
        }

        /// <summary>
        /// The data argument must be a HeroSprite, or the cast throws; sender is not used. The
        /// power-up state is reset whether or not the shield child is still there.
        /// </summary>
        private void RemoveShield(CCNode sender, object data)
        {
            var heroSprite = (HeroSprite)data;

            var shieldSprite = (CCSprite)heroSprite.GetChildByTag(3);
            // A missing tag-3 child means the shield is already gone, so only the hero's fields
            // are reset.
            if (shieldSprite != null)
            {
                heroSprite.RemoveChild(shieldSprite);

                if (GameState.PlaySound)
                {
                    CCSimpleAudioEngine.SharedEngine.StopEffect(heroSprite.PowerUpSoundId);
                }
            }

            heroSprite.PowerUp = PowerUps.NoPowerUp;
            heroSprite.SlowDownMultiplier = 1f;
        }

        private void TurnOffSwitch(CCNode sender)
        {
            // The sender must be a KTileSprite, or this cast throws. Its TileLocation picks the
            // Fore cell to change.
            var tileSprite = (KTileSprite)sender;
            // The switch tile is replaced with DoorSwitch_Off in the Fore layer.
            MyLevelForeLayer.SetTileAt(tileSprite.TileLocation, Tiles.DoorSwitch_Off);
        }

        private void RemoveShadow(CCNode sender)
        {
            // The sender must still have a parent; the shadow node is detached from it.
            sender.Parent.RemoveChild(sender);
        }

        private void RemoveMusicNameLayer(CCNode sender)
        {
            // The sender is ignored; the scene always removes MyMusicNameLayer itself.
            RemoveChild(MyMusicNameLayer);
        }

        /// <summary>
        /// Rebuilds the whole score row: every child of MyItemsLayer is removed, then one icon and
        /// one label are added per player, in GameState.Players key order. The first player sits at
        /// the left edge and the last at the right edge. With four players the middle two go to the
        /// quarter and three-quarter marks; otherwise a middle player goes to the centre. A single
        /// player takes the first branch and sits on the left.
        /// </summary>
        private void CreatePlayerScoreLabels()
        {
            // Clearing first keeps the Add at the end from failing on an id left over from an
            // earlier call.
            MyScoreLabels.Clear();

            MyItemsLayer.RemoveAllChildrenWithCleanup(true);
            var counter = 0;
            foreach (var playerID in GameState.Players.Keys)
            {
                var label = new CCLabelBMFont("0", "Font.fnt");
                label.Scale = .5f;

                var playerIcon = new CCSprite(GameState.Players[playerID].Texture, GameState.Players[playerID].TextureRect);
                playerIcon.Scale = 2f;

                if (counter == 0)
                {
                    label.AnchorPoint = new CCPoint(0, .5f);
                    playerIcon.AnchorPoint = new CCPoint(0, .5f);
                    playerIcon.Position = new CCPoint(5, MyItemsLayer.ContentSize.Height / 2);
                    // The label starts 4px past the icon's scaled width. For example, with a 16px
                    // icon at scale 2 placed at x=5, the label is at 5+32+4 = 41.
                    label.Position = new CCPoint(playerIcon.PositionX + playerIcon.ContentSize.Width * playerIcon.Scale + 4, MyItemsLayer.ContentSize.Height / 2);
                }
                else if (counter == GameState.Players.Count - 1)
                {
                    label.AnchorPoint = new CCPoint(1, .5f);
                    playerIcon.AnchorPoint = new CCPoint(1, .5f);
                    label.Position = new CCPoint(MyScreenSize.Width - 5, MyItemsLayer.ContentSize.Height / 2);
                    // The icon is right-anchored 4px left of the label's scaled width, measured on
                    // the "0" text it has at creation.
                    playerIcon.Position = new CCPoint(label.PositionX - label.ContentSize.Width * label.Scale - 4, MyItemsLayer.ContentSize.Height / 2);
                }
                else
                {
                    label.AnchorPoint = new CCPoint(0f, .5f);
                    playerIcon.AnchorPoint = new CCPoint(1f, .5f);

                    if (GameState.Players.Count == 4)
                    {
                        if (counter == 1)
                        {
                            // The label is left-anchored and the icon right-anchored, so they sit
                            // 4px apart around the mark. On an 800px screen, player 1's icon ends
                            // at 198 and its label starts at 202.
                            label.Position = new CCPoint(MyScreenSize.Width / 4 + 2, MyItemsLayer.ContentSize.Height / 2);
                            playerIcon.Position = new CCPoint(MyScreenSize.Width / 4 - 2, MyItemsLayer.ContentSize.Height / 2);
                        }
                        else
                        {
                            label.Position = new CCPoint(MyScreenSize.Width * 3 / 4 + 2, MyItemsLayer.ContentSize.Height / 2);
                            playerIcon.Position = new CCPoint(MyScreenSize.Width * 3 / 4 - 2, MyItemsLayer.ContentSize.Height / 2);
                        }
                    }
                    else
                    {
                        label.Position = new CCPoint(MyScreenSize.Width / 2 + 2, MyItemsLayer.ContentSize.Height / 2);
                        playerIcon.Position = new CCPoint(MyScreenSize.Width / 2 - 2, MyItemsLayer.ContentSize.Height / 2);
                    }
                }

                MyItemsLayer.AddChild(playerIcon);
                MyItemsLayer.AddChild(label);
                MyScoreLabels.Add(playerID, label);

                counter++;
            }
        }

        /// <summary>
        /// The time argument is not used. An ad is shown only when ads are not removed, an
        /// interstitial is available, and either the ad counter has run down to zero or at least 3
        /// levels have passed. In that branch LoadLevel is not called here.
        /// </summary>
        public void GotoNextLevel(float time)
        {
            if (!GameState.RemoveAds && (AdManager.Instance.Counter <= 0f || AdManager.Instance.LevelCounter >= 3)
                                     && AdManager.Instance.HasInterstitial)
            {
                AdManager.Instance.ResetCounter();
                AdManager.Instance.ShowInterstitial();
            }
            else
            {
                LoadLevel();

            }

        }

        /// <summary>
        /// Resets every per-level collection and sprite and then builds the level named by the game
        /// type and GameState.CurrentLevel. Past the last level it runs the game-completed path
        /// instead.
        /// </summary>
        private void LoadLevel()
        {
            MyFireWorks.Clear();
            MyFireWorksNode.RemoveAllChildrenWithCleanup(true);
            MyFireWorksNode.Visible = false;

            MyEnemies.Clear();
            MySpeedUps.Clear();
            MyRedDoorBlocks.Clear();
            MyLaserGuns.Clear();
            MyLaserBeams.Clear();
            MyBombs.Clear();
            MyDetectorEnemies.Clear();

            // Each hidden enemy's ActiveHeros set is emptied before the list itself is dropped.
            for (var i = 0; i < MyHiddenEnemies.Count; i++)
            {
                MyHiddenEnemies[i].ActiveHeros.Clear();
            }

            MyHiddenEnemies.Clear();
            MyCheckPoints.Clear();
            MyScrollZones.Clear();
            MyScoreLabels.Clear();
            MyPowerUps.Clear();
            MyLaserGunAreas.Clear();
            MyDetectorEnemyAreas.Clear();

            MySurvivalEnemyLayers.Clear();
            MySurvivalGemLayers.Clear();
            MySurvivalLaserGunLayers.Clear();

            foreach (var pair in GameState.Players)
            {
                var heroSprite = pair.Value;
                // Cleanup is false: the heroes are only detached from the old map and stay in
                // GameState.Players.
                heroSprite.RemoveFromParentAndCleanup(false);
            }

            if (MyLevelForeLayer != null)
            {
                // Unhooks the scene from the old Fore layer before a new map replaces it.
                MyLevelForeLayer.SetDelegate(null);
            }

            if (MyLevelMap != null)
            {
                MyLevelZoomLayer.RemoveChild(MyLevelMap);
            }

            MyTileUpdateCounter = 0;

            MyTotalEnergyOrbs = 0;
            MyCollectedEnergyOrbs = 0;
            MyEarnedStars = 0;

            if (General.IsMobile)
            {
                // Resets the energy bar to zero width and dims the item sprites tagged 1 to 3 to
                // an opacity of 64 out of 255.
                MyEnergyOrbLevelBar.ContentSize = new CCSize(0, MyItemsLayer.ContentSize.Height / 2);

                ((CCSprite)MyItemsLayer.GetChildByTag(1)).Opacity = 64;
                ((CCSprite)MyItemsLayer.GetChildByTag(2)).Opacity = 64;
                ((CCSprite)MyItemsLayer.GetChildByTag(3)).Opacity = 64;
            }

            if (MyFingerSprite != null)
            {
                MyFingerSprite.RemoveFromParentAndCleanup(true);
                MyFingerSprite = null;
            }

            if (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Levels)
            {
                MyLevelLabel.Text = Translation.Sentences[SentenceDefinitions.Level] + " : " + GameState.CurrentLevel;
            }

            // Takes sprites from the front until the list is empty, removing each from the scene.
            while (MyCollectedStars.Count > 0)
            {
                var sprite = MyCollectedStars[0];
                MyCollectedStars.RemoveAt(0);
                sprite.RemoveFromParentAndCleanup(true);
            }

            MyAnimationLayer.CreateRandomAnimation();

            // Past the last level, no map is loaded. The return also skips the start call and the
            // banner below.
            if (GameState.CurrentLevel > GameState.TotalLevelCount)
            {
                UpdateMusic();

                //GameOver
                RunGameCompleted();

                return;
            }

            // For example, level 7 gives "Level7.tmx" and race level 2 gives "RaceLevel2.tmx".
            // Both survival modes share one file. A type with no matching case leaves the name
            // empty.
            var levelName = string.Empty;
            if (GameState.GameType == GameTypes.SinglePlayer)
            {
                switch (GameState.SinglePlayerType)
                {
                    case SinglePlayerTypes.Levels:
                        {
                            levelName = "Level" + GameState.CurrentLevel + ".tmx";
                            break;
                        }

                    case SinglePlayerTypes.Survival:
                        {
                            levelName = "SurvivalLevel.tmx";
                            break;
                        }
                }
            }
            else
            {
                switch (GameState.MultiPlayerType)
                {
                    case MultiPlayerTypes.Race:
                        {
                            levelName = "RaceLevel" + GameState.CurrentLevel + ".tmx";
                            break;
                        }

                    case MultiPlayerTypes.MultiSurvival:
                        {
                            levelName = "SurvivalLevel.tmx";
                            break;
                        }
                }
            }

            MyLevelMap = new KTMXMap();
            // The map is built from the chosen file and the tiles in LevelSheet.png.
            MyLevelMap.InitWithTMXFile(levelName, "LevelSheet.png");
            MyLevelZoomLayer.AddChild(MyLevelMap);

            MyLevelBackLayer = MyLevelMap.Layers["Back"];
            MyLevelForeLayer = MyLevelMap.Layers["Fore"];
            // The scene becomes the Fore layer's delegate, the link that LoadLevel undoes on the
            // next load.
            MyLevelForeLayer.SetDelegate(this);

            // A new sprite batch for players is made for each map and added to it.
            MyPlayerNode = new CCSpriteBatchNode("SpriteSheet.png");
            MyLevelMap.AddChild(MyPlayerNode);

            // ProcessLayer must run before the placement code below, because it creates level
            // heroes from Hero tiles and counts orbs. It also fills the speed-up, door, laser and
            // power-up lists.
            ProcessLayer(MyLevelForeLayer);
            ProcessProperties(MyLevelForeLayer, MyLevelMap.Properties);

            if ((GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival)
                || (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival))
            {
                // Centres the map in the area above the items bar. On an 800x480 screen with a
                // 40px bar and a 20x12 map of 32px tiles, x = (800-640)/2 = 80 and y =
                // (480-40-384)/2 = 28.
                MyLevelMap.Position = new CCPoint((MyScreenSize.Width - MyLevelMap.TileWidth * MyLevelMap.Width) / 2,
                    (MyScreenSize.Height - MyItemsLayer.ContentSize.Height - MyLevelMap.TileHeight * MyLevelMap.Height) / 2);

                foreach (var layerEntry in MyLevelMap.Layers)
                {
                    var name = layerEntry.Key;
                    // Any extra layer is hidden. Those named Enemy*, Gem* or LaserGun* are kept in
                    // the survival lists; other names are only hidden.
                    if (name != "Fore" && name != "Back")
                    {
                        var layer = layerEntry.Value;
                        if (name.StartsWith("Enemy"))
                            MySurvivalEnemyLayers.Add(layer);
                        else if (name.StartsWith("Gem"))
                            MySurvivalGemLayers.Add(layer);
                        else if (name.StartsWith("LaserGun"))
                            MySurvivalLaserGunLayers.Add(layer);

                        layer.Visible = false;
                    }
                }

                for (var i = 0; i < GameState.Players.Count; i++)
                {
                    // Every player starts at the centre of the map in map-space coordinates, where
                    // the heroes live, whatever MyLevelMap.Position is. With a 20x12 map of 32px
                    // tiles, the centre is (320, 192).
                    var pos = new CCPoint(MyLevelMap.TileWidth * MyLevelMap.Width / 2,
                        MyLevelMap.TileHeight * MyLevelMap.Height / 2);
                    // The i-th key of GameState.Players gets a fresh sprite and a zero score.
                    var heroSprite = CreatePlayerSprite(GameState.Players.Keys.ElementAt(i));
                    heroSprite.Position = pos;
                    heroSprite.Score = 0;

                    // In multiplayer, players 0 to 3 are pushed three tiles diagonally out from
                    // the centre. On the 20x12 map with 32px tiles, player 0 lands at (320-96,
                    // 192+96) = (224, 288). Single player stays at the centre.
                    if (GameState.GameType != GameTypes.SinglePlayer)
                    {
                        switch (i)
                        {
                            case 0:
                                heroSprite.Position = new CCPoint(pos.X - MyLevelMap.TileWidth * 3, pos.Y + MyLevelMap.TileHeight * 3);
                                break;

                            case 1:
                                heroSprite.Position = new CCPoint(pos.X + MyLevelMap.TileWidth * 3, pos.Y - MyLevelMap.TileHeight * 3);
                                break;

                            case 2:
                                heroSprite.Position = new CCPoint(pos.X + MyLevelMap.TileWidth * 3, pos.Y + MyLevelMap.TileHeight * 3);
                                break;

                            case 3:
                                heroSprite.Position = new CCPoint(pos.X - MyLevelMap.TileWidth * 3, pos.Y - MyLevelMap.TileHeight * 3);
                                break;
                        }
                    }

                    // This runs once per player, and each call rebuilds the full row from
                    // GameState.Players.
                    CreatePlayerScoreLabels();
                }

                // Survival spawn counters get their starting values on every load.
                MySurvivalEnemyCounter = 1f;
                MySurvivalGemCounter = 10f;
                MySurvivalLaserGunCounter = 15f;
            }
            else if ((GameState.GameType != GameTypes.SinglePlayer) && (GameState.MultiPlayerType == MultiPlayerTypes.Race))
            {
                foreach (var playerID in GameState.Players.Keys)
                {
                    CreatePlayerSprite(playerID);
                }

                // Every player gets a sprite first, and then SetPlayerRaceStartPositions places
                // them.
                SetPlayerRaceStartPositions(0);

                CreatePlayerScoreLabels();

                // Three power-up tiles are revealed at race start, drawn from the hidden tiles
                // that ProcessLayer collected for Tiles.PowerUp.
                for (var i = 0; i < 3; i++)
                {
                    ShowPowerUpTile();
                }

                // MyBorders must hold at least four sprites. They start just outside the left,
                // top, right and bottom screen edges, in that order.
                MyBorderCounter = 0;

                for (var i = 0; i < MyBorders.Count; i++)
                {
                    MyBorders[i].Visible = true;
                }

                MyBorders[0].Position = new CCPoint(-MyBorders[0].ContentSize.Width, 0);
                MyBorders[1].Position = new CCPoint(0, MyScreenSize.Height);
                MyBorders[2].Position = new CCPoint(MyScreenSize.Width, 0);
                MyBorders[3].Position = new CCPoint(0, -MyBorders[3].ContentSize.Height);
            }

            // This is read after all mode-specific placement. In Levels mode the position comes
            // from a Hero tile found by ProcessLayer.
            var heroPosition = GetLocalPlayer().Position;

            if (GameState.GameType == GameTypes.SinglePlayer)
            {
                if (GameState.SinglePlayerType == SinglePlayerTypes.Levels)
                {
                    // The centred value is set first and then replaced by the result of
                    // GetLevelMapPositionForHero.
                    MyLevelMap.Position = new CCPoint(
                        (MyScreenSize.Width - MyLevelMap.Width * MyLevelMap.TileWidth) / 2
                        , ((MyScreenSize.Height) - (MyLevelMap.Height * MyLevelMap.TileHeight)) / 2);

                    MyLevelMap.Position = GetLevelMapPositionForHero(GetLocalPlayer(), true, true, true, true);
                }
            }
            else
            {
                if (GameState.MultiPlayerType == MultiPlayerTypes.Race)
                {
                    // Shifts the map so the local hero sits at screen centre. A hero at (1000,
                    // 600) on an 800x480 screen gives (-600, -360).
                    MyLevelMap.Position = new CCPoint(-heroPosition.X + MyScreenSize.Width / 2, -heroPosition.Y + MyScreenSize.Height / 2);
                }
            }

            if (General.IsMobile)
            {
                UpdateEnergyOrbLevel();
            }

            // The game starts 0.25s later, in ScheduledStartGameCall.
            ScheduleOnce(ScheduledStartGameCall, .25f);

            if (!GameState.RemoveAds)
            {
                AdManager.Instance.SetBannerVisibility(true);
            }
        }

        /// <summary>
        /// Reveals the level, starts music and the entry animation, then starts play by game type.
        /// Single player shows the ready sequence and local multiplayer starts at once. An online
        /// guest sends a ready signal, and an online host does nothing more here.
        /// </summary>
        private void ScheduledStartGameCall(float time)
        {
            MyTopFadeLayer.Visible = false;

            UpdateMusic();
            AnimateLevelEntry();

            if (GameState.GameType == GameTypes.SinglePlayer)
            {
                MoveReadyIn();
            }
            else if (GameState.GameType == GameTypes.LocalMultiPlayer)
            {
                StartMultiplayerGame();
            }
            else if (!KMultiPlayer.IsHost)
            {
                //Start Online Game
                var anEvent = new Hashtable();
                // The payload is the single entry "D" set to true, sent as
                // MultiPlayerDatas.ReadySignal.
                anEvent.Add("D", true);

                KMultiPlayer.SendData(true, anEvent, MultiPlayerDatas.ReadySignal, false);
            }
        }

        /// <summary>
        /// Visits every cell row by row, y outer and x inner. It sets each known tile's
        /// PhysicsEditorName and records the tiles that later code tracks.
        /// </summary>
        private void ProcessLayer(KTMXLayer layer)
        {
            var playerCounter = 0;

            // Hero tiles are matched to players in scan order: the n-th Hero tile found goes to
            // the n-th key.
            int[] playerIDs = GameState.Players.Keys.ToArray();

            for (var y = 0; y < MyLevelMap.Height; y++)
            {
                for (var x = 0; x < MyLevelMap.Width; x++)
                {
                    var position = new CCPoint(x, y);
                    // The gid of the cell decides which case below handles its tile.
                    uint gidValue = layer.GetTileAt(position);

                    switch (gidValue)
                    {
                        case Tiles.Hero:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);

                                playerCounter++;
                                // Hero tiles beyond the player count create no sprite but are
                                // still cleared.
                                if (playerCounter <= GameState.Players.Count)
                                {
                                    var heroSprite = CreatePlayerSprite(playerIDs[playerCounter - 1]);
                                    heroSprite.Position = tileSprite.Position;
                                    heroSprite.LastShadowPosition = tileSprite.Position;
                                    // Position, last shadow position and start position all begin
                                    // on the tile.
                                    heroSprite.StartPosition = tileSprite.Position;
                                }

                                // The Hero marker is removed from the layer once read.
                                layer.SetTileAt(new CCPoint(x, y), Tiles.NoTile);
                            }
                            break;

                        case Tiles.Border_Gray:
                        case Tiles.Border_Red:
                        case Tiles.Border_Green:
                        case Tiles.Door_Block_Black:
                        case Tiles.Border_Gray_Electric:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                tileSprite.PhysicsEditorName = "Box";
                            }
                            break;

                        case Tiles.PowerUp:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);

                                tileSprite.PhysicsEditorName = "Box";
                                // In a race the tile is also hidden and collected in MyPowerUps,
                                // for ShowPowerUpTile to draw from. In other modes only Visibility
                                // is cleared.
                                tileSprite.Visibility = false;

                                if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.Race)
                                {
                                    tileSprite.Visible = false;
                                    MyPowerUps.Add(tileSprite);
                                }
                            }
                            break;

                        case Tiles.Border_Gray_Half:
                        case Tiles.Border_Red_Half:
                        case Tiles.Border_Green_Half:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);

                                // Each flip combination picks a matching triangle shape; an
                                // unflipped tile uses "Triangle".
                                if (tileSprite.FlipX && tileSprite.FlipY)
                                {
                                    tileSprite.PhysicsEditorName = "Triangle-XY";
                                }
                                else if (tileSprite.FlipX)
                                {
                                    tileSprite.PhysicsEditorName = "Triangle-X";
                                }
                                else if (tileSprite.FlipY)
                                {
                                    tileSprite.PhysicsEditorName = "Triangle-Y";
                                }
                                else
                                {
                                    tileSprite.PhysicsEditorName = "Triangle";
                                }
                            }
                            break;

                        case Tiles.Speed_Up:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                tileSprite.PhysicsEditorName = "SmallBox";

                                // Flipping on both axes looks the same as a 180 degree turn, so it
                                // is stored as a rotation.
                                if (tileSprite.FlipX && tileSprite.FlipY)
                                {
                                    tileSprite.FlipX = false;
                                    tileSprite.FlipY = false;
                                    tileSprite.Rotation = 180;
                                }

                                MySpeedUps.Add(tileSprite);
                            }
                            break;

                        case Tiles.Mine_Off:
                        case Tiles.Mine_On:
                        case Tiles.DoorSwitch_Off:
                        case Tiles.DoorSwitch_On:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                // Mines and door switches share the "Mine" shape.
                                tileSprite.PhysicsEditorName = "Mine";

                                // Only Mine_Off and Mine_On get a MineDuration entry, starting at
                                // 0; the door switches have none. Properties.Add on a key that
                                // already exists would throw, so each tile must be processed once.
                                if (gidValue <= Tiles.Mine_On)
                                {
                                    tileSprite.Properties.Add("MineDuration", 0f);
                                }
                            }
                            break;

                        case Tiles.Door_Block_Red:
                        case Tiles.Border_Red_Electric:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                tileSprite.PhysicsEditorName = "Box";
                                // Door blocks are lifted above the other tiles in draw order. Only
                                // Door_Block_Red is tracked as a red door block;
                                // Border_Red_Electric is only a solid box.
                                tileSprite.ZOrder = 100000;

                                if (gidValue == Tiles.Door_Block_Red)
                                {
                                    MyRedDoorBlocks.Add(tileSprite);
                                }
                            }
                            break;

                        case Tiles.Energy_Orb:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                tileSprite.PhysicsEditorName = "Energy";

                                // Adds to the total counted from zero in LoadLevel, which the
                                // mobile energy bar then uses.
                                MyTotalEnergyOrbs++;
                            }
                            break;

                        case Tiles.Laser_Gun:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                tileSprite.PhysicsEditorName = "LaserGun";

                                // The same flip-to-rotation conversion runs before DefaultRotation
                                // is saved, so a doubly flipped gun stores 180.
                                if (tileSprite.FlipX && tileSprite.FlipY)
                                {
                                    tileSprite.FlipX = false;
                                    tileSprite.FlipY = false;
                                    tileSprite.Rotation = 180;
                                }

                                // Each gun gets its state entries once. A second pass over the
                                // same tile would add the keys twice.
                                tileSprite.Properties.Add("EnemyInArea", false);
                                tileSprite.Properties.Add("DefaultRotation", tileSprite.Rotation);
                                tileSprite.Properties.Add("ShootCounter", 0f);

                                MyLaserGuns.Add(tileSprite);
                            }
                            break;

                        case Tiles.Door_Electric_Start:
                        case Tiles.Door_Electric_End:
                            {
                                var tileSprite = layer.GetTileSpriteAt(position);
                                // Electric door ends start fully transparent but still get the
                                // "Electric" shape.
                                tileSprite.Opacity = 0;
                                tileSprite.PhysicsEditorName = "Electric";
                            }
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
