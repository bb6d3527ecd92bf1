using System.ComponentModel;
using System.Globalization;

namespace DopplerDFLibrary
{
    /// <summary>
    /// Reads the GPS and compass sentences (GGA, VTG, RMC, HDM) that reach DFParameters through
    /// serial pass-through. Each decoder takes the sentence from its talker id on, checksum already
    /// checked; empty fields leave their value as it was. PropertyChanged names the value that
    /// changed.
    /// </summary>
    internal class NMEA : INotifyPropertyChanged
    {
        private const double KnotsToKph = 1.852;
        private const double KphToMph = 1 / 1.609344;

        private double latitude;
        private double longitude;
        private double heading;
        private double speedKPH;
        private double altitudeMeters;
        private double compassHeading;
        private double magneticHeading;
        private int quality;
        private double magneticVariation;
        private DateTime timeOfFix;
        /// <summary>
        /// Once an RMC sentence is seen, only RMC times (which carry the date) go to TimeKeeper.
        /// </summary>
        private bool rmcSeen;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Signed decimal degrees, north positive.
        /// </summary>
        public double Latitude => latitude;
        /// <summary>
        /// Signed decimal degrees, east positive.
        /// </summary>
        public double Longitude => longitude;
        /// <summary>
        /// Course over ground in degrees from true north.
        /// </summary>
        public double Heading => heading;
        public double SpeedKPH => speedKPH;
        public double SpeedMPH => speedKPH * KphToMph;
        public double AltitudeMeters => altitudeMeters;
        /// <summary>
        /// Heading of the compass (HDM), degrees from magnetic north.
        /// </summary>
        public double CompassHeading => compassHeading;
        /// <summary>
        /// Course over ground in degrees from magnetic north (VTG).
        /// </summary>
        public double MagneticHeading => magneticHeading;
        /// <summary>
        /// Number of satellites in use (GGA).
        /// </summary>
        public int Quality => quality;
        /// <summary>
        /// Degrees, east positive (RMC).
        /// </summary>
        public double MagneticVariation => magneticVariation;
        /// <summary>
        /// UTC time of the last fix.
        /// </summary>
        public DateTime TimeOfFix => timeOfFix;

        /// <summary>
        /// GGA: time, latitude, N/S, longitude, E/W, fix quality, satellites, HDOP, altitude, M.
        /// </summary>
        public void DecodeGGAMessage(string sentence)
        {
            string[] f = Fields(sentence);
            if (f.Length < 10) return;
            SetPosition(f[2], f[3], f[4], f[5]);
            if (int.TryParse(f[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out int satellites))
                Set(ref quality, satellites, "GPSQuality");
            if (TryNumber(f[9], out double altitude))
                Set(ref altitudeMeters, altitude, "Altitude");
            if (TryTime(f[1], out TimeSpan time))
                SetTimeOfFix(DateTime.UtcNow.Date + time, !rmcSeen);
        }

        /// <summary>
        /// VTG: true course, T, magnetic course, M, speed in knots, N, speed in km/h, K.
        /// </summary>
        public void DecodeVTGMessage(string sentence)
        {
            string[] f = Fields(sentence);
            if (f.Length < 8) return;
            if (TryNumber(f[1], out double course))
                Set(ref heading, course, "Heading");
            if (TryNumber(f[3], out double magneticCourse))
                Set(ref magneticHeading, magneticCourse, "MagneticHeading");
            if (TryNumber(f[7], out double kph))
                Set(ref speedKPH, kph, "Speed");
        }

        /// <summary>
        /// RMC: time, status, latitude, N/S, longitude, E/W, speed in knots, true course, date
        /// (ddmmyy), magnetic variation, E/W.
        /// </summary>
        public void DecodeRMCMessage(string sentence)
        {
            string[] f = Fields(sentence);
            if (f.Length < 10) return;
            rmcSeen = true;
            SetPosition(f[3], f[4], f[5], f[6]);
            if (TryNumber(f[7], out double knots))
                Set(ref speedKPH, knots * KnotsToKph, "Speed");
            if (TryNumber(f[8], out double course))
                Set(ref heading, course, "Heading");
            if (f.Length > 11 && TryNumber(f[10], out double variation))
                Set(ref magneticVariation, f[11] == "W" ? -variation : variation, "MagneticVariation");
            if (TryTime(f[1], out TimeSpan time) &&
                DateTime.TryParseExact(f[9], "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                SetTimeOfFix(date + time, true);
        }

        /// <summary>
        /// HDM: heading, M.
        /// </summary>
        public void DecodeHDMMessage(string sentence)
        {
            string[] f = Fields(sentence);
            if (f.Length > 1 && TryNumber(f[1], out double compass))
                Set(ref compassHeading, compass, "CompassHeading");
        }

        private static string[] Fields(string sentence)
        {
            int star = sentence.IndexOf('*');
            return (star >= 0 ? sentence.Substring(0, star) : sentence).Trim().Split(',');
        }

        private static bool TryNumber(string field, out double value)
        {
            return double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// hhmmss or hhmmss.ss.
        /// </summary>
        private static bool TryTime(string field, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            if (field.Length < 6 || !TryNumber(field.Substring(4), out double seconds)) return false;
            if (!int.TryParse(field.Substring(0, 2), out int h) || !int.TryParse(field.Substring(2, 2), out int m)) return false;
            time = new TimeSpan(h, m, 0) + TimeSpan.FromSeconds(seconds);
            return true;
        }

        /// <summary>
        /// Degrees and minutes (ddmm.mmmm, dddmm.mmmm) with a hemisphere letter to signed degrees.
        /// </summary>
        private void SetPosition(string lat, string ns, string lon, string ew)
        {
            if (TryNumber(lat, out double la) && TryNumber(lon, out double lo))
            {
                la = Math.Floor(la / 100) + (la % 100) / 60.0;
                lo = Math.Floor(lo / 100) + (lo % 100) / 60.0;
                Set(ref latitude, ns == "S" ? -la : la, "Latitude");
                Set(ref longitude, ew == "W" ? -lo : lo, "Longitude");
            }
        }

        /// <summary>
        /// DFParameters sets TimeKeeper.LastGpsReceiveUtc just before the decode, so the sentence's
        /// time goes to TimeKeeper here.
        /// </summary>
        private void SetTimeOfFix(DateTime utc, bool updateClock)
        {
            Set(ref timeOfFix, DateTime.SpecifyKind(utc, DateTimeKind.Utc), "TimeOfFix");
            if (updateClock)
                TimeKeeper.GPSUpdate = timeOfFix;
        }

        private void Set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
