/*
 * Drives menus with the primary game pad. A scene registers each button with its neighbours in
 * MenuItems, sets BackItem and the focus, then calls Update every frame. Update turns a fresh A
 * press into activating the focused button and a fresh B or Back press into activating BackItem,
 * and moves the focus along neighbour links with key repeat. All state is static, so Clear must
 * run before the next menu is built.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SuperAsqr
{
	/// <summary>
	/// Moves the focus between the buttons of the current menu with the primary game pad, activates the
	/// focused button with A and the back button with B.
	/// </summary>
	public static class MenuManager
	{
		/// <summary>
		/// Half deflection of the left stick counts as a direction, like the d-pad.
		/// </summary>
		private const float StickThreshold = 0.5f;
		/// <summary>
		/// Seconds, measured with Update's dt.
		/// </summary>
		private const float RepeatDelay = 0.4f;
		private const float RepeatInterval = 0.15f;

		private static MenuManagerDelegate MyDelegate;
		private static GamePadState MyLastState;
		/// <summary>
		/// -1 means no direction is held.
		/// </summary>
		private static float MyHeldTime = -1f;

		public static Dictionary<AsqrMenuItem, MenuManagerItem> MenuItems
		{
			get;
			private set;
		}

		public static MenuManagerItem CurrentItem
		{
			get;
			private set;
		}

		public static MenuManagerItem BackItem
		{
			get;
			set;
		}

		public static PlayerIndex PrimaryPlayerIndex
		{
			get;
			set;
		}

		static MenuManager()
		{
			MenuItems = new Dictionary<AsqrMenuItem, MenuManagerItem>();
			PrimaryPlayerIndex = PlayerIndex.One;
		}

		public static void SetDelegate(MenuManagerDelegate menuDelegate)
		{
			MyDelegate = menuDelegate;
		}

		public static void Clear()
		{
			// This runs before the dictionary is emptied, so the old focused button still gets
			// Unfocused.
			SetCurrentItem(null);
			MenuItems.Clear();
			BackItem = null;
		}

		/// <summary>
		/// Focuses the item (null for none). Setting the item that already has the focus does nothing
		/// unless force is true.
		/// </summary>
		public static void SetCurrentItem(MenuManagerItem item, bool force = false)
		{
			if (item == CurrentItem && !force)
			{
				return;
			}

			// Focus highlighting is only drawn on pad-driven devices.
			if (CurrentItem != null && CurrentItem.MenuItem != null && !General.IsMobile)
			{
				CurrentItem.MenuItem.Unfocused();
			}

			CurrentItem = item;

			if (CurrentItem != null && CurrentItem.MenuItem != null && !General.IsMobile)
			{
				CurrentItem.MenuItem.Focused();
			}
		}

		public static void Update(float dt)
		{
			// A disconnected pad reads as a state with every button released, which resets a held
			// direction.
			GamePadState state = GamePad.GetCapabilities(PrimaryPlayerIndex).IsConnected ? GamePad.GetState(PrimaryPlayerIndex) : new GamePadState();
			GamePadState lastState = MyLastState;
			MyLastState = state;

			// Only the frame on which the button goes down counts, so holding A activates once.
			if (IsPressed(state.Buttons.A, lastState.Buttons.A))
			{
				Activate(CurrentItem);
				return;
			}

			if (IsPressed(state.Buttons.B, lastState.Buttons.B) || IsPressed(state.Buttons.Back, lastState.Buttons.Back))
			{
				Activate(BackItem);
				return;
			}

			bool left = state.DPad.Left == ButtonState.Pressed || state.ThumbSticks.Left.X < -StickThreshold;
			bool right = state.DPad.Right == ButtonState.Pressed || state.ThumbSticks.Left.X > StickThreshold;
			bool up = state.DPad.Up == ButtonState.Pressed || state.ThumbSticks.Left.Y > StickThreshold;
			bool down = state.DPad.Down == ButtonState.Pressed || state.ThumbSticks.Left.Y < -StickThreshold;

			if (!left && !right && !up && !down)
			{
				MyHeldTime = -1f;
				return;
			}

			// The first push moves at once; holding it moves again after a delay, then at an interval.
			if (MyHeldTime < 0f)
			{
				MyHeldTime = 0f;
			}
			else
			{
				MyHeldTime += dt;
				if (MyHeldTime < RepeatDelay)
				{
					return;
				}

				// Example: held from time 0, the focus moves at 0, then again when held time
				// reaches 0.4, which drops it to 0.25. The next move comes 0.15 s later, and every
				// 0.15 s after that.
				MyHeldTime -= RepeatInterval;
			}

			if (CurrentItem == null)
			{
				return;
			}

			// With several directions held at once, left wins over right, right over up, and up
			// over down.
			AsqrMenuItem target = left ? CurrentItem.Left : right ? CurrentItem.Right : up ? CurrentItem.Up : CurrentItem.Down;

			// A neighbour not registered in MenuItems is ignored.
			if (target != null && MenuItems.TryGetValue(target, out MenuManagerItem newItem))
			{
				MenuManagerItem oldItem = CurrentItem;
				SetCurrentItem(newItem);

				if (MyDelegate != null)
				{
					MyDelegate.OnMenuChanged(oldItem, newItem);
				}
			}
		}

		private static bool IsPressed(ButtonState state, ButtonState lastState)
		{
			return state == ButtonState.Pressed && lastState != ButtonState.Pressed;
		}

		private static void Activate(MenuManagerItem item)
		{
			if (item == null || item.MenuItem == null)
			{
				return;
			}

			item.MenuItem.Selected();
			item.MenuItem.Unselected();
			item.MenuItem.Activate();
		}
	}
}
