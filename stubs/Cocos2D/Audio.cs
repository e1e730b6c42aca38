// Stand-in for CocosDenshion, the Cocos2D-XNA sound engine: no sounds or music ship, so it plays nothing but keeps
// what would be playing: the background music and the effects (looped ones until stopped, others for one second).
using System;
using System.Collections.Generic;

namespace CocosDenshion
{
	public class CCSimpleAudioEngine
	{
		private const float OneShotSeconds = 1f;

		private static readonly CCSimpleAudioEngine MyShared = new CCSimpleAudioEngine();

		private sealed class Effect
		{
			public string Name;
			public bool Loop;
			public float TimeLeft;
		}

		private readonly object MyLock = new object();
		private readonly Dictionary<int, Effect> MyEffects = new Dictionary<int, Effect>();
		private readonly HashSet<string> MyPreloaded = new HashSet<string>();
		private int MyNextId = 1;
		private string MyMusicName;
		private bool MyMusicPaused;
		private float MyMusicVolume = 1;

		public static CCSimpleAudioEngine SharedEngine
		{
			get { return MyShared; }
		}

		#region Effects

		public void PreloadEffect(string name)
		{
			lock (MyLock)
				MyPreloaded.Add(name);
		}

		/// <summary>Returns the effect's id (always > 0).</summary>
		public int PlayEffect(string name)
		{
			return PlayEffect(name, false, -1);
		}

		public int PlayEffect(string name, bool loop)
		{
			return PlayEffect(name, loop, -1);
		}

		/// <summary>A volume of -1 means the default volume.</summary>
		public int PlayEffect(string name, bool loop, float volume)
		{
			lock (MyLock)
			{
				int id = MyNextId++;
				MyEffects[id] = new Effect { Name = name, Loop = loop, TimeLeft = OneShotSeconds };
				return id;
			}
		}

		/// <summary>Stops an effect; unknown or finished ids are ignored.</summary>
		public void StopEffect(int id)
		{
			lock (MyLock)
				MyEffects.Remove(id);
		}

		public void StopAllEffects()
		{
			lock (MyLock)
				MyEffects.Clear();
		}

		/// <summary>The names of the effects playing now.</summary>
		public IReadOnlySet<string> PlayingEffects
		{
			get
			{
				lock (MyLock)
				{
					HashSet<string> names = new HashSet<string>();
					foreach (Effect effect in MyEffects.Values)
						names.Add(effect.Name);
					return names;
				}
			}
		}

		/// <summary>Lets one-shot effects end; called by the director every frame.</summary>
		internal void Tick(float dt)
		{
			lock (MyLock)
			{
				if (MyEffects.Count == 0)
					return;
				List<int> ended = new List<int>();
				foreach (KeyValuePair<int, Effect> pair in MyEffects)
				{
					if (pair.Value.Loop)
						continue;
					pair.Value.TimeLeft -= dt;
					if (pair.Value.TimeLeft <= 0)
						ended.Add(pair.Key);
				}
				foreach (int id in ended)
					MyEffects.Remove(id);
			}
		}

		#endregion

		#region Background music

		public void PlayBackgroundMusic(string name, bool loop)
		{
			lock (MyLock)
			{
				MyMusicName = name;
				MyMusicPaused = false;
			}
		}

		public void StopBackgroundMusic()
		{
			lock (MyLock)
			{
				MyMusicName = null;
				MyMusicPaused = false;
			}
		}

		public void PauseBackgroundMusic()
		{
			lock (MyLock)
				MyMusicPaused = MyMusicName != null;
		}

		public void ResumeBackgroundMusic()
		{
			lock (MyLock)
				MyMusicPaused = false;
		}

		public bool IsBackgroundMusicPlaying()
		{
			lock (MyLock)
				return MyMusicName != null && !MyMusicPaused;
		}

		/// <summary>The current music (also while paused), or null when none plays.</summary>
		public string BackgroundMusicName
		{
			get { lock (MyLock) return MyMusicName; }
		}

		public float BackgroundMusicVolume
		{
			get { lock (MyLock) return MyMusicVolume; }
			set { lock (MyLock) MyMusicVolume = Math.Clamp(value, 0f, 1f); }
		}

		#endregion
	}
}
