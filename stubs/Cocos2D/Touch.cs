// Stand-in for the Cocos2D-XNA engine: one-finger touch dispatch. Menus get a touch first (the most recently
// registered first), then touch-enabled layers and scenes; whoever claims the touch on TouchBegan gets its
// Moved and Ended. Everything under the director's notification node comes before the running scene.
using System.Collections.Generic;

namespace Cocos2D
{
	public class CCTouch
	{
		internal CCTouch(CCPoint location)
		{
			Location = location;
			StartLocation = location;
			PreviousLocation = location;
		}

		/// <summary>Design-resolution coordinates, y up.</summary>
		public CCPoint Location { get; internal set; }

		internal CCPoint PreviousLocation { get; set; }

		internal CCPoint StartLocation { get; private set; }
	}

	/// <summary>Feeds one finger into the handlers of the running scene. Coordinates are design pixels, y up.</summary>
	public class CCTouchDispatcher
	{
		private readonly List<CCNode> MyHandlers = new List<CCNode>();
		private CCTouch MyTouch;
		private CCNode MyClaimer;

		internal CCTouchDispatcher()
		{
		}

		internal void AddHandler(CCNode node)
		{
			if (!MyHandlers.Contains(node))
				MyHandlers.Add(node);
		}

		internal void RemoveHandler(CCNode node)
		{
			MyHandlers.Remove(node);
			if (MyClaimer == node)
				MyClaimer = null;
		}

		/// <summary>True while a touch is down and claimed.</summary>
		internal bool IsTouching
		{
			get { return MyTouch != null; }
		}

		private static bool IsUnderNotificationNode(CCNode node)
		{
			CCNode root = node;
			while (root.Parent != null)
				root = root.Parent;
			return root == CCDirector.SharedDirector.NotificationNode;
		}

		/// <summary>The handlers in the order they are offered a new touch.</summary>
		private List<CCNode> OrderedHandlers()
		{
			List<CCNode> ordered = new List<CCNode>();
			foreach (bool notification in new[] { true, false })
			{
				foreach (bool menus in new[] { true, false })
				{
					for (int i = MyHandlers.Count - 1; i >= 0; i--)
					{
						CCNode node = MyHandlers[i];
						if ((node is CCMenu) == menus && IsUnderNotificationNode(node) == notification)
							ordered.Add(node);
					}
				}
			}
			return ordered;
		}

		public void TouchBegan(CCPoint location)
		{
			if (MyTouch != null)
				TouchEnded(MyTouch.Location);
			CCTouch touch = new CCTouch(location);
			MyTouch = touch;
			MyClaimer = null;
			foreach (CCNode node in OrderedHandlers())
			{
				if (!MyHandlers.Contains(node) || !node.MyRunning)
					continue;
				bool claimed;
				if (node is CCMenu menu)
					claimed = menu.HandleTouchBegan(touch);
				else
					claimed = ((CCLayer)node).TouchBegan(touch);
				if (claimed)
				{
					if (MyHandlers.Contains(node))
						MyClaimer = node;
					break;
				}
			}
		}

		public void TouchMoved(CCPoint location)
		{
			if (MyTouch == null)
				return;
			MyTouch.PreviousLocation = MyTouch.Location;
			MyTouch.Location = location;
			CCNode claimer = MyClaimer;
			if (claimer is CCMenu menu)
				menu.HandleTouchMoved(MyTouch);
			else if (claimer is CCLayer layer)
				layer.TouchMoved(MyTouch);
		}

		public void TouchEnded(CCPoint location)
		{
			if (MyTouch == null)
				return;
			CCTouch touch = MyTouch;
			touch.PreviousLocation = touch.Location;
			touch.Location = location;
			CCNode claimer = MyClaimer;
			MyTouch = null;
			MyClaimer = null;
			if (claimer is CCMenu menu)
				menu.HandleTouchEnded(touch);
			else if (claimer is CCLayer layer)
				layer.TouchEnded(touch);
		}
	}
}
