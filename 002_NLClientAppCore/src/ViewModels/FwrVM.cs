/*
 * Wraps one firewall request from the service in a bindable view model that exposes its connection
 * fields, builds label and title text, and holds the user's choices for creating a rule. The
 * constructor looks up the matching application in the service's app list. The remote host name is
 * resolved by a reverse DNS lookup the first time it is read, and a change event is raised when
 * the answer arrives. Setting the application and process scope flags keeps them opposite to each
 * other.
 */
using NetLimiter.Service;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using NLServiceVM = NLClientApp.Core.ViewModels.NLClientVM;

namespace NLClientApp.Core.ViewModels
{
    public class FwrVM : INotifyPropertyChanged
    {
        NLServiceVM _svc;
        FirewallRequest _model;

        AppVM _app;
        string _remoteHostName;

        public FwrVM(NLServiceVM svc, FirewallRequest fwr)
        {
            _svc = svc;
            _model = fwr;

            // Paths are compared case-insensitively, and the first match wins. If nothing matches,
            // _app stays null and AppDesc falls back to the bare file name.
            _app = Service.Apps.FirstOrDefault(x => string.Compare(x.FilePath, _model.ApplicationPath, true) == 0);

        }

        public NLServiceVM Service
        {
            get { return _svc; }
        }

        public FirewallRequest Model
        {
            get { return _model; }
        }


        public CoreLib.Net.IPAddress LocalAddress => _model.LocalAddress;
        public CoreLib.Net.IPAddress RemoteAddress => _model.RemoteAddress;

        public ushort LocalPort => _model.LocalPort;
        public ushort RemotePort => _model.RemotePort;

        public ConnectionType ConnectionType => _model.ConnectionType;

        public string AppPath => _model.ApplicationPath;

        public string FileName => System.IO.Path.GetFileName(_model.ApplicationPath);

        public AppVM App  => _app;

        public long ProcessId => _model.ProcessId;

        public string AppDesc
        {
            get
            {
                if (_app == null)
                    return FileName;
                else
                    return _app.FileDescription;
            }
        }

        /// <summary>
        /// Setting "" before starting makes later reads return "" instead of starting another
        /// lookup, whether this one is running or has failed. The continuation runs on the context
        /// current here, so the name and its change event arrive on that thread. If there is no
        /// current context, FromCurrentSynchronizationContext throws, the empty catch swallows it,
        /// and the name stays "".
        /// </summary>
        void InitRemoteHostName()
        {
            try
            {
                _remoteHostName = "";

                Dns.GetHostEntryAsync(RemoteAddress.ToSystemNetAddress()).ContinueWith(t =>
                {
                    _remoteHostName = t.Result.HostName;
                    OnPropertyChanged("RemoteHostName");

                }, TaskScheduler.FromCurrentSynchronizationContext());

            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Null means no lookup has been started yet. The first read returns "", and bindings pick
        /// up the name when RemoteHostName is raised.
        /// </summary>
        public string RemoteHostName
        {
            get
            {
                if (_remoteHostName == null)
                    InitRemoteHostName();

                return _remoteHostName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }




        public string LabelForApp
        {
            get
            {
                return "Application " + AppDesc;
            }
        }

        public string LabelForPid
        {
            get
            {
                return "Process " + ProcessId;
            }
        }

        /// <summary>
        /// Outgoing requests show the remote side; incoming, listening and unknown types show the
        /// local side, as in "Local address …" or "Local port 80".
        /// </summary>
        public string LabelForAddr
        {
            get
            {
                if (!IsOutgoing)
                    return "Local address " + LocalAddress;
                else
                    return "Remote address " + RemoteAddress;
            }
        }

        public string LabelForPort
        {
            get
            {
                if (!IsOutgoing)
                    return "Local port " + LocalPort;
                else
                    return "Remote port " + RemotePort;
            }
        }

        public string Title
        {
            get
            {
                switch (ConnectionType)
                {
                    case ConnectionType.Incoming:
                        return "Incoming connection";
                    // The Outcoming member is shown as "Outgoing connection", the same case
                    // IsOutgoing tests for.
                    case ConnectionType.Outcoming:
                        return "Outgoing connection";
                    case ConnectionType.Listening:
                        return "Listening connection";
                    default:
                        return "Unknown connection";
                }
            }
        }

        public bool IsOutgoing => ConnectionType == ConnectionType.Outcoming;

        bool _createRule;
        bool _createForApp;
        bool _createForPid;

        /// <summary>
        /// Turning this on while neither scope is chosen selects application scope, and that
        /// change's event fires before CreateRule's. Turning it off leaves both scope flags as they
        /// are.
        /// </summary>
        public bool CreateRule
        {
            get { return _createRule; }
            set
            {
                if (_createRule != value)
                {
                    _createRule = value;

                    if (value && !_createForApp && !_createForPid)
                        CreateForApp = true;

                    OnPropertyChanged("CreateRule");
                }
            }
        }

        /// <summary>
        /// CreateForApp and CreateForPid each set the other to the opposite value, and the equality
        /// guard stops the recursion. For example, with app scope on, setting CreateForPid to true
        /// stores it, then sets CreateForApp to false, whose setter sets CreateForPid to true
        /// again. That value is unchanged, so it returns, and events fire for CreateForApp, then
        /// CreateForPid. Both flags are false until one is set.
        /// </summary>
        public bool CreateForApp
        {
            get { return _createForApp; }
            set
            {
                if (_createForApp != value)
                {
                    _createForApp = value;
                    CreateForPid = !value;
                    OnPropertyChanged("CreateForApp");
                }
            }
        }

        public bool CreateForPid
        {
            get { return _createForPid; }
            set
            {
                if (_createForPid != value)
                {
                    _createForPid = value;
                    CreateForApp = !value;
                    OnPropertyChanged("CreateForPid");
                }
            }
        }


        bool _createForAddr;
        bool _createForPort;

        /// <summary>
        /// The address and port flags are independent of each other and of the scope flags.
        /// </summary>
        public bool CreateForAddr
        {
            get { return _createForAddr; }
            set
            {
                if (_createForAddr != value)
                {
                    _createForAddr = value;
                    OnPropertyChanged("CreateForAddr");
                }
            }
        }

        public bool CreateForPort
        {
            get { return _createForPort; }
            set
            {
                if (_createForPort != value)
                {
                    _createForPort = value;
                    OnPropertyChanged("CreateForPort");
                }
            }
        }
    }
}
