/*
 * Value-type header that groups a message's type, flags, target, timestamp and int message code.
 */
using System;

namespace IXTERIX.Net
{
    public struct MessageHeader
    {
        public short Type;
        public short Flags;
        public int Target;
        public DateTime Timestamp;
        public int Message;
    }
}
