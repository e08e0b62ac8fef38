/*
 * Event data that pairs a client view model with a notification view model. The constructor throws
 * ArgumentNullException if either is null. Updated is the only property with a public setter.
 */
using System;

namespace NLClientApp.Core.ViewModels
{
    public class NotificationEventArgs
    {
        public NLClientVM Client { get; protected set; }
        public NotificationVM Notification { get; protected set; }
        public bool Updated { get; set; }

        public NotificationEventArgs(NLClientVM client, NotificationVM notification)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Notification = notification ?? throw new ArgumentNullException(nameof(notification));
        }
    }
}
