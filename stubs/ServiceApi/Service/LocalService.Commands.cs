// Stand-in for the service client API library: the in-process host's work behind the context
// commands (closing connections, setting quotas from the statistics, forgetting applications),
// written from the callers in 00*/src. Not a rebuilt service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        /// <summary>
        /// The endpoint keys of the killed connections still in the TCP table; the polls don't
        /// bring them back and forget them once they leave the table.
        /// </summary>
        private readonly HashSet<string> _killed = new HashSet<string>();

        /// <summary>The machine's bytes per minute (UTC) recorded while statistics are on.</summary>
        private readonly List<ByteRecord> _byteRecords = new List<ByteRecord>();

        /// <summary>
        /// Closes every connection node that is one of the ids or lies under one, or that the
        /// filter of a filter node among the ids matches, as a poll closes a vanished one, and
        /// asks the system to drop its TCP connection where it can.
        /// </summary>
        internal void KillCnns(IEnumerable<ulong> nodeIds)
        {
            if (nodeIds == null)
                throw new ArgumentNullException(nameof(nodeIds));
            var ids = new HashSet<ulong>(nodeIds);
            var pending = new List<Action>();
            var killed = new List<ConnectionNode>();
            lock (_lock)
            {
                foreach (var node in _filterNodes.Values.Where(x => ids.Contains(x.Id)).ToList())
                    ids.UnionWith(CnnIds(_filters.First(x => x.InternalId == node.FilterId)));
                var now = DateTime.UtcNow;
                foreach (var pair in _cnns.Where(x => IsUnder(x.Value, ids)).ToList())
                {
                    _cnns.Remove(pair.Key);
                    _killed.Add(pair.Key);
                    OnConnectionClosed(pair.Value, now);
                    CloseNode(pair.Value, pending);
                    killed.Add(pair.Value);
                }
            }
            foreach (var node in killed)
                DeleteTcpConnection(node);
            Run(pending);
        }

        private static bool IsUnder(NLNode node, HashSet<ulong> ids)
        {
            for (var n = node; n != null; n = n.Parent)
            {
                if (ids.Contains(n.Id))
                    return true;
            }
            return false;
        }

        /// <summary>The ids of the live connections the filter matches.</summary>
        private List<ulong> CnnIds(Filter filter)
        {
            var now = DateTime.UtcNow;
            return _cnns.Values.Where(x => Matches(filter, new Session(x, now), 0)).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Sets a quota counter to the bytes recorded for the rule's filter since the quota's
        /// period began, and its overflow state to whether they reach the quota (never with
        /// ignore). Bytes are recorded only for the machine's whole traffic, which the Any filter
        /// holds, as the quota counters count it; other filters have none recorded.
        /// </summary>
        internal void InitQuota(QuotaRule rule, long quotaPtr, bool ignore)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            var pending = new List<Action>();
            lock (_lock)
            {
                var stored = FindQuotaRule(rule.Id);
                var counter = GetCounter(stored, quotaPtr);
                var filterId = FilterIdOf(stored);
                var start = QuotaPeriodStart(stored, DateTime.UtcNow);
                var records = filterId == AnyFilterId ? _byteRecords.Where(x => x.Time >= start).ToList() : new List<ByteRecord>();
                counter.Total = records.Sum(x => DirBytes(stored.Dir, x.In, x.Out));
                SetOverflow(stored, counter, !ignore && counter.Total >= stored.Quota, pending);
            }
            Run(pending);
        }

        /// <summary>The bytes a rule of the direction counts of what came in and went out.</summary>
        private static long DirBytes(RuleDir dir, long bytesIn, long bytesOut)
        {
            return dir == RuleDir.In ? bytesIn : dir == RuleDir.Out ? bytesOut : bytesIn + bytesOut;
        }

        /// <summary>
        /// When the quota's current period began (UTC): the last time its reset condition (its
        /// Matched time condition) came, or the start of the records when it has none or it never
        /// came.
        /// </summary>
        private static DateTime QuotaPeriodStart(QuotaRule rule, DateTime now)
        {
            var cond = rule.Conditions == null ? null
                : rule.Conditions.OfType<TimeCondition>().FirstOrDefault(x => x.Action == RuleConditionAction.Matched);
            if (cond == null || cond.TimeConditionType == TimeConditionType.Ever)
                return DateTime.MinValue;

            var local = now.ToLocalTime();
            var condTime = cond.Time.ToLocalTime();
            switch (cond.TimeConditionType)
            {
                case TimeConditionType.Days:
                case TimeConditionType.Weekly:
                    for (int i = 0; i <= 7; i++)
                    {
                        var at = local.Date.AddDays(-i) + condTime.TimeOfDay;
                        bool onDay = cond.TimeConditionType == TimeConditionType.Weekly ? at.DayOfWeek == condTime.DayOfWeek
                            : cond.Days == null || cond.Days.Count == 0 || cond.Days.Contains(at.DayOfWeek);
                        if (onDay && at <= local)
                            return at.ToUniversalTime();
                    }
                    return DateTime.MinValue;

                case TimeConditionType.DayOfMonth:
                    for (int i = 0; i <= 1; i++)
                    {
                        var month = new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(-i);
                        int day = Math.Max(1, Math.Min(cond.DayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)));
                        var at = month.AddDays(day - 1) + condTime.TimeOfDay;
                        if (at <= local)
                            return at.ToUniversalTime();
                    }
                    return DateTime.MinValue;

                default:
                    return condTime <= local ? condTime.ToUniversalTime() : DateTime.MinValue;
            }
        }

        /// <summary>Adds a poll's machine bytes to the statistics' record of the current minute.</summary>
        private void RecordBytes(long dIn, long dOut)
        {
            if (!IsStatsEnabled)
                return;
            var minute = new DateTime(_lastPollTime.Ticks - _lastPollTime.Ticks % System.TimeSpan.TicksPerMinute, DateTimeKind.Utc);
            var last = _byteRecords.Count > 0 ? _byteRecords[_byteRecords.Count - 1] : null;
            if (last == null || last.Time != minute)
            {
                last = new ByteRecord { Time = minute };
                _byteRecords.Add(last);
                if (_byteRecords.Count > MaxSessions)
                    _byteRecords.RemoveRange(0, _byteRecords.Count / 2);
            }
            last.In += dIn;
            last.Out += dOut;
        }

        /// <summary>
        /// Forgets the applications no live node uses; returns the ids it forgot (unknown ids and
        /// those in use are left out).
        /// </summary>
        internal List<AppId> RemoveApps(IEnumerable<AppId> appIds)
        {
            if (appIds == null)
                throw new ArgumentNullException(nameof(appIds));
            var res = new List<AppId>();
            lock (_lock)
            {
                foreach (var appId in appIds.Where(x => x != null).Distinct())
                {
                    if (!_appNodes.Values.Any(x => appId.Equals(x.AppId)) && _apps.Remove(appId))
                        res.Add(appId);
                }
            }
            return res;
        }

        private sealed class ByteRecord
        {
            public DateTime Time;
            public long In;
            public long Out;
        }
    }
}
