using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

using Cocos2D;

namespace SuperAsqr
{
	/// <summary>
	/// An orthogonal Tiled (.tmx) map: its tile layers as KTMXLayers (children at z 0 in file
	/// order), the map properties and the sizes. The first tileset gives the tile numbering; its
	/// image is replaced by the one passed to InitWithTMXFile.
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
			uint firstGid = 1;
			int columns = 0;
			float tilesetTileWidth = TileWidth;
			float tilesetTileHeight = TileHeight;
			float spacing = 0;
			float margin = 0;
			if (tileset != null)
			{
				firstGid = (uint)ReadInt(tileset, "firstgid", 1);
				tilesetTileWidth = ReadInt(tileset, "tilewidth", (int)TileWidth);
				tilesetTileHeight = ReadInt(tileset, "tileheight", (int)TileHeight);
				spacing = ReadInt(tileset, "spacing", 0);
				margin = ReadInt(tileset, "margin", 0);
				columns = ReadInt(tileset, "columns", 0);
				XElement image = tileset.Element("image");
				if (columns == 0 && image != null && image.Attribute("width") != null)
				{
					columns = (int)((ReadInt(image, "width", 0) - 2 * margin + spacing) / (tilesetTileWidth + spacing));
				}
			}

			CCTexture2D texture = CCTextureCache.SharedTextureCache.AddImage(tilesetImage);

			foreach (XElement layerElement in map.Elements("layer"))
			{
				string name = (string)layerElement.Attribute("name") ?? string.Empty;
				int width = ReadInt(layerElement, "width", Width);
				int height = ReadInt(layerElement, "height", Height);
				KTMXLayer layer = new KTMXLayer(name, width, height, TileWidth, TileHeight, texture,
					firstGid, columns, tilesetTileWidth, tilesetTileHeight, spacing, margin);
				ReadProperties(layerElement, layer.Properties);
				string visible = (string)layerElement.Attribute("visible");
				layer.Visible = visible != "0";

				uint[] gids = ReadData(layerElement.Element("data"), width * height);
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
		/// The layer's gids row by row: CSV, base64 (plain, gzip or zlib) or &lt;tile gid=""/&gt;
		/// elements.
		/// </summary>
		private static uint[] ReadData(XElement data, int count)
		{
			if (data == null)
			{
				return new uint[0];
			}

			string encoding = (string)data.Attribute("encoding");
			if (encoding == "csv")
			{
				return data.Value.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(number => uint.Parse(number, CultureInfo.InvariantCulture)).ToArray();
			}

			if (encoding == "base64")
			{
				byte[] bytes = Convert.FromBase64String(data.Value.Trim());
				string compression = (string)data.Attribute("compression");
				if (compression == "gzip" || compression == "zlib")
				{
					using (MemoryStream input = new MemoryStream(bytes))
					using (Stream unpacked = compression == "gzip" ? (Stream)new GZipStream(input, CompressionMode.Decompress) : new ZLibStream(input, CompressionMode.Decompress))
					using (MemoryStream output = new MemoryStream())
					{
						unpacked.CopyTo(output);
						bytes = output.ToArray();
					}
				}

				uint[] gids = new uint[bytes.Length / 4];
				for (int i = 0; i < gids.Length; i++)
				{
					gids[i] = BitConverter.ToUInt32(bytes, i * 4);
				}
				return gids;
			}

			return data.Elements("tile").Select(tile => uint.Parse((string)tile.Attribute("gid") ?? "0", CultureInfo.InvariantCulture)).ToArray();
		}
		#endregion
	}
}
