/*
 * Describes one selectable skin: a display name, a relative resource URI and a checked flag.
 * Setting IsChecked raises PropertyChanged on every set, even when the value does not change. Each
 * call to CreateResourceDictionary builds a new dictionary that loads that URI.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace NLClientApp.Core
{
    public class SkinRegistration : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string UriString { get; set; }

        private bool _isChecked;

        public bool IsChecked {
            get { return _isChecked; }
            set {
                _isChecked = value;
                if(PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public ResourceDictionary CreateResourceDictionary()
        {
            return new ResourceDictionary() { Source = new Uri(UriString, UriKind.Relative) };
        }
    }
}
