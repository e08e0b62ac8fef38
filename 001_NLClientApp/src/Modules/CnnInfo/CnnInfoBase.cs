/*
 * Abstract base for connection-info panels whose data is loaded on demand. It tracks whether the
 * panel can load at all, is loading, has loaded or has failed, and raises change notifications for
 * each. Subclasses implement LoadAsync, take a fresh 120-second cancellation source from
 * CreateCancellationToken for each attempt, and set the state flags themselves. ReloadCommand runs
 * LoadAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Locktime.Wpf;
using NLClientApp.Core;

namespace NLClientApp.Modules.CnnInfo
{
    public abstract class CnnInfoBase : ViewModel
    {
        bool _isAvailable = false;
        bool _isLoading = false;
        bool _isLoaded = false;
        public string _error;

        public string InfoName { get; protected set; }
        public bool IsAvailable
        {
            get => _isAvailable;
            protected set
            {
                SetProperty(ref _isAvailable, value);
            }
        }
        public bool IsLoading
        {
            get => _isLoading;
            protected set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        public bool IsLoaded
        {
            get => _isLoaded;
            protected set
            {
                SetProperty(ref _isLoaded, value);
            }
        }

        /// <summary>
        /// Computed from the backing field, so it raises no notification of its own; the Error
        /// setter raises it instead.
        /// </summary>
        public bool HasError => _error != null;
        public string Error
        {
            get => _error;
            protected set
            {
                // HasError is announced only when the error text actually changed, so setting null
                // twice raises nothing.
                if (SetProperty(ref _error, value))
                {
                    OnPropertyChanged("HasError");
                }
            }
        }

        CancellationTokenSource _cancellationToken = new CancellationTokenSource();

        public CnnInfoBase()
        {
            CreateCancellationToken();
            // The task returned by LoadAsync is not awaited; subclasses report failures through
            // Error rather than by throwing.
            ReloadCommand = new RelayCommand((ctx) => LoadAsync());
        }

        /// <summary>
        /// Replaces the stored source each time, so Cancel only ever reaches the most recently
        /// created token; earlier tokens still expire after their own 120 seconds.
        /// </summary>
        protected virtual CancellationTokenSource CreateCancellationToken()
        {
            _cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120));
            return _cancellationToken;
        }

        public virtual void Cancel()
        {
            try
            {
                // Exceptions from cancelling are swallowed, for example ObjectDisposedException if
                // the source was already disposed.
                _cancellationToken.Cancel();
            }
            catch { }
        }

        public abstract Task LoadAsync();

        public RelayCommand ReloadCommand { get; }
    }
}
