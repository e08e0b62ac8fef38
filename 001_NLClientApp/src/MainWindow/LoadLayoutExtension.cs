using Locktime.Wpf.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace NLClientApp.MainWindow
{
    public class LoadLayoutExtension : MarkupExtension
    {
        public LoadLayoutExtension()
        { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Without a FrameworkElement target, no layout is provided.
            if (provideValueTarget == null)
                return null;

            var fe = provideValueTarget.TargetObject as FrameworkElement;
            if (fe == null)
                return null;

            // In the designer the DefaultLayout resource reachable from the target element is
            // used; so is a copy of it for an active layout profile without a layout, which then
            // keeps it (and the changes made to it).
            if (DesignerProperties.GetIsInDesignMode(fe))
                return Layout.FromModel(((Locktime.Wpf.Models.LayoutModel)fe.FindResource("DefaultLayout")).ContentModel);

            return Layout.FromModel(MainWindow.GetLayoutModel(fe).ContentModel);
        }
    }
}
