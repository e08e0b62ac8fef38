/*
 * Wraps a traffic direction choice that defaults to both directions. It gives the choice a short
 * and a long localized name, each picked by resource key, with the fixed text Unknown type for
 * values outside the three cases.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsStream
    {
        private StatsStreamType _type;
        /// <summary>
        /// With no argument the stream covers both directions.
        /// </summary>
        public StatsStream(StatsStreamType type = StatsStreamType.Both)
        {
            _type = type;
        }
        public StatsStreamType Type
        { get { return _type; } }
 
        public string ShortName
        {
            get
            {
                // Both name properties switch on the same field, so ShortName and LongName always
                // describe the same direction.
                switch (_type)
                {
                    case StatsStreamType.Both: return LangExtension.GetString("StatsStreamTypeShortBoth");
                    case StatsStreamType.Down: return LangExtension.GetString("StatsStreamTypeShortDown");
                    case StatsStreamType.Up: return LangExtension.GetString("StatsStreamTypeShortUp");
                    default: return "Unknown type";
                };
            }
        }
        public string LongName
        {
            get
            {
                switch (_type)
                {
                    case StatsStreamType.Both: return LangExtension.GetString("StatsStreamTypeLongBoth");
                    case StatsStreamType.Down: return LangExtension.GetString("StatsStreamTypeLongDown");
                    case StatsStreamType.Up: return LangExtension.GetString("StatsStreamTypeLongUp");
                    default: return "Unknown type";
                };
            }
        }
    }
}
