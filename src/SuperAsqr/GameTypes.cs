/*
 * Distinguishes single-player, local multiplayer and online multiplayer play by the values zero to
 * two.
 */
namespace SuperAsqr
{
    public enum GameTypes
    {
        SinglePlayer,
        LocalMultiPlayer,
        OnlineMultiPlayer,
    }
}
