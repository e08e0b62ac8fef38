using NetLimiter.Service;
using NLClientApp.Core.Properties;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// A notification a service sent: the client it came from, its id (used to dismiss it there),
    /// the action it offers, and its texts.
    /// </summary>
    public class NotificationVM : ViewModel
    {
        public NotificationVM(NLClientVM client, NLNotification model)
        {
            Client = client;
            Model = model;
        }

        public NLClientVM Client { get; }

        public NLNotification Model { get; }

        public string Id => Model.Id;

        public string Action => Model.Action;

        /// <summary>
        /// The message with the size the notification tells of, in MiB.
        /// </summary>
        public string Message => string.Format(IsLarge ? Strings.NotifStatsdbLargeMsg : Strings.NotifStatsDbNotEnoughSpaceMsg, Model.Value);

        /// <summary>
        /// What to do about it; the text's line breaks are written as &lt;br/&gt;.
        /// </summary>
        public string Description => (IsLarge ? Strings.NotifStatsdbLargeDesc : Strings.NotifStatsDbNotEnoughSpaceDesc).Replace("<br/>", "\n");

        bool IsLarge => Model.Type == NLNotificationType.StatsDbLarge;
    }
}
