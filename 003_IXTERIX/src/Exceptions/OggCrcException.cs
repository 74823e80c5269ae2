/*
 * Reports a CRC mismatch on an Ogg page. It stores the page number and the stored and calculated
 * CRCs as hex bytes in machine order, so 0x12345678 gives '78-56-34-12' on little-endian hardware.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class OggCrcException : FileException {

        public OggCrcException(LogLevel level, int id, string message, string filename, uint page, uint crc, uint calc) : base(level, id, message, filename, null) {
            this.Data.Add("page", page);
            this.Data.Add("crc",  BitConverter.ToString(BitConverter.GetBytes(crc)));
            this.Data.Add("calc", BitConverter.ToString(BitConverter.GetBytes(calc)));
        }
    }
}
