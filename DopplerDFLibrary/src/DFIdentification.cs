/*
 * Holds descriptive fields for one direction finder unit: model, network details, version,
 * position, receiver kind and several flags. Latitude, Longitude and Used call the inherited
 * OnPropertyChanged with their own name only when the new value differs, and the other properties
 * raise nothing.
 */
using System;
using Utilities;

namespace DopplerDFLibrary
{
    public class DFIdentification : Notifier
    {
        public enum ReceiverType { ICOM_R8500, ICOM_R1500, ICOM_R2500, AOR_AR8600, AOR_AR5000, AOR_SR2200, MOT_MCS2000, ICOM_R9500, ICOM_R8600, AOR_DV1, ICOM_R30, OTHER };

        public string DFModel { get; set; }
        public string IPAddressStr { get; set; }
        public string MacAdddress { get; set; }
        public int Connections { get; set; }
        public int IPort { get; set; }
        public string Version { get; set; }
        private float latitude;
        /// <summary>
        /// The != check means reassigning the same value raises no event, while assigning NaN
        /// raises one every time, since NaN never equals itself.
        /// </summary>
        public float Latitude { get { return latitude; } set { if (latitude != value) { latitude = value; OnPropertyChanged("Latitude"); } } }

        private float longitude;
        public float Longitude { get { return longitude; } set { if (longitude != value) { longitude = value; OnPropertyChanged("Longitude"); } } }

        public ReceiverType Receiver { get; set; }
        public bool HasGPS { get; set; }
        public bool HasCompass { get; set; }
        public bool Found { get; set; }
        public DateTime UpdateTime { get; set; }

        private bool used = false;
        public bool Used { get { return used; } set { if (used != value) { used = value; OnPropertyChanged("Used"); } } }
    }
}
