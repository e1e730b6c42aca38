/*
 * Splits store items into two categories: decals and power orbs.
 */
namespace SuperAsqr
{
    public enum StoreItemCategory
    {
        Decals,
        PowerOrbs
    }
}
