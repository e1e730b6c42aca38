/*
 * Lets a listener receive ErrorInfo objects through a single OnErrorInfo callback.
 */
namespace Photon.Realtime
{
	using ExitGames.Client.Photon;

    public interface IErrorInfoCallback
    {
        void OnErrorInfo(ErrorInfo errorInfo);
    }
}
