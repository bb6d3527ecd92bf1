/*
 * Each test builds a new DFParameters, passes Decode a message id with the raw bytes a unit would
 * send, and then checks the properties Decode filled in. Settings arrive as "id,value" records,
 * each ended by a carriage return. A bearing arrives as one comma-separated line. Serial
 * pass-through arrives as a channel byte followed by a text line, and channel 255 carries NMEA GPS
 * sentences. A receiver pass-through frame is read according to the receiver type that an earlier
 * settings record set. TimeKeeper is reached statically, so the clock the GPS test sets is not
 * tied to one DFParameters.
 */
using System.Text;
using DopplerDFLibrary;

namespace Tests
{
    /// <summary>
    /// What a unit sends, as DFParameters.Decode takes it: message id and payload.
    /// </summary>
    public class DFParametersTests
    {
        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        /// <summary>
        /// The channel byte comes first, then the sentence and a carriage return; channel 255 with
        /// "$GPVTG..." becomes 0xFF, the ASCII text, then '\r'.
        /// </summary>
        static byte[] PassThrough(byte channel, string line) => new[] { channel }.Concat(Ascii(line + "\r")).ToArray();

        /// <summary>
        /// Builds "$", the body, "*" and two uppercase hex digits of the XOR of every body
        /// character, which is the NMEA checksum form.
        /// </summary>
        static string WithChecksum(string body)
        {
            byte sum = 0;
            foreach (char c in body) sum ^= (byte)c;
            return "$" + body + "*" + sum.ToString("X2");
        }

        [Fact]
        public void SettingsMessageGivesSerialNumberVersionsFrequencyAndLogging()
        {
            var p = new DFParameters();

            Assert.True(p.Decode(DFParameters.DFSettingsMsg, Ascii("39,DF6510-0042\r14,2.1\r15,3.4\r20,145500000\r69,257\r1,2\r")));

            Assert.Equal("DF6510-0042", p.SerialNumber);
            Assert.Equal("2.1", p.HardwareVersion);
            Assert.Equal("3.4", p.SoftwareVersion);
            // Record 20 carries 145500000, which reads back as 145.5 once divided by a million.
            Assert.Equal(145.5, p.DfFrequency, 6);
            Assert.Equal(DirectionFinder.MemoryType.USB_MEMORY, p.LoggingMemory);
            Assert.Equal(DirectionFinder.DirectionFinderType.Mobile, p.DFLoggingType);
            Assert.Equal(500, p.SweepRateValue);
        }

        [Fact]
        public void BearingMessageWithDateTakesItsTimeAndWithoutDateTakesToday()
        {
            var p = new DFParameters();

            // The tenth field, 03/04/2025, is read month first and gives 4 March; 10:20:30.250
            // keeps its 250 milliseconds.
            p.Decode(0, Ascii("123.5,80,4,12,10:20:30.250,38.5,-77.25,90.0,146.52,03/04/2025"));
            Assert.Equal(123.5f, p.Bearing.Value);
            Assert.Equal(80, p.Bearing.RSSI);
            Assert.Equal(new DateTime(2025, 3, 4, 10, 20, 30, 250, DateTimeKind.Utc), p.Bearing.TimeUTC);
            Assert.Equal(-77.25, p.Bearing.Longitude);
            Assert.Equal(146.52, p.Bearing.Frequency);

            DateTime now = DateTime.UtcNow;
            string time = now.ToString("HH:mm:ss");
            // With no tenth field the date is the current UTC day, and the one-minute bound allows
            // for the time between taking now and decoding.
            p.Decode(0, Ascii($"200.0,70,2,5,{time},38.5,-77.25,90.0,146.52"));
            Assert.Equal(time, p.Bearing.TimeUTC.ToString("HH:mm:ss"));
            Assert.True(Math.Abs((p.Bearing.TimeUTC - now).TotalMinutes) < 1);
        }

        /// <summary>
        /// Also TimeKeeper: it is fed only here, by the GGA and RMC sentences' UTC time.
        /// </summary>
        [Fact]
        public void GpsSentencesOnChannel255GivePositionHeadingSpeedAndClock()
        {
            var p = new DFParameters();
            // A GPS time one hour ahead: the first three GPS times are discarded, the fourth sets
            // the clock.
            DateTime gps = DateTime.UtcNow.AddHours(1);
            // With the fixed "*00" the sentence is not applied, so Latitude stays at 100, the
            // value a new DFParameters holds.
            p.Decode(DFParameters.SerialPassThroughMsg, PassThrough(255, "$" + $"GPGGA,{gps:HHmmss},4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*00"));
            Assert.Equal(100, p.Latitude);

            p.Decode(DFParameters.SerialPassThroughMsg, PassThrough(255, WithChecksum($"GPGGA,{gps:HHmmss},4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,")));
            // Positions are degrees and minutes: 4807.038 gives 48 + 7.038/60 = 48.1173, and
            // 01131.000 gives 11 + 31/60 = 11.516667.
            Assert.Equal(48.1173, p.Latitude, 4);
            Assert.Equal(11.516667, p.Longitude, 5);
            // GPSQuality takes the 08 field, not the 1 before it.
            Assert.Equal(8, p.GPSQuality);
            Assert.Equal(545.4, p.Altitude);

            // Heading comes from the true track, 054.7, and Speed from the K field, 010.2, not
            // from the knots field 005.5.
            p.Decode(DFParameters.SerialPassThroughMsg, PassThrough(255, WithChecksum("GPVTG,054.7,T,034.4,M,005.5,N,010.2,K")));
            Assert.Equal(54.7, p.Heading);
            Assert.Equal(10.2, p.Speed);

            string rmc = WithChecksum($"GPRMC,{gps:HHmmss},A,3330.000,S,07030.000,W,010.0,200.0,{gps:ddMMyy},003.1,W");
            // RMC is sent twice here, and with the checksummed GGA above that makes three GPS
            // times, all discarded, so the clock still matches the system clock.
            for (int i = 0; i < 2; i++) p.Decode(DFParameters.SerialPassThroughMsg, PassThrough(255, rmc));
            Assert.True(Math.Abs((TimeKeeper.UtcNow - DateTime.UtcNow).TotalSeconds) < 1);
            // South and west make the values negative: 3330.000 S gives -(33 + 30/60) = -33.5, and
            // a speed of 010.0 knots becomes 10 × 1.852 = 18.52.
            Assert.Equal(-33.5, p.Latitude, 6);
            Assert.Equal(-70.5, p.Longitude, 6);
            Assert.Equal(200.0, p.Heading);
            Assert.Equal(18.52, p.Speed, 6);

            // This fourth GPS time sets TimeKeeper, which now reads about one hour ahead of the
            // system clock.
            p.Decode(DFParameters.SerialPassThroughMsg, PassThrough(255, rmc));
            Assert.True(Math.Abs((TimeKeeper.UtcNow - gps).TotalSeconds) < 2);
        }

        [Fact]
        public void FirstReportOfTheStartingReceiverClearsScanAndSearch()
        {
            var p = new DFParameters();
            p.Decode(DFParameters.DFSettingsMsg, Ascii("6,0\r"));
            Assert.False(p.ReceiverInUseSupportsScanAndSearch);
        }

        [Fact]
        public void IcomR8600FrequencyReplySetsRxFrequency()
        {
            var p = new DFParameters();
            // Record 6 with value 8 selects the receiver whose reply format the next frame is read
            // in.
            p.Decode(DFParameters.DFSettingsMsg, Ascii("6,8\r"));

            // The five bytes before the closing 0xFD are the same BCD value as in the BCDToBinary
            // test, 145500000, so RxFrequency becomes 145.5.
            p.Decode(DFParameters.ReceiverPassThroughMsg, new byte[] { 0xFE, 0xFE, 0xE0, 0x96, 0x03, 0x00, 0x00, 0x50, 0x45, 0x01, 0xFD });

            Assert.Equal(145.5, p.RxFrequency, 6);
        }
    }
}
