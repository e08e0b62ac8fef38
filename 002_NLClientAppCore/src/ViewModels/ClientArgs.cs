/*
 * Carries the client view model that an event or callback is about.
 */
namespace NLClientApp.Core.ViewModels
{
    public class ClientArgs
    {
        public NLClientVM Client { get; protected set; }

        public ClientArgs(NLClientVM client)
        {
            Client = client;
        }
    }
}
