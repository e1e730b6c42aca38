/*
 * Receives the index of the button that was clicked in a message box.
 */
namespace SuperAsqr
{
    public interface IMessageBackCallback
    {
        void OnMessageBoxButtonClick(int buttonIndex);
    }
}
