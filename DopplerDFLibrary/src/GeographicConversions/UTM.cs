/*
 * Projects between degrees and zone-based easting and northing. Zone and BandLetter decide where a
 * point belongs. ToUTM runs the forward series around the zone's central meridian, and FromUTM
 * inverts it through a footpoint latitude. MGRS calls these helpers one by one, while
 * Convert_Geodetic_To_UTM chains the three forward steps. The methods keep no state and share only
 * the constants.
 */
namespace DopplerDFLibrary.GeographicConversions
{
    /// <summary>
    /// Universal Transverse Mercator on the WGS84 ellipsoid (series of Snyder, USGS Professional
    /// Paper 1395), with the Norway and Svalbard zone exceptions.
    /// </summary>
    internal static class UTM
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double K0 = 0.9996;
        private const double FalseEasting = 500000.0;
        private const double FalseNorthingSouth = 10000000.0;
        /// <summary>
        /// E2 is the first eccentricity squared and EP2 the second, e²/(1-e²).
        /// </summary>
        private const double E2 = F * (2 - F);
        private const double EP2 = E2 / (1 - E2);
        private const string BandLetters = "CDEFGHJKLMNPQRSTUVWX";

        /// <summary>
        /// Degrees in; zone 1 to 60, latitude band letter, easting and northing in metres.
        /// </summary>
        public static void Convert_Geodetic_To_UTM(double latitude, double longitude, out int zone, out char letter, out double easting, out double northing)
        {
            zone = Zone(latitude, longitude);
            letter = BandLetter(latitude);
            ToUTM(latitude, longitude, zone, out easting, out northing);
        }

        internal static int Zone(double latitude, double longitude)
        {
            if (longitude >= 180) longitude -= 360;
            // Example: longitude 10 gives floor(190/6)+1 = 32.
            int zone = (int)Math.Floor((longitude + 180) / 6) + 1;
            // At 56 to 64°N, longitudes 3 to 12°E are moved into zone 32, so longitude 4 there
            // becomes 32 instead of 31.
            if (latitude >= 56 && latitude < 64 && longitude >= 3 && longitude < 12) zone = 32;
            // At 72 to 84°N and 0 to 42°E, only the odd zones 31, 33, 35 and 37 are used, each
            // widened over the even zones it replaces.
            if (latitude >= 72 && latitude < 84 && longitude >= 0 && longitude < 42)
                zone = longitude < 9 ? 31 : longitude < 21 ? 33 : longitude < 33 ? 35 : 37;
            return zone;
        }

        /// <summary>
        /// 8° bands from C at 80°S to X, which runs from 72°N to 84°N.
        /// </summary>
        internal static char BandLetter(double latitude)
        {
            // Latitude 84 gives 20, which is clamped to 19 (X); latitudes below 80°S clamp to C.
            int band = (int)Math.Floor((latitude + 80) / 8);
            return BandLetters[Math.Clamp(band, 0, BandLetters.Length - 1)];
        }

        /// <summary>
        /// Latitude of the southern edge of a band, or NaN for a letter that is no band.
        /// </summary>
        internal static double BandSouth(char letter)
        {
            int band = BandLetters.IndexOf(char.ToUpperInvariant(letter));
            // 'T' is index 15, so its edge is 15*8-80 = 40.
            return band < 0 ? double.NaN : band * 8 - 80;
        }

        private static double CentralMeridian(int zone) => (zone - 1) * 6 - 180 + 3;

        /// <summary>
        /// Distance in metres along the meridian from the equator to latitude phi in radians, as a
        /// series in e².
        /// </summary>
        private static double MeridianArc(double phi)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            return A * ((1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
                - (3 * E2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
                - (35 * e6 / 3072) * Math.Sin(6 * phi));
        }

        /// <summary>
        /// Degrees to easting and northing in the given zone; southern latitudes get the 10 000 km
        /// false northing.
        /// </summary>
        internal static void ToUTM(double latitude, double longitude, int zone, out double easting, out double northing)
        {
            double phi = latitude * Math.PI / 180;
            // Wrapping keeps the offset within ±π, so longitudes 359 and -1 measure the same
            // distance from the meridian.
            double dLambda = (longitude - CentralMeridian(zone)) * Math.PI / 180;
            if (dLambda > Math.PI) dLambda -= 2 * Math.PI;
            if (dLambda < -Math.PI) dLambda += 2 * Math.PI;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            // n is the radius of curvature across the meridian, and a is the longitude offset
            // scaled by cos phi.
            double n = A / Math.Sqrt(1 - E2 * sin * sin);
            double t = tan * tan;
            double c = EP2 * cos * cos;
            double a = cos * dLambda;

            // On the central meridian a is 0, so easting is exactly 500 000 and northing is K0
            // times the meridian arc.
            easting = FalseEasting + K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
                + (5 - 18 * t + t * t + 72 * c - 58 * EP2) * Math.Pow(a, 5) / 120);
            northing = K0 * (MeridianArc(phi) + n * tan * (a * a / 2
                + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * EP2) * Math.Pow(a, 6) / 720));
            // Only the sign of the latitude picks the false northing, so the equator gets none.
            if (latitude < 0) northing += FalseNorthingSouth;
        }

        /// <summary>
        /// Easting and northing in a zone back to degrees.
        /// </summary>
        internal static void FromUTM(int zone, bool southern, double easting, double northing, out double latitude, out double longitude)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            // The caller says whether the southern false northing applies; it is not inferred from
            // the northing value.
            double m = (southern ? northing - FalseNorthingSouth : northing) / K0;
            double mu = m / (A * (1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            // phi1 is the footpoint latitude, the latitude on the central meridian whose meridian
            // arc equals m.
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);
            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double n1 = A / Math.Sqrt(1 - E2 * sin * sin);
            double t1 = tan * tan;
            double c1 = EP2 * cos * cos;
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sin * sin, 1.5);
            // d is the easting offset in units of the scaled radius; the two series below correct
            // the footpoint by powers of d.
            double d = (easting - FalseEasting) / (n1 * K0);

            double phi = phi1 - (n1 * tan / r1) * (d * d / 2
                - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * EP2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * EP2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lambda = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * EP2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos;

            latitude = phi * 180 / Math.PI;
            // The result is the meridian plus lambda, and it is not wrapped into -180 to 180.
            longitude = CentralMeridian(zone) + lambda * 180 / Math.PI;
        }
    }
}
