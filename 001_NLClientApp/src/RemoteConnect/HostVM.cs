/*
 * Holds the view model for one remote host entry: its host name, port, user name and connection
 * state, bound to a RemoteConnectWindow. Connect parses an optional port from the host name and
 * then runs the connection on a thread-pool thread. Anything that touches the client, the UI or
 * the state is sent back through the SynchronizationContext captured in Init. A new NLClient is
 * always created on that context, and assigning it moves the StateChanged handler over to it. When
 * the client reports Opened, the host is added to the main view model's client list. When it
 * reports Closed, the client is dropped, so the state returns to Created and the host can be
 * connected again.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

using NetLimiter.Service;

using Locktime.Wpf;
using System.Windows.Interop;
using System.ServiceModel.Security;
using System.Threading;
using NLInterop;

namespace NLClientApp.RemoteConnect
{
    [DataContract]
    public class HostVM : INotifyPropertyChanged
    {
        #region Constants        
        public const string LocalHost = "localhost";
        #endregion
        #region Properties

        /// <summary>
        /// Null or empty names are stored as LocalHost, so HostName is never null or empty.
        /// </summary>
        public string HostName { get { return _hostName; } protected set { _hostName = string.IsNullOrEmpty(value) ? LocalHost: value; } }
        /// <summary>
        /// With a port of zero the port is left out; for example, "srv" with port 8080 gives
        /// "srv:8080", and "srv" with port 0 gives "srv".
        /// </summary>
        public string FullHostName { get { return Port <= 0 ? HostName : string.Format("{0}:{1}", HostName, Port) ; } }
        public ushort Port { get; protected set; }
        public string UserName { get; protected set; }
        public RemoteConnectWindow Window { get; protected set; }

        public NLServiceState State { get { return _state; } }
        public string StateString { get { return _state.ToString(); } }

        public bool CanConnect { get { return State == NLServiceState.Created; } }
        public bool CanDisconnect { get { return State == NLServiceState.Opened;  } }

        /// <summary>
        /// The setter moves the StateChanged handler from the old client to the new one and then
        /// recomputes the state. A null client counts as Created, which makes CanConnect true.
        /// </summary>
        public NLClient Client {
            get
            {
                return _client;
            }

            set
            {
                if (_client != value)
                {
                    if (_client != null)
                        _client.StateChanged -= Model_StateChanged;

                    _client = value;

                    if (_client != null)
                        _client.StateChanged += Model_StateChanged;

                    UpdateState();
                }
            }
        }

        protected NLClient _client;
        protected volatile NLServiceState _state;
        protected string _hostName = LocalHost;
        protected SynchronizationContext _synCtx;
        private IntPtr _hwnd;

        #endregion

        #region Methods
        /// <summary>
        /// Copies the address, user name and port from an existing client. Init comes last in both
        /// constructors, so each instance is bound to one window exactly once.
        /// </summary>
        public HostVM(RemoteConnectWindow window, NLClient client)
        {
            if (client == null)
                throw new ArgumentNullException("service");

            Client = client;
            HostName = _client.Address;
            UserName = _client.UserName;
            Port = _client.Port;

            Init(window);
        }

        public HostVM(RemoteConnectWindow window, string hostName = null,
            ushort port = 0, string userName = null)
        {
            HostName = hostName;
            Port = port;
            UserName = userName;

            Init(window);
        }

        /// <summary>
        /// Only a host in the Created state, meaning it has no client, may connect.
        /// </summary>
        public void Connect()
        {
            if (State != NLServiceState.Created)
                throw new NLException("The host must be in disconnected state");

            if (HostName != null)
            {
                // Splits a trailing ":port" off the name. For example, "server:8080" has its last
                // colon at index 6, so Port becomes 8080 and HostName becomes "server". For "::1"
                // the character before the last colon is ':', so nothing is split, and a leading
                // colon (index 0) is never split either.
                var portIdx = HostName.LastIndexOf(':');
                ushort port;
                if (portIdx > 0 && HostName[portIdx - 1] != ':' && ushort.TryParse(HostName.Substring(portIdx + 1), out port))
                {
                    Port = port;
                    HostName = HostName.Substring(0, portIdx);
                }
            }

            // The connection runs off the calling thread; its outcome shows up through
            // Model_StateChanged or the error handlers.
            ThreadPool.QueueUserWorkItem(ConnectWorkItem);
        }

        /// <summary>
        /// With a user name, stored Windows credentials are tried first. If they fail security
        /// negotiation, the user is prompted on the captured context with this window's handle as
        /// owner. If the prompt is cancelled, the client is set to null. If it is accepted, a fresh
        /// client connects, and the credentials are saved when the user asked for that. Without a
        /// user name, the client connects with null credentials.
        /// </summary>
        private void ConnectWorkItem(object state)
        {
            try
            {
                if (!string.IsNullOrEmpty(UserName))
                {
                    bool bret = false;

                    // try to read credentials from windows credentials for the host and user name
                    CredInfo credInfo = CredHelper.CredInfoRead(HostName, UserName);
                    if (credInfo != null)
                    {
                        try
                        {
                            CreateService();
                            Client.Connect(HostName, Port, credInfo.UserName, credInfo.Password);
                        }
                        catch (SecurityNegotiationException)
                        {
                            // incorrect password, credentials are probably changed
                            credInfo = null;
                        }
                    }

                    if (credInfo == null)
                    {
                        // prompt for credentials
                        credInfo = new CredInfo();
                        credInfo.UserName = UserName;

                        _synCtx.Send(x =>
                        {
                            bret = CredHelper.PromptForCredentials(
                                _hwnd,     // interop owner window handle
                                "NetLimiter connecting to " + HostName,
                                "Enter your credentials",
                                credInfo);

                            if (!bret)
                                Client = null;
                        }, null);

                        if (bret)
                        {
                            // CreateService replaces any client left from the failed
                            // stored-credential attempt; the Client setter unhooks the old one.
                            CreateService();
                            Client.Connect(HostName, Port, credInfo.UserName, credInfo.Password);

                            if (credInfo.Save)
                            {
                                // save the credentials to windows credential store
                                CredHelper.CredInfoWrite(HostName, credInfo);
                            }
                        }
                    }
                }
                else
                {
                    CreateService();
                    Client.Connect(HostName, Port, null, null);
                }
            }
            catch (SecurityNegotiationException ex)
            {
                _synCtx.Send(x =>
                {
                    // The failed client is dropped, so the host can be connected again.
                    Client = null;
                    if (string.IsNullOrEmpty(UserName))
                    {
                        // Without a user name, the message reports the current Windows user name
                        // together with the host and port.
                        Core.UIHelper.ShowError(Window, string.Format("Failed to connect {0} to {1}:{2}", Environment.UserName, HostName, Port), ex);
                    }
                    else
                        Core.UIHelper.ShowError(Window, ex);
                }, null);
            }
            catch (Exception ex)
            {
                _synCtx.Send(x =>
                {
                    Client = null;
                    Core.UIHelper.ShowError(Window, ex);
                }, null);
            }
        }

        /// <summary>
        /// The client is created and assigned synchronously on the captured context, so the state
        /// update and its handler hookup run there, and Client is set before the next line uses it.
        /// </summary>
        private void CreateService()
        {
            _synCtx.Send(state =>
            {
                Client = new NLClient();
            },
            null);
        }

        /// <summary>
        /// Copies the connected client's address, user name and port back into this host, then adds
        /// a new client view model to the application-wide client list.
        /// </summary>
        private void OnConnected(NLClient model)
        {
            HostName = model.Address;
            UserName = model.UserName;
            Port = model.Port;

            var viewModel = new Core.ViewModels.NLClientVM(model);
            Core.ViewModels.MainVM.Current.Clients.Add(viewModel);
        }

        /// <summary>
        /// Only asks the client to close. Client is cleared later, when the Closed state arrives in
        /// Model_StateChanged.
        /// </summary>
        public void Disconnect()
        {
            if (Client != null)
                Client.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {            
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Must run on the thread whose SynchronizationContext every later Send targets. The window
        /// handle is read once here and then used as the owner of the credential prompt.
        /// </summary>
        private void Init(RemoteConnectWindow window)
        {
            if (Window != null)
                throw new NLException("The host view model is already initialized");

            if (window == null)
                throw new ArgumentNullException("window");

            _synCtx = SynchronizationContext.Current;
            Window = window;
            _hwnd = new WindowInteropHelper(Window).Handle;
        }

        /// <summary>
        /// Detaches from the client and resets the state to Created without closing the client.
        /// </summary>
        public void Deinit()
        {
            Client = null;

        }
        #endregion

        #region Events

        /// <summary>
        /// The event can come from any thread, so the work is sent to the captured context. Opened
        /// registers the client; Closed drops it, which also unhooks this handler. In every case
        /// the state is recomputed afterwards.
        /// </summary>
        private void Model_StateChanged(object sender, EventArgs e)
        {
            var client = (NLClient)sender;
            _synCtx.Send(x =>
            {
                switch (client.State)
                {
                    case NLServiceState.Opened:
                        OnConnected(client);
                        break;

                    case NLServiceState.Closed:
                        Client = null;
                        break;
                }

                UpdateState();
            }, null);
        }

        /// <summary>
        /// Change notifications are raised for State, CanConnect and CanDisconnect, and only when
        /// the computed state actually differs from the stored one.
        /// </summary>
        private void UpdateState()
        {
            var newState = Client == null ? NLServiceState.Created : Client.State; 

            if (_state != newState)
            {
                _state = newState;
                OnPropertyChanged("State");
                OnPropertyChanged("CanConnect");
                OnPropertyChanged("CanDisconnect");
            }
        }
        #endregion
    }
}
