/*
 * Picks a row template from a rule view model's state, with a separate look for quota rules that
 * have overflowed.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace NLClientApp.Core.MarkupExtensions
{
	public class RuleStateTemplateSelector : DataTemplateSelector
	{
		public DataTemplate DisabledTemplate { get; set; }
		public DataTemplate InactiveTemplate { get; set; }
		public DataTemplate ActiveTemplate { get; set; }
		public DataTemplate OverflowTemplate { get; set; }

		/// <summary>
		/// Only RuleVM items are handled. An active quota rule that has overflowed gets
		/// OverflowTemplate, and any other state or item falls back to the base selector.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var ruleVM = item as RuleVM;
			if (ruleVM != null)
			{
				switch (ruleVM.State)
				{
					case NetLimiter.Service.RuleState.Disabled:
						return DisabledTemplate;
					case NetLimiter.Service.RuleState.Inactive:
						return InactiveTemplate;
					case NetLimiter.Service.RuleState.Active:
						var quotaRuleVM = item as QuotaRuleVM;
						if (quotaRuleVM != null && quotaRuleVM.Model.IsOverflow)
							return OverflowTemplate;
						return ActiveTemplate;
				}
			}
			return base.SelectTemplate(item, container);
		}
	}
}
