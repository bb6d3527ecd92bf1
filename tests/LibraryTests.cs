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
            Assert.Equal(0xBB3Du, CRCCalculator.CalcCRC(Encoding.ASCII.GetBytes("123456789")));

            byte[] frame = DFCommandGenerator.MakeFrequencyCommand(145.5).CmdBytes;

            Assert.Equal(12, frame.Length);
            Assert.Equal(Constants.FramingCharacter1, frame[0]);
            Assert.Equal(6, BitConverter.ToUInt16(frame, 1));
            Assert.Equal(DFParameters.DfFrequencyMsg, BitConverter.ToUInt16(frame, 3));
            Assert.Equal(145500000, BitConverter.ToInt32(frame, 5));
            Assert.Equal(CRCCalculator.CalcCRC(frame[1..^3]), BitConverter.ToUInt16(frame, 9));
            Assert.Equal(Constants.FramingCharacter2, frame[^1]);
        }

        [Fact]
        public void KnownPointGivesMgrsAndUtmAndMgrsReadsBack()
        {
            // Easting 323479.93, northing 4306481.42 by the Krueger series, worked out apart from
            // this code.
            var point = new GeographicalLocation(38.889484, -77.035278);

            Assert.Equal("18SUJ2347906481", point.ToString(GeographicalLocation.LocationFormat.MGRS));
            Assert.Equal("Zone 18S, 323480E, 4306481N", point.ToString(GeographicalLocation.LocationFormat.UTM));

            var back = GeographicalLocation.FromString("18SUJ2347906481", GeographicalLocation.LocationFormat.MGRS);
            Assert.Equal(38.889484, back.Latitude.Value, 4);
            Assert.Equal(-77.035278, back.Longitude.Value, 4);

            var south = GeographicalLocation.FromString(new GeographicalLocation(-33.8568, 151.2153).ToString(GeographicalLocation.LocationFormat.MGRS), GeographicalLocation.LocationFormat.MGRS);
            Assert.Equal(-33.8568, south.Latitude.Value, 4);
            Assert.Equal(151.2153, south.Longitude.Value, 4);
        }

        [Fact]
        public void DegreesMinutesTextWithWrongHemisphereLetterGivesNull()
        {
            Assert.NotNull(GeographicalLocation.FromString("N 59 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            Assert.Null(GeographicalLocation.FromString("Q 59 30.5, E 10 45.25", GeographicalLocation.LocationFormat.DM));
            Assert.Null(GeographicalLocation.FromString("N 59 30 15.5, X 10 45 9", GeographicalLocation.LocationFormat.DMS));
        }

        [Fact]
        public async Task InterceptHeaderReadsBackFromTheFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string audio = Path.Combine(dir, "intercept1.mp3");
            File.WriteAllBytes(audio, new byte[] { 0xFF, 0xFB, 0x90, 0x00, 1, 2, 3 });
            var intercept = new Intercept { AudioFileName = audio, DirectionFinderSerialNumber = "DF6510-0042", Frequency = 146.52, Comments = "net check" };

            await DopplerDFLibrary.Utilities.AddHeadertoMP3File(intercept);

            Assert.Equal(DirectionFinder.Version, DopplerDFLibrary.Utilities.ReadVersion(audio));
            Assert.Equal("net check", DopplerDFLibrary.Utilities.ReadIntercept(audio).Comments);
            var listed = Assert.Single(DopplerDFLibrary.Utilities.GetListOfInterceptsInDirectory(dir));
            Assert.Equal("DF6510-0042", listed.DirectionFinderSerialNumber);
            Assert.Equal(146.52, listed.Frequency);
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0x90, 0x00, 1, 2, 3 }, File.ReadAllBytes(audio)[^7..]);
            Directory.Delete(dir, true);
        }
    }
}
