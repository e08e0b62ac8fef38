/*
 * Turns a FilterPerType value into its localized label for display bindings; conversion is
 * one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using NetLimiter.Service;

namespace NLClientApp.Core.MarkupExtensions
{
	public class FilterPerTypeToString : IValueConverter
	{
		/// <summary>
		/// Labels are looked up once when the type initializes, so later changes to
		/// LangExtension.DebugMode or to the resources don't reach them.
		/// </summary>
		public static readonly string NoneName = LangExtension.GetString("FilterPerTypeNone");
		public static readonly string PerConnectionName = LangExtension.GetString("FilterPerTypePerConnection");
		public static readonly string PerProcessName = LangExtension.GetString("FilterPerTypePerProcess");
		public static readonly string PerAppName = LangExtension.GetString("FilterPerTypePerApp");

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a FilterPerType; anything else fails on the unboxing cast.
			return Convert((FilterPerType)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Values outside the four known cases get the fixed text Unknown, not a localized string.
		/// </summary>
		public static string Convert(FilterPerType perType)
		{
			switch (perType)
			{
				case FilterPerType.None: return NoneName;
				case FilterPerType.PerConnection: return PerConnectionName;
				case FilterPerType.PerProcess: return PerProcessName;
				case FilterPerType.PerApp: return PerAppName;
				default: return "Unknown";
			}
		}
	}
}
