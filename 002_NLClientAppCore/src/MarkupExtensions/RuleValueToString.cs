/*
 * Renders a rule's value as text, choosing what to show by the rule's concrete type: a limit size,
 * a firewall action, a priority, a quota, or the list of ignore options.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class RuleValueToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rule = value as Rule;
            if (rule != null)
            {
                return Convert(rule, false);
            }
            // Null and non-Rule values give null rather than an empty string.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(Rule rule, bool excludeByteValues)
        {
            {if (rule is LimitRule limRule)
            {
                // excludeByteValues blanks the byte-sized values of limit and quota rules, while
                // the other rule kinds still show theirs.
                return excludeByteValues ? "" : limRule.LimitSize.ToString();
            }
            else if (rule is FwRule fwRule){ return FwaToString.Convert(fwRule.Action); }
            else if (rule is PriorityRule priRule){ return PriToString.Convert(priRule.Priority, true); }
            else if (rule is QuotaRule qRule)
            {
                return excludeByteValues ? "" : qRule.Quota.ToString();
            }
            else if (rule is IgnoreRule iRule)
            {
                var list = new List<string>();
                if (iRule.IgnoreData)
                    list.Add(LangExtension.GetString("RuleValueIgnoreData"));
                if (iRule.IgnoreLimit)
                    list.Add(LangExtension.GetString("RuleValueIgnoreLimit"));
                // With both flags set, this joins the two localized texts with a comma and a
                // space; with neither, it is an empty string.
                return string.Join(", ", list);
            }}
            
            // Rule types not listed above show as empty.
            return "";
        }
    }
}
