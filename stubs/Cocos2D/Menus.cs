// Stand-in for the Cocos2D-XNA engine: menus and menu items. A menu selects the item under the finger on press and
// activates it on release inside; invisible menus (or ancestors), invisible items and disabled items ignore touches.
using System;

namespace Cocos2D
{
	public class CCMenu : CCNode
	{
		private CCMenuItem MySelectedItem;

		/// <summary>A full-screen menu whose origin is the screen centre; items are placed relative to it.</summary>
		public CCMenu(params CCMenuItem[] items)
		{
			CCSize winSize = CCDirector.SharedDirector.WinSize;
			MyIgnoreAnchorPointForPosition = true;
			AnchorPoint = new CCPoint(0.5f, 0.5f);
			ContentSize = winSize;
			Position = new CCPoint(winSize.Width / 2, winSize.Height / 2);
			if (items != null)
			{
				int z = 0;
				foreach (CCMenuItem item in items)
					if (item != null)
						AddChild(item, z++);
			}
		}

		public override void OnEnter()
		{
			CCDirector.SharedDirector.TouchDispatcher.AddHandler(this);
			base.OnEnter();
		}

		public override void OnExit()
		{
			CCDirector.SharedDirector.TouchDispatcher.RemoveHandler(this);
			if (MySelectedItem != null)
			{
				MySelectedItem.Unselected();
				MySelectedItem = null;
			}
			base.OnExit();
		}

		private CCMenuItem ItemAt(CCPoint location)
		{
			for (int i = Children.Count - 1; i >= 0; i--)
			{
				if (!(Children[i] is CCMenuItem item) || !item.Visible || !item.Enabled)
					continue;
				CCPoint local = item.ConvertToNodeSpace(location);
				CCSize size = item.ContentSize;
				if (new CCRect(0, 0, size.Width, size.Height).ContainsPoint(local))
					return item;
			}
			return null;
		}

		internal bool HandleTouchBegan(CCTouch touch)
		{
			if (!IsVisibleInTree())
				return false;
			CCMenuItem item = ItemAt(touch.Location);
			if (item == null)
				return false;
			MySelectedItem = item;
			item.Selected();
			return true;
		}

		internal void HandleTouchMoved(CCTouch touch)
		{
			CCMenuItem item = IsVisibleInTree() ? ItemAt(touch.Location) : null;
			if (item == MySelectedItem)
				return;
			if (MySelectedItem != null)
				MySelectedItem.Unselected();
			MySelectedItem = item;
			if (item != null)
				item.Selected();
		}

		internal void HandleTouchEnded(CCTouch touch)
		{
			HandleTouchMoved(touch);
			CCMenuItem item = MySelectedItem;
			MySelectedItem = null;
			if (item != null)
			{
				item.Unselected();
				item.Activate();
			}
		}
	}

	public class CCMenuItem : CCNode
	{
		private readonly Action<CCMenuItem> MySelector;
		private bool MyEnabled = true;

		public CCMenuItem(Action<CCMenuItem> selector)
		{
			MySelector = selector;
			AnchorPoint = new CCPoint(0.5f, 0.5f);
		}

		public bool Enabled
		{
			get { return MyEnabled; }
			set { MyEnabled = value; }
		}

		public bool IsSelected { get; private set; }

		public virtual void Selected()
		{
			IsSelected = true;
		}

		public virtual void Unselected()
		{
			IsSelected = false;
		}

		/// <summary>Calls the selector with this item when the item is enabled and visible.</summary>
		public virtual void Activate()
		{
			if (MyEnabled && Visible && MySelector != null)
				MySelector(this);
		}
	}

	/// <summary>An item showing one node normally and another while selected; its size is the normal node's.</summary>
	public class CCMenuItemSprite : CCMenuItem
	{
		private readonly CCNode MyNormalImage;
		private readonly CCNode MySelectedImage;

		public CCMenuItemSprite(CCNode normalSprite, CCNode selectedSprite, Action<CCMenuItem> selector) : base(selector)
		{
			MyNormalImage = normalSprite;
			MySelectedImage = selectedSprite;
			if (normalSprite != null)
			{
				normalSprite.AnchorPoint = CCPoint.Zero;
				normalSprite.Position = CCPoint.Zero;
				AddChild(normalSprite);
				ContentSize = normalSprite.ContentSize;
			}
			if (selectedSprite != null)
			{
				selectedSprite.AnchorPoint = CCPoint.Zero;
				selectedSprite.Position = CCPoint.Zero;
				selectedSprite.Visible = false;
				AddChild(selectedSprite);
			}
		}

		public override void Selected()
		{
			base.Selected();
			if (MySelectedImage != null)
			{
				MySelectedImage.Visible = true;
				if (MyNormalImage != null)
					MyNormalImage.Visible = false;
			}
		}

		public override void Unselected()
		{
			base.Unselected();
			if (MyNormalImage != null)
				MyNormalImage.Visible = true;
			if (MySelectedImage != null)
				MySelectedImage.Visible = false;
		}
	}
}
