/*
 * Describes one intercept: the direction finder's serial number and firmware, the audio and
 * bearing file names with their start and end times, comments and frequency. The two duration
 * properties are recomputed from the stored times on each read, so they follow later edits.
 */
using System;

namespace DopplerDFLibrary
{
    public class IIntercept
    {
        public string DirectionFinderSerialNumber { get; set; }
        public string DirectionFinderFirmwareVersion { get; set; }
        public string AudioFileName {get; set;}
        public string BearingFileName { get; set; }
        public DateTime AudioStartTime { get; set; }
        public DateTime BearingStartTime { get; set; }
        public DateTime AudioEndTime { get; set; }
        public DateTime BearingEndTime { get; set; }
        public string Comments { get; set; }
        public double Frequency { get; set; }

        /// <summary>
        /// Seconds as a double: a start of 10:00:00 and an end of 10:00:02.5 give 2.5. An end
        /// earlier than the start gives a negative value.
        /// </summary>
        public double AudioDuration { get { return (AudioEndTime - AudioStartTime).TotalSeconds; } }
        public double BearingDuration { get { return (BearingEndTime - BearingStartTime).TotalSeconds; } }
    }
}
