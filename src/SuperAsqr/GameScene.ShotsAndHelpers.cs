/*
 * Runs the game scene's per-frame and one-off helpers: detector enemies, laser and bomb shots, the
 * online session check, firework displays, tutorial finger animation, and menu and label tweens.
 * Shots add sprites to MyLaserBeams or MyBombs and launch endless move actions; online, the local
 * player's shots are also sent to the other players. Fireworks form a chain of action callbacks:
 * CreateFireWork ends in ExplodeFireWork, whose sparks end in EndFireWork, and one spark per burst
 * starts a new firework, so the show repeats. MyFireWorks holds every live rocket and spark so
 * UpdateFireWorkShadows can trail them. Cleanup empties the scene's shared collections before the
 * base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cocos2D;
using CocosDenshion;
using ExitGames.Client.Photon;
using Plugin.InAppBilling;
using Xamarin.Essentials;

namespace SuperAsqr
{
    public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
    {
        #region "Methods"

        /// <summary>
        /// Called per update; starts a detector enemy's next movement when any player stands inside
        /// that enemy's detection area. An enemy is skipped while it still has running actions, so
        /// it finishes each movement before the next one starts.
        /// </summary>
        private void UpdateDetectorEnemies()
        {
            int[] playerNos = GameState.Players.Keys.ToArray();
            for (int i = 0; i < MyDetectorEnemies.Count; i++)
            {
                KTileSprite detectorEnemy = MyDetectorEnemies[i];
                if (detectorEnemy.NumberOfRunningActions() == 0)
                {
                    for (int j = 0; j < GameState.Players.Count; j++)
                    {
                        HeroSprite player = GameState.Players[playerNos[j]];
                        // Converts the player's pixel position to tile coordinates, subtracting
                        // from MyLevelMap.Height so rows count down from the top. For example,
                        // with TileWidth 32 an X of 100 gives tileX 3.
                        int tileX = (int)(player.Position.X / MyLevelMap.TileWidth);
                        int tileY = (int)(MyLevelMap.Height - player.Position.Y / MyLevelMap.TileHeight);
                        if (MyDetectorEnemyAreas[detectorEnemy.TileLocation].ContainsPoint(new CCPoint(tileX, tileY)))
                        {
                            List<string> movementData = (List<string>)detectorEnemy.Properties["MovementData"];
                            int index = (int)detectorEnemy.Properties["MovementIndex"];
                            // MovementIndex wraps around the movement list: with three entries,
                            // index 2 steps to 3, which resets to 0.
                            ++index;
                            if (index >= movementData.Count)
                                index = 0;
                            string animationSequence = movementData[index];
                            detectorEnemy.RunAction(new CCSequence(CreateMovementAction(animationSequence).ToArray()));
                            detectorEnemy.Properties["MovementIndex"] = index;
                            if (GameState.PlaySound)
                            {
                                // Stops the previous enemy-move effect first, so only one plays at
                                // a time.
                                if (MyEnemyMoveSoundId > -1)
                                    CCSimpleAudioEngine.SharedEngine.StopEffect(MyEnemyMoveSoundId);
                                MyEnemyMoveSoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("EnemyMove");
                                // The first player found inside the area triggers the move; no
                                // other players are checked for this enemy.
                                break;
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fires an enemy beam from a laser gun toward a target hero at a speed of 25 tiles per
        /// second.
        /// </summary>
        private void ShootEnemyLaser(KTileSprite laserGun, HeroSprite target)
        {
            // Dividing the offset by the distance gives a unit vector, so the beam speed does not
            // depend on how far away the target is.
            CCPoint direction = (target.Position - laserGun.Position) / CCPoint.Distance(target.Position, laserGun.Position);
            KTileSprite beam = new KTileSprite(MyLevelForeLayer.Texture, MyLevelForeLayer.GetRectForTileNo(Tiles.Laser_Beam));
            beam.AnchorPoint = new CCPoint(0.5f, 0.5f);
            // Starts the beam half a tile in front of the gun's centre.
            beam.Position = laserGun.Position + (direction * MyLevelMap.TileWidth / 2f);
            beam.Rotation = laserGun.Rotation;
            // Tag -1 marks an enemy beam; player beams carry the shooter's PlayerNo instead.
            beam.Tag = -1;
            beam.PhysicsEditorName = "LaserBeam";
            MyLevelForeLayer.AddChild(beam);
            MyLaserBeams.Add(beam);
            beam.RunAction(new CCRepeatForever(new CCMoveBy(1f, ((direction * MyLevelMap.TileWidth) * 25f))));
            if (!GameState.PlaySound)
                return;
            CCSimpleAudioEngine.SharedEngine.PlayEffect("Laser");
        }
        /// <summary>
        /// Launches a half-scale bomb that uses the hero's texture and travels two tiles per second
        /// along shootingDirection. It uses up one bomb, and a broadcast is sent only for the local
        /// player's shots in online games.
        /// </summary>
        private void ShootPlayerBomb(HeroSprite heroSprite, CCPoint heroPosition, CCPoint shootingDirection)
        {
            HeroSprite bomb = new HeroSprite(heroSprite.Texture, heroSprite.TextureRect);
            bomb.Position = heroSprite.Position;
            bomb.Scale = 0.5f;
            // The bomb's Tag holds the shooter's PlayerNo, so it is known who fired it.
            bomb.Tag = heroSprite.PlayerNo;
            bomb.PhysicsEditorName = "Mine";
            // Starting LastShadowPosition at the launch point lets any trail code measure distance
            // from where the bomb was fired.
            bomb.LastShadowPosition = heroSprite.Position;
            MyPlayerNode.AddChild(bomb);
            bomb.RunAction(new CCRepeatForever(new CCMoveBy(1f, shootingDirection * MyLevelMap.TileWidth * 2f)));
            MyBombs.Add(bomb);
            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("BombShoot");
            --heroSprite.BombCount;
            UpdatePlayerBombs(heroSprite);
            // The bomb power-up ends when the last bomb is fired.
            if (heroSprite.BombCount == 0)
                heroSprite.PowerUp = PowerUps.NoPowerUp;
            // Remote players' shots are replayed locally and are not sent again, so the same shot
            // is never broadcast twice.
            if (GameState.GameType != GameTypes.OnlineMultiPlayer || !IsLocalPlayer(heroSprite))
                return;
            Hashtable customEventContent = new Hashtable();
            // Positions and directions are divided by MyDataScaleRatio before sending, so the data
            // does not depend on this device's scale.
            customEventContent.Add("X", heroSprite.PositionX / MyDataScaleRatio);
            customEventContent.Add("Y", heroSprite.PositionY / MyDataScaleRatio);
            customEventContent.Add("SX", shootingDirection.X / MyDataScaleRatio);
            customEventContent.Add("SY", shootingDirection.Y / MyDataScaleRatio);
            // The receiving side tells bomb and laser shots apart by these event codes.
            KMultiPlayer.SendData(true, customEventContent, MultiPlayerDatas.PlayerShotBomb, false);
        }
        /// <summary>
        /// Fires a player laser beam that travels 25 tiles per second along shootingDirection. It
        /// then uses up one laser charge and updates the gauge child that has tag 2.
        /// </summary>
        private void ShootPlayerLaser(HeroSprite heroSprite, CCPoint heroPosition, CCPoint shootingDirection)
        {
            KTileSprite beam = new KTileSprite(MyLevelForeLayer.Texture, MyLevelForeLayer.GetRectForTileNo(Tiles.Laser_Beam));
            beam.AnchorPoint = new CCPoint(0.5f, 0.5f);
            beam.Position = heroSprite.Position + ((shootingDirection * MyLevelMap.TileWidth) / 2f);
            // The beam takes its rotation from the hero's facing angle, while its movement follows
            // shootingDirection.
            beam.Rotation = heroSprite.DirectionAngle;
            beam.Tag = heroSprite.PlayerNo;
            beam.PhysicsEditorName = "LaserBeam";
            MyLevelForeLayer.AddChild(beam);
            MyLaserBeams.Add(beam);
            beam.RunAction(new CCRepeatForever(new CCMoveBy(1f, ((shootingDirection * MyLevelMap.TileWidth) * 25f))));
            if (GameState.PlaySound)
                CCSimpleAudioEngine.SharedEngine.PlayEffect("Laser");
            --heroSprite.LaserCount;
            if (heroSprite.LaserCount == 0)
            {
                heroSprite.PowerUp = PowerUps.NoPowerUp;
                // At zero charges the gauge child is removed, which is why the else branch only
                // runs while charges remain.
                heroSprite.RemoveChildByTag(2, true);
            }
            else
            {
                CCSprite laserGauge = (CCSprite)heroSprite.GetChildByTag(2);
                // Gauge height scales with LaserCount out of 5. For example, with 3 lasers left
                // the height is 3/5 of the full height of its frame.
                laserGauge.ContentSize = new CCSize(laserGauge.ContentSize.Width, laserGauge.TextureRect.Size.Height * heroSprite.LaserCount / Max_LaserCount);
            }
            if (GameState.GameType != GameTypes.OnlineMultiPlayer || !IsLocalPlayer(heroSprite))
                return;
            Hashtable customEventContent = new Hashtable();
            customEventContent.Add("X", heroSprite.PositionX / MyDataScaleRatio);
            customEventContent.Add("Y", heroSprite.PositionY / MyDataScaleRatio);
            customEventContent.Add("SX", shootingDirection.X / MyDataScaleRatio);
            customEventContent.Add("SY", shootingDirection.Y / MyDataScaleRatio);
            KMultiPlayer.SendData(true, customEventContent, MultiPlayerDatas.PlayerShotLaser, false);
        }
        /// <summary>
        /// Syncs player state with the online room. It returns false while the local player is out
        /// of play before the game is complete, and while only one player is left in an unfinished
        /// game; otherwise it returns true.
        /// </summary>
        private bool UpdateMultiplayerSession()
        {
            // If the local entry is not a HeroSprite (for example null), the pattern fails and the
            // check is skipped.
            if (GameState.Players[KMultiPlayer.PlayerNo] is HeroSprite player && !player.IsPlaying && MyGameState < GameStates.MultiPlayerCompleted)
                return false;
            Photon.Realtime.Player[] roomPlayers = KMultiPlayer.Players.Values.ToArray();
            int[] playerNos = GameState.Players.Keys.ToArray();
            for (int i = 0; i < playerNos.Length; i++)
            {
                HeroSprite hero = GameState.Players[playerNos[i]];
                bool isInRoom = false;
                for (int index = 0; index < roomPlayers.Length; ++index)
                {
                    if (roomPlayers[index].ActorNumber == playerNos[i])
                    {
                        isInRoom = true;
                        // An actor still in the room who has stopped playing without a finish time
                        // counts as gone, so the check below marks them as not playing.
                        if (!hero.IsPlaying && hero.FinishTime == 0f)
                        {
                            isInRoom = false;
                            break;
                        }
                    }
                }
                if (!isInRoom && hero != null && hero.IsPlaying)
                    hero.IsPlaying = false;
                // Only players who are still playing and have not finished get their remote state
                // applied.
                if (hero != null && hero.IsPlaying && hero.FinishTime == 0f)
                    UpdateMultiPlayerPlayer(hero);
            }
            if (roomPlayers.Length == 1 && !MyMultiPlayerGameCompleted)
                return false;
            return true;
        }
        public void OnUpdateTile(KTileSprite tile)
        {
            // Only the speed trap tile spins, and only while it is attached to the scene.
            if (tile.Parent == null || tile.TileNo != Tiles.SpeedTrap)
                return;
            // Every speed trap takes its angle from the shared MyTileUpdateCounter, so all traps
            // spin in step, each counter unit turning them 100 degrees.
            tile.Rotation = MyTileUpdateCounter * 100f;
        }
		/// <summary>
		/// Builds one rocket with a random colour and a random start just below the bottom of the
		/// screen. After delay seconds it plays the launch sound, rises while fading, and then
		/// bursts through ExplodeFireWork.
		/// </summary>
		void CreateFireWork(float delay)
		{
			// A value of 1 means a channel is not chosen yet. The loop only ever assigns 0, 128 or
			// 255, so it runs exactly three times and fills red, green and blue in that order.
			byte red = 1, green = 1, blue = 1;
			while (red == 1 || green == 1 || blue == 1)
			{
				byte randomColor = (byte)Cocos2D.CCRandom.Next(100);
				// Next(100) yields 0 to 99, so each of the three shades has about a one-in-three
				// chance.
				if (randomColor < 33) 
                {
					randomColor = 0;
				} 
                else if (randomColor < 66)
				{
					randomColor = 128;
				}
				else
				{
					randomColor = 255;
				}
				if (red == 1)
				{
					red= randomColor;
				} 
                else if (green == 1)
				{
					green = randomColor;	
				}
				else 
                {
					blue = randomColor;
				}
			}
		
			// Start X falls in the middle half of the screen, from Width/4 up to just below
			// 3*Width/4.
			float randomX = Cocos2D.CCRandom.Next((int)MyScreenSize.Width / 2);
			float randomY = Cocos2D.CCRandom.Next((int)MyScreenSize.Height / 4);
	
			// The sideways drift during the rise ranges from -Width/8 up to just under +Width/8.
			float directionX = Cocos2D.CCRandom.Next((int)MyScreenSize.Width / 4) - MyScreenSize.Width / 8;
			// Rise time is 1.0 to 1.9 seconds, since Next(10) gives 0 to 9.
			float durationFall = 1f+Cocos2D.CCRandom.Next(10)/10f;
	
			FireWorkSprite fireWorkSprite = new FireWorkSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("FireWork.png"));
			fireWorkSprite.Color = new CCColor3B(red, green, blue);
			fireWorkSprite.Position = new CCPoint(MyScreenSize.Width /4 + randomX, -fireWorkSprite.ContentSize.Height);

            CCDelayTime delayTime = new CCDelayTime(delay);
            CCCallFuncN playSound = new CCCallFuncN(PlayFireworkLaunchSound);
            // The rocket climbs Height/2 plus up to Height/4, so it bursts somewhere in the upper
            // half of the screen.
            CCEaseSineOut easeFall = new CCEaseSineOut(new CCMoveBy(durationFall, new CCPoint(directionX, MyScreenSize.Height / 2 + randomY)));
            CCFadeTo fadeTo = new CCFadeTo(0.5f, 64);
            CCSpawn spawn = new CCSpawn(easeFall, fadeTo);
            CCCallFuncN explodeFireWork = new CCCallFuncN(ExplodeFireWork);

            fireWorkSprite.RunAction(new CCSequence(delayTime, playSound, spawn, explodeFireWork));

			// Rockets and sparks go in at z 1, above the shadows that UpdateFireWorkShadows adds
			// at z 0.
			MyFireWorksNode.AddChild(fireWorkSprite, 1);
	
			fireWorkSprite.LastShadowPosition = fireWorkSprite.Position;
            MyFireWorks.Add(fireWorkSprite);
		}
		
		/// <summary>
		/// Replaces a rocket with a ring of sparks, then removes the rocket from both the node and
		/// MyFireWorks.
		/// </summary>
		void ExplodeFireWork(CCNode sender)
		{
			FireWorkSprite originalFireWork = (FireWorkSprite)sender;
	
			float angle = 0f;
            bool isFirstSpark = true;
			while(angle<360)
			{
				// The angle steps forward by 0 to 29 degrees before each spark, so the spark count
				// varies from burst to burst, and two sparks can share an angle.
				angle+=Cocos2D.CCRandom.Next(30);
				float durationBlow = 0.5f + Cocos2D.CCRandom.Next(5)/10f;	
				// Each spark flies 40 to 79 units outward, rotated to the current angle, over 0.5
				// to 0.9 seconds.
				CCPoint relativeDestination = CCPoint.RotateByAngle(new CCPoint(-(40 + Cocos2D.CCRandom.Next(40)),0), new CCPoint(0,0),CCMathHelper.ToRadians(360-angle));
                FireWorkSprite fireWork = new FireWorkSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("FireWork.png"));
                fireWork.Color = originalFireWork.Color;
                fireWork.Position = originalFireWork.Position;
                fireWork.Opacity = 255;
                if (isFirstSpark)
                {
                    // Only the first spark of each burst is tagged -99; EndFireWork uses that tag
                    // to launch the next rocket, so exactly one follow-up rocket comes from each
                    // burst.
                    fireWork.Tag = -99;
                    isFirstSpark = false;
                } 
                else
                {
                    fireWork.Tag = 0;
                }
				CCEaseSineOut easeBlow = new CCEaseSineOut(new CCMoveBy(durationBlow,relativeDestination));
				CCFadeTo fadeTo = new CCFadeTo(0.5f,64);
				CCSpawn blowSpawn = new CCSpawn(easeBlow,fadeTo);
				CCCallFuncN endFireWork = new CCCallFuncN(EndFireWork);
				fireWork.RunAction(new CCSequence(blowSpawn,endFireWork));
				MyFireWorksNode.AddChild(fireWork, 1);
				
				// Sparks start their trail at the burst point, so the first shadow appears once
				// they have moved 16 units from it.
				fireWork.LastShadowPosition = originalFireWork.Position;
				MyFireWorks.Add(fireWork);
			}
	
			if(GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.PlayEffect("FireworkExplosion");
			}
			originalFireWork.RemoveFromParentAndCleanup(true);
			MyFireWorks.Remove(originalFireWork);
		}

        /// <summary>
        /// Leaves a trail behind each moving rocket or spark. Whenever one has moved more than 16
        /// units since its last shadow, a copy at half its opacity is dropped there; the copy fades
        /// and shrinks over half a second and is then handed to RemoveShadow.
        /// </summary>
        private void UpdateFireWorkShadows()
        {
            for (int i = 0; i < MyFireWorks.Count; i++)
            {
                FireWorkSprite fireWork = MyFireWorks[i];

                if (CCPoint.Distance(fireWork.Position, fireWork.LastShadowPosition) > 16f)
                {
                    FireWorkSprite shadowFireWork = new FireWorkSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("FireWork.png"));
                    shadowFireWork.Color = fireWork.Color;
                    shadowFireWork.Position = fireWork.Position;
                    shadowFireWork.Opacity = (byte)(fireWork.Opacity / 2);
                    // Shadows are added at z 0, below the live sprites, and are not added to
                    // MyFireWorks, so they never leave shadows of their own.
                    this.MyFireWorksNode.AddChild(shadowFireWork, 0);
                    CCFadeTo fadeOut = new CCFadeTo(0.5f, 0);
                    CCScaleTo shrink = new CCScaleTo(0.5f, 0.1f);
                    CCSpawn spawn = new CCSpawn(fadeOut, shrink);
                    CCCallFuncN removeShadow = new CCCallFuncN(this.RemoveShadow);
                    shadowFireWork.RunAction(new CCSequence(spawn, removeShadow));

                    fireWork.LastShadowPosition = fireWork.Position;
                }
            }
        }

        private void PlayFireworkLaunchSound(CCNode sender)
        {
            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.PlayEffect("FireworkLaunch");
            }
        }
		/// <summary>
		/// Called when a spark's animation finishes; it removes the spark and, for the burst's -99
		/// spark, schedules the next rocket.
		/// </summary>
		void EndFireWork(CCNode sender)
		{
			FireWorkSprite fireWork = (FireWorkSprite)sender;
            if (fireWork.Tag == -99)
            {
                // The next rocket waits 0 to 4.9 seconds, since Next(50) gives 0 to 49.
                this.CreateFireWork(Cocos2D.CCRandom.Next(50) / 10f);
            }

			fireWork.RemoveFromParentAndCleanup(true);
			MyFireWorks.Remove(fireWork);
		}
        /// <summary>
        /// Maps up and down, and left and right, to each other; any other value, including
        /// SpeedDirection_None, maps to SpeedDirection_None.
        /// </summary>
        private SpeedDirections GetOppositeDirection(SpeedDirections direction)
        {
            SpeedDirections oppositeDirection = SpeedDirections.SpeedDirection_None;
            switch (direction)
            {
                case SpeedDirections.SpeedDirection_Up:
                    {
                        oppositeDirection = SpeedDirections.SpeedDirection_Down;
                        break;
                    }
                case SpeedDirections.SpeedDirection_Down:
                    {
                        oppositeDirection = SpeedDirections.SpeedDirection_Up;
                        break;
                    }
                case SpeedDirections.SpeedDirection_Left:
                    {
                        oppositeDirection = SpeedDirections.SpeedDirection_Right;
                        break;
                    }
                case SpeedDirections.SpeedDirection_Right:
                    {
                        oppositeDirection = SpeedDirections.SpeedDirection_Left;
                        break;
                    }
            }

            return oppositeDirection;
        }
        void StartElectricSound(CCNode sender)
        {
            KTileSprite tile = (KTileSprite)sender;

            if (GameState.PlaySound)
            {
                // The looping effect's id is stored on the tile itself, so StopElectricSound can
                // later stop that tile's loop.
                tile.SoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("ElectricLoop", true);
            }
        }

        void StopElectricSound(CCNode sender)
        {
            KTileSprite tile = (KTileSprite)sender;
            if (GameState.PlaySound)
            {
                CCSimpleAudioEngine.SharedEngine.StopEffect(tile.SoundId);
            }
        }
        /// <summary>
        /// Slides a menu sideways by half the screen width after delay seconds, taking 0.25
        /// seconds. directionLeft true gives +Width/2 and false gives -Width/2. Entering uses
        /// ease-out (slowing at the end) and leaving uses ease-in (speeding up).
        /// </summary>
        private void AnimateMenu(CCMenu menu, float delay, bool enter, bool directionLeft)
        {
            float moveX = directionLeft ? MyScreenSize.Width / 2 : -MyScreenSize.Width / 2;
            CCActionEase easeMove;
            if (enter)
            {
                easeMove = new CCEaseSineOut(new CCMoveBy(0.25f, new CCPoint(moveX, 0)));
            }
            else
            {
                easeMove = new CCEaseSineIn(new CCMoveBy(0.25f, new CCPoint(moveX, 0)));
            }
            CCDelayTime delayMove = new CCDelayTime(delay);
            menu.RunAction(new CCSequence(delayMove, easeMove));
        }
        private CCLabelBMFont CreateLabel(string text)
        {
            return new CCLabelBMFont(text, "Font.fnt")
            {
                AnchorPoint = new CCPoint(0.5f, 0.5f),
                Scale = 0.5f,
                Position = new CCPoint(MyScreenSize.Width / 2f, MyScreenSize.Height / 2f)
            };
        }
        /// <summary>
        /// Replays a label's pop-in from scratch: it resets the label to the screen centre, hidden
        /// at scale 0.1, waits delay seconds, shows it, then springs it to scaleTo while moving it
        /// by moveBy over 2 seconds.
        /// </summary>
        private void AnimateLabel(CCLabelBMFont label, CCPoint moveBy, float delay, float scaleTo)
        {
            // Stopping the earlier actions first keeps repeated calls from stacking moves on top
            // of each other.
            label.StopAllActions();
            label.Position = new CCPoint(MyScreenSize.Width / 2f, MyScreenSize.Height / 2f);
            label.Visible = false;
            label.Scale = 0.1f;
            CCDelayTime delayTime = new CCDelayTime(delay);
            CCShow show = new CCShow();
            CCEaseElasticOut scale = new CCEaseElasticOut(new CCScaleTo(2f, scaleTo));
            CCEaseElasticOut move = new CCEaseElasticOut(new CCMoveBy(2f, moveBy));
            CCSpawn spawn = new CCSpawn(scale , move);
            CCSequence seq = new CCSequence(delayTime, show, spawn);
            label.RunAction(seq);
        }
        /// <summary>
        /// Parses text such as "{3,4}" into the point (3, 4). Convert.ToInt32 throws on non-integer
        /// parts such as "1.5", and text with no comma leaves too few parts for the second index.
        /// </summary>
        private CCPoint PointFromString(string point)
        {
            string[] coordinates = point.Replace("{", "").Replace("}", "").Split(",".ToArray());
            return new CCPoint(Convert.ToInt32(coordinates[0]), Convert.ToInt32(coordinates[1]));
        }
        /// <summary>
        /// Shows the tutorial hand: it rises from below the screen to Height/8 while shrinking from
        /// scale 2 to 1, then sways without end.
        /// </summary>
        private void StartFingerTutorialAnimation()
        {
            MyFingerSprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Hand.png"));
            MyFingerSprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
            MyFingerSprite.Scale = 2f;
            MyFingerSprite.Position = new CCPoint(MyScreenSize.Width / 2f, -MyScreenSize.Height / 4f);

            // The hand goes in at z order 71, so it draws above children with lower z values.
            AddChild(MyFingerSprite, 71);

            CCEaseSineOut easeMove = new CCEaseSineOut(new CCMoveBy(1f, new CCPoint(0, MyScreenSize.Height * 3 / 8)));
            CCScaleTo scale = new CCScaleTo(easeMove.Duration, 1f);
            CCSpawn spawn = new CCSpawn(easeMove, scale);

            CCEaseSineOut easeMoveLeft1 = new CCEaseSineOut(new CCMoveBy(0.8f, new CCPoint(-MyScreenSize.Width / 4, 0)));
            CCEaseSineIn easeMoveRight1 = new CCEaseSineIn(new CCMoveBy(0.8f, new CCPoint(MyScreenSize.Width / 4, 0)));
            CCEaseSineOut easeMoveRight2 = new CCEaseSineOut(new CCMoveBy(0.8f, new CCPoint(MyScreenSize.Width / 4, 0)));
            CCEaseSineIn easeMoveLeft2 = new CCEaseSineIn(new CCMoveBy(0.8f, new CCPoint(-MyScreenSize.Width / 4, 0)));
            // Horizontal sway: a full cycle of left, back, right and back, moving Width/4 each way
            // over 3.2 seconds.
            CCRepeatForever animationX = new CCRepeatForever(new CCSequence(easeMoveLeft1, easeMoveRight1, easeMoveRight2, easeMoveLeft2));

            CCEaseSineOut easeMoveDown1 = new CCEaseSineOut(new CCMoveBy(0.4f, new CCPoint(0, -MyScreenSize.Width / 8)));
            CCEaseSineIn easeMoveUp1 = new CCEaseSineIn(new CCMoveBy(0.4f, new CCPoint(0, MyScreenSize.Width / 8)));
            CCEaseSineOut easeMoveUp2 = new CCEaseSineOut(new CCMoveBy(0.4f, new CCPoint(0, MyScreenSize.Width / 8)));
            CCEaseSineIn easeMoveDown2 = new CCEaseSineIn(new CCMoveBy(0.4f, new CCPoint(0, -MyScreenSize.Width / 8)));
            // Vertical bob of Width/8 each way over a 1.6-second cycle, half the horizontal
            // period, so the two motions combine into a looping path.
            CCRepeatForever animationY = new CCRepeatForever(new CCSequence(easeMoveDown1, easeMoveUp1, easeMoveUp2, easeMoveDown2));

            MyFingerSprite.RunAction(new CCSequence(spawn));
            // The two sway loops run as separate parallel actions and wait out the rise first, so
            // they start together once the hand arrives.
            MyFingerSprite.RunAction(new CCSequence(new CCDelayTime(easeMove.Duration), animationX));
            MyFingerSprite.RunAction(new CCSequence(new CCDelayTime(easeMove.Duration), animationY));

            if (MyTouched)
            {
                // If the player has already touched, the hand is made invisible, but its actions
                // keep running.
                MyFingerSprite.Opacity = 0;
            }
        }
        /// <summary>
        /// Moves the hand to a random point in a square Width/4 wide, centred on (Width/2,
        /// Height/8). It takes 0.5 to 0.75 seconds to get there and pauses up to 0.5 seconds.
        /// </summary>
        private void RunNextFingerLocationAnimation()
        {
            float x = MyScreenSize.Width / 2 - MyScreenSize.Width / 8 + CCRandom.Next((int)MyScreenSize.Width / 4);
            float y = MyScreenSize.Height / 8 - MyScreenSize.Width / 8 + CCRandom.Next((int)MyScreenSize.Width / 4);

            CCEaseSineOut easeMove = new CCEaseSineOut(new CCMoveTo(0.5f + (float)CCRandom.NextDouble() * 0.25f, new CCPoint(x, y)));
            CCDelayTime delay = new CCDelayTime((float)CCRandom.NextDouble() * 0.5f);
            // The callback starts this method again, so the wandering continues until the hand's
            // actions are stopped.
            CCCallFunc nextAnimation = new CCCallFunc(RunNextFingerLocationAnimation);

            MyFingerSprite.RunAction(new CCSequence(easeMove, delay, nextAnimation));
        }
        /// <summary>
        /// Empties the scene's shared collections before base cleanup. The first nine are checked
        /// for null; from MyHiddenEnemies on they are used directly, so those must already exist.
        /// </summary>
        public override void Cleanup()
        {
            if(MyEnemies != null)
                MyEnemies.Clear();
            if (MyCollectedStars != null)
                MyCollectedStars.Clear();
            if (MyCollisions != null)
                MyCollisions.Clear();
            if(MySpeedUps != null)
                MySpeedUps.Clear();
            if (MyRedDoorBlocks != null)
                MyRedDoorBlocks.Clear();
            if (MyLaserGuns != null)
                MyLaserGuns.Clear();
            if (MyLaserBeams != null)
                MyLaserBeams.Clear();
            if (MyBombs != null)
                MyBombs.Clear();
            if (MyDetectorEnemies != null)
                MyDetectorEnemies.Clear();
            for (int i = 0; i < MyHiddenEnemies.Count; i++)
            {
                // Each hidden enemy's ActiveHeros list is cleared before the hidden-enemy list
                // itself is emptied.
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
            base.Cleanup();
        }

        #endregion
    }
}
