// Stand-in for the Photon client and server: the ExitGames.Client.Photon types the game uses
// (protocol, payload table, events, operation responses, send options). The wire: see PhotonWire.cs.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public enum ConnectionProtocol : byte
	{
		Udp = 0
	}

	/// <summary>Event payload. A missing key reads as null; values keep their boxed types.</summary>
	public class Hashtable : System.Collections.Hashtable
	{
		public Hashtable()
		{
		}

		internal Hashtable(System.Collections.IDictionary source) : base(source)
		{
		}
	}

	public class EventData
	{
		public byte Code;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
	}

	public class OperationResponse
	{
		public byte OperationCode;
		public short ReturnCode;
	}

	public struct SendOptions
	{
		public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
		public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };

		/// <summary>Both kinds are delivered in order here, over one reliable connection.</summary>
		public bool Reliability;
	}
}
