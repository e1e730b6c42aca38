namespace Photon.Realtime
{
	using ExitGames.Client.Photon;


	/// <summary>
	/// Optional interface to get a callback for any event.
	/// </summary>
	public interface IOnEventCallback
    {
        /// <summary>
        /// Called for any incoming EventData. The parameter of type EventData contains various information about the event itself and the user who sent it.
        /// </summary>
        /// <param name="photonEvent">The EventData contains all information about the event itself, e.g. the "Code" and includes the "Sender".</param>
        void OnEvent(EventData photonEvent);
    }
}
