using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The filter the service keeps for a store app package; it gets the package icon.
    /// </summary>
    public class StorePackageFilterVM : FilterVM
    {
        internal StorePackageFilterVM(NLClientVM client, StorePackageFilter model)
            : base(client, model)
        {
        }

        public override object Icon => Icons.StorePkgIcon;
    }
}
