// Shared by the stand-ins that read SDL's events (the engine's mouse, the TV box's game pads, the device's keys):
// the SDL library that MonoGame loaded, its functions, and event watches on it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
	internal static class MonoGameSdl
	{
		private const int DlopenLazy = 0x1;
		private const int DlopenNoLoad = 0x4;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int EventFilter(IntPtr userData, IntPtr sdlEvent);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void EventWatchFunction(EventFilter filter, IntPtr userData);

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string fileName, int flags);

		/// <summary>
		/// The SDL that MonoGame loaded, or zero before it has: RTLD_NOLOAD finds it by its soname (whichever file
		/// that came from) instead of loading another copy.
		/// </summary>
		internal static IntPtr Library
		{
			get { return dlopen("libSDL2-2.0.so.0", DlopenLazy | DlopenNoLoad); }
		}

		internal static T Function<T>(IntPtr library, string name) where T : Delegate
		{
			return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
		}

		/// <summary>
		/// Adds the watch, which SDL calls on the thread that pumps its events; the caller keeps the filter in a field
		/// so that the collector leaves it. A watch left from an earlier game goes first.
		/// </summary>
		internal static void Watch(IntPtr library, EventFilter filter)
		{
			Function<EventWatchFunction>(library, "SDL_DelEventWatch")(filter, IntPtr.Zero);
			Function<EventWatchFunction>(library, "SDL_AddEventWatch")(filter, IntPtr.Zero);
		}
	}
}
