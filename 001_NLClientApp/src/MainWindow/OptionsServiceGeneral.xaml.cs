/*
 * Backs the service's general options page: limiter, statistics and priority switches, TCP
 * listening and its port, and VirusTotal file checks with the API key. The view model reads each
 * value from the client model into an OptionsValue whose callback writes it back. It also records
 * whether the license supports statistics and remote administration. A change to TCP listening or
 * the port schedules one restart of the communication, after which the options window is closed.
 */
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Options page of the service's features, remote connection and VirusTotal checks.
    /// </summary>
    public partial class OptionsServiceGeneral : UserControl
    {
        public OptionsServiceGeneral(NLClientVM client)
        {
            DataContext = new OptionsServiceGeneralVM(client);
            InitializeComponent();
        }
    }

    class OptionsServiceGeneralVM : OptionsPageVM
    {
        OptionsValue<bool> _isLimiterEnabled;
        OptionsValue<bool> _isStatsEnabled;
        OptionsValue<bool> _prioritiesEnabled;
        OptionsValue<bool> _listenTcp;
        OptionsValue<ushort> _tcpPort;
        OptionsValue<bool> _useVTFileChecks;
        OptionsValue<string> _vTAPIKey;

        public NLClientVM Client { get; protected set; }

        /// <summary>
        /// Starts true and is cleared by the first OnListenConfirm, so at most one restart is
        /// scheduled per view model.
        /// </summary>
        bool _listenConfirm = true;

        public bool IsStatsSupported { get; set; }

        public bool IsRemoteAdminSupported { get; set; }

        public OptionsServiceGeneralVM(NLClientVM client)
        {
            Client = client;
            if (Client != null)
            {
                // Both flags come from the license's supported features and stay false when no
                // client is given.
                IsStatsSupported = client.License.Model.SupporetedFeatures.IsSupported(NetLimiter.Service.ProductFeatures.Statistics);

                IsRemoteAdminSupported = client.License.Model.SupporetedFeatures.IsSupported(NetLimiter.Service.ProductFeatures.RemoteAdmin);

                // Starts from the client view model's value but is written to its Model.
                _isLimiterEnabled = RegisterValue(Client.IsLimiterEnabled, (x) => Client.Model.IsLimiterEnabled = x);
                _isStatsEnabled = RegisterValue(Client.Model.IsStatsEnabled, (x) => Client.Model.IsStatsEnabled = x);
                _prioritiesEnabled = RegisterValue(Client.Model.IsPriorityEnabled, (x) => Client.Model.IsPriorityEnabled = x);

                _useVTFileChecks = RegisterValue(Client.Model.UseVTFileChecks, (x) => Client.Model.UseVTFileChecks = x);
                _vTAPIKey = RegisterValue(Client.Model.VTAPIKey, (x) => Client.Model.VTAPIKey = x);

                // Writing either TCP value calls OnListenConfirm. For example, if the port goes
                // from 4045 to 4046 and listening is turned on, two callbacks run but only one
                // restart is posted.
                _listenTcp = RegisterValue(Client.Model.UseTcpBinding, (x) =>
                    {
                        Client.Model.UseTcpBinding = x;
                        OnListenConfirm();
                    });

                _tcpPort = RegisterValue(Client.Model.TcpPort, (x) =>
                {
                    Client.Model.TcpPort = x;
                    OnListenConfirm();
                });
            }


        }

        private void OnListenConfirm()
        {
            if (_listenConfirm)
            {
                // Post queues the work on the current synchronization context instead of running
                // it at once. The rest of the current callbacks therefore finish before the
                // message, the restart and the window close happen. SynchronizationContext.Current
                // must be set, as it is on the UI thread.
                SynchronizationContext.Current.Post((object state) =>
                    {
                        UIHelper.ShowInfo(Options.OptionsWindow.Current, Core.MarkupExtensions.LangExtension.GetString("MsgCommRestart"));
                        Client.Model.RestartCommunication();
                        // By the time the queued work runs, no options window may be current,
                        // hence the null check.
                        if (Options.OptionsWindow.Current != null)
                        {
                            Options.OptionsWindow.Current.Close();
                        }
                    }, null);

                _listenConfirm = false;
            }
        }

        public bool IsLimiterEnabled
        {
            get { return _isLimiterEnabled.Value; }
            set { _isLimiterEnabled.Value = value; }
        }

        public bool IsStatsEnabled
        {
            get { return _isStatsEnabled.Value; }
            set { _isStatsEnabled.Value = value; }
        }

        public bool IsPriorityEnabled
        {
            get { return _prioritiesEnabled.Value; }
            set { _prioritiesEnabled.Value = value; }
        }

        public bool ListenTcp
        {
            get { return _listenTcp.Value; }
            set { _listenTcp.Value = value; }
        }

        public ushort TcpPort
        {
            get { return _tcpPort.Value; }
            set { _tcpPort.Value = value; }
        }

        public bool UseVTFileChecks
        {
            get { return _useVTFileChecks.Value; }
            set { _useVTFileChecks.Value = value; }
        }

        /// <summary>
        /// The key is passed on as typed, with no format check here.
        /// </summary>
        public string VTAPIKey
        {
            get { return _vTAPIKey.Value; }
            set { _vTAPIKey.Value = value; }
        }
    }
}
