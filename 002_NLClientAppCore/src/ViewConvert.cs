using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core
{
    /// <summary>
    /// Shared one-way converters for XAML, used as {x:Static core:ViewConvert.XxxConverter}.
    /// </summary>
    public static class ViewConvert
    {
        /// <summary>
        /// A rule gives its short description (direction, value and filter); anything else its
        /// text.
        /// </summary>
        public static readonly IValueConverter RemoteProcessNameConverter = new FuncConverter(value =>
        {
            if (value is RuleVM rule)
                return rule.ShortDescription;

            return value?.ToString() ?? "";
        });

        /// <summary>
        /// RuleDir as an arrow and its name: In "↓", Out "↑", Both "↕".
        /// </summary>
        public static readonly IValueConverter DirectionArrowConverter = new FuncConverter(value =>
        {
            if (!(value is RuleDir dir))
                return "";

            string arrow = dir == RuleDir.In ? "\u2193" : dir == RuleDir.Out ? "\u2191" : "\u2195";
            return arrow + " " + RuleDirToString.Convert(dir);
        });

        /// <summary>
        /// A byte count as text in the largest byte unit that keeps it at least 1, e.g. 1536 gives
        /// "1.5 KB".
        /// </summary>
        public static readonly IValueConverter TransferredBytesConverter = new FuncConverter(value =>
        {
            if (!(value is IConvertible conv))
                return "";

            return ByteValueConverter.ConvertWithParams(ByteUnitsSource.AutoBytes, ByteUnits.Byte, conv.ToDouble(CultureInfo.InvariantCulture), false, true);
        });

        /// <summary>
        /// The time conditions of a rule, one per line; empty when it has none.
        /// </summary>
        public static readonly IValueConverter QuotaRangeConverter = new FuncConverter(value =>
        {
            if (value is RuleVM rule)
                return rule.ConditionsStr;

            return "";
        });

        /// <summary>
        /// A bool as the localized "Yes" or "No".
        /// </summary>
        public static readonly IValueConverter BooleanLangConverter = new FuncConverter(value =>
        {
            if (!(value is bool b))
                return "";

            return LangExtension.GetString(b ? "Yes" : "No");
        });

        /// <summary>
        /// True, or a non-zero number, gives Visible; anything else Collapsed.
        /// </summary>
        public static readonly IValueConverter ByteBoolToVisibilityConverter = new FuncConverter(value =>
        {
            bool visible;
            if (value is bool b)
                visible = b;
            else if (value is IConvertible conv && !(value is string))
                visible = conv.ToDouble(CultureInfo.InvariantCulture) != 0;
            else
                visible = false;

            return visible ? Visibility.Visible : Visibility.Collapsed;
        });

        private class FuncConverter : IValueConverter
        {
            private Func<object, object> _convert;

            public FuncConverter(Func<object, object> convert)
            {
                _convert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return _convert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
