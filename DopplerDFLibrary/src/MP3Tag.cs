/*
 * Builds a tag as a 10-byte header followed by its value. The header holds a four-character ASCII
 * name, a four-byte length and two flag bytes, and the value is UTF-16 little-endian text. Length
 * is derived from Value on every read, so TagBytes matches the current text.
 */
using System;
using System.Linq;
using System.Text;

namespace DopplerDFLibrary
{
    class MP3Tag
    {
        public byte[] NameBytes { get {return System.Text.ASCIIEncoding.ASCII.GetBytes(Name);}
                                  // Only the first four bytes are kept, and an array shorter than
                                  // four makes BlockCopy throw.
                                  set { byte[] newName = new byte[4];
                                        System.Buffer.BlockCopy(value, 0, newName, 0, 4);
                                        Name = System.Text.ASCIIEncoding.ASCII.GetString(newName);}}
        public byte[] LengthBytes { get{return BitConverter.GetBytes(Length);} }
        public byte[] FlagBytes { get{return BitConverter.GetBytes(Flags);}
                                  set{Flags = BitConverter.ToInt16(value,0);} }
        /// <summary>
        /// GetBytes adds no byte order mark, so a two-character value gives 4 bytes.
        /// </summary>
        public byte[] ValueBytes { get{return Encoding.Unicode.GetBytes(Value);}
                                   set{Value = Encoding.Unicode.GetString(value);}}
        public byte[] TagBytes {
            get
            {
                byte[] tagbytes = new byte[10];
                System.Buffer.BlockCopy(this.NameBytes, 0, tagbytes, 0, 4);
                // On a little-endian host the reversal stores the length big-endian, so a length
                // of 6 becomes 00 00 00 06.
                byte[] bytes = BitConverter.GetBytes(Length);
                Array.Reverse(bytes);
                System.Buffer.BlockCopy(bytes, 0, tagbytes, 4, 4);
                System.Buffer.BlockCopy(this.FlagBytes, 0, tagbytes, 8, 2);
                // Grows the buffer past the header: a 3-character value adds 6 bytes, for a
                // 16-byte tag.
                Array.Resize(ref tagbytes, tagbytes.Length + this.Length);
                System.Buffer.BlockCopy(ValueBytes, 0, tagbytes, 10, Length);

                return tagbytes;
            }
        }
        public string Name { get; set; }
        public int Length { get { return this.ValueBytes.Length; } }
        public Int16 Flags { get; set; }
        public string Value { get; set; }
    }
}
