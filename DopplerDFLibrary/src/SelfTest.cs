/*
 * Defines plain data holders for self-test work: a result that carries antenna, frequency, power
 * level and per-element gain readings, a record of flash file attributes kept as strings, and an
 * internal command that pairs a command kind with an untyped value and an antenna.
 */
using log4net;
using NAudio.Lame;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.ServiceProcess;
using static DopplerDFLibrary.DFParameters;

namespace DopplerDFLibrary
{
    public class SelfTestResults
    {
        /// <summary>
        /// The array holds exactly eight gain entries, and the constructor fills every slot, so
        /// indexes 0 to 7 never return null.
        /// </summary>
        private AntennaGainMeasurement[] antennaGains = new AntennaGainMeasurement[8];

        public class AntennaGainMeasurement
        {
            public string BaselineGain{ get; set; }
            public string MeasuredGain { get; set; }
        }

        public SelfTestResults()
        {
            for (int i = 0; i < 8; i++)
            {
                // Gains are stored as strings, and each entry starts with a baseline of "255" and
                // a measured value of "0".
                antennaGains[i] = new AntennaGainMeasurement { BaselineGain = "255", MeasuredGain = "0" };
            }
        }
        public AntennaType Antenna { get; set; }
        public double Frequency { get; set; }
        /// <summary>
        /// This read-only indexer returns the stored object itself, so callers set gains through
        /// its properties. An index outside 0 to 7 throws IndexOutOfRangeException.
        /// </summary>
        public AntennaGainMeasurement this[int index]
        {
            get { return antennaGains[index]; }
        }
        public int PowerLevel { get; set; }
    }
    public class FlashFileParms
    {
        public string Name { get; set; }
        public string Attributes { get; set; }
        public string Size { get; set; }
        public string Date { get; set; }
        public FlashFileParms() { }
    }
    class SelfTestCommand
    {
        public enum CmdType
        {
            PowerLevel,
            Frequency,
            OnOff
        }
        public CmdType Type { get; set; }
        public object value { get; set; }
        public AntennaType Antenna { get; set;}
        public SelfTestCommand() { }
    }
}
