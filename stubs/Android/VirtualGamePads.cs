// Stand-in for the TV box's two game pads: each is a virtual SDL game controller, attached to the SDL
// library that MonoGame loaded, so MonoGame's own GamePad finds it and reads it; the keyboard plays it.
//   pad 1: arrow keys = D-pad and left stick, Enter = A, Backspace = B, Space = X, P = Start
//   pad 2: W A S D    = D-pad and left stick, F = A,     G = B,         R = X,     T = Start
// Device.GamePadCount says how many of them are connected (pad 1 alone when it is 1).
// A background thread waits until MonoGame has loaded SDL and started its game controller part, then
// attaches and opens the pads and sets their buttons and stick from the keys every 10 ms. Keys come from
// an SDL event watch (on the game thread, as SDL pumps its events), so a quick tap still holds its
// button down for at least MinimumPressMilliseconds, long enough for the game to see it in a frame.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Android.App
{
	internal static class VirtualGamePads
	{
		private const uint SdlInitGameController = 0x2000;
		private const int SdlJoystickTypeGameController = 1;
		private const int SdlKeyDown = 0x300;
		private const int SdlKeyUp = 0x301;

		private const int ButtonA = 0, ButtonB = 1, ButtonX = 2, ButtonStart = 6;
		private const int ButtonDPadUp = 11, ButtonDPadDown = 12, ButtonDPadLeft = 13, ButtonDPadRight = 14;
		private const int AxisLeftX = 0, AxisLeftY = 1;
		private const int AxisCount = 6, ButtonCount = 21;

		private const int MinimumPressMilliseconds = 100;
		private const int UpdateMilliseconds = 10;

		// SDL scan codes.
		private const int KeyA = 4, KeyD = 7, KeyF = 9, KeyG = 10, KeyP = 19, KeyR = 21, KeyS = 22, KeyT = 23, KeyW = 26;
		private const int KeyReturn = 40, KeyBackspace = 42, KeySpace = 44;
		private const int KeyRight = 79, KeyLeft = 80, KeyDown = 81, KeyUp = 82;
		private const int ScanCodeCount = 512;

		private sealed class PadKeys
		{
			public int Up, Down, Left, Right, A, B, X, Start;
		}

		private static readonly PadKeys[] MyPadKeys =
		{
			new PadKeys { Up = KeyUp, Down = KeyDown, Left = KeyLeft, Right = KeyRight, A = KeyReturn, B = KeyBackspace, X = KeySpace, Start = KeyP },
			new PadKeys { Up = KeyW, Down = KeyS, Left = KeyA, Right = KeyD, A = KeyF, B = KeyG, X = KeyR, Start = KeyT }
		};

		private static readonly int[] MyButtons = { ButtonA, ButtonB, ButtonX, ButtonStart, ButtonDPadUp, ButtonDPadDown, ButtonDPadLeft, ButtonDPadRight };

		private static readonly bool[] MyKeyDown = new bool[ScanCodeCount];
		private static readonly long[] MyKeyPressedAt = new long[ScanCodeCount];

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate uint WasInitFunction(uint flags);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int JoystickAttachVirtualFunction(int type, int axes, int buttons, int hats);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate IntPtr JoystickOpenFunction(int deviceIndex);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int JoystickSetVirtualButtonFunction(IntPtr joystick, int button, byte value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int JoystickSetVirtualAxisFunction(IntPtr joystick, int axis, short value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate IntPtr GetErrorFunction();

		// Kept in a field so the collector leaves the callback that SDL holds.
		private static readonly MonoGameSdl.EventFilter MyKeyWatch = OnSdlEvent;

		public static void Start()
		{
			for (int i = 0; i < ScanCodeCount; i++)
			{
				MyKeyPressedAt[i] = long.MinValue / 2;
			}

			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Name = "TV box game pads";
			thread.Start();
		}

		private static void Run()
		{
			IntPtr sdl;
			while ((sdl = MonoGameSdl.Library) == IntPtr.Zero)
			{
				Thread.Sleep(UpdateMilliseconds);
			}

			WasInitFunction wasInit = MonoGameSdl.Function<WasInitFunction>(sdl, "SDL_WasInit");
			while (wasInit(SdlInitGameController) == 0)
			{
				Thread.Sleep(UpdateMilliseconds);
			}

			JoystickAttachVirtualFunction attachVirtual = MonoGameSdl.Function<JoystickAttachVirtualFunction>(sdl, "SDL_JoystickAttachVirtual");
			JoystickOpenFunction open = MonoGameSdl.Function<JoystickOpenFunction>(sdl, "SDL_JoystickOpen");
			JoystickSetVirtualButtonFunction setButton = MonoGameSdl.Function<JoystickSetVirtualButtonFunction>(sdl, "SDL_JoystickSetVirtualButton");
			JoystickSetVirtualAxisFunction setAxis = MonoGameSdl.Function<JoystickSetVirtualAxisFunction>(sdl, "SDL_JoystickSetVirtualAxis");
			GetErrorFunction getError = MonoGameSdl.Function<GetErrorFunction>(sdl, "SDL_GetError");

			IntPtr[] pads = new IntPtr[Math.Min(Device.GamePadCount, MyPadKeys.Length)];
			for (int i = 0; i < pads.Length; i++)
			{
				int deviceIndex = attachVirtual(SdlJoystickTypeGameController, AxisCount, ButtonCount, 0);
				pads[i] = deviceIndex < 0 ? IntPtr.Zero : open(deviceIndex);
				if (pads[i] == IntPtr.Zero)
				{
					Console.Error.WriteLine("TV box: game pad " + (i + 1) + " could not be attached: " + Marshal.PtrToStringUTF8(getError()));
					return;
				}
			}

			MonoGameSdl.Watch(sdl, MyKeyWatch);

			byte[,] lastButtons = new byte[pads.Length, ButtonCount];
			short[,] lastAxes = new short[pads.Length, AxisCount];
			// Until MonoGame shuts SDL down with the game.
			while (wasInit(SdlInitGameController) != 0)
			{
				for (int i = 0; i < pads.Length; i++)
				{
					PadKeys keys = MyPadKeys[i];
					bool up = IsKeyPressed(keys.Up), down = IsKeyPressed(keys.Down);
					bool left = IsKeyPressed(keys.Left), right = IsKeyPressed(keys.Right);
					bool[] pressed = { IsKeyPressed(keys.A), IsKeyPressed(keys.B), IsKeyPressed(keys.X), IsKeyPressed(keys.Start), up, down, left, right };

					for (int b = 0; b < MyButtons.Length; b++)
					{
						byte value = pressed[b] ? (byte)1 : (byte)0;
						if (lastButtons[i, MyButtons[b]] != value)
						{
							setButton(pads[i], MyButtons[b], value);
							lastButtons[i, MyButtons[b]] = value;
						}
					}

					short x = left == right ? (short)0 : left ? short.MinValue : short.MaxValue;
					short y = up == down ? (short)0 : up ? short.MinValue : short.MaxValue;
					if (lastAxes[i, AxisLeftX] != x)
					{
						setAxis(pads[i], AxisLeftX, x);
						lastAxes[i, AxisLeftX] = x;
					}
					if (lastAxes[i, AxisLeftY] != y)
					{
						setAxis(pads[i], AxisLeftY, y);
						lastAxes[i, AxisLeftY] = y;
					}
				}
				Thread.Sleep(UpdateMilliseconds);
			}
		}

		private static bool IsKeyPressed(int scanCode)
		{
			return Volatile.Read(ref MyKeyDown[scanCode])
				|| Environment.TickCount64 - Interlocked.Read(ref MyKeyPressedAt[scanCode]) < MinimumPressMilliseconds;
		}

		/// <summary>
		/// Runs on the thread that pumps SDL's events: records each key going down or up
		/// (SDL_KeyboardEvent: the type at byte 0, the key's scan code at byte 16).
		/// </summary>
		private static int OnSdlEvent(IntPtr userData, IntPtr sdlEvent)
		{
			int type = Marshal.ReadInt32(sdlEvent, 0);
			if (type == SdlKeyDown || type == SdlKeyUp)
			{
				int scanCode = Marshal.ReadInt32(sdlEvent, 16);
				if (scanCode >= 0 && scanCode < ScanCodeCount)
				{
					if (type == SdlKeyDown && !Volatile.Read(ref MyKeyDown[scanCode]))
					{
						Interlocked.Exchange(ref MyKeyPressedAt[scanCode], Environment.TickCount64);
					}
					Volatile.Write(ref MyKeyDown[scanCode], type == SdlKeyDown);
				}
			}
			return 1;
		}
	}
}
