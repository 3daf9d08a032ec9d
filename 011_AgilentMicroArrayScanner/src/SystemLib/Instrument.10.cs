using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.CommLib.AtomControllers;
using Agilent.MicroArrayScanner.UtilLib.LogMsg;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Status;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public partial class Instrument : InstrumentBase, IConfigurable
    {
        /// <summary>
        /// The PSD, position and signal lists are per-instance buffers that start empty.
        /// </summary>
        public CalibActivitiesParamsClass CAP = new CalibActivitiesParamsClass();
        private List<double> m_PSDLow = new List<double>();
        private List<double> m_PSDHigh = new List<double>();
        private List<double> m_ActualPosition = new List<double>();
        private List<double> m_TargetPosition = new List<double>();
        private List<double> m_FSPosition = new List<double>();
        private List<double> m_FFIndex = new List<double>();
        private List<double> m_CommandedPosition = new List<double>();
        private List<double> m_DriveSignal = new List<double>();
        private List<double> m_PSDLowScaled = new List<double>();
        private List<double> m_PSDHighScaled = new List<double>();
        private List<double> m_CombinedSignal = new List<double>();
        private List<double> m_FittedSignal = new List<double>();
        private List<double> m_ActualPSDPosition = new List<double>();
        private List<int> m_SubState = new List<int>();

        public ScanActivitiesParamsClass SAP = new ScanActivitiesParamsClass();
        protected ScannerTimeOut m_ScannerTimeOut = ScannerTimeOut.Instance;

        #region Hw Check-out params
        public CheckOutParamsClass COP = new CheckOutParamsClass();

        // Private method
        private void ConfigureCheckOutParams(Config cfg)
        {
            #region COP1 CODepthScanParams
            COP.CODepthScanParams.SlotNum = cfg.GetInt((int)ConfigKeys.CODepth_SlotNum);
            COP.CODepthScanParams.EdgeX = cfg.GetInt((int)ConfigKeys.CODepth_EdgeX);
            COP.CODepthScanParams.EdgeY = cfg.GetInt((int)ConfigKeys.CODepth_EdgeY);
            COP.CODepthScanParams.WidthSpec = cfg.GetDouble((int)ConfigKeys.CODepth_WidthSpecKey);
            COP.CODepthScanParams.ThicknessSpec = cfg.GetDouble((int)ConfigKeys.CODepth_ThicknessSpecKey);
            COP.CODepthScanParams.CutOffPercentage = cfg.GetDouble((int)ConfigKeys.CODepth_CutOffPercentageKey);
            COP.CODepthScanParams.FocusOffsetSpec = cfg.GetDouble((int)ConfigKeys.CODepth_FocusOffsetSpecKey);
            COP.CODepthScanParams.Protocol = cfg.GetString((int)ConfigKeys.CODepth_ProtocolNameKey);
            COP.CODepthScanParams.RedLaser = new LaserPowerClass();
            COP.CODepthScanParams.RedLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedDefaultPowerStrengthInUWKey);
            COP.CODepthScanParams.RedLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedLowerPowerLimitInUWKey);
            COP.CODepthScanParams.RedLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedUpperPowerLimitInUWKey);
            COP.CODepthScanParams.GreenLaser = new LaserPowerClass();
            COP.CODepthScanParams.GreenLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenDefaultPowerStrengthInUWKey);
            COP.CODepthScanParams.GreenLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenLowerPowerLimitInUWKey);
            COP.CODepthScanParams.GreenLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenUpperPowerLimitInUWKey);
            #endregion

            #region COP2 CODatumParams            
            COP.CODatumParams.SlotNum = cfg.GetInt((int)ConfigKeys.CODatumSlotNum);
            COP.CODatumParams.hStartRow = cfg.GetInt((int)ConfigKeys.CODatumHStartRow);
            COP.CODatumParams.vStartRow = cfg.GetInt((int)ConfigKeys.CODatumVStartRow);
            COP.CODatumParams.hEndRow = cfg.GetInt((int)ConfigKeys.CODatumHEndRow);
            COP.CODatumParams.vEndRow = cfg.GetInt((int)ConfigKeys.CODatumVEndRow);
            COP.CODatumParams.hStartCol = cfg.GetInt((int)ConfigKeys.CODatumHStartCol);
            COP.CODatumParams.vStartCol = cfg.GetInt((int)ConfigKeys.CODatumVStartCol);
            COP.CODatumParams.hEndCol = cfg.GetInt((int)ConfigKeys.CODatumHEndCol);
            COP.CODatumParams.vEndCol = cfg.GetInt((int)ConfigKeys.CODatumVEndCol);
            COP.CODatumParams.DatumTemplateSize = cfg.GetDouble((int)ConfigKeys.CODatumTemplateSize);
            COP.CODatumParams.DesiredDatumX = cfg.GetDouble((int)ConfigKeys.CODatumDesiredDatumX);
            COP.CODatumParams.DesiredDatumY = cfg.GetDouble((int)ConfigKeys.CODatumDesiredDatumY);
            COP.CODatumParams.DatumFeatureX = cfg.GetDouble((int)ConfigKeys.CODatumFeatureX);
            COP.CODatumParams.DatumFeatureY = cfg.GetDouble((int)ConfigKeys.CODatumFeatureY);
            COP.CODatumParams.GapX = cfg.GetDouble((int)ConfigKeys.CODatumHGap);
            COP.CODatumParams.GapY = cfg.GetDouble((int)ConfigKeys.CODatumVGap);
            COP.CODatumParams.DatumXOffsetSpec = cfg.GetDouble((int)ConfigKeys.CODatumXOffsetSpec);
            COP.CODatumParams.DatumYOffsetSpec = cfg.GetDouble((int)ConfigKeys.CODatumYOffsetSpec);
            COP.CODatumParams.RotationSpec = cfg.GetDouble((int)ConfigKeys.CODatumRotSpecKey);
            COP.CODatumParams.SkewSpec = cfg.GetDouble((int)ConfigKeys.CODatumSkewSpec);
            COP.CODatumParams.EvenOddShiftSpec = cfg.GetDouble((int)ConfigKeys.CODatumEvenOddShiftSpec);
            COP.CODatumParams.LaserOffsetSpec = cfg.GetDouble((int)ConfigKeys.CODatumLaserOffsetSpec);
            COP.CODatumParams.DesiredLaserOffsetX = cfg.GetDouble((int)ConfigKeys.CODatumLaserOffsetX);
            COP.CODatumParams.DesiredLaserOffsetY = cfg.GetDouble((int)ConfigKeys.CODatumLaserOffsetY);
            COP.CODatumParams.LeftProtocol = cfg.GetString((int)ConfigKeys.CODatum_LeftProtocolNameKey);
            COP.CODatumParams.RightProtocol = cfg.GetString((int)ConfigKeys.CODatum_RightProtocolNameKey);
            COP.CODatumParams.RedLaser = new LaserPowerClass();
            COP.CODatumParams.GreenLaser = new LaserPowerClass();
            COP.CODatumParams.RedLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedDefaultPowerStrengthInUWKey);
            COP.CODatumParams.RedLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedLowerPowerLimitInUWKey);
            COP.CODatumParams.RedLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedUpperPowerLimitInUWKey);
            COP.CODatumParams.GreenLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenDefaultPowerStrengthInUWKey);
            COP.CODatumParams.GreenLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenLowerPowerLimitInUWKey);
            COP.CODatumParams.GreenLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenUpperPowerLimitInUWKey);
            #endregion

            #region COP3
            COP.COUniformityParams.SlotNum = cfg.GetInt((int)ConfigKeys.COUniformity_SlotNum);
            COP.COUniformityParams.SizeX = cfg.GetDouble((int)ConfigKeys.COUniformity_SizeX);
            COP.COUniformityParams.SizeY = cfg.GetDouble((int)ConfigKeys.COUniformity_SizeY);
            COP.COUniformityParams.EdgeX = cfg.GetDouble((int)ConfigKeys.COUniformity_EdgeX);
            COP.COUniformityParams.EdgeY = cfg.GetDouble((int)ConfigKeys.COUniformity_EdgeY);
            COP.COUniformityParams.OutlierPercentage = cfg.GetDouble((int)ConfigKeys.COUniformity_OutlierPercnt);
            COP.COUniformityParams.GlobalSpec = cfg.GetDouble((int)ConfigKeys.COUniformity_GlobalP2PSpec);
            COP.COUniformityParams.LocalSpec = cfg.GetDouble((int)ConfigKeys.COUniformity_LocalP2PSpec);
            COP.COUniformityParams.Protocol = cfg.GetString((int)ConfigKeys.COUniformity_ProtocolKey);
            COP.COUniformityParams.RedLaser = new LaserPowerClass();
            COP.COUniformityParams.GreenLaser = new LaserPowerClass();
            COP.COUniformityParams.RedLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedDefaultPowerStrengthInUWKey);
            COP.COUniformityParams.RedLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedLowerPowerLimitInUWKey);
            COP.COUniformityParams.RedLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedUpperPowerLimitInUWKey);
            COP.COUniformityParams.GreenLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenDefaultPowerStrengthInUWKey);
            COP.COUniformityParams.GreenLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenLowerPowerLimitInUWKey);
            COP.COUniformityParams.GreenLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenUpperPowerLimitInUWKey);
            #endregion

            #region COP4
            COP.COLinearityJitterParams.Protocol = cfg.GetString((int)ConfigKeys.COLinearityJitter_ProtocolKey);
            COP.COLinearityJitterParams.SlotNum = cfg.GetInt((int)ConfigKeys.COLinearityJitter_SlotNum);
            COP.COLinearityJitterParams.vlSizeX = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_vlSizeX);
            COP.COLinearityJitterParams.vlSizeY = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_vlSizeY);
            COP.COLinearityJitterParams.vlStartX = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_vlStartX);
            COP.COLinearityJitterParams.vlStartY = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_vlStartY);
            COP.COLinearityJitterParams.hlSizeX = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_hlSizeX);
            COP.COLinearityJitterParams.hlSizeY = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_hlSizeY);
            COP.COLinearityJitterParams.hlStartX = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_hlStartX);
            COP.COLinearityJitterParams.hlStartY = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_hlStartY);
            COP.COLinearityJitterParams.LinearitySpec = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_LinearitySpec);
            COP.COLinearityJitterParams.HLSlopeRemovedSpec = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_HLSlopeRemovedSpec);
            COP.COLinearityJitterParams.JitterSpec = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_JitterSpec);
            COP.COLinearityJitterParams.BarSize = cfg.GetDouble((int)ConfigKeys.COLinearityJitter_BarSize);
            COP.COLinearityJitterParams.RedLaser = new LaserPowerClass();
            COP.COLinearityJitterParams.GreenLaser = new LaserPowerClass();
            COP.COLinearityJitterParams.RedLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedDefaultPowerStrengthInUWKey);
            COP.COLinearityJitterParams.RedLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedLowerPowerLimitInUWKey);
            COP.COLinearityJitterParams.RedLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerRedUpperPowerLimitInUWKey);
            COP.COLinearityJitterParams.GreenLaser.Default = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenDefaultPowerStrengthInUWKey);
            COP.COLinearityJitterParams.GreenLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenLowerPowerLimitInUWKey);
            COP.COLinearityJitterParams.GreenLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CircularLaserPowerGreenUpperPowerLimitInUWKey);
            #endregion

            #region COP5
            // The detection-limit test uses its own red and green power keys instead of the shared
            // circular-laser keys.
            COP.CODetLimParams.Protocol = cfg.GetString((int)ConfigKeys.CODetLim_ProtocolKey);
            COP.CODetLimParams.SlotNum = cfg.GetInt((int)ConfigKeys.CODetLim_SlotNum);
            COP.CODetLimParams.SizeX = cfg.GetDouble((int)ConfigKeys.CODetLim_SizeX);
            COP.CODetLimParams.SizeY = cfg.GetDouble((int)ConfigKeys.CODetLim_SizeY);
            COP.CODetLimParams.EdgeX = cfg.GetDouble((int)ConfigKeys.CODetLim_EdgeX);
            COP.CODetLimParams.EdgeY = cfg.GetDouble((int)ConfigKeys.CODetLim_EdgeY);
            COP.CODetLimParams.NSquaresY = cfg.GetInt((int)ConfigKeys.CODetLim_SquareNumY);
            COP.CODetLimParams.NSquaresX = cfg.GetInt((int)ConfigKeys.CODetLim_SquareNumX);
            COP.CODetLimParams.DetLimSpec = cfg.GetDouble((int)ConfigKeys.CODetLim_DetLimSpec);
            COP.CODetLimParams.RedLaser = new LaserPowerClass();
            COP.CODetLimParams.GreenLaser = new LaserPowerClass();
            COP.CODetLimParams.RedLaser.Default = cfg.GetDouble((int)ConfigKeys.CODetLim_StdPowerStrengthRed);
            COP.CODetLimParams.RedLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CODetLim_MinPowerStrengthRed);
            COP.CODetLimParams.RedLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CODetLim_MaxPowerStrengthRed);
            COP.CODetLimParams.GreenLaser.Default = cfg.GetDouble((int)ConfigKeys.CODetLim_StdPowerStrengthGreen);
            COP.CODetLimParams.GreenLaser.LowLimit = cfg.GetDouble((int)ConfigKeys.CODetLim_MinPowerStrengthGreen);
            COP.CODetLimParams.GreenLaser.HighLimit = cfg.GetDouble((int)ConfigKeys.CODetLim_MaxPowerStrengthGreen);
            #endregion
        }
        #endregion

        #region Public Interface
        public string Make { get; set; }
        public string Model { get; set; }
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            // Every assignment pushes the serial number into ScanClass, so it must be set before
            // scans use it. Configure sets it first for that reason.
            protected set
            {
                m_SerialNumber = value;
                ScanClass.UpadteScannerSN(m_SerialNumber);
            }
        }
        public bool IsDxModel
        {
            get
            {
                // A null or empty Model means a non-Dx instrument; otherwise the test is a
                // substring match on the Dx key.
                if (string.IsNullOrEmpty(Model)) return false;
                return Model.Contains(Globals.DxScannerModelKey);
            }
        }
        public int ScanSlotOverheadTime { get; protected set; }
        public string IpAddress { get; set; }

        /* CmdMgr */
        public ScannerLexicon Lex { get; protected set; }
        public CommandMgr CmdMgr { get; protected set; }
        public HWStatus HWStatus { get; protected set; }

        /* Sub-systems */
        public FastStageClass FastStage { get; protected set; }
        public SlowStageClass SlowStage { get; protected set; }
        public AutoFocusClass AutoFocus { get; protected set; }
        public CassetteClass Cassette { get; protected set; }
        public LoaderClass Loader { get; protected set; }
        public DoorClass Door { get; protected set; }
        public RedLaserClass RedLaser { get; protected set; }
        public GreenLaserClass GreenLaser { get; protected set; }

        public DAQClass DAQ { get; protected set; }
        public RedChannelClass RedChannel { get; protected set; }
        public GreenChannelClass GreenChannel { get; protected set; }
        public LineDataProcessorClass LineDataProcessor { get; protected set; }
        public ScanCollatorClass ScanCollator { get; protected set; }

        public ADCDCMClass ADCDCM { get; protected set; }
        public SDRamDCMClass SDRamDCM { get; protected set; }

        public DSPTraceClass DSPTrace { get; protected set; }
        public DSPInstrClass DSPInstr { get; protected set; }

        public SimClass Sim { get; protected set; }
        public StatusMonitorClass StatusMonitor { get; protected set; }

        public FtpUtilsClass FtpUtils { get; set; }
        public bool IsNoSlotForEject { get; set; }
        #endregion

        public Instrument()
        {
            Create();
        }

        /// <summary>
        /// Configure reads the scanner identity first, then the subsystems, then the shared timeout
        /// singleton, then the activity parameter groups. IsConfigured is set only after every step
        /// succeeds, so an exception leaves it false.
        /// </summary>
        public void Configure(Config cfg)
        {
            SerialNumber = cfg.GetString((int)ConfigKeys.ScannerSerialNumberKey);
            Make = cfg.GetString((int)ConfigKeys.ScannerMakeKey);
            Model = cfg.GetString((int)ConfigKeys.ScannerModelKey);
            ScanSlotOverheadTime = cfg.GetInt((int)ConfigKeys.ScanSlotOverheadTime);

            /* Sub-systems */
            FastStage.Configure(cfg);
            SlowStage.Configure(cfg);
            AutoFocus.Configure(cfg);
            Cassette.Configure(cfg);
            Loader.Configure(cfg);
            Door.Configure(cfg);
            RedLaser.Configure(cfg);
            GreenLaser.Configure(cfg);
            DSPTrace.Configure(cfg);
            DSPInstr.Configure(cfg);

            DAQ.Configure(cfg);
            RedChannel.Configure(cfg);
            GreenChannel.Configure(cfg);
            LineDataProcessor.Configure(cfg);
            ScanCollator.Configure(cfg);

            ADCDCM.Configure(cfg);
            SDRamDCM.Configure(cfg);

            StatusMonitor.Configure(cfg);

            ScannerTimeOut.Instance.Configure(cfg);
            ConfigureCalibAct(cfg);
            ConfigureInitAct(cfg);
            ConfigureAutoloaderAct(cfg);
            ConfigureScanAct(cfg);
            ConfigureCheckOutParams(cfg);
            IsConfigured = true;
            // This copies the overhead time into a static field, so the last configured
            // instrument's value applies to every scan protocol.
            ScanProtocolClass.ScanSlotOverheadTime = ScanSlotOverheadTime;
        }

        /// <summary>
        /// ConfigureEx queries the driver board, so it can only run after Connect. It re-configures
        /// auto focus from the board revision and from bit 1 of the Elmo status.
        /// </summary>
        public void ConfigureEx(Config cfg)
        {
            int hardwareRev = GetDriverBoardHWRevisionNum();
            bool IsTwoChannelsMachine = IsElmoBitSet(true, 1);
            AutoFocus.ConfigureEx(cfg, hardwareRev, IsTwoChannelsMachine);
        }

        public void Connect(string tcpIpAddr, int tcpIpPort)
        {
            try
            {
                CmdMgr.Init(tcpIpAddr, tcpIpPort);

                // update connection status
                IsConnected = true;

                Logger.Instance.UpdateSerialNumber(SerialNumber);
                Logger.Instance.Log(EventID.Instrument__ConnectedToTcpIpAddr, tcpIpAddr, tcpIpPort);
                Logger.Instance.Log(EventID.Instrument__InstrumentMakeModel, SerialNumber, Make, Model);
            }
            catch (Exception e)
            {
                // Any failure from CmdMgr.Init or from the log calls is wrapped with the
                // connect-failed event id.
                throw new ScannerException(EventID.Instrument__InstrumentConnectFailed, e);
            }
        }

        /// <summary>
        /// Registers this class's log message formats when log messages are built. Each format's
        /// placeholders must match the argument count passed to Logger.Log for that event id.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildInstrumentLogInfoTable()
        {
            // LogScope.All is used here for messages that need no narrower scope.
            LogScope logScopeIgnore = LogScope.All;

            LogLevel logLevel = LogLevel.Debug;

            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, EventID.Instrument__ConnectedToTcpIpAddr,
                "Instrument connected to IP address '{0}' port '{1}'."));
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, EventID.Instrument__InstrumentMakeModel,
                "Instrument Serial Number '{0}'; Make '{1}'; Model '{2}'."));
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, EventID.Instrument__SavedStateSnapshotToFile,
                "Saving instrument state snapshot to '{0}'."));
            // The PMT calibration messages also render a stack trace.
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, EventID.Instrument__ResetPMTCalibWarningFlag,
                "Reset {0} PMT calibration warning flag.", LogRendering.StackTrace));

            // Only the revision-number message is limited to the scanner I/O scope.
            LogMsgs.Add(new LogMsg(logLevel, LogScope.Scanner_IO, EventID.Instrument__RevisionNumber,
                "Instrument Driver Board HW revision number: {0}."));

            LogLevel logLevelError = LogLevel.Error;

            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, EventID.Instrument__InstrumentShutDownFailed,
                "Instrument shutdown failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, EventID.Instrument__LockSubSystemFailed,
                "Lock subsystem '{0}' failed: Subsystem not loaded"));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, EventID.Instrument__InstrumentConnectFailed,
                "Instrument connect failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, EventID.Instrument__SaveInstrumentSnapshotFailed,
                "Save instrument state snapshot '{0}' failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, EventID.Instrument__ResetPMTCalibFailed,
                "Reset PMT calibration error flag failed.", LogRendering.StackTrace));
        }

        public bool ShutDownInstrument()
        {
            try
            {
                // Subsystems are shut down only while both the command channel and the status
                // channel report no communication failure. Otherwise nothing is sent and the
                // method still returns true.
                if (!CommLayer.CommunicationFailure && !AtomHandler.StatusCommunicationFailure)
                {
                    ShutDownSubSystems();
                }
            }
            catch (Exception e)
            {
                throw new ScannerException(EventID.Instrument__InstrumentShutDownFailed, e);
            }
            // This returns true both when subsystems were shut down and when shutdown was skipped.
            // Failures surface only as a ScannerException.
            return true;
        }

        public bool ShutDownCommandManager()
        {
            try
            {
                CmdMgr.ShutDown();
                // IsConnected is cleared only after CmdMgr.ShutDown returns. If it throws, the
                // flag stays true and no connection callback fires.
                IsConnected = false;
            }
            catch (Exception e)
            {
                throw new ScannerException(EventID.Instrument__InstrumentShutDownFailed, e);
            }
            return true;
        }

        protected string m_SerialNumber = string.Empty;
        /// <summary>
        /// This maps a subsystem code to the full name on its Lexicon attribute. It returns an
        /// empty string when the enum has no field of that name, for example a combined flag value,
        /// or when the field has no attribute.
        /// </summary>
        public string GetFullName(SS actyByteCode)
        {
            // The lookup uses the enum's name text, so a value with no declared member returns an
            // empty string instead of throwing.
            FieldInfo fieldInfo = (typeof(SS)).GetField(actyByteCode.ToString());
            if (fieldInfo == null)
                return "";

            LexiconAttribute[] attribArray =
                fieldInfo.GetCustomAttributes(typeof(LexiconAttribute), false) as LexiconAttribute[];

            if (attribArray != null && attribArray.Length != 0)
                return attribArray[0].NameFull;
            return "";
        }

        public void InitSubSystems(bool IsInDiagMode)
        {
            AutoFocus.Init();
            FastStage.Init();
            SlowStage.Init();
            Cassette.Init();
            Loader.Init();
            Door.Init();
            // The door-position checks are set after Door.Init and turned off only in diagnostic
            // mode. For example, InitSubSystems(true) lets the loader and cassette move without
            // checking the door.
            Loader.NeedCheckDoorPosition = !IsInDiagMode;
            Cassette.NeedCheckDoorPosition = !IsInDiagMode;
            RedLaser.Init();
            GreenLaser.Init();
            DAQ.Init();
            RedChannel.Init();
            GreenChannel.Init();
            LineDataProcessor.Init();
            ScanCollator.Init();
            // On a simulator the SDRAM DCM is never initialized and neither DCM is calibrated.
            // ADCDCM.Init still runs in both modes.
            if (!IsSimulator)
            {
                SDRamDCM.Init();
            }
            ADCDCM.Init();
            DSPTrace.Init();
            DSPInstr.Init();
            // DCM calibration runs only after every subsystem, including both DSP objects, has
            // been initialized. Moving it earlier changes the state those Init calls see.
            if (!IsSimulator)
            {
                SDRamDCM.CalibrateDCM();
                ADCDCM.CalibrateDCM();
            }
            // In diagnostic mode the DAQ safety follows the configured Enable flag. In normal mode
            // it is always switched off, even when the configuration enables it.
            if (IsInDiagMode)
            {
                DAQ.SetSafety(DAQ.DAQSafetyParams.Enable);
            }
            else
            {
                DAQ.SetSafety(false);
            }
        }

        /// <summary>
        /// Locked subsystem ids are appended to the caller's list, which is not cleared first, so
        /// calling this twice duplicates the entries. Keys are subsystem ids stored as Int32 and
        /// cast back to SS.
        /// </summary>
        public void GetLockedSubSysIDList(ref List<SS> SubSysIDList)
        {
            foreach (Int32 key in SubSystemFactory.LoadedSubsystems.Keys)
            {
                if (SubSystemFactory.LoadedSubsystems[key].IsLocked)
                {
                    SubSysIDList.Add((SS)key);
                }
            }
        }

        public bool IsConnected
        {
            get { return m_IsConnected; }
            private set
            {
                // The callback fires only on an actual change, so setting the same value twice
                // notifies once. It runs on the thread that changed the state.
                if (m_IsConnected != value)
                {
                    m_IsConnected = value;
                    if (m_ConnectionCallback != null)
                        m_ConnectionCallback();
                }
            }
        }

        public bool AllBoardDetected
        {
            get { return m_AllBoardDetected; }
            private set
            {
                if (m_AllBoardDetected != value)
                    m_AllBoardDetected = value;
            }
        }

        public bool isDSPInitilialized
        {
            get { return m_isDSPInitialized; }
            private set
            {
                if (m_isDSPInitialized != value)
                    m_isDSPInitialized = value;
            }
        }

        public bool IsConfigured { get; private set; }

        public bool IsSimulator
        {
            get
            {
                // Any address containing the loopback text, or the serial number "Simulator",
                // selects simulator mode. This getter throws if IpAddress is still null, so
                // IpAddress must be set before InitSubSystems reads IsSimulator.
                return IpAddress.Contains("127.0.0.1") || SerialNumber == "Simulator";
            }
        }

        public bool HasPMTCalibWarnings
        {
            get
            {
                // Either channel's calibration error makes this true.
                return RedChannel.CalibrationError || GreenChannel.CalibrationError;
            }
        }

        public ScanCalibParamsClass CurScanCalibParams { get; set; }
        public int LastErrorByteCode { get; set; }

        /// <summary>
        /// Only one callback is held; registering again replaces the previous callback and returns
        /// a new event. The returned event is created unsignaled.
        /// </summary>
        public AutoResetEvent RegistConnectionUpdate(ConnectCallback callback)
        {
            m_ConnectionCallback = callback;
            m_ConnectionCallbackEvt = new AutoResetEvent(false);
            return m_ConnectionCallbackEvt;
        }

        /// <summary>
        /// This calls the UnsafeInit variant on every subsystem. Unlike InitSubSystems, it makes no
        /// simulator checks, runs no DCM calibration, sets no door checks and sets no DAQ safety.
        /// </summary>
        public void UnsafeInitSubSystems()
        {
            AutoFocus.UnsafeInit();
            FastStage.UnsafeInit();
            SlowStage.UnsafeInit();
            Cassette.UnsafeInit();
            Loader.UnsafeInit();
            Door.UnsafeInit();
            RedLaser.UnsafeInit();
            GreenLaser.UnsafeInit();
            DAQ.UnsafeInit();
            RedChannel.UnsafeInit();
            GreenChannel.UnsafeInit();
            LineDataProcessor.UnsafeInit();
            ScanCollator.UnsafeInit();
            ADCDCM.UnsafeInit();
            // Here SDRamDCM runs even on a simulator, unlike the normal init path.
            SDRamDCM.UnsafeInit();
            DSPTrace.UnsafeInit();
            DSPInstr.UnsafeInit();
        }

        public SubSystem GetSubSystem(SS subsysId)
        {
            return SubSystemFactory.Instance(subsysId);
        }
        
        /// <summary>
        /// The command sync state and the DSP error code share one lock, so reads and writes stay
        /// consistent across status threads.
        /// </summary>
        public CommandSync CmdSync
        {
            get { lock (m_StatusLock) { return m_CmdSync; } }
            private set { lock (m_StatusLock) { m_CmdSync = value; } }
        }

        public ErrorCodes DSPErrCode
        {
            get { lock (m_StatusLock) { return m_DSPErrCode; } }
            private set { lock (m_StatusLock) { m_DSPErrCode = value; } }
        }

        public delegate void ConnectCallback();
    }
}
