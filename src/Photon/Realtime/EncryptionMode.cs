namespace Photon.Realtime
{
	/// <summary>
	/// Encryption modes available for the connection.
	/// </summary>
	public enum EncryptionMode
	{
		/// <summary>Only the payload of operations is encrypted.</summary>
		PayloadEncryption = 0,

		/// <summary>Whole datagrams are encrypted.</summary>
		DatagramEncryption = 10,

		/// <summary>Whole datagrams are encrypted, using a random sequence.</summary>
		DatagramEncryptionRandomSequence = 11,
	}
}
