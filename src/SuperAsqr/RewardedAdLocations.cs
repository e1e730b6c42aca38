/*
 * Names the two places from which a rewarded ad can be offered.
 */
namespace SuperAsqr
{
    public enum RewardedAdLocations
    {
        ShieldOpportunity,
        MenuFreeOrbs
    }
}
