/*
 * Wraps one TimeTaggedAudio value, which is set after parameterless construction.
 */
using NAudio.Wave;

namespace DopplerDFLibrary
{
    public class AudioReceivedEventArgs
    {
        public TimeTaggedAudio Audio { get; set; }

        public AudioReceivedEventArgs() { }
    }
}
