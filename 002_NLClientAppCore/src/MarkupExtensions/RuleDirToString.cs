using NetLimiter.Service;

namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// Text of a rule direction (resource key RuleDir + member name: In, Out, Both).
    /// </summary>
    public class RuleDirToString
    {
        public static string Convert(RuleDir dir)
        {
            return LangExtension.GetString("RuleDir" + dir.ToString());
        }
    }
}
