/*
 * Turns a host string into one IPAddress. Literal addresses are parsed without any lookup, and
 * names go through DNS, preferring an IPv4 result.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace IXTERIX.Net
{
    /// <summary>
    /// ホスト名・IPアドレス文字列の解決
    /// </summary>
    public static class AddressHelper
    {
        /// <summary>
        /// IPアドレス文字列はそのまま、ホスト名はDNSで解決したIPv4アドレス（無ければ最初のアドレス）を返します。
        /// 解決できなければnullです。
        /// </summary>
        public static IPAddress GetIpAddress(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            try
            {
                var addresses = Dns.GetHostAddresses(host);
                // If DNS returns only IPv6 entries, the first one is used. An empty result gives
                // null.
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            }
            catch (SocketException)
            {
                // Only socket errors become null. Other exceptions, such as the one thrown for a
                // name that is too long, still propagate.
                return null;
            }
        }
    }
}
