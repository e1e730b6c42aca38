/*
 * Lists the states of the game flow; the first ten take values zero to nine, while None is fixed
 * at 100.
 */
namespace SuperAsqr
{
    public enum GameStates
    {
        ReadyMoveIn,
        TapToStart,
        StartAnimation,
        InGame,
        Completed,
        GameOver,
        MultiPlayerCompleted,
        MultiPlayerError,
        MultiPlayerRaceSessionEnd,
        Menu,
        None = 100
    }
}
