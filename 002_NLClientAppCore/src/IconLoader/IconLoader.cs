/*
 * Loads small icons for file paths and prepares UWP icons on one background STA thread, then hands
 * each result to its callback through the SynchronizationContext that was current when Instance
 * was first read. LoadAppIcon and LoadUwpIcon queue a work item and signal the event. The thread
 * empties the queue, running each item's Load, and then waits for the next signal. Every Load
 * swallows failures, so a bad path still reaches its callback, with a null image. Callbacks run
 * through Send, so the loader thread blocks until each one returns, and none run if no context was
 * captured.
 */
using Locktime.Wpf;
using NLInterop;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace NLClientApp.Core.IconLoader
{
    abstract class IconItem
    {
        public abstract void Load(SynchronizationContext synCtx);
    }
    class AppIconItem : IconItem
    {
        public string Path { get; }
        public Action<BitmapSource> Action { get; }

        public AppIconItem(string path, Action<BitmapSource> action)
        {
            Path = path;
            Action = action;
        }

        public override void Load(SynchronizationContext synCtx)
        {
            BitmapSource icon = null;
            try
            {
                using (var fileIcon = new FileIcon(Path, FileIcon.SmallIconFlags))
                {                    
                    // A zero handle means no icon was found, so icon stays null and the callback
                    // still receives null.
                    if (fileIcon.Icon.ToInt64() != 0)
                    {
                        icon = Imaging.CreateBitmapSourceFromHIcon(
                            fileIcon.Icon,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                        // Freezing lets the bitmap made on the loader thread be used on the thread
                        // the callback runs on.
                        icon.Freeze();
                    }                   
                }
            }
            catch { }

            try
            {
                // Send blocks until the callback finishes, so items are delivered one at a time
                // and in queue order.
                if (synCtx != null)
                    synCtx.Send(new SendOrPostCallback(
                        (s) => Action?.Invoke(icon)), null);
            }
            catch { }
        }
    }

    class UwpIconItem : IconItem
    {
        public UwpIcon Icon { get; }
        public Action<UwpIcon> Action { get; }

        public UwpIconItem(UwpIcon icon, Action<UwpIcon> action)
        {
            Icon = icon;
            Action = action;
        }

        public override void Load(SynchronizationContext synCtx)
        {
            try
            {
                // Failures here are ignored, and the callback still receives the same UwpIcon
                // object.
                Icon.FindBestIcon44();
            }
            catch { }

            try
            {
                if (synCtx != null)
                    synCtx.Send(new SendOrPostCallback(
                        (s) => Action?.Invoke(Icon)), null);
            }
            catch { }
        }
    }

    public class IconLoader
    {
        private static IconLoader _instance;
        /// <summary>
        /// The first access creates the loader and starts its thread, and captures the caller's
        /// SynchronizationContext as the target for all callbacks.
        /// </summary>
        public static IconLoader Instance => _instance ?? (_instance = new IconLoader());

        Thread _thr;
        AutoResetEvent _evt;
        SynchronizationContext _synCtx;
        ConcurrentQueue<IconItem> Items { get; } = new ConcurrentQueue<IconItem>();

        private IconLoader()
        {
            _synCtx = SynchronizationContext.Current;
            _thr = new Thread(this.ThreadProc);
            _thr.SetApartmentState(ApartmentState.STA);
            _thr.IsBackground = true;
            _evt = new AutoResetEvent(false);
            _thr.Start();
        }

        [STAThread]
        private void ThreadProc()
        {
            while (true)
            {
                // The queue is emptied fully before waiting, and the event auto-resets, so several
                // Set calls made during one pass cause only one extra wake-up.
                while (Items.TryDequeue(out IconItem item))
                {
                    item.Load(_synCtx);
                }

                if (!_evt.WaitOne())
                    return;
            }
        }

        public void LoadAppIcon(string path, Action<BitmapSource> action)
        {
            var item = new AppIconItem(path, action);
            // The item is queued before Set, so a thread woken by the signal finds it.
            Items.Enqueue(item);
            _evt.Set();
        }

        public void LoadUwpIcon(UwpIcon icon, Action<UwpIcon> action)
        {
            var item = new UwpIconItem(icon, action);
            Items.Enqueue(item);
            _evt.Set();
        }
    }
}
