// Stand-in for Nager.Country, which can't be had here; written from its callers. The world
// regions and sub-regions of the UN geoscheme, which .NET's RegionInfo does not carry, and the
// countries in each.
using System.Collections.Generic;

namespace Nager.Country
{
    public enum Region
    {
        None,
        Africa,
        Americas,
        Antarctic,
        Asia,
        Europe,
        Oceania
    }

    public enum SubRegion
    {
        None,
        NorthernAfrica,
        EasternAfrica,
        MiddleAfrica,
        SouthernAfrica,
        WesternAfrica,
        Caribbean,
        CentralAmerica,
        SouthAmerica,
        NorthernAmerica,
        CentralAsia,
        EasternAsia,
        SouthEasternAsia,
        SouthernAsia,
        WesternAsia,
        EasternEurope,
        NorthernEurope,
        SouthernEurope,
        WesternEurope,
        AustraliaAndNewZealand,
        Melanesia,
        Micronesia,
        Polynesia
    }

    internal static class Regions
    {
        private static readonly Dictionary<SubRegion, string> Members = new Dictionary<SubRegion, string>
        {
            { SubRegion.NorthernAfrica, "DZ EG EH LY MA SD TN" },
            { SubRegion.EasternAfrica, "BI DJ ER ET IO KE KM MG MU MW MZ RE RW SC SO SS TF TZ UG YT ZM ZW" },
            { SubRegion.MiddleAfrica, "AO CD CF CG CM GA GQ ST TD" },
            { SubRegion.SouthernAfrica, "BW LS NA SZ ZA" },
            { SubRegion.WesternAfrica, "BF BJ CI CV GH GM GN GW LR ML MR NE NG SH SL SN TG" },
            { SubRegion.Caribbean, "AG AI AW BB BL BQ BS CU CW DM DO GD GP HT JM KN KY LC MF MQ MS PR SX TC TT VC VG VI" },
            { SubRegion.CentralAmerica, "BZ CR GT HN MX NI PA SV" },
            { SubRegion.SouthAmerica, "AR BO BR BV CL CO EC FK GF GS GY PE PY SR UY VE" },
            { SubRegion.NorthernAmerica, "BM CA GL PM US" },
            { SubRegion.CentralAsia, "KG KZ TJ TM UZ" },
            { SubRegion.EasternAsia, "CN HK JP KP KR MN MO TW" },
            { SubRegion.SouthEasternAsia, "BN ID KH LA MM MY PH SG TH TL VN" },
            { SubRegion.SouthernAsia, "AF BD BT IN IR LK MV NP PK" },
            { SubRegion.WesternAsia, "AE AM AZ BH CY GE IL IQ JO KW LB OM PS QA SA SY TR YE" },
            { SubRegion.EasternEurope, "BG BY CZ HU MD PL RO RU SK UA" },
            { SubRegion.NorthernEurope, "AX DK EE FI FO GB GG IE IM IS JE LT LV NO SE SJ" },
            { SubRegion.SouthernEurope, "AD AL BA ES GI GR HR IT ME MK MT PT RS SI SM VA XK" },
            { SubRegion.WesternEurope, "AT BE CH DE FR LI LU MC NL" },
            { SubRegion.AustraliaAndNewZealand, "AU CC CX HM NF NZ" },
            { SubRegion.Melanesia, "FJ NC PG SB VU" },
            { SubRegion.Micronesia, "FM GU KI MH MP NR PW UM" },
            { SubRegion.Polynesia, "AS CK NU PF PN TK TO TV WF WS" }
        };

        /// <summary>
        /// The sub-region of an upper-case alpha-2 code; None for a code in no sub-region (such
        /// as AQ).
        /// </summary>
        public static SubRegion GetSubRegion(string alpha2Code)
        {
            foreach (KeyValuePair<SubRegion, string> pair in Members)
            {
                foreach (string code in pair.Value.Split(' '))
                {
                    if (code == alpha2Code)
                        return pair.Key;
                }
            }
            return SubRegion.None;
        }

        public static Region GetRegion(string alpha2Code, SubRegion subRegion)
        {
            switch (subRegion)
            {
                case SubRegion.NorthernAfrica:
                case SubRegion.EasternAfrica:
                case SubRegion.MiddleAfrica:
                case SubRegion.SouthernAfrica:
                case SubRegion.WesternAfrica:
                    return Region.Africa;
                case SubRegion.Caribbean:
                case SubRegion.CentralAmerica:
                case SubRegion.SouthAmerica:
                case SubRegion.NorthernAmerica:
                    return Region.Americas;
                case SubRegion.CentralAsia:
                case SubRegion.EasternAsia:
                case SubRegion.SouthEasternAsia:
                case SubRegion.SouthernAsia:
                case SubRegion.WesternAsia:
                    return Region.Asia;
                case SubRegion.EasternEurope:
                case SubRegion.NorthernEurope:
                case SubRegion.SouthernEurope:
                case SubRegion.WesternEurope:
                    return Region.Europe;
                case SubRegion.AustraliaAndNewZealand:
                case SubRegion.Melanesia:
                case SubRegion.Micronesia:
                case SubRegion.Polynesia:
                    return Region.Oceania;
                default:
                    return alpha2Code == "AQ" ? Region.Antarctic : Region.None;
            }
        }
    }
}
