using Locktime.Wpf;
using Locktime.Wpf.Controls;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NLClientApp.Networks
{
  /// <summary>
  /// Interaction logic for NetworksCtrl.xaml
  /// </summary>
  public partial class NetworksCtrl : UserControl, IModule
  {
    public NtwDataFilter DataFilter { get; } = new NtwDataFilter();

    public NetworksCtrl()
    {
      InitializeComponent();
      DataContext = this;

      DataFilter.Changed += DataFilter_Changed;
    }
    ~NetworksCtrl()
    {

    }

    public void OnStarted()
    {
      // The filter is tied to the shared search parser and its changes only on start, not in the
      // constructor; OnStopped lets go of the changes.
      DataFilter.SearchString = MainVM.Current.SearchStringParser;
      MainVM.Current.SearchStringChanged += NLClient_SearchStringChanged;
    }

    public void OnIsShownChanged(bool isShown)
    {

    }

    public void OnStopped()
    {
      // Only the search event is released here. DataFilter.Changed belongs to this control's own
      // filter.
      MainVM.Current.SearchStringChanged -= NLClient_SearchStringChanged;
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
      OnUserDeleteNetworks();
    }

    private void LNtw_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Delete)
      {
        OnUserDeleteNetworks();
      }
    }

    /// <summary>
    /// The selected network becomes the selected node (the Info panel shows it); a cleared
    /// selection leaves the selected node as it is.
    /// </summary>
    private void LNtw_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (LNtw.SelectedItem is NetworkVM network)
        MainVM.Current.SelectedNode = network;
    }

    private void OnUserDeleteNetworks()
    {
      // Delete needs an active client; without one the key and the button do nothing.
      if (LNtw.SelectedItems == null || MainVM.Current.ActiveClient == null)
        return;

      if (!UIHelper.ShowConfirmation(this, Core.MarkupExtensions.LangExtension.GetString("NetworksDeleteNetworkMsg")))
        return;

      // The selection is copied first, because removing networks can change the bound list during
      // the loop. A failure shows an error and moves on to the next network.
      foreach (NetworkVM networkVM in LNtw.SelectedItems.OfType<NetworkVM>().ToList())
      {
        try
        {
          MainVM.Current.ActiveClient.Model.RemoveNetwork(networkVM.Model.Id);
        }
        catch (Exception ex)
        {
          UIHelper.ShowError(this, ex);
        }
      }
    }

    private void DataFilter_Changed(object sender, EventArgs e)
    {
      // The view is refreshed again so that items are filtered again when the filter changes.
      var cvs = FindResource("NtwsCvs") as CollectionViewSource;
      cvs?.View?.Refresh();
    }
    private void NLClient_SearchStringChanged(object sender, EventArgs e)
    {
      DataFilter.OnSearchStringChanged();
    }

    private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
    {
      if (DataFilter != null)
      {
        if (e.Item is NetworkVM vm)
          e.Accepted = DataFilter.IsMatch(vm);
      }
    }
  }
}
