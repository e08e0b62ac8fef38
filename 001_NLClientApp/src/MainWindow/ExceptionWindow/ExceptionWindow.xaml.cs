/*
 * Code-behind for a window that shows an exception message held in an ExceptionWindowVM. One
 * button copies the message to the clipboard, and another opens a mailto link whose subject comes
 * from NLClientVM.Description and whose body is the message. Both handlers swallow every exception
 * so a failure here cannot raise another error.
 */
using NLClientApp.Core.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.MainWindow.ExceptionWindow
{
    /// <summary>
    /// Interaction logic for ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        private ExceptionWindowVM _vm;
        public ExceptionWindowVM ViewModel => _vm;

        public ExceptionWindow()
        {
            // The view model is set as DataContext before InitializeComponent, so bindings resolve
            // against it as soon as the XAML loads.
            this.DataContext = _vm = new ExceptionWindowVM();
            InitializeComponent();
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText throws on a null message or when the clipboard cannot be
                // opened, and either failure is silently ignored.
                Clipboard.SetText(_vm.Message);
            }
            catch { }
        }

        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Escaping keeps characters in the message such as & or ? from ending the body
                // parameter or starting another one.
                var message = Uri.EscapeDataString(ViewModel.Message);

                var subject = NLClientVM.Description + ": exception";
                var subjectEscaped = Uri.EscapeDataString(subject);

                // Opening a mailto URI hands the message to the default mail handler (only through
                // the shell); any failure, such as no handler or an overlong URI, is swallowed.
                Process.Start(new ProcessStartInfo("mailto:support@vendor.example?subject=" + subjectEscaped + "&body=" + message) { UseShellExecute = true })?.Dispose();
            }
            catch { }
        }
    }

    /// <summary>
    /// Bindable view model for the window's title and message, with a default title set in the
    /// field.
    /// </summary>
    public class ExceptionWindowVM : INotifyPropertyChanged
    {
        public string _title = "NetLimiter Client";
        public string Title
        {
            get => _title;
            set
            {
                // An event is raised only when the value actually changes, so setting the same
                // string again notifies no bindings.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
