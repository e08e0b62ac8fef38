/*
 * Wraps a time display mode so it can be listed by name. Name returns a localized string for the
 * normal and 24-hour cases, and the fixed text Unknown type otherwise.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsDisplayTimeBy
    {
        private StatsDisplayTimeByType _type;

        public StatsDisplayTimeBy(StatsDisplayTimeByType type)
        {
            _type = type;
        }
        public StatsDisplayTimeByType Type
        {
            get { return _type; }
        }
        public string Name
        {
            get
            {
                switch (Type)
                {
                    // The Normal value uses the all-time resource key rather than one named after
                    // Normal.
                    case StatsDisplayTimeByType.Normal: return LangExtension.GetString("StatsDisplayTimeByTypeAllTime");
                    case StatsDisplayTimeByType.Hours24: return LangExtension.GetString("StatsDisplayTimeByType24HHist");
                    default: return "Unknown type";
                }
            }
        }
    }
}
