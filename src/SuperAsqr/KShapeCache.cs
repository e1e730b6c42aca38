using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

using Cocos2D;

using Microsoft.Xna.Framework;

namespace SuperAsqr
{
	/// <summary>
	/// Collision shapes by name, read from an XML body list:
	/// &lt;bodydef&gt;&lt;bodies&gt;&lt;body name="Box"&gt;&lt;fixture&gt;&lt;polygon&gt;x,y x,y ...&lt;/polygon&gt;...
	/// Each polygon is one convex part, in points relative to the sprite's centre with y up.
	/// </summary>
	public class KShapeCache
	{
		private static KShapeCache MySharedShapeCache;
		private static readonly List<List<CCPoint>> MyNoShape = new List<List<CCPoint>>();

		private Dictionary<string, List<List<CCPoint>>> MyShapes = new Dictionary<string, List<List<CCPoint>>>();

		public static KShapeCache SharedShapeCache
		{
			get
			{
				if (MySharedShapeCache == null)
				{
					MySharedShapeCache = new KShapeCache();
				}
				return MySharedShapeCache;
			}
		}

		/// <summary>
		/// Reads every body of the file. A body already known under the same name is replaced,
		/// so loading the same file again is harmless.
		/// </summary>
		public void AddShapesFromFile(string path)
		{
			XDocument document;
			using (Stream stream = TitleContainer.OpenStream(path))
			{
				document = XDocument.Load(stream);
			}

			foreach (XElement body in document.Descendants("body"))
			{
				string name = (string)body.Attribute("name");
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}

				List<List<CCPoint>> polygons = new List<List<CCPoint>>();
				foreach (XElement polygon in body.Descendants("polygon"))
				{
					polygons.Add(ParsePoints(polygon.Value));
				}

				MyShapes[name] = polygons;
			}
		}

		/// <summary>
		/// The polygons of a body, or an empty list for a name that has no body (no collision).
		/// </summary>
		public List<List<CCPoint>> ShapeFromKey(string key)
		{
			List<List<CCPoint>> polygons;
			if (key != null && MyShapes.TryGetValue(key, out polygons))
			{
				return polygons;
			}
			return MyNoShape;
		}

		/// <summary>
		/// "x,y x,y ..." (commas and white space both separate numbers) into points.
		/// </summary>
		private static List<CCPoint> ParsePoints(string text)
		{
			string[] numbers = text.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			List<CCPoint> points = new List<CCPoint>();
			for (int i = 0; i + 1 < numbers.Length; i += 2)
			{
				points.Add(new CCPoint(float.Parse(numbers[i], CultureInfo.InvariantCulture), float.Parse(numbers[i + 1], CultureInfo.InvariantCulture)));
			}
			return points;
		}
	}
}
