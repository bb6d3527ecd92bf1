/*
 * Holds one upload's file names and its state. The state starts at IDLE and changes only through
 * the five methods, each of which sets one fixed UploadStatus. Nothing here checks the order in
 * which those methods are called.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DopplerDFLibrary
{
    internal class UploadFileClass
    {
        public string FileName { get; private set; }
        public string PCFileName { get; private set; }

        public enum UploadStatus
        {
            /// <summary>
            /// Status codes run consecutively from 128 to 133.
            /// </summary>
            IDLE = 128,
            READY = 129,
            INPROGRESS = 130,
            UPLOAD_HOLD = 131,
            FAILED = 132,
            COMPLETE = 133

        }
        public UploadStatus Status { get; private set; }
        public int Length { get; private set; }
        public UploadFileClass(string fName, string pcFileName)
        {
            FileName = fName;
            Status = UploadStatus.IDLE;
            PCFileName = pcFileName;
        }
        public void StartUpload()
        {
            Status = UploadStatus.READY;
        }
        public void UploadProceeding()
        {
            Status = UploadStatus.INPROGRESS;
        }
        public void UploadComplete()
        {
            Status = UploadStatus.COMPLETE;
        }
        public void UploadFailed()
        {
            Status = UploadStatus.FAILED;
        }

        public void UploadOnHold()
        {
            Status = UploadStatus.UPLOAD_HOLD;
        }
    }
}
