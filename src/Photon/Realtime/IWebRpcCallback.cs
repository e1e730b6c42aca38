namespace Photon.Realtime
{
	using ExitGames.Client.Photon;

    /// <summary>
	/// Optional interface to get a callback for WebRPCResponses and handle it in each script.
	/// </summary>
	public interface IWebRpcCallback
    {
        /// <summary>
        /// The response is passed as is; read its ReturnCode before its Parameters.
        /// </summary>
        void OnWebRpcResponse(OperationResponse response);
    }
}
