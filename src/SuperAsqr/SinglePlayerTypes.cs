/*
 * Distinguishes level-based and survival single-player modes, with Levels as the zero default.
 */
namespace SuperAsqr
{
    public enum SinglePlayerTypes
    {
        Levels,
        Survival
    }
}
