/*
 * Bundles a file name with byte arrays for an intercept, its audio and its bearing data. Each
 * array starts null.
 */
using System;

namespace DopplerDFLibrary
{
    public class InterceptFileParms
    {
        public string FileName { get; set; }
        public Byte[] intercept { get; set; }
        public Byte[] audio { get; set; }
        public Byte[] bearingData { get; set; }

        public InterceptFileParms() { }
    }
}
