using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.FwrManager
{
    /// <summary>
    /// Keeps the firewall requests of the active client's service and the one window that lists
    /// them (the main window holds the manager; Blocker and the tray menu open the window).
    /// Requests are listed on the thread the manager was made on; answering one applies the rule
    /// options of its FwrVM first.
    /// </summary>
    public class FwrManager
    {
        FwrWindow _window;
        NLClientVM _client;

        // The UI thread's context. Made off an STA thread, where no window can be shown, the
        // manager has none: requests are then listed on the thread they come on.
        readonly SynchronizationContext _uiContext;

        public FwrManager()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                _uiContext = SynchronizationContext.Current;

            MainVM.Current.ActiveClientChanged += MainVM_ActiveClientChanged;
            SetClient(MainVM.Current.ActiveClient);
        }

        public ObservableCollection<FwrVM> Requests { get; } = new ObservableCollection<FwrVM>();

        /// <summary>
        /// With show set, the window opens (or comes to the front) even when no request waits; it
        /// then says so. Without it, the window is shown while requests wait and closed when none
        /// is left.
        /// </summary>
        public void UpdateFwrWindow(bool show)
        {
            if (!show && !Requests.Any())
            {
                _window?.Close();
                return;
            }

            if (_window == null)
            {
                _window = new FwrWindow(this);
                _window.Closed += (s, e) => _window = null;
            }

            _window.Show();
            if (show)
                _window.Activate();
        }

        /// <summary>
        /// Makes the rule the request's options ask for, with the action: on the app's filter, on
        /// a new filter of the app narrowed to the address or port, or on a new filter of the
        /// process. Then the service gets the answer (Allow or Deny) and the request goes.
        /// </summary>
        public void Answer(FwrVM fwr, FwAction action)
        {
            if (fwr.CreateRule)
                CreateRule(fwr, action);

            fwr.Service.Model.AnswerFirewallRequest(fwr.Model, action);
            Requests.Remove(fwr);
        }

        static void CreateRule(FwrVM fwr, FwAction action)
        {
            var client = fwr.Service;
            var appId = fwr.App?.AppId ?? new AppId(fwr.AppPath);
            bool narrow = fwr.CreateForAddr || fwr.CreateForPort;

            // A narrowed rule gets a filter of its own, so the app's filter keeps matching all of
            // the app's traffic for its other rules.
            FilterVM flt;
            if (fwr.CreateForPid)
                flt = client.CreatePidFilter((ulong)fwr.ProcessId);
            else if (narrow)
                flt = client.CreateAppFilter(appId);
            else
                flt = client.GetOrCreateAppFilter(appId);

            var model = flt.Model;
            // A process filter comes named after its process ("Process {pid}"); the narrowing is added to that name.
            string name = fwr.CreateForPid ? model.Name : fwr.App != null ? fwr.App.Name : fwr.FileName;
            if (fwr.CreateForAddr)
            {
                var addr = fwr.IsOutgoing ? fwr.RemoteAddress : fwr.LocalAddress;
                if (fwr.IsOutgoing)
                    model.Functions.Add(new FFRemoteAddressInRange(new IPRangeFilterValue(addr)));
                else
                {
                    var ff = new FFLocalAddressInRange();
                    ff.Values.Add(new IPRangeFilterValue(addr));
                    model.Functions.Add(ff);
                }
                name += " " + addr;
            }
            if (fwr.CreateForPort)
            {
                var port = fwr.IsOutgoing ? fwr.RemotePort : fwr.LocalPort;
                if (fwr.IsOutgoing)
                    model.Functions.Add(new FFRemotePortInRange(new PortRangeFilterValue(port)));
                else
                {
                    var ff = new FFLocalPortInRange();
                    ff.Values.Add(new PortRangeFilterValue(port));
                    model.Functions.Add(ff);
                }
                name += " :" + port;
            }

            // A filter with InternalId 0 is not stored yet.
            if (model.InternalId == 0)
            {
                if (string.IsNullOrEmpty(model.Name) || fwr.CreateForPid)
                    model.Name = name;
                model = client.Model.AddFilter(model);
            }

            client.Model.AddRule(model.Id, new FwRule(fwr.IsOutgoing ? RuleDir.Out : RuleDir.In, action));
        }

        private void MainVM_ActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            OnUIThread(() => SetClient(e.NewClient));
        }

        /// <summary>
        /// The requests of the previous client go; those the new client's service holds are
        /// listed.
        /// </summary>
        void SetClient(NLClientVM client)
        {
            if (_client != null)
                _client.Model.FirewallRequestAdded -= Model_FirewallRequestAdded;

            _client = client;
            Requests.Clear();
            if (client != null && client.Model.State == NLServiceState.Opened)
            {
                client.Model.FirewallRequestAdded += Model_FirewallRequestAdded;
                foreach (var fwr in client.Model.FirewallRequests)
                    Requests.Add(new FwrVM(client, fwr));
            }

            if (_uiContext != null)
                UpdateFwrWindow(false);
        }

        private void Model_FirewallRequestAdded(object sender, FirewallRequestEventArgs e)
        {
            OnUIThread(() =>
            {
                // One posted before the active client changed belongs to the old client.
                if (_client == null || _client.Model != sender)
                    return;

                Requests.Add(new FwrVM(_client, e.Request));
                if (_uiContext != null)
                    UpdateFwrWindow(false);
            });
        }

        void OnUIThread(Action action)
        {
            if (_uiContext != null)
                _uiContext.Post(x => action(), null);
            else
                action();
        }
    }
}
