using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// One application the service knows, wrapping its AppInfo. Instances are built through
    /// Create, which picks the service or store app subclass.
    /// </summary>
    public class AppVM : ViewModel, INodeWithFilter, INodeWithApp
    {
        // The path the service gives the node of forwarded traffic.
        const string ForwardAppPath = "netlimiter\\forward";

        AppInfo _model;
        object _icon;
        bool _iconRequested;
        bool _authCodeChecked;
        bool _isTrusted;
        string _authCodeIssuedTo;

        protected AppVM(NLClientVM client, AppInfo model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Client = client;
            _model = model;
        }

        /// <summary>
        /// SvcAppInfo gives a SvcAppVM and StoreAppInfo a StoreAppVM. A plain AppInfo whose AppId
        /// carries a service or an app container SID gets the matching subclass too, so IsService
        /// and IsStoreApp always tell the VM type.
        /// </summary>
        public static AppVM Create(NLClientVM client, AppInfo model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            var sid = model.AppId?.Sid;

            if (model is SvcAppInfo)
                return new SvcAppVM(client, model);
            if (model is StoreAppInfo)
                return new StoreAppVM(client, model);
            if (sid != null && sid.IsServiceSid)
                return new SvcAppVM(client, model);
            if (sid != null && sid.IsStoreAppSid)
                return new StoreAppVM(client, model);

            return new AppVM(client, model);
        }

        public NLClientVM Client { get; }

        public AppId AppId => _model.AppId;

        public Sid Sid => _model.AppId?.Sid;

        public string SidAsString => Sid?.ToString();

        /// <summary>
        /// Empty, never null, for an app known by its SID only.
        /// </summary>
        public string FilePath => _model.AppId?.Path ?? string.Empty;

        public string FileName => Path.GetFileName(FilePath);

        public string FileDescription => _model.FileDescription;

        public string CompanyName => _model.CompanyName;

        public string FileVersion => _model.FileVersion;

        public string ProductName => _model.ProductName;

        public string ProductVersion => _model.ProductVersion;

        /// <summary>
        /// The model's own list, so adding to it changes the AppInfo this VM holds. Setting
        /// replaces the model's list.
        /// </summary>
        public List<string> Tags
        {
            get
            {
                return _model.Tags;
            }
            set
            {
                if (_model.Tags != value)
                {
                    _model.Tags = value;
                    OnPropertyChanged(nameof(Tags));
                }
            }
        }

        public virtual bool IsService => false;

        public virtual bool IsStoreApp => false;

        public bool IsForward => string.Equals(FilePath, ForwardAppPath, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The file description, or the file name when the service has no description.
        /// </summary>
        public virtual string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(FileDescription))
                    return FileDescription;

                return FileName;
            }
        }

        public virtual string FileNameOrSvcName => FileName;

        public string GetAppName(AppNameType nameType)
        {
            switch (nameType)
            {
                case AppNameType.FilePath:
                    return FilePath;
                case AppNameType.FileDesc:
                    return Name;
                default:
                    return FileName;
            }
        }

        public string AppPath => FilePath;

        public string AppName => Name;

        /// <summary>
        /// Whether the file has a valid Authenticode signature on this machine. Checked once, on
        /// first read; a file that can't be checked counts as not trusted.
        /// </summary>
        public bool IsTrusted
        {
            get
            {
                InitAuthCodeInfo();
                return _isTrusted;
            }
        }

        /// <summary>
        /// The subject of the file's signing certificate, or null when the file is not signed.
        /// </summary>
        public string AuthCodeInfoIssuedToSubject
        {
            get
            {
                InitAuthCodeInfo();
                return _authCodeIssuedTo;
            }
        }

        void InitAuthCodeInfo()
        {
            if (_authCodeChecked)
                return;

            _authCodeChecked = true;

            if (string.IsNullOrEmpty(FilePath))
                return;

            try
            {
                var info = AuthenticodeTools.AuthenticodeTools.GetAuthenticodeInfo(FilePath);
                _isTrusted = info.IsTrusted;
                _authCodeIssuedTo = info.CertIssuedTo;
            }
            catch (Exception)
            {
                // An unsigned file throws after the trust check, so it is checked on its own.
                try
                {
                    _isTrusted = AuthenticodeTools.AuthenticodeTools.IsTrusted(FilePath);
                }
                catch (Exception)
                {
                    _isTrusted = false;
                }
            }
        }

        /// <summary>
        /// Null until the icon is loaded; the first read starts the load and a change is raised
        /// when it arrives.
        /// </summary>
        public object Icon
        {
            get
            {
                if (!_iconRequested)
                {
                    _iconRequested = true;
                    LoadIcon();
                }

                return _icon;
            }
            protected set
            {
                SetProperty(ref _icon, value);
            }
        }

        protected virtual void LoadIcon()
        {
            if (IsForward)
            {
                Icon = Icons.ForwardNodeIcon;
            }
            else if (string.Equals(FilePath, "system", StringComparison.OrdinalIgnoreCase))
            {
                Icon = Icons.AppNodeSystemIcon;
            }
            else if (!string.IsNullOrEmpty(FilePath))
            {
                IconLoader.IconLoader.Instance.LoadAppIcon(FilePath, x => Icon = x);
            }
        }

        public bool HasFilter(FilterVM flt)
        {
            return flt.IsAppFilter(AppId);
        }

        public IEnumerable<FilterVM> NodeFilters
        {
            get
            {
                if (Client == null)
                    return Enumerable.Empty<FilterVM>();

                return Client.Filters.Where(x => HasFilter(x));
            }
        }

        /// <summary>
        /// A new app filter, not yet added to the service; it is named after the app when the
        /// client gives it no name.
        /// </summary>
        public FilterVM CreateNodeFilter()
        {
            var result = Client.CreateAppFilter(AppId);

            if (string.IsNullOrEmpty(result.Name))
                result.Name = Name;

            return result;
        }
    }
}
