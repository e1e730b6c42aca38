// Stand-in for Xamarin.Essentials.MainThread (the served package throws off the phone): work handed in
// from any thread waits in a queue until the engine's frame loop runs it on the game thread.
using System;
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
	public static class MainThread
	{
		private static readonly ConcurrentQueue<Action> MyPending = new ConcurrentQueue<Action>();

		/// <summary>
		/// Always queues, even on the game thread: the action runs at the next ProcessPending.
		/// </summary>
		public static void BeginInvokeOnMainThread(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}
			MyPending.Enqueue(action);
		}

		/// <summary>
		/// Called by the engine once a frame, on the game thread. Runs what was queued before the call;
		/// what those actions queue waits for the next frame.
		/// </summary>
		public static void ProcessPending()
		{
			for (int count = MyPending.Count; count > 0 && MyPending.TryDequeue(out Action action); count--)
			{
				action();
			}
		}
	}
}
