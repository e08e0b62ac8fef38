using NetLimiter.Service;
using NetLimiter.Service.Security;
using NLClientApp.Core.MarkupExtensions;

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

        /// <summary>
        /// The right's text in the permissions window: Connect (the least, watching the traffic),
        /// Control (changing it) and Admin (the most) take the three UserRights texts in that order.
        /// </summary>
        public string Name
        {
            get
            {
                switch (_right)
                {
                    case Rights.Connect:
                        return LangExtension.GetString("UserRightsMonitor");
                    case Rights.Control:
                        return LangExtension.GetString("UserRightsControl");
                    default:
                        return LangExtension.GetString("UserRightsRemoteConnect");
                }
            }
        }

        /// <summary>
        /// Whether the row holds the right; setting it adds the right to the row or takes it away.
        /// </summary>
        public bool IsAllowed
        {
            get { return (_row.Rights & _right) == _right; }
            set { _row.Rights = value ? _row.Rights | _right : _row.Rights & ~_right; }
        }
    }
}
