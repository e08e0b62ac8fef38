/*
 * Enumerates the fields that node comparisons choose between: name, rates, totals, limits,
 * firewall direction, priority and status.
 */
using NetLimiter;
using NetLimiter.CNN;
using NR = NetLimiter.Service.Properties.Resources;
using NetLimiter.Service;
using System.Windows;

namespace NLClientApp.Core.ViewModels
{
	public enum NLNodeCompareType
	{
		Name,
		RateIn,
		RateOut,
		TotalIn,
		TotalOut,
		LimitIn,
		LimitOut,
		FwIn,
		FwOut,
		Priority,
		Status
	}
}
