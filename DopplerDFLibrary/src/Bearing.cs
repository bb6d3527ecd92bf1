/*
 * Holds one bearing reading with its signal level, averaging, audio level, position, local and UTC
 * times, rotation direction, heading and frequency.
 */
using System;

namespace DopplerDFLibrary
{
    public class Bearing : ICloneable
    {
        public enum RotationDirection { AVG, CW, CCW };

        public int Id { get; set; }
        public float Value { get; set; }
        public int RSSI { get; set; }
        public int Averages { get; set; }
        public int AudioLevel { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Time { get; set; }
        public DateTime TimeUTC { get; set; }
        public RotationDirection RotDirection { get; set; }  
        public double Heading { get; set; }
        public double Frequency { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every property is a value type, DateTime or
        /// enum, so the copy shares nothing with this instance.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
