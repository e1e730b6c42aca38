/*
 * Lists speed states backed by int: NoSpeed is zero, followed by Down, Up and Steady.
 */
namespace SuperAsqr
{
    public enum SpeedStates : int
    {
        NoSpeed = 0,
        Down,
        Up,
        Steady
    }
}
