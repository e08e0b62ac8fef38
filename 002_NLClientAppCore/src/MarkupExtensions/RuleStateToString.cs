/*
 * Turns a rule's state into localized text, from either a rule view model or a bare RuleState. For
 * a quota rule, an active state whose quota has overflowed is reported as a quota overflow
 * instead.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class RuleStateToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RuleState enumVal;
            bool isQuotaOverflow = false;
            if (value is ViewModels.RuleVM ruleVM)
            {
                enumVal = ruleVM.State;
                if (ruleVM is ViewModels.QuotaRuleVM qvm)
                    isQuotaOverflow = qvm.Model.IsOverflow;
            }
            else
            {
                // Any input that is not a RuleVM must be a boxed RuleState; null or a value of
                // another type throws at this unboxing.
                enumVal = (RuleState)value;
            }
            return Convert(enumVal, isQuotaOverflow);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(RuleState state, bool isOverFlow = false)
        {
            switch (state)
            {
                case RuleState.Disabled:
                    return LangExtension.GetString("RuleStateDisabled");
                case RuleState.Inactive:
                    return LangExtension.GetString("RuleStateInactive");
                case RuleState.Active:
                    // The overflow flag matters only for Active; Disabled and Inactive ignore it.
                    if (isOverFlow)
                        return LangExtension.GetString("RuleStateQuotaOverflow");
                    return LangExtension.GetString("RuleStateActive");

                default:
                    // Unlisted states get a fixed English word rather than a localized string.
                    return "Unknown";
            }
        }
    }
}
