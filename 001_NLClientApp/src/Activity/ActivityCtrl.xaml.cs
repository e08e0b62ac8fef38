using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Locktime.Wpf.Controls;
using Locktime.Wpf.Theming;

using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLClientApp.Options;

namespace NLClientApp.Activity
{
    /// <summary>
    /// The activity panel: the live node tree of the active client (top node, applications,
    /// instances, connections), filtered by the main search text. Its columns, sorting, app name
    /// kind and visibility come from ActivitySettings (options page ClientActivity), from its
    /// active column profile, which the panel chooses.
    /// </summary>
    public partial class ActivityCtrl : UserControl, IModule
    {
        readonly ActivityVM _vm = new ActivityVM();
        readonly ActivitySettings _settings = ActivitySettings.Default;

        /// <summary>
        /// The shown columns and the column info each one stands for.
        /// </summary>
        readonly Dictionary<GridViewColumn, ActivityColumnInfo> _columns = new Dictionary<GridViewColumn, ActivityColumnInfo>();

        public ActivityCtrl()
        {
            InitializeComponent();
            DataContext = _vm;

            _vm.AppNameType = _settings.AppNameType;
            _vm.CompareType = _settings.CompareType;
            _vm.SortDirection = _settings.SortDirection;
            _vm.VisibilityType = _settings.VisibilityType;
            InitByteUnits();

            CBVisibility.ItemsSource = Enum.GetValues(typeof(ActivityVisibilityType));
            CBVisibility.SelectedItem = _settings.VisibilityType;
            CBColProfile.ItemsSource = _settings.ColProfiles;
            CBColProfile.SelectedIndex = _settings.ActiveColProfileIx;
        }

        public void OnStarted()
        {
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            MainVM.Current.SearchStringChanged += OnSearchStringChanged;
            _settings.ColumnEnabledMapChange += Settings_ColumnEnabledMapChange;
            _settings.ColumnInfoChanged += Settings_ColumnInfoChanged;
            _settings.AppNameTypeChanged += Settings_AppNameTypeChanged;
            _settings.HighlighterChange += Settings_HighlighterChange;
            // Columns whose units are Default follow the units of Options, General.
            GeneralSettings.Default.ByteUnitsChanged += Settings_ColumnInfoChanged;
            ThemeManager.Instance.ThemeChanged += Settings_HighlighterChange;
            InitHighlighters();

            // The tree filters by the search text of the main window.
            _vm.DataFilter.SearchString = MainVM.Current.SearchStringParser;
            _vm.Client = MainVM.Current.ActiveClient;
            InitColumns();
        }

        public void OnIsShownChanged(bool isShown)
        {
        }

        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= OnActiveClientChanged;
            MainVM.Current.SearchStringChanged -= OnSearchStringChanged;
            _settings.ColumnEnabledMapChange -= Settings_ColumnEnabledMapChange;
            _settings.ColumnInfoChanged -= Settings_ColumnInfoChanged;
            _settings.AppNameTypeChanged -= Settings_AppNameTypeChanged;
            _settings.HighlighterChange -= Settings_HighlighterChange;
            GeneralSettings.Default.ByteUnitsChanged -= Settings_ColumnInfoChanged;
            ThemeManager.Instance.ThemeChanged -= Settings_HighlighterChange;

            SaveColumnWidths();
            // Stops the loader of the client.
            _vm.Client = null;
        }

        private void OnActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Client = MainVM.Current.ActiveClient;
            // Licence-gated columns follow the licence of the new client.
            InitColumns();
        }

        private void OnSearchStringChanged(object sender, EventArgs e)
        {
            _vm.DataFilter.OnSearchStringChanged();
        }

        private void Settings_ColumnEnabledMapChange(object sender, EventArgs e)
        {
            InitColumns();
        }

        /// <summary>
        /// The cells are built again, so they show their values in the new units at once.
        /// </summary>
        private void Settings_ColumnInfoChanged(object sender, EventArgs e)
        {
            InitByteUnits();
            InitColumns();
        }

        private void Settings_HighlighterChange(object sender, EventArgs e)
        {
            InitHighlighters();
        }

        private void Settings_AppNameTypeChanged(object sender, EventArgs e)
        {
            _vm.AppNameType = _settings.AppNameType;
        }

        /// <summary>
        /// The byte columns show their values in the units their column info sets.
        /// </summary>
        private void InitByteUnits()
        {
            var profile = _settings.ActiveColProfile;
            _vm.RateInByteUnitsSettings = profile.RateInColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings { IsRate = true };
            _vm.RateOutByteUnitsSettings = profile.RateOutColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings { IsRate = true };
            _vm.TotalInByteUnitsSettings = profile.TotalInColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings();
            _vm.TotalOutByteUnitsSettings = profile.TotalOutColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings();
            _vm.LimitInByteUnitsSettings = profile.LimitInColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings { IsRate = true };
            _vm.LimitOutByteUnitsSettings = profile.LimitOutColumnInfo.ByteUnitsSettings ?? new ByteUnitsSettings { IsRate = true };
        }

        /// <summary>
        /// The rate cells take the brushes of the highlighters chosen in the options.
        /// </summary>
        private void InitHighlighters()
        {
            SetHighlighter("RateInHigh", _settings.InHighlighterType);
            SetHighlighter("RateOutHigh", _settings.OutHighlighterType);
        }

        /// <summary>
        /// Sets the resources key + "Bg" and key + "Fg" to the background and text brushes the
        /// highlighter type names: an alternate accent of the theme, a shade of gray behind the
        /// text, the theme's red or green text, or nothing at all.
        /// </summary>
        private void SetHighlighter(string key, ValHighlighterType type)
        {
            Brush bg = Brushes.Transparent;
            Brush fg = SystemColors.ControlTextBrush;
            switch (type)
            {
                case ValHighlighterType.Accent1:
                case ValHighlighterType.Accent2:
                    var accent = type == ValHighlighterType.Accent1 ? ThemeManager.Instance.AltAccent1 : ThemeManager.Instance.AltAccent2;
                    if (accent["Accent_Color_Bg"] is Color accentBg && accent["Accent_Color_Fg"] is Color accentFg)
                    {
                        bg = new SolidColorBrush(accentBg);
                        fg = new SolidColorBrush(accentFg);
                    }
                    break;
                case ValHighlighterType.Gray:
                    bg = new SolidColorBrush(Color.FromArgb(0x60, 0x80, 0x80, 0x80));
                    break;
                case ValHighlighterType.GrayHigh:
                    bg = new SolidColorBrush(Color.FromArgb(0xA0, 0x80, 0x80, 0x80));
                    break;
                case ValHighlighterType.GrayLow:
                    bg = new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80));
                    break;
                case ValHighlighterType.Red:
                    fg = TryFindResource("Accent_Brush_FgRed") as Brush ?? Brushes.Red;
                    break;
                case ValHighlighterType.Green:
                    fg = TryFindResource("Accent_Brush_FgGreen") as Brush ?? Brushes.Green;
                    break;
            }
            Resources[key + "Bg"] = bg;
            Resources[key + "Fg"] = fg;
        }

        /// <summary>
        /// Builds the grid columns from the enabled columns of the active profile, in their saved
        /// order and width; a column the licence doesn't support is left out.
        /// </summary>
        private void InitColumns()
        {
            SaveColumnWidths();
            GVActivity.Columns.Clear();
            _columns.Clear();

            var client = MainVM.Current.ActiveClient;
            var license = client?.Model.License;

            foreach (var info in _settings.ColumnInfos.Where(x => x != null && x.IsEnabled).OrderBy(x => x.Position))
            {
                if (info.CheckLicense != null && (license == null || !info.CheckLicense(license)))
                    continue;

                var header = new GridViewColumnHeader
                {
                    Content = LangExtension.GetString("ActivityCol" + info.Name),
                    Tag = info
                };
                header.Click += ColumnHeader_Click;

                var column = new GridViewColumn
                {
                    Header = header,
                    CellTemplate = TryFindResource("Cell" + info.Name) as DataTemplate,
                    Width = info.Width > 0 ? info.Width : (info.ColumnId == ActivityColumnId.Name ? 250 : 80)
                };
                GVActivity.Columns.Add(column);
                _columns.Add(column, info);
            }
        }

        /// <summary>
        /// The widths and order the user gave the columns are kept in their column infos.
        /// </summary>
        private void SaveColumnWidths()
        {
            for (int i = 0; i < GVActivity.Columns.Count; i++)
            {
                ActivityColumnInfo info;
                if (_columns.TryGetValue(GVActivity.Columns[i], out info))
                {
                    info.Width = GVActivity.Columns[i].ActualWidth;
                    info.Position = i;
                }
            }
        }

        /// <summary>
        /// A click on the sorted column turns the direction round; another column sorts in its
        /// default direction.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var info = (sender as GridViewColumnHeader)?.Tag as ActivityColumnInfo;
            if (info == null)
                return;

            if (_settings.CompareType == info.CompareType)
                _settings.SortDirection = -_settings.SortDirection;
            else
            {
                _settings.CompareType = info.CompareType;
                _settings.SortDirection = info.DefaultSortDirection;
            }

            _vm.CompareType = _settings.CompareType;
            _vm.SortDirection = _settings.SortDirection;
        }

        private void CBVisibility_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CBVisibility.SelectedItem is ActivityVisibilityType type)
            {
                _settings.VisibilityType = type;
                _vm.VisibilityType = type;
            }
        }

        /// <summary>
        /// A choice of another column profile shows its columns in their units; the columns shown
        /// so far keep their widths in their own profile.
        /// </summary>
        private void CBColProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CBColProfile.SelectedIndex < 0 || CBColProfile.SelectedIndex == _settings.ActiveColProfileIx)
                return;

            _settings.ActiveColProfileIx = CBColProfile.SelectedIndex;
            InitByteUnits();
            InitColumns();
        }

        private void BtnResetTotals_Click(object sender, RoutedEventArgs e)
        {
            int apps = _vm.Nodes.OfType<AppActivityNode>().Count();
            if (!UIHelper.ShowConfirmation(this, string.Format(LangExtension.GetString("ActivityResetTotalsMsg"), apps)))
                return;

            foreach (var top in _vm.RootNode.Children.OfType<ActivityNode>().Select(x => x.Node).OfType<NLTopNodeVM>())
                top.ResetCounters();
        }

        private void BtnOptions_Click(object sender, RoutedEventArgs e)
        {
            var win = new OptionsWindow { Owner = Window.GetWindow(this) };
            win.ViewModel.Select("ClientActivity");
            win.ShowDialog();
        }

        private void LVActivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LVActivity.SelectedItem is ActivityNode node)
                MainVM.Current.SelectedNode = node.Node;
        }

        /// <summary>
        /// The menu's commands get each selected row's node and the row itself (tree commands
        /// act on rows, node commands on nodes).
        /// </summary>
        private void LVActivity_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var targets = new List<object>();
            foreach (var row in LVActivity.SelectedItems.OfType<ActivityNode>())
            {
                targets.Add(row.Node);
                targets.Add(row);
            }

            LVActivity.ContextMenu.Items.Clear();
            MainVM.Current.AddContextMenuItems(this, LVActivity.ContextMenu, targets);

            // Applications, packages and filters move to the Hidden view and back.
            var hidable = LVActivity.SelectedItems.OfType<ActivityNode>().Where(x => x.IsHidable).ToList();
            var toHide = hidable.Where(x => !x.IsInHidden).ToList();
            var toShow = hidable.Where(x => x.IsInHidden).ToList();
            if (LVActivity.ContextMenu.Items.Count > 0 && (toHide.Count > 0 || toShow.Count > 0))
                LVActivity.ContextMenu.Items.Add(new Separator());
            AddHiddenMenuItem("ActivityMoveToHidden", toHide, true);
            AddHiddenMenuItem("ActivityRemoveFromHidden", toShow, false);

            if (LVActivity.ContextMenu.Items.Count == 0)
                e.Handled = true;
        }

        private void AddHiddenMenuItem(string key, List<ActivityNode> rows, bool isInHidden)
        {
            if (rows.Count == 0)
                return;

            var item = new MenuItem { Header = LangExtension.GetString(key) };
            item.Click += (s, e) =>
            {
                foreach (var row in rows)
                    row.IsInHidden = isInHidden;
            };
            LVActivity.ContextMenu.Items.Add(item);
        }
    }
}
