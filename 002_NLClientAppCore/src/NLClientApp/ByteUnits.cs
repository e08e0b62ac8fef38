/*
 * Serializable enum listing byte units Byte to Gigabyte, then bit units Bit to Gbit.
 */
using System;

namespace NLClientApp
{
    [Serializable]
	public enum ByteUnits
	{
        // standard byte
        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte,
        // standard bit
        Bit,
        Kbit,
        Mbit,
        Gbit,


    }
}
