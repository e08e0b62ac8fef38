/*
 * Describes one chart style: a localized name for the style list and, through the static GetStyle,
 * the Visifire render mode that ChartControl.SetChartStyle applies to both series.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.TrafficChart2;
using Visifire.Charts;

namespace NLClientApp.Chart
{
    public class ChartStyle
    {
        ChartStyleType _type;

        public ChartStyle(ChartStyleType type)
        {
            _type = type;
        }

        public ChartStyleType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Computed on each read by looking up the style's localized string; unlisted values get a
        /// fallback text.
        /// </summary>
        public string Name
        {
            get
            {
                switch (_type)
                {
                    case ChartStyleType.Line:
                        return LangExtension.GetString("TrafficChartTypeLine");
                    case ChartStyleType.Spline:
                        return LangExtension.GetString("TrafficChartTypeSpline");
                    case ChartStyleType.Column:
                        return LangExtension.GetString("TrafficChartTypeColumn");
                    case ChartStyleType.ColumnStacked:
                        return LangExtension.GetString("TrafficChartTypeStackedColumn");
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Line maps to QuickLine rather than a plain line mode, and any unlisted value renders as
        /// Column.
        /// </summary>
        public static RenderAs GetStyle(ChartStyleType type)
        {
            switch (type)
            {
                case ChartStyleType.Line:
                    return RenderAs.QuickLine;
                case ChartStyleType.Spline:
                    return RenderAs.Spline;
                case ChartStyleType.Column:
                    return RenderAs.Column;
                case ChartStyleType.ColumnStacked:
                    return RenderAs.StackedColumn;
                default:
                    return RenderAs.Column;
            }
        }
    }
}
