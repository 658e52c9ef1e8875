// Stand-in for the Plugin.LocalNotification package (not served here): prints the notifications shown and raises NotificationTapped when the host taps one.
using System;
using System.Collections.Generic;

namespace Plugin.LocalNotification
{
    public delegate void NotificationTappedEventHandler(NotificationTappedEventArgs e);

    public class NotificationTappedEventArgs : EventArgs
    {
        public string Data { get; set; }
    }

    public static class NotificationCenter
    {
        public static NotificationService Current { get; } = new NotificationService();
    }

    public class NotificationService
    {
        private readonly Dictionary<int, NotificationRequest> shown = new Dictionary<int, NotificationRequest>();

        public event NotificationTappedEventHandler NotificationTapped;

        /// <summary>
        /// A request with the id of one already shown replaces it.
        /// </summary>
        public void Show(NotificationRequest request)
        {
            lock (shown)
            {
                shown[request.NotificationId] = request;
            }
            Console.WriteLine($"[notification] {request.NotificationId} {request.Title}: {request.Description}");
        }

        public void Cancel(int notificationId)
        {
            lock (shown)
            {
                shown.Remove(notificationId);
            }
            Console.WriteLine($"[notification] {notificationId} cancelled");
        }

        /// <summary>
        /// The user taps a shown notification; an auto-cancel one goes away.
        /// </summary>
        public void Tap(int notificationId)
        {
            NotificationRequest request;
            lock (shown)
            {
                if (!shown.TryGetValue(notificationId, out request))
                {
                    Console.WriteLine($"[notification] {notificationId} is not shown");
                    return;
                }
                if (request.Android?.AutoCancel != false)
                    shown.Remove(notificationId);
            }
            Console.WriteLine($"[notification] {notificationId} tapped");
            NotificationTapped?.Invoke(new NotificationTappedEventArgs { Data = request.ReturningData });
        }
    }
}
