using Locktime.Wpf.Controls;
using Locktime.Wpf.Models;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Properties;
using NLClientApp.Core.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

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

        /// <summary>
        /// At first start (no profile yet) the list gets its default profile: the layout saved
        /// before there were profiles or, with none, a null layout that stands for the
        /// DefaultLayout resource (the one with the chart). Gives ix when it points into the list,
        /// else 0.
        /// </summary>
        public static int InitList(List<LayoutProfile> profiles, LayoutModel saved, int ix)
        {
            if (profiles.Count == 0)
                profiles.Add(new LayoutProfile { Name = saved != null ? Strings.MainWndLayoutNameDefault : Strings.MainWndLayoutNameDefaultWithChart, Layout = saved });
            return ix >= 0 && ix < profiles.Count ? ix : 0;
        }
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

    /// <summary>
    /// The layout profile chooser: switching shows the chosen profile's layout (and its window
    /// size), New adds a profile with the default layout, Reset gives the active one the default
    /// layout again.
    /// </summary>
    public partial class MainWindow
    {
        readonly ObservableCollection<LayoutProfileVM> _layoutProfiles = new ObservableCollection<LayoutProfileVM>();

        void InitLayoutProfileChooser()
        {
            foreach (var profile in MainWindowSettings.Default.LayoutProfiles)
                _layoutProfiles.Add(new LayoutProfileVM(profile));
            CmbLayoutProfiles.ItemsSource = _layoutProfiles;
            CmbLayoutProfiles.SelectedIndex = MainWindowSettings.Default.ActiveLayoutProfileIx;
        }

        private void CmbLayoutProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var settings = MainWindowSettings.Default;
            var ix = CmbLayoutProfiles.SelectedIndex;
            if (ix < 0 || ix == settings.ActiveLayoutProfileIx)
                return;

            UpdateSettings();
            settings.ActiveLayoutProfileIx = ix;
            var profile = settings.ActiveLayoutProfile;
            if (profile.Width > 0 && profile.Height > 0 && WindowState == WindowState.Normal)
            {
                Width = profile.Width;
                Height = profile.Height;
            }
            ShowLayout();
            NLSettings.Default.SaveDelayed();
        }

        private void BtnNewLayoutProfile_Click(object sender, RoutedEventArgs e)
        {
            var profiles = MainWindowSettings.Default.LayoutProfiles;
            var profile = new LayoutProfile { Name = LangExtension.GetString("MainWndLayoutNameDefaultNew") + " " + (profiles.Count + 1) };
            profiles.Add(profile);
            _layoutProfiles.Add(new LayoutProfileVM(profile));
            CmbLayoutProfiles.SelectedIndex = _layoutProfiles.Count - 1;
        }

        private void BtnResetLayoutProfile_Click(object sender, RoutedEventArgs e)
        {
            if (!UIHelper.ShowConfirmation(this, LangExtension.GetString("MainWndLayoutResetConfirmation")))
                return;

            MainWindowSettings.Default.ActiveLayoutProfile.Layout = null;
            ShowLayout();
            NLSettings.Default.SaveDelayed();
        }
    }
}
