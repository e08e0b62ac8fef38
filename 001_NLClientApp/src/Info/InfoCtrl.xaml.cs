using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Locktime.Wpf.Controls;

using NLClientApp.Core.ViewModels;

namespace NLClientApp.Info
{
    /// <summary>
    /// The info panel: the details of MainVM.SelectedNode (an application, filter, rule, quota,
    /// network, instance, connection or package), the filters and tags that belong to it, and a
    /// button for each context command offered for it.
    /// </summary>
    public partial class InfoCtrl : UserControl, IModule
    {
        readonly ObservableCollection<object> _items = new ObservableCollection<object>();
        readonly ObservableCollection<ToolsCommand> _tools = new ObservableCollection<ToolsCommand>();

        public InfoCtrl()
        {
            InitializeComponent();
            ICItems.ItemsSource = _items;
            ICTools.ItemsSource = _tools;
        }

        public void OnStarted()
        {
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            UpdateInfo();
        }

        public void OnIsShownChanged(bool isShown)
        {
            if (isShown)
                UpdateInfo();
        }

        public void OnStopped()
        {
            MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
            MainVM.Current.ActiveClientChanged -= OnActiveClientChanged;
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            UpdateInfo();
        }

        /// <summary>
        /// The tools follow the licence of the new client.
        /// </summary>
        private void OnActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            UpdateInfo();
        }

        /// <summary>
        /// The object shown for a node: an application node shows its application, a filter node
        /// its filter, a tree row its node.
        /// </summary>
        static object GetInfoNode(object node)
        {
            if (node is ActivityNode row)
                node = row.Node;

            switch (node)
            {
                case NLAppNodeVM app:
                    return app.InfoNode;
                case NLFltNodeVM flt:
                    return flt.InfoNode;
                default:
                    return node;
            }
        }

        private void UpdateInfo()
        {
            var node = MainVM.Current.SelectedNode;
            var info = GetInfoNode(node);

            _items.Clear();
            _tools.Clear();

            if (info != null)
            {
                _items.Add(info);

                // The filters of an application, network or tree node; a filter lists its own
                // rules and a rule belongs to one filter.
                if (info is INodeWithFilter withFilter && !(info is FilterVM))
                {
                    var filters = withFilter.NodeFilters?.ToList();
                    if (filters != null && filters.Count > 0)
                        _items.Add(new FiltersNode(filters));
                }

                if (info is AppVM app)
                    _items.Add(new TagsNode(app.Tags));

                // Commands for the node and for the object shown for it.
                var target = new List<object> { node };
                if (info != node)
                    target.Add(info);

                foreach (var cmd in MainVM.Current.GetContextCommands(target))
                {
                    // The info of the node is already shown here.
                    if (cmd.Id == "ShowInfo")
                        continue;
                    _tools.Add(new ToolsCommand(this, cmd.GetName(target), cmd.GetDescription(target), cmd, target));
                }
            }

            TBNotAvailable.Visibility = _items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
