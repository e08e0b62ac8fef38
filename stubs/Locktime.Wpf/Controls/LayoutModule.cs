// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. One hosted panel: its content object, the control it built, and the element that shows
// it. It drives the panel's IModule calls from that element and its window.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Locktime.Wpf.Controls
{
    public class LayoutModule
    {
        bool _started;
        bool _stopped;

        public LayoutModule(IContentObject contentObject)
        {
            if (contentObject == null)
                throw new ArgumentNullException(nameof(contentObject));
            ContentObject = contentObject;
            Instance = contentObject.CreateContent();

            var host = new ContentControl { Focusable = false, Content = ToElement(Instance) };
            host.Loaded += Host_Loaded;
            host.IsVisibleChanged += Host_IsVisibleChanged;
            View = host;
        }

        public IContentObject ContentObject { get; }

        /// <summary>
        /// What the content object built: the panel control, an Exception, or null.
        /// </summary>
        public object Instance { get; }

        /// <summary>
        /// The element that shows the panel in a window.
        /// </summary>
        public FrameworkElement View { get; }

        static object ToElement(object instance)
        {
            var exception = instance as Exception;
            if (exception != null)
                return new TextBlock { Text = exception.ToString(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(6) };
            return instance;
        }

        /// <summary>
        /// The first load starts the panel and ties its stop to the window it is in.
        /// </summary>
        void Host_Loaded(object sender, RoutedEventArgs e)
        {
            if (_started)
                return;
            _started = true;

            var window = Window.GetWindow(View);
            if (window != null)
                window.Closed += Window_Closed;

            var module = Instance as IModule;
            if (module != null)
            {
                module.OnStarted();
                module.OnIsShownChanged(View.IsVisible);
            }
        }

        void Host_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_started || _stopped)
                return;
            (Instance as IModule)?.OnIsShownChanged((bool)e.NewValue);
        }

        /// <summary>
        /// A panel no longer in the window (its layout was rebuilt) was stopped by whoever took it
        /// out, and is not stopped again.
        /// </summary>
        void Window_Closed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= Window_Closed;
            if (_stopped || Window.GetWindow(View) != sender)
                return;
            _stopped = true;
            (Instance as IModule)?.OnStopped();
        }
    }
}
