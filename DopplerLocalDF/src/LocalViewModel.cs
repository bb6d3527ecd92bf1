/*
 * Polls a local discovery service once a second over a named pipe and shows the units it reports.
 * Each tick connects, reads the whole reply as a JSON list of DFIdentification, and replaces the
 * bound collection on the UI thread. Status reports whether the connection and read worked. The
 * timer is stopped while a poll runs and restarted on every exit path.
 */
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using Newtonsoft.Json;
using System.Security.AccessControl;
using System.Collections.ObjectModel;
using Utilities;
using System.IO.Pipes;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using Doppler_Local_DF;

namespace Doppler_Local_DF
{
    class LocalViewModel : Notifier
    {
        private ObservableCollection<DFIdentification> localDirectionFinders;
        public ObservableCollection<DFIdentification> LocalDirectionFinders
        {
            get { return localDirectionFinders; }
            set
            {
                if (localDirectionFinders != value)
                {
                    localDirectionFinders = value;
                    OnPropertyChanged("LocalDirectionFinders");
                }
            }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread rather than the UI thread, which is why
        /// collection changes go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer pollTimer;

        public LocalViewModel()
        {
            status = "IDLE";


            LocalDirectionFinders = new ObservableCollection<DFIdentification>();
            pollTimer = new System.Timers.Timer();
            pollTimer.Interval = 1000;
            pollTimer.Elapsed += PollTimer_Tick;
            pollTimer.Start();
        }

        private void PollTimer_Tick(object sender, ElapsedEventArgs e)
        {


            // The pipe is read-only and is disposed at the end of each tick, so every poll opens a
            // fresh connection.
            using (NamedPipeClientStream pipeClient =
              new NamedPipeClientStream("."/*local machine*/, "DopDiscoverPipe",
                  PipeDirection.In))
            {
                // Stopping the timer keeps a slow connect or read from overlapping the next tick.
                pollTimer.Stop();

                try
                {
                    // Waits at most 1000 ms for the server. A timeout or any other failure sets
                    // the status, restarts polling and ends the tick.
                    pipeClient.Connect(1000);
                }
                catch
                {
                    Status = "Error in connecting to DopDFDiscover Service";
                    pollTimer.Start();
                    return;
                }
                Status = "Connected To Service";

                string jsonStr;

                // A broken pipe or a reply that is not a unit list is shown as a status message,
                // and polling goes on.
                try
                {
                    using (var sr = new StreamReader(pipeClient))
                    {
                        // Handle DF Introduction messages
                        jsonStr = sr.ReadToEnd();
                        List<DFIdentification> list = JsonConvert.DeserializeObject<List<DFIdentification>>(jsonStr);
                        // A collection bound to the UI must be changed on the UI thread. If
                        // Application.Current is null, as during shutdown, the update is skipped.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            // A reply of JSON null deserializes to a null list, which empties the
                            // display.
                            if (list == null)
                            {
                                LocalDirectionFinders.Clear();
                            }
                            else
                            {
                                // Replacing the whole collection raises one change notification
                                // for the binding instead of one per item.
                                LocalDirectionFinders = new ObservableCollection<DFIdentification>(list);
                            }
                        });
                    }
                }
                catch (Exception)
                {
                    Status = "Error in reading from DopDFDiscover Service";
                }
                pollTimer.Start();
            }
        }
    }
}
