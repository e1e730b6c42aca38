using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using Cocos2D;

namespace SuperAsqr
{
	/// <summary>
	/// An orthogonal Tiled (.tmx) map with CSV layer data: its tile layers as KTMXLayers (children
	/// at z 0 in file order), the map properties and the sizes. The first tileset gives the tile
	/// numbering (firstgid, columns); its image is replaced by the one passed to InitWithTMXFile.
	/// </summary>
	public class KTMXMap : CCNode
	{
		#region fields
		private Dictionary<string, KTMXLayer> MyLayers = new Dictionary<string, KTMXLayer>();
		private Dictionary<string, string> MyProperties = new Dictionary<string, string>();
		#endregion

		public KTMXMap()
		{
			AnchorPoint = CCPoint.Zero;
		}

		#region properties
		public Dictionary<string, KTMXLayer> Layers
		{
			get
			{
				return MyLayers;
			}
		}

		public Dictionary<string, string> Properties
		{
			get
			{
				return MyProperties;
			}
		}

		/// <summary>
		/// Width in tiles.
		/// </summary>
		public int Width { get; private set; }

		/// <summary>
		/// Height in tiles.
		/// </summary>
		public int Height { get; private set; }

		public float TileWidth { get; private set; }

		public float TileHeight { get; private set; }
		#endregion

		#region loading
		/// <summary>
		/// Loads the map file, found through the content search paths, drawing its tiles from
		/// tilesetImage.
		/// </summary>
		public bool InitWithTMXFile(string tmxFile, string tilesetImage)
		{
			XElement map = XDocument.Load(CCFileUtils.FullPathFromRelativePath(tmxFile)).Root;

			Width = ReadInt(map, "width", 0);
			Height = ReadInt(map, "height", 0);
			TileWidth = ReadInt(map, "tilewidth", 64);
			TileHeight = ReadInt(map, "tileheight", 64);
			ContentSize = new CCSize(Width * TileWidth, Height * TileHeight);
			ReadProperties(map, MyProperties);

			XElement tileset = map.Element("tileset");
			uint firstGid = (uint)ReadInt(tileset, "firstgid", 1);
			int columns = ReadInt(tileset, "columns", 10);

			CCTexture2D texture = CCTextureCache.SharedTextureCache.AddImage(tilesetImage);

			foreach (XElement layerElement in map.Elements("layer"))
			{
				string name = (string)layerElement.Attribute("name") ?? string.Empty;
				int width = ReadInt(layerElement, "width", Width);
				int height = ReadInt(layerElement, "height", Height);
				KTMXLayer layer = new KTMXLayer(name, width, height, TileWidth, TileHeight, texture, firstGid, columns);
				ReadProperties(layerElement, layer.Properties);
				string visible = (string)layerElement.Attribute("visible");
				layer.Visible = visible != "0";

				uint[] gids = ReadData(layerElement.Element("data"));
				for (int i = 0; i < gids.Length && i < width * height; i++)
				{
					if (gids[i] != 0)
					{
						layer.SetTileAt(new CCPoint(i % width, i / width), gids[i]);
					}
				}

				MyLayers[name] = layer;
				AddChild(layer, 0);
			}

			return true;
		}

		private static int ReadInt(XElement element, string attribute, int defaultValue)
		{
			XAttribute value = element.Attribute(attribute);
			return value == null ? defaultValue : int.Parse(value.Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// &lt;properties&gt;&lt;property name="" value=""/&gt;: a property without a value
		/// attribute holds its value as text.
		/// </summary>
		private static void ReadProperties(XElement element, Dictionary<string, string> properties)
		{
			XElement list = element.Element("properties");
			if (list == null)
			{
				return;
			}

			foreach (XElement property in list.Elements("property"))
			{
				string name = (string)property.Attribute("name");
				if (name != null)
				{
					properties[name] = (string)property.Attribute("value") ?? property.Value;
				}
			}
		}

		/// <summary>
		/// The layer's gids row by row, from CSV data.
		/// </summary>
		private static uint[] ReadData(XElement data)
		{
			return data.Value.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(number => uint.Parse(number, CultureInfo.InvariantCulture)).ToArray();
		}
		#endregion
	}
}
