namespace DopplerDFLibrary
{
    /// <summary>
    /// One direction-finder unit.
    /// </summary>
    public class DirectionFinder
    {
        /// <summary>
        /// Where the unit logs its intercepts.
        /// </summary>
        public enum MemoryType { SD_CARD, USB_MEMORY, NO_LOG }

        /// <summary>
        /// Sent to the unit as a byte and read back from it the same way.
        /// </summary>
        public enum DirectionFinderType : byte { Fixed, Mobile }

        /// <summary>
        /// This library's version, written into the XVER tag of intercept files.
        /// </summary>
        public static string Version { get; } = typeof(DirectionFinder).Assembly.GetName().Version.ToString();
    }
}
