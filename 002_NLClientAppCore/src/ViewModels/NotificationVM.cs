namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// A notification a service sent: the client it came from, its id (used to dismiss it there)
    /// and the action it offers.
    /// </summary>
    public class NotificationVM : ViewModel
    {
        public NotificationVM(NLClientVM client, string id, string action)
        {
            Client = client;
            Id = id;
            Action = action;
        }

        public NLClientVM Client { get; }

        public string Id { get; }

        public string Action { get; }
    }
}
