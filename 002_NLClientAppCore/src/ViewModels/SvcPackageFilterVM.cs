using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The filter the service keeps for a service package (the services of one host process); it
    /// gets the service package icon.
    /// </summary>
    public class SvcPackageFilterVM : FilterVM
    {
        internal SvcPackageFilterVM(NLClientVM client, SvcPackageFilter model)
            : base(client, model)
        {
        }

        public override object Icon => Icons.AppNodeSvcPkgIcon;
    }
}
