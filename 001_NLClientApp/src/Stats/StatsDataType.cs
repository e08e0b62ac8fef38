/*
 * Wraps a data view type value so it can be shown by name. Name maps each of the three known
 * values to a localized string by resource key, and any other value to the fixed English text
 * Unknown type.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsDataType
    {
        /// <summary>
        /// Set only by the constructor; nothing here changes it afterwards.
        /// </summary>
        private StatsDataViewType _type;

        public StatsDataType(StatsDataViewType type)
        {
            _type = type;
        }

        public StatsDataViewType Type
        {
            get { return _type; }
        }
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case StatsDataViewType.All: return LangExtension.GetString("StatsDataViewTypeAll");
                    case StatsDataViewType.Payload: return LangExtension.GetString("StatsDataViewTypePayload");
                    case StatsDataViewType.Overhead: return LangExtension.GetString("StatsDataViewTypeOverhead");
                    default: return "Unknown type";
                }
            }
        }
    }
}
