/*
 * Passes Photon events, operation responses and client state changes to a listener, with each
 * state change given as an old and a new ClientState.
 */
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace SuperAsqr
{
    public interface IMultiPlayerCallback
    {
        void OnMultiPlayerEvent(EventData e);
        void OnMultiPlayerOpResponse(OperationResponse e);
        void OnMultiPlayerStateChange(ClientState oldState, ClientState newState);
    }
}
