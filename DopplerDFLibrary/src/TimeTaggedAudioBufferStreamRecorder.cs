/*
 * Extends the audio buffer so that each enqueued block is also written to a temporary WAV file.
 * The first block that arrives while recording is enabled and not paused opens the file, raises
 * RecordingStarted and sets RecordStartTime. Later blocks append to the file and move
 * RecordEndTime to the end of the latest block. CloseAudioStreamRecoder finishes the file, clears
 * the queue and raises RecordingEnded, and the next recorded block then opens a new file.
 */
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace DopplerDFLibrary
{
    internal class TimeTaggedAudioBufferStreamRecorder : TimeTaggedAudioBuffer
    {
        #region Private Variables
        WaveFileWriter audioRecordingStream;
        #endregion Private Variables

        #region Public Properties
        public string AudioFileName { get; private set; }
        public bool RecordingEnabled { get; set; }
        public bool PauseRecording { get; set; }
        /// <summary>
        /// Time tag of the first block written; reset to DateTime.MinValue on close.
        /// </summary>
        public DateTime RecordStartTime;
        public DateTime RecordEndTime;
        #endregion Public Properties

        #region Public Events
        public event EventHandler<AudioRecordingEventArgs> RecordingStarted;
        public event EventHandler<AudioRecordingEventArgs> RecordingEnded;
        #endregion Public Events

        #region Public Methods
        public TimeTaggedAudioBufferStreamRecorder()
        {

        }

        internal void CloseAudioStreamRecoder()
        {
            // Closing acts only while RecordingEnabled is true.
            if (RecordingEnabled)
            {
                RecordEndTime = DateTime.MinValue;
                RecordStartTime = DateTime.MinValue;
                // Closing the WaveFileWriter writes the final data length into the WAV header, so
                // the file is complete before RecordingEnded is raised.
                audioRecordingStream?.Close();
                audioRecordingStream?.Dispose();
                audioRecordingStream = null;
                ClearQueue();
                if (!string.IsNullOrEmpty(AudioFileName))
                {
                    if (File.Exists(AudioFileName))
                    {
                        RecordingEnded?.Invoke(this, new AudioRecordingEventArgs(AudioFileName));
                        log.Info("Audio Stream Recording Closed");
                    }
                }
            }
        }
        #endregion Public Methods

        #region Private or Internal Methods
        internal override void Enqueue(TimeTaggedAudio timeTaggedAudio)
        {
            // The block is queued for readers whether or not it is recorded.
            base.Enqueue(timeTaggedAudio);
            if (RecordingEnabled)
            {
                if (!PauseRecording)
                {
                    if (audioRecordingStream == null)
                    {
                        CreateRecordingStream();
                        RecordStartTime = timeTaggedAudio.TimeTag;
                    }

                    // If file creation failed the stream is still null, the block is not written and
                    // the next block tries again.
                    if (audioRecordingStream?.CanWrite == true)
                    {
                        try
                        {
                            audioRecordingStream.Write(timeTaggedAudio.AudioBytes, 0, timeTaggedAudio.AudioBytes.Length);
                            // Duration comes from the byte count at two bytes per sample: 15624
                            // bytes at 7812 Hz adds 1 s.
                            RecordEndTime = timeTaggedAudio.TimeTag + TimeSpan.FromSeconds((double)timeTaggedAudio.AudioBytes.Length / 2 / Utilities.DopSamplingRate);
                        }
                        catch (ObjectDisposedException)
                        {
                            log.Info("Audio file closed when trying to write");
                        }
                    }
                }
            }
        }

        private void CreateRecordingStream()
        {
            try
            {
                // GetTempFileName creates an empty file with a unique name, and the writer then
                // overwrites it.
                AudioFileName = Path.GetTempFileName();
                audioRecordingStream = new WaveFileWriter(AudioFileName, Utilities.DopWaveFormat);
                log.Info($"Recording Stream Open {Path.GetFileName(AudioFileName)}");
                RecordingStarted?.Invoke(this, new AudioRecordingEventArgs(AudioFileName));
            }
            catch (Exception ex)
            {
                // The stream stays null on failure, while AudioFileName may already name the empty
                // temp file.
                log.Info("Error in creating audio file stream", ex);
            }
        }
        #endregion Private or Internal Methods

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class AudioRecordingEventArgs: EventArgs
    {
        public string FileName { get => fileName; }
        private readonly string fileName;
        public AudioRecordingEventArgs(string name) => fileName = name;

    }
}
