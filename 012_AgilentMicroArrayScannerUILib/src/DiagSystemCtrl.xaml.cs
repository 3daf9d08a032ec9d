using System.Windows.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;


namespace Agilent.MicroArrayScanner.UILib
{
    #region DiagSystemCtrl codebehind

    public partial class DiagSystemCtrl : UICtrlBase
    {
        #region Public Declarations

        public delegate FirmwareUpgradeDialog.UpgradeOptionType ShowFWUpgradeDlgDelegate(string upgradeInfo);

        #endregion Public Declarations


        #region Properties & Private fields

        /// <summary>
        /// Scanner Configuration Object.
        /// Same as ScannerMgr.AppConfig, provided for quick access.
        /// </summary>
        public HostConfigClass AppConfig { get; protected set; }

        /// <summary>
        /// Scanner Instrument / Proxy
        /// </summary>
        public Instrument Instr { get; protected set; }

        /// <summary>
        /// Do connectivity test (FTP and TCP) before connect to scanner server.
        /// </summary>
        public bool NeedTestConnect { get; set; }

        /// <summary>
        /// Do checking FW version info before connect to scanner server.
        /// </summary>
        public bool NeedCheckFW { get; set; }

        /// <summary>
        /// Do checking config before connect to scanner server.
        /// </summary>
        public bool NeedCheckCfg { get; set; }

        /// <summary>
        /// Do loading config after connect to scanner server.
        /// </summary>
        public bool NeedLoadCfg { get; set; }

        /// <summary>
        /// Do initializating DSP after connect to scanner server.
        /// </summary>
        public bool NeedInitDSP { get; set; }

        /// <summary>
        /// Do Homing stages after connecting to scanner server.
        /// </summary>
        public bool NeedHomeStages { get; set; }

        /// <summary>
        /// Do Homing Scanner Door after connecting to scanner server.
        /// </summary>
        public bool NeedHomeDoor { get; set; }

        /// <summary>
        /// Do Autoloader Startup after connecting to scanner server.
        /// </summary>
        public bool NeedAutoloaderStartup { get; set; }

        /// <summary>
        /// Do Enable PMTS after connect to scanner server.
        /// </summary>
        public bool NeedEnablePMTs { get; set; }

        /// <summary>
        /// Do Enable Lasers after connect to scanner server.
        /// </summary>
        public bool NeedEnableLasers { get; set; }

        public string ScanServerVersionHash { get; protected set; }

        private bool m_sysBusy;
        public bool IsSysBusy
        {
            get
            {
                return m_sysBusy;
            }
            protected set
            {
                m_sysBusy = value;
                OnPropertyChanged("IsOptCtrlsEnabled");
                OnPropertyChanged("IsActyCtrlsEnabled");
                OnPropertyChanged("IsNotConnected");
            }
        }

        private string m_connectActyTitle;
        public string CurConnectActyTitle
        {
            get
            {
                return m_connectActyTitle;
            }
            protected set
            {
                m_connectActyTitle = value;
                OnPropertyChanged("CurConnectActyTitle");
                OnPropertyChanged("ConnectStatus");
            }
        }

        public bool IsConnected
        {
            get
            {
                return Instr.IsConnected;
            }
        }

        public bool IsNotConnected
        {
            get
            {
                return !IsConnected;
            }
        }

        public bool IsOptCtrlsEnabled
        {
            // Options can be changed only while disconnected and idle, because they are read when
            // a connect starts.
            get
            {
                return !IsConnected && !IsSysBusy;
            }
        }

        public bool IsActyCtrlsEnabled
        {
            get
            {
                return !IsSysBusy;
            }
        }

        public string ConnectButtonText
        {
            get
            {
                return IsConnected ? "Disconnect" : "Connect";
            }
        }

        public string ConnectStatus
        {
            get
            {
                // An empty title means no activity is running, so the status shows the connection
                // state.
                if (this.CurConnectActyTitle == "")
                {
                    return String.Format("Status: {0}", IsConnected ? "Connected" : "Offline");
                }
                else
                {
                    return String.Format("Status: {0}...", this.CurConnectActyTitle);
                }
            }
        }

        #endregion Properties & Private fields


        #region Public Methods

        public DiagSystemCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
        {
            // Populate references
            AppConfig = scannerMgr.AppConfig;
            Instr = scannerMgr.Instrument;

            // Defaults
            NeedTestConnect = true;
            NeedCheckFW = false;
            NeedCheckCfg = false;
            NeedLoadCfg = true;
            NeedInitDSP = true;
            NeedHomeStages = false;
            NeedHomeDoor = false;
            NeedAutoloaderStartup = false;
            NeedEnablePMTs = false;
            NeedEnableLasers = false;
            CurConnectActyTitle = "";
            IsSysBusy = false;

            InitializeComponent();
        }

        #endregion Public Methods


        #region Event Handling / Overrides
        
        public override void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            switch (data.PropertyName)
            {
                case "ErrorState":
                    break;
                default:
                    break;
            }
        }

        public FirmwareUpgradeDialog.UpgradeOptionType ShowFWUpgradeRequestDlg(string upgradeInfo)
        {
            // Off the UI thread this marshals the call with a blocking Invoke, so the workflow
            // thread waits for the user's choice before it goes on.
            if (!this.Dispatcher.CheckAccess())
            {
                return (FirmwareUpgradeDialog.UpgradeOptionType)this.Dispatcher.Invoke(new ShowFWUpgradeDlgDelegate(ShowFWUpgradeRequestDlg), upgradeInfo);
            }
            else
            {
                FirmwareUpgradeDialog dlg = new FirmwareUpgradeDialog(upgradeInfo);
                dlg.Owner = Application.Current.MainWindow;
                dlg.ShowDialog();
                return dlg.UpgradeOption;
            }
        }
        #endregion Event Handling / Overrides


        #region Task Functions

        protected WorkflowResult.ResultCodes DoConnectTask()
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                if (NeedTestConnect)
                {
                    try
                    {
                        DoTestConnectivity();
                    }
                    catch
                    {
                        throw;
                    }
                }

                // A false return means the user cancelled or a restart is needed. The task then
                // skips the connect and still reports Succeeded.
                if (DoPreConnectActivities())
                {
                    DoConnect();
                    // The status viewer is started only if Connect really left the instrument
                    // connected. BeginInvoke hands the start to the UI thread and does not wait
                    // for it.
                    if (IsConnected)
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new NoArgDelegate(OnConnected));
                    }
                    // Post-connect steps run even if IsConnected is false after DoConnect; they
                    // then fail inside the instrument calls.
                    DoPostConnectActivities();

                    HWTestLibSupport.ResetHWTestDutPnSnInfo(ScannerMgr.SerialNumber);
                }
            }
            catch 
            {
                result = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return result;
        }

        protected WorkflowResult.ResultCodes DoDisconnectTask()
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                DoDisconnect();
            }
            catch 
            {
                result = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return result;
        }

        /// <summary>
        /// This runs on the workflow thread when the task ends, whether it succeeded or failed, and
        /// hands the UI reset to the dispatcher.
        /// </summary>
        protected void OnConnectionTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new NoArgDelegate(OnConnectionTaskFinished)); 
        }

        /// <summary>
        /// This resets busy state and status and raises change notice for every bound property,
        /// since IsConnected is read from Instr and has no notice of its own.
        /// </summary>
        protected void OnConnectionTaskFinished()
        {
            // Restore and update
            IsSysBusy = false;
            this.Cursor = Cursors.Arrow;
            CurConnectActyTitle = "";
            OnPropertyChanged("ConnectStatus");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("IsNotConnected");
            OnPropertyChanged("IsOptCtrlsEnabled");
            OnPropertyChanged("IsActyCtrlsEnabled");
            OnPropertyChanged("ConnectButtonText");

            DiagnosticUIFrameCtrl diagFrameCtrl = (DiagnosticUIFrameCtrl)GetParentUI(typeof(DiagnosticUIFrameCtrl));
            // The status viewer stops only when the task ends disconnected, which also covers a
            // failed connect.
            if (diagFrameCtrl != null && !IsConnected)
            {
                diagFrameCtrl.FullStatusViewer.Stop();
            }
        }

        protected void OnConnected()
        {
            DiagnosticUIFrameCtrl diagFrameCtrl = (DiagnosticUIFrameCtrl)GetParentUI(typeof(DiagnosticUIFrameCtrl));
            if (diagFrameCtrl != null && IsConnected)
            {
                diagFrameCtrl.FullStatusViewer.Start();
            }
        }

        protected bool LoadIPAddress(string ipAddr)
        {
            CurConnectActyTitle = "Load IP address";

            // IP Address field must contain a fully qualitfied IPAddress (e.g. 127.0.0.1)
            try
            {
                // Parse is used only to validate; a bad string ends the connect before any config
                // is written.
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(ipAddr);
            }
            catch (Exception)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("IP Address field must contain a fully qualitfied IPAddress (e.g. 127.0.0.1)"));
                return false;
            }

            // Update IP
            try
            {
                bool isChanged = false;
                int configItemID = (int)ME.IpAddressModBusTCP;

                // An empty result from ContainsItem means the item is missing, so it is added as a
                // host read-write string item.
                if (ScannerMgr.AppConfig.ContainsItem(configItemID) == "") // new config item, add it 
                {
                    AppConfig.AddItem(configItemID, 
                        "String", 
                        ipAddr, 
                        "IP address", 
                        "HostReadWriteConfig");
                    isChanged = true;
                }
                else if (AppConfig.GetString(configItemID) != ipAddr)
                {
                    AppConfig.SetString(configItemID, ipAddr);
                    isChanged = true;
                }

                // Save AppConfig and FTP config
                if (isChanged)
                {
                    ScannerMgr.SaveAppConfig();
                    ScannerMgr.ConfigMgr.FtpUtils.Load(ScannerMgr.AppConfig); 
                }
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Update IPAddress failed: {0}", ee.Message));
                return false;
            }
            // This keeps the text box in step when the address comes from the NI settings dialog.
            if (txIpAddr.Text != ipAddr)
            {
                txIpAddr.Text = ipAddr;
            }
            return true;
        }

        /// <summary>
        /// This returns false only when the firmware check cancels; loading the config does not
        /// affect the result.
        /// </summary>
        protected bool DoPreConnectActivities()
        {
            // Check FW Version (Optional)
            if (NeedCheckFW && !DoCheckFW())
                return false;

            // Load Config (Optional)
            if (NeedLoadCfg) // Load System and FlexSpeed rw-configs
            {
                CurConnectActyTitle = "Load instrument configuration";
                // The read-write configs are loaded first, then pushed with ConfigureInstrument,
                // before the TCP connect.
                ScannerMgr.LoadReadWriteConfig();
                ScannerMgr.ConfigureInstrument();
            }
            return true;
        }

        protected void DoConnect()
        {
            string hostname;
            int port;

            CurConnectActyTitle = "Connect to instrument";

            hostname = ScannerMgr.AppConfig.GetString((int)ME.IpAddressModBusTCP);
            port = ScannerMgr.AppConfig.GetInt((int)ME.ModBusTCPPort);

            Instr.Connect(hostname, port);
        }

        protected void DoPostConnectActivities()
        {
            // The list is always empty when it is passed to the door, loader and stage init calls.
            List<int> authorizedClientIPs = new List<int>(); 

            //
            // Do following Initialization
            //
            if (NeedInitDSP)
            {
                // Set config to Instrument
                CurConnectActyTitle = "Load special instrument configuration";
                Instr.ConfigureEx(ScannerMgr.InstrumentConfig);

                // Initialize DSP
                CurConnectActyTitle = "Initialize DSP";
                Instr.InitSubSystems(true);
                if (!Instr.AllBoardDetected)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Warning: One or more boards (DSP, Driver, AutoLoader, Laser) are not connected. "));
                }
            }
            else
            {
                // Initialize DSP
                CurConnectActyTitle = "UnsafeInit DSP";
                Instr.UnsafeInitSubSystems();

                // Put a 1 second delay after DSP initialize
                System.Threading.Thread.Sleep(1000);
            }
            // DSPInitDone is set whichever init path ran, and before the unsafe path is checked,
            // so it is already true even when the check below throws.
            ScannerMgr.DSPInitDone = true;

            // Only the unsafe path is checked here; after a full init a missing board gives just a
            // warning and the connect goes on.
            if (!NeedInitDSP)
            {
                if (!Instr.isDSPInitilialized)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("DSP is not initialized. "));
                    throw new ScannerException("DSP is not initialized");
                }
            }

            // The steps run in a fixed order: door, loader, stages, PMTs, lasers. Each runs only
            // when its checkbox is set.
            if (NeedHomeDoor)
            {
                CurConnectActyTitle = "Initialize and home door";
                Instr.InitDoor(authorizedClientIPs);
            }
            if (NeedAutoloaderStartup)
            {
                CurConnectActyTitle = "Perform Autoloader startup";
                Instr.InitLoader(authorizedClientIPs, ScannerMgr.IsInDiagMode);
            }
            if (NeedHomeStages)
            {
                CurConnectActyTitle = "Home and hold scan stages";
                Instr.InitStages(authorizedClientIPs);
            }
            if (NeedEnablePMTs)
            {
                CurConnectActyTitle = "Enable PMTs and set voltage";
                // The result of InitPMTs is dropped, so a failed lock or a failed voltage set does
                // not stop the later steps or fail the connect.
                InitPMTs();
            }
            if (NeedEnableLasers)
            {
                CurConnectActyTitle = "Enable lasers and set power";
                // The result is dropped here as well; a laser failure only shows up in the log.
                InitLasers();
            }
        }

        protected ActivityResult.ResultCodes InitPMTs()
        {
            ActivityResult.ResultCodes result;
            string actyName = "EnablePMTsAndSetVoltage";
            Logger.Instance.Log((int)Debug.DebugLogEvents.dlogEvGenericMessage, actyName);

            List<SS> locks = new List<SS>();
            locks.Add(Instr.DAQ.GetID());
            locks.Add(Instr.RedChannel.GetID());
            locks.Add(Instr.GreenChannel.GetID());

            // The activity locks DAQ and both PMT channels, waiting with a timeout value of 100.
            // If any lock fails, nothing is unlocked and SubsysNotReady is returned.
            if (!Instr.LockSubsys(locks, actyName, 100))
            {
                string lockName = String.Empty;
                foreach (SS ss in locks)
                {
                    // Substring(2) drops the first two characters of each subsystem name. The
                    // leading comma is trimmed after the loop, so "AB1","AB2" gives "1,2".
                    lockName += "," + ss.ToString().Substring(2);
                };
                lockName = lockName.Trim(new char[] { ',' });
                Logger.Instance.Log((int)Errors.ErrorCodes.FAILED_OBTAIN_LOCK_FOR_ACTIVITY_fmt, actyName, lockName);
                return ActivityResult.ResultCodes.FailedToLockResources;
            }
            
            result = ActivityResult.ResultCodes.Success;

            try
            {
                // The PMT switch is set first, before either channel voltage.
                Instr.DAQ.SetPMTSwitchPos(DAQ.PMTSwitchPositions.PositionSymmetric);

                // Set Red Channel
                double voltage = Instr.RedChannel.LastGoodVoltage;
                // A last good voltage of exactly zero means there is none, so the manufacturer
                // default is used instead.
                if (voltage == 0) 
                {
                    voltage = Instr.RedChannel.MfgDefaultVoltage;
                }
                Instr.RedChannel.SetPMTVoltage(voltage);

                // Set Green PMT
                voltage = Instr.GreenChannel.LastGoodVoltage;
                if (voltage == 0) 
                {
                    voltage = Instr.GreenChannel.MfgDefaultVoltage;
                }
                Instr.GreenChannel.SetPMTVoltage(voltage);
            }
            catch (ScannerException se)
            {
                // A ScannerException keeps its byte code on the instrument and gives Failed. Any
                // other exception gives SubroutineFailed. Neither one escapes the method.
                Instr.LastErrorByteCode = se.ByteCode;
                result = ActivityResult.ResultCodes.ActivityError;
                Logger.Instance.Log((int)Errors.ErrorCodes.ACTIVITY_FAILED_fmt, actyName);
            }
            catch (Exception e)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, actyName);
            }
            finally
            {
                // locks is never null here, so the unlock always runs once the lock has been
                // taken.
                if (locks != null)
                {
                    Instr.UnlockSubsys(locks, actyName);
                }
                Logger.Instance.Log((int)result, actyName);
                Logger.Instance.Log((int)Debug.DebugLogEvents.dlogEvGenericEventLeave, actyName);
            }
            return result;
        }

        protected ActivityResult.ResultCodes InitLasers()
        {
            ActivityResult.ResultCodes result;
            string actyName = "EnableLasersAndSetPower";
            Logger.Instance.Log((int)Debug.DebugLogEvents.dlogEvGenericMessage, actyName);

            List<SS> locks = new List<SS>();
            locks.Add(Instr.RedLaser.GetID());
            locks.Add(Instr.GreenLaser.GetID());

            // The lasers are locked as a pair. Both are enabled before either power is set.
            if (!Instr.LockSubsys(locks, actyName, 100))
            {
                string lockName = String.Empty;
                foreach (SS ss in locks)
                {
                    lockName += "," + ss.ToString().Substring(2);
                };
                lockName = lockName.Trim(new char[] { ',' });
                Logger.Instance.Log((int)Errors.ErrorCodes.FAILED_OBTAIN_LOCK_FOR_ACTIVITY_fmt, actyName, lockName);
                return ActivityResult.ResultCodes.FailedToLockResources;
            }
            
            result = ActivityResult.ResultCodes.Success;

            try
            {
                Instr.RedLaser.Enable();
                Instr.GreenLaser.Enable();
                Instr.RedLaser.SetPower();
                Instr.GreenLaser.SetPower();
            }
            catch (ScannerException se)
            {
                Instr.LastErrorByteCode = se.ByteCode;
                result = ActivityResult.ResultCodes.ActivityError;
                Logger.Instance.Log((int)Errors.ErrorCodes.ACTIVITY_FAILED_fmt, actyName);
            }
            catch (Exception e)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, actyName);
            }
            finally
            {
                if (locks != null)
                {
                    Instr.UnlockSubsys(locks, actyName);
                }
                Logger.Instance.Log((int)result, actyName);
                Logger.Instance.Log((int)Debug.DebugLogEvents.dlogEvGenericEventLeave, actyName);
            }
            return result;
        }

        /// <summary>
        /// The FTP test runs before TCP. TCP returns the server version hash, which DoCheckFW
        /// compares later.
        /// </summary>
        protected void DoTestConnectivity()
        {
            CurConnectActyTitle = "Test connectivity";

            // FTP
            this.ScannerMgr.ConfigMgr.TryFtpService();

            // Tcp
            string hostname = ScannerMgr.AppConfig.GetString((int)ME.IpAddressModBusTCP);
            int port = ScannerMgr.AppConfig.GetInt((int)ME.ModBusTCPPort);
            ScanServerVersionHash = CommLayer.Instance.TryTcpConnection(hostname, port);
        }

        protected bool DoCheckFW()
        {
            CurConnectActyTitle = "Check firmware version";

            FirmwareVersionCompare.CompareResult upgradeResult = ScannerMgr.ConfigMgr.CheckScannerFWVersion();
            if (upgradeResult.ResultCode == FirmwareVersionCompare.CompareResult.ResultType.NOT_UP_TO_DATE)
            {
                // An out-of-date result whose installed manifest hash differs from the running
                // server's hash means an upgrade is waiting for a restart, so the connect is
                // refused. If NeedTestConnect is false the hash is still null and never matches.
                if (ScanServerVersionHash != upgradeResult.InstalledManifestFileHash)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxInfo, String.Format("{0}\r\n\r\n{1}",
                        "Cannot connect to instrument: Restart required to complete firmware upgrade.",
                        "Please restart the instrument."));
                    return false; // Cancel connection
                }
            }
            else if (upgradeResult.ResultCode == FirmwareVersionCompare.CompareResult.ResultType.ALL_FW_NOT_UP_TO_DATE)
            {
                FirmwareUpgradeDialog.UpgradeOptionType fwUpgradeRequest = ShowFWUpgradeRequestDlg(upgradeResult.PackedFirmwareInfo);
                if (fwUpgradeRequest == FirmwareUpgradeDialog.UpgradeOptionType.CancelConnect)
                {
                    return false; // Cancel connection
                }
                else if (fwUpgradeRequest == FirmwareUpgradeDialog.UpgradeOptionType.DoUpgrade)
                {
                    ScannerMgr.ConfigMgr.ScannerFirmwareUpgrade();
                }
            }
            return true;
        }

        /// <summary>
        /// Errors are shown and then swallowed, so the disconnect task always reports Succeeded.
        /// </summary>
        protected void DoDisconnect()
        {
            try
            {
                Instr.ShutDownInstrument();
                Instr.ShutDownCommandManager();
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Disconnect from instrument failed\r\n\r\n{0}", e.Message));
            }
        }

        #endregion Task Functions


        #region Event Handlers

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            string curLabel = btConnect.Content.ToString();

            this.Cursor = Cursors.Wait;

            // Disconnecting with any workflow running needs the user's consent, and those
            // workflows are killed first.
            if (this.IsConnected && ScannerMgr.IsAnyWfRunning(false)) // Not only this WF, but any WF
            {
                if (MessageBox.Show("Some tasks are still running, will be forced to terminate before disconnecting.\r\n\r\nAre you sure you want to disconnect from scanner now?",
                    "Scan Control", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ScannerMgr.KillAllWorkFlowThreads(false);
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }
            }

            // Busy is set before the task starts, which disables all controls until
            // OnConnectionTaskFinished.
            IsSysBusy = true;

            bool shouldRestoreUI = false;

            try
            {
                if (!this.IsConnected) // Not connected
                {
                    CurConnectActyTitle = "";

                    if (!LoadIPAddress(txIpAddr.Text))
                    {
                        // An invalid address ends the click before any task is started. The
                        // finally block still runs the full UI reset.
                        IsSysBusy = false;
                        return;
                    }

                    RunWfTask("ConnectTask", new UITaskWorkflow.UITaskDelegate(DoConnectTask),
                        new UITaskWorkflow.WfExitCallbackEx(OnConnectionTaskWFExit));
                }
                else // Connected
                {
                    RunWfTask("DisconnectTask", new UITaskWorkflow.UITaskDelegate(DoDisconnectTask),
                        new UITaskWorkflow.WfExitCallbackEx(OnConnectionTaskWFExit));
                }

                // Once a task has started, the UI reset is left to the exit callback. Resetting
                // here as well would unlock the controls too early.
                shouldRestoreUI = true; // Connect task started
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("{0} failed:\r\n\r\n{1}",
                    CurConnectActyTitle, ee.Message));
            }
            finally
            {
                if (!shouldRestoreUI) // Connect task not started
                {
                    OnConnectionTaskFinished();
                }
            }
        }

        private void LoadFW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = Globals.ReleasedFirmwareDir + "\\";
                dlg.Multiselect = true;
                if (dlg.ShowDialog() == true)
                {
                    string[] fileNames = dlg.FileNames;
                    if (fileNames.Length > 0)
                    {
                        ScannerMgr.ConfigMgr.UploadScannerFirmware(fileNames);
                        ShowMessageBox(MsgBoxType.MsgBoxInfo, "Selected firmware file(s) have been uploaded.");
                    }
                }
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Upload firmware failed: {0}", ee.Message));
            }
        }

        private void BackupCfg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ScannerMgr.ConfigMgr.DumpFlashFiles();
                ShowMessageBox(MsgBoxType.MsgBoxInfo, String.Format("Instrument read-write config files have been saved to folder '{0}'.", Globals.FlashFileDumpDir));
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Dump instrument read-write config files failed\r\n\r\n{0}", ee.Message));
            }
        }

        private void ResetCfg_Click(object sender, RoutedEventArgs e)
        {
            string fileName = string.Empty;
            try
            {
                string factoryDefaultFile = ScannerMgr.ConfigMgr.InstrumentConfig.GetReadWriteDefaultConfigFilePath("Field");

                // The factory default file is copied next to the dumps, replacing any earlier
                // copy, so it can be chosen in the dialog. The read-only flag is cleared first so
                // the overwrite can go through.
                string previousSavedFactoryDefaultFile = Globals.FlashFileDumpDir + "\\" + "Field_FactoryDefault.xml";
                if (File.Exists(previousSavedFactoryDefaultFile))
                {
                    File.SetAttributes(previousSavedFactoryDefaultFile, FileAttributes.Normal);
                }

                File.Copy(factoryDefaultFile, previousSavedFactoryDefaultFile, true);

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = Globals.FlashFileDumpDir;
                dlg.Filter = "Config files (.xml)|*.xml";
                if (dlg.ShowDialog() == true)
                {
                    fileName = dlg.FileName;
                    ScannerMgr.ConfigMgr.RestoreFlashFile(fileName);
                    ShowMessageBox(MsgBoxType.MsgBoxInfo, string.Format("The read-write config file '{0}' has been restored to instrument.", fileName));
                }
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Restore read-write config file '{0}' failed\r\n\r\n{1}", fileName, ee.Message));
            }
        }

        private void JTAGUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                JTAGPlayerDlg dlg = new JTAGPlayerDlg(ScannerMgr);
                dlg.Owner = Application.Current.MainWindow;
                dlg.ShowDialog();
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("JTAG upgrade execution failed:\r\n\r\n{0}", ee.Message));
            }
        }

        private void UpdateIpAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChangeScannerNIConfigDlg dlg = new ChangeScannerNIConfigDlg(ScannerMgr);
                dlg.Owner = Application.Current.MainWindow;
                dlg.ShowDialog();
                if (dlg.IsIPAddrUpdated)
                {
                    int configItemID = (int)ME.IpAddressModBusTCP;
                    // The address is reloaded if it is missing, differs from config, or differs
                    // from the text box.
                    if (AppConfig.ContainsItem(configItemID) == "" || 
                        AppConfig.GetString(configItemID) != dlg.NewIPAddr ||
                        txIpAddr.Text != dlg.NewIPAddr)
                    {
                        this.LoadIPAddress(dlg.NewIPAddr);
                    }

                    string PromoteStr = "To complete the process, please power cycle the scanner, and\r\n";
                    if (dlg.CurrentHostIPAddress != null &&
                        dlg.LastUpdatedScannerIPAddrInfo.StartsWith(dlg.CurrentHostIPAddress.GetAddressBytes()[0].ToString()))
                    {
                        PromoteStr += "make sure the NI setup on PC is match with the new scaner NI settings!";
                    }
                    else
                    {
                        PromoteStr += "update the NI setup on the PC to match with the new scanner NI settings!";
                    }
                    ShowMessageBox(MsgBoxType.MsgBoxWarn, String.Format("Scanner NI settings successfully updated.\r\n\r\n{0}", PromoteStr));
                }
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to change Scanner NI settings: {0}", ee.Message));
            }
        }
        #endregion Event Handlers

        private void stackConfig_Initialized(object sender, EventArgs e)
        {

        }

        private void Grid_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            try
            {
                // The text box is filled from config here. The connect click writes any edit back
                // through LoadIPAddress.
                txIpAddr.Text = ScannerMgr.AppConfig.GetString((int)ME.IpAddressModBusTCP);
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Load IP address from application Configuration failed:\r\n\r\n{0}", ee.Message));
            }
        }

        /// <summary>
        /// IsConnected has no change notice, so all bound properties are refreshed whenever the
        /// control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        { 
            OnPropertyChanged("ConnectStatus");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("IsNotConnected");
            OnPropertyChanged("IsOptCtrlsEnabled");
            OnPropertyChanged("IsActyCtrlsEnabled");
            OnPropertyChanged("ConnectButtonText");

        }
    }
    #endregion DiagSystemCtrl Codebehind
}
