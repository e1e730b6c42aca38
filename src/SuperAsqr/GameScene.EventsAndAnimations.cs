/*
 * Handles pause-menu dialog clicks, fade transitions between menu, game and menu scene, incoming
 * online multiplayer events, and the per-tick updates of remote heroes, laser guns, laser beams,
 * bombs and explosion shards. MyCurrentPauseAlert records which dialog is open, so a button index
 * is read against the box that produced it. A remote move event stores a per-tick delta in the
 * hero's MultiPlayerData, and UpdateMultiPlayerPlayer applies that delta on every tick until the
 * next event replaces it. Shards, beams and bombs live in lists that the update methods walk. Each
 * entry is removed from its list when its node is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cocos2D;
using CocosDenshion;
using ExitGames.Client.Photon;
using Microsoft.Xna.Framework.Input;
using Photon.Realtime;
using ClientState = Photon.Realtime.ClientState;
using Player = Photon.Realtime.Player;

namespace SuperAsqr
{
	public partial class GameScene : CCScene, KTMXLayerDelegate, IMessageBackCallback, IMultiPlayerCallback
	{
		/// <summary>
		/// The meaning of buttonIndex depends on MyCurrentPauseAlert, so code that shows a box must
		/// set that value before Show(), as cases 1 and 2 do here. A value with no matching case,
		/// such as the -1 set on Cancel, makes the click do nothing.
		/// </summary>
		public void OnMessageBoxButtonClick(int buttonIndex)
		{
			switch (MyCurrentPauseAlert)
			{
				case 1:
					switch (buttonIndex)
					{
						//  Cancel Pressed
						case 0:
							MyCurrentPauseAlert = -1;
							break;

							//  Touch Sensitivity Pressed
						case 1:
							var MySensitivityMessageBox = new KMessageBox
							{
								Title = Translation.Sentences[SentenceDefinitions.TouchSensitivityCaption],
								Message = Translation.Sentences[SentenceDefinitions.TouchSensitivityDescription],
							};
							// The range runs from 1 to 10 in steps of 1 and starts at the saved
							// sensitivity. The chosen value is read back from
							// KMessageBox.RangeValue in case 5.
							MySensitivityMessageBox.AddRangeButtons(1, 10, GameState.TouchSensitivity, 1,
								Translation.Sentences[SentenceDefinitions.Sensitivity] + " : #");
							MySensitivityMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.Ok], true, true);
							// Set before Show() so that the click on this box is routed to case 5.
							MyCurrentPauseAlert = 5;
							MySensitivityMessageBox.Show();
							break;

							//  Exit Game Pressed
						case 2:
							var MyExitMessageBox = new KMessageBox
							{
								Title = Translation.Sentences[SentenceDefinitions.ExitGameCaption],
								Message = Translation.Sentences[SentenceDefinitions.ExitGameDescription],
							};
							MyExitMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.Yes], true, false);
							MyExitMessageBox.AddButton(Translation.Sentences[SentenceDefinitions.No], false, true);
							MyCurrentPauseAlert = 2;
							MyExitMessageBox.Show();
							break;
					}
					break;

					//  Exit Game Flow
				case 2:
					// Yes was added first, so any index other than 1, the No button, is taken as
					// Yes and leaves for the menu.
					if (buttonIndex != 1)
					{
						//  Yes
						StartMoveToMenu();
					}
					else
					{
						//  No
						ShowPauseMenu(true);
					}
					break;

					//  Game Completed Flow
				case 3:
					StartMoveToMenu();
					break;

					//  Removed Ads Flow
				case 4:
					MoveToMenuScene(null);
					break;

					//  Set Touch Sensitivity Level
				case 5:
					// RangeValue is static on KMessageBox, so it holds the last range chosen in
					// any box. The value is saved before the pause menu is shown again.
					GameState.TouchSensitivity = KMessageBox.RangeValue;
					GameState.SaveSettings();
					ShowPauseMenu(true);
					break;

			}
		}

		/// <summary>
		/// Clears MyGameState and starts the per-tick music fade. It then fades MyTopFadeLayer in
		/// over 0.5 s. MoveToMenuScene is the second step of the sequence, so the scene changes
		/// only after the screen is covered.
		/// </summary>
		private void StartMoveToMenu()
		{
			MyGameState = GameStates.None;
			Schedule(FadeOutMusic);
			var MyFade = new CCFadeIn(0.5f);
			var MyMoveToMenu = new CCCallFuncN(MoveToMenuScene);
			// Opacity is set to 0 and the layer made visible before CCFadeIn, so the fade always
			// starts from transparent even if the layer was left opaque.
			MyTopFadeLayer.Opacity = 0;
			MyTopFadeLayer.Visible = true;
			MyTopFadeLayer.RunAction(new CCSequence(MyFade, MyMoveToMenu));
		}

		private void MoveToGame()
		{
			// The music is faded only once MyMusicCounter has passed Music_Duration. Otherwise the
			// current track keeps playing into the game.
			if (MyMusicCounter > Music_Duration)
			{
				Schedule(FadeOutMusic);
			}
			var MyFade = new CCFadeIn(0.5f);
			var MyPrepareGame = new CCCallFuncN(PrepareGameStart);
			MyTopFadeLayer.Opacity = 0;
			MyTopFadeLayer.Visible = true;
			MyTopFadeLayer.RunAction(new CCSequence(MyFade, MyPrepareGame));
		}

		/// <summary>
		/// Runs as the callback after the fade. It hides every results and menu node before
		/// GotoNextLevel(0) starts from the first level.
		/// </summary>
		private void PrepareGameStart(CCNode sender)
		{
			MyMenuBackLayer.Visible = false;
			MyRetryMenu.Visible = false;
			MyHomeMenu.Visible = false;
			MyPlayMenu.Visible = false;
			MyResultsLogo.Visible = false;
			GotoNextLevel(0);
		}

		/// <summary>
		/// Pops in the completion label after 0.3 s and the back button after 0.4 s. Each starts at
		/// scale 0.1, and the two start times are staggered.
		/// </summary>
		private void RunGameCompleted()
		{
			MyLogoNode.Visible = false;
			MyItemsLayer.Visible = false;

			// Hidden and shrunk first, so that CCShow reveals the label at 0.1 scale before the 2
			// s elastic scale to 1.
			MyGameCompletedLabel.Visible = false;
			MyGameCompletedLabel.Scale = 0.1f;
			var MyDelay = new CCDelayTime(0.3f);
			var MyShow = new CCShow();
			var MyScaleTo = new CCEaseElasticOut(new CCScaleTo(2, 1));
			var MySequence = new CCSequence(MyDelay, MyShow, MyScaleTo);
			MyGameCompletedLabel.RunAction(MySequence);

			MyBackButton.Visible = false;
			MyBackButton.Scale = 0.1f;
			var MyDelay2 = new CCDelayTime(0.4f);
			var MyShow2 = new CCShow();
			var MyScaleTo2 = new CCEaseElasticOut(new CCScaleTo(2, 1));
			// Moves the button left and down by half the screen less its own size. On an 800x480
			// screen with a 100x50 button the move is (-300, -190). From the centre, that leaves
			// the button one button-size in from the bottom-left corner.
			var MyMoveTo2 = new CCEaseElasticOut(new CCMoveBy(2,
				new CCPoint(-MyScreenSize.Width / 2 + MyBackButton.ContentSize.Width,
					-MyScreenSize.Height / 2 + MyBackButton.ContentSize.Height)));
			var MySequence2 = new CCSequence(MyDelay2, MyShow2, new CCSpawn(MyScaleTo2, MyMoveTo2));
			MyBackButton.RunAction(MySequence2);

			var MyFadeOut = new CCFadeOut(0.5f);
			MyFadeLayer.RunAction(MyFadeOut);
			MyTopFadeLayer.Visible = false;

			MyGameCompletedNode.Visible = true;
		}

		/// <summary>
		/// Accepts a null sender, as in case 4 of the dialog handler. The static KMessageBox and
		/// KMultiPlayer callbacks are cleared so they stop reaching this scene once it is replaced.
		/// GameState.Players is emptied before the menu scene is created.
		/// </summary>
		private void MoveToMenuScene(CCNode sender)
		{
			MenuManager.Clear();

			KMessageBox.Callback = null;
			KMultiPlayer.Callback = null;

			//  If needed hide Banner add
			if (!GameState.RemoveAds)
			{
				AdManager.Instance.SetBannerVisibility(false);
			}

			if (GameState.PlaySound)
			{
				CCSimpleAudioEngine.SharedEngine.StopAllEffects();
			}

			GameState.Players.Clear();

			CCDirector.SharedDirector.ReplaceScene(new MenuScene());
		}

		private void FadeOutMusic(float time)
		{
			// Lowers the music volume by twice the frame time each tick, so
			// it reaches silence in about 0.4 s from 0.8. It then stops the music and restores the
			// volume to 0.8 for the next track.
			if (CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume > time * 2)
			{
				CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume -= time * 2;
			}
			else
			{
				// Reached when the remaining volume is at most twice the frame time, so the volume
				// never goes negative.
				CCSimpleAudioEngine.SharedEngine.StopBackgroundMusic();
				CCSimpleAudioEngine.SharedEngine.BackgroundMusicVolume = 0.8f;

				Unschedule(FadeOutMusic);
			}
		}

		/// <summary>
		/// Plain Euclidean length; sides 3 and 4 give 5.
		/// </summary>
		private double Hypotenuse(double side1, double side2)
		{
			return Math.Sqrt((side1 * side1) + (side2 * side2));
		}

		/// <summary>
		/// Leaving triggers a disconnect. Disconnected clears IsPlaying on the local hero, which
		/// CheckMultiPlayerSessionCompleted reads.
		/// </summary>
		public void OnMultiPlayerStateChange(ClientState oldState, ClientState newState)
		{
			switch (newState)
			{
				case ClientState.Leaving:
					KMultiPlayer.Disconnect();
					break;
				case ClientState.Disconnected:
					GetLocalPlayer().IsPlaying = false;
					break;
			}
		}

		/// <summary>
		/// Reads the code, sender and payload from KMultiPlayer's Last* properties instead of from
		/// e. MyPlayer is null when the sender has no entry in GameState.Players. StartSignal and
		/// PlayerDoorSwitchOn do not need the sender, so they run even then.
		/// </summary>
		public void OnMultiPlayerEvent(EventData e)
		{
			var MyPlayer = GameState.Players.ContainsKey(KMultiPlayer.LastEventPlayerNo)
				? GameState.Players[KMultiPlayer.LastEventPlayerNo]
				: null;
			var MyEventCode = KMultiPlayer.LastEventCode;

			switch (MyEventCode)
			{
				case MultiPlayerDatas.ReadySignal:
					if (MyPlayer == null)
					{
						return;
					}

					MyPlayer.IsReady = true;
					var MyAllReady = true;

					// Every room player except the local one must have sent ReadySignal. The
					// lookup expects each ActorNumber to be a key in GameState.Players.
					foreach (var MyKeyPlayer in KMultiPlayer.Players.Values.ToArray())
					{
						var MyKeyHero = GameState.Players[MyKeyPlayer.ActorNumber];

						if (IsLocalPlayer(MyKeyHero) || MyKeyHero.IsReady)
						{
							continue;
						}

						MyAllReady = false;
						break;
					}

					// Only the host broadcasts StartSignal, once the last remote player is ready.
					// Clients that receive it run StartMultiplayerGame.
					if (MyAllReady && KMultiPlayer.IsHost)
					{
						var MyMessage = new Hashtable { { "D", true } };
						KMultiPlayer.SendData(true, MyMessage, MultiPlayerDatas.StartSignal, true);

						return;
					}

					break;

				case MultiPlayerDatas.StartSignal:
					//  Start the game
					StartMultiplayerGame();
					break;

				case MultiPlayerDatas.PlayerMove:
					if (MyPlayer == null) break;

					//  Get data
					var MyData = KMultiPlayer.LastEventData;

					//  Check whether sprite is visible
					if (!MyPlayer.Visible)
					{
						// A hidden hero, for example after an explosion, is reset at its start
						// position at half opacity before the received position is applied.
						MyPlayer.ResetHero();
						MyPlayer.Scale = 1;
						MyPlayer.Position = MyPlayer.StartPosition;
						MyPlayer.Opacity = 128;
						MyPlayer.Visible = true;
					}

					//  Extrapolate
					var MyPosX = (float)MyData["X"];
					var MyPosY = (float)MyData["Y"];
					var MyRotation = (float)MyData["R"];
					var MyDeltaX = (float)MyData["Q"];
					var MyDeltaY = (float)MyData["W"];

					var MyDistance =
						Math.Sqrt(Math.Pow(MyPosX * MyDataScaleRatio - MyPlayer.PositionX, 2) +
								  Math.Pow(MyPosY * MyDataScaleRatio - MyPlayer.PositionY, 2));

					// Snaps only when the local copy has drifted more than four tiles. With
					// 32-unit tiles that is beyond 128 units. Smaller errors are left for the
					// deltas to carry.
					if (MyDistance > MyLevelMap.TileWidth * 4)
					{
						MyPlayer.Position = new CCPoint(MyPosX * MyDataScaleRatio, MyPosY * MyDataScaleRatio);
					}

					// The delta is stored under X and Y, not Q and W, because
					// UpdateMultiPlayerPlayer reads those keys. The delta stays in place until the
					// next move event clears it.
					MyPlayer.MultiPlayerData.Clear();
					MyPlayer.MultiPlayerData.Add("X", MyDeltaX);
					MyPlayer.MultiPlayerData.Add("Y", MyDeltaY);
					MyPlayer.MultiPlayerData.Add("R", MyRotation);

					break;

				case MultiPlayerDatas.PlayerExplosion:
					if (MyPlayer == null) break;

					// In a race a hit slows and blinks the hero and sets a post-hit power-up
					// instead of exploding it.
					if (GameState.MultiPlayerType == MultiPlayerTypes.Race)
					{
						var MyVictim = GameState.Players[KMultiPlayer.LastEventPlayerNo];

						RunHeroRaceHitAnimation(MyVictim);

						MyVictim.PowerUp = PowerUps.PostRaceHitPowerUp;
					}
					else
					{
						RunHeroExplosionAnimation(GameState.Players[KMultiPlayer.LastEventPlayerNo]);
					}
					break;

				case MultiPlayerDatas.PlayerRaceElimination:
					if (MyPlayer == null) break;

					// Only remote heroes are exploded here; the local hero's elimination is not
					// animated by this event.
					if (!IsLocalPlayer(MyPlayer))
					{
						MyPlayer.IsRacing = false;
						RunHeroExplosionAnimation(MyPlayer);
					}

					var MyPlayingCount = 0;
					var MyPlayerNos = GameState.Players.Keys.ToArray();

					for (var MyPlayerIndex = 0; MyPlayerIndex < GameState.Players.Count; MyPlayerIndex++)
					{
						if (GameState.Players[MyPlayerNos[MyPlayerIndex]].IsRacing)
						{
							MyPlayingCount++;
						}
					}

					// The race ends when at most one hero is still racing. With three heroes and
					// two eliminated, the count is 1 and EndRaceSession runs.
					if (MyPlayingCount <= 1)
					{
						EndRaceSession();
					}
					break;

				case MultiPlayerDatas.PlayerPowerUp:
					if (MyPlayer == null) break;

					var MyPowerUp = (PowerUps)KMultiPlayer.LastEventData["P"];

					CreatePowerUp(MyPlayer, MyPowerUp);
					break;

				case MultiPlayerDatas.PlayerMineOn:
					if (MyPlayer == null) break;

					MyData = KMultiPlayer.LastEventData;
					
					// Tile coordinates are sent as integers and used unscaled, unlike pixel
					// positions, which pass through MyDataScaleRatio.
					var MyX = (int)MyData["X"];
					var MyY = (int)MyData["Y"];

					EnableMine(MyPlayer, MyLevelForeLayer.GetTileSpriteAt(new CCPoint(MyX, MyY)));

					break;

				case MultiPlayerDatas.PlayerDoorSwitchOn:
					MyData = KMultiPlayer.LastEventData;
					
					MyX = (int)MyData["X"];
					MyY = (int)MyData["Y"];

					EnableDoorSwitch(MyLevelForeLayer.GetTileSpriteAt(new CCPoint(MyX, MyY)));

					break;

				case MultiPlayerDatas.PlayerShotLaser:
				case MultiPlayerDatas.PlayerShotBomb:
					if (MyPlayer == null) break;

					MyData = KMultiPlayer.LastEventData;
					
					// Both the start point and the direction vector are scaled. The shared case
					// then picks bomb or laser by the event code.
					var MyPX = (float)MyData["X"];
					var MyPY = (float)MyData["Y"];
					var MyDirX = (float)MyData["SX"];
					var MyDirY = (float)MyData["SY"];

					var MyPosition = new CCPoint(MyPX * MyDataScaleRatio, MyPY * MyDataScaleRatio);
					var MyDirection = new CCPoint(MyDirX * MyDataScaleRatio, MyDirY * MyDataScaleRatio);

					if (KMultiPlayer.LastEventCode == MultiPlayerDatas.PlayerShotBomb)
					{
						ShootPlayerBomb(MyPlayer, MyPosition, MyDirection);
					}
					else
					{
						ShootPlayerLaser(MyPlayer, MyPosition, MyDirection);
					}

					break;
			}
		}

		public void OnMultiPlayerOpResponse(OperationResponse e)
		{
		}

		/// <summary>
		/// Skipped when no delta has arrived, the hero is hidden, or any action is running. While
		/// an entry animation or a hit blink runs, the remote hero does not move.
		/// </summary>
		private void UpdateMultiPlayerPlayer(HeroSprite MyPlayer)
		{
			if (MyPlayer.MultiPlayerData.Count == 0 || !MyPlayer.Visible || MyPlayer.NumberOfRunningActions() > 0)
			{
				return;
			}

			var MyData = MyPlayer.MultiPlayerData;

			var MyDistanceX = (float)MyData["X"];
			var MyDistanceY = (float)MyData["Y"];
			var MyRotation = (float)MyData["R"];
			MyPlayer.Position = new CCPoint(MyPlayer.PositionX + MyDistanceX * MyDataScaleRatio,
				MyPlayer.PositionY + MyDistanceY * MyDataScaleRatio);

			//  Normalize orientation
			var MyRotationDifference = MyRotation - MyPlayer.Rotation;

			for (; MyRotationDifference < -180; MyRotationDifference += 360)
			{
			}

			for (; MyRotationDifference > 180; MyRotationDifference -= 360)
			{
			}

			if (MyRotationDifference > 0)
			{
				if (MyRotationDifference > 5)
				{
					MyPlayer.Rotation = MyPlayer.Rotation + 5;
				}
			}
			else
			{
				if (MyRotationDifference < -5)
				{
					MyPlayer.Rotation = MyPlayer.Rotation - 5;
				}
			}

			// The remote hero then goes through the same collision, scroll-zone and shadow steps
			// used for heroes.
			CheckHeroCollision(MyPlayer, 0);
			UpdateHeroScrollZone(MyPlayer);
			UpdateHeroShadow(MyPlayer);
		}

		/// <summary>
		/// Waits until the local hero has stopped playing. The session stays open while any remote
		/// hero is still playing with a FinishTime of 0.
		/// </summary>
		private void CheckMultiPlayerSessionCompleted()
		{
			if (GetLocalPlayer().IsPlaying)
			{
				return;
			}

			var MyPlayers = KMultiPlayer.Players.Values.ToArray();

			for (var MyIndex = 0; MyIndex < KMultiPlayer.Players.Count; MyIndex++)
			{
				var MyPlayer = MyPlayers[MyIndex];

				if (MyPlayer.ActorNumber == KMultiPlayer.PlayerNo)
				{
					continue;
				}

				var MyHero = GameState.Players[MyPlayer.ActorNumber];

				if (MyHero.IsPlaying && MyHero.FinishTime == 0)
				{
					return;
				}
			}

			CompleteMultiPlayerSession();
		}

		private void CompleteMultiPlayerSession()
		{
			MyMultiPlayerGameCompleted = true;
			// The layer starts one screen width to the right at an eighth of the height. It slides
			// left by that width to x = 0 while fading to 192 over 0.5 s.
			MyMenuBackLayer.Position = new CCPoint(MyScreenSize.Width, MyScreenSize.Height / 8);
			MyMenuBackLayer.Visible = true;
			MyMenuBackLayer.Opacity = 0;

			//  Animation
			var MyMoveIn = new CCEaseSineOut(new CCMoveBy(0.5f, new CCPoint(-MyScreenSize.Width, 0)));
			var MyFadeIn = new CCFadeTo(0.5f, 192);
			var MySpawn = new CCSpawn(MyMoveIn, MyFadeIn);
			var MyFinished = new CCCallFuncN(MenuBackLayerMoveInFinished);
			var MySequence = new CCSequence(MySpawn, MyFinished);
			MyMenuBackLayer.RunAction(MySequence);

			MyGameState = GameStates.MultiPlayerCompleted;
		}

		/// <summary>
		/// Entry shrinks the hero from 25x scale, rotates it from -100 to 0 and fades it to
		/// finalOpacity, then calls StartGameFinished. Exit grows it fivefold, spins it 180 degrees
		/// and fades it, then calls EndGameFinished. The decal fades alongside and is hidden at the
		/// end of the exit.
		/// </summary>
		private void RunHeroAnimation(HeroSprite sprite, bool entry, byte finalOpacity)
		{
			if (entry)
			{
				sprite.Visible = true;
				sprite.Opacity = 0;
				sprite.Rotation = -100;
				sprite.Scale = 25;

				var MyScale = new CCScaleTo(0.5f, 1);
				var MyRotate = new CCRotateTo(0.5f, 0);
				var MyFade = new CCFadeTo(0.5f, finalOpacity);
				var MyFinished = new CCCallFuncN(StartGameFinished);
				var MySequence = new CCSequence(new CCSpawn(MyScale, MyRotate, MyFade), MyFinished);
				sprite.RunAction(MySequence);

				var MyDecal = sprite.GetChildByTag(HeroSprite.DecalTag) as CCSprite;

				if (MyDecal != null)
				{
					MyDecal.Visible = true;
					MyDecal.Opacity = 0;
					var MyFadeDecal = new CCFadeTo(0.5f, finalOpacity);
					MyDecal.RunAction(MyFadeDecal);
				}
			}
			else
			{
				var MyScale = new CCScaleBy(0.5f, 5);
				var MyRotate = new CCRotateBy(0.5f, 180);
				var MyFade = new CCFadeTo(0.5f, finalOpacity);
				var MyFinished = new CCCallFuncN(EndGameFinished);
				var MySequence = new CCSequence(new CCSpawn(MyScale, MyRotate, MyFade), MyFinished);
				sprite.RunAction(MySequence);

				var MyDecal = sprite.GetChildByTag(HeroSprite.DecalTag) as CCSprite;

				if (MyDecal != null)
				{
					var MyFadeDecal = new CCFadeTo(0.5f, finalOpacity);
					var MyHide = new CCHide();
					MyDecal.RunAction(new CCSequence(MyFadeDecal, MyHide));
				}
			}
		}

		private void RunHeroExplosionAnimation(HeroSprite sprite)
		{
			// Each shard advances the angle by a random step from CCRandom.Next(60), so the number
			// of shards varies between explosions. Each shard flies 20 or more units outward along
			// its angle, with a random duration and scale.
			for (float MyAngle = 0; MyAngle < 360;)
			{
				MyAngle += CCRandom.Next(60);
				var MyDuration = 0.5f + CCRandom.Next(5) / 10.0f;
				var MyPoint = CCPoint.RotateByAngle(
					new CCPoint(-(20 + CCRandom.Next(20)), 0),
					new CCPoint(0, 0), CCMathHelper.ToRadians(360 - MyAngle));
				var MyPiece = new FireWorkSprite(sprite.Texture, sprite.TextureRect)
				{
					Scale = 0.25f +  CCRandom.Next(25) / 100f,
					Position = sprite.Position,
					Opacity = 255
				};
				var MyMove = new CCEaseSineOut(new CCMoveBy(MyDuration, MyPoint));
				var MyFade = new CCFadeTo(0.5f, 64);
				var MyRemove = new CCCallFuncN(EndExplosionItem);
				var MySpawn = new CCSpawn(MyMove, MyFade);
				var MySequence = new CCSequence(MySpawn, MyRemove);
				MyPiece.RunAction(MySequence);

				MyPlayerNode.AddChild(MyPiece, 1);
				
				// Seeding LastShadowPosition at the hero makes the first trail shadow appear once
				// the shard has moved more than 4 units.
				MyPiece.LastShadowPosition = sprite.Position;
				
				MyExplosionItems.Add(MyPiece);
			}
			// The hero is hidden at once. EndGameFinished still runs 0.5 s later through an action
			// on the hidden sprite.
			sprite.Visible = false;

			if (IsLocalPlayer(sprite))
			{
				// Vibration is applied only to the local hero. Single player uses the menu's
				// primary index, and other modes use the hero's PlayerNo.
				if (GameState.GameType == GameTypes.SinglePlayer)
				{
					GamePad.SetVibration(MenuManager.PrimaryPlayerIndex, 1.0f, 1.0f);
				}
				else
				{
					GamePad.SetVibration(sprite.PlayerNo, 1.0f, 1.0f);
				}
			}

			var MyDelay = new CCDelayTime(0.5f);
			var MyFinished = new CCCallFuncN(EndGameFinished);
			var MyEndSequence = new CCSequence(MyDelay, MyFinished);
			sprite.RunAction(MyEndSequence);

			//  Remove TickSound
			if (GameState.PlaySound && MyClockTickSoundId > 0)
			{
				CCSimpleAudioEngine.SharedEngine.StopEffect(MyClockTickSoundId);
				MyClockTickSoundId = 0;

				if (MyCurrentEnergy <= 0)
				{
					CCSimpleAudioEngine.SharedEngine.PlayEffect("Alarm");
				}
			}
		}

		private void RunHeroRaceHitAnimation(HeroSprite sprite)
		{
			sprite.ResetHero();
			// Halves the hero's speed and blinks it 4 times over 1.5 s. RemoveShield then receives
			// the sprite as its data argument.
			sprite.SlowDownMultiplier = 0.5f;
			//  Start Blinking
			var MyBlink = new CCBlink(1.5f, 4);
			var MyRemove = new CCCallFuncND(RemoveShield, sprite);
			var MySequence = new CCSequence(MyBlink, MyRemove);
			sprite.RunAction(MySequence);
		}

		/// <summary>
		/// The shard is also dropped from MyExplosionItems so that UpdateExplosionItemsShadows
		/// stops trailing it.
		/// </summary>
		private void EndExplosionItem(CCNode sender)
		{
			var MyShard = (FireWorkSprite) sender;
			MyShard.RemoveFromParentAndCleanup(true);
			MyExplosionItems.Remove(MyShard);
		}

		private void UpdateExplosionItemsShadows()
		{
			for (var MyIndex = 0; MyIndex < MyExplosionItems.Count; MyIndex++)
			{
				var MyItem = MyExplosionItems[MyIndex];

				// A half-opacity copy is left each time a shard has moved more than 4 units. The
				// copy sits at z 0, behind the shards at z 1, and shrinks and fades over 0.5 s.
				if (CCPoint.Distance(MyItem.Position, MyItem.LastShadowPosition) > 4)
				{
					var MyShadow = new FireWorkSprite(MyItem.Texture, MyItem.TextureRect)
					{
						Scale = MyItem.Scale,
						Position = MyItem.Position,
						Opacity = (byte) (MyItem.Opacity/2)
					};

					MyPlayerNode.AddChild(MyShadow, 0);

					var MyFade = new CCFadeTo(0.5f, 0);
					var MyScale = new CCScaleTo(0.5f, 0.1f);
					var MySpawn = new CCSpawn(MyFade, MyScale);
					var MyRemove = new CCCallFuncN(RemoveShadow);
					var MySequence = new CCSequence(MySpawn, MyRemove);

					MyShadow.RunAction(MySequence);

					MyItem.LastShadowPosition = MyItem.Position;
				}
			}
		}

		/// <summary>
		/// Online play always returns the local hero. Otherwise heroes are scanned in key order,
		/// and on a tie the earlier hero wins. At least one player must exist.
		/// </summary>
		private HeroSprite GetClosestPlayerToTile(KTileSprite tileSprite)
		{
			if (GameState.GameType == GameTypes.OnlineMultiPlayer)
			{
				return GetLocalPlayer();
			}

			var MyPlayerNos = GameState.Players.Keys.ToArray();
			var MyPlayerNo = MyPlayerNos[0];
			var MyHeroMinDistance = CCPoint.Distance(GameState.Players[MyPlayerNo].Position, tileSprite.Position);

			for (var MyIndex = 1; MyIndex < GameState.Players.Count; MyIndex++)
			{
				var MyDistance = CCPoint.Distance(GameState.Players[MyPlayerNos[MyIndex]].Position, tileSprite.Position);

				if (Math.Abs(MyDistance) < Math.Abs(MyHeroMinDistance))
				{
					MyPlayerNo = MyPlayerNos[MyIndex];
					MyHeroMinDistance = MyDistance;
				}
			}

			return GameState.Players[MyPlayerNo];
		}

		/// <summary>
		/// Only guns at full opacity are active. A hero counts if its tile falls inside any of the
		/// gun's areas, and among those heroes the one nearest the gun is targeted.
		/// </summary>
		private void UpdateLaserGuns(float time)
		{
			var MyPlayerNos = GameState.Players.Keys.ToArray();

			foreach (var MyLaser in MyLaserGuns)
			{
				//  Only active LaserGuns
				if (MyLaser.Opacity < 255)
				{
					continue;
				}

				HeroSprite MyClosestHero = null;

				//  Loop over all players
				for (var MyHeroIndex = 0; MyHeroIndex < MyPlayerNos.Length; MyHeroIndex++)
				{
					var MyHeroSprite = GameState.Players[MyPlayerNos[MyHeroIndex]];

					//  Determine player's position
					var MyPosition = new CCPoint((int)(MyHeroSprite.Position.X / MyLevelMap.TileWidth),
						(int)(MyLevelMap.Height - MyHeroSprite.Position.Y / MyLevelMap.TileHeight));

					//  Check each area of this laser
					var MyAreas = MyLaserGunAreas[MyLaser.TileLocation];

					for (var MyIndex = 0; MyIndex < MyAreas.Count; MyIndex++)
					{
						//  Player within this area
						if (!MyAreas[MyIndex].ContainsPoint(MyPosition))
						{
							continue;
						}

						if (MyClosestHero != null)
						{
							if (CCPoint.Distance(MyLaser.Position, MyHeroSprite.Position) <
								CCPoint.Distance(MyLaser.Position, MyClosestHero.Position))
							{
								MyClosestHero = MyHeroSprite;
							}
						}
						else
						{
							MyClosestHero = MyHeroSprite;
						}
					}
				}

				// The angle is negated and shifted by 90 to match node rotation. A hero directly
				// to the right gives atan2 = 0 and a rotation of 90. With no target, the gun turns
				// back to DefaultRotation.
				var MyRotation = MyClosestHero != null
					? -1.0f *
					  CCMathHelper.ToDegrees(
						  (float) Math.Atan2(MyClosestHero.PositionY - MyLaser.PositionY,
							  MyClosestHero.PositionX - MyLaser.PositionX)) + 90
					: (float) MyLaser.Properties["DefaultRotation"];

				if (MyClosestHero != null)
				{
					//  New Closest Hero
					if (!(bool) MyLaser.Properties["EnemyInArea"])
					{
						MyLaser.Properties["EnemyInArea"] = true;
						// On first sighting, the counter starts at InitialDelay, or 0 when that
						// property is absent. It then counts down only while a hero stays in
						// range.
						MyLaser.Properties["ShootCounter"] = MyLaser.Properties.ContainsKey("InitialDelay")
							? (float) MyLaser.Properties["InitialDelay"]
							: 0;

						if (GameState.PlaySound)
						{
							CCSimpleAudioEngine.SharedEngine.PlayEffect("LaserGunOn");
						}
					}

					var MyShootCounter = (float) MyLaser.Properties["ShootCounter"];
					MyShootCounter -= time;
					MyLaser.Properties["ShootCounter"] = MyShootCounter;
				}
				else if ((bool) MyLaser.Properties["EnemyInArea"])
				{
					MyLaser.Properties["EnemyInArea"] = false;

					if (GameState.PlaySound)
					{
						CCSimpleAudioEngine.SharedEngine.PlayEffect("LaserGunOff");
					}
				}

				//  Normalize orientation
				var MyRotationDifference = MyRotation - MyLaser.Rotation;

				for (; MyRotationDifference < -180; MyRotationDifference += 360)
				{
				}

				for (; MyRotationDifference > 180; MyRotationDifference -= 360)
				{
				}

				//  Set Orientation of Gun
				if (MyRotationDifference > 5)
				{
					MyLaser.Rotation = MyLaser.Rotation + 5;
				}
				else if (MyRotationDifference < -5)
				{
					MyLaser.Rotation = MyLaser.Rotation - 5;
				}
				else
				{
					// Within ±5 degrees the gun snaps to the exact angle. It fires only when aimed
					// and the counter has reached 0, then reloads with ShootDelay, or 3 s by
					// default.
					if (MyRotationDifference != 0)
					{
						MyLaser.Rotation = MyRotation;
					}

					if (MyClosestHero != null && (float) MyLaser.Properties["ShootCounter"] <= 0)
					{
						ShootEnemyLaser(MyLaser, MyClosestHero);

						MyLaser.Properties["ShootCounter"] = MyLaser.Properties.ContainsKey("ShootDelay")
							? (float) MyLaser.Properties["ShootDelay"]
							: 3;
					}
				}
			}
		}

		private void UpdateLaserBeams()
		{
			// A beam with no parent is attached to MyLevelForeLayer for the tile check and
			// detached again unless it was destroyed.
			for (var MyIndex = 0; MyIndex < MyLaserBeams.Count; MyIndex++)
			{
				var MyChild = MyLaserBeams[MyIndex];
				var MyDetachAgain = false;

				if (MyChild.Parent == null)
				{
					MyDetachAgain = true;
					MyLevelForeLayer.AddChild(MyChild);
				}

				var MyPosition = new CCPoint((int)(MyChild.Position.X / MyLevelMap.TileWidth),
					(int)(MyLevelMap.Height - MyChild.Position.Y / MyLevelMap.TileHeight));
				var MyTileID = MyLevelForeLayer.GetTileAt(MyPosition);

				// A beam that enters either range of border tiles is destroyed. The index is
				// stepped back so the element shifted into this slot is not skipped.
				if ((MyTileID >= Tiles.Border_Gray && MyTileID <= Tiles.Border_Green) || (MyTileID >= Tiles.Border_Gray_Electric && MyTileID <= Tiles.Border_Red_Electric))
				{
					MyLaserBeams.Remove(MyChild);
					MyChild.RemoveFromParentAndCleanup(true);
					MyIndex--;
					MyDetachAgain = false;
				}

				if (MyDetachAgain)
				{
					MyChild.RemoveFromParent();
				}
			}
		}

		private void UpdateBombs()
		{
			// Works like the beam check, but bombs attach to MyPlayerNode. Each bomb also leaves a
			// trail copy every 8 units, which fades over 1 s.
			for (var MyIndex = 0; MyIndex < MyBombs.Count; MyIndex++)
			{
				var MyChild = MyBombs[MyIndex];
				var MyDetachAgain = false;

				if (MyChild.Parent == null)
				{
					MyDetachAgain = true;
					MyPlayerNode.AddChild(MyChild);
				}

				if (CCPoint.Distance(MyChild.Position, MyChild.LastShadowPosition) > 8)
				{
					var MyShadow = new FireWorkSprite(MyChild.Texture, MyChild.TextureRect)
					{
						Scale = MyChild.Scale,
						Position = MyChild.Position,
						Opacity = (byte)(MyChild.Opacity/2)
					};

					MyPlayerNode.AddChild(MyShadow);

					var MyFade = new CCFadeTo(1f, 0);
					var MyScale = new CCScaleTo(1f, 0.1f);
					var MySpawn = new CCSpawn(MyFade, MyScale);
					var MyRemove = new CCCallFuncN(RemoveShadow);
					var MySequence = new CCSequence(MySpawn, MyRemove);

					MyShadow.RunAction(MySequence);

					MyChild.LastShadowPosition = MyChild.Position;
				}

				var MyPosition = new CCPoint((int) (MyChild.Position.X/MyLevelMap.TileWidth),
					(int) (MyLevelMap.Height - MyChild.Position.Y/MyLevelMap.TileHeight));
				var MyTileID = MyLevelForeLayer.GetTileAt(MyPosition);

				// A bomb reaching a border tile is destroyed and the index stepped back, and the
				// temporary detach is cancelled because the node is already gone.
				if ((MyTileID >= Tiles.Border_Gray && MyTileID <= Tiles.Border_Green) || (MyTileID >= Tiles.Border_Gray_Electric && MyTileID <= Tiles.Border_Red_Electric))
				{
					MyBombs.Remove(MyChild);
					MyChild.RemoveFromParentAndCleanup(true);
					MyIndex--;
					MyDetachAgain = false;
				}

				if (MyDetachAgain)
				{
					MyChild.RemoveFromParent();
				}
			}
		}
	}
}
