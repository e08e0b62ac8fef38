/*
 * Loads a fixed set of tree-node icons once from the running WPF application's resources into
 * static read-only fields, and converts System.Drawing icons into WPF image sources. The static
 * constructor runs the first time any member is used, so Application.Current must already exist
 * and hold every listed key by then. FindResource throws when a key is missing, which makes the
 * whole type unusable. IconToImageSource does not depend on those fields and can be used on its
 * own.
 */
using System.Windows.Media.Imaging;

namespace NLClientApp.Core
{
    public class Icons
    {
        /// <summary>
        /// Typed as object because each value is whatever resource the application defines under
        /// the same key.
        /// </summary>
        public readonly static object TopNodeIcon;
        public readonly static object InstNodeIcon;
        public readonly static object FltNodeIcon;
        public readonly static object TagsIcon;
        public readonly static object TagIcon;
        public readonly static object CnnNodeInIcon;
        public readonly static object CnnNodeOutIcon;
        public readonly static object CnnNodeListenIcon;
        public readonly static object AppNodeSvcIcon;
        public readonly static object AppNodeSvcPkgIcon;
        public readonly static object AppNodeSystemIcon;
        public readonly static object AppNodeDefIcon;
        public readonly static object StorePkgIcon;
        public readonly static object ForwardNodeIcon;


        static Icons()
        {
            TopNodeIcon = System.Windows.Application.Current.FindResource("TopNodeIcon");
            FltNodeIcon = System.Windows.Application.Current.FindResource("FltNodeIcon");
            TagsIcon = System.Windows.Application.Current.FindResource("TagsIcon");
            TagIcon = System.Windows.Application.Current.FindResource("TagIcon");
            InstNodeIcon = System.Windows.Application.Current.FindResource("InstNodeIcon");
            CnnNodeInIcon = System.Windows.Application.Current.FindResource("CnnNodeInIcon");
            CnnNodeOutIcon = System.Windows.Application.Current.FindResource("CnnNodeOutIcon");
            CnnNodeListenIcon = System.Windows.Application.Current.FindResource("CnnNodeListenIcon");
            AppNodeSvcIcon = System.Windows.Application.Current.FindResource("AppNodeSvcIcon");
            AppNodeSvcPkgIcon = System.Windows.Application.Current.FindResource("AppNodeSvcPkgIcon");
            AppNodeSystemIcon = System.Windows.Application.Current.FindResource("AppNodeSystemIcon");
            AppNodeDefIcon = System.Windows.Application.Current.FindResource("AppNodeDefIcon");
            StorePkgIcon = System.Windows.Application.Current.FindResource("StorePkgIcon");
            ForwardNodeIcon = System.Windows.Application.Current.FindResource("ForwardNodeIcon");
        }

        /// <summary>
        /// Wraps the icon's native handle in a bitmap source at full size, using an empty rect and
        /// default size options. Freezing the result lets it be shared across threads and bindings.
        /// Any failure, including a null icon, returns null instead of throwing, so callers must
        /// check the result.
        /// </summary>
        public static System.Windows.Media.ImageSource IconToImageSource(System.Drawing.Icon icon) {
            try
            {
                var ret = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                ret.Freeze();
                return ret;
            }
            catch
            {
                return null;
            }
        }
    }
}
