/*
 * Pairs an optional time condition type with a localized display name for selection lists, where
 * null stands for the "never" choice.
 */
using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;
using System;
using System.Text;

namespace NLClientApp.Modules.RuleEditor
{
    public class TimeCondTypeVM
    {
        public string Name { get; }
        public TimeConditionType? TimeConditionType { get; }
        public object Parent { get; }

        public TimeCondTypeVM(TimeConditionType? timeConditionType, object parent = null)
        {
            Parent = parent;

            TimeConditionType = timeConditionType;

            if (timeConditionType != null)
            {
                Name = EnumToLangConverter.Convert("RuleConditionTimeType", timeConditionType);
            }
            else
            {
                Name = LangExtension.GetString("RuleEdQuotaResetTimeCondNever");
            }
        }

        /// <summary>
        /// Returning Name lets controls without a data template show the localized label.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
