/*
 * Shows local notifications, either at once or at a set time through an alarm broadcast that
 * AlarmHandler turns into a notification. Title, message, id and data travel as intent extras
 * under the key constants, first to AlarmHandler and then, on a tap, to MainActivity. MainActivity
 * can pass them to ReceiveNotification. The id is both the notification id and the pending
 * intent's request code, so sending again with an id replaces the earlier notification.
 */
using System;
using Android.App;
using Android.Content;
using AndroidX.Core.App;

namespace SuperAsqr_Android
{
	public class NotificationEventArgs : EventArgs
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public int Id { get; set; }
		public string Data { get; set; }
	}

	/// <summary>
	/// Local notifications: shown at once, or at a later time through an alarm. Tapping one opens the
	/// activity, which hands its data back through ReceiveNotification.
	/// </summary>
	public class AndroidNotificationManager : INotificationManager
	{
		private const string ChannelId = "default";
		public const string TitleKey = "title";
		public const string MessageKey = "message";
		public const string IdKey = "id";
		public const string DataKey = "data";

		private bool MyChannelInitialized;
		private NotificationManager MyManager;

		public event EventHandler NotificationReceived;

		/// <summary>
		/// This is the most recently constructed manager; AlarmHandler reuses it when one exists.
		/// </summary>
		public static AndroidNotificationManager Instance { get; private set; }

		public AndroidNotificationManager()
		{
			Instance = this;
		}

		public void Initialize()
		{
			MyManager = (NotificationManager)MainActivity.Instance.GetSystemService(Context.NotificationService);
			// Creating a channel that already exists leaves it unchanged, so repeating Initialize
			// is harmless.
			MyManager.CreateNotificationChannel(new NotificationChannel(ChannelId, "Super Asqr", NotificationImportance.Default));
			MyChannelInitialized = true;
		}

		public void SendNotification(string title, string message, int id, string data, DateTime? notifyTime = null)
		{
			if (notifyTime != null)
			{
				// CancelCurrent drops an earlier alarm intent with the same id, so a new time
				// replaces the old alarm instead of adding one.
				PendingIntent pendingIntent = PendingIntent.GetBroadcast(MainActivity.Instance, id, CreateIntent(typeof(AlarmHandler), title, message, id, data), PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
				// A local DateTime converts with the device's offset into UTC epoch milliseconds.
				long triggerTime = new DateTimeOffset(notifyTime.Value).ToUnixTimeMilliseconds();
				AlarmManager alarmManager = (AlarmManager)MainActivity.Instance.GetSystemService(Context.AlarmService);
				alarmManager.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
			}
			else
			{
				Show(title, message, id, data);
			}
		}

		public void ReceiveNotification(string title, string message, int id, string data)
		{
			// The sender is null; handlers cast the args to NotificationEventArgs to read Data.
			NotificationReceived?.Invoke(null, new NotificationEventArgs { Title = title, Message = message, Id = id, Data = data });
		}

		public void Show(string title, string message, int id, string data)
		{
			// An alarm can fire where only AlarmHandler created the manager, so the channel is set
			// up lazily.
			if (!MyChannelInitialized)
			{
				Initialize();
			}

			// UpdateCurrent keeps one pending intent per id but refreshes its extras, so a tap
			// delivers the latest data.
			PendingIntent pendingIntent = PendingIntent.GetActivity(MainActivity.Instance, id, CreateIntent(typeof(MainActivity), title, message, id, data), PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			Notification notification = new NotificationCompat.Builder(MainActivity.Instance, ChannelId)
				.SetContentIntent(pendingIntent)
				.SetContentTitle(title)
				.SetContentText(message)
				.SetAutoCancel(true)
				.Build();

			MyManager.Notify(id, notification);
		}

		private static Intent CreateIntent(Type target, string title, string message, int id, string data)
		{
			return new Intent(MainActivity.Instance, target)
				.PutExtra(TitleKey, title)
				.PutExtra(MessageKey, message)
				.PutExtra(IdKey, id)
				.PutExtra(DataKey, data);
		}
	}

	/// <summary>
	/// Receives a notification's alarm and shows the notification.
	/// </summary>
	public class AlarmHandler : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			// Intents without a title extra are ignored.
			if (intent?.GetStringExtra(AndroidNotificationManager.TitleKey) != null)
			{
				AndroidNotificationManager manager = AndroidNotificationManager.Instance ?? new AndroidNotificationManager();
				manager.Show(intent.GetStringExtra(AndroidNotificationManager.TitleKey), intent.GetStringExtra(AndroidNotificationManager.MessageKey),
					intent.GetIntExtra(AndroidNotificationManager.IdKey, 0), intent.GetStringExtra(AndroidNotificationManager.DataKey));
			}
		}
	}
}
