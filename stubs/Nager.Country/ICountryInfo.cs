// Stand-in for Nager.Country, which can't be had here; written from its callers. What the
// callers read of a country.
namespace Nager.Country
{
    public interface ICountryInfo
    {
        string CommonName { get; }

        string OfficialName { get; }

        string NativeName { get; }

        Region Region { get; }

        SubRegion SubRegion { get; }
    }
}
