/*
 * Builds a level's interactive objects from the string properties of its map layers, then helps
 * place heroes and the camera while the level runs. ProcessProperties reads each property once.
 * Named keys fill the tutorial hints, the checkpoint and scroll-zone lists and the energy level.
 * Any other key is a tile coordinate, and the tile found there decides how its value is read.
 * Enemy helpers replace map tiles with free sprites and drive them with action chains built from
 * "x;y;duration;type" legs, and some of those chains end in removal or reset callbacks. Map rows
 * count from the top, so a row becomes pixel Y as (map height - row) times tile height, and the
 * map position is what moves when the camera scrolls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cocos2D;
using Microsoft.Xna.Framework.Audio;

namespace SuperAsqr
{
    public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
    {
        /// <summary>
        /// Each key/value pair is handled on its own. For coordinate keys the meaning of the value
        /// depends on the tile number found at that cell, and a tile type with no case in the
        /// switch gets only the survival-mode fade-in.
        /// </summary>
        private void ProcessProperties(KTMXLayer layer, Dictionary<string, string> properties)
        {
            foreach (var pair in properties)
            {
                var pairValue = pair.Value;
                var pairKey = pair.Key;

                if (pairKey == "Tutorial")
                {
                    // The value is a "#"-separated list of hints, each "col;row;kind" where kind
                    // is A, T or D.
                    var list = pairValue.Split("#".ToArray());
                    foreach (var propertyText in list)
                    {
                        var property = propertyText.Split(";".ToArray());

                        CCSprite tutorialSprite = null;
                        // Converts a cell to the pixel centre of that cell, flipping the row.
                        // Example: col 4, row 2 on a 20-row map with 32 px tiles gives (4.5*32,
                        // (20-2-0.5)*32) = (144, 560).
                        var position = new CCPoint(
                            (float.Parse(property[0], CultureInfo.InvariantCulture) + 0.5f) * MyLevelMap.TileWidth,
                            (MyLevelMap.Height - float.Parse(property[1], CultureInfo.InvariantCulture) - 0.5f) * MyLevelMap.TileHeight);

                        switch (property[2])
                        {
                            case "A":
                                tutorialSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Tutorial_Arrow.png"));

                                // A jump with zero displacement hops half a tile high once every 2
                                // s and lands where it started, so repeating it keeps the arrow
                                // bobbing in place.
                                var jump = new CCJumpBy(2f, CCPoint.Zero, MyLevelMap.TileHeight / 2, 1);
                                tutorialSprite.RunAction(new CCRepeatForever(jump));
                                break;
                            case "T":
                                tutorialSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Tutorial_Target.png"));

                                var scaleToOut1 = new CCEaseSineOut(new CCScaleTo(0.5f, 0.9f));
                                var scaleToIn1 = new CCEaseSineIn(new CCScaleTo(0.5f, 1f));
                                var scaleToOut2 = new CCEaseSineOut(new CCScaleTo(0.5f, 1.1f));
                                var scaleToIn2 = new CCEaseSineIn(new CCScaleTo(0.5f, 1f));

                                // Four 0.5 s steps (shrink to 0.9, back to 1, grow to 1.1, back to
                                // 1) make a 2 s pulse around normal size.
                                tutorialSprite.RunAction(new CCRepeatForever(new CCSequence(scaleToOut1, scaleToIn1, scaleToOut2, scaleToIn2)));
                                break;
                            case "D":
                                tutorialSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Tutorial_Danger.png"));

                                // This fades to 0 first and then back to 32. That keeps the
                                // danger hint pulsing at the same faint opacity that is set
                                // below.
                                var fadeOut = new CCFadeTo(1f, 0);
                                var fadeIn = new CCFadeTo(1f, 32);
                                tutorialSprite.RunAction(new CCRepeatForever(new CCSequence(fadeOut, fadeIn)));
                                break;
                        }

                        // Every hint gets the same faint opacity and z order -1 inside the map, so
                        // it draws beneath map children added at higher z.
                        tutorialSprite.Position = position;
                        tutorialSprite.Opacity = 32;
                        MyLevelMap.AddChild(tutorialSprite, -1);
                    }
                }
                else if (pairKey == "CPS")
                {
                    //Checkpoints in x1;y1;x2;y2 format
                    var list = pairValue.Split("#".ToArray());
                    foreach (var checkPointText in list)
                    {
                        // Checkpoint rects are kept in tile units, with width x2-x1 and height
                        // y2-y1. Example: "37;16;37;21" gives origin (37,16), width 0 and height
                        // 5, the vertical start line that SetPlayerRaceStartPositions handles.
                        var checkPoint = checkPointText.Split(";".ToArray());

                        var x1 = Convert.ToInt32(checkPoint[0]);
                        var y1 = Convert.ToInt32(checkPoint[1]);
                        var x2 = Convert.ToInt32(checkPoint[2]);
                        var y2 = Convert.ToInt32(checkPoint[3]);
                        MyCheckPoints.Add(new CCRect(x1, y1, x2 - x1, y2 - y1));
                    }
                }
                else if (pairKey == "SCR")
                {
                    //Scroll Zone in x1;y1;x2;y2;zones format
                    var list = pairValue.Split("#".ToArray());
                    foreach (var scrollZoneText in list)
                    {
                        var scrollZoneData = scrollZoneText.Split(";".ToArray());

                        var x1 = Convert.ToInt32(scrollZoneData[0]);
                        var y1 = Convert.ToInt32(scrollZoneData[1]);
                        var x2 = Convert.ToInt32(scrollZoneData[2]);
                        var y2 = Convert.ToInt32(scrollZoneData[3]);

                        var scrollZone = new ScrollZone();
                        scrollZone.Zone = new CCRect(x1, y1, x2 - x1, y2 - y1);
                        // The fifth field lists directions in which scrolling is switched off, so
                        // a letter being present makes its flag false. Example: "UD" leaves only
                        // Left and Right true, and an empty field keeps all four true.
                        scrollZone.Up = !scrollZoneData[4].Contains("U");
                        scrollZone.Down = !scrollZoneData[4].Contains("D");
                        scrollZone.Left = !scrollZoneData[4].Contains("L");
                        scrollZone.Right = !scrollZoneData[4].Contains("R");
                        MyScrollZones.Add(scrollZone);
                    }
                }
                else if (pairKey == "Energy")
                {
                    //Energy Level for the game
                    MyCurrentEnergy = Convert.ToSingle(pairValue, CultureInfo.InvariantCulture);
                    // The orb display is refreshed right after the value changes so it matches the
                    // level's starting energy.
                    UpdateEnergyOrbLevel();
                }
                else
                {
                    // Key format is "col;row" plus optional extra fields whose meaning depends on
                    // the tile at that cell. The value holds the per-type data.
                    var splitted = pairKey.Split(";".ToArray());
                    int x1 = Convert.ToInt32(splitted[0]);
                    int y1 = Convert.ToInt32(splitted[1]);
                    var tileSprite = layer.GetTileSpriteAt(new CCPoint(x1, y1));

                    // True in multiplayer survival and in single-player survival. Only these modes
                    // fade in hidden tiles here.
                    if ((GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.MultiSurvival) ||
                        (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType == SinglePlayerTypes.Survival))
                    {
                        //In Survival Mode show the data
                        if (tileSprite.Opacity != 0)
                        {
                            //Do not hide an already showing tile
                            continue;
                        }

                        if (tileSprite.TileNo != Tiles.Enemy) //A rock, so do not show a moving rock temporarily
                        {
                            var fadeTo = new CCFadeTo(1f, 255);
                            tileSprite.RunAction(fadeTo);
                        }
                    }

                    switch (tileSprite.TileNo)
                    {
                        case Tiles.Enemy: //Rock 
                            //Create a moving rock
                            var wait = splitted.Count() > 2 ? Convert.ToSingle(splitted[2], CultureInfo.InvariantCulture) : 0f;
                            var enemySprite = CreateEnemy(tileSprite, pairValue, wait);
                            // Outside survival modes the continue ends this pair before the fade,
                            // so the new box gets no fade action here. In survival it fades to
                            // full opacity over 1 s.
                            if ((GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType != MultiPlayerTypes.MultiSurvival) ||
                                (GameState.GameType == GameTypes.SinglePlayer && GameState.SinglePlayerType != SinglePlayerTypes.Survival))
                            {
                                continue;
                            }
                            enemySprite.RunAction(new CCFadeTo(1f, 255));
                            break;
                        case Tiles.Mine_Off: //Mine
                            var mineDuration = splitted.Count() > 2 ? Convert.ToSingle(splitted[2], CultureInfo.InvariantCulture) : 0f;
                            // Removing the key first means the duration parsed here replaces one
                            // stored earlier rather than sitting beside it.
                            tileSprite.Properties.Remove("MineDuration");
                            tileSprite.Properties.Add("MineDuration", mineDuration);
                            break;
                        case Tiles.DoorSwitch_Off: //Doors
                            // The door data string is kept unparsed on the switch tile.
                            tileSprite.Properties.Add("DoorData", pairValue);
                            break;
                        case Tiles.Enemy_Hidden: //Hidden enemy
                            // With more than three key fields the key describes a range: fields
                            // 2-3 are the end cell, 4-5 the visibility offset and 6 the fade
                            // delay. With fewer, the raw value is kept in UserData instead.
                            if (splitted.Count() > 3)
                            {
                                var hiddenEnemy = new HiddenEnemy();
                                hiddenEnemy.EnemyRangeStart = new CCPoint(x1, y1);
                                hiddenEnemy.EnemyRangeEnd = new CCPoint(Convert.ToInt32(splitted[2]), Convert.ToInt32(splitted[3]));
                                hiddenEnemy.EnemyVisibilityDiff = new CCPoint(Convert.ToInt32(splitted[4]), Convert.ToInt32(splitted[5]));
                                hiddenEnemy.FadeDelay = Convert.ToSingle(splitted[6], CultureInfo.InvariantCulture);
                                hiddenEnemy.ActiveHeros = new List<HeroSprite>();
                                MyHiddenEnemies.Add(hiddenEnemy);
                            }
                            else
                            {
                                tileSprite.UserData = pairValue;
                            }
                            break;
                        case Tiles.Laser_Gun: //Laser Gun
                            {
                                // Each delay is added only when its key field is present, so
                                // ShootDelay and InitialDelay may be missing from Properties.
                                if (splitted.Count() > 2)
                                {
                                    tileSprite.Properties.Add("ShootDelay", Convert.ToSingle(splitted[2], CultureInfo.InvariantCulture));
                                }
                                if (splitted.Count() > 3)
                                {
                                    tileSprite.Properties.Add("InitialDelay", Convert.ToSingle(splitted[3], CultureInfo.InvariantCulture));
                                }
                                var areaRects = new List<CCRect>();
                                // The value lists the gun's target areas as "#"-separated
                                // "x1;y1;x2;y2" tile rects, stored under the gun's tile location.
                                var areaTexts = pairValue.Split("#".ToArray());
                                foreach (var areaText in areaTexts)
                                {
                                    var area = areaText.Split(";".ToArray());

                                    var areaX1 = Convert.ToInt32(area[0]);
                                    var areaY1 = Convert.ToInt32(area[1]);
                                    var areaX2 = Convert.ToInt32(area[2]);
                                    var areaY2 = Convert.ToInt32(area[3]);
                                    areaRects.Add(new CCRect(areaX1, areaY1, areaX2 - areaX1, areaY2 - areaY1));
                                }
                                MyLaserGunAreas.Add(tileSprite.TileLocation, areaRects);
                                break;
                            }
                        case Tiles.Enemy_Detector: //Detector Enemy
                            {
                                // The detector tile is swapped for a free sprite first, because
                                // the movement data below is attached to that sprite and not to
                                // the map tile. Key fields 2-5 give its area rect in tile units.
                                var detectorSprite = CreateDetectorEnemy(tileSprite);

                                var areaX1 = Convert.ToInt32(splitted[2]);
                                var areaY1 = Convert.ToInt32(splitted[3]);
                                var areaX2 = Convert.ToInt32(splitted[4]);
                                var areaY2 = Convert.ToInt32(splitted[5]);
                                MyDetectorEnemyAreas.Add(tileSprite.TileLocation, new CCRect(areaX1, areaY1, areaX2 - areaX1, areaY2 - areaY1));

                                // Each "#"-separated move string is stored unparsed. MovementIndex
                                // starts at -1, one before the first entry of MovementData.
                                var moves = pairValue.Split("#".ToArray());
                                var movesList = new List<string>();
                                for (int i = 0; i < moves.Length; i++)
                                {
                                    var move = moves[i];
                                    movesList.Add(move);
                                }
                                detectorSprite.Properties.Add("MovementData", movesList);
                                detectorSprite.Properties.Add("MovementIndex", -1);
                                break;
                            }
                        case Tiles.Door_Electric_Start:
                        case Tiles.Door_Electric_End:
                            {
                                // The key is "x1;y1;x2;y2[;initDelay]", an inclusive tile
                                // rectangle in which every tile gets its own copy of the chain.
                                // The value is "#"-separated cycles of "showTime;duration".
                                var x2 = Convert.ToInt32(splitted[2]);
                                var y2 = Convert.ToInt32(splitted[3]);
                                float initDelay = 0;
                                if (splitted.Count() > 4)
                                {
                                    initDelay = Convert.ToSingle(splitted[4], CultureInfo.InvariantCulture);
                                }
                                var powerData = pairValue.Split("#".ToArray());

                                for (int i = x1; i <= x2; i++)
                                {
                                    for (int j = y1; j <= y2; j++)
                                    {
                                        // From here tileSprite names the current door tile, not
                                        // the key's tile, and that tile's number selects the
                                        // animation frames.
                                        tileSprite = layer.GetTileSpriteAt(new CCPoint(i, j));
                                        var tileNo = tileSprite.TileNo;
                                        var actions = new List<CCFiniteTimeAction>();
                                        
                                        for (int k = 0; k < powerData.Length; k++)
                                        {
                                            var data = powerData[k].Split(";".ToArray());
                                            var showTime = Convert.ToSingle(data[0], CultureInfo.InvariantCulture);
                                            var duration = Convert.ToSingle(data[1], CultureInfo.InvariantCulture);

                                            actions.Add(new CCDelayTime(showTime));

                                            // Only the corner tile (x1,y1) starts and stops the
                                            // electric sound, so a door of many tiles plays a
                                            // single sound per cycle.
                                            if (i == x1 && j == y1)
                                            {
                                                actions.Add(new CCCallFuncN(StartElectricSound));
                                            }
                                            // A zero-length fade makes the tile appear at once
                                            // after the wait.
                                            actions.Add(new CCFadeTo(0f, 255));

                                            //Start Animation
                                            var startAnimation = new CCAnimation();
                                            startAnimation.DelayPerUnit = 0.1f;
                                            // The three frames are tileNo+17, +19 and +21 at 0.1 s
                                            // each, 0.3 s in all.
                                            for (int frame = 0; frame < 3; frame++)
                                            {
                                                startAnimation.AddSpriteFrameWithTexture(layer.Texture, layer.GetRectForTileNo((uint)(tileNo + 17 + (frame * 2))));
                                            }

                                            actions.Add(new CCAnimate(startAnimation));

                                            //Keep Animating
                                            var endTime = duration - 0.6f;
                                            var loopFrame = 0;
                                            var loopAnimation = new CCAnimation();
                                            loopAnimation.DelayPerUnit = 0.1f;
                                            while (endTime > 0)
                                            {
                                                loopAnimation.AddSpriteFrameWithTexture(layer.Texture, layer.GetRectForTileNo((uint)(tileNo + 23 + (loopFrame * 2))));
                                                loopFrame++;
                                                loopFrame %= 6;
                                                endTime -= 0.1f;
                                            }

                                            actions.Add(new CCAnimate(loopAnimation));

                                            //End Animation
                                            var endAnimation = new CCAnimation();
                                            endAnimation.DelayPerUnit = 0.1f;
                                            // The same three start frames played in reverse close
                                            // the cycle.
                                            for (int frame = 2; frame >= 0; frame--)
                                            {
                                                endAnimation.AddSpriteFrameWithTexture(layer.Texture, layer.GetRectForTileNo((uint)(tileNo + 17 + (frame * 2))));
                                            }
                                            actions.Add(new CCAnimate(endAnimation));

                                            if (i == x1 && j == y1)
                                            {
                                                actions.Add(new CCCallFuncN(StopElectricSound));
                                            }

                                            // The tile hides at once at the end of the cycle, and
                                            // the next cycle's showTime delay counts from this
                                            // point.
                                            actions.Add(new CCFadeTo(0f, 0));
                                        }

                                        // initDelay is waited once only. After it, the full list
                                        // of cycles repeats 100000 times, so every tile in the
                                        // rect runs the same timetable.
                                        var sequence = new CCSequence(new CCDelayTime(initDelay), new CCRepeat(new CCSequence(actions.ToArray()), 100000));
                                        tileSprite.RunAction(sequence);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each tile of the given layer into the fore layer wherever that cell is empty, and
        /// drops tiles over occupied cells. Copies start at opacity 0, and only energy orbs get a
        /// fade-in here.
        /// </summary>
        private void ProcessSurvivalLayer(KTMXLayer layer)
        {
            var layerSprite = (KTileSprite)null;
            for (int j = 0; j < layer.Children.Count; j++)
            {
                // Children are cast to KTileSprite, and any null entry is skipped.
                layerSprite = ((KTileSprite)layer.Children[j]);
                if (layerSprite != null)
                {
                    var tileNoForeLayer = MyLevelForeLayer.GetTileAt(layerSprite.TileLocation);
                    if (tileNoForeLayer == Tiles.NoTile)
                    {
                        //If the fore layer is empty then add the tile to the fore layer
                        MyLevelForeLayer.SetTileAt(layerSprite.TileLocation, layerSprite.TileNo);

                        //Show Energy tiles
                        var tileSprite = MyLevelForeLayer.GetTileSpriteAt(layerSprite.TileLocation);
                        tileSprite.Opacity = 0;
                        switch (layerSprite.TileNo)
                        {
                            case Tiles.Energy_Orb:
                                //Energy
                                tileSprite.PhysicsEditorName = "Energy";
                                // A random delay of up to 0.4 s staggers the orbs so they do not
                                // all appear at the same moment, then each fades in over 0.8 s.
                                var delay = new CCDelayTime(CCRandom.Next(40) / 100f);
                                var fadeTo = new CCFadeTo(0.8f, 255);
                                tileSprite.RunAction(new CCSequence(delay, fadeTo));
                                break;
                            case Tiles.Laser_Gun:
                                //Laser Guns
                                tileSprite.PhysicsEditorName = "LaserGun";
                                // Flipping both axes looks the same as a 180-degree turn.
                                // Converting it means the orientation is held in Rotation, which
                                // is then saved as DefaultRotation.
                                if (tileSprite.FlipX && tileSprite.FlipY)
                                {
                                    tileSprite.FlipX = false;
                                    tileSprite.FlipY = false;
                                    tileSprite.Rotation = 180;
                                }
                                // Per-gun state starts empty: no enemy in the area and a shoot
                                // counter of 0. Each gun is also listed in MyLaserGuns.
                                tileSprite.Properties.Add("EnemyInArea", false);
                                tileSprite.Properties.Add("DefaultRotation", tileSprite.Rotation);
                                tileSprite.Properties.Add("ShootCounter", 0f);
                                MyLaserGuns.Add(tileSprite);
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Shows one power-up for about 10 s and then calls itself to show the next, so a single
        /// call starts an endless chain. The loop draws random entries until it finds one that is
        /// not visible.
        /// </summary>
        private void ShowPowerUpTile(CCNode sender = null)
        {
            //Only show one PowerUp at a time
            KTileSprite sprite;
            do
            {
                sprite = MyPowerUps[CCRandom.Next(MyPowerUps.Count)];
            } while (sprite.Visible == true);

            // Opacity is zeroed before Visible is set so the tile fades in instead of popping up
            // at its old opacity.
            sprite.Opacity = 0;
            sprite.Visible = true;

            var fadeIn = new CCFadeTo(0.25f, 255);
            var delay = new CCDelayTime(9.5f);
            var fadeOut = new CCFadeTo(0.25f, 0);
            // Hiding before the callback makes the tile just shown hidden again, so the next draw
            // may pick it.
            var hide =  new CCHide();
            // As an action callback the sprite arrives as sender. The parameter is unused, so the
            // method can also be called with no argument to start the chain.
            var playShowTile = new CCCallFuncN(ShowPowerUpTile);
            var sequence = new CCSequence(fadeIn, delay, fadeOut, hide, playShowTile);
            sprite.RunAction(sequence);
        }

        /// <summary>
        /// Spreads all players evenly along the given checkpoint in tile units and records it as
        /// each hero's checkpoint and start.
        /// </summary>
        private void SetPlayerRaceStartPositions(int checkPointIndex)
        {
            var checkPoint = MyCheckPoints[checkPointIndex];

            //Get starting locations
            var positions = new List<CCPoint>();

            //No width checkpoint is a line, allows you to draw start line at X: 37, Y: 16, Height: 5
            if (checkPoint.Size.Width == 0)
            {
                // The spacing is in tiles. Example: checkpoint (37,16) with height 5 and 4 players
                // gives a spacing of 1, so heroes sit at the centre of column 37, 1 to 4 tiles
                // below the top edge of row 16.
                var height = checkPoint.Size.Height / (GameState.Players.Count + 1);
                for (int i = 0; i < GameState.Players.Count; i++)
                {
                    positions.Add(new CCPoint(checkPoint.Origin.X * MyLevelMap.TileWidth + MyLevelMap.TileWidth / 2,
                            MyLevelMap.Height * MyLevelMap.TileHeight - checkPoint.Origin.Y * MyLevelMap.TileHeight - MyLevelMap.TileHeight * height * (i + 1)));
                }
            }
            else //Draw a horizontal line
            {
                // The spacing is Width/(n+1) tiles from the left edge. Every hero shares Y, which
                // is the top edge of the checkpoint's row.
                var width = checkPoint.Size.Width / (GameState.Players.Count + 1);
                for (int i = 0; i < GameState.Players.Count; i++)
                {
                    positions.Add(new CCPoint(checkPoint.Origin.X * MyLevelMap.TileWidth + MyLevelMap.TileWidth * width * (i + 1),
                            MyLevelMap.Height * MyLevelMap.TileHeight - checkPoint.Origin.Y * MyLevelMap.TileHeight));
                }
            }

            //Set Array Positions
            var playerNos = GameState.Players.Keys.ToList();
            // An insertion sort into descending order: each number goes before the first smaller
            // one already placed. Example: keys 2, 5, 3 give [5, 3, 2], so the highest player
            // number takes positions[0].
            var sortedPlayerNos = new List<int>();
            for (int i = 0; i < GameState.Players.Count; i++)
            {
                var playerNo = playerNos[i];
                if (sortedPlayerNos.Count == 0)
                {
                    sortedPlayerNos.Add(playerNo);
                }
                else
                {
                    bool isInserted = false;
                    for (int j = 0; j < sortedPlayerNos.Count; j++)
                    {
                        if (playerNo > sortedPlayerNos[j])
                        {
                            sortedPlayerNos.Insert(j, playerNo);
                            isInserted = true;
                            break;
                        }
                    }
                    if (!isInserted)
                    {
                        sortedPlayerNos.Add(playerNo);
                    }
                }
            }

            for (int i = 0; i < sortedPlayerNos.Count; i++)
            {
                var heroSprite = GameState.Players[sortedPlayerNos[i]];
                heroSprite.CheckPointIndex = checkPointIndex;
                heroSprite.Position = positions[i];
                // Shadow and start positions are set equal to the new position, so the hero starts
                // with no movement recorded since the start.
                heroSprite.LastShadowPosition = heroSprite.Position;
                heroSprite.StartPosition = heroSprite.Position;
            }
        }

        /// <summary>
        /// The sprite is built on MyPlayerNode's texture using the frame's rect, so each Hero frame
        /// must lie in that same texture. It is added at z 10000 with half opacity, reset and left
        /// hidden.
        /// </summary>
        private HeroSprite CreatePlayerSprite(int playerNo)
        {
            // The index is the player's position in the dictionary's key order. Index 0 uses
            // "Hero.png" and index n uses "Hero{n+1}.png".
            var playerIndex = 0;
            foreach (var key in GameState.Players.Keys.ToArray())
            {
                if (key == playerNo)
                {
                    break;
                }
                playerIndex++;
            }

            var spriteName = "Hero" + (playerIndex == 0 ? "" : (playerIndex + 1).ToString()) + ".png";
            var spriteFrame = CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(spriteName);

            var playerSprite = GameState.Players[playerNo];
            playerSprite.InitWithTexture(MyPlayerNode.Texture, spriteFrame.Rect);
            playerSprite.Opacity = 128;
            MyPlayerNode.AddChild(playerSprite, 10000);

            playerSprite.PhysicsEditorName = "Hero";
            playerSprite.ResetHero();
            playerSprite.Visible = false;

            return playerSprite;
        }

        /// <summary>
        /// move is a "#"-separated list of legs, each turned into its own sub-sequence by
        /// CreateMovementAction. delay has two uses: the start wait for rocks and the fade time for
        /// hidden enemies.
        /// </summary>
        private KTileSprite CreateEnemy(KTileSprite enemySprite, string move, float delay)
        {
            var actions = new List<CCFiniteTimeAction>();
            var repeatedAction = (CCAction)null;

            var movements = move.Split("#".ToArray());

            if (enemySprite.TileNo == Tiles.Enemy_Hidden)
            {
                // This fades in to full opacity over the delay.
                var fadeIn = new CCFadeTo(delay, 255);
                actions.Add(fadeIn);
            }

            foreach (var movement in movements)
            {
                actions.Add(new CCSequence(CreateMovementAction(movement).ToArray()));
            }
            
            if (enemySprite.TileNo == Tiles.Enemy)
            {
                // A rock with a delay waits once and then repeats its legs 10000000 times. Without
                // a delay the legs repeat forever.
                if (delay > 0)
                {
                    repeatedAction = new CCSequence(new CCDelayTime(delay), new CCRepeat(new CCSequence(actions.ToArray()), 10000000));
                }
                else
                {
                    repeatedAction = new CCRepeatForever(new CCSequence(actions.ToArray()));
                }
            }
            else
            {
                // A hidden enemy runs only once: fade in, legs, fade out over the same delay, and
                // then RemoveEnemy deletes it.
                var fadeOut = new CCFadeTo(delay, 0);
                actions.Add(fadeOut);

                var removeEnemy = new CCCallFuncN(RemoveEnemy);
                actions.Add(removeEnemy);

                repeatedAction = new CCSequence(actions.ToArray());
            }

            // The box always uses the Enemy tile image but copies the source TileNo, so it keeps
            // the source's type.
            var box = new KTileSprite(MyLevelForeLayer.Texture, MyLevelForeLayer.GetRectForTileNo(Tiles.Enemy));
            box.TileLocation = enemySprite.TileLocation;
            box.TileNo = enemySprite.TileNo;
            box.Position = enemySprite.Position;
            box.LastShadowPosition = enemySprite.Position;
            enemySprite.Parent.AddChild(box, 100000);

            box.PhysicsEditorName = "Box";

            // For a rock the map cell is cleared so only the moving box shows. For any other tile
            // the cell keeps its tile, and the box starts transparent so its fade-in reveals it.
            if (enemySprite.TileNo == Tiles.Enemy)
            {
                ((KTMXLayer)enemySprite.Parent).SetTileAt(new CCPoint((int)enemySprite.TileLocation.X, (int)enemySprite.TileLocation.Y), Tiles.NoTile);
            }
            else
            {
                box.Opacity = 0;
            }

            box.RunAction(repeatedAction);
            // Every created box goes into MyEnemies, and RemoveEnemy later takes hidden ones out
            // again.
            MyEnemies.Add(box);

            return box;
        }

        /// <summary>
        /// Replaces a detector tile with a free sprite in the fore layer and clears the tile's
        /// cell. It gets no actions here, since ProcessProperties attaches its movement data.
        /// </summary>
        private KTileSprite CreateDetectorEnemy(KTileSprite enemySprite)
        {
            var box = new KTileSprite(MyLevelForeLayer.Texture, MyLevelForeLayer.GetRectForTileNo(Tiles.Enemy_Detector));
            box.TileLocation = enemySprite.TileLocation;
            box.Position = enemySprite.Position;
            box.LastShadowPosition = enemySprite.Position;
            MyLevelForeLayer.AddChild(box, 100000);

            box.PhysicsEditorName = "Box";

            MyLevelForeLayer.SetTileAt(new CCPoint((int)enemySprite.TileLocation.X, (int)enemySprite.TileLocation.Y), Tiles.NoTile);

            MyDetectorEnemies.Add(box);

            return box;
        }

        /// <summary>
        /// Turns one leg "x;y;duration;type[;startDelay]" into actions that move to the centre of a
        /// tile. Example: x 3, y 2, map height 10, 32 px tiles gives target (112, 240).
        /// </summary>
        private List<CCFiniteTimeAction> CreateMovementAction(string move)
        {
            var actions = new List<CCFiniteTimeAction>();

            var data = move.Split(";".ToArray());
            var x = Convert.ToInt32(data[0]);
            var y = Convert.ToInt32(data[1]);
            var duration = Convert.ToSingle(data[2], CultureInfo.InvariantCulture);
            var type = data[3];
            var startDelay = data.Count() > 4 ? Convert.ToSingle(data[4], CultureInfo.InvariantCulture) : 0f;

            CCFiniteTimeAction moveAction = null;

            if (type == "D")
            {
                moveAction = new CCMoveTo(duration, new CCPoint((x + 0.5f) * MyLevelMap.TileWidth, (MyLevelMap.Height - y - 0.5f) * MyLevelMap.TileHeight));
            }
            else if (type == "I")
            {
                moveAction = new CCEaseSineIn(new CCMoveTo(duration, new CCPoint((x + 0.5f) * MyLevelMap.TileWidth, (MyLevelMap.Height - y - 0.5f) * MyLevelMap.TileHeight)));
            }
            else if (type == "O")
            {
                moveAction = new CCEaseSineOut(new CCMoveTo(duration, new CCPoint((x + 0.5f) * MyLevelMap.TileWidth, (MyLevelMap.Height - y - 0.5f) * MyLevelMap.TileHeight)));
            }
            else if (type == "IO")
            {
                moveAction = new CCEaseSineInOut(new CCMoveTo(duration, new CCPoint((x + 0.5f) * MyLevelMap.TileWidth, (MyLevelMap.Height - y - 0.5f) * MyLevelMap.TileHeight)));
            }

            // The optional fifth field is a pause before this leg. It is added only when positive,
            // so a leg without it starts at once.
            if (startDelay > 0)
            {
                actions.Add(new CCDelayTime(startDelay));
            }
            actions.Add(moveAction);

            return actions;
        }

        /// <summary>
        /// Called at the end of a hidden enemy's sequence with the box as sender. The box leaves
        /// MyEnemies and the node tree, and cleanup true also stops its actions.
        /// </summary>
        private void RemoveEnemy(CCNode sender)
        {
            //Remove Sprite
            var enemy = (KTileSprite)sender;
            MyEnemies.Remove(enemy);
            enemy.RemoveFromParentAndCleanup(true);
        }

        /// <summary>
        /// An action callback: it writes Mine_Off back into the mine's fore-layer cell and turns
        /// the sender back to rotation 0 over 0.5 s.
        /// </summary>
        private void DisableMine(CCNode sender)
        {
            var mine = (KTileSprite)sender;
            MyLevelForeLayer.SetTileAt(mine.TileLocation, Tiles.Mine_Off);
            var rotate = new CCRotateTo(.5f, 0);
            mine.RunAction(rotate);
        }

        /// <summary>
        /// Returns the map position that keeps the hero inside the middle half of the visible area,
        /// or the current position when no move is needed. Each flag can block scrolling in one
        /// direction.
        /// </summary>
        private CCPoint GetLevelMapPositionForHero(HeroSprite heroSprite, bool up = true, bool down = true, bool left = true, bool right = true)
        {
            var rect = new CCRect();
            if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType == MultiPlayerTypes.Race)
            {
                rect = GetRaceRect();
            }
            else
            {
                // The visible area in map coordinates is the negated map position plus the screen
                // size. On mobile 1/8 of the width is trimmed from each side and 1/8 of the height
                // from the bottom.
                rect = new CCRect(-MyLevelMap.Position.X + (General.IsMobile ? MyScreenSize.Width / 8 : 0),
                    -MyLevelMap.Position.Y + (General.IsMobile ? MyScreenSize.Height / 8 : 0),
                    General.IsMobile ? MyScreenSize.Width * 3 / 4 : MyScreenSize.Width,
                    General.IsMobile ? MyScreenSize.Height * 7 / 8 : MyScreenSize.Height);
            }

            var point = heroSprite.Position;

            var posX = 0f;
            var posY = 0f;
            // The dead zone runs from 1/4 to 3/4 of the rect on each axis. Example: origin X 0 and
            // width 800 give 200..600. A hero at X 150 gives posX 50, moving the map 50 px right
            // so the hero shows at 200.
            if (point.X < rect.Origin.X + rect.Size.Width / 4) //Left Part
            {
                if (left)
                {
                    posX = rect.Origin.X + rect.Size.Width / 4 - point.X;
                }
            }
            else if (point.X > rect.Origin.X + rect.Size.Width * 3 / 4) //Right Part
            {
                if (right)
                {
                    posX = rect.Origin.X + rect.Size.Width * 3 / 4 - point.X;
                }
            }
            if (point.Y < rect.Origin.Y + rect.Size.Height / 4) //Bottom Part
            {
                if (down)
                {
                    posY = rect.Origin.Y + rect.Size.Height / 4 - point.Y;
                }
            }
            else if (point.Y > rect.Origin.Y + rect.Size.Height * 3 / 4) //Top Part
            {
                if (up)
                {
                    posY = rect.Origin.Y + rect.Size.Height * 3 / 4 - point.Y;
                }
            }

            // The new position is rounded to one decimal. When the hero is inside the dead zone,
            // or the needed directions are switched off, the map position comes back unchanged.
            if (posX != 0 || posY != 0)
            {
                return new CCPoint((float)Math.Round(MyLevelMap.Position.X + posX, 1), (float)Math.Round(MyLevelMap.Position.Y + posY, 1));
            }

            return MyLevelMap.Position;
        }
    }
}
