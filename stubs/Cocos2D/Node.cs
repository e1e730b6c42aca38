// Stand-in for the Cocos2D-XNA engine: the scene graph node (transforms, children, z-order, tags, names,
// actions and scheduling entry points).
using System;
using System.Collections.Generic;

namespace Cocos2D
{
	public class CCNode
	{
		#region Fields

		private static int MyArrivalCounter;

		private CCPoint MyPosition;
		private CCPoint MyAnchorPoint;
		private CCSize MyContentSize;
		private float MyScaleX = 1;
		private float MyScaleY = 1;
		private float MyRotation;
		private int MyZOrder;
		private readonly List<CCNode> MyChildren = new List<CCNode>();

		internal int MyOrderOfArrival;
		internal bool MyIgnoreAnchorPointForPosition;
		internal bool MyRunning;
		internal bool MyPaused;
		internal readonly List<CCAction> MyActions = new List<CCAction>();

		#endregion

		public CCNode()
		{
			Tag = -1;
			Visible = true;
		}

		public virtual bool Init()
		{
			return true;
		}

		#region Properties

		public CCPoint Position
		{
			get { return MyPosition; }
			set { MyPosition = value; }
		}

		public float PositionX
		{
			get { return MyPosition.X; }
			set { MyPosition.X = value; }
		}

		public float PositionY
		{
			get { return MyPosition.Y; }
			set { MyPosition.Y = value; }
		}

		public CCPoint AnchorPoint
		{
			get { return MyAnchorPoint; }
			set { MyAnchorPoint = value; }
		}

		internal CCPoint AnchorPointInPoints
		{
			get { return new CCPoint(MyAnchorPoint.X * MyContentSize.Width, MyAnchorPoint.Y * MyContentSize.Height); }
		}

		public CCSize ContentSize
		{
			get { return MyContentSize; }
			set { MyContentSize = value; }
		}

		/// <summary>Degrees, clockwise-positive.</summary>
		public float Rotation
		{
			get { return MyRotation; }
			set { MyRotation = value; }
		}

		/// <summary>Reads ScaleX; sets both axes.</summary>
		public float Scale
		{
			get { return MyScaleX; }
			set { MyScaleX = value; MyScaleY = value; }
		}

		public float ScaleX
		{
			get { return MyScaleX; }
			set { MyScaleX = value; }
		}

		public float ScaleY
		{
			get { return MyScaleY; }
			set { MyScaleY = value; }
		}

		public bool Visible { get; set; }

		public int Tag { get; set; }

		public string Name { get; set; }

		public object UserData { get; set; }

		public int ZOrder
		{
			get { return MyZOrder; }
			set
			{
				if (Parent != null)
					Parent.ReorderChild(this, value);
				else
					MyZOrder = value;
			}
		}

		public CCNode Parent { get; private set; }

		/// <summary>The children in drawing order (z, then insertion order). Never null.</summary>
		public List<CCNode> Children
		{
			get { return MyChildren; }
		}

		public int ChildrenCount
		{
			get { return MyChildren.Count; }
		}

		/// <summary>True while the node is part of the running scene (or the notification node).</summary>
		public bool IsRunning
		{
			get { return MyRunning; }
		}

		/// <summary>The content rectangle in the parent's coordinate space.</summary>
		public CCRect BoundingBox
		{
			get { return TransformRect(new CCRect(0, 0, MyContentSize.Width, MyContentSize.Height), NodeToParentTransform()); }
		}

		#endregion

		#region Transforms

		internal CCAffine NodeToParentTransform()
		{
			CCPoint anchor = AnchorPointInPoints;
			float x = MyPosition.X;
			float y = MyPosition.Y;
			if (MyIgnoreAnchorPointForPosition)
			{
				x += anchor.X;
				y += anchor.Y;
			}
			double radians = -MyRotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			CCAffine t = new CCAffine
			{
				A = cos * MyScaleX,
				B = sin * MyScaleX,
				C = -sin * MyScaleY,
				D = cos * MyScaleY
			};
			t.TX = x - (t.A * anchor.X + t.C * anchor.Y);
			t.TY = y - (t.B * anchor.X + t.D * anchor.Y);
			return t;
		}

		internal CCAffine NodeToWorldTransform()
		{
			CCAffine t = NodeToParentTransform();
			for (CCNode p = Parent; p != null; p = p.Parent)
				t = t.Then(p.NodeToParentTransform());
			return t;
		}

		/// <summary>Converts a point from this node's space to world (scene) space.</summary>
		public CCPoint ConvertToWorldSpace(CCPoint nodePoint)
		{
			return NodeToWorldTransform().Apply(nodePoint);
		}

		/// <summary>Converts a point from world (scene) space to this node's space.</summary>
		public CCPoint ConvertToNodeSpace(CCPoint worldPoint)
		{
			return NodeToWorldTransform().Invert().Apply(worldPoint);
		}

		internal static CCRect TransformRect(CCRect rect, CCAffine t)
		{
			CCPoint p1 = t.Apply(new CCPoint(rect.MinX, rect.MinY));
			CCPoint p2 = t.Apply(new CCPoint(rect.MaxX, rect.MinY));
			CCPoint p3 = t.Apply(new CCPoint(rect.MinX, rect.MaxY));
			CCPoint p4 = t.Apply(new CCPoint(rect.MaxX, rect.MaxY));
			float minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
			float maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
			float minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
			float maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
			return new CCRect(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>True when this node and all its ancestors are visible.</summary>
		internal bool IsVisibleInTree()
		{
			for (CCNode n = this; n != null; n = n.Parent)
				if (!n.Visible)
					return false;
			return true;
		}

		#endregion

		#region Children

		public void AddChild(CCNode child)
		{
			AddChild(child, child.MyZOrder, child.Tag);
		}

		public void AddChild(CCNode child, int zOrder)
		{
			AddChild(child, zOrder, child.Tag);
		}

		public void AddChild(CCNode child, int zOrder, int tag)
		{
			if (child == null)
				throw new ArgumentNullException(nameof(child));
			if (child.Parent != null)
				throw new InvalidOperationException("The child already has a parent.");
			child.Tag = tag;
			child.Parent = this;
			InsertChild(child, zOrder);
			if (MyRunning)
				child.OnEnter();
		}

		private void InsertChild(CCNode child, int zOrder)
		{
			child.MyZOrder = zOrder;
			child.MyOrderOfArrival = ++MyArrivalCounter;
			int index = MyChildren.Count;
			while (index > 0 && MyChildren[index - 1].MyZOrder > zOrder)
				index--;
			MyChildren.Insert(index, child);
		}

		public void ReorderChild(CCNode child, int zOrder)
		{
			if (child == null || child.Parent != this)
				return;
			MyChildren.Remove(child);
			InsertChild(child, zOrder);
		}

		public void RemoveChild(CCNode child)
		{
			RemoveChild(child, true);
		}

		public void RemoveChild(CCNode child, bool cleanup)
		{
			if (child == null || child.Parent != this)
				return;
			if (child.MyRunning)
				child.OnExit();
			if (cleanup)
				child.Cleanup();
			MyChildren.Remove(child);
			child.Parent = null;
		}

		public void RemoveChildByTag(int tag, bool cleanup)
		{
			RemoveChild(GetChildByTag(tag), cleanup);
		}

		public void RemoveAllChildrenWithCleanup(bool cleanup)
		{
			foreach (CCNode child in MyChildren.ToArray())
				RemoveChild(child, cleanup);
		}

		public void RemoveFromParent()
		{
			RemoveFromParentAndCleanup(true);
		}

		public void RemoveFromParentAndCleanup(bool cleanup)
		{
			if (Parent != null)
				Parent.RemoveChild(this, cleanup);
		}

		public CCNode GetChildByTag(int tag)
		{
			foreach (CCNode child in MyChildren)
				if (child.Tag == tag)
					return child;
			return null;
		}

		public CCNode GetChildByName(string name)
		{
			foreach (CCNode child in MyChildren)
				if (child.Name == name)
					return child;
			return null;
		}

		#endregion

		#region Life cycle

		/// <summary>Called when the node joins the running scene; starts its actions, schedules and touch handling.</summary>
		public virtual void OnEnter()
		{
			MyRunning = true;
			MyPaused = false;
			foreach (CCNode child in MyChildren.ToArray())
				if (child.Parent == this && !child.MyRunning)
					child.OnEnter();
		}

		/// <summary>Called when the node leaves the running scene; its actions and schedules wait until it enters again.</summary>
		public virtual void OnExit()
		{
			MyRunning = false;
			foreach (CCNode child in MyChildren.ToArray())
				if (child.MyRunning)
					child.OnExit();
		}

		/// <summary>Stops all actions and schedules of this node and of its children.</summary>
		public virtual void Cleanup()
		{
			StopAllActions();
			CCScheduler.Shared.UnscheduleAll(this);
			foreach (CCNode child in MyChildren.ToArray())
				child.Cleanup();
		}

		#endregion

		#region Scheduling

		/// <summary>Called every frame after ScheduleUpdate.</summary>
		public virtual void Update(float dt)
		{
		}

		public void ScheduleUpdate()
		{
			if (!CCDirector.SharedDirector.IsGameThread)
			{
				CCDirector.SharedDirector.RunOnGameThread(ScheduleUpdate);
				return;
			}
			CCScheduler.Shared.ScheduleUpdate(this);
		}

		public void UnscheduleUpdate()
		{
			if (!CCDirector.SharedDirector.IsGameThread)
			{
				CCDirector.SharedDirector.RunOnGameThread(UnscheduleUpdate);
				return;
			}
			CCScheduler.Shared.UnscheduleUpdate(this);
		}

		/// <summary>Calls the selector every frame until unscheduled.</summary>
		public void Schedule(Action<float> selector)
		{
			if (!CCDirector.SharedDirector.IsGameThread)
			{
				CCDirector.SharedDirector.RunOnGameThread(() => Schedule(selector));
				return;
			}
			CCScheduler.Shared.Schedule(this, selector, 0, false, 0);
		}

		/// <summary>Calls the selector once after delay seconds (0 = the next frame).</summary>
		public void ScheduleOnce(Action<float> selector, float delay)
		{
			if (!CCDirector.SharedDirector.IsGameThread)
			{
				CCDirector.SharedDirector.RunOnGameThread(() => ScheduleOnce(selector, delay));
				return;
			}
			CCScheduler.Shared.Schedule(this, selector, 0, true, delay);
		}

		public void Unschedule(Action<float> selector)
		{
			if (!CCDirector.SharedDirector.IsGameThread)
			{
				CCDirector.SharedDirector.RunOnGameThread(() => Unschedule(selector));
				return;
			}
			CCScheduler.Shared.Unschedule(this, selector);
		}

		/// <summary>Pauses this node only; children keep running unless paused themselves.</summary>
		public void PauseSchedulerAndActions()
		{
			MyPaused = true;
		}

		public void ResumeSchedulerAndActions()
		{
			MyPaused = false;
		}

		#endregion

		#region Actions

		public CCAction RunAction(CCAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			MyActions.Add(action);
			action.MyRunningOn = this;
			CCActionManager.Shared.Register(this);
			action.StartWithTarget(this);
			return action;
		}

		public void StopAllActions()
		{
			if (MyActions.Count == 0)
				return;
			CCAction[] actions = MyActions.ToArray();
			MyActions.Clear();
			foreach (CCAction action in actions)
			{
				action.MyRunningOn = null;
				action.Stop();
			}
		}

		public void StopAction(CCAction action)
		{
			if (action == null || !MyActions.Remove(action))
				return;
			action.MyRunningOn = null;
			action.Stop();
		}

		public void StopActionByTag(int tag)
		{
			StopAction(GetActionByTag(tag));
		}

		public CCAction GetActionByTag(int tag)
		{
			foreach (CCAction action in MyActions)
				if (action.Tag == tag)
					return action;
			return null;
		}

		public int NumberOfRunningActions()
		{
			return MyActions.Count;
		}

		#endregion

		#region Drawing

		/// <summary>Draws this node's own content in its local space (children are drawn by the renderer).</summary>
		internal virtual void Draw(CCRenderer renderer, CCAffine worldTransform)
		{
		}

		#endregion
	}
}
