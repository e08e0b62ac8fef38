// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. One point of a series.
namespace Visifire.Charts
{
    public class LightDataPoint
    {
        public string AxisXLabel { get; set; }

        public double YValue { get; set; }
    }
}
