using System.Collections.Generic;

using Cocos2D;
using CocosDenshion;

using Microsoft.Xna.Framework.Input;

namespace SuperAsqr
{
	/// <summary>
	/// A player's hero (and, made from a hero's texture, a bomb). Children by tag: 1 bomb icons,
	/// 2 laser meter, 3 shield, DecalTag the decal bought in the store.
	/// </summary>
	public class HeroSprite : CollisionSprite
	{
		public const int DecalTag = 4;

		#region fields
		private List<KTileSprite> MyEnabledMines = new List<KTileSprite>();
		private Dictionary<string, float> MyMultiPlayerData = new Dictionary<string, float>();
		#endregion

		#region constructors
		public HeroSprite() : base()
		{
			Initialize();
		}

		public HeroSprite(CCTexture2D texture, CCRect rect) : base(texture, rect)
		{
			Initialize();
		}

		private void Initialize()
		{
			PlayerName = string.Empty;
			CurrentSpeed = 1;
			SlowDownMultiplier = 1;
			IsPlaying = true;
		}
		#endregion

		#region player
		public int PlayerNo { get; set; }

		public string PlayerName { get; set; }

		/// <summary>
		/// Survival points, or rounds won in a race.
		/// </summary>
		public float Score { get; set; }

		public bool IsRacing { get; set; }

		public bool IsPlaying { get; set; }

		public bool IsReady { get; set; }

		public float FinishTime { get; set; }

		public Dictionary<string, float> MultiPlayerData
		{
			get
			{
				return MyMultiPlayerData;
			}
		}
		#endregion

		#region movement
		public SpeedStates SpeedState { get; set; }

		public SpeedDirections SpeedDirection { get; set; }

		/// <summary>
		/// 1 is the normal speed.
		/// </summary>
		public float CurrentSpeed { get; set; }

		/// <summary>
		/// 1 is the normal speed, lower values slow the hero down.
		/// </summary>
		public float SlowDownMultiplier { get; set; }

		/// <summary>
		/// Degrees, clockwise from up.
		/// </summary>
		public float DirectionAngle { get; set; }

		public CCPoint LastPosition { get; set; }

		public CCPoint LastShadowPosition { get; set; }

		public CCPoint StartPosition { get; set; }

		public GamePadState LastGamePadState { get; set; }

		public int CheckPointIndex { get; set; }

		public int RaceLap { get; set; }

		public int ScrollZoneIndex { get; set; }
		#endregion

		#region power ups
		public PowerUps PowerUp { get; set; }

		public int PowerUpSoundId { get; set; }

		public int LaserCount { get; set; }

		public int BombCount { get; set; }

		/// <summary>
		/// Mines this hero armed and may still pass over.
		/// </summary>
		public List<KTileSprite> EnabledMines
		{
			get
			{
				return MyEnabledMines;
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// Starts a new life: no power-up, bombs, laser, shield or speed effect. Score, race
		/// progress, position, opacity and visibility are left as they are. The decal is added
		/// the first time.
		/// </summary>
		public void ResetHero()
		{
			PowerUp = PowerUps.NoPowerUp;
			BombCount = 0;
			LaserCount = 0;
			SpeedState = SpeedStates.NoSpeed;
			SpeedDirection = SpeedDirections.SpeedDirection_None;
			CurrentSpeed = 1;
			SlowDownMultiplier = 1;
			MyEnabledMines.Clear();

			while (GetChildByTag(1) != null)
			{
				RemoveChildByTag(1, true);
			}
			if (GetChildByTag(2) != null)
			{
				RemoveChildByTag(2, true);
			}
			if (GetChildByTag(3) != null)
			{
				RemoveChildByTag(3, true);
				if (GameState.PlaySound)
				{
					CCSimpleAudioEngine.SharedEngine.StopEffect(PowerUpSoundId);
				}
			}

			if (GetChildByTag(DecalTag) == null)
			{
				AddDecal();
			}
		}

		/// <summary>
		/// The store item of GameState.CurrentDecalId gives the frame; no decal when none is chosen.
		/// </summary>
		private void AddDecal()
		{
			if (string.IsNullOrEmpty(GameState.CurrentDecalId) || !GameState.StoreItems.ContainsKey(StoreItemCategory.Decals))
			{
				return;
			}

			foreach (StoreItem item in GameState.StoreItems[StoreItemCategory.Decals])
			{
				if (item.Id == GameState.CurrentDecalId && !string.IsNullOrEmpty(item.Icon))
				{
					CCSprite decal = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName(item.Icon));
					decal.Position = new CCPoint(ContentSize.Width / 2, ContentSize.Height / 2);
					decal.Tag = DecalTag;
					AddChild(decal);
					return;
				}
			}
		}
		#endregion
	}
}
