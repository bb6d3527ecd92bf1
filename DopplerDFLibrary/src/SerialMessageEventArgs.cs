/*
 * Event data carrying the serial port parameters and the received bytes. A byte array passed in is
 * copied into a new array. A string passed in is stored as its ASCII bytes, and ReceivedString
 * decodes those bytes back the same way.
 */
namespace DopplerDFLibrary
{
    public class SerialMessageEventArgs : EventArgs
    {
        private DFParameters.SerialPortParameters serialPortParmeters;
        private byte[] receivedBytes;

        public DFParameters.SerialPortParameters SerialPortParameters { get => serialPortParmeters; }
        public byte[] ReceivedBytes 
        { 
            get => receivedBytes; 
            private set 
            { 
                // A null array throws here, because Length is read.
                receivedBytes = new byte[value.Length];           // copy it 
                Buffer.BlockCopy(value, 0, receivedBytes, 0, value.Length);  
            }
        }
        public string ReceivedString
        {
            // Bytes above 0x7F decode as '?' under ASCII.
            get => System.Text.Encoding.ASCII.GetString(receivedBytes);
            private set => receivedBytes = System.Text.Encoding.ASCII.GetBytes(value);
        }

        public SerialMessageEventArgs(DFParameters.SerialPortParameters parm, byte[] rcvdBytes)
        {
            serialPortParmeters = parm;
            ReceivedBytes = rcvdBytes;
        }

        public SerialMessageEventArgs(DFParameters.SerialPortParameters parm, string rcvdString)
        {
            serialPortParmeters = parm;
            ReceivedString = rcvdString;
        }
    }
}
