/*
 * Tracks the quota alert windows that are open and opens or closes them as the main view model
 * reports rule and service changes. Start creates the one shared instance, and its constructor
 * subscribes to MainVM's RuleUpdated and ClientStateChange events. Stop unsubscribes from both and
 * clears Current. Alerts are kept in a list, OnQuotaAlertClosed removes an alert from it, and bulk
 * closes loop over a ToList copy so removals during Close do not break the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using NetLimiter.Service;

using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.QuotaAlert
{
    public class QuotaAlertManager
    {
        /// <summary>
        /// Set only by Start. Stop resets it to null, so a later Start builds a fresh manager for a
        /// new window.
        /// </summary>
        public static QuotaAlertManager Current { get; protected set; } = null;

        public Window ParentWindow { get; protected set; }

        List<QuotaAlertVM> _alerts = new List<QuotaAlertVM>();

        public static void Start(Window window)
        {
            // While a manager exists, Start does nothing, so a second call with another window is
            // ignored.
            if (Current == null)
                Current = new QuotaAlertManager(window);
        }

        public void Stop()
        {
            MainVM.Current.RuleUpdated -= OnRuleUpdated;
            MainVM.Current.ClientStateChange -= OnServiceStateChange;
            Current = null;
        }

        private QuotaAlertManager(Window window)
        {
            ParentWindow = window;
            ParentWindow.Closed += ParentWindow_Closed;

            MainVM.Current.RuleUpdated += OnRuleUpdated;
            MainVM.Current.ClientStateChange += OnServiceStateChange;
        }

        private void OnServiceStateChange(object sender, ClientArgs e)
        {
            if (e.Client.Model.State == NLServiceState.ShuttingDown)
            {
                // Only alerts whose rule belongs to the client that is shutting down are closed.
                // Alerts of other clients stay open.
                var q = _alerts.Where(x => x.QuotaRule.Filter.Client == e.Client);
                foreach (var alert in q.ToList())
                    alert.Close();
            }
        }

        void OnRuleUpdated(object sender, RuleArgs e)
        {
            // A null RuleOld means the rule was just added. Otherwise an existing rule changed. A
            // deletion, where RuleNew is not a QuotaRuleVM, falls through with no action.
            if (e.RuleOld == null)
            {
                if (e.RuleNew is QuotaRuleVM quotaNew)
                    OnNewRule(quotaNew);
            }
            else
            {
                if (e.RuleOld is QuotaRuleVM quotaOld && e.RuleNew is QuotaRuleVM quotaNew)
                {
                    // Matches by reference to the old rule view model. If no alert is open for it,
                    // the change is treated like a new rule, so a rule that has just overflowed
                    // can open a window.
                    var alert = _alerts.FirstOrDefault(x => x.QuotaRule == quotaOld);
                    if (alert != null)
                        alert.OnRuleUpdated(quotaOld, quotaNew);
                    else
                        OnNewRule(quotaNew);
                }
            }
        }

        void OnNewRule(QuotaRuleVM quotaRule)
        {
            // All four must hold. Because BtnClose sets IsAnswered, an answered overflow does not
            // reopen its window on later updates.
            if (quotaRule.IsEnabled 
                && quotaRule.IsOverflow 
                && quotaRule.Model.ShowAlertWindow 
                && !quotaRule.Model.IsAnswered)
            {
                var alert = new QuotaAlertVM(this, quotaRule, true);
                _alerts.Add(alert);
                alert.ShowWindow();
            }
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            ParentWindow.Closed -= ParentWindow_Closed;

            foreach (var alert in _alerts.ToList())
                alert.Close();
        }

        public void ShowQuotaStatus(QuotaRuleVM quotaRule)
        {
            // Unlike OnRuleUpdated, this matches by rule Id, so an open alert for the same rule is
            // brought forward instead of a second one being opened.
            var alert = _alerts.FirstOrDefault(x => x.QuotaRule.Model.Id == quotaRule.Model.Id);
            if (alert != null)
            {
                alert.ActivateWindow();
            }
            else
            {
                alert = new QuotaAlertVM(this, quotaRule, false);
                _alerts.Add(alert);
                alert.ShowWindow();
            }
        }

        internal void OnQuotaAlertClosed(QuotaAlertVM alert)
        {
            _alerts.Remove(alert);
        }


    }
}
