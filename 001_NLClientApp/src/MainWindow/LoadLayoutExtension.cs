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

            // In the designer, or with no saved layout, the DefaultLayout resource reachable from
            // the target element is used.
            if (DesignerProperties.GetIsInDesignMode(fe) || MainWindowSettings.Default.LayoutModel == null)
                return Layout.FromModel(((Locktime.Wpf.Models.LayoutModel)fe.FindResource("DefaultLayout")).ContentModel);

            return Layout.FromModel(MainWindowSettings.Default.LayoutModel.ContentModel);
        }
    }
}
