/*
 * Mirrors the active client's quota rules as QuotasItemVM rows and refreshes their live state on a
 * timer. Start fills Items from the active client's rules, subscribes to rule and selection
 * changes, and starts a timer whose first tick comes after 1 ms and later ticks every RefreshInt
 * ms. Each refresh loads quota states, adds rows for rules that have no row yet, and drops rows
 * that received no state. Selection is kept in step with MainVM.SelectedNode in both directions,
 * and rows are matched to rules by rule Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using NetLimiter.Service;

using NLClientApp.Core;
using NLClientApp.Core.QuotaLoader;
using NLClientApp.Core.ViewModels;


namespace NLClientApp.Modules.Quotas
{
    public class QuotasVM : ViewModel
    {
        DispatcherTimer _timer;
        /// <summary>
        /// The refresh period in milliseconds. It is also handed to QuotaLoader.LoadAsync on each
        /// refresh.
        /// </summary>
        const int RefreshInt = 1000;

        NLClientVM _client;
        public NLClientVM Client
        {
            get { return _client; }
            set { SetProperty(ref _client, value); }
        }

        QuotasItemVM _selectedItem;
        public QuotasItemVM SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Only a changed, non-null selection is pushed to MainVM. This stops the round
                // trip through OnSelectedNodeChanged, which selects the same item again, from
                // pushing it a second time.
                if (SetProperty(ref _selectedItem, value)
                   && value != null)
                    MainVM.Current.SelectedNode = SelectedItem.Rule;
            }
        }

        public ObservableCollection<QuotasItemVM> Items { get; } = new ObservableCollection<QuotasItemVM>();

        public QuotasVM() { }

        void SetClient()
        {
        }

        public void Start()
        {
            // Calling Start while the timer exists is a no-op, so the event handlers are never
            // subscribed twice.
            if (_timer != null) return;
            _timer = new DispatcherTimer();
            // The 1 ms first interval makes the first refresh run almost at once. OnTimer then
            // switches the interval to RefreshInt.
            _timer.Interval = TimeSpan.FromMilliseconds(1);
            _timer.Tick += OnTimer;
            _timer.Start();

            MainVM.Current.RuleUpdated += OnRuleUpdated;
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;

            var client = MainVM.Current.ActiveClient;
            if (client != null)
            {
                foreach (var quota in client.Rules.OfType<QuotaRuleVM>())
                {
                    AddItem(quota);
                }
            }
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            MainVM.Current.RuleUpdated -= OnRuleUpdated;
            MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;

            // Rows are dropped here. The next Start rebuilds them from the active client's rules.
            Items.Clear();
        }

        public void Pause()
        {
            // Pause and Resume keep the timer object and only toggle it. After Stop both do
            // nothing.
            if (_timer != null) _timer.IsEnabled = false;
        }

        public void Resume()
        {
            if (_timer != null) _timer.IsEnabled = true;
        }

        void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            var node = MainVM.Current.SelectedNode;

            if (node is QuotaRuleVM quota)
            {
                var item = Items.FirstOrDefault(x => x.RuleId == quota.Model.Id);
                // A quota selected elsewhere that has no row yet gets one, so it can be selected
                // in the list.
                if (item == null)
                    item = AddItem(quota);

                SelectedItem = item;
            }
            else
            {
                SelectedItem = null;
            }
        }

        void OnRuleUpdated(object sender, RuleArgs e)
        {
            // A null RuleNew marks a deleted rule. Rules that are not quota rules are ignored in
            // both branches.
            if (e.RuleNew != null)
            {
                if (e.RuleNew is QuotaRuleVM quota)
                {
                    var item = Items.FirstOrDefault(x => x.RuleId == quota.Model.Id);
                    if (item != null)
                        item.Update(quota);
                    else
                        AddItem(quota);
                }
            }
            else
            {
                if (e.RuleOld is QuotaRuleVM deletedQuota)
                {
                    var item = Items.FirstOrDefault(x => x.RuleId == deletedQuota.Model.Id);
                    if (item != null)
                        RemoveItem(item);
                }
            }
        }

        async void OnTimer(object sender, EventArgs e)
        {
            // While Client is null, each tick returns at once and the timer keeps its current
            // interval.
            if (_client == null)
                return;

            // The timer is disabled during the await so refreshes never overlap. Errors are
            // swallowed so one failed load does not stop later ticks.
            _timer.IsEnabled = false;

            try
            {
                await Refresh();
            }
            catch { }

            // Stop may have run during the await and set _timer to null. In that case the timer is
            // not re-enabled.
            if (_timer == null)
                return;

            _timer.Interval = TimeSpan.FromMilliseconds(RefreshInt);
            _timer.IsEnabled = true;
        }

        public async Task Refresh()
        {
            var states = await QuotaLoader.LoadAsync(_client, RefreshInt);
            // Mark and sweep: every row is marked, each returned state clears the mark on its row,
            // and rows still marked are removed. For example, with rows A, B and C and states for
            // A and C, B is removed.
            foreach (var item in Items) item.ToBeRemoved = true;

            QuotasItemVM item1 = null;

            foreach (var state in states)
            {
                item1 = Items.FirstOrDefault(x => x.RuleId == state.QuotaRuleId);
                if (item1 == null)
                {
                    // A state without a row gets one from the client's rule list. If no matching
                    // QuotaRuleVM exists, that state is skipped.
                    var rule = Client.Rules.FirstOrDefault(x => x.Model.Id == state.QuotaRuleId) as QuotaRuleVM;
                    if (rule != null)
                        item1 = AddItem(rule);
                    else continue;
                }

                item1.ToBeRemoved = false;
                item1.Update(state);
            }

            // Rows are removed one at a time with a fresh search, rather than while enumerating
            // Items, which would throw on modification.
            for (; ; )
            {
                var item = Items.FirstOrDefault(x => x.ToBeRemoved);
                if (item == null) break;
                Items.Remove(item);
            }
        }

        void RemoveItem(QuotasItemVM item)
        {
            Items.Remove(item);
        }

        QuotasItemVM AddItem(QuotaRuleVM quota)
        {
            var item = new QuotasItemVM(quota);
            Items.Add(item);
            return item;
        }
    }
}
