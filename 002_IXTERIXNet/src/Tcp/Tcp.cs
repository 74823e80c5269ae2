/*
 * Declares the TCP event delegate signatures and the ServerState enumeration. Each delegate passes
 * a sender and an event-args type from the events namespace.
 */
using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Net.Tcp
{
    public delegate void ReceivedBinaryEventHandler(object sender, ReceivedBinaryEventArgs e);

    /// <summary>
    /// Takes ReceivedBinaryEventArgs, the same as the binary handler, so data and binary events
    /// carry the same payload shape.
    /// </summary>
    public delegate void ReceivedDataEventHandler(object sender, ReceivedBinaryEventArgs e);

    public delegate void ReceivedErrorEventHandler(object sender, ReceivedErrorEventArgs e);

    public delegate void ReceivedFileEventHandler(object sender, ReceivedFileEventArgs e);

    public delegate void ReceivedMessageEventHandler(object sender, ReceivedMessageEventArgs e);

    public delegate void ReceivedTextEventHandler(object sender, ReceivedTextEventArgs e);

    public delegate void ReceivedZipEventHandler(object sender, ReceivedZipEventArgs e);

    public delegate void ServerEventHandler(object sender, ServerEventArgs e);

    /// <summary>
    /// None is the default value, so a fresh field reads None until it is set to Listening or
    /// Stopped.
    /// </summary>
    public enum ServerState
    {
        None,
        Listening,
        Stopped,
    }
}
