/*
 * Lists the power-ups; the two Post values are set apart at 99 and 100.
 */
namespace SuperAsqr
{
    public enum PowerUps
    {
        NoPowerUp,
        BombPowerUp,
        LaserPowerUp,
        ShieldPowerUp,
        PostShieldPowerUp = 99,
        PostRaceHitPowerUp = 100
    }
}
