// Stand-in for the Cocos2D-XNA engine: layers (touch-enabled), scenes, colour layers and gradient layers.
using System;

namespace Cocos2D
{
	/// <summary>
	/// A full-screen node positioned by its bottom-left corner. The parameterless constructor calls the virtual Init().
	/// With TouchEnabled it receives the touches nobody before it claimed while it is in the running scene.
	/// </summary>
	public class CCLayer : CCNode
	{
		private bool MyTouchEnabled;

		public CCLayer()
		{
			MyIgnoreAnchorPointForPosition = true;
			AnchorPoint = new CCPoint(0.5f, 0.5f);
			ContentSize = CCDirector.SharedDirector.WinSize;
			Init();
		}

		public bool TouchEnabled
		{
			get { return MyTouchEnabled; }
			set
			{
				if (MyTouchEnabled == value)
					return;
				MyTouchEnabled = value;
				if (MyRunning)
				{
					if (value)
						CCDirector.SharedDirector.TouchDispatcher.AddHandler(this);
					else
						CCDirector.SharedDirector.TouchDispatcher.RemoveHandler(this);
				}
			}
		}

		/// <summary>Return true to claim the touch (and get its Moved and Ended). The base claims every touch.</summary>
		public virtual bool TouchBegan(CCTouch touch)
		{
			return true;
		}

		public virtual void TouchMoved(CCTouch touch)
		{
		}

		public virtual void TouchEnded(CCTouch touch)
		{
		}

		public override void OnEnter()
		{
			if (MyTouchEnabled)
				CCDirector.SharedDirector.TouchDispatcher.AddHandler(this);
			base.OnEnter();
		}

		public override void OnExit()
		{
			CCDirector.SharedDirector.TouchDispatcher.RemoveHandler(this);
			base.OnExit();
		}
	}

	public class CCScene : CCLayer
	{
		public CCScene()
		{
		}
	}

	/// <summary>A layer drawn as a filled rectangle of its colour and opacity.</summary>
	public class CCLayerColor : CCLayer, ICCRGBA
	{
		public CCLayerColor()
		{
		}

		/// <summary>A full-screen layer of the colour.</summary>
		public CCLayerColor(CCColor4B color)
		{
			InitWithColor(color, CCDirector.SharedDirector.WinSize.Width, CCDirector.SharedDirector.WinSize.Height);
		}

		public CCLayerColor(CCColor4B color, float width, float height)
		{
			InitWithColor(color, width, height);
		}

		/// <summary>The default is a transparent full-screen layer.</summary>
		public override bool Init()
		{
			return InitWithColor(new CCColor4B(0, 0, 0, 0), CCDirector.SharedDirector.WinSize.Width, CCDirector.SharedDirector.WinSize.Height);
		}

		public virtual bool InitWithColor(CCColor4B color, float width, float height)
		{
			Color = new CCColor3B(color.R, color.G, color.B);
			Opacity = color.A;
			ContentSize = new CCSize(width, height);
			return true;
		}

		public byte Opacity { get; set; }

		public CCColor3B Color { get; set; }

		internal override void Draw(CCRenderer renderer, CCAffine worldTransform)
		{
			renderer.FillRect(worldTransform, ContentSize, Color, Opacity);
		}
	}

	/// <summary>A colour layer whose colour runs from start to end along the vector.</summary>
	public class CCLayerGradient : CCLayerColor
	{
		private CCColor4B MyStart;
		private CCColor4B MyEnd;
		private CCPoint MyVector;

		public CCLayerGradient(CCColor4B start, CCColor4B end, CCPoint vector) : base(new CCColor4B(start.R, start.G, start.B, 255))
		{
			MyStart = start;
			MyEnd = end;
			MyVector = vector;
		}

		internal override void Draw(CCRenderer renderer, CCAffine worldTransform)
		{
			renderer.FillGradient(worldTransform, ContentSize, MyStart, MyEnd, MyVector, Opacity);
		}
	}
}
