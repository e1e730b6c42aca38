using System.Collections.Generic;

using Cocos2D;

namespace SuperAsqr
{
	/// <summary>
	/// One tile of a KTMXLayer, or a moving copy of one. TileNo is the gid without the flip bits
	/// and TileLocation the cell (column, row counted from the top).
	/// </summary>
	public class KTileSprite : CollisionSprite
	{
		private Dictionary<string, object> MyProperties = new Dictionary<string, object>();

		public KTileSprite(CCTexture2D texture, CCRect rect) : base(texture, rect)
		{
			Visibility = true;
		}

		public uint TileNo { get; set; }

		public CCPoint TileLocation { get; set; }

		/// <summary>
		/// Values the game keeps on the tile, e.g. MineDuration (float), DoorData (string),
		/// MovementData (List&lt;string&gt;).
		/// </summary>
		public Dictionary<string, object> Properties
		{
			get
			{
				return MyProperties;
			}
		}

		public CCPoint LastShadowPosition { get; set; }

		/// <summary>
		/// The id of a looping sound the tile started, so that it can be stopped again.
		/// </summary>
		public int SoundId { get; set; }

		/// <summary>
		/// A flag of the game's own, apart from Visible: power-up tiles are marked false while
		/// they stay visible and collectable.
		/// </summary>
		public bool Visibility { get; set; }
	}
}
