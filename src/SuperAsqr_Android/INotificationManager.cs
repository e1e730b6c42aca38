/*
 * Sets out how notifications are initialized, sent with an optional time that defaults to null,
 * and received, plus a NotificationReceived event.
 */
using System;
namespace SuperAsqr_Android
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        void Initialize();
        void SendNotification(string title, string message, int id, string data, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message, int id, string data);
    }
}
