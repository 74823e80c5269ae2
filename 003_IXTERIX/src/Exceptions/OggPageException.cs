/*
 * Reports a problem in an Ogg page. It is identified either by the start index where parsing began
 * or by page number, a data type label and the offending value rendered as hex text.
 */
using System;
using System.Web;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class OggPageException : BaseException {

        public OggPageException(LogLevel level, int id, string message, int startindex) : base(level, id, message, null) {
            this.Data.Add("startindex", startindex);
        }

        public OggPageException(LogLevel level, int id, string message, int startindex, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("startindex", startindex);
        }

        public OggPageException(LogLevel level, int id, string message, uint page, string datatype, byte[] data) : base(level, id, message, null) {
            this.Data.Add("page",     page);
            this.Data.Add("datatype", datatype);
            // A byte array is shown as dash-separated hex pairs, so {0x01, 0xAB} gives '01-AB'.
            this.Data.Add("data",     BitConverter.ToString(data));
        }

        public OggPageException(LogLevel level, int id, string message, uint page, string datatype, byte data) : base(level, id, message, null) {
            this.Data.Add("page",     page);
            this.Data.Add("datatype", datatype);
            // A single byte uses format 'X' without padding, so 10 becomes 'A' rather than '0A'.
            this.Data.Add("data",     data.ToString("X"));
        }

        public OggPageException(LogLevel level, int id, string message, uint page, string datatype, uint data) : base(level, id, message, null) {
            this.Data.Add("page",     page);
            this.Data.Add("datatype", datatype);
            // Multi-byte values are split into bytes in machine order, so 1u gives '01-00-00-00'
            // on little-endian hardware. The ulong overload does the same with eight bytes.
            this.Data.Add("data",     BitConverter.ToString(BitConverter.GetBytes(data)));
        }

        public OggPageException(LogLevel level, int id, string message, uint page, string datatype, ulong data) : base(level, id, message, null) {
            this.Data.Add("page",     page);
            this.Data.Add("datatype", datatype);
            this.Data.Add("data",     BitConverter.ToString(BitConverter.GetBytes(data)));
        }
    }
}
