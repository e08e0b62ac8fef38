// Stand-in for the maker's NLInterop library (NLInterop.NLSetup), which can't be had here;
// written from its callers.
using System.Diagnostics;

namespace NLInterop
{
    public static class NLSetup
    {
        /// <summary>
        /// Starting the Windows service is the host's job. This stand-in has no service process to
        /// start: it says so and gives false.
        /// </summary>
        public static bool StartNLSvc()
        {
            Trace.TraceWarning("NLSetup.StartNLSvc: this stand-in has no service process to start.");
            return false;
        }
    }
}
