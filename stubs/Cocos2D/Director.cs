// Stand-in for the Cocos2D-XNA engine: the director (running scene, scene replacement, pause/resume, the frame loop,
// the notification node and work queued from other threads).
using System;
using System.Collections.Generic;

namespace Cocos2D
{
	public class CCDirector
	{
		private static readonly CCDirector MyShared = new CCDirector();

		private readonly object MyQueueLock = new object();
		private List<Action> MyQueue = new List<Action>();
		private CCScene MyNextScene;
		private CCNode MyNotificationNode;
		private volatile bool MyPaused;
		private volatile int MyGameThreadId;

		private CCDirector()
		{
			WinSize = new CCSize(1080, 1920);
			AnimationInterval = 1.0 / 60;
			TouchDispatcher = new CCTouchDispatcher();
		}

		public static CCDirector SharedDirector
		{
			get { return MyShared; }
		}

		/// <summary>The design resolution (1080 x 1920 until CCDrawManager.SetDesignResolutionSize).</summary>
		public CCSize WinSize { get; internal set; }

		public CCScene RunningScene { get; private set; }

		public bool IsPaused
		{
			get { return MyPaused; }
		}

		public double AnimationInterval { get; set; }

		public CCDirectorProjection Projection { get; set; }

		public bool GamePadEnabled { get; set; }

		public CCTouchDispatcher TouchDispatcher { get; private set; }

		/// <summary>Drawn above the running scene and touched before it; kept across scene changes.</summary>
		public CCNode NotificationNode
		{
			get { return MyNotificationNode; }
			set
			{
				if (MyNotificationNode == value)
					return;
				if (MyNotificationNode != null && MyNotificationNode.MyRunning)
					MyNotificationNode.OnExit();
				MyNotificationNode = value;
				if (value != null)
					value.OnEnter();
			}
		}

		public void SetOpenGlView()
		{
		}

		/// <summary>Starts the first scene (applied on the next MainLoop).</summary>
		public void RunWithScene(CCScene scene)
		{
			ReplaceScene(scene);
		}

		/// <summary>Switches scenes on the next MainLoop; the old scene is exited and cleaned up.</summary>
		public void ReplaceScene(CCScene scene)
		{
			if (scene == null)
				throw new ArgumentNullException(nameof(scene));
			lock (MyQueueLock)
				MyNextScene = scene;
		}

		public void Pause()
		{
			MyPaused = true;
		}

		public void Resume()
		{
			MyPaused = false;
		}

		/// <summary>Ends the program (exits the MonoGame Game when there is one).</summary>
		public void End()
		{
			IsEnded = true;
			RunOnGameThread(() =>
			{
				CCApplication app = CCApplication.s_pSharedApplication;
				if (app != null && app.Game != null)
					app.Game.Exit();
			});
		}

		internal bool IsEnded { get; private set; }

		#region Frame loop and game thread

		/// <summary>True on the thread that runs MainLoop (or before any MainLoop ran).</summary>
		internal bool IsGameThread
		{
			get { return MyGameThreadId == 0 || MyGameThreadId == Environment.CurrentManagedThreadId; }
		}

		/// <summary>Makes the calling thread the game thread (MainLoop does this too).</summary>
		internal void MarkGameThread()
		{
			MyGameThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>Runs the work on the game thread: at once when called there, else at the start of the next MainLoop.</summary>
		internal void RunOnGameThread(Action work)
		{
			if (IsGameThread)
			{
				work();
				return;
			}
			lock (MyQueueLock)
				MyQueue.Add(work);
		}

		/// <summary>
		/// One frame: applies a pending scene change, runs work queued from other threads, updates the notification node
		/// (paused or not: the dialog stand-in reads the game pads there), then (unless paused) the actions and the
		/// scheduler with dt seconds.
		/// </summary>
		public void MainLoop(float dt)
		{
			MarkGameThread();

			CCScene next;
			List<Action> queued;
			lock (MyQueueLock)
			{
				next = MyNextScene;
				MyNextScene = null;
				queued = MyQueue;
				MyQueue = new List<Action>();
			}

			if (next != null)
				SetNextScene(next);

			foreach (Action work in queued)
				work();
			Xamarin.Essentials.MainThread.ProcessPending();
			if (MyNotificationNode != null)
				MyNotificationNode.Update(dt);

			CocosDenshion.CCSimpleAudioEngine.SharedEngine.Tick(dt);

			if (!MyPaused)
				CCScheduler.Shared.Tick(dt);
		}

		private void SetNextScene(CCScene scene)
		{
			CCScene old = RunningScene;
			if (old != null)
			{
				if (old.MyRunning)
					old.OnExit();
				old.Cleanup();
			}
			RunningScene = scene;
			scene.OnEnter();
		}

		/// <summary>Drops the running scene and every pending thing (for tests that start over).</summary>
		internal void Reset()
		{
			lock (MyQueueLock)
			{
				MyNextScene = null;
				MyQueue.Clear();
			}
			if (RunningScene != null)
			{
				RunningScene.OnExit();
				RunningScene.Cleanup();
				RunningScene = null;
			}
			NotificationNode = null;
			MyPaused = false;
			IsEnded = false;
			CCScheduler.Shared.Clear();
			CCActionManager.Shared.Clear();
			TouchDispatcher = new CCTouchDispatcher();
		}

		#endregion
	}
}
