// Stand-in for MonoGame's Microsoft.Xna.Framework.Input.MessageBox, whose DesktopGL version throws
// NotImplementedException. This type of the same full name (compiled from source, it wins over the package's with
// warning CS0436) shows the dialog inside the game window as engine nodes: title, text and one button per entry.
// On a device without a touch screen the game pads answer it, as they do Android TV's dialog.
using System.Collections.Generic;
using System.Threading.Tasks;
using Cocos2D;

namespace Microsoft.Xna.Framework.Input
{
	public static class MessageBox
	{
		private sealed class Request
		{
			public string Title;
			public string Description;
			public List<string> Buttons;
			public TaskCompletionSource<int?> Completion;
		}

		private static readonly Queue<Request> MyPending = new Queue<Request>();
		private static Request MyShown;

		/// <summary>
		/// Shows the dialog (after any dialog already open) and completes with the index of the chosen button, or null when
		/// it is closed with no choice.
		/// May be called from any thread; the dialog is built on the game thread and works while the director is paused.
		/// </summary>
		public static Task<int?> Show(string title, string description, IEnumerable<string> buttons)
		{
			Request request = new Request
			{
				Title = title ?? string.Empty,
				Description = description ?? string.Empty,
				Buttons = new List<string>(buttons ?? new string[0]),
				Completion = new TaskCompletionSource<int?>(TaskCreationOptions.RunContinuationsAsynchronously)
			};
			CCDirector.SharedDirector.RunOnGameThread(() =>
			{
				MyPending.Enqueue(request);
				ShowNext();
			});
			return request.Completion.Task;
		}

		private static void ShowNext()
		{
			if (MyShown != null || MyPending.Count == 0)
				return;
			MyShown = MyPending.Dequeue();
			CCDirector.SharedDirector.NotificationNode = BuildDialog(MyShown);
		}

		private static void Close(CCNode dialog, int? index)
		{
			Request request = MyShown;
			if (request == null || CCDirector.SharedDirector.NotificationNode != dialog)
				return;
			MyShown = null;
			CCDirector.SharedDirector.NotificationNode = null;
			dialog.Cleanup();
			ShowNext();
			request.Completion.TrySetResult(index);
		}

		private static CCNode BuildDialog(Request request)
		{
			CCSize win = CCDirector.SharedDirector.WinSize;
			float gap = win.Width / 40;
			float boxWidth = win.Width * 0.85f;

			DialogLayer shade = new DialogLayer();

			CCLabelBMFont titleLabel = new CCLabelBMFont(request.Title, "Font.fnt") { Scale = 0.75f, AnchorPoint = new CCPoint(0.5f, 1) };
			const float textScale = 0.5f;
			string text = Wrap(request.Description, (boxWidth - gap * 2) / textScale);
			CCLabelBMFont textLabel = new CCLabelBMFont(text, "Font.fnt") { AnchorPoint = new CCPoint(0.5f, 1), Scale = textScale };
			textLabel.HorizontalAlignment = CCTextAlignment.Center;
			float titleHeight = titleLabel.ContentSize.Height * titleLabel.Scale;
			float textHeight = textLabel.ContentSize.Height * textLabel.Scale;
			float buttonHeight = win.Height / 14;
			int count = request.Buttons.Count;
			float boxHeight = gap + titleHeight + gap + textHeight + gap + count * (buttonHeight + gap);

			CCLayerColor box = new CCLayerColor(new CCColor4B(250, 250, 250, 255), boxWidth, boxHeight);
			box.Position = new CCPoint((win.Width - boxWidth) / 2, (win.Height - boxHeight) / 2);
			shade.AddChild(box);

			titleLabel.Position = new CCPoint(boxWidth / 2, boxHeight - gap);
			box.AddChild(titleLabel);
			textLabel.Position = new CCPoint(boxWidth / 2, boxHeight - gap - titleHeight - gap);
			box.AddChild(textLabel);

			CCMenu menu = new CCMenu();
			menu.Position = CCPoint.Zero;
			for (int i = 0; i < count; i++)
			{
				int index = i;
				CCMenuItem item = new DialogButton(request.Buttons[i], new CCSize(boxWidth - gap * 2, buttonHeight), sender => Close(shade, index));
				item.Position = new CCPoint(boxWidth / 2, gap + buttonHeight / 2 + (count - 1 - i) * (buttonHeight + gap));
				menu.AddChild(item);
				shade.Items.Add(item);
			}
			box.AddChild(menu);
			return shade;
		}

		/// <summary>Breaks the text into lines no wider than width (label units, before scaling).</summary>
		private static string Wrap(string text, float width)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
			{
				if (result.Length > 0)
					result.Append('\n');
				string line = string.Empty;
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && CCFont.Measure(candidate) > width)
					{
						result.Append(line).Append('\n');
						line = word;
					}
					else
						line = candidate;
				}
				result.Append(line);
			}
			return result.ToString();
		}

		/// <summary>
		/// The dimmed full-screen layer under the dialog: it claims every touch the buttons do not take, so the game below
		/// gets none. On a device without a touch screen any connected pad answers the dialog as on Android TV: the D-pad
		/// (or left stick) moves the focus between the buttons, A chooses the focused one, B closes the dialog with no
		/// choice; A and B act when let go after a press made while the dialog shows. As the system dialog takes the pads
		/// from the game, the game is held (the director paused) meanwhile. The director updates it even while paused.
		/// </summary>
		private sealed class DialogLayer : CCLayerColor
		{
			private const float StickThreshold = 0.5f;

			private readonly bool MyUsesPads = !Android.App.Device.HasFeature(Android.Content.PM.PackageManager.FeatureTouchscreen);
			private readonly GamePadState[] MyLastPads = new GamePadState[4];
			private int MyFocus;
			private Buttons MyPressed;
			private bool MyPausedDirector;

			public DialogLayer() : base(new CCColor4B(0, 0, 0, 150))
			{
				TouchEnabled = true;
			}

			public List<CCMenuItem> Items { get; } = new List<CCMenuItem>();

			public override void OnEnter()
			{
				base.OnEnter();
				if (!MyUsesPads)
					return;
				for (int i = 0; i < MyLastPads.Length; i++)
					MyLastPads[i] = GamePad.GetState((PlayerIndex)i);
				if (Items.Count > 0)
					Items[0].Selected();
				MyPausedDirector = !CCDirector.SharedDirector.IsPaused;
				if (MyPausedDirector)
					CCDirector.SharedDirector.Pause();
			}

			public override void OnExit()
			{
				base.OnExit();
				if (MyPausedDirector)
					CCDirector.SharedDirector.Resume();
				MyPausedDirector = false;
			}

			public override void Update(float dt)
			{
				if (!MyUsesPads)
					return;
				for (int i = 0; i < MyLastPads.Length; i++)
				{
					GamePadState pad = GamePad.GetState((PlayerIndex)i);
					GamePadState last = MyLastPads[i];
					MyLastPads[i] = pad;

					int move = Vertical(pad);
					if (move != 0 && move != Vertical(last) && Items.Count > 0)
					{
						Items[MyFocus].Unselected();
						MyFocus = System.Math.Clamp(MyFocus + move, 0, Items.Count - 1);
						Items[MyFocus].Selected();
					}

					if (WentDown(pad, last, Buttons.A))
						MyPressed = Buttons.A;
					else if (WentDown(pad, last, Buttons.B))
						MyPressed = Buttons.B;
					else if (MyPressed != 0 && last.IsButtonDown(MyPressed) && pad.IsButtonUp(MyPressed))
					{
						if (MyPressed == Buttons.A && Items.Count > 0)
							Items[MyFocus].Activate();
						else
							Close(this, null);
						return;
					}
				}
			}

			/// <summary>-1 for up, 1 for down, 0 for neither.</summary>
			private static int Vertical(GamePadState pad)
			{
				if (pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > StickThreshold)
					return -1;
				return pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -StickThreshold ? 1 : 0;
			}

			private static bool WentDown(GamePadState pad, GamePadState last, Buttons button)
			{
				return pad.IsButtonDown(button) && last.IsButtonUp(button);
			}
		}

		/// <summary>A button: a coloured rectangle with a centred caption, darker while pressed or focused.</summary>
		private sealed class DialogButton : CCMenuItem
		{
			private readonly CCLayerColor MyBackground;

			public DialogButton(string caption, CCSize size, System.Action<CCMenuItem> selector) : base(selector)
			{
				ContentSize = size;
				MyBackground = new CCLayerColor(new CCColor4B(60, 120, 200, 255), size.Width, size.Height);
				AddChild(MyBackground);
				CCLabelBMFont label = new CCLabelBMFont(caption ?? string.Empty, "Font.fnt") { Color = new CCColor3B(255, 255, 255) };
				float scale = 0.6f;
				if (label.ContentSize.Width * scale > size.Width * 0.95f)
					scale = size.Width * 0.95f / label.ContentSize.Width;
				label.Scale = scale;
				label.Position = new CCPoint(size.Width / 2, size.Height / 2);
				AddChild(label);
			}

			public override void Selected()
			{
				base.Selected();
				MyBackground.Color = new CCColor3B(30, 70, 140);
			}

			public override void Unselected()
			{
				base.Unselected();
				MyBackground.Color = new CCColor3B(60, 120, 200);
			}
		}
	}
}
