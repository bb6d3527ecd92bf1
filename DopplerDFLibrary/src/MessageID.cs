/*
 * Names the ids used when building commands, each copied from the DFParameters constant under
 * which the reply is decoded. Because the values come from those constants, changing a
 * DFParameters id also moves the command id, so a sent command and its reply keep one number.
 * DirectionFinder.ReadFrames relies on that equality: it counts the pending command as answered
 * only when an incoming frame's id equals the command's CmdId. Several names here differ from
 * their DFParameters names, so trace a reply by the constant on the right.
 */
namespace DopplerDFLibrary
{
    /// <summary>
    /// Command ids that DFCommandGenerator sends. They are the ids the unit answers with, which
    /// DFParameters decodes under its own names, so each is defined from DFParameters' constant.
    /// </summary>
    internal static class MessageID
    {
        internal const int DFSettingsRequest = DFParameters.DFSettingsMsg;
        /// <summary>
        /// ShutdownDF writes this frame straight to the stream and closes the connection, so no
        /// reply under this id is ever awaited.
        /// </summary>
        internal const int ShutdownDF = DFParameters.ShutDownDFMsg;
        internal const int Bogus = DFParameters.BogusCommandMsg;
        internal const int SweepRate = DFParameters.SweepRateMsg;
        internal const int Averages = DFParameters.AveragesMsg;
        internal const int Threshold = DFParameters.ThresholdMsg;
        internal const int HoldTime = DFParameters.HoldTimeMsg;
        internal const int NotchFilter = DFParameters.NotchFilterMsg;
        internal const int SampleTime = DFParameters.SampleTimeMsg;
        internal const int DFMode = DFParameters.DFModeMsg;
        internal const int HWVersion = DFParameters.HWVersionMsg;
        internal const int SWVersion = DFParameters.SWVersionMsg;
        internal const int SerialNumber = DFParameters.SerialNumberMsg;
        internal const int UnitID = DFParameters.UnitIDMsg;
        internal const int IPPort = DFParameters.IPPortMsg;
        internal const int SetToDefault = DFParameters.SetToDefaultMsg;
        /// <summary>
        /// SendAndWait resends a command until a frame with the matching id arrives, so a poll is
        /// answered by whatever frame carries this id, whether or not the poll caused it.
        /// </summary>
        internal const int PollDF = DFParameters.PollDFMsg;
        internal const int AudioCompress = DFParameters.AudioCompressMsg;
        internal const int EnableNMEA = DFParameters.EnableNMEAMsg;
        internal const int SetLatitude = DFParameters.SetLatitudeMsg;
        internal const int SetLongitude = DFParameters.SetLongitudeMsg;
        internal const int SetAntennaGain = DFParameters.SetAntennaGain;
        internal const int SetSlaveStatus = DFParameters.SetSlaveStatus;
        internal const int GetListOfFlashFiles = DFParameters.GetListOfFlashFilesMsg;
        internal const int GetListOfIntercepts = DFParameters.GetListOfIntercepts;
        internal const int DeleteFile = DFParameters.DeleteFileMsg;
        internal const int DeleteDirectory = DFParameters.DeleteDirectoryMsg;
        internal const int ReceiverPassThrough = DFParameters.ReceiverPassThroughMsg;
        /// <summary>
        /// From here on the names differ from DFParameters' names, for example AntennaSelect
        /// against AntennaMsg and SetFrequency against DfFrequencyMsg.
        /// </summary>
        internal const int AntennaSelect = DFParameters.AntennaMsg;
        internal const int AttenuatorOnOff = DFParameters.AttenuatorMsg;
        internal const int DFAudioVolume = DFParameters.VolumeMsg;
        internal const int RxAudioVolume = DFParameters.RXVolumeMsg;
        internal const int Squelch = DFParameters.RxSquelchMsg;
        internal const int ReceiverType = DFParameters.RXTypeMsg;
        internal const int SetFrequency = DFParameters.DfFrequencyMsg;
        internal const int Calibrate = DFParameters.CalibrateMsg;
        internal const int MeasureSMeter = DFParameters.CalibrateSMeterMsg;
        internal const int ListSerialPorts = DFParameters.SerialPortMsg;
        internal const int SetSerialPorts = DFParameters.ConfigureSerialPortMsg;
        internal const int SetSerialPorts_Function = DFParameters.AssignSerialPortMsg;
        /// <summary>
        /// Both are the DHCP message id: DHCPDecoder decodes the whole network setting.
        /// </summary>
        internal const int DHCPOnOff = DFParameters.DHCPMsg;
        /// <summary>
        /// Because both names share one id, a reply to either one marks whichever of the two is
        /// pending as answered.
        /// </summary>
        internal const int Network_Settings = DFParameters.DHCPMsg;
        internal const int IPAddress = DFParameters.IPAddressMsg;
        internal const int GatewayAddress = DFParameters.IPGatewayMsg;
        internal const int SubnetMask = DFParameters.IPSubnetMaskMsg;
        internal const int ResetDF = DFParameters.ResetProcessorMsg;
        internal const int PassThroughSerial = DFParameters.SerialPassThroughMsg;
        internal const int StreamAudio = DFParameters.AudioPortMsg;
        internal const int SetAudioSquelchLevel = DFParameters.AudioSquelchMsg;
        internal const int RadioModem = DFParameters.SendRadioModemMsg;
        internal const int StdDev = DFParameters.SetStdDevMsg;
        internal const int RunSelfTestSequence = DFParameters.SelfTestMsg;
        internal const int SelfTestReadingsPoll = DFParameters.PollSelfTestReadings;
        internal const int SaveMeasuredAntennaReadings = DFParameters.SaveSelfTestMsg;
        internal const int ReceiverSubType = DFParameters.SetReceiverModeMsg;
        internal const int ManualSweep = DFParameters.ManualSweepMessage;
        /// <summary>
        /// Get and Set share SetTimeMsg, so a reply to either matches whichever of the two is
        /// pending, and DFParameters decodes both replies the same way.
        /// </summary>
        internal const int GetRTCTime = DFParameters.SetTimeMsg;
        internal const int SetRTCTime = DFParameters.SetTimeMsg;
        /// <summary>
        /// Start, data and stop each have their own id, so a reply can be tied to the step that is
        /// pending.
        /// </summary>
        internal const int FileUploadStart = DFParameters.UploadFileStartMsg;
        internal const int FileUploadData = DFParameters.UploadFileDataMsg;
        internal const int FileUploadComplete = DFParameters.UploadFileStopMsg;
        internal const int FileDownloadStart = DFParameters.DownloadFileStartMsg;
        internal const int FileDownloadsGetSome = DFParameters.DownloadDataMsg;
        internal const int ReformatFlashDrive = DFParameters.ReformatQPSIMsg;
        internal const int ProcessorSelfTest = DFParameters.ProcessorTest;
        internal const int EnableLogging = DFParameters.LoggingEnable;
        internal const int PauseProcessing = DFParameters.SuspendResumeProcessing;
    }
}
