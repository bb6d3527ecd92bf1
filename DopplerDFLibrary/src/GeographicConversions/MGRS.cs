/*
 * Converts between latitude/longitude and grid strings by way of UTM. The forward path finds the
 * zone and projects to easting and northing. It then turns the 100 km square into a column letter
 * and a row letter and truncates the remainders to the requested number of digits. The reverse
 * path parses the string, rebuilds easting and northing, and picks the 2000 km repeat of the row
 * letter that falls inside the latitude band before projecting back.
 */
using System.Text.RegularExpressions;

namespace DopplerDFLibrary.GeographicConversions
{
    /// <summary>
    /// Military Grid Reference System on WGS84 UTM (80°S to 84°N), with the 100 km square letters
    /// of the WGS84 ("AA") scheme. Angles are in radians. Returns 0 when good, else an error code.
    /// </summary>
    internal static class MGRS
    {
        /// <summary>
        /// On failure the forward method leaves its output string unchanged and the reverse method
        /// leaves both outputs at zero.
        /// </summary>
        internal const int NoError = 0;
        internal const int LatitudeError = 1;
        internal const int LongitudeError = 2;
        internal const int StringError = 3;
        internal const int PrecisionError = 4;

        /// <summary>
        /// Column letters of the three zone sets (zone 1, 2, 3, then again) and the 20 row letters;
        /// I and O are never used.
        /// </summary>
        private static readonly string[] ColumnLetters = { "ABCDEFGH", "JKLMNPQR", "STUVWXYZ" };
        private const string RowLetters = "ABCDEFGHJKLMNPQRSTUV";
        private static readonly Regex Pattern = new Regex(@"^(\d{1,2})([C-HJ-NP-X])([A-HJ-NP-Z])([A-HJ-NP-V])(\d*)$", RegexOptions.IgnoreCase);

        public static int Convert_Geodetic_To_MGRS(double latitude, double longitude, int precision, ref string mgrs)
        {
            double lat = latitude * 180 / Math.PI;
            double lon = longitude * 180 / Math.PI;
            // Longitudes from 180 to 360 pass because UTM.Zone and UTM.ToUTM fold them back into
            // -180 to 180.
            if (lat < -80 || lat > 84) return LatitudeError;
            if (lon < -180 || lon > 360) return LongitudeError;
            if (precision < 0 || precision > 5) return PrecisionError;

            int zone = UTM.Zone(lat, lon);
            UTM.ToUTM(lat, lon, zone, out double easting, out double northing);
            int column = (int)Math.Floor(easting / 100000);
            // The 10 000 km southern false northing is 100 squares, a multiple of 20, so it does
            // not shift the row letter.
            int row = (int)Math.Floor(northing / 100000) % 20;
            if (column < 1 || column > 8) return LongitudeError;

            // Example: zone 31 uses set (31-1)%3 = 0, ABCDEFGH, so easting 435 678 (column 4)
            // gives D. Northing 5 123 456 gives row 51 % 20 = 11, which is M with no shift because
            // 31 is odd; even zones start their rows five letters on.
            char columnLetter = ColumnLetters[(zone - 1) % 3][column - 1];
            char rowLetter = RowLetters[(row + (zone % 2 == 0 ? 5 : 0)) % 20];
            // Digits are truncated, not rounded: precision 2 makes unit 1000, so remainders 35 678
            // and 23 456 give 35 and 23, and the string ends DM3523.
            double unit = Math.Pow(10, 5 - precision);
            string digits = precision == 0 ? string.Empty :
                ((int)Math.Floor((easting % 100000) / unit)).ToString("D" + precision) +
                ((int)Math.Floor((northing % 100000) / unit)).ToString("D" + precision);
            mgrs = zone.ToString("D2") + UTM.BandLetter(lat) + columnLetter + rowLetter + digits;
            return NoError;
        }

        public static int Convert_MGRS_To_Geodetic(string mgrs, out double latitude, out double longitude)
        {
            latitude = 0;
            longitude = 0;
            Match m = Pattern.Match((mgrs ?? string.Empty).Replace(" ", string.Empty));
            // Easting and northing need the same digit count, from one to five each, or none at
            // all.
            if (!m.Success || m.Groups[5].Length % 2 != 0 || m.Groups[5].Length > 10) return StringError;

            int zone = int.Parse(m.Groups[1].Value);
            char band = char.ToUpperInvariant(m.Groups[2].Value[0]);
            int column = ColumnLetters[(zone - 1) % 3].IndexOf(char.ToUpperInvariant(m.Groups[3].Value[0]));
            int row = RowLetters.IndexOf(char.ToUpperInvariant(m.Groups[4].Value[0]));
            // The regex lets zone 0 and zones 61 to 99 through, and accepts column letters from
            // any set; a letter outside this zone's set gives -1 from IndexOf.
            if (zone < 1 || zone > 60 || column < 0) return StringError;

            string digits = m.Groups[5].Value;
            int precision = digits.Length / 2;
            double unit = Math.Pow(10, 5 - precision);
            double eastingInSquare = precision == 0 ? 0 : int.Parse(digits.Substring(0, precision)) * unit;
            double northingInSquare = precision == 0 ? 0 : int.Parse(digits.Substring(precision)) * unit;

            double easting = (column + 1) * 100000 + eastingInSquare;
            // Undoes the even-zone shift; adding 20 keeps the index within 0 to 19.
            row = (row - (zone % 2 == 0 ? 5 : 0) + 20) % 20;
            double northing = row * 100000 + northingInSquare;

            // The row letters repeat every 2000 km: take the repeat that lies in the latitude band.
            double bandSouth = UTM.BandSouth(band);
            UTM.ToUTM(bandSouth, (zone - 1) * 6 - 180 + 3, zone, out _, out double bandNorthing);
            while (northing < bandNorthing - 100000) northing += 2000000;

            UTM.FromUTM(zone, bandSouth < 0, easting, northing, out double lat, out double lon);
            latitude = lat * Math.PI / 180;
            longitude = lon * Math.PI / 180;
            return NoError;
        }
    }
}
