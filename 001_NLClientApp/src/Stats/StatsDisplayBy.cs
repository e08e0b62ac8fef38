/*
 * Pairs a display-by type value with a display name. Name looks up a localized string for the
 * apps, users and countries cases, and falls back to the fixed English text Unknown type for
 * anything else.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsDisplayBy
    {
        /// <summary>
        /// Assigned only in the constructor, so each instance stands for one grouping choice.
        /// </summary>
        private StatsDisplayByType _type;

        public StatsDisplayBy(StatsDisplayByType type)
        {
            _type = type;
        }

        public StatsDisplayByType Type
        {
            get { return _type; }
        }
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case StatsDisplayByType.Apps: return LangExtension.GetString("StatsDisplayByTypeApps");
                    case StatsDisplayByType.Users: return LangExtension.GetString("StatsDisplayByTypeUsers");
                    case StatsDisplayByType.Countries: return LangExtension.GetString("StatsDisplayByTypeCountries");
                    default: return "Unknown type";
                }
            }
        }
    }
}
