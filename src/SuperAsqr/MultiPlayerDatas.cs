/*
 * Byte constants for multiplayer data: the ready and start signals use 98 and 99, apart from the
 * game data codes 1 to 9.
 */
namespace SuperAsqr
{
	public class MultiPlayerDatas
	{
		public const byte ReadySignal = 98;
		public const byte StartSignal = 99;
		public const byte GameProperties = 1;
		public const byte PlayerMove = 2;
		public const byte PlayerExplosion = 3;
		public const byte PlayerRaceElimination = 4;
		public const byte PlayerPowerUp = 5;
		public const byte PlayerMineOn = 6;
		public const byte PlayerDoorSwitchOn = 7;
		public const byte PlayerShotBomb = 8;
		public const byte PlayerShotLaser = 9;
	}
}
