/*
 * Converts a selected time preset into a visibility. Only a non-null value whose Type is Custom
 * shows the bound element; anything else collapses it, and ConvertBack just returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace NLClientApp.Stats
{
	[ValueConversion(typeof(object), typeof(StatsSimpleTime))]
	public class StatsSimpleTimeToCustomTimeVisibility : IValueConverter
	{
		public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null && (value as StatsSimpleTime).Type == StatsSimpleTimeType.Custom)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
		public object ConvertBack(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
