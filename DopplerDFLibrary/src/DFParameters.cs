using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using static DopplerDFLibrary.DirectionFinder;
using DopplerDFLibrary.GeographicConversions;


namespace DopplerDFLibrary
{
    /// <summary>
    /// Class: DFParameters
    /// Description:  This class encapsulates all the configurable items in the direction-finder.  When any of the parameters
    ///               are changed, this class raises the change notification event to inform the other parts of the DFManager 
    ///               and the Client that a value has been changed.  It also contains the code to decode the messages received
    ///               from the direction finder and to set the parameters in the class properly.
    /// </summary>
    public class DFParameters : INotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger(
        MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// DFParameters.ReceiverList is a list of the radios supported by the DF system.
        /// </summary>
        public static List<string> ReceiverList = new List<string>(new String[]
            {
                "AOR DV1",
                "ICOM R8600",
                "AOR SR2200",
                "ICOM R30",
                "ICOM R8500",
                "AOR AR5001",
                "AOR AR8600",
                "ICOM R1500/R2500",
            });

        /// <summary>
        /// DFParameters.CommandStringDictionary contains the names of the command codes such as Reset Processor, Bearing, etc.
        /// </summary>
        internal static Dictionary<int, string> CommandStringDictionary = new Dictionary<int, string>
        {
            {BearingMsg, "Bearing"},
            {SweepRateMsg, "Sweep Rate"},
            {AveragesMsg,"Averages"},
            {AttenuatorMsg,"Attenuator"},
            {VolumeMsg,"Volume"},
            {RXTypeMsg,"Receiver Type"},
            {SampleTimeMsg,"Sample Time"},
            {DFModeMsg,"DF Mode"},
            {ThresholdMsg,"Threshold"},
            {AntennaMsg,"Antenna"},
            {DirectionCosineMsg,"DirectionCosine"},
            {CalibrateMsg,"Calibrate Bearing"},
            {HWVersionMsg,"Hardware Version"},
            {SWVersionMsg,"Software Version"},
            {SerialPortMsg,"Serial Port"},
            {ConfigureSerialPortMsg,"Serial Port Data"},
            {AssignSerialPortMsg,"Assign Serial Port"},
            {DFSettingsMsg,"DF Settings"},
            {DfFrequencyMsg,"Frequency"},
            {RxSquelchMsg,"Squelch"},
            {RXVolumeMsg,"Receiver Volume"},
            {ReceiverPassThroughMsg,"Receiver Pass Through"},
            {MasterSlaveMessage,"Master or Slave"},
            {NotchFilterMsg,"Notch Filter" },
            {HoldTimeMsg,"Hold Time"},
            {DHCPMsg,"DHCP"},
            {IPAddressMsg,"IP Address"},
            {IPGatewayMsg,"IP Gateway"},
            {IPSubnetMaskMsg,"Sub Net Mask"},
            {IPPortMsg,"IP Port"},
            {SerialPassThroughMsg,"Serial Pass Through"},
            {SerialNumberMsg,"Serial Number"},
            {AudioPortMsg,"Audio Port"},
            {AudioCompressMsg,"Audio Compress"},
            {SendRadioModemMsg,"Radio Modem Pass Through"},
            {AudioSquelchMsg,"Audio Squelch"},
            {SetAntennaGain,"Set Antenna Gain"},
            {UnitIDMsg, "Unit ID"},
            {SetLatitudeMsg, "Latitude" },
            {SetLongitudeMsg, "Longitude"},
            { SelfTestMsg,"Self Test"},
            { PollSelfTestReadings,"Poll Self Test Readings"},
            { SaveSelfTestMsg,"Self Test Save"},
            { EnableNMEAMsg,"NMEA Enabled"},
            { SetTimeMsg,"Set Time"},
            { GetListOfFlashFilesMsg,"Get File List"},
            { UploadFileStartMsg,"Start File Upload"},
            { UploadFileDataMsg,"File Data Upload"},
            { UploadFileStopMsg,"Stop File Upload"},
            { DownloadFileStartMsg,"Start File Download"},
            { DownloadDataMsg,"Download Data" },
            {DeleteFileMsg,"Delete File"},
            {ReformatQPSIMsg,"Reformat QPSI" },
            {PollDFMsg,"Poll DF" },
            {ProcessorTest,"Test DF Processor" },
            {SetMACAddressMsg,"Set MAC Address" },
            {GetProcessorTemp,"Get Processor Temp" },
            {LoggingEnable,"Enable Logging" },
            {GetListOfIntercepts,"Get Intercept List" },
            {DeleteDirectoryMsg,"Delete Directory"},
            {BogusCommandMsg,"Bogus Command" },
            {ResetProcessorMsg,"Reset Processor"},
            {ShutDownDFMsg,"Shutdown Processor"}
        };


        /// <summary>
        /// Null until PrepareForUpload runs. A fresh instance is made for each upload.
        /// </summary>
        internal UploadFileClass UpLoadFile { get; private set; }

        /// <summary>
        /// One instance is reused for every download. DownloadFileStartDecoder resets it at each
        /// start.
        /// </summary>
        internal FileDownloadClass DownloadFile { get; private set; } = new FileDownloadClass();

        /// <summary>
        /// Gets or sets the speed format to display as Kilometers per hour or miles per hour
        /// </summary>
        public SpeedDisplayFormatEnum SpeedDisplayFormat { get; set; }

        /// <summary>
        /// FIFO of self test commands awaiting an ACK. Index 0 is always the oldest.
        /// </summary>
        private List<SelfTestCommand> SelfTestCommands = new List<SelfTestCommand>();
        /// <summary>
        /// Holds one SelfTestResults per antenna. The constructor fills it with VHF, UHF and THF
        /// defaults or loads the saved JSON.
        /// </summary>
        private readonly ObservableDictionary<AntennaType, SelfTestResults> selfTestDictionary = new ObservableDictionary<AntennaType, SelfTestResults>();

        /* 
        * Command Codes for the commandDictionary. These correspond to the CALLENEX
        * message ID's that initiate the decoding function 
        */
        private const int BearingMsg = 0;
        /// <summary>
        /// These IDs are the message IDs the unit sends and receives. Changing a value breaks
        /// decoding of that message.
        /// </summary>
        internal const int SweepRateMsg = 1;
        internal const int AveragesMsg = 2;
        internal const int AttenuatorMsg = 3;
        internal const int VolumeMsg = 4;
        internal const int RXTypeMsg = 6;
        internal const int SampleTimeMsg = 7;
        internal const int DFModeMsg = 8;
        internal const int ThresholdMsg = 9;
        internal const int AntennaMsg = 10;
        internal const int DirectionCosineMsg = 12;
        internal const int CalibrateMsg = 13;
        internal const int HWVersionMsg = 14;
        internal const int SWVersionMsg = 15;
        internal const int SerialPortMsg = 16;
        internal const int ConfigureSerialPortMsg = 17;
        internal const int AssignSerialPortMsg = 18;
        internal const int DFSettingsMsg = 19;
        internal const int DfFrequencyMsg = 20;
        internal const int RxSquelchMsg = 21;
        internal const int RXVolumeMsg = 22;
        internal const int ReceiverPassThroughMsg = 23;
        internal const int ManualSweepMessage = 24;
        /// <summary>
        /// MasterSlaveMessage and CalibrateSMeterMsg share the value 25, so only one of them can be
        /// a key in any one dictionary.
        /// </summary>
        internal const int MasterSlaveMessage = 25;
        internal const int CalibrateSMeterMsg = 25;
        internal const int NotchFilterMsg = 26;
        internal const int HoldTimeMsg = 28;
        internal const int DHCPMsg = 29;
        internal const int IPAddressMsg = 30;
        internal const int IPGatewayMsg = 31;
        internal const int IPSubnetMaskMsg = 32;
        internal const int IPPortMsg = 33;
        internal const int SetAntennaGain = 34;
        internal const int SetToDefaultMsg = 35;
        internal const int ResetProcessorMsg = 36;
        internal const int PollDFMsg = 37;
        internal const int SerialPassThroughMsg = 38;
        internal const int SerialNumberMsg = 39;
        internal const int AudioPortMsg = 40;
        internal const int AudioSquelchMsg = 41;
        internal const int AudioCompressMsg = 42;
        internal const int SendRadioModemMsg = 43;
        internal const int SetStdDevMsg = 44;
        internal const int UnitIDMsg = 45;
        internal const int SetLatitudeMsg = 46;
        internal const int SetLongitudeMsg = 47;
        internal const int SelfTestMsg = 48;
        internal const int PollSelfTestReadings = 49;
        internal const int SaveSelfTestMsg = 50;
        internal const int SetReceiverModeMsg = 53;
        internal const int EnableNMEAMsg = 54;
        internal const int SetTimeMsg = 55;
        internal const int GetListOfFlashFilesMsg = 56;
        internal const int UploadFileStartMsg = 57;
        internal const int UploadFileDataMsg = 58;
        internal const int UploadFileStopMsg = 59;
        internal const int DownloadFileStartMsg = 60;
        internal const int DownloadDataMsg = 61;
        internal const int DeleteFileMsg = 63;
        internal const int ReformatQPSIMsg = 64;
        internal const int ProcessorTest = 65;
        internal const int SetMACAddressMsg = 66;
        internal const int GetProcessorTemp = 67;
        internal const int SetSlaveStatus = 68;
        internal const int LoggingEnable = 69;
        internal const int SuspendResumeProcessing = 70;
        internal const int GetListOfIntercepts = 71;
        internal const int DeleteDirectoryMsg = 72;
        internal const int BogusCommandMsg = 240;
        internal const int ShutDownDFMsg = 255;

        /// <summary>
        /// Delegate: CALLENEXCommandDecoder
        /// Description : Decodes one message received from the direction finder.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private delegate bool CALLENEXCommandDecoder(byte[] rcvdBytes);

        //*****************************************************************
        /// <summary>
        /// Enum:  DirectionFinderMode
        ///        DEscription : This enum defines the different modes of the DF system's sweeping technique.
        /// </summary>
        public enum DirectionFinderMode
        {
            /// <summary>
            /// The values are the byte the unit sends, and DFModeDecoder casts that byte straight
            /// to this enum.
            /// </summary>
            MANUAL = 0,
            CONTINUOUS = 1,
            GATE_ON_RISING = 2,
            GATE_ON_FALLING = 3,
            GATE_ON_POS_PULSE = 4,
            GATE_ON_NEG_PULSE = 5,
            SEND_LAST_ON_POLL = 6,
            SEND_NEXT_ON_POLL = 7,
            START_ON_POLL = 8
        }
        public enum SweepDirection
        {
            CW=0, CCW=1, OFF=2
        }

        /// <summary>
        /// Enum:  SpeedDisplayFormatEnum
        ///        DEscription : This enum defines whether speeds are shown in kilometers or miles per hour.
        /// </summary>
        public enum SpeedDisplayFormatEnum
        {
            kph = 0,
            mph = 1
        }

		/// <summary>
        /// Enum:  ReceiverType
        ///        DEscription : This enum defines the different receivers supported by the DF system .
        /// </summary>
        public enum ReceiverType
        {
            /// <summary>
            /// Numbered to match the receiver byte from the unit. This order differs from
            /// ReceiverList, so a ReceiverList index is not a ReceiverType.
            /// </summary>
            ICOM_R8500 = 0,
            ICOM_R1500 = 1,
            ICOM_R2500 = 2,
            AOR_AR8600 = 3,
            AOR_AR5000 = 4,
            AOR_SR2200 = 5,
            MOT_MCS2000 = 6,
            ICOM_R9500 = 7,
            ICOM_R8600 = 8,
            AOR_DV1 = 9,
            ICOM_R30 = 10,
            OTHER = 11,
        }

		/// <summary>
        /// Enum:  ReceiverMode
        ///        DEscription : This enum defines the receiver's state as either FM or AM reception.
        /// </summary>
        public enum ReceiverMode
        {
            FM,
            AM
        }

		/// <summary>
        /// Enum:  AntennaType
        ///        DEscription : This enum defines the antenna types supported by the DF system.
        /// </summary>
        public enum AntennaType { VHF, UHF, THF, MULT_SUMMER, NOT_SET };

		/// <summary>
        /// Class:  SerialPortParameters
        ///        DEscription : This class encapsulates the serial port parameters chosen for each of the DF servers ports that are used.
        /// </summary>
        public class SerialPortParameters
        {
            /// <summary>
            /// Filled from the text port list and then updated by the binary port messages. Several
            /// enums here are cast straight from bytes.
            /// </summary>
            public int portNumber { get; set;}
            public int baudRate{ get;  set;}
            public StopBits stopBits { get; set; }
            public Parity parity { get;  set;}
            public DataBits dataBits { get;  set;}
            
            public enum DataBits
            {
                seven = 0,
                eight = 1
            };
            public enum Parity
            {
                none = 0,
                odd = 1,
                even = 2,
                mark = 3,
                space = 4
            };

            public enum PortFunction
            {
                NMEA = 0,
                Receiver = 1,
                PassThrough = 2,
                RadioModem = 3,
                RadioModemPassThrough = 4,
                YawRateSensor = 5,
                /// <summary>
                /// Takes the value 6 implicitly.
                /// </summary>
                SelfTest
            };

            public enum StopBits
            {
                one = 0,
                onept5 = 1,
                two = 2
            };

            public PortFunction function { get; set; }
        }

		/// <summary>
		/// Looked up by the Receiver setter to set ReceiverInUseSupportsScanAndSearch.
		/// </summary>
		private static Dictionary<ReceiverType, bool> RxSupportsScanAndSearch= new Dictionary<ReceiverType, bool>
        {
            {ReceiverType.ICOM_R8500, false},
            {ReceiverType.ICOM_R8600,true},
            {ReceiverType.ICOM_R30,false},
            {ReceiverType.ICOM_R2500,false},
            {ReceiverType.ICOM_R1500,false},
            {ReceiverType.AOR_AR5000,false},
            {ReceiverType.AOR_DV1,true},
            {ReceiverType.AOR_AR8600,false},
            {ReceiverType.ICOM_R9500,false},
            {ReceiverType.MOT_MCS2000,false},
            {ReceiverType.AOR_SR2200,false },
            {ReceiverType.OTHER,false }
        };

        #region Changed Event Handlers

        /// <summary>
        /// Event:  PropertyChanged
        /// DEscription : This event happens every time one of the properties of this class is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event:  SerialPortMessageReceived
        ///        DEscription : This event happens when we receive a serial port message so the client can receive it.
        /// </summary>
        internal event EventHandler<SerialMessageEventArgs> SerialPortMessageReceived;

        /// <summary>
        /// Event:  BearingCalibrationStarted
        ///        DEscription : This event occurs when we receive the message that the bearing calibration has started.
        /// </summary>
        internal event EventHandler BearingCalibrationStarted;

        /// <summary>
        /// Event:  BearingCalibrationEnded
        ///        DEscription : This event occurs when we receive the message thast the bearing calibration has finished.
        /// </summary>
        internal event EventHandler BearingCalibrationEnded;

		/// <summary>
        /// Event:  FrequencyChanging
        ///        DEscription : This event occurs right before the frequncy is changed so the sweeper can clear out the data buffer.
        /// </summary>
        internal event EventHandler FrequencyChanging;

		/// <summary>
        /// Event:  FrequencyChanged
        ///        DEscription : This event occurs after the frequency has been changed and the new data bufferis clear and so the sweeper can restart.
        /// </summary>
        internal event EventHandler FrequencyChanged;

		/// <summary>
        /// Method: OnPropertyChanged
        /// Description:  This method notifies the clients of all the properties that have changed so they know what to do.
        /// </summary>
        /// <param name="caller">Name of the variable that was changed</param>
        private void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            // Callers pass the name explicitly, so the CallerMemberName default is never used.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

		/// <summary>
        /// Method: SweepRate_PropertyChanged
        /// Description:  This method is called when the sweep rate value is changed so the sweep rate value can be put into the rest of the parameters.
        /// </summary>
        /// <param name="sender">object that sent the event</param>
        /// <param name="e">Eventargs that has the notification of the property change</param>
        private void SweepRate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes inside SweepRateClass are re-raised as "SweepRate" so listeners of this
            // class see them.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SweepRate"));
        }
        #endregion
        #region Private Vairables
        /// <summary>
        /// Created on first read of the SweepRate property, which the constructor does.
        /// </summary>
        private SweepRateClass sweepRate = null;
        private AntennaType antenna = AntennaType.NOT_SET;
        private int averages = 0;
        private bool attenuator = false;
        private int volume = 0;
        private int rxVolume = 0;
        private int rxSquelch = 0;
        private int audioPort = 10001;
        private int audioSquelch = 50;
        private double dfFrequency = 0;
        private double rxFrequency = 0;
        private DirectionFinderMode dfMode = DirectionFinderMode.MANUAL;
        private ReceiverType receiver = ReceiverType.ICOM_R8500;
        private int sampleTime = 0;
        private int threshold = 0;
        private bool notchFilter = false;
        private int holdTime = 0;
        private IPAddress ipAddress = null;
        private bool audioCompress = false;

        private string hardwareVersion;
        private string softwareVersion;
        private string serialNumber;
        private Bearing bearing;
        private int unitID;
 
        private ReceiverMode rxMode = ReceiverMode.FM;
		
        private SweepDirection manualSweepDirection = DFParameters.SweepDirection.CW;
        private bool manualSweepState = false;

        private string macAddress = null;

        private byte[] rxReceivedBytes = null;
        private string rxReceivedString = null;

        private List<FlashFileParms> flashFileList = null;

        private NMEA nmea = new NMEA();


        /// <summary>
        /// 100 and 190 lie outside the valid latitude and longitude ranges and mean no position
        /// yet. The Latitude and Longitude setters test them before building a Location.
        /// </summary>
        private double latitude = 100;
        private double longitude = 190;
        /// <summary>
        /// -1 marks no heading yet. Double.MinValue marks no altitude or speed yet.
        /// </summary>
        private double heading = -1;
        private double altitude = Double.MinValue;
        private double speed = Double.MinValue;
        private double magGPSHeading = -1;
        private double magCompassHeading = -1;


        private string ipGateway;
        private string subNetMask;
        private bool onFrequency;

        private DateTime dfTime;

        private double[][] directionCosines = new double[4][];

        private bool nmeaMessageOn;

        private GeographicalLocation location;
        private double magneticVariation;
        private DateTime timeOfFix;

        /// <summary>
        /// One line buffer per pass-through channel, 0 to 6, where 6 is the antenna GPS.
        /// </summary>
        private StringBuilder[] chanStrings = new StringBuilder [7]{ new StringBuilder(),new StringBuilder(),new StringBuilder(),new StringBuilder(),new StringBuilder(),new StringBuilder(),new StringBuilder()};
        private byte[] chanCheckSum = new byte[4];

        private bool hasGPS;
        private bool hasSelfTestGenerator = false;

        private bool selfTestGeneratorOnFrequency = false;
        private bool selfTestGeneratorPowerLevelSet = false;
        private bool found;

        /// <summary>
        /// Holds the channel of the message being decoded. ProcessSelfTestMessage reads it.
        /// </summary>
        private uint chan = 0xF0;
        private string rcvdString = string.Empty;
        private int gpsQuality;

        private bool receiverInUseSupportsScanAndSearch = false; // as RxSupportsScanAndSearch gives the starting ICOM_R8500

        private Dictionary<int, CALLENEXCommandDecoder> commandDictionary;

        private bool selfTestValid = false;

       
        private bool selfTestPollReceived = false;

        private bool processorTestInProgress;

        private bool calibrating;

        private bool isDDF6280;
        private bool isDDF6510;

        private bool dhcp;
        private bool rmcPresent;

        #endregion

        /// <summary>
        /// Constructor: DFParameters
        /// Description: Builds the message decoder table, hooks up the sweep rate and GPS change notifications
        ///              and loads the stored self test settings.
        /// </summary>
        internal DFParameters()
        {
            commandDictionary = new Dictionary<int, CALLENEXCommandDecoder>
            {
                {BearingMsg,new CALLENEXCommandDecoder(BearingDecoder)},
                {SweepRateMsg,new CALLENEXCommandDecoder(SweepRateDecoder)},
                {AveragesMsg,new CALLENEXCommandDecoder(AveragesDecoder)},
                {AttenuatorMsg,new CALLENEXCommandDecoder(AttenuatorDecoder)},
                {VolumeMsg,new CALLENEXCommandDecoder(VolumeDecoder)},
                {RXTypeMsg,new CALLENEXCommandDecoder(RxTypeDecoder)},
                {SampleTimeMsg,new CALLENEXCommandDecoder(SampleTimeDecoder)},
                {DFModeMsg,new CALLENEXCommandDecoder(DFModeDecoder)},
                {ThresholdMsg,new CALLENEXCommandDecoder(ThresholdDecoder)},
                {AntennaMsg,new CALLENEXCommandDecoder(AntennaDecoder)},
                {DirectionCosineMsg,new CALLENEXCommandDecoder(DirectionCosineDecoder)},
                {CalibrateMsg,new CALLENEXCommandDecoder(CalibrateBearingCmdDecoder)},
                {HWVersionMsg,new CALLENEXCommandDecoder(HardwareVersionDecoder)},
                {SWVersionMsg,new CALLENEXCommandDecoder(SoftwareVersionDecoder)},
                {SerialPortMsg,new CALLENEXCommandDecoder(SerialPortDecoder)},
                {ConfigureSerialPortMsg,new CALLENEXCommandDecoder(SerialPortDataDecoder)},
                {AssignSerialPortMsg,new CALLENEXCommandDecoder(AssignSerialPortDecoder)},
                {DFSettingsMsg,new CALLENEXCommandDecoder(DFSettingsDecoder)},
                {DfFrequencyMsg,new CALLENEXCommandDecoder(DfFrequencyDecoder)},
                {RxSquelchMsg,new CALLENEXCommandDecoder(RxSquelchDecoder)},
                {RXVolumeMsg,new CALLENEXCommandDecoder(RxVolumeDecoder)},
                {ReceiverPassThroughMsg,new CALLENEXCommandDecoder(ReceiverPassThroughDecoder)},
                {ManualSweepMessage, new CALLENEXCommandDecoder(ManualSweepDecoder)},
                {NotchFilterMsg, new CALLENEXCommandDecoder(NotchFilterDecoder)},
                {HoldTimeMsg, new CALLENEXCommandDecoder(HoldTimeDecoder)},
                {DHCPMsg, new CALLENEXCommandDecoder(DHCPDecoder)},
                {IPAddressMsg, new CALLENEXCommandDecoder(IPAddressDecoder)},
                {IPGatewayMsg, new CALLENEXCommandDecoder(IPGatewayDecoder)},
                {IPSubnetMaskMsg, new CALLENEXCommandDecoder(SubNetMaskDecoder)},
                {IPPortMsg, new CALLENEXCommandDecoder(IPPortDecoder)},
                {SerialPassThroughMsg, new CALLENEXCommandDecoder(SerialPassThroughDecoder)},
                {SerialNumberMsg, new CALLENEXCommandDecoder(SerialNumberDecoder)},
                {AudioPortMsg, new CALLENEXCommandDecoder(AudioPortDecoder)},
                {AudioCompressMsg, new CALLENEXCommandDecoder(AudioCompressDecoder)},
                {SendRadioModemMsg, new CALLENEXCommandDecoder(SerialPassThroughDecoder)},
                {AudioSquelchMsg, new CALLENEXCommandDecoder(AudioSquelchDecoder)},
                {UnitIDMsg, new CALLENEXCommandDecoder(UnitIDDecoder)},
                {SetLatitudeMsg, new CALLENEXCommandDecoder(LatitudeDecoder)},
                {SetLongitudeMsg, new CALLENEXCommandDecoder(LongitudeDecoder)},
                {SelfTestMsg, new CALLENEXCommandDecoder(SelfTestDecoder)},
                {SetTimeMsg, new CALLENEXCommandDecoder(SetTimeDecoder)},
                {GetListOfFlashFilesMsg, new CALLENEXCommandDecoder(GetFlashFileListDecoder) },
                {UploadFileStartMsg, new CALLENEXCommandDecoder(UploadFileStartDecoder) },
                {UploadFileDataMsg, new CALLENEXCommandDecoder(UploadFileDataDecoder) },
                {UploadFileStopMsg, new CALLENEXCommandDecoder(UploadFileStopDecoder) },
                {DownloadFileStartMsg, new CALLENEXCommandDecoder(DownloadFileStartDecoder) },
                {DownloadDataMsg, new CALLENEXCommandDecoder(DownloadFileDataDecoder) },
                {DeleteFileMsg, new CALLENEXCommandDecoder(DeleteFileDecoder) },
                {ReformatQPSIMsg, new CALLENEXCommandDecoder(ReformatQPSIDecoder) },
                {ProcessorTest, new CALLENEXCommandDecoder(ProcessorTestDecoder) },
                {DeleteDirectoryMsg, new CALLENEXCommandDecoder(DeleteFileDecoder) },
                {GetListOfIntercepts, new CALLENEXCommandDecoder(GetFlashFileListDecoder) },
                {LoggingEnable, new CALLENEXCommandDecoder(LoggingEnableDecoder) }
            };

            // Reading SweepRate here creates the SweepRateClass instance. SweepRateDecoder and
            // DirectionCosineDecoder use the sweepRate field directly and rely on it already
            // existing.
            SweepRate.PropertyChanged += SweepRate_PropertyChanged;
            nmea.PropertyChanged += Gps_PropertyChanged;

            // One row of four cosines per sweep rate setting. MeasuredDirectionCosines and
            // DirectionCosineDecoder index the rows by setting minus 1.
            for (int i = 0; i < 4; i++)
            {
                directionCosines[i] = new double[4];
            }

            // On first run the defaults are saved at once, so later runs always take the
            // deserialize path.
            string selfTestSettings = Properties.Settings.Default.SelfTestSettings;
            if (string.IsNullOrEmpty(selfTestSettings))
            {
                // Default generator settings: power level 14 and a frequency in MHz for each band
                // antenna.
                selfTestDictionary.Add(AntennaType.VHF, new SelfTestResults { Antenna = AntennaType.VHF, PowerLevel = 14, Frequency = 165 });
                selfTestDictionary.Add(AntennaType.UHF, new SelfTestResults { Antenna = AntennaType.UHF, PowerLevel = 14, Frequency = 415 });
                selfTestDictionary.Add(AntennaType.THF, new SelfTestResults { Antenna = AntennaType.THF, PowerLevel = 14, Frequency = 825 });
                Properties.Settings.Default.SelfTestSettings = JsonConvert.SerializeObject(selfTestDictionary);
                Properties.Settings.Default.Save();
            }
            else
            {
                // The loaded dictionary replaces the one built in the field initializer and holds
                // whatever antennas were saved.
                selfTestDictionary = JsonConvert.DeserializeObject<ObservableDictionary<AntennaType, SelfTestResults>>(selfTestSettings);
            }
        }

        /// <summary>
        /// Method: Decode
        /// Description: Passes a received message to the decoder registered for its message ID.
        /// </summary>
        /// <param name="messageID">ID of the message received</param>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        internal bool Decode(int messageID, byte[] rcvdBytes)
        {
            // Unknown message IDs return false without logging. A decoder that throws is logged
            // with its command name, or with the number if the name is unlisted, and also returns
            // false, so one bad message never reaches the caller as an exception.
            if (commandDictionary.ContainsKey(messageID))
            {
                try
                {
                    return commandDictionary[messageID](rcvdBytes);
                }
                catch (Exception e)
                {
                    string commandName;
                    CommandStringDictionary.TryGetValue(messageID, out commandName);
                    log.Error("Decode Error on message: " + (commandName ?? messageID.ToString()) + " on " + ipAddress?.ToString(), e);
                }
            }
            return false;
        }

        /// <summary>
        /// Variable:  DfLANIPAddressStr
        /// Description: This variable is the LAN IP address reported by the direction-finder.
        /// </summary>
        internal string DfLANIPAddressStr { get; private set; }

		/// <summary>
        /// bool: Master
        /// Description: This variable provides a way to select Master or Slave operation.
        ///              In Master mode the client decodes messages itself, bearings are
        ///                  NOT multipexed.
        ///              In Slave mode the server decodes messages and passes them in decoded format.
        ///                  Bearings ARE multiplexed.
        /// </summary>
        public bool Master { get; set; }

		/// <summary>
        /// bool: InUse
        /// Description: This variable provides a way to test if the DF Server object is in use so the client can't connect.
        /// </summary>
        public bool InUse { get; set; }

        /// <summary>
        /// Variable : IPPort
        /// Description: This variable returns the port number that the client and server use to communicate through.
        /// </summary>
        public int IPPort { get; set; }

        /// <summary>
        /// Varaible : MACAddress
        /// Description: This variable returns the unique 48-bit Ethernet address of the direction-finder.
        /// </summary>
        internal string MACAddress
        {
            get
            {
                return macAddress;
            }
            set
            {
                macAddress = value;
                OnPropertyChanged("MACAddress");
            }
        }

        /// <summary>
        /// Variable : DeleteFileStatus
        /// Description: This variable returns the status of the whether the delete went ok or if there was an error.
        /// </summary>
        internal uint deleteFileStatus { get; private set; }

        /// <summary>
        /// Variable : ReformatQPSIStatus
        /// Description: This variable returns the status of whether the reformat went ok or if there was an error.
        /// </summary>
        internal uint reformatQPSIStatus { get; private set; }

        /// <summary>
        /// Variable : OnFrequency
        /// Description: This variable returns if the Frequency we set the receiver to got accepted by the receiver
        /// </summary>
        internal bool OnFrequency
        {
            get
            {
                return onFrequency;
            }
            set
            {
                if (onFrequency != value)
                {
                    onFrequency = value;
                    OnPropertyChanged("OnFrequency");
                }
            }
        }

        /// <summary>
        /// Variable: RxMode
        /// Description: This variable specifies if the current receiver is set to FM or AM.
        /// </summary>
        public ReceiverMode RxMode
        {
            get
            {
                return rxMode;
            }
            set
            {
                rxMode = value;
                OnPropertyChanged("RxMode");
            }
        }

		/// <summary>
        /// Variable: DFTime
        /// Description : This variable stores the absolute time at the DF location after verifying with an external time source
        /// </summary>
        public DateTime DFTime
        {
            get
            {
                return dfTime;
            }
            private set
            {
                if (dfTime != value)
                {
                    dfTime = value;
                    OnPropertyChanged("DFTime");
                }
            }
        }

		/// <summary>
        /// Variable: NMEAMessagingOn
        /// Description : This variable is toggled on after we have found a GPS device.
        /// </summary>
        internal bool NMEAMessagingOn
        {
            get
            {
                return nmeaMessageOn;
            }
            set
            {
                nmeaMessageOn = value;
                OnPropertyChanged("NMEAMessagingOn");
            }
        }

		/// <summary>
        /// Variable: Latitude
        /// Description : This variable stores the latituyde as calculated from the GPS if we're mobile.  Otherwise we can use the default.
        /// </summary>
        public double Latitude
        {
            get
            {
                return latitude;
            }
            internal set
            {
                // Moves of 0.00003 degree or less are ignored and raise no event. The initial 100
                // is far out of range, so the first real fix always passes.
                if (Math.Abs(latitude - value) > 0.00003 ) // min move of 20 feet
                {
                    latitude = value;
                    OnPropertyChanged("Latitude");
                    // A Location is built only once the other coordinate has left its out-of-range
                    // start value.
                    if (longitude <= 180)
                    {
                        Location = new GeographicalLocation(latitude, longitude);
                    }
                }
            }
        }

        /// <summary>
        /// Method: LatitudeDecoder
        ///         DEscription : This method decodes the message we receive from the direction-finder with the latitude value in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool LatitudeDecoder(byte[] rcvdBytes)
        {
            // A four-byte float at offset 0, widened to double.
            Latitude = BitConverter.ToSingle(rcvdBytes, 0);
            return true;
        }

        /// <summary>
        /// Variable: Longitude
        /// Description : This variable stores the longitude as calculated from the GPS if we're mobile.  Otherwise we can use the default.
        /// </summary>
        public double Longitude
        {
            get
            {
                return longitude;
            }
            internal set
            {
                // Same deadband as Latitude.
                if (Math.Abs(longitude - value) > 0.00003) // min move of 20 ft
                {
                    longitude = value;
                    OnPropertyChanged("Longitude");
                    // Latitude starts at 100, so this waits for a real latitude before building a
                    // Location.
                    if (latitude <= 90)
                    {
                        Location = new GeographicalLocation(latitude, longitude);
                    }
                }
            }
        }

        /// <summary>
        /// Method: LongitudeDecoder
        ///         DEscription : This method decodes the message we receive from the direction-finder with the longitude value in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool LongitudeDecoder(byte[] rcvdBytes)
        {
            Longitude = BitConverter.ToSingle(rcvdBytes, 0);
            return true;
        }

        /// <summary>
        /// Variable: Location
        /// Description : This variable stores the parent location as calculated from the GPS if we're mobile.  Otherwise we can use the default.
        /// </summary>
        internal GeographicalLocation Location
        {
            get
            {
                return location;
            }
            set
            {
                if (location != value)
                {
                    location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

		/// <summary>
        /// Variable: MagneticVariation
        /// Description : This variable stores where magnetic north is as opposed to what we are getting from the GPS.
        /// </summary>
        internal double MagneticVariation
        {
            get
            {
                return magneticVariation;
            }
            private set
            {
                if (magneticVariation != value)
                {
                    magneticVariation = value;
                    OnPropertyChanged("MagneticVariation");
                }
            }
        }

		/// <summary>
        /// Variable: TimeOfFix
        /// Description : This variable stores the time we last had all our sattelites in view and could calculate an absolute location.
        /// </summary>
        internal DateTime TimeOfFix
        {
            get
            {
                return timeOfFix;
            }
            set
            {
                if (timeOfFix != value)
                {
                    timeOfFix = value;
                    OnPropertyChanged("TimeOfFix");
                }
            }
        }
        /// <summary>
        /// Variable: Bearing
        /// Description : This variable stores the measurement for the compass bearing the antenna array is pointing to
        /// </summary>
        public Bearing Bearing
        {
            get { return bearing; }
            private set
            {
                bearing = value;
                // A null bearing is stored but not announced.
                if (bearing != null) OnPropertyChanged("Bearing");
            }
        }

		/// <summary>
        /// Method: Gps_PropertyChanged
        /// Description : This method is called when any of the values read from the GPS are changed.  This way we can keep track of where we are at all times.
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">The thing that changed</param>
        private void Gps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change reported by the NMEA parser is taken as proof that a GPS is present.
            HasGPS = true;
            switch (e.PropertyName)
            {
                case "Latitude":
                    Latitude = nmea.Latitude;
                    break;
                case "Longitude":
                    Longitude = nmea.Longitude;
                    break;
                case "Heading":
                    Heading = nmea.Heading;
                    break;
                case "Speed":
                    // The unit is chosen when the speed changes. Switching SpeedDisplayFormat does
                    // not convert the stored speed until the next GPS update.
                    if (this.SpeedDisplayFormat == SpeedDisplayFormatEnum.kph)
                        Speed = nmea.SpeedKPH;
                    else
                        Speed = nmea.SpeedMPH;
                    break;
                case "Altitude":
                    Altitude = nmea.AltitudeMeters;
                    break;
                case "CompassHeading":
                    MagneticCompassHeading = nmea.CompassHeading;
                    break;
                case "MagneticHeading":
                    MagneticGPSHeading = nmea.MagneticHeading;
                    break;
                case "GPSQuality":
                    GPSQuality = nmea.Quality;
                    break;
                case "MagneticVariation":
                    MagneticVariation = nmea.MagneticVariation;
                    break;
                case "TimeOfFix":
                    TimeOfFix = nmea.TimeOfFix;
                    break;
            }
        }

        /// <summary>
        /// Variable: hasGPS
        /// Description : This variable is a flag to say that the GPS is in use so we should use its variables;
        /// </summary>
        internal bool HasGPS
        {
            get
            {
                return hasGPS;
            }
            set
            {
                if (value != hasGPS)
                {
                    hasGPS = value;
                    OnPropertyChanged("HasGPS");
                }
            }
        }

        /// <summary>
        /// Variable: HasCompass
        /// Description : This variable is a flag to say that the Compass is in use so we should use its variables;
        /// </summary>
        internal bool HasCompass
        {
            get; set;
        }

        /// <summary>
        /// Variable: HasSelfTestGenerator
        /// Description : This variable is a flag to say that the self test generator has made itself known so we can actually do a test
        /// </summary>
        internal bool HasSelfTestGenerator
        {
            get
            {
                return hasSelfTestGenerator;
            }

            set
            {
                if (hasSelfTestGenerator != value)
                {
                    hasSelfTestGenerator = value;
                    OnPropertyChanged("HasSelfTestGenerator");
                }
            }
        }
        /// <summary>
        /// Variable: SelfTestGeneratorOnFrequency
        /// Description : This variable is a flag to say that the test generator has been set to the right frequency
        /// </summary>
        internal bool SelfTestGeneratorOnFrequency
        {
            get
            {
                return selfTestGeneratorOnFrequency;
            }

            set
            {
                if (selfTestGeneratorOnFrequency != value)
                {
                    selfTestGeneratorOnFrequency = value;
                    OnPropertyChanged("SelfTestGeneratorOnFrequency");
                }
            }
        }
        /// <summary>
        /// Variable: SelfTestGeneratorPowerLevelSet
        /// Description : This variable is a flag to say that the self test generator has been set to the right power level
        /// </summary>
        internal bool SelfTestGeneratorPowerLevelSet
        {
            get
            {
                return selfTestGeneratorPowerLevelSet;
            }

            set
            {
                if (selfTestGeneratorPowerLevelSet != value)
                {
                    selfTestGeneratorPowerLevelSet = value;
                    OnPropertyChanged("SelfTestGeneratorPowerLevelSet");
                }
            }
        }
        /// <summary>
        /// Variable: SelfTestPort
        /// Description : This variable is the port number that the self test generator is hanging off of.
        /// </summary>
        internal int SelfTestPort { get; private set; }

      
        public int SweepRateValue
        {
            get
            {
                return SweepRate.SweepRateValue;
            }
        }

        /// <summary>
        /// Variable: DFFound
        /// Description : This variable returns whether or it the DF Finder has been found and we're communicating with it.
        /// </summary>
        public bool Found
        {
            get { return found; }
            set { found = value; }
        }


        /// <summary>
        /// Variable: Heading
        /// Description : This variable returns where the GPS is pointing compared to true north
        /// </summary>
        public double Heading
        {
            get
            {
                return heading;
            }
            private set
            {
                // Heading changes of 0.5 degree or less are ignored, which keeps small GPS jitter
                // from raising events.
                if (Math.Abs(heading - value )  > 0.5)
                {
                    heading = value;
                    OnPropertyChanged("Heading");
                }
            }
        }

        /// <summary>
        /// Variable: Altitude
        /// Description : This variable returns how far above or below sea level we are True
        /// </summary>
        public double Altitude
        {
            get
            {
                return altitude;
            }
            private set
            {
                if (altitude != value)
                {
                    altitude = value;
                    OnPropertyChanged("Altitude");
                }
            }
        }

        /// <summary>
        /// Variable: Speed
        /// Description : This variable returns how fast we're moving from the GPS device.
        /// </summary>
        public double Speed
        {
            get
            {
                return speed;
            }
            private set
            {
                if (speed != value)
                {
                    speed = value;
                    OnPropertyChanged("Speed");
                }
            }
        }

        /// <summary>
        /// Variable: MagneticCompassHeading
        /// Description : This variable returns where the compass is pointing compared to magnetic north
        /// </summary>
        public double MagneticCompassHeading
        {
            get
            {
                return magCompassHeading;
            }
            private set
            {
                if (magCompassHeading != value)
                {
                    magCompassHeading = value;
                    OnPropertyChanged("MagneticCompassHeading");
                }
            }
        }
        public double MagneticGPSHeading
        {
            get
            {
                return magGPSHeading;
            }
            private set
            {
                if (magGPSHeading != value)
                {
                    magGPSHeading = value;
                    OnPropertyChanged("MagneticGPSHeading");
                }
            }
        }
        /// <summary>
        /// Variable: GPSQuality
        /// Description : This variable returns how many satellites we're comparing values with to get our location.  A quaility of 5 or greater is preferable.
        /// </summary>
        public int GPSQuality
        {
            get { return gpsQuality; }
            set
            {
                gpsQuality = value;
                OnPropertyChanged("GPSQuality");
            }
        }

        public byte[] RxReceivedBytes
        {
            get
            {
                return rxReceivedBytes;
            }
            private set
            {
                rxReceivedBytes = value;
                OnPropertyChanged("RxReceivedBytes");
            }
        }

        public string RxReceivedString
        {
            get
            {
                return rxReceivedString;
            }
            private set
            {
                rxReceivedString = value;
                OnPropertyChanged("RxReceivedString");
            }
        }

        public List<FlashFileParms> FlashFileList
        {
            get
            {
                return flashFileList;
            }
            private set
            {
                flashFileList = value;
                OnPropertyChanged("FlashFileList");
            }
        }

        public List<SerialPortParameters> ActiveSerialPorts { get; private set; } = null;

       

        /// <summary>
        /// Method: GetSelfTestResults
        /// Description : This method sends the last set of self test results back to the client when it requests it.
        /// </summary>
        /// <returns>Last self test results</returns>
        internal SelfTestResults GetSelfTestResults(AntennaType ant)
        {
            // Throws KeyNotFoundException for an antenna that has no entry. The defaults hold only
            // VHF, UHF and THF.
            return selfTestDictionary[ant];
        }

        /// <summary>
        /// Method: UploadFileStopDecoder
        /// Description : This method decodes the status the firmware sends back when we finish the file upload and processor upgrade. 
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool UploadFileStopDecoder(byte[] recvdBytes)
        {
            int uploadStatus = BitConverter.ToInt32(recvdBytes, 0);

            log.Debug("Upload stopped status = " + uploadStatus.ToString());
            // 133 is the only stop status treated as success. Any other value fails the upload.
            if (uploadStatus == 133)
            {
                UpLoadFile.UploadComplete();
            }
            else
            {
                UpLoadFile.UploadFailed();
            }
            return true;
        }

        /// <summary>
        /// Method: UploadFileDataDecoder
        /// Description : whenever we send a file to the server and it has downloaded some of it the server sends us a message back with a success or fail
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool UploadFileDataDecoder(byte[] recvdBytes)
        {
            // Zero means the unit stored the chunk. Any other value fails the upload.
            if (BitConverter.ToInt32(recvdBytes, 0) == 0)
            {
                UpLoadFile.UploadProceeding();
                log.Debug("Upload  proceeding");
            }
            else
            {
                UpLoadFile.UploadFailed();
                log.Debug("Upload failed in save data");
            }
            return true;
        }

        /// <summary>
        /// Method: UploadFileStartDecoder
        /// Description : It is necessary to issue a command to the DirectionFinder to start sending down
        /// a file.  It sends down a status code so we know if we can begin or not.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool UploadFileStartDecoder(byte[] recvdBytes)
        {
            int uploadStatus = BitConverter.ToInt32(recvdBytes, 0);
            log.Debug("Upload  starting. Status = " + uploadStatus.ToString());
            // 129 is the only start status that lets the upload begin.
            if (uploadStatus == 129)
            {
                UpLoadFile?.StartUpload();
            }
            else
            {
                UpLoadFile?.UploadFailed();
            }
            return true;
        }

        internal void PrepareForUpload(string fileName, string pcFileName)
        {
            // Must run before the upload starts. UpLoadFile stays null until then, and the data
            // and stop decoders call it without a null check.
            UpLoadFile = new UploadFileClass(fileName, pcFileName);
        }

        /// <summary>
        /// Method: GetFlashFileListDecoder
        /// Description : We need to get a directory listing to get valid file names to go download.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool GetFlashFileListDecoder(byte[] recvdBytes)
        {
            List<FlashFileParms> tempList = new List<FlashFileParms>();
            // Entries are separated by tabs, and each is "name,size,date,attributes". Entries
            // without exactly four fields are dropped, as are "." and "..". The same decoder
            // handles the intercept list.
            string[] files = System.Text.Encoding.ASCII.GetString(recvdBytes).Split('\t');

            foreach (string file in files)
            {
                if (file.Contains(","))
                {
                    string[] parms = file.Split(',');
                    if (parms.Length == 4 && parms[0] != "." && parms[0] != "..")
                    {
                        tempList.Add(new FlashFileParms { Name = parms[0], Size = parms[1], Date = parms[2], Attributes = parms[3] });
                    }
                }
            }
            // The list is replaced even when empty, so an empty directory clears the previous
            // listing.
            FlashFileList = tempList;
            if (tempList.Count > 0)
                log.Debug("File list received " + FlashFileList[0].Name + ": " + FlashFileList[0].Attributes);
            return true;
        }

        private bool LoggingEnableDecoder(byte[] rcvdBytes)
        {
            // Byte 0 picks the memory as in the DF settings message. Byte 1 is cast directly to
            // DirectionFinderType.
            switch (rcvdBytes[0] ) // handle unit not logging
            {
                case 0: LoggingMemory = MemoryType.SD_CARD;break;
                case 1: LoggingMemory = MemoryType.USB_MEMORY;break;
                default: LoggingMemory = MemoryType.NO_LOG; break;
            }
            DFLoggingType = (DirectionFinderType) rcvdBytes[1];
            return true;
        }

        /// <summary>
        /// Method: DownloadFileStartDecoder
        /// Description : When we start a file download we receive the file size in the return so
        ///               we can progress the download and display it on the front end.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DownloadFileStartDecoder(byte[] recvdBytes)
        {
            // Zero in both of the first two bytes is the unit's refusal to start. Otherwise the
            // message is the ASCII file name followed by a four-byte little-endian size.
            if (recvdBytes[1] == 0 && recvdBytes[0] == 0)
            {
                log.Debug("Start of File Download Failed");
                DownloadFile.status = FileDownloadClass.FileStatus.FAILED;
                return false;
            }
            // Reset runs before the new size and name are stored so nothing from a previous
            // transfer carries over.
            DownloadFile.Reset();
            DownloadFile.FileSize = BitConverter.ToUInt32(recvdBytes, recvdBytes.Length - 4);
            DownloadFile.fileName = System.Text.Encoding.ASCII.GetString(recvdBytes, 0, recvdBytes.Length - 4);
            DownloadFile.status = FileDownloadClass.FileStatus.READY;
            log.Debug("Starting File Download: " + DownloadFile.fileName);
            return true;
        }
        /// <summary>
        /// Method: DownloadFileDataDecoder
        /// Description : When we are doing a file download we receive the data messages as one packet for each packet of data.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DownloadFileDataDecoder(byte[] recvdBytes)
        {
            uint msg = 0;
            // Only a message exactly four bytes long is tested against the end markers. Every
            // other length is treated as file data.
            if (recvdBytes.Length == 4)
            {
                msg = BitConverter.ToUInt32(recvdBytes, 0);
            }

            // 0xFFFFFFFD ends the transfer normally. 0xFFFFFFFE and 0xFFFFFFFF end it as failed.
            if (msg == 0xfffffffd)
            {
                DownloadFile.DownloadFinished();
            }
            else if (msg == 0xfffffffe || msg == 0xffffffff)
            {
                DownloadFile.DownloadBad();
            }
            else
            {
                DownloadFile?.AddBytes(recvdBytes);
            }
            // The event is set after every message, including both end markers, so a waiting
            // download loop wakes up for each one.
            DownloadFile.ByteReceivedEvent.Set();

            return true;
        }

        /// <summary>
        /// Method: DeleteFileDecoder
        /// Description : When we delete a file on the directionfinder we receive back a status to say whether it was deleted or not.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DeleteFileDecoder(byte[] recvdBytes)
        {
            deleteFileStatus = BitConverter.ToUInt32(recvdBytes, 0);
            return true;
        }

        private bool ReformatQPSIDecoder(byte[] recvdBytes)
        {
            reformatQPSIStatus = BitConverter.ToUInt32(recvdBytes, 0);
            return true;
        }

        /// <summary>
        /// Method: SetTimeDecoder
        /// Description : This method decodes the directionfinder's internal time.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SetTimeDecoder(byte[] recvdBytes)
        {
            // Time layout: byte 0 is years since 1900, byte 1 is not read, byte 2 is a zero-based
            // month (0 is January), and bytes 3 to 6 are day, hour, minute and second. The result
            // is marked UTC. Out-of-range values make the DateTime constructor throw, and Decode
            // logs that and returns false.
            int year = recvdBytes[0] + 1900;
            int month = recvdBytes[2] + 1;
            int day = recvdBytes[3];
            int hour = recvdBytes[4];
            int minute = recvdBytes[5];
            int second = recvdBytes[6];

            DFTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            return true;
        }

        private bool SelfTestDecoder(byte[] recvdBytes)
        {
            string[] selfTestLines = System.Text.Encoding.ASCII.GetString(recvdBytes).Split('\r');
            foreach (string rcvString in selfTestLines)
            {
                try
                {
                    string[] selfTestParms = selfTestLines[0].Split(',');
                    DFParameters.AntennaType type = DFParameters.AntennaType.NOT_SET;
                    switch (selfTestParms[0].ToUpper())
                    {
                        case "VHF":
                            type = DFParameters.AntennaType.VHF;
                            break;
                        case "UHF":
                            type = DFParameters.AntennaType.UHF;
                            break;
                        case "THF":
                            type = DFParameters.AntennaType.THF;
                            break;
                        default:
                            break;
                    }

                    bool selfTestResultsValid = true;
                    SelfTestResults results;
                    // An antenna name other than VHF, UHF or THF maps to NOT_SET. NOT_SET has no
                    // entry, so nothing is stored.
                    if (selfTestDictionary.TryGetValue(type, out results))
                    {
                        // Hz becomes MHz to match the defaults in the constructor. For example,
                        // "165000000" gives 165.
                        results.Frequency = double.Parse(selfTestParms[1], CultureInfo.InvariantCulture) / 1e6;
                        // The readings count as valid only if all eight measured gains are above
                        // zero. One zero or negative reading fails the whole test.
                        for (int i = 1; i <= 8; i++)
                        {
                            selfTestParms = selfTestLines[i].Split(',');
                            int index = int.Parse(selfTestParms[0]);
                            results[index].BaselineGain = selfTestParms[1];
                            results[index].MeasuredGain = selfTestParms[2];
                            selfTestResultsValid &= int.Parse(selfTestParms[2]) > 0;
                        }
                        SelfTestReadingsValid = selfTestResultsValid;
                        SelfTestPollReceived = true;
                        // Results are written back to the saved settings so they survive a restart
                        // and are reloaded by the constructor.
                        Properties.Settings.Default.SelfTestSettings = JsonConvert.SerializeObject(selfTestDictionary);
                        Properties.Settings.Default.Save();
                    }
                }
                catch (Exception e)
                {
                    log.Error("Self test decode error", e);
                    return false;
                }
            }
            return true;
        }

        internal bool SelfTestReadingsValid
        {
            get
            {
                return selfTestValid;
            }
            set
            {
                selfTestValid = value;
                OnPropertyChanged("SelfTestReadingsValid");
            }
        }

        internal bool SelfTestPollReceived
        {
            get
            {
                return selfTestPollReceived;
            }

            set
            {
                if (selfTestPollReceived != value)
                {
                    selfTestPollReceived = value;
                    OnPropertyChanged("SelfTestPollReceived");
                }
            }
        }

		/// <summary>
        /// Variable: ProcessorTestInProgress
        /// Description : This variable indicates if the DirectionFinder's self test is currently under way.
        /// </summary>
       internal bool ProcessorTestInProgress
        {
            get
            {
                return processorTestInProgress;
            }

            set
            {
                if (processorTestInProgress != value)
                {
                    processorTestInProgress = value;
                    OnPropertyChanged("ProcessorTestInProgress");
                }
            }
        }

		/// <summary>
        /// Method: ProcessorTestDecoder
        /// Description : When the processor is in self test mode we receive the messages that it's in self test mode.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool ProcessorTestDecoder(byte[] rcvdBytes)
        {
            ProcessorTestInProgress = rcvdBytes[0] == 1;
            return true;
        }

		/// <summary>
        /// Variable: AudioPort
        /// Description : Sets and retrieves the UDP port number to send audio over.
        /// </summary>
        internal int AudioPort
        {
            get
            {
                return audioPort;
            }
            private set
            {
                audioPort = value;

                // Port 0 means audio is off. The choice is saved to settings on every message, not
                // only when it changes.
                if (audioPort == 0)
                {
                    Properties.Settings.Default.AudioEnabled = false;
                }
                else
                {
                    Properties.Settings.Default.AudioEnabled = true;
                    Properties.Settings.Default.AudioIPPort = audioPort;
                }
                Properties.Settings.Default.Save();
                OnPropertyChanged("AudioPort");
            }
        }

		/// <summary>
        /// Method: AudioPortDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the audio broadcast port
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AudioPortDecoder(byte[] recvdBytes)
        {
            // An unsigned 16-bit port at offset 0.
            AudioPort = BitConverter.ToUInt16(recvdBytes, 0);
            if (recvdBytes.Length > 2)
            {
                int spare = BitConverter.ToInt32(recvdBytes, 2); 
            }
            return true;
            }

		/// <summary>
        /// Variable: DFMode
        /// Description : This variable contains which mode the sweeper is in.
        /// </summary>
        internal DirectionFinderMode DFMode
        {
            get
            {
                return dfMode;
            }
            private set
            {
                dfMode = value;
                OnPropertyChanged("DFMode");
                
            }
        }

		/// <summary>
        /// Method: DFModeDecoder
        /// Description : This variable decodes a message containing the current sweep mode and if there is a sample time.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DFModeDecoder(byte[] rcvdBytes)
        {
            // The mode byte is cast directly to DirectionFinderMode, so the enum numbering must
            // match the unit's.
            DFMode = (DirectionFinderMode)rcvdBytes[0];
            // The sample time rides along only in a three-byte message and is ignored in manual
            // mode.
            if (DFMode != DirectionFinderMode.MANUAL && rcvdBytes.Length == 3)
            {
                SampleTime = BitConverter.ToInt16(rcvdBytes, 1);
            }
            return true;
        }
        
        /// <summary>
        /// Variable: AudioCompress
        /// Description : This variable toggles the audio compression on and off.
        /// </summary>
        internal bool AudioCompress
        {
            get
            {
                return audioCompress;
            }
            private set
            {
                audioCompress = value;
                OnPropertyChanged("AudioCompress");
            }
        }

		/// <summary>
        /// Method: AudioCompressDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the audio compression on/off
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AudioCompressDecoder(byte[] recvdBytes)
        {
            AudioCompress = recvdBytes[0] == 1;
            return true;
        }

		/// <summary>
        /// Variable: SweepRate
        /// Description : The direction-finder has two ways it can scan the Null cosine waveform.  This variable keeps track of that.
        /// </summary>
        internal SweepRateClass SweepRate
        {
            get
            {
                if (sweepRate == null)
                {
                    sweepRate = new SweepRateClass();
                }
                return sweepRate;
            }
        }

        /// <summary>
        /// Method: SweepRateDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the sweep rate in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SweepRateDecoder(byte[] rcvdBytes)
        {
            // Uses the field, which the constructor has already created through SweepRate.
            sweepRate.SweepRateSetting = rcvdBytes[0];
            return true;
        }

		/// <summary>
        /// Variable: Averages
        /// Description : This variable controls how many measurements the directionfinder takes while in the manual sweep mode.
        /// </summary>
        internal int Averages
        {
            get
            {
                return averages;
            }
            private set
            {
                averages = value;
                OnPropertyChanged("Averages");
            }
        }

        /// <summary>
        /// Method: AveragesDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the averages in it.
        /// </summary>
        /// <param name="rcvdbytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AveragesDecoder(byte[] rcvdbytes)
        {
            Averages = rcvdbytes[0];
            return true;
        }

		/// <summary>
        /// Variable: Attenuator
        /// Description : This variable controls whether the attenuator is in line or not.  The attenuator reduces received signals from close by transmitters
        ///               so they don't overload the receiver and make the bearings off.
        /// </summary>
        public bool Attenuator
        {
            get
            {
                return attenuator;
            }
            private set
            {
                attenuator = value;
                OnPropertyChanged("Attenuator");
            }
        }

        /// <summary>
        /// Method: AttenuatorDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the attenuator on or off.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AttenuatorDecoder(byte[] rcvdBytes)
        {
            Attenuator = rcvdBytes[0] == 1;
            return true;
        }

		/// <summary>
        /// Variable: DFVolume
        /// Description : This variable controls the volume of the beep heard when pressing the Measure button when in manual sweep mode.
        /// </summary>
        public int DFVolume
        {
            get
            {
                return volume;
            }
            private set
            {
                volume = value;
                OnPropertyChanged("DFVolume");
            }
        }

        /// <summary>
        /// Method: VolumeDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the volume in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool VolumeDecoder(byte[] rcvdBytes)
        {
            // Raw volume runs from 63 (silent) down to 0 (loudest) and is inverted onto 0..255.
            // For example, 0 gives 255, 63 gives 0 and 32 gives 125. Raw values of 64 or more are
            // ignored.
            if (rcvdBytes[0] < 64)
                DFVolume = (int)((63 - rcvdBytes[0]) * 255.0 / 63.0);
            return true;
        }

		/// <summary>
        /// Variable: Calibrating
        /// Description : This variable indicates whether the DirectionFinder is currently in calibration mode.
        /// </summary>
        internal bool Calibrating
        {
            get { return calibrating; }
            set
            {
                calibrating = value;
                OnPropertyChanged("Calibrating");
            }
        }

		/// <summary>
        /// Method: CalibrateBearingCmdDecoder
        /// Description : This message is decoded when we get the message that the directionfinder has started a bearing calibration.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool CalibrateBearingCmdDecoder(byte[] rcvdBytes)
        {
            Calibrating = true;
            BearingCalibrationStarted?.Invoke(this, new EventArgs());
            return true;
        }

		/// <summary>
        /// Variable: MeasuredDirectionCosines
        /// Description : This variable stores the values of the sine and cosine bridges that are used to calculate
        ///               where the reciever antennas are pointing.
        /// </summary>
        internal double[] MeasuredDirectionCosines
        {
            get
            {
                // SweepRateSetting must be 1 to 4. Any other value is outside the four rows and
                // throws.
                return directionCosines[SweepRate.SweepRateSetting - 1];
            }
        }

		/// <summary>
        /// Method: DirectionCosineDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with voltage readings from
        ///               the sine and cosine bridges.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DirectionCosineDecoder(byte[] rcvdBytes)
        {
            for (int i = 0; i < 8; i += 2)
            {
                // Four signed 16-bit values at offsets 0, 2, 4 and 6, each scaled by 1/10000. For
                // example, 5000 gives 0.5 and -10000 gives -1.0. They are stored in the row for
                // the current sweep rate setting.
                Int16 temp = BitConverter.ToInt16(rcvdBytes, i);
                directionCosines[(int)sweepRate.SweepRateSetting - 1][i / 2] = (double)temp / 10000.0;
            }
            // The first cosine message after a calibrate message ends the calibration.
            // CalibrateBearingCmdDecoder starts it and this raises the matching end event.
            if (Calibrating)
            {
                Calibrating = false;
                BearingCalibrationEnded?.Invoke(this, new EventArgs());
            }
            return true;
        }

		/// <summary>
        /// Variable: Receiver
        /// Description : This variable contains the type of receiver we're using to take our measurements with.
        /// </summary>
        public ReceiverType Receiver
        {
            get
            {
                return receiver;
            }
            internal set
            {
                if (receiver != value)
                {
                    receiver = value;
                    bool scanAndSearch;
                    // A receiver missing from RxSupportsScanAndSearch comes out as false.
                    RxSupportsScanAndSearch.TryGetValue(value, out scanAndSearch);
                    ReceiverInUseSupportsScanAndSearch = scanAndSearch;
                    OnPropertyChanged("Receiver");
                }
            }
        }

       

        public bool ReceiverInUseSupportsScanAndSearch
        {
            get
            {
                return receiverInUseSupportsScanAndSearch;
            }
            set
            {
                if (receiverInUseSupportsScanAndSearch != value)
                {
                    receiverInUseSupportsScanAndSearch = value;
                    OnPropertyChanged("ReceiverInUseSupportsScanAndSearch");
                }
            }
        }

        /// <summary>
        /// Method: RxTypeDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the receiver type in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool RxTypeDecoder(byte[] rcvdBytes)
        {
            // The byte is cast directly to ReceiverType, so the enum numbering must match the
            // unit's.
            Receiver = (ReceiverType)rcvdBytes[0];
            return true;
        }

		/// <summary>
        /// Variable: ManualSweepDirection
        /// Description : This variable contains the current sweep direction.
        /// </summary>
        public SweepDirection ManualSweepDirection
        {
            get
            {
                return manualSweepDirection;
            }
            private set
            {
                manualSweepDirection = value;
                OnPropertyChanged("ManualSweepDirection");
            }
        }

		/// <summary>
        /// Variable: ManualSweepState
        /// Description : This variable contains the current sweep state.
        /// </summary>
        public bool ManualSweepState
        {
            get
            {
                return manualSweepState;
            }
            private set
            {
                manualSweepState = value;
                OnPropertyChanged("ManualSweepState");
            }
        }

		/// <summary>
        /// Method: ManualSweepDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder indicating we're in the manual sweep mode.
        /// </summary>
        /// <param name="recvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool ManualSweepDecoder(byte[] recvdBytes)
        {
            // Low nibble is the direction (0 CW, 1 CCW, 2 OFF). Any bit in the high nibble means
            // the sweep is running. For example, 0x11 is CCW and running.
            ManualSweepDirection = (SweepDirection)(recvdBytes[0] & 0x0f);
            ManualSweepState = (recvdBytes[0] & 0xf0) != 0;
            return true;
        }

        public bool IsDDF6280
        {
            get
            {
                return isDDF6280;
            }
            private set
            {
                if (isDDF6280 != value)
                {
                    isDDF6280 = value;
                    OnPropertyChanged("IsDDF6280");
                }
            }
        }
        public bool IsDDF6510
        {
            get
            {
                return isDDF6510;
            }
            set
            {
                if (isDDF6510 != value)
                {
                    isDDF6510 = value;
                    OnPropertyChanged("IsDDF6510");
                }
            }
        }

        /// <summary>
        /// Variable: HardwareVersion
        /// Description : This variable contains version of the hardware on the DirectionFinder as displayed on the chips
        /// </summary>
        public string HardwareVersion
        {
            get
            {
                return hardwareVersion;
            }
            private set
            {
                hardwareVersion = value;
                OnPropertyChanged("HardwareVersion");
                string[] ver = hardwareVersion.Split('.');
                try
                {
                    int versionValue = int.Parse(ver[0]);
                    // The major version decides the model. Up to 4 is a DDF6280 and exactly 5 is a
                    // DDF6510, so "5.2" sets IsDDF6510. A major part that is not a number leaves
                    // both flags as they were.
                    IsDDF6280 = versionValue <= 4;
                    IsDDF6510 = versionValue == 5;
                }
                catch (Exception)
                {
                }
            }


        }

		/// <summary>
        /// Method: HardwareVersionDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the hardware version in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool HardwareVersionDecoder(byte[] rcvdBytes)
        {
            HardwareVersion = System.Text.Encoding.ASCII.GetString(rcvdBytes);
            return true;
        }

		/// <summary>
        /// Variable: SoftwareVersion
        /// Description : This variable contains the software version of the firmware in the DirectionFinder.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return softwareVersion;
            }
            private set
            {
                softwareVersion = value;
                OnPropertyChanged("SoftwareVersion");
            }
        }

        /// <summary>
        /// Method: SoftwareVersionDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the software version.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SoftwareVersionDecoder(byte[] rcvdBytes)
        {
            SoftwareVersion = System.Text.Encoding.ASCII.GetString(rcvdBytes);
            return true;
        }

		/// <summary>
        /// Variable: RxVolume
        /// Description : This variable controls the volume of the audio output from the top of the antenna.
        /// </summary>
        public int RxVolume
        {
            get
            {
                return rxVolume;
            }
            private set
            {
                rxVolume = value;
                OnPropertyChanged("RxVolume");
            }
        }

        /// <summary>
        /// Method: RxVolumeDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the receiver volume.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool RxVolumeDecoder(byte[] rcvdBytes)
        {
            RxVolume = (int)rcvdBytes[0];
            return true;
        }

		/// <summary>
        /// Variable: Squelch
        /// Description : This variable controls at what level the receiver squelch opens for DF reception
        /// </summary>
        public int Squelch
        {
            get
            {
                return rxSquelch;
            }
            private set
            {
                rxSquelch = value;
                OnPropertyChanged("Squelch");
            }
        }

        private MemoryType loggingMemory;
        public MemoryType LoggingMemory
        {
            get
            {
                return loggingMemory;
            }
            set
            {
                if (loggingMemory != value)
                {
                    loggingMemory = value;
                    OnPropertyChanged("LoggingMemory");
                }
            }
        }

        private DirectionFinderType dfLoggingType;
        public DirectionFinderType DFLoggingType
        {
            get
            {
                return dfLoggingType;
            }
            set
            {
                if (dfLoggingType != value)
                {
                    dfLoggingType = value;
                    OnPropertyChanged("DFLoggingType");
                }
            }
        }

        /// <summary>
        /// Method: RxSquelchDecoder
        /// Description : This method is used to decode the messages we receive from thedirection-finder with the receiver squelch.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool RxSquelchDecoder(byte[] rcvdBytes)
        {
            Squelch = (int)rcvdBytes[0];
            return true;
        }

        /// <summary>
        /// Variable: DfFrequency
        /// Description : This variable contains the receiver frequency we are sweeping the receiver on
        /// </summary>
        public double DfFrequency
        {
            get
            {
                return dfFrequency;
            }
            private set
            {
                // The value is rounded to six decimals, which is 1 Hz in MHz. This keeps float
                // noise from counting as a change.
                value = Math.Round(value, 6);
                if (dfFrequency != value )
                {
                    // FrequencyChanging fires before the value is stored and FrequencyChanged
                    // after it, so the sweeper can empty its buffer while the old frequency is
                    // still current.
                    FrequencyChanging?.Invoke(this, new EventArgs());
                    dfFrequency = value;
                    FrequencyChanged?.Invoke(this, new EventArgs());
                    OnPropertyChanged("DfFrequency");
                    // OnFrequency is true only when the unit's frequency equals the one last read
                    // back from the receiver.
                    OnFrequency = dfFrequency == rxFrequency;
                }
            }
        }

		/// <summary>
        /// Variable: RxFrequency
        /// Description : This variable contains the receiver frequency as set on the receiver itself.
        /// </summary>
        public double RxFrequency
        {
            get
            {
                return rxFrequency;
            }
            private set
            {
                rxFrequency = value;
                OnPropertyChanged("RxFrequency");
                // A frequency read from the receiver also becomes the DF frequency. OnFrequency is
                // then forced true, even if the rounding in DfFrequency made the two differ.
                DfFrequency = value;
                OnFrequency = true;
            }
        }

		/// <summary>
        /// Method: DfFrequencyDecoder
        /// Description : This method is used to decode the messages we receive from the direction-finder with the frequency.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DfFrequencyDecoder(byte[] rcvdBytes)
        {
            int tempFreq = BitConverter.ToInt32(rcvdBytes, 0);
            // The unit sends whole hertz as a signed 32-bit value. For example, 146520000 gives
            // 146.52 MHz.
            DfFrequency = tempFreq / 1e6;
            return true;
        }

		/// <summary>
        /// Variable: SampleTime
        /// Description : This variable contains how many milliseconds the DirectionFinder takes between sweeps when in continuous mode.
        /// </summary>
        public int SampleTime
        {
            get
            {
                return sampleTime;
            }
            private set
            {
                sampleTime = value;
                OnPropertyChanged("SampleTime");
            }
        }

		/// <summary>
        /// Method: SampleTimeDecoder
        /// Description : This method is used to decode the messages we receive from the direction-finder with the sample time in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SampleTimeDecoder(byte[] rcvdBytes)
        {
            SampleTime = BitConverter.ToInt16(rcvdBytes, 0);
            return true;
        }

		/// <summary>
        /// Variable: Threshold
        /// Description : This variable contains the minimum DBm required for a directionfinder bearing to be taken.
        /// </summary>
        public int Threshold
        {
            get
            {
                return threshold;
            }
            private set
            {
                threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

		/// <summary>
        /// Method: ThresholdDecoder
        /// Description : This method is used to decode the messages we receive from the direction-finder with the threshold in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool ThresholdDecoder(byte[] rcvdBytes)
        {
            Threshold = BitConverter.ToInt16(rcvdBytes, 0);
            return true;
        }

		/// <summary>
        /// Method: AntennaDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the antenna in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AntennaDecoder(byte[] rcvdBytes)
        {
            Antenna = (AntennaType)rcvdBytes[0];
            return true;
        }

        /// <summary>
        /// Method: BearingDecoder
        ///         DEscription : This method decodes the message we receive from the direction-finder with a bearing value in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool BearingDecoder(byte[] rcvdBytes)
        {
            // Bearing messages are comma-separated ASCII text. Bearing and the coordinates are
            // parsed with the invariant culture so a comma decimal separator on the PC cannot
            // split or misread them.
            string[] measurements = Encoding.ASCII.GetString(rcvdBytes).Split(',');

            Bearing measure = new Bearing();
            try
            {
                measure.Value = float.Parse(measurements[0], CultureInfo.InvariantCulture);
                measure.RSSI = int.Parse(measurements[1]);
                measure.Averages = int.Parse(measurements[2]);
                measure.AudioLevel = int.Parse(measurements[3]);

                // Field layout as read here: 0 bearing, 1 RSSI, 2 averages, 3 audio level, 4 time
                // "hh:mm:ss.fff", 5 latitude, 6 longitude, 7 heading, 8 frequency, 9 date
                // "MM/dd/yyyy". Fields 4 to 7 are read only when there are more than 8 fields. A
                // four-field message sets the first four values only and leaves the rest at their
                // defaults.
                if (measurements.Length > 7)
                {
                    string[] timevalues = measurements[4].Split(':');
                    int hour = int.Parse(timevalues[0]);
                    int minute = int.Parse(timevalues[1]);
                    double seconds = double.Parse(timevalues[2], CultureInfo.InvariantCulture);
                    // The fractional part of the seconds field becomes whole milliseconds and goes
                    // into the millisecond argument of the DateTime and TimeSpan constructors
                    // below. For example, "12:30:07.5" gives 7 seconds and 500.
                    int microseconds = (int)(1000.0 * (seconds - (int)seconds));
                    // An hour of 24 or more marks a reading that carries no real time. Such a
                    // reading is stamped with the local clock instead.
                    if (hour < 24 )
                    {
                        if (measurements.Length > 9)
                        {
                            string[] datevalues = measurements[9].Split('/');
                            int month = int.Parse(datevalues[0]);
                            int day = int.Parse(datevalues[1]);
                            int year = int.Parse(datevalues[2]);
                            Calendar cal = CultureInfo.InvariantCulture.Calendar;
                            measure.TimeUTC = new DateTime(year, month, day, hour, minute, (int)seconds, microseconds, cal, DateTimeKind.Utc);
                        }
                        else
                        {
                            DateTime now = TimeKeeper.UtcNow;
                            measure.TimeUTC = DateTime.SpecifyKind( new DateTime(now.Year, now.Month, now.Day, hour, minute,(int) seconds, microseconds),DateTimeKind.Utc);
                            // When the message has no date, today's UTC date is assumed. The
                            // result is then moved by a day if it lands more than 12 hours from
                            // now. For example, if the clock reads 23:50 and the bearing says
                            // 00:05, diff is about +23h45m, so the bearing belongs to tomorrow. If
                            // the clock reads 00:05 and the bearing says 23:50, diff is about
                            // -23h45m, so it belongs to yesterday.
                            TimeSpan diff = now - now.Date - new TimeSpan(0, hour, minute, (int)seconds, microseconds);

                            if (diff > TimeSpan.FromHours(12))
                            {
                                measure.TimeUTC += TimeSpan.FromDays(1);
                            }
                            else if (diff < TimeSpan.FromHours(-12))
                            {
                                measure.TimeUTC -= TimeSpan.FromDays(1);
                            }
                        }
                        // Time is always derived from TimeUTC, so both stamps describe the same
                        // instant.
                        measure.Time = measure.TimeUTC.ToLocalTime();
                        measure.Time = DateTime.SpecifyKind(measure.Time, DateTimeKind.Local);
                    }
                    else
                    {
                        //from the serial port direct readout
                        measure.TimeUTC = TimeKeeper.UtcNow;
                        measure.Time = measure.TimeUTC.ToLocalTime();
                        measure.Time = DateTime.SpecifyKind(measure.Time, DateTimeKind.Unspecified);
                    }

                    measure.Latitude = double.Parse(measurements[5], CultureInfo.InvariantCulture);
                    measure.Longitude = double.Parse(measurements[6], CultureInfo.InvariantCulture);
                    measure.Heading = double.Parse(measurements[7], CultureInfo.InvariantCulture);
                    // Without a frequency field the bearing is tagged with the last DfFrequency
                    // the unit reported.
                    if (measurements.Length > 8 )
                    {
                        measure.Frequency = double.Parse(measurements[8], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        measure.Frequency = DfFrequency;
                    }
                }

                // The rotation direction stays AVG unless the message has at least ten fields.
                measure.RotDirection = Bearing.RotationDirection.AVG;
                if (measurements.Length > 9)
                {
                    if (measurements[8].Contains("CW") && !measurements[8].Contains("CCW"))
                    {
                        measure.RotDirection = Bearing.RotationDirection.CW;
                    }
                    else if (measurements[8].Contains("CCW"))
                    {
                        measure.RotDirection = Bearing.RotationDirection.CCW;
                    }
                    else
                    {
                        measure.RotDirection = Bearing.RotationDirection.AVG;
                    }
                }

                // A parse failure in either catch below sets Bearing to null, and the Bearing
                // setter raises no change event for null. Listeners therefore keep seeing the last
                // good bearing.
                Bearing = measure;
            }
            catch (FormatException e)
            {
                log.Error("Bearing decode parsing error", e);
                Bearing = null;
                return false;
            }
            catch (Exception e)
            {
                log.Error("Bearing decode error", e);
                Bearing = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Variable: Antenna
        /// Description: This variable is the type of antenna currently selected.  VHF, UHF, or MULTIPLE
        /// </summary>
        public AntennaType Antenna
        {
            get { return antenna; }
            private set
            {
                antenna = value;
                OnPropertyChanged("Antenna");
            }
        }

        /// <summary>
        /// Method: SerialPortDecoder
        /// Description: This method is called when we receive a list of the active serial ports.
        /// </summary>
        /// <param name="rcvdBytes">Message with a list of the serial ports on the server</param>
        /// <returns>True</returns>
        internal bool SerialPortDecoder(byte[] rcvdBytes)
        {
            string[] parms = System.Text.Encoding.UTF8.GetString(rcvdBytes).Split('\r');

            // clear out active ports
            if (ActiveSerialPorts == null)
            {
                ActiveSerialPorts = new List<SerialPortParameters>();
            }
            else
            {
                // The list is rebuilt from each message, so ports absent from it disappear.
                ActiveSerialPorts.Clear();
            }

            //decode the active ports from the server
            foreach (string p1 in parms)
            {
                string[] parms1 = p1.Split(',');
                // Line layout: port, active flag, baud, data bits (0 for seven, anything else for
                // eight), stop bits text, parity letter, function name. Only lines with all seven
                // fields and an active flag of "1" are kept.
                if (parms1.Length == 7 && parms1[1] == "1")
                {
                    // A port listed twice in one message keeps a single entry, and the later
                    // line's values win.
                    SerialPortParameters serialp = ActiveSerialPorts.Find(s => s.portNumber == int.Parse(parms1[0]));
                    if (serialp == null)
                    {
                        // A new entry starts at the zero value of each enum: one stop bit, no
                        // parity and the NMEA function. Unrecognised text in a field leaves that
                        // default.
                        serialp = new SerialPortParameters();
                        ActiveSerialPorts.Add(serialp);
                    }
                    serialp.portNumber = int.Parse(parms1[0]);
                    serialp.baudRate = int.Parse(parms1[2]);
                    if (parms1[3] == "0")
                    {
                        serialp.dataBits = SerialPortParameters.DataBits.seven;
                    }
                    else
                    {
                        serialp.dataBits = SerialPortParameters.DataBits.eight;
                    }
                    switch (parms1[4])
                    {
                        case "1":
                            serialp.stopBits = SerialPortParameters.StopBits.one;
                            break;
                        case "1.5":
                            serialp.stopBits = SerialPortParameters.StopBits.onept5;
                            break;
                        case "2":
                            serialp.stopBits = SerialPortParameters.StopBits.two;
                            break;
                    }
                    switch (parms1[5])
                    {
                        case "N":
                            serialp.parity = SerialPortParameters.Parity.none;
                            break;
                        case "O":
                            serialp.parity = SerialPortParameters.Parity.odd;
                            break;
                        case "E":
                            serialp.parity = SerialPortParameters.Parity.even;
                            break;
                        case "M":
                            serialp.parity = SerialPortParameters.Parity.mark;
                            break;
                        case "S":
                            serialp.parity = SerialPortParameters.Parity.space;
                            break;
                    }
                    switch (parms1[6])
                    {
                        case "NMEA":
                            serialp.function = SerialPortParameters.PortFunction.NMEA;
                            break;
                        case "RECEIVER":
                            serialp.function = SerialPortParameters.PortFunction.Receiver;
                            break;
                        case "PASS THROUGH":
                            serialp.function = SerialPortParameters.PortFunction.PassThrough;
                            break;
                        case "RADIO MODEM":
                            serialp.function = SerialPortParameters.PortFunction.RadioModem;
                            break;
                        case "RADIO MODEM PASS THROUGH":
                            serialp.function = SerialPortParameters.PortFunction.RadioModemPassThrough;
                            break;
                        case "SELF TEST":
                            serialp.function = SerialPortParameters.PortFunction.SelfTest;
                            break;
                        case "YAW SENSOR":
                            serialp.function = SerialPortParameters.PortFunction.YawRateSensor;
                            break;
                    }
                }
            }
            // The event name is "SerialPort", which is not a property of this class. It is raised
            // only when at least one active port was found.
            if (ActiveSerialPorts.Count > 0)
            {
                OnPropertyChanged("SerialPort");
            }
            return true;
        }

		/// <summary>
        /// Method: SerialPortDataDecoder
        /// Description: This method decodes the serial port data message. This is the response we get back when we send a serial port data message to get some data from a serial port.
        /// </summary>
        /// <param name="rcvdBytes">Serial port data message</param>
        /// <returns>True</returns>
        internal bool SerialPortDataDecoder(byte[] rcvdBytes)
        {
            // Only ports already listed by SerialPortDecoder are updated. An unlisted port number
            // changes nothing and raises no event.
            SerialPortParameters serialp = ActiveSerialPorts.Find(s => s.portNumber == rcvdBytes[0]);
            if (serialp != null)
            {
                // Byte 1 is a power-of-two step from 1200 baud. 0 gives 1200, 3 gives 9600 and 5
                // gives 38400. Bytes 2 to 4 are cast directly to the StopBits, DataBits and Parity
                // enums, so their numbering must match the unit's.
                serialp.baudRate = 1200 * (1 << rcvdBytes[1]);
                serialp.stopBits = (SerialPortParameters.StopBits)rcvdBytes[2];
                serialp.dataBits = (SerialPortParameters.DataBits)rcvdBytes[3];
                serialp.parity = (SerialPortParameters.Parity)rcvdBytes[4];
                OnPropertyChanged("SerialPort");
            }
            return true;
        }

		/// <summary>
        /// Method: AssignSerialPortDecoder
        /// Description: This method is used to decode messages to assign a port to it's intended use function.
        /// </summary>
        /// <param name="rcvdBytes">Serial port function message</param>
        /// <returns>True</returns>
        internal bool AssignSerialPortDecoder(byte[] rcvdBytes)
        {
            // The function byte is cast directly to PortFunction, so the enum numbering must match
            // the unit's.
            SerialPortParameters serialp = ActiveSerialPorts.Find(s => s.portNumber == rcvdBytes[0]);
            if (serialp != null)
            {
                serialp.function = (SerialPortParameters.PortFunction)rcvdBytes[1];
                OnPropertyChanged("SerialPort");
            }
            return true;
        }

		/// <summary>
        /// Variable: NotchFilter
        /// Description: This variable stores the value of the audio notch filter applied to the tones from the RF pulses.
        /// </summary>
        public bool NotchFilter
        {
            get { return notchFilter; }
            private set
            {
                notchFilter = value;
                OnPropertyChanged("NotchFilter");
            }
        }

        /// <summary>
        /// Method: NotchFilterDecoder
        /// Description: This method decodes the message from the DF that tells us if the notch filter is on or off
        /// </summary>
        /// <param name="rcvdBytes">Message with the on-off status of the notch filter</param>
        /// <returns>true</returns>
        private bool NotchFilterDecoder(byte[] rcvdBytes)
        {
            NotchFilter = (int)rcvdBytes[0] == 1;
            return true;
        }

		/// <summary>
        /// Variable: HoldTime
        /// Description: This variable contains the amount of time in seconds to keep the left and right buttons pressed before allowing a direction change.
        /// </summary>
        public int HoldTime
        {
            get { return holdTime; }
            private set
            {
                holdTime = value;
                OnPropertyChanged("HoldTime");
            }
        }

		/// <summary>
        /// Method: HoldTimeDecoder
        /// Description: This method decodes the message from the DF that tells us what the manual sweep hold time is.
        /// </summary>
        /// <param name="rcvdBytes">Message with the value of the manual sweep hold time.</param>
        /// <returns>true</returns>
        private bool HoldTimeDecoder(byte[] rcvdBytes)
        {
            HoldTime = rcvdBytes[0];
            return true;
        }

		/// <summary>
        /// Variable: DHCP
        /// Description: This variable keeps track of whether the DirectionFinder is pulling it's IP address from the network or
        ///              if it's using a static IP address.
        /// </summary>
        internal bool DHCP
        {
            get { return dhcp; }
            private set
            {
                if (dhcp != value)
                {
                    dhcp = value;
                    OnPropertyChanged("DHCP");
                }
            }
        }

		/// <summary>
        /// Method: DHCPDecoder
        /// Description: This method decodes the message from the DF that tells us whether DHCP is on or off
        /// </summary>
        /// <param name="rcvdBytes">Message with the on-off status of DHCP</param>
        /// <returns>true</returns>
        private bool DHCPDecoder(byte[] rcvdBytes)
        {
            DHCP = rcvdBytes[0] == 1;
            // Layout: byte 0 is the DHCP flag (1 means on), then three four-byte addresses. Bytes
            // 1 to 4 hold the address, 5 to 8 the gateway and 9 to 12 the subnet mask, each
            // reversed as in GetAddrStringFromBytes.
            IPAddress = IPAddress.Parse(GetAddrStringFromBytes(rcvdBytes, 1));
            IPGateway = GetAddrStringFromBytes(rcvdBytes, 5);
            SubnetMask = GetAddrStringFromBytes(rcvdBytes, 9);
            return true;
        }

		/// <summary>
        /// Variable: IPAddress
        /// Description: This variable contains the IP address we got from the DF as the LAN IP
        /// </summary>
        public IPAddress IPAddress
        {
            get { return ipAddress; }
            internal set
            {
                // A change of address is logged. The first assignment, from null, is not.
                if (ipAddress != null && value.ToString() != ipAddress.ToString())
                {
                    log.Debug("Change in IPAddress in DFParms from " + ipAddress?.ToString() +
                        " to " + value?.ToString());
                }
                ipAddress = value;
                OnPropertyChanged("IPAddress");
            }
        }

		/// <summary>
        /// Method: IPAddressDecoder
        /// Description : This method decodes the message from the DF that tells us what the IP address we're connected to.
        /// </summary>
        /// <param name="rcvdBytes">Message with the address in it</param>
        /// <returns>true</returns>
        private bool IPAddressDecoder(byte[] rcvdBytes)
        {
            string addr = GetAddrStringFromBytes(rcvdBytes, 0);
           
            DfLANIPAddressStr = addr;
            return true;
        }
        /// <summary>
        /// Shared by the DHCP, address, gateway and subnet decoders.
        /// </summary>
        private static string GetAddrStringFromBytes(byte[] rcvdBytes, int index)
        {
            if (rcvdBytes.Length < 4 + index)
                return string.Empty;
            // The address is stored least significant byte first and is printed in reverse. Bytes
            // b0 b1 b2 b3 become "b3.b2.b1.b0". Fewer than index + 4 bytes gives an empty string.
            return rcvdBytes[3 + index].ToString() + "." + rcvdBytes[2 + index].ToString() + "." +
                    rcvdBytes[1 + index].ToString() + "." + rcvdBytes[0 + index].ToString();
        }

		/// <summary>
        /// Variable: IPGateway
        /// Description : This variable contains the IP gateway we got from the DF as the LAN gateway
        /// </summary>
        public string IPGateway
        {
            get { return ipGateway; }
            private set
            {
                ipGateway = value;
                OnPropertyChanged("IPGateway");
            }
        }

		/// <summary>
        /// Method: IPGatewayDecoder
        /// Description : This method decodes the message from the DF that tells us what the IP gateway is.
        /// </summary>
        /// <param name="rcvdBytes">Message with the address in it</param>
        /// <returns>true</returns>
        private bool IPGatewayDecoder(byte[] rcvdBytes)
        {
            string addr = GetAddrStringFromBytes(rcvdBytes, 0);
            IPGateway = addr;
            return true;
        }

		/// <summary>
        /// Variable: SubnetMask
        /// Description : This variable contains the Subnet Mask from the DF that is LAN DHCP
        /// </summary>
        public string SubnetMask
        {
            get { return subNetMask; }
            private set
            {
                subNetMask = value;
                OnPropertyChanged("SubnetMask");
            }
        }

		/// <summary>
        /// Method: SubNetMaskDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the subnet address in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SubNetMaskDecoder(byte[] rcvdBytes)
        {
            string addr = GetAddrStringFromBytes(rcvdBytes, 0);
            SubnetMask = addr;
            return true;
        }

		/// <summary>
        /// Method: IPPortDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the IP port number in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool IPPortDecoder(byte[] rcvdBytes)
        {
            // An unsigned 16-bit port at offset 0.
            IPPort = BitConverter.ToUInt16(rcvdBytes, 0);
            return true;
        }

		/// <summary>
        /// Variable:  SerialNumber
        /// Description : This variable contains the serial number of the directionfinder.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            private set
            {
                serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Method: SerialNumberDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the serial number in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SerialNumberDecoder(byte[] rcvdBytes)
        {
            SerialNumber = System.Text.Encoding.ASCII.GetString(rcvdBytes);
            return true;
        }

		/// <summary>
        /// Variable: AudioSquelch
        /// Description : This variable controls at what level the audio stream to the monitor port
        ///               opens up.
        /// </summary>
        public int AudioSquelch
        {
            get
            {
                return audioSquelch;
            }
            private set
            {
                audioSquelch = value;
                OnPropertyChanged("AudioSquelch");
            }
        }

        /// <summary>
        /// Method: AudioSquelchDecoder
        /// Description : This method is used to decode the messages we receive from the direction-finder with the audio squelch level.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool AudioSquelchDecoder(byte[] rcvdBytes)
        {
            AudioSquelch = BitConverter.ToInt16(rcvdBytes, 0);
            return true; 
        }

		/// <summary>
        /// Variable: UnitID
        /// Description : This variable contains the ID attributed to the unit when previously assigned using software and stored in
        ///               the companion software
        /// </summary>
        public int UnitID
        {
            get { return unitID; }
            private set
            {
                unitID = value;
                OnPropertyChanged("UnitID");
            }
        }

        /// <summary>
        /// Method: UnitIDDecoder
        /// Description : This method is used to decode the messages we receive from the direction-finder with the unitid value.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool UnitIDDecoder(byte[] rcvdBytes)
        {
            UnitID = rcvdBytes[0];
            return true;
        }

		/// <summary>
        /// Method: DFSettingsDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the values of all the different parameters.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool DFSettingsDecoder(byte[] rcvdBytes)
        {
            string[] settings;
            try
            {
                settings = Encoding.ASCII.GetString(rcvdBytes).Split('\r');
                foreach (string setting in settings)
                {
                    if (!string.IsNullOrEmpty(setting))
                    {
                        string[] parms = setting.Split(',');
                        try
                        {
                            // Each line is "id,value", using the same IDs as the single-value
                            // messages. Unknown IDs are ignored. A bad line is logged and skipped
                            // while the others still apply.
                            int type = int.Parse(parms[0]);

                            switch (type)
                            {
                                case SweepRateMsg:
                                    int sweepRate = int.Parse(parms[1]);
                                    SweepRate.SweepRateSetting = (byte)sweepRate;
                                    break;
                                case AveragesMsg: Averages = int.Parse(parms[1]); ; break;
                                case AttenuatorMsg: Attenuator = int.Parse(parms[1]) == 1; break;
                                case VolumeMsg: VolumeDecoder(new[] { byte.Parse(parms[1]) }); break;
                                case RXTypeMsg: Receiver = (ReceiverType)int.Parse(parms[1]); break;
                                case SampleTimeMsg: SampleTime = int.Parse(parms[1]); break;
                                case ThresholdMsg: Threshold = int.Parse(parms[1]); break;
                                case AntennaMsg: Antenna = (AntennaType)int.Parse(parms[1]); break;
                                case HWVersionMsg: HardwareVersion = parms[1]; break;
                                case SWVersionMsg: SoftwareVersion = parms[1]; break;
                                // Sent in hertz here, like DfFrequencyDecoder.
                                case DfFrequencyMsg: DfFrequency = double.Parse(parms[1], CultureInfo.InvariantCulture) / 1000000.0; break;
                                case RxSquelchMsg: Squelch = int.Parse(parms[1]); break;
                                case RXVolumeMsg: RxVolume = int.Parse(parms[1]); break;
                                case MasterSlaveMessage: Master = int.Parse(parms[1]) == 1; break;
                                case NotchFilterMsg: NotchFilter = parms[1] == "1"; break;
                                case HoldTimeMsg: HoldTime = int.Parse(parms[1]); break;
                                case SerialNumberMsg: SerialNumber = parms[1]; break;
                                case IPGatewayMsg: IPGateway = parms[1]; break;
                                case IPSubnetMaskMsg: SubnetMask = parms[1]; break;
                                case DHCPMsg: DHCP = parms[1] != "0"; break;
                                case AudioSquelchMsg: AudioSquelch = int.Parse(parms[1]); break;
                                case IPAddressMsg:
                                    // Here the address is plain dotted text in normal order, not
                                    // the reversed bytes of the binary messages.
                                    string[] addr = parms[1].Split('.');
                                    byte[] a = new byte[4];
                                    for (int i = 0; i < 4; i++)
                                    {
                                        a[i] = (byte)int.Parse(addr[i]);
                                    }
                                    IPAddress ip = new IPAddress(a);
                                    DfLANIPAddressStr = ip.ToString();
         
                                    break;
                                case IPPortMsg: IPPort = int.Parse(parms[1]); break;
                                case SetMACAddressMsg: MACAddress = parms[1]; break;
                                case LoggingEnable:
                                    int temp = int.Parse(parms[1]);
                                    // Low byte picks the memory (0 SD card, 1 USB, anything else
                                    // no logging). Any bit in the high byte means mobile. For
                                    // example, 257 (0x0101) gives USB memory and Mobile.
                                    switch ( temp & 0xff)
                                    {
                                        case 0: LoggingMemory = MemoryType.SD_CARD; break;
                                        case 1: LoggingMemory = MemoryType.USB_MEMORY; break;
                                        default: LoggingMemory = MemoryType.NO_LOG; break;
                                    }
                                    if ((temp & 0xff00) > 0)
                                    {
                                        DFLoggingType = DirectionFinderType.Mobile;
                                    }
                                    else
                                    {
                                        DFLoggingType = DirectionFinderType.Fixed;
                                    }
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                           log.Info("Exception in decoding DF Settings " + parms[0], e); //bad parse, just do the default for that parameter
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Bad parameters in DFSettings decoder.\rReceived string = " + Encoding.ASCII.GetString(rcvdBytes), ex);
                return false;
            }
            return true;
        }

        private bool RadioModemPassThroughDecoder(byte[] rcvdBytes)
        {
            SerialPortParameters serialp = ActiveSerialPorts.Find(s => s.function == SerialPortParameters.PortFunction.RadioModemPassThrough);
            if (serialp == null)
            {
                serialp = ActiveSerialPorts.Find(s => s.function == SerialPortParameters.PortFunction.RadioModem);
            }
            if (serialp != null)
            {
                SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialp, rcvdBytes));
            }
            return true;
        }

		/// <summary>
        /// Method: ReceiverPassThroughDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the pass through messages from the receiver in it.
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool ReceiverPassThroughDecoder(byte[] rcvdBytes)
        {
            string receiverString = Encoding.ASCII.GetString(rcvdBytes);
            // The raw reply is published as bytes, as text and through SerialPortMessageReceived
            // before any frequency is read from it.
            RxReceivedBytes = rcvdBytes;
            RxReceivedString = receiverString;
            SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(null, rcvdBytes));
            switch (receiver)
            {
                case ReceiverType.AOR_DV1: //AR5001x
                    // The ten characters after "RF" are parsed and stored without scaling.
                    if (receiverString.Contains("RF"))
                    {
                        int startpos = receiverString.IndexOf("RF");
                        string frecstr = receiverString.Substring(startpos + 2, 10);
                        try
                        {
                            RxFrequency = double.Parse(frecstr, CultureInfo.InvariantCulture);
                        }
                        catch (Exception e)
                        {
                            log.Info("Error decoding receiver pass through in DV1", e);
                        }
                      
                    }
                    break;

                case ReceiverType.AOR_SR2200:
                    if (receiverString.Contains("RF"))
                    {
                        try
                        {
                            receiverString = receiverString.Trim();
                            receiverString = receiverString.TrimEnd('\r');
                            // The reply is "RF <hertz>" or "VA <hertz>", and the second token is
                            // divided down to MHz.
                            string[] tokens = receiverString.Split(' ');
                            if (tokens[0].Contains("RF") || tokens[0].Contains("VA"))
                            {
                                double freq = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                                RxFrequency = freq / 1e6;
                            }
                        }
                        catch (Exception e)
                        {
                            log.Info("Error decoding receiver pass through", e);
                        }
                    }
                    break;

                case ReceiverType.ICOM_R8600:
                    // Byte 4 of 0x03 marks a frequency reply. Bytes 5 to 9 hold the frequency in
                    // hertz as BCD, converted to MHz.
                    if (rcvdBytes.Length > 4 && rcvdBytes[4] == 0x03)
                    {
                        byte[] val = new byte[5];
                        Array.Copy(rcvdBytes, 5, val, 0, 5);
                        RxFrequency = global::Utilities.BCDTransforms.BCDToBinary(val) / 1e6;
                    }
                    break;
            }
            return true;
        }

        public bool RMCPresent
        {
            get
            {
                return rmcPresent;
            }
            set
            {
                if (rmcPresent != value)
                {
                    rmcPresent = value;
                    OnPropertyChanged("RMCPresent");
                }
            }
        }

		/// <summary>
        /// Method: SerialPassThroughDecoder
        /// Description : This method is used to decode the messages we receive from the Direction-finder with the pass through serial port messages in it
        /// </summary>
        /// <param name="rcvdBytes">The message received</param>
        /// <returns>Success or failure of the decoding process</returns>
        private bool SerialPassThroughDecoder(byte[] rcvdBytes)
        {
            try
            {
                chan = rcvdBytes[0];
                // Channel 255 is folded onto 6 so the antenna GPS shares the seventh buffer in
                // chanStrings. Any other value above 6 is dropped below without being decoded.
                if (chan == 255) chan = 6;// GPS is channel 6 on top of the antenna
                // newBytes is the payload without the channel byte. It is what the binary port
                // functions forward. An empty message throws here, and the catch returns false.
                byte[] newBytes = new byte[rcvdBytes.Length - 1];
                Buffer.BlockCopy(rcvdBytes, 1, newBytes, 0, rcvdBytes.Length - 1);
                if (chan >= 0 && chan < 7) // valid port
                {
                    SerialPortParameters serialport;
                    // Channel 6 gets a throwaway NMEA descriptor because it is never listed in
                    // ActiveSerialPorts.
                    if (chan == 6) // This is the channel for the GPS on the top of the antenna
                        serialport = new SerialPortParameters { function = SerialPortParameters.PortFunction.NMEA };
                    else
                        serialport = ActiveSerialPorts?.Find(s => s.portNumber == chan);
                    if (serialport != null)
                    {
                        // Text functions are assembled line by line. Radio modem and receiver
                        // ports forward the raw payload unchanged.
                        switch (serialport.function)
                        {
                            case SerialPortParameters.PortFunction.NMEA: // NMEA
                            case SerialPortParameters.PortFunction.PassThrough: // passthrough
                            case SerialPortParameters.PortFunction.SelfTest: // 
                                for (int i = 1; i < rcvdBytes.Length; i++)
                                {
                                    // Text arrives in pieces, so characters are collected per
                                    // channel across messages until '\r' or NUL ends a line. '\n'
                                    // is dropped so CRLF endings do not leave a stray character.
                                    switch ((char)rcvdBytes[i])
                                    {
                                        case '\n':
                                            break;
                                        case '\r':
                                        case (char)0: // end of string
                                            if (chanStrings[chan].Length > 0)
                                            {
                                                string tempString = chanStrings[chan].ToString();
                                                byte checkSum = 0;
                                                // NMEA checksum: XOR of every character up to '*',
                                                // skipping '$', compared with the two hex digits
                                                // after '*'. For example, "$AB*03" gives 0x41 ^ 0x42
                                                // = 0x03, which matches "03".
                                                foreach (char c in tempString)
                                                {
                                                    if (c == '*') break;
                                                    if (c != '$') checkSum ^= (byte)c;
                                                }
                                                int starIndex = tempString.IndexOf('*') + 1;
                                                bool chSumOk = false;
                                                // A line with no '*' carries no checksum and is
                                                // accepted as it is.
                                                if (starIndex == 0)
                                                {
                                                    chSumOk = true;
                                                }
                                                else
                                                {
                                                    // Substring needs two characters after '*'. A
                                                    // shorter line throws, and the catch at the end
                                                    // returns false for the whole message.
                                                    string targetChecksumStr = tempString.Substring(starIndex, 2).ToUpper();
                                                    chSumOk = checkSum.ToString("X2") == targetChecksumStr;
                                                }
                                                if (chSumOk)
                                                {
                                                    // Only the text from "GPGGA" onward is handed to the
                                                    // NMEA parser, which drops any prefix. Once an RMC
                                                    // sentence has been seen, the GPS receive time is
                                                    // taken from RMC only.
                                                    if (tempString.Contains("GPGGA"))
                                                    {
                                                        if (!rmcPresent )
                                                        {
                                                            TimeKeeper.LastGpsReceiveUtc = DateTime.UtcNow;

                                                        }
                                                        if ( rmcPresent )
                                                        {
                                                            OnPropertyChanged("RMCPresent");

                                                        }
                                                        int startpos = tempString.IndexOf("GPGGA");
                                                        tempString = tempString.Remove(0, startpos);
                                                        nmea.DecodeGGAMessage(tempString);
                                                        Location = new GeographicalLocation(nmea.Latitude, nmea.Longitude);
                                                    }
                                                    // A GGA line matches none of the tests below, so it
                                                    // is also passed to SerialPortMessageReceived after
                                                    // being decoded.
                                                    if (tempString.Contains("GPVTG"))
                                                    {
                                                        int startpos = tempString.IndexOf("GPVTG");
                                                        tempString = tempString.Remove(0, startpos);
                                                        nmea.DecodeVTGMessage(tempString);
                                                        Heading = nmea.Heading;
                                                    }
                                                    else if (tempString.Contains("GPRMC"))
                                                    {
                                                        // The field is set without the property so no event
                                                        // fires here. GGA handling raises the RMCPresent
                                                        // notification on the next GGA line.
                                                        rmcPresent = true;
                                                        TimeKeeper.LastGpsReceiveUtc = DateTime.UtcNow;
                                                        nmea.DecodeRMCMessage(tempString);
                                                        Location = new GeographicalLocation(nmea.Latitude, nmea.Longitude);
                                                        Heading = nmea.Heading;
                                                    }
                                                    else if (tempString.Contains("HCHDM"))
                                                    {
                                                        nmea.DecodeHDMMessage(tempString);
                                                    }
                                                    else if (tempString.Contains("DFSTG"))
                                                    {
                                                        // Self test generator replies start with DFSTG.
                                                        // ProcessSelfTestMessage reads chan, so chan must
                                                        // still hold this message's channel.
                                                        ProcessSelfTestMessage(tempString);
                                                    }
                                                    else  SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialport, tempString));
                                                }
                                                else SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialport, tempString));
                                                // The buffer is cleared only after a non-empty line.
                                                // Consecutive terminators such as "\r\0" do nothing.
                                                chanStrings[chan].Clear();
                                            }
                                            break;
                                        default:
                                            chanStrings[chan].Append((char)rcvdBytes[i]);
                                            break;
                                    }
                                }
                                break;
                            case SerialPortParameters.PortFunction.RadioModem: // Radio Modem
                                SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialport, newBytes));
                                break;

                            case SerialPortParameters.PortFunction.RadioModemPassThrough: // passthrough
                                SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialport, newBytes));
                                break;

                            case SerialPortParameters.PortFunction.Receiver: // receiver pass through
                                SerialPortMessageReceived?.Invoke(this, new SerialMessageEventArgs(serialport, newBytes));
                                break;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method: ProcessSelfTestMessage
        /// Description : This method is used to decode the response messages we get from the self test generator and
        ///               let the client know what's going on.
        /// </summary>
        /// <param name="rcvdString">The message received from the Self Test Generator</param>
        private void ProcessSelfTestMessage(string rcvdString)
        {
            HasSelfTestGenerator = true;
            // The port is taken from the channel of the message that carried this reply.
            SelfTestPort = (int)chan;
            // ACKs carry no identity and are matched to commands in the order sent. The oldest
            // entry queued by SelfTestCommandSent is the one confirmed.
            if (rcvdString.Contains("ACK") && SelfTestCommands.Count > 0)
            {
                SelfTestCommand temp = SelfTestCommands[0];
                SelfTestCommands.Remove(temp);
                switch (temp.Type)
                {
                    case SelfTestCommand.CmdType.PowerLevel:
                        SelfTestGeneratorPowerLevelSet = true;
                        // The new level or frequency is kept in memory only. It reaches the saved
                        // settings the next time SelfTestDecoder saves the dictionary.
                        selfTestDictionary[temp.Antenna].PowerLevel = (int)temp.value;
                        break;
                    case SelfTestCommand.CmdType.Frequency:
                        SelfTestGeneratorOnFrequency = true;
                        selfTestDictionary[temp.Antenna].Frequency = (double)temp.value;
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the matching "set" flag until the generator ACKs, then queues the command so
        /// ProcessSelfTestMessage can pair it with that ACK.
        /// </summary>
        internal void SelfTestCommandSent(SelfTestCommand.CmdType type, Object value, AntennaType ant)
        {
           
            switch (type)
            {
                case SelfTestCommand.CmdType.PowerLevel: SelfTestGeneratorPowerLevelSet = false; break;
                case SelfTestCommand.CmdType.Frequency: SelfTestGeneratorOnFrequency = false; break;
            }
            SelfTestCommands.Add(new SelfTestCommand { Type = type, value = value, Antenna = ant });
        }
    }
}
