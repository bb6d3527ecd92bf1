// STAND-IN for NAudio.Lame's LameMP3FileWriter: the NAudio.Lame package is not served here and no
// served package encodes MP3. This writer does not encode: it writes the PCM it is given to the
// file as it is. Only the members DopplerDFLibrary calls.
using NAudio.Wave;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : Stream
    {
        private readonly FileStream output;

        /// <summary>
        /// The format and bit rate are those an encoder would use; the stand-in keeps the PCM as
        /// it comes.
        /// </summary>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
        {
            output = File.Create(outFileName);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => output.Length;
        public override long Position { get => output.Position; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count) => output.Write(buffer, offset, count);
        public override void Flush() => output.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) output.Dispose();
            base.Dispose(disposing);
        }
    }
}
