using Locktime.Wpf;
using NetLimiter.Service;
using System.IO;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// A store (packaged) app, known by its app container SID and usually by the path of its
    /// executable inside the package folder.
    /// </summary>
    public class StoreAppVM : AppVM
    {
        internal StoreAppVM(NLClientVM client, AppInfo model)
            : base(client, model)
        {
        }

        public override bool IsStoreApp => true;

        /// <summary>
        /// The file description, else the package name taken from the package folder
        /// ("...\Microsoft.WindowsCalculator_11.2.0.0_x64__8wekyb3d8bbwe\calc.exe" gives
        /// "Microsoft.WindowsCalculator"), else the SID.
        /// </summary>
        public override string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(FileDescription))
                    return FileDescription;

                var folder = Path.GetFileName(Path.GetDirectoryName(FilePath));
                if (!string.IsNullOrEmpty(folder))
                {
                    var ix = folder.IndexOf('_');
                    return ix > 0 ? folder.Substring(0, ix) : folder;
                }

                return SidAsString;
            }
        }

        protected override void LoadIcon()
        {
            IconLoader.IconLoader.Instance.LoadUwpIcon(new UwpIcon(), x => Icon = x);
        }
    }
}
