// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A panel hosted by the layout; the host tells it when it starts, stops and is shown.
namespace Locktime.Wpf.Controls
{
    public interface IModule
    {
        /// <summary>
        /// Called once, when the panel is first loaded in its window.
        /// </summary>
        void OnStarted();

        /// <summary>
        /// Called once, when the window holding the panel has closed.
        /// </summary>
        void OnStopped();

        /// <summary>
        /// Called while started, whenever the panel becomes visible or hidden (e.g. its tab is
        /// selected or left).
        /// </summary>
        void OnIsShownChanged(bool isShown);
    }
}
