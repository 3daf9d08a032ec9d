/*
 * Runs the scanner application's startup behind a splash screen and then hosts its main window.
 * The constructor works in stages: log tables and viewers, application config, a background online
 * version check, the data folder, an optional diagnostic logon, scan and instrument configs, then
 * the connectivity and firmware checks. From these it settles StartState, starts the ScannerMgr
 * state machine with it, and only then calls InitializeComponent. Configuration load failures shut
 * the application down. Later failures move StartState to Offline, except a failed connectivity
 * test, where the user chooses between offline and quitting. Window_Loaded binds computed
 * properties to the status bar, menus and LED, and they are refreshed by raising PropertyChanged
 * when ScannerMgr reports a change or the window is activated.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Text.RegularExpressions;  // for Regex
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UILib;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;
using MgrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Errs;
using MgrWarnings = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Warnings;
using MgrInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Info;

namespace Agilent.MicroArrayScanner.Scanner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used only by UpdateSBInfoVisibility, which wraps itself in this delegate so it can
        /// re-run on the dispatcher thread through Dispatcher.Invoke when it is called from another
        /// thread.
        /// </summary>
        protected delegate void NoArgDelegate();

        #region Fields

        /// <summary>
        /// Runs DoOnlineCheckVersion and is created by TryOnlineCheckUpdate during the constructor.
        /// Threads are foreground by default, so a check still running at exit would keep the
        /// process alive; OnClosing aborts it if IsAlive is still true. It stays null if thread
        /// creation failed, which OnClosing also checks.
        /// </summary>
        private Thread m_CheckSWUpgradeThread = null;

        /// <summary>
        /// One-shot countdown that blanks ScannerStatusMsg after the latest user log message has
        /// been shown for a minute. OnUserLogViewerPropertyChanged restarts it on each new message
        /// and StatusResetTimer_Tick stops it. The Tick handler and interval are attached near the
        /// end of the constructor.
        /// </summary>
        private DispatcherTimer m_StatusResetTimer = new DispatcherTimer();
        #endregion // Fields

        /// <summary>
        /// Raised only through OnPropertyChanged. Its subscribers are the bindings created in
        /// Window_Loaded, whose Source is this window, so any property that is not raised here is
        /// never re-read by the UI.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructor
        /// <summary>
        /// Every step up to InitializeComponent runs before any window content exists, so message
        /// boxes shown here are owned by the splash window. Order matters: ScannerMgr must exist
        /// before InitLog and FullStatus, and the application config must be loaded before anything
        /// reads AppConfig (the online check thread, the laser timeout, the data folder and the
        /// diagnostic account). Each early return skips InitializeComponent and every later
        /// registration.
        /// </summary>
        public MainWindow()
        {
            // This stays false on every early exit, and UIModeFrameGrid_Initialized checks it, so
            // no UIModeFrameCtrl is built unless all configuration below loaded.
            IsInitConfigDone = false;

            try
            {
                // These statics are cleared before the check thread is started, so a value left
                // from an earlier window never shows. DoOnlineCheckVersion clears them again on
                // its own thread before it fills them.
                LatestSWVersion = string.Empty;
                LatestSWReleaseDate = string.Empty;

                // This is the default passed to StartSMProc. The steps below only ever move it to
                // Offline, and none of them set any other state.
                StartState = SystemStates.StartUp;

                // Names the UI thread so it can be told apart from the CheckSWUpgrade thread
                // started further down.
                Thread.CurrentThread.Name = "Main";

                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashInitLogMsgTable_Msg"));

                // build all log message table
                ScannerMgrClass.BuildAllLogMsgs();

                // The splash progress climbs in fixed steps (10, 20, 30, 40, 50, 60, 70, 80, 95)
                // as the stages complete. The 95 step is skipped when the scanner ends up offline
                // or the mode is Diagnostic.
                Splasher.SetProgress(10);

                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashInitLogger_Msg"));
                // init all log windows
                SysLogViewer = new Agilent.MicroArrayScanner.UILib.LogViewerCtrl();
                UserLogViewer = new Agilent.MicroArrayScanner.UILib.LogViewerCtrl();
                ScanRptViewer = new Agilent.MicroArrayScanner.UILib.LogViewerCtrl();
                // Any startup mode other than Normal passes true, so Diagnostic and AllowDiag
                // behave alike here. InitLog receives the same flag below.
                ScannerMgr = new ScannerMgrClass((Application.Current as ScannerApp).AppStartupMode != StartupMode.Normal);
                // FullStatus receives the ScannerMgr just built, so these two lines must stay in
                // this order.
                FullStatusViewer = new FullStatus(ScannerMgr);

                // init log system
                InitLog((Application.Current as ScannerApp).AppStartupMode != StartupMode.Normal);

                // From here on the loading helpers show their own error box and rethrow, and the
                // catch at the end of this block turns any rethrow into an application shutdown.
                Splasher.SetProgress(20);

                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashLoadAppCfg_Msg"));
                // load application configuration file
                LoadApplicationConfig();

                // The online check is started only after LoadApplicationConfig, because
                // DoOnlineCheckVersion reads its URL and key from AppConfig.
                Splasher.SetProgress(30);

                // check online to see if new version available
                TryOnlineCheckUpdate();
                // Takes the integer config value and multiplies it by 60 before storing it on
                // ScannerMgr. For example, a configured 30 becomes 1800. It relies on
                // LoadApplicationConfig having run.
                ScannerMgr.m_LaserOffTimeout = ScannerMgr.AppConfig.GetInt(202245572) * 60;

                // This may clear an unusable data folder setting and save the application config.
                // It also sets Globals.DefaultDataDir before any scanning configuration is loaded.
                SetupDefaultDataFolder();

                // check if diag logon is required
                if ((Application.Current as ScannerApp).AppStartupMode != StartupMode.Normal)
                {
                    // An empty account string means no logon is required, so both checks below are
                    // skipped.
                    string accountInfo = string.Empty;
                    accountInfo = ScannerMgr.AppConfig.GetString(202245061);
                    // if account info is encrypted
                    if (accountInfo != string.Empty)
                    {
                        // A stored, non-empty account string is decrypted with a fixed key. The
                        // decrypted text is what the logon dialog receives.
                        accountInfo = Crypt.Decrypt(accountInfo, "DECRYPT_KEY_PLACEHOLDER");
                    }

                    // this condition is true ONLY if we need to logon then logon failed
                    if (accountInfo != string.Empty)
                    {
                        // ShowDialog returns a nullable bool. Only an explicit false stops
                        // startup; true or null lets it continue.
                        bool? logOnResult = (new DiagModeLogOnWnd(accountInfo) { Owner = Splasher.SplashWnd, WindowStartupLocation = WindowStartupLocation.CenterOwner }).ShowDialog();
                        if (logOnResult == false)
                        {
                            // user canceled logon, then close the window/do the termination stuff
                            Splasher.CloseSplash();
                            // Shutdown does not end the constructor, so the return that follows is
                            // what keeps the rest of startup from running. IsInitConfigDone stays
                            // false on this path.
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                }

                // Scan configuration is loaded only after any diagnostic logon has succeeded.
                Splasher.SetProgress(40);

                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashLoadScanCfg_Msg"));
                // load scanning configuration file
                LoadScanConfig();

                // The read-only defaults and ConfigInstr below run in offline and Diagnostic modes
                // as well. The read-write configuration is loaded later, and only when the scanner
                // is reachable.
                Splasher.SetProgress(50);

                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashLoadInstrDefaultCfg_Msg"));
                // load history instrument configuration file, update the related instrument variables we read
                LoadInstrReadOnlyConfig();

                // update instrument variables base on read-only configuration file we load
                ConfigInstr();
            }
            catch
            {
                // splash screen/shut down instrument connection
                Splasher.CloseSplash();
                // The helpers called above show their own message before rethrowing. This catch
                // only closes the splash and shuts down, and the return skips InitializeComponent.
                Application.Current.Shutdown();

                return;
            }

            // Set only once every configuration step above has finished. After this point a
            // failure no longer stops the application.
            IsInitConfigDone = true;

            Splasher.SetProgress(60);

            // not run those stuff if in diag mode
            if ((Application.Current as ScannerApp).AppStartupMode != StartupMode.Diagnostic)
            {
                // update splash screen
                Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashTestConnectivity_Msg"));
                // test connectivity
                try
                {
                    // In Diagnostic mode this whole section is skipped: no connectivity test,
                    // firmware check or read-write config, so StartState stays StartUp.
                    TryInstrumentConnectivity();
                }
                catch (Exception)
                {
                    // A failed FTP or TCP test lands here. Answering No quits. Answering Yes
                    // continues with StartState forced to Offline, which also skips the firmware
                    // check below.
                    if (!ShowYesNoMsgBox(LocalizedMainUIMsgResources.GetString("mbNoScanner_Msg")))
                    {
                        Splasher.CloseSplash();
                        Application.Current.Shutdown();

                        return;
                    }

                    // Offline here means vcResult stays null, so the branch below sets Offline
                    // again and the read-write configuration is skipped.
                    StartState = SystemStates.Offline;
                }

                Splasher.SetProgress(70);

                // It stays null when the scanner is offline or when the version check throws. Both
                // cases are treated as offline below.
                FirmwareVersionCompare.CompareResult vcResult = null;
                if (StartState != SystemStates.Offline)
                {
                    // update splash screen
                    Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashCheckVersion_Msg"));
                    try
                    {
                        // This must come after TryInstrumentConnectivity, because the result is
                        // compared against the ScanServerVersionHash that connectivity test
                        // stored.
                        vcResult = ScannerMgr.ConfigMgr.CheckScannerFWVersion();
                    }
                    catch (Exception ex)
                    {
                        // The error is only reported here; the null vcResult then forces Offline.
                        ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbCheckVersionErr_Msg"), ex.Message));
                    }
                }

                // process version check result to decide if we would upgrade scanner FW or not
                // (Same: the scanner runs the firmware of this software; HostNewer: this software
                // brings newer firmware; HostOlder: the scanner's firmware is newer)
                if (vcResult == null)
                {
                    // Covers both a skipped check and a failed check.
                    StartState = SystemStates.Offline;
                }
                else if (vcResult.ResultCode == FirmwareVersionCompare.CompareResult.ResultType.Same)
                {
                    // check the version of the scan server with the version of the config manifest file
                    if (ScanServerVersionHash != vcResult.InstalledManifestFileHash)
                    {
                        // The firmware versions match, but the hash reported over TCP differs from
                        // the installed manifest hash. Startup then continues offline.
                        ShowErrorMsgBox(LocalizedMainUIMsgResources.GetString("mbLoadedFWNotMatchManifest_Msg"));
                        StartState = SystemStates.Offline;
                    }
                }
                else if (vcResult.ResultCode == FirmwareVersionCompare.CompareResult.ResultType.HostNewer)
                {
                    // promp user to decide if we would upgrade or not
                    if (PromptForUpgradeFW(vcResult))
                    {
                        // upgrade
                        // update splash screen
                        Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashDoFWUpgrade_Msg"));
                        try
                        {
                            // A successful upgrade still falls through to Offline below, so the
                            // read-write configuration is not sent during this session.
                            ScannerMgr.ConfigMgr.ScannerFirmwareUpgrade();

                            ShowInfoMsgBox(LocalizedMainUIMsgResources.GetString("mbFWUpgradeDone_Msg"));
                        }
                        catch (Exception ex)
                        {
                            ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbFWUpgradeErr_Msg"), ex.Message));
                        }

                        // Reached only when the user agreed to upgrade, whatever the outcome of
                        // the upgrade. When PromptForUpgradeFW returns false, StartState is
                        // whatever it set. In AllowDiag mode an option other than No or DoUpgrade
                        // leaves StartState unchanged, and startup continues online.
                        StartState = SystemStates.Offline;
                    }
                }
                else
                {
                    // incompatible, need host sw upgrade
                    ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbOldHostSWVersion_Msg"), vcResult.InstalledVersion, vcResult.ReleasedVersion));
                    // HostOlder and any other result code end here. The message shows the
                    // installed and released versions, and the scanner is left offline.
                    StartState = SystemStates.Offline;
                }

                Splasher.SetProgress(80);

                // if connectivity is not OK, we are done
                if (StartState != SystemStates.Offline)
                {
                    // load current instrument configuration file and send them to instrument by calling SetConfig() API
                    try
                    {
                        // Runs only when the scanner is still considered online after the
                        // connectivity and firmware checks.
                        Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashCfgInstrument_Msg"));
                        // The read-write configuration must be loaded before ConfigInstr sends the
                        // instrument settings. The read-only defaults were already applied
                        // earlier.
                        LoadInstrReadWriteConfig();
                        ConfigInstr();
                    }
                    catch
                    {
                        // Both helpers have already shown their error. Unlike the earlier
                        // configuration stage, a failure here does not shut down; startup only
                        // goes offline.
                        StartState = SystemStates.Offline;
                    }

                    Splasher.SetProgress(95);
                }
            }

            // check preferred user guide file for the corresponding model
            this.CheckPreferredUserGuideFile();

            // now start scanner state machine
            ScannerMgr.StartSMProc(StartState);

            // init main window after every else that can be reasonably done to minimize perceived Main Window startup time
            InitializeComponent();

            // register listener for handling scanner manager property changed
            ScannerMgr.PropertyChanged += new PropertyChangedEventHandler(OnScannerMgrPropertyChanged);
            // The user log viewer is hooked only outside Diagnostic mode, so only then are user
            // log messages copied to the status bar.
            if ((Application.Current as ScannerApp).AppStartupMode != StartupMode.Diagnostic && UserLogViewer != null)
            {
                // register listener for handling user log viewer property changed
                UserLogViewer.PropertyChanged += new PropertyChangedEventHandler(OnUserLogViewerPropertyChanged);
            }

            // The brush is set without raising PropertyChanged. That is enough, because the LED
            // binding is only created in Window_Loaded and reads the current value then.
            InstrLEDColorBrush = Brushes.DarkGray;

            // The status reset timer is wired here, but it is first started by
            // OnUserLogViewerPropertyChanged.
            m_StatusResetTimer.Tick += this.StatusResetTimer_Tick;
            // TimeSpan(hours, minutes, seconds), so one minute.
            m_StatusResetTimer.Interval = new TimeSpan(0, 1, 0);

            // Any failure to subscribe to the system events is ignored, and the window still
            // opens. OnClosed removes both handlers.
            try
            {
                // register power mode change event, the event will be generate when the system started hibernate
                Microsoft.Win32.SystemEvents.PowerModeChanged += this.OnSysPowerModeChanged;

                // register user session connect/disconnect event
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(OnSystemSessionSwitched);
            }
            catch
            {
                // just pass
            }
        }
        #endregion // Constructor

        #region Property WindowHeightMin
        /// <summary>
        /// Applied as MinHeight in Window_Loaded.
        /// </summary>
        public static double WindowHeightMin
        {
            get
            {
                return 800;
            }
        }
        #endregion // Property WindowHeightMin

        #region Property WindowWidthMin
        /// <summary>
        /// Applied as MinWidth in Window_Loaded.
        /// </summary>
        public static double WindowWidthMin
        {
            get
            {
                return 1010;
            }
        }
        #endregion // Property WindowWidthMin

        #region Property LatestSWVersion
        /// <summary>
        /// Static, and written by the online check thread. An empty value means no valid online
        /// version was found. OnSBInfo_MouseDown and UpdateSBInfoVisibility both treat an empty
        /// value as nothing to report.
        /// </summary>
        public static string LatestSWVersion
        {
            get;
            protected set;
        }
        #endregion // Property LatestSWVersion

        #region Property LatestSWReleaseDate
        /// <summary>
        /// Filled together with LatestSWVersion, and only when the online version string is valid.
        /// </summary>
        public static string LatestSWReleaseDate
        {
            get;
            protected set;
        }
        #endregion // Property LatestSWReleaseDate

        #region Property UIModeFrame
        /// <summary>
        /// Created once in UIModeFrameGrid_Initialized and placed in the grid by
        /// UIModeFrameGrid_Loaded. It stays null if configuration never finished, so every handler
        /// that uses it checks for null first.
        /// </summary>
        public UIModeFrameCtrl UIModeFrame
        {
            get;
            protected set;
        }
        #endregion // Property UIModeFrame

        #region Property ScannerMgr
        /// <summary>
        /// Created in the constructor and shared with every dialog and view the window opens. Most
        /// computed properties read their state through it.
        /// </summary>
        public ScannerMgrClass ScannerMgr
        {
            get;
            protected set;
        }
        #endregion // Property ScannerMgr

        #region Property LogViewer
        /// <summary>
        /// The three log viewers have their callbacks registered with the Logger in InitLog and are
        /// handed to UIModeFrameCtrl.
        /// </summary>
        public LogViewerCtrl SysLogViewer
        {
            get;
            protected set;
        }
        
        public LogViewerCtrl UserLogViewer
        {
            get;
            protected set;
        }

        public LogViewerCtrl ScanRptViewer
        {
            get;
            protected set;
        }
        #endregion // Property LogViewer

        #region Property FullStatusViewer
        public FullStatus FullStatusViewer
        {
            get;
            protected set;
        }
        #endregion // Property FullStatusViewer

        #region Property ScannerStatusMsg
        /// <summary>
        /// An auto-property, so each writer raises PropertyChanged("ScannerStatusMsg") itself. It
        /// holds the last user log message until the reset timer blanks it.
        /// </summary>
        public string ScannerStatusMsg
        {
            get;
            protected set;
        }
        #endregion // Property ScannerStatusMsg

        #region Property InstrLEDColorBrush

        /// <summary>
        /// Chosen from the main state by UpdateInstrLED and bound to the LED shape's Fill.
        /// </summary>
        public SolidColorBrush InstrLEDColorBrush
        {
            get;
            protected set;
        }
        #endregion // Property InstrLEDColorBrush

        #region Property StartState

        /// <summary>
        /// Decides the state passed to StartSMProc. Later code can still write it, but the
        /// constructor reads it only for that call.
        /// </summary>
        private SystemStates StartState
        {
            get;
            set;
        }
        #endregion // Property StartState

        /// <summary>
        /// The backing field for SBInfoMessage, written only through its setter.
        /// </summary>
        private string m_SBInfoMsg;

        #region Property ScanServerVersionHash
        /// <summary>
        /// Filled by TryInstrumentConnectivity from the TCP connection test. It is compared with
        /// the manifest hash when the firmware versions are the same.
        /// </summary>
        private string ScanServerVersionHash
        {
            get;
            set;
        }
        #endregion // Property ScanServerVersionHash


        #region Property MainStateInfo
        /// <summary>
        /// The main state enum's name, as shown in the status bar.
        /// </summary>
        public string MainStateInfo
        {
            get
            {
                return ScannerMgr.MainState.ToString();
            }
        }
        #endregion // Property MainStateInfo

        #region Property SBInfoMessage

        public string SBInfoMessage
        {
            get
            {
                return m_SBInfoMsg;
            }

            // Raises SBInfoVisibility as well, because that property is computed from this message
            // and has no setter of its own to notify.
            protected set
            {
                m_SBInfoMsg = value;
                OnPropertyChanged("SBInfoMessage");
                OnPropertyChanged("SBInfoVisibility");
            }
        }
        #endregion // Property SBInfoMessage

        #region Property SBInfoVisibility
        public Visibility SBInfoVisibility
        {
            get
            {
                // An empty message hides the info icon. Hidden keeps its layout space, so the
                // status bar does not shift.
                if (SBInfoMessage == string.Empty)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion // Property SBInfoVisibility

        #region Property AllowDiag
        /// <summary>
        /// True only for the AllowDiag startup mode, not for Diagnostic. It decides between the
        /// firmware upgrade dialog and a yes/no prompt, and whether the mode menu group stays in
        /// the menu bar.
        /// </summary>
        public bool AllowDiag
        {
            get
            {
                return (Application.Current as ScannerApp).AppStartupMode == StartupMode.AllowDiag;
            }
        }
        #endregion // Property AllowDiag

        #region Property CanSwitchToDiagMode
        /// <summary>
        /// Bound to MenuUIMode's IsEnabled, and re-raised whenever ScannerMgr reports a MainState
        /// change.
        /// </summary>
        public bool CanSwitchToDiagMode
        {
            get
            {
                // only if the on-line execution mode, do we have the option to switch to diagnostic mode
                return ScannerMgr.CanSwitchToDiagMode;
            }
        }
        #endregion // Property CanSwitchToDiagMode

        #region Property CanSwitchOnLasers
        /// <summary>
        /// Enabled only while the main state is LasersOff (switched off after the idle time-out).
        /// </summary>
        public bool CanSwitchOnLasers
        {
            // Re-raised on MainState changes so the Switch On Lasers menu item follows the state.
            get
            {
                return (ScannerMgr.MainState == SystemStates.LasersOff);
            }
        }
        #endregion // Property CanSwitchOnLasers

        #region Property IsConnected
        /// <summary>
        /// Raised after every ScannerMgr property change and on window activation.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ScannerMgr.Connected;
            }
        }
        #endregion // Property IsConnected

        #region Property CanDoSelfTest
        /// <summary>
        /// MenuSelfTest_Click uses this same check and builds its explanation from the same three
        /// conditions. For example, in normal mode with the door closed, an empty cassette and the
        /// state Scanning, this returns false.
        /// </summary>
        public bool CanDoSelfTest
        {
            get
            {
                // in diag mode, skip the conditions check and allow user to execute anytime he/she wants
                if (ScannerMgr.IsInDiagMode)
                {
                    // Diagnostic sessions skip every door, cassette and state check.
                    return (true);
                }
                // for normal mode, the following conditions have to be met:
                // 1. door must be closed
                // 2. cassette should be empty
                // 3. state should be idle
                else if (!ScannerMgr.IsDoorClosed || ScannerMgr.SlotMgr.HasSlotInCassette)
                {
                    // An open door or a loaded cassette refuses the self-test whatever the state.
                    return (false);
                }
                else
                {
                    // Even with the door closed and the cassette empty, only the Idle state allows
                    // it.
                    return (ScannerMgr.MainState == SystemStates.Idle);
                }
            }
        }
        #endregion // Property CanDoSelfTest

        #region Property CanDoSnapshot
        /// <summary>
        /// A snapshot needs either a live connection or a diagnostic session.
        /// </summary>
        public bool CanDoSnapshot
        {
            get
            {
                return (ScannerMgr.Connected || ScannerMgr.IsInDiagMode);
            }
        }
        #endregion // Property CanDoSnapshot

        #region Property CanInputBarcode
        public bool CanInputBarcode
        {
            get
            {
                // Barcode input is allowed only outside diagnostic sessions and while the door is
                // open. It is re-raised on CassetteState changes.
                return (!ScannerMgr.IsInDiagMode && ScannerMgr.IsDoorOpen);
            }
        }

        #endregion // Property CanInputBarcode

        #region Property TotalScanningTimeRemainInfo
        public string TotalScanningTimeRemainInfo
        {
            get
            {
                // Formats the remaining scan time with the localized hour and minute labels.
                return Utils.GetFormatedTimeInfo(ScannerMgr.SlotMgr.GetTotalScanningTimeRemain(), LocalizedUILibMsgResources.GetString("strTimeHour"), LocalizedUILibMsgResources.GetString("strTimeMinute"));
            }
        }

        #endregion // Property TotalScanningTimeRemainInfo

        #region Property TotalImageFileSizeNeedInfo
        public string TotalImageFileSizeNeedInfo
        {
            get
            {
                // Formats the needed image storage with the localized GB, MB and KB labels.
                return Utils.GetFormatedFileSizeInfo(ScannerMgr.SlotMgr.GetTotalImageFileSizeNeed(), LocalizedUILibMsgResources.GetString("strSizeGB"), LocalizedUILibMsgResources.GetString("strSizeMB"), LocalizedUILibMsgResources.GetString("strSizeKB"));
            }
        }
        #endregion // Property TotalImageFileSizeNeedInfo

        #region Property HasCalibWarnings
        public bool HasCalibWarnings
        {
            get
            {
                // Enables the Reset Calibration Warnings menu item.
                return ScannerMgr.Instrument.HasPMTCalibWarnings;
            }
        }
        #endregion // Property HasCalibWarnings

        #region Property HasValidUserGuide
        public bool HasValidUserGuide
        {
            get
            {
                // Checks the file system each time the binding reads it, through
                // GetPreferredUserGuidePath. It is true only when the configured PDF exists.
                return (!string.IsNullOrEmpty(GetPreferredUserGuidePath()));
            }
        }
        #endregion // Property HasValidUserGuide

        #region Property IsInitConfigDone
        /// <summary>
        /// Guards UIModeFrameGrid_Initialized against building the mode frame when startup
        /// configuration failed.
        /// </summary>
        private bool IsInitConfigDone
        {
            get;
            set;
        }
        #endregion // Property IsInitConfigDone

        #region Method SetupDiagMenuItems
        /// <summary>
        /// Inserts or removes the two diagnostic menu items, checking Contains first, so repeated
        /// calls never add an item twice. Each item goes just before MenuToolsLastSeparator, or at
        /// the end when that separator is not in the menu. For example, with the separator at index
        /// 5, the script window is inserted at 5 and the separator moves to 6. The test output
        /// finder is then inserted at 6, so both items sit before the separator in that order.
        /// </summary>
        public void SetupDiagMenuItems(bool inDiagSession)
        {
            bool currentStatus = false;
            int sepIndex = -1;

            currentStatus = MenuToolsGroup.Items.Contains(MenuScriptWnd);
            if (inDiagSession && !currentStatus)
            {
                sepIndex = MenuToolsGroup.Items.IndexOf(MenuToolsLastSeparator);
                if (sepIndex < 0)
                {
                    // put the setting window at the end of the items
                    sepIndex = MenuToolsGroup.Items.Count;
                }
                MenuToolsGroup.Items.Insert(sepIndex, MenuScriptWnd);
            }
            if (!inDiagSession && currentStatus)
            {
                // remove the menu item
                MenuToolsGroup.Items.Remove(MenuScriptWnd);
            }

            currentStatus = MenuToolsGroup.Items.Contains(MenuTestOutputFinder);
            if (inDiagSession && !currentStatus)
            {
                sepIndex = MenuToolsGroup.Items.IndexOf(MenuToolsLastSeparator);
                if (sepIndex < 0)
                {
                    // put the setting window at the end of the items
                    sepIndex = MenuToolsGroup.Items.Count;
                }
                MenuToolsGroup.Items.Insert(sepIndex, MenuTestOutputFinder);
            }
            if (!inDiagSession && currentStatus)
            {
                // remove the menu item
                MenuToolsGroup.Items.Remove(MenuTestOutputFinder);
            }

            // Refreshes the menu's item view after the Insert and Remove calls.
            MenuToolsGroup.Items.Refresh();
        }
        #endregion // Method SetupDiagMenuItems

        #region Method OnScannerMgrPropertyChanged
        /// <summary>
        /// Handles every ScannerMgr property change. Only MainState updates the LED and the
        /// diag-mode and laser flags, and only CassetteState re-raises barcode input. The
        /// status-bar and menu properties below are re-raised whatever the property name.
        /// </summary>
        public void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "MainState")
            {
                UpdateInstrLED();

                // handle the allowed functions base on the new state
                OnPropertyChanged("CanSwitchToDiagMode");
                // The LED brush has already been notified inside UpdateInstrLED.
                OnPropertyChanged("CanSwitchOnLasers");
            }
            else if (data.PropertyName == "CassetteState")
            {
                // handle the allowed functions base on the new state/condition
                OnPropertyChanged("CanInputBarcode");
            }

            // update none property members
            OnPropertyChanged("ScannerStatusMsg");
            OnPropertyChanged("MainStateInfo");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("CanDoSelfTest");
            OnPropertyChanged("CanDoSnapshot");
            OnPropertyChanged("TotalImageFileSizeNeedInfo");
            OnPropertyChanged("TotalScanningTimeRemainInfo");
            OnPropertyChanged("HasCalibWarnings");
        }
        #endregion // Method OnScannerMgrPropertyChanged

        #region Method OnUserLogViewerPropertyChanged
        /// <summary>
        /// Runs only for LastLogMsg. Stopping and then starting the timer restarts the countdown,
        /// so each new message stays a full minute after the latest one.
        /// </summary>
        public void OnUserLogViewerPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "LastLogMsg")
            {
                // stop the timer
                m_StatusResetTimer.Stop();

                // grab the last user log message and duplicate it to status bar info
                ScannerStatusMsg = UserLogViewer.LastLogMsg;
                OnPropertyChanged("ScannerStatusMsg");

                // start the timer
                m_StatusResetTimer.Start();
            }
        }
        #endregion

        #region Method UpdateSBInfoVisibility
        /// <summary>
        /// May be called from any thread. Off the UI thread, Dispatcher.Invoke re-runs this method
        /// synchronously on the dispatcher. On the UI thread it sets the icon's visibility from
        /// LatestSWVersion instead of from SBInfoMessage.
        /// </summary>
        public void UpdateSBInfoVisibility()
        {
            if (this.Dispatcher.CheckAccess())
            {
                // it is in the same thread
                imgSBInfo.Visibility = (LatestSWVersion == string.Empty ? Visibility.Hidden : Visibility.Visible);
            }
            else
            {
                // it is in the other thread
                this.Dispatcher.Invoke(new NoArgDelegate(UpdateSBInfoVisibility));
            }
        }
        #endregion

        #region Method OnlineGetVersionInfo
        /// <summary>
        /// Downloads the page at hyperlink and scans its meta tags for one whose name attribute is
        /// "keywords". It takes that tag's content, splits it on commas, and for each entry
        /// containing verInfoKey splits on spaces and picks the Version: and ReleaseDate: tokens.
        /// Both outputs start empty and stay empty on any failure.
        /// </summary>
        static public void OnlineGetVersionInfo(string hyperlink, string verInfoKey, out string version, out string releaseDate)
        {
            version = string.Empty;
            releaseDate = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(hyperlink);
                request.Method = "GET";
                // A cookie container is needed before a cookie can be attached to the request.
                request.CookieContainer = new System.Net.CookieContainer();

                System.Net.Cookie cookie = new System.Net.Cookie();
                cookie.Name = "CountryCode";
                cookie.Value = "US";
                cookie.Domain = ".agilent.com";
                cookie.Path = "/";
                // The CountryCode cookie is attached for the requested URL.
                request.CookieContainer.Add(new Uri(hyperlink), cookie);

                string html = "";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        // The body is decoded as UTF-8, whatever charset the response declares.
                        html = reader.ReadToEnd();
                        reader.Close();
                    }
                    response.Close();
                }

                // Captures each meta tag from its opening bracket to the first closing bracket.
                string pattern = "(?<tag>\\<meta[^\\>]*>)";
                bool boolMeta = false;
                string strContentOfMeta = "";
                foreach (Match m in Regex.Matches(html, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture))
                {
                    string str = m.Value.ToString();
                    // The pattern variable is reused here for attribute parsing. An attribute name
                    // is word characters or hyphens, and the value can be double-quoted,
                    // single-quoted or unquoted. ExplicitCapture keeps only the named groups.
                    pattern = "(?<name>\\b(\\w|-)+\\b)\\s*=\\s*(\"(?<value>[^\"]*)\"|'(?<value>[^']*)'|(?<value>[^\"'<> ]+)\\s*)+";
                    foreach (Match attr in Regex.Matches(str, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture))
                    {
                        // condition: name == keyword
                        if (attr.Groups["name"].ToString().ToLower() == "name" && attr.Groups["value"].ToString().ToLower() == "keywords")
                        {
                            boolMeta = true;
                        }
                        else if (boolMeta == true)
                        {
                            if (attr.Groups["name"].ToString().ToLower() == "content")
                            {
                                strContentOfMeta = attr.Groups["value"].ToString();
                                break;
                            }
                        }
                    }
                    // The outer loop stops at the first keywords meta tag, even when that tag gave
                    // no content.
                    if (boolMeta == true)
                    {
                        break;
                    }
                }

                // An empty content value leaves both outputs empty.
                if (boolMeta == true && strContentOfMeta.Length > 0)
                {
                    string[] strKeywords = strContentOfMeta.Split(',');
                    foreach (string strKeyword in strKeywords)
                    {
                        if (strKeyword.Contains(verInfoKey))
                        {
                            // For example, the entry "Key Version:9.1 ReleaseDate:R1" with
                            // verInfoKey "Key" sets version to "9.1" and releaseDate to "R1". When
                            // several entries contain the key, the last one wins.
                            string[] strValues = strKeyword.Split(' ');
                            foreach (string strValue in strValues)
                            {
                                if (strValue.StartsWith("Version:", StringComparison.OrdinalIgnoreCase))
                                {
                                    version = strValue.Replace("Version:", string.Empty);
                                }
                                else if (strValue.StartsWith("ReleaseDate:", StringComparison.OrdinalIgnoreCase))
                                {
                                    releaseDate = strValue.Replace("ReleaseDate:", string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Network, cookie and parsing failures all end here with both outputs empty, which
                // DoOnlineCheckVersion treats as no valid version.
                string str = exc.Message;
                return;
            }
        }
        #endregion

        #region Method UpdateInstrLED
        /// <summary>
        /// Yellow while lasers warm up, green while scanning or stopping a scan, red for
        /// error and suspended operation; every other state is dark gray.
        /// </summary>
        protected void UpdateInstrLED()
        {
            // Called only when ScannerMgr reports a MainState change. Suspending and Suspended
            // share Error's red.
            switch (ScannerMgr.MainState)
            {
                case SystemStates.WarmUp:
                    InstrLEDColorBrush = Brushes.Yellow;
                    break;
                case SystemStates.Scanning:
                case SystemStates.StoppingScan:
                    InstrLEDColorBrush = Brushes.Green;
                    break;
                case SystemStates.Error:
                    InstrLEDColorBrush = Brushes.Red;
                    break;
                case SystemStates.Suspending:
                case SystemStates.Suspended:
                    InstrLEDColorBrush = Brushes.Red;
                    break;
                default:
                    InstrLEDColorBrush = Brushes.DarkGray;
                    break;
            }

            // notify the binding members
            OnPropertyChanged("InstrLEDColorBrush");
        }
        #endregion // Method UpdateInstrLED

        #region Method OnClosing
        /// <summary>
        /// Close is refused first when ScannerMgr is busy, then when the mode frame declines. Both
        /// early returns skip base.OnClosing, so Closing event handlers do not run for a refused
        /// close. After that the update check thread is aborted and ScannerMgr releases its
        /// resources. An error from OnExit is shown, but the close still goes ahead because
        /// e.Cancel stays false.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!ScannerMgr.CanExit)
            {
                ShowWarningMsgBox(LocalizedUILibMsgResources.GetString("mbSystemBusy_Msg"));
                e.Cancel = true;
                return;
            }

            // commit upgrade user preference viewer settings if necessary
            if (UIModeFrame != null && !UIModeFrame.CanClose())
            {
                e.Cancel = true;
                return;
            }

            // if the thread was still alive, kill it!
            if (m_CheckSWUpgradeThread != null && m_CheckSWUpgradeThread.IsAlive)
            {
                try
                {
                    // An exception from Abort is ignored, so shutdown continues.
                    m_CheckSWUpgradeThread.Abort();
                }
                catch
                { }
            }

            try
            {
                // give away the system resources that is being held in Scanner Manager layer
                ScannerMgr.OnExit();
            }
            catch (Exception ex)
            {
                if (!(ex is ScannerException))
                {
                    // Exceptions other than ScannerException are logged here under the
                    // OnExitException code. A ScannerException is only shown, not logged again
                    // here.
                    ScannerException.Log((int)MgrErrs.OnExitException, ex, ex.Message);
                }
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbShutdownErr_Msg"), ex.Message));
            }
            finally
            {
                // forward the event
                base.OnClosing(e);
            }
        }
        #endregion // Method OnClosing

        #region Method OnClosed
        /// <summary>
        /// SystemEvents is static and keeps references to its handlers, so both must be removed
        /// when the window closes. Removing a new SessionSwitchEventHandler works because delegates
        /// compare equal by target and method.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // release events registered to SystemEvents
            try
            {
                Microsoft.Win32.SystemEvents.PowerModeChanged -= this.OnSysPowerModeChanged;
                Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(OnSystemSessionSwitched);
            }
            catch
            {
                // just pass
            }

            // forward the event
            base.OnClosed(e);
        }
        #endregion // Method OnClosed

        #region Method OnSysPowerModeChanged
        /// <summary>
        /// Only Suspend is logged. Resume and status changes are ignored.
        /// </summary>
        protected void OnSysPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            Microsoft.Win32.PowerModes mode = e.Mode;
            if (mode == Microsoft.Win32.PowerModes.Suspend)
            {
                // the system started hibernate and all the connections are now invalidated
                // log such phenomenon
                Logger.Instance.Log((int)MgrWarnings.ReceivedOSPowerModeSuspendEvent);
            }
        }
        #endregion // Method OnSysPowerModeChanged

        #region Method OnSystemSessionSwitched
        // this event handler is for connect/disconnect to remote desktop/server
        static public void OnSystemSessionSwitched(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Only remote connect and disconnect are logged, at Error level under the UI scope.
            // Local session changes such as lock and unlock are ignored.
            if (e.Reason == Microsoft.Win32.SessionSwitchReason.RemoteConnect || e.Reason == Microsoft.Win32.SessionSwitchReason.RemoteDisconnect)
            {
                // log the user session switched event for tracing purpose
                Logger.Instance.Log("MainWindow", LogMsg.LogScope.UI, LogMsg.LogLevel.Error, "Received the system session switched event: {0}", (e.Reason == Microsoft.Win32.SessionSwitchReason.RemoteConnect ? "RemoteConnect" : "RemoteDisconnect"));
            }
        }
        #endregion // Method OnSystemSessionSwitched

        #region Method UpdateMenuItemStausBarInfo
        /// <summary>
        /// Re-raises every computed status-bar and menu property, so the bindings re-read them on
        /// each activation, apart from ScannerMgr events. HasValidUserGuide, InstrLEDColorBrush and
        /// the SBInfo properties are not included.
        /// </summary>
        protected void UpdateMenuItemStausBarInfo()
        {
            OnPropertyChanged("ScannerStatusMsg");
            OnPropertyChanged("TotalScanningTimeRemainInfo");
            OnPropertyChanged("TotalImageFileSizeNeedInfo");
            OnPropertyChanged("MainStateInfo");
            OnPropertyChanged("CanInputBarcode");
            OnPropertyChanged("CanSwitchOnLasers");
            OnPropertyChanged("CanDoSelfTest");
            OnPropertyChanged("CanDoSnapshot");
            OnPropertyChanged("HasCalibWarnings");
            OnPropertyChanged("CanSwitchToDiagMode");
            OnPropertyChanged("IsConnected");
        }
        #endregion

        #region Method InitLog
        /// <summary>
        /// Configures the logger, removes old log files, then attaches the three viewers'
        /// callbacks. The viewers must already exist, which the constructor ensures. A failure is
        /// shown and rethrown, so startup shuts down.
        /// </summary>
        private void InitLog(bool diagMode)
        {
            try
            {
                // configure log mechanism
                Logger.Instance.Configure(diagMode);

                // remove the old log files
                Logger.Instance.RemoveOldFiles();

                // configure the syslog viewer
                Logger.Instance.InitSysLogViewer(SysLogViewer.LogMsgCallback, SysLogViewer.LogHdrCallback);

                // configure the user log viewer
                Logger.Instance.InitUserLogViewer(UserLogViewer.LogMsgCallback);

                // configure the scan log viewer
                Logger.Instance.InitScanLogViewer(ScanRptViewer.LogMsgCallback);
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbInitLoggerErr_Msg"), ex.Message));
                // A bare throw keeps the original stack. The constructor's catch then closes the
                // splash and shuts down without a second message.
                throw;
            }
        }
        #endregion // Method InitLog

        #region Method LoadApplicationConfig
        /// <summary>
        /// Loads the file at Globals.ApplicationConfigPath into ScannerMgr. Every later AppConfig
        /// read depends on this having succeeded.
        /// </summary>
        private void LoadApplicationConfig()
        {
            try
            {
                // load application configuration file
                ScannerMgr.Configure(Globals.ApplicationConfigPath);
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLoadAppCfgErr_Msg"), ex.Message));
                throw;
            }
        }
        #endregion // Method LoadApplicationConfig

        #region Method LoadScanConfig
        /// <summary>
        /// The same show-then-rethrow pattern as the other loaders. In the constructor a failure
        /// here shuts the application down.
        /// </summary>
        private void LoadScanConfig()
        {
            try
            {
                // load scanning parameter configuration file
                ScannerMgr.LoadScanConfig(false);
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLoadScanCfgErr_Msg"), ex.Message));
                throw;
            }
        }
        #endregion // Method LoadScanConfig

        #region Method LoadInstrReadOnlyConfig
        /// <summary>
        /// Loads the read-only default instrument config. It runs even when the scanner will be
        /// offline, so ConfigInstr always has values.
        /// </summary>
        private void LoadInstrReadOnlyConfig()
        {
            try
            {
                // load the default read-only instrument configuration file
                ScannerMgr.LoadReadOnlyDeafultConfig();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLoadInstrCfgErr_Msg"), ex.Message));
                throw;
            }
        }
        #endregion // Method LoadInstrReadOnlyConfig

        #region Method LoadInstrReadWriteConfig
        /// <summary>
        /// Shows its error and rethrows. The constructor and MenuSelfTest_Click both catch the
        /// rethrow and only set StartState to Offline.
        /// </summary>
        private void LoadInstrReadWriteConfig()
        {
            try
            {
                // load the default read-write instrument configuration file
                ScannerMgr.LoadReadWriteConfig();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLoadInstrCfgErr_Msg"), ex.Message));
                throw;
            }
        }
        #endregion // Method LoadInstrReadWriteConfig

        #region Method ConfigInstr
        /// <summary>
        /// Sends the loaded configuration to the instrument through ScannerMgr. It shares the
        /// load-config error message with the two loaders.
        /// </summary>
        private void ConfigInstr()
        {
            try
            {
                // load configuration
                ScannerMgr.ConfigureInstrument();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLoadInstrCfgErr_Msg"), ex.Message));
                throw;
            }
        }
        #endregion // Method ConfigInstr

        #region Method SetupDefaultDataFolder
        /// <summary>
        /// Validates the configured default data folder. A missing folder is created, an existing
        /// one is tested for write access, and any failure clears the setting. Only a cleared
        /// setting is saved back to the config. The result goes to Globals.DefaultDataDir. For
        /// example, an existing but unwritable "D:\Data" is saved as empty, and DefaultDataDirError
        /// is logged with "D:\Data" and the reason.
        /// </summary>
        private void SetupDefaultDataFolder()
        {
            string errMsg = string.Empty;

            // read current setting from the config file
            string dataFolder = ScannerMgr.AppConfig.GetString(202245569);

            // make a copy of the current setting
            string currentDataFolder = dataFolder;

            if (dataFolder != string.Empty)
            {
                // if it doesn't exist, then create one
                // if it is a network folder and the path is not available, then null the string
                if (!Directory.Exists(dataFolder))
                {
                    try
                    {
                        // A folder that was just created is not then checked for write access.
                        Directory.CreateDirectory(dataFolder);
                    }
                    catch (Exception ex)
                    {
                        errMsg = ex.Message;
                        dataFolder = string.Empty;
                    }
                }
                // if it exists, then check if it is accessible
                // if it is a network folder and the path is not available, then null the string
                else if (!Utils.IsFolderWriteAccessible(dataFolder, out errMsg))
                {
                    dataFolder = string.Empty;
                }

                // if it is empty, write it back to config file
                if (dataFolder == string.Empty)
                {
                    // Saving the cleared value means the rejected path is not read again on the
                    // next start.
                    ScannerMgr.AppConfig.SetString(202245569, dataFolder);
                    ScannerMgr.SaveAppConfig();
                }
            }

            // set the static variable to new setting
            Globals.DefaultDataDir = dataFolder;

            // log the necessary error event
            if (dataFolder == string.Empty)
            {
                // Not-defined is logged when nothing was configured. Error is logged when a
                // configured folder was rejected.
                if (currentDataFolder == string.Empty)
                {
                    Logger.Instance.Log((int)MgrInfo.DefaultDataDirNotDefined);
                }
                else
                {
                    // Removes every CR-LF pair so the reason fits on one log line.
                    errMsg = errMsg.Replace("\r\n", ""); // remove the "\r\n" at the end of the string
                    Logger.Instance.Log((int)MgrInfo.DefaultDataDirError, currentDataFolder, errMsg);
                }
            }
        }
        #endregion // Method SetupDefaultDataFolder

        #region Method CheckPreferredUserGuideFile
        /// <summary>
        /// First checks the stored preferred guide name. A missing config item is added empty. A
        /// name whose PDF exists returns early, after logging a Dx mismatch if there is one. A name
        /// whose PDF is missing is cleared. Then, when a serial number is known, the help folder is
        /// searched for the default guide part number, the first match is stored, and the config is
        /// saved if anything changed. For example, pattern "*PN*.pdf" matching "Guide_PN_A.pdf"
        /// stores "Guide_PN_A".
        /// </summary>
        private void CheckPreferredUserGuideFile()
        {
            string userGuideFile = string.Empty;
            bool bUpdateAppConfig = false;
            try
            {
                // ContainsItem returning an empty string is taken to mean the item is absent, so
                // it is created with an empty value.
                if (ScannerMgr.AppConfig.ContainsItem(202245573) == string.Empty)
                {
                    ScannerMgr.AppConfig.AddItem(202245573,
                                                 "String",
                                                 userGuideFile,
                                                 "Preferred User Guide File",
                                                 "HostReadWriteConfig");
                    bUpdateAppConfig = true;
                }
                else
                {
                    userGuideFile = ScannerMgr.AppConfig.GetString(202245573);
                    if (userGuideFile != string.Empty)
                    {
                        if (File.Exists(Globals.HelpDocDir + @"\" + userGuideFile + ".pdf"))
                        {
                            // warn user if the loaded user guide is not matched
                            if ((ScannerMgr.SerialNumber != "NA") &&
                                ScannerMgr.Instrument.IsDxModel &&
                                !userGuideFile.Contains(Globals.DxScannerModelKey))
                            {
                                // Only a warning is logged. The mismatched guide stays selected,
                                // and the early return skips both the search and the save.
                                Logger.Instance.Log((int)MgrInfo.PreferredUserGuideNotMatchDx);
                            }
                            return;
                        }
                        else
                        {
                            // The stale name is cleared, so the search below can replace it.
                            userGuideFile = string.Empty;
                            ScannerMgr.AppConfig.SetString(202245573, userGuideFile);
                            bUpdateAppConfig = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // On an error the name is treated as unknown, and the search below still runs.
                string str = exc.Message;
                userGuideFile = string.Empty;
            }

            bool bUserGuideFile = false;
            try
            {
                // A serial number of "NA" skips the search, so the model is not known and no
                // default guide is picked.
                if (ScannerMgr.SerialNumber != "NA")
                {
                    string userGuideFilePattern = string.Format("*{0}*.pdf", ScannerMgr.Instrument.IsDxModel ? Globals.DefaultDxUserGuidePN : Globals.DefaultStdUserGuidePN);
                    string[] files = System.IO.Directory.GetFiles(Globals.HelpDocDir, userGuideFilePattern, System.IO.SearchOption.TopDirectoryOnly);
                    if (files.Length > 0)
                    {
                        // Takes whichever match the file system returns first, and stores it
                        // without the .pdf extension, the same form GetPreferredUserGuidePath
                        // expects.
                        userGuideFile = System.IO.Path.GetFileNameWithoutExtension(files[0]);
                        ScannerMgr.AppConfig.SetString(202245573, userGuideFile);
                        bUserGuideFile = true;
                        bUpdateAppConfig = true;
                    }
                }

                // A single save covers both the item creation or clearing above and the default
                // found here.
                if (bUpdateAppConfig)
                {
                    ScannerMgr.SaveAppConfig();
                }
            }
            catch (Exception exc)
            {
                string str = exc.Message;
            }

            if (!bUserGuideFile)
            {
                // Logged whenever the search did not pick a file, including when a serial number
                // of "NA" skipped it.
                Logger.Instance.Log((int)MgrInfo.PreferredUserGuideNotDefined);
            }

            // This runs during the constructor, before any binding subscribes, so the notification
            // only matters if the method is called again later.
            OnPropertyChanged("HasValidUserGuide");
        }
        #endregion // CheckPreferredUserGuideFile

        #region Method TryOnlineCheckUpdate
        /// <summary>
        /// Starts the online check on a below-normal-priority thread so startup does not wait for
        /// the network. A failure to start the thread is ignored, and the version fields then stay
        /// empty.
        /// </summary>
        private void TryOnlineCheckUpdate()
        {
            try
            {
                m_CheckSWUpgradeThread = new Thread(DoOnlineCheckVersion);
                m_CheckSWUpgradeThread.Name = "CheckSWUpgrade";
                m_CheckSWUpgradeThread.Priority = ThreadPriority.BelowNormal;
                m_CheckSWUpgradeThread.Start();
            }
            catch { }
        }
        #endregion // TryOnlineCheckUpdate

        #region Method DoOnlineCheckVersion
        /// <summary>
        /// Runs on the CheckSWUpgrade thread. It reads the local executable's file version and the
        /// site URL and key from config, and stores the online version only when Utils accepts it
        /// as a valid version string. A positive result from CompareVersions sets the notice text.
        /// Any exception leaves everything empty.
        /// </summary>
        private void DoOnlineCheckVersion()
        {
            LatestSWVersion = string.Empty;
            LatestSWReleaseDate = string.Empty;
            // Goes through the setter, so SBInfoMessage and SBInfoVisibility notifications are
            // raised from this thread.
            SBInfoMessage = string.Empty;

            try
            {
                string localSWVer = FileVersionInfo.GetVersionInfo(Globals.ExePath).FileVersion;
                string swDistSiteURLString = ScannerMgr.AppConfig.GetString(202245826);
                string swVersionInfoKey = ScannerMgr.AppConfig.GetString(202245827);

                string swOnlineVer = string.Empty;
                string swReleaseDate = string.Empty;
                OnlineGetVersionInfo(swDistSiteURLString, swVersionInfoKey, out swOnlineVer, out swReleaseDate);

                // verify the validity of the returned version string
                if (Utils.IsValidVersionString(swOnlineVer))
                {
                    LatestSWVersion = swOnlineVer;
                    LatestSWReleaseDate = swReleaseDate;

                    int ver1 = 0, ver2 = 0, ver3 = 0, build = 0;
                    Utils.VersionStringToNumbers(swOnlineVer, out ver1, out ver2, out ver3, out build);
                    // The term count of the online string is passed as the comparison length. Only
                    // a positive result produces the notice.
                    if (Utils.CompareVersions(swOnlineVer, localSWVer, Utils.GetNumberOfVersionTerms(swOnlineVer)) > 0)
                    {
                        SBInfoMessage = "A new version is available\r\nClick here for details";
                    }
                }
            }
            catch { }
        }
        #endregion // DoOnlineCheckVersion

        #region Method GetPreferredUserGuidePath
        /// <summary>
        /// Builds HelpDocDir\name.pdf from the stored guide name and returns it only if the file
        /// exists. For example, the name "Guide_A" yields "&lt;HelpDocDir&gt;\Guide_A.pdf". It
        /// returns an empty string when no name is stored, the file is missing or config access
        /// throws.
        /// </summary>
        public string GetPreferredUserGuidePath()
        {
            string userGuideFile = string.Empty;

            try
            {
                string userGuideFileName = ScannerMgr.AppConfig.GetString(202245573);
                if (userGuideFileName != string.Empty)
                {
                    userGuideFile = Globals.HelpDocDir + @"\" + userGuideFileName + ".pdf";
                    if (!File.Exists(userGuideFile))
                    {
                        userGuideFile = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                userGuideFile = string.Empty;
            }
            return (userGuideFile);
        }
        #endregion // GetPreferredUserGuidePath

        #region Method Window_Loaded
        /// <summary>
        /// Runs once the window content is ready. It binds the status bar, menu enable states, LED
        /// and info icon to this window's properties, one-way. It then removes the mode menu unless
        /// the mode is AllowDiag, sets up the diagnostic items, keeps the window on a small primary
        /// screen, and closes the splash last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // update splash screen
            Splasher.SetMessage(LocalizedMainUIMsgResources.GetString("splashCfgUI_Msg"));

            Binding myBinding = new Binding("MainStateInfo");
            // Each binding uses the window itself as source, so updates arrive only through this
            // window's PropertyChanged.
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            tbSBMainState.SetBinding(TextBlock.TextProperty, myBinding);

            myBinding = new Binding("ScannerStatusMsg");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            tbSBLastCmd.SetBinding(TextBlock.TextProperty, myBinding);

            myBinding = new Binding("TotalScanningTimeRemainInfo");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            tbSBScanTime.SetBinding(TextBlock.TextProperty, myBinding);

            myBinding = new Binding("TotalImageFileSizeNeedInfo");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            tbSBScanSize.SetBinding(TextBlock.TextProperty, myBinding);

            myBinding = new Binding("CanSwitchToDiagMode");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuUIMode.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("CanSwitchOnLasers");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuSwitchOnLasers.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("CanDoSnapshot");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuStateSnapshot.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("CanInputBarcode");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuInputBarcode.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("HasCalibWarnings");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuResetCalibWarnings.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("HasValidUserGuide");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            MenuUserGuide.SetBinding(UIElement.IsEnabledProperty, myBinding);

            myBinding = new Binding("InstrLEDColorBrush");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            epInstrLED.SetBinding(Shape.FillProperty, myBinding);

            myBinding = new Binding("SBInfoMessage");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            imgSBInfo.SetBinding(ToolTipProperty, myBinding);

            myBinding = new Binding("SBInfoVisibility");
            myBinding.Source = this;
            myBinding.Mode = BindingMode.OneWay;
            imgSBInfo.SetBinding(VisibilityProperty, myBinding);

            // check the AppStartupMode of the application
            if ((Application.Current as ScannerApp).AppStartupMode != StartupMode.AllowDiag)
            {
                // remove the mode group from the menu bar
                MenuBar.Items.Remove(MenuModeGroup);
            }

            // check the diagnostics menu items
            SetupDiagMenuItems((Application.Current as ScannerApp).AppStartupMode != StartupMode.Normal);

            MinHeight = WindowHeightMin;
            MinWidth = WindowWidthMin;
            // A window taller than the primary screen is moved to the top-left corner so its title
            // bar stays reachable.
            if (ActualHeight > SystemParameters.PrimaryScreenHeight)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = 0;
                Top = 0;
            }

            // Closed last, so startup message boxes were owned by the splash window. Later boxes
            // fall back to this window when it is visible.
            Splasher.CloseSplash();
        }
        #endregion // Method Window_Loaded

        #region Method SwitchToDiagMode_Click
        /// <summary>
        /// Asks the mode frame to switch to the diagnostic view, then disables the mode menu
        /// directly.
        /// </summary>
        private void SwitchToDiagMode_Click(object sender, RoutedEventArgs e)
        {
            if (UIModeFrame != null)
            {
                UIModeFrame.SwitchToDiagMode();
                MenuUIMode.IsEnabled = false;
            }
        }
        #endregion // Method SwitchToDiagMode_Click

        #region Method UIFrameGrid_Loaded
        /// <summary>
        /// The grid is cleared before adding the frame because a WPF element can have only one
        /// parent. Adding the frame again on a second Loaded would throw. The window takes the
        /// frame's height and width.
        /// </summary>
        private void UIModeFrameGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UIModeFrameGrid.Children.Clear();

            if (UIModeFrame != null)
            {
                Height = UIModeFrame.Height;
                Width = UIModeFrame.Width;
                UIModeFrameGrid.Children.Add(UIModeFrame);
            }
        }
        #endregion // Method UIModeFrameGrid_Loaded

        #region Method UIFrameGrid_Initialized
        /// <summary>
        /// Fires during InitializeComponent, which the constructor calls after StartSMProc, so
        /// ScannerMgr and the viewers already exist. The frame is built only once, and only when
        /// configuration finished. Its last argument is true only for the Diagnostic startup mode.
        /// </summary>
        private void UIModeFrameGrid_Initialized(object sender, EventArgs e)
        {
            if (!IsInitConfigDone)
            {
                return;
            }

            if (this.UIModeFrame == null)
            {
                UIModeFrame =
                    new UIModeFrameCtrl(this.ScannerMgr,
                                        this.ScanRptViewer,
                                        this.UserLogViewer,
                                        this.SysLogViewer,
                                        this.FullStatusViewer,
                                        (Application.Current as ScannerApp).AppStartupMode == StartupMode.Diagnostic
                                       );
            }
        }
        #endregion // Method UIModeFrameGrid_Initialized

        #region Method MenuScriptWnd_Click
        /// <summary>
        /// Does nothing when there is no mode frame. The menu item itself exists only in diagnostic
        /// sessions.
        /// </summary>
        private void MenuScriptWnd_Click(object sender, RoutedEventArgs e)
        {
            if (UIModeFrame != null)
            {
                UIModeFrame.OpenScriptWindow();
            }
        }
        #endregion // Method MenuScriptWnd_Click

        #region Method MenuSelfTest_Click
        /// <summary>
        /// When the self-test is not allowed, the reasons are listed: one line for the main state,
        /// then door and cassette lines. For example, Scanning with the door open gives "Wait for
        /// scanning to stop", then "Door must be closed". Otherwise the modal self-test dialog
        /// runs. Afterwards, if ScannerMgr is still in self-test, the read-write config is reloaded
        /// and reapplied before the flag is cleared.
        /// </summary>
        private void MenuSelfTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CanDoSelfTest)
            {
                // display the reason that the function cannot be execute now
                string reason = string.Empty;
                switch (ScannerMgr.MainState)
                {
                    case SystemStates.Connecting:
                    case SystemStates.Initialize:
                    case SystemStates.WarmUp:
                        reason = "Wait for scanner become ready";
                        break;

                    case SystemStates.StartUp:
                    case SystemStates.Offline:
                        reason = "Scanner must be connected and ready";
                        break;

                    case SystemStates.Scanning:
                    case SystemStates.StoppingScan:
                        reason = "Wait for scanning to stop";
                        break;

                    case SystemStates.Error:
                        reason = "Scanner error condition found, this must be resolved and power cycle the Scanner and restart Scan Control";
                        break;

                    case SystemStates.Shutdown:
                    case SystemStates.Exit:
                        reason = "Scanner shutting down, restart Scan Control";
                        break;

                    case SystemStates.Suspending:
                    case SystemStates.Suspended:
                        // The suspended wording depends on whether ScannerMgr reports that it can
                        // re-initialize.
                        if (ScannerMgr.CanReInitialize)
                        {
                            reason = "Scanner operation Suspended, wait for the system being re-iInitialized";
                        }
                        else
                        {
                            reason = "Scanner operation Suspended, power cycle the Scanner and restart Scan Control";
                        }
                        break;

                    case SystemStates.LasersOff:
                    case SystemStates.SwitchingOffLasers:
                        reason = "Lasers must be on and warmed up";
                        break;

                    // States with no entry, such as Idle, add no state line, so only the door and
                    // cassette lines appear.
                    default:
                        // do nothing
                        break;
                }
                // The line break goes after the state line only when there is one, so the list has
                // no empty first line.
                if (reason != string.Empty)
                {
                    reason = reason + "\r\n";
                }

                if (!ScannerMgr.IsDoorClosed)
                {
                    reason = reason + "Door must be closed\r\n";
                }
                if (ScannerMgr.SlotMgr.HasSlotInCassette)
                {
                    reason = reason + "Cassette must be empty";
                }

                ShowErrorMsgBox(string.Format("The following conditions must be met to run Self-test:\r\n    {0}", reason));
                return;
            }

            try
            {
                Window dlg = new SelfTesterDlg(this.ScannerMgr);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbSelfTestErr_Msg"), ex.Message));
            }

            // if we were in factory test, then shutdown and startup (from connectivity test until fully initialized) again
            if (ScannerMgr.IsInSelfTest)
            {
                try
                {
                    // load current instrument configuration file and send them to instrument by calling SetConfig() API
                    LoadInstrReadWriteConfig();
                    ConfigInstr();

                    // re-post intend to reflect the test result by switching main state
                    ScannerMgr.IsInSelfTest = false;
                }
                catch
                {
                    // Both helpers have already shown their error. StartState is only marked
                    // Offline, and the flag stays set.
                    StartState = SystemStates.Offline;
                }
            }
        }
        #endregion // Method MenuSelfTest_Click

        #region Method MenuResetCalibWarnings_Click
        /// <summary>
        /// The menu item is bound to HasCalibWarnings, so it is enabled only while warnings exist.
        /// Success and failure each get their own message box.
        /// </summary>
        private void MenuResetCalibWarnings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // reset the plate height calibration warning(s)
                ScannerMgr.ResetCalibWarnings();

                // pop up a message to tell user the calibration warnings are being reset
                ShowInfoMsgBox(LocalizedMainUIMsgResources.GetString("mbResetCalibWarnings_Msg"));
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbResetCalibWarningsErr_Msg"), ex.Message));
            }
        }
        #endregion // Method MenuResetCalibWarnings_Click

        #region Method MenuStateSnapshot_Click
        /// <summary>
        /// ScannerMgr writes the snapshot and returns the file path, which the message shows to the
        /// user.
        /// </summary>
        private void MenuStateSnapshot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string snapshotFilePath = this.ScannerMgr.DumpSystemStateSnapshot();

                ShowInfoMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbStateSnapshot_Msg"), snapshotFilePath));
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbSaveSnapshotErr_Msg"), ex.Message));
            }
        }
        #endregion // Method MenuStateSnapshot_Click

        #region Method MenuLogFileFinder_Click
        private void MenuLogFileFinder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // $$$ special care if the version of .net used for development is different from the one used to execute
                // $$$ causing demand handling differently on the darn security issue
                // $$$ so the way we starting the process is workaround with 'explorer.exe' which is trusted
                Process newProc = new Process();
                newProc.StartInfo.FileName = "explorer.exe";
                // The folder path is quoted so paths with spaces reach explorer.exe as one
                // argument.
                newProc.StartInfo.Arguments = "\"" + Globals.LogDir + "\"";
                newProc.Start();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbLogFileFinderErr_Msg"), ex.Message));
            }
        }
        #endregion // Method MenuLogFile_Click

        #region Method MenuTestOutputFinder_Click
        /// <summary>
        /// Like the log folder handler, but opens Globals.TestOutputDir. Its menu item exists only
        /// in diagnostic sessions, and its error text is not localized.
        /// </summary>
        private void MenuTestOutputFinder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // $$$ special care if the version of .net used for development is different from the one used to execute
                // $$$ causing demand handling differently on the darn security issue
                // $$$ so the way we starting the process is workaround with 'explorer.exe' which is trusted
                Process newProc = new Process();
                newProc.StartInfo.FileName = "explorer.exe";
                newProc.StartInfo.Arguments = "\"" + Globals.TestOutputDir + "\"";
                newProc.Start();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox("Find test output files failed: " + ex.Message);
            }
        }
        #endregion // Method MenuTestOutputFinder_Click

        #region Method MenuPreferencesWnd_Click
        private void MenuPreferencesWnd_Click(object sender, RoutedEventArgs e)
        {
            if (UIModeFrame != null)
            {
                UIModeFrame.OpenPreferencesWindow();
            }
        }
        #endregion // Method MenuPreferencesWnd_Click

        #region Method MenuRegionEditor_Click
        /// <summary>
        /// Opens the scan region editor modally, owned by this window.
        /// </summary>
        private void MenuRegionEditor_Click(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr != null)
            {
                Window wnd = new ScanRegionEditor(ScannerMgr);
                wnd.Owner = this;
                wnd.ShowDialog();
            }
        }
        #endregion // Method MenuRegionEditor_Click

        #region Method ShowRecentErrors_Click
        /// <summary>
        /// Writes the logger's recent error list to RecentErrors.txt in TempDataDir, one line per
        /// entry and replacing any earlier file, then opens it in Notepad. Any failure while
        /// writing or launching is shown as a single error box.
        /// </summary>
        private void ShowRecentErrors_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process newProc = new Process();
                newProc.StartInfo.FileName = "notepad";
                string fileName = Globals.TempDataDir + @"\" + "RecentErrors.txt";
                StreamWriter strm = new StreamWriter(fileName, false);
                string[] RecentErrorList = Logger.Instance.ErrorList.ToArray();
                for (int i = 0; i < Logger.Instance.ErrorList.Count; i++)
                {	// Write each line to file
                    strm.WriteLine(RecentErrorList[i]);
                }
                strm.Flush();
                strm.Close();
                newProc.StartInfo.Arguments = "\"" + fileName + "\"";
                newProc.Start();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbFindRecentErrorsErr_Msg"),ex.Message));
            }
        }
        #endregion // Method ShowRecentErrors_Click

        #region Method MenuProtocolEditor_Click
        /// <summary>
        /// Opens the scan protocol editor modally with ScannerMgr and a null second argument.
        /// </summary>
        private void MenuProtocolEditor_Click(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr != null)
            {
                Window wnd = new ScanProtocolEditor(ScannerMgr, null);
                wnd.Owner = this;
                wnd.ShowDialog();
            }
        }
        #endregion // Method MenuProtocolEditor_Click

        #region Method MenuSettingsWnd_Click
        /// <summary>
        /// Settings can change which user guide is configured. Re-raising HasValidUserGuide after
        /// the modal dialog lets the User Guide menu re-check for the file.
        /// </summary>
        private void MenuSettingsWnd_Click(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr != null)
            {
                Window wnd = new Agilent.MicroArrayScanner.UILib.SettingsDialog(ScannerMgr);
                wnd.Owner = this;
                wnd.ShowDialog();

                OnPropertyChanged("HasValidUserGuide");
            }
        }
        #endregion // Method MenuSettingsWnd_Click

        #region Method MenuInputBarcode_Click
        private void MenuInputBarcode_Click(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr != null)
            {
                Window wnd = new InputBarcodeWnd(ScannerMgr);
                wnd.Owner = this;
                wnd.ShowDialog();
            }
        }
        #endregion // Method MenuInputBarcode_Click

        #region Method MenuSwitchOnLaers_Click
        /// <summary>
        /// Only sets a flag on ScannerMgr and sends no command itself. The menu item is enabled
        /// only while the main state is LasersOff.
        /// </summary>
        private void MenuSwitchOnLaers_Click(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr != null)
            {
                ScannerMgr.m_bSwitchOnLasersManually = true;
            }
        }
        #endregion

        #region Method MenuAbout_Click
        /// <summary>
        /// The About window gets ScannerMgr, and any failure to build or show it is reported.
        /// </summary>
        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutWnd aboutWnd = new AboutWnd(ScannerMgr);
                aboutWnd.Owner = this;
                aboutWnd.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbShowAboutInfoErr_Msg"), ex.Message));
            }
        }
        #endregion // Method MenuAbout_Click

        #region Method MenuHelpManual_Click
        /// <summary>
        /// The preset text names the path in the error message if the lookup never returns. An
        /// empty result from GetPreferredUserGuidePath makes Process.Start throw, which ends in the
        /// same error box. Otherwise the shell opens the PDF with its registered application.
        /// </summary>
        private void MenuHelpManual_Click(object sender, RoutedEventArgs e)
        {
            string preferredUserGuidePath = "Unknown User Guide file path";
            try
            {
                // $$$ try to start a *registered* application to open the specified file, the associated application will be started
                preferredUserGuidePath = GetPreferredUserGuidePath();
                Process.Start(preferredUserGuidePath);
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbShowHelpManualErr_Msg"), preferredUserGuidePath, ex.Message));
            }
        }
        #endregion // Method MenuHelpManual_Click

        #region Method MenuScannerHomePage_Click
        /// <summary>
        /// Opens the URL stored under the same config key that DoOnlineCheckVersion uses as its
        /// version-check site.
        /// </summary>
        private void MenuScannerHomePage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(ScannerMgr.AppConfig.GetString(202245826));
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbBrowseScannerHomePageErr_Msg1"), ex.Message));
            }
        }
        #endregion // Method MenuScannerHomePage_Click

        #region Method MenuOnlineSupport_Click
        /// <summary>
        /// Opens the support URL from config through the shell's default handler.
        /// </summary>
        private void MenuOnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(ScannerMgr.AppConfig.GetString(202245825));
            }
            catch (Exception ex)
            {
                ShowErrorMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbBrowseOnlineSupportErr_Msg"), ex.Message));
            }
        }
        #endregion // Method MenuOnlineSupport_Click

        #region Method UIFrameGrid_Unloaded
        private void UIModeFrameGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // don't do any thing in this event handler
            // we now change the UIModeFrame out base on switch (diag/execution) only!!!
        }
        #endregion // Method UIModeFrameGrid_Unloaded

        #region Method Window_Closing
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        #endregion // Method Window_Closing

        #region Method Window_Closed
        /// <summary>
        /// Disposes the Logger singleton once the window has closed. OnClosing and OnClosed have
        /// already run by then.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // give away the log resources that is being held by Log Manager singleton
            Logger.Instance.Dispose();
        }
        #endregion // Method Window_Closed

        #region Method ShowInfoMsgBox
        /// <summary>
        /// Owner choice, shared with the other three message helpers: the splash window if there is
        /// one, otherwise this window if it is visible, otherwise no owner. This keeps startup
        /// boxes above the splash screen.
        /// </summary>
        private void ShowInfoMsgBox(string msg)
        {
            Window owner = Splasher.SplashWnd;
            if (owner == null && Visibility == Visibility.Visible)
            {
                owner = this;
            }

            if (owner != null)
            {
                MessageBox.Show(owner, msg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(msg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK);
            }
        }
        #endregion // Method ShowInfoMsgBox

        #region Method ShowErrorMsgBox
        /// <summary>
        /// Same owner rules as ShowInfoMsgBox, with the error icon. Most load and menu failures are
        /// reported through it.
        /// </summary>
        private void ShowErrorMsgBox(string errMsg)
        {
            Window owner = Splasher.SplashWnd;
            if (owner == null && Visibility == Visibility.Visible)
            {
                owner = this;
            }

            if (owner != null)
            {
                MessageBox.Show(owner, errMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(errMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion // Method ShowErrorMsgBox

        #region Method ShowWarningMsgBox
        /// <summary>
        /// Same owner rules, with the warning icon. Used when closing is refused because the system
        /// is busy.
        /// </summary>
        private void ShowWarningMsgBox(string errMsg)
        {
            Window owner = Splasher.SplashWnd;
            if (owner == null && Visibility == Visibility.Visible)
            {
                owner = this;
            }

            if (owner != null)
            {
                MessageBox.Show(owner, errMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(errMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion // Method ShowWarningMsgBox

        #region Method ShowYesNoMsgBox
        /// <summary>
        /// Returns true only for Yes. The initial Yes is always overwritten by one of the two
        /// branches.
        /// </summary>
        private bool ShowYesNoMsgBox(string promptMsg)
        {
            Window owner = Splasher.SplashWnd;
            if (owner == null && Visibility == Visibility.Visible)
            {
                owner = this;
            }

            MessageBoxResult mbResult = MessageBoxResult.Yes;
            if (owner != null)
            {
                mbResult = MessageBox.Show(owner, promptMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            else
            {
                mbResult = MessageBox.Show(promptMsg, LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            }

            return (mbResult == MessageBoxResult.Yes);
        }
        #endregion // Method ShowYesNoMsgBox

        #region Method OnPropertyChanged
        /// <summary>
        /// Does nothing when there are no subscribers, as during the constructor before
        /// Window_Loaded has created the bindings.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // Method OnPropertyChanged

        #region Method PromptForUpgradeFW
        /// <summary>
        /// Without AllowDiag, a yes/no prompt shows the installed and released versions; No sets
        /// Offline. With AllowDiag, the firmware upgrade dialog offers options. No sets Offline,
        /// DoUpgrade returns true, and any other option returns false without changing StartState,
        /// so startup continues online on the current firmware.
        /// </summary>
        private bool PromptForUpgradeFW(Agilent.MicroArrayScanner.UtilLib.FirmwareManifest.FirmwareVersionCompare.CompareResult vcResult)
        {
            if (!AllowDiag)
            {
                if (ShowYesNoMsgBox(string.Format(LocalizedMainUIMsgResources.GetString("mbPromptUpgradeFW_Msg"), vcResult.InstalledVersion, vcResult.ReleasedVersion)))
                {
                    return true;
                }
                else
                {
                    StartState = SystemStates.Offline;
                }
            }
            else if (AllowDiag)
            {
                Agilent.MicroArrayScanner.UILib.FirmwareUpgradeDialog upgradeDlg = new Agilent.MicroArrayScanner.UILib.FirmwareUpgradeDialog(vcResult.PackedFirmwareInfo);
                // The dialog runs during the constructor, so the splash window owns it.
                upgradeDlg.Owner = Splasher.SplashWnd;
                upgradeDlg.ShowDialog();

                switch (upgradeDlg.UpgradeOption)
                {
                    case FirmwareUpgradeDialog.UpgradeOptionType.No:
                        StartState = SystemStates.Offline;
                        break;

                    case FirmwareUpgradeDialog.UpgradeOptionType.DoUpgrade:
                        return true;
                }
            }

            return false;
        }
        #endregion // Method PromptForUpgradeFW

        #region Method TryInstrumentConnectivity
        /// <summary>
        /// Reads the scanner address and port from config and tests the FTP service first.
        /// Exceptions are not caught here, so a failed FTP test skips the TCP test and leaves
        /// ScanServerVersionHash unset. The constructor's catch turns a failure into the
        /// offline-or-quit prompt.
        /// </summary>
        private void TryInstrumentConnectivity()
        {
            string scanServerIpAddr = this.ScannerMgr.AppConfig.GetString(202245057);
            int scanServerPortNum = this.ScannerMgr.AppConfig.GetInt(202245058);

            // test FTP service too, single thread TCP message service worker is obviously not enough
            this.ScannerMgr.ConfigMgr.TryFtpService();

            // if connection is OK then obtain the version hash string from the scanner server binary file of the scan server
            ScanServerVersionHash = CommLib.CommLayer.Instance.TryTcpConnection(scanServerIpAddr, scanServerPortNum);
        }
        #endregion // Method TryInstrumentConnectivity

        #region Method StatusResetTimer_Tick
        /// <summary>
        /// Stopping the timer first makes it fire once per message. The status text is blanked and
        /// the binding notified.
        /// </summary>
        private void StatusResetTimer_Tick(object sender, EventArgs e)
        {
            // stop the timer
            m_StatusResetTimer.Stop();

            // reset status bar info
            ScannerStatusMsg = "";
            OnPropertyChanged("ScannerStatusMsg");
        }
        #endregion // Method StatusResetTimer_Tick

        #region Method OnSBInfo_MouseDown
        /// <summary>
        /// Clicking the info icon does nothing until the online check has found a version. After
        /// that it shows the local file version next to the online one.
        /// </summary>
        void OnSBInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LatestSWVersion != string.Empty)
            {
                string localSWVer = FileVersionInfo.GetVersionInfo(Globals.ExePath).FileVersion;
                ShowInfoMsgBox(String.Format(LocalizedMainUIMsgResources.GetString("mbUpdateAvaliable_Msg"), localSWVer, LatestSWVersion));
            }
        }
        #endregion // Method OnSBInfo_MouseDown

        #region Method Window_Activated
        /// <summary>
        /// Each activation refreshes the status-bar and menu state through
        /// UpdateMenuItemStausBarInfo.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            UpdateMenuItemStausBarInfo();
        }
        #endregion
    }
}
