// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A layout part split in two, side by side or one above the other.
using System;

namespace Locktime.Wpf.Models
{
    [Serializable]
    public class LayoutSplitModel : LayoutContentModel
    {
        /// <summary>
        /// The left part, or the top one when IsVertical.
        /// </summary>
        public LayoutContentModel FirstModel { get; set; }

        /// <summary>
        /// The right part, or the bottom one when IsVertical.
        /// </summary>
        public LayoutContentModel SecondModel { get; set; }

        public bool IsVertical { get; set; }

        /// <summary>
        /// The first part's share of the space, between 0 and 1.
        /// </summary>
        public double Ratio { get; set; } = 0.5;
    }
}
