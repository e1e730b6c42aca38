// Stand-in for the Cocos2D-XNA engine: action base classes, instant actions and the composite actions
// (sequence, spawn, repeat, repeat forever, delay).
using System;
using System.Collections.Generic;

namespace Cocos2D
{
	public interface ICCCopyable
	{
		object Copy(ICCCopyable zone);
	}

	public abstract class CCAction : ICCCopyable
	{
		protected CCNode m_pTarget;

		/// <summary>The node whose action list holds this action (set by the node, null when not running).</summary>
		internal CCNode MyRunningOn;

		protected CCAction()
		{
			Tag = -1;
		}

		protected CCAction(CCAction copy)
		{
			Tag = copy.Tag;
		}

		public int Tag { get; set; }

		/// <summary>An unstarted copy.</summary>
		public object Copy()
		{
			return Copy(null);
		}

		/// <summary>With a zone, copies this action's settings into it; without, returns a new copy.</summary>
		public virtual object Copy(ICCCopyable zone)
		{
			if (zone is CCAction other)
			{
				other.Tag = Tag;
				return other;
			}
			throw new NotSupportedException(GetType().Name + " does not implement Copy.");
		}

		internal virtual bool IsDone
		{
			get { return true; }
		}

		protected internal virtual void StartWithTarget(CCNode target)
		{
			m_pTarget = target;
		}

		/// <summary>Runs when the action finishes or is stopped early.</summary>
		public virtual void Stop()
		{
		}

		/// <summary>Advances by dt seconds of frame time.</summary>
		internal virtual void Step(float dt)
		{
		}

		/// <summary>Applies the action at normalised time t (0..1).</summary>
		public virtual void Update(float t)
		{
		}
	}

	public abstract class CCFiniteTimeAction : CCAction
	{
		private float MyDuration;

		protected CCFiniteTimeAction()
		{
		}

		protected CCFiniteTimeAction(float duration)
		{
			MyDuration = duration;
		}

		protected CCFiniteTimeAction(CCFiniteTimeAction copy) : base(copy)
		{
			MyDuration = copy.MyDuration;
		}

		public virtual float Duration
		{
			get { return MyDuration; }
			set { MyDuration = value; }
		}

		public virtual CCFiniteTimeAction Reverse()
		{
			// The stub throws for any action that does not override Reverse, while Cocos2D-XNA's
			// base Reverse logs a message and returns null.
			throw new NotSupportedException(GetType().Name + " cannot be reversed.");
		}

		/// <summary>
		/// Brings the action to the given local time in seconds (0..Duration). Composite actions route this to
		/// their children with double precision; others apply Update(time / Duration).
		/// </summary>
		internal virtual void AdvanceTo(double time)
		{
			float duration = Duration;
			Update(duration > 0 ? (float)Math.Min(1.0, time / duration) : 1f);
		}

		/// <summary>Tolerance for comparing child end times, which mix float durations and double sums.</summary>
		internal const double TimeEpsilon = 1e-5;

		internal static CCFiniteTimeAction CopyOf(CCFiniteTimeAction action)
		{
			return (CCFiniteTimeAction)action.Copy();
		}
	}

	public class CCActionInterval : CCFiniteTimeAction
	{
		private double MyElapsed;
		private bool MyFinished;

		public CCActionInterval()
		{
		}

		public CCActionInterval(float duration) : base(duration)
		{
		}

		public bool InitWithDuration(float duration)
		{
			Duration = duration;
			MyElapsed = 0;
			return true;
		}

		internal float Elapsed
		{
			get { return (float)MyElapsed; }
		}

		internal override bool IsDone
		{
			get { return MyFinished; }
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyElapsed = 0;
			MyFinished = false;
		}

		internal override void Step(float dt)
		{
			// The first Step counts its dt here. Cocos2D-XNA's interval actions instead treat the
			// first step as time zero and ignore that frame's dt.
			MyElapsed += Math.Max(0f, dt);
			double duration = Duration;
			if (MyElapsed >= duration)
			{
				MyElapsed = duration;
				MyFinished = true;
			}
			AdvanceTo(MyElapsed);
		}
	}

	public class CCActionInstant : CCFiniteTimeAction
	{
		private bool MyFinished;

		public CCActionInstant()
		{
		}

		protected CCActionInstant(CCActionInstant copy) : base(copy)
		{
		}

		/// <summary>
		/// An instant action reports not done here until it has been stepped once. Cocos2D-XNA's
		/// instant actions always report IsDone as true.
		/// </summary>
		internal override bool IsDone
		{
			get { return MyFinished; }
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyFinished = false;
		}

		internal override void Step(float dt)
		{
			MyFinished = true;
			Update(1);
		}
	}

	#region Instant actions

	public class CCShow : CCActionInstant
	{
		public CCShow()
		{
		}

		public override void Update(float t)
		{
			m_pTarget.Visible = true;
		}

		public override CCFiniteTimeAction Reverse() { return new CCHide(); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCShow { Tag = Tag }; }
	}

	public class CCHide : CCActionInstant
	{
		public CCHide()
		{
		}

		public override void Update(float t)
		{
			m_pTarget.Visible = false;
		}

		public override CCFiniteTimeAction Reverse() { return new CCShow(); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCHide { Tag = Tag }; }
	}

	public class CCRemoveSelf : CCActionInstant
	{
		private readonly bool MyCleanup;

		public CCRemoveSelf() : this(true)
		{
		}

		public CCRemoveSelf(bool cleanup)
		{
			MyCleanup = cleanup;
		}

		public override void Update(float t)
		{
			m_pTarget.RemoveFromParentAndCleanup(MyCleanup);
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCRemoveSelf(MyCleanup) { Tag = Tag }; }
	}

	public class CCCallFunc : CCActionInstant
	{
		private readonly Action MySelector;

		public CCCallFunc(Action selector)
		{
			MySelector = selector;
		}

		public override void Update(float t)
		{
			if (MySelector != null)
				MySelector();
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCCallFunc(MySelector) { Tag = Tag }; }
	}

	public class CCCallFuncN : CCActionInstant
	{
		private readonly Action<CCNode> MySelector;

		public CCCallFuncN(Action<CCNode> selector)
		{
			MySelector = selector;
		}

		public override void Update(float t)
		{
			if (MySelector != null)
				MySelector(m_pTarget);
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCCallFuncN(MySelector) { Tag = Tag }; }
	}

	public class CCCallFuncND : CCActionInstant
	{
		private readonly Action<CCNode, object> MySelector;
		private readonly object MyData;

		public CCCallFuncND(Action<CCNode, object> selector, object data)
		{
			MySelector = selector;
			MyData = data;
		}

		public override void Update(float t)
		{
			if (MySelector != null)
				MySelector(m_pTarget, MyData);
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCCallFuncND(MySelector, MyData) { Tag = Tag }; }
	}

	#endregion

	#region Composite actions

	public class CCDelayTime : CCActionInterval
	{
		public CCDelayTime(float duration) : base(duration)
		{
		}

		public override CCFiniteTimeAction Reverse() { return new CCDelayTime(Duration); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCDelayTime(Duration) { Tag = Tag }; }
	}

	/// <summary>
	/// Runs its actions one after another. A CCRepeatForever as the last action keeps running after the others end,
	/// so the sequence itself never finishes.
	/// </summary>
	public class CCSequence : CCActionInterval
	{
		private readonly CCFiniteTimeAction[] MyActions;
		private readonly CCRepeatForever MyForeverTail;
		private int MyCurrent;
		private bool MyCurrentStarted;
		private bool MyTailStarted;
		private bool MyStopped;

		public CCSequence(params CCFiniteTimeAction[] actions)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction action in actions)
				if (action != null)
					list.Add(action);
			if (list.Count > 0 && list[list.Count - 1] is CCRepeatForever forever)
			{
				MyForeverTail = forever;
				list.RemoveAt(list.Count - 1);
			}
			MyActions = list.ToArray();
			float duration = 0;
			foreach (CCFiniteTimeAction action in MyActions)
				duration += action.Duration;
			InitWithDuration(duration);
		}

		internal override bool IsDone
		{
			get { return MyForeverTail == null && base.IsDone; }
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyCurrent = 0;
			MyCurrentStarted = false;
			MyTailStarted = false;
			MyStopped = false;
		}

		internal override void Step(float dt)
		{
			if (MyForeverTail != null && MyTailStarted)
			{
				MyForeverTail.Step(dt);
				return;
			}
			float before = Elapsed;
			base.Step(dt);
			if (MyForeverTail != null && base.IsDone && !MyStopped)
			{
				MyTailStarted = true;
				MyForeverTail.StartWithTarget(m_pTarget);
				MyForeverTail.Step(Math.Max(0f, before + dt - Duration));
			}
		}

		public override void Update(float t)
		{
			AdvanceTo(t * (double)Duration);
		}

		internal override void AdvanceTo(double time)
		{
			// At the end every remaining action completes, whatever float rounding did to the sum of durations.
			if (time >= Duration - TimeEpsilon)
				time = double.PositiveInfinity;
			double start = 0;
			for (int i = 0; i < MyCurrent; i++)
				start += MyActions[i].Duration;
			while (MyCurrent < MyActions.Length && !MyStopped)
			{
				CCFiniteTimeAction action = MyActions[MyCurrent];
				double duration = action.Duration;
				if (time < start - TimeEpsilon)
					break;
				if (!MyCurrentStarted)
				{
					MyCurrentStarted = true;
					action.StartWithTarget(m_pTarget);
					if (MyStopped)
						break;
				}
				if (time >= start + duration - TimeEpsilon)
				{
					action.AdvanceTo(duration);
					if (MyStopped)
						break;
					action.Stop();
					MyCurrent++;
					MyCurrentStarted = false;
					start += duration;
				}
				else
				{
					action.AdvanceTo(time - start);
					break;
				}
			}
		}

		public override void Stop()
		{
			if (!MyStopped)
			{
				MyStopped = true;
				if (MyTailStarted)
					MyForeverTail.Stop();
				else if (MyCurrentStarted && MyCurrent < MyActions.Length)
					MyActions[MyCurrent].Stop();
				MyCurrentStarted = false;
			}
			base.Stop();
		}

		public override CCFiniteTimeAction Reverse()
		{
			List<CCFiniteTimeAction> reversed = new List<CCFiniteTimeAction>();
			for (int i = MyActions.Length - 1; i >= 0; i--)
				reversed.Add(MyActions[i].Reverse());
			return new CCSequence(reversed.ToArray());
		}

		public override object Copy(ICCCopyable zone)
		{
			if (zone != null)
				return base.Copy(zone);
			List<CCFiniteTimeAction> copies = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction action in MyActions)
				copies.Add(CopyOf(action));
			if (MyForeverTail != null)
				copies.Add(CopyOf(MyForeverTail));
			return new CCSequence(copies.ToArray()) { Tag = Tag };
		}
	}

	/// <summary>Runs its actions at the same time; it lasts as long as the longest one.</summary>
	public class CCSpawn : CCActionInterval
	{
		private readonly CCFiniteTimeAction[] MyActions;
		private bool[] MyFinished;

		public CCSpawn(params CCFiniteTimeAction[] actions)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction action in actions)
				if (action != null)
					list.Add(action);
			MyActions = list.ToArray();
			float duration = 0;
			foreach (CCFiniteTimeAction action in MyActions)
				duration = Math.Max(duration, action.Duration);
			InitWithDuration(duration);
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyFinished = new bool[MyActions.Length];
			foreach (CCFiniteTimeAction action in MyActions)
				action.StartWithTarget(target);
		}

		public override void Update(float t)
		{
			AdvanceTo(t * (double)Duration);
		}

		internal override void AdvanceTo(double time)
		{
			for (int i = 0; i < MyActions.Length; i++)
			{
				if (MyFinished[i])
					continue;
				double duration = MyActions[i].Duration;
				MyActions[i].AdvanceTo(Math.Min(time, duration));
				if (time >= duration - TimeEpsilon && !MyFinished[i])
				{
					MyFinished[i] = true;
					MyActions[i].Stop();
				}
			}
		}

		public override void Stop()
		{
			if (MyFinished != null)
			{
				for (int i = 0; i < MyActions.Length; i++)
				{
					if (!MyFinished[i])
					{
						MyFinished[i] = true;
						MyActions[i].Stop();
					}
				}
			}
			base.Stop();
		}

		public override CCFiniteTimeAction Reverse()
		{
			List<CCFiniteTimeAction> reversed = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction action in MyActions)
				reversed.Add(action.Reverse());
			return new CCSpawn(reversed.ToArray());
		}

		public override object Copy(ICCCopyable zone)
		{
			if (zone != null)
				return base.Copy(zone);
			List<CCFiniteTimeAction> copies = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction action in MyActions)
				copies.Add(CopyOf(action));
			return new CCSpawn(copies.ToArray()) { Tag = Tag };
		}
	}

	/// <summary>Runs the inner action the given number of times, restarting it each time.</summary>
	public class CCRepeat : CCActionInterval
	{
		private readonly CCFiniteTimeAction MyInner;
		private readonly uint MyTimes;
		private uint MyDone;
		private bool MyInnerStarted;
		private bool MyStopped;

		public CCRepeat(CCFiniteTimeAction action, uint times)
		{
			MyInner = action;
			MyTimes = times;
			InitWithDuration(action.Duration * times);
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyDone = 0;
			MyStopped = false;
			MyInnerStarted = false;
		}

		public override void Update(float t)
		{
			AdvanceTo(t * (double)MyInner.Duration * MyTimes);
		}

		internal override void AdvanceTo(double time)
		{
			double inner = MyInner.Duration;
			if (time >= Duration - TimeEpsilon)
				time = double.PositiveInfinity;
			while (MyDone < MyTimes && !MyStopped)
			{
				if (!MyInnerStarted)
				{
					MyInnerStarted = true;
					MyInner.StartWithTarget(m_pTarget);
				}
				double start = inner * MyDone;
				if (time >= start + inner - TimeEpsilon)
				{
					MyInner.AdvanceTo(inner);
					if (MyStopped)
						break;
					MyInner.Stop();
					MyInnerStarted = false;
					MyDone++;
					// An empty inner action would otherwise loop through every repeat in one frame.
					if (inner <= 0 && time <= start)
						break;
				}
				else
				{
					MyInner.AdvanceTo(Math.Max(0, time - start));
					break;
				}
			}
		}

		public override void Stop()
		{
			if (!MyStopped)
			{
				MyStopped = true;
				if (MyInnerStarted)
					MyInner.Stop();
				MyInnerStarted = false;
			}
			base.Stop();
		}

		public override CCFiniteTimeAction Reverse() { return new CCRepeat(MyInner.Reverse(), MyTimes); }

		public override object Copy(ICCCopyable zone)
		{
			return zone != null ? base.Copy(zone) : new CCRepeat(CopyOf(MyInner), MyTimes) { Tag = Tag };
		}
	}

	/// <summary>Restarts the inner action whenever it ends; never finishes.</summary>
	public class CCRepeatForever : CCActionInterval
	{
		private readonly CCActionInterval MyInner;
		private double MyTime;
		private bool MyStopped;

		public CCRepeatForever(CCActionInterval action)
		{
			MyInner = action;
			InitWithDuration(action.Duration);
		}

		internal override bool IsDone
		{
			get { return false; }
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyTime = 0;
			MyStopped = false;
			MyInner.StartWithTarget(target);
		}

		internal override void Step(float dt)
		{
			MyTime += Math.Max(0f, dt);
			double inner = MyInner.Duration;
			// Time left over at the end of a cycle carries into the next one.
			for (int cycles = 0; MyTime >= inner && !MyStopped; cycles++)
			{
				MyInner.AdvanceTo(inner);
				if (MyStopped)
					return;
				MyInner.Stop();
				MyInner.StartWithTarget(m_pTarget);
				if (inner <= 0 || cycles >= 100)
				{
					MyTime = 0;
					return;
				}
				MyTime -= inner;
			}
			if (!MyStopped)
				MyInner.AdvanceTo(MyTime);
		}

		internal override void AdvanceTo(double time)
		{
		}

		public override void Stop()
		{
			if (!MyStopped)
			{
				MyStopped = true;
				MyInner.Stop();
			}
			base.Stop();
		}

		public override CCFiniteTimeAction Reverse() { return new CCRepeatForever((CCActionInterval)MyInner.Reverse()); }

		public override object Copy(ICCCopyable zone)
		{
			return zone != null ? base.Copy(zone) : new CCRepeatForever((CCActionInterval)CopyOf(MyInner)) { Tag = Tag };
		}
	}

	#endregion
}
