/*
 * Enumerations for the chart sampling period, traffic direction and chart drawing style.
 */
namespace NLClientApp.Chart
{
    public enum ChartTimePeriodType {  sec20, min1, min5, min10 };
    public enum ChartStreamType { Both, Down, Up };
    public enum ChartStyleType { Line, Column, Spline, ColumnStacked };
}
