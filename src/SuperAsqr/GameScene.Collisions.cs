/*
 * Runs the per-frame collision pass for one hero. It checks enemies, the goal tile, checkpoints
 * and the foreground tiles in the 3x3 tile block around the hero, then pushes the hero out of any
 * walls it overlaps. For the local hero it also checks red door blocks, laser beams, bombs, hidden
 * enemies and detector enemies. Tile hits hand off to the helpers further down: EnableDoorSwitch,
 * EnableMine, CreatePowerUp and its creators, and UpdateEnergyOrbLevel. The pass fills the shared
 * MyCollisions list and reads it back in the same call, and it both adds to and prunes the hero's
 * EnabledMines. Most fatal hits call EndGame and return at once, which skips every later check.
 */
using ExitGames.Client.Photon;
using CocosDenshion;
using Cocos2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Globalization;
using System.Linq;

namespace SuperAsqr
{
	public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
	{
		//----------------------------------------------------------------------------------

		void CheckHeroCollision(HeroSprite heroSprite, float time=0f)
		{
			#region Check enemy collision

			// Only enemies at full opacity kill, so an enemy that is still fading in or out can be
			// passed through. The time argument is the frame delta and is used only for the
			// slow-down multiplier near the end.
			foreach (KTileSprite enemy in MyEnemies)
			{
				if (enemy.Opacity == 255 && heroSprite.CheckCollision(enemy))
				{
					EndGame(heroSprite);
					return;
				}
			}
			#endregion

			#region Check goal collision

			// Converts the hero's pixel centre to a tile column. For example, X = 100 with
			// 32-pixel tiles gives column 3.
			int x = (int) (heroSprite.Position.X / MyLevelMap .TileWidth);

			// Tile rows count from the top while Y grows upward, so the row is flipped. For
			// example, Height 20, Y = 100 and TileHeight 32 give 20 - 3.125 = 16.875, which
			// truncates to row 16.
			int y = (int) (MyLevelMap.Height - heroSprite.Position.Y / MyLevelMap.TileHeight);

			// Only the local hero can finish the level by standing on a green background cell.
			// Remote heroes never trigger completion here.
			if (
				(IsLocalPlayer(heroSprite)) && 
				(MyLevelBackLayer.GetTileAt(new CCPoint(x, y)) == Tiles.Background_Green))
			{
				CompleteGame();

				// When the level completes online, a counter above 15 is lowered to exactly 16.
				if (GameState.GameType == GameTypes.OnlineMultiPlayer && MyMultiPlayerGameCounter > 15)
				{
					MyMultiPlayerGameCounter = 16;
				}

				return;
			}

			#endregion

			#region Check other tile collision

			bool cancelHeroSlowDown = false;

			// The scan covers the hero's cell and its eight neighbours, clipped to the map. A hero
			// in column 0 scans columns 0 and 1 only.
			int iStart = x - 1;

			int iEnd = x + 1;

			if (iStart < 0)
			{
				iStart = 0;
			}
			if (iEnd > MyLevelMap.Width - 1)
			{
				iEnd = MyLevelMap.Width - 1;
			}

			int jStart = y - 1;

			int jEnd = y + 1;

			if (jStart < 0)
			{
				jStart = 0;
			}
			if (jEnd > MyLevelMap.Height - 1)
			{
				jEnd = MyLevelMap.Height - 1;
			}

			// MyCollisions is scene-wide. It is rebuilt on every call and holds cells as "{i,j}"
			// strings, which PointFromString turns back into points in the push-out step.
			MyCollisions.Clear();

			for (int i = iStart; i <= iEnd; i++)
			{
				for (int j = jStart; j <= jEnd; j++)
				{
					CCPoint playerGridPoint = new CCPoint(i, j);

					#region Check CheckPoints

					if (MyCheckPoints.Count > 0)
					{
						// Only the checkpoint at the hero's CheckPointIndex is tested, so
						// checkpoints must be reached in list order. Checkpoint rectangles are in
						// tile units, matching playerGridPoint.
						CCRect checkpoint = MyCheckPoints[heroSprite.CheckPointIndex];

						if (checkpoint.ContainsPoint(playerGridPoint))
						{
							// The respawn point is the checkpoint's centre cell converted to
							// pixels, with rows flipped. For example, origin (4,6), size (2,2) and
							// 32-pixel tiles give centre (5,7) and a pixel X of 5*32 + 16 = 176.
							float centerXIndex = checkpoint.Origin.X + checkpoint.Size.Width / 2;
							float centerYIndex = checkpoint.Origin.Y + checkpoint.Size.Height / 2;

							heroSprite.StartPosition = new CCPoint(
								centerXIndex * MyLevelMap.TileWidth + MyLevelMap.TileWidth / 2,
								MyLevelMap.Height * MyLevelMap.TileHeight - centerYIndex * MyLevelMap.TileHeight - MyLevelMap.TileHeight / 2);

							// The index wraps to 0 after the last checkpoint. Because the index
							// changes inside the 3x3 loop, a later cell in the same call is tested
							// against the next checkpoint.
							heroSprite.CheckPointIndex++;

							if (heroSprite.CheckPointIndex >= MyCheckPoints.Count)
							{
								heroSprite.CheckPointIndex = 0;
							}
						}
					}
					#endregion

					#region Check Foreground layer tiles

					KTileSprite foreLayerSprite = MyLevelForeLayer.GetTileSpriteAt(playerGridPoint);

					if (foreLayerSprite != null)
					{
						bool endGame = false;
						bool addedToParent = false;

						// A tile sprite that has no parent is added to the layer for the duration
						// of this test, with z-order column + row * width, and is removed again at
						// the end of the cell.
						if (foreLayerSprite.Parent == null)
						{
							addedToParent = true;

							MyLevelForeLayer.AddChild(foreLayerSprite, i + (j * MyLevelForeLayer.Width));
						}

						switch (foreLayerSprite.TileNo)
						{
							case Tiles.Border_Gray:
							case Tiles.Border_Red:
							case Tiles.Border_Green:
							case Tiles.Border_Gray_Half:
							case Tiles.Border_Red_Half:
							case Tiles.Border_Green_Half:
							case Tiles.Border_Gray_Electric:
							case Tiles.Border_Red_Electric:
							case Tiles.Door_Block_Black:
								{
									float oldHeroRotation = heroSprite.Rotation;

									// Triangle tile numbers are at or above Border_Gray_Half. The
									// hero is turned 45 degrees so its box matches the slope for
									// this one test, and its old rotation is restored afterwards.
									if (foreLayerSprite.TileNo >= Tiles.Border_Gray_Half)
									{
										heroSprite.Rotation = 45;
									}

									if (heroSprite.CheckCollision(foreLayerSprite))
									{
										// Lava kills the local hero only when its PowerUp is at or
										// below ShieldPowerUp. Every other rock hit, including
										// hits by remote heroes, only records the cell so the hero
										// is pushed out below.
										if (IsLocalPlayer(heroSprite) && heroSprite.PowerUp <= PowerUps.ShieldPowerUp)
										{
											if (foreLayerSprite.TileNo == Tiles.Border_Red ||
												foreLayerSprite.TileNo == Tiles.Border_Red_Half ||
												foreLayerSprite.TileNo == Tiles.Border_Red_Electric)
											{
												//kill hero
												EndGame(heroSprite);

												// In single-player or Race the check stops at
												// once. In other multiplayer modes the lava cell is
												// still recorded, so the hero is also pushed back.
												if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType != MultiPlayerTypes.Race)
												{
													MyCollisions.Add("{" + i + "," + j + "}");
												}
												else
												{
													endGame = true;
												}
											}
											else
											{
												MyCollisions.Add("{" + i + "," + j + "}");
											}
										}
										else
										{
											MyCollisions.Add("{" + i + "," + j + "}");
										}
									}

									// The temporary child is taken off before the rotation is
									// restored.
									if (addedToParent)
									{
										foreLayerSprite.RemoveFromParent();
									}

									if (foreLayerSprite.TileNo >= Tiles.Border_Gray_Half)
									{
										heroSprite.Rotation = oldHeroRotation;
									}
									break;
								}
							case Tiles.Mine_Off:
								// Touching an off mine arms it through EnableMine. Online, the
								// cell coordinates are sent so other players can arm the same
								// mine.
								if (IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite))
								{
									EnableMine(heroSprite, foreLayerSprite);

									//let mp know mine switch is on
									if (GameState.GameType == GameTypes.OnlineMultiPlayer)
									{
										Hashtable anEvent = new Hashtable();

										anEvent.Add("X", i);
										anEvent.Add("Y", j);

										KMultiPlayer.SendData(true, anEvent, MultiPlayerDatas.PlayerMineOn);
									}
								}
								break;
							case Tiles.Mine_On:
								// The hero who armed a mine is in its EnabledMines and is not
								// killed by it until the pruning step below drops it after the
								// hero moves away.
								if (IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite) && !heroSprite.EnabledMines.Contains(foreLayerSprite))
								{
									//kill hero
									EndGame(heroSprite);

									endGame = true;
								}
								break;
							case Tiles.Speed_Up:
								if (IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite))
								{
									//Logic 1
									SpeedDirections direction = SpeedDirections.SpeedDirection_Up;

									// The boost direction comes from the tile's rotation. An
									// unrotated tile means Up, and a vertically flipped one counts
									// as Down.
									if (foreLayerSprite.Rotation == 90)
									{
										direction = SpeedDirections.SpeedDirection_Right;
									}
									else if (foreLayerSprite.Rotation == 180 || foreLayerSprite.FlipY)
									{
										direction = SpeedDirections.SpeedDirection_Down;
									}
									else if (foreLayerSprite.Rotation == 270)
									{
										direction = SpeedDirections.SpeedDirection_Left;
									}

									bool speedUp = false;

									bool spinAroundHelper = false;

									// A boost starts when the hero has no speed. Hitting a helper
									// that points opposite to the current boost also counts, which
									// takes the hero round that helper.
									if (heroSprite.SpeedState == SpeedStates.NoSpeed)
									{
										speedUp = true;
									}
									else if (heroSprite.SpeedDirection == GetOppositeDirection(direction))
									{
										//Asqr spinning around the helper

										speedUp = true;

										spinAroundHelper = true;
									}

									if (speedUp)
									{
										if (spinAroundHelper == false)
										{
											// A fresh boost snaps the hero onto the helper's
											// centre. Reversing round a helper keeps the hero's
											// position.
											heroSprite.Position = foreLayerSprite.Position;
										}

										if (heroSprite.SpeedState == SpeedStates.NoSpeed)
										{
											heroSprite.SpeedState = SpeedStates.Up;

											heroSprite.SpeedDirection = direction;

											// On mobile the current touch state is read. Online
											// play reads the primary player's pad, and local games
											// read the pad matching the hero's PlayerNo.
											GamePadState gamePadState;

											if (General.IsMobile)
											{
												gamePadState = MyTouchState;
											}
											else
											{
												if (GameState.GameType == GameTypes.OnlineMultiPlayer)
												{
													gamePadState = GamePad.GetState(MenuManager.PrimaryPlayerIndex);
												}
												else
												{
													gamePadState = GamePad.GetState(heroSprite.PlayerNo);
												}
											}

											// The initial speed comes from the stick axis across
											// the boost direction. For example, an Up helper with
											// stick X at -0.6 gives CurrentSpeed 0.6.
											switch (direction)
											{
												case SpeedDirections.SpeedDirection_Up:
												case SpeedDirections.SpeedDirection_Down:
													heroSprite.CurrentSpeed = Math.Abs(gamePadState.ThumbSticks.Left.X);
													break;
												case SpeedDirections.SpeedDirection_Left:
												case SpeedDirections.SpeedDirection_Right:
													heroSprite.CurrentSpeed = Math.Abs(gamePadState.ThumbSticks.Left.Y);
													break;
												default:
													break;
											}

											if (GameState.PlaySound)
											{
												CCSimpleAudioEngine.SharedEngine.PlayEffect("HeroEnter");
											}
										}
										else if (heroSprite.SpeedState != SpeedStates.Down)
										{
											// A helper reached while already boosting in the
											// opposite direction moves the hero into the Down
											// speed state, unless it is already there.
											heroSprite.SpeedState = SpeedStates.Down;

											if (GameState.PlaySound)
											{
												CCSimpleAudioEngine.SharedEngine.PlayEffect("HeroLeave");
											}
										}
									}
									else if (heroSprite.SpeedDirection != direction) //Asqr hit another helper in different direction
									{
										// A helper pointing sideways to the current boost snaps
										// the hero onto it and turns the boost without changing
										// the speed state. A helper pointing the same way does
										// nothing.
										heroSprite.Position = foreLayerSprite.Position;

										heroSprite.SpeedDirection = direction;

										if (GameState.PlaySound)
										{
											CCSimpleAudioEngine.SharedEngine.PlayEffect("HeroEnter");
										}
									}
								}
								break;
							case Tiles.DoorSwitch_Off:
								if (IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite))
								{
									// EnableDoorSwitch ignores a switch whose tile is no longer
									// DoorSwitch_Off, so a duplicate trigger from the network has
									// no effect.
									EnableDoorSwitch(foreLayerSprite);

									//let mp know door switch is on
									if (GameState.GameType == GameTypes.OnlineMultiPlayer)
									{
										Hashtable anEvent = new Hashtable();

										anEvent.Add("X", i);
										anEvent.Add("Y", j);

										KMultiPlayer.SendData(true, anEvent, MultiPlayerDatas.PlayerDoorSwitchOn);
									}
								}
								break;
							case Tiles.PowerUp:
								if (foreLayerSprite.Visible && IsLocalPlayer(heroSprite) && heroSprite.PowerUp == PowerUps.NoPowerUp)
								{
									// Picks a random power-up value and applies it. Only heroes
									// holding NoPowerUp can pick one up, and the icon must be
									// visible.
									PowerUps powerUp = (PowerUps)(CCRandom.Next(3) + 1);

									CreatePowerUp(heroSprite, powerUp);

									// The icon stays visible in single-player and Race, so
									// other players can still collect it.
									if (GameState.GameType != GameTypes.SinglePlayer && GameState.MultiPlayerType != MultiPlayerTypes.Race)
									{
										foreLayerSprite.Visible = false;
									}

									//let mp know power up icon is on
									if (GameState.GameType == GameTypes.OnlineMultiPlayer)
									{
										Hashtable anEvent = new Hashtable();

										// Only the chosen power-up is sent. No cell is included.
										anEvent.Add("P", powerUp);

										KMultiPlayer.SendData(true, anEvent, MultiPlayerDatas.PlayerPowerUp);
									}
								}
								break;
							case Tiles.SpeedTrap:
								// A speed trap anywhere in the 3x3 block counts, with no sprite
								// collision test, and only for the local hero.
								if (IsLocalPlayer(heroSprite))
								{
									cancelHeroSlowDown = true;
								}
								break;
							case Tiles.Energy_Orb:
								if (IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite))
								{
									// The energy counter drives the clock-tick check below. The
									// collected count feeds the mobile orb label and the star
									// calculation.
									MyCurrentEnergy++;

									MyCollectedEnergyOrbs++;

									// A copy of the orb rises two tiles while it shrinks and fades
									// over 0.5 s, and RemoveShadow is called when the sequence
									// finishes.
									CCSprite showerOrbSprite = new CCSprite(foreLayerSprite.Texture, foreLayerSprite.TextureRect);

									showerOrbSprite.Position = foreLayerSprite.Position;

									MyLevelForeLayer.AddChild(showerOrbSprite);

									CCScaleTo scale = new CCScaleTo(0.5f, 0);

									CCFadeTo fade = new CCFadeTo(0.5f, 0);

									CCMoveBy move = new CCMoveBy(0.5f, new CCPoint(0, MyLevelMap.TileHeight * 2));

									CCCallFuncN remove = new CCCallFuncN(RemoveShadow);

									showerOrbSprite.RunAction(new CCSequence(new CCSpawn(scale, fade, move), remove));

									//$$ play energy collect sound

									if (GameState.PlaySound)
									{
										// The previous collect sound is stopped before the new one
										// plays, so rapid pickups do not stack.
										CCSimpleAudioEngine.SharedEngine.StopEffect(MyEnergyCollectSoundId);

										MyEnergyCollectSoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("EnergyCollect");
									}

									if (General.IsMobile)
									{
										UpdateEnergyOrbLevel();
									}

									// Once energy passes 5, a running clock-tick sound is stopped
									// and its id is reset to 0 to mark it as not playing.
									if (MyCurrentEnergy > 5 && GameState.PlaySound && MyClockTickSoundId > 0)
									{
										CCSimpleAudioEngine.SharedEngine.StopEffect(MyClockTickSoundId);

										MyClockTickSoundId = 0;
									}

									// Clearing the cell stops the orb from being collected again.
									MyLevelForeLayer.SetTileAt(playerGridPoint, Tiles.NoTile);
								}
								break;
							case Tiles.Door_Electric_Start:
							case Tiles.Door_Electric_End:
								// Electric doors kill only while they are at full opacity.
								if (foreLayerSprite.Opacity >= 255 && IsLocalPlayer(heroSprite) && heroSprite.CheckCollision(foreLayerSprite))
								{
									EndGame(heroSprite);

									endGame = true;
								}
								break;
							default:
								break;
						}

						// Undoes the temporary parenting from the top of this cell's check.
						if (addedToParent)
						{
							foreLayerSprite.RemoveFromParent();
						}

						// Returns only after the temporary sprite has been removed, which is why
						// the switch sets a flag instead of returning directly.
						if (endGame)
						{
							return;
						}
					}

					#endregion
				}
			}

			// Standing on a trap lowers the multiplier by 2 per second down to 0.5. For example,
			// with 0.1 s frames it falls 0.2 per frame and goes from 1 to 0.5 in about 0.25 s.
			if (cancelHeroSlowDown)
			{
				heroSprite.SlowDownMultiplier -= time * 2;

				if (heroSprite.SlowDownMultiplier < 0.5)
				{
					heroSprite.SlowDownMultiplier = 0.5f;
				}
			}
			else if (heroSprite.PowerUp != PowerUps.PostRaceHitPowerUp && heroSprite.SlowDownMultiplier < 1)
			{
				heroSprite.SlowDownMultiplier += time * 2;

				if (heroSprite.SlowDownMultiplier > 1)
				{
					heroSprite.SlowDownMultiplier = 1;
				}
			}

			// Drops armed mines that are more than two tile widths (64 px with 32-pixel tiles)
			// from the hero, which makes them lethal to it again. The i-- keeps the index on the
			// element that slid into the removed slot.
			for (int i = 0; i < heroSprite.EnabledMines.Count; i++)
			{
				if (CCPoint.Distance(heroSprite.Position, heroSprite.EnabledMines[i].Position) > MyLevelMap.TileWidth * 2)
				{
					heroSprite.EnabledMines.RemoveAt(i);
					i--;
				}
			}

			#endregion

			#region Move away hero

			// The push-out position starts from the current position and is written back once, so
			// later cells override earlier ones on the same axis.
			if (MyCollisions.Count() > 0)
			{
				float heroNewPositionX = heroSprite.Position.X;
				float heroNewPositionY = heroSprite.Position.Y;

				foreach (string collision in MyCollisions)
				{
					CCPoint collisionPoint = PointFromString(collision);

					// The tile number is read again from the layer for each stored cell, and the
					// push is chosen by that number.
					uint tileNo = MyLevelForeLayer.GetTileAt(collisionPoint);

					switch (tileNo)
					{
						case Tiles.Border_Gray:
						case Tiles.Border_Red:
						case Tiles.Border_Green:
						case Tiles.Door_Block_Red:
						case Tiles.Border_Gray_Electric:
						case Tiles.Border_Red_Electric:
						case Tiles.Door_Block_Black:
							// Square blocks push horizontally only when they share the hero's row,
							// and vertically only when they share its column, so diagonal cells
							// never push. For example, a wall at column 2 left of the hero, with
							// 32-pixel tiles and a 32-pixel-wide hero, gives X = 32*3 + 16 = 112.
							if (collisionPoint.X < x && collisionPoint.Y == y)
							{
								heroNewPositionX = MyLevelMap.TileWidth * (collisionPoint.X + 1) + heroSprite.ContentSize.Width / 2;
							}
							else if (collisionPoint.X > x && collisionPoint.Y == y)
							{
								heroNewPositionX = MyLevelMap.TileWidth * (collisionPoint.X) - heroSprite.ContentSize.Width / 2;
							}

							if (collisionPoint.Y < y && collisionPoint.X == x)
							{
								// A block in the row above puts the hero's centre half its width
								// below that row's bottom edge. A block in the row below puts it
								// half its width above that row's top edge.
								heroNewPositionY = MyLevelMap.Height * MyLevelMap.TileHeight - MyLevelMap.TileHeight * (collisionPoint.Y + 1) - heroSprite.ContentSize.Width / 2;
							}
							else if (collisionPoint.Y > y && collisionPoint.X == x)
							{
								heroNewPositionY = MyLevelMap.Height * MyLevelMap.TileHeight - MyLevelMap.TileHeight * (collisionPoint.Y) + heroSprite.ContentSize.Width / 2;
							}
							break;
						case Tiles.Border_Gray_Half:
						case Tiles.Border_Red_Half:
						case Tiles.Border_Green_Half:
							KTileSprite triangleSprite = MyLevelForeLayer.GetTileSpriteAt(collisionPoint);

							// Only triangles flipped on both axes or on neither get a push. Other
							// orientations are recorded but do not move the hero.
							if (triangleSprite.FlipX && triangleSprite.FlipY)
							{
								if (heroSprite.PositionX < triangleSprite.PositionX - MyLevelMap.TileWidth / 2 ||
									heroSprite.PositionY < triangleSprite.PositionY - MyLevelMap.TileHeight / 2)
								{
									// The slope runs from the cell's top-left pixel corner to its
									// bottom-right corner.
									CCPoint slopeStart = new CCPoint(MyLevelMap.TileWidth * (collisionPoint.X), MyLevelMap.TileHeight * (MyLevelForeLayer.Height - collisionPoint.Y));

									CCPoint slopeEnd = new CCPoint(MyLevelMap.TileWidth * (collisionPoint.X + 1), MyLevelMap.TileHeight * (MyLevelForeLayer.Height - collisionPoint.Y - 1));

									CCPoint heroPosition = heroSprite.Position;

									double length = Hypotenuse(slopeEnd.X - slopeStart.X, slopeEnd.Y - slopeStart.Y);

									// This is the cross product divided by the slope length, which
									// gives the hero centre's signed perpendicular distance from
									// the diagonal.
									double offsetDistance = ((heroPosition.X - slopeStart.X) * (slopeEnd.Y - slopeStart.Y) - (heroPosition.Y - slopeStart.Y) * (slopeEnd.X - slopeStart.X)) / length;

									// The shortfall from half a tile is scaled by cos 45 degrees
									// and applied to X only.
									double moveAmount = (MyLevelMap.TileWidth / 2 - offsetDistance) * Math.Cos(CCMathHelper.ToRadians(45));

									heroNewPositionX -= (float)moveAmount;
								}
							}
							else if (!triangleSprite.FlipX && !triangleSprite.FlipY)
							{
								if (heroSprite.PositionX > triangleSprite.PositionX + MyLevelMap.TileWidth / 2 ||
									heroSprite.PositionY > triangleSprite.PositionY + MyLevelMap.TileHeight / 2)
								{
									CCPoint slopeStart = new CCPoint(MyLevelMap.TileWidth * (collisionPoint.X), MyLevelMap.TileHeight * (MyLevelForeLayer.Height - collisionPoint.Y));

									CCPoint slopeEnd = new CCPoint(MyLevelMap.TileWidth * (collisionPoint.X + 1), MyLevelMap.TileHeight * (MyLevelForeLayer.Height - collisionPoint.Y - 1));

									CCPoint heroPosition = heroSprite.Position;

									double length = Hypotenuse(slopeEnd.X - slopeStart.X, slopeEnd.Y - slopeStart.Y);

									double offsetDistance = ((heroPosition.X - slopeStart.X) * (slopeEnd.Y - slopeStart.Y) - (heroPosition.Y - slopeStart.Y) * (slopeEnd.X - slopeStart.X)) / length;

									double moveAmount = (MyLevelMap.TileWidth / 2 + offsetDistance) * Math.Cos(CCMathHelper.ToRadians(45));

									heroNewPositionX += (float)moveAmount;
								}
							}
							break;
					}
				}

				heroSprite.Position = new CCPoint(heroNewPositionX, heroNewPositionY);
			}
			#endregion

			// The remaining checks run only for the local hero.
			if (IsLocalPlayer(heroSprite))
			{
				if (MyRedDoorBlocks.Count() > 0)
				{
					foreach (KTileSprite redDoorBlock in MyRedDoorBlocks)
					{
						bool addedToParent = false;

						// Sprites that are off the layer are parented temporarily for the test, as
						// with the foreground tiles.
						if (redDoorBlock.Parent == null)
						{
							addedToParent = true;

							MyLevelForeLayer.AddChild(redDoorBlock);
						}

						if (heroSprite.CheckCollision(redDoorBlock))
						{
							EndGame(heroSprite);

							return;
						}

						if (addedToParent)
						{
							redDoorBlock.RemoveFromParent();
						}
					}
				}

				#region Check if hero hits laser beam

				for (int i = 0; i < MyLaserBeams.Count; i ++)
				{
					KTileSprite laserBeam = MyLaserBeams[i];

					bool laserBeamAddedToParent = false;

					if (laserBeam.Parent == null)
					{
						laserBeamAddedToParent = true;

						MyLevelForeLayer.AddChild(laserBeam);
					}

					// A beam whose Tag equals the hero's PlayerNo is skipped, so heroes are not
					// hit by their own lasers. The beam that hits is removed from the list and
					// cleaned up before the game ends.
					if (laserBeam.Tag != heroSprite.PlayerNo && heroSprite.CheckCollision(laserBeam, true))
					{
						MyLaserBeams.Remove(laserBeam);

						laserBeam.RemoveFromParentAndCleanup(true);

						EndGame(heroSprite);

						return;
					}

					if (laserBeamAddedToParent)
					{
						laserBeam.RemoveFromParent();
					}
				}
				#endregion

				#region Check if hero hits a bomb

				for (int i = 0; i < MyBombs.Count; i ++)
				{
					HeroSprite bombSprite = MyBombs[i];

					bool bombAddedToParent = false;

					if (bombSprite.Parent == null)
					{
						bombAddedToParent = true;

						MyLevelForeLayer.AddChild(bombSprite);
					}

					// Bombs follow the same ownership rule and removal as laser beams.
					if (bombSprite.Tag != heroSprite.PlayerNo && heroSprite.CheckCollision(bombSprite, true))
					{
						MyBombs.Remove(bombSprite);

						bombSprite.RemoveFromParentAndCleanup(true);

						EndGame(heroSprite);

						return;
					}

					if (bombAddedToParent)
					{
						bombSprite.RemoveFromParent();
					}
				}
				#endregion

				#region Check hidden enemy collisions

				for (int i = 0; i < MyHiddenEnemies.Count; i ++)
				{
					HiddenEnemy hiddenEnemy = MyHiddenEnemies[i];

					#region remove from active asqrs

					// A hero inside a hidden enemy's own range is dropped from ActiveHeros, which
					// lets the reveal fire for that hero again later.
					if (x >= hiddenEnemy.EnemyRangeStart.X && x <= hiddenEnemy.EnemyRangeEnd.X &&
						y >= hiddenEnemy.EnemyRangeStart.Y && y <= hiddenEnemy.EnemyRangeEnd.Y)
					{
						if (hiddenEnemy.ActiveHeros.Contains(heroSprite))
						{
							hiddenEnemy.ActiveHeros.Remove(heroSprite);
						}
					}
					#endregion

					#region add to active asqrs
					if (hiddenEnemy.ActiveHeros.Contains(heroSprite) == false)
					{
						// The reveal zone is the enemy range shifted by EnemyVisibilityDiff. For
						// example, range (10,5)-(12,6) with a diff of (-3,0) triggers for columns
						// 7 to 9 and rows 5 to 6.
						if (x >= hiddenEnemy.EnemyRangeStart.X + hiddenEnemy.EnemyVisibilityDiff.X && 
							x <= hiddenEnemy.EnemyRangeEnd.X + hiddenEnemy.EnemyVisibilityDiff.X &&
							y >= hiddenEnemy.EnemyRangeStart.Y + hiddenEnemy.EnemyVisibilityDiff.Y && 
							y <= hiddenEnemy.EnemyRangeEnd.Y + hiddenEnemy.EnemyVisibilityDiff.Y)
						{
							// Every cell of the range is turned into an enemy with the range's
							// fade delay, using each tile's UserData. The hero is then marked
							// active so this does not repeat every frame.
							for (int m = (int)hiddenEnemy.EnemyRangeStart.X; m <= (int)hiddenEnemy.EnemyRangeEnd.X; m ++)
							{
								for (int n = (int)hiddenEnemy.EnemyRangeStart.Y; n <= (int)hiddenEnemy.EnemyRangeEnd.Y; n ++)
								{
									KTileSprite tileSprite = MyLevelForeLayer.GetTileSpriteAt(new CCPoint(m, n));

									CreateEnemy(tileSprite, (string)tileSprite.UserData, hiddenEnemy.FadeDelay);
								}
							}

							hiddenEnemy.ActiveHeros.Add(heroSprite);

							if (GameState.PlaySound)
							{
								CCSimpleAudioEngine.SharedEngine.PlayEffect("EnemyReveal");
							}
						}
					}
					#endregion
				}
				#endregion

				#region Check if hero hits detector enemies

				// Touching any detector enemy ends the game at once.
				if (MyDetectorEnemies.Count() > 0)
				{
					foreach (KTileSprite detectorEnemy in MyDetectorEnemies)
					{
						bool addedToParent = false;

						if (detectorEnemy.Parent == null)
						{
							addedToParent = true;

							MyLevelForeLayer.AddChild(detectorEnemy);
						}

						if (heroSprite.CheckCollision(detectorEnemy))
						{
							EndGame(heroSprite);

							return;
						}

						if (addedToParent)
						{
							detectorEnemy.RemoveFromParent();
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Refreshes the energy display in single-player only. Mobile shows a count label and
		/// stars, and other platforms show a bar.
		/// </summary>
		void UpdateEnergyOrbLevel()
		{
			if (GameState.GameType == GameTypes.SinglePlayer)
			{
				if (General.IsMobile)
				{
					MyOrbCountLabel.SetString(MyCollectedEnergyOrbs + "/" + MyTotalEnergyOrbs);

					int oldEarnedStars = MyEarnedStars;

					// Only the newly reached star, whose child tag equals the new star count, is
					// lit and pulsed to 1.25x and back over 0.5 s. A jump of two stars animates
					// only the higher one.
					MyEarnedStars = CalculateEarnedStars();

					if (MyEarnedStars > oldEarnedStars)
					{
						CCSprite starSprite = (CCSprite) MyItemsLayer.GetChildByTag(MyEarnedStars);

						starSprite.Opacity = 255;

						CCEaseSineOut scaleUp = new CCEaseSineOut(new CCScaleTo(0.25f, 1.25f));

						CCEaseSineIn scaleDown = new CCEaseSineIn(new CCScaleTo(0.25f, 1));

						starSprite.RunAction(new CCSequence(scaleUp, scaleDown));

						if (GameState.PlaySound)
						{
							CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_" + MyEarnedStars);
						}
					}
				}
				else
				{
					// The bar is 2 px wide per energy unit and centred on screen. For example,
					// energy 10 on an 800-pixel screen gives a 20-pixel bar at X 390.
					MyEnergyOrbLevelBar.ContentSize = new CCSize(MyCurrentEnergy > 0 ?  MyCurrentEnergy * 2 : 0, MyItemsLayer.ContentSize.Height / 2);

					MyEnergyOrbLevelBar.Position = new CCPoint((MyScreenSize.Width - MyEnergyOrbLevelBar.ContentSize.Width) / 2, (MyItemsLayer.ContentSize.Height - MyEnergyOrbLevelBar.ContentSize.Height) / 2);
				}
			}
		}

		/// <summary>
		/// Opens the doors that a switch controls, either by fading them out or by rotating them,
		/// and then marks the switch as on.
		/// </summary>
		void EnableDoorSwitch(KTileSprite doorSwitch)
		{
			// Returns early once the switch tile is no longer off, so local and network triggers
			// fire only once.
			if (MyLevelForeLayer.GetTileAt(doorSwitch.TileLocation) != Tiles.DoorSwitch_Off)
				return;

			// DoorData is split on ";". Fields 0 to 3 give the start and end cells. Field 4 is the
			// rotate duration, or -1 when absent, meaning the doors disappear. In disappear mode
			// field 5 is the fade time. In rotate mode field 5 is the angle and field 6 the hold
			// before the doors turn back.
			string[] doorData = doorSwitch.Properties["DoorData"].ToString().Split(";".ToArray());

			int doorStartX = Convert.ToInt32(doorData[0]);
			int doorStartY = Convert.ToInt32(doorData[1]);

			int doorEndX = Convert.ToInt32(doorData[2]);
			int doorEndY = Convert.ToInt32(doorData[3]);

			float rotateDuration = doorData.Length > 4 ?  Convert.ToSingle(doorData[4], CultureInfo.InvariantCulture) : -1;

			float time = 0;

			float rotateAngle = 0;

			float selfRotationDuration = 0;

			if (rotateDuration == -1)
			{
				//disappear

				for (int i = doorStartX; i <= doorEndX; i++)
				{
					// The disappear loops do not swap their bounds, so each start must be at or
					// below its end. For example, "3;4;3;6" clears cells (3,4), (3,5) and (3,6)
					// with a 1 s fade.
					for (int j = doorStartY; j <= doorEndY; j ++)
					{
						time = doorData.Count() > 5 ? Convert.ToSingle(doorData[5], CultureInfo.InvariantCulture) : 1;

						//Remove doors from layer

						CCSprite doorSprite = MyLevelForeLayer.GetTileSpriteAt(new CCPoint(i, j));

						CCSprite shadowSprite = new CCSprite(doorSprite.Texture, doorSprite.TextureRect);

						shadowSprite.Position = doorSprite.Position;

						MyLevelForeLayer.AddChild(shadowSprite);

						CCFadeTo fadeAction = new CCFadeTo(time, 0);

						CCRemoveSelf remove = new CCRemoveSelf(true);

						shadowSprite.RunAction(new CCSequence(fadeAction, remove));

						// Removing the door from MyRedDoorBlocks and clearing its tile stops it
						// from killing or blocking heroes, while the copy sprite handles the
						// visible fade.
						MyRedDoorBlocks.Remove(doorSprite);

						MyLevelForeLayer.SetTileAt(new CCPoint(i, j), Tiles.NoTile);
					}
				}
			}
			else
			{
				time = rotateDuration;

				rotateAngle = Convert.ToSingle(doorData[5], CultureInfo.InvariantCulture);

				selfRotationDuration = Convert.ToSingle(doorData[6], CultureInfo.InvariantCulture);

				// The pivot is the pixel centre of the first listed cell. It is computed before
				// the bounds are sorted, so a reversed range still pivots on the cell listed
				// first.
				CCPoint anchor = new CCPoint(doorStartX * MyLevelMap.TileWidth + MyLevelMap.TileWidth / 2, MyLevelMap.Height * MyLevelMap.TileHeight - (doorStartY * MyLevelMap.TileHeight + MyLevelMap.TileHeight / 2));

				if (doorStartX > doorEndX)
				{
					int temp = doorStartX;

					doorStartX = doorEndX;

					doorEndX = temp;
				}

				if (doorStartY > doorEndY)
				{
					int temp = doorStartY;

					doorStartY = doorEndY;

					doorEndY = temp;
				}

				for (int i = doorStartX; i <= doorEndX; i++)
				{
					for (int j = doorStartY; j <= doorEndY; j++)
					{
						KTileSprite doorSprite = MyLevelForeLayer.GetTileSpriteAt(new CCPoint(i, j));

						CCRotateAroundBy action = new CCRotateAroundBy(time, rotateAngle, anchor);

						// With a hold time, each door rotates out, waits, then rotates back by the
						// same angle.
						if (selfRotationDuration == 0)
						{
							doorSprite.RunAction(action);
						}
						else
						{
							CCDelayTime delay = new CCDelayTime(selfRotationDuration);

							CCRotateAroundBy reverse = new CCRotateAroundBy(time, -rotateAngle, anchor);

							doorSprite.RunAction(new CCSequence(action, delay, reverse));
						}
					}
				}
			}

			// Setting the tile to DoorSwitch_On is what makes the guard at the top reject later
			// calls.
			MyLevelForeLayer.SetTileAt(doorSwitch.TileLocation, Tiles.DoorSwitch_On);

			doorSwitch.RunAction(new CCRotateBy(0.25f, -90));

			// The switch is turned off after the full swing out and back. For example, 1 s
			// rotations with a 3 s hold give 1*2 + 3 = 5 s. Disappearing doors never turn the
			// switch off.
			if (selfRotationDuration > 0)
			{
				CCDelayTime delay = new CCDelayTime(time * 2 + selfRotationDuration);

				CCCallFuncN turnOffSwitch = new CCCallFuncN(TurnOffSwitch);

				doorSwitch.RunAction(new CCSequence(delay, turnOffSwitch));
			}

			if (GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.PlayEffect("SwitchOn");
			}
		}

		/// <summary>
		/// Arms a mine, optionally schedules it to be disarmed, and records it as safe for the hero
		/// who armed it.
		/// </summary>
		void EnableMine(HeroSprite heroSprite, KTileSprite mine)
		{
			// A mine that still has a running action (its arming turn or its pending disarm) is
			// left alone.
			if (mine.NumberOfRunningActions() == 0)
			{
				//Save mine properties before switching tile no
				float mineDuration = (float)mine.Properties["MineDuration"];

				// Once this tile is Mine_On, the collision pass kills any local hero who
				// touches it, unless the mine is in that hero's EnabledMines.
				MyLevelForeLayer.SetTileAt(mine.TileLocation, Tiles.Mine_On);

				// The properties are rebuilt so that only MineDuration remains on the armed mine.
				mine.Properties.Clear();

				mine.Properties.Add("MineDuration", mineDuration);

				mine.RunAction(new CCRotateTo(0.5f, 90));

				// A duration of zero or less keeps the mine armed with no scheduled disarm.
				if (mineDuration > 0)
				{
					CCDelayTime delay = new CCDelayTime(mineDuration);

					CCCallFuncN disableMine = new CCCallFuncN(DisableMine);

					mine.RunAction(new CCSequence(delay, disableMine));
				}

				if (!heroSprite.EnabledMines.Contains(mine))
				{
					heroSprite.EnabledMines .Add(mine);
				}

				if (GameState.PlaySound)
				{
					// Any earlier mine sound is stopped first. An id of -1 means none is playing.
					if (MyMineOnSoundId > -1)
					{
						CCSimpleAudioEngine.SharedEngine.StopEffect(MyMineOnSoundId);
					}

					MyMineOnSoundId = CCSimpleAudioEngine.SharedEngine.PlayEffect("MineOn");
				}
			}
		}

		/// <summary>
		/// Builds the visuals for a power-up, then stores it on the hero. Values other than bomb,
		/// laser and shield are only stored.
		/// </summary>
		void CreatePowerUp(HeroSprite heroSprite, PowerUps powerUp)
		{
			switch (powerUp)
			{
				case PowerUps.BombPowerUp:
					CreateBombPowerUp(heroSprite);
					break;
				case PowerUps.LaserPowerUp:
					CreateLaserPowerUp(heroSprite);
					break;
				case PowerUps.ShieldPowerUp:
					CreateShieldPowerUp(heroSprite);
					break;
				default:
					break;
			}

			heroSprite.PowerUp = powerUp;

			//$$ play star collect sound

			if (GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.PlayEffect("StarCollect_2");
			}
		}

		/// <summary>
		/// Fills the laser count and hangs a meter below the hero.
		/// </summary>
		void CreateLaserPowerUp(HeroSprite heroSprite)
		{
			heroSprite.LaserCount = Max_LaserCount;
			
			if (GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.PlayEffect("LaserVoice");
			}

			CCSprite laserMeter = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Laser_Meter.png"));

			laserMeter.Rotation = 90;

			// The position is in the hero's local space: horizontally centred and half a height
			// below the hero's bottom edge.
			laserMeter.Position = new CCPoint(heroSprite.ContentSize.Width / 2, -heroSprite.ContentSize.Height / 2);

			// Tag 2 keeps the meter apart from the bomb icons, which use tag 1.
			laserMeter.Tag = 2;

			heroSprite.AddChild(laserMeter);
		}

		/// <summary>
		/// Fills the bomb count, then draws the icons that show it.
		/// </summary>
		void CreateBombPowerUp(HeroSprite heroSprite)
		{
			heroSprite.BombCount = Max_BombCount;

			if (GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.PlayEffect("BombsVoice");
			}

			UpdatePlayerBombs(heroSprite);
		}

		/// <summary>
		/// Redraws one half-scale copy of the hero per remaining bomb.
		/// </summary>
		void UpdatePlayerBombs(HeroSprite heroSprite)
		{
			CCNode bombNode = heroSprite.GetChildByTag(1);

			// Every existing child tagged 1 is removed first, so repeat calls do not pile up
			// icons.
			while (bombNode != null)
			{
				heroSprite.RemoveChild(bombNode, true);

				bombNode = heroSprite.GetChildByTag(1);
			}

			if (heroSprite.BombCount > 0)
			{
				for (int i = 0; i < heroSprite.BombCount; i ++)
				{
					CCSprite bombSprite = new CCSprite(heroSprite.Texture, heroSprite.TextureRect);

					bombSprite.Scale = 0.5f;

					float x = heroSprite.ContentSize.Width / 2;

					// Icon 0 sits centred, icon 1 to the left and icon 2 to the right. For
					// example, a 40-pixel-wide hero gives X values 20, -10 and 50. Any further
					// icons fall back to the centre.
					switch (i)
					{
						case 1:
							x = -heroSprite.ContentSize.Width / 4;
							break;
						case 2:
							x = heroSprite.ContentSize.Width * 5 / 4;
							break;
						default:
							break;
					}

					bombSprite.Position = new CCPoint(x, -heroSprite.ContentSize.Height / 2);

					bombSprite.Tag = 1;

					heroSprite.AddChild(bombSprite);
				}
			}
		}
		//----------------------------------------------------------------------------------
	}
}
