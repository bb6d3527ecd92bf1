/*
 * Audio file helpers. Recorded audio is 16-bit mono at DopSamplingRate. WriteAudioFileAsync
 * resamples a temporary WAV to Mp3SamplingRate and encodes it as MP3. AddHeadertoMP3File then puts
 * an ID3 tag in front of that MP3, holding two frames: a version and the intercept as JSON.
 * ReadAudioTag walks those frames back, ReadIntercept and ReadVersion each read one of them, and
 * GetListOfInterceptsInDirectory gathers intercepts from the MP3 files in a folder.
 */
using Newtonsoft.Json;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using NAudio.Lame;
using System.Text;
using DopplerDFLibrary.GeographicConversions;

namespace DopplerDFLibrary
{
    public static class Utilities
    {
        /// <summary>
        /// Used both for recording and for converting MP3 files back to WAV.
        /// </summary>
        public static WaveFormat DopWaveFormat = new WaveFormat(DopSamplingRate, 1);
        public const int Mp3SamplingRate = 12000;
        public const int DopSamplingRate = 7812;

        #region Private Utilities
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Writes the 10-byte ID3v2.3 header: the marker, version 3.0, zero flags and the tag size
        /// in synchsafe form, not counting the header itself.
        /// </summary>
        private static void WriteMP3Header(BinaryWriter bw, int length)
        {
            bw.Write(System.Text.Encoding.ASCII.GetBytes("ID3"));
           
            bw.Write((Byte)3);
            bw.Write((Byte)0);
            bw.Write((Byte)0);
            int val32 = 0;
            for (int i = 0; i < 4; i++)
            {
                // Byte i (from the low end) holds bits 7*i to 7*i+6 of the size, so each byte
                // carries 7 bits and its top bit stays clear.
                val32 |= ((length >> (7 * i)) & 0x7f) << (8 * i);
            }
            var k = BitConverter.GetBytes(val32);
            // On a little-endian host the reversal puts the highest 7-bit group first, which is
            // the big-endian order ID3 uses.
            Array.Reverse(k);
            bw.Write(k);
        }
        #endregion Private Utilities

        #region Public Utilities
        public static async Task AddHeadertoMP3File(IIntercept intercept)
        {
            MP3Tag verTagObj = new MP3Tag() { Name = "XVER", Value = DirectionFinder.Version };
            MP3Tag jsonTagObj = new MP3Tag() { Name = "XICT", Value = JsonConvert.SerializeObject(intercept) };
            int totalSize = verTagObj.TagBytes.Length + jsonTagObj.TagBytes.Length;
            // The extra 11 bytes are the 10 header bytes plus one trailing zero byte.
            byte[] headerBytes = new byte[totalSize + 11];
            try
            {
                using (MemoryStream byteStream = new MemoryStream(headerBytes))
                {
                    using (BinaryWriter bw = new BinaryWriter(byteStream))
                    {
                        // The declared size covers only the two frames; the trailing zero written
                        // below lies outside it.
                        WriteMP3Header(bw, totalSize);
                        bw.Write(verTagObj.TagBytes);
                        bw.Write(jsonTagObj.TagBytes);
                        bw.Write((byte)0);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in MP3Header write to memory stream", ex);
            }
            string tFileName = Path.GetTempFileName();
            try
            {
                // The header and then the existing audio are written into a temp file.
                using (BinaryReader br = new BinaryReader(File.Open(intercept.AudioFileName, FileMode.Open)))
                {
                    using (var bw = new BinaryWriter(File.Create(tFileName)))
                    {
                        bw.Write(headerBytes);
                        await br.BaseStream.CopyToAsync(bw.BaseStream);
                    }
                }
                // The original is replaced only after the full copy succeeds, in one step.
                File.Move(tFileName, intercept.AudioFileName, true);
            }
            catch (Exception ex)
            {
                log.Error("Error in writing mp3 with header", ex);
                // On failure the temp file is removed and the exception is rethrown, leaving the
                // original audio file in place.
                File.Delete(tFileName);
                throw;
            }
        }

        public static async Task WriteAudioFileAsync(string tempAudioFileName, string mp3FileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mp3FileName));
            // The resampled intermediate sits beside the temp audio file with a .tpm extension and
            // is deleted at the end.
            string outFile = Path.ChangeExtension(tempAudioFileName, ".tpm");
            using (AudioFileReader reader = new AudioFileReader(tempAudioFileName))
            {
                // Keeps the channel count and changes only the rate, so 7812 Hz mono becomes 12000
                // Hz mono.
                WaveFormat newFormat = new WaveFormat(Mp3SamplingRate, reader.WaveFormat.Channels);
                using (MediaFoundationResampler resampler = new MediaFoundationResampler(reader, newFormat))
                {
                    WaveFileWriter.CreateWaveFile(outFile, resampler);
                }
            }
            using (AudioFileReader reader = new AudioFileReader(outFile))
            {
                // Encodes at 128 kbps.
                using (LameMP3FileWriter writer = new LameMP3FileWriter(mp3FileName, reader.WaveFormat, 128))
                {
                    await reader.CopyToAsync(writer);
                }
            }
            // Both input files are deleted only after the MP3 is written, so an exception earlier
            // leaves them on disk.
            File.Delete(tempAudioFileName);
            File.Delete(outFile);
        }
        public static Intercept ReadIntercept(string audioFileName)
        {
            return JsonConvert.DeserializeObject<Intercept>(ReadAudioTag(audioFileName, "XICT"));
        }

        public static string ReadVersion(string audioFileName)
        {
            return ReadAudioTag(audioFileName, "XVER");
        }

        public static string ReadAudioTag(string audioFileName, string tagName)
        {
            string ret = string.Empty;
            using (BinaryReader br = new BinaryReader((File.OpenRead(audioFileName))))
            {
                // A file without the ID3 marker gives an empty string.
                if ((Encoding.ASCII.GetString(br.ReadBytes(3))) == "ID3")
                {
                    // Skips the version and flag bytes.
                    br.ReadBytes(3);
                    var sizeBytes = br.ReadBytes(4);
                    uint len = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        // Rebuilds the synchsafe size with 7 bits per byte, highest byte first:
                        // bytes 00 00 02 01 give 2·128 + 1 = 257.
                        len |= (uint)sizeBytes[i] << (7 * (3 - i));
                    }
                    // The tag body ends at the declared size plus the 10 header bytes.
                    while (br.BaseStream.Position < (len + 10))
                    {
                        // Each frame is a 4-byte name, a 4-byte big-endian length, 2 flag bytes,
                        // then the body.
                        string tName = Encoding.ASCII.GetString(br.ReadBytes(4));
                        var len_Bytes = br.ReadBytes(4);
                        Array.Reverse(len_Bytes);
                        int tLen = BitConverter.ToInt32(len_Bytes, 0);
                        br.ReadBytes(2);
                        if (tName == tagName)
                        {
                            // The frame body is decoded as UTF-16 little-endian.
                            ret = Encoding.Unicode.GetString(br.ReadBytes(tLen));
                            break;
                        }
                        else
                        {
                            // Stops instead of reading past the end of the file when a frame's
                            // length runs beyond it.
                            if (br.BaseStream.Position + tLen >= br.BaseStream.Length)
                                break;
                            br.ReadBytes(tLen);
                        }
                    }
                }
            }
            return ret;
        }

        public static List<Intercept> GetListOfInterceptsInDirectory(string directoryName)
        {
            string[] files = Directory.GetFiles(directoryName);
            List<Intercept> tiList = new List<Intercept>();
            foreach (var file in files)
            {
                // Only .mp3 files, and of those only the ones that carry an intercept tag.
                if (Path.GetExtension(file).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
                {
                    Intercept intercept = Utilities.ReadIntercept(file);
                    if (intercept != null) tiList.Add(intercept);
                }
            }
            return tiList;
        }
        /// <summary>
        /// Writes a .wav with the same name next to the MP3, converted to DopWaveFormat.
        /// </summary>
        public static void ConvertMP3ToDopplerWave(string fileName)
        {
            using (var mp3Reader = new Mp3FileReader(fileName))
            using (var pcmStream = new WaveFormatConversionStream(DopWaveFormat, mp3Reader))
            {
                WaveFileWriter.CreateWaveFile(Path.ChangeExtension(fileName, ".wav"), pcmStream);
            }
        }
        #endregion Public Utilities

    }


}
