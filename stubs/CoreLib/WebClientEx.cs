// Stand-in for the maker's CoreLib library (CoreLib.WebClientEx), which can't be had here;
// written from its callers. Callers use it as a plain System.Net.WebClient.
using System.Net;

namespace CoreLib
{
    public class WebClientEx : WebClient
    {
    }
}
