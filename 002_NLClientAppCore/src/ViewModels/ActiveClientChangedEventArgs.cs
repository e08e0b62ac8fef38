/*
 * Carries the previously and newly active NLClientVM for a change of active client; only the
 * constructor or a subclass sets them.
 */
namespace NLClientApp.Core.ViewModels
{
    public class ActiveClientChangedEventArgs
    {
        public NLClientVM OldClient { get; protected set; }
        public NLClientVM NewClient { get; protected set; }

        public ActiveClientChangedEventArgs(NLClientVM oldClient, NLClientVM newClient)
        {
            this.OldClient = oldClient;
            this.NewClient = newClient;
        }
    }
}
