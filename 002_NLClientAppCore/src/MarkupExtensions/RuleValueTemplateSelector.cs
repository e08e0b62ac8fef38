/*
 * Chooses the template that shows a rule's value from the class of its view model, and splits
 * firewall rules further by their action.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace NLClientApp.Core.MarkupExtensions
{
	public class RuleValueTemplateSelector : DataTemplateSelector
	{
		public DataTemplate DefaultTemplate { get; set; }
		public DataTemplate LimitRuleTemplate { get; set; }
		public DataTemplate FwRuleTemplate { get; set; }
		public DataTemplate FwAllowTemplate { get; set; }
		public DataTemplate FwAskTemplate { get; set; }
		public DataTemplate FwDenyTemplate { get; set; }
		public DataTemplate FwBlockTemplate { get; set; }
		public DataTemplate PriorityRuleTemplate { get; set; }
		public DataTemplate QuotaRuleTemplate { get; set; }
		public DataTemplate IgnoreRuleTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Template stays null when no branch fits or the chosen property is unset, and
			// DefaultTemplate is then used.
			DataTemplate template = null;
			// The checks use is, so a subclass of a listed view model gets that view model's
			// template, with the first matching branch winning.
			if (item is LimitRuleVM)
				template = LimitRuleTemplate;
			else if (item is FwRuleVM)
			{
				// Each FwAction is mapped to its own template; an action outside the four cases
				// leaves template null.
				switch ((item as FwRuleVM).Model.Action)
				{
					case FwAction.Allow:
						template = FwAllowTemplate;
						break;
					case FwAction.Ask:
						template = FwAskTemplate;
						break;
					case FwAction.Deny:
						template = FwDenyTemplate;
						break;
					case FwAction.Block:
						template = FwBlockTemplate;
						break;
					default:
						break;
				}
			}
			else if (item is PriorityRuleVM)
				template = PriorityRuleTemplate;
			else if (item is QuotaRuleVM)
				template = QuotaRuleTemplate;
			else if (item is IgnoreRuleVM)
				template = IgnoreRuleTemplate;

			return template ?? DefaultTemplate;
		}
	}
}
