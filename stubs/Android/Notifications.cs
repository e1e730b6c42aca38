// Stand-in for Android's local notifications: the notification and alarm services (NotificationManager,
// AlarmManager), intents, pending intents and broadcast receivers, and AndroidX's NotificationCompat.Builder.
// An alarm goes off on the game thread once the device's clock passes its time; a posted notification is
// printed and stays in the device's notification shade until the user taps it (DeviceKeys), which sends its intent:
// a broadcast reaches a new receiver, an activity intent the running activity's OnNewIntent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.Content
{
	public class Intent
	{
		private readonly Dictionary<string, object> MyExtras = new Dictionary<string, object>();

		public Intent(Context context, Type type)
		{
			Component = type;
		}

		internal Type Component { get; }

		public Intent PutExtra(string name, string value)
		{
			MyExtras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			MyExtras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			return MyExtras.TryGetValue(name, out object value) ? value as string : null;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return MyExtras.TryGetValue(name, out object value) && value is int number ? number : defaultValue;
		}
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}
}

namespace Android.App
{
	[Flags]
	public enum PendingIntentFlags
	{
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x8000000,
		Immutable = 0x4000000
	}

	public class PendingIntent
	{
		private readonly Context MyContext;
		private readonly bool MyIsBroadcast;

		private PendingIntent(Context context, int requestCode, Intent intent, bool isBroadcast)
		{
			MyContext = context;
			RequestCode = requestCode;
			Intent = intent;
			MyIsBroadcast = isBroadcast;
		}

		internal int RequestCode { get; }

		internal Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(context, requestCode, intent, false);
		}

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(context, requestCode, intent, true);
		}

		/// <summary>
		/// Android identifies a pending intent by its kind, request code and target.
		/// </summary>
		internal bool SameAs(PendingIntent other)
		{
			return other.MyIsBroadcast == MyIsBroadcast && other.RequestCode == RequestCode && other.Intent.Component == Intent.Component;
		}

		public void Send()
		{
			if (MyIsBroadcast)
			{
				((BroadcastReceiver)Activator.CreateInstance(Intent.Component)).OnReceive(MyContext, Intent);
			}
			else
			{
				Activity.Running?.DeliverNewIntent(Intent);
			}
		}
	}

	public enum AlarmType
	{
		RtcWakeup = 0
	}

	public class AlarmManager
	{
		private static readonly List<(long Time, PendingIntent Operation)> MyAlarms = new List<(long, PendingIntent)>();
		private static Timer MyTimer;

		/// <summary>
		/// Sets the alarm (replacing one of the same pending intent) for the time in milliseconds since 1970, UTC.
		/// </summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (MyAlarms)
			{
				MyAlarms.RemoveAll(alarm => alarm.Operation.SameAs(operation));
				MyAlarms.Add((triggerAtMillis, operation));
				MyTimer = MyTimer ?? new Timer(state => GoOff(), null, 0, 1000);
			}
			Console.WriteLine("Android: alarm set for " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).LocalDateTime + " (" + operation.Intent.GetStringExtra("title") + ")");
		}

		public void Cancel(PendingIntent operation)
		{
			lock (MyAlarms)
			{
				MyAlarms.RemoveAll(alarm => alarm.Operation.SameAs(operation));
			}
		}

		/// <summary>
		/// The alarms whose time the device's clock has passed go off on the game thread.
		/// </summary>
		internal static void GoOff()
		{
			long now = Device.Now.ToUnixTimeMilliseconds();
			lock (MyAlarms)
			{
				foreach ((long Time, PendingIntent Operation) alarm in MyAlarms.Where(alarm => alarm.Time <= now).ToList())
				{
					MyAlarms.Remove(alarm);
					Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(alarm.Operation.Send);
				}
			}
		}
	}

	public enum NotificationImportance
	{
		Default = 3
	}

	public class NotificationChannel
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
		}

		internal string Id { get; }
	}

	public class Notification
	{
		internal string Title { get; set; }
		internal string Text { get; set; }
		internal PendingIntent ContentIntent { get; set; }
		internal bool AutoCancel { get; set; }
		internal int PostNumber { get; set; }
	}

	public class NotificationManager
	{
		/// <summary>
		/// The notification shade: what is posted, by id.
		/// </summary>
		internal static readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();

		private static int MyPostCount;

		public void CreateNotificationChannel(NotificationChannel channel)
		{
		}

		public void Notify(int id, Notification notification)
		{
			lock (Posted)
			{
				notification.PostNumber = ++MyPostCount;
				Posted[id] = notification;
			}
			Console.WriteLine("Android: notification " + id + ": " + notification.Title + " - " + notification.Text);
		}

		public void Cancel(int id)
		{
			lock (Posted)
			{
				Posted.Remove(id);
			}
		}

		/// <summary>
		/// The user taps the notification: its intent is sent, and it goes if it cancels itself.
		/// </summary>
		internal static void Tap(int id)
		{
			Notification notification;
			lock (Posted)
			{
				notification = Posted[id];
				if (notification.AutoCancel)
				{
					Posted.Remove(id);
				}
			}
			notification.ContentIntent?.Send();
		}

		/// <summary>
		/// The user taps the newest notification in the shade, if there is one.
		/// </summary>
		internal static void TapNewest()
		{
			KeyValuePair<int, Notification> newest;
			lock (Posted)
			{
				newest = Posted.OrderBy(posted => posted.Value.PostNumber).LastOrDefault();
			}
			if (newest.Value == null)
			{
				Console.WriteLine("Android: no notification to tap");
				return;
			}
			Console.WriteLine("Android: notification " + newest.Key + " tapped: " + newest.Value.Title);
			Tap(newest.Key);
		}
	}
}

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public class Builder
		{
			private readonly Android.App.Notification MyNotification = new Android.App.Notification();

			public Builder(Context context, string channelId)
			{
			}

			public Builder SetContentTitle(string title)
			{
				MyNotification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				MyNotification.Text = text;
				return this;
			}

			public Builder SetContentIntent(Android.App.PendingIntent intent)
			{
				MyNotification.ContentIntent = intent;
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				MyNotification.AutoCancel = autoCancel;
				return this;
			}

			public Android.App.Notification Build()
			{
				return MyNotification;
			}
		}
	}
}
