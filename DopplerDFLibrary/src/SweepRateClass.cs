using System.ComponentModel;

namespace DopplerDFLibrary
{
    /// <summary>
    /// The unit's sweep rate: a setting byte 1 to 4 and the rate in hertz it stands for.
    /// </summary>
    internal class SweepRateClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Rate for settings 1 to 4; setting 3 is the default settings' 1000.
        /// </summary>
        private static readonly int[] rates = { 250, 500, 1000, 2000 };

        private byte sweepRateSetting = 3;

        public event PropertyChangedEventHandler PropertyChanged;

        public byte SweepRateSetting
        {
            get { return sweepRateSetting; }
            set
            {
                if (sweepRateSetting != value)
                {
                    sweepRateSetting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SweepRateSetting"));
                }
            }
        }

        public int SweepRateValue
        {
            get { return rates[sweepRateSetting - 1]; }
        }
    }
}
