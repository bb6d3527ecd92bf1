/*
 * Holds the direction-finding settings as plain read-write properties and provides one static
 * instance filled with starting values.
 */
using System.Collections.Generic;
using static DopplerDFLibrary.DFParameters;

namespace DopplerDFLibrary
{
    public class DFSettings
    {

        /// <summary>
        /// One shared instance is created when the type initialises. Both the field and its
        /// properties can be changed, so a change made through any reference is seen by every
        /// reader. Antenna is not set here, so it holds the enum's zero value, and the serial port
        /// list starts empty.
        /// </summary>
        public static DFSettings DefaultDFSettings = new DFSettings
        {
            SweepRate = 1000,
            Attenuator = false,
            Averages = 2,
            DFVolume = 30,
            RXVolume = 30,
            RXType = ReceiverType.AOR_SR2200,            
            SampleTime = 500,            
            Threshold = 2000,
            RXSquelch = 0,
            NotchFilter = true,
            HoldTime = 5,
            AudioSquelch = 50,
            SerialPortParameters = new List<SerialPortParameters>(),
            AudioPort = 10001,
        };

        public int SweepRate { get; set; }
        public bool Attenuator { get; set; }
        public int Averages { get; set; }
        public int DFVolume { get; set; }
        public int RXVolume { get; set; }
        public ReceiverType RXType { get; set; }
        public int SampleTime { get; set; }
        public int Threshold { get; set; }
        public AntennaType Antenna { get; set; }
        public int RXSquelch { get; set; }
        public bool NotchFilter { get; set; }
        public int HoldTime { get; set; }
        public int AudioSquelch { get; set; }
        public int AudioPort { get; set; }
        public List<SerialPortParameters> SerialPortParameters { get; set; }
    }
}
