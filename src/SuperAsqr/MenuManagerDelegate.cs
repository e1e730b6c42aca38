/*
 * Notifies a listener of a menu change, passing both the previous and the new item.
 */
namespace SuperAsqr
{
    public interface MenuManagerDelegate
    {
        void OnMenuChanged(MenuManagerItem oldItem, MenuManagerItem newItem);
    }
}
