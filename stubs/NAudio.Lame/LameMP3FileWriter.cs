// Stand-in for NAudio.Lame's LameMP3FileWriter (the LAME encoder wrapper), which no package
// registry serves here. It keeps the members AIM.BroadcastServer calls and, having no MP3
// encoder, writes the audio it is given uncompressed into a WAVE container at the requested
// path, so the file is complete and playable but is not MP3 data.
using System;
using System.IO;
using NAudio.Wave;

namespace NAudio.Lame
{
    /// <summary>LAME encoder presets (only the one the server asks for).</summary>
    public enum LAMEPreset
    {
        ABR_64 = 64,
    }

    /// <summary>A write-only stream that stores the written samples in a file.</summary>
    public class LameMP3FileWriter : Stream
    {
        private WaveFileWriter _writer;

        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality, object id3)
        {
            _writer = new WaveFileWriter(outFileName, format);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return _writer.Length; } }
        public override long Position
        {
            get { return _writer.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _writer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _writer.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
            base.Dispose(disposing);
        }
    }
}
