/*
 * Loads the host, scan and instrument configuration, links slide barcodes to scan protocols, and
 * runs the scanner's workflows on three background state-machine threads. The main thread
 * connects, initializes and warms up the instrument. It then serves, one request per poll, door
 * moves, stop requests, queued slot scans and the laser idle time-out. Each scanned slide goes
 * through a locked queue to the collate thread, which collates it and submits it. The error thread
 * checks temperatures and fan speeds once a second against limits that ConfigureInstrument reads,
 * so configuration loading and ConfigureInstrument come before StartSMProc, and LoadScanConfig
 * before any barcode or protocol lookup.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;
using ErrorStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Error.States;
using CassetteStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Cassette.States;
using ScanStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Scan.States;
using CollateStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Collate.States;
using MgrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Errs;
using MgrInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Info;
using MgrWarnings = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Warnings;
using StateErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo.Errs;
using StateInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo.Info;
using SafetyLimits = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits;
using UsageParams = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.UsageTracking.UsageParams;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using LEDStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates;
using AppCfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;
using Monitor = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor;
using Tachometers = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Status.Tachometers;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// The scanner manager: owns the instrument, the configuration and scan configuration data, the
    /// slots and the running workflows, and drives the scanner through its state machines - the
    /// main (system) machine with the cassette and scan machines, the collate machine and the
    /// error (safety monitor) machine. Every screen, script and hardware test reaches the scanner
    /// through it.
    /// </summary>
    public class ScannerMgrClass : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Shared by all instances; NextWorkerThreadID increments it atomically, so the first id
        /// handed out is 1.
        /// </summary>
        private static int m_NextWorkerThreadID = 0;

        /// <summary>
        /// Created once in the constructor and never replaced; the hardware properties, safety
        /// readings and workflows here reach the scanner through it.
        /// </summary>
        private readonly Instrument m_Instrument;
        /// <summary>
        /// Registry of named workflows behind AddWorkflow, RemoveWorkflow and HasWorkflow, and the
        /// set that IsAnyWfRunning and KillAllWorkFlowThreads walk.
        /// </summary>
        private readonly WfManager m_WfManager;
        /// <summary>
        /// Cached license. HasHiResLicense reads it again when the serial number or the license
        /// file's write time no longer matches, and ConfigureInstrument clears it.
        /// </summary>
        private ScannerLicense m_License;
        /// <summary>
        /// Last write time (UTC) of the license file when m_License was read; MinValue stands for a
        /// missing file.
        /// </summary>
        private DateTime m_LicenseStamp;

        // State machines
        private readonly object m_SMLock = new object();
        /// <summary>
        /// The three machine threads, created together by StartSMProc under m_SMLock;
        /// StateMachineExitStatus and OnExit check whether they are alive.
        /// </summary>
        private Thread m_MainSMThread;
        private Thread m_CollateSMThread;
        private Thread m_ErrorSMThread;
        /// <summary>
        /// Set by OnExit and polled by every machine loop, so one Set ends all three threads;
        /// StartSMProc resets it before it starts fresh threads.
        /// </summary>
        private readonly ManualResetEvent m_ExitSMEvt = new ManualResetEvent(false);
        /// <summary>
        /// The state StartUpSequence begins from; each StartSMProc call overwrites it, also for a
        /// restart of a running machine.
        /// </summary>
        private SystemStates m_StartState;
        /// <summary>
        /// Set when StartSMProc is called while the main thread is alive; the main loop clears it
        /// and runs StartUpSequence again from m_StartState.
        /// </summary>
        private bool m_RestartRequested;
        /// <summary>
        /// Becomes true only after UpdateInstrReadWriteConfig succeeded; in diagnostic mode
        /// StartUpSequence stops in Diagnostic until it is set.
        /// </summary>
        private bool m_InstrReadWriteConfigLoaded;
        /// <summary>
        /// Backing fields of the state properties; write them through the properties so each change
        /// is logged and raised as PropertyChanged.
        /// </summary>
        private SystemStates m_MainState = SystemStates.StartUp;
        private ErrorStates m_ErrorState = ErrorStates.Idle;
        private CassetteStates m_CassetteState = CassetteStates.Idle;
        private ScanStates m_ScanState = ScanStates.Idle;
        private CollateStates m_CollateState = CollateStates.Idle;
        /// <summary>
        /// Hand-off from the main thread (ScanQueueStep enqueues) to the collate thread
        /// (CollateSMProc dequeues); every access locks the queue object itself.
        /// </summary>
        private readonly Queue<ScanClass> m_CollateQueue = new Queue<ScanClass>();

        // User requests and run-time flags
        private volatile bool m_StopImmediate;
        /// <summary>
        /// Set by DoorClick from another thread and cleared by the main loop before it acts, so
        /// several clicks between two polls give a single door move.
        /// </summary>
        private volatile bool m_DoorRequest;
        /// <summary>
        /// The scan workflow running now, so StopImmediateClick and OnExit can set its abort event
        /// from other threads; null between scans.
        /// </summary>
        private ScanSlideWf m_CurScanSlideWf;
        /// <summary>
        /// Reset after every scan pass, door move and start-up; LaserSMStep measures the idle
        /// time-out from it.
        /// </summary>
        private DateTime m_LastActivityTime = DateTime.Now;
        /// <summary>
        /// Start of the current laser-on interval; MinValue means no interval is open, and then
        /// UpdateLaserUsage adds nothing.
        /// </summary>
        private DateTime m_LasersOnSince = DateTime.MinValue;

        // Safety monitor messages already given (so each is logged once per occurrence)
        private readonly Dictionary<string, string> m_SafetyStatus = new Dictionary<string, string>();

        /// <summary>
        /// Idle time (s) after which the lasers are switched off; 0 or less keeps them on.
        /// </summary>
        public int m_LaserOffTimeout = 0;
        /// <summary>
        /// Set by the user to switch the lasers on again after they were switched off.
        /// </summary>
        public bool m_bSwitchOnLasersManually = false;
        #endregion

        #region Construction
        /// <summary>
        /// Creates the instrument and the managers. The configuration is loaded later (Configure,
        /// LoadScanConfig, ...), and the state machines start with StartSMProc.
        /// </summary>
        public ScannerMgrClass(bool isInDiagMode)
        {
            // Fixed for the life of the manager; StartUpSequence, ScanQueueStep and LaserSMStep
            // choose Diagnostic instead of Idle from it.
            IsInDiagMode = isInDiagMode;
            m_Instrument = new Instrument();
            m_WfManager = new WfManager();
            SlotMgr = new SlotMgrClass();
            // Each slot is subscribed here, so a change of its ScanProtocol can move it between
            // ready and no-protocol through OnSlotPropertyChanged.
            foreach (SlotClass slot in SlotMgr.Slots)
            {
                slot.PropertyChanged += OnSlotPropertyChanged;
            }
            BarcodeInfoMgr = new BarcodeInfoList();
            // Built last, so the manager it receives already has its instrument, slot and barcode
            // managers.
            StatusInfoMgr = new StatusInfoMgrClass(this);
        }

        /// <summary>
        /// Runs every static method marked [ScannerMethod(LogMsgBuilder = true)] in the scanner
        /// libraries, which fills the log message table, then gives the messages shown to the
        /// user their localized texts.
        /// </summary>
        public static void BuildAllLogMsgs()
        {
            // Only these assembly names are tried. A name whose file is missing is skipped, so the
            // messages of the other libraries are still built.
            string[] libNames = { "UtilLib", "LogLib", "CommLib", "DataProcLib", "ExtDataLib", "SubSysLib", "SystemLib", "UILib" };
            foreach (string libName in libNames)
            {
                Assembly lib;
                try
                {
                    lib = AppDomain.CurrentDomain.Load(libName);
                }
                catch (FileNotFoundException)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    // Types of one assembly; a partial load failure still gives the array of the
                    // types that did load.
                    types = lib.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // ReflectionTypeLoadException carries null in place of each type that failed
                    // to load; the loop below skips those entries.
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null)
                        continue;
                    foreach (MethodInfo method in LogMsgBuilders(type))
                    {
                        // The builders are static and parameterless (checked by LogMsgBuilders),
                        // so each is invoked with no target and no arguments; an exception inside
                        // one arrives as TargetInvocationException and ends the whole build.
                        method.Invoke(null, null);
                    }
                }
            }
            // Runs once after every builder registered its messages, so all of them get their
            // localized texts in one pass.
            LogMsgs.GetLocalizedStrings();
        }

        /// <summary>
        /// The static methods of a type marked [ScannerMethod(LogMsgBuilder = true)]; none for a
        /// type whose members need an assembly that is not here (WPF where WPF does not run).
        /// </summary>
        private static List<MethodInfo> LogMsgBuilders(Type type)
        {
            List<MethodInfo> builders = new List<MethodInfo>();
            try
            {
                // DeclaredOnly keeps an inherited static from being found again on each derived
                // type, so every builder runs once although all types are walked.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object[] attrs = method.GetCustomAttributes(typeof(ScannerMethodAttribute), false);
                    // Only the first ScannerMethod attribute is read, and a method with parameters
                    // is skipped because the caller passes none.
                    if (attrs.Length > 0 && ((ScannerMethodAttribute)attrs[0]).LogMsgBuilder && method.GetParameters().Length == 0)
                    {
                        builders.Add(method);
                    }
                }
            }
            catch (TypeLoadException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            // Builders found before a type-load failure are still returned; a type whose methods
            // cannot be read at all gives an empty list.
            return builders;
        }

        /// <summary>
        /// A new id for each worker thread (workflow threads are named "Name:ID").
        /// </summary>
        public static int NextWorkerThreadID
        {
            // Interlocked makes ids unique across threads: two callers at the same moment get,
            // say, 5 and 6, never both 5.
            get { return Interlocked.Increment(ref m_NextWorkerThreadID); }
        }
        #endregion

        #region Sub-objects
        public Instrument Instrument
        {
            get { return m_Instrument; }
        }
        public SlotMgrClass SlotMgr { get; private set; }
        public StatusInfoMgrClass StatusInfoMgr { get; private set; }
        /// <summary>
        /// ConfigMgrClass is process-wide, so AppConfig and InstrumentConfig always show whatever
        /// it loaded or updated last.
        /// </summary>
        public ConfigMgrClass ConfigMgr
        {
            get { return ConfigMgrClass.Instance; }
        }
        public HostConfigClass AppConfig
        {
            get { return ConfigMgr.AppConfig; }
        }
        public InstrumentConfigClass InstrumentConfig
        {
            get { return ConfigMgr.InstrumentConfig; }
        }
        /// <summary>
        /// Null until LoadScanConfig succeeds; the three managers are replaced together only after
        /// all three files loaded.
        /// </summary>
        public ChipPackageDataMgr ChipPackageMgr { get; private set; }
        public ScanRegionDataMgr ScanRegionMgr { get; private set; }
        public ScanProtocolDataMgr ScanProtocolMgr { get; private set; }
        /// <summary>
        /// Created once in the constructor; LoadScanConfig clears it and fills it again from the
        /// new protocols.
        /// </summary>
        public BarcodeInfoList BarcodeInfoMgr { get; private set; }
        #endregion

        #region Configuration
        /// <summary>
        /// Loads the application (host) configuration.
        /// </summary>
        public void Configure(string appConfigPath)
        {
            // Any failure of the load becomes a ScannerException naming the path; the external
            // data link is opened only after a successful load.
            try
            {
                ConfigMgr.LoadAppConfig(appConfigPath);
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadAppConfigFailed, appConfigPath, e.Message);
            }
            // Without the ExtData folder ExtDataLink stays null, and LoadAGWBarcodeInfo then uses
            // the local AMADID map alone.
            OpenExtDataLink();
        }

        /// <summary>
        /// The external data link (barcode information, scan results): the file data link on the
        /// ExtData folder beside the program, logged on anonymously. Without that folder there is
        /// no link.
        /// </summary>
        public iExtDataLink ExtDataLink { get; private set; }

        /// <summary>
        /// The record Authenticate returned; it is passed with every GetByBarcode call on the link.
        /// </summary>
        public AuthenticationRecord ExtDataLogin { get; private set; }

        private void OpenExtDataLink()
        {
            // The folder is fixed beside the program, not taken from the application
            // configuration; the three source files are expected in it.
            string dir = Globals.ExeDir + "\\ExtData";
            if (!Directory.Exists(dir))
                return;
            FileDataLink link = new FileDataLink
            {
                SourceDirPath = dir,
                ScanProtocolsSourceFilePath = dir + "\\ScanProtocols.xml",
                ScanRegionsSourceFilePath = dir + "\\ScanRegions.xml",
                ChipPackagesSourceFilePath = dir + "\\ChipPackages.xml",
            };
            // Authenticate runs before ExtDataLink is set, so if it throws, the link stays unset
            // and the exception leaves Configure.
            ExtDataLogin = link.Authenticate(new AuthenticationRecord { UserName = "Anonymous", AGWServer = "local" });
            ExtDataLink = link;
        }

        /// <summary>
        /// Loads the chip packages, scan regions and scan protocols named in the application
        /// configuration (skipSubFiles: only the main files), then the barcode (AMADID) map.
        /// </summary>
        public void LoadScanConfig(bool skipSubFiles)
        {
            // New managers are chained (regions know packages, protocols know regions), so they
            // load in this order and each file can refer to names loaded before it.
            ChipPackageDataMgr packageMgr = new ChipPackageDataMgr();
            ScanRegionDataMgr regionMgr = new ScanRegionDataMgr(packageMgr);
            ScanProtocolDataMgr protocolMgr = new ScanProtocolDataMgr(regionMgr);
            // Holds the last path tried, so the general error below names the file that was being
            // handled when it failed.
            string file = string.Empty;
            try
            {
                file = Globals.Expand(AppConfig.GetString((int)AppCfgLex.Protocol.ChipPackagesFilePath));
                LoadScanConfigFile(packageMgr, file, skipSubFiles, MgrErrs.LoadChipPackagesFailed);
                foreach (string name in packageMgr.PackageNames)
                    Logger.Instance.Log((int)MgrInfo.LoadedPackage, name);

                file = Globals.Expand(AppConfig.GetString((int)AppCfgLex.Protocol.ScanRegionsFilePath));
                LoadScanConfigFile(regionMgr, file, skipSubFiles, MgrErrs.LoadScanRegionsFailed);
                foreach (string name in regionMgr.RegionNames)
                    Logger.Instance.Log((int)MgrInfo.LoadedRegion, name);

                file = Globals.Expand(AppConfig.GetString((int)AppCfgLex.Protocol.ScanProtocolsFilePath));
                LoadScanConfigFile(protocolMgr, file, skipSubFiles, MgrErrs.LoadScanProtocolsFailed);
                foreach (string name in protocolMgr.ProtocolNames)
                    Logger.Instance.Log((int)MgrInfo.LoadedProtocol, name);
            }
            catch (ScannerException)
            {
                // A ScannerException from LoadScanConfigFile already names its file and specific
                // error; it is rethrown as it is rather than wrapped in the general error.
                throw;
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadScanConfigFailed, file, e.Message);
            }
            // Published only here, after all three loads succeeded, so a failed load leaves the
            // previously loaded managers in use.
            ChipPackageMgr = packageMgr;
            ScanRegionMgr = regionMgr;
            ScanProtocolMgr = protocolMgr;

            try
            {
                // The managers are already replaced at this point; a failing map load is reported
                // with the AMADID settings path but does not undo them.
                BarcodeInfoMgr.Clear();
                BarcodeInfoMgr.LoadAmadidInfo(ScanProtocolMgr);
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadAmadidMapFailed, Globals.AmadidSettingsFilePath, e.Message);
            }
        }

        /// <summary>
        /// Shared loader for the three managers through their common base class; any failure
        /// becomes the given error code with the file name.
        /// </summary>
        private static void LoadScanConfigFile(ScanConfigDataMgr mgr, string file, bool skipSubFiles, MgrErrs error)
        {
            try
            {
                mgr.LoadConfigFiles(file, skipSubFiles);
            }
            catch (Exception e)
            {
                throw new ScannerException((int)error, file, e.Message);
            }
        }

        /// <summary>
        /// Loads the instrument's read-only configuration and its read-write defaults. (The name
        /// is kept as the callers spell it.)
        /// </summary>
        public void LoadReadOnlyDeafultConfig()
        {
            // Two steps with their own error codes; a read-only failure throws before the
            // read-write defaults are loaded.
            try
            {
                ConfigMgr.LoadInstrReadOnlyConfig();
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadInstrReadOnlyConfigFailed, e.Message);
            }
            try
            {
                ConfigMgr.LoadInstrReadWriteDefaultConfig();
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadInstrRWDefaultConfigFailed, e.Message);
            }
        }

        /// <summary>
        /// Loads the instrument's read-write configuration (from the instrument).
        /// </summary>
        public void LoadReadWriteConfig()
        {
            try
            {
                ConfigMgr.UpdateInstrReadWriteConfig();
                // Set only after a successful update; a diagnostic-mode start-up waits in
                // Diagnostic until this is true.
                m_InstrReadWriteConfigLoaded = true;
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadInstrReadWriteConfigFailed, e.Message);
            }
        }

        /// <summary>
        /// Configures the instrument from the instrument configuration.
        /// </summary>
        public void ConfigureInstrument()
        {
            try
            {
                // Any failure in these three configure calls becomes LoadConfigFailed with the
                // inner message.
                Instrument.Configure(InstrumentConfig);
                // the scanner datum the stages place every scan region from
                new Transform().Configure(InstrumentConfig);
                // the green laser and even/odd offsets the scans place their lines by
                new ScanProtocolClass().Configure(InstrumentConfig);
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.LoadConfigFailed, e.Message);
            }
            // Outside the try: the limits come from the instrument configuration just applied, and
            // a key missing there gives NaN rather than an exception.
            ReadSafetyLimits();
            // The license belongs to the serial number now known.
            m_License = null;
        }

        public void SaveAppConfig()
        {
            try
            {
                ConfigMgr.SaveAppConfig();
            }
            catch (Exception e)
            {
                throw new ScannerException((int)MgrErrs.SaveAppConfigFailed, e.Message);
            }
        }

        /// <summary>
        /// A failed save is only logged, not thrown, so usage counting after a scan, a counter
        /// reset or the exit sequence carries on.
        /// </summary>
        private void SaveInstrumentConfig()
        {
            try
            {
                ConfigMgr.SaveInstrumentConfig();
            }
            catch (Exception e)
            {
                ScannerException.Log((int)MgrErrs.SaveInstrConfigFailed, e, e.Message);
            }
        }
        #endregion

        #region Scan protocols and regions
        /// <summary>
        /// Adding and removing a protocol raise PropertyChanged with the method's name so views can
        /// refresh their protocol lists; updates and region changes raise nothing.
        /// </summary>
        public void AddScanProtocol(ScanProtocolClass protocol)
        {
            ScanProtocolMgr.AddProtocol(protocol);
            OnPropertyChanged("AddScanProtocol");
        }

        public void UpdateScanProtocol(ScanProtocolClass protocol)
        {
            ScanProtocolMgr.UpdateProtocol(protocol);
        }

        public void RemoveScanProtocol(string protocolName)
        {
            ScanProtocolMgr.RemoveProtocol(protocolName);
            OnPropertyChanged("RemoveScanProtocol");
        }

        public void AddScanRegion(ScanRegionClass region)
        {
            ScanRegionMgr.AddRegion(region);
        }

        public void UpdateScanRegion(ScanRegionClass region)
        {
            ScanRegionMgr.UpdateRegion(region);
        }

        public void RemoveScanRegion(string regionName)
        {
            ScanRegionMgr.RemoveRegion(regionName);
        }

        /// <summary>
        /// Gives each slot the barcode the cassette read for it and, when the AMADID of its
        /// barcode (the one the user entered, else the one read) is mapped to a protocol, that
        /// protocol. A slot that has a protocol keeps it unless forceUpdate is set.
        /// </summary>
        public void LoadAGWBarcodeInfo(bool forceUpdate)
        {
            // Parallel lists: entry i of each describes the same slot, and the data link's answer
            // is matched to them by the same index.
            List<SlotClass> slots = new List<SlotClass>();
            List<string> barcodes = new List<string>();
            for (int i = 0; i < SlotMgr.Slots.Count; i++)
            {
                SlotClass slot = SlotMgr.Slots[i];
                // A slot is skipped only when its protocol may not be modified and it is not
                // available; an available slot is always looked at.
                if (!slot.CanProtocolModify && slot.CurState != SlotStateType.SLOT_AVAILABLE)
                    continue;
                // The barcode the cassette read at slot i; an empty read leaves the barcode stored
                // in the slot as it is.
                string barcode = Instrument.Cassette.GetBarcodeAtSlot(i);
                if (!string.IsNullOrEmpty(barcode))
                    slot.UpdateBarcode(barcode, false);
                // a barcode the user entered comes before the one read
                barcode = slot.Barcode;
                // A slot without any barcode takes no part in the lookup and keeps its protocol.
                if (string.IsNullOrEmpty(barcode))
                    continue;
                slots.Add(slot);
                barcodes.Add(barcode);
            }

            // the data link's information on the barcodes (possible workflows, preferred protocol)
            List<BarcodeInfo> linked = null;
            // No link call without a link or without barcodes; a failing call is only logged, and
            // every slot then falls back to the local map.
            if (ExtDataLink != null && barcodes.Count > 0)
            {
                try
                {
                    linked = ExtDataLink.GetByBarcode(ExtDataLogin, barcodes);
                }
                catch (Exception e)
                {
                    ScannerException.Log((int)MgrErrs.LoadAmadidMapFailed, e, "ExtData", e.Message);
                }
            }

            for (int i = 0; i < slots.Count; i++)
            {
                SlotClass slot = slots[i];
                // The link's list is read in request order; a missing or shorter list gives null
                // for the slots it does not cover.
                BarcodeInfo linkedInfo = linked != null && i < linked.Count ? linked[i] : null;
                if (linkedInfo != null)
                    slot.AgwBarcodeInfo.Copy(linkedInfo);

                // the local AMADID map first, then the data link's preferred protocol
                BarcodeInfo info;
                string amadid = BarcodeInfoMgr.ResolveAMADID(barcodes[i]);
                string protocol = null;
                // Example: the local map names a protocol that is not loaded; then the link's
                // preferred protocol is tried, and if that is unknown too the slot's protocol is
                // left unchanged.
                if (amadid != null && BarcodeInfoMgr.GetBarcodeInfo(amadid, out info))
                    protocol = info.PreferredProtocolName;
                if ((string.IsNullOrEmpty(protocol) || !ScanProtocolMgr.HasProtocol(protocol)) && linkedInfo != null)
                    protocol = linkedInfo.PreferredProtocolName;
                // When the slot reports this assignment as ScanProtocol, OnSlotPropertyChanged
                // moves a slot waiting for a protocol to SLOT_READY.
                if (!string.IsNullOrEmpty(protocol) && ScanProtocolMgr.HasProtocol(protocol) && (forceUpdate || !slot.HasScanProtocol))
                    slot.ScanProtocol = ScanProtocolMgr.GetProtocol(protocol);
            }
            // Raised even when nothing changed, under the same name UpdateSlotSlideStatus uses, so
            // one listener refreshes the slot view for both.
            OnPropertyChanged("UpdateSlotSlideStatus");
        }

        /// <summary>
        /// True only with a valid, unexpired high resolution license for this scanner.
        /// </summary>
        public bool HasHiResLicense
        {
            get
            {
                // read again when the serial number or the license file changed
                string file = Path.Combine(ScannerLicense.LicensePath, ScannerLicense.LicenseFileName);
                // The license file's write time (MinValue when the file is absent) is compared
                // with the cached stamp, so replacing the file forces a new read.
                DateTime stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                // Read once into a local, so the check and the result use the same license even if
                // another caller replaces the cache meanwhile.
                ScannerLicense license = m_License;
                if (license == null || license.SerialNumber != Instrument.SerialNumber || stamp != m_LicenseStamp)
                {
                    license = new ScannerLicense(Instrument.SerialNumber);
                    m_License = license;
                    m_LicenseStamp = stamp;
                }
                // Both conditions are needed: a valid license of another type, or a hi-res license
                // with an error, gives false.
                return license.LicError == LicErrors.eErrorNone && license.LicType == LicTypes.eTypeHiRes;
            }
        }
        #endregion

        #region Workflow registry
        public void AddWorkflow(ScannerWorkflow wf)
        {
            m_WfManager.Add(wf);
        }

        public void RemoveWorkflow(string name)
        {
            m_WfManager.Remove(name);
        }

        public bool HasWorkflow(string name)
        {
            return m_WfManager.Contains(name);
        }

        /// <summary>
        /// Whether a workflow is running; UI task workflows count only when includeUIWfs is set.
        /// </summary>
        public bool IsAnyWfRunning(bool includeUIWfs)
        {
            // Example: only a UI task workflow is busy; the result is false unless includeUIWfs is
            // true.
            foreach (ScannerWorkflow wf in m_WfManager.Workflows)
            {
                if (wf.IsBusy && (includeUIWfs || !wf.IsUIWf))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Aborts the running workflows; UI task workflows too when includeUIWfs is set.
        /// </summary>
        public void KillAllWorkFlowThreads(bool includeUIWfs)
        {
            // Each abort has its own try, so one failing workflow is logged and the others are
            // still aborted.
            foreach (ScannerWorkflow wf in m_WfManager.Workflows)
            {
                if (includeUIWfs || !wf.IsUIWf)
                {
                    try
                    {
                        wf.AbortThread();
                    }
                    catch (Exception e)
                    {
                        ScannerException.Log((int)MgrErrs.StopWfTreadFailed, e, wf.Name, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Scans one slot and waits for the end: LoadSlideWf (unless bypassLoad), ScanSlideWf and
        /// EjectSlideWf (unless bypassEject), each as its own workflow. The messages of the
        /// workflows go to wfMessages when it is given; a set stop event of env, or a stop
        /// request (StopImmediateClick), aborts the scan. Returns the first failing workflow result
        /// (Success when all passed).
        /// </summary>
        public WorkflowResult.ResultCodes DoScanSlotWorkflows(SlotClass slot, bool bypassLoad, bool bypassEject, List<int> wfMessages, ScriptEnvironment env)
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            // Marks the slot being scanned, so UpdateSlotSlideStatus leaves its state to the
            // running workflows.
            SlotMgr.ScanningSlot = slot;
            try
            {
                if (!bypassLoad)
                {
                    ScanState = ScanStates.Loading;
                    result = RunWorkflow(new LoadSlideWf(slot, this), wfMessages, env);
                    // A failed load returns at once without scanning or ejecting; the finally
                    // block still resets the scanning slot and ScanState.
                    if (result != WorkflowResult.ResultCodes.Success)
                        return result;
                }

                ScanState = ScanStates.Scanning;
                ScanSlideWf scanWf = new ScanSlideWf(slot, this);
                // Published before the workflow runs so a stop from another thread can reach it; a
                // stop requested already sets its abort event before it starts.
                m_CurScanSlideWf = scanWf;
                if (m_StopImmediate)
                    scanWf.AbortWFEvent.Set();
                result = RunWorkflow(scanWf, wfMessages, env);
                m_CurScanSlideWf = null;

                if (!bypassEject)
                {
                    ScanState = ScanStates.Ejecting;
                    // The eject runs whatever the scan result and is given it; no environment is
                    // passed, and its result replaces the scan's only when the scan succeeded, so
                    // a failed scan keeps its own code.
                    WorkflowResult.ResultCodes ejectResult = RunWorkflow(new EjectSlideWf(slot, this, result), wfMessages, null);
                    if (result == WorkflowResult.ResultCodes.Success)
                        result = ejectResult;
                }
                return result;
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed load and any
                // exception.
                m_CurScanSlideWf = null;
                SlotMgr.ScanningSlot = null;
                ScanState = ScanStates.Ready;
                m_LastActivityTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Starts a workflow and waits for its end; a stop request aborts a running scan.
        /// </summary>
        private WorkflowResult.ResultCodes RunWorkflow(ScannerWorkflow wf, List<int> wfMessages, ScriptEnvironment env)
        {
            // Polls every 100 ms rather than waiting once, so a stop request made while a scan
            // runs is passed on to its abort event; other workflows are only waited for.
            ManualResetEvent exitEvt = wf.Start(null);
            while (!exitEvt.WaitOne(100))
            {
                ScanSlideWf scanWf = wf as ScanSlideWf;
                if (scanWf != null && (m_StopImmediate || (env != null && env.StopRequested)))
                    scanWf.AbortWFEvent.Set();
            }
            // After the exit event, waits without a time limit for the workflow to complete before
            // its messages and result are read.
            wf.WaitForCompletion(-1);
            if (wfMessages != null)
                wfMessages.AddRange(wf.WfMessages);
            return wf.WfResult;
        }
        #endregion

        #region State machines
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a subscriber removed on another thread between the
            // check and the call cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public SystemStates MainState
        {
            get { return m_MainState; }
            private set
            {
                // Only a real change is logged, raised and sent to the LED; setting the current
                // state again does nothing.
                if (m_MainState != value)
                {
                    Logger.Instance.Log((int)StateInfo.MainStateChange, m_MainState, value);
                    m_MainState = value;
                    // Example: WarmUp gives the initializing LED, Error the error LED; Idle,
                    // Scanning, Offline and the other states give the scanning LED.
                    OnPropertyChanged("MainState");
                    // the instrument's status LED: red on error, yellow while it starts, off at shut
                    // down, else the normal (green) colour
                    if (Instrument.IsConnected)
                        Instrument.UpdateDSPStatusLed(value == SystemStates.Error ? LEDStates.ErrorLedState
                            : value == SystemStates.Initialize || value == SystemStates.WarmUp ? LEDStates.InitializingLedState
                            : value == SystemStates.Shutdown ? LEDStates.OffLedState : LEDStates.ScanningLedState);
                }
            }
        }

        /// <summary>
        /// Same pattern as MainState without the LED. The state setters run on the machine threads,
        /// so PropertyChanged arrives on those threads.
        /// </summary>
        public ErrorStates ErrorState
        {
            get { return m_ErrorState; }
            private set
            {
                if (m_ErrorState != value)
                {
                    Logger.Instance.Log((int)StateInfo.StateChange, "ErrorState", m_ErrorState, value);
                    m_ErrorState = value;
                    OnPropertyChanged("ErrorState");
                }
            }
        }

        public CassetteStates CassetteState
        {
            get { return m_CassetteState; }
            private set
            {
                if (m_CassetteState != value)
                {
                    Logger.Instance.Log((int)StateInfo.StateChange, "CassetteState", m_CassetteState, value);
                    m_CassetteState = value;
                    OnPropertyChanged("CassetteState");
                }
            }
        }

        public ScanStates ScanState
        {
            get { return m_ScanState; }
            private set
            {
                if (m_ScanState != value)
                {
                    Logger.Instance.Log((int)StateInfo.StateChange, "ScanState", m_ScanState, value);
                    m_ScanState = value;
                    OnPropertyChanged("ScanState");
                }
            }
        }

        public CollateStates CollateState
        {
            get { return m_CollateState; }
            private set
            {
                if (m_CollateState != value)
                {
                    Logger.Instance.Log((int)StateInfo.StateChange, "CollateState", m_CollateState, value);
                    m_CollateState = value;
                    OnPropertyChanged("CollateState");
                }
            }
        }

        /// <summary>
        /// Starts the state machines. From StartUp the main machine connects, initializes and
        /// warms up the instrument, from Offline it waits (no instrument). Called again while the
        /// machines run, it restarts the main machine at the given state (re-initialize).
        /// </summary>
        public void StartSMProc(SystemStates startState)
        {
            // The lock makes start and restart calls from several callers take effect one at a
            // time.
            lock (m_SMLock)
            {
                m_StartState = startState;
                // A live main thread is not started twice: the new start state is stored, and the
                // running loop runs StartUpSequence again with it while the collate and error
                // threads keep running.
                if (m_MainSMThread != null && m_MainSMThread.IsAlive)
                {
                    m_RestartRequested = true;
                    return;
                }
                // Reset before the new threads start, so an exit signalled by an earlier OnExit
                // does not end them at once.
                m_ExitSMEvt.Reset();
                m_MainSMThread = new Thread(MainSMProc);
                m_MainSMThread.Name = "MainSM";
                // Background threads do not keep the process alive if the machines have not
                // stopped when the application ends.
                m_MainSMThread.IsBackground = true;
                m_CollateSMThread = new Thread(CollateSMProc);
                m_CollateSMThread.Name = "CollateSM";
                m_CollateSMThread.IsBackground = true;
                m_ErrorSMThread = new Thread(ErrorSMProc);
                m_ErrorSMThread.Name = "ErrorSM";
                m_ErrorSMThread.IsBackground = true;
                m_MainSMThread.Start();
                m_CollateSMThread.Start();
                m_ErrorSMThread.Start();
            }
        }

        /// <summary>
        /// True while a state machine is still running.
        /// </summary>
        public bool StateMachineExitStatus()
        {
            // A machine that was never started counts as stopped.
            return (m_MainSMThread != null && m_MainSMThread.IsAlive)
                || (m_CollateSMThread != null && m_CollateSMThread.IsAlive)
                || (m_ErrorSMThread != null && m_ErrorSMThread.IsAlive);
        }

        public bool CanSwitchToDiagMode
        {
            // UI task workflows count here too, so an open UI task keeps the switch to diagnostic
            // mode off.
            get { return IsIdleState(MainState) && !IsAnyWfRunning(true); }
        }

        public bool CanExit
        {
            get
            {
                // Example: the main state is Idle but the collate machine is still in Collate; the
                // result is false until collating ends.
                return MainState != SystemStates.Scanning && MainState != SystemStates.StoppingScan
                    && MainState != SystemStates.Connecting && MainState != SystemStates.Initialize
                    && MainState != SystemStates.Shutdown && CollateState != CollateStates.Collate;
            }
        }

        public bool CanReInitialize
        {
            get { return MainState == SystemStates.Offline || MainState == SystemStates.Error; }
        }

        private static bool IsIdleState(SystemStates state)
        {
            // Error and Diagnostic count as idle here; WarmUp, Initialize, Scanning and the other
            // busy states do not.
            return state == SystemStates.Idle || state == SystemStates.Ready || state == SystemStates.Offline
                || state == SystemStates.LasersOff || state == SystemStates.Error || state == SystemStates.Diagnostic;
        }

        /// <summary>
        /// Stops the state machines and the workflows, shuts the instrument down and saves the
        /// configuration.
        /// </summary>
        public void OnExit()
        {
            try
            {
                // The stop flag ends the scan loop and the exit event ends every machine loop; the
                // abort event stops a running scan now instead of at its end.
                m_StopImmediate = true;
                m_ExitSMEvt.Set();
                ScanSlideWf scanWf = m_CurScanSlideWf;
                if (scanWf != null)
                    scanWf.AbortWFEvent.Set();

                // The state machines end their current step first.
                Stopwatch(30000, () => (m_MainSMThread == null || !m_MainSMThread.IsAlive));
                // Waits up to 30 s for the main thread only; the workflows are aborted next
                // whether or not it ended in time.
                KillAllWorkFlowThreads(true);
                // Closes the open laser interval before the shutdown, so its hours are counted.
                UpdateLaserUsage();

                if (Instrument.IsConnected)
                {
                    MainState = SystemStates.Shutdown;
                    ShutdownWf shutdown = new ShutdownWf(this);
                    // Waits for the shutdown workflow's exit event without a time limit.
                    shutdown.Start(null).WaitOne();
                    // the connection to the instrument is given up last
                    Instrument.ShutDownCommandManager();
                }
                // Set with or without an instrument; the application configuration is saved last.
                // An exception in any step is logged and the steps after it are skipped.
                MainState = SystemStates.Exit;
                SaveAppConfig();
            }
            catch (Exception e)
            {
                ScannerException.Log((int)MgrErrs.OnExitException, e, e.Message);
            }
        }

        /// <summary>
        /// Polls done every 50 ms until it is true (returns true) or the time-out passes (returns
        /// false); example: 30000 and a thread that ends after 2 s return true after about 40
        /// polls.
        /// </summary>
        private static bool Stopwatch(int timeoutMs, Func<bool> done)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Main state machine: start-up (connect, initialize, warm up), then the idle loop that
        /// opens and closes the door, scans the queued slots and switches the lasers off and on.
        /// </summary>
        private void MainSMProc()
        {
            try
            {
                // Start-up runs on this thread, so the loop begins only after connect, initialize
                // and warm-up have ended.
                bool ready = StartUpSequence();
                // One request is served per 100 ms turn, in this order of priority: restart, door,
                // stop, queued scans, then slot updates with the door open and the laser time-out.
                while (!m_ExitSMEvt.WaitOne(100))
                {
                    if (m_RestartRequested)
                    {
                        m_RestartRequested = false;
                        ready = StartUpSequence();
                        continue;
                    }
                    // After a start-up that did not reach Idle or Diagnostic (Offline, Error,
                    // waiting for configuration) the loop only waits for a restart or the exit.
                    if (!ready)
                        continue;

                    if (m_DoorRequest)
                    {
                        m_DoorRequest = false;
                        DoorSMStep();
                        continue;
                    }
                    if (m_StopImmediate)
                    {
                        // Nothing is scanning now: the request empties the queue.
                        StopScanning();
                        m_StopImmediate = false;
                        Logger.Instance.Log((int)StateInfo.StopImmediateFlagReset);
                        continue;
                    }
                    // Scans start only with the door closed and the cassette Ready.
                    if (SlotMgr.ScanQueue.Count > 0 && CassetteState == CassetteStates.Ready)
                    {
                        ScanQueueStep();
                        continue;
                    }
                    // while the door is open the slides put in or taken out show at once
                    if (CassetteState == CassetteStates.Open)
                        UpdateSlotSlideStatus();
                    LaserSMStep();
                }
            }
            catch (Exception e)
            {
                // Any unhandled exception ends the main machine in Error; the cassette and scan
                // states are then set to Exit in finally, as on a normal exit.
                MainState = SystemStates.Error;
                ScannerException.Log((int)StateErrs.StateMachineUnknownException, e, "MainSM", e.Message);
            }
            finally
            {
                CassetteState = CassetteStates.Exit;
                ScanState = ScanStates.Exit;
            }
        }

        /// <summary>
        /// Connect, initialize and warm up (from StartUp); Offline goes straight to Offline. In
        /// diagnostic mode started without the instrument's read-write configuration (the
        /// diagnostic screen loads it and connects when the user asks) the machine only waits.
        /// </summary>
        private bool StartUpSequence()
        {
            // A stop request left from before the restart is dropped.
            m_StopImmediate = false;
            if (m_StartState == SystemStates.Offline)
            {
                MainState = SystemStates.Offline;
                return false;
            }
            if (IsInDiagMode && !m_InstrReadWriteConfigLoaded)
            {
                MainState = SystemStates.Diagnostic;
                return false;
            }

            MainState = SystemStates.StartUp;
            // An instrument that is still connected, as on a restart, skips the connect step.
            if (!Instrument.IsConnected)
            {
                MainState = SystemStates.Connecting;
                if (RunWorkflow(new ConnectWf(this), null, null) != WorkflowResult.ResultCodes.Success)
                {
                    MainState = SystemStates.Offline;
                    return false;
                }
            }

            MainState = SystemStates.Initialize;
            // Idle during initialize; once it succeeds, the door sensor sets Ready (closed) or
            // Open.
            CassetteState = CassetteStates.Idle;
            if (RunWorkflow(new InitializeWf(this), null, null) != WorkflowResult.ResultCodes.Success)
            {
                MainState = SystemStates.Error;
                return false;
            }
            CassetteState = Instrument.Door.IsDoorClosed ? CassetteStates.Ready : CassetteStates.Open;
            ScanState = ScanStates.Ready;

            if (!WarmUpLasers())
                return false;
            // Example: a diagnostic-mode start with the read-write configuration loaded goes
            // through Initialize and WarmUp and ends in Diagnostic.
            MainState = IsInDiagMode ? SystemStates.Diagnostic : SystemStates.Idle;
            m_LastActivityTime = DateTime.Now;
            return true;
        }

        private bool WarmUpLasers()
        {
            MainState = SystemStates.WarmUp;
            if (RunWorkflow(new WarmupWf(this), null, null) != WorkflowResult.ResultCodes.Success)
            {
                MainState = SystemStates.Error;
                return false;
            }
            // Opens the laser-on interval that UpdateLaserUsage later adds to both laser hour
            // counters.
            m_LasersOnSince = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Door request: an open (or opening) door is closed and the barcodes read, a closed door
        /// is opened.
        /// </summary>
        private void DoorSMStep()
        {
            // Any cassette state other than Open, including Ready and Error, takes the opening
            // branch.
            if (CassetteState == CassetteStates.Open)
            {
                CassetteState = CassetteStates.Closing;
                if (RunWorkflow(new CloseDoorWf(this), null, null) == WorkflowResult.ResultCodes.Success)
                {
                    UpdateSlotSlideStatus();
                    CassetteState = CassetteStates.Ready;
                }
                else
                {
                    // After a failed close the sensor decides: a door found closed is an error,
                    // one still open stays Open.
                    CassetteState = Instrument.Door.IsDoorClosed ? CassetteStates.Error : CassetteStates.Open;
                }
            }
            else
            {
                CassetteState = CassetteStates.Opening;
                // After a failed open a door still closed returns to Ready, and an open one is an
                // error.
                if (RunWorkflow(new OpenDoorWf(this), null, null) == WorkflowResult.ResultCodes.Success)
                    CassetteState = CassetteStates.Open;
                else
                    CassetteState = Instrument.Door.IsDoorClosed ? CassetteStates.Ready : CassetteStates.Error;
            }
            m_LastActivityTime = DateTime.Now;
        }

        /// <summary>
        /// Scans the queued slots one after the other; each scanned slide goes to the collate
        /// machine.
        /// </summary>
        private void ScanQueueStep()
        {
            // Lasers switched off by the time-out are warmed up first; if that fails, MainState is
            // Error and the queue stays untouched.
            if (MainState == SystemStates.LasersOff && !WarmUpLasers())
                return;
            MainState = SystemStates.Scanning;
            SlotClass slot;
            // Ends on exit, on a stop request or when the queue is empty; each turn takes the next
            // slot off the queue.
            while (!m_ExitSMEvt.WaitOne(0) && !m_StopImmediate && (slot = SlotMgr.DeQueueNext()) != null)
            {
                DateTime start = DateTime.Now;
                // the image file name is reserved in the output folder before the slide is scanned
                try
                {
                    slot.LockOutputFileName();
                }
                catch (Exception e)
                {
                    ScannerException.Log((int)StateErrs.StateMachineFailure, e, "ScanSlot", slot.SlotNum, e.Message);
                    // A slot whose output name cannot be reserved is marked SLOT_ERROR and skipped
                    // without being scanned.
                    slot.CurState = SlotStateType.SLOT_ERROR;
                    continue;
                }
                // No message list and no script environment: only m_StopImmediate can abort these
                // scans.
                WorkflowResult.ResultCodes result = DoScanSlotWorkflows(slot, false, false, null, null);
                // The slot's scan state, not the workflow result, decides: only a SCAN_SCANNED
                // slide is counted and collated, any other frees its reserved names.
                if (slot.ScanState != ScanStateType.SCAN_SCANNED)
                    ReleaseOutputFileName(slot);
                else
                {
                    // The time counted covers load, scan and eject, measured from before the name
                    // was reserved.
                    UpdateScanUsage(DateTime.Now - start);
                    lock (m_CollateQueue)
                    {
                        m_CollateQueue.Enqueue(slot.GetCurrentScanForCollating());
                    }
                }
                // A cancelled scan, as after a stop, is not logged as a failure.
                if (result != WorkflowResult.ResultCodes.Success && result != WorkflowResult.ResultCodes.ScanSlotCancelled)
                    Logger.Instance.Log((int)StateErrs.StateMachineFailure, "ScanSlot", slot.SlotNum, result);
            }
            // The queue is emptied here, so the main loop's own stop branch finds the flag already
            // cleared.
            if (m_StopImmediate)
            {
                MainState = SystemStates.StoppingScan;
                StopScanning();
                m_StopImmediate = false;
                Logger.Instance.Log((int)StateInfo.StopImmediateFlagReset);
            }
            MainState = IsInDiagMode ? SystemStates.Diagnostic : SystemStates.Idle;
            m_LastActivityTime = DateTime.Now;
        }

        /// <summary>
        /// Frees the output file name(s) reserved for a scan that produced no image: the empty
        /// reserved files are removed.
        /// </summary>
        private static void ReleaseOutputFileName(SlotClass slot)
        {
            // the copy shares the reserved files with the slot's scan
            ScanClass scan = slot.GetCurrentScanForCollating();
            // Both names are released (either may be empty); a file is deleted only while it
            // exists with zero bytes, so a file with content is kept, and an IOException on one
            // name does not stop the other.
            foreach (string name in new[] { scan.UnLockOutputFileName(), scan.UnLockOutputFileNameSecond() })
            {
                try
                {
                    if (!string.IsNullOrEmpty(name) && File.Exists(name) && new FileInfo(name).Length == 0)
                        File.Delete(name);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Takes every slot off the scan queue.
        /// </summary>
        private void StopScanning()
        {
            // Walks a copy because dequeuing changes the queue being walked.
            foreach (SlotClass queued in new List<SlotClass>(SlotMgr.ScanQueue))
                SlotMgr.UpdateScanQueue(queued, ScanQueueAction.DeQueue, 0);
        }

        /// <summary>
        /// Lasers off after the idle time-out, on again at the user's request.
        /// </summary>
        private void LaserSMStep()
        {
            // While the lasers are off, only a manual request turns them on; the idle time-out is
            // not checked.
            if (MainState == SystemStates.LasersOff)
            {
                if (m_bSwitchOnLasersManually)
                {
                    m_bSwitchOnLasersManually = false;
                    if (WarmUpLasers())
                        MainState = IsInDiagMode ? SystemStates.Diagnostic : SystemStates.Idle;
                    m_LastActivityTime = DateTime.Now;
                }
                return;
            }
            // A manual request made while the lasers are on is dropped, so it does not act after a
            // later time-out.
            m_bSwitchOnLasersManually = false;
            // Example: time-out 600, Idle, last activity 601 s ago switches the lasers off; in
            // Scanning, or with a time-out of 0, nothing happens.
            if ((MainState == SystemStates.Idle || MainState == SystemStates.Diagnostic) && m_LaserOffTimeout > 0
                && (DateTime.Now - m_LastActivityTime).TotalSeconds >= m_LaserOffTimeout)
            {
                MainState = SystemStates.SwitchingOffLasers;
                // The result is not checked: the state becomes LasersOff and the laser interval is
                // closed either way.
                RunWorkflow(new ShutDownLasers(this), null, null);
                UpdateLaserUsage();
                MainState = SystemStates.LasersOff;
            }
        }

        /// <summary>
        /// Collate machine: collates each scanned slide and puts the image into the output folder.
        /// </summary>
        private void CollateSMProc()
        {
            CollateState = CollateStates.Ready;
            try
            {
                // Runs until the exit event is set while the queue is empty, so a scan queued
                // before the exit is still collated.
                while (true)
                {
                    ScanClass scan = null;
                    // One scan is taken under the lock and collated outside it, so the main thread
                    // can keep queuing during a long collate.
                    lock (m_CollateQueue)
                    {
                        if (m_CollateQueue.Count > 0)
                            scan = m_CollateQueue.Dequeue();
                    }
                    if (scan == null)
                    {
                        // The queue is emptied before the machine exits.
                        if (m_ExitSMEvt.WaitOne(100))
                            break;
                        continue;
                    }
                    CollateState = CollateStates.Collate;
                    scan.State = ScanStateType.SCAN_COLLATING;
                    // The submit runs only after a successful collate; a failure of either leaves
                    // the scan in SCAN_ERROR.
                    if (RunWorkflow(new CollateScanWf(scan, this), null, null) == WorkflowResult.ResultCodes.Success)
                    {
                        scan.State = ScanStateType.SCAN_COLLATED;
                        if (RunWorkflow(new SubmitToAGWWf(scan, this), null, null) != WorkflowResult.ResultCodes.Success)
                            scan.State = ScanStateType.SCAN_ERROR;
                    }
                    else
                    {
                        scan.State = ScanStateType.SCAN_ERROR;
                    }
                    // the scanned slide's scan-log lines (EjectSlideWf writes those of the others)
                    scan.AddScanLogMessage(LoadSlideWf.LogIdxFinishedScan, scan.FromSlotNum, DateTime.Now.ToString(Logger.ScanLogPaneDateTimeFormat));
                    // Written for every scan taken off the queue, collated or not.
                    scan.OutputLogMessages();
                    CollateState = CollateStates.Ready;
                }
            }
            catch (Exception e)
            {
                // An exception ends the collate machine; scans still in the queue stay there.
                CollateState = CollateStates.Error;
                ScannerException.Log((int)StateErrs.StateMachineUnknownException, e, "CollateSM", e.Message);
            }
            CollateState = CollateStates.Exit;
        }

        /// <summary>
        /// Error machine: watches the temperatures and fan speeds against their limits.
        /// </summary>
        private void ErrorSMProc()
        {
            ErrorState = ErrorStates.Monitoring;
            try
            {
                // Checks once a second and skips the checks while no instrument is connected; the
                // state is computed again each turn, so it returns to Monitoring once no value is
                // in alarm.
                while (!m_ExitSMEvt.WaitOne(1000))
                {
                    if (!Instrument.IsConnected)
                        continue;
                    bool alarm = false;
                    // |= rather than || so every value is read and its change logged in each turn,
                    // even after an alarm was found.
                    alarm |= CheckSafety("ALCassetteDriverTemp", ALCassetteDriverTemp, ALCassetteDriverTempWarningLimit, ALCassetteDriverTempAlarmLimit, true);
                    alarm |= CheckSafety("ALArmDriverTemp", ALArmDriverTemp, ALArmDriverTempWarningLimit, ALArmDriverTempAlarmLimit, true);
                    alarm |= CheckSafety("ALDoorDriverTemp", ALDoorDriverTemp, ALDoorDriverTempWarningLimit, ALDoorDriverTempAlarmLimit, true);
                    alarm |= CheckSafety("LaserTemp", LaserTemp, LaserTempWarningLimit, LaserTempAlarmLimit, true);
                    alarm |= CheckSafety("DriverTemp", DriverTemp, DriverTempWarningLimit, DriverTempAlarmLimit, true);
                    alarm |= CheckSafety("PMTTemp", PMTTemp, PMTTempWarningLimit, PMTTempAlarmLimit, true);
                    alarm |= CheckSafety("EMODFan1Speed", EMODFan1Speed, EMODFan1WarningLimit, EMODFan1AlarmLimit, false);
                    alarm |= CheckSafety("EMODFan2Speed", EMODFan2Speed, EMODFan2WarningLimit, EMODFan2AlarmLimit, false);
                    alarm |= CheckSafety("LaserFanSpeed", LaserFanSpeed, LaserFanWarningLimit, LaserFanAlarmLimit, false);
                    alarm |= CheckSafety("DriverFanSpeed", DriverFanSpeed, DriverFanWarningLimit, DriverFanAlarmLimit, false);
                    alarm |= CheckSafety("SystemFanSpeed", SystemFanSpeed, SystemFanWarningLimit, SystemFanAlarmLimit, false);
                    ErrorState = alarm ? ErrorStates.Error : ErrorStates.Monitoring;
                }
            }
            catch (Exception e)
            {
                ErrorState = ErrorStates.Error;
                ScannerException.Log((int)StateErrs.StateMachineUnknownException, e, "ErrorSM", e.Message);
            }
            ErrorState = ErrorStates.Exit;
        }

        /// <summary>
        /// Logs a change of the status of one monitored value; true when it is in alarm.
        /// </summary>
        private bool CheckSafety(string name, double value, double warnLimit, double alarmLimit, bool isTemperature)
        {
            // m_SafetyStatus holds the last status for each name and is used only from the error
            // machine's thread.
            string status = GetStatus(value, warnLimit, alarmLimit);
            string last;
            // A name seen for the first time leaves last null.
            m_SafetyStatus.TryGetValue(name, out last);
            // Example: OK, Warning, Warning logs the warning once; going back to OK logs the
            // cleared message. A first OK logs nothing because last is null.
            if (status != last)
            {
                m_SafetyStatus[name] = status;
                if (status == "Alarm")
                    Logger.Instance.Log((int)(isTemperature ? StateErrs.HighTempError : StateErrs.FanSpeedError), name, value, alarmLimit);
                else if (status == "Warning")
                    Logger.Instance.Log((int)(isTemperature ? StateErrs.HighTempWarning : StateErrs.FanSpeedWarning), name, value, warnLimit);
                else if (last != null)
                    Logger.Instance.Log((int)(isTemperature ? StateErrs.HighTempWarningCleared : StateErrs.FanSpeedWarningCleared), name, value);
            }
            return status == "Alarm";
        }

        public bool Connected
        {
            get { return Instrument.IsConnected; }
        }

        /// <summary>
        /// Both this and IsDoorOpen are false without a connection, so not closed does not mean
        /// open.
        /// </summary>
        public bool IsDoorClosed
        {
            get { return Instrument.IsConnected && Instrument.Door.IsDoorClosed; }
        }

        public bool IsDoorOpen
        {
            get { return Instrument.IsConnected && !Instrument.Door.IsDoorClosed; }
        }

        public bool IsInDiagMode { get; private set; }

        public bool IsSimulator
        {
            get { return Instrument.IsSimulator; }
        }

        public string SerialNumber
        {
            // NA when the instrument reports no serial number.
            get { return string.IsNullOrEmpty(Instrument.SerialNumber) ? "NA" : Instrument.SerialNumber; }
        }

        public bool IsInSelfTest { get; set; }

        public bool DSPInitDone { get; set; }

        /// <summary>
        /// The user's request to stop scanning now: the running scan is aborted and the queue
        /// emptied.
        /// </summary>
        public bool StopImmediateClick
        {
            set
            {
                // Only true acts; setting false does not clear a pending request.
                if (value)
                {
                    m_StopImmediate = true;
                    Logger.Instance.Log((int)StateInfo.StopImmediateFlagSet);
                    // Local copy: the scan thread may clear the field between the check and the
                    // call.
                    ScanSlideWf scanWf = m_CurScanSlideWf;
                    if (scanWf != null)
                        scanWf.AbortWFEvent.Set();
                }
            }
        }

        /// <summary>
        /// The user's request to open (or close) the door.
        /// </summary>
        public bool DoorClick
        {
            set
            {
                // Only true acts; the main loop picks the request up at its next turn.
                if (value)
                    m_DoorRequest = true;
            }
        }

        /// <summary>
        /// Reads the slot sensors of the cassette: an empty slot that holds a slide now becomes
        /// ready (with a protocol) or asks for one; a slot whose slide was taken out becomes
        /// available again (leaves the queue and forgets the slide's barcodes).
        /// </summary>
        public void UpdateSlotSlideStatus()
        {
            for (int i = 0; i < SlotMgr.Slots.Count; i++)
            {
                SlotClass slot = SlotMgr.Slots[i];
                // The slot being scanned is skipped, so its state is left to the running scan
                // workflows.
                if (slot == SlotMgr.ScanningSlot)
                    continue;
                bool present = Instrument.Cassette.IsSlidePresent(i);
                // Example: a slide appears in an available slot with a protocol and it becomes
                // SLOT_READY, without one SLOT_NO_PROTOCOL; a slot in any other state with a slide
                // present is left as it is.
                if (present && slot.CurState == SlotStateType.SLOT_AVAILABLE)
                {
                    slot.CurState = slot.HasScanProtocol ? SlotStateType.SLOT_READY : SlotStateType.SLOT_NO_PROTOCOL;
                }
                else if (!present && slot.CurState != SlotStateType.SLOT_AVAILABLE)
                {
                    // A queued slot whose slide was taken out leaves the queue before it is reset.
                    if (slot.CurState == SlotStateType.SLOT_INQUEUE)
                        SlotMgr.UpdateScanQueue(slot, ScanQueueAction.DeQueue, 0);
                    // the barcodes were the slide's
                    slot.UpdateBarcode(string.Empty, true);
                    slot.UpdateBarcode(string.Empty, false);
                    slot.CurState = SlotStateType.SLOT_AVAILABLE;
                }
            }
            OnPropertyChanged("UpdateSlotSlideStatus");
        }

        /// <summary>
        /// A slide waiting for a protocol becomes ready when it gets one.
        /// </summary>
        private void OnSlotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SlotClass slot = (SlotClass)sender;
            if (e.PropertyName != "ScanProtocol")
                return;
            // SLOT_PRESENT or SLOT_NO_PROTOCOL becomes ready once it has a protocol; a ready slot
            // that loses its protocol falls back to SLOT_NO_PROTOCOL; queued, error and other
            // states are untouched.
            if (slot.CurState == SlotStateType.SLOT_NO_PROTOCOL || slot.CurState == SlotStateType.SLOT_PRESENT)
            {
                if (slot.HasScanProtocol)
                    slot.CurState = SlotStateType.SLOT_READY;
            }
            else if (slot.CurState == SlotStateType.SLOT_READY && !slot.HasScanProtocol)
            {
                slot.CurState = SlotStateType.SLOT_NO_PROTOCOL;
            }
        }

        public void ResetCalibWarnings()
        {
            Instrument.ResetCalibWarnings(InstrumentConfig);
        }

        /// <summary>
        /// Writes the instrument state, the full status and the configuration to a snapshot file
        /// and returns its path.
        /// </summary>
        public string DumpSystemStateSnapshot()
        {
            // The time stamp gives each dump its own file name; File.WriteAllText replaces a file
            // of the same name and throws if the folder does not exist.
            string path = Globals.StateSnapshotDir + "\\StateSnapshot_" + Globals.TimeStamp() + ".txt";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("MainState = {0}, ErrorState = {1}, CassetteState = {2}, ScanState = {3}, CollateState = {4}",
                MainState, ErrorState, CassetteState, ScanState, CollateState));
            sb.AppendLine(Instrument.DumpStateSnapshot());
            sb.AppendLine(StatusInfoMgr.GetFullStatusSnapshotString(" = ", true));
            sb.AppendLine(ConfigMgr.Dump());
            File.WriteAllText(path, sb.ToString());
            return path;
        }
        #endregion

        #region Safety monitor values
        private double GetMonitoredValue(int byteCode)
        {
            Status status = new Status();
            // Each call fetches a fresh status; without a connection or a status it returns 0,
            // which GetStatus then judges like a reading.
            if (!Instrument.IsConnected || !HWStatus.Instance.GetStatus(status))
                return 0;
            LexiconEntry entry = ScannerLexicon.Instance[byteCode];
            double raw;
            // The bits masked by 0xC0 choose the reader: 0x40 a float, 0x80 a field cut from a
            // 32-bit word by the entry's high and low bit positions, anything else an int.
            if ((byteCode & 0xC0) == 0x40)
                raw = status.GetFloatValue(byteCode);
            else if ((byteCode & 0xC0) == 0x80)
                raw = Status.GetUInt16Value(status.GetUInt32Value(byteCode), entry.Attr.HighBitPos, entry.Attr.LowBitPos);
            else
                raw = status.GetIntValue(byteCode);
            // Example: raw 250, display offset 50 and display scale 0.1 give 20.
            return (raw - entry.Attr.DisplayOffset) * entry.Attr.DisplayScale;
        }

        private int GetStatusInt(int byteCode)
        {
            Status status = new Status();
            if (!Instrument.IsConnected || !HWStatus.Instance.GetStatus(status))
                return 0;
            return status.GetIntValue(byteCode);
        }

        /// <summary>
        /// "Alarm", "Warning" or "OK". A warning limit above the alarm limit means low values are
        /// bad (fans), else high values (temperatures). A missing limit (NaN) never trips.
        /// </summary>
        public string GetStatus(double value, double warnLimit, double alarmLimit)
        {
            // Example: fan limits warn 2000, alarm 1500 give lowIsBad; 1400 is Alarm, 1800
            // Warning, 2500 OK. Temperature limits warn 50, alarm 60: 65 is Alarm, 55 Warning, 40
            // OK.
            bool lowIsBad = warnLimit > alarmLimit;
            if (lowIsBad ? value < alarmLimit : value > alarmLimit)
                return "Alarm";
            if (lowIsBad ? value < warnLimit : value > warnLimit)
                return "Warning";
            return "OK";
        }

        private void ReadSafetyLimits()
        {
            // The warning and alarm limit of each monitored value, in the same order as the checks
            // in ErrorSMProc.
            ALCassetteDriverTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.ALCassetteDriver);
            ALCassetteDriverTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.ALCassetteDriver);
            ALArmDriverTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.ALArmDriver);
            ALArmDriverTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.ALArmDriver);
            ALDoorDriverTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.ALDoorDriver);
            ALDoorDriverTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.ALDoorDriver);
            LaserTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.Laser);
            LaserTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.Laser);
            DriverTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.Driver);
            DriverTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.Driver);
            PMTTempWarningLimit = GetLimit((int)SafetyLimits.TemperatureWarningLimits.PMT);
            PMTTempAlarmLimit = GetLimit((int)SafetyLimits.TemperatureAlarmLimits.PMT);
            EMODFan1WarningLimit = GetLimit((int)SafetyLimits.FanSpeedWarningLimits.EMODFan1);
            EMODFan1AlarmLimit = GetLimit((int)SafetyLimits.FanSpeedAlarmLimits.EMODFan1);
            EMODFan2WarningLimit = GetLimit((int)SafetyLimits.FanSpeedWarningLimits.EMODFan2);
            EMODFan2AlarmLimit = GetLimit((int)SafetyLimits.FanSpeedAlarmLimits.EMODFan2);
            LaserFanWarningLimit = GetLimit((int)SafetyLimits.FanSpeedWarningLimits.LaserFan);
            LaserFanAlarmLimit = GetLimit((int)SafetyLimits.FanSpeedAlarmLimits.LaserFan);
            DriverFanWarningLimit = GetLimit((int)SafetyLimits.FanSpeedWarningLimits.DriverFan);
            DriverFanAlarmLimit = GetLimit((int)SafetyLimits.FanSpeedAlarmLimits.DriverFan);
            SystemFanWarningLimit = GetLimit((int)SafetyLimits.FanSpeedWarningLimits.SystemFan);
            SystemFanAlarmLimit = GetLimit((int)SafetyLimits.FanSpeedAlarmLimits.SystemFan);
        }

        private double GetLimit(int key)
        {
            // NaN when ContainsItem returns an empty string; a NaN limit compares false both ways,
            // so it never trips.
            return InstrumentConfig.ContainsItem(key) != string.Empty ? InstrumentConfig.GetDouble(key) : double.NaN;
        }

        /// <summary>
        /// Every read makes a new status request; the error machine reads eleven values a turn this
        /// way.
        /// </summary>
        public double ALCassetteDriverTemp { get { return GetMonitoredValue((int)Monitor.ALBoardsStatus.ALBoardsStatusMonitors.AL_CassTemp); } }
        public double ALArmDriverTemp { get { return GetMonitoredValue((int)Monitor.ALBoardsStatus.ALBoardsStatusMonitors.AL_LoaderTemp); } }
        public double ALDoorDriverTemp { get { return GetMonitoredValue((int)Monitor.ALBoardsStatus.ALBoardsStatusMonitors.AL_DoorTemp); } }
        public double LaserTemp { get { return GetMonitoredValue((int)Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_Temperature); } }
        public double DriverTemp { get { return GetMonitoredValue((int)Monitor.DriverBoardStatus.DriverBoardStatusMonitors.Driver_Temp); } }
        public double PMTTemp { get { return GetMonitoredValue((int)Monitor.PMTBoardStatus.PMTBoardStatusMonitors.PMT_Temperature); } }
        public double EMODFan1Speed { get { return GetMonitoredValue((int)Tachometers.EmodFan0); } }
        public double EMODFan2Speed { get { return GetMonitoredValue((int)Tachometers.EmodFan1); } }
        public double LaserFanSpeed { get { return GetMonitoredValue((int)Tachometers.LaserFan); } }
        public double DriverFanSpeed { get { return GetMonitoredValue((int)Tachometers.DriverFan); } }
        public double SystemFanSpeed { get { return GetMonitoredValue((int)Tachometers.SystemFan); } }

        /// <summary>
        /// 0 until ConfigureInstrument reads them; after that NaN where the configuration lacks the
        /// key.
        /// </summary>
        public double ALCassetteDriverTempWarningLimit { get; private set; }
        public double ALCassetteDriverTempAlarmLimit { get; private set; }
        public double ALArmDriverTempWarningLimit { get; private set; }
        public double ALArmDriverTempAlarmLimit { get; private set; }
        public double ALDoorDriverTempWarningLimit { get; private set; }
        public double ALDoorDriverTempAlarmLimit { get; private set; }
        public double LaserTempWarningLimit { get; private set; }
        public double LaserTempAlarmLimit { get; private set; }
        public double DriverTempWarningLimit { get; private set; }
        public double DriverTempAlarmLimit { get; private set; }
        public double PMTTempWarningLimit { get; private set; }
        public double PMTTempAlarmLimit { get; private set; }
        public double EMODFan1WarningLimit { get; private set; }
        public double EMODFan1AlarmLimit { get; private set; }
        public double EMODFan2WarningLimit { get; private set; }
        public double EMODFan2AlarmLimit { get; private set; }
        public double LaserFanWarningLimit { get; private set; }
        public double LaserFanAlarmLimit { get; private set; }
        public double DriverFanWarningLimit { get; private set; }
        public double DriverFanAlarmLimit { get; private set; }
        public double SystemFanWarningLimit { get; private set; }
        public double SystemFanAlarmLimit { get; private set; }

        public Lex.Motor.AutoFocus.DSPExecErrorCodes AutoFocusDSPError { get { return Instrument.AutoFocus.DSPExecError; } }
        public Lex.Motor.FastStage.DSPExecErrorCodes FastStageDSPError { get { return Instrument.FastStage.DSPExecError; } }
        public Lex.Motor.SlowStage.DSPExecErrorCodes SlowStageDSPError { get { return Instrument.SlowStage.DSPExecError; } }
        public Lex.AutoLoader.Loader.DSPExecErrorCodes LoaderDSPError { get { return Instrument.Loader.DSPExecError; } }
        public Lex.AutoLoader.Cassette.DSPExecErrorCodes CassetteDSPError { get { return Instrument.Cassette.DSPExecError; } }
        public Lex.AutoLoader.Door.DSPExecErrorCodes DoorDSPError { get { return Instrument.Door.DSPExecError; } }
        /// <summary>
        /// Read straight from the status by its code, as the trace has no sub-object on the
        /// instrument.
        /// </summary>
        public Lex.DSP.Trace.DSPExecErrorCodes TraceDSPError { get { return (Lex.DSP.Trace.DSPExecErrorCodes)GetStatusInt((int)Lex.DSP.Trace.DSPExecErrors.LastErrorCode); } }
        public Lex.Laser.GreenLaser.DSPExecErrorCodes GreenLaserDSPError { get { return Instrument.GreenLaser.DSPExecError; } }
        public Lex.Laser.RedLaser.DSPExecErrorCodes RedLaserDSPError { get { return Instrument.RedLaser.DSPExecError; } }
        public Lex.DataAcquisition.DAQ.ErrorCodes DAQDSPError { get { return Instrument.DAQ.DSPExecError; } }
        #endregion

        #region Service counters
        /// <summary>
        /// Starts a new preventive maintenance period: the scan hours and scans since the last PM
        /// are cleared and today is stored as its date (days since 1900-01-01).
        /// </summary>
        public void ResetPMCounters()
        {
            InstrumentConfig.SetDouble((int)UsageParams.ScanHoursSinceLastPM, 0);
            InstrumentConfig.SetDouble((int)UsageParams.NoOfScansSinceLastPM, 0);
            // DateTime.Today has no time part, so the stored value is a whole number of days from
            // the base date.
            InstrumentConfig.SetDouble((int)UsageParams.DateOfLastPM, (DateTime.Today - new DateTime(1900, 1, 1)).TotalDays);
            SaveInstrumentConfig();
        }

        public void ResetRedLaserUsageCount()
        {
            InstrumentConfig.SetDouble((int)UsageParams.HoursOfRedLaserUsage, 0);
            SaveInstrumentConfig();
        }

        public void ResetGreenLaserUsageCount()
        {
            InstrumentConfig.SetDouble((int)UsageParams.HoursOfGreenLaserUsage, 0);
            SaveInstrumentConfig();
        }

        private void AddUsage(UsageParams key, double amount)
        {
            // A key missing from the configuration is skipped, not created. Example:
            // TotalNoOfScans 41 plus 1 becomes 42.
            if (InstrumentConfig.ContainsItem((int)key) != string.Empty)
                InstrumentConfig.SetDouble((int)key, InstrumentConfig.GetDouble((int)key) + amount);
        }

        private void UpdateScanUsage(TimeSpan scanTime)
        {
            // Example: a 90-second scan adds 0.025 h to both hour counters and 1 to both scan
            // counters.
            AddUsage(UsageParams.TotalScanHours, scanTime.TotalHours);
            AddUsage(UsageParams.TotalNoOfScans, 1);
            AddUsage(UsageParams.ScanHoursSinceLastPM, scanTime.TotalHours);
            AddUsage(UsageParams.NoOfScansSinceLastPM, 1);
            Logger.Instance.Log((int)MgrInfo.UsageUpdatingDetails, scanTime.TotalHours);
            // Saved after every scanned slide; a failed save is only logged.
            SaveInstrumentConfig();
        }

        private void UpdateLaserUsage()
        {
            // Returns at once when no interval is open, so a switch-off by the time-out followed
            // by the exit counts the hours once.
            if (m_LasersOnSince == DateTime.MinValue)
                return;
            double hours = (DateTime.Now - m_LasersOnSince).TotalHours;
            m_LasersOnSince = DateTime.MinValue;
            AddUsage(UsageParams.HoursOfRedLaserUsage, hours);
            // Both counters get the same hours, measured from the last warm-up.
            AddUsage(UsageParams.HoursOfGreenLaserUsage, hours);
            SaveInstrumentConfig();
        }
        #endregion

        #region Log messages
        /// <summary>
        /// Found by BuildAllLogMsgs through this attribute; it registers the texts of this class's
        /// messages by code, and their placeholders must match the arguments the Log calls pass.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.State;
            LogMsg.LogLevel level = LogMsg.LogLevel.Error;
            // {0} is the file and {1} the exception message, as the ScannerException calls in
            // LoadScanConfig pass them.
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadScanConfigFailed, "Loading the scan configuration '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadChipPackagesFailed, "Loading the chip packages '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadScanRegionsFailed, "Loading the scan regions '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadScanProtocolsFailed, "Loading the scan protocols '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadConfigFailed, "Configuring the instrument failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadAppConfigFailed, "Loading the application configuration '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadInstrReadOnlyConfigFailed, "Loading the instrument read-only configuration failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadInstrRWDefaultConfigFailed, "Loading the instrument read-write default configuration failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadAmadidMapFailed, "Loading the AMADID map '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.LoadInstrReadWriteConfigFailed, "Loading the instrument read-write configuration failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.SaveAppConfigFailed, "Saving the application configuration failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.SaveInstrConfigFailed, "Saving the instrument configuration failed: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.OnExitException, "Exception while exiting: {0}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrErrs.StopWfTreadFailed, "Stopping the workflow '{0}' failed: {1}"));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.StateMachineFailure, "{0} of slot {1} ended with '{2}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.StateMachineUnknownException, "State machine '{0}' stopped: {1}"));
            // UserLog rendering only on the safety messages; F2 formats temperatures and F0 fan
            // speeds.
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.HighTempError, "{0} is {1:F2}, above its alarm limit {2:F2}.", LogMsg.LogRendering.UserLog));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.FanSpeedError, "{0} is {1:F0}, below its alarm limit {2:F0}.", LogMsg.LogRendering.UserLog));

            // The level carries on down the list: everything after this is a warning, including
            // the two MgrInfo codes below.
            level = LogMsg.LogLevel.Warning;
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.HighTempWarning, "{0} is {1:F2}, above its warning limit {2:F2}.", LogMsg.LogRendering.UserLog));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.FanSpeedWarning, "{0} is {1:F0}, below its warning limit {2:F0}.", LogMsg.LogRendering.UserLog));
            // Logged by the main window (Scanner.exe) during start-up and on system events.
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrWarnings.ReceivedOSPowerModeSuspendEvent, "The PC is suspending; the connection to the scanner is lost."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.DefaultDataDirNotDefined, "No default scan data folder is set; scans go to the temporary data folder."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.DefaultDataDirError, "The default scan data folder '{0}' cannot be used ({1}); scans go to the temporary data folder."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.PreferredUserGuideNotMatchDx, "The preferred user guide does not match the scanner model."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.PreferredUserGuideNotDefined, "No user guide of the scanner model was found."));

            // From here on every message is registered at Info level.
            level = LogMsg.LogLevel.Info;
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.HighTempWarningCleared, "{0} is back within its limits ({1:F2})."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateErrs.FanSpeedWarningCleared, "{0} is back within its limits ({1:F0})."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.LoadedPackage, "Loaded chip package '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.LoadedRegion, "Loaded scan region '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.LoadedProtocol, "Loaded scan protocol '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)MgrInfo.UsageUpdatingDetails, "Usage counters updated after a scan of {0:F4} h."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateInfo.MainStateChange, "Main state changed from '{0}' to '{1}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateInfo.StateChange, "{0} changed from '{1}' to '{2}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateInfo.StopImmediateFlagSet, "Stop immediately requested."));
            LogMsgs.Add(new LogMsg(level, scope, (int)StateInfo.StopImmediateFlagReset, "Stop immediately request handled."));
        }
        #endregion
    }
}
