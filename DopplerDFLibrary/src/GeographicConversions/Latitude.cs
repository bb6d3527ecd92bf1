using System;

namespace DopplerDFLibrary.GeographicConversions
{
	/// <summary>
	/// Latitude of a position or coordinate
	/// </summary>
	[Serializable()]
	internal class Latitude: Angle, IFormattable
	{
		/// <summary>
		/// The stored angle is kept positive and the hemisphere lives here; Value recombines them
		/// into a signed number.
		/// </summary>
		public enum LatDir { N, S };
		public LatDir direction;

		/// <summary>
		/// Creates a latitude object with a direction and angle
		/// </summary>
		/// <param name="dir">Direction of the latitude</param>
		/// <param name="theAngle">Angle of the latitude</param>
		public Latitude(LatDir dir, Angle theAngle)
			: base(theAngle)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a latitude object with the lat direction and a double as angle
		/// </summary>
		/// <param name="dir">Direction of the latitude</param>
		/// <param name="a">Angle of the latitude</param>
		public Latitude(LatDir dir, double a)
			: base(a)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a latitude object with the lat direction, degrees, minutes, and seconds of the angle
		/// </summary>
		/// <param name="dir">Direction of the latitude</param>
		/// <param name="deg">Degrees of the latitude angle</param>
		/// <param name="min">Minutes of the latitude angle</param>
		/// <param name="sec">Seconds of the latitude angle</param>
		public Latitude(LatDir dir, int deg, int min, double sec): base(deg, min, sec)
		{
			direction = dir;
		}

		/// <summary>
		/// Creates a latitude object with the degrees as the angle of the latitude
		/// </summary>
		/// <param name="theAngle">Angle of the latitude</param>
		public Latitude(double theAngle)
			: base(theAngle >= 0.0 ? theAngle : -theAngle)
		{
			// Sign goes to the direction and the magnitude to the base, so -33.5 becomes S with
			// 33.5 stored.
			if (theAngle < 0.0)
				direction = LatDir.S;
			else
				direction = LatDir.N;
		}

		/// <summary>
		/// Creates a latitude object where the angle is a string
		/// </summary>
		/// <param name="LatStr">Lat string of degrees</param>
		public Latitude(string LatStr)
			: base(LatStr.Substring(1, LatStr.Length - 1))
		{
			if (LatStr[0] == 'N')
				direction = LatDir.N;
			else
				direction = LatDir.S;
		}

		/// <summary>
		/// Creates a latitude object with an angle
		/// </summary>
		/// <param name="a">Angle of the latitude</param>
		public Latitude(Angle a)
			: base(a.Value >= 0.0 ? a.Value : -a.Value)
		{
			if (a.Value < 0.0)
				direction = LatDir.S;
			else
				direction = LatDir.N;
		}

		/// <summary>
		/// String representation of the latitude object
		/// </summary>
		/// <returns>The string equivalent of latitude</returns>
		public override string ToString()
		{
            // South is printed as a negative decimal, matching the signed Value.
            if (direction == LatDir.N)
                return angleValue.ToString("#0.00#####");
            else
                return (-angleValue).ToString("#0.00#####");
		}


		public override string ToString(string format, IFormatProvider provider)
		{
            if (direction == LatDir.N)
                return angleValue.ToString(format, provider);
			else
				return (-angleValue).ToString(format, provider);
		}

		/// <summary>
		/// String representation using the specifed format
		/// </summary>
		/// <param name="format">The angle format</param>
		/// <returns>String representation using the specifed format</returns>
		public override string ToString(AngleFormat format)
		{
            // DM and DMS put the hemisphere letter first, for example N12° 30.00'; DEC and others
            // fall back to the signed decimal.
            if (format == AngleFormat.DM || format == AngleFormat.DMS)
				return direction.ToString() + base.ToString(format);
			else
                return this.ToString();
		}



		/// <summary>
		/// Angle in degrees of the latitude
		/// </summary>
		public override double Value
		{
			get
			{
                if (direction == LatDir.N)
                    return angleValue;
                else
				    return -angleValue;
			}
			set
			{
				// Zero maps to N. Keeps the stored angle non-negative so the formatting above
				// stays correct.
				if (value < 0)
				{
					base.Value = -value;
					direction = LatDir.S;
				}
				else
				{
					base.Value = value;
					direction = LatDir.N;
				}
			}
		}


		/// <summary>
		/// Direction of the latitude: N or S
		/// </summary>
		public LatDir Direction
		{
			get { return direction; }
			// Changes only the hemisphere, flipping the sign of Value without touching the stored
			// magnitude.
			set { direction = value; }
		}
	}
}
