using NetLimiter.Service;
using NLClientApp.Core.Commands;
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The program's one view model: the connected clients and the active one, the selected node,
    /// the search text, and what the program registers at startup (panels, options pages, context
    /// commands). Licence-gated registrations are checked against the active client's licence.
    /// </summary>
    public class MainVM : ViewModel
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        static MainVM _current;

        readonly List<PluginRegistration> _plugins = new List<PluginRegistration>();
        readonly List<OptionsPageRegistration> _optionsPages = new List<OptionsPageRegistration>();
        readonly List<ContextCommand> _contextCommands = new List<ContextCommand>();
        readonly SynchronizationContext _uiContext;
        NLClientVM _activeClient;
        object _selectedNode;
        string _searchString;

        public static MainVM Current => _current ?? (_current = new MainVM());

        MainVM()
        {
            _uiContext = SynchronizationContext.Current;
            Clients.CollectionChanged += Clients_CollectionChanged;
        }

        #region Clients

        public ObservableCollection<NLClientVM> Clients { get; } = new ObservableCollection<NLClientVM>();

        /// <summary>
        /// A client added to Clients becomes the active one; when the active one leaves, the last
        /// remaining client takes its place.
        /// </summary>
        public NLClientVM ActiveClient
        {
            get { return _activeClient; }
            set
            {
                if (_activeClient == value)
                    return;

                var old = _activeClient;
                _activeClient = value;

                var lic = ActiveLicense;
                foreach (var cmd in _contextCommands)
                    cmd.OnLicenseChanged(lic);

                OnPropertyChanged();
                ActiveClientChanged?.Invoke(this, new ActiveClientChangedEventArgs(old, value));
            }
        }

        public event EventHandler<ActiveClientChangedEventArgs> ActiveClientChanged;

        /// <summary>
        /// Raised when a client's connection state changes; a closed client then leaves Clients.
        /// </summary>
        public event EventHandler<ClientArgs> ClientStateChange;

        /// <summary>
        /// The active client's licence, or null without an opened active client.
        /// </summary>
        NLLicense ActiveLicense => _activeClient != null && _activeClient.Model.State == NLServiceState.Opened ? _activeClient.Model.License : null;

        /// <summary>
        /// Connects to the service of this machine and makes that client the active one. An opened
        /// local client is reused. Each failed attempt is logged and the next one follows a second
        /// later; after the last, the error is thrown when throwOnFailure is set.
        /// </summary>
        public void ConnectLocally(int attempts, bool throwOnFailure)
        {
            var local = Clients.FirstOrDefault(x => x.Model.IsLocalhost && x.Model.State == NLServiceState.Opened);
            if (local != null)
            {
                ActiveClient = local;
                return;
            }

            for (int attempt = 1; ; attempt++)
            {
                var client = new NLClient();
                NLClientVM viewModel;
                try
                {
                    client.Connect("localhost", 0, null, null);
                    viewModel = new NLClientVM(client);
                }
                catch (Exception ex)
                {
                    client.Close();
                    Logger.Warn(ex, "Connecting locally failed (attempt {0} of {1})", attempt, attempts);
                    if (attempt >= attempts)
                    {
                        if (throwOnFailure)
                            throw;
                        return;
                    }
                    Thread.Sleep(1000);
                    continue;
                }

                Clients.Add(viewModel);
                return;
            }
        }

        private void Clients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (NLClientVM client in e.OldItems)
                {
                    client.Model.StateChanged -= Client_StateChanged;
                    client.NotificationAdded -= Client_NotificationAdded;
                    client.NotificationRemoved -= Client_NotificationRemoved;
                    foreach (var notification in Notifications.Where(x => x.Client == client).ToList())
                        Notifications.Remove(notification);
                }
            }
            if (e.NewItems != null)
            {
                foreach (NLClientVM client in e.NewItems)
                {
                    client.Model.StateChanged += Client_StateChanged;
                    client.NotificationAdded += Client_NotificationAdded;
                    client.NotificationRemoved += Client_NotificationRemoved;
                    foreach (var notification in client.GetNotifications())
                        AddNotification(notification);
                    ActiveClient = client;
                }
            }
            if (_activeClient != null && !Clients.Contains(_activeClient))
                ActiveClient = Clients.LastOrDefault();
        }

        private void Client_StateChanged(object sender, EventArgs e)
        {
            var client = Clients.FirstOrDefault(x => x.Model == sender);
            if (client == null)
                return;

            ClientStateChange?.Invoke(this, new ClientArgs(client));

            if (client.Model.State == NLServiceState.Closed)
                Clients.Remove(client);
        }

        #endregion

        #region Selection, search and changes

        public object SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                if (SetProperty(ref _selectedNode, value))
                    SelectedNodeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedNodeChanged;

        /// <summary>
        /// The parsed search text, shared by every list that filters by it.
        /// </summary>
        public SearchStringParser SearchStringParser { get; } = new SearchStringParser();

        /// <summary>
        /// The text of the search box; setting it parses it and raises SearchStringChanged.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                if (SetProperty(ref _searchString, value))
                {
                    SearchStringParser.Update(value);
                    SearchStringChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SearchStringChanged;

        /// <summary>
        /// A rule of any client was added (RuleOld null), changed, or removed (RuleNew null).
        /// </summary>
        public event EventHandler<RuleArgs> RuleUpdated;

        internal void OnRuleUpdated(RuleArgs e)
        {
            RuleUpdated?.Invoke(this, e);
        }

        /// <summary>
        /// The notifications of the connected clients, changed on the thread MainVM was made on.
        /// </summary>
        public ObservableCollection<NotificationVM> Notifications { get; } = new ObservableCollection<NotificationVM>();

        private void Client_NotificationAdded(object sender, NotificationEventArgs e)
        {
            OnUIThread(() =>
            {
                if (Clients.Contains(e.Client))
                    AddNotification(e.Notification);
            });
        }

        private void Client_NotificationRemoved(object sender, NotificationEventArgs e)
        {
            OnUIThread(() =>
            {
                var old = FindNotification(e.Notification);
                if (old != null)
                    Notifications.Remove(old);
            });
        }

        /// <summary>
        /// Adds the notification, or puts it in the place of the one with its client and id.
        /// </summary>
        void AddNotification(NotificationVM notification)
        {
            var old = FindNotification(notification);
            if (old != null)
                Notifications[Notifications.IndexOf(old)] = notification;
            else
                Notifications.Add(notification);
        }

        NotificationVM FindNotification(NotificationVM notification)
        {
            return Notifications.FirstOrDefault(x => x.Client == notification.Client && x.Id == notification.Id);
        }

        void OnUIThread(Action action)
        {
            if (_uiContext != null)
                _uiContext.Post(state => action(), null);
            else
                action();
        }

        #endregion

        #region Program

        /// <summary>
        /// The application database, beside the client settings.
        /// </summary>
        public string AppDbPath => Path.Combine(Path.GetDirectoryName(NLSettings.GetDefaultPath()), "appdb.db");

        /// <summary>
        /// The program's name and version, e.g. "NLClientApp 1.0.0", for window and message box
        /// captions.
        /// </summary>
        public string NLAppVerName
        {
            get
            {
                var name = (Assembly.GetEntryAssembly() ?? typeof(MainVM).Assembly).GetName();
                return name.Name + " " + name.Version.ToString(3);
            }
        }

        #endregion

        #region Registrations

        public void RegisterPlugin(PluginRegistration registration)
        {
            _plugins.Add(registration);
        }

        /// <summary>
        /// The registered panels the active client's licence allows; a gated panel is left out
        /// while there is no active client.
        /// </summary>
        public IEnumerable<PluginRegistration> PluginRegistrations
        {
            get
            {
                var lic = ActiveLicense;
                return _plugins.Where(x => x.CheckLicense == null || (lic != null && x.CheckLicense(lic))).ToList();
            }
        }

        public void RegisterOptionsPage(OptionsPageRegistration registration)
        {
            _optionsPages.Add(registration);
        }

        /// <summary>
        /// Every registered page; the options window checks their licences itself.
        /// </summary>
        public IEnumerable<OptionsPageRegistration> OptionsPageRegistrations => _optionsPages;

        public void RegisterContextCommand(ContextCommand command)
        {
            command.OnLicenseChanged(ActiveLicense);
            _contextCommands.Add(command);
        }

        /// <summary>
        /// The registered commands offered for the target: those that apply to it, are supported
        /// by the licence and can run. Of several commands with one id only the first offered one
        /// is kept. They come sorted by group, in registration order within a group.
        /// </summary>
        public IEnumerable<ContextCommand> GetContextCommands(object target)
        {
            return GetOffered(_contextCommands, target)
                .GroupBy(x => x.Id)
                .Select(x => x.First())
                .OrderBy(x => x.Group)
                .ToList();
        }

        /// <summary>
        /// Adds a menu item for each command offered for the target, with a separator between
        /// groups.
        /// </summary>
        public void AddContextMenuItems(UIElement sender, ContextMenu menu, object target)
        {
            ContextCommandGroup? group = null;
            foreach (var cmd in GetContextCommands(target))
            {
                if (group != null && group != cmd.Group)
                    menu.Items.Add(new Separator());
                group = cmd.Group;
                menu.Items.Add(CreateMenuItem(sender, cmd, target));
            }
        }

        /// <summary>
        /// A menu of the subcommands of the command that are offered for the target.
        /// </summary>
        public ContextMenu CreateSubmenu(UIElement sender, ContextCommand command, object target)
        {
            var menu = new ContextMenu();
            foreach (var cmd in GetOffered(command.SubCommands, target))
                menu.Items.Add(CreateMenuItem(sender, cmd, target));
            return menu;
        }

        static IEnumerable<ContextCommand> GetOffered(IEnumerable<ContextCommand> commands, object target)
        {
            return commands.Where(x => x.IsApplicable(target) && x.IsSupported && x.CanExecute(target));
        }

        static MenuItem CreateMenuItem(UIElement sender, ContextCommand command, object target)
        {
            var item = new MenuItem
            {
                Header = command.GetName(target),
                ToolTip = command.GetDescription(target),
            };

            if (command.SubCommands != null)
            {
                foreach (var cmd in GetOffered(command.SubCommands, target))
                    item.Items.Add(CreateMenuItem(sender, cmd, target));
            }
            else
            {
                item.Command = new ContextMenuCommand(sender, target, command);
            }
            return item;
        }

        #endregion
    }
}
