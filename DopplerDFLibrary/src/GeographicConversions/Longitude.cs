using System;

namespace DopplerDFLibrary.GeographicConversions
{
	/// <summary>
	/// Longitude of a postion or coordinate
	/// </summary>
	[Serializable()]
	internal class Longitude: Angle, IFormattable
	{
		/// <summary>
		/// The stored angle is positive and the hemisphere is held here; Value recombines them into
		/// a signed number, with west negative.
		/// </summary>
		public Longitude.LongDir direction;
		public enum LongDir { E, W };
		
		/// <summary>
		/// Creates a longitude object with the given direction and angle
		/// </summary>
		/// <param name="dir">Direction of the longitude</param>
		/// <param name="theAngle">Angle of the longitude</param>
		public Longitude(LongDir dir, Angle theAngle)
			: base(theAngle)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a longitude object with the given direction and angle
		/// </summary>
		/// <param name="dir">Direction of the longitude</param>
		/// <param name="a">Angle of the longitude</param>
		public Longitude(LongDir dir, double a)
			: base(a)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a longitude object with the angle as an argument
		/// </summary>
		/// <param name="theAngle">Angle</param>
		public Longitude(double theAngle)
			: base(theAngle >= 0.0 ? theAngle : -theAngle)
		{
			// Negative input means west: -71.25 becomes W with 71.25 stored.
			if (theAngle < 0.0)
				direction = LongDir.W;
			else
				direction = LongDir.E;
		}

		/// <summary>
		/// Creates a longitude object with the given direction and angle in degrees, minutes, and seconds
		/// </summary>
		/// <param name="dir">Direction of the longitude</param>
		/// <param name="deg">Degrees of the longitude angle</param>
		/// <param name="min">Minutes of the longitude angle</param>
		/// <param name="sec">Seconds of the longitude angle</param>
		public Longitude(LongDir dir, int deg, int min, double sec)
			: base(deg, min, sec)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a longitude object with the angle expressed as a string
		/// </summary>
		/// <param name="LongStr">Longitude string</param>
		public Longitude(string LongStr)
			: base(LongStr.Substring(1, LongStr.Length - 1))
		{
			if (LongStr[0] == 'W')
				direction = LongDir.W;
			else
				direction = LongDir.E;
		}



		/// <summary>
		/// String representation of the longitude
		/// </summary>
		/// <returns>String equivalent of the longitude</returns>
		public override string ToString()
		{
			// West is printed as a negative decimal, matching the signed Value.
			if (direction == LongDir.E)
				return angleValue.ToString("#0.00#####");
			else
				return (-angleValue).ToString("#0.00#####");
		}

		public override string ToString(string format, IFormatProvider provider)
		{
			if (direction == LongDir.E)
				return angleValue.ToString(format, provider);
			else
				return (-angleValue).ToString(format, provider);
		}

		/// <summary>
		/// String representation of the longitude using the specified format
		/// </summary>
		/// <param name="format">Format of the longitude</param>
		/// <returns>String representation using the format</returns>
		public override string ToString(AngleFormat format)
		{
			// DM and DMS get a leading E or W, for example W71° 15.00'; other formats give the
			// signed decimal.
			if (format == AngleFormat.DM || format == AngleFormat.DMS)
				return (direction.ToString() + base.ToString(format));
			else
				return this.ToString();
		}


		/// <summary>
		/// Returns the angle as a double that is either negative or positive
		/// </summary>
		public override double Value
		{
			get
			{
				if (direction == LongDir.E)
					return angleValue;
				else
					return -angleValue;
			}
			set
			{
				// Zero maps to E. Keeps the stored angle non-negative.
				if (value < 0)
				{
					base.Value = -value;
					direction = LongDir.W;
				}
				else
				{
					base.Value = value;
					direction = LongDir.E;
				}
			}
		}


		/// <summary>
		/// Direction of the longitude: E or W
		/// </summary>
		public LongDir Direction
		{
			get { return direction; }
			set { direction = value; }
		}



	}
}
