/*
 * Polls a local named pipe about once a second for a JSON list of direction finders and mirrors
 * that list into a shared observable collection. MonitorNetworkForDFs creates and starts a timer.
 * Each tick connects to the pipe, reads the whole reply, deserializes it, and reconciles the list
 * by IPAddressStr: it removes finders that have dropped out, adds new ones, and copies changed
 * coordinates onto those it already holds. Status and HaveOne report the last connection result
 * and whether any finder is held. Shutdown uses pollTimer, so it expects MonitorNetworkForDFs to
 * have run first.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Windows;

namespace DopplerDFLibrary.DFIdentify
{
    public static class DFNetworkIdentifier
    {
        private static ObservableCollection<DFIdentification> localDirectionFinders = new ObservableCollection<DFIdentification>();
        private static string status = "IDLE";
        /// <summary>
        /// Becomes Visible only after a successful read leaves at least one finder in the
        /// collection, and Collapsed when the reply deserializes to null or leaves the collection
        /// empty.
        /// </summary>
        private static Visibility haveOne = Visibility.Collapsed;

        private static System.Timers.Timer pollTimer;
        // Cleared by Shutdown so that a tick still running then does not start the timer again.
        private static volatile bool monitoring;

        public static ObservableCollection<DFIdentification> LocalDirectionFinders
        {
            get { return localDirectionFinders; }

        }

        public static string Status
        {
            get { return status; }
        }

        public static Visibility HaveOne 
        { 
            get { return haveOne; }
        }

        public static void MonitorNetworkForDFs()
        {
            pollTimer = new System.Timers.Timer();
            // Milliseconds, so the first tick fires one second after Start and later ones one
            // second after each restart.
            pollTimer.Interval = 1000;
            monitoring = true;
            pollTimer.Elapsed += (s, o) =>
            {

                using (var client = new NamedPipeClientStream(".", "DopDiscoverPipe", PipeDirection.In))
                {
                    // Stopped so ticks never overlap. The connect timeout alone equals the
                    // interval. Every exit path below must restart the timer unless Shutdown ran.
                    pollTimer.Stop();
                    try
                    {
                        // Waits up to 1000 ms for the service to accept; a timeout or other
                        // failure lands in the catch below.
                        client.Connect(1000);
                    }
                    catch
                    {
                        // The collection is left as it was, so finders from the last good read
                        // stay listed while the service is unreachable.
                        status = "Error in connecting to DopDFDiscover Service";
                        if (monitoring) pollTimer.Start();
                        return;
                    }

                    status = "Connected To Service";

                    try
                    {
                        using (StreamReader sr = new StreamReader(client))
                        {
                            // Blocks until the service closes its end of the pipe, so the whole
                            // reply is read and parsed as one JSON document.
                            string result = sr.ReadToEnd();
                            List<DFIdentification> dataset = JsonConvert.DeserializeObject<List<DFIdentification>>(result);

                            // A reply that is the JSON literal null deserializes to null, which is
                            // treated as no finders at all.
                            if (dataset == null)
                            {

                                LocalDirectionFinders.Clear();
                                haveOne = Visibility.Collapsed;
                            }
                            else
                            {
                                // for those present in the dataset but not present locally, we want to add them
                                var toAdd = new List<DFIdentification>();
                                var toRemove = new List<DFIdentification>();
                                // Both lists are built before the collection changes, so it is
                                // never modified while it is being enumerated.
                                foreach (var item in LocalDirectionFinders)
                                {
                                    if (dataset.FirstOrDefault(q => item.IPAddressStr == q.IPAddressStr) == null)
                                        toRemove.Add(item);
                                }
                                foreach (var item in dataset)
                                {
                                    if (LocalDirectionFinders.FirstOrDefault(q => q.IPAddressStr == item.IPAddressStr) == null)
                                        toAdd.Add(item);
                                }

                                foreach (var item in toAdd)
                                {
                                    LocalDirectionFinders.Add(item);
                                }
                                foreach (var item in toRemove)
                                {
                                    LocalDirectionFinders.Remove(item);
                                }
                                // if a local df has an updated GPS setting, update the locally visible version
                                foreach (var localdf in LocalDirectionFinders)
                                {
                                    // Finders just added are their own match here, so only the
                                    // ones kept from earlier reads can actually change.
                                    var remotedf = dataset.FirstOrDefault(q => q.IPAddressStr == localdf.IPAddressStr);
                                    if (remotedf != null)
                                    {
                                        if(localdf.Latitude != remotedf.Latitude)
                                        {
                                            localdf.Latitude = remotedf.Latitude;
                                        }
                                        if (localdf.Longitude != remotedf.Longitude)
                                        {
                                            localdf.Longitude = remotedf.Longitude;
                                        }
                                    }
                                }

                                // For example, a reply with two finders leaves Count at 2, which
                                // shows the indicator.
                                if (localDirectionFinders.Count > 0)
                                {
                                    haveOne = Visibility.Visible;
                                }
                                else
                                {
                                    haveOne = Visibility.Collapsed;
                                }
                            }
                        }

                    }
                    catch
                    {
                        // A read or parse failure keeps the previous collection, and Status still
                        // reads "Connected To Service".
                        if (monitoring) pollTimer.Start();
                        return;
                    }
                }

                // Reached after a successful read; ticks stop for good once Shutdown has cleared
                // monitoring.
                if (monitoring) pollTimer.Start();
            };
            pollTimer.Start();
        }

        public static void Shutdown()
        {
            // Cleared before Stop so that a tick already running sees the flag and does not start
            // the timer again.
            monitoring = false;
            pollTimer.Stop();
        }

    }
}
