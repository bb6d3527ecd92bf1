// STAND-IN for a direction-finder unit: see Unit.cs.
// Usage: DFDevice [serialNumber] [port] [latitude] [longitude]
using System.Globalization;

namespace DFDevice
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string serial = args.Length > 0 ? args[0] : "DF6510-1001";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5001;
            float lat = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 38.8895f;
            float lon = args.Length > 3 ? float.Parse(args[3], CultureInfo.InvariantCulture) : -77.0353f;

            var unit = new Unit(serial, port, lat, lon);
            unit.Start();
            Console.WriteLine($"Unit {serial} on 127.0.0.1:{unit.Port}, beaconing to UDP 127.0.0.1:9007");
            await unit.BeaconAsync();
        }
    }
}
