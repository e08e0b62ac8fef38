// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A part of a saved layout: a split (LayoutSplitModel) or a pane (LayoutPaneModel).
using System;

namespace Locktime.Wpf.Models
{
    [Serializable]
    public abstract class LayoutContentModel
    {
    }
}
