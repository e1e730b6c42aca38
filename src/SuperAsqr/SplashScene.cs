/*
 * Builds a light-grey backdrop and a centred, half-scale caption, then drives the whole scene with
 * one action sequence: 1 s fade-in, 1.5 s hold, 0.5 s fade-out.
 */
using Cocos2D;

namespace SuperAsqr
{
	/// <summary>
	/// The first scene: the "presents" caption fades in and out, then the menu scene follows.
	/// </summary>
	public class SplashScene : CCScene
	{
		public SplashScene()
		{
			CCSize screenSize = CCDirector.SharedDirector.WinSize;

			AddChild(new CCLayerColor(new CCColor4B(246, 246, 246, 255)));

			CCLabelBMFont presentsLabel = new CCLabelBMFont(Translation.Sentences[SentenceDefinitions.Presents], "Font.fnt");
			presentsLabel.AnchorPoint = new CCPoint(0.5f, 0.5f);
			presentsLabel.Scale = 0.5f;
			presentsLabel.Position = new CCPoint(screenSize.Width / 2f, screenSize.Height / 2f);
			// Starts invisible so that the fade-in begins from nothing.
			presentsLabel.Opacity = 0;
			AddChild(presentsLabel);

			// The callback runs only after the fade-out ends, 3 s in, and the menu scene replaces
			// this one then.
			presentsLabel.RunAction(new CCSequence(new CCFadeIn(1f), new CCDelayTime(1.5f), new CCFadeOut(0.5f), new CCCallFuncN(MoveToMenuScene)));
		}

		private void MoveToMenuScene(CCNode sender)
		{
			CCDirector.SharedDirector.ReplaceScene(new MenuScene());
		}
	}
}
