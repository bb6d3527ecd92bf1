/*
 * Covers library pieces that need no live unit. These are CRC values and the command frame layout,
 * the baud-rate field of the serial-port command, and conversions between latitude/longitude,
 * MGRS, UTM and degree-minute text. It also covers the byte count of the time-tagged audio buffer
 * and the ID3 header written into an intercept's MP3 file.
 */
using System.Text;
using DopplerDFLibrary;
using DopplerDFLibrary.GeographicConversions;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CommandFrameHoldsLengthIdPayloadAndArcCrc()
        {
            // "123456789" is the usual CRC check input; 0xBB3D and 0x31C3 are the check values of
            // CRC-16/ARC and XMODEM.
            Assert.Equal(0xBB3Du, CRCCalculator.CalcCRC(Encoding.ASCII.GetBytes("123456789")));
            var xmodem = new CrcCalc(CrcCalc.Crst.XModemCrc);
            ulong crc = xmodem.Init();
            foreach (byte b in Encoding.ASCII.GetBytes("123456789")) crc = xmodem.Add(crc, b);
            Assert.Equal(0x31C3UL, crc);

            // The frame is little-endian: a framing byte, length 6 (a 2-byte id plus a 4-byte
            // payload), the id, 145500000, the CRC and a framing byte, so 1 + 2 + 2 + 4 + 2 + 1 =
            // 12 bytes.
            byte[] frame = DFCommandGenerator.MakeFrequencyCommand(145.5).CmdBytes;

            Assert.Equal(12, frame.Length);
            Assert.Equal(Constants.FramingCharacter1, frame[0]);
            Assert.Equal(6, BitConverter.ToUInt16(frame, 1));
            Assert.Equal(DFParameters.DfFrequencyMsg, BitConverter.ToUInt16(frame, 3));
            Assert.Equal(145500000, BitConverter.ToInt32(frame, 5));
            // frame[1..^3] spans indexes 1 to 8, which hold the length, id and payload, so the
            // framing byte is outside the CRC and the CRC sits at indexes 9 and 10.
            Assert.Equal(CRCCalculator.CalcCRC(frame[1..^3]), BitConverter.ToUInt16(frame, 9));
            Assert.Equal(Constants.FramingCharacter2, frame[^1]);
        }

        [Fact]
        public async Task SerialPortBaudRateIsSentAsPowerOfTwoIndexAndOtherRatesAreRefused()
        {
            // A rate of 9600 goes out as 3 in byte 6 of the frame.
            Assert.Equal(3, DFCommandGenerator.SetSerialPortParameters(new DFParameters.SerialPortParameters { baudRate = 9600 }).CmdBytes[6]);
            // Each call runs on its own task with a five-second limit, so a call that neither
            // returns nor throws fails with a timeout instead of hanging; 600 and 115200 must
            // throw ArgumentOutOfRangeException.
            foreach (int baud in new[] { 600, 115200 })
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Task.Run(() =>
                    DFCommandGenerator.SetSerialPortParameters(new DFParameters.SerialPortParameters { baudRate = baud })).WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void KnownPointGivesMgrsAndUtmAndMgrsReadsBack()
        {
            // Easting 323479.93, northing 4306481.42 by the Krueger series, worked out apart from
            // this code.
            var point = new GeographicalLocation(38.889484, -77.035278);

            // MGRS keeps five whole digits of each coordinate within the 100 km square, cutting
            // off the rest: 323479.93 becomes 23479 and 4306481.42 becomes 06481. UTM instead
            // rounds the easting to 323480.
            Assert.Equal("18SUJ2347906481", point.ToString(GeographicalLocation.LocationFormat.MGRS));
            Assert.Equal("Zone 18S, 323480E, 4306481N", point.ToString(GeographicalLocation.LocationFormat.UTM));

            // The grid text holds whole metres only, so the read-back is compared to four decimals
            // of a degree.
            var back = GeographicalLocation.FromString("18SUJ2347906481", GeographicalLocation.LocationFormat.MGRS);
            Assert.Equal(38.889484, back.Latitude.Value, 4);
            Assert.Equal(-77.035278, back.Longitude.Value, 4);

            // A southern, eastern point must also survive the trip to MGRS and back.
            var south = GeographicalLocation.FromString(new GeographicalLocation(-33.8568, 151.2153).ToString(GeographicalLocation.LocationFormat.MGRS), GeographicalLocation.LocationFormat.MGRS);
            Assert.Equal(-33.8568, south.Latitude.Value, 4);
            Assert.Equal(151.2153, south.Longitude.Value, 4);
        }

        [Fact]
        public void DegreesMinutesTextWithWrongHemisphereLetterGivesNull()
        {
            Assert.NotNull(GeographicalLocation.FromString("N 59 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            // Only N or S is accepted before the latitude and E or W before the longitude; Q or X
            // makes FromString return null.
            Assert.Null(GeographicalLocation.FromString("Q 59 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            Assert.Null(GeographicalLocation.FromString("N 59 30 15.5, X 10 45 9", GeographicalLocation.LocationFormat.DMS));
        }

        [Fact]
        public void OutOfRangeOrUnreadableLocationIsRefusedAndSmallNegativeAngleKeepsItsSign()
        {
            var location = new GeographicalLocation();
            Assert.True(location.SetLocation("N 59 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            // Latitude 95 and longitude 185 are out of range, so SetLocation returns false and
            // keeps the first location, 59 + 30.5/60 = 59.508333.
            Assert.False(location.SetLocation("N 95 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            Assert.False(location.SetLocation("N 59 30 15.5, W 185 45 9", GeographicalLocation.LocationFormat.DMS));
            Assert.Equal(59.508333, location.Latitude.Value, 5);

            // The single-string constructor throws on bad text instead of returning a result.
            Assert.Throws<ArgumentException>(() => new GeographicalLocation("not a grid"));

            // -0.5 has zero whole degrees, and the sign is still expected in front of the 0 in
            // both formats.
            Assert.Equal("-0° 30' 0.00\"", new Angle(-0.5).ToString(Angle.AngleFormat.DMS));
            Assert.Equal("-0° 30.00'", new Angle(-0.5).ToString(Angle.AngleFormat.DM));
        }

        [Fact]
        public async Task AudioBufferCountsWhatItHoldsAcrossReadsHandOversAndThreads()
        {
            var buffer = new TimeTaggedAudioBuffer { QueueEnabled = true };
            buffer.Enqueue(new TimeTaggedAudio(new byte[10]));
            byte[] part = new byte[4];
            // A 4-byte read takes 4 of the item's 10 bytes, and the other 6 stay counted in Size,
            // while GetAudioSamples returns nothing.
            Assert.True(buffer.Read(ref part));
            Assert.Empty(buffer.GetAudioSamples());
            Assert.Equal(6, buffer.Size);
            byte[] rest = new byte[6];
            Assert.True(buffer.Read(ref rest));
            buffer.Enqueue(new TimeTaggedAudio(new byte[10]));
            // Size is 10, not 16, because the second read took the first item's last 6 bytes.
            Assert.Equal(10, buffer.Size);

            // ReadAll empties the buffer and clears ReadyToRead.
            Assert.Equal(10, buffer.ReadAll().Length);
            Assert.Equal(0, buffer.Size);
            Assert.False(buffer.ReadyToRead);

            // The barrier releases both writers together so that their 300000 enqueues each
            // overlap, and a total of 600000 shows the count lost none.
            using var together = new Barrier(2);
            await Task.WhenAll(Enumerable.Range(0, 2).Select(_ => Task.Run(() =>
            {
                together.SignalAndWait();
                for (int i = 0; i < 300000; i++) buffer.Enqueue(new TimeTaggedAudio(new byte[1]));
            })));
            Assert.Equal(600000, buffer.Size);
        }

        [Fact]
        public async Task InterceptHeaderReadsBackFromTheFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string audio = Path.Combine(dir, "intercept1.mp3");
            File.WriteAllBytes(audio, new byte[] { 0xFF, 0xFB, 0x90, 0x00, 1, 2, 3 });
            // Comments long enough that the tag takes more than 16384 bytes.
            string comments = "net check " + new string('x', 10000);
            var intercept = new Intercept { AudioFileName = audio, DirectionFinderSerialNumber = "DF6510-0042", Frequency = 146.52, Comments = comments };

            // Writes the tag in front of the audio, and the last seven bytes show that the audio
            // itself is unchanged.
            await DopplerDFLibrary.Utilities.AddHeadertoMP3File(intercept);

            // The library version is stored in the tag and read back, and the directory listing
            // builds each intercept from its file's tag.
            Assert.Equal(DirectionFinder.Version, DopplerDFLibrary.Utilities.ReadVersion(audio));
            Assert.Equal(comments, DopplerDFLibrary.Utilities.ReadIntercept(audio).Comments);
            var listed = Assert.Single(DopplerDFLibrary.Utilities.GetListOfInterceptsInDirectory(dir));
            Assert.Equal("DF6510-0042", listed.DirectionFinderSerialNumber);
            Assert.Equal(146.52, listed.Frequency);
            byte[] file = File.ReadAllBytes(audio);
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0x90, 0x00, 1, 2, 3 }, file[^7..]);
            // The ID3 size: four 7-bit groups counting the tag frames, which end one zero byte before the audio.
            Assert.Equal(file.Length - 7 - 11, (file[6] & 0x7F) << 21 | (file[7] & 0x7F) << 14 | (file[8] & 0x7F) << 7 | (file[9] & 0x7F));
            Directory.Delete(dir, true);
        }
    }
}
