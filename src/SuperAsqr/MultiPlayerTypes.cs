/*
 * Distinguishes the race and survival multiplayer modes, with Race as the zero default.
 */
namespace SuperAsqr
{
    public enum MultiPlayerTypes
    {
        Race,
        MultiSurvival,
    }
}
