namespace Utilities
{
    public static class BCDTransforms
    {
        /// <summary>
        /// Packed BCD, least significant byte first, two digits a byte (high nibble the tens);
        /// e.g. 00 00 50 45 01 gives 145500000.
        /// </summary>
        public static long BCDToBinary(byte[] bcd)
        {
            long value = 0;
            for (int i = bcd.Length - 1; i >= 0; i--)
            {
                value = value * 100 + (bcd[i] >> 4) * 10 + (bcd[i] & 0x0F);
            }
            return value;
        }
    }
}
