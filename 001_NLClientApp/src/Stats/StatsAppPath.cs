/*
 * Wraps an executable path for display. The constructor keeps the full path and cuts out the last
 * backslash-separated segment as a short name. Text and ToString return the short name, and
 * ToolTip returns the full path.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System;

namespace NLClientApp.Stats
{
    public class StatsAppPath
    {
        public enum StatsAppPathViewType
        {
            Short = 0,
            Full = 1
        }
        private string _path;
        private string _shortName;

        public String Text
        {
            get { return ShortName; }
        }
        
        public String ToolTip
        {
            get { return Path; }
        }

        public StatsAppPath(string path)
        {
            _path = path;
            // For C:\Dir\app.exe the last element is app.exe, and a path with no backslash stays
            // whole. The path must not be null, because Split is called on it directly.
            String[] splitter = _path.Split('\\');
            _shortName = splitter[splitter.Length - 1];
        }
        public string Path
        {
            get { return _path; }
        }
        public override string ToString()
        {
            return ShortName;
        }
        public string ShortName
        {
            get {return _shortName;}
        }

    }
}
