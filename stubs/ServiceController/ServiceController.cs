// STAND-IN for the Windows service manager's System.ServiceProcess.ServiceController, referenced in
// place of the package when not building on Windows. Only the members DFManager and AlvoVoModel
// call. It maps services onto Mono's service host: a service exists and runs while the mono-service
// lock file <temp dir>/<ServiceName>.exe.lock names a live process. Stop sends that process
// SIGTERM (so the service's OnStop runs); Start runs again the command line that Stop ended.
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
        Paused = 7,
    }

    /// <summary>
    /// Thrown by WaitForStatus when the status is not reached in time.
    /// </summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        private const string LockSuffix = ".exe.lock";
        private const int SIGTERM = 15;

        private string[] stoppedCommandLine;
        private string stoppedDirectory;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status => ProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        /// <summary>
        /// The services whose lock file names a live process.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(Path.GetTempPath(), "*" + LockSuffix)
                .Select(f => new ServiceController(Path.GetFileName(f)[..^LockSuffix.Length]))
                .Where(s => s.ProcessId() > 0)
                .ToArray();
        }

        /// <summary>
        /// Status is read afresh on every call, so there is nothing to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        public void Stop()
        {
            int pid = ProcessId();
            if (pid <= 0) throw new InvalidOperationException($"Service {ServiceName} is not running.");
            stoppedCommandLine = File.ReadAllText($"/proc/{pid}/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
            stoppedDirectory = new DirectoryInfo($"/proc/{pid}/cwd").LinkTarget;
            if (kill(pid, SIGTERM) != 0) throw new InvalidOperationException($"Cannot stop service {ServiceName}.");
        }

        public void Start()
        {
            if (stoppedCommandLine == null) throw new InvalidOperationException($"Service {ServiceName} has no command line to start.");
            // In the background with no input or output, as the mono-service script starts it.
            var start = new ProcessStartInfo("/bin/sh") { WorkingDirectory = stoppedDirectory };
            foreach (string arg in new[] { "-c", "\"$@\" </dev/null >/dev/null 2>&1 &", "sh" }.Concat(stoppedCommandLine)) start.ArgumentList.Add(arg);
            Process.Start(start).WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > until) throw new TimeoutException($"Service {ServiceName} did not reach {desiredStatus}.");
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// The live process the lock file names, or 0.
        /// </summary>
        private int ProcessId()
        {
            string lockFile = Path.Combine(Path.GetTempPath(), ServiceName + LockSuffix);
            try
            {
                if (!int.TryParse(File.ReadAllText(lockFile).Trim(), out int pid)) return 0;
                using var process = Process.GetProcessById(pid);
                return process.HasExited ? 0 : pid;
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is InvalidOperationException)
            {
                return 0;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}
