using System;

namespace DopplerDFLibrary.GeographicConversions
{
	/// <summary>
	/// Floating point based angle that has latitude and longitude as subclasses.
	/// </summary>
	internal class Angle: IFormattable, IComparable< Angle>, IEquatable< Angle>
	{
		/// <summary>
		/// Angle value in degrees.
		/// </summary>
		protected double angleValue;

		/// <summary>
		/// Starts as DEC, the first enum member, until a caller sets it; shared by every Angle, so
		/// changing it changes ToString() everywhere.
		/// </summary>
		private static AngleFormat defaultFormat;
		public static AngleFormat DefaultFormat
		{
			get { return defaultFormat; }
			set { defaultFormat = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Angle()
		{
			angleValue = 0.0;
			return;
		}

		/// <summary>
		/// Constructor takes in the degrees, minutes and seconds
		/// </summary>
		/// <param name="deg">Degrees</param>
		/// <param name="min">Minutes</param>
		/// <param name="sec">Seconds</param>
		public Angle(int deg, int min, double sec)
		{
			// Signs are not combined: (-10, 30, 0) gives -10 + 0.5 = -9.5, not -10.5, so a
			// negative angle needs negative minutes and seconds too.
			angleValue = deg + (((double)min) / 60) + (sec / 3600);
		}

		/// <summary>
		/// Constructor takes the number of degrees
		/// </summary>
		/// <param name="theAngle">Angle of the latitude or longitude</param>
		public Angle(double theAngle)
		{
			angleValue = theAngle;
		}

		/// <summary>
		/// Constructor takes degrees and minutes
		/// </summary>
		/// <param name="deg">Degrees</param>
		/// <param name="min">Minutes</param>
		public Angle(int deg, double min)
		{
			// Example: (12, 30.0) gives 12 + 30/60 = 12.5 degrees.
			angleValue = deg + (min / 60);
		}

		/// <summary>
		/// Constructor takes an angle and constructs a new one from it
		/// </summary>
		/// <param name="theAngle">Angle of the latitude or longitude</param>
		public Angle(Angle theAngle)
		{
			angleValue = theAngle.angleValue;
		}

		/// <summary>
		/// Expects text like 12° 34' 56.78" with the degree sign, a quote after exactly two minute
		/// digits, and a decimal point in the seconds.
		/// </summary>
		public Angle(string AngStr)
		{
			int i = AngStr.IndexOf("\u00b0");
			int deg = System.Convert.ToInt32(AngStr.Substring(0, i));

			i = AngStr.IndexOf("'");
			// Takes only the two characters before the quote, so single-digit minutes must be
			// zero-padded or the space before them breaks the conversion.
			int min = System.Convert.ToInt32(AngStr.Substring(i - 2, 2));

			int j = AngStr.IndexOf(".");
			i = AngStr.IndexOf("\"");
			// Starts two characters before the decimal point and runs up to the closing quote, so
			// seconds must have two whole digits; without a decimal point IndexOf returns -1 and
			// Substring throws.
			double sec = System.Convert.ToDouble(AngStr.Substring(j - 2, i - j + 2));

			angleValue = deg + (min / 60.0) + (sec / 3600);
			return;
		}


		/// <summary>
		/// If two angles are equal return true
		/// </summary>
		/// <param name="a">Another angle</param>
		/// <returns>True if two angles are equal</returns>
		public bool Equals(Angle a)
		{
			// Exact floating-point comparison: values that differ only by rounding compare
			// unequal.
			return a.angleValue == angleValue;
		}

		/// <summary>
		/// Compares two angles
		/// </summary>
		/// <param name="a">Another angle</param>
		/// <returns>Integer that represents how two angles compare</returns>
		public int CompareTo(Angle a)
		{
			return angleValue.CompareTo(a.angleValue);
		}

		/// <summary>
		/// Converts the value of this instance to its equivalent string representation
		/// </summary>
		/// <returns>a string of the angle</returns>
		override public string ToString()
		{
			return ToString(defaultFormat);
		}

		/// <summary>
		/// Converts the numeric value of the current Angle object to its equivalent string representation.
		/// A specified format and an object that provides culture-specific formatting information control the formatting of the returned string.
		/// </summary>
		/// <param name="format">A numeric format string.</param>
		/// <param name="provider">An object that provides culture-specific formatting information.</param>
		/// <returns>The string representation of the value of the current Angle object, as specified by format and provider.</returns>
		public virtual string ToString(string format, IFormatProvider provider)
		{
			// Null format falls back to a fixed pattern with two to seven decimals and the current
			// culture, ignoring provider.
			if (format == null)
				return angleValue.ToString("#0.00#####");
			return angleValue.ToString(format, provider);
		}

		/// <summary>
		/// Converts the value of this instance to its equivalent string representation using the specified format.
		/// </summary>
		/// <param name="format">The format to use</param>
		/// <returns>String representation using the specifed format</returns>
		public virtual string ToString(AngleFormat format)
		{
			switch (format)
			{
				case AngleFormat.DEC:
					return angleValue.ToString("##0.00#####");
				case AngleFormat.DMS:
					// Example: 12.5125 prints as 12° 30' 45.00". For negative angles only the
					// degrees carry the sign, since minutes and seconds are made positive; below one
					// degree the zero degrees get an explicit minus sign.
					return ((angleValue < 0 && degrees == 0 ? "-" : "") + degrees.ToString("0\u00b0 ") + minutes.ToString() + "\' " + seconds.ToString("##0.00") + "\"");
				case AngleFormat.DM:
					return ((angleValue < 0 && degrees == 0 ? "-" : "") + degrees.ToString("0\u00b0 ") + (minutes + (seconds / 60)).ToString("##0.00###") + "\'");
				default:
					return angleValue.ToString();
			}
		}

		public enum AngleFormat { DEC, DM, DMS };


		/// <summary>
		/// We break up the angle into degrees, minutes and seconds. Returns
		/// the degrees of the angle only and not the minutes and seconds
		/// </summary>
		/// <returns>Degrees of the angle</returns>
		public int degrees
		{
			get
			{
				// Truncates toward zero, so -9.5 gives -9, not -10.
				return (int)angleValue;
			}
		}

		/// <summary>
		/// We break up the angle into degrees, minutes and seconds. Returns
		/// the minutes of the angle only and not the degrees and seconds
		/// </summary>
		/// <returns>Minutes of the angle</returns>
		public int minutes
		{
			get
			{
				int s = (int)((angleValue - degrees) * 60);
				// Negative angles give a negative fraction; flipping it keeps minutes positive
				// with the sign on the degrees alone.
				if (s < 0) s = -s;
				return s;
			}
		}

		/// <summary>
		/// We break up the angle into degrees, minutes and seconds. This method
		/// will just return the seconds only and not the degrees and minutes
		/// </summary>
		/// <returns>Seconds of the angle</returns>
		public double seconds
		{
			get
			{
				double s;
				if (angleValue >= 0)
					s = ((angleValue - degrees - ((double)minutes / 60)) * 3600);
				else
					s = ((-angleValue + degrees - ((double)minutes / 60)) * 3600);
				return s;
			}
		}

		public virtual double Value
		{
			get
			{
				return angleValue;
			}
			set
			{
				angleValue = value;
			}
		}
	}
}
