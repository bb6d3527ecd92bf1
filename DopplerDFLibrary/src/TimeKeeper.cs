using System;
using DopplerDFLibrary;
using DopplerDFLibrary.GeographicConversions;

namespace DopplerDFLibrary
{
    /// <summary>
    /// Keeps a clock corrected by the smoothed offset between system time and GPS time; until a GPS
    /// update is accepted it returns plain system time.
    /// </summary>
    public static class TimeKeeper
    {
        private static TimeSpan timeDifference; // Always smoothed offset

        private static DateTime gpsUpdate = DateTime.MinValue;
        /// <summary>
        /// The caller should set LastGpsReceiveUtc to the arrival time before setting this,
        /// otherwise the offset includes the processing delay.
        /// </summary>
        public static DateTime GPSUpdate
        {
            set
            {
                // Discard first 3 syncs to avoid startup transients
                if (gpsUpdateCount++ < 3)
                    return;

                // Stamp GPS UTC time
                gpsUpdate = DateTime.SpecifyKind(value, DateTimeKind.Utc);

                // Use arrival time of this sync as the anchor
                DateTime sysNow = LastGpsReceiveUtc != DateTime.MinValue
                    ? LastGpsReceiveUtc
                    : DateTime.UtcNow;

                // Compute new offset
                TimeSpan newOffset = sysNow - gpsUpdate;

                lock (syncLock)
                {
                    // Zero marks no sample yet, so an offset that smooths to exactly zero is
                    // reseeded by the next raw sample.
                    if (smoothedOffset == TimeSpan.Zero)
                    {
                        smoothedOffset = newOffset; // First sample
                    }
                    else
                    {
                        // Exponential smoothing with alpha
                        double oldMs = smoothedOffset.TotalMilliseconds;
                        double newMs = newOffset.TotalMilliseconds;

                        // With alpha 0.05, an old offset of 100 ms and a new one of 200 ms give
                        // 0.95*100 + 0.05*200 = 105 ms.
                        smoothedOffset = TimeSpan.FromMilliseconds(
                            (1 - SmoothingAlpha) * oldMs + SmoothingAlpha * newMs);
                    }

                    timeDifference = smoothedOffset;
                }
            }
        }

        // Public "now-like" properties
        public static DateTime Now =>
            gpsUpdate == DateTime.MinValue
                ? DateTime.Now
                : DateTime.Now - timeDifference;

        /// <summary>
        /// Subtracting the offset maps system time onto GPS time, since the offset is system minus
        /// GPS.
        /// </summary>
        public static DateTime UtcNow =>
            gpsUpdate == DateTime.MinValue
                ? DateTime.UtcNow
                : DateTime.UtcNow - timeDifference;
        

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static DateTime LastGpsReceiveUtc { get; set; } = DateTime.MinValue;
        private const double SmoothingAlpha = 0.05; // 5% weight to new sample, adjust as needed

        private static readonly object syncLock = new object();
        private static TimeSpan smoothedOffset = TimeSpan.Zero;
        private static int gpsUpdateCount = 0; // Counts GPS updates, used to avoid startup transients
    }
}
