using NetLimiter.Service.Security;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace NLClientApp.Users
{
    /// <summary>
    /// The service's access table: the users and groups, and for the chosen one a check box per
    /// right. Rows are added (by name) and removed here; Save sends the whole table to the service.
    /// </summary>
    public partial class PermissionsWindow : Window
    {
        readonly NLClientVM _client;
        readonly ObservableCollection<AccessTableRowVM> _rows;

        public PermissionsWindow(NLClientVM client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            InitializeComponent();

            TxtHost.Text = LangExtension.GetString("PermissionsHostname") + ": " + client.HostName;
            _rows = new ObservableCollection<AccessTableRowVM>(client.Model.GetAccessTable().Select(x => new AccessTableRowVM(x)));
            LstUsers.ItemsSource = _rows;
            LstUsers.SelectedIndex = _rows.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Names already in the table are not added twice; the last name added is selected.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AddUserWindow { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            foreach (var name in dlg.Names)
            {
                var row = _rows.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (row == null)
                {
                    row = new AccessTableRowVM(new AccessTableRow { Name = name });
                    _rows.Add(row);
                }
                LstUsers.SelectedItem = row;
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            var row = LstUsers.SelectedItem as AccessTableRowVM;
            if (row != null)
                _rows.Remove(row);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _client.Model.SetAccessTable(_rows.Select(x => x.Model));
                DialogResult = true;
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }
}
