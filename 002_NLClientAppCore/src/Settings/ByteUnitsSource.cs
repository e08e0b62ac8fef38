/*
 * Lists three options for where byte units come from.
 */
namespace NLClientApp.Core.Settings
{
    public enum ByteUnitsSource
    {
        /// <summary>
        /// Default is value zero, so unset fields hold it.
        /// </summary>
        Default,
        Custom,
        Auto
    }
}
