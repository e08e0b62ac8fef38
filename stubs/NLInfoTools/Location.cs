// Stand-in for the maker's NLInfoTools library (NLInfoTools.Location), which can't be had here;
// written from its callers. An IP geolocation record; "-" in a field means unknown.
using System;

namespace NLInfoTools
{
    [Serializable]
    public class Location
    {
        public string CountryCode { get; set; }

        public string Country { get; set; }

        public string Province { get; set; }

        public string Town { get; set; }
    }
}
