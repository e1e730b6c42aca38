using System.Collections.Generic;

using Cocos2D;

namespace SuperAsqr
{
	/// <summary>
	/// One tile layer of a KTMXMap: a KTileSprite for every non-empty cell, centred in its cell.
	/// Cells are (column, row) with rows counted from the top, as in Tiled; cell (x, y) is drawn at
	/// ((x + 0.5) * TileWidth, (Height - y - 0.5) * TileHeight) with z-order x + y * Width.
	/// </summary>
	public class KTMXLayer : CCNode
	{
		#region Tiled gid flags
		private const uint FlippedHorizontally = 0x80000000;
		private const uint FlippedVertically = 0x40000000;
		private const uint FlippedDiagonally = 0x20000000;
		private const uint FlagMask = FlippedHorizontally | FlippedVertically | FlippedDiagonally;
		#endregion

		#region fields
		private KTileSprite[] MyTiles;
		private KTMXLayerDelegate MyDelegate;
		private Dictionary<string, string> MyProperties = new Dictionary<string, string>();
		private float MyTileWidth;
		private float MyTileHeight;
		private uint MyFirstGid;
		private int MyColumns;
		#endregion

		/// <summary>
		/// An empty layer of width x height cells. The tileset is laid out in rows of columns tiles
		/// of the tile size, starting with firstGid.
		/// </summary>
		public KTMXLayer(string name, int width, int height, float tileWidth, float tileHeight, CCTexture2D texture, uint firstGid, int columns)
		{
			Name = name;
			Width = width;
			Height = height;
			Texture = texture;
			MyTileWidth = tileWidth;
			MyTileHeight = tileHeight;
			MyFirstGid = firstGid;
			MyColumns = columns;
			MyTiles = new KTileSprite[width * height];

			AnchorPoint = CCPoint.Zero;
			Position = CCPoint.Zero;
			ContentSize = new CCSize(width * tileWidth, height * tileHeight);

			ScheduleUpdate();
		}

		#region properties
		/// <summary>
		/// Width in tiles.
		/// </summary>
		public int Width { get; private set; }

		/// <summary>
		/// Height in tiles.
		/// </summary>
		public int Height { get; private set; }

		public CCTexture2D Texture { get; private set; }

		public Dictionary<string, string> Properties
		{
			get
			{
				return MyProperties;
			}
		}
		#endregion

		#region methods
		public void SetDelegate(KTMXLayerDelegate layerDelegate)
		{
			MyDelegate = layerDelegate;
		}

		/// <summary>
		/// The gid at the cell without its flip bits; 0 for an empty cell or one outside the layer.
		/// </summary>
		public uint GetTileAt(CCPoint pos)
		{
			KTileSprite tile = GetTileSpriteAt(pos);
			return tile == null ? 0 : tile.TileNo;
		}

		/// <summary>
		/// The sprite of the cell, or null for an empty cell or one outside the layer.
		/// </summary>
		public KTileSprite GetTileSpriteAt(CCPoint pos)
		{
			int index = IndexOf(pos);
			return index < 0 ? null : MyTiles[index];
		}

		/// <summary>
		/// Gid 0 removes the cell's sprite. On an occupied cell the same sprite is kept (with its
		/// properties and actions) and only shows the new gid; an empty cell gets a new sprite.
		/// The gid may carry Tiled's flip bits.
		/// </summary>
		public void SetTileAt(CCPoint pos, uint gid)
		{
			int index = IndexOf(pos);
			if (index < 0)
			{
				return;
			}

			KTileSprite tile = MyTiles[index];
			if ((gid & ~FlagMask) == 0)
			{
				if (tile != null)
				{
					MyTiles[index] = null;
					if (tile.Parent != null)
					{
						tile.RemoveFromParentAndCleanup(true);
					}
				}
				return;
			}

			if (tile != null)
			{
				tile.TileNo = gid & ~FlagMask;
				tile.TextureRect = GetRectForTileNo(tile.TileNo);
				return;
			}

			int x = (int)pos.X;
			int y = (int)pos.Y;
			tile = new KTileSprite(Texture, GetRectForTileNo(gid & ~FlagMask));
			tile.TileNo = gid & ~FlagMask;
			tile.TileLocation = new CCPoint(x, y);
			tile.AnchorPoint = new CCPoint(0.5f, 0.5f);
			tile.Position = new CCPoint((x + 0.5f) * MyTileWidth, (Height - y - 0.5f) * MyTileHeight);
			tile.LastShadowPosition = tile.Position;
			ApplyFlags(tile, gid);
			MyTiles[index] = tile;
			AddChild(tile, x + y * Width);
		}

		/// <summary>
		/// The rectangle of a gid (without flip bits) in the tileset texture.
		/// </summary>
		public CCRect GetRectForTileNo(uint gid)
		{
			int id = (int)((gid & ~FlagMask) - MyFirstGid);
			if (id < 0)
			{
				id = 0;
			}
			int column = id % MyColumns;
			int row = id / MyColumns;
			return new CCRect(column * MyTileWidth, row * MyTileHeight, MyTileWidth, MyTileHeight);
		}

		/// <summary>
		/// Reports every tile in the layer to the delegate each frame.
		/// </summary>
		public override void Update(float dt)
		{
			if (MyDelegate == null)
			{
				return;
			}

			for (int i = 0; i < MyTiles.Length; i++)
			{
				KTileSprite tile = MyTiles[i];
				if (tile != null && tile.Parent == this)
				{
					MyDelegate.OnUpdateTile(tile);
				}
			}
		}

		private int IndexOf(CCPoint pos)
		{
			int x = (int)pos.X;
			int y = (int)pos.Y;
			if (pos.X < 0 || pos.Y < 0 || x >= Width || y >= Height)
			{
				return -1;
			}
			return x + y * Width;
		}

		/// <summary>
		/// Tiled's flags: the diagonal flip (swapping x and y) comes first, then the horizontal and
		/// vertical ones. With the diagonal flag the tile turns a quarter (clockwise is positive).
		/// </summary>
		private static void ApplyFlags(KTileSprite tile, uint gid)
		{
			bool horizontal = (gid & FlippedHorizontally) != 0;
			bool vertical = (gid & FlippedVertically) != 0;

			if ((gid & FlippedDiagonally) != 0)
			{
				if (horizontal && !vertical)
				{
					tile.Rotation = 90;
				}
				else if (vertical && !horizontal)
				{
					tile.Rotation = 270;
				}
				else if (horizontal && vertical)
				{
					tile.Rotation = 90;
					tile.FlipX = true;
				}
				else
				{
					tile.Rotation = 270;
					tile.FlipX = true;
				}
			}
			else
			{
				tile.FlipX = horizontal;
				tile.FlipY = vertical;
			}
		}
		#endregion
	}
}
