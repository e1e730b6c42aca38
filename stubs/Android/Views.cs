// Stand-in for Android's Android.Views: the activity's window and its view tree (visibility, parent,
// z-order, insets), and the gravity and visibility values. Nothing is drawn here: the tree only keeps the
// state, so that IsShown tells whether a view (the ad banner, drawn by the IronSource stand-in) is on screen.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		Top = 48
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4
	}

	public class View
	{
		public View(Context context)
		{
			Context = context;
			Visibility = ViewStates.Visible;
		}

		public Context Context { get; }

		public ViewStates Visibility { get; set; }

		public ViewGroup Parent { get; internal set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		/// <summary>
		/// True when the view hangs in an activity's window.
		/// </summary>
		public bool IsAttachedToWindow
		{
			get
			{
				View root = this;
				while (root.Parent != null)
				{
					root = root.Parent;
				}
				return root is ViewGroup rootGroup && rootGroup.IsDecorView;
			}
		}

		/// <summary>
		/// True when the view and all its ancestors are visible and it hangs in a window.
		/// </summary>
		public virtual bool IsShown
		{
			get
			{
				for (View view = this; view != null; view = view.Parent)
				{
					if (view.Visibility != ViewStates.Visible)
					{
						return false;
					}
				}
				return IsAttachedToWindow;
			}
		}

		/// <summary>
		/// The window's insets; null while the view hangs in no window.
		/// </summary>
		public WindowInsets RootWindowInsets
		{
			get { return IsAttachedToWindow ? new WindowInsets() : null; }
		}

		/// <summary>
		/// Moves the view above its siblings.
		/// </summary>
		public void BringToFront()
		{
			Parent?.MoveToFront(this);
		}
	}

	public class ViewGroup : View
	{
		private readonly List<View> MyChildren = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		internal bool IsDecorView { get; set; }

		public int ChildCount
		{
			get { return MyChildren.Count; }
		}

		/// <summary>
		/// Children in drawing order: the last is on top.
		/// </summary>
		public View GetChildAt(int index)
		{
			return index >= 0 && index < MyChildren.Count ? MyChildren[index] : null;
		}

		public void AddView(View child)
		{
			AddView(child, child.LayoutParameters);
		}

		public void AddView(View child, LayoutParams layoutParams)
		{
			if (child.Parent != null)
			{
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			}
			child.Parent = this;
			child.LayoutParameters = layoutParams;
			MyChildren.Add(child);
		}

		public void RemoveView(View child)
		{
			if (MyChildren.Remove(child))
			{
				child.Parent = null;
			}
		}

		internal void MoveToFront(View child)
		{
			if (MyChildren.Remove(child))
			{
				MyChildren.Add(child);
			}
		}

		public class LayoutParams
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public class Window
	{
		private readonly ViewGroup MyDecorView;

		internal Window(Context context)
		{
			MyDecorView = new ViewGroup(context);
			MyDecorView.IsDecorView = true;
		}

		public View DecorView
		{
			get { return MyDecorView; }
		}
	}

	public class WindowInsets
	{
		internal WindowInsets()
		{
		}

		/// <summary>
		/// The stand-in devices have no display cut-out.
		/// </summary>
		public DisplayCutout DisplayCutout
		{
			get { return null; }
		}
	}

	public sealed class DisplayCutout
	{
		private DisplayCutout()
		{
		}

		public int SafeInsetTop { get; }
	}
}
