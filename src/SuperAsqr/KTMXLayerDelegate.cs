/*
 * Hands each KTileSprite passed to OnUpdateTile to the implementing listener.
 */
namespace SuperAsqr
{
    public interface KTMXLayerDelegate
    {
        void OnUpdateTile(KTileSprite tile);
    }
}
