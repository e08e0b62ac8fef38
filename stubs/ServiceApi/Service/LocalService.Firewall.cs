// Stand-in for the service client API library (the firewall requests of the in-process host),
// written from its callers in 00*/src. There is no driver to hold a connection: a new connection
// whose deciding firewall rule asks, or that no firewall rule answers and whose direction's
// default action is Ask, while the firewall is on, is recorded as a pending request and the client
// is told; the answer is written on the connection's log event and the request is dropped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        private readonly List<PendingFwRequest> _fwRequests = new List<PendingFwRequest>();

        /// <summary>
        /// With the firewall on, the enabled firewall rule of the new connection's direction on a
        /// filter that matches it with the highest effective weight (its own weight, else its
        /// filter's) answers it on its log event, a denial as Block; where that rule asks, or
        /// there is none and the direction's default action is Ask, a request is recorded.
        /// </summary>
        private void AskFirewall(ConnectionNode node, CnnLogEvent evt, List<Action> pending)
        {
            if (!IsFwEnabled)
                return;
            var dir = node.ConnectionType == ConnectionType.Outgoing ? RuleDir.Out : RuleDir.In;
            var session = new Session(node, DateTime.MinValue);
            var best = _filters.Where(x => Matches(x, session, 0))
                .SelectMany(x => _rules[x.Id].Where(r => IsFwRuleFor(r, dir)).Select(r => Tuple.Create(x, (FwRule)r)))
                .OrderByDescending(x => x.Item2.Weight != 0 ? x.Item2.Weight : x.Item1.EffectiveWeight).FirstOrDefault();
            var filter = best?.Item1;
            var rule = best?.Item2;
            if (filter != null && rule.Action != FwAction.Ask)
            {
                evt.fwAction = rule.Action == FwAction.Deny ? FwAction.Block : rule.Action;
                evt.filterId = filter.InternalId;
                evt.filterGuid = filter.Id;
                evt.ruleId = rule.InternalId;
                evt.ruleGuid = rule.Id;
                return;
            }
            if (filter == null && (dir == RuleDir.Out ? _defFwaOut : _defFwaIn) != FwAction.Ask)
                return;

            var request = new FirewallRequest
            {
                ApplicationPath = node.Parent.Parent.FilePath,
                ProcessId = node.Parent.ProcessId,
                LocalAddress = node.LocalAddress,
                LocalPort = node.LocalPort,
                RemoteAddress = node.RemoteAddress,
                RemotePort = node.RemotePort,
                ConnectionType = node.ConnectionType
            };
            _fwRequests.Add(new PendingFwRequest { Request = request, Event = evt });
            var copy = CopyRequest(request);
            pending.Add(() => _client.RaiseFirewallRequestAdded(copy));
        }

        private static bool IsFwRuleFor(Rule rule, RuleDir dir)
        {
            return rule is FwRule && rule.IsEnabled && (rule.Dir == dir || rule.Dir == RuleDir.Both);
        }

        internal List<FirewallRequest> GetFirewallRequests()
        {
            lock (_lock)
            {
                return _fwRequests.Select(x => CopyRequest(x.Request)).ToList();
            }
        }

        /// <summary>
        /// Answers the pending request for the same connection with Allow or Deny (logged as
        /// Block) and drops it.
        /// </summary>
        internal void AnswerFirewallRequest(FirewallRequest request, FwAction action)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (action != FwAction.Allow && action != FwAction.Deny)
                throw new NLException(string.Format("A firewall request is answered with Allow or Deny, not {0}", action));
            lock (_lock)
            {
                var stored = _fwRequests.FirstOrDefault(x => SameConnection(x.Request, request));
                if (stored == null)
                    throw new NLException("The firewall request is not pending");
                _fwRequests.Remove(stored);
                stored.Event.fwAction = action == FwAction.Deny ? FwAction.Block : action;
            }
        }

        private static bool SameConnection(FirewallRequest a, FirewallRequest b)
        {
            return a.ProcessId == b.ProcessId && a.ConnectionType == b.ConnectionType
                && a.LocalAddress == b.LocalAddress && a.LocalPort == b.LocalPort
                && a.RemoteAddress == b.RemoteAddress && a.RemotePort == b.RemotePort;
        }

        private static FirewallRequest CopyRequest(FirewallRequest request)
        {
            return new FirewallRequest
            {
                ApplicationPath = request.ApplicationPath,
                ProcessId = request.ProcessId,
                LocalAddress = request.LocalAddress,
                LocalPort = request.LocalPort,
                RemoteAddress = request.RemoteAddress,
                RemotePort = request.RemotePort,
                ConnectionType = request.ConnectionType
            };
        }

        /// <summary>A request waiting for its answer, with the log event of its connection.</summary>
        private sealed class PendingFwRequest
        {
            public FirewallRequest Request;
            public CnnLogEvent Event;
        }
    }
}
