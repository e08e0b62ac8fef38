// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A window holding one panel taken out of the layout; the open ones are listed in All.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Locktime.Wpf.Controls
{
    public class LayoutWindow : Window
    {
        static readonly List<LayoutWindow> _all = new List<LayoutWindow>();

        /// <summary>
        /// The panel is built at once, so Module.Instance can be used before the window is shown.
        /// </summary>
        public LayoutWindow(IContentObject contentObject)
        {
            Module = new LayoutModule(contentObject);
            Title = contentObject.Name;
            if (contentObject.Width > 0)
                Width = contentObject.Width;
            if (contentObject.Height > 0)
                Height = contentObject.Height;
            Content = Module.View;

            _all.Add(this);
        }

        /// <summary>
        /// The windows made and not yet closed, oldest first.
        /// </summary>
        public static IEnumerable<LayoutWindow> All
        {
            get { return _all.ToArray(); }
        }

        public LayoutModule Module { get; }

        protected override void OnClosed(EventArgs e)
        {
            _all.Remove(this);
            base.OnClosed(e);
        }
    }
}
