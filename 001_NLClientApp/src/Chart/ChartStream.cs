/*
 * Wraps one ChartStreamType for the stream selection list, with a fixed English short name and a
 * localized long name. Unlisted values yield a fallback text in both. The constructor defaults to
 * Both.
 */
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Chart
{
    public class ChartStream
    {
        private ChartStreamType _type;

        /// <summary>
        /// The default Both matches the stream that ChartSettings.Init sets for new settings.
        /// </summary>
        public ChartStream(ChartStreamType type = ChartStreamType.Both)
        {
            _type = type;
        }


        public ChartStreamType Type
        {
            get { return _type; }
        }

        public string ShortName
        {
            get
            {
                switch (_type)
                {
                    case ChartStreamType.Both:
                        return "Both";
                    case ChartStreamType.Down:
                        return "Down";
                    case ChartStreamType.Up:
                        return "Up";
                    default:
                        return "UnknownType";
                }
            }
        }

        public string LongName
        {
            get
            {
                switch (_type)
                {
                    case ChartStreamType.Both:
                        return LangExtension.GetString("TrafficChartStreamDLAndUL");
                    case ChartStreamType.Down:
                        return LangExtension.GetString("TrafficChartStreamDL");
                    case ChartStreamType.Up:
                        return LangExtension.GetString("TrafficChartStreamUL");
                    default:
                        return "UnknownType";
                }
            }
        }
    }
}
