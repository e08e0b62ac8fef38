// Stand-in for the service client API library: the in-process host's access table (which users
// and groups may connect to, control and administer the service), written from the permissions
// window's calls. It starts with the current user holding every right.
using System.Collections.Generic;
using System.Linq;
using NetLimiter.Service.Security;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        private readonly List<AccessTableRow> _accessTable = new List<AccessTableRow>
        {
            new AccessTableRow { Name = CurrentUserName(), Rights = Rights.Connect | Rights.Control | Rights.Admin }
        };

        internal List<AccessTableRow> GetAccessTable()
        {
            lock (_lock)
            {
                return _accessTable.Select(CopyRow).ToList();
            }
        }

        /// <summary>Replaces the whole table with copies of the rows.</summary>
        internal void SetAccessTable(IEnumerable<AccessTableRow> rows)
        {
            var copies = rows.Select(CopyRow).ToList();
            lock (_lock)
            {
                _accessTable.Clear();
                _accessTable.AddRange(copies);
            }
        }

        private static AccessTableRow CopyRow(AccessTableRow row)
        {
            return new AccessTableRow { Name = row.Name, Rights = row.Rights };
        }
    }
}
