// Byte codes the scanner stand-in reads and reports (layout: subsystem << 16 | package << 8 | index;
// floats at index 0x40+, bit words at 0x80+). Each names its entry in the host's lexicon (UtilLib).
namespace ScannerStandIn
{
    /// <summary>One motor axis: its mode word, the mode values the host sets and the position words.</summary>
    internal class Axis
    {
        public string Name;
        public int Mode, Uninit, Home, Move, Hold, OpenLoop;
        public int CurPos, EncPos, TargetPos;
    }

    internal static class Codes
    {
        // DSP.Status.CommandSync: the acknowledgement of the last command.
        public const int LastCmdID = 0x7E010001;
        public const int LastCmdResult = 0x7E010002;
        // DSP.Status.InitStatus.isDSPInitialized
        public const int DspInitialized = 0x7E010601;

        // Monitor board presence words and the values the host compares them with.
        public static readonly int[,] Boards =
        {
            { 0x7F830002, 0x7F870101 },     // driver board present
            { 0x7F840002, 0x7F870103 },     // autofocus board
            { 0x7F850002, 0x7F870104 },     // aux board
            { 0x7F860002, 0x7F870102 },     // Monitor.DriverBoardStatus.DriverBoardDetect
        };
        public const int DriverHardwareRevision = 0x7F860283;   // bits 22:20 = revision
        public const int LaserCurrentDraw = 0x7F850282;

        public static readonly Axis FastStage = new Axis { Name = "FastStage", Mode = 0x02010201,
            Uninit = 0x02010301, Home = 0x02010302, Move = 0x02010303, Hold = 0x02010306, OpenLoop = 0x02010307,
            CurPos = 0x02010B41, TargetPos = 0x02010B42 };
        public static readonly Axis SlowStage = new Axis { Name = "SlowStage", Mode = 0x02020301,
            Uninit = 0x02020401, Home = 0x02020402, Move = 0x02020403, Hold = 0x02020405, OpenLoop = 0x02020406,
            CurPos = 0x02020B41, EncPos = 0x02020B42, TargetPos = 0x02020B43 };
        public static readonly Axis AutoFocus = new Axis { Name = "AutoFocus", Mode = 0x02030401,
            Uninit = 0x02030501, Home = 0x02030502, Move = 0x02030503, Hold = 0x02030506, OpenLoop = 0x02030507,
            CurPos = 0x02030D41, TargetPos = 0x02030D42 };
        public static readonly Axis Cassette = new Axis { Name = "Cassette", Mode = 0x03010101,
            Uninit = 0x03010201, Home = 0x03010202, Move = 0x03010203, Hold = 0x03010204, OpenLoop = 0x03010205,
            CurPos = 0x03010F41, EncPos = 0x03010F42, TargetPos = 0x03010F43 };
        public static readonly Axis Loader = new Axis { Name = "Loader", Mode = 0x03020101,
            Uninit = 0x03020201, Home = 0x03020202, Move = 0x03020203, Hold = 0x03020204, OpenLoop = 0x03020205,
            CurPos = 0x03020A41, EncPos = 0x03020A42, TargetPos = 0x03020A43 };
        public static readonly Axis Door = new Axis { Name = "Door", Mode = 0x03030101,
            Uninit = 0x03030201, Home = 0x03030202, Move = 0x03030203, Hold = 0x03030204, OpenLoop = 0x03030205,
            CurPos = 0x03030A41, EncPos = 0x03030A42, TargetPos = 0x03030A43 };
        public static readonly Axis[] Axes = { FastStage, SlowStage, AutoFocus, Cassette, Loader, Door };

        // Motor.FastStage.GeneralParams: the travel the host checks after homing.
        public const int FSHighMotionLimit = 0x02011443;
        public const int FSLowMotionLimit = 0x02011444;
        public const int FSTravelRange = 0x02011445;

        // AutoLoader.Door: motion limits (general params) and the door-closed sensor (bit 30).
        public const int DoorLowMotionLimit = 0x03031144;
        public const int DoorSensors = 0x03031282;
        public const uint DoorClosedBit = 1u << 30;

        // AutoLoader.Cassette: slot sensors (bits 23..0 = slots 1..24, bits 31..24 = 0xAA pattern),
        // auxiliary mode (Cmd+Status) and its idle value, scanned barcode count, barcode commands.
        public const int SlotSensors = 0x03011F85;
        public const uint SlotPattern = 0xAA000000;
        public const int AuxiliaryMode = 0x03010501;
        public const int AuxiliaryModeIdle = 0x03010601, AuxiliaryModeCalibration = 0x03010603;
        public const int ScannedBarcodes = 0x03010502;
        public const int BarcodeCmdsClass = 0x030111;

        // AutoLoaderSim.CassetteSettings: the slot the host is loading from / ejecting to (0-based).
        public const int SimSlotNumberOn = 0x0F010001;
        public const int SimSlotNumberOff = 0x0F010002;

        // DataAcquisition.DAQ
        public const int DaqMode = 0x05010101;
        public const int DaqIdle = 0x05010201, DaqCalibration = 0x05010202, DaqScan = 0x05010203;
        public const int DaqLastError = 0x05010501, DaqNoError = 0x05010602;
        public const int ISCControl = 0x05010701, ISCStatus = 0x05010702;
        public const int RLCControl = 0x05010901, RLCStatus = 0x05010903;
        public const int PMTSwitchControl = 0x05010C01, PMTSwitchStatus = 0x05010C02;
        public const int NumScanLines = 0x05011201, NumPixelsPerLine = 0x05011202;
        public const int FirstLineNumber = 0x05011301, LastLineNumber = 0x05011302, SendLines = 0x05011303;
        public const int NumCalibSamples = 0x05010F01;

        /// <summary>
        /// Codes the host uses that its lexicon does not hold yet (laser subsystems 0x402 green,
        /// 0x403 red): one row per laser of { mode word, target power (cmd), external power,
        /// internal power, TEC status word (bit 31 = temperature OK), DSP execution error, its
        /// no-error value }.
        /// </summary>
        public static readonly int[,] Lasers =
        {
            { 0x04020101, 0x04020341, 0x04020342, 0x04020343, 0x04020481, 0x04020501, 0x04020601 },
            { 0x04030101, 0x04030341, 0x04030342, 0x04030343, 0x04030481, 0x04030501, 0x04030601 },
        };
        public const uint TecTemperatureOk = 1u << 31;
    }
}
