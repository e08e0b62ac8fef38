// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. The enums its callers name in code and XAML.
namespace Visifire.Charts
{
    /// <summary>
    /// Which Y axis a series is scaled against.
    /// </summary>
    public enum AxisTypes
    {
        Primary,
        Secondary
    }

    /// <summary>
    /// How a series is drawn.
    /// </summary>
    public enum RenderAs
    {
        Column,
        StackedColumn,
        QuickLine,
        Spline,
        Area,
        Pie
    }
}
