/*
 * Lists challenge kinds, with None fixed at zero as the default.
 */
namespace SuperAsqr
{
    public enum Challenges
    {
        None = 0,
        CompleteLevelX,
        CollectXPowerOrbs,
    }
}
