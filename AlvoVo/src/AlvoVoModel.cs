/*
 * Drives a firmware flash of a Doppler direction finder over UDP and exposes its progress as
 * change-notifying properties for binding. CheckForRunningService first stops the DopDFDiscover
 * Windows service, relaunching the program elevated if access is denied, and
 * RestartServiceIfNeeded later starts the service again. Flash asks for an .srec file and packs
 * its lines into a queue of packets. It then runs a receive-driven state machine on one UDP
 * socket: it waits for a discovery packet, reaches the unit's main program through
 * DirectionFinder, echoes the unit's marker packet back, and sends each packet until it is
 * acknowledged. Failures show a message box, and fatal ones set ExitedOnError and shut the
 * application down.
 */
using DopplerDFLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Security.Principal;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Reflection;
using Utilities;

namespace AlvoVo;

/// <summary>
/// CALLENEX Flash Utility Data and Logic
/// </summary>
internal class AlvoVoModel : Notifier
{
    /// <summary>
    /// Marker text searched for in the ASCII decoding of received packets. A packet holding this or
    /// guidIDv2 is echoed back to the unit once per Flash call.
    /// </summary>
    private const string guidID = "9ABB2358-82AF-420b-8886-5B463D612D99";
    /// <summary>
    /// When this newer marker is found, the four bytes after its 36 characters are read as FPGA and
    /// firmware minor and major numbers.
    /// </summary>
    private const string guidIDv2 = "635859DB-67BD-474D-989F-60E3BD6ACC7A";
    /// <summary>
    /// Local port bound in both the discovery phase and the record exchange. The socket is closed
    /// and bound again between the two phases.
    /// </summary>
    private const int flashReadPort = 9007;
    /// <summary>
    /// Subtracted from the value of the last three MAC bytes when IsMainProgramRunning derives the
    /// serial number.
    /// </summary>
    private const int baseMacAddress = 12603392;
    /// <summary>
    /// ASCII ACK and NAK. A two-byte reply whose first byte is one of these answers the last packet
    /// sent.
    /// </summary>
    private const byte ack = 6;
    private const byte nak = 21;

    /// <summary>
    /// Set by CheckForRunningService. svcRunningAtStart becomes true only after this program has
    /// stopped the service itself, and RestartServiceIfNeeded reads both flags.
    /// </summary>
    private bool svcExists;
    private bool svcRunningAtStart;
    /// <summary>
    /// Kept from the check so the later restart works on the same controller.
    /// </summary>
    private ServiceController sc;
    private string flashIPAddress;
    /// <summary>
    /// Created anew for the record exchange, because Close disposes the first socket.
    /// </summary>
    private UdpClient flashClient;
    private bool flashInProgress;
    private int flashProgress;
    private string flashConnectionStatus;
    private string macAddress;
    private string serialNumber;
    /// <summary>
    /// Reset at the start of each Flash call.
    /// </summary>
    private bool discoverResponseSent;
    /// <summary>
    /// Destination port for the echo and for every packet. It switches to 9008 when the reported
    /// firmware major number is 3, and nothing here sets it back.
    /// </summary>
    private int flashWritePort = 9007;
    /// <summary>
    /// Shared by the file read and the flash loop. It is created once and not replaced in this
    /// class.
    /// </summary>
    private CancellationTokenSource flashCancel = new CancellationTokenSource();
    private CancellationTokenSource prepareCancel = new CancellationTokenSource();
    /// <summary>
    /// Packets of up to 15 concatenated S record lines, filled by ProcessSRecords and drained front
    /// to back by Flash.
    /// </summary>
    private Queue<string> hexStrings = new Queue<string>();
    /// <summary>
    /// Receive timeout in milliseconds for each loop pass: 4000 for discovery and flashing, 15000
    /// after the main program is shut down, and 1000 after the final done message.
    /// </summary>
    private int UdpTimeout = 4000;
    private string versionString = $"Version {Assembly.GetExecutingAssembly().GetName().Version}";
    private string flashStatusMessage = "Monitoring for Direction Finder";

    /// <summary>
    /// States of the flashing sequence
    /// </summary>
    private enum FlashState
    {
        /// <summary>
        /// A timeout here just repeats the wait, so this state can last until a suitable packet
        /// arrives.
        /// </summary>
        WaitingForDiscovery,
        /// <summary>
        /// Waits for a packet holding either marker. A timeout in this state ends the flash.
        /// </summary>
        WaitingForFlashMessage,
        /// <summary>
        /// Sends the first packet. It is handled only after the next receive returns or times out.
        /// </summary>
        StartFlash,
        /// <summary>
        /// Each reply leads to sending the next packet or resending the current one.
        /// </summary>
        Flashing,
        /// <summary>
        /// Reached after ALVOVO_DONE is sent. The next receive, or its one-second timeout, finishes
        /// the call successfully.
        /// </summary>
        DoneFlashing,
    }

    /// <summary>
    /// True while S records are being sent
    /// </summary>
    public bool FlashInProgress
    {
        get
        {
            return flashInProgress;
        }
        set
        {
            // Only an actual change raises OnPropertyChanged; writing the same value again is
            // silent. The other setters below follow the same pattern.
            if (flashInProgress != value)
            {
                flashInProgress = value;
                OnPropertyChanged(nameof(FlashInProgress));
            }
        }
    }

    /// <summary>
    /// Application version text
    /// </summary>
    public string VersionString
    {
        get
        {
            return versionString;
        }
    }

    /// <summary>
    /// Overall status message
    /// </summary>
    public string FlashStatusMessage
    {
        get
        {
            return flashStatusMessage;
        }
        set
        {
            if (flashStatusMessage != value)
            {
                flashStatusMessage = value;
                OnPropertyChanged(nameof(FlashStatusMessage));
            }
        }
    }

    /// <summary>
    /// Set when the application is shutting down because of an error
    /// </summary>
    public static bool ExitedOnError { get; private set; }

    /// <summary>
    /// Flash Progress Increment - used during flashing
    /// </summary>
    private void IncrementFlashProgress()
    {
        // Called through UIThreadHelper once per acknowledged packet, so the count ends equal to
        // the number of packets sent.
        FlashProgress = FlashProgress + 1;
    }

    /// <summary>
    /// Reset the flash progress
    /// </summary>
    private void ResetFlashProgress()
    {
        FlashProgress = 0;
    }

    /// <summary>
    /// Flash Progress Value
    /// </summary>
    public int FlashProgress
    {
        get
        {
            return flashProgress;
        }
        set
        {
            if (flashProgress != value)
            {
                flashProgress = value;
                OnPropertyChanged(nameof(FlashProgress));
            }
        }
    }

    /// <summary>
    /// Count of S records for flash status
    /// </summary>
    public int HexStringsCount
    {
        get
        {
            // Reports 100 while the queue is empty. Change is notified only after loading, when
            // the count is the full packet total; later reads see the queue shrink as packets are
            // dequeued.
            return hexStrings.Count > 0 ? hexStrings.Count : 100;
        }
    }

    /// <summary>
    /// Direction Finder IP Address (Nullable)
    /// </summary>
    public string FlashIPAddress
    {
        get
        {
            // A null value reads back as an empty string, here and in the string properties below.
            return flashIPAddress ?? string.Empty;
        }
        set
        {
            if (flashIPAddress != value)
            {
                flashIPAddress = value;
                OnPropertyChanged(nameof(FlashIPAddress));
            }
        }
    }

    /// <summary>
    /// Connection/Flashing Message
    /// </summary>
    public string FlashConnectionStatus
    {
        get
        {
            return flashConnectionStatus ?? string.Empty;
        }
        set
        {
            if (flashConnectionStatus != value)
            {
                flashConnectionStatus = value;
                OnPropertyChanged(nameof(FlashConnectionStatus));
            }
        }
    }

    /// <summary>
    /// Direction Finder MAC Address
    /// </summary>
    public string MACAddress
    {
        get
        {
            return macAddress ?? string.Empty;
        }
        set
        {
            if (macAddress != value)
            {
                macAddress = value;
                OnPropertyChanged(nameof(MACAddress));
            }
        }
    }

    /// <summary>
    /// Direction Finder Serial Number
    /// </summary>
    public string SerialNumber
    {
        get
        {
            return serialNumber ?? string.Empty;
        }
        set
        {
            if (serialNumber != value)
            {
                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }
    }

    /// <summary>
    /// Stop the discovery service if it is running so the flash port is free
    /// </summary>
    public bool CheckForRunningService()
    {
        try
        {
            // Constructing the controller does not query the service, so the service's existence
            // is checked by listing all services and comparing names case-insensitively.
            sc = new ServiceController("DopDFDiscover");
            svcExists = Array.Exists(ServiceController.GetServices(),
                s => string.Equals(s.ServiceName, sc.ServiceName, StringComparison.OrdinalIgnoreCase));
            if (svcExists)
            {
                // Refresh makes Status report the current state instead of a cached one.
                sc.Refresh();
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        // Waits up to 15 seconds. The service counts as stopped by this program
                        // only after the wait succeeds, and that is what makes
                        // RestartServiceIfNeeded start it again.
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                        svcRunningAtStart = true;
                    }
                    catch (Win32Exception ex) when (ex.NativeErrorCode == 5)
                    {
                        // Win32 error 5 is access denied. If a relaunch starts, this instance
                        // shuts down; otherwise the application exits with a message. Either way,
                        // false tells the caller not to go on.
                        if (!TryRelaunchElevated())
                        {
                            ExitTheApplication("Access denied. Run CALLENEX Flash as Administrator or stop the Doppler DF Discover service manually.", "Service Error");
                        }
                        return false;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // WaitForStatus throws this when 15 seconds pass without the service
                        // reaching Stopped.
                        ExitTheApplication("Stopping the Doppler DF Discover service timed out. Stop it manually and try again.", "Service Error");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Stop can report a failure as an InvalidOperationException that wraps the
                        // Win32 error, so access denied is detected here from the inner
                        // exception's message text.
                        if (ex.InnerException != null && ex.InnerException.Message.Contains("Access is denied"))
                        {
                            if (!TryRelaunchElevated())
                            {
                                ExitTheApplication("Access denied. Run CALLENEX Flash as Administrator or stop the Doppler DF Discover service manually.", "Service Error");
                            }
                        }
                        else
                        {
                            ExitTheApplication("Failed to stop Doppler DF Discover service. Please stop it manually.", "Service Error");
                        }
                        return false;
                    }
                }
            }
        }
        catch
        {
            // Failures outside the stop, such as listing the services, are treated as no service,
            // and the method still returns true.
            svcExists = false;
        }
        // True when the service is absent, not running, or stopped within the timeout.
        return true;
    }

    /// <summary>
    /// True when the current user is in the Administrators role
    /// </summary>
    private static bool IsRunningAsAdministrator()
    {
        // Checks the current process token, so under UAC an administrator account that is not
        // elevated gets false.
        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        {
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// Start a new elevated instance and shut this one down
    /// </summary>
    private static bool TryRelaunchElevated()
    {
        // Already elevated: a new instance would meet the same denial, so report failure.
        if (IsRunningAsAdministrator())
        {
            return false;
        }

        List<string> args = Environment.GetCommandLineArgs().Skip(1).ToList();
        // The marker argument added below stops an elevated instance that still fails from
        // relaunching again.
        if (args.Contains("--elevated-attempt"))
        {
            return false;
        }

        try
        {
            args.Add("--elevated-attempt");
            // With shell execute, the runas verb asks Windows to start this same executable
            // elevated. The original arguments are each wrapped in double quotes, and the marker
            // is added.
            Process.Start(new ProcessStartInfo
            {
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                Arguments = string.Join(" ", args.Select(a => "\"" + a + "\"")),
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = Environment.CurrentDirectory
            });
            // Marked as an error exit, and Shutdown is run on the UI thread through the
            // dispatcher.
            ExitedOnError = true;
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
            return true;
        }
        catch (Win32Exception)
        {
            // Thrown, for example, when the user declines the elevation prompt. The caller then
            // shows its access-denied message and exits.
            return false;
        }
    }

    /// <summary>
    /// Restart the discovery service if it was running when the program started
    /// </summary>
    public bool RestartServiceIfNeeded()
    {
        if (svcExists)
        {
            // Only a service this program stopped is started again. A service that exists but was
            // not running at the start gets only a reminder message.
            if (svcRunningAtStart)
            {
                try
                {
                    // Refreshed first, because Status is cached from the time of the stop.
                    sc?.Refresh();
                    if (sc?.Status == ServiceControllerStatus.Stopped || sc?.Status == ServiceControllerStatus.Paused)
                    {
                        sc?.Start();
                        // Waits up to 30 seconds. A timeout lands in the catch below, which
                        // returns false.
                        sc?.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to start service Doppler DF Discover.\nPlease start the service manually.\n\n" + ex.Message,
                        "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Manually restart the Doppler DF Discover service to resume normal operation.",
                    "Service Restart Required", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Discover the Direction Finder, put it in flash mode and send the S records
    /// </summary>
    public async Task<bool> Flash()
    {
        // retryCount counts the NAK-answered sends of currentRecord. flashComplete becomes the
        // return value once the loop ends normally.
        discoverResponseSent = false;
        FlashState state = FlashState.WaitingForDiscovery;
        int retryCount = 0;
        string currentRecord = string.Empty;
        bool flashComplete = false;

        // The file is chosen and loaded before the socket opens. This call sits outside the try
        // block, so read errors other than a cancel are not caught in this method.
        if (!await LoadSRecordsFromFile())
        {
            return false;
        }

        FlashStatusMessage = "Flash file is valid...";
        state = FlashState.WaitingForDiscovery;

        try
        {
            flashClient = new UdpClient(flashReadPort);
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

            // Each pass waits for one packet or a timeout, then acts by state. A timeout gives a
            // result whose Buffer is null.
            while (!flashCancel.Token.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult result = await TimeOutReceiveAsync(flashClient, UdpTimeout);

                    switch (state)
                    {
                        case FlashState.WaitingForDiscovery:
                            {
                                // IsMainProgramRunning returns false after shutting the main
                                // program down, or when it sees a marker packet. Only then does
                                // the state move on.
                                if (result.Buffer != null && !await IsMainProgramRunning(result.Buffer))
                                {
                                    state = FlashState.WaitingForFlashMessage;
                                }
                                break;
                            }

                        case FlashState.WaitingForFlashMessage:
                            {
                                // No packet within UdpTimeout ends the loop through the cancel,
                                // and Flash returns false.
                                if (result.Buffer == null)
                                {
                                    FlashStatusMessage = "No response from DF. Exiting.";
                                    flashCancel.Cancel();
                                    break;
                                }

                                string message = Encoding.ASCII.GetString(result.Buffer);
                                // Packets without either marker are ignored, and each one starts a
                                // fresh timeout wait.
                                if (!message.Contains(guidID) && !message.Contains(guidIDv2))
                                {
                                    break;
                                }
                                if (discoverResponseSent)
                                {
                                    break;
                                }

                                discoverResponseSent = true;
                                // Only the newer marker carries version bytes; the older one just
                                // reports DF Found.
                                int index = message.IndexOf(guidIDv2);
                                UIThreadHelper.RunOnUIThread(() => FlashIPAddress = result.RemoteEndPoint.Address.ToString());
                                if (index >= 0)
                                {
                                    // Skips the 36 marker characters. Example: with the marker at
                                    // 10, FPGA is bytes 47.46 and firmware is bytes 49.48, and
                                    // byte 49 equal to 3 selects port 9008.
                                    index = index + 36;
                                    // Written to the field directly, with no change event. The
                                    // UI-thread call below appends the firmware text and raises
                                    // the event.
                                    flashConnectionStatus = "FPGA " + result.Buffer[index + 1].ToString() + "." + result.Buffer[index].ToString();
                                    UIThreadHelper.RunOnUIThread(() => FlashConnectionStatus = FlashConnectionStatus + " Firmware " +
                                        result.Buffer[index + 3].ToString() + "." + result.Buffer[index + 2].ToString());
                                    if (result.Buffer[index + 3] == 3)
                                    {
                                        flashWritePort = 9008;
                                    }
                                }
                                else
                                {
                                    UIThreadHelper.RunOnUIThread(() => FlashConnectionStatus = "DF Found");
                                }

                                // The received packet is sent back unchanged to the sender's
                                // address on the write port, with pauses before and after. The
                                // socket is then closed.
                                remoteEndPoint = new IPEndPoint(result.RemoteEndPoint.Address, flashWritePort);
                                await Task.Delay(200);
                                await flashClient.SendAsync(result.Buffer, result.Buffer.Length, remoteEndPoint);
                                await Task.Delay(500);
                                flashClient.Close();
                                FlashStatusMessage = "DF in Flash Mode...";

                                if (hexStrings.Count > 0)
                                {
                                    FlashInProgress = true;
                                    UdpTimeout = 4000;
                                    state = FlashState.StartFlash;
                                    FlashStatusMessage = "Flashing in progress...";
                                    // Pauses one second before binding the read port again. The
                                    // first packet goes out on the next pass, after that receive
                                    // returns or times out.
                                    await Task.Delay(1000);
                                    flashClient = new UdpClient(flashReadPort);
                                    UIThreadHelper.RunOnUIThread(ResetFlashProgress);
                                }
                                else
                                {
                                    flashCancel.Cancel();
                                    FlashStatusMessage = "Failed to load S records. Exiting.";
                                }
                                break;
                            }

                        case FlashState.StartFlash:
                            {
                                // The received result is not used here. retryCount starts at 1, so
                                // the first packet fails after two NAKs, while later packets start
                                // from 0 after an ACK and fail after three.
                                currentRecord = hexStrings.Dequeue();
                                byte[] data = Encoding.ASCII.GetBytes(currentRecord);
                                await flashClient.SendAsync(data, data.Length, remoteEndPoint);
                                retryCount = 1;
                                state = FlashState.Flashing;
                                break;
                            }

                        case FlashState.Flashing:
                            {
                                // A timeout while waiting for an answer stops the loop. Flash then
                                // returns false, because flashComplete is still false.
                                if (result.Buffer == null)
                                {
                                    flashCancel.Cancel();
                                    break;
                                }

                                // Only two-byte replies are acted on, and only while fewer than
                                // three failures have been counted.
                                if (retryCount < 3 && result.Buffer.Length == 2)
                                {
                                    if (result.Buffer[0] == ack)
                                    {
                                        // On ACK, progress advances and the next packet becomes
                                        // current. After the last packet, ALVOVO_DONE is sent
                                        // instead and the timeout drops to one second.
                                        retryCount = 0;
                                        UIThreadHelper.RunOnUIThread(IncrementFlashProgress);
                                        if (hexStrings.Count == 0)
                                        {
                                            byte[] done = Encoding.ASCII.GetBytes("ALVOVO_DONE");
                                            await flashClient.SendAsync(done, done.Length, remoteEndPoint);
                                            state = FlashState.DoneFlashing;
                                            UdpTimeout = 1000;
                                            break;
                                        }
                                        currentRecord = hexStrings.Dequeue();
                                    }
                                    // NAK leaves currentRecord unchanged, so the code below
                                    // resends the same packet.
                                    if (result.Buffer[0] == nak)
                                    {
                                        retryCount++;
                                    }
                                }

                                // Example: after an ACK retryCount is 0. A NAK makes it 1 and
                                // resends, a second NAK makes it 2 and resends, and a third makes
                                // it 3, so the flash fails here.
                                if (retryCount >= 3)
                                {
                                    FlashInProgress = false;
                                    try
                                    {
                                        flashClient.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    return false;
                                }

                                // Reached after an ACK (next packet), a NAK (same packet) or any
                                // other reply. Any other reply resends the current packet without
                                // counting a retry.
                                byte[] record = Encoding.ASCII.GetBytes(currentRecord);
                                await flashClient.SendAsync(record, record.Length, remoteEndPoint);
                                break;
                            }

                        case FlashState.DoneFlashing:
                            {
                                // Entered on the pass after ALVOVO_DONE, whether or not anything
                                // arrives within one second. It is the only path that sets
                                // flashComplete.
                                FlashInProgress = false;
                                flashComplete = true;
                                flashClient.Close();
                                flashCancel.Cancel();
                                FlashStatusMessage = "Flashing complete. Exiting.";
                                break;
                            }
                    }
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.Interrupted)
                {
                    // Both handlers close the socket and return false after telling the user to
                    // cycle power to the unit.
                    FlashInProgress = false;
                    MessageBox.Show("Socket operation was interrupted. Program will exit.\rCycle power to the unit.",
                        "Socket Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    try
                    {
                        flashClient?.Close();
                    }
                    catch (Exception)
                    {
                    }
                    return false;
                }
                catch (Exception)
                {
                    FlashInProgress = false;
                    MessageBox.Show("An error occurred during the flashing process. Program will exit.\rCycle power to the unit.",
                        "Flashing Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    try
                    {
                        flashClient?.Close();
                    }
                    catch (Exception)
                    {
                    }
                    return false;
                }
            }
            // The loop also ends when no answer came in time; the port is released for the service.
            flashClient?.Close();
        }
        catch (Exception)
        {
            // Reached when binding the port at the start fails, or when the final Close throws.
            FlashInProgress = false;
            MessageBox.Show("Unable to create UDP socket", "Socket Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        FlashInProgress = false;
        // False after a cancel caused by a timeout or an empty queue; true only by way of
        // DoneFlashing.
        return flashComplete;
    }

    /// <summary>
    /// Receive with a timeout; returns an empty result when the time runs out
    /// </summary>
    private static async Task<UdpReceiveResult> TimeOutReceiveAsync(UdpClient client, int timeout)
    {
        // The source cancels itself after the timeout. ReceiveAsync then throws, and the default
        // result, whose Buffer is null, stands for no packet.
        CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));
        try
        {
            return await client.ReceiveAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            return default(UdpReceiveResult);
        }
    }

    /// <summary>
    /// Show a message and shut down the application
    /// </summary>
    private static void ExitTheApplication(string message, string caption)
    {
        // Sets the static flag, then shows the message and shuts down on the UI thread. Callers
        // return false right after.
        ExitedOnError = true;
        UIThreadHelper.RunOnUIThread(() =>
        {
            MessageBox.Show(message, caption);
            Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// Ask the user for the S record file and load it
    /// </summary>
    private async Task<bool> LoadSRecordsFromFile()
    {
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Title = "Select the S Record file to flash";
        dialog.FileName = "";
        dialog.Filter = "SREC files (*.srec)|*.srec";

        // ShowDialog returns a nullable bool. False (the user cancelled) exits the application;
        // null just returns false with no message.
        bool? result = dialog.ShowDialog();
        if (result.HasValue)
        {
            if (!result.Value)
            {
                ExitTheApplication("No file selected.  Program will exit.\rCycle power to the unit.", "Closing");
            }
            else
            {
                return await ProcessSRecords(dialog.FileName);
            }
        }
        return false;
    }

    /// <summary>
    /// Read the S record file and group the lines into packets of 15
    /// </summary>
    private async Task<bool> ProcessSRecords(string fileName)
    {
        // Cleared so a reload does not append to packets from an earlier call.
        hexStrings.Clear();
        try
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                StringBuilder sb = new StringBuilder();
                // The first line must contain S0 somewhere in it. Otherwise, or if the file is
                // empty, the application exits.
                string line = await sr.ReadLineAsync(flashCancel.Token);
                if (line?.Contains("S0") == true)
                {
                    int cnt = 0;
                    while (line != null)
                    {
                        // ReadLineAsync strips line endings, so the lines in a packet are joined
                        // with no separator.
                        sb.Append(line);
                        cnt++;
                        // Example: 32 lines make packets of 15 and 15. The 2 left over form the
                        // last packet together with the fixed record below, so there are 3 packets
                        // in all.
                        if (cnt == 15)
                        {
                            hexStrings.Enqueue(sb.ToString());
                            sb.Clear();
                            cnt = 0;
                        }
                        line = await sr.ReadLineAsync(flashCancel.Token);
                    }

                    // The fixed record is appended to whatever lines remain, even none, so the
                    // last packet always ends with it.
                    sb.Append("S7058000007B");
                    hexStrings.Enqueue(sb.ToString());
                    UIThreadHelper.RunOnUIThread(() => OnPropertyChanged(nameof(HexStringsCount)));
                    return true;
                }

                ExitTheApplication("File is not in the correct format. Program will exit.", "File Error");
                return false;
            }
        }
        catch (OperationCanceledException)
        {
            // A read cancelled through flashCancel is reported as a corrupted file.
            ExitTheApplication("File may be corrupted. Program will exit.", "File Error");
            return false;
        }
    }

    /// <summary>
    /// Check a discovery packet; returns false once the unit is ready for flashing
    /// </summary>
    private async Task<bool> IsMainProgramRunning(byte[] readBuffer)
    {
        // Returns true to keep waiting for discovery and false to move on. This local macAddress
        // is separate from the field of the same name.
        StringBuilder name = new StringBuilder();
        string ipAddress = string.Empty;
        string macAddress = string.Empty;
        int port = 0;

        // Packets of 20 bytes are always ignored.
        if (readBuffer.Length == 20)
        {
            return true;
        }

        if (readBuffer.Length == 27)
        {
            // The first 15 bytes are read as characters and compared with the model name. Other
            // 27-byte packets fall through to true.
            for (int i = 0; i < 15; i++)
            {
                name.Append((char)readBuffer[i]);
            }

            if (name.ToString() == "Doppler DDF6280")
            {
                // The address bytes are stored last octet first: bytes 15 to 18 holding 10, 1,
                // 168, 192 give 192.168.1.10.
                ipAddress = readBuffer[18].ToString() + "." + readBuffer[17].ToString() + "." + readBuffer[16].ToString() + "." + readBuffer[15].ToString();
                // Shift binds tighter than OR, so the port is little-endian: bytes 0x1F then 0x23
                // give 0x231F, which is 8991.
                port = readBuffer[19] | readBuffer[20] << 8;
                macAddress = "MAC Address: " + readBuffer[21].ToString("X2") + "-" + readBuffer[22].ToString("X2") + "-" +
                    readBuffer[23].ToString("X2") + "-" + readBuffer[24].ToString("X2") + "-" +
                    readBuffer[25].ToString("X2") + "-" + readBuffer[26].ToString("X2");
                // On a little-endian machine, byte 24 is high, byte 25 middle and byte 26 low.
                // Example: if those three bytes equal baseMacAddress plus 5, the serial is 1005;
                // smaller values wrap around as unsigned.
                uint serial = BitConverter.ToUInt32(new byte[] { readBuffer[26], readBuffer[25], readBuffer[24], 0 }, 0) + 1000u - (uint)baseMacAddress;
                SerialNumber = "Serial Number: " + serial.ToString();
                FlashStatusMessage = "Doppler DF Found. Connecting...";

                // Connects at the parsed address and port. Only if StartDirectionFinder succeeds
                // are the details shown, ShutdownDF called after one second, and the timeout
                // raised to 15 seconds.
                DirectionFinder df = new DirectionFinder(ipAddress, port);
                if (await df.StartDirectionFinder())
                {
                    UIThreadHelper.RunOnUIThread(() =>
                    {
                        // The serial number derived above is replaced by the one DirectionFinder
                        // reports.
                        SerialNumber = df.SerialNumber;
                        MACAddress = macAddress;
                        FlashIPAddress = ipAddress;
                    });
                    await Task.Delay(1000);
                    df.ShutdownDF();
                    FlashStatusMessage = "Setting up processor for flash";
                    UdpTimeout = 15000;
                    return false;
                }
                return true;
            }
        }
        else
        {
            // For other lengths, a marker in the ASCII text moves Flash straight to waiting for a
            // marker packet, with UdpTimeout left unchanged.
            string text = Encoding.ASCII.GetString(readBuffer);
            if (text.Contains(guidID) || text.Contains(guidIDv2))
            {
                return false;
            }
        }
        return true;
    }
}
