// Stand-in for the service client API library: the service's access table as NLClient offers it,
// written from the permissions window's calls.
using System.Collections.Generic;
using NetLimiter.Service.Security;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        /// <summary>Copies of the rows of the service's access table.</summary>
        public List<AccessTableRow> GetAccessTable()
        {
            return Svc.GetAccessTable();
        }

        /// <summary>Makes the rows (copied) the service's whole access table.</summary>
        public void SetAccessTable(IEnumerable<AccessTableRow> rows)
        {
            Svc.SetAccessTable(rows);
        }
    }
}
