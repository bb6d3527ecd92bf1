using System.IO;
using System.Net.Sockets;

namespace DopplerDFLibrary
{
    /// <summary>
    /// One direction-finder unit, reached over TCP on the command port its identity beacon
    /// announces. Commands go out as DFCommandGenerator frames; every frame that comes back is
    /// handed to this unit's DFParameters.
    /// </summary>
    public class DirectionFinder
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Where the unit logs its intercepts.
        /// </summary>
        public enum MemoryType { SD_CARD, USB_MEMORY, NO_LOG }

        /// <summary>
        /// Sent to the unit as a byte and read back from it the same way.
        /// </summary>
        public enum DirectionFinderType : byte { Fixed, Mobile }

        /// <summary>
        /// This library's version, written into the XVER tag of intercept files.
        /// </summary>
        public static string Version { get; } = typeof(DirectionFinder).Assembly.GetName().Version.ToString();

        private readonly string ipAddress;
        private readonly int port;
        private readonly DFParameters dfParameters = new DFParameters();
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// The command waiting for its answer; the reader marks it answered once.
        /// </summary>
        private SendMessage pending;

        public DirectionFinder(string ipAddress, int port)
        {
            this.ipAddress = ipAddress;
            this.port = port;
        }

        public string SerialNumber => dfParameters.SerialNumber;

        /// <summary>
        /// Connects, starts reading the unit's frames and asks for its settings. True when the
        /// settings came back; false when the connection fails or no answer comes in time.
        /// </summary>
        public async Task<bool> StartDirectionFinder()
        {
            SendMessage settings = DFCommandGenerator.GetDFSettings();
            client = new TcpClient();
            try
            {
                using (var cts = new CancellationTokenSource(settings.MaxWaitTime))
                {
                    await client.ConnectAsync(ipAddress, port, cts.Token);
                }
                stream = client.GetStream();
            }
            catch (Exception ex)
            {
                log.Info("Unable to connect to DF on " + ipAddress + ":" + port, ex);
                client.Dispose();
                return false;
            }

            _ = Task.Run(ReadFrames);
            return await SendAndWait(settings);
        }

        /// <summary>
        /// Sends the shutdown command, which takes the unit into its flash loader, and closes the
        /// connection.
        /// </summary>
        public void ShutdownDF()
        {
            try
            {
                stream?.Write(DFCommandGenerator.ShutDownDFCommand().CmdBytes);
            }
            catch (Exception ex)
            {
                log.Info("Shutdown command not sent to " + ipAddress, ex);
            }
            client?.Close();
        }

        /// <summary>
        /// Sends the command and resends it as its TimeToSend says until the reader marks it
        /// answered; false once its tries are used up.
        /// </summary>
        private async Task<bool> SendAndWait(SendMessage msg)
        {
            pending = msg;
            try
            {
                while (true)
                {
                    bool? send = msg.TimeToSend;
                    if (send == null) return false;
                    if (send == true) await stream.WriteAsync(msg.CmdBytes);
                    if (await msg.ReceivedEvent.WaitAsync(100)) return true;
                }
            }
            catch (Exception ex)
            {
                log.Info("Command to " + ipAddress + " failed", ex);
                return false;
            }
            finally
            {
                Interlocked.CompareExchange(ref pending, null, msg);
            }
        }

        /// <summary>
        /// Reads frames as MakeDFCmd writes them: framing byte, 16-bit length (id and payload),
        /// 16-bit id, payload, 16-bit CRC, framing byte. A frame with a wrong CRC or closing byte
        /// is dropped. Ends when the connection closes.
        /// </summary>
        private async Task ReadFrames()
        {
            byte[] one = new byte[1];
            byte[] header = new byte[2];
            try
            {
                while (true)
                {
                    await stream.ReadExactlyAsync(one);
                    if (one[0] != Constants.FramingCharacter1) continue;
                    await stream.ReadExactlyAsync(header);
                    int length = header[0] | (header[1] << 8);
                    if (length < 2) continue;
                    byte[] frame = new byte[length + 5];
                    header.CopyTo(frame, 0);
                    await stream.ReadExactlyAsync(frame, 2, length + 3);

                    uint crc = (uint)(frame[length + 2] | (frame[length + 3] << 8));
                    if (frame[length + 4] != Constants.FramingCharacter2 || CRCCalculator.CalcCRC(frame, 0, (uint)length + 1) != crc)
                    {
                        log.Info("Frame with bad CRC dropped from " + ipAddress);
                        continue;
                    }

                    var message = new ReceivedMessage { MessageID = frame[2] | (frame[3] << 8), MessageBytes = frame[4..(length + 2)] };
                    dfParameters.Decode(message.MessageID, message.MessageBytes);

                    SendMessage answered = pending;
                    if (answered != null && answered.CmdId == message.MessageID &&
                        Interlocked.CompareExchange(ref pending, null, answered) == answered)
                    {
                        answered.ResponseReceived = true;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                log.Info("Connection to " + ipAddress + " closed");
            }
        }
    }
}
