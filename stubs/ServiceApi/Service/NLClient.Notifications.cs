// Stand-in for the service client API library: the notifications the service raises for its
// client (NLNotification and NLClient's notification members), written from their callers
// (NLClientVM, NotificationsView). The in-process service raises them in LocalService.Notifications.cs.
using System;
using System.Collections.Generic;

namespace NetLimiter.Service
{
    public enum NLNotificationType
    {
        /// <summary>The statistics database has grown past the size set in StatsDbSizeNotif.</summary>
        StatsDbLarge,

        /// <summary>The free space on the statistics database's disk is less than the database's size.</summary>
        StatsDbNotEnoughSpace
    }

    public class NLNotification
    {
        public NLNotification(string id, NLNotificationType type, string action, double value)
        {
            Id = id;
            Type = type;
            Action = action;
            Value = value;
        }

        /// <summary>Names the notification when it is dismissed.</summary>
        public string Id { get; }

        public NLNotificationType Type { get; }

        /// <summary>What the client offers to do about it, e.g. "OpenStatsManager".</summary>
        public string Action { get; }

        /// <summary>
        /// The size it tells of, in MiB: the database's size (StatsDbLarge) or the free space
        /// (StatsDbNotEnoughSpace).
        /// </summary>
        public double Value { get; }
    }

    public class NLNotificationEventArgs : EventArgs
    {
        public NLNotificationEventArgs(NLNotification notification, bool updated)
        {
            Notification = notification;
            Updated = updated;
        }

        public NLNotification Notification { get; }

        /// <summary>True when it replaces the notification with the same Id (its value changed).</summary>
        public bool Updated { get; }
    }

    public partial class NLClient
    {
        /// <summary>The notifications the service holds.</summary>
        public IEnumerable<NLNotification> Notifications
        {
            get { return Svc.GetNotifications(); }
        }

        /// <summary>Raised when the service raises a notification or changes one (Updated).</summary>
        public event EventHandler<NLNotificationEventArgs> NotificationAdded;

        /// <summary>Raised when a notification was dismissed, cleared or is no longer true.</summary>
        public event EventHandler<NLNotificationEventArgs> NotificationRemoved;

        /// <summary>Removes every notification; none comes back until its cause has gone and returned.</summary>
        public void ClearNotifications()
        {
            Svc.RemoveNotifications(null);
        }

        /// <summary>Removes the notifications with these ids, as ClearNotifications; an unknown id throws NLException.</summary>
        public void DismissNotifications(IEnumerable<string> ids)
        {
            Svc.RemoveNotifications(ids ?? new string[0]);
        }

        internal void RaiseNotification(bool removed, NLNotificationEventArgs e)
        {
            var handler = removed ? NotificationRemoved : NotificationAdded;
            if (handler != null)
                handler(this, e);
        }
    }
}
