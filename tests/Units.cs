using System.Diagnostics;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Tests that use UDP 9007 or the discovery pipe run one after another in this collection.
    /// </summary>
    [CollectionDefinition("Port9007", DisableParallelization = true)]
    public class Port9007Collection { }

    /// <summary>
    /// The packets a unit sends to UDP 9007, laid out as DopDFDiscover and DFManager read them.
    /// </summary>
    internal static class UnitPackets
    {
        public static byte[] Beacon(string model, byte[] ip, ushort port, byte[] mac)
        {
            var bytes = new byte[27];
            Encoding.ASCII.GetBytes(model, 0, 15, bytes, 0);
            for (int i = 0; i < 4; i++) bytes[15 + i] = ip[3 - i];
            BitConverter.GetBytes(port).CopyTo(bytes, 19);
            mac.CopyTo(bytes, 21);
            return bytes;
        }

        public static byte[] Status(byte[] ip, float lat, float lon, byte major, byte minor, byte flags)
        {
            var bytes = new byte[20];
            for (int i = 0; i < 4; i++) bytes[i] = ip[3 - i];
            BitConverter.GetBytes(lat).CopyTo(bytes, 4);
            BitConverter.GetBytes(lon).CopyTo(bytes, 8);
            bytes[13] = major;
            bytes[14] = minor;
            bytes[15] = flags;
            return bytes;
        }

        public static void Send(params byte[][] packets)
        {
            using var udp = new UdpClient();
            foreach (var p in packets) udp.Send(p, p.Length, "127.0.0.1", 9007);
        }

        /// <summary>
        /// One read of the service's pipe, as its clients make it; null when nothing answers.
        /// </summary>
        public static string ReadPipe()
        {
            using var pipe = new NamedPipeClientStream(".", "DopDiscoverPipe", PipeDirection.In);
            try { pipe.Connect(1000); } catch (TimeoutException) { return null; }
            using var reader = new StreamReader(pipe);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// DopDFDiscover.exe run under mono-service; disposing ends it by its process id (SIGTERM, so
    /// OnStop runs).
    /// </summary>
    internal sealed class DiscoverService : IDisposable
    {
        public int Pid { get; }

        public DiscoverService(string lockFile)
        {
            string exe = typeof(DiscoverService).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "DopDFDiscoverExe").Value;
            File.Delete(lockFile);
            Process.Start("mono-service", $"-l:{lockFile} -d:{Path.GetDirectoryName(exe)} DopDFDiscover.exe").WaitForExit();
            var until = DateTime.Now.AddSeconds(20);
            while (Pid == 0 && DateTime.Now < until)
            {
                Thread.Sleep(100);
                if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out int pid)) Pid = pid;
            }
            Assert.True(Pid != 0, "mono-service did not start DopDFDiscover");
        }

        public void Dispose()
        {
            Process.Start("kill", Pid.ToString()).WaitForExit();
            try { Process.GetProcessById(Pid).WaitForExit(10000); } catch (ArgumentException) { }
        }
    }
}
