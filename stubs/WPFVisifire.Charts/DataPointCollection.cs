// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. The points a series is given in code.
using System.Collections.ObjectModel;

namespace Visifire.Charts
{
    public class DataPointCollection : Collection<LightDataPoint>
    {
    }
}
