namespace DopplerDFLibrary
{
    internal static class Constants
    {
        /// <summary>
        /// The bytes that open and close every command frame (framing, length, id, payload, CRC,
        /// framing).
        /// </summary>
        internal const byte FramingCharacter1 = 0x02;
        internal const byte FramingCharacter2 = 0x03;
    }
}
