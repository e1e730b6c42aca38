/*
 * Names four kinds of store item, with InAppItem as the zero default.
 */
namespace SuperAsqr
{
    public enum StoreItemType
    {
        InAppItem,
        VideoOfferItem,
        OfferWallItem,
        GameItem
    }
}
