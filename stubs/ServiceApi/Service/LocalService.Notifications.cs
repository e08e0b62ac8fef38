// Stand-in for the service client API library: the in-process host's notifications, written from
// their callers (NotificationsView, the statistics options) and the texts they are shown with.
// From its poll, once a minute and when StatsDbSizeNotif changes, it measures the statistics
// folder (StatsFolderName; a missing one is empty) and the free space of its disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        private const string OpenStatsManagerAction = "OpenStatsManager";
        private const double MiB = 1024 * 1024;
        private static readonly System.TimeSpan NotifCheckInterval = System.TimeSpan.FromMinutes(1);

        private readonly Dictionary<NLNotificationType, NLNotification> _notifications = new Dictionary<NLNotificationType, NLNotification>();

        /// <summary>Dismissed or cleared kinds: they are not raised again while their cause lasts.</summary>
        private readonly HashSet<NLNotificationType> _dismissed = new HashSet<NLNotificationType>();

        private DateTime _lastNotifCheck = DateTime.MinValue;
        private int _lastNotifThreshold;

        /// <summary>
        /// Called by Poll under the lock. StatsDbSizeNotif is the size in MiB past which the
        /// database counts as large, enabled when positive.
        /// </summary>
        private void CheckNotifications(List<Action> pending)
        {
            var now = DateTime.UtcNow;
            int threshold = StatsDbSizeNotif;
            if (now - _lastNotifCheck < NotifCheckInterval && threshold == _lastNotifThreshold)
                return;
            _lastNotifCheck = now;
            _lastNotifThreshold = threshold;

            var folder = StatsFolderName;
            long size = FolderSize(folder);
            long free = FreeSpace(folder);
            SetNotification(NLNotificationType.StatsDbLarge, threshold > 0 && size > threshold * MiB, size / MiB, pending);
            SetNotification(NLNotificationType.StatsDbNotEnoughSpace, free >= 0 && free < size, free / MiB, pending);
        }

        private void SetNotification(NLNotificationType type, bool raised, double value, List<Action> pending)
        {
            NLNotification current;
            _notifications.TryGetValue(type, out current);
            if (!raised)
            {
                _dismissed.Remove(type);
                if (current != null)
                {
                    _notifications.Remove(type);
                    pending.Add(() => _client.RaiseNotification(true, new NLNotificationEventArgs(current, false)));
                }
                return;
            }
            if (_dismissed.Contains(type) || (current != null && current.Value == value))
                return;

            var res = new NLNotification(current != null ? current.Id : Guid.NewGuid().ToString("N"), type, OpenStatsManagerAction, value);
            _notifications[type] = res;
            pending.Add(() => _client.RaiseNotification(false, new NLNotificationEventArgs(res, current != null)));
        }

        internal List<NLNotification> GetNotifications()
        {
            lock (_lock)
            {
                return _notifications.Values.ToList();
            }
        }

        /// <summary>Removes the notifications with these ids, or all of them when ids is null.</summary>
        internal void RemoveNotifications(IEnumerable<string> ids)
        {
            var pending = new List<Action>();
            lock (_lock)
            {
                var removed = ids == null ? _notifications.Values.ToList() : ids.Distinct().Select(id =>
                {
                    var found = _notifications.Values.FirstOrDefault(x => x.Id == id);
                    if (found == null)
                        throw new NLException(string.Format("Notification {0} not found", id));
                    return found;
                }).ToList();
                foreach (var notification in removed)
                {
                    _notifications.Remove(notification.Type);
                    _dismissed.Add(notification.Type);
                    pending.Add(() => _client.RaiseNotification(true, new NLNotificationEventArgs(notification, false)));
                }
            }
            Run(pending);
        }

        /// <summary>The bytes of the files in the folder and its subfolders; 0 when it is missing.</summary>
        private static long FolderSize(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                    return 0;
                var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
                return new DirectoryInfo(folder).EnumerateFiles("*", options).Sum(x => x.Length);
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>The free bytes on the disk of the folder (or of its nearest existing parent); -1 when unknown.</summary>
        private static long FreeSpace(string folder)
        {
            var dir = Path.GetFullPath(folder);
            while (dir != null && !Directory.Exists(dir))
                dir = Path.GetDirectoryName(dir);
            try
            {
                return dir == null ? -1 : new DriveInfo(dir).AvailableFreeSpace;
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                return -1;
            }
        }
    }
}
