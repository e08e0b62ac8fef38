// Stand-in for the service client API library (NLClient: the calls of the context commands that
// close connections, set quotas from the statistics and forget applications), written from its
// callers in 00*/src. The work is done by the in-process host (LocalService.Commands.cs).
using System.Collections.Generic;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        /// <summary>
        /// Closes every connection whose node is one of the ids or lies under one (its instance,
        /// application or the top node).
        /// </summary>
        public void KillCnns(IEnumerable<ulong> nodeIds)
        {
            Svc.KillCnns(nodeIds);
        }

        /// <summary>
        /// Sets a quota counter to the bytes the statistics recorded for the rule's filter since
        /// the quota's period began; it overflows when that reaches the quota, unless ignore is
        /// set. A quotaPtr of 0 means every counter of the rule.
        /// </summary>
        public void InitQuota(QuotaRule rule, long quotaPtr, bool ignore)
        {
            Svc.InitQuota(rule, quotaPtr, ignore);
        }

        /// <summary>
        /// Forgets the applications no live node uses and returns the ids it forgot.
        /// </summary>
        public List<AppId> RemoveApps(IEnumerable<AppId> appIds)
        {
            return Svc.RemoveApps(appIds);
        }
    }
}
