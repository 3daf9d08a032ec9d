/*
 * Controls the autoloader cassette axis. Settings are read from a Config object, sent to the
 * controller as Command objects through m_CmdManager, and the controller's status is copied into
 * lock-guarded properties in GetStatusUpdate. Motion requests go through ChangeMode, which checks
 * the requested mode against the cached Mode, and then poll the status-update event under a
 * hardware timeout until the reported mode settles; if NeedCheckDoorPosition is set, an open door
 * stops the motion. A 24-entry slot load position table is built either from the configured slot 1
 * position and slot pitch, or from a calibration byte buffer the controller sends asynchronously.
 * Barcode scans decode buffers into text plus a position and match each one to a slot by
 * tolerance. Configure must run before Init or any mode change, and StartCalibratePositions must
 * precede CalibratePositions.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using SU = Agilent.MicroArrayScanner.UtilLib.Utils;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Cassette motion subsystem built on AutoLoaderMotors. The class owns the slot position table,
    /// the per-slot barcode list and the decoded sensor bits. Inherited members (m_CmdManager,
    /// m_MyStatus, m_StatusLock, GeneralParams, MoveParams, TrajectoryParams, m_Positions) carry
    /// the command path, the status snapshot and the shared motion settings.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unlikely to change soon.")]
    public sealed class CassetteClass : AutoLoaderMotors
    {
        /// <summary>
        /// Mode as last decoded from status, except that CheckStateTransition writes
        /// ModeUninitialized here directly. Move, Home and the transition checks all read this
        /// cached value.
        /// </summary>
        private Lexicon.AutoLoader.Cassette.Modes m_Mode;
        private double m_CurrentPosition;
        private double m_EncoderPosition;
        private double m_MaxFollowingError;
        /// <summary>
        /// Count of scanned barcodes copied from status in GetStatusUpdate; read through the locked
        /// ScannedBarcodes property.
        /// </summary>
        private int m_scannedBarcodes;
        private Lexicon.AutoLoader.Cassette.LEDModes m_LEDMode;
        private Lexicon.AutoLoader.Cassette.AuxiliaryModes m_AuxiliaryMode;
        /// <summary>
        /// Barcode reader command strings. Configure loads them and turns each "_r_" into a
        /// carriage return; SetBarcodeStrings sends them as zero-terminated word arrays.
        /// </summary>
        private string m_laserOn;
        private string m_reset;
        private string m_laserOff;
        private string m_laserInit;
        private string m_laserOnce;
        private string m_laserContinuous;
        private string m_startTestMode;
        private string m_quitTestMode;
        /// <summary>
        /// Slot 1 load position from configuration. RestoreSlotPositions uses it as the start of
        /// the table, and ValidateSlotPositions compares slot 1 against it.
        /// </summary>
        private double m_baseSlotPosition;
        /// <summary>
        /// Receive buffer, replaced for each operation: 8 * NumSlots = 192 bytes for calibration,
        /// and 8 + MaxBarcode * 4 bytes for barcode reads. ProcessCalData and ProcessBarcodeBuffer
        /// decode whichever buffer was set up last.
        /// </summary>
        private Byte[] m_CassetteBuffer;
        /// <summary>
        /// True only while the bits above the slot sensor field match the alternating BitArrayAA
        /// pattern; recomputed on every status update.
        /// </summary>
        private bool m_SlotSensorsValid;
        private bool m_TabSensorFront;
        private bool m_TabSensorBack;
        private bool m_HomeSensor;
        /// <summary>
        /// Signals returned by ByteDataAtom.SetupForReceiving. The first serves the calibration
        /// pair StartCalibratePositions/CalibratePositions, the second the pair
        /// ReadOneBarcode/ReturnLastBarcode. Each is a ManualResetEvent, so the code resets it
        /// after a successful wait.
        /// </summary>
        private ManualResetEvent CassetteDataAvailableSignal;
        private ManualResetEvent BCCassetteDataAvailableSignal;
        /// <summary>
        /// Worker created by MoveThreaded so that a blocking Move can run off the caller's thread.
        /// </summary>
        private ThreadStart m_CasMove;
        private Thread m_CasMoveThread;

        /// <summary>
        /// Shared AtomHandler instance. Its ByteDataAtom is set up with a buffer before a data
        /// request and cleaned up afterwards, so only one receive is pending at a time.
        /// </summary>
        AtomHandler m_CassetteAtomHandler = AtomHandler.Instance;
        /// <summary>
        /// Calibration and barcode-scan trajectories. Configure fills them; Init sends them through
        /// SetTrajectoryCalibrateParams and SetTrajectoryScanBarcodeParams.
        /// </summary>
        TrajectoryParamsClass m_TrajectoryCalibrateParams = new TrajectoryParamsClass();
        TrajectoryParamsClass m_TrajectoryBarcodeScanParams = new TrajectoryParamsClass();

        /// <summary>
        /// Holds a list of calculated load positions for all 24 slots.
        /// </summary>
        private double[] m_slotLoadPosition = new double[NumSlots];

        /// <summary>
        /// Slot sensor bits decoded from status, stored in reverse order: bit NumSlots - slotNum
        /// belongs to 1-based slot slotNum, so bit 23 is slot 1 and bit 0 is slot 24.
        /// </summary>
        private BitArray m_SlotSensors = new BitArray(NumSlots, false);
        /// <summary>
        /// Expected pattern for the bits above the slot field. The constructor sets odd indices
        /// true and even indices false, which prints as 10101010 from the top bit down.
        /// </summary>
        private BitArray BitArrayAA = new BitArray(8, false); //BitArray of AA
        // the bits above the slot sensors, they hold a fixed pattern so we can validate them.
        private BitArray m_SlotSensorsHBit = new BitArray(8, false);

        /// <summary>
        /// Last controller execution error code, refreshed from status and shown by ToString.
        /// </summary>
        Lexicon.AutoLoader.Cassette.DSPExecErrorCodes m_DSPExecError = Lex.AutoLoader.Cassette.DSPExecErrorCodes.DSPExecErrorCodesBase;

        /// <summary>
        /// Result of the last single barcode read. ReadOneBarcode empties it and ReturnLastBarcode
        /// fills it; it stays empty if no data arrives within the wait.
        /// </summary>
        private string m_sBarcode = "";

        /// <summary>
        /// BarcodeList is created before ClearBarcodes fills it with 24 empty strings, so
        /// ProcessBarcodeData can assign by slot index. Door checking starts off until a caller
        /// sets NeedCheckDoorPosition.
        /// </summary>
        public CassetteClass() : base()
        {
            this.BarcodeList = new List<String>();
            this.ClearBarcodes();

            //init the BitArray of AA
            for (int i = 0; i < BitArrayAA.Count; i++)
                BitArrayAA[i] = (i % 2 == 0) ? false : true;// check if its even(0,2,4) number then false else true

            // Starts the high-bit copy as eight false bits; the first GetStatusUpdate replaces it.
            m_SlotSensorsHBit = new BitArray(8, false);
            this.NeedCheckDoorPosition = false;
        }

        #region Properties

        /// <summary>
        /// One entry per 0-based slot index 0..23. An empty string means no scanned barcode matched
        /// that slot since the last ClearBarcodes.
        /// </summary>
        public List<String> BarcodeList { get; private set; }

        public TrajectoryParamsClass TrajectoryCalibrateParams
        {
            get { return m_TrajectoryCalibrateParams; }
        }

        public TrajectoryParamsClass TrajectoryBarcodeScanParams
        {
            get { return m_TrajectoryBarcodeScanParams; }
        }

        /// <summary>
        /// Fixed at 24. It sizes the slot table, sensor array and barcode list, and sets the upper
        /// bound checked by ValidateSlotNo.
        /// </summary>
        public static int NumSlots
        {
            get { return 24; }
        }

        /// <summary>
        /// Maximum characters per barcode. Each character takes a 4-byte word, and the float
        /// position follows at byte MaxBarcode * 4. For example, MaxBarcode = 20 gives an 88-byte
        /// buffer with the position at byte 80.
        /// </summary>
        public int MaxBarcode { get; set; }

        /// <summary>
        /// Set by ProcessBarcodeBuffer from the buffer's first 32-bit word, only when the decoded
        /// position is 0.
        /// </summary>
        public int ScannedBarcodeCount { get; set; }

        private string BarcodeLogString { get; set; }

        /// <summary>
        /// Low and high motion limits pass straight through to GeneralParams. Move rejects targets
        /// outside them, and ReadBarcodes drives to the high limit.
        /// </summary>
        public double LowMotionLimit
        {
            get { return GeneralParams.LowMotionLimit; }
            private set { GeneralParams.LowMotionLimit = value; }
        }

        public double HighMotionLimit
        {
            get { return GeneralParams.HighMotionLimit; }
            private set { GeneralParams.HighMotionLimit = value; }
        }

        /// <summary>
        /// Gate for MoveToSlotLoad and MoveToSlotClear. Configure sets it to false and
        /// ProcessCalData sets it from ValidateSlotCalData; it can also be set publicly.
        /// </summary>
        public bool IsCalibrated { get; set; }

        /// <summary>
        /// Jog step for MoveToSlotLoad. Positions are in metres (the logs multiply by 1000 to show
        /// mm), so Configure's value of 0.00025 is 0.25 mm per step.
        /// </summary>
        public double CalibrationIncrement { get; set; }

        /// <summary>
        /// Status-backed properties take m_StatusLock on every access, so readers on other threads
        /// never see a half-written update. Their setters are private, so only GetStatusUpdate
        /// changes them.
        /// </summary>
        public int ScannedBarcodes
        {
            get { lock (m_StatusLock) { return m_scannedBarcodes; } }
            private set { lock (m_StatusLock) { m_scannedBarcodes = value; } }
        }

        /// <summary>
        /// Last position reported by the controller. MoveRelative adds its distance to this value,
        /// not to the previous target.
        /// </summary>
        public double CurrentPosition
        {
            get { lock (m_StatusLock) { return m_CurrentPosition; } }
            private set { lock (m_StatusLock) { m_CurrentPosition = value; } }
        }

        public double EncoderPosition
        {
            get { lock (m_StatusLock) { return m_EncoderPosition; } }
            private set { lock (m_StatusLock) { m_EncoderPosition = value; } }
        }

        public double MaxFollowingError
        {
            get { lock (m_StatusLock) { return m_MaxFollowingError; } }
            private set { lock (m_StatusLock) { m_MaxFollowingError = value; } }
        }

        public Lexicon.AutoLoader.Cassette.LEDModes LEDMode
        {
            get { lock (m_StatusLock) { return m_LEDMode; } }
            private set { lock (m_StatusLock) { m_LEDMode = value; } }
        }

        public Lexicon.AutoLoader.Cassette.AuxiliaryModes AuxiliaryMode
        {
            get { lock (m_StatusLock) { return m_AuxiliaryMode; } }
            private set { lock (m_StatusLock) { m_AuxiliaryMode = value; } }
        }

        public double LEDBlinkRate { get; set; }

        public uint LEDInitWord { get; set; }

        public Lexicon.AutoLoader.Cassette.Modes Mode
        {
            get { lock (m_StatusLock) { return m_Mode; } }
            private set { lock (m_StatusLock) { m_Mode = value; } }
        }

        public Lexicon.AutoLoader.Cassette.DSPExecErrorCodes DSPExecError
        {
            get { lock (m_StatusLock) { return m_DSPExecError; } }
            private set { lock (m_StatusLock) { m_DSPExecError = value; } }
        }

        /// <summary>
        /// Returns the BitArray object itself. GetStatusUpdate replaces the whole array on each
        /// update rather than editing bits in place.
        /// </summary>
        public BitArray SlotSensors
        {
            get { lock (m_StatusLock) { return m_SlotSensors; } }
            private set { lock (m_StatusLock) { m_SlotSensors = value; } }
        }

        /// <summary>
        /// Unlike the other status properties, this one has a public setter, so callers can
        /// overwrite the flag until the next status update recomputes it.
        /// </summary>
        public bool SlotSensorsValid
        {
            get { lock (m_StatusLock) { return m_SlotSensorsValid; } }
            set { lock (m_StatusLock) { m_SlotSensorsValid = value; } }
        }

        /// <summary>
        /// Read-only view of the configured slot 1 load position held in m_baseSlotPosition.
        /// </summary>
        public double FactorySlotOne
        {
            get { return m_baseSlotPosition; }
            private set { m_baseSlotPosition = value; }
        }

        public bool TabSensorFront
        {
            get { lock (m_StatusLock) { return m_TabSensorFront; } }
            private set { lock (m_StatusLock) { m_TabSensorFront = value; } }
        }

        public bool TabSensorBack
        {
            get { lock (m_StatusLock) { return m_TabSensorBack; } }
            private set { lock (m_StatusLock) { m_TabSensorBack = value; } }
        }

        public bool HomeSensor
        {
            get { lock (m_StatusLock) { return m_HomeSensor; } }
            private set { lock (m_StatusLock) { m_HomeSensor = value; } }
        }

        /// <summary>
        /// Pitch between adjacent slots, used by RestoreSlotPositions to lay out slots 2 to 24 from
        /// slot 1.
        /// </summary>
        public double SlideToSlide { get; set; }

        public double BarcodeReadRelative { get; set; }

        /// <summary>
        /// Largest allowed gap between a barcode's reported position and a slot load position for
        /// ProcessBarcodeData to assign the barcode to that slot.
        /// </summary>
        public double BarcodePositionTolerance { get; set; }

        /// <summary>
        /// Distance MoveToSlotClear backs off from the load position. Move also allows moves
        /// shorter than this plus 1.5 mm while the loader arm is in the cassette path.
        /// </summary>
        public double SlideClearRelative { get; set; }

        public uint RedLED { get; set; }

        public uint GreenLED { get; set; }

        public uint BlueLED { get; set; }

        public uint BlinkLED { get; set; }

        /// <summary>
        /// Door sensor bit from status. Move and Home read it only when NeedCheckDoorPosition is
        /// true.
        /// </summary>
        private bool IsDoorSensorClosed { get; set; }

        public bool NeedCheckDoorPosition { get; set; }

        #endregion

        #region SubSystem
        /// <summary>
        /// Base shutdown runs first; the flag is then cleared so the subsystem reports itself as
        /// not initialized.
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();
            m_IsInitialized = false;
        }

        public override Lexicon.SS GetID()
        {
            return Lexicon.SS.SSCassette;
        }

        /// <summary>
        /// Loads every cassette setting by lexicon byte code. The order matters: SlideToSlide and
        /// m_baseSlotPosition are read before RestoreSlotPositions builds the slot table from them.
        /// The method ends by marking the subsystem configured and not calibrated, because the
        /// table now comes from configuration rather than from a calibration run.
        /// </summary>
        public override void Configure(Config cfg)
        {
            ConfigureTrajectory(cfg);
            m_TrajectoryCalibrateParams.MaxVelocity = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryCalParams.VCal);
            m_TrajectoryCalibrateParams.MaxAcceleration = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryCalParams.ACal);
            m_TrajectoryBarcodeScanParams.MaxVelocity = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryBCScanParams.VBarCode);
            m_TrajectoryBarcodeScanParams.MaxAcceleration = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryBCScanParams.ABarCode);
            GeneralParams.StepResolution = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.StepResolution);
            GeneralParams.EncoderResolution = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.EncoderResolution);
            GeneralParams.LowMotionLimit = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.LowMotionLimit);
            GeneralParams.HighMotionLimit = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.HighMotionLimit);
            GeneralParams.HomeFlagPosition = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.HomeFlagPosition);
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.FollowingErrorTolerance);
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.FollowingErrorTimeConstant);
            MoveParams.MoveCompletionTolerance = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.MoveParams.MoveCompletionTolerance);
            // Clearing before adding means a repeat call rebuilds the table instead of adding the
            // same keys again.
            m_Positions.Clear();
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.OpenDoorPos, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.OpenDoorPos));
            SlideClearRelative = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.ClearRelative);
            SlideToSlide = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.SlideToSlide);
            BarcodeReadRelative = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.BarcodeReadRelative);
            BarcodePositionTolerance = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.BarcodePositionTolerance);
            // The table is rebuilt with seven keys. Position and SetPosition accept only these
            // keys and throw UnknownPosition for any other.
            m_Positions.Clear();
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.OpenDoorPos, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.OpenDoorPos));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.ClearRelative, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.ClearRelative));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.SlideToSlide, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.SlideToSlide));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.BarcodeReadRelative, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.BarcodeReadRelative));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.BarcodePositionTolerance, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.BarcodePositionTolerance));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.Slot1Load, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.Slot1Load));
            m_Positions.Add((int)Lexicon.AutoLoader.Cassette.Positions.Park, cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.Park));
            // Needed before RestoreSlotPositions, which starts its table from this value.
            m_baseSlotPosition = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.Positions.Slot1Load);
            // Slot i gets slot 1 plus i pitches. See RestoreSlotPositions for a worked example.
            RestoreSlotPositions();
            MaxBarcode = cfg.GetInt((int)Lexicon.AutoLoader.Cassette.MiscParams.MaxBarcodeString);
            m_reset = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeResetStr);
            // The config text marks a carriage return with "_r_". For example, "ABC_r_" becomes
            // "ABC\r" before SetBarcodeStrings sends it.
            m_reset = m_reset.Replace("_r_", "\r");
            m_laserOn = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOnStr);
            m_laserOn = m_laserOn.Replace("_r_", "\r");
            m_laserOff = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOffStr);
            m_laserOff = m_laserOff.Replace("_r_", "\r");
            m_laserInit = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserInitStr);
            m_laserInit = m_laserInit.Replace("_r_", "\r");
            m_laserOnce = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOnceStr);
            m_laserOnce = m_laserOnce.Replace("_r_", "\r");
            m_laserContinuous = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserContinuousStr);
            m_laserContinuous = m_laserContinuous.Replace("_r_", "\r");
            m_startTestMode = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeTestModeStr);
            m_startTestMode = m_startTestMode.Replace("_r_", "\r");
            m_quitTestMode = cfg.GetString((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeQuitTestModeStr);
            m_quitTestMode = m_quitTestMode.Replace("_r_", "\r");
            LEDBlinkRate = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.LEDParams.BlinkRate);
            // The init word is read as an int and stored as uint; SetLEDParams casts it back to
            // int when sending.
            LEDInitWord = (uint)cfg.GetInt((int)Lexicon.AutoLoader.Cassette.LEDParams.InitWord);
            // 0.25 mm per jog step. From 1.5 mm short of the load position, MoveToSlotLoad needs
            // six steps to reach the nominal position.
            CalibrationIncrement = 0.00025;
            // From here on, CheckStateTransition and CheckLEDModeTransition stop throwing
            // ModeChangeWhenNotConfigured.
            m_IsConfigured = true;
            IsCalibrated = false;
        }

        /// <summary>
        /// Reads only the normal and homing trajectories. It can be called on its own to reload
        /// them without rebuilding positions or barcode settings.
        /// </summary>
        public override void ConfigureTrajectory(Config cfg)
        {
            TrajectoryParams.MaxVelocity = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryParams.V);
            TrajectoryParams.MaxAcceleration = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryParams.A);
            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryHomeParams.VHome);
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble((int)Lexicon.AutoLoader.Cassette.TrajectoryHomeParams.AHome);
        }

        /// <summary>
        /// Writes only the calibrated slot 1 position back to the config. On the next Configure,
        /// slots 2 to 24 are derived again from it and SlideToSlide.
        /// </summary>
        public void UpdateConfigCalParams(Config cfg)
        {
            cfg.SetDouble((int)Lexicon.AutoLoader.Cassette.Positions.Slot1Load, this.m_slotLoadPosition[0]);
        }
        /// <summary>
        /// Writes the current high motion limit back to the config so it is kept for the next
        /// Configure.
        /// </summary>
        public void UpdateConfigMotionParams(Config cfg)
        {
            cfg.SetDouble((int)Lexicon.AutoLoader.Cassette.GeneralParams.HighMotionLimit, this.GeneralParams.HighMotionLimit);
        }
        /// <summary>
        /// Requires a prior Configure, because Uninitialize goes through ChangeMode, which throws
        /// when not configured. The controller is forced into the uninitialized mode, which
        /// CheckStateTransition accepts from any mode. Every parameter set is then sent in turn.
        /// SetInitializeAuxiliary blocks for up to about 5 s waiting for the auxiliary mode to
        /// report idle.
        /// </summary>
        public override void Init()
        {
            base.Init();

            m_IsInitialized = true;
            Uninitialize();
            SetGeneralParams();
            SetTrajectoryParams();
            SetTrajectoryHomeParams();
            SetTrajectoryCalibrateParams();
            SetTrajectoryScanBarcodeParams();
            SetMoveParams();
            SetBarcodeStrings();
            SetInitializeAuxiliary();
            SetLEDParams();
        }

        /// <summary>
        /// Decodes the latest m_MyStatus snapshot into the cached properties. Each property setter
        /// takes m_StatusLock separately, so one update is not atomic across all properties.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();

            Mode = (Lexicon.AutoLoader.Cassette.Modes)this.m_MyStatus.GetIntValue((int)Lexicon.AutoLoader.Cassette.Mode.Mode);
            LEDMode = (Lexicon.AutoLoader.Cassette.LEDModes)this.m_MyStatus.GetIntValue((int)Lexicon.AutoLoader.Cassette.LEDMode.LEDMode);
            AuxiliaryMode = (Lexicon.AutoLoader.Cassette.AuxiliaryModes)this.m_MyStatus.GetIntValue((int)Lexicon.AutoLoader.Cassette.AuxiliaryMode.AuxiliaryMode);
            CurrentPosition = this.m_MyStatus.GetFloatValue((int)Lexicon.AutoLoader.Cassette.MoveParams.CurrentPosition);
            EncoderPosition = this.m_MyStatus.GetFloatValue((int)Lexicon.AutoLoader.Cassette.MoveParams.EncoderPosition);
            MaxFollowingError = this.m_MyStatus.GetFloatValue((int)Lexicon.AutoLoader.Cassette.Monitors.MaxFollowingError);

            this.DSPExecError = (Lexicon.AutoLoader.Cassette.DSPExecErrorCodes)this.m_MyStatus.GetIntValue((int)Lexicon.AutoLoader.Cassette.DSPExecErrors.LastErrorCode);

            // The slot field spans LowBitPos..HighBitPos from the lexicon, and every bit above it
            // up to 31 forms the check pattern. For example, if the field were bits 0 to 23, bits
            // 24 to 31 would be the 8 bits compared with BitArrayAA.
            UInt32 anSlotBits = 0;
            int anHighBit = 0;
            int anLowBit = 0;
            // Read the slot sensor bit field.
            anSlotBits = this.m_MyStatus.GetUInt32Value((int)Lexicon.AutoLoader.Cassette.CassetteSensors.SlotSensors);
            anHighBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteSensors.SlotSensors].Attr.HighBitPos;
            anLowBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteSensors.SlotSensors].Attr.LowBitPos;
            this.SlotSensors = Status.GetBitFieldValue(anSlotBits, anHighBit, anLowBit);
            // Read the bits above the slot sensors, these are not responsible for slide sensing.
            this.m_SlotSensorsHBit = Status.GetBitFieldValue(anSlotBits, 31, anHighBit + 1);
            // A one-bit shift of the sensor word would move the alternating pattern, so the
            // comparison fails and SlotSensorsValid becomes false.
            this.SlotSensorsValid = CompareBitArray(this.m_SlotSensorsHBit, this.BitArrayAA); // Check We Are Not Shifted To One Slot

            bool anValue;
            // The back tab, front tab and home bits are all taken from the word fetched with the
            // BackTabSensor code; only the bit positions taken from the lexicon differ.
            anSlotBits = this.m_MyStatus.GetUInt32Value((int)Lexicon.AutoLoader.Cassette.CassetteSensors.BackTabSensor);
            anHighBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteSensors.BackTabSensor].Attr.HighBitPos;
            anValue = Status.GetBit(anSlotBits, anHighBit);
            this.TabSensorBack = anValue;
            anHighBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteSensors.FrontTabSensor].Attr.HighBitPos;
            anValue = Status.GetBit(anSlotBits, anHighBit);
            this.TabSensorFront = anValue;
            anHighBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteSensors.HomeSensor].Attr.HighBitPos;
            anValue = Status.GetBit(anSlotBits, anHighBit);
            this.HomeSensor = anValue;

            // Assigned to the backing field directly, without taking m_StatusLock.
            this.m_scannedBarcodes = this.m_MyStatus.GetIntValue((int)Lexicon.AutoLoader.Cassette.AuxiliaryMode.ScannedBarcodes);

            //update door sensor
            UInt32 anSensor = this.m_MyStatus.GetUInt32Value((int)Lexicon.AutoLoader.Cassette.CassetteIO.DoorClosedSensor);
            // The door state is a single bit; true means the door sensor reports closed.
            anHighBit = this.m_Lex[(int)Lexicon.AutoLoader.Cassette.CassetteIO.DoorClosedSensor].Attr.HighBitPos;
            this.IsDoorSensorClosed = Status.GetBit(anSensor, anHighBit);
        }

        /// <summary>
        /// Compare the values from a cassette to the factory defaults, to determine if the slot positions are plausible.
        /// 
        /// Compares two aspects: Is the current cassette slot 1 position out by more that 6 mm relative to default; Is the median
        /// of the loaded values for all slots out by more than 1 mm from their mean
        /// </summary>
        /// <returns>True if the values are reasonable, False otherwise</returns>
        public bool ValidateSlotPositions()
        {
            // first test fails if slot 1 is too far from the factory position
            if (Math.Abs(this.m_slotLoadPosition[0] - this.m_baseSlotPosition) > 6E-3)
                return false;

            // second test on median tells us that the positions are not evenly spread
            double anAverage = Stats.Mean(this.m_slotLoadPosition);
            // For evenly spaced slots, mean and median are equal: positions 10, 11, ... 33 mm give
            // 21.5 mm for both. One slot far out of place moves the mean but barely moves the
            // median, so the 1 mm gap test catches it.
            double anMedian = Stats.Median(this.m_slotLoadPosition);
            if (Math.Abs(anAverage - anMedian) > 1E-3)
                return false;

            return true;
        }

        /// <summary>
        /// Restores slot1 and increments the rest using the config'd slot to slot gap.
        /// </summary>
        public void RestoreSlotPositions()
        {
            // For example, base 0.010 m and SlideToSlide 0.004 m give slot 2 = 0.014 m and slot 24
            // = 0.010 + 23 * 0.004 = 0.102 m. Any previous calibration values are overwritten.
            this.m_slotLoadPosition[0] = this.m_baseSlotPosition;
            for (int i = 1; i < NumSlots; i++)
                this.m_slotLoadPosition[i] = this.m_slotLoadPosition[i - 1] + this.SlideToSlide;
        }

        /// <summary>
        /// Returns the slot load position for the requested slot
        /// </summary>
        /// <param name="slot">Slot to return info on.</param>
        public double GetSlotPosition(SlotClass slot)
        {
            // SlotClass numbers are 1-based and the table is 0-based, so slot 1 reads index 0.
            // SlotNum 0 or 25 makes ValidateSlotNo throw.
            ValidateSlotNo(slot.SlotNum - 1); // Validate And Throw Exception (if neccessary)
            return this.m_slotLoadPosition[slot.SlotNum - 1];
        }

        /// <summary>
        /// Move to a slot, with bounds checking for cassette out of calibration, and slot out of range
        /// </summary>
        /// <param name="slot">Slot to move the cassette to.</param>
        public void MoveToSlotLoad(SlotClass slot)
        {
            this.MoveToSlotLoad(slot.SlotNum - 1);
        }
        /// <summary>
        /// Takes a 0-based slot index. The cassette moves 1.5 mm short of the stored load position,
        /// then jogs forward by CalibrationIncrement until the back tab sensor reports on. Success
        /// needs both tab sensors on at the end; otherwise FailToFindLoadPosition is thrown with
        /// the slot index and both sensor states.
        /// </summary>
        public void MoveToSlotLoad(int slotNo)
        {
            bool anIsSuccess = false;
            if (!this.IsCalibrated)
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UninitializedSlotArray);

            ValidateSlotNo(slotNo);
            this.Move(m_slotLoadPosition[slotNo] - 1.5E-3);	// Move Close to the Load Position
            // Each MoveRelative is a full blocking Move. The loop stops early as soon as the front
            // tab reads off. Beyond that, only Move's limit check ends the loop: once a step would
            // pass HighMotionLimit, Move throws TargetPositionOutsideLimits.
            while (!this.TabSensorBack)
            {
                this.MoveRelative(CalibrationIncrement);	// Jog Into Slot
                if (!this.TabSensorFront)
                    break;
            }

            //check
            if ((this.TabSensorBack && (this.TabSensorFront)))
                anIsSuccess = true;

            // Reached with both sensors read after the loop. A break on a lost front tab, or a
            // back tab that never came on, ends here as an exception.
            if (!anIsSuccess)
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.FailToFindLoadPosition, slotNo, this.TabSensorBack, this.TabSensorFront);
        }

        /// <summary>
        /// Move to a map slot, with bounds checking for cassette out of calibration, and slot out of range
        /// </summary>
        /// <param name="slot">Slot to move the cassette to.</param>
        public void MoveToSlotClear(SlotClass slot)
        {
            this.MoveToSlotClear(slot.SlotNum - 1);
        }

        /// <summary>
        /// Seats at the load position, backs off 1 mm more than SlideClearRelative, then moves
        /// forward 1 mm. The final approach is therefore in the positive direction. For example,
        /// with SlideClearRelative = 2 mm the moves are -3 mm then +1 mm, ending 2 mm before the
        /// load position.
        /// </summary>
        public void MoveToSlotClear(int slotNo)
        {
            if (!this.IsCalibrated)
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UninitializedSlotArray);

            ValidateSlotNo(slotNo);
            MoveToSlotLoad(slotNo);
            MoveRelative(-(1E-3 + SlideClearRelative));
            MoveRelative(1E-3);
        }

        /// <summary>
        /// Bits are stored in reverse, so slot 1 reads bit 23 and slot 24 reads bit 0. The result
        /// is true when that slot's sensor bit is set.
        /// </summary>
        public bool SlotSlideStatus(SlotClass slot)
        {            
            // Validate And Throw Exception (if neccessary)
            ValidateSlotNo(slot.SlotNum - 1);

            // Check The Bit For This Slot
            return this.SlotSensors[NumSlots - slot.SlotNum];
        }
        /// <summary>
        /// Same check as SlotSlideStatus for a 0-based index: index 0 reads bit 23.
        /// </summary>
        public bool IsSlidePresent(int slotIndex)
        {
            // Validate And Throw Exception (if neccessary)
            ValidateSlotNo(slotIndex);

            return this.SlotSensors[NumSlots - (slotIndex + 1)];
        }
        /// <summary>
        /// Added for X2 slot sensing extension
        /// </summary>
        /// <returns>String comparing the bits read above the slot sensors with the expected pattern, and whether they match</returns>
        public string CheckSlotSensors()
        {
            // The bits are written from the top index down. A matching pattern returns "Lower 8
            // bits of slot sensor= 10101010(Expected Value=10101010)[Pass])".
            string anInfo = "Lower 8 bits of slot sensor= ";
            string anInfo2 = "";
            for (int i = Math.Min(m_SlotSensorsHBit.Count, BitArrayAA.Count) - 1; i >= 0; i--) // dump the 8 bits in read and expected form
            {
                if (m_SlotSensorsHBit[i]) anInfo += "1"; else anInfo += "0";
                if (BitArrayAA[i]) anInfo2 += "1"; else anInfo2 += "0";
            }
            if (this.SlotSensorsValid)
                anInfo2 += ")[Pass]";
            else
                anInfo2 += ")[Fail]";
            return anInfo + "(Expected Value=" + anInfo2 + ")";
        }
        /// <summary>
        /// Compares bit-array values and returns whether the arrays are equal (does not accept null values)
        /// </summary>
        /// <param name="A">Array to compare</param>
        /// <param name="B">Array to compare</param>
        /// <returns>Returns true if arrays are of equal size and each bit values are equal; false otherwise.</returns>
        private bool CompareBitArray(BitArray A, BitArray B)
        {
            // Arrays of different length are unequal straight away; otherwise the first differing
            // bit decides. A null argument throws on Count.
            int anSize1 = A.Count;
            if (anSize1 != B.Count)
                // If bit-arrays have unequal size, return false
                return false;
            for (int i = 0; (i < anSize1) && (i < B.Count); i++)
            {
                // If a bit in A does not match *its corresponding bit* in B, return false
                if (A[i] != B[i])
                    return false;
            }
            // if bit-arrays are equal return true
            return true;
        }

        /// <summary>
        /// Takes a 0-based index: 0 to 23 pass and anything else throws InvalidSlotNumber. Callers
        /// holding a SlotClass subtract 1 first.
        /// </summary>
        private void ValidateSlotNo(int slotNum)
        {
            if ((slotNum < 0) || (slotNum >= NumSlots))
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.InvalidSlotNumber);
        }
        
        /// <summary>
        /// Sends one diagnostics parameter with the given trigger value; no reply is awaited.
        /// </summary>
        public void SetTrigger(int tr)
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCDiagnostics);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.Diagnostics.SetTrigger, tr);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Sends the sensor on/off request as 1 or 0 in a diagnostics command.
        /// </summary>
        public void SetCassetteLedSensors(bool bOnOff)
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCDiagnostics);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.Diagnostics.SetSensorsOnOrOff, (bOnOff ? 1 : 0));
            this.m_CmdManager.Send(aCmd);
        }

        ///<summary>Sets the LED blink rate on the CASSETTE</summary>
        public void SetLEDParams()
        {
            // Both values go in one command: the blink rate narrowed to float and the init word
            // cast back to int.
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCLEDParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.LEDParams.BlinkRate, (float)this.LEDBlinkRate);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.LEDParams.InitWord, (int)this.LEDInitWord);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Colour and blink flag come from the SlotStatusLookup entry for the slot's current state,
        /// and the 1-based slot number becomes a 0-based index.
        /// </summary>
        public void UpdateLED(SlotClass slot)
        {
            SlotStatusLookup SSLookup = SlotStatusLookup.Instance;
            this.SetLEDAnnuciator(slot.SlotNum - 1, SSLookup[slot.CurState].RGBColor, SSLookup[slot.CurState].Blinking);
        }

        /// <summary>
        /// Each channel is cast to Byte. In C#'s default unchecked context, values above 255 keep
        /// only their low 8 bits.
        /// </summary>
        public void SetLEDAnnuciator(int slotNum, int R, int G, int B, bool anBlink)
        {
            SetLEDAnnuciator(slotNum, System.Windows.Media.Color.FromRgb((Byte)R, (Byte)G, (Byte)B), anBlink);
        }

        public void SetLEDAnnuciator(int slotNum, System.Windows.Media.Color rgbValue, bool anBlink)
        {
            uint anBlinkWord;
            uint anLEDWord;

            ValidateSlotNo(slotNum);
            anBlinkWord = (uint)((anBlink) ? 1 : 0);
            // Bits 0 to 7 hold red, 8 to 15 green, 16 to 23 blue, bit 24 the blink flag, and bit
            // 27 and above the slot index. For example, index 2, blinking, pure red gives
            // 0x10000000 + 0x01000000 + 0xFF = 0x110000FF.
            anLEDWord = (uint)(slotNum << 27) + (uint)(anBlinkWord << 24) + (rgbValue.R + ((uint)rgbValue.G << 8) + ((uint)rgbValue.B << 16));
            this.SetLEDsToDSP(slotNum, anLEDWord);
        }

        /// <summary>
        /// The slot index is already packed inside ledWord. The word is sent as an int, keeping its
        /// bit pattern.
        /// </summary>
        private void SetLEDsToDSP(int slotNum, uint ledWord)
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCLEDParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.LEDParams.LEDCmd, (int)ledWord);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// ledMode is passed by ref, so the value sent is whatever CheckLEDModeTransition leaves in
        /// it.
        /// </summary>
        public void SetLedMode(Lexicon.AutoLoader.Cassette.LEDModes ledMode)
        {
            CheckLEDModeTransition(ref ledMode);
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCLEDMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.LEDMode.LEDMode, (int)ledMode);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Throws if the subsystem is not configured. A BlinkRed request is rewritten to DefaultOn
        /// when the current mode is BlinkGreen, BlinkBlue or DefaultOn. A BlinkGreen or BlinkBlue
        /// request made while the other blink mode or DefaultOn is active, and any DefaultOn
        /// request, is logged as IllegalLEDModeChange. In every case, SetLedMode still sends the
        /// mode.
        /// </summary>
        private void CheckLEDModeTransition(ref Lexicon.AutoLoader.Cassette.LEDModes newMode)
        {
            bool anIsValidTransition = true;
            if (!this.m_IsConfigured)
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.ModeChangeWhenNotConfigured);
            switch (newMode)
            {
                case Lex.AutoLoader.Cassette.LEDModes.BlinkRed:
                    if ((LEDMode == Lex.AutoLoader.Cassette.LEDModes.BlinkGreen) || (LEDMode == Lex.AutoLoader.Cassette.LEDModes.DefaultOn) || (LEDMode == Lex.AutoLoader.Cassette.LEDModes.BlinkBlue))
                        newMode = Lex.AutoLoader.Cassette.LEDModes.DefaultOn;
                    break;
                case Lex.AutoLoader.Cassette.LEDModes.BlinkGreen:
                    if ((LEDMode == Lex.AutoLoader.Cassette.LEDModes.BlinkBlue) || (LEDMode == Lex.AutoLoader.Cassette.LEDModes.DefaultOn))
                        anIsValidTransition = false;
                    break;
                case Lex.AutoLoader.Cassette.LEDModes.BlinkBlue:
                    if ((LEDMode == Lex.AutoLoader.Cassette.LEDModes.BlinkGreen) || (LEDMode == Lex.AutoLoader.Cassette.LEDModes.DefaultOn))
                        anIsValidTransition = false;
                    break;
                case Lex.AutoLoader.Cassette.LEDModes.DefaultOn:
                    anIsValidTransition = false;
                    break;
            }
            // The log records the cached current mode and the requested mode, after any rewrite to
            // DefaultOn.
            if (!anIsValidTransition)
                Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Errs.IllegalLEDModeChange, this.LEDMode.ToString(), newMode.ToString());
        }

        /// <summary>
        /// Sends the auxiliary init request and polls the status-fed AuxiliaryMode every 100 ms
        /// until it reports idle. The counter reaches 51 after about 5.1 s, and
        /// InitializeBarcodeFailed is then thrown.
        /// </summary>
        public void SetInitializeAuxiliary()
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCAuxiliaryMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.AuxiliaryMode.AuxiliaryMode, (int)Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeInit); // Fill the correct bits
            this.m_CmdManager.Send(aCmd);
            int i = 0;
            while (this.AuxiliaryMode != Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeIdle)
            {
                System.Threading.Thread.Sleep(100);
                i++;
                if (i > 50)
                    throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.InitializeBarcodeFailed);
            }
        }

        /// <summary>
        /// Sends the auxiliary mode and returns at once; callers wait on status or on a data signal
        /// themselves.
        /// </summary>
        private void SendScanningCommand(Lexicon.AutoLoader.Cassette.AuxiliaryModes scan)
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCAuxiliaryMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.AuxiliaryMode.AuxiliaryMode, (int)scan);		// Fill the correct bits
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// The buffer and signal are registered before the calibration command is sent, so they
        /// exist before the controller can reply. If sending fails, the receive setup is cleaned up
        /// and the error is wrapped as StartingSlotCalibrationFailed.
        /// </summary>
        public void StartCalibratePositions()
        {
            m_CassetteBuffer = new Byte[8 * NumSlots];
            // Replaces the stored signal. CalibratePositions later waits on this exact object.
            this.CassetteDataAvailableSignal =  m_CassetteAtomHandler.ByteDataAtom.SetupForReceiving(m_CassetteBuffer);
            try
            {
                SendScanningCommand(Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeCalibration); // Start move first, followed by slot load calculation
            }
            catch (ScannerException anErr)
            {
                m_CassetteAtomHandler.ByteDataAtom.CleanUp();
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.StartingSlotCalibrationFailed, anErr);
            }
        }

        /// <summary>
        /// Waits up to 200 * 100 ms = 20 s for the auxiliary mode to go idle, but continues even if
        /// it does not. It then waits up to 20 s for the calibration data. A failed validation or a
        /// timeout is only logged, so callers must read IsCalibrated. The receive setup is always
        /// cleaned up.
        /// </summary>
        public override void CalibratePositions()
        {
            try
            {
                // wait for the aux state is completed before return data.
                for (int i = 0; i < 200; i++)
                {
                    if (this.AuxiliaryMode == Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeIdle)
                        break;
                    else Thread.Sleep(100);
                }

                if (this.CassetteDataAvailableSignal.WaitOne(20000))    // Wait on the async data command
                {
                    // A ManualResetEvent stays set until reset, so it is cleared before the buffer
                    // is processed.
                    this.CassetteDataAvailableSignal.Reset();
                    ProcessCalData();
                    // log a message about the state of our calibration
                    if (!this.IsCalibrated)
                    {
                        // The slot table now holds the rejected values, and GetSlotPositionsInfo
                        // logs them in mm for diagnosis.
                        Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Errs.CalibrateSlotFailed);
                        Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.SlotPositions, this.GetSlotPositionsInfo());
                        return;// Non-throwing Error event, calibration needed to be performed, but its failed to get calibrated, the cassette is not usable.
                    }
                }
                else
                    Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Errs.GetSlotCalibrationDataFailed); // Timed Out
            }
            finally
            {
                m_CassetteAtomHandler.ByteDataAtom.CleanUp();
            }
        }

        /// <summary>
        /// Reads 24 consecutive 4-byte floats from the start of the buffer: slot i comes from bytes
        /// 4i to 4i+3, in machine byte order. Only the first 96 of the 192 bytes are used.
        /// </summary>
        private void ProcessCalData()
        {
            int anIndex = 0;
            for (int i = 0; i < NumSlots; i++)
            {
                this.m_slotLoadPosition[i] = BitConverter.ToSingle(this.m_CassetteBuffer, anIndex);
                anIndex += 4;
            }

            // IsCalibrated comes only from ValidateSlotCalData's positive-and-increasing check on
            // the values just decoded.
            IsCalibrated = ValidateSlotCalData();
        }

        /// <summary>
        /// Value test current calibration state. Will be used at system boot to assert calibration compleated, and at review time.
        /// </summary>
        /// <returns>Returns true if positions look sane; false if some values have not been reasonably coaxed out of the system</returns>
        public bool ValidateSlotCalData()
        {
            // pass 1 to see for any zero or more problems
            for (int i = 0; i < NumSlots; i++)
                if (m_slotLoadPosition[i] <= 0)
                    return false;

            // pass 2, make sure each slot is before the next
            for (int i = 0; i < NumSlots; i++)
                if (i > 0 && m_slotLoadPosition[i] - m_slotLoadPosition[i - 1] <= 0)
                    return false;

            // Reaching here means every entry is positive and strictly greater than the one
            // before. For example, 0.010, 0.014, ... passes, while a repeated 0.014 or any 0
            // fails.
            return true;            
        }

        /// <summary>
        /// Sizes the buffer, clears the barcode list, switches the controller to barcode scanning
        /// and drives to the high motion limit. It then repeatedly requests a scanned barcode,
        /// decodes it, assigns it to a slot and appends it to the log string. Reading ends when a
        /// barcode reports position 0. A ScannerException is logged, not rethrown, and the summary
        /// log and cleanup always run.
        /// </summary>
        public void ReadBarcodes()
        {
            try
            {
                m_CassetteBuffer = new Byte[8 + (MaxBarcode * 4)];
                ManualResetEvent anAsyncCassetteDataAvailableSignal = this.m_CassetteAtomHandler.ByteDataAtom.SetupForReceiving(m_CassetteBuffer);
                this.ClearBarcodes();

                SendScanningCommand(Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeScanBarcodes);
                // This blocking move returns only once the controller reports Hold at the high
                // limit, so the read loop starts after the motion ends.
                this.Move(GeneralParams.HighMotionLimit); //move to HighMotionLimit for barcode reading
                bool anReadCycleNotFinished = true;
                // Waits of 5 s with no data simply repeat the request. The loop ends only on a
                // position of 0 or when SendBarcodeCommand's timeout throws.
                while (anReadCycleNotFinished)
                {
                    SendBarcodeCommand(Lexicon.AutoLoader.Cassette.BarcodeCmds.GetScannedBarcode);
                    if (anAsyncCassetteDataAvailableSignal.WaitOne(5000))    // Wait on the async data command
                    {
                        anAsyncCassetteDataAvailableSignal.Reset();
                        BarcodeData anBarcodesData = ProcessBarcodeBuffer((4 + MaxBarcode * 4), 0);
                        // Returns -1 when no slot lies within BarcodePositionTolerance, so the log
                        // shows "-1: text" for an unmatched read.
                        int anBarcodeIndex = ProcessBarcodeData(anBarcodesData);
                        BarcodeLogString += anBarcodeIndex.ToString() + ": " + anBarcodesData.Barcode + ", ";
                        // A zero position also makes ProcessBarcodeBuffer take ScannedBarcodeCount
                        // from the buffer's first word.
                        if (anBarcodesData.Position == 0) // Cassette reached its lower limit
                            anReadCycleNotFinished = false;
                    }
                }
            }
            catch (ScannerException anErr)
            {
                Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Errs.BarcodeReadFailure, anErr.Message);
            }
            finally
            {
                // Removes the trailing ", " separator. For example, "0: A1, 3: B2, " becomes "0:
                // A1, 3: B2".
                this.BarcodeLogString = this.BarcodeLogString.TrimEnd(new char[] { ',', ' ' });
                Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.ReadBarcodes, this.BarcodeLogString);
                m_CassetteAtomHandler.ByteDataAtom.CleanUp();
            }
        } // end Read barcodes

        /// <summary>
        /// Clears any earlier receive before registering a new buffer, and empties m_sBarcode so a
        /// later timeout returns an empty string. ReturnLastBarcode must follow it to collect the
        /// result.
        /// </summary>
        public void ReadOneBarcode()
        {
            this.m_sBarcode = "";
            m_CassetteAtomHandler.ByteDataAtom.CleanUp();
            m_CassetteBuffer = new Byte[8 + (MaxBarcode * 4)];
            this.BCCassetteDataAvailableSignal = this.m_CassetteAtomHandler.ByteDataAtom.SetupForReceiving(m_CassetteBuffer);
            SendScanningCommand(Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeReadOneBarcode);
        }

        public string ReturnLastBarcode()
        {
            // Waits up to 10 s. The signal comes from ReadOneBarcode, which must have run first or
            // this call throws NullReferenceException.
            if (this.BCCassetteDataAvailableSignal.WaitOne(10 * 1000))    // Wait on the async cassette data 
            {
                this.BCCassetteDataAvailableSignal.Reset();
                BarcodeData anBarcodesData = ProcessBarcodeBuffer((4 + MaxBarcode * 4), 0);
                m_sBarcode = anBarcodesData.Barcode;
            }
            return m_sBarcode;
        }
        // Reads the barcode at the current position, exposed for debug use.
        public string ReadCurrentBarcode()
        {
            // Turns the reader on, waiting while the auxiliary mode shows AwaitingResponse, then
            // runs a single read and turns the reader off again without waiting.
            SendBarcodeCommand(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeReaderOn);
            ReadOneBarcode();
            string anSlideBarcode = ReturnLastBarcode();
            SetBarcodeReaderOnOff(false);
            return anSlideBarcode;
        }

        /// <summary>
        /// Buffer layout: MaxBarcode 32-bit words with one character each, stopped by the first
        /// zero word; then a float position at byte MaxBarcode * 4. For example, words 65, 66, 0
        /// decode to "AB". When the position is 0, the first word is also read as the scanned
        /// count.
        /// </summary>
        private BarcodeData ProcessBarcodeBuffer(int size, int offset)
        {
            BarcodeData anData = new BarcodeData();
            int i;
            int anResultIndex = this.MaxBarcode * 4;
            String anBarcodeResult = "";
            for (i = 0; i < this.MaxBarcode; i++)
            {
                int anTempValue = BitConverter.ToInt32(m_CassetteBuffer, offset + (i * 4));
                if (anTempValue == 0) break;
                // Convert.ToChar throws OverflowException for a word outside the UTF-16 code unit
                // range.
                anBarcodeResult += Convert.ToChar(anTempValue).ToString();
            }
            anData.Barcode = anBarcodeResult.Substring(0, anBarcodeResult.Length);
            anData.Position = BitConverter.ToSingle(m_CassetteBuffer, anResultIndex);
            if (anData.Position == 0) this.ScannedBarcodeCount = BitConverter.ToInt32(m_CassetteBuffer, 0);
            return anData;
        }

        /// <summary>
        /// The first slot whose load position lies within tolerance wins, and its entry is
        /// overwritten by the new barcode. For example, with a 1 mm tolerance, position 0.0145 m
        /// against slots at 0.010 m and 0.014 m matches index 1, since the gaps are 4.5 mm and 0.5
        /// mm.
        /// </summary>
        private int ProcessBarcodeData(BarcodeData bd)
        {
            int index = -1;
            for (int i = 0; i < NumSlots; i++)
            {
                if (Math.Abs(bd.Position - this.m_slotLoadPosition[i]) < BarcodePositionTolerance)
                {
                    this.BarcodeList[i] = bd.Barcode;
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Resets the log text and refills the list with exactly NumSlots empty strings, keeping
        /// indices 0 to 23 valid for ProcessBarcodeData and GetBarcodeAtSlot.
        /// </summary>
        private void ClearBarcodes()
        {
            this.BarcodeLogString = "";
            this.BarcodeList.Clear();
            for (int i = 0; i < NumSlots; i++)
                this.BarcodeList.Add("");
        }

        /// <summary>
        /// Stops a scan by requesting Hold, which CheckStateTransition refuses only when the cached
        /// mode is Uninitialized or Home.
        /// </summary>
        public void EndScan()
        {
            // Using the hold function to stop the scan process
            Hold();
        }

        /// <summary>
        /// Sends eight separate commands, one per reader string, each encoded by PrepString.
        /// </summary>
        public void SetBarcodeStrings()
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            int[] anWord = PrepString(this.m_laserOn);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOnStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_laserOff);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOffStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_laserInit);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserInitStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_laserContinuous);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserContinuousStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_laserOnce);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeLaserOnceStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_reset);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeResetStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_startTestMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeTestModeStr, anWord);
            this.m_CmdManager.Send(aCmd);

            aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeStrings);
            anWord = PrepString(this.m_quitTestMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.BarcodeStrings.BarcodeQuitTestModeStr, anWord);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Copies each character's code into one int and writes 0 after it. The array holds 33
        /// words, so a string of up to 32 characters is always followed by a zero word.
        /// </summary>
        int[] PrepString(string str)
        {
            int[] anWord = new int[33];
            for (int i = 0; i < str.Length; i++)
            {
                anWord[i] = str[i];
                anWord[i + 1] = 0x0;
            }
            return anWord;
        }

        /// <summary>
        /// Sets the bar-code reader mode to be oneshot or contineous based on input boolean
        /// </summary>
        /// <param name="bContinuous">Input boolean stating whether continuous barcode reading should be enabled of disabled</param>
        public void SetBarcodeReaderMode(bool bContinuous)
        {
            // Both modes go through SendBarcodeCommand, so the call blocks while the auxiliary
            // mode reports AwaitingResponse.
            if (bContinuous)
                SendBarcodeCommand(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeReadModeContinous);
            else
                SendBarcodeCommand(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeReadModeOnce);
        }

        public void SetBarcodeReaderOnOff(bool bOn)
        {

            // Uses SendBarcodeTrigger, which returns straight after sending without waiting for
            // the reader.
            if (bOn)
                SendBarcodeTrigger(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeReaderOn);
            else
                SendBarcodeTrigger(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeReaderOff);
        }

        public void SetBarcodeTestOnOff(bool bOn)
        {
            // The test mode switch also uses SendBarcodeTrigger and does not wait for a response.
            if (bOn)
                SendBarcodeTrigger(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeTestModeOn);
            else
                SendBarcodeTrigger(Lexicon.AutoLoader.Cassette.BarcodeCmds.SetBarcodeTestModeOff);
        }

        public string GetBarcodeAtSlot(int slotNo)
        {
            // Takes a 0-based index and returns the last matched barcode, or an empty string.
            ValidateSlotNo(slotNo);
            return this.BarcodeList[slotNo];
        }

        /// <summary>
        /// Sends the barcode command, then polls every 10 ms while the auxiliary mode reports
        /// AwaitingResponse. The HWTimeOut is built with the ScanBarcodes time and the
        /// BarcodeScanTimedOut code. If status has not yet shown AwaitingResponse when the loop
        /// first checks, the method returns at once.
        /// </summary>
        public void SendBarcodeCommand(Lexicon.AutoLoader.Cassette.BarcodeCmds bcodeCmd)
        {
            HWTimeOut anTimeOut = new HWTimeOut(m_ScannerTimeOut.ScanBarcodes, (int)Lexicon.AutoLoader.Cassette.Errs.BarcodeScanTimedOut);
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeCmds);
            aCmd.AddParameter((int)bcodeCmd, 0);
            this.m_CmdManager.Send(aCmd);

            while (this.AuxiliaryMode == Lexicon.AutoLoader.Cassette.AuxiliaryModes.AuxiliaryModeAwaitingResponse)
            {
                System.Threading.Thread.Sleep(10);
                anTimeOut.CheckTimeOut();
            }
        }

        private void SendBarcodeTrigger(Lexicon.AutoLoader.Cassette.BarcodeCmds bcodeCmd)
        {
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCBarcodeCmds);
            aCmd.AddParameter((int)bcodeCmd, 0);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Sets the general params for cassette.
        /// </summary>
        public override void SetGeneralParams()
        {
            // All values go in one command, narrowed to float. Each parameter sender in this group
            // calls CheckLock before building its command.
            this.CheckLock();
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCGeneralParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.StepResolution, (float)GeneralParams.StepResolution);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.EncoderResolution, (float)GeneralParams.EncoderResolution);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.LowMotionLimit, (float)GeneralParams.LowMotionLimit);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.HighMotionLimit, (float)GeneralParams.HighMotionLimit);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.HomeFlagPosition, (float)GeneralParams.HomeFlagPosition);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.FollowingErrorTolerance, (float)GeneralParams.FollowingErrorTolerance);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.GeneralParams.FollowingErrorTimeConstant, (float)GeneralParams.FollowingErrorTimeConstant);
            this.m_CmdManager.Send(aCmd); // One command for all params.
        }

        public override void SetTrajectoryParams()
        {
            this.CheckLock();
            // Sends the normal move velocity and acceleration used by Move.
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCTrajectoryParams);			// Set the velocity
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryParams.V, (float)TrajectoryParams.MaxVelocity);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryParams.A, (float)TrajectoryParams.MaxAcceleration);
            this.m_CmdManager.Send(aCmd); // One command for all params.
        }
        public override void SetTrajectoryHomeParams()
        {
            this.CheckLock();
            // Sends the homing acceleration and velocity. WaitOnSensor also uses the homing
            // velocity to size its timeout.
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCTrajectoryHomeParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryHomeParams.AHome, (float)TrajectoryHomeParams.MaxAcceleration);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryHomeParams.VHome, (float)TrajectoryHomeParams.MaxVelocity);
            this.m_CmdManager.Send(aCmd);
        }
        public void SetTrajectoryCalibrateParams()
        {
            this.CheckLock();
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCTrajectoryCalParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryCalParams.ACal, (float)m_TrajectoryCalibrateParams.MaxAcceleration);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryCalParams.VCal, (float)m_TrajectoryCalibrateParams.MaxVelocity);
            this.m_CmdManager.Send(aCmd);
        }
        public void SetTrajectoryScanBarcodeParams()
        {
            this.CheckLock();
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCTrajectoryBCScanParams);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryBCScanParams.ABarCode, (float)m_TrajectoryBarcodeScanParams.MaxAcceleration);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.TrajectoryBCScanParams.VBarCode, (float)m_TrajectoryBarcodeScanParams.MaxVelocity);
            this.m_CmdManager.Send(aCmd);
        }
        public override void SetMoveParams()
        {
            this.CheckLock();
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCMoveParams);
            // Carries the target position that Move(double) and MoveRelative set just before
            // calling Move().
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.MoveParams.TargetPosition, (float)MoveParams.TargetPosition);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.MoveParams.MoveCompletionTolerance, (float)MoveParams.MoveCompletionTolerance);
            this.m_CmdManager.Send(aCmd);
        }

        public void SetMoveToSensorParams()
        {
            this.CheckLock();
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCMoveParams);
            // The sensor code, direction and state travel in the same command type as the move
            // target, under different parameter codes.
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.MoveParams.SensorByteCode, (Int32)this.MoveParams.SensorByteCode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.MoveParams.SensorDirection, MoveParams.SensorDirection);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.MoveParams.SensorState, MoveParams.SensorState);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Direction becomes 1 for any positive dir and 0 otherwise, and state becomes 1 or 0.
        /// CheckStateTransition accepts ModeMoveToSensor from any mode. The call then blocks until
        /// the chosen sensor reaches the requested state.
        /// </summary>
        public void MoveToSensorPosition(Lexicon.AutoLoader.Cassette.CassetteSensors sensor, int dir, bool state)
        {
            this.CheckLock();
            MoveParams.SensorByteCode = (uint)sensor;
            MoveParams.SensorDirection = (dir > 0) ? 1 : 0;
            MoveParams.SensorState = (state) ? 1 : 0;
            SetMoveToSensorParams();
            ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeMoveToSensor);

            this.WaitOnSensor(sensor, state);
        }

        private void WaitOnSensor(Lexicon.AutoLoader.Cassette.CassetteSensors sensor, bool state)
        {
            double anVelocity = TrajectoryHomeParams.MaxVelocity;
            // The timeout is the larger of twice the full travel at homing speed and the
            // configured LoaderMove time. For example, limits 0 and 0.2 m at 0.05 m/s give 8 s,
            // which a 10 s LoaderMove raises to 10 s.
            double anTimeOut = Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / anVelocity, m_ScannerTimeOut.LoaderMove);
            HWTimeOut anTimer = new HWTimeOut(anTimeOut, (int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodTimedOut);
            bool anMotionContinues = true;
            // Polls the cached sensor values without sleeping. For a sensor other than the three
            // handled cases, anMotionContinues stays true and only the timeout ends the loop.
            while (anMotionContinues)
            {
                switch (sensor)
                {
                    case Lexicon.AutoLoader.Cassette.CassetteSensors.FrontTabSensor:
                        anMotionContinues = !(state == this.TabSensorFront);
                        break;
                    case Lexicon.AutoLoader.Cassette.CassetteSensors.BackTabSensor:
                        anMotionContinues = !(state == this.TabSensorBack);
                        break;
                    case Lexicon.AutoLoader.Cassette.CassetteSensors.HomeSensor:
                        anMotionContinues = !(state == this.HomeSensor);
                        break;
                }
                anTimer.CheckTimeOut();
            }
        }

        /// <summary>
        /// When the loader arm is in the cassette path, only moves shorter than SlideClearRelative
        /// + 1.5 mm are allowed; for example, 3.5 mm when SlideClearRelative is 2 mm. Targets
        /// outside the motion limits are rejected, with the value logged in mm. The move finishes
        /// when the controller reports Hold, and any mode other than Move or Hold throws.
        /// </summary>
        protected override void Move()
        {
            this.CheckLock();
            if (!IsLoaderSafe() && Math.Abs(MoveParams.TargetPosition - CurrentPosition) > (SlideClearRelative + 1.5E-3))
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UnsafeLoaderPosition);

            // Validate the target position is in range
            if ((MoveParams.TargetPosition > GeneralParams.HighMotionLimit) || (MoveParams.TargetPosition < GeneralParams.LowMotionLimit))
                    throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.TargetPositionOutsideLimits, MoveParams.TargetPosition * 1000);

            {
                HWTimeOut anTimeout = new HWTimeOut(ScannerTimeOut.Instance.CassetteMove, (int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodTimedOut);
                Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.BeginMove, MoveParams.TargetPosition * 1000);
                // CheckStateTransition accepts ModeMove only while the cached mode is Hold, so a
                // move must start from Hold.
                ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeMove);
                bool aIsMoveContinued = false;
                do
                {
                    // With door checking on and the door open, Hold is requested once. The status
                    // is then polled every 200 ms until Hold is reported, after which
                    // DoorNotClosedDuringMotion is thrown.
                    if (this.NeedCheckDoorPosition && !this.IsDoorSensorClosed)
                    {
                        if (!aIsMoveContinued)
                        {
                            // the door is not at closed position, stop the cassette move
                            Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.DoorOpenDetectedWhenMove, this.CurrentPosition * 1000);
                            ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeHold);
                            aIsMoveContinued = true;
                        }
                        m_StatusUpdEvt.WaitOne(200);
                    }
                    else
                        m_StatusUpdEvt.WaitOne(1000);   // Use StatusUpdate event instead of status check.
                    // Checked on every pass, so a status event that never arrives still ends in
                    // MoveMethodTimedOut.
                    anTimeout.CheckTimeOut();
                    if ((this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeMove) && ( this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHold))
                    {
                        throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodFailure, this.Mode);
                    }
                }
                while (this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHold); // target statement terminates loop
                Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.EndMove);
                // The door stop reports its position in mm to two decimals; for example, 0.05 m
                // shows as '50.00'.
                if (aIsMoveContinued) // user raised the cover during the cassette move
                    throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.DoorNotClosedDuringMotion, "moving at position '" + (this.CurrentPosition*1000).ToString("F2") + "' mm");
            }
        }

        /// <summary>
        /// Stores the target, sends it to the controller, then blocks in Move until Hold or an
        /// exception.
        /// </summary>
        public override void Move(double targetPosition)
        {
            this.CheckLock();
            MoveParams.TargetPosition = targetPosition;
            this.SetMoveParams();		// Load target position
            this.Move();
        }

        /// <summary>
        /// Returns as soon as the thread starts. ScannerExceptions inside the thread are caught and
        /// dropped, so callers learn the outcome from Mode and CurrentPosition.
        /// </summary>
        public void MoveThreaded(double targetPosition)
        {
            this.CheckLock();
            MoveParams.TargetPosition = targetPosition;
            this.SetMoveParams();		// Load target position
            this.m_CasMove = new ThreadStart(() =>
            {
                try
                {
                    Move();
                }
                catch (ScannerException)
                {
                    // The move failure ends here; the stage mode shows the result.
                }
            });
            m_CasMoveThread = new Thread(m_CasMove);
            m_CasMoveThread.Name = "MoveCassetteThread";
            m_CasMoveThread.Start();
        }

        /// <summary>
        /// The target is the last reported position plus the distance; for example, 0.05000 +
        /// 0.00025 = 0.05025 m.
        /// </summary>
        public override void MoveRelative(double distance)
        {
            this.CheckLock();
            MoveParams.TargetPosition = this.CurrentPosition + distance;			// Determine the target position
            this.SetMoveParams();											// Load it
            this.Move();
        }
        /// <summary>
        /// Needs the loader arm out of the cassette path and a current mode of Uninitialized,
        /// OpenLoop or Hold. Homing ends when the controller reports OpenLoop. An open door, when
        /// checked, requests Uninitialized; the loop leaves once that mode is reported, and
        /// DoorNotClosedDuringMotion is thrown.
        /// </summary>
        public override void Home()
        {
            this.CheckLock();

            if (!this.IsLoaderSafe())
            {
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UnsafeLoaderPosition);
            }

            HWTimeOut anTimeout = new HWTimeOut(m_ScannerTimeOut.DoorHome, (int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodTimedOut);
            Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.BeginHome);
            ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeHome);
            bool aIsHomeContinued = false;
            do
            {
                if (this.NeedCheckDoorPosition && !this.IsDoorSensorClosed)
                {
                    if (!aIsHomeContinued)
                    {
                        // the door is not at closed position, stop the cassette move
                        Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.DoorOpenDetectedWhenHome);
                        ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized);
                        aIsHomeContinued = true;
                    }
                    m_StatusUpdEvt.WaitOne(200);
                }
                else
                    m_StatusUpdEvt.WaitOne(1000);   // Use StatusUpdate event instead of status check.
                anTimeout.CheckTimeOut();
                // Home and OpenLoop are the only expected modes. Uninitialized is accepted only
                // after a door stop; any other mode throws HomeMethodFailure.
                if (this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHome && this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop)
                {
                    if (aIsHomeContinued && this.Mode == Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized)
                        break;
                    else
                        throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.HomeMethodFailure, this.Mode);
                }
            }
            while (this.Mode != Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop); // target statement terminates loop
            Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.EndHome);
            if (aIsHomeContinued) // user raised the cover during the cassette move
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.DoorNotClosedDuringMotion, "homing");
        }

        /// <summary>
        /// Checks whether the loader arm is out of the cassette path
        /// </summary>
        /// <returns>True if the loader sensor does not report the arm in the cassette, false otherwise</returns>
        private bool IsLoaderSafe()
        {
            // Reads the loader subsystem's LoadSensorInCassette flag through the factory; the cast
            // throws if the factory returns another type.
            LoaderClass aLoader = (LoaderClass)SubSystemFactory.Instance(Lex.SS.SSLoader);
            if (aLoader.LoadSensorInCassette) // the loader arm is in the cassette path
                return false;

            return true;
        }

        /// <summary>
        /// Uninitialized, Hold and OpenLoop requests go through ChangeMode, so each is subject to
        /// CheckStateTransition's rules.
        /// </summary>
        public override void Uninitialize()
        {
            CheckLock();
            this.ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized);
        }
        public override void Hold()
        {
            CheckLock();
            this.ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeHold);
        }
        public override void OpenLoop()
        {
            CheckLock();
            this.ChangeMode(Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop);
        }

        /// <summary>
        /// Only the seven keys added in Configure resolve; others throw UnknownPosition naming the
        /// lexicon entry.
        /// </summary>
        public override double Position(int byteCode)
        {
            if (!this.m_Positions.ContainsKey(byteCode))
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UnknownPosition, this.m_Lex[byteCode].FQName);
            else return m_Positions[byteCode];
        }

        /// <summary>
        /// Only updates keys that already exist; it cannot add new positions.
        /// </summary>
        public override void SetPosition(int byteCode, double position)
        {
            if (!this.m_Positions.ContainsKey(byteCode))
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.UnknownPosition, this.m_Lex[byteCode].FQName);
            else m_Positions[byteCode] = position;
        }

        public double SlotPosition(SlotClass slot)
        {
            return SlotPosition(slot.SlotNum - 1);
        }

        /// <summary>
        /// Returns the stored table value for a 0-based index after the range check.
        /// </summary>
        public double SlotPosition(int slotNo)
        {
            ValidateSlotNo(slotNo);
            return m_slotLoadPosition[slotNo];
        }

        // Returns the slot positions of the cassette in mm.
        public string GetSlotPositionsInfo()
        {
            // Builds text such as "S1=10.00 S2=14.00 ... S24=102.00": positions in mm,
            // space-separated, with no space after the last entry.
            string anInfo = string.Empty;
            for (int i = 0; i < CassetteClass.NumSlots; i++)
            {
                anInfo += string.Format("S{0}={1:F2}{2}", i + 1, this.SlotPosition(i) * 1000, i < CassetteClass.NumSlots - 1 ? " " : string.Empty);
            }
            return anInfo;
        }

        /// <summary>
        /// Throws if not configured. Uninitialized is always allowed and is written to the cached
        /// Mode straight away. OpenLoop is allowed only from Hold or OpenLoop, Hold from anything
        /// except Uninitialized and Home, Home only from Uninitialized, OpenLoop or Hold, and Move
        /// only from Hold. MoveToSensor and any other mode are always allowed.
        /// </summary>
        private void CheckStateTransition(Lexicon.AutoLoader.Cassette.Modes newMode)
        {
            bool IsValidTransition = true;
            if (!this.m_IsConfigured)
                throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.ModeChangeWhenNotConfigured);
            switch (newMode)
            {
                case Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized:
                    this.Mode = Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized;
                    break;
                case Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop:
                    if (Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHold && Mode != Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop) IsValidTransition = false;
                    break;
                case Lexicon.AutoLoader.Cassette.Modes.ModeHold:
                    if (Mode == Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized || Mode == Lexicon.AutoLoader.Cassette.Modes.ModeHome) IsValidTransition = false;
                    break;
                case Lexicon.AutoLoader.Cassette.Modes.ModeHome:
                    if (Mode != Lexicon.AutoLoader.Cassette.Modes.ModeUninitialized && Mode != Lexicon.AutoLoader.Cassette.Modes.ModeOpenLoop && Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHold) IsValidTransition = false;
                    break;
                case Lexicon.AutoLoader.Cassette.Modes.ModeMove:
                    if (Mode != Lexicon.AutoLoader.Cassette.Modes.ModeHold) IsValidTransition = false;
                    break;
                case Lexicon.AutoLoader.Cassette.Modes.ModeMoveToSensor:
                    break;
                default:
                    IsValidTransition = true;
                    break;
            }
            if (!IsValidTransition) throw new ScannerException((int)Lexicon.AutoLoader.Cassette.Errs.IllegalModeChange, Mode, newMode);
        }

        /// <summary>
        /// Validates the transition against the cached mode, logs the mode's lexicon name, then
        /// sends it. Apart from ModeUninitialized, Mode changes only when the controller reports
        /// back.
        /// </summary>
        private void ChangeMode(Lexicon.AutoLoader.Cassette.Modes newMode)
        {
            CheckStateTransition(newMode);
            Logger.Instance.Log((int)Lexicon.AutoLoader.Cassette.Info.ChangeMode, m_Lex[(int)newMode].ParamName);
            Command aCmd = new Command((int)Lexicon.AutoLoader.Cassette.PC.PCMode);
            aCmd.AddParameter((int)Lexicon.AutoLoader.Cassette.Mode.Mode, (int)newMode);
            this.m_CmdManager.Send(aCmd);
        }

        /// <summary>
        /// Produces comma-separated lines for the parameters, the configured positions, calibration
        /// status with all 24 slot positions, and status values. Slot sensors print bit 0 first
        /// (slot 24) as X or -, grouped in fours: six groups for 24 bits.
        /// </summary>
        public override string ToString()
        {
            string anInfo = "";
            StringBuilder anOutputLog = new StringBuilder();
            anOutputLog.AppendLine(SU.Prepend("TrajectoryParams", this.TrajectoryParams.ToString()));
            anOutputLog.AppendLine(SU.Prepend("TrajectoryHomeParams", this.TrajectoryHomeParams.ToString()));
            anOutputLog.AppendLine(SU.Prepend("GeneralParams", this.GeneralParams.ToString()));
            anOutputLog.AppendLine(SU.Prepend("MoveParams", this.MoveParams.ToString()));
            
            foreach (int anKey in this.m_Positions.Keys)
                anOutputLog.AppendLine(String.Format("Positions,{0},{1}", m_Lex[anKey].ParamName, m_Positions[anKey].ToString()));
            
            anInfo = "CalibrationStatus, " + this.IsCalibrated.ToString() + "\r\n";
            for (int i = 1; i <= CassetteClass.NumSlots; i++)
            {
                double aPos = this.SlotPosition(i - 1); //get Encoder Calibration and Preset Position.
                anInfo += "Slot = " + i.ToString() + ", Position = " + aPos.ToString() + "\r\n";
            }
            anOutputLog.AppendLine(SU.Prepend("SlotPositionState", anInfo));
            anOutputLog.AppendLine("Status,Mode," + this.Mode.ToString());
            anOutputLog.AppendLine("Status,AuxiliarySubState," + this.AuxiliaryMode.ToString());
            anOutputLog.AppendLine("Status,LEDSubState," + this.LEDMode.ToString());
            anInfo = "";
            for (int i = 0; i < this.SlotSensors.Count; i++)
            {
                if (i % 4 == 0) anInfo += " ";
                anInfo += (this.SlotSensors.Get(i) ? "X" : "-");
            }
            anOutputLog.AppendLine("Status,SlotSensors," + anInfo.Trim());
            anOutputLog.AppendLine("Status,CurrentPosition," + this.CurrentPosition.ToString());
            anOutputLog.AppendLine("Status,LowMotionLimit," + this.LowMotionLimit.ToString());
            anOutputLog.AppendLine("Status,HighMotionLimit," + this.HighMotionLimit.ToString());
            anOutputLog.AppendLine("Status,MaxFollowingError," + this.MaxFollowingError.ToString());
            anOutputLog.AppendLine("Status,DSPExecError," + this.DSPExecError.ToString());
            anOutputLog.AppendLine("Status,HomeSensor," + (this.HomeSensor ? "On" : "Off"));
            
            // TrimEnd with an empty character array removes trailing whitespace, dropping the
            // final line break.
            return anOutputLog.ToString().TrimEnd(new char[] { });
        }
        #endregion

        #region Log Strings

        /// <summary>
        /// Registers the format strings for every cassette log code. Positions are logged
        /// multiplied by 1000, so the "{0:F2} mm" formats print millimetres.
        /// </summary>
        [ScannerMethodAttribute(LogMsgBuilder = true)]
        public static new void BuildLogMsgs()
        {
            LogMsg.LogScope anScope = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel anLevel = LogMsg.LogLevel.Debug;

            // Debug events
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.BeginMove, "Begin cassette move to target position '{0:F2}' mm."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.EndMove, "End cassette move."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.ChangeMode, "Placing cassette into mode '{0}'."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.BeginHome, "Begin cassette home."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.EndHome, "End cassette home."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.ReadBarcodes, "Read Barcodes: '{0}'."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.SlotPositions, "Slot Positions: '{0}'."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.DoorOpenDetectedWhenMove, "Detected the door is not at closed position.  Cassette will try to stop the moving around position '{0:F2}' mm."));
            LogMsgs.Add(new LogMsg(anLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Info.DoorOpenDetectedWhenHome, "Detected the door is not at closed position during Cassette homing."));

            // Error events
            LogMsg.LogLevel anErrorLevel = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.TargetPositionOutsideLimits, "Cassette move failed: Target position '{0:F2}' mm is outside motion limits"));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.InitializeBarcodeFailed, "Failure to initialize barcode reader."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.StartingSlotCalibrationFailed, "Failure to start cassette slot calibration."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.CalibrateSlotFailed, "Cassette slot calibration failed."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.GetSlotCalibrationDataFailed, "Get cassette slot calibration data failed.: Timed Out."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodTimedOut, "Cassette move failed: Method timed out."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.MoveMethodFailure, "Cassette move failed: Illegal change to mode {0}."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.HomeMethodFailure, "Cassette home failed: Illegal change to mode {0}."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.HomeMethodTimedOut, "Cassette home failed: Method timed out."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.BarcodeScanTimedOut, "Read barcodes failed: Method timed out."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.ModeChangeWhenNotConfigured, "Cassette mode change failed: Stage is not configured."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.IllegalModeChange, "Cassette mode change failed: Illegal transition requested from '{0}' to '{1}'."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.IllegalLEDModeChange, "Cassette LED mode change failed: Illegal transition requested from '{0}' to '{1}'."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.BarcodeReadFailure, "Cassette barcode read failed: Timed Out."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.GeneralParamsSetWhenInitialized, "Set general params failed: Mode != ModeUnitialized."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.UnknownPosition, "Get cassette position failed: Position '{0}' was not loaded from the configuration file."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.UninitializedSlotArray, "Cassette is not calibrated."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.SlotSensorsError, "Slot Sensors read error."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.InvalidSlotNumber, "Slot number is invalid."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.FailToFindLoadPosition, "Load position for slot {0} not found: BackTabSensor='{1}'; FrontTabSensor='{2}'."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.UnsafeLoaderPosition, "Loader arm is in cassette path."));
            LogMsgs.Add(new LogMsg(anErrorLevel, anScope, (int)Lexicon.AutoLoader.Cassette.Errs.DoorNotClosedDuringMotion, "Detected the door is not at closed position. Cassette stopped {0}."));
        }

        #endregion

        /// <summary>
        /// One decoded barcode read: the text up to the first zero word, and the position reported
        /// with it, where 0 marks the end of a scan.
        /// </summary>
        private class BarcodeData
        {
            public string Barcode { get; set; }
            public double Position { get; set; }
        }
    }
}
