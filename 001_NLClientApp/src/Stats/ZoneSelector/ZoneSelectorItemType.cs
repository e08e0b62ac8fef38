/*
 * Defines the zone choices of the statistics view, plus an item type that pairs each choice with a
 * localized display name for the selector list.
 */
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Stats.ZoneSelector
{
    public enum ZoneSelectorItemType
    {
        All,
        InternetZone,
        LocalNetworkZone,
        Custom,
    }

    public class ZoneSelectorItem
    {
        /// <summary>
        /// ItemType has a protected setter, so only the constructor or subclasses set it; Name
        /// stays publicly writable.
        /// </summary>
        public ZoneSelectorItemType ItemType { get; protected set; }

        public string Name { get; set; }

        public ZoneSelectorItem(ZoneSelectorItemType itemType)
        {
            this.ItemType = itemType;
            this.Name = GetName(itemType);
        }

        /// <summary>
        /// Returns the localized label for each of the four members; any other value falls back to
        /// its enum name, so (ZoneSelectorItemType)7 gives "7".
        /// </summary>
        public static string GetName(ZoneSelectorItemType itemType)
        {
            switch (itemType)
            {
                case ZoneSelectorItemType.All: return LangExtension.GetString("StatsZSAll");
                case ZoneSelectorItemType.InternetZone: return LangExtension.GetString("StatsZSInternet");
                case ZoneSelectorItemType.LocalNetworkZone: return LangExtension.GetString("StatsZSLocal");
                case ZoneSelectorItemType.Custom: return LangExtension.GetString("StatsZSCustomFilter");
            }
            return itemType.ToString();
        }
    }
}
