using NetLimiter.Service;
using NetLimiter.Service.Security;

namespace NLClientApp.Users
{
    /// <summary>
    /// One right (Connect, Control or Admin) of one access-table row.
    /// </summary>
    public class RightVM
    {
        AccessTableRow _row;
        Rights _right;

        public RightVM(AccessTableRow row, Rights right)
        {
            _row = row;
            _right = right;
        }
    }
}
