// Stand-in for the Cocos2D-XNA engine: the application (a MonoGame DrawableGameComponent that feeds the mouse as a
// finger, runs the director every frame and draws the scene) and the draw manager (display and design resolution).
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Cocos2D
{
	public class CCApplication : DrawableGameComponent
	{
		public static CCApplication s_pSharedApplication;

		private CCRenderer MyRenderer;
		private bool MyMouseDown;
		private CCPoint MyLastTouch;

		public CCApplication(Game game, GraphicsDeviceManager graphics) : base(game)
		{
			s_pSharedApplication = this;
			CCDirector.SharedDirector.MarkGameThread();
			game.Activated += (sender, e) => ApplicationWillEnterForeground();
			game.Deactivated += (sender, e) => ApplicationDidEnterBackground();
		}

		public virtual bool InitInstance()
		{
			return true;
		}

		public virtual bool ApplicationDidFinishLaunching()
		{
			return true;
		}

		public virtual void ApplicationDidEnterBackground()
		{
		}

		public virtual void ApplicationWillEnterForeground()
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			CCSdlMouse.Install();
			if (InitInstance())
				ApplicationDidFinishLaunching();
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			MyRenderer = new CCRenderer(GraphicsDevice);
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			FeedMouse();
			CCDirector.SharedDirector.MainLoop((float)gameTime.ElapsedGameTime.TotalSeconds);
		}

		/// <summary>
		/// The left mouse button is the finger: window pixels become design pixels with y up. Button events come from
		/// SDL when possible, so a click shorter than a frame still makes a touch; otherwise the mouse is polled.
		/// </summary>
		private void FeedMouse()
		{
			CCTouchDispatcher dispatcher = CCDirector.SharedDirector.TouchDispatcher;
			if (CCSdlMouse.IsInstalled)
			{
				CCSdlMouse.MouseEvent e;
				while (CCSdlMouse.Events.TryDequeue(out e))
				{
					CCPoint point = CCDrawManager.WindowToDesign(e.X, e.Y);
					if (e.Kind == CCSdlMouse.Down && !MyMouseDown)
						dispatcher.TouchBegan(point);
					else if (e.Kind == CCSdlMouse.Motion && MyMouseDown && point != MyLastTouch)
						dispatcher.TouchMoved(point);
					else if (e.Kind == CCSdlMouse.Up && MyMouseDown)
						dispatcher.TouchEnded(point);
					else
						continue;
					MyMouseDown = e.Kind != CCSdlMouse.Up;
					MyLastTouch = point;
				}
				return;
			}

			MouseState mouse = Mouse.GetState();
			bool down = mouse.LeftButton == ButtonState.Pressed;
			CCPoint location = CCDrawManager.WindowToDesign(mouse.X, mouse.Y);
			if (down && !MyMouseDown)
			{
				bool inside = mouse.X >= 0 && mouse.Y >= 0 && mouse.X < GraphicsDevice.PresentationParameters.BackBufferWidth
					&& mouse.Y < GraphicsDevice.PresentationParameters.BackBufferHeight;
				if (!inside)
					return;
				dispatcher.TouchBegan(location);
			}
			else if (down && MyMouseDown)
			{
				if (location != MyLastTouch)
					dispatcher.TouchMoved(location);
			}
			else if (!down && MyMouseDown)
				dispatcher.TouchEnded(location);
			MyMouseDown = down;
			MyLastTouch = location;
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			MyRenderer.DrawFrame(CCDirector.SharedDirector.RunningScene, CCDirector.SharedDirector.NotificationNode);
		}
	}

	/// <summary>Records SDL's left-button and motion events (window pixels) through an SDL event watch.</summary>
	internal static class CCSdlMouse
	{
		public const int Motion = 0x400, Down = 0x401, Up = 0x402;

		public struct MouseEvent
		{
			public int Kind, X, Y;
		}

		// Kept in a field so the collector leaves the callback that SDL holds.
		private static readonly MonoGameSdl.EventFilter MyWatch = OnEvent;

		public static readonly ConcurrentQueue<MouseEvent> Events = new ConcurrentQueue<MouseEvent>();

		public static bool IsInstalled { get; private set; }

		public static void Install()
		{
			if (IsInstalled || !OperatingSystem.IsLinux())
				return;
			try
			{
				IntPtr sdl = MonoGameSdl.Library;
				if (sdl == IntPtr.Zero)
					return;
				MonoGameSdl.Watch(sdl, MyWatch);
				IsInstalled = true;
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
			}
		}

		/// <summary>
		/// SDL_MouseMotionEvent and SDL_MouseButtonEvent: the type at byte 0, the button at byte 16 (button events),
		/// the button mask at byte 16 (motion), x and y at bytes 20 and 24.
		/// </summary>
		private static int OnEvent(IntPtr userData, IntPtr sdlEvent)
		{
			int type = Marshal.ReadInt32(sdlEvent, 0);
			bool left = type == Motion ? (Marshal.ReadInt32(sdlEvent, 16) & 1) != 0 : Marshal.ReadByte(sdlEvent, 16) == 1;
			if ((type == Motion || type == Down || type == Up) && left)
				Events.Enqueue(new MouseEvent { Kind = type, X = Marshal.ReadInt32(sdlEvent, 20), Y = Marshal.ReadInt32(sdlEvent, 24) });
			return 1;
		}
	}

	public static class CCDrawManager
	{
		private static GraphicsDeviceManager MyGraphics;

		public static GraphicsDevice GraphicsDevice
		{
			get { return MyGraphics != null ? MyGraphics.GraphicsDevice : null; }
		}

		internal static CCResolutionPolicy ResolutionPolicy { get; private set; } = CCResolutionPolicy.ShowAll;

		public static void InitializeDisplay(Game game, GraphicsDeviceManager graphics, DisplayOrientation supportedOrientations)
		{
			MyGraphics = graphics;
			graphics.SupportedOrientations = supportedOrientations;
		}

		/// <summary>Sets the coordinate space of the game (CCDirector.WinSize); it is fitted into the window.</summary>
		public static void SetDesignResolutionSize(float width, float height, CCResolutionPolicy resolutionPolicy)
		{
			CCDirector.SharedDirector.WinSize = new CCSize(width, height);
			ResolutionPolicy = resolutionPolicy;
		}

		/// <summary>The back buffer size, or the design size when there is no device.</summary>
		private static void BackBuffer(out float width, out float height)
		{
			GraphicsDevice device = GraphicsDevice;
			CCSize design = CCDirector.SharedDirector.WinSize;
			width = device != null ? device.PresentationParameters.BackBufferWidth : design.Width;
			height = device != null ? device.PresentationParameters.BackBufferHeight : design.Height;
		}

		/// <summary>Scale and offset that map design pixels into the window for the resolution policy.</summary>
		internal static void Viewport(out float scaleX, out float scaleY, out float offsetX, out float offsetY)
		{
			CCSize design = CCDirector.SharedDirector.WinSize;
			float width, height;
			BackBuffer(out width, out height);
			scaleX = width / design.Width;
			scaleY = height / design.Height;
			if (ResolutionPolicy == CCResolutionPolicy.ShowAll)
				scaleX = scaleY = Math.Min(scaleX, scaleY);
			else if (ResolutionPolicy == CCResolutionPolicy.NoBorder)
				scaleX = scaleY = Math.Max(scaleX, scaleY);
			offsetX = (width - design.Width * scaleX) / 2;
			offsetY = (height - design.Height * scaleY) / 2;
		}

		internal static CCPoint WindowToDesign(float x, float y)
		{
			float scaleX, scaleY, offsetX, offsetY;
			Viewport(out scaleX, out scaleY, out offsetX, out offsetY);
			CCSize design = CCDirector.SharedDirector.WinSize;
			return new CCPoint((x - offsetX) / scaleX, design.Height - (y - offsetY) / scaleY);
		}
	}
}
