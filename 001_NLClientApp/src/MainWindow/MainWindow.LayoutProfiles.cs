using Locktime.Wpf.Controls;
using Locktime.Wpf.Models;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using System.Windows;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// A named saved window layout together with the window size it was stored with.
    /// </summary>
    [System.Serializable]
    public class LayoutProfile
    {
        public string Name { get; set; }
        public Locktime.Wpf.Models.LayoutModel Layout { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Only one of Added or Removed may be set, depending on which change is reported.
    /// </summary>
    public class LayoutProfilesEventArgs : System.EventArgs
    {
        public LayoutProfile Added { get; set; }
        public LayoutProfile Removed { get; set; }
    }
    
    /// <summary>
    /// Setting Name writes straight through to the model and raises a change, so renames are not
    /// buffered.
    /// </summary>
    public class LayoutProfileVM : Core.ViewModel
    {
        public LayoutProfile Model { get; set; }
        public string Name
        {
            get => Model.Name;
            set
            {
                Model.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        
        public LayoutProfileVM(LayoutProfile profile)
        {
            Model = profile;
        }
    }
}
