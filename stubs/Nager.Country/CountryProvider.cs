// Stand-in for Nager.Country, which can't be had here; written from its callers. Country names
// come from .NET's own region data (System.Globalization.RegionInfo); it has no separate
// official name, so OfficialName is its English name as well.
using System;
using System.Globalization;

namespace Nager.Country
{
    public class CountryProvider : ICountryProvider
    {
        public ICountryInfo GetCountry(string alpha2Code)
        {
            // RegionInfo also takes culture names such as "en-US"; only a two-letter code is a
            // country code here.
            if (alpha2Code == null || alpha2Code.Length != 2 || !IsAsciiLetter(alpha2Code[0]) || !IsAsciiLetter(alpha2Code[1]))
                throw new ArgumentException("Not an ISO 3166-1 alpha-2 country code: " + alpha2Code, nameof(alpha2Code));

            string code = alpha2Code.ToUpperInvariant();
            // Throws ArgumentException for a code .NET does not know.
            RegionInfo region = new RegionInfo(code);
            SubRegion subRegion = Regions.GetSubRegion(code);
            return new CountryInfo
            {
                CommonName = region.EnglishName,
                OfficialName = region.EnglishName,
                NativeName = region.NativeName,
                Region = Regions.GetRegion(code, subRegion),
                SubRegion = subRegion
            };
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }
    }
}
