using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NLClientApp.Users
{
    /// <summary>
    /// Asks for the names of the users or groups to add to the access table ("DOMAIN\name"; several
    /// separated by ';').
    /// </summary>
    public partial class AddUserWindow : Window
    {
        public AddUserWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The names entered, set when the window closes with OK.
        /// </summary>
        public List<string> Names { get; private set; }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            var names = TxtNames.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToList();

            if (!names.Any())
            {
                UIHelper.ShowWarning(this, LangExtension.GetString("PermissionsAddUserEmptyMsg"));
                return;
            }

            Names = names;
            DialogResult = true;
        }
    }
}
