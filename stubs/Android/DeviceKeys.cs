// Stand-in for what the phone's user does outside the app, from two keys of the keyboard: F5 lets a day pass (the
// device's clock moves on one day and the alarms due by then go off), F6 taps the newest notification in the shade.
// An SDL event watch on the SDL that MonoGame loaded, added in the game's first frame, reads the keys; each key's work
// runs on the game thread in the next frame.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xamarin.Essentials;

namespace Android.App
{
	internal static class DeviceKeys
	{
		private const int SdlKeyDown = 0x300;

		// SDL scan codes.
		private const int KeyF5 = 62, KeyF6 = 63;

		// Kept in a field so the collector leaves the callback that SDL holds.
		private static readonly MonoGameSdl.EventFilter MyKeyWatch = OnSdlEvent;

		public static void Start()
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				IntPtr sdl = MonoGameSdl.Library;
				if (sdl != IntPtr.Zero)
				{
					MonoGameSdl.Watch(sdl, MyKeyWatch);
				}
			});
		}

		private static void PassADay()
		{
			Device.AdvanceClock(TimeSpan.FromDays(1));
			Console.WriteLine("Android: a day passes; the device's clock reads " + Device.Now.LocalDateTime);
		}

		/// <summary>
		/// SDL_KeyboardEvent: the type at byte 0, the repeat flag at byte 13, the key's scan code at byte 16.
		/// </summary>
		private static int OnSdlEvent(IntPtr userData, IntPtr sdlEvent)
		{
			if (Marshal.ReadInt32(sdlEvent, 0) == SdlKeyDown && Marshal.ReadByte(sdlEvent, 13) == 0)
			{
				int scanCode = Marshal.ReadInt32(sdlEvent, 16);
				if (scanCode == KeyF5)
				{
					MainThread.BeginInvokeOnMainThread(PassADay);
				}
				else if (scanCode == KeyF6)
				{
					MainThread.BeginInvokeOnMainThread(NotificationManager.TapNewest);
				}
			}
			return 1;
		}
	}
}
