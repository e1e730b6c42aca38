// Stand-in for what Android does to start the app: picks the stand-in device (the phone by default,
// the TV box with `--device tv`), then creates MainActivity and calls its OnCreate, which runs the game.
using System;

namespace Android.App
{
	internal static class Launcher
	{
		private static void Main(string[] args)
		{
			DeviceKind device = DeviceKind.Phone;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] != "--device")
				{
					continue;
				}
				string name = i + 1 < args.Length ? args[i + 1] : string.Empty;
				if (name == "tv")
				{
					device = DeviceKind.TvBox;
				}
				else if (name != "phone")
				{
					Console.Error.WriteLine("usage: SuperAsqr [--device phone|tv]");
					Environment.ExitCode = 2;
					return;
				}
			}

			Device.Kind = device;
			if (device == DeviceKind.TvBox)
			{
				VirtualGamePads.Start();
			}

			new SuperAsqr_Android.MainActivity().PerformCreate(null);
		}
	}
}
