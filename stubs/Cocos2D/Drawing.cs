// Stand-in for the Cocos2D-XNA engine: the renderer. It draws every visible node in scene order with a SpriteBatch:
// colour layers as filled rectangles, sprites as light placeholder rectangles (a pastel hue per image),
// labels as DejaVu Sans text.
using System;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cocos2D
{
	internal sealed class CCRenderer
	{
		private static readonly Color ClearColor = new Color(128, 128, 128);
		private const int GradientStrips = 24;

		private readonly GraphicsDevice MyDevice;
		private readonly SpriteBatch MyBatch;
		private readonly Texture2D MyPixel;

		public CCRenderer(GraphicsDevice device)
		{
			MyDevice = device;
			MyBatch = new SpriteBatch(device);
			MyPixel = new Texture2D(device, 1, 1);
			MyPixel.SetData(new[] { Color.White });
		}

		public void DrawFrame(CCNode scene, CCNode notificationNode)
		{
			MyDevice.Clear(ClearColor);
			float scaleX, scaleY, offsetX, offsetY;
			CCDrawManager.Viewport(out scaleX, out scaleY, out offsetX, out offsetY);
			CCSize design = CCDirector.SharedDirector.WinSize;
			// Design space (y up) to window pixels (y down).
			CCAffine screen = new CCAffine { A = scaleX, D = -scaleY, TX = offsetX, TY = offsetY + design.Height * scaleY };

			MyBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone);
			if (scene != null)
				Visit(scene, screen);
			if (notificationNode != null)
				Visit(notificationNode, screen);
			MyBatch.End();
		}

		private void Visit(CCNode node, CCAffine parentTransform)
		{
			if (!node.Visible)
				return;
			CCAffine transform = node.NodeToParentTransform().Then(parentTransform);
			var children = node.Children;
			int i = 0;
			for (; i < children.Count && children[i].ZOrder < 0; i++)
				Visit(children[i], transform);
			node.Draw(this, transform);
			for (; i < children.Count; i++)
				Visit(children[i], transform);
		}

		private static Color ToColor(CCColor3B color, byte opacity)
		{
			return new Color(color.R, color.G, color.B) * (opacity / 255f);
		}

		/// <summary>
		/// Splits a local-to-window transform into what SpriteBatch takes: the window position of a local point used as
		/// the top-left corner, the rotation, and the window pixels per local unit along x and (downwards) y.
		/// </summary>
		private static void Decompose(CCAffine t, CCRect rect, out Vector2 position, out float rotation, out Vector2 unitScale)
		{
			Vector2 xAxis = new Vector2(t.A, t.B);
			Vector2 yAxis = new Vector2(-t.C, -t.D);
			CCPoint corner = new CCPoint(rect.Origin.X, rect.Origin.Y + rect.Size.Height);
			if (xAxis.X * yAxis.Y - xAxis.Y * yAxis.X < 0)
			{
				// Mirrored: draw from the bottom-left corner with y running up instead.
				yAxis = -yAxis;
				corner = rect.Origin;
			}
			CCPoint p = t.Apply(corner);
			position = new Vector2(p.X, p.Y);
			rotation = (float)Math.Atan2(xAxis.Y, xAxis.X);
			unitScale = new Vector2(xAxis.Length(), yAxis.Length());
		}

		private void FillLocalRect(CCAffine t, CCRect rect, Color color)
		{
			if (rect.Size.Width == 0 || rect.Size.Height == 0 || color.A == 0)
				return;
			Vector2 position, unitScale;
			float rotation;
			Decompose(t, rect, out position, out rotation, out unitScale);
			Vector2 scale = new Vector2(unitScale.X * Math.Abs(rect.Size.Width), unitScale.Y * Math.Abs(rect.Size.Height));
			MyBatch.Draw(MyPixel, position, null, color, rotation, Vector2.Zero, scale, SpriteEffects.None, 0);
		}

		public void FillRect(CCAffine t, CCSize size, CCColor3B color, byte opacity)
		{
			FillLocalRect(t, new CCRect(0, 0, size.Width, size.Height), ToColor(color, opacity));
		}

		/// <summary>A placeholder for the missing image: a light rectangle tinted by the sprite's colour.</summary>
		public void FillSprite(CCAffine t, CCSize size, CCColor3B placeholder, CCColor3B tint, byte opacity)
		{
			CCColor3B color = new CCColor3B((byte)(placeholder.R * tint.R / 255), (byte)(placeholder.G * tint.G / 255), (byte)(placeholder.B * tint.B / 255));
			FillRect(t, size, color, opacity);
		}

		/// <summary>Strips of colour from start to end along the vector's main axis.</summary>
		public void FillGradient(CCAffine t, CCSize size, CCColor4B start, CCColor4B end, CCPoint vector, byte opacity)
		{
			bool horizontal = Math.Abs(vector.X) >= Math.Abs(vector.Y);
			bool reversed = horizontal ? vector.X < 0 : vector.Y > 0;
			for (int i = 0; i < GradientStrips; i++)
			{
				float u = (i + 0.5f) / GradientStrips;
				// Vertical strips count from the top, where a downward vector starts.
				float p = reversed ? 1 - u : u;
				CCRect rect = horizontal
					? new CCRect(size.Width * i / GradientStrips, 0, size.Width / GradientStrips, size.Height)
					: new CCRect(0, size.Height * (GradientStrips - i - 1) / GradientStrips, size.Width, size.Height / GradientStrips);
				Color color = new Color(
					(int)(start.R + (end.R - start.R) * p),
					(int)(start.G + (end.G - start.G) * p),
					(int)(start.B + (end.B - start.B) * p));
				float alpha = (start.A + (end.A - start.A) * p) / 255f * (opacity / 255f);
				FillLocalRect(t, rect, color * alpha);
			}
		}

		/// <summary>One line of label text whose top-left corner is at the local point.</summary>
		public void DrawText(CCAffine t, CCPoint topLeft, string text, CCColor3B color, byte opacity)
		{
			FontSystem system = CCFont.System;
			if (system == null || opacity == 0)
				return;
			Vector2 position, unitScale;
			float rotation;
			Decompose(t, new CCRect(topLeft.X, topLeft.Y, 0, 0), out position, out rotation, out unitScale);
			float pixelSize = CCLabelBMFont.FontSize * unitScale.Y;
			if (pixelSize < 1)
				return;
			// Renders near the on-screen size so small text stays sharp.
			int fontSize = (int)Math.Clamp(Math.Round(pixelSize), 4, 256);
			float k = CCLabelBMFont.FontSize / fontSize;
			lock (CCFont.Lock)
				system.GetFont(fontSize).DrawText(MyBatch, text, position, ToColor(color, opacity), rotation, Vector2.Zero, new Vector2(unitScale.X * k, unitScale.Y * k));
		}
	}
}
