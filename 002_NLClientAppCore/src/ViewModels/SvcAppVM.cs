using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// A Windows service. Its name is the service name the service's machine gives its SID
    /// ("NT SERVICE\wuauserv" gives "wuauserv").
    /// </summary>
    public class SvcAppVM : AppVM
    {
        bool _svcNameResolved;
        string _svcName;

        internal SvcAppVM(NLClientVM client, AppInfo model)
            : base(client, model)
        {
        }

        public override bool IsService => true;

        /// <summary>
        /// The service name; an app whose SID can't be named (or that has none) falls back to its
        /// file description or file name.
        /// </summary>
        public override string Name => SvcName ?? base.Name;

        public override string FileNameOrSvcName => SvcName ?? FileName;

        /// <summary>
        /// Looked up once through the client; null without a client or SID, or when the lookup
        /// fails.
        /// </summary>
        string SvcName
        {
            get
            {
                if (!_svcNameResolved)
                {
                    _svcNameResolved = true;

                    if (Sid != null && Client != null)
                    {
                        try
                        {
                            var sidName = Client.Model.GetSidName(Sid);
                            if (sidName != null && !string.IsNullOrEmpty(sidName.Name))
                                _svcName = sidName.Name.Substring(sidName.Name.LastIndexOf('\\') + 1);
                        }
                        catch (NLException)
                        {
                        }
                    }
                }

                return _svcName;
            }
        }

        protected override void LoadIcon()
        {
            Icon = Icons.AppNodeSvcIcon;
        }
    }
}
