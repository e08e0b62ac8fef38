using CoreLib.Process;
using Locktime.Wpf.Controls;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.CnnInfo;
using NLClientApp.Modules.QuotaAlert;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace NLClientApp.Modules
{
    /// <summary>
    /// The actions behind the context commands and the buttons of the lists: each works on the
    /// service of the items' client, asks before it deletes, and shows its errors to the user.
    /// The sender is the element the command came from; dialogs are owned by its window.
    /// </summary>
    public static class DefaultCommands
    {
        #region Panels and windows

        /// <summary>
        /// Makes the object the selected node, which the Info panel shows; a window with the panel
        /// opens when the main layout holds none.
        /// </summary>
        public static void ShowInfoView(object obj)
        {
            if (obj == null)
                return;

            MainVM.Current.SelectedNode = obj;
            if (!MainWindow.MainWindow.Current.IsDocked("Info"))
                ShowPanel("Info");
        }

        /// <summary>
        /// The statistics and connection-history panels follow the selected node, so the node is
        /// selected and the panel's window opened.
        /// </summary>
        public static void ShowStats(INodeWithFilter node)
        {
            MainVM.Current.SelectedNode = node;
            ShowPanel("Stats2");
        }

        public static void ShowCnnHist(INodeWithFilter node)
        {
            MainVM.Current.SelectedNode = node;
            ShowPanel("CnnHist");
        }

        /// <summary>
        /// Adds the connection's address to the connection info (WHOIS) panel.
        /// </summary>
        public static void ShowCnnInfo(NLCnnNodeVM cnn)
        {
            try
            {
                var win = GetPanelWindow("CnnInfo");
                (win.Module.Instance as CnnInfoControl)?.ViewModel.Add(cnn);
                ShowWindow(win);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(MainWindow.MainWindow.Current, ex);
            }
        }

        public static void ShowQuotaStatus(QuotaRuleVM quotaRule)
        {
            QuotaAlertManager.Start(MainWindow.MainWindow.Current);
            QuotaAlertManager.Current.ShowQuotaStatus(quotaRule);
        }

        /// <summary>
        /// A notification's action: OpenStatsManager opens the statistics manager (when the menu
        /// offers it), the id of a panel opens that panel; anything else is a link.
        /// </summary>
        public static void RunAction(string action)
        {
            if (string.IsNullOrWhiteSpace(action))
                return;

            if (action == "OpenStatsManager")
            {
                var main = MainWindow.MainWindow.Current;
                if (main.MenuStatsManager.IsEnabled)
                    new StatsManager.StatsMngWindow { Owner = main }.ShowDialog();
                else
                    UIHelper.ShowWarning(main, MainVM.Current.ActiveClient?.License.ExpirationStatus ?? LangExtension.GetString("AboutBoxFailedToConnectMessage"));
            }
            else if (MainVM.Current.PluginRegistrations.Any(x => x.Id == action))
                ShowPanel(action);
            else
                ProcessHelper.RunLink(action);
        }

        static void ShowPanel(string id)
        {
            try
            {
                ShowWindow(GetPanelWindow(id));
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(MainWindow.MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// The open window of the panel, or a new one.
        /// </summary>
        static LayoutWindow GetPanelWindow(string id)
        {
            return LayoutWindow.All.FirstOrDefault(x => x.Module?.ContentObject.Id == id) ?? MainWindow.MainWindow.Current.CreateWindow(id);
        }

        internal static void ShowWindow(Window win)
        {
            win.Show();
            if (win.WindowState == WindowState.Minimized)
                win.WindowState = WindowState.Normal;
            win.Activate();
        }

        #endregion

        #region Rules

        /// <summary>
        /// Opens the rule editor for a new rule of the node: the given rule (e.g. from the inline
        /// editor), or a choice of types; with a parent quota it becomes one of its overflow rules.
        /// </summary>
        public static void AddRule(UIElement sender, INodeWithFilter node, RuleVM rule = null, QuotaRuleVM parentQuota = null)
        {
            try
            {
                new NLClientApp.RuleEditor.RuleEditor(node, rule, parentQuota) { Owner = UIHelper.GetMsgBoxOwner(sender) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        public static void Edit(UIElement sender, RuleVM rule)
        {
            try
            {
                new NLClientApp.RuleEditor.RuleEditor(rule) { Owner = UIHelper.GetMsgBoxOwner(sender) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        /// <summary>
        /// Switches the rules on or off in their services; rules already so are left alone.
        /// </summary>
        public static void EnableRules(UIElement sender, IEnumerable<RuleVM> rules, bool enable)
        {
            foreach (var rule in rules.Where(x => x.IsEnabled != enable).ToList())
            {
                try
                {
                    rule.IsEnabled = enable;
                    rule.Filter.Client.Model.UpdateRule(rule.Model);
                }
                catch (Exception ex)
                {
                    rule.IsEnabled = !enable;
                    UIHelper.ShowError(sender, ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Every rule of the node's filters, after a confirmation.
        /// </summary>
        public static void DeleteAllRules(UIElement sender, INodeWithFilter node)
        {
            var rules = node.NodeFilters.SelectMany(x => x.Rules).Distinct().ToList();
            if (rules.Any() && UIHelper.ShowConfirmation(sender, LangExtension.GetString("CmdRulesWillBeDeletedMsg")))
                RemoveRules(sender, rules);
        }

        public static void Delete(UIElement sender, IEnumerable<RuleVM> rules)
        {
            var list = rules.ToList();
            if (list.Any() && UIHelper.ShowConfirmation(sender, LangExtension.GetString("CmdDeleteSelectedRuleMsg")))
                RemoveRules(sender, list);
        }

        static void RemoveRules(UIElement sender, IEnumerable<RuleVM> rules)
        {
            try
            {
                foreach (var rule in rules)
                    rule.Filter.Client.Model.RemoveRule(rule.Model);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        /// <summary>
        /// Lets the user set or delete the rule's global hot key; the hot keys are registered
        /// again when the selector closes.
        /// </summary>
        public static void EditHotKey(UIElement sender, RuleVM rule)
        {
            new HotKeySelector.HotKeySelector(rule) { Owner = UIHelper.GetMsgBoxOwner(sender) }.ShowDialog();
        }

        #endregion

        #region Quotas

        /// <summary>
        /// Clears the overflow of every counter of the enabled quotas; ignore keeps the counted
        /// bytes, a reset starts them from zero.
        /// </summary>
        public static void ResetQuotas(UIElement sender, IEnumerable<QuotaRuleVM> quotas, bool ignore)
        {
            RunOnEnabledQuotas(sender, quotas, "CmdResetQuotaMsg", x => x.Filter.Client.Model.ResetQuota((QuotaRule)x.Model, 0, ignore));
        }

        /// <summary>
        /// Sets the counted bytes of the enabled quotas to what the statistics recorded for their
        /// filters since their period began; ignore leaves them not overflowed.
        /// </summary>
        public static void InitQuotas(UIElement sender, IEnumerable<QuotaRuleVM> quotas, bool ignore)
        {
            RunOnEnabledQuotas(sender, quotas, "CmdInitQuotaFromStatsMsg", x => x.Filter.Client.Model.InitQuota((QuotaRule)x.Model, 0, ignore));
        }

        /// <summary>
        /// Runs the action on each enabled quota once the user confirms the message.
        /// </summary>
        static void RunOnEnabledQuotas(UIElement sender, IEnumerable<QuotaRuleVM> quotas, string confirmKey, Action<QuotaRuleVM> action)
        {
            var list = quotas.Where(x => x.IsEnabled).ToList();
            if (!list.Any() || !UIHelper.ShowConfirmation(sender, LangExtension.GetString(confirmKey)))
                return;

            try
            {
                foreach (var quota in list)
                    action(quota);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        #endregion

        #region Connections

        /// <summary>
        /// Closes the connections of the nodes (a connection, or all under an application,
        /// process or the top node) after a confirmation.
        /// </summary>
        public static void KillCnns(UIElement sender, IEnumerable<NLNodeVM> nodes)
        {
            var list = nodes.ToList();
            if (!list.Any())
                return;

            var msg = list.Count == 1 && list[0] is NLCnnNodeVM ? "CmdCnnWillBeKilledMsg" : "CmdCnnsWillBeKilledMsg";
            if (!UIHelper.ShowConfirmation(sender, LangExtension.GetString(msg)))
                return;

            try
            {
                foreach (var group in list.GroupBy(x => x.Client))
                    group.Key.Model.KillCnns(group.Select(x => x.Id).ToList());
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        #endregion

        #region Filters

        public static void Edit(UIElement sender, FilterVM filter)
        {
            try
            {
                new NLClientApp.FilterEditor.FilterEditor(filter.Client, filter) { Owner = UIHelper.GetMsgBoxOwner(sender) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        /// <summary>
        /// Opens the filter editor with a new filter matching the selected applications, by their
        /// ids or by their paths.
        /// </summary>
        public static void CreateAppFilter(UIElement sender, IList<INodeWithApp> apps, bool byPath)
        {
            var client = apps.FirstOrDefault()?.Client;
            if (client == null)
                return;

            var list = apps.Where(x => x.Client == client).ToList();
            var filter = new Filter(FilterType.Application, string.Join(", ", list.Select(x => x.AppName).Distinct()));
            filter.Functions.Add(CreateAppFunction(list.Select(x => x.AppId), list.Select(x => x.AppPath), byPath));

            OpenNewFilter(sender, client, filter);
        }

        /// <summary>
        /// Opens the filter editor with a new filter matching the connections' applications (by id
        /// or path) together with their remote addresses.
        /// </summary>
        public static void CreateAppAddressFilter(UIElement sender, IList<NLCnnNodeVM> cnns, bool byPath)
        {
            var client = cnns.FirstOrDefault()?.Client;
            if (client == null)
                return;

            var list = cnns.Where(x => x.Client == client && x.CnnType != ConnectionType.Packet && x.RemoteAddress != null).ToList();
            if (!list.Any())
                return;

            var appNodes = list.Select(x => x.Model.Parent?.Parent).Where(x => x != null).ToList();
            var filter = new Filter(string.Join(", ", list.Select(x => x.Name).Distinct()));
            filter.Functions.Add(CreateAppFunction(appNodes.Select(x => x.AppId), appNodes.Select(x => x.FilePath), byPath));

            var addresses = new FFRemoteAddressInRange();
            foreach (var address in list.Select(x => x.RemoteAddress).Distinct())
                addresses.Values.Add(new IPRangeFilterValue(address));
            filter.Functions.Add(addresses);

            OpenNewFilter(sender, client, filter);
        }

        static FilterFunction CreateAppFunction(IEnumerable<AppId> appIds, IEnumerable<string> paths, bool byPath)
        {
            if (byPath)
            {
                var ff = new FFPathEqual();
                foreach (var path in paths.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase))
                    ff.Values.Add(path);
                return ff;
            }
            else
            {
                var ff = new FFAppIdEqual();
                foreach (var appId in appIds.Where(x => x != null && !x.IsEmpty).Distinct())
                    ff.Values.Add(appId);
                return ff;
            }
        }

        static void OpenNewFilter(UIElement sender, NLClientVM client, Filter filter)
        {
            try
            {
                var vm = new FilterEditorVM(client, null, FilterVM.Create(client, filter));
                new NLClientApp.FilterEditor.FilterEditor(vm) { Owner = UIHelper.GetMsgBoxOwner(sender) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        /// <summary>
        /// Removes the filters (and with them their rules) after a confirmation; predefined
        /// filters stay.
        /// </summary>
        public static void Delete(UIElement sender, IEnumerable<FilterVM> filters)
        {
            var list = filters.Where(x => !x.IsPredefined).ToList();
            if (!list.Any() || !UIHelper.ShowConfirmation(sender, LangExtension.GetString("CmdDeleteSelectedFilterMsg")))
                return;

            try
            {
                foreach (var filter in list)
                    filter.Client.Model.RemoveFilter(filter.Model);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        #endregion

        #region Applications

        /// <summary>
        /// Makes the services forget the applications after a confirmation; those a live node
        /// uses stay, and the user is told so.
        /// </summary>
        public static void Delete(UIElement sender, IEnumerable<AppVM> apps)
        {
            var list = apps.Where(x => x.Client != null).ToList();
            if (!list.Any() || !UIHelper.ShowConfirmation(sender, string.Format(LangExtension.GetString("CmdAppsRemovedMsg"), list.Count)))
                return;

            try
            {
                int removed = 0;
                foreach (var group in list.GroupBy(x => x.Client))
                    removed += group.Key.RemoveApps(group).Count;

                if (removed < list.Count)
                {
                    var msg = LangExtension.GetString("CmdAppsInUseMsg");
                    if (removed == 0)
                        msg += "\n" + LangExtension.GetString("CmdNoAppRemovedMsg");
                    UIHelper.ShowWarning(sender, msg);
                }
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        public static void OpenFolder(UIElement sender, AppVM app)
        {
            OpenFolder(sender, app.FilePath);
        }

        /// <summary>
        /// The folder of the package's files, taken from the path or application id the filter
        /// matches.
        /// </summary>
        public static void OpenFolder(UIElement sender, StorePackageFilterVM pkg)
        {
            var path = pkg.Model.Functions.OfType<FFPathEqual>().SelectMany(x => x.Values).Select(x => x.ToString())
                .Concat(pkg.Model.Functions.OfType<FFAppIdEqual>().SelectMany(x => x.Values).Select(x => x?.Path))
                .FirstOrDefault(x => !string.IsNullOrEmpty(x));
            OpenFolder(sender, path);
        }

        static void OpenFolder(UIElement sender, string path)
        {
            var folder = string.IsNullOrEmpty(path) ? null : Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                UIHelper.ShowWarning(sender, path);
                return;
            }

            try
            {
                ProcessHelper.RunLink(folder);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(sender, ex);
            }
        }

        #endregion
    }
}
