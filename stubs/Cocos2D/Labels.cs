// Stand-in for the Cocos2D-XNA engine: bitmap-font labels. There is no Font.fnt; every label is laid out and drawn
// with DejaVu Sans through FontStashSharp. ContentSize is the text measured at a 64 px font size (several lines
// when the text contains '\n').
using System;
using System.Collections.Generic;
using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework;

namespace Cocos2D
{
	public class CCLabelBMFont : CCNode, ICCRGBA
	{
		internal const float FontSize = 64;

		private static readonly CCColor3B DefaultColor = new CCColor3B(32, 32, 32);

		private string MyText = string.Empty;
		private string[] MyLines = new string[0];
		private float[] MyLineWidths = new float[0];
		private CCTextAlignment MyAlignment = CCTextAlignment.Left;

		public CCLabelBMFont(string str, string fntFile)
		{
			AnchorPoint = new CCPoint(0.5f, 0.5f);
			FntFile = fntFile;
			SetString(str);
		}

		internal string FntFile { get; private set; }

		public string Text
		{
			get { return MyText; }
			set { SetString(value); }
		}

		public void SetString(string str)
		{
			MyText = str ?? string.Empty;
			MyLines = MyText.Replace("\r\n", "\n").Split('\n');
			MyLineWidths = new float[MyLines.Length];
			float width = 0;
			for (int i = 0; i < MyLines.Length; i++)
			{
				MyLineWidths[i] = CCFont.Measure(MyLines[i]);
				width = Math.Max(width, MyLineWidths[i]);
			}
			ContentSize = MyText.Length == 0 ? CCSize.Zero : new CCSize(width, CCFont.LineHeight * MyLines.Length);
		}

		public CCTextAlignment HorizontalAlignment
		{
			get { return MyAlignment; }
			set { MyAlignment = value; }
		}

		public byte Opacity { get; set; } = 255;

		public CCColor3B Color { get; set; } = DefaultColor;

		internal override void Draw(CCRenderer renderer, CCAffine worldTransform)
		{
			float width = ContentSize.Width;
			for (int i = 0; i < MyLines.Length; i++)
			{
				if (MyLines[i].Length == 0)
					continue;
				float x = 0;
				if (MyAlignment == CCTextAlignment.Center)
					x = (width - MyLineWidths[i]) / 2;
				else if (MyAlignment == CCTextAlignment.Right)
					x = width - MyLineWidths[i];
				// Top-left corner of the line in the label's space (y up).
				CCPoint topLeft = new CCPoint(x, ContentSize.Height - i * CCFont.LineHeight);
				renderer.DrawText(worldTransform, topLeft, MyLines[i], Color, Opacity);
			}
		}
	}

	/// <summary>DejaVu Sans through FontStashSharp; measuring needs no graphics device.</summary>
	internal static class CCFont
	{
		internal const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		/// <summary>FontStashSharp is not thread-safe: measuring and drawing take this lock.</summary>
		internal static readonly object Lock = new object();
		private static FontSystem MySystem;
		private static bool MyLoaded;

		/// <summary>The font system, or null when the font file is missing (then sizes are estimated and no text drawn).</summary>
		internal static FontSystem System
		{
			get
			{
				lock (Lock)
				{
					if (!MyLoaded)
					{
						MyLoaded = true;
						if (File.Exists(FontPath))
						{
							MySystem = new FontSystem();
							MySystem.AddFont(File.ReadAllBytes(FontPath));
						}
					}
					return MySystem;
				}
			}
		}

		internal static float LineHeight
		{
			get
			{
				FontSystem system = System;
				if (system == null)
					return CCLabelBMFont.FontSize * 1.2f;
				lock (Lock)
					return system.GetFont(CCLabelBMFont.FontSize).LineHeight;
			}
		}

		internal static float Measure(string line)
		{
			if (string.IsNullOrEmpty(line))
				return 0;
			FontSystem system = System;
			if (system == null)
				return line.Length * CCLabelBMFont.FontSize * 0.6f;
			lock (Lock)
				return system.GetFont(CCLabelBMFont.FontSize).MeasureString(line).X;
		}
	}
}
