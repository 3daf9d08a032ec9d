// Byte codes the scanner stand-in reads and reports, taken from the host's lexicon (UtilLib).
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Cas = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using Daq = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Mon = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor;

namespace ScannerStandIn
{
    /// <summary>One motor axis: its mode word, the mode values the host sets and the position words.</summary>
    internal class Axis
    {
        public int Mode, Uninit, Home, Move, Hold, OpenLoop, ToSensor;
        public int CurPos, EncPos, TargetPos;
        public int Sensor, High;    // move to sensor: the sensor code, then direction and state; the high motion limit, then the low
    }

    internal static class Codes
    {
        public const int LastCmdID = (int)Lex.DSP.Status.CommandSync.LastCmdID;
        public const int LastCmdResult = (int)Lex.DSP.Status.CommandSync.LastCmdResult;
        public const int DspInitialized = (int)Lex.DSP.Status.InitStatus.isDSPInitialized;

        // Board presence words and the values the host compares them with.
        public static readonly int[,] Boards =
        {
            { (int)Mon.PSDBoardStatus.PSD2BoardStatusMonitors.PSDBoardDetect, (int)Mon.BoardInfo.BoardStatusResult.PSDBoard },
            { (int)Mon.ALBoardsStatus.AL2BoardsStatusMonitors.AutoLoaderBoardDetect, (int)Mon.BoardInfo.BoardStatusResult.ALBoard },
            { (int)Mon.LaserBoardStatus.Laser2BoardStatusMonitors.LaserBoardDetect, (int)Mon.BoardInfo.BoardStatusResult.LaserBoard },
            { (int)Mon.DriverBoardStatus.Driver2BoardStatusMonitors.DriverBoardDetect, (int)Mon.BoardInfo.BoardStatusResult.DriverBoard },
        };
        public const int DriverHardwareRevision = (int)Mon.DriverBoardStatus.DriverBoardStatusMonitors.Driver_HardwareRevision;
        public const int LaserCurrentDraw = (int)Mon.LaserBoardStatus.LaserBoardStatusMonitors.Laser_DiodeCurrentGreen;

        public static readonly Axis FastStage = new Axis { Mode = (int)Lex.Motor.FastStage.Mode.Mode,
            Uninit = (int)Lex.Motor.FastStage.Modes.ModeUninitialized, Home = (int)Lex.Motor.FastStage.Modes.ModeHome,
            Move = (int)Lex.Motor.FastStage.Modes.ModeMove, Hold = (int)Lex.Motor.FastStage.Modes.ModeHold,
            OpenLoop = (int)Lex.Motor.FastStage.Modes.ModeOpenLoop,
            CurPos = (int)Lex.Motor.FastStage.MoveParams.CurrentPosition, TargetPos = (int)Lex.Motor.FastStage.MoveParams.TargetPosition };
        public static readonly Axis SlowStage = new Axis { Mode = (int)Lex.Motor.SlowStage.Mode.Mode,
            Uninit = (int)Lex.Motor.SlowStage.Modes.ModeUninitialized, Home = (int)Lex.Motor.SlowStage.Modes.ModeHome,
            Move = (int)Lex.Motor.SlowStage.Modes.ModeMove, Hold = (int)Lex.Motor.SlowStage.Modes.ModeHold,
            OpenLoop = (int)Lex.Motor.SlowStage.Modes.ModeOpenLoop, ToSensor = (int)Lex.Motor.SlowStage.Modes.ModeMoveToSensor,
            CurPos = (int)Lex.Motor.SlowStage.MoveParams.MotorCurrentPosition, EncPos = (int)Lex.Motor.SlowStage.MoveParams.EncoderPosition,
            TargetPos = (int)Lex.Motor.SlowStage.MoveParams.TargetPosition, Sensor = (int)Lex.Motor.SlowStage.MoveParams.SensorByteCode,
            High = (int)Lex.Motor.SlowStage.GeneralParams.HighMotionLimit };
        public const int SlowStageFollowLoader = (int)Lex.Motor.SlowStage.Modes.ModeFollowLoader;
        public const int FastStageScan = (int)Lex.Motor.FastStage.Modes.ModeScanPositionControl;
        public static readonly Axis AutoFocus = new Axis { Mode = (int)Lex.Motor.AutoFocus.Mode.Mode,
            Uninit = (int)Lex.Motor.AutoFocus.Modes.ModeUninitialized, Home = (int)Lex.Motor.AutoFocus.Modes.ModeHome,
            Move = (int)Lex.Motor.AutoFocus.Modes.ModeMove, Hold = (int)Lex.Motor.AutoFocus.Modes.ModeHold,
            OpenLoop = (int)Lex.Motor.AutoFocus.Modes.ModeOpenLoop,
            CurPos = (int)Lex.Motor.AutoFocus.MoveParams.CurrentPosition, TargetPos = (int)Lex.Motor.AutoFocus.MoveParams.TargetPosition };
        public static readonly Axis Cassette = new Axis { Mode = (int)Cas.Mode.Mode,
            Uninit = (int)Cas.Modes.ModeUninitialized, Home = (int)Cas.Modes.ModeHome, Move = (int)Cas.Modes.ModeMove,
            Hold = (int)Cas.Modes.ModeHold, OpenLoop = (int)Cas.Modes.ModeOpenLoop, ToSensor = (int)Cas.Modes.ModeMoveToSensor,
            CurPos = (int)Cas.MoveParams.CurrentPosition, EncPos = (int)Cas.MoveParams.EncoderPosition, TargetPos = (int)Cas.MoveParams.TargetPosition,
            Sensor = (int)Cas.MoveParams.SensorByteCode, High = (int)Cas.GeneralParams.HighMotionLimit };
        public static readonly Axis Loader = new Axis { Mode = (int)Lex.AutoLoader.Loader.Mode.Mode,
            Uninit = (int)Lex.AutoLoader.Loader.Modes.ModeUninitialized, Home = (int)Lex.AutoLoader.Loader.Modes.ModeHome,
            Move = (int)Lex.AutoLoader.Loader.Modes.ModeMove, Hold = (int)Lex.AutoLoader.Loader.Modes.ModeHold,
            OpenLoop = (int)Lex.AutoLoader.Loader.Modes.ModeOpenLoop, ToSensor = (int)Lex.AutoLoader.Loader.Modes.ModeMoveToSensor,
            CurPos = (int)Lex.AutoLoader.Loader.MoveParams.CurrentPosition, EncPos = (int)Lex.AutoLoader.Loader.MoveParams.EncoderPosition,
            TargetPos = (int)Lex.AutoLoader.Loader.MoveParams.TargetPosition, Sensor = (int)Lex.AutoLoader.Loader.MoveParams.SensorByteCode,
            High = (int)Lex.AutoLoader.Loader.GeneralParams.HighMotionLimit };
        public static readonly Axis Door = new Axis { Mode = (int)Lex.AutoLoader.Door.Mode.Mode,
            Uninit = (int)Lex.AutoLoader.Door.Modes.ModeUninitialized, Home = (int)Lex.AutoLoader.Door.Modes.ModeHome,
            Move = (int)Lex.AutoLoader.Door.Modes.ModeMove, Hold = (int)Lex.AutoLoader.Door.Modes.ModeHold,
            OpenLoop = (int)Lex.AutoLoader.Door.Modes.ModeOpenLoop,
            CurPos = (int)Lex.AutoLoader.Door.MoveParams.CurrentPosition, EncPos = (int)Lex.AutoLoader.Door.MoveParams.EncoderPosition,
            TargetPos = (int)Lex.AutoLoader.Door.MoveParams.TargetPosition };
        public static readonly Axis[] Axes = { FastStage, SlowStage, AutoFocus, Cassette, Loader, Door };

        // the travel the host checks after homing the fast stage
        public const int FSHighMotionLimit = (int)Lex.Motor.FastStage.GeneralParams.HighMotionLimit;
        public const int FSLowMotionLimit = (int)Lex.Motor.FastStage.GeneralParams.LowMotionLimit;
        public const int FSTravelRange = (int)Lex.Motor.FastStage.GeneralParams.TravelRange;
        public const int AFHighMotionLimit = (int)Lex.Motor.AutoFocus.GeneralParams.HighMotionLimit;
        public const int AFLowMotionLimit = (int)Lex.Motor.AutoFocus.GeneralParams.LowMotionLimit;
        public const int AFTravelRange = (int)Lex.Motor.AutoFocus.GeneralParams.TravelRange;

        public const int DoorLowMotionLimit = (int)Lex.AutoLoader.Door.GeneralParams.LowMotionLimit;
        public const int DoorSensors = (int)Lex.AutoLoader.Door.DoorSensors.DoorClosedSensor;
        public const uint DoorClosedBit = 1u << 30;

        /// <summary>
        /// The loader's and the cassette's own door-closed words (bit 30, as the Door's), reported
        /// closed always, as the host moves those axes with the door open.
        /// </summary>
        public static readonly int[] LoaderCassetteDoorWords = {
            (int)Lex.AutoLoader.Loader.StageDoorSensors.DoorClosedSensor,
            (int)Cas.CassetteIO.DoorClosedSensor };

        // slot sensors: bits 23..0 = slots 1..24, bits 31..24 = the 0xAA validity pattern
        public const int SlotSensors = (int)Cas.CassetteSensors.SlotSensors;
        public const uint SlotPattern = 0xAA000000;
        // cassette tab word (bit 31 back tab, bit 30 front tab) and the slot geometry of the shipped
        // instrument configuration (Cassette Positions Slot1Load, SlideToSlide, OpenDoorPos)
        public const int CassetteTabs = (int)Cas.CassetteSensors.BackTabSensor;
        public const uint BackTabBit = 1u << 31, FrontTabBit = 1u << 30;
        public const float Slot1Load = 0.04f, SlideToSlide = 0.005f, OpenDoorPos = 0.18f;
        public const int AuxiliaryMode = (int)Cas.AuxiliaryMode.AuxiliaryMode;
        public const int AuxiliaryModeIdle = (int)Cas.AuxiliaryModes.AuxiliaryModeIdle;
        public const int AuxiliaryModeCalibration = (int)Cas.AuxiliaryModes.AuxiliaryModeCalibration;
        public const int ScannedBarcodes = (int)Cas.AuxiliaryMode.ScannedBarcodes;
        public const int AuxiliaryModeScanBarcodes = (int)Cas.AuxiliaryModes.AuxiliaryModeScanBarcodes;
        public const int AuxiliaryModeReadOneBarcode = (int)Cas.AuxiliaryModes.AuxiliaryModeReadOneBarcode;
        public const int GetScannedBarcode = (int)Cas.BarcodeCmds.GetScannedBarcode;
        // barcode record: MaxBarcode character words, then the float position (shipped instrument
        // configuration Cassette MiscParams MaxBarcodeString)
        public const int MaxBarcode = 32;

        // the loader's sensor word (ready to eject, load complete, park, in cassette: bits 31..28), the
        // slow stage's (at load: bit 31), the window of a position sensor, and the positions of the
        // shipped instrument configuration (Loader Positions, SlowStage Positions CassetteLoad)
        public const int LoaderSensorWord = (int)Lex.AutoLoader.Loader.LoaderSensors.ReadyToEjectSensor;
        public const uint LoaderReadyToEjectBit = 1u << 31, LoaderLoadCompleteBit = 1u << 30, LoaderParkBit = 1u << 29, LoaderInCassetteBit = 1u << 28;
        public const int SlowStageSensorWord = (int)Lex.Motor.SlowStage.SlowStageSensors.SSSensorAtLoad;
        public const uint SSAtLoadBit = 1u << 31;
        public const float SensorWindow = 0.003f, SlowStageCassetteLoad = 0f;
        public const float LoaderPark = 0f, LoaderReadyToEject = 0.03f, LoaderLoadComplete = 0.05f, LoaderReadyToLoad = 0.08f;

        public const int DaqMode = (int)Daq.Mode.Mode;
        public const int DaqIdle = (int)Daq.Modes.ModeIdle, DaqCalibration = (int)Daq.Modes.ModeCalibration, DaqScan = (int)Daq.Modes.ModeScan;
        public const int DaqLastError = (int)Daq.Errors.LastErrorCode, DaqNoError = (int)Daq.ErrorCodes.NoError;
        public const int ISCControl = (int)Daq.InputSwitchControl.ISCControl, ISCStatus = (int)Daq.InputSwitchControl.ISCStatus;
        public const int ISPMonitor = (int)Daq.InputSwitchPositions.ISPMonitor;
        public const int ISPSDPattern = (int)Daq.InputSwitchPositions.ISPSDPattern;
        public const int ISPADCWordToggle = (int)Daq.InputSwitchPositions.ISPADCWordToggle;
        public const int SDRamDcmCalibrate = (int)Lex.DataAcquisition.SDRAM_DCM.PC.PCSDRamDcmCalibrate;
        public const int AdcDcmCalibrate = (int)Lex.DataAcquisition.DAQ_ADC.PC.PCAdcDcmCalibrate;
        /// <summary>The boards' monitor words the DAQ reads at its monitor input.</summary>
        public static readonly System.Type[] MonitorBoards = {
            typeof(Mon.ALBoardsMonitor.ALBoards), typeof(Mon.DriverBoardMonitor.DriverBoard), typeof(Mon.LaserBoardMonitor.LaserBoard),
            typeof(Mon.MainBoardMonitor.MainBoard), typeof(Mon.PMTBoardMonitor.PMTBoard), typeof(Mon.PSDBoardMonitor.PSDBoard) };
        public const int RLCControl = (int)Daq.RefLightControl.RLCControl, RLCStatus = (int)Daq.RefLightControl.RLCStatus;
        public const int RLSLightOff = (int)Daq.RefLightStates.RLSLightOff;
        public const int RLSLightIntensity = (int)Daq.RefLightControl.RLSLightIntensity;
        public const int PMTSwitchControl = (int)Daq.PMTSwitch.PMTSwitchControl, PMTSwitchStatus = (int)Daq.PMTSwitch.PMTSwitchStatus;
        public const int NumScanLines = (int)Daq.ScanParams.NumScanLines, NumPixelsPerLine = (int)Daq.ScanParams.NumPixelsPerLine;
        public const int FirstLineNumber = (int)Daq.LineDataBufferControl.FirstLineNumber;
        public const int LastLineNumber = (int)Daq.LineDataBufferControl.LastLineNumber;
        public const int SendLines = (int)Daq.LineDataBufferControl.SendLine;
        public const int NumCalibSamples = (int)Daq.CalibrationModeParams.NumCalibSamples;
        // the ADCs' offset (counts) in the calibration samples
        public const int AdcOffset = 50;

        /// <summary>
        /// Per laser (green, red): target power (cmd), external power, internal power, TEC status
        /// word (bit 31 = temperature OK), last execution error and its no-error value.
        /// </summary>
        public static readonly int[,] Lasers =
        {
            { (int)Lex.Laser.GreenLaser.Power.TargetPower, (int)Lex.Laser.GreenLaser.Power.ExternalPower,
              (int)Lex.Laser.GreenLaser.Power.InternalPower, (int)Lex.Laser.GreenLaser.Power.TECTemperatureOK,
              (int)Lex.Laser.GreenLaser.DSPExecErrors.LastErrorCode, (int)Lex.Laser.GreenLaser.DSPExecErrorCodes.NoError },
            { (int)Lex.Laser.RedLaser.Power.TargetPower, (int)Lex.Laser.RedLaser.Power.ExternalPower,
              (int)Lex.Laser.RedLaser.Power.InternalPower, (int)Lex.Laser.RedLaser.Power.TECTemperatureOK,
              (int)Lex.Laser.RedLaser.DSPExecErrors.LastErrorCode, (int)Lex.Laser.RedLaser.DSPExecErrorCodes.NoError },
        };
        public const uint TecTemperatureOk = 1u << 31;

        /// <summary>Per PMT (green, red): the voltage set (cmd) and the voltage its supply reports.</summary>
        public static readonly int[,] PMTVoltages =
        {
            { (int)Lex.DataAcquisition.GreenChannel.PMTVoltages.TargetVoltage, (int)Lex.DataAcquisition.GreenChannel.PMTVoltages.ActualVoltage },
            { (int)Lex.DataAcquisition.RedChannel.PMTVoltages.TargetVoltage, (int)Lex.DataAcquisition.RedChannel.PMTVoltages.ActualVoltage },
        };

        /// <summary>
        /// The temperatures (deg C) and fan speeds (counts) the host watches against the safety
        /// limits of the instrument configuration, and the nominal readings the stand-in reports.
        /// </summary>
        public static readonly System.Enum[] Temperatures = {
            Mon.ALBoardsStatus.ALBoardsStatusMonitors.AL_CassTemp, Mon.ALBoardsStatus.ALBoardsStatusMonitors.AL_LoaderTemp,
            Mon.ALBoardsStatus.ALBoardsStatusMonitors.AL_DoorTemp, Mon.LaserBoardStatus.LaserBoardStatusMonitors.Laser_Temperature,
            Mon.DriverBoardStatus.DriverBoardStatusMonitors.Driver_Temp, Mon.PMTBoardStatus.PMTBoardStatusMonitors.PMT_Temperature };
        public static readonly System.Enum[] Fans = {
            Lex.DSP.Status.Tachometers.LaserFan, Lex.DSP.Status.Tachometers.EmodFan0, Lex.DSP.Status.Tachometers.EmodFan1,
            Lex.DSP.Status.Tachometers.SystemFan, Lex.DSP.Status.Tachometers.DriverFan };
        public const double NominalTemperature = 30, NominalFanSpeed = 100;

        // DSP.Trace: the trace mode word and its values, the trace size, channel on/off values
        // and the time-stamp result that starts every sample of the trace data.
        public const int TraceMode = 0x7E020101;
        public const int TraceIdle = 0x7E020201, TraceTriggered = 0x7E020203, TraceComplete = 0x7E020204, TraceDump = 0x7E020205;
        public const int TracePreTrigger = 0x7E020001, TracePostTrigger = 0x7E020002, TraceRate = 0x7E020003;
        public const int TraceChannelOn = 0x7E020601, TraceChannelOff = 0x7E020602;
        public const int TraceTimeStampResult = 0x7E020401;
    }
}
