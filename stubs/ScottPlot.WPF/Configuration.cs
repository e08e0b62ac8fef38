// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. The interaction flags of a WpfPlot; this stand-in has no zoom, pan or benchmark, so
// they are only held.
namespace ScottPlot.Control
{
    public class Configuration
    {
        public bool Zoom { get; set; } = true;

        public bool Pan { get; set; } = true;

        public bool DpiStretch { get; set; } = true;

        public bool DoubleClickBenchmark { get; set; } = true;
    }
}
