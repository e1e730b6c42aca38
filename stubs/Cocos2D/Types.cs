// Stand-in for the Cocos2D-XNA engine: value types (points, sizes, rectangles, colours), enums and math helpers.
using System;

namespace Cocos2D
{
	public struct CCPoint : IEquatable<CCPoint>
	{
		public static readonly CCPoint Zero = new CCPoint(0, 0);

		public float X;
		public float Y;

		public CCPoint(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length
		{
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}

		/// <summary>Makes this point unit length in place; a zero point stays zero.</summary>
		public void Normalize()
		{
			float length = Length;
			if (length > 0)
			{
				X /= length;
				Y /= length;
			}
		}

		public static float DotProduct(CCPoint a, CCPoint b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static float Distance(CCPoint a, CCPoint b)
		{
			return (a - b).Length;
		}

		/// <summary>Rotates v about pivot by angle radians, counter-clockwise for positive angles.</summary>
		public static CCPoint RotateByAngle(CCPoint v, CCPoint pivot, float angle)
		{
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			float x = v.X - pivot.X;
			float y = v.Y - pivot.Y;
			return new CCPoint(x * cos - y * sin + pivot.X, x * sin + y * cos + pivot.Y);
		}

		public static CCPoint operator +(CCPoint a, CCPoint b) { return new CCPoint(a.X + b.X, a.Y + b.Y); }
		public static CCPoint operator -(CCPoint a, CCPoint b) { return new CCPoint(a.X - b.X, a.Y - b.Y); }
		public static CCPoint operator -(CCPoint a) { return new CCPoint(-a.X, -a.Y); }
		public static CCPoint operator *(CCPoint a, float f) { return new CCPoint(a.X * f, a.Y * f); }
		public static CCPoint operator /(CCPoint a, float f) { return new CCPoint(a.X / f, a.Y / f); }
		public static bool operator ==(CCPoint a, CCPoint b) { return a.Equals(b); }
		public static bool operator !=(CCPoint a, CCPoint b) { return !a.Equals(b); }

		public bool Equals(CCPoint other) { return X == other.X && Y == other.Y; }
		public override bool Equals(object obj) { return obj is CCPoint && Equals((CCPoint)obj); }
		public override int GetHashCode() { return HashCode.Combine(X, Y); }
		public override string ToString() { return string.Format("({0}, {1})", X, Y); }
	}

	public struct CCSize : IEquatable<CCSize>
	{
		public static readonly CCSize Zero = new CCSize(0, 0);

		public float Width;
		public float Height;

		public CCSize(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public static bool operator ==(CCSize a, CCSize b) { return a.Equals(b); }
		public static bool operator !=(CCSize a, CCSize b) { return !a.Equals(b); }

		public bool Equals(CCSize other) { return Width == other.Width && Height == other.Height; }
		public override bool Equals(object obj) { return obj is CCSize && Equals((CCSize)obj); }
		public override int GetHashCode() { return HashCode.Combine(Width, Height); }
		public override string ToString() { return string.Format("[{0} x {1}]", Width, Height); }
	}

	public struct CCRect : IEquatable<CCRect>
	{
		public CCPoint Origin;
		public CCSize Size;

		public CCRect(float x, float y, float width, float height)
		{
			Origin = new CCPoint(x, y);
			Size = new CCSize(width, height);
		}

		internal float MinX { get { return Math.Min(Origin.X, Origin.X + Size.Width); } }
		internal float MaxX { get { return Math.Max(Origin.X, Origin.X + Size.Width); } }
		internal float MinY { get { return Math.Min(Origin.Y, Origin.Y + Size.Height); } }
		internal float MaxY { get { return Math.Max(Origin.Y, Origin.Y + Size.Height); } }

		/// <summary>Inclusive of all four edges.</summary>
		public bool ContainsPoint(CCPoint point)
		{
			return point.X >= MinX && point.X <= MaxX && point.Y >= MinY && point.Y <= MaxY;
		}

		/// <summary>Inclusive: rectangles that only touch, or have zero width, still intersect.</summary>
		public bool IntersectsRect(CCRect rect)
		{
			return !(MaxX < rect.MinX || rect.MaxX < MinX || MaxY < rect.MinY || rect.MaxY < MinY);
		}

		public static bool operator ==(CCRect a, CCRect b) { return a.Equals(b); }
		public static bool operator !=(CCRect a, CCRect b) { return !a.Equals(b); }

		public bool Equals(CCRect other) { return Origin.Equals(other.Origin) && Size.Equals(other.Size); }
		public override bool Equals(object obj) { return obj is CCRect && Equals((CCRect)obj); }
		public override int GetHashCode() { return HashCode.Combine(Origin, Size); }
		public override string ToString() { return string.Format("{{{0}, {1}}}", Origin, Size); }
	}

	public struct CCColor3B : IEquatable<CCColor3B>
	{
		internal static readonly CCColor3B White = new CCColor3B(255, 255, 255);

		public byte R;
		public byte G;
		public byte B;

		public CCColor3B(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}

		public bool Equals(CCColor3B other) { return R == other.R && G == other.G && B == other.B; }
		public override bool Equals(object obj) { return obj is CCColor3B && Equals((CCColor3B)obj); }
		public override int GetHashCode() { return HashCode.Combine(R, G, B); }
		public override string ToString() { return string.Format("({0}, {1}, {2})", R, G, B); }
	}

	public struct CCColor4B : IEquatable<CCColor4B>
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public CCColor4B(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public bool Equals(CCColor4B other) { return R == other.R && G == other.G && B == other.B && A == other.A; }
		public override bool Equals(object obj) { return obj is CCColor4B && Equals((CCColor4B)obj); }
		public override int GetHashCode() { return HashCode.Combine(R, G, B, A); }
		public override string ToString() { return string.Format("({0}, {1}, {2}, {3})", R, G, B, A); }
	}

	public enum CCTextAlignment
	{
		Left,
		Center,
		Right
	}

	public enum CCResolutionPolicy
	{
		ExactFit,
		NoBorder,
		ShowAll
	}

	public enum CCDirectorProjection
	{
		Projection2D,
		Projection3D
	}

	public static class CCRandom
	{
		private static readonly Random MyRandom = new Random();

		/// <summary>A value in [0, max).</summary>
		public static int Next(int max)
		{
			lock (MyRandom)
				return MyRandom.Next(max);
		}

		public static double NextDouble()
		{
			lock (MyRandom)
				return MyRandom.NextDouble();
		}
	}

	public static class CCMathHelper
	{
		public static float ToRadians(float degrees)
		{
			return degrees * (float)Math.PI / 180f;
		}

		public static float ToDegrees(float radians)
		{
			return radians * 180f / (float)Math.PI;
		}
	}

	/// <summary>
	/// Affine transform of the scene graph: x' = A*x + C*y + TX, y' = B*x + D*y + TY.
	/// </summary>
	internal struct CCAffine
	{
		public float A, B, C, D, TX, TY;

		public static readonly CCAffine Identity = new CCAffine { A = 1, D = 1 };

		public CCPoint Apply(CCPoint p)
		{
			return new CCPoint(A * p.X + C * p.Y + TX, B * p.X + D * p.Y + TY);
		}

		/// <summary>First this, then outer.</summary>
		public CCAffine Then(CCAffine o)
		{
			return new CCAffine
			{
				A = o.A * A + o.C * B,
				B = o.B * A + o.D * B,
				C = o.A * C + o.C * D,
				D = o.B * C + o.D * D,
				TX = o.A * TX + o.C * TY + o.TX,
				TY = o.B * TX + o.D * TY + o.TY
			};
		}

		public CCAffine Invert()
		{
			float det = A * D - B * C;
			if (det == 0)
				return Identity;
			float inv = 1f / det;
			return new CCAffine
			{
				A = D * inv,
				B = -B * inv,
				C = -C * inv,
				D = A * inv,
				TX = (C * TY - D * TX) * inv,
				TY = (B * TX - A * TY) * inv
			};
		}
	}
}
