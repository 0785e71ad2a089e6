/*
 * Notification contract: send by id with an optional time, cancel by the same id, receive
 * messages, and raise an event for received notifications.
 */
using System;

namespace RegistroHorario.Helpers
{
    public interface INotificationManagerService
    {
        event EventHandler NotificationReceived;

        void SendNotification(int messsageID,string title, string message,DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);

        void CancelNotification(int notificationId);
    }
}
