/*
 * Holds one block of audio bytes with its time tag. The byte-array constructor keeps the caller's
 * array rather than copying it, while the count constructor allocates a zero-filled array.
 */
using DopplerDFLibrary.GeographicConversions;

namespace DopplerDFLibrary
{
    public class TimeTaggedAudio
    {
        private DateTime timeTag;
        private byte[] audioBytes;
        public DateTime TimeTag { get => timeTag; set => timeTag = value; }

        internal int index { get; set; }  // un-rolled index of this record between target triggers

        internal int Size { get => audioBytes.Length; }
        public byte[] AudioBytes { get => audioBytes;  }

        internal TimeTaggedAudio(int nAudioBytes)
        {
            audioBytes = new byte[nAudioBytes];
        }
        public TimeTaggedAudio(byte[] aBytes)
        {
            audioBytes = aBytes;
        }

    }
}
