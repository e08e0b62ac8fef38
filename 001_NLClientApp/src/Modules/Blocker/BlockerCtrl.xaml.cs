/*
 * Shows the blocker rule list as a module: it binds a BlockerVM as its data context, follows the
 * main window's active client and search string between OnStarted and OnStopped, and adds rules
 * through an application selector dialog. The open-editor command raised by rule cells inside the
 * control is handled here by opening an inline editor popup.
 */
using Locktime.Wpf;
using Locktime.Wpf.Controls;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.AppSelector;
using NLClientApp.Modules.InlineRuleEditor;
using NLClientApp.Modules.RuleTable;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NLClientApp.Modules.Blocker
{
    /// <summary>
    /// Interaction logic for BlockerCtrl.xaml
    /// </summary>
    public partial class BlockerCtrl : UserControl, IModule
    {
        private BlockerVM ViewModel => _vm;
        private BlockerVM _vm = new BlockerVM();
        public BlockerCtrl()
        {
            // Handles the open-editor command as it bubbles up from rule table cells anywhere
            // inside this control.
            CommandBindings.Add(new CommandBinding(RuleEdCommands.OpenEditorCommand, OnOpenEditorCommand));

            InitializeComponent();
            
            // The filter shares the main window's search parser, so text typed there filters this
            // rule list; later changes only need OnSearchStringChanged.
            _vm.DataFilter.SearchString = MainVM.Current.SearchStringParser;
        }

        ~BlockerCtrl()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The view model becomes the data context later, at ContextIdle priority, once the
            // dispatcher has worked through higher-priority work queued during initialization.
            Dispatcher.InvokeAsync(() =>
            {
                DataContext = _vm;
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);


        }

        public void OnStarted()
        {
            // Each OnStarted should be paired with OnStopped, which removes these handlers;
            // without it, a second start would add them twice.
            MainVM.Current.ActiveClientChanged += OnActiveServiceChanged;
            MainVM.Current.SearchStringChanged += NLClient_SearchStringChanged;
            _vm.Client = MainVM.Current.ActiveClient;            
        }

        public void OnIsShownChanged(bool isShown)
        {

        }

        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= OnActiveServiceChanged;
            MainVM.Current.SearchStringChanged -= NLClient_SearchStringChanged;
            // Detaching the client leaves the view model with no rules source while the module is
            // stopped.
            _vm.Client = null;
        }

        private void OnActiveServiceChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Client = MainVM.Current.ActiveClient;
        }


        private void LVRules_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// The dialog is modal. A chosen filter item reuses its filter, while a plain application
        /// gets its filter found or created by AppId and renamed. The new row takes the weight of
        /// the RuleGroup the clicked button belongs to, or 0 when there is none.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AppSelector.AppSelector(ViewModel.Client);
            dialog.Owner = TreeHelper.FindVisualParent<Window>(this);
            dialog.ShowDialog();

            // A null result means the dialog was closed without a choice.
            if (dialog.Result == null)
            {
                return;
            }

            FilterVM filter = null;

            if(dialog.Result is FltItemVM item)
            {
                filter = item.Filter;
            }else if(dialog.Result.AppId?.IsEmpty == false)
            {                
                filter = ViewModel.Client.GetOrCreateAppFilter(dialog.Result.AppId);
                filter.Name = dialog.Result.DisplayName;
            }
                      

            // A result that is neither a filter item nor carries a non-empty AppId leaves filter
            // null, so no row is added.
            if(filter != null)
            {
                int weight = 0;
                if(sender is FrameworkElement fE && fE.DataContext is RuleGroup group)
                {
                    weight = group.Weight;
                }

                ViewModel.AddEmptyRow(filter, weight);
            }
        }

        private void BtnShowFwrWnd_Click(object sender, RoutedEventArgs e)
        {
            _vm.FwrManager.UpdateFwrWindow(true);
        }

        private void NLClient_SearchStringChanged(object sender, EventArgs e)
        {
            ViewModel.DataFilter.OnSearchStringChanged();
        }

        private void OnOpenEditorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup opens only when the source is a UI element and the parameter is a
            // RuleTableCell; otherwise the command does nothing.
            if(e.OriginalSource is UIElement element)
            { 
                if(e.Parameter is RuleTableCell cell)
                {
                    EditorPopup.Open(element, cell, true, null);
                }
            }

            
        }
    }
}
