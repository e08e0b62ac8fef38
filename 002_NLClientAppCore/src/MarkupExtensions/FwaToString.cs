using NetLimiter.Service;

namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// Text of a firewall action (resource key FwAction + member name).
    /// </summary>
    public class FwaToString
    {
        public static string Convert(FwAction action)
        {
            return LangExtension.GetString("FwAction" + action.ToString());
        }
    }
}
