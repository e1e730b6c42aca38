namespace Photon.Realtime
{
	using System;
	using ExitGames.Client.Photon;


	/// <summary>Reasons why a client got disconnected.</summary>
	public enum DisconnectCause
	{
		/// <summary>No error was tracked.</summary>
		None,

		/// <summary>The client could not connect to the server. A possible cause can be that the server is not running or the network does not allow a connection.</summary>
		ExceptionOnConnect,

		/// <summary>An exception happened in the network layer. The connection should be closed, as the error is likely to persist.</summary>
		Exception,

		/// <summary>The server timed out the connection of this client.</summary>
		ServerTimeout,

		/// <summary>The client timed out the connection to the server.</summary>
		ClientTimeout,

		/// <summary>The server disconnected this client by its own logic.</summary>
		DisconnectByServerLogic,

		/// <summary>The server disconnected this client for an unknown reason.</summary>
		DisconnectByServerReasonUnknown,

		/// <summary>The authentication step failed, e.g. because the AppId is wrong.</summary>
		InvalidAuthentication,

		/// <summary>Custom authentication failed for the client's values.</summary>
		CustomAuthenticationFailed,

		/// <summary>The authentication ticket expired.</summary>
		AuthenticationTicketExpired,

		/// <summary>The maximum number of concurrent users was reached.</summary>
		MaxCcuReached,

		/// <summary>The region passed to connect is not available for this application.</summary>
		InvalidRegion,

		/// <summary>An operation was called that is not allowed in the current state.</summary>
		OperationNotAllowedInCurrentState,

		/// <summary>The client disconnected by its own logic.</summary>
		DisconnectByClientLogic,
	}
}
