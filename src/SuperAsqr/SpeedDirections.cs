/*
 * Lists four movement directions plus SpeedDirection_None, which is the zero value.
 */
namespace SuperAsqr
{
    public enum SpeedDirections
    {
        SpeedDirection_None = 0,
        SpeedDirection_Right,
        SpeedDirection_Left,
        SpeedDirection_Up,
        SpeedDirection_Down,
    }
}
