// Stand-in for what Android does to start the app: picks the stand-in device (the phone by default,
// the TV box with `--device tv`, with one game pad instead of two with `--pads 1`), starts the user's two
// device keys (DeviceKeys), then creates MainActivity and calls its OnCreate, which runs the game.
// `--photon-server` runs the Photon server instead (started by the Photon stand-in when no server is found).
using System;

namespace Android.App
{
	internal static class Launcher
	{
		private static void Main(string[] args)
		{
			if (args.Length == 1 && args[0] == "--photon-server")
			{
				Photon.Realtime.PhotonServer.Run();
				return;
			}
			DeviceKind device = DeviceKind.Phone;
			int pads = 2;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] != "--device" && args[i] != "--pads")
				{
					continue;
				}
				string value = i + 1 < args.Length ? args[i + 1] : string.Empty;
				if (args[i] == "--device" && (value == "tv" || value == "phone"))
				{
					device = value == "tv" ? DeviceKind.TvBox : DeviceKind.Phone;
				}
				else if (args[i] == "--pads" && (value == "1" || value == "2"))
				{
					pads = int.Parse(value);
				}
				else
				{
					Console.Error.WriteLine("usage: SuperAsqr [--device phone|tv] [--pads 1|2]");
					Environment.ExitCode = 2;
					return;
				}
			}

			Device.Kind = device;
			Device.GamePadCount = pads;
			if (device == DeviceKind.TvBox)
			{
				VirtualGamePads.Start();
			}
			DeviceKeys.Start();

			new SuperAsqr_Android.MainActivity().PerformCreate(null);
		}
	}
}
