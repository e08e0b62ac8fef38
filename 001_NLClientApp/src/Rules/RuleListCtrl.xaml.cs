/*
 * A user control that lists the active client's rules in a ListView. Rows are filtered through the
 * "RulesCvs" collection view by the view model's data filter, which shares the main view model's
 * search-string parser. OnStarted and OnStopped hook and unhook the application-wide events, so
 * they must be called in pairs. While SyncWithClient is on, the rule selected in the list and the
 * main view model's selected node follow each other. Add, edit, delete and the context menu all go
 * through the shared default commands.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using NetLimiter.Service;

using Locktime.Wpf;
using Locktime.Wpf.Controls;

using NLClientApp.Core.ViewModels;
using NLClientApp.Core.Settings;
using NLClientApp.RuleEditor;

namespace NLClientApp.Rules
{
    /// <summary>
    /// Interaction logic for RuleListCtrl.xaml
    /// </summary>
    public partial class RuleListCtrl : UserControl, IModule
    {
        #region Properties
        public RuleListVM ViewModel { get { return _vm; } }

        /// <summary>
        /// Created together with the control, so the constructor can wire the filter before
        /// OnStarted assigns a client.
        /// </summary>
        private RuleListVM _vm = new RuleListVM();

        /// <summary>
        /// Set to true to make the rule list selection synchronized with NLClinetApp's selection
        /// </summary>
        public bool SyncWithClient { get; set; }
        /// <summary>
        /// Enables editing a rule by double-clicking a row; the constructor turns it on.
        /// </summary>
        public bool EditOnDblClick { get; set; }
        /// <summary>
        /// Created on the first OnStarted and kept afterwards, so a stop and restart does not
        /// attach a second sorter to the list.
        /// </summary>
        private ListViewSorting _sorting;
        #endregion
        #region Methods
        public RuleListCtrl()
        {
            InitializeComponent();

            SyncWithClient = true;
            EditOnDblClick = true;

            // Filter changes refresh the collection view through DataFilter_Changed.
            _vm.DataFilter.SearchString = MainVM.Current.SearchStringParser;
            _vm.DataFilter.Changed += DataFilter_Changed;
        }

        ~RuleListCtrl()
        {

        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The data context is assigned through the dispatcher at ContextIdle priority, so
            // bindings first see the view model once higher-priority dispatcher work has run.
            Dispatcher.InvokeAsync(() =>
            {
                this.DataContext = _vm;
            },
            System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public void OnStarted()
        {
            MainVM.Current.ActiveClientChanged += OnActiveServiceChanged;
            MainVM.Current.SelectedNodeChanged += NLClient_SelectedNodeChanged;
            MainVM.Current.SearchStringChanged += NLClient_SearchStringChanged;

            GeneralSettings.Default.ByteUnitsChanged += GeneralSettings_ByteUnitsChanged;

            _vm.PropertyChanged += _vm_PropertyChanged;
            // Reads the current active client directly, because ActiveClientChanged only reports
            // later changes.
            _vm.Client = MainVM.Current.ActiveClient;
            if (_sorting == null)
                _sorting = new ListViewSorting(LVRules);
            
        }
        public void OnIsShownChanged(bool isShown)
        {

        }
        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= OnActiveServiceChanged;
            MainVM.Current.SelectedNodeChanged -= NLClient_SelectedNodeChanged;
            MainVM.Current.SearchStringChanged -= NLClient_SearchStringChanged;

            GeneralSettings.Default.ByteUnitsChanged -= GeneralSettings_ByteUnitsChanged;

            _vm.PropertyChanged -= _vm_PropertyChanged;
        }

        /// <summary>
        /// A null selection is not pushed to the main view model, so clearing the list's selection
        /// leaves the app-wide selected node as it was.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SyncWithClient && e.PropertyName == "SelectedRule")
            {
                if (_vm.SelectedRule != null)
                {
                    MainVM.Current.SelectedNode = _vm.SelectedRule;
                }
            }
        }
        /// <summary>
        /// When the selected node is not a rule, the cast gives null and the list selection is
        /// cleared.
        /// </summary>
        private void NLClient_SelectedNodeChanged(object sender, EventArgs e)
        {
            if (SyncWithClient)
            {
                var rule = MainVM.Current.SelectedNode as RuleVM;
                _vm.SelectedRule = rule;
            }
        }

        private void GeneralSettings_ByteUnitsChanged(object sender, EventArgs e)
        {
            // trigger reload of already known rules for this server
            var service = _vm.Client;
            _vm.Client = null;
            // Setting the same client again after null is what forces the view model to reload its
            // rules.
            _vm.Client = service;
        }


        private void OnActiveServiceChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Client = MainVM.Current.ActiveClient;
        }
        #endregion

        #region UI Events

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // A rule on the active client; the filter is chosen in the editor.
            Modules.DefaultCommands.AddRule(this, null);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            OnUserEditRule();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            OnUserDeleteRules();
        }

        /// <summary>
        /// Return edits the focused selection; Delete removes every selected rule.
        /// </summary>
        private void LVRules_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnUserEditRule();
            }
            else if (e.Key == Key.Delete)
            {
                OnUserDeleteRules();
            }
        }

        /// <summary>
        /// OfType passes only RuleVM items to the delete command, and any error is shown to the
        /// user.
        /// </summary>
        private void OnUserDeleteRules()
        {
            try
            {
                Modules.DefaultCommands.Delete(this, LVRules.SelectedItems.OfType<RuleVM>());
            }
            catch (Exception ex)
            {
                Core.UIHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Only SelectedItem is edited, which is the first selected rule when several are selected;
        /// with no selection nothing happens.
        /// </summary>
        private void OnUserEditRule()
        {
            if (LVRules.SelectedItem == null)
                return;

            try
            {
                Modules.DefaultCommands.Edit(this, (RuleVM)LVRules.SelectedItem);
            }
            catch (Exception ex)
            {
                Core.UIHelper.ShowError(this, ex);
            }
        }

        private void LVRules_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Edits only when the double-click started inside a ListViewItem, so clicks on headers
            // or empty space do nothing.
            if (EditOnDblClick && TreeHelper.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject) != null)
            {
                OnUserEditRule();
            }
        }


        private void LVRules_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is rebuilt every time it opens, so its items match the current selection.
            LVRules.ContextMenu.Items.Clear();
            MainVM.Current.AddContextMenuItems(this, LVRules.ContextMenu, LVRules.SelectedItems);
        }
        #endregion
        private void DataFilter_Changed(object sender, EventArgs e)
        {
            var cvs = FindResource("RulesCvs") as CollectionViewSource;
            if (cvs != null)
            {
                // View can be null before the source has items bound to it.
                cvs.View?.Refresh();
            }
        }

        private void NLClient_SearchStringChanged(object sender, EventArgs e)
        {
            ViewModel.DataFilter.OnSearchStringChanged();
        }

        /// <summary>
        /// Items that are not rules, or any item while DataFilter is null, keep the default
        /// Accepted value of true and stay visible.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (ViewModel.DataFilter != null)
            {
                var rule = e.Item as RuleVM;
                if (rule != null)
                {
                    // e.Accepted = false if we should not display this item
                    e.Accepted = ViewModel.DataFilter.IsMatch(rule);
                }
            }
        }

        /// <summary>
        /// Opens a modal hotkey selector for the selected rule, owned by the window that contains
        /// this control. Without a selection it does nothing.
        /// </summary>
        private void BtnSetHotkey_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.SelectedRule == null) return;

            var selector = new NLClientApp.Modules.HotKeySelector.HotKeySelector(_vm.SelectedRule);
            selector.Owner = Window.GetWindow(this);
            selector.ShowDialog();
        }
    }
}
