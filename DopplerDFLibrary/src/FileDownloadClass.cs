using System;
using System.Linq;
using System.Threading;

namespace DopplerDFLibrary
{
    /// <summary>
    /// Collects downloaded file chunks in arrival order and tracks status: IDLE, DOWNLOADING, then
    /// COMPLETED or FAILED.
    /// </summary>
    class FileDownloadClass
    {
        #region "Public and private variables"

        public enum FileStatus
        {
            IDLE,
            READY,
            DOWNLOADING,
            COMPLETED,
            FAILED
        }

        private byte[] fileBytes;
        private AutoResetEvent bytesReceivedEvent;
        #endregion

        #region "Public interface"

        /// <summary>
        /// Status of this download.
        /// </summary>
        public FileStatus status { get; set; }
        /// <summary>
        /// Size of the file to be downloaded from the server.
        /// </summary>
        public UInt32 FileSize { get; set; }
        /// <summary>
        /// Name of the file to be downloaded;
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        /// Count of the bytes in the array
        /// </summary>
        public int byteCount
        {
            // Valid only after the first AddBytes call; before that fileBytes is null.
            get { return fileBytes.Length; }
        }

        public AutoResetEvent ByteReceivedEvent
        {
            get { return bytesReceivedEvent; }
        }

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileDownloadClass()
        {
            status = FileStatus.IDLE;
            fileBytes = null;
            // Starts unsignalled; each Set releases one waiting thread, then resets.
            bytesReceivedEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Byte array holding the bytes of the file.
        /// </summary>
        public byte[] FileBytes
        {
            get { return fileBytes; }
        }

        /// <summary>
        /// Add bytes to the output byte array.
        /// </summary>
        /// <param name="bytesToAdd"></param>
        public void AddBytes(byte[] bytesToAdd)
        {
            // If no bytes were present
            // This is the first set
            if (fileBytes == null)
            {
                // The first chunk is kept by reference, not copied, and only this call moves
                // status to DOWNLOADING.
                fileBytes = bytesToAdd;
                status = FileStatus.DOWNLOADING;
                // Returning keeps the first chunk from being appended to itself; later chunks grow
                // the array, e.g. 100 held plus 50 gives 150, copied at offset 100.
                return;
            }

            // Save the length of the current array.
            int ind = fileBytes.Length;

            // Resize the destination array.
            System.Array.Resize<byte>(ref fileBytes, ind + bytesToAdd.Length);

            // Copy the bytes to the tail end of the array.
            Buffer.BlockCopy(bytesToAdd, 0, fileBytes, ind, bytesToAdd.Length);

        }

        /// <summary>
        /// Call this method to set the state to COMPLETED if the download was good.
        /// </summary>
        public void DownloadFinished()
        {
            status = FileStatus.COMPLETED;
        }

        /// <summary>
        /// Call this if the download went wrong. Sets state to FAILED.
        /// </summary>
        public void DownloadBad()
        {
            status = FileStatus.FAILED;
        }

        /// <summary>
        /// Call this to reinitialize this object.
        /// </summary>
        public void Reset()
        {
            fileBytes = null;
            fileName = String.Empty;
            status = FileStatus.IDLE;
            // The event is released and replaced, so callers must re-read ByteReceivedEvent after Reset.
            bytesReceivedEvent?.Dispose();
            bytesReceivedEvent = new AutoResetEvent(false);
        }

    }


}
