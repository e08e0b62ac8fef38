using System.Windows.Controls;
using System.Windows.Data;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Core.UIControls
{
    /// <summary>
    /// Lists connections, one row each: file name, process id, local and remote address. The
    /// items are read by property name (AppName, ProcessId, LocalAddrStr, RemoteAddrStr), so any
    /// item that has them can be shown.
    /// </summary>
    public class AppConnectionsControl : ListView
    {
        public AppConnectionsControl()
        {
            var view = new GridView();
            view.Columns.Add(CreateColumn("QuotaWndFileName", "AppName", 200));
            view.Columns.Add(CreateColumn("QuotaWndProcessIdColon", "ProcessId", 70));
            view.Columns.Add(CreateColumn("QuotaWndLocalAddressColon", "LocalAddrStr", 160));
            view.Columns.Add(CreateColumn("QuotaWndRemoteAddressColon", "RemoteAddrStr", 160));
            View = view;
        }

        private static GridViewColumn CreateColumn(string headerKey, string path, double width)
        {
            return new GridViewColumn
            {
                Header = LangExtension.GetString(headerKey),
                DisplayMemberBinding = new Binding(path),
                Width = width,
            };
        }
    }
}
