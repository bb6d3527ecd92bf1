/*
 * Runs DirectionFinder against a TCP peer on loopback. A simulated unit serves the normal connect,
 * settings and shutdown exchange, and bare listeners stand in for the failures.
 * StartDirectionFinder must return false both when nothing accepts the connection and when the
 * only reply fails its CRC.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DopplerDFLibrary;

namespace Tests
{
    public class DirectionFinderTests
    {
        [Fact]
        public async Task ConnectsReadsSerialNumberAndShutsUnitDown()
        {
            var unit = new DFDevice.Unit("DF6510-0777", 0, 38.5f, -77.25f);
            unit.Start();

            var df = new DirectionFinder("127.0.0.1", unit.Port);
            // Starting requests settings and takes the serial number from the unit's reply.
            Assert.True(await df.StartDirectionFinder());
            Assert.Equal("DF6510-0777", df.SerialNumber);

            df.ShutdownDF();
            await unit.ShutdownReceived.WaitAsync(TimeSpan.FromSeconds(5));
            // The unit records commands in the order they arrive, so exactly the settings request
            // and then the shutdown must have reached it.
            Assert.Equal(new[] { DFParameters.DFSettingsMsg, DFParameters.ShutDownDFMsg }, unit.ReceivedCommands);
        }

        /// <summary>
        /// The second unit answers the settings request only with a frame whose CRC is wrong.
        /// </summary>
        [Fact]
        public async Task NoListenerOrNoValidAnswerGivesFalse()
        {
            // Binding port 0 yields a free port, and stopping the listener leaves nothing on it,
            // so the connect is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.False(await new DirectionFinder("127.0.0.1", port).StartDirectionFinder());

            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            _ = Task.Run(async () =>
            {
                using var c = await silent.AcceptTcpClientAsync();
                // A command with no payload is 8 bytes: a framing byte, a 2-byte length, a 2-byte
                // id, a 2-byte CRC and a framing byte.
                await c.GetStream().ReadExactlyAsync(new byte[8]);
                byte[] reply = DFCommandGenerator.MakeDFCmd(DFParameters.DFSettingsMsg);
                // Index 5 is the first CRC byte, so the reply keeps its framing and id but fails
                // the CRC check.
                reply[5] ^= 0xFF;
                await c.GetStream().WriteAsync(reply);
                // The socket stays open, so StartDirectionFinder has to give up on its own, which
                // the elapsed-time check requires to take at least two seconds.
                await Task.Delay(5000);
            });
            var watch = Stopwatch.StartNew();
            Assert.False(await new DirectionFinder("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port).StartDirectionFinder());
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2));
            silent.Stop();
        }
    }
}
