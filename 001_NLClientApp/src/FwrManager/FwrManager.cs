using System.Collections.ObjectModel;
using System.Linq;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.FwrManager
{
    /// <summary>
    /// Keeps the firewall requests the service has sent and the one window that lists them (the
    /// main window holds the manager; Blocker and the tray menu open the window). The service
    /// stand-in sends no requests, so the list stays empty here.
    /// </summary>
    public class FwrManager
    {
        FwrWindow _window;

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
    }
}
