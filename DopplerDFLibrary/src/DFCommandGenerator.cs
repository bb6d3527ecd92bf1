/*
 * Builds the binary command frames sent to the direction finder and wraps each in a SendMessage
 * tagged with a command id. A frame is an opening framing byte, a two-byte length equal to the
 * payload plus the two id bytes, the command id low byte first, the payload, a two-byte CRC and a
 * closing framing byte. The Make and Get methods pack their arguments into a payload and call a
 * MakeDFCmd overload. The no-payload, byte and short overloads fill fixed templates, the others
 * funnel into the byte-array overload, and each path ends in InsertCRC. The methods are static and
 * keep no mutable state, so they can be called in any order.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using log4net;

namespace DopplerDFLibrary
{
    internal class DFCommandGenerator
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Values for the source argument of the file, listing and logging methods, which write it
        /// as a payload byte.
        /// </summary>
        internal const int SD_CARD = 0;
        internal const int USB_MEM = 1;
        internal const int FLASH_MEM = 2;

        internal static SendMessage GetDFSettings()
        {
            return new SendMessage(2) { CmdId = MessageID.DFSettingsRequest, CmdBytes = MakeDFCmd(MessageID.DFSettingsRequest), MaxTries = 1 };
        }

        /// <summary>
        /// Builds the eight-byte frame for a command with no payload: the length field is 2,
        /// covering only the id, and the CRC fills indexes 5 and 6. A command id of 0x0123 is
        /// stored as 0x23 then 0x01 at indexes 3 and 4.
        /// </summary>
        internal static byte[] MakeDFCmd(int cmd)
        {
            byte[] bytes = new byte[] { Constants.FramingCharacter1, 0x02, 0x0, 0x0, 0x0, 0x0, 0x0, Constants.FramingCharacter2 };

            bytes[3] = (byte)(cmd & 0xFF);
            bytes[4] = (byte)((cmd & 0xFF00) >> 8);

            InsertCRC(bytes);

            return (bytes);
        }

        /// <summary>
        /// Writes the CRC low byte first into the two slots just before the closing framing byte,
        /// so the length, id and payload must already be in place. CalcCRC gets start 1 and count
        /// Length-4, which is exactly the number of bytes between the opening framing byte and the
        /// CRC slots, for example 4 for an eight-byte frame.
        /// </summary>
        private static void InsertCRC(byte[] cmdBytes)
        {
            uint uiCRC = CRCCalculator.CalcCRC(cmdBytes, 1, (uint)(cmdBytes.Length - 4));
            cmdBytes[cmdBytes.Length - 3] = (byte)(uiCRC & 0xFF);
            cmdBytes[cmdBytes.Length - 2] = (byte)((uiCRC & 0xFF00) >> 8);
        }

        /// <summary>
        /// Nine-byte frame with the one-byte payload at index 5; the length field 3 counts the two
        /// id bytes plus the value.
        /// </summary>
        private static byte[] MakeDFCmd(int cmd, byte value)
        {
            byte[] bytes = new byte[] { Constants.FramingCharacter1, 0x03, 0x00, 0x0, 0x0, 0x0, 0x0, 0x0, Constants.FramingCharacter2 };

            bytes[3] = (byte)(cmd & 0xFF);
            bytes[4] = (byte)((cmd & 0xFF00) >> 8);
            bytes[5] = value;

            InsertCRC(bytes);

            return (bytes);
        }

        /// <summary>
        /// Ten-byte frame whose two-byte payload is written low byte first at indexes 5 and 6, with
        /// length field 4; a value of -2 goes out as 0xFE, 0xFF.
        /// </summary>
        private static byte[] MakeDFCmd(int cmd, short value)
        {
            byte[] bytes = new byte[] { Constants.FramingCharacter1, 0x04, 0x00, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, Constants.FramingCharacter2 };

            bytes[3] = (byte)(cmd & 0xFF);
            bytes[4] = (byte)((cmd & 0xFF00) >> 8);
            bytes[5] = (byte)(value & 0xFF);
            bytes[6] = (byte)((value & 0xFF00) >> 8);

            InsertCRC(bytes);

            return (bytes);
        }

        private static byte[] MakeDFCmd(int cmd, int value)
        {
            // BitConverter follows the host byte order, so on a little-endian machine the four
            // bytes go out least significant first, the same order the fixed templates use.
            byte[] valueBytes = BitConverter.GetBytes(value);

            return MakeDFCmd(cmd, valueBytes);
        }

        /// <summary>
        /// General builder for every variable-length payload: the frame is the data length plus 8
        /// bytes for framing, length, id and CRC, and the length field is the data length plus 2. A
        /// 4-byte payload gives a 12-byte frame with length field 6 and the CRC at indexes 9 and
        /// 10. A null payload throws when its length is read.
        /// </summary>
        private static byte[] MakeDFCmd(int cmd, byte[] dataBytes)
        {
            byte[] cmdIDBytes = new byte[] { (byte)(cmd & 0xFF), (byte)((cmd & 0xFF00) >> 8) };

            byte[] bytes = new byte[cmdIDBytes.Length + dataBytes.Length + 6];

            Buffer.BlockCopy(cmdIDBytes, 0, bytes, 3, 2);
            Buffer.BlockCopy(dataBytes, 0, bytes, 5, dataBytes.Length);

            bytes[0] = Constants.FramingCharacter1;

            int msgLen = dataBytes.Length + 2;
            bytes[1] = (byte)(msgLen & 0xFF);
            bytes[2] = (byte)((msgLen & 0xFF00) >> 8);

            bytes[bytes.Length - 1] = Constants.FramingCharacter2;

            InsertCRC(bytes);

            return (bytes);
        }

        /// <summary>
        /// A bool travels as one byte, 1 for true and 0 for false, through the nine-byte template.
        /// </summary>
        private static byte[] MakeDFCmd(int cmd, bool value)
        {
            byte boolValue = (value == true) ? (byte)0x01 : (byte)0x00;

            return (MakeDFCmd(cmd, boolValue));
        }

        /// <summary>
        /// The float's four IEEE 754 single-precision bytes, in host byte order, form the payload,
        /// giving a 12-byte frame.
        /// </summary>
        private static byte[] MakeDFCmd(int cmd, float value)
        {
            return (MakeDFCmd(cmd, BitConverter.GetBytes(value)));
        }

        internal static SendMessage ShutDownDFCommand()
        {
            return new SendMessage(10) { CmdId = MessageID.ShutdownDF, CmdBytes = MakeDFCmd(MessageID.ShutdownDF), MaxTries = 1 };
        }

        internal static SendMessage MakeBogusCommand()
        {
            return new SendMessage() { CmdId = MessageID.Bogus, CmdBytes = MakeDFCmd(MessageID.Bogus) };
        }

        /// <summary>
        /// The setting is cast to byte, so only its low eight bits are sent; 256 would go out as 0.
        /// </summary>
        internal static SendMessage MakeSweepRateCommand(int sweepRateSetting)
        {
            return new SendMessage() { CmdId = MessageID.SweepRate, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.SweepRate, (byte)sweepRateSetting) };
        }

        internal static SendMessage MakeAntennaComamnd(DFParameters.AntennaType antenna)
        {
            return new SendMessage() { CmdId = MessageID.AntennaSelect, CmdBytes = MakeDFCmd(MessageID.AntennaSelect, (byte)antenna) };
        }

        internal static SendMessage MakeNotchFilterCommand(bool notch)
        {
            return new SendMessage() { CmdId = MessageID.NotchFilter, CmdBytes = MakeDFCmd(MessageID.NotchFilter, notch) };
        }

        internal static SendMessage MakeAttenuatorCommand(bool atten)
        {
            return new SendMessage() { CmdId = MessageID.AttenuatorOnOff, CmdBytes = MakeDFCmd(MessageID.AttenuatorOnOff, atten) };
        }

        internal static SendMessage MakeAveragesCommand(int averages)
        {
            return new SendMessage() { CmdId = MessageID.Averages, CmdBytes = MakeDFCmd(MessageID.Averages, (byte)averages) };
        }

        internal static SendMessage MakeThresholdCommand(int threshold)
        {
            // The short cast keeps the low 16 bits of threshold, which the short template sends
            // low byte first.
            return new SendMessage() { CmdId = MessageID.Threshold, CmdBytes = MakeDFCmd(MessageID.Threshold, (short)threshold) };
        }

        internal static SendMessage MakeHoldTimeCommand(int holdTime)
        {
            return new SendMessage() { CmdId = MessageID.HoldTime, CmdBytes = MakeDFCmd(MessageID.HoldTime, (byte)holdTime) };
        }

        internal static SendMessage MakeAudioStreamingCommand(IPAddress ip, int ipPort)
        {
            // GetAddressBytes returns network order; a null address leaves payload bytes 2 to 5
            // zero, and for an IPv6 address only the first four of its sixteen bytes would be
            // copied.
            byte[] ipBytes = (ip == null) ? null : ip.GetAddressBytes();
            // The port is narrowed to 16 bits in host byte order; 50000 casts to -15536 but keeps
            // the same two bytes, 0x50 and 0xC3 on a little-endian host.
            byte[] portBytes = BitConverter.GetBytes((short)ipPort);

            // Payload layout: bytes 0 and 1 the port, 2 to 5 the address, 6 the on flag.
            byte[] msg = new byte[7];

            Buffer.BlockCopy(portBytes, 0, msg, 0, 2);

            if (ipBytes != null)
                Buffer.BlockCopy(ipBytes, 0, msg, 2, 4);

            msg[msg.Length - 1] = 1;    //turn on the audio...

            return new SendMessage() { CmdId = MessageID.StreamAudio, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.StreamAudio, msg), MaxTries = 1 };
        }

        internal static SendMessage MakeFrequencyCommand(double frequency)
        {
            // convert frequency to integer...
            int freqAsInt = (int)Math.Round(frequency * 1e6, MidpointRounding.AwayFromZero);

            // freqAsInt is the input times one million rounded half away from zero, so 433.92
            // gives 433920000, sent as a four-byte int; inputs of 2147.483648 or more exceed
            // int.MaxValue and don't fit.
            return new SendMessage(5) { CmdId = MessageID.SetFrequency, CmdBytes = MakeDFCmd(MessageID.SetFrequency, freqAsInt), MaxTries = 2 };
        }

        internal static SendMessage MakeDFVolumeCommand(byte volume)
        {
            return new SendMessage() { CmdId = MessageID.DFAudioVolume, CmdBytes = MakeDFCmd(MessageID.DFAudioVolume, volume) };
        }

        internal static SendMessage MakeRxVolumeCommand(byte volume)
        {
            return new SendMessage() { CmdId = MessageID.RxAudioVolume, CmdBytes = MakeDFCmd(MessageID.RxAudioVolume, volume) };
        }

        internal static SendMessage MakeSquelchCommand(int squelch)
        {
            return new SendMessage() { CmdId = MessageID.Squelch, CmdBytes = MakeDFCmd(MessageID.Squelch, (byte)squelch) };
        }

        internal static SendMessage MakeCompressAudioCommand(bool compress)
        {
            // Both branches produce the same frame the bool overload would, 0x01 when compressing
            // and 0x00 otherwise.
            if (compress)
                return new SendMessage() { CmdId = MessageID.AudioCompress, CmdBytes = MakeDFCmd(MessageID.AudioCompress, (byte)0x01) };
            else
                return new SendMessage() { CmdId = MessageID.AudioCompress, CmdBytes = MakeDFCmd(MessageID.AudioCompress, (byte)0x00) };
        }

        internal static SendMessage MakeSetAudioSquelchCommand(short audioSquelchLevel)
        {
            return new SendMessage() { CmdId = MessageID.SetAudioSquelchLevel, CmdBytes = MakeDFCmd(MessageID.SetAudioSquelchLevel, audioSquelchLevel) };
        }

        internal static SendMessage MakeSetReceiverType(DFParameters.ReceiverType receiverType)
        {
            return new SendMessage() { CmdId = MessageID.ReceiverType, CmdBytes = MakeDFCmd(MessageID.ReceiverType, (byte)receiverType) };
        }

        internal static SendMessage MakeSampleTimeCommand(short sampleTime)
        {
            return new SendMessage() { CmdId = MessageID.SampleTime, CmdBytes = MakeDFCmd(MessageID.SampleTime, sampleTime) };
        }

        internal static SendMessage MakeDFModeCommand(DFParameters.DirectionFinderMode mode, short sampleTime)
        {
            // Only the continuous and the two gate modes carry the sample time: their payload is
            // the mode byte followed by sampleTime in host byte order, three bytes in all. Any
            // other mode sends just the mode byte and ignores sampleTime.
            if (mode == DFParameters.DirectionFinderMode.CONTINUOUS ||
                mode == DFParameters.DirectionFinderMode.GATE_ON_RISING ||
                mode == DFParameters.DirectionFinderMode.GATE_ON_FALLING)
            {
                byte[] cmdBytes = new byte[3];

                cmdBytes[0] = (byte)mode;

                byte[] sampleTimeBytes = BitConverter.GetBytes(sampleTime);
                cmdBytes[1] = sampleTimeBytes[0];
                cmdBytes[2] = sampleTimeBytes[1];

                return new SendMessage() { CmdId = MessageID.DFMode, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.DFMode, cmdBytes) };
            }
            else
                return new SendMessage() { CmdId = MessageID.DFMode, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.DFMode, (byte)mode) };
        }

        /// <summary>
        /// The angle goes through the short template, low byte first.
        /// </summary>
        internal static SendMessage MakeCalibrateCommand(short angle)
        {
            return new SendMessage() { CmdId = MessageID.Calibrate, CmdBytes = MakeDFCmd(MessageID.Calibrate, angle) };
        }

        internal static SendMessage MakeCalibrateSMeterCommand(byte sMeter)
        {
            return new SendMessage() { CmdId = MessageID.MeasureSMeter, CmdBytes = MakeDFCmd(MessageID.MeasureSMeter, sMeter) };
        }

        internal static SendMessage MakeHWVersionRequest()
        {
            return new SendMessage() { CmdId = MessageID.HWVersion, CmdBytes = MakeDFCmd(MessageID.HWVersion) };
        }

        internal static SendMessage MakeSWVersionRequest()
        {
            return new SendMessage() { CmdId = MessageID.SWVersion, CmdBytes = MakeDFCmd(MessageID.SWVersion) };
        }

        internal static SendMessage ListSerialPorts()
        {
            return new SendMessage(2) { CmdId = MessageID.ListSerialPorts, CmdBytes = MakeDFCmd(MessageID.ListSerialPorts), MaxTries = 1 };
        }

        internal static SendMessage SetSerialPortParameters(DFParameters.SerialPortParameters portParams)
        {
            // Payload: port number, baud index, stop bits, data bits and parity, one byte each,
            // each narrowed by a byte cast.
            byte[] cmdBytes = new byte[5];

            cmdBytes[0] = (byte)portParams.portNumber;

            // The baud rate is sent as the bit index of rate/1200, e.g. 9600 / 1200 = 8 gives
            // index 3. The unit reads the index back as 1200 * 2^index, so rates below 1200 or
            // that are not 1200 times a power of two, such as 115200, have no index.
            int baudDivisor = portParams.baudRate / 1200;
            // Integer division floors first, so 1300 baud gives divisor 1 and is sent with the
            // 1200 index. The check also keeps the loop below from running forever on a zero
            // divisor, which has no set bit to find.
            if (baudDivisor == 0 || (baudDivisor & (baudDivisor - 1)) != 0)
                throw new ArgumentOutOfRangeException(nameof(portParams), portParams.baudRate, "The unit takes 1200 baud times a power of two");

            int baudBitFlags = 0;
            // The loop tests bits 0, 1, 2 and so on until it hits the single set bit; baudIndex is
            // post-incremented on every test, so it ends one past that bit, hence the baudIndex -
            // 1 sent. For divisor 8 the loop stops after testing bit 3 with baudIndex at 4.
            int baudIndex = 0;

            while (((baudBitFlags = baudDivisor & (1 << baudIndex++)) == 0)) ;

            cmdBytes[1] = (byte)(baudIndex - 1);
            cmdBytes[2] = (byte)portParams.stopBits;
            cmdBytes[3] = (byte)portParams.dataBits;
            cmdBytes[4] = (byte)portParams.parity;

            return new SendMessage() { CmdId = MessageID.SetSerialPorts, CmdBytes = MakeDFCmd(MessageID.SetSerialPorts, cmdBytes) };
        }

        internal static SendMessage SetSerialPortFunction(DFParameters.SerialPortParameters portParams)
        {
            byte[] cmdBytes = new byte[2];

            cmdBytes[0] = (byte)portParams.portNumber;

            // A function that matches no case leaves the second byte 0, the same code as NMEA.
            switch (portParams.function)
            {
                case DFParameters.SerialPortParameters.PortFunction.NMEA:
                    cmdBytes[1] = (byte)0x00;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.Receiver:
                    cmdBytes[1] = (byte)0x01;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.PassThrough:
                    cmdBytes[1] = (byte)0x02;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.RadioModem:
                    cmdBytes[1] = (byte)0x03;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.RadioModemPassThrough:
                    cmdBytes[1] = (byte)0x04;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.YawRateSensor:
                    cmdBytes[1] = (byte)0x05;
                    break;
                case DFParameters.SerialPortParameters.PortFunction.SelfTest:
                    cmdBytes[1] = (byte)0x06;
                    break;
            }

            return new SendMessage() { CmdId = MessageID.SetSerialPorts_Function, CmdBytes = MakeDFCmd(MessageID.SetSerialPorts_Function, cmdBytes) };

        }

        internal static SendMessage MakeReceiverPassThrough(byte[] bytes)
        {
            // The raw bytes are the whole payload, with no prefix beyond the frame's own header.
            return new SendMessage(5) { CmdId = MessageID.ReceiverPassThrough, CmdBytes = MakeDFCmd(MessageID.ReceiverPassThrough, bytes), MaxTries = 1 };
        }

        internal static SendMessage MakeReceiverPassThrough(string cmd)
        {
            // ASCIIEncoding replaces any character above 0x7F with '?', so only 7-bit text reaches
            // the receiver.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] cmdBytes = encoding.GetBytes(cmd);

            return (MakeReceiverPassThrough(cmdBytes));
        }

        internal static SendMessage MakeDHCPMessage(bool dhcpOn)
        {
            return new SendMessage() { CmdId = MessageID.DHCPOnOff, CmdBytes = MakeDFCmd(MessageID.DHCPOnOff, dhcpOn) };
        }

        internal static SendMessage MakeSetIPAddressMessage(string ipAddress)
        {
            byte[] ipBytes = MakeIntIPAddressFromString(ipAddress);

            // The SendMessage is tagged Network_Settings while the frame carries the IPAddress
            // command id; the gateway and subnet setters follow the same pattern, so all three
            // share one CmdId.
            return new SendMessage() { CmdId = MessageID.Network_Settings, CmdBytes = MakeDFCmd(MessageID.IPAddress, ipBytes) };
        }

        internal static SendMessage MakeGatewayAddressMessage(string gateWayAddress)
        {
            byte[] ipBytes = MakeIntIPAddressFromString(gateWayAddress);

            return new SendMessage() { CmdId = MessageID.Network_Settings, CmdBytes = MakeDFCmd(MessageID.GatewayAddress, ipBytes) };
        }

        internal static SendMessage MakeSubnetMaskAddressMessage(string maskAddress)
        {
            byte[] ipBytes = MakeIntIPAddressFromString(maskAddress);

            return new SendMessage() { CmdId = MessageID.Network_Settings, CmdBytes = MakeDFCmd(MessageID.SubnetMask, ipBytes) };
        }

        /// <summary>
        /// Turns dotted text a.b.c.d into the four bytes d, c, b, a. Only the first four
        /// dot-separated parts are read, so fewer than four throws IndexOutOfRangeException and
        /// extra parts are ignored. int.Parse throws on non-numeric parts, and values above 255
        /// wrap in the byte cast, so 256 becomes 0.
        /// </summary>
        private static byte[] MakeIntIPAddressFromString(string ipAddress)
        {
            string[] bytesStr = ipAddress.Split('.');

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = (byte)int.Parse(bytesStr[i]);
            }

            IPAddress addr = new IPAddress(bytes);

            byte[] intbytes = addr.GetAddressBytes();

            // GetAddressBytes returns the octets in the order they were given, so reversing puts
            // the last octet first, the least significant byte of the address read as a 32-bit
            // number.
            Array.Reverse(intbytes);

            return intbytes;
        }

        internal static SendMessage MakeIPPortMessage(int port)
        {
            // The port is sent as a full four-byte int through the int overload, unlike the
            // two-byte port in the audio streaming payload.
            return new SendMessage() { CmdId = MessageID.IPPort, CmdBytes = MakeDFCmd(MessageID.IPPort, port) };
        }

        internal static SendMessage MakeSetToDefaultMessage()
        {
            return new SendMessage() { CmdId = MessageID.SetToDefault, CmdBytes = MakeDFCmd(MessageID.SetToDefault) };
        }

        internal static SendMessage MakeResetMessage()
        {
            return new SendMessage(10) { CmdId = MessageID.ResetDF, CmdBytes = MakeDFCmd(MessageID.ResetDF), MaxTries = 1 };
        }

        internal static SendMessage PollDFMessage()
        {
            return new SendMessage() { CmdId = MessageID.PollDF, CmdBytes = MakeDFCmd(MessageID.PollDF), MaxTries = 1 };
        }

        internal static SendMessage MakeSerialPassThroughMessage(int port, byte[] bytesToSend)
        {
            byte[] msg = AddPortNumberToMessage(port, bytesToSend);

            return new SendMessage() { CmdId = MessageID.PassThroughSerial, CmdBytes = MakeDFCmd(MessageID.PassThroughSerial, msg) };
        }

        /// <summary>
        /// Returns a new array one byte longer than bytesToSend: port 2 with data {0x41} gives
        /// {0x02, 0x41}. Ports above 255 keep only their low byte.
        /// </summary>
        private static byte[] AddPortNumberToMessage(int port, byte[] bytesToSend)
        {
            // construct the final message (i.e. send port numbor plus messages)
            byte[] msg = new byte[bytesToSend.Length + 1];

            // port number goes first...
            msg[0] = (byte)port;

            // then copy the remainder of the message...
            Buffer.BlockCopy(bytesToSend, 0, msg, 1, bytesToSend.Length);

            return msg;
        }

        internal static SendMessage MakeGetSerialNumberMessage()
        {
            return new SendMessage() { CmdId = MessageID.SerialNumber, CmdBytes = MakeDFCmd(MessageID.SerialNumber) };
        }

        internal static SendMessage MakeRadioModemMessage(int port, byte[] bytesToSend)
        {
            byte[] msg = AddPortNumberToMessage(port, bytesToSend);

            // Same payload layout as the serial pass-through; the two messages differ only in
            // command id.
            return new SendMessage() { CmdId = MessageID.RadioModem, CmdBytes = MakeDFCmd(MessageID.RadioModem, msg) };
        }

        internal static SendMessage MakeStdDevMessage(byte stdDev)
        {
            return new SendMessage() { CmdId = MessageID.StdDev, CmdBytes = MakeDFCmd(MessageID.StdDev, stdDev) };
        }

        internal static SendMessage MakeSetUnitIDMessage(byte unitID)
        {
            return new SendMessage() { CmdId = MessageID.UnitID, CmdBytes = MakeDFCmd(MessageID.UnitID, unitID) };
        }

        internal static SendMessage MakeSetLatitudeMessage(float latitude)
        {
            return new SendMessage() { CmdId = MessageID.SetLatitude, CmdBytes = MakeDFCmd(MessageID.SetLatitude, latitude) };
        }

        internal static SendMessage MakeSetLongitudeMessage(float longitude)
        {
            return new SendMessage() { CmdId = MessageID.SetLongitude, CmdBytes = MakeDFCmd(MessageID.SetLongitude, longitude) };
        }

        internal static SendMessage MakeSelfTestCmd(bool on)
        {
            return new SendMessage(20) { CmdId = MessageID.RunSelfTestSequence, CmdBytes = MakeDFCmd(MessageID.RunSelfTestSequence, on) };
        }

        internal static SendMessage MakeSaveMeasureAntennaReadingsMessage(DFParameters.AntennaType antenna)
        {
            return new SendMessage() { CmdId = MessageID.SaveMeasuredAntennaReadings, CmdBytes = MakeDFCmd(MessageID.SaveMeasuredAntennaReadings, (byte)antenna) };
        }

        internal static SendMessage MakePollForSelfTestReadingsMessage(DFParameters.AntennaType antenna)
        {
            return new SendMessage() { CmdId = MessageID.SelfTestReadingsPoll, CmdBytes = MakeDFCmd(MessageID.SelfTestReadingsPoll, (byte)antenna) };
        }

        internal static SendMessage MakeSetReceiverModeMessage(byte msg)
        {
            return new SendMessage() { CmdId = MessageID.ReceiverSubType, CmdBytes = MakeDFCmd(MessageID.ReceiverSubType, msg) };
        }

        internal static SendMessage MakeEnableNMEA(byte enable)
        {
            return new SendMessage() { CmdId = MessageID.EnableNMEA, CmdBytes = MakeDFCmd(MessageID.EnableNMEA, enable) };
        }

        internal static SendMessage MakeMakeManualSweepMessage(DFParameters.SweepDirection dir, bool on)
        {
            byte sweepDir = (byte)dir;

            // With on set, bit 0x10 is ORed onto the direction value, so a direction of 1 becomes
            // 0x11; with on clear the direction byte is sent unchanged.
            sweepDir = (on == true) ? (byte)(0x10 | sweepDir) : sweepDir;

            return new SendMessage() { CmdId = MessageID.ManualSweep, CmdBytes = MakeDFCmd(MessageID.ManualSweep, sweepDir) };
        }

        /// <summary>
        /// Wraps a receiver-specific frequency query in a receiver pass-through. Any receiver type
        /// not listed returns null, so a caller has to handle null before sending.
        /// </summary>
        internal static SendMessage GetRXFrequency(DFParameters.ReceiverType recType)
        {
            switch (recType)
            {
                case DFParameters.ReceiverType.AOR_SR2200:
                    return MakeReceiverPassThrough("RF\r\n");
                case DFParameters.ReceiverType.AOR_DV1:
                    return MakeReceiverPassThrough("RF\r");
                case DFParameters.ReceiverType.ICOM_R30:
                    return MakeReceiverPassThrough(new byte[] { 0xfe, 0xfe, 0x9c, 0xe0, 0x03, 0xfd });
                case DFParameters.ReceiverType.ICOM_R8600:
                    return MakeReceiverPassThrough(new byte[] { 0xfe, 0xfe, 0x96, 0xe0, 0x03, 0xfd });
                case DFParameters.ReceiverType.ICOM_R8500:
                    return MakeReceiverPassThrough(new byte[] { 0xfe, 0xfe, 0x4a, 0xe0, 0x03, 0xfd });
                default:
                    return null;
            }

        }

        internal static SendMessage GetRTCTime()
        {
            // The payload is seven zero bytes, the same size as the time block SetRTCTime sends.
            byte[] bytes = new byte[7];

            return new SendMessage(2) { CmdId = MessageID.GetRTCTime, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.GetRTCTime, bytes), MaxTries = 1 };
        }
        internal static SendMessage SuspendResumeProcessing(bool suspend)
        {
            return new SendMessage(10) { CmdId = MessageID.PauseProcessing, CmdBytes = MakeDFCmd(MessageID.PauseProcessing, suspend), MaxTries = 1 };
        }

        internal static SendMessage SetRTCTime(DateTime time)
        {
            // ToUniversalTime treats a DateTime whose Kind is Unspecified as local time.
            DateTime timeUtc = time.ToUniversalTime();

            byte[] timeBytes = new byte[7];

            // The year is sent as an offset from 1900, low byte first, and the month is
            // zero-based, 0 to 11; day, hour, minute and second are sent as they are.
            int year = (timeUtc.Year - 1900);
            timeBytes[0] = (byte)(year & 0xff);
            timeBytes[1] = (byte)((year & 0xff00) >> 8);
            timeBytes[2] = (byte)(timeUtc.Month - 1);
            timeBytes[3] = (byte)timeUtc.Day;
            timeBytes[4] = (byte)timeUtc.Hour;
            timeBytes[5] = (byte)timeUtc.Minute;
            timeBytes[6] = (byte)timeUtc.Second;

            return new SendMessage() { CmdId = MessageID.SetRTCTime, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.SetRTCTime, timeBytes) };
        }

        internal static SendMessage GetListofFlashFiles(int source, string directory)
        {
            // Payload: source byte, the directory in ASCII, then a terminating zero, so it is two
            // bytes longer than the name.
            byte[] bytes1 = Encoding.ASCII.GetBytes(directory);

            byte[] bytes2 = new byte[bytes1.Length + 2];

            bytes2[0] = (byte)source;
            Buffer.BlockCopy(bytes1, 0, bytes2, 1, bytes1.Length);
            bytes2[bytes2.Length - 1] = (byte)0x00;

            return new SendMessage(3) { CmdId = MessageID.GetListOfFlashFiles, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.GetListOfFlashFiles, bytes2), MaxTries = 1 };
        }
        internal static SendMessage GetListOfIntercepts(int source)
        {
            // The source is the only payload byte.
            return new SendMessage(3) { CmdId = MessageID.GetListOfIntercepts, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.GetListOfIntercepts, (byte)source), MaxTries = 1 };
        }

        internal static SendMessage StartFileUpload(string fileName, int length)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(fileName);

            //File name is terminated with a null char
            Array.Resize(ref bytes, bytes.Length + 1);
            bytes[bytes.Length - 1] = 0x0;

            //Message consists of the file length in a uint, followed by the file name
            byte[] lenBytes = BitConverter.GetBytes(length);
            // Resizing keeps the length at indexes 0 to 3 and makes room for the zero-terminated
            // name after them, so "log.txt" gives 4 + 8 = 12 payload bytes.
            Array.Resize(ref lenBytes, bytes.Length + 4);

            Array.Copy(bytes, 0, lenBytes, 4, bytes.Length);

            return new SendMessage(10) { CmdId = MessageID.FileUploadStart, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.FileUploadStart, lenBytes), MaxTries = 1 };
        }

        //This method must be safe for the max number of data bytes we will send (defined as integral part of frame header protocol)
        internal static SendMessage UploadFileData(byte[] data)
        {
            return new SendMessage(10) { CmdId = MessageID.FileUploadData, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.FileUploadData, data), MaxTries = 1 };
        }

        internal static SendMessage StopFileUpload()
        {
            return new SendMessage(5) { CmdId = MessageID.FileUploadComplete, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.FileUploadComplete) };
        }

        internal static SendMessage StartFileDownload(int source, string fileName)
        {
            // The name sits between the source byte and a trailing zero, the layout DeleteFile
            // builds in two steps.
            byte[] nameBytes = Encoding.ASCII.GetBytes(fileName);

            //The first byte of the sent message specifies the source (SD_CARD = 0x00, USB_MEM = 0x01, FLASH = 0x02)
            byte[] bytes = new byte[nameBytes.Length + 2];

            bytes[0] = (byte)source;
            Buffer.BlockCopy(nameBytes, 0, bytes, 1, nameBytes.Length);
            bytes[bytes.Length - 1] = 0x0;

            return new SendMessage(3) { CmdId = MessageID.FileDownloadStart, CmdBytes = DFCommandGenerator.MakeDFCmd(MessageID.FileDownloadStart, bytes), MaxTries = 1 };
        }

        internal static SendMessage DownloadSomeData()
        {
            return new SendMessage(3) { CmdId = MessageID.FileDownloadsGetSome, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.FileDownloadsGetSome) };
        }

        internal static SendMessage DeleteFile(int source, string fileName)
        {
            byte[] nameBytes = Encoding.ASCII.GetBytes(fileName);

            //File name is terminated with a null char
            Array.Resize(ref nameBytes, nameBytes.Length + 1);
            nameBytes[nameBytes.Length - 1] = 0x0;

            // Copying into index 1 of an array one byte longer shifts the zero-terminated name
            // right and frees index 0 for the source, so "a.txt" yields 7 bytes: source, five name
            // bytes, 0.
            byte[] nameWithSourceBytes = new byte[nameBytes.Length + 1];
            Array.Copy(nameBytes, 0, nameWithSourceBytes, 1, nameBytes.Length);

            //Insert the device source ID in the first byte...
            nameWithSourceBytes[0] = (byte)source;

            return new SendMessage(3) { CmdId = MessageID.DeleteFile, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.DeleteFile, nameWithSourceBytes) };
        }

        internal static SendMessage DeleteDirectory(int source, string dirName)
        {
            byte[] nameBytes = Encoding.ASCII.GetBytes(dirName);

            //File name is terminated with a null char
            Array.Resize(ref nameBytes, nameBytes.Length + 1);
            nameBytes[nameBytes.Length - 1] = 0x0;

            // Same layout as DeleteFile, with the directory name in place of the file name.
            byte[] nameWithSourceBytes = new byte[nameBytes.Length + 1];
            Array.Copy(nameBytes, 0, nameWithSourceBytes, 1, nameBytes.Length);

            //Insert the device source ID in the first byte...
            nameWithSourceBytes[0] = (byte)source;

            return new SendMessage(3) { CmdId = MessageID.DeleteDirectory, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.DeleteDirectory, nameWithSourceBytes) };
        }


        internal static SendMessage EnableLogging(int source, DirectionFinder.DirectionFinderType type)
        {
            // Two bytes: the storage source, then the finder type value narrowed to a byte.
            byte[] bytes = new byte[2];

            bytes[0] = (byte)source;
            bytes[1] = (byte)type;

            return new SendMessage(3) { CmdId = MessageID.EnableLogging, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.EnableLogging, bytes) };
        }

        internal static SendMessage ReformatFlash()
        {
            return new SendMessage(3) { CmdId = MessageID.ReformatFlashDrive, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.ReformatFlashDrive) };
        }

        internal static SendMessage MakeProcessorSelfTestCmd(bool run)
        {
            // Starting and stopping differ only in the flag byte and the number passed to the
            // SendMessage constructor, 120 against 3.
            if (run == true)
            {
                return new SendMessage(120) { CmdId = MessageID.ProcessorSelfTest, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.ProcessorSelfTest, true) };
            }
            else
            {
                return new SendMessage(3) { CmdId = MessageID.ProcessorSelfTest, MaxTries = 1, CmdBytes = MakeDFCmd(MessageID.ProcessorSelfTest, false) };
            }
        }

        internal static SendMessage MakeAntennaGainMessage(int antenna, int gain)
        {
            // building message data for the command

            byte[] bytes = new byte[3];

            //First byte is the antenna number passed in, but with a bit shift
            //antenna is zero based; mapping like is: 0 -> 0x01, 1 -> 0x02, 2 -> 0x04, 3 -> 0x08
            bytes[0] = (byte)(1 << antenna);

            //Antennas are mapped by index (zero based), even index are one register even odd are the other, 
            //The gain value is sent in teh second byte if an even antenna, and the third if odd...
            if (antenna % 2 == 0)
            {
                bytes[1] = (byte)gain;
                bytes[2] = 0x00;
            }
            else
            {
                bytes[1] = 0x00;
                bytes[2] = (byte)gain;
            }

            // Antenna 3 with gain 20 gives {0x08, 0x00, 0x14}, and antenna 2 with gain 20 gives
            // {0x04, 0x14, 0x00}. Antenna values 8 to 31 shift the bit out of the byte and leave
            // the mask 0, and gain keeps only its low eight bits.
            return new SendMessage(3) { CmdId = MessageID.SetAntennaGain, CmdBytes = MakeDFCmd(MessageID.SetAntennaGain, bytes) };
        }

        internal static SendMessage SetSlaveStatus(bool isSlave)
        {
            return new SendMessage() { CmdId = MessageID.SetSlaveStatus, CmdBytes = MakeDFCmd(MessageID.SetSlaveStatus, isSlave) };
        }
    }
}
