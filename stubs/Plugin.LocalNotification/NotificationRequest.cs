// Stand-in for the Plugin.LocalNotification package (not served here): what a notification carries.
namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Handed back in NotificationTappedEventArgs.Data when the notification is tapped.
        /// </summary>
        public string ReturningData { get; set; }

        public AndroidOptions Android { get; set; } = new AndroidOptions();
    }

    public class AndroidOptions
    {
        public bool AutoCancel { get; set; } = true;

        public NotificationPriority Priority { get; set; } = NotificationPriority.Default;

        public string IconName { get; set; }

        public int Color { get; set; }
    }

    public enum NotificationPriority
    {
        Low,
        Default,
        High
    }
}
