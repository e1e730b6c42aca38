// Stand-in for the Cocos2D-XNA engine: the scheduler (per-frame updates and timed callbacks) and the action manager.
// Work on a node runs only while the node is in the running scene and not paused, so anything scheduled or started
// in a scene's constructor begins when the scene starts running.
using System;
using System.Collections.Generic;

namespace Cocos2D
{
	internal sealed class CCScheduler
	{
		public static readonly CCScheduler Shared = new CCScheduler();

		private sealed class Entry
		{
			public CCNode Target;
			public Action<float> Selector;	// null for the node's Update
			public float Interval;
			public bool Once;
			public float Delay;
			public bool DelayDone;
			public float Elapsed;
			public bool Removed;
		}

		private readonly List<Entry> MyUpdates = new List<Entry>();
		private readonly List<Entry> MyTimers = new List<Entry>();

		private static bool IsActive(CCNode node)
		{
			return node.MyRunning && !node.MyPaused;
		}

		public void ScheduleUpdate(CCNode target)
		{
			foreach (Entry e in MyUpdates)
				if (e.Target == target && !e.Removed)
					return;
			MyUpdates.Add(new Entry { Target = target });
		}

		public void UnscheduleUpdate(CCNode target)
		{
			foreach (Entry e in MyUpdates)
				if (e.Target == target)
					e.Removed = true;
		}

		public void Schedule(CCNode target, Action<float> selector, float interval, bool once, float delay)
		{
			if (selector == null)
				throw new ArgumentNullException(nameof(selector));
			foreach (Entry e in MyTimers)
			{
				if (e.Removed || e.Target != target || !e.Selector.Equals(selector))
					continue;
				if (once)
				{
					// Scheduling a pending one-shot again restarts its delay.
					e.Removed = true;
					break;
				}
				e.Interval = interval;
				return;
			}
			MyTimers.Add(new Entry { Target = target, Selector = selector, Interval = interval, Once = once, Delay = delay });
		}

		public void Unschedule(CCNode target, Action<float> selector)
		{
			if (selector == null)
				return;
			foreach (Entry e in MyTimers)
				if (e.Target == target && e.Selector.Equals(selector))
					e.Removed = true;
		}

		public void UnscheduleAll(CCNode target)
		{
			foreach (Entry e in MyUpdates)
				if (e.Target == target)
					e.Removed = true;
			foreach (Entry e in MyTimers)
				if (e.Target == target)
					e.Removed = true;
		}

		/// <summary>One frame: actions first, then Update(dt) of scheduled nodes, then timers.</summary>
		public void Tick(float dt)
		{
			CCActionManager.Shared.Tick(dt);

			foreach (Entry e in MyUpdates.ToArray())
				if (!e.Removed && IsActive(e.Target))
					e.Target.Update(dt);

			foreach (Entry e in MyTimers.ToArray())
			{
				if (e.Removed || !IsActive(e.Target))
					continue;
				e.Elapsed += dt;
				bool fire;
				if (!e.DelayDone)
				{
					fire = e.Elapsed >= e.Delay;
					if (fire)
						e.DelayDone = true;
				}
				else
					fire = e.Elapsed >= e.Interval;
				if (!fire)
					continue;
				float elapsed = e.Elapsed;
				e.Elapsed = 0;
				if (e.Once)
					e.Removed = true;
				e.Selector(elapsed);
			}

			MyUpdates.RemoveAll(e => e.Removed);
			MyTimers.RemoveAll(e => e.Removed);
		}

		/// <summary>Forgets everything (used by tests that restart the engine state).</summary>
		public void Clear()
		{
			MyUpdates.Clear();
			MyTimers.Clear();
		}
	}

	internal sealed class CCActionManager
	{
		public static readonly CCActionManager Shared = new CCActionManager();

		private readonly List<CCNode> MyTargets = new List<CCNode>();
		private readonly HashSet<CCNode> MyTargetSet = new HashSet<CCNode>();

		public void Register(CCNode target)
		{
			if (MyTargetSet.Add(target))
				MyTargets.Add(target);
		}

		public void Tick(float dt)
		{
			foreach (CCNode target in MyTargets.ToArray())
			{
				if (!target.MyRunning || target.MyPaused || target.MyActions.Count == 0)
					continue;
				foreach (CCAction action in target.MyActions.ToArray())
				{
					if (action.MyRunningOn != target)
						continue;
					action.Step(dt);
					if (action.MyRunningOn == target && action.IsDone)
					{
						target.MyActions.Remove(action);
						action.MyRunningOn = null;
						action.Stop();
					}
				}
			}
			// Nodes without actions leave the list, so detached nodes do not pile up.
			for (int i = MyTargets.Count - 1; i >= 0; i--)
			{
				if (MyTargets[i].MyActions.Count == 0)
				{
					MyTargetSet.Remove(MyTargets[i]);
					MyTargets.RemoveAt(i);
				}
			}
		}

		public void Clear()
		{
			MyTargets.Clear();
			MyTargetSet.Clear();
		}
	}
}
