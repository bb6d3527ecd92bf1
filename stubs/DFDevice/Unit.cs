// STAND-IN for a direction-finder unit (a device, not rebuilt here). Written from the library's
// callers and decoders: it beacons its identity and status to UDP 9007 as DopDFDiscover and
// DFManager read them, and answers framed commands on its TCP command port as DirectionFinder
// sends them. It answers the settings and serial number requests and stops on shutdown; other
// commands are only printed.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DFDevice
{
    public class Unit
    {
        /// <summary>
        /// The frame's opening and closing bytes, the same as DopplerDFLibrary's Constants.
        /// </summary>
        private const byte FramingCharacter1 = 0x02;
        private const byte FramingCharacter2 = 0x03;
        private const int SettingsRequest = 19;
        private const int SerialNumberRequest = 39;
        private const int Shutdown = 255;
        private const string Model = "Doppler DDF6510";
        private const string HardwareVersion = "1.0";
        private const string SoftwareVersion = "3.0";
        private const int FrequencyHz = 146520000;
        /// <summary>
        /// Receiver 5 (AOR SR2200) in the low nibble, GPS present (0x10).
        /// </summary>
        private const byte Flags = 0x15;

        private static readonly byte[] Address = { 127, 0, 0, 1 };
        private readonly byte[] mac = { 0x00, 0x50, 0xC2, 0x00, 0x10, 0x01 };
        private readonly TcpListener listener;
        private readonly TaskCompletionSource shutdown = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Unit(string serialNumber, int port, float latitude, float longitude)
        {
            SerialNumber = serialNumber;
            Latitude = latitude;
            Longitude = longitude;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string SerialNumber { get; }
        public float Latitude { get; }
        public float Longitude { get; }
        /// <summary>
        /// The command port; the one the system chose when the unit was made with port 0.
        /// </summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public ConcurrentQueue<int> ReceivedCommands { get; } = new();
        /// <summary>
        /// Completes when the shutdown command arrives.
        /// </summary>
        public Task ShutdownReceived => shutdown.Task;

        /// <summary>
        /// Starts listening on the command port and serving each connection.
        /// </summary>
        public void Start()
        {
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (!shutdown.Task.IsCompleted)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        /// <summary>
        /// Sends the identity beacon and the status report to UDP 127.0.0.1:9007 once a second
        /// until shutdown.
        /// </summary>
        public async Task BeaconAsync()
        {
            using var udp = new UdpClient();
            while (!shutdown.Task.IsCompleted)
            {
                byte[] beacon = new byte[27];
                Encoding.ASCII.GetBytes(Model, 0, 15, beacon, 0);
                for (int i = 0; i < 4; i++) beacon[15 + i] = Address[3 - i];
                BitConverter.GetBytes((short)Port).CopyTo(beacon, 19);
                mac.CopyTo(beacon, 21);

                byte[] status = new byte[20];
                for (int i = 0; i < 4; i++) status[i] = Address[3 - i];
                BitConverter.GetBytes(Latitude).CopyTo(status, 4);
                BitConverter.GetBytes(Longitude).CopyTo(status, 8);
                status[13] = 3;
                status[14] = 0;
                status[15] = Flags;

                await udp.SendAsync(beacon, beacon.Length, "127.0.0.1", 9007);
                await udp.SendAsync(status, status.Length, "127.0.0.1", 9007);
                await Task.WhenAny(shutdown.Task, Task.Delay(1000));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] one = new byte[1];
                try
                {
                    while (true)
                    {
                        await stream.ReadExactlyAsync(one);
                        if (one[0] != FramingCharacter1) continue;
                        byte[] lengthBytes = new byte[2];
                        await stream.ReadExactlyAsync(lengthBytes);
                        int length = lengthBytes[0] | (lengthBytes[1] << 8);
                        byte[] rest = new byte[length + 3];
                        await stream.ReadExactlyAsync(rest);
                        byte[] covered = lengthBytes.Concat(rest.Take(length)).ToArray();
                        if (rest[^1] != FramingCharacter2 || Crc16Arc(covered) != (rest[length] | (rest[length + 1] << 8))) continue;

                        int id = rest[0] | (rest[1] << 8);
                        ReceivedCommands.Enqueue(id);
                        Console.WriteLine($"Command {id} received");
                        switch (id)
                        {
                            case SettingsRequest:
                                string settings = $"39,{SerialNumber}\r14,{HardwareVersion}\r15,{SoftwareVersion}\r20,{FrequencyHz}\r6,{Flags & 0x0F}\r";
                                await stream.WriteAsync(Frame(SettingsRequest, Encoding.ASCII.GetBytes(settings)));
                                break;
                            case SerialNumberRequest:
                                await stream.WriteAsync(Frame(SerialNumberRequest, Encoding.ASCII.GetBytes(SerialNumber)));
                                break;
                            case Shutdown:
                                Console.WriteLine("Shutting down");
                                shutdown.TrySetResult();
                                listener.Stop();
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// framing, length (id and payload), id, payload, CRC over length to payload, framing.
        /// </summary>
        private static byte[] Frame(int id, byte[] payload)
        {
            int length = payload.Length + 2;
            var body = new List<byte> { (byte)length, (byte)(length >> 8), (byte)id, (byte)(id >> 8) };
            body.AddRange(payload);
            ushort crc = Crc16Arc(body.ToArray());
            return new[] { FramingCharacter1 }.Concat(body).Concat(new[] { (byte)crc, (byte)(crc >> 8), FramingCharacter2 }).ToArray();
        }

        /// <summary>
        /// CRC-16/ARC: polynomial 0x8005 reflected (0xA001), initial value 0, no final XOR.
        /// </summary>
        private static ushort Crc16Arc(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
