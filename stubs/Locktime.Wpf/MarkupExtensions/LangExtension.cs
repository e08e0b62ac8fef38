// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. The library's text lookup; the app points it at its own strings at startup.
using System;

namespace Locktime.Wpf.MarkupExtensions
{
    public static class LangExtension
    {
        /// <summary>
        /// Gives the text for a string id. Until the app sets it, the id itself is the text.
        /// </summary>
        public static Func<string, string> GetString = id => id;
    }
}
