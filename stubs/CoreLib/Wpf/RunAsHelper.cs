// Stand-in for the maker's CoreLib library (CoreLib.Wpf.RunAsHelper), which can't be had here;
// written from its callers.
namespace CoreLib.Wpf
{
    public static class RunAsHelper
    {
        /// <summary>
        /// The command-line switch that makes the program start the service and exit. Lower case,
        /// because the program lower-cases its arguments before comparing them.
        /// </summary>
        public const string StartNetLimiterServiceArgs = "/startsvc";
    }
}
