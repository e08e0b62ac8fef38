// Stand-in for Nager.Country, which can't be had here; written from its callers. A country as
// CountryProvider builds it.
namespace Nager.Country
{
    internal class CountryInfo : ICountryInfo
    {
        public string CommonName { get; set; }

        public string OfficialName { get; set; }

        public string NativeName { get; set; }

        public Region Region { get; set; }

        public SubRegion SubRegion { get; set; }
    }
}
