/*
 * Tests DFManager's static unit discovery by sending UDP beacon and status packets from
 * UnitPackets and watching the reports FindDFsOnNetwork gives its progress sink. One test runs
 * with a DiscoverService built on the DopDFDiscover lock file and the other without one. Each test
 * subscribes to DFDiscoverTaskStopped and starts the search with a cancellation token. It resends
 * packets until a condition holds, then cancels and checks that the search returns true and the
 * stopped event fires. The Port9007 collection stops xUnit from running these tests at the same
 * time as others in that collection.
 */
using DopplerDFLibrary;

namespace Tests
{
    [Collection("Port9007")]
    public class DFManagerTests
    {
        static readonly byte[] Mac = { 0x00, 0x50, 0xC2, 0x00, 0x20, 0x02 };

        /// <summary>
        /// Takes FindDFsOnNetwork's reports as they come, on the reporting thread.
        /// </summary>
        class Reports : IProgress<DFIdentification>
        {
            /// <summary>
            /// Guarded by a lock because reports arrive on another thread while the test thread
            /// reads them.
            /// </summary>
            public readonly List<(string Address, bool Found)> Seen = new();
            public void Report(DFIdentification df) { lock (Seen) Seen.Add((df.IPAddressStr, df.Found)); }
            public int Count(string address, bool found) { lock (Seen) return Seen.Count(s => s == (address, found)); }
        }

        /// <summary>
        /// Checks the condition, then calls each and sleeps 200 ms until it holds, failing the test
        /// once the given seconds have passed; a condition already true sends nothing.
        /// </summary>
        static void WaitFor(Func<bool> condition, int seconds, Action each = null)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                each?.Invoke();
                Thread.Sleep(200);
            }
        }

        [Fact]
        public async Task ThroughTheServiceUnitIsFoundHandedOutOnceAndLost()
        {
            var reports = new Reports();
            var stopped = new TaskCompletionSource();
            // TrySetResult lets the event fire more than once without throwing.
            EventHandler onStopped = (s, e) => stopped.TrySetResult();
            DFManager.DFDiscoverTaskStopped += onStopped;
            using var cts = new CancellationTokenSource();
            Task<bool> search;
            byte[] ip = { 127, 0, 0, 1 };
            // The lock path is the one the ServiceController stub reads for a service named
            // DopDFDiscover.
            using (new DiscoverService(Path.Combine(Path.GetTempPath(), "DopDFDiscover.exe.lock")))
            {
                search = DFManager.FindDFsOnNetwork(cts.Token, reports);
                // Resends a beacon with command port 5005 and a status about every 200 ms, for up
                // to 20 s.
                WaitFor(() => reports.Count("127.0.0.1", true) > 0 && DFManager.DFCount == 1, 20, () => UnitPackets.Send(
                    UnitPackets.Beacon("Doppler DDF6280", ip, 5005, Mac),
                    UnitPackets.Status(ip, 38.5f, -77.25f, 3, 1, 0x28)));

                // The first call hands out the only unit and marks it Used, so the second call
                // gets null.
                var df = DFManager.GetAnUnusedDF();
                Assert.Equal("127.0.0.1", df.IPAddressStr);
                Assert.Equal(5005, df.IPort);
                Assert.True(df.Used);
                Assert.Null(DFManager.GetAnUnusedDF());

                // With no more packets sent, the unit must be reported lost exactly once and
                // dropped from the count.
                WaitFor(() => reports.Count("127.0.0.1", false) == 1, 15);
                Assert.Equal(0, DFManager.DFCount);

                cts.Cancel();
                Assert.True(await search.WaitAsync(TimeSpan.FromSeconds(5)));
                await stopped.Task.WaitAsync(TimeSpan.FromSeconds(1));
            }
            // The event is static, so the handler is removed before the next test subscribes its
            // own.
            DFManager.DFDiscoverTaskStopped -= onStopped;
        }

        [Fact]
        public async Task ListeningItselfUnitIsReportedOnceOnItsFirstStatus()
        {
            var reports = new Reports();
            var stopped = new TaskCompletionSource();
            EventHandler onStopped = (s, e) => stopped.TrySetResult();
            DFManager.DFDiscoverTaskStopped += onStopped;
            using var cts = new CancellationTokenSource();
            byte[] ip = { 127, 0, 0, 9 };
            var search = DFManager.FindDFsOnNetwork(cts.Token, reports);

            WaitFor(() => DFManager.DiscoveredDFs.ContainsKey("127.0.0.9"), 10, () => UnitPackets.Send(
                UnitPackets.Beacon("Doppler DDF6510", ip, 50009, Mac),
                UnitPackets.Beacon("Doppler DDF1234", new byte[] { 127, 0, 0, 10 }, 5010, Mac)));
            // A beacon alone gives no report.
            Assert.Empty(reports.Seen);
            Assert.False(DFManager.DiscoveredDFs.ContainsKey("127.0.0.10"));

            // Two identical statuses must still give a single report, as the check after the 300
            // ms pause confirms.
            UnitPackets.Send(UnitPackets.Status(ip, -33.5f, 151.25f, 3, 1, 0x38), UnitPackets.Status(ip, -33.5f, 151.25f, 3, 1, 0x38));
            WaitFor(() => reports.Count("127.0.0.9", true) == 1, 5);
            DFManager.DiscoveredDFs.TryGetValue("127.0.0.9", out var df);
            // The port comes from the beacon; position, receiver and the GPS and compass flags
            // come from the statuses.
            Assert.Equal(50009, df.IPort);
            Assert.Equal(-33.5f, df.Latitude);
            Assert.Equal(151.25f, df.Longitude);
            Assert.Equal(DFIdentification.ReceiverType.ICOM_R8600, df.Receiver);
            Assert.True(df.HasGPS && df.HasCompass);
            Thread.Sleep(300);
            Assert.Single(reports.Seen);

            // Its own listening notices the cancel when the next packet arrives.
            cts.Cancel();
            UnitPackets.Send(UnitPackets.Status(ip, -33.5f, 151.25f, 3, 1, 0x38));
            Assert.True(await search.WaitAsync(TimeSpan.FromSeconds(5)));
            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(1));
            // Removed so that later tests do not complete this test's TaskCompletionSource.
            DFManager.DFDiscoverTaskStopped -= onStopped;
        }
    }
}
