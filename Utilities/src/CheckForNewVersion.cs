/*
 * Checks a text file on a server for a version string that differs from the running application's,
 * and if one is found downloads and launches the installer it points to. NewVersionAvailableAsync
 * reads the version from the file's first line and the installer URL from its second, then
 * confirms the URL answers a HEAD request. It leaves that URL, a temp-folder file path and a live
 * HttpClient in static fields. DownloadAndInstallNewVersionAsync reads those fields, so it must
 * follow a check that returned true. It streams the installer to disk while reporting progress,
 * verifies the file's Authenticode signature, then starts it elevated, through msiexec for .msi
 * files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;


namespace Utilities
{
    public static class CheckForNewVersion
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created fresh for each check through Initialize; each check that returns false disposes
        /// it, and a true result leaves it open so the download can reuse it.
        /// </summary>
        private static HttpClient httpClient;

        private static string VersionCheckURL;
        /// <summary>
        /// Trimmed second line of the version file; DownloadAndInstallNewVersionAsync downloads
        /// from it.
        /// </summary>
        private static string NewVersionURL;
        /// <summary>
        /// Temp-folder path the installer is written to and launched from, named after the last
        /// path segment of NewVersionURL.
        /// </summary>
        private static string filePath;

        /// <summary>
        /// Where the version files live; a run or a test points it at another server.
        /// </summary>
        public static string UpdateServerBaseAddress { get; set; } = "https://downloads.example/files/";


        /// <summary>
        /// Creates a client only while the field is null; NewVersionAvailableAsync nulls it first,
        /// so each check gets a new one.
        /// </summary>
        private static void Initialize()
        {
            if (httpClient == null)
            {
                httpClient = new HttpClient(new HttpClientHandler());
            }
        }

        public static async Task<bool> NewVersionAvailableAsync(string versionCheckFileName)
        {
            // Falls back to this library's own assembly when no entry assembly is available.
            AssemblyName name = Assembly.GetEntryAssembly()?.GetName() ?? Assembly.GetExecutingAssembly().GetName();

            Version version = name.Version;
            string currentVersion = version != null ? version.ToString() : "unknown";
            log.Info("Checking for new version. Current version is " + currentVersion);
            // Plain concatenation, so the base address must end in '/': "…/files/" +
            // "version.txt".
            VersionCheckURL = UpdateServerBaseAddress + versionCheckFileName;
            // A check that found no new version disposed the client, so each check starts a new one.
            httpClient = null;
            Initialize();
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, VersionCheckURL);

            try
            {
                var fileResponse = await httpClient.SendAsync(requestMessage);
                var fileContents = await fileResponse.Content.ReadAsStringAsync();
                string[] fileLines = fileContents.Split('\n');
                log.Info("Version received from server is "+  fileLines[0]);
                bool newVersionAvailable = fileLines[0].Trim() != currentVersion;


                if (newVersionAvailable)
                {
                    log.Info("New version available: " + newVersionAvailable);
                    if (fileLines.Length >= 2)
                    {
                        NewVersionURL = fileLines[1].Trim(); //file can end in \n or \r or \r\n
                        filePath = Path.Combine(Path.GetTempPath(), GetFileNameFromUrl(NewVersionURL));

                        // Removes a file left by an earlier download so the new download starts
                        // from an empty file.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    };

                    // HEAD returns only the status and headers, proving the installer URL is
                    // reachable without downloading it.
                    var request = new HttpRequestMessage(HttpMethod.Head, NewVersionURL);

                    // The token cancels the HEAD request after 10 seconds; the filter on the next
                    // catch separates that timeout from other failures, which fall to the general
                    // catch.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    {
                        HttpResponseMessage response;
                        try
                        {
                            response = await httpClient.SendAsync(request, cts.Token);
                        }
                        catch (OperationCanceledException) when (cts.IsCancellationRequested)
                        {
                            log.Info("Head request to "+ NewVersionURL+ " timed out after 10 seconds");
                            httpClient.Dispose();
                            return false; // treated as unsuccessful/timeout
                        }
                        catch (Exception ex)
                        {
                            log.Info("New version URL "+ NewVersionURL + " not found", ex);
                            httpClient.Dispose();
                            return false;
                        }
                        // Only the status is read, which stays readable after the response is released.
                        response.Dispose();

                        // Returning true leaves httpClient open and NewVersionURL and filePath
                        // set, which the download step needs.
                        if (response.IsSuccessStatusCode)
                        {
                            log.Info("New version download URL is accessible");
                            return true;
                        }
                        else
                        {
                            log.Info("New version url: "+ NewVersionURL + " is not accessible");
                            httpClient.Dispose();
                            return false;
                        }
                    }

                }
                // Reached when the trimmed server version equals the running version.
                httpClient.Dispose();
                return false;
            }
            catch
            {   log.Error("Error in retrieving new version");
                // Failures while fetching or reading the version file end here; as with every
                // false result, the client is disposed.
                httpClient.Dispose();
                return false;
            }
                
        }

        /// <summary>
        /// Returns (true, empty string) once the installer process has started, otherwise false
        /// with a message. Failures after the file is written delete it before returning.
        /// </summary>
        public static async Task<(bool, string)> DownloadAndInstallNewVersionAsync(IProgress<double> progress)
        {
            try
            {
               
                int totalBytesRead = 0;
                double progressReport = 0;
                
                log.Info("Entering new version download and install");
                // ResponseHeadersRead hands back the response once headers arrive, so the body is
                // read in chunks below rather than buffered whole, which is what allows progress
                // reports.
                using var response = await httpClient.GetAsync(NewVersionURL, HttpCompletionOption.ResponseHeadersRead);

                log.Info("Received response from server");
                if (response.IsSuccessStatusCode)
                {
                    // Null when the server sends no Content-Length; the loop then writes the file
                    // without reporting progress.
                    var totalLength = response.Content.Headers.ContentLength;
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        // 100,000-byte chunks; ReadAsync may return fewer bytes, and 0 marks the
                        // end of the stream.
                        byte[] buffer = new byte[100000];

                        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                        while (bytesRead != 0)
                        {
                            
                            fileStream.Write(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;
                            // Call the progress callback with the updated progress percentage
                            if (totalLength.HasValue && totalLength.Value > 0)
                            {
                                // A fraction from 0 to 1: with Content-Length 250,000 and full
                                // reads, the reports are 0.4, 0.8, then 1.0.
                                progressReport = (double)totalBytesRead/ totalLength.Value;
                                progress?.Report(progressReport);
                            }
                            bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                        }
                    }

                    log.Info("Download from server complete");

                    // Once Windows has verified the installer's signature, run it with elevated privileges. Prefer running MSI via msiexec (so we can pass /i)
                    // and request elevation with "runas". If the installer is not an MSI, run the executable directly with "runas".
                    try
                    {
                        if (!File.Exists(filePath))
                        {
                            log.Error("Installer file not found: " + filePath);
                            return (false, "Installer file not found");
                        }

                        // The signature is checked on the file as written to disk, before anything
                        // runs it; a file that fails is deleted.
                        if (!HasValidSignature(filePath))
                        {
                            log.Error("Installer signature is not valid: " + filePath);
                            File.Delete(filePath);
                            return (false, "Installer signature is not valid");
                        }

                        // The extension comes from the temp file name, taken from the URL path, so
                        // an MSI served from a path not ending in ".msi" goes to the direct-start
                        // branch.
                        var extension = Path.GetExtension(filePath)?.ToLowerInvariant() ?? string.Empty;
                        ProcessStartInfo processStartInfo;

                        if (extension == ".msi")
                        {
                            // Use msiexec.exe so that we can pass /i and other switches that MSI expects.
                            processStartInfo = new ProcessStartInfo
                            {
                                FileName = "msiexec.exe",
                                Arguments = "/i \"" + filePath + "\"",
                                UseShellExecute = true,         // required for runas/verb to prompt elevation
                                Verb = "runas",               // request elevation prompt
                                WorkingDirectory = Path.GetDirectoryName(filePath) ?? Path.GetTempPath()
                            };
                        }
                        else
                        {
                            // For EXE installers (or other executables) start the file directly and request elevation.
                            processStartInfo = new ProcessStartInfo
                            {
                                FileName = filePath,
                                UseShellExecute = true,
                                Verb = "runas",
                                WorkingDirectory = Path.GetDirectoryName(filePath) ?? Path.GetTempPath()
                            };
                        }

                        // Start the installer asynchronously-ish without waiting for it to finish.
                        try
                        {
                            // With UseShellExecute and the "runas" verb, Windows asks the user for
                            // elevation; the call returns once the process starts, without waiting
                            // for the installer to finish.
                            Process? p = System.Diagnostics.Process.Start(processStartInfo);
                            if (p == null)
                            {
                                log.Error("Process.Start returned null");
                                File.Delete(filePath);
                                return (false, "Failed to start installer");
                            }
                            log.Info("New version installer started (pid=" + p.Id + ")");
                            return (true,String.Empty);
                        }
                        catch (System.ComponentModel.Win32Exception win32Ex)
                        {
                            // Win32Exception typically contains the "The operation was canceled by the user." message
                            // when the UAC prompt is cancelled. Handle it gracefully without treating it as an unhandled exception.
                            log.Warn("Installer start failed (Win32): " + win32Ex.Message, win32Ex);
                            File.Delete(filePath);
                            return (false, "Installer launch was cancelled or failed");
                        }
                        catch (InvalidOperationException invOp)
                        {
                            // Process.Start sometimes throws InvalidOperationException when UseShellExecute is true
                            // and must not be null (framework/edge cases). We will try a non-shell fallback below.
                            log.Warn("Process.Start failed with InvalidOperationException; attempting non-shell fallback. " + invOp.Message, invOp);
                            // try non-shell start as fallback (no runas)
                            var fallback = new ProcessStartInfo
                            {
                                FileName = processStartInfo.FileName,
                                Arguments = processStartInfo.Arguments,
                                UseShellExecute = false,
                                WorkingDirectory = processStartInfo.WorkingDirectory
                            };
                            // This start runs without the shell, so no "runas" verb and no
                            // elevation prompt apply.
                            try
                            {
                                Process? p2 = Process.Start(fallback);
                                if (p2 == null)
                                {
                                    log.Error("Fallback Process.Start returned null");
                                    File.Delete(filePath);
                                    return (false, "Failed to start installer (fallback)");
                                }
                                log.Info("New version installer started via fallback (pid=" + p2.Id + ")");
                                return (true, String.Empty);
                            }
                            catch (Exception fallbackEx)
                            {
                                log.Error("Fallback start failed", fallbackEx);
                                File.Delete(filePath);
                                return (false, "Internal error starting installer");
                            }
                        }
                        catch (UnauthorizedAccessException uaEx)
                        {
                            log.Error("Access denied when starting installer: " + uaEx.Message, uaEx);
                            File.Delete(filePath);
                            return (false, "Insufficient permissions to start installer");
                        }
                        catch (Exception exStart)
                        {
                            log.Error("Unexpected error starting installer", exStart);
                            File.Delete(filePath);
                            return (false, exStart.Message);
                        }
                    }
                    catch (Exception exOuter)
                    {
                        // Catch-all for defensive safety; should rarely run because we return earlier in normal paths.
                        log.Error("Error preparing installer start", exOuter);
                        File.Delete(filePath);
                        return (false, exOuter.Message);
                    }

                }
                else
                {log.Info("Unable to get the new version from the server");
                    // Nothing was written to disk on this path, so there is no file to delete.
                    return (false,"Unable to get the new version from the server");
                }
            }
            catch (Exception ex)
            {//Could be problem with either the download or the launch of the installer. Delete the file in any case
                // Reached for failures in the request or the download loop; the partial file is
                // removed.
                File.Delete(filePath);
                log.Error("Error in retrieving new version", ex);
                return (false,ex.Message);
            }
        }

        /// <summary>
        /// True only when Windows (WinVerifyTrust) finds a valid Authenticode signature on the file that
        /// chains to a trusted root; an unsigned or altered file, or a system that cannot check, gives false.
        /// </summary>
        private static bool HasValidSignature(string path)
        {
            // Both unmanaged buffers are freed in the finally block, whatever the outcome.
            IntPtr fileName = Marshal.StringToHGlobalUni(path);
            IntPtr fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                // Only the size and the path pointer are set; hFile and pgKnownSubject stay zero.
                Marshal.StructureToPtr(new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = fileName }, fileInfo, false);
                // Each cbStruct holds its struct's marshalled size; unset fields such as
                // fdwRevocationChecks and dwStateAction stay zero.
                var data = new WinTrustData { cbStruct = (uint)Marshal.SizeOf<WinTrustData>(), dwUIChoice = 2 /* no UI */, dwUnionChoice = 1 /* a file */, pFile = fileInfo };
                Guid genericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // WinVerifyTrust returns 0 only on success; any nonzero status becomes false.
                return WinVerifyTrust(new IntPtr(-1), ref genericVerifyV2, ref data) == 0;
            }
            catch (Exception ex)
            {
                log.Error("Unable to verify the installer's signature", ex);
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(fileName);
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order so the marshalled bytes match
        /// what wintrust.dll reads; reordering or removing fields breaks the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and types must match the native structure, and cbStruct is taken from this
        /// layout, so adding or removing a field changes the size passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

        private static string GetFileNameFromUrl(string url)
        {
            //Doesn't work for indirect URLs - then it will return the download indicator for the file version
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("URL is null or empty", nameof(url));

            try
            {
                var uri = new Uri(url);
                string path = uri.AbsolutePath; // excludes query and fragment
                string file = Path.GetFileName(WebUtility.UrlDecode(path));
                return file;
            }
            catch (UriFormatException)
            {
                // Fallback for relative or malformed URL: take the part after the last '/'
                string decodedUrl = WebUtility.UrlDecode(url);
                // Example: the relative "files/Setup.msi" fails Uri parsing and gives "Setup.msi";
                // a string with no '/' is returned whole after decoding.
                int idx = decodedUrl.LastIndexOf('/');
                string candidate = idx >= 0 ? decodedUrl.Substring(idx + 1) : decodedUrl;
                return candidate;
            }
        }
    }
}
