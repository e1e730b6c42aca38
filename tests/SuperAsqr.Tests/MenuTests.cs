using System.Linq;
using Cocos2D;
using CocosDenshion;
using Xunit;

namespace SuperAsqr.Tests
{
	public class MenuTests
	{
		private static string Sentence(SentenceDefinitions sentence)
		{
			return Translation.Sentences[sentence];
		}

		[Fact]
		public void StartShowsSplashThenTitleAndATapOpensTheMainMenu()
		{
			using (App app = App.Start())
			{
				app.Run(App.Frame * 2);
				Assert.IsType<SplashScene>(app.Scene);
				Assert.Contains(Sentence(SentenceDefinitions.Presents), app.VisibleTexts());

				app.RunUntil(() => app.Scene is MenuScene);
				app.Run(5f);
				Assert.Empty(app.VisibleButtons());

				app.Tap(new CCPoint(540, 900));
				app.Run(1.5f);
				Assert.Equal(new[] { "Play", "Settings", "Store" }, app.VisibleButtons().OrderBy(text => text));
			}
		}

		[Fact]
		public void MusicAndSoundToggleAndStaySoAfterARestart()
		{
			App app = App.Start();
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Settings));

			string musicOn = Sentence(SentenceDefinitions.Music) + " : " + Sentence(SentenceDefinitions.On);
			string musicOff = Sentence(SentenceDefinitions.Music) + " : " + Sentence(SentenceDefinitions.Off);
			string soundOff = Sentence(SentenceDefinitions.Sound) + " : " + Sentence(SentenceDefinitions.Off);
			Assert.True(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());

			app.TapButton(musicOn);
			app.TapButton(Sentence(SentenceDefinitions.Sound) + " : " + Sentence(SentenceDefinitions.On));
			Assert.NotNull(app.FindButton(musicOff));
			Assert.NotNull(app.FindButton(soundOff));
			Assert.False(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());

			app = app.Restart();
			Assert.False(GameState.PlayMusic);
			Assert.False(GameState.PlaySound);
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Settings));
			Assert.NotNull(app.FindButton(musicOff));
			Assert.NotNull(app.FindButton(soundOff));
			Assert.False(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());
			app.Dispose();
		}
	}
}
