/*
 * Maps a rule type, either the service model class or its view model, to the localized rule-editor
 * label; conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using NetLimiter.Service;

namespace NLClientApp.Core.MarkupExtensions
{
	public class RuleTypeToString : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The bound value must itself be a Type object, not a rule instance.
			return Convert((Type)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Types are compared exactly, so a subclass of a listed type, like any other type, gets
		/// the fixed text Unknown.
		/// </summary>
		public static string Convert(Type type)
		{
			if (type == typeof(LimitRule) || type == typeof(ViewModels.LimitRuleVM))
				return LangExtension.GetString("RuleEdLimit");
			if (type == typeof(FwRule) || type == typeof(ViewModels.FwRuleVM))
				return LangExtension.GetString("RuleEdBlocker");
			if (type == typeof(PriorityRule) || type == typeof(ViewModels.PriorityRuleVM))
				return LangExtension.GetString("RuleEdPriority");
			if (type == typeof(QuotaRule) || type == typeof(ViewModels.QuotaRuleVM))
				return LangExtension.GetString("RuleEdQuota");
			if (type == typeof(IgnoreRule) || type == typeof(ViewModels.IgnoreRuleVM))
				return LangExtension.GetString("RuleEdIgnore");
			return "Unknown";
		}
	}
}
