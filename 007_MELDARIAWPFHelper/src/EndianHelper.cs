/*
 * Reverses the byte order of 16-, 32- and 64-bit integers through IPAddress.HostToNetworkOrder,
 * which swaps bytes only on a little-endian host.
 */
using System;
using System.Net;

namespace MELDARIA.WPFHelper
{
    public class EndianHelper
    {
        public static Int16 Change(Int16 nValue)
        {
            return IPAddress.HostToNetworkOrder(nValue);
        }

        public static UInt16 Change(UInt16 nValue)
        {
            // On a little-endian host, 0x1234 widens to 0x00001234, swaps to 0x34120000 and shifts
            // to 0x3412; the mask drops the sign bits that appear when the swapped value is
            // negative.
            return Convert.ToUInt16((IPAddress.HostToNetworkOrder(Convert.ToInt32(nValue)) >> 16) & 0xffff);
        }

        public static Int32 Change(Int32 nValue)
        {
            return IPAddress.HostToNetworkOrder(nValue);
        }

        public static UInt32 Change(UInt32 nValue)
        {
            return Convert.ToUInt32((IPAddress.HostToNetworkOrder(Convert.ToInt64(nValue)) >> 32) & 0xffffffff);
        }

        public static Int64 Change(Int64 nValue)
        {
            return IPAddress.HostToNetworkOrder(nValue);
        }
    }
}
