// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A saved window layout; [Serializable] because the settings keep it with BinaryFormatter.
using System;

namespace Locktime.Wpf.Models
{
    [Serializable]
    public class LayoutModel
    {
        /// <summary>
        /// The root of the layout: a split or a pane.
        /// </summary>
        public LayoutContentModel ContentModel { get; set; }
    }
}
