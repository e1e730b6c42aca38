namespace Photon.Realtime
{
	/// <summary>
	/// Parameter codes for the encryption data passed along with the authentication.
	/// </summary>
	public static class EncryptionDataParameters
	{
		/// <summary>Key for the encryption mode.</summary>
		public const byte Mode = 0;

		/// <summary>Key for the first secret.</summary>
		public const byte Secret1 = 1;

		/// <summary>Key for the second secret.</summary>
		public const byte Secret2 = 2;
	}
}
