/*
 * Sets up a MonoGame game ticking 60 times a second and adds an AppDelegate component given its
 * graphics manager.
 */
using System;
using Microsoft.Xna.Framework;
using SuperAsqr;

namespace SuperAsqr_Android
{
	public class Game1 : Game
	{
		public Game1()
		{
			GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			// Integer division gives 10,000,000 / 60 = 166,666 ticks, about 16.67 ms per frame.
			TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

			Components.Add(new AppDelegate(this, graphics));
		}
	}
}
