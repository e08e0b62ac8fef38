// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. The font of a plottable's text.
namespace ScottPlot.Drawing
{
    public class Font
    {
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;

        public float Size { get; set; } = 12;
    }
}
