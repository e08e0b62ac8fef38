/*
 * Shows a window that lists remote hosts, merged from the hosts saved on earlier runs and the
 * clients MainVM currently holds. FindHost decides whether two entries are the same host, so a
 * saved host is linked to a live client instead of being listed twice, and a newly added client
 * replaces its matching entry. Connect turns the HostName and UserName fields into a host, adding
 * it if it is new, and connects it unless it already has a client. Remove and Disconnect close the
 * host's client, and closing the window deinitializes every host and writes the list back to
 * RemoteConnectSettings.
 */
using Locktime.Wpf;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.RemoteConnect
{
  /// <summary>
  /// Interaction logic for RemoteConnectWindow.xaml
  /// </summary>
  public partial class RemoteConnectWindow : Window, INotifyPropertyChanged
  {
    private string _hostName = "";
    private string _userName = "";
    private ObservableCollection<HostVM> _hosts = new ObservableCollection<HostVM>();

    public ObservableCollection<HostVM> Hosts
    {
      get { return _hosts; }
    }

    public string HostName
    {
      get { return _hostName; }
      set
      {
        if (_hostName != value)
        {
          _hostName = value;
          OnPropertyChanged("HostName");
        }
      }
    }

    public string UserName
    {
      get { return _userName; }
      set
      {
        if (_userName != value)
        {
          _userName = value;
          OnPropertyChanged("UserName");
        }
      }
    }

    /// <summary>
    /// Picking a host copies its name and user into the text fields that Connect reads; clearing
    /// the selection leaves the fields as they are. No change notification is raised for this
    /// property.
    /// </summary>
    public HostVM SelectedHost
    {
      get { return _selectedHost; }
      set
      {
        _selectedHost = value;
        if (_selectedHost != null)
        {
          HostName = _selectedHost.FullHostName;
          UserName = _selectedHost.UserName;
        }
      }
    }

    private HostVM _selectedHost;

    private Locktime.Wpf.ListViewSorting _sorting;
    private bool _isConnecting;
    public bool IsConnecting
    {
      get { return _isConnecting; }
      set
      {
        if (_isConnecting != value)
        {
          _isConnecting = value;
          OnPropertyChanged("IsConnecting");
        }
      }
    }

    public RemoteConnectWindow()
    {
      DataContext = this;
      InitializeComponent();
    }

    /// <summary>
    /// Saved hosts are added first so that live clients can be matched to them rather than added
    /// again.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      // Add hosts from the last runs
      foreach (var settings in RemoteConnectSettings.Default.Hosts)
      {
        Add(new HostVM(this, settings.HostName, settings.Port, settings.UserName));
      }
      // Add or update hosts for active clients
      foreach (var client in Core.ViewModels.MainVM.Current.Clients)
      {
        var host = FindHost(client.Model.Address, client.Model.Port, client.Model.UserName);
        if (host == null)
        {
          host = new HostVM(this, client.Model);
          Add(host);
        }
        else
        {
          // A matching saved host is bound to the live client in place.
          host.Client = client.Model;
        }
      }
      // Manages host sorting
      _sorting = new ListViewSorting(CtrlHostList, 0, 1);

      // This handler is removed again in OnClosed.
      Core.ViewModels.MainVM.Current.Clients.CollectionChanged += Clients_CollectionChanged;
    }

    private void Clients_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (var client in e.OldItems.OfType<NLClientVM>())
        {
          var host = FindHost(client.Model.Address, client.Model.Port, client.Model.UserName);
        }
      }
      if (e.NewItems != null)
      {
        foreach (var client in e.NewItems.OfType<NLClientVM>())
        {
          var host = FindHost(client.Model.Address, client.Model.Port, client.Model.UserName);
          // A new client that matches a listed host replaces it with a host built from the client,
          // inserted at the same index so the list order is kept.
          if (host != null)
          {
            var i = _hosts.IndexOf(host);
            _hosts.Remove(host);

            host = new HostVM(this, client.Model);
            _hosts.Insert(i, host);
          }
        }
      }
    }

    private void BtnConnect_Click(object sender, RoutedEventArgs e)
    {
      Connect();
    }

    private HostVM CreateHost(string hostName, string userName)
    {
      // Zero stands for the default port when hostName carries no port.
      ushort port = 0;
      ParseHostName(ref hostName, ref port);

      var host = FindHost(hostName, port, userName);
      if (host == null)
      {
        host = new HostVM(this, hostName, port, userName);
        Add(host);
      }
      return host;
    }


    /// <summary>
    /// Matches host and user names case-insensitively, with defaults applied to both sides. For
    /// example, "Server1" with port 0 and user null matches a listed "server1" on port 4045 with
    /// user "". Returns null when no host matches.
    /// </summary>
    private HostVM FindHost(string hostName, ushort port, string userName)
    {
      return _hosts.FirstOrDefault(x => {
        // Map empty and "localhost" to the same default
        string currentHostName = string.IsNullOrEmpty(hostName) ? HostVM.LocalHost : hostName;
        string existingHostName = string.IsNullOrEmpty(x.HostName) ? HostVM.LocalHost : x.HostName;
        // Map empty user names to the same default
        string currentUserName = x.UserName == null ? "" : x.UserName;
        string existingUserName = userName == null ? "" : userName;
        // Map 0 and 4045 to the same default port
        ushort currentPort = x.Port == 0 ? (ushort)4045 : x.Port;
        ushort existingPort = port == 0 ? (ushort)4045 : port;

        if (string.Compare(currentHostName, existingHostName, true) == 0 && string.Compare(currentUserName, existingUserName, true) == 0 && currentPort == existingPort)
          return true;
        return false;
      });
    }

    private void ParseHostName(ref string hostName, ref ushort port)
    {
      if (hostName != null)
      {
        string[] parts = hostName.Split(':');
        // Only the "host:port" form sets the port: "srv:5000" gives 5000 and "srv:abc" gives 0. A
        // name without a colon keeps the caller's port; a name with more than one colon also keeps
        // it but loses everything after the first colon.
        if (parts.Length == 2 && !ushort.TryParse(parts[1], out port))
        {
          port = 0; // Invalid port -> Use default port
        }
        // Only the host part is trimmed.
        hostName = parts[0].Trim();
      }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }


    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    protected override void OnClosed(EventArgs e)
    {
      // Every host is deinitialized before the list is stored; each stored entry keeps only name,
      // user and port.
      foreach (var host in _hosts)
      {
        host.Deinit();
      }
      // Save hosts for the next run
      RemoteConnectSettings.Default.Hosts =
        _hosts.Select(x => new HostSettings() { HostName = x.HostName, UserName = x.UserName, Port = x.Port }).ToList();

      Core.ViewModels.MainVM.Current.Clients.CollectionChanged -= Clients_CollectionChanged;
    }

    private void BtnDisconnect_Click(object sender, RoutedEventArgs e)
    {
      foreach (HostVM host in CtrlHostList.SelectedItems.Cast<HostVM>())
      {
        Disconnect(host);
      }
    }
    private void BtnRemove_Click(object sender, RoutedEventArgs e)
    {
      // The selection is copied to a list because Remove takes hosts out of the collection, which
      // also drops them from the selection being iterated.
      foreach (HostVM host in CtrlHostList.SelectedItems.Cast<HostVM>().ToList())
      {
        Remove(host);
      }
    }

    protected void Add(HostVM host)
    {
      _hosts.Add(host);
    }
    protected void Remove(HostVM host)
    {
      Disconnect(host);
      _hosts.Remove(host);
    }
    protected void Disconnect(HostVM host)
    {
      // Only a host bound to a client has a connection to close; Deinit runs either way.
      if (host.Client != null)
      {
        var client = Core.ViewModels.MainVM.Current.Clients.FirstOrDefault(x => x.Model == host.Client);
        host.Client.Close();
      }
      host.Deinit();
    }

    private void CtrlHostList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Only a double-click that lands on a row connects; the header and blank space are ignored.
      // Connect uses the fields the selection filled, not the row itself.
      var item = TreeHelper.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
      if (item != null)
      {
        Connect();
      }
    }

    private void Connect()
    {
      var host = CreateHost(HostName, UserName);
      // A host already bound to a client is not connected a second time.
      if (host.Client != null)
      {
        UIHelper.ShowInfo(this, $"Already connected to {host.HostName}");
        return;
      }
      host.Connect();
    }
  }
}
