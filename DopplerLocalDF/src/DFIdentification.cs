/*
 * Holds the description of one direction-finding unit that the local discovery service reports.
 * The view model fills these objects by deserializing the JSON list read from the service pipe, so
 * the property names have to match the field names in that JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Windows;

using Utilities;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Doppler_Local_DF
{
    class DFIdentification
    {
        public string IPAddressStr { get; set; }
        public string MacAdddress { get; set; }
        public int Connections { get; set; }
        public int IPort { get; set; }
        public string Version { get; set; }

        public float Latitude { get; set; }
        public float Longitude { get; set; }

        /// <summary>
        /// Radio models a unit can report, with OTHER for any model not listed.
        /// </summary>
        public enum ReceiverType
        {
            ICOM_R8500, ICOM_R1500, ICOM_R2500,
            AOR_AR8600, AOR_AR5000, AOR_SR2200,
            MOT_MCS2000, ICOM_R9500, ICOM_R8600,
            AOR_DV1, ICOM_R30, OTHER
        }

        public ReceiverType Receiver { get; set; }
        public bool HasGPS { get; set; }
        public bool HasCompass { get; set; }

        public bool Found { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
