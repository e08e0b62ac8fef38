// Stand-in for the service client API library (the firewall requests of NLClient), written from
// its callers in 00*/src.
using System;
using System.Collections.Generic;

namespace NetLimiter.Service
{
    /// <summary>
    /// Argument of NLClient.FirewallRequestAdded.
    /// </summary>
    public class FirewallRequestEventArgs : EventArgs
    {
        public FirewallRequestEventArgs(FirewallRequest request)
        {
            Request = request;
        }

        public FirewallRequest Request { get; }
    }

    public partial class NLClient
    {
        /// <summary>Copies of the requests waiting for an answer.</summary>
        public IEnumerable<FirewallRequest> FirewallRequests
        {
            get { return Svc.GetFirewallRequests(); }
        }

        /// <summary>
        /// Raised when the firewall asks about a new connection, on the thread of the node poll.
        /// </summary>
        public event EventHandler<FirewallRequestEventArgs> FirewallRequestAdded;

        /// <summary>
        /// Answers the pending request for the request's connection with Allow or Deny; the
        /// request is then no longer pending.
        /// </summary>
        public void AnswerFirewallRequest(FirewallRequest request, FwAction action)
        {
            Svc.AnswerFirewallRequest(request, action);
        }

        internal void RaiseFirewallRequestAdded(FirewallRequest request)
        {
            var handler = FirewallRequestAdded;
            if (handler != null)
                handler(this, new FirewallRequestEventArgs(request));
        }
    }
}
