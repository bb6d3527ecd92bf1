/*
 * Runs as a Windows service that listens for UDP broadcasts on port 9007, builds a table of
 * direction finder units keyed by IPv4 address string, and serves that table to local clients over
 * a named pipe. OnStart launches two background tasks, the UDP receiver and the pipe server. Those
 * tasks and a one-second expiry timer share the static dictionary, which each of them reads or
 * changes only inside lockObject. Stopping the service cancels the shared token source, ending
 * both task loops.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Timers;
using System.IO.Pipes;
using System.Text;
using System.Linq.Expressions;
using Microsoft.Win32;

namespace DopDFDiscover
{
    public class Service1 : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Keys are dotted IPv4 strings, so a unit that changes address gets a new entry and its
        /// old one ages out.
        /// </summary>
        static Dictionary<string, DFIdentification> discoveredDFs = new Dictionary<string, DFIdentification>();
        /// <summary>
        /// Static, so one Cancel in OnStop stops both tasks started by OnStart.
        /// </summary>
        static CancellationTokenSource cs = new CancellationTokenSource();
        static object lockObject = new object();
        static System.Threading.Mutex memMutex = new System.Threading.Mutex(false, "dopDFDiscoverMutex");
        public Service1()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, which sets a different name, so this value is
            // the one that sticks.
            this.ServiceName = "DopDFDiscover";
            this.CanStop = true;
            this.CanPauseAndContinue = true;
            this.AutoLog = false;

            ((System.ComponentModel.ISupportInitialize)(this.EventLog)).BeginInit();
            // The Application log source is created only when absent, so later starts skip
            // creation.
            if (!System.Diagnostics.EventLog.SourceExists(this.ServiceName))
            {
                System.Diagnostics.EventLog.CreateEventSource(
                    this.ServiceName, "Application");
            }
            ((System.ComponentModel.ISupportInitialize)(this.EventLog)).EndInit();


            this.EventLog.Source = this.ServiceName;
            this.EventLog.Log = "Application";

            // Expiry sweep: each second, entries whose UpdateTime is over five seconds old are
            // removed, so a unit drops out five to six seconds after its last beacon.
            var TimeOutTimer = new System.Timers.Timer(1000);
            TimeOutTimer.Elapsed += (object s,ElapsedEventArgs o) => {
                // Stopping during the handler keeps a slow sweep from overlapping the next tick.
                TimeOutTimer.Stop();
                // Keys are collected first because removing entries while enumerating a Dictionary
                // throws InvalidOperationException. The lock keeps the UDP task from adding
                // entries meanwhile.
                List<string> RemoveKeys = new List<string>();
                lock (lockObject)
                {
                    foreach (var kv in discoveredDFs)
                    {
                        if (DateTime.Now - kv.Value.UpdateTime > TimeSpan.FromSeconds(5))
                        {
                            RemoveKeys.Add(kv.Key);
                        }
                    }
                    foreach (var key in RemoveKeys)
                    {
                        discoveredDFs.Remove(key);
                    }
                }

                TimeOutTimer.Start();
            };
            TimeOutTimer.Start();
        }

        protected override void OnStart(string[] args)
        {
            // Neither task is awaited, so OnStart returns at once while both run in the
            // background.
            var Token = cs.Token;
            DiscoverDFsOnNetwork(Token);
            NamedPipeConnection(Token);
            EventLog.WriteEntry("Doppler DF Discover started");

        }

        protected override void OnStop()
        {
            // Cancelling closes the UDP client through its registered callback and makes the
            // pending pipe wait throw, ending both loops.
            cs.Cancel();
            EventLog.WriteEntry("Doppler DF Discover stopped");

        }

        /// <summary>
        /// Writes the unit list as JSON to a hidden file under C:\Doppler, or deletes the file when
        /// the list is empty, while holding the named mutex. The list is copied under lockObject so
        /// serialization does not block the other tasks.
        /// </summary>
        static void WriteFile()
        {
            try
            {
                memMutex.WaitOne();
                string directoryPath = @"C:\Doppler";
                DirectoryInfo di = Directory.CreateDirectory(directoryPath);
                di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                string filePath = System.IO.Path.Combine(directoryPath, "DFDiscoverData.txt");

                List<DFIdentification> dict;
                lock (lockObject)
                {
                    dict = discoveredDFs.Values.ToList();
                }
                if (dict.Count == 0)
                {
                    File.Delete(filePath);
                }
                else
                {
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(dict));
                }
                memMutex.ReleaseMutex();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Pipe server loop: each pass creates a fresh pipe instance, waits for one client and
        /// writes a JSON array of recently heard units. Disposing the writer and pipe then closes
        /// the connection, so each client gets exactly one reply. When no unit qualifies, nothing
        /// is written and the client only sees the pipe close.
        /// </summary>
        static Task NamedPipeConnection(CancellationToken ct)
        {
            return Task.Factory.StartNew(async () => 
            {
                bool run = true;
                while (run)
                try
                {
                    using (var server = new NamedPipeServerStream("DopDiscoverPipe", PipeDirection.InOut))
                    {
                        await server.WaitForConnectionAsync(ct);
                        ct.ThrowIfCancellationRequested();
                        using (StreamWriter w = new StreamWriter(server))
                        {
                            List<DFIdentification> identifiedDFs = new List<DFIdentification>();
                            lock (lockObject)
                            {
                                foreach (var kv in discoveredDFs)
                                {
                                    // Same five-second window as the sweep, because an expired
                                    // entry stays present until the next timer tick.
                                    if (DateTime.Now - kv.Value.UpdateTime < TimeSpan.FromSeconds(5))
                                    {
                                        identifiedDFs.Add(kv.Value);
                                    }
                                }
                            }
                            if (identifiedDFs.Count > 0)
                            {
                                // AutoFlush makes each write reach the pipe instead of waiting in
                                // the writer's buffer.
                                w.AutoFlush = true;
                                var dfsString = JsonConvert.SerializeObject(identifiedDFs);
                                await w.WriteAsync(dfsString);
                            }
                        }
                    }
                }
                catch
                {
                    // Stopping the service cancels the token and ends the loop.
                    run = !ct.IsCancellationRequested;
                }

            });
        }

        /// <summary>
        /// UDP receiver loop on all interfaces. It sorts datagrams by length: 27 bytes is a beacon
        /// that adds or refreshes a unit, and 20 bytes is a status report that fills in details of
        /// a known unit. Any exception, including the one raised on cancellation, is appended to a
        /// log file in the service folder and ends the loop.
        /// </summary>
        static Task DiscoverDFsOnNetwork(CancellationToken ct)
        {
            return Task.Factory.StartNew(() =>
            {
                bool run = true;
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                UdpClient receivingClient;

                // Get the directory name and combine it with the log file name
                var dirName = AppDomain.CurrentDomain.BaseDirectory;
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                // The name embeds the start day as yyyyMMdd, so starts on different days log to
                // different files.
                string filepath = $"{dirName}\\{"DopDFDiscover"}_{DateTime.Now.ToString("yyyyMMdd", CultureInfo.CurrentCulture)}.txt";

                try
                {
                    // If binding fails the client stays null, the error is logged and the loop
                    // below never runs.
                    receivingClient = new UdpClient(9007);
                }
                catch (Exception e)
                {
                    receivingClient = null;
                    File.AppendAllText(filepath, $"Exception {e.Message}\r\n");

                }
                // Stopping the service closes the client, which ends a Receive that is waiting.
                ct.Register(() => receivingClient?.Close());

                while (run && receivingClient != null)
                {
                    try
                    {
                        // Covers a cancel that lands between iterations; the throw that follows
                        // ends the loop through the catch.
                        if (ct.IsCancellationRequested)
                        {
                            receivingClient.Close();
                        }
                        ct.ThrowIfCancellationRequested();
                        var receivedBytes = receivingClient.Receive(ref remoteEndPoint);
                        // Beacon layout as read here: bytes 0-14 model text, 15-18 IPv4 address,
                        // 19-20 port, 21-26 MAC.
                        if (receivedBytes.Length == 27)
                        {
                            var id = Encoding.ASCII.GetString(receivedBytes, 0, 15);
                            if (id == "Doppler DDF6510" || id == "Doppler DDF6280")
                            {
                                // Address bytes are taken last to first, e.g. bytes 15..18 = 10,
                                // 1, 168, 192 gives 192.168.1.10.
                                string ipAddress = $"{receivedBytes[18].ToString()}.{receivedBytes[17].ToString()}.{receivedBytes[16].ToString()}.{receivedBytes[15].ToString()}";
                                // Read as an unsigned 16-bit value in machine byte order.
                                var iport = BitConverter.ToUInt16(receivedBytes, 19);
                                // Each MAC byte becomes two uppercase hex digits, e.g. 0x0A gives
                                // 0A, joined by dashes.
                                string macAddress = $"{receivedBytes[21].ToString("X2")}-{receivedBytes[22].ToString("X2")}-{receivedBytes[23].ToString("X2")}-{receivedBytes[24].ToString("X2")}-{receivedBytes[25].ToString("X2")}-{receivedBytes[26].ToString("X2")}";
                                if (IPAddress.TryParse(ipAddress, out var _))
                                {
                                    // A known unit only has its time refreshed; model, port and
                                    // MAC keep the values from its first beacon.
                                    // The lock keeps the sweep from removing the unit between the
                                    // check and the update.
                                    lock (lockObject)
                                    {
                                        if (!discoveredDFs.ContainsKey(ipAddress))
                                        {
                                            discoveredDFs.Add(ipAddress, new DFIdentification() { DFModel = id, IPAddressStr = ipAddress, IPort = iport, MacAdddress = macAddress, UpdateTime = DateTime.Now });
                                        }
                                        else
                                        {
                                            discoveredDFs[ipAddress].UpdateTime = DateTime.Now;
                                        }
                                    }
                                }
                            }
                        }
                        else if (receivedBytes.Length == 20)
                        {
                            string connectToIPAddress = $"{receivedBytes[3].ToString()}.{receivedBytes[2].ToString()}.{receivedBytes[1].ToString()}.{receivedBytes[0].ToString()}";
                            string connectedFromIPAddress = $"{receivedBytes[0].ToString()}.{receivedBytes[1].ToString()}.{receivedBytes[2].ToString()}.{receivedBytes[3].ToString()}";

                            if (IPAddress.TryParse(connectToIPAddress, out var _) || IPAddress.TryParse(connectedFromIPAddress, out var _))
                            {
                                DFIdentification df = null;
                                lock (lockObject)
                                {
                                    if (discoveredDFs.TryGetValue(connectToIPAddress, out var df1))
                                    {
                                        df = df1;
                                    }
                                    else if (discoveredDFs.TryGetValue(connectedFromIPAddress, out var df2))
                                    {
                                        df = df2;
                                    }
                                }

                                // Reports for addresses with no beacon entry are dropped.
                                if (df != null)
                                {
                                    float lat = BitConverter.ToSingle(receivedBytes, 4);
                                    float lon = BitConverter.ToSingle(receivedBytes, 8);

                                    df.Latitude = lat;
                                    df.Longitude = lon;
                                    // Low four bits give the receiver number, bit 4 GPS and bit 5
                                    // compass; e.g. 0x32 gives receiver 2 with both present.
                                    df.Receiver = receivedBytes[15] & 0xf;
                                    df.HasGPS = (receivedBytes[15] & 0x10) > 0;
                                    df.HasCompass = (receivedBytes[15] & 0x20) > 0;
                                    df.Connections = receivedBytes[12];
                                    df.Version = $"{receivedBytes[13].ToString()}.{receivedBytes[14].ToString()}";
                                }
                                // Found marks a unit that has sent at least one matching status
                                // report.
                                if (df != null && !df.Found)
                                {
                                    df.Found = true;
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // Log messages are appended without a line break.
                        run = false;
                        File.AppendAllText(filepath, e.Message);
                    }

                }
                receivingClient?.Close();



            }, ct);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }
        #endregion

        /// <summary>
        /// One unit's record, created from a beacon and completed by status reports; pipe clients
        /// receive it serialized with these property names.
        /// </summary>
        private class DFIdentification
        {
            public string DFModel { get; set; }
            public string IPAddressStr { get; set; }
            public string MacAdddress { get;set; }
            public int Connections { get;set; }
            public int IPort { get; set; }
            public string Version { get;set; }
            public float Latitude { get; set; }
            public float Longitude { get; set; }
            public int Receiver { get; set; }
            public bool HasGPS { get; set; }
            public bool HasCompass { get; set; }
            public bool Found { get; set; }
            /// <summary>
            /// Set on the first beacon and refreshed by each later one; the sweep and the pipe
            /// filter compare it with DateTime.Now.
            /// </summary>
            public DateTime UpdateTime { get; set; }
        }
    }
}
