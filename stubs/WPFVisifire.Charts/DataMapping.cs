// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. Maps a data point member (MemberName, e.g. "YValue" or "AxisXLabel")
// to the property of a DataSource item that supplies it (Path).
namespace Visifire.Charts
{
    public class DataMapping
    {
        public string MemberName { get; set; }

        public string Path { get; set; }
    }
}
