/*
 * Keeps a shared registry of DF units, keyed by IP address string, and fills it from one of two
 * sources chosen at start. FindDFsOnNetwork starts DiscoverDFsOnNetwork and awaits it until it is
 * cancelled or fails, then raises DFDiscoverTaskStopped. When a service named DopDFDiscover is
 * installed, the registry is synced about once a second from a JSON list read over a named pipe.
 * Otherwise UDP packets on port 9007 are parsed directly. Callers then take units with
 * GetAnUnusedDF, which hands out only units marked found and not yet used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;

namespace DopplerDFLibrary
{
    public static class DFManager
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both discovery paths add entries here, keyed by IPAddressStr, and the pipe path also
        /// removes entries that are missing from the latest list.
        /// </summary>
        private static ObservableConcurrentDictionary<string, DFIdentification> discoveredDFs = new();
        public static ObservableConcurrentDictionary<string, DFIdentification> DiscoveredDFs => discoveredDFs;

        public static event EventHandler DFDiscoverTaskStopped;

        /// <summary>
        /// Takes the first entry, in dictionary enumeration order, that is found and not yet used.
        /// It marks that entry used before returning it, so later calls skip it. Returns null when
        /// no entry qualifies.
        /// </summary>
        public static DFIdentification GetAnUnusedDF()
        {
            foreach (var (_, df) in discoveredDFs)
            {
                if (!df.Used && df.Found)
                {
                    df.Used = true;
                    return df;
                }
            }
            return null;
        }

        public static void ReturnDFToPool(DFParameters dfParm)
        {
            dfParm.InUse = false;
        }

        public static int DFCount => discoveredDFs.Count();

        /// <summary>
        /// Returns true once a discovery task was created and has ended, whether by cancellation,
        /// fault or completion. Returns false only when DiscoverDFsOnNetwork threw before handing
        /// back a task, for example when the service list could not be read.
        /// </summary>
        public static async Task<bool> FindDFsOnNetwork(CancellationToken ct, IProgress<DFIdentification> dfFoundFunc)
        {
            Task discoverDFTask = null;

            try
            {
                log.Info("Discover DF Task Started");

                discoverDFTask = DiscoverDFsOnNetwork(ct,dfFoundFunc);

                await discoverDFTask;
            }
            catch (OperationCanceledException)
            {
                log.Info("Discover DF Task Canceled by caller");
            }
            catch (Exception ex)
            {
                log.Info("Discover DF Task Exception", ex);
            }

            // Control reaches this point after a cancellation or a fault too, because both are
            // caught above. IsCompleted is true in all those cases, so both log lines can fire for
            // a faulted task.
            if (discoverDFTask != null)
            {
                if (discoverDFTask.IsCompleted) log.Info("Discover DF Task Complete");
                if (discoverDFTask.IsFaulted) log.Info("Discover DF Task Faulted");

                // The sender is null because the class is static.
                DFDiscoverTaskStopped?.Invoke(null, new EventArgs());

                return true;
            }
            else
            {
                log.Error("DF Discover Task unable to start");
                return false;
            }
        }

        /// <summary>
        /// Chooses the source by whether the DopDFDiscover service is installed, not by whether it
        /// is running. A stopped service shows up as pipe connection failures, which are retried
        /// every second.
        /// </summary>
        private static Task DiscoverDFsOnNetwork(CancellationToken ct, IProgress<DFIdentification> dfFoundFunc)
        {
            ServiceController[] services = ServiceController.GetServices();

            bool dfServiceFound = false;
            foreach (ServiceController sc in services)
            {
                if (sc.ServiceName == "DopDFDiscover")
                {
                    dfServiceFound = true;
                    break;
                }
            }

            if (dfServiceFound)
            {
                async Task SearchPipeForDFs()
                {

                    while (true)
                    {

                        // Cancellation is checked only here, at the top of each poll. The delay
                        // below does not take the token, so a stop can wait through a connect
                        // timeout plus the delay.
                        ct.ThrowIfCancellationRequested();

                        var isServiceRunning = false;
                        using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "DopDiscoverPipe", PipeDirection.In))
                        {
                            try
                            {
                                // Waits up to 1000 ms. A timeout or any other failure is treated
                                // as the service not running, and the loop tries again after the
                                // delay.
                                pipe.Connect(1000);
                                isServiceRunning = true;
                            }
                            catch
                            {
                                isServiceRunning = false;
                            }

                            try
                            {

                                if (isServiceRunning)
                                {
                                    using var reader = new StreamReader(pipe);

                                    // The pipe is opened for reading only, so the message is
                                    // everything the server writes before it closes its end.
                                    var msg = reader.ReadToEnd();

                                    var dfs = JsonConvert.DeserializeObject<List<DFIdentification>>(msg);

                                    // Iterates a snapshot copy so entries can be removed inside
                                    // the loop. A null result makes every known unit count as
                                    // gone: each is removed, marked not found and reported.
                                    foreach (DFIdentification dfI in discoveredDFs.Values.ToList())
                                    {
                                        if (dfs == null || dfs.FirstOrDefault(q => dfI.IPAddressStr == q.IPAddressStr) == null)
                                        {
                                            discoveredDFs.TryRemove(dfI.IPAddressStr, out _);
                                            dfI.Found = false;
                                            dfFoundFunc?.Report(dfI);
                                        }
                                    }

                                    if (dfs != null)
                                    {
                                        foreach (DFIdentification df in dfs)
                                        {
                                            // TryAdd keeps an existing entry for the same address,
                                            // so only units new to this poll are reported. Changed
                                            // fields on a unit that is already known are not
                                            // picked up.
                                            if (discoveredDFs.TryAdd(df.IPAddressStr, df))
                                            {
                                                dfFoundFunc?.Report(df);
                                            }
                                        }
                                    }
                                }

                            }
                            catch { }
                        }

                        await Task.Delay(1000);
                    }
                }

                // If ct is already cancelled, Task.Run returns a cancelled task without running
                // the loop.
                return Task.Run(SearchPipeForDFs, ct);
            }
            else
            {
                void SearchForDFs()
                {
                    IPEndPoint ipFrom = new(IPAddress.Any, 0);
                    // One instance is filled per announcement and replaced only after it is
                    // stored. When the address is already known, the instance is reused and
                    // overwritten by the next packet.
                    DFIdentification dfI = new DFIdentification();

                    UdpClient listener;

                    try
                    {
                        listener = new UdpClient(9007);
                    }
                    catch (Exception)
                    {
                        // The task faults, so the caller's log shows the port could not be bound.
                        throw;
                    }

                    while (true)
                    {
                        // Receive blocks until a packet arrives, so a cancel request is seen only
                        // after the next datagram. Closing the listener first frees the port
                        // before the cancellation exception ends the task.
                        if (ct.IsCancellationRequested) listener.Close();

                        ct.ThrowIfCancellationRequested();

                        byte[] bytes = listener.Receive(ref ipFrom);

                        // A 27-byte announcement holds a 15-byte ASCII model name, 4 address bytes
                        // stored low to high, a 2-byte port and a 6-byte MAC.
                        if (bytes.Length == 27)
                        {
                            dfI.DFModel = Encoding.ASCII.GetString(bytes, 0, 15);
                            if ((dfI.DFModel != "Doppler DDF6510") && (dfI.DFModel != "Doppler DDF6280")) continue;

                            // The address bytes are reversed: bytes 15..18 holding 100,1,168,192
                            // give 192.168.1.100.
                            dfI.IPAddressStr = bytes[18] + "." + bytes[17] + "." + bytes[16] + "." + bytes[15];
                            // Read unsigned with machine byte order from bytes 19..20, so the same wire
                            // bytes give different values on big- and little-endian hosts.
                            dfI.IPort = BitConverter.ToUInt16(bytes, 19);
                            // Formats the MAC as six upper-case hex pairs, for example
                            // 00-1A-2B-3C-4D-5E.
                            dfI.MacAdddress = bytes[21].ToString("X2") + "-" + bytes[22].ToString("X2") + "-" + bytes[23].ToString("X2") + "-" + bytes[24].ToString("X2") + "-" + bytes[25].ToString("X2") + "-" + bytes[26].ToString("X2");

                            if (IPAddress.TryParse(dfI.IPAddressStr, out _))
                            {
                                // Search for DF already in collection
                                if (!discoveredDFs.ContainsKey(dfI.IPAddressStr))
                                {
                                    if (discoveredDFs.TryAdd(dfI.IPAddressStr, dfI))
                                    {
                                        log.Info("Found new DF on " + dfI.IPAddressStr);
                                    }

                                    dfI = new DFIdentification();
                                }
                            }
                        }
                        else if (bytes.Length == 20)
                        {
                            // A 20-byte status packet belongs to a unit that was already
                            // announced. Its address is in bytes 0..3. The lookup tries the
                            // reversed order used by announcements first and then wire order, so
                            // either byte order finds the entry.
                            var ipAddress = bytes[3] + "." + bytes[2] + "." + bytes[1] + "." + bytes[0];
                            var sReverseIPAddress = bytes[0] + "." + bytes[1] + "." + bytes[2] + "." + bytes[3];

                            if (!IPAddress.TryParse(ipAddress, out _))
                            {
                                if (!IPAddress.TryParse(sReverseIPAddress, out _)) continue;
                            }

                            DFIdentification newDfI = null;
                            if (discoveredDFs.TryGetValue(ipAddress, out DFIdentification a))
                            {
                                newDfI = a;
                            }
                            else
                            {
                                if (discoveredDFs.TryGetValue(sReverseIPAddress, out DFIdentification b))
                                {
                                    newDfI = b;
                                }
                            }
                            if (newDfI != null)
                            {
                                // Latitude and longitude are 4-byte floats at offsets 4 and 8,
                                // read in machine byte order.
                                newDfI.Latitude = BitConverter.ToSingle(bytes, 4);
                                newDfI.Longitude = BitConverter.ToSingle(bytes, 8);
                                // Byte 15 packs flags: the low nibble is the receiver type, bit
                                // 0x10 means GPS and bit 0x20 means compass. For example, 0x35
                                // gives type 5 with both GPS and compass.
                                newDfI.Receiver = (DFIdentification.ReceiverType)(bytes[15] & 0x0F);
                                newDfI.HasGPS = (bytes[15] & 0x10) > 0;
                                newDfI.HasCompass = (bytes[15] & 0x20) > 0;

                                // Only the first status packet for a unit reports it; later ones
                                // just refresh position and flags without a report. Until this
                                // runs, GetAnUnusedDF will not hand the unit out.
                                if (!newDfI.Found)
                                {
                                    log.Info("DF on " + ipAddress + " ready for connection");

                                    // Set before the report, so the unit is reported as found.
                                    newDfI.Found = true;
                                    dfFoundFunc?.Report(newDfI);
                                }
                            }
                        }
                    }
                }

                // Like the pipe path, this loop never completes normally. It ends only by
                // cancellation or by an exception such as a socket error.
                return Task.Run(SearchForDFs, ct);
            }
        }
    }
}
