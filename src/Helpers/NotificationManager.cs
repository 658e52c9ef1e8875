/*
 * Passes refreshed push tokens to subscribers through OnTokenRefresh and shows local notifications
 * built from a push payload. ShowNotification replaces the incoming title with a localized title
 * chosen by the payload's blog id, then sends the post link as the notification's returning data.
 * On Android it adds display options before handing the request to NotificationCenter.
 */
using Plugin.LocalNotification;
using System;
using System.Collections.Generic;
using LandeVel.Enums;
using LandeVel.Events;

namespace LandeVel.Helpers
{
    public class NotificationManager
    {
        public event FCMTokenEventHandler OnTokenRefresh;

        public void TokenRefreshed(string refreshedToken)
        {
            // Raised synchronously on the caller's thread. With no subscribers the token is
            // dropped.
            OnTokenRefresh?.Invoke(this, new FCMTokenEventArgs(refreshedToken));
        }

		public void ShowNotification(string title, string message, IDictionary<string, string> data)
		{
            // The payload must contain a "BlogId" key, because the IDictionary indexer throws
            // KeyNotFoundException when a key is missing. A blank value keeps the title the caller
            // passed in.
            if (!string.IsNullOrWhiteSpace(data["BlogId"]))
			{
                // The text must parse as an integer. Any number that matches none of the cases
                // falls to the default title.
                var blog = (EBlogs)Convert.ToInt32(data["BlogId"]);
                switch (blog)
                {
                    case EBlogs.QUALICAST:
                        title = string.Concat(Resources.AppResources.New, " ", Resources.AppResources.Qualicast);
                        break;
                    case EBlogs.FERRAMENTAS_QUALIDADE:
                        title = string.Concat(Resources.AppResources.NewPost, " ", Resources.AppResources.FerramentasDaQualidade);
                        break;
                    case EBlogs.BLOG_METROLOGIA:
                        title = string.Concat(Resources.AppResources.NewPost, " ", Resources.AppResources.BlogMetrologia);
                        break;
                    case EBlogs.QUALIDADE_PARA_SAUDE:
                        title = string.Concat(Resources.AppResources.NewPost, " ", Resources.AppResources.BlogDaQualidadeParaSaude);
                        break;
                    default:
                        title = string.Concat(Resources.AppResources.NewPost, " ", Resources.AppResources.BlogDaQualidade);
                        break;
                }
            }

            // Every notification uses the same id, 1001. The "PostLink" entry must be present in
            // the payload, for the same indexer reason as "BlogId".
            var notification = new NotificationRequest
            {
                NotificationId = 1001,
                Title = title,
                Description = message,
                ReturningData = data["PostLink"],
            };

            // Android-only options; other platforms show the request without them.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
			{
                notification.Android = new AndroidOptions
                {
                    AutoCancel = true,
                    Priority = NotificationPriority.High,
                    IconName = "ve_icon",
                    Color = 0x27aae1
                };
            }
           
            NotificationCenter.Current.Show(notification);
		}
	}
}
