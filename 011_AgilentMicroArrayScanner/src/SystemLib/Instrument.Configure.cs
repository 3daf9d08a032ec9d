/*
 * Loads the scanner's configuration into the instrument object and runs its connection, subsystem
 * start-up and shutdown. Configure first reads the identity values from a Config. It then hands
 * the same Config to each subsystem, to the time-out object, to the activity parameter groups and
 * to the check-out parameters, and only then sets IsConfigured. Connect starts the command manager
 * over TCP and sets IsConnected, which fires any registered callback when the value changes.
 * InitSubSystems or UnsafeInitSubSystems then start the subsystems, and ShutDownInstrument and
 * ShutDownCommandManager stop them. The subsystem properties are used without null checks, so they
 * must be set before Configure or either init method runs.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using static Agilent.MicroArrayScanner.UtilLib.LogMsg;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Status;
using InstrInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Info;
using InstrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Errs;
using InstrIdent = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Identification;
using ActGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.General;
using COLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CheckOutParams;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public partial class Instrument : InstrumentBase, IConfigurable
    {
        /// <summary>
        /// Created with the instance, so calibration parameters are never null, even before
        /// Configure runs.
        /// </summary>
        public CalibActivitiesParamsClass CAP = new CalibActivitiesParamsClass();
        /// <summary>
        /// Per-signal sample buffers of doubles (one int list for sub-states); each one starts
        /// empty when the instance is built.
        /// </summary>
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

        /// <summary>
        /// Scan activity parameters, created with the instance so callers never see null.
        /// </summary>
        public ScanActivitiesParamsClass SAP = new ScanActivitiesParamsClass();
        /// <summary>
        /// Holds ScannerTimeOut.Instance from construction; Configure configures the object reached
        /// through that same Instance property.
        /// </summary>
        protected ScannerTimeOut m_ScannerTimeOut = ScannerTimeOut.Instance;

        #region Hw Check-out params
        /// <summary>
        /// Check-out parameter groups; ConfigureCheckOutParams fills them from the Config during
        /// Configure.
        /// </summary>
        public CheckOutParamsClass COP = new CheckOutParamsClass();

        // Private method
        private void ConfigureCheckOutParams(Config cfg)
        {
            #region COP1 CODepthScanParams
            // Each group gets its own lexicon keys for geometry and specs. Groups one to four
            // share the general laser-power keys, while the detection-limit group reads its own
            // laser keys.
            COP.CODepthScanParams.SlotNum = cfg.GetInt((int)COLex.CODepthScanParams.SlotNum);
            COP.CODepthScanParams.EdgeX = cfg.GetInt((int)COLex.CODepthScanParams.EdgeX);
            COP.CODepthScanParams.EdgeY = cfg.GetInt((int)COLex.CODepthScanParams.EdgeY);
            COP.CODepthScanParams.WidthSpec = cfg.GetDouble((int)COLex.CODepthScanParams.WidthSpec);
            COP.CODepthScanParams.ThicknessSpec = cfg.GetDouble((int)COLex.CODepthScanParams.ThicknessSpec);
            COP.CODepthScanParams.CutOffPercentage = cfg.GetDouble((int)COLex.CODepthScanParams.CutOffPercentage);
            COP.CODepthScanParams.FocusOffsetSpec = cfg.GetDouble((int)COLex.CODepthScanParams.FocusOffsetSpec);
            COP.CODepthScanParams.Protocol = cfg.GetString((int)COLex.CODepthScanParams.Protocol);
            // A new LaserPowerClass for each group means no two groups share a laser object, so
            // changing one group's limits leaves the others alone.
            COP.CODepthScanParams.RedLaser = new LaserPowerClass();
            // These are the COGeneralParams laser keys, so every group that uses them gets the
            // same default and limits.
            COP.CODepthScanParams.RedLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.rLaserDefault);
            COP.CODepthScanParams.RedLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserLowLimit);
            COP.CODepthScanParams.RedLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserHighLimit);
            COP.CODepthScanParams.GreenLaser = new LaserPowerClass();
            COP.CODepthScanParams.GreenLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.gLaserDefault);
            COP.CODepthScanParams.GreenLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserLowLimit);
            COP.CODepthScanParams.GreenLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserHighLimit);
            #endregion

            #region COP2 CODatumParams            
            // Datum check-out: the h and v row and column bounds give the start and end of the two
            // search areas, followed by template, gap and offset specs.
            COP.CODatumParams.SlotNum = cfg.GetInt((int)COLex.CODatumParams.SlotNum);
            COP.CODatumParams.hStartRow = cfg.GetInt((int)COLex.CODatumParams.hStartRow);
            COP.CODatumParams.vStartRow = cfg.GetInt((int)COLex.CODatumParams.vStartRow);
            COP.CODatumParams.hEndRow = cfg.GetInt((int)COLex.CODatumParams.hEndRow);
            COP.CODatumParams.vEndRow = cfg.GetInt((int)COLex.CODatumParams.vEndRow);
            COP.CODatumParams.hStartCol = cfg.GetInt((int)COLex.CODatumParams.hStartCol);
            COP.CODatumParams.vStartCol = cfg.GetInt((int)COLex.CODatumParams.vStartCol);
            COP.CODatumParams.hEndCol = cfg.GetInt((int)COLex.CODatumParams.hEndCol);
            COP.CODatumParams.vEndCol = cfg.GetInt((int)COLex.CODatumParams.vEndCol);
            COP.CODatumParams.DatumTemplateSize = cfg.GetDouble((int)COLex.CODatumParams.DatumTemplateSize);
            COP.CODatumParams.DesiredDatumX = cfg.GetDouble((int)COLex.CODatumParams.DesiredDatumX);
            COP.CODatumParams.DesiredDatumY = cfg.GetDouble((int)COLex.CODatumParams.DesiredDatumY);
            COP.CODatumParams.DatumFeatureX = cfg.GetDouble((int)COLex.CODatumParams.DatumFeatureX);
            COP.CODatumParams.DatumFeatureY = cfg.GetDouble((int)COLex.CODatumParams.DatumFeatureY);
            COP.CODatumParams.GapX = cfg.GetDouble((int)COLex.CODatumParams.GapX);
            COP.CODatumParams.GapY = cfg.GetDouble((int)COLex.CODatumParams.GapY);
            COP.CODatumParams.DatumXOffsetSpec = cfg.GetDouble((int)COLex.CODatumParams.DatumXOffsetSpec);
            COP.CODatumParams.DatumYOffsetSpec = cfg.GetDouble((int)COLex.CODatumParams.DatumYOffsetSpec);
            COP.CODatumParams.RotationSpec = cfg.GetDouble((int)COLex.CODatumParams.RotationSpec);
            COP.CODatumParams.SkewSpec = cfg.GetDouble((int)COLex.CODatumParams.SkewSpec);
            COP.CODatumParams.EvenOddShiftSpec = cfg.GetDouble((int)COLex.CODatumParams.EvenOddShiftSpec);
            COP.CODatumParams.LaserOffsetSpec = cfg.GetDouble((int)COLex.CODatumParams.LaserOffsetSpec);
            COP.CODatumParams.DesiredLaserOffsetX = cfg.GetDouble((int)COLex.CODatumParams.DesiredLaserOffsetX);
            COP.CODatumParams.DesiredLaserOffsetY = cfg.GetDouble((int)COLex.CODatumParams.DesiredLaserOffsetY);
            COP.CODatumParams.LeftProtocol = cfg.GetString((int)COLex.CODatumParams.LeftProtocol);
            COP.CODatumParams.RightProtocol = cfg.GetString((int)COLex.CODatumParams.RightProtocol);
            COP.CODatumParams.RedLaser = new LaserPowerClass();
            COP.CODatumParams.GreenLaser = new LaserPowerClass();
            COP.CODatumParams.RedLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.rLaserDefault);
            COP.CODatumParams.RedLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserLowLimit);
            COP.CODatumParams.RedLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserHighLimit);
            COP.CODatumParams.GreenLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.gLaserDefault);
            COP.CODatumParams.GreenLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserLowLimit);
            COP.CODatumParams.GreenLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserHighLimit);
            #endregion

            #region COP3
            // Uniformity check-out: slot, area size, edge margins, outlier percentage and the
            // global and local specs.
            COP.COUniformityParams.SlotNum = cfg.GetInt((int)COLex.COUniformityParams.SlotNum);
            COP.COUniformityParams.SizeX = cfg.GetDouble((int)COLex.COUniformityParams.SizeX);
            COP.COUniformityParams.SizeY = cfg.GetDouble((int)COLex.COUniformityParams.SizeY);
            COP.COUniformityParams.EdgeX = cfg.GetDouble((int)COLex.COUniformityParams.EdgeX);
            COP.COUniformityParams.EdgeY = cfg.GetDouble((int)COLex.COUniformityParams.EdgeY);
            COP.COUniformityParams.OutlierPercentage = cfg.GetDouble((int)COLex.COUniformityParams.OutlierPercentage);
            COP.COUniformityParams.GlobalSpec = cfg.GetDouble((int)COLex.COUniformityParams.GlobalSpec);
            COP.COUniformityParams.LocalSpec = cfg.GetDouble((int)COLex.COUniformityParams.LocalSpec);
            COP.COUniformityParams.Protocol = cfg.GetString((int)COLex.COUniformityParams.Protocol);
            COP.COUniformityParams.RedLaser = new LaserPowerClass();
            COP.COUniformityParams.GreenLaser = new LaserPowerClass();
            COP.COUniformityParams.RedLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.rLaserDefault);
            COP.COUniformityParams.RedLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserLowLimit);
            COP.COUniformityParams.RedLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserHighLimit);
            COP.COUniformityParams.GreenLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.gLaserDefault);
            COP.COUniformityParams.GreenLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserLowLimit);
            COP.COUniformityParams.GreenLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserHighLimit);
            #endregion

            #region COP4
            // Linearity/jitter check-out: the vl* and hl* values give start and size for two
            // separate regions, plus linearity, slope-removed, jitter and bar-size values.
            COP.COLinearityJitterParams.Protocol = cfg.GetString((int)COLex.COLinearityJitterParams.Protocol);
            COP.COLinearityJitterParams.SlotNum = cfg.GetInt((int)COLex.COLinearityJitterParams.SlotNum);
            COP.COLinearityJitterParams.vlSizeX = cfg.GetDouble((int)COLex.COLinearityJitterParams.vlSizeX);
            COP.COLinearityJitterParams.vlSizeY = cfg.GetDouble((int)COLex.COLinearityJitterParams.vlSizeY);
            COP.COLinearityJitterParams.vlStartX = cfg.GetDouble((int)COLex.COLinearityJitterParams.vlStartX);
            COP.COLinearityJitterParams.vlStartY = cfg.GetDouble((int)COLex.COLinearityJitterParams.vlStartY);
            COP.COLinearityJitterParams.hlSizeX = cfg.GetDouble((int)COLex.COLinearityJitterParams.hlSizeX);
            COP.COLinearityJitterParams.hlSizeY = cfg.GetDouble((int)COLex.COLinearityJitterParams.hlSizeY);
            COP.COLinearityJitterParams.hlStartX = cfg.GetDouble((int)COLex.COLinearityJitterParams.hlStartX);
            COP.COLinearityJitterParams.hlStartY = cfg.GetDouble((int)COLex.COLinearityJitterParams.hlStartY);
            COP.COLinearityJitterParams.LinearitySpec = cfg.GetDouble((int)COLex.COLinearityJitterParams.LinearitySpec);
            COP.COLinearityJitterParams.HLSlopeRemovedSpec = cfg.GetDouble((int)COLex.COLinearityJitterParams.HLSlopeRemovedSpec);
            COP.COLinearityJitterParams.JitterSpec = cfg.GetDouble((int)COLex.COLinearityJitterParams.JitterSpec);
            COP.COLinearityJitterParams.BarSize = cfg.GetDouble((int)COLex.COLinearityJitterParams.BarSize);
            COP.COLinearityJitterParams.RedLaser = new LaserPowerClass();
            COP.COLinearityJitterParams.GreenLaser = new LaserPowerClass();
            COP.COLinearityJitterParams.RedLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.rLaserDefault);
            COP.COLinearityJitterParams.RedLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserLowLimit);
            COP.COLinearityJitterParams.RedLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.rLaserHighLimit);
            COP.COLinearityJitterParams.GreenLaser.Default = cfg.GetDouble((int)COLex.COGeneralParams.gLaserDefault);
            COP.COLinearityJitterParams.GreenLaser.LowLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserLowLimit);
            COP.COLinearityJitterParams.GreenLaser.HighLimit = cfg.GetDouble((int)COLex.COGeneralParams.gLaserHighLimit);
            #endregion

            #region COP5
            // Detection-limit check-out. Each read here is independent of the others, so reading
            // NSquaresY before NSquaresX has no effect.
            COP.CODetLimParams.Protocol = cfg.GetString((int)COLex.CODetLimParams.Protocol);
            COP.CODetLimParams.SlotNum = cfg.GetInt((int)COLex.CODetLimParams.SlotNum);
            COP.CODetLimParams.SizeX = cfg.GetDouble((int)COLex.CODetLimParams.SizeX);
            COP.CODetLimParams.SizeY = cfg.GetDouble((int)COLex.CODetLimParams.SizeY);
            COP.CODetLimParams.EdgeX = cfg.GetDouble((int)COLex.CODetLimParams.EdgeX);
            COP.CODetLimParams.EdgeY = cfg.GetDouble((int)COLex.CODetLimParams.EdgeY);
            COP.CODetLimParams.NSquaresY = cfg.GetInt((int)COLex.CODetLimParams.NSquaresY);
            COP.CODetLimParams.NSquaresX = cfg.GetInt((int)COLex.CODetLimParams.NSquaresX);
            COP.CODetLimParams.DetLimSpec = cfg.GetDouble((int)COLex.CODetLimParams.DetLimSpec);
            COP.CODetLimParams.RedLaser = new LaserPowerClass();
            COP.CODetLimParams.GreenLaser = new LaserPowerClass();
            // Only this group reads laser power from its own CODetLimParams keys, so its limits
            // can differ from the shared general values.
            COP.CODetLimParams.RedLaser.Default = cfg.GetDouble((int)COLex.CODetLimParams.rLaserDefault);
            COP.CODetLimParams.RedLaser.LowLimit = cfg.GetDouble((int)COLex.CODetLimParams.rLaserLowLimit);
            COP.CODetLimParams.RedLaser.HighLimit = cfg.GetDouble((int)COLex.CODetLimParams.rLaserHighLimit);
            COP.CODetLimParams.GreenLaser.Default = cfg.GetDouble((int)COLex.CODetLimParams.gLaserDefault);
            COP.CODetLimParams.GreenLaser.LowLimit = cfg.GetDouble((int)COLex.CODetLimParams.gLaserLowLimit);
            COP.CODetLimParams.GreenLaser.HighLimit = cfg.GetDouble((int)COLex.CODetLimParams.gLaserHighLimit);
            #endregion
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Make and Model are set by Configure and stay null until it runs; IsDxModel and the
        /// connect log depend on them.
        /// </summary>
        public string Make { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Backed by m_SerialNumber, which starts empty. Every assignment, including the one in
        /// Configure, also passes the new value to ScanClass.UpadteScannerSN.
        /// </summary>
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            protected set
            {
                m_SerialNumber = value;
                ScanClass.UpadteScannerSN(m_SerialNumber);
            }
        }
        /// <summary>
        /// Returns false for a null or empty Model; otherwise it does a case-sensitive substring
        /// test of Model against Globals.DxScannerModelKey.
        /// </summary>
        public bool IsDxModel
        {
            get
            {
                if (string.IsNullOrEmpty(Model)) return false;
                return Model.Contains(Globals.DxScannerModelKey);
            }
        }
        /// <summary>
        /// Read in Configure, then copied to the static ScanProtocolClass.ScanSlotOverheadTime, so
        /// the last configured instrument's value is the one used there.
        /// </summary>
        public int ScanSlotOverheadTime { get; protected set; }
        /// <summary>
        /// Set by Connect before the command manager starts; IsSimulator reads it without a null
        /// check.
        /// </summary>
        public string IpAddress { get; set; }

        /* CmdMgr */
        public ScannerLexicon Lex { get; protected set; }
        /// <summary>
        /// Started by Connect and stopped by ShutDownCommandManager.
        /// </summary>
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

        /// <summary>
        /// Acquisition-side subsystems; Configure configures them after the motion, laser and DSP
        /// subsystems, and InitSubSystems initializes them after the lasers.
        /// </summary>
        public DAQClass DAQ { get; protected set; }
        public RedChannelClass RedChannel { get; protected set; }
        public GreenChannelClass GreenChannel { get; protected set; }
        public LineDataProcessorClass LineDataProcessor { get; protected set; }
        public ScanCollatorClass ScanCollator { get; protected set; }

        /// <summary>
        /// On a simulator, InitSubSystems skips SDRamDCM.Init and both CalibrateDCM calls, while
        /// ADCDCM.Init still runs.
        /// </summary>
        public ADCDCMClass ADCDCM { get; protected set; }
        public SDRamDCMClass SDRamDCM { get; protected set; }

        public DSPTraceClass DSPTrace { get; protected set; }
        public DSPInstrClass DSPInstr { get; protected set; }

        public SimClass Sim { get; protected set; }
        /// <summary>
        /// Configured in Configure, but neither InitSubSystems nor UnsafeInitSubSystems calls it.
        /// </summary>
        public StatusMonitorClass StatusMonitor { get; protected set; }

        public FtpUtilsClass FtpUtils { get; set; }
        public bool IsNoSlotForEject { get; set; }
        #endregion

        /// <summary>
        /// Calls Create, which runs before any Configure or Connect call on the new instance.
        /// </summary>
        public Instrument()
        {
            Create();
        }

        /// <summary>
        /// Identity is read first, then subsystems, time-outs, activity groups and check-out
        /// parameters. If any step throws, IsConfigured keeps its previous value and
        /// ScanProtocolClass is not updated.
        /// </summary>
        public void Configure(Config cfg)
        {
            // Assigning through the property also pushes the serial number to ScanClass.
            SerialNumber = cfg.GetString((int)InstrIdent.SerialNumber);
            Make = cfg.GetString((int)InstrIdent.ScannerMake);
            Model = cfg.GetString((int)InstrIdent.ScannerModel);
            ScanSlotOverheadTime = cfg.GetInt((int)ActGeneral.Nominals.ScanSlotOverheadTime);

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

            // Uses the singleton directly; this is the same Instance that m_ScannerTimeOut
            // captured.
            ScannerTimeOut.Instance.Configure(cfg);
            ConfigureCalibAct(cfg);
            ConfigureInitAct(cfg);
            ConfigureAutoloaderAct(cfg);
            ConfigureScanAct(cfg);
            ConfigureCheckOutParams(cfg);
            // Set only after every configure step has returned without an exception.
            IsConfigured = true;
            ScanProtocolClass.ScanSlotOverheadTime = ScanSlotOverheadTime;
        }

        /// <summary>
        /// Unlike Configure, this gets two inputs at call time from this class's own methods: the
        /// driver board revision and IsElmoBitSet(true, 1). It then passes both with the Config to
        /// AutoFocus.ConfigureEx.
        /// </summary>
        public void ConfigureEx(Config cfg)
        {
            int hardwareRev = GetDriverBoardHWRevisionNum();
            bool IsTwoChannelsMachine = IsElmoBitSet(true, 1);
            AutoFocus.ConfigureEx(cfg, hardwareRev, IsTwoChannelsMachine);
        }

        /// <summary>
        /// IpAddress is stored before CmdMgr.Init, so it keeps the new address even if Init throws.
        /// IsConnected turns true only after Init returns. Any exception, including one from the
        /// logging calls, is rethrown as a ScannerException with ConnectFailed and the original as
        /// its inner exception.
        /// </summary>
        public void Connect(string tcpIpAddr, int tcpIpPort)
        {
            try
            {
                IpAddress = tcpIpAddr;
                CmdMgr.Init(tcpIpAddr, tcpIpPort);

                // update connection status
                IsConnected = true;

                // The identity log uses SerialNumber, Make and Model; before Configure runs these
                // are empty or null.
                Logger.Instance.UpdateSerialNumber(SerialNumber);
                Logger.Instance.Log((int)InstrInfo.ConnectedToInstrument, tcpIpAddr, tcpIpPort);
                Logger.Instance.Log((int)InstrInfo.InstrumentIdentity, SerialNumber, Make, Model);
            }
            catch (Exception e)
            {
                throw new ScannerException((int)InstrErrs.ConnectFailed, e);
            }
        }

        /// <summary>
        /// Adds each instrument message template to LogMsgs under its lexicon id; Logger.Log later
        /// fills the {n} placeholders, e.g. ConnectedToInstrument gets tcpIpAddr and tcpIpPort from
        /// Connect.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildInstrumentLogInfoTable()
        {
            // Despite the variable's name, it holds LogScope.Instrument, the scope used for every
            // message here except the driver board revision.
            LogScope logScopeIgnore = LogScope.Instrument;

            LogLevel logLevel = LogLevel.Debug;

            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, (int)InstrInfo.ConnectedToInstrument,
                "Instrument connected to IP address '{0}' port '{1}'."));
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, (int)InstrInfo.InstrumentIdentity,
                "Instrument Serial Number '{0}'; Make '{1}'; Model '{2}'."));
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, (int)InstrInfo.SaveStateSnapshot,
                "Saving instrument state snapshot to '{0}'."));
            // Like ResetPMTCalibErrFlagFailed below, this message also passes LogRendering.SysLog;
            // the other messages here do not.
            LogMsgs.Add(new LogMsg(logLevel, logScopeIgnore, (int)InstrInfo.ResetPMTCalibErrFlag,
                "Reset {0} PMT calibration warning flag.", LogRendering.SysLog));

            // The only message registered under LogScope.Comm rather than the instrument scope.
            LogMsgs.Add(new LogMsg(logLevel, LogScope.Comm, (int)InstrInfo.DriverBoardHWRevInfo,
                "Instrument Driver Board HW revision number: {0}."));

            // Error-level templates; Connect and both shutdown methods use ConnectFailed and
            // ShutDownFailed.
            LogLevel logLevelError = LogLevel.Error;

            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, (int)InstrErrs.ShutDownFailed,
                "Instrument shutdown failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, (int)InstrErrs.LockUnloadedSubSysFailed,
                "Lock subsystem '{0}' failed: Subsystem not loaded"));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, (int)InstrErrs.ConnectFailed,
                "Instrument connect failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, (int)InstrErrs.SaveStateSnapshotFailed,
                "Save instrument state snapshot '{0}' failed."));
            LogMsgs.Add(new LogMsg(logLevelError, logScopeIgnore, (int)InstrErrs.ResetPMTCalibErrFlagFailed,
                "Reset PMT calibration error flag failed.", LogRendering.SysLog));
        }

        /// <summary>
        /// Skips subsystem shutdown when either the comm layer or the status handler reports a
        /// communication failure, and still returns true. It either returns true or throws
        /// ShutDownFailed.
        /// </summary>
        public bool ShutDownInstrument()
        {
            try
            {
                if (!CommLayer.CommunicationFailure && !AtomHandler.StatusCommunicationFailure)
                {
                    ShutDownSubSystems();
                }
            }
            catch (Exception e)
            {
                throw new ScannerException((int)InstrErrs.ShutDownFailed, e);
            }
            return true;
        }

        /// <summary>
        /// IsConnected turns false only when CmdMgr.ShutDown returns normally; that change fires
        /// the registered connection callback.
        /// </summary>
        public bool ShutDownCommandManager()
        {
            try
            {
                CmdMgr.ShutDown();
                IsConnected = false;
            }
            catch (Exception e)
            {
                throw new ScannerException((int)InstrErrs.ShutDownFailed, e);
            }
            return true;
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the serial number comparison in
        /// IsSimulator and the logging in Connect get a string before Configure.
        /// </summary>
        protected string m_SerialNumber = string.Empty;
        /// <summary>
        /// Looks up the enum member by its name through reflection. A value with no named member
        /// gives a numeric ToString and no field, so the method returns an empty string. The same
        /// happens when the member has no LexiconAttribute; otherwise the first attribute's
        /// NameFull is returned.
        /// </summary>
        public string GetFullName(SS actyByteCode)
        {
            FieldInfo fieldInfo = (typeof(SS)).GetField(actyByteCode.ToString());
            if (fieldInfo == null)
                return "";

            LexiconAttribute[] attribArray =
                fieldInfo.GetCustomAttributes(typeof(LexiconAttribute), false) as LexiconAttribute[];

            if (attribArray != null && attribArray.Length != 0)
                return attribArray[0].NameFull;
            return "";
        }

        /// <summary>
        /// Motion, cassette, loader and door subsystems start first, then lasers, acquisition and
        /// DSP. DCM calibration runs only after both DSP subsystems are initialized and never on a
        /// simulator. IsSimulator reads IpAddress, so Connect must have set it first.
        /// </summary>
        public void InitSubSystems(bool IsInDiagMode)
        {
            AutoFocus.Init();
            FastStage.Init();
            SlowStage.Init();
            Cassette.Init();
            Loader.Init();
            Door.Init();
            // Door-position checks for the loader and cassette are turned off in diagnostic mode
            // and on otherwise; they are set after Door.Init.
            Loader.NeedCheckDoorPosition = !IsInDiagMode;
            Cassette.NeedCheckDoorPosition = !IsInDiagMode;
            RedLaser.Init();
            GreenLaser.Init();
            DAQ.Init();
            RedChannel.Init();
            GreenChannel.Init();
            LineDataProcessor.Init();
            ScanCollator.Init();
            if (!IsSimulator)
            {
                SDRamDCM.Init();
            }
            ADCDCM.Init();
            DSPTrace.Init();
            DSPInstr.Init();
            if (!IsSimulator)
            {
                SDRamDCM.CalibrateDCM();
                ADCDCM.CalibrateDCM();
            }
            // Diagnostic mode applies the configured DAQSafetyParams.Enable; normal mode always
            // passes false to SetSafety.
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
        /// Appends the ids of locked loaded subsystems to the caller's list without clearing it
        /// first, so ids already in the list are kept and can appear twice.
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

        /// <summary>
        /// The callback fires only on a real change; setting the current value again does nothing,
        /// and with no callback registered only the field changes.
        /// </summary>
        public bool IsConnected
        {
            get { return m_IsConnected; }
            private set
            {
                if (m_IsConnected != value)
                {
                    m_IsConnected = value;
                    if (m_ConnectionCallback != null)
                        m_ConnectionCallback();
                }
            }
        }

        /// <summary>
        /// Private setter, so only this class can change it; outside code can only read it.
        /// </summary>
        public bool AllBoardDetected
        {
            get { return m_AllBoardDetected; }
            private set
            {
                if (m_AllBoardDetected != value)
                    m_AllBoardDetected = value;
            }
        }

        /// <summary>
        /// Read-only outside this class; the setter writes m_isDSPInitialized.
        /// </summary>
        public bool isDSPInitilialized
        {
            get { return m_isDSPInitialized; }
            private set
            {
                if (m_isDSPInitialized != value)
                    m_isDSPInitialized = value;
            }
        }

        /// <summary>
        /// Set only at the end of a Configure call that completes.
        /// </summary>
        public bool IsConfigured { get; private set; }

        public bool IsSimulator
        {
            get
            {
                return IpAddress.Contains("127.0.0.1") || SerialNumber == "Simulator";
            }
        }

        /// <summary>
        /// True if either channel reports a calibration error.
        /// </summary>
        public bool HasPMTCalibWarnings
        {
            get
            {
                return RedChannel.CalibrationError || GreenChannel.CalibrationError;
            }
        }

        public ScanCalibParamsClass CurScanCalibParams { get; set; }
        public int LastErrorByteCode { get; set; }

        /// <summary>
        /// Only one callback is held, so each call replaces the previous one. Each call also
        /// creates and returns a new, unsignaled AutoResetEvent.
        /// </summary>
        public AutoResetEvent RegistConnectionUpdate(ConnectCallback callback)
        {
            m_ConnectionCallback = callback;
            m_ConnectionCallbackEvt = new AutoResetEvent(false);
            return m_ConnectionCallbackEvt;
        }

        /// <summary>
        /// Calls UnsafeInit on the subsystems in a fixed order. It has no simulator branch, DCM
        /// calibration, door-check flags or DAQ safety setting, and it includes SDRamDCM even on a
        /// simulator.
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
            SDRamDCM.UnsafeInit();
            DSPTrace.UnsafeInit();
            DSPInstr.UnsafeInit();
        }

        /// <summary>
        /// Passes the id to SubSystemFactory.Instance.
        /// </summary>
        public SubSystem GetSubSystem(SS subsysId)
        {
            return SubSystemFactory.Instance(subsysId);
        }
        
        /// <summary>
        /// Reads and writes go through m_StatusLock, the same lock used by DSPErrCode, so the two
        /// never change at the same moment.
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

        /// <summary>
        /// Has no parameters; IsConnected calls it when the connection state flips.
        /// </summary>
        public delegate void ConnectCallback();
    }
}
