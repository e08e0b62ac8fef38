// Stand-in for the maker's NLInterop library (NLInterop.NLEnv), which can't be had here; written
// from its callers.
using System;

namespace NLInterop
{
    public static class NLEnv
    {
        /// <summary>
        /// Milliseconds since the system started; monotonic.
        /// </summary>
        public static ulong GetTickCount64()
        {
            return (ulong)Environment.TickCount64;
        }
    }
}
