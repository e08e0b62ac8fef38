// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A layout pane: the panels it shows as tabs.
using System;

namespace Locktime.Wpf.Models
{
    [Serializable]
    public class LayoutPaneModel : LayoutContentModel
    {
        /// <summary>
        /// Comma-separated panel ids, e.g. "Traffic,Quotas".
        /// </summary>
        public string Modules { get; set; }
    }
}
