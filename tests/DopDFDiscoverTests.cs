/*
 * Starts the DopDFDiscover service, sends it unit packets on UDP 9007 and reads its JSON list of
 * units through the named pipe. The first test checks which packets produce an entry, how a status
 * packet fills that entry in, and that a unit which stops beaconing leaves the list. The second
 * test checks that the pipe keeps answering while a stream of new units arrives.
 */
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Both tests start their own service on the same port and pipe, and this collection runs them
    /// one after the other.
    /// </summary>
    [Collection("Port9007")]
    public class DopDFDiscoverTests
    {
        static readonly byte[] Mac = { 0x00, 0xC0, 0x4E, 0x01, 0x02, 0x03 };

        [Fact]
        public void ServiceListsBeaconingUnitOnPipeAndDropsItWhenSilent()
        {
            using var service = new DiscoverService(Path.Combine(Path.GetTempPath(), "dopdfdiscover-test.lock"));
            byte[] ip = { 127, 0, 0, 1 };
            JArray units = null;
            var until = DateTime.Now.AddSeconds(20);
            // Packets are resent every 300 ms for up to 20 seconds because the service may not be
            // listening yet. The loop ends once the status packet's version has been merged into
            // the entry.
            while (DateTime.Now < until)
            {
                UnitPackets.Send(
                    UnitPackets.Beacon("Doppler DDF6510", ip, 50001, Mac),
                    UnitPackets.Status(ip, 38.5f, -77.25f, 2, 7, 0x18),
                    UnitPackets.Beacon("Doppler DDF9999", new byte[] { 127, 0, 0, 2 }, 5002, Mac),
                    UnitPackets.Beacon("Doppler DDF6510", new byte[] { 127, 0, 0, 3 }, 5003, Mac)[..26]);
                string json = UnitPackets.ReadPipe();
                if (!string.IsNullOrEmpty(json))
                {
                    units = JArray.Parse(json);
                    if ((string)units[0]["Version"] == "2.7") break;
                }
                Thread.Sleep(300);
            }

            Assert.NotNull(units);
            var unit = Assert.Single(units);
            Assert.Equal("Doppler DDF6510", (string)unit["DFModel"]);
            Assert.Equal("127.0.0.1", (string)unit["IPAddressStr"]);
            Assert.Equal(50001, (int)unit["IPort"]);
            Assert.Equal("00-C0-4E-01-02-03", (string)unit["MacAdddress"]);
            Assert.Equal("2.7", (string)unit["Version"]);
            Assert.Equal(38.5f, (float)unit["Latitude"]);
            // Status flags 0x18 must give Receiver 8, HasGPS true and HasCompass false.
            Assert.Equal(8, (int)unit["Receiver"]);
            Assert.True((bool)unit["HasGPS"]);
            Assert.False((bool)unit["HasCompass"]);
            Assert.True((bool)unit["Found"]);

            // After 6.5 seconds with no packets the unit must be gone, and the pipe still answers,
            // with an empty string rather than the null ReadPipe returns when nothing connects.
            Thread.Sleep(6500);
            Assert.Equal(string.Empty, UnitPackets.ReadPipe());
        }

        [Fact]
        public async Task PipeAnswersWhileNewUnitsArrive()
        {
            using var service = new DiscoverService(Path.Combine(Path.GetTempPath(), "dopdfdiscover-test.lock"));
            using var flood = new CancellationTokenSource();
            var sender = Task.Run(() =>
            {
                for (int n = 0; !flood.IsCancellationRequested; n++)
                {
                    // Each beacon gets a new 10.x.y.z address from the low 24 bits of n, so every
                    // packet is a new unit to the service.
                    UnitPackets.Send(UnitPackets.Beacon("Doppler DDF6510", new byte[] { 10, (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 5001, Mac));
                    Thread.Sleep(1);
                }
            });
            var until = DateTime.Now.AddSeconds(20);
            // Reads are spaced, as the service's clients space them: a read right after another
            // can reach the pipe the service is closing.
            do { Assert.True(DateTime.Now < until, "no unit listed"); Thread.Sleep(300); } while (string.IsNullOrEmpty(UnitPackets.ReadPipe()));
            // Twenty more reads, 300 ms apart, must each return a non-empty list while the flood
            // goes on.
            for (int read = 0; read < 20; read++)
            {
                Thread.Sleep(300);
                Assert.False(string.IsNullOrEmpty(UnitPackets.ReadPipe()), $"read {read} got nothing");
            }
            flood.Cancel();
            await sender;
        }
    }
}
