/*
 * Builds the language options page. The view model lists the languages from LangList sorted by
 * sort key, with an extra default entry placed first, and stores that entry as a null LangId when
 * saved. OnPriorSaved records whether the page changed, and OnAfterSaved uses that flag to offer a
 * restart, so the two hooks must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using NLClientApp.Core.MarkupExtensions;
using CoreLib.Process;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Interaction logic for OptionsClientLangs.xaml
    /// </summary>
    public partial class OptionsClientLangs : UserControl
    {
        public OptionsClientLangs()
        {
            this.DataContext = new OptionsClientLangsVM();
            InitializeComponent();
        }

        private void BtnLangDbgMode_Click(object sender, RoutedEventArgs e)
        {
             // Restarts the application with the /langdbg switch on its command line.
             ProcessHelper.Restart(false, "/langdbg");
        }
    }

    public class OptionsClientLangsVM : NLClientApp.Core.Options.OptionsPageVM
    {
        OptionsLang _defLang;
        NLClientApp.Core.Options.OptionsValue<string> _langId;
        

        public IEnumerable<OptionsLang> Langs => _langs;
        List<OptionsLang> _langs;

        bool _askRestart;

        public OptionsClientLangsVM()
        {
            _langs = LangList.Load().Select(x => new OptionsLang(x)).ToList();
            _langs.Sort((x, y) => x.SortKey.CompareTo(y.SortKey));
            // The default entry is built with no properties set. It is inserted after sorting, so
            // it always stays at the top.
            _defLang = new OptionsLang() {  };
            _langs.Insert(0, _defLang);

            string lang = GeneralSettings.Default.LangId;
            // An empty or missing stored LangId selects the default entry.
            if(string.IsNullOrEmpty(lang))
            {
                lang = _defLang.Id;
            }

            _langId = this.RegisterValue(lang, x =>
            {
                // Choosing the default entry stores null instead of its Id, so the setting reads
                // as unset again.
                GeneralSettings.Default.LangId = x == _defLang.Id ? null : x;
            });
        }

        public override void OnPriorSaved()
        {
            // Captured before the save, so that OnAfterSaved knows whether this page changed.
            _askRestart = this.HasChange;
        }

        public override void OnAfterSaved()
        {
            if (_askRestart && UIHelper.ShowConfirmation(NLClientApp.Options.OptionsWindow.Current, "AppRestartRequiredConfirm".GetString()))
            {
                MainWindow.Current.Restart();
            }
        }

        public string LangId { get => _langId.Value; set { _langId.Value = value; } }
    }
}
