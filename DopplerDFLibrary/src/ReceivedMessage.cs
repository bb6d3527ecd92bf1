/*
 * Pairs an integer message ID with a byte payload.
 */
using System;

namespace DopplerDFLibrary
{
    class ReceivedMessage
    {
        private byte[] messageBytes;

        public int MessageID { get; set; }
        public byte[] MessageBytes { get { return messageBytes; }
                                     // The setter copies the array, so later changes to the
                                     // caller's buffer don't reach the message. A null value
                                     // throws.
                                     set { messageBytes = new byte[value.Length];
                                           Buffer.BlockCopy(value, 0, messageBytes, 0, value.Length); } }
    }

}
