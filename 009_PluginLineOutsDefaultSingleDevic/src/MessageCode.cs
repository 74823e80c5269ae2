/*
 * Numeric codes tagging the volume and fade-out messages exchanged with the remote host.
 */
using IXTERIX.Events;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.LineOuts.DefaultSingleDevice
{
    public enum MessageCode
    {
        Unknown,
        Volume,
        FadeOut
    }
}
