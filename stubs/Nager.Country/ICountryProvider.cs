// Stand-in for Nager.Country, which can't be had here; written from its callers. Looks countries
// up by their ISO 3166-1 alpha-2 code.
namespace Nager.Country
{
    public interface ICountryProvider
    {
        /// <summary>
        /// Throws ArgumentException for a code that names no known country.
        /// </summary>
        ICountryInfo GetCountry(string alpha2Code);
    }
}
