/*
 * uint identifiers for tile kinds, grouped as hero, backgrounds, borders, enemies, pickups, doors
 * and electric variants. Zero means an empty cell. The numbering has gaps, for example 29, 35 to
 * 49 and 52 to 55, which no constant uses.
 */
namespace SuperAsqr
{
	public class Tiles
	{
		/// <summary>
		/// A uint left at its default value of zero reads as NoTile.
		/// </summary>
		public const uint NoTile = 0;
		public const uint Hero = 1;

		public const uint Background_Gray = 2;
		public const uint Background_Red = 3;
		public const uint Background_Green = 4;
		public const uint Border_Gray = 5;
		public const uint Border_Red = 6;
		public const uint Border_Green = 7;

		public const uint Enemy = 8;
		public const uint Energy_Orb = 9;

		public const uint Mine_Off = 10;
		public const uint Mine_On = 11;
		public const uint Speed_Up = 12;
		public const uint DoorSwitch_Off = 13;
		public const uint DoorSwitch_On = 14;
		public const uint Door_Block_Red = 15;
		public const uint PowerUp = 16;
		public const uint Shield = 17;
		public const uint Laser_Gun = 18;
		public const uint Laser_Beam = 19;

		public const uint Enemy_Hidden = 20;
		public const uint Background_Red_Half = 21;
		public const uint Background_Green_Half = 22;
		public const uint Border_Gray_Half = 23;
		public const uint Border_Red_Half = 24;
		public const uint Border_Green_Half = 25;
		public const uint Background_Checkered = 26;
		public const uint SpeedTrap = 27;
		public const uint Enemy_Detector = 28;

		public const uint Door_Block_Black = 30;

		public const uint Border_Gray_Electric = 31;
		public const uint Border_Red_Electric = 32;
		/// <summary>
		/// Each Start/End pair names the two ends of a span of ids. The electric door uses 33–34,
		/// the intro animation 50–51 and the loop animation 56–57.
		/// </summary>
		public const uint Door_Electric_Start = 33;
		public const uint Door_Electric_End = 34;
		public const uint Door_Electric_Animation_Intro_Start = 50;
		public const uint Door_Electric_Animation_Intro_End = 51;
		public const uint Door_Electric_Animation_Loop_Start = 56;
		public const uint Door_Electric_Animation_Loop_End = 57;
	}
}
