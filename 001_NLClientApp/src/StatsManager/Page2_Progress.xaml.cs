/*
 * Runs the statistics operation chosen in the values against the active client's service once the
 * window is loaded, and reports the outcome in the window. The work goes to the thread pool while
 * the UI thread awaits it. The _running flag is set for the span of the work, and OnClosing reads
 * it to refuse closing the window meanwhile. A GetDBInfo run that returns a summary closes the
 * window at once and leaves the summary in DBInfo for the caller. Any other outcome hides the
 * progress bar, shows a success or failure text and enables the Done button.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// Runs one statistics database operation (values.Type) on the active client when shown, and
    /// tells how it went. The database summary (GetDBInfo) ends up in DBInfo and the window closes
    /// by itself once it has it; operations the service does not offer end with a message.
    /// </summary>
    public partial class Page2_Progress : Window
    {
        private readonly StatsManagerValues _values;
        /// <summary>
        /// True from the start of OnLoaded's work until its finally block, and read by OnClosing to
        /// cancel closing during that time.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Set only by a GetDBInfo run. It stays null for other types or when that run fails.
        /// </summary>
        public Stats2DbInfo DBInfo { get; private set; }

        public Page2_Progress(StatsManagerValues values)
        {
            _values = values;
            InitializeComponent();
            TbMessage.Text = GetRunningMessage(values);
            Loaded += OnLoaded;
            Closing += OnClosing;
        }

        /// <summary>
        /// Every failure, including a missing client or an unsupported type, is caught below and
        /// turned into a message, so no exception escapes this async void handler.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            NLClient client = MainVM.Current.ActiveClient?.Model;
            string message;
            _running = true;
            try
            {
                if (client == null)
                    throw new InvalidOperationException("Client is not connected to a service.");

                switch (_values.Type)
                {
                    case SMType.GetDBInfo:
                        // Task.Run keeps the call off the UI thread. The await resumes on the UI
                        // thread, so the window's controls can be set afterwards.
                        DBInfo = await Task.Run(() => StatsManagerOperation.GetDbInfo(client));
                        break;
                    case SMType.ChangeLocation:
                        await Task.Run(() => StatsManagerOperation.ChangeLocation(client, _values));
                        break;
                    case SMType.Delete:
                        await Task.Run(() => StatsManagerOperation.Delete(client, _values));
                        break;
                    case SMType.Merge:
                        await Task.Run(() => StatsManagerOperation.Merge(client, _values));
                        break;
                    case SMType.DeleteDatabase:
                        await Task.Run(() => StatsManagerOperation.DeleteDatabase(client));
                        break;
                    case SMType.DeleteDataByTime:
                        await Task.Run(() => StatsManagerOperation.DeleteDataByTime(client, _values));
                        break;
                    case SMType.ImportNL4DB:
                        await Task.Run(() => StatsManagerOperation.ImportNL4Db(client, _values));
                        break;
                    default:
                        // Lands in the catch below like any other failure, so the user sees the
                        // failed text followed by this message.
                        throw new NotSupportedException(LangExtension.GetString("StatsMngMsgOpNotSupported"));
                }
                message = LangExtension.GetString("StatsMngMsgOpSuccess");
            }
            catch (Exception ex)
            {
                message = LangExtension.GetString("StatsMngMsgFailed") + ": " + ex.Message;
            }
            finally
            {
                _running = false;
            }

            // A GetDBInfo run that ended with a null DBInfo falls through and shows its message
            // like the other types.
            if (_values.Type == SMType.GetDBInfo && DBInfo != null)
            {
                Close();
                return;
            }
            TbMessage.Text = message;
            PbProgress.Visibility = Visibility.Collapsed;
            BtnDone.IsEnabled = true;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The operation can't be stopped half way.
            e.Cancel = _running;
        }

        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Types without a case here, such as ChangeLocation, show the window title text instead.
        /// For ImportNL4DB, the database location is formatted into the text.
        /// </summary>
        private static string GetRunningMessage(StatsManagerValues values)
        {
            switch (values.Type)
            {
                case SMType.GetDBInfo: return LangExtension.GetString("StatsMngMsgGetDBInfo");
                case SMType.Delete: return LangExtension.GetString("StatsMngMsgDeleting");
                case SMType.Merge: return LangExtension.GetString("StatsMngMsgMerging");
                case SMType.DeleteDatabase: return LangExtension.GetString("StatsMngMsgDeletingDB");
                case SMType.DeleteDataByTime: return LangExtension.GetString("StatsMngMsgDeleteByTime");
                case SMType.ImportNL4DB: return string.Format(LangExtension.GetString("StatsMngMsgImportNL4"), values.NL4DBLocation);
                default: return LangExtension.GetString("StatsMngProgressWndTitle");
            }
        }
    }
}
