/*
 * Declares where byte units come from (Default, Custom, AutoBits, AutoBytes) and the
 * ByteUnitsSystem choice between Windows and Standard.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Markup;
using NetLimiter;

namespace NLClientApp.Core
{
	public enum ByteUnitsSource
	{
		Default,
		Custom,
		AutoBits,
		AutoBytes
	}

	

	public enum ByteUnitsSystem
	{
		Windows,
		Standard
	}
}
