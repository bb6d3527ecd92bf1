/*
 * Holds a file name, an int progress count and an Int64 maximum for reporting progress.
 */
using System;

namespace DopplerDFLibrary
{
    public class FileProgress
    {
        public string FileName { get; set; }
        public int Progress { get; set; }
        public Int64 Maximum { get; set; }

        public FileProgress() { }
    }
}
