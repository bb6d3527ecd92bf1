/*
 * Holds one point as a latitude and a longitude object, and converts it to and from text in
 * decimal degrees, degrees and minutes, degrees, minutes and seconds, MGRS, and (for output only)
 * UTM. A static default format is shared by every instance: SetLocation and FromString use it to
 * read text when no format is given, and ToString uses it to write. Setting that default also sets
 * Angle's default for the three angle-based forms. Text parsing splits the input into tokens,
 * reads the hemisphere letters and numbers, and builds signed decimal degrees; MGRS goes through a
 * converter that works in radians. SetLocation changes an existing instance and returns a bool,
 * while FromString builds a new instance or returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace DopplerDFLibrary.GeographicConversions
{
    /// <summary>
    /// Change notification is raised only by the Latitude and Longitude property setters.
    /// SetLocation, Value, X and Y write the fields or their inner values directly, so those
    /// changes raise no PropertyChanged event.
    /// </summary>
    [Serializable]
    public class GeographicalLocation : INotifyPropertyChanged, IComparable<GeographicalLocation>, IEquatable<GeographicalLocation>
    {

        #region Location in worldpoint

        /// <summary>
        /// Each constructor creates its own Latitude and Longitude objects, so two locations never
        /// share these instances. This matters because Value, X and Y change them in place.
        /// </summary>
        private Latitude latitude;
        private Longitude longitude;


        #endregion

        /// <summary>
        /// This is the digit count passed to the MGRS converter by the parameterless ToString when
        /// the default format is MGRS. ToString(LocationFormat, int) clamps its own argument to
        /// 1..5, but this setter stores any value unchecked.
        /// </summary>
        private static int mgrsPrecision = 5;
        internal static int MgrsPrecision
        {
            get { return GeographicalLocation.mgrsPrecision; }
            set { GeographicalLocation.mgrsPrecision = value; }
        }

        /// <summary>
        /// The format used when displaying the value with ToString() and the format used to interpret new locations
        /// </summary>
        public enum LocationFormat
        {
            /// <summary>
            /// Unit is decimal degrees
            /// </summary>
            DEC = 0,
            /// <summary>
            /// Unit is degrees and decimal minutes
            /// </summary>
            DM = 1,
            /// <summary>
            /// Unit is degrees, minutes and seconds
            /// </summary>
            DMS = 2,
            /// <summary>
            /// Unit is military grid
            /// </summary>
            MGRS = 3,
            /// <summary>
            /// Unit is UTM zone, northing and easting
            /// </summary>
            UTM = 4
        }

        /// <summary>
        /// No initialiser is given, so the field starts as DEC, the enum's zero value. Because the
        /// field is not set through the property, Angle.DefaultFormat is not synchronised until
        /// DefaultFormat is assigned.
        /// </summary>
        private static LocationFormat defaultFormat;
        internal static LocationFormat DefaultFormat
        {
            get { return GeographicalLocation.defaultFormat; }
            set
            {
                GeographicalLocation.defaultFormat = value;
                // Only the three angle-based formats have an Angle counterpart. Assigning MGRS or
                // UTM leaves Angle.DefaultFormat at whatever it was last set to.
                switch (value)
                {
                    case LocationFormat.DEC:
                        Angle.DefaultFormat = Angle.AngleFormat.DEC;
                        break;
                    case LocationFormat.DM:
                        Angle.DefaultFormat = Angle.AngleFormat.DM;
                        break;
                    case LocationFormat.DMS:
                        Angle.DefaultFormat = Angle.AngleFormat.DMS;
                        break;
                }
            }
        }

       
        internal Latitude Latitude
        {
            get { return latitude; }
            set
            {
                // The event fires only when the != comparison reports a difference, so assigning
                // an equal value raises nothing.
                if (latitude != value)
                {
                    latitude = value;
                    OnPropertyChanged();
                }
            }
        }

        internal Longitude Longitude
        {
            get { return longitude; }
            set
            {
                if (longitude != value)
                {
                    longitude = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, which is "Latitude" or
        /// "Longitude" here. Listeners therefore receive the property's name without the setters
        /// passing it explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        #region Constructors
        /// <summary>
        /// Starts at 0° latitude and 0° longitude.
        /// </summary>
        internal GeographicalLocation()
        {
            this.latitude = new Latitude(0);
            this.longitude = new Longitude(0);
        }

        /// <summary>
        /// Only the numeric values are copied into new objects. Later in-place edits through Value,
        /// X or Y therefore do not reach the caller's Latitude and Longitude.
        /// </summary>
        internal GeographicalLocation(Latitude lat, Longitude lon)
        {
            this.latitude = new Latitude(lat.Value);
            this.longitude = new Longitude(lon.Value);
        }

        /// <summary>
        /// This copy constructor gives the new instance separate angle objects with the same values
        /// as the source.
        /// </summary>
        public GeographicalLocation(GeographicalLocation loc)
        {
            this.latitude = new Latitude(loc.latitude.Value);
            this.longitude = new Longitude(loc.longitude.Value);
        }

        internal GeographicalLocation(Latitude.LatDir latDir, double latAngle, Longitude.LongDir lonDir, double lonAngle)
        {
            this.latitude = new Latitude(latDir, latAngle);
            this.longitude = new Longitude(lonDir, lonAngle);
        }

        /// <summary>
        /// Constructor with latitude and longitude in decimal degrees.
        /// </summary>
        internal GeographicalLocation(double lat, double longi)
        {
            this.latitude = new Latitude(lat);
            this.longitude = new Longitude(longi);
        }

        /// <summary>
        /// A bad MGRS string throws ArgumentException here, whereas SetLocation returns false and
        /// FromString returns null for the same input.
        /// </summary>
        internal GeographicalLocation(string mgrsStr)
        {
            double latitude, longitude;
            int error_code = MGRS.Convert_MGRS_To_Geodetic(mgrsStr, out latitude, out longitude);
            if (error_code == 0)
            {
                // The MGRS converter returns radians, so both values are turned into degrees. A
                // location is set only when the error code is zero; any other code throws.
                this.latitude = new Latitude(latitude * 180.0 / Math.PI);
                this.longitude = new Longitude(longitude * 180.0 / Math.PI);
            }
            else
                throw new ArgumentException("Not a valid MGRS location: " + mgrsStr, nameof(mgrsStr));
        }
        #endregion Constructors

        /// <summary>
        /// Reads the string using the shared default format, which starts as DEC.
        /// </summary>
        internal bool SetLocation(string locStr)
        {
            return SetLocation(locStr, defaultFormat);
        }

        /// <summary>
        /// Returns true and replaces both coordinates only when the whole string parses and passes
        /// the range check in SetLocation(double, double). On any failure the current location
        /// stays unchanged.
        /// </summary>
        internal bool SetLocation(string locStr, LocationFormat format)
        {
            double degLat = 0.0;
            double degLong = 0.0;
            // The input is split on commas and spaces, and empty entries are dropped. For example,
            // "N 59, 54.5" and "N,59 54.5" both give the tokens N, 59 and 54.5. The MGRS branch
            // does not use these tokens and passes the raw string instead.
            List<string>? SubStrings = GetListOfValidStrings(locStr);
            switch (format)
            {
                case LocationFormat.MGRS:
                    {
                        // Despite their names, degLat and degLong hold radians at this point.
                        int error_code = MGRS.Convert_MGRS_To_Geodetic(locStr, out degLat, out degLong);
                        if (error_code == 0)
                        {
                            // Radians are converted to degrees before the range check. For
                            // example, π/2 gives 90.
                            return SetLocation(degLat * 180.0 / Math.PI, degLong * 180.0 / Math.PI);
                        }
                        return false;
                    }
                    
                case LocationFormat.DEC:
                    // DEC needs exactly two numeric tokens: latitude first, then longitude,
                    // signed. For example, "59.9,10.75" and "59.9 10.75" are both accepted.
                    if (SubStrings.Count == 2)
                    {
                        try
                        {
                            degLat = double.Parse(SubStrings[0]);
                            degLong = double.Parse(SubStrings[1]);
                            return SetLocation(degLat, degLong);
                        } catch(Exception)
                        {
                            return false;
                        }
                    }
                    return false;
                case LocationFormat.DM:
                    // DM expects six tokens: hemisphere, whole degrees and decimal minutes, for
                    // latitude and then longitude. For example, "N 59 54.5 E 10 45.2" gives 59 +
                    // 54.5/60 = 59.90833 and 10 + 45.2/60 = 10.75333. Degrees go through
                    // int.Parse, so "59.0" fails and the method returns false.
                    if (SubStrings.Count == 6)
                    {
                        try
                        {
                            degLat = int.Parse(SubStrings[1]) + double.Parse(SubStrings[2]) / 60.00;
                            degLong = int.Parse(SubStrings[4]) + double.Parse(SubStrings[5]) / 60.00;
                        } catch(Exception)
                        {
                            return false;
                        }

                        // The hemisphere token must be exactly N or S, and E or W, after trimming.
                        // A southern or western value is negated, and any other letter rejects the
                        // whole string.
                        if (SubStrings[0].Trim() == "S")
                            degLat = -degLat;
                        else if (SubStrings[0].Trim() != "N")
                            return false;

                        if (SubStrings[3].Trim() == "W")
                            degLong = -degLong;
                        else if (SubStrings[3].Trim() != "E")
                            return false;
                        return SetLocation(degLat, degLong);
                    }
                    return false;
                case LocationFormat.DMS:
                    // DMS expects eight tokens, with whole degrees, whole minutes and decimal
                    // seconds. For example, "S 33 52 4.8 E 151 12 30" gives 33 + 52/60 + 4.8/3600
                    // = 33.868, negated to -33.868, and a longitude of 151 + 12/60 + 30/3600 =
                    // 151.20833.
                    if (SubStrings.Count == 8)
                    {
                        try
                        {
                            degLat = int.Parse(SubStrings[1]) + int.Parse(SubStrings[2]) / 60.00 + double.Parse(SubStrings[3]) / 3600.0;
                            degLong = int.Parse(SubStrings[5]) + int.Parse(SubStrings[6]) / 60.00 + double.Parse(SubStrings[7]) / 3600.0;
                        } catch(Exception)
                        {
                            return false;
                        }

                        if (SubStrings[0].Trim() == "S")
                            degLat = -degLat;
                        else if (SubStrings[0].Trim() != "N")
                            return false;

                        if (SubStrings[4].Trim() == "W")
                            degLong = -degLong;
                        else if (SubStrings[4].Trim() != "E")
                            return false;
                        return SetLocation(degLat, degLong);
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Commas and spaces are the delimiters used by SetLocation and by the first pattern tried
        /// in FromString.
        /// </summary>
        private static List<String> GetListOfValidStrings(string locStr)
        {
            return GetListOfValidStrings(locStr, new char[] { ',', ' ' });
        }

        /// <summary>
        /// Split leaves an empty entry between adjacent delimiters. Filtering those out makes
        /// repeated separators such as ", " count as a single gap.
        /// </summary>
        private static List<String> GetListOfValidStrings(string locStr, char[] delimiters)
        {
            string[] SubStrings = locStr.Split(delimiters);
            List<string> Substrings = new List<string>();
            foreach (string SubStr in SubStrings)
            {
                if (string.IsNullOrEmpty(SubStr) == false)
                {
                    Substrings.Add(SubStr);
                }
            }
            return Substrings;
        }

        /// <summary>
        /// Set the location from decimal degrees
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="longi"></param>
        /// <returns></returns>
        private bool SetLocation(double lat, double longi)
        {
            // This is the single range gate for every SetLocation path. Latitude must be within
            // ±90 and longitude within ±180, with the end values included. Out-of-range input
            // returns false and leaves the fields untouched.
            if (lat > 90 || lat < -90)
                return false;
            if (longi > 180 || longi < -180)
                return false;
            latitude = new Latitude(lat);
            longitude = new Longitude(longi);
            return true;
        }

        #region To String Section
        /// <summary>
        /// For serialization - Uses lattitude and longitude.
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        internal static string ToString(GeographicalLocation loc)
        {
            // A null location is written as an empty string rather than throwing.
            if (loc == null) return string.Empty;
            return loc.ToString();
        }
        #endregion

        #region From String Section
        /// <summary>
        /// For serialization - Uses lattitude and longitude.
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        internal static GeographicalLocation? FromString(string inStr)
        {
            // Uses the shared default format, just as the parameterless SetLocation does.
            return FromString(inStr, DefaultFormat);
        }

        /// <summary>
        /// Converts a string in the given format to a Location.
        /// Returns null if the string cannot be interpreted or is out of range.
        /// </summary>
        /// <param name="inStr"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        internal static GeographicalLocation? FromString(string inStr, LocationFormat format)
        {
            // Both values start outside the ±90 and ±180 ranges tested later. Every branch that
            // builds a location assigns them before using them.
            double georefLat = 95, georefLong = 185;
            switch (format)
            {
                case LocationFormat.MGRS:
                    {
                        // The MGRS branch converts the converter's radian output to degrees, as
                        // SetLocation does.
                        int error_code = MGRS.Convert_MGRS_To_Geodetic(inStr, out georefLat, out georefLong);
                        if (error_code == 0)
                        {
                          return new GeographicalLocation(georefLat * 180.0 / Math.PI, georefLong * 180.0 / Math.PI);
                        }
                        return null;
                    }

                case LocationFormat.DEC:
                    {
                        List<String> SubStrings = GetListOfValidStrings(inStr);
                        // A DEC string needs two tokens, which go straight to the double
                        // constructor.
                        if (SubStrings.Count == 2)
                        {
                            try
                            {
                                georefLat = double.Parse(SubStrings[0]);
                                georefLong = double.Parse(SubStrings[1]);
                                var  location = new GeographicalLocation(georefLat, georefLong);
                                return location;
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                        }
                        return null;
                    }
                case LocationFormat.DM:
                    {
                        List<String> SubStrings = GetListOfValidStrings(inStr);
                        // The same six-token DM layout as in SetLocation is tried first. This
                        // branch returns null where SetLocation returns false.
                        if (SubStrings.Count == 6)
                        {
                            try
                            {
                                georefLat = int.Parse(SubStrings[1]) + double.Parse(SubStrings[2]) / 60.00;
                                georefLong = int.Parse(SubStrings[4]) + double.Parse(SubStrings[5]) / 60.00;
                            }
                            catch (Exception)
                            {
                                return null;
                            }

                            if (SubStrings[0].Trim() == "S")
                                georefLat = -georefLat;
                            else if (SubStrings[0].Trim() != "N")
                                return null;

                            if (SubStrings[3].Trim() == "W")
                                georefLong = -georefLong;
                            else if (SubStrings[3].Trim() != "E")
                                return null;
                            // Because the hemisphere sign is already applied, comparing absolute
                            // values covers both hemispheres in one test.
                            if (Math.Abs(georefLat) <= 90 && Math.Abs(georefLong) <= 180)
                            {
                                GeographicalLocation location = new GeographicalLocation(georefLat, georefLong);
                                return location;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // Alternative pattern:
                            List<String> SubStrings2 = GetListOfValidStrings(inStr, new char[] { ' ', '°', '\''});
                            // The fallback DM pattern splits on spaces, degree signs and
                            // apostrophes, and expects four tokens. For example, "N59°54.5'
                            // E10°45.2'" yields N59, 54.5, E10 and 45.2. The hemisphere letter is
                            // attached to the degrees token.
                            if (SubStrings2.Count == 4)
                            {
                                // Here the letter test uses Contains rather than an exact match,
                                // so the letter only has to appear somewhere in the degrees token.
                                // S is checked first, and N is assumed when no S is found.
                                Latitude.LatDir yDir = Latitude.LatDir.N;
                                if (SubStrings2[0].Contains("S"))
                                {
                                    yDir = Latitude.LatDir.S;
                                }
                                else if (SubStrings2[0].Contains("N") == false)
                                    return null;

                                Longitude.LongDir xDir = Longitude.LongDir.E;
                                if (SubStrings2[2].Contains("W"))
                                {
                                    xDir = Longitude.LongDir.W;
                                }
                                else if (SubStrings2[2].Contains("E") == false)
                                    return null;

                                // Remove(0, 1) strips the first character, which is assumed to be
                                // the hemisphere letter, leaving "59" from "N59". If the letter is
                                // not first, the digit is dropped instead and parsing may fail or
                                // give a wrong value.
                                SubStrings2[0] = SubStrings2[0].Trim().Remove(0, 1);
                                SubStrings2[2] = SubStrings2[2].Trim().Remove(0, 1);
                                try
                                {
                                    // Unlike the six-token form, degrees here go through
                                    // double.Parse, so fractional degrees are accepted. For the
                                    // example above, 59 + 54.5/60 = 59.90833.
                                    georefLat = double.Parse(SubStrings2[0]) + double.Parse(SubStrings2[1]) / 60.00;
                                    if (yDir == Latitude.LatDir.S)
                                        georefLat = -georefLat;

                                    georefLong = double.Parse(SubStrings2[2]) + double.Parse(SubStrings2[3]) / 60.00;
                                    if (xDir == Longitude.LongDir.W)
                                        georefLong = -georefLong;

                                    if (Math.Abs(georefLat) <= 90 && Math.Abs(georefLong) <= 180)
                                    {
                                        GeographicalLocation loc = new GeographicalLocation(georefLat, georefLong);
                                        return loc;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                case LocationFormat.DMS:
                    {
                        List<String> SubStrings = GetListOfValidStrings(inStr);
                        // This is the eight-token DMS layout shared with SetLocation, using the
                        // same int and double parsing for each part.
                        if (SubStrings.Count == 8)
                        {
                            try
                            {
                                georefLat = int.Parse(SubStrings[1]) + int.Parse(SubStrings[2]) / 60.00 + double.Parse(SubStrings[3]) / 3600.0;
                                georefLong = int.Parse(SubStrings[5]) + int.Parse(SubStrings[6]) / 60.00 + double.Parse(SubStrings[7]) / 3600.0;
                            }
                            catch (Exception)
                            {
                                return null;
                            }

                            if (SubStrings[0].Trim() == "S")
                                georefLat = -georefLat;
                            else if (SubStrings[0].Trim() != "N")
                                return null;

                            if (SubStrings[4].Trim() == "W")
                                georefLong = -georefLong;
                            else if (SubStrings[4].Trim() != "E")
                                return null;
                            if(Math.Abs(georefLat) <= 90 && Math.Abs(georefLong) <= 180)
                            {
                                GeographicalLocation location = new GeographicalLocation(georefLat, georefLong);
                                return location;
                            }
                            return null;
                        }
                        else
                        {
                            // Alternative pattern:
                            List<String> SubStrings2 = GetListOfValidStrings(inStr, new char[] { ' ', '°', '\'', '"'});
                            // The fallback DMS pattern also treats double quotes as delimiters and
                            // expects six tokens. For example, N59°54'30" E10°45'12" yields N59,
                            // 54, 30, E10, 45 and 12.
                            if (SubStrings2.Count == 6)
                            {
                                Latitude.LatDir yDir = Latitude.LatDir.N;
                                if (SubStrings2[0].Contains("S"))
                                {
                                    yDir = Latitude.LatDir.S;
                                }
                                else if (SubStrings2[0].Contains("N") == false)
                                    return null;

                                Longitude.LongDir xDir = Longitude.LongDir.E;
                                if (SubStrings2[3].Contains("W"))
                                {
                                    xDir = Longitude.LongDir.W;
                                }
                                else if (SubStrings2[3].Contains("E") == false)
                                    return null;

                                // The longitude letter sits in the fourth token, at index 3,
                                // because each coordinate takes three tokens.
                                SubStrings2[0] = SubStrings2[0].Trim().Remove(0, 1);
                                SubStrings2[3] = SubStrings2[3].Trim().Remove(0, 1);
                                try
                                {
                                    // For the example above, 59 + 54/60 + 30/3600 = 59.90833.
                                    // Every part is parsed as a double, so fractional minutes are
                                    // accepted as well.
                                    georefLat = double.Parse(SubStrings2[0]) + double.Parse(SubStrings2[1]) / 60.00 + double.Parse(SubStrings2[2]) / 3600.0;
                                    if (yDir == Latitude.LatDir.S)
                                        georefLat = -georefLat;

                                    georefLong = double.Parse(SubStrings2[3]) + double.Parse(SubStrings2[4]) / 60.00 + double.Parse(SubStrings2[5]) / 3600.0;
                                    if (xDir == Longitude.LongDir.W)
                                        georefLong = -georefLong;

                                    if (Math.Abs(georefLat) <= 90 && Math.Abs(georefLong) <= 180)
                                    {
                                        GeographicalLocation loc = new GeographicalLocation(georefLat, georefLong);
                                        return loc;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
            }
            return null;
        }
        #endregion  FromString callers

        public override string ToString()
        {
            // Only MGRS uses the stored precision. The other formats go to
            // ToString(LocationFormat), where MGRS would be fixed at precision 5.
            if (defaultFormat == LocationFormat.MGRS)
            {
                return ToString(defaultFormat, mgrsPrecision);
            }
            else
            {
                return ToString(defaultFormat);
            }

        }

        /// <summary>
        /// Each angle is formatted with the given .NET format string and provider, and the two
        /// results are joined by a comma. A null format falls back to the default-format output
        /// instead.
        /// </summary>
        internal string ToString(string format, IFormatProvider provider)
        {
            if (format == null)
            {
                return ToString();
            }
            return latitude.ToString(format, provider) + "," + longitude.ToString(format, provider);
        }

        /// <summary>
        /// Latitude comes first, then longitude, separated by a single space.
        /// </summary>
        private string ToString(Angle.AngleFormat format)
        {
            return latitude.ToString(format) + " " + longitude.ToString(format);
        }

        internal string ToString(LocationFormat format, int mgrsPrecision)
        {
            // The precision is clamped to 1..5 before use. For example, 7 becomes 5 and 0 becomes
            // 1.
            if (mgrsPrecision > 5) mgrsPrecision = 5;
            if (mgrsPrecision < 1) mgrsPrecision = 1;
            if (format == LocationFormat.MGRS)
            {
                string str = "";
                // Degrees are converted to radians for the MGRS converter, the reverse of the
                // parsing path.
                MGRS.Convert_Geodetic_To_MGRS((double)latitude.Value * Math.PI / 180.0, (double)longitude.Value * Math.PI / 180.0, mgrsPrecision, ref str);
                return str; 
            }
            return ToString(format);
        }

        public string ToString(LocationFormat format)
        {
            switch (format)
            {
                case LocationFormat.DEC:
                    // The cast keeps the enum's numeric value, so DEC 0, DM 1 and DMS 2 map to
                    // whichever Angle.AngleFormat members hold those numbers.
                    return ToString((Angle.AngleFormat)format);
                case LocationFormat.DMS:
                    return ToString((Angle.AngleFormat)format);
                case LocationFormat.DM:
                    return ToString((Angle.AngleFormat)format);
                case LocationFormat.MGRS:
                    {
                        string str = "";
                        // This path always uses precision 5, regardless of the MGRS precision
                        // setting.
                        MGRS.Convert_Geodetic_To_MGRS((double)latitude.Value * Math.PI / 180.0, (double)longitude.Value * Math.PI / 180.0, 5, ref str);
                        return str;
                    }
                case LocationFormat.UTM:
                    {
                        int utm_zone;
                        double UTM_Easting;
                        double UTM_Northing;
                        char letter;
                        // The UTM converter receives degrees, not radians like the MGRS calls.
                        UTM.Convert_Geodetic_To_UTM(latitude.Value, longitude.Value, out utm_zone, out letter, out UTM_Easting, out UTM_Northing);
                        // The custom numeric format "Zone #" writes the zone number after the
                        // literal text. Easting and northing are rounded to whole units. For
                        // example, zone 32, letter V, easting 597000.4 and northing 6643000.6 give
                        // "Zone 32V, 597000E, 6643001N".
                        return utm_zone.ToString("Zone #") + letter.ToString() + ", " + UTM_Easting.ToString("0") + "E, " + UTM_Northing.ToString("0") + "N";
                    }
            }
            // Any format value outside the enum produces an empty string.
            return "";
        }

        #region Compares

        /// <summary>
        /// Locations are ranked by the sum of squared latitude and longitude, measured in degrees
        /// from 0,0.
        /// </summary>
        int IComparable<GeographicalLocation>.CompareTo(GeographicalLocation other)
        {
            double distanceSqrUs = longitude.Value * longitude.Value + latitude.Value * latitude.Value;
            double distanceSqrOther = other.longitude.Value * other.longitude.Value + other.latitude.Value * other.latitude.Value;

            // The result is 1 when the other point's sum is larger, so sorting places larger sums
            // first. For example, this at (0, 0) and other at (3, 4) compare 0 against 25 and
            // return 1.
            if (distanceSqrOther > distanceSqrUs) return 1;
            else if(distanceSqrUs == distanceSqrOther) return 0;
            return -1;
        }

        bool IEquatable<GeographicalLocation>.Equals(GeographicalLocation other)
        {
            if (other == null) return false;
            // Equality rounds both coordinates to five decimals. For example, 10.123454 and
            // 10.123449 both round to 10.12345 and count as equal. Math.Round uses
            // round-half-to-even by default.
            return Math.Round(latitude.Value,5) == Math.Round(other.latitude.Value,5) &&
                Math.Round(longitude.Value,5) == Math.Round(other.longitude.Value,5);
        }
        #endregion Compares

        #region Alternative Interface for convertors
        internal GeoPoint Value
        {
            get 
            {
                // The coordinates are narrowed to float, which keeps roughly seven significant
                // digits.
                return new GeoPoint((float)latitude.Value, (float)longitude.Value);
            }
            set
            {
                // This writes into the existing angle objects rather than replacing them, so no
                // PropertyChanged event is raised.
                latitude.Value = value.latitude;
                longitude.Value = value.longitude;
            }
        }

        /// <summary>
        /// X maps to longitude and Y to latitude, following map-axis order. Both setters change
        /// values in place without notification or a range check.
        /// </summary>
        internal double X
        {
            get { return longitude.Value; }
            set { longitude.Value = value; }
        }

        internal double Y
        {
            get { return latitude.Value; }
            set { latitude.Value = value; }
        }


        #endregion
    }
}
