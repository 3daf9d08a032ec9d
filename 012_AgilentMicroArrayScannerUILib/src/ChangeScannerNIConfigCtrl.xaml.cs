/*
 * Lets the user read and change a scanner's IPv4 address, subnet mask and gateway through a WPF
 * control whose fields are bound in code to the properties below. Each button validates the typed
 * addresses, resets StopEvent, marks the control busy and starts a named workflow through
 * RunWfTask. The workflow bodies report progress through TaskProgress, and OnSCUtilsWFExit queues
 * the cleanup on the dispatcher to clear IsBusy. Changing settings first makes sure a shell script
 * for rewriting the scanner's network config sits in a folder on the scanner's FTP server,
 * generating and uploading it when absent, then passes the new values to the SmartCardUtilsClass
 * instance, whose progress arrives through its PropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using static Agilent.MicroArrayScanner.UtilLib.LogMsg;




namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for ChangeScannerNIConfigCtrl.xaml
    /// </summary>
    public partial class ChangeScannerNIConfigCtrl : ExtendedUICtrlBase
    {
        /// <summary>
        /// Credentials are read once in the constructor and passed to both the FTP helper and the
        /// SmartCardUtilsClass instance.
        /// </summary>
        private String UserName { get; set; }
        private String PassWord { get; set; }
        /// <summary>
        /// The workflows pass this value explicitly to each call and build their FTP URIs from it,
        /// so they use whatever is in the text box when they read it.
        /// </summary>
        public String CurIPAddr { get; set; }
        public String NewIPAddr { get; set; }
        public String NewGateway { get; set; }
        public String NewSnMask { get; set; }
        public IPAddress CurrentHostIPAddress { get; set; }
        /// <summary>
        /// Filled only after a change workflow ends with no cancel request; stays null until the
        /// first such run.
        /// </summary>
        public ScannerIPInfoClass LastUpdatedScannerIPInfo { get; set; }
        /// <summary>
        /// Backing field for the auto-fill check box; true by default, so typing a new IP fills in
        /// the mask and gateway automatically.
        /// </summary>
        private bool m_IsAutoSetSNandGW = true;
        public bool IsAutoSetSubnetAndGateway
        {
            get
            {
                return m_IsAutoSetSNandGW;
            }
            set
            {
                // Both notifications are raised because NeedSetSubnetAndGateway has no setter of
                // its own, and the mask and gateway text boxes are enabled through it.
                if (m_IsAutoSetSNandGW != value)
                {
                    m_IsAutoSetSNandGW = value;
                    OnPropertyChanged("IsAutoSetSubnetAndGateway");
                    OnPropertyChanged("NeedSetSubnetAndGateway");
                }
            }
        }
        public bool NeedSetSubnetAndGateway
        {
            get
            {
                return (!m_IsAutoSetSNandGW);
            }
        }

        private bool m_IsBusy;
        public bool IsBusy
        {
            get
            {
                return m_IsBusy;
            }
            set
            {
                // IsIdle is derived, so its change is announced here too; the IsEnabled state of
                // both buttons binds to IsIdle.
                if (m_IsBusy != value)
                {
                    m_IsBusy = value;
                    OnPropertyChanged("IsBusy");
                    OnPropertyChanged("IsIdle");
                }
            }
        }
        public bool IsIdle
        {
            get { return !IsBusy; }
        }
        private UInt32 m_TaskProgress = 0;
        public UInt32 TaskProgress
        {
            get { return m_TaskProgress; }
            set
            {
                // The comparison uses the raw value before clamping, so setting 150 stores 100,
                // and setting 150 again while at 100 raises the notifications again.
                if (m_TaskProgress != value)
                {
                    m_TaskProgress = value;
                    if (m_TaskProgress > 100)
                    {
                        m_TaskProgress = 100;
                    }
                    OnPropertyChanged("TaskProgress");
                    OnPropertyChanged("TaskProgressInfo");
                }
            }
        }
        public String TaskProgressInfo
        {
            get
            {
                // Zero shows as blank text rather than "0%", which is how not-yet-started or
                // failed tasks look, since the workflows reset progress to 0 on error; 42 shows as
                // "42%".
                if (TaskProgress == 0)
                {
                    return "";
                }
                else
                {
                    return string.Format("{0}%", (TaskProgress >= 100) ? 100 : TaskProgress);
                }

            }
        }

        /// <summary>
        /// Manual-reset cancel flag shared with the SmartCardUtilsClass calls; once set it stays
        /// signalled until a button handler resets it before the next run.
        /// </summary>
        private ManualResetEvent m_StopEvent = new ManualResetEvent(false);
        public ManualResetEvent StopEvent
        {
            get
            {
                return m_StopEvent;
            }
        }
        public bool StopRequested
        {
            get
            {
                // WaitOne with a zero timeout polls the event without blocking: true once
                // SetStopEvent has been called and until the next Reset.
                return m_StopEvent.WaitOne(0);
            }
        }

        private SmartCardUtilsClass m_scUtils;
        public ChangeScannerNIConfigCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            InitializeComponent();


            // The password is stored encrypted in the app config and decrypted here once, at
            // construction, with the key ConfigMgrClass reads the same setting with.
            UserName = ((Config)ScannerMgr.ConfigMgr.AppConfig).GetString(202245059);
            PassWord = Crypt.Decrypt(((Config)ScannerMgr.ConfigMgr.AppConfig).GetString(202245060), "DScanner");
            CurIPAddr = ((Config)ScannerMgr.AppConfig).GetString(202245057);
            NewIPAddr = CurIPAddr;
            NewSnMask = "255.0.0.0";
            NewGateway = "0.0.0.0";          
            CurrentHostIPAddress = null;
            LastUpdatedScannerIPInfo = null;

            // The utility object is built once, with the startup address and credentials;
            // UserControl_Loaded subscribes to its progress notifications.
            m_scUtils = new SmartCardUtilsClass(CurIPAddr, UserName, PassWord); 
        }

        /// <summary>
        /// Returns the result of ManualResetEvent.Set; the running workflow sees the request
        /// through StopRequested and through StopEvent passed into the utility calls.
        /// </summary>
        public bool SetStopEvent()
        {
            return m_StopEvent.Set();
        }

        private IPAddress GetHostNIConfigInfo(String scannerIP)
        {
            // Adapters whose description contains any of these words, compared case-sensitively,
            // are skipped.
            String[] exceptionFilters = { "TAP", "VMware", "Windows", "Virtual", "Bluetooth", "Loopback" };
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    && !(exceptionFilters.Any(networkInterface.Description.Contains)))
                {
                    foreach (var addr in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        // Only static IPv4 addresses qualify; DHCP and link-local addresses carry
                        // other prefix or suffix origins.
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork
                            && addr.PrefixOrigin == PrefixOrigin.Manual
                            && addr.SuffixOrigin == SuffixOrigin.Manual)
                        {
                            byte[] ipAddressBytes = addr.Address.GetAddressBytes();
                            if (scannerIP.StartsWith(ipAddressBytes[0].ToString()))
                            {
                                return addr.Address;
                            }

                        }
                    }
                }
            }
            return null;
        }

        protected void ResetDefaultNewSnMaskAndGetway()
        {
            IPAddress ipAddr;
            if (IPAddress.TryParse(txNewIpAddr.Text, out ipAddr))
            {
                byte[] bytes = ipAddr.GetAddressBytes();
                NewGateway = String.Format("{0}.0.0.{1}", bytes[0], bytes[3] + 1);
                // Raised by hand because these auto-properties do not notify; without it the bound
                // text boxes would not refresh.
                OnPropertyChanged("NewGateway");
            }
            NewSnMask = "255.0.0.0";
            OnPropertyChanged("NewSnMask");
        }
        /// <summary>
        /// Writes a shell script that takes the new address, the gateway and an optional mask as
        /// $1, $2 and $3, and uses sed to rewrite the SCANNER_IPADDR, SCANNER_GATEWY and
        /// SCANNER_NETMSK lines of /etc/rc.d/rc.inet1.conf. Any error is rethrown wrapped, with the
        /// script path in the message.
        /// </summary>
        protected void MakeChangeIPScript(String scriptFilePath)
        {
            try
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Globals.ExePath);
                StringBuilder chnageIPScriptExp = new StringBuilder();
                chnageIPScriptExp.AppendLine("#!/bin/sh");
                chnageIPScriptExp.AppendLine(@"# Scanner's IP address setup script");
                // The header records the executable's file version and the generation time; it is
                // only a shell comment.
                chnageIPScriptExp.AppendLine(String.Format("# Generated by Scan Control v.{0} ({1})\r\n", fileVersionInfo.FileVersion, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                chnageIPScriptExp.AppendLine("INET1_CONF_FILE=\"/etc/rc.d/rc.inet1.conf\"\r\n");
                // Temporary files go to /dev/shm when that directory exists, otherwise to /tmp.
                chnageIPScriptExp.AppendLine("if [ -d \"/dev/shm/\" ];");
                chnageIPScriptExp.AppendLine("then");
                chnageIPScriptExp.AppendLine("\ttempdir=/dev/shm/");
                chnageIPScriptExp.AppendLine("else");
                chnageIPScriptExp.AppendLine("\ttempdir=/tmp/");
                chnageIPScriptExp.AppendLine("fi\r\n");
                chnageIPScriptExp.AppendLine("tmp1=`mktemp -p $tempdir`");
                chnageIPScriptExp.AppendLine("tmp2=`mktemp -p $tempdir`\r\n");
                // Two temp files are used in turn because redirecting sed output onto its own
                // input file would truncate it; after these two steps tmp2 holds the address and
                // gateway edits.
                chnageIPScriptExp.AppendLine("cat $INET1_CONF_FILE | sed -e s/\"SCANNER_IPADDR=.*$\"/\"SCANNER_IPADDR=\\\"$1\\\"\"/ > $tmp1");
                chnageIPScriptExp.AppendLine("cat $tmp1 | sed -e s/\"SCANNER_GATEWY=.*$\"/\"SCANNER_GATEWY=\\\"$2\\\"\"/ > $tmp2\r\n");
                // With a third argument, the mask edit is applied to tmp2 and the result lands in
                // tmp1; otherwise tmp2 is final, which is why the copy below branches on the same
                // test.
                chnageIPScriptExp.AppendLine("if test $3");
                chnageIPScriptExp.AppendLine("then");
                chnageIPScriptExp.AppendLine("\tcat $tmp2 | sed -e s/\"SCANNER_NETMSK=.*$\"/\"SCANNER_NETMSK=\\\"$3\\\"\"/ > $tmp1");
                chnageIPScriptExp.AppendLine("fi\r\n");
                // The live config is copied to a name suffixed with the current date and time
                // before it is overwritten, leaving one backup per run.
                chnageIPScriptExp.AppendLine("cp -fp $INET1_CONF_FILE $INET1_CONF_FILE.`date +%F.%T`\r\n");
                chnageIPScriptExp.AppendLine("if test $3");
                chnageIPScriptExp.AppendLine("then");
                chnageIPScriptExp.AppendLine("\tcp -f $tmp1 $INET1_CONF_FILE");
                chnageIPScriptExp.AppendLine("else");
                chnageIPScriptExp.AppendLine("\tcp -f $tmp2 $INET1_CONF_FILE");
                chnageIPScriptExp.AppendLine("fi\r\n");
                chnageIPScriptExp.AppendLine("rm $tmp1");
                chnageIPScriptExp.AppendLine("rm $tmp2");

                // StreamWriter overwrites any existing file at this path.
                using (StreamWriter outputFile = new StreamWriter(scriptFilePath))
                {
                    outputFile.Write(chnageIPScriptExp.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to create the script '{0}'.", scriptFilePath), ex);
            }
        }

        /// <summary>
        /// Ensures the change-IP script exists on the scanner's FTP server, uploading a freshly
        /// generated copy only when no plain file is already there. An existing script is reused
        /// without comparison, so edits to MakeChangeIPScript do not reach a scanner that already
        /// has the file. Any failure is wrapped in a ScannerException.
        /// </summary>
        protected void SetupChangeIPScript()
        {
            try
            {
                Logger.Instance.Log("ChangeScannerNIConfigCtrl", LogScope.UI, LogLevel.Info, "Setup changing IP script");

                FtpUtilsClass ftpu = new FtpUtilsClass(CurIPAddr, UserName, PassWord);

                String scannerURIRoot = "ftp://" + CurIPAddr;
                String scURIScriptDir = scannerURIRoot + "/" + SmartCardUtilsClass.SC4ChangeIPScriptFileDirName;
                String scURIScriptFile = scannerURIRoot + "/" + SmartCardUtilsClass.SC4ChangeIPScriptFilePath;

                Boolean existsScriptFile = false;
                Boolean existsScriptFolder = false;
                Boolean isExistingFolder = false;

                // Check the existence of the script folder file
                if (ScannerMgr.ConfigMgr.FtpUtils.CheckFileOrFolderExist(scannerURIRoot, SmartCardUtilsClass.SC4ChangeIPScriptFileDirName, ref isExistingFolder))
                {
                    // This check uses the config manager's FTP helper, while later steps use ftpu
                    // built from this control's credentials and CurIPAddr. If a plain file holds
                    // the folder's name, it is renamed with a timestamp suffix, so
                    // existsScriptFolder stays false and the folder is created below.
                    if (isExistingFolder)
                    {
                        existsScriptFolder = true;
                    }
                    else //it is existing file
                    {
                        String backupFileName = SmartCardUtilsClass.SC4ChangeIPScriptFileDirName + "_" + Globals.TimeStamp();
                        ftpu.RenameFileFTP(scURIScriptDir, backupFileName);
                    }
                }
                // Check the existence of the script file
                if (existsScriptFolder)
                {
                    // Reached only when the folder exists. If a folder holds the script's name, it
                    // is renamed aside with a timestamp and the script is treated as missing.
                    if (ftpu.CheckFileOrFolderExist(scURIScriptDir, SmartCardUtilsClass.SC4ChangeIPScriptFileName, ref isExistingFolder))
                    {
                        if (!isExistingFolder)  //existing file
                        {
                            existsScriptFile = true;
                        }
                        else
                        {
                            String backupFileName = SmartCardUtilsClass.SC4ChangeIPScriptFileName + "_" + Globals.TimeStamp();
                            ftpu.RenameFileFTP(scURIScriptFile, backupFileName);
                        }
                    }
                }
                else
                {
                    // Reached when the folder was absent or a file with its name was just moved
                    // aside.
                    ftpu.MakeDirectoryFTP(scURIScriptDir);
                    Logger.Instance.Log("ChangeScannerNIConfigCtrl", LogScope.UI, LogLevel.Info, "Created a folder on SC4 server for uploading the script");

                }

                if (!existsScriptFile)
                {
                    // The script is generated into the local temp data folder under its final file
                    // name, then uploaded from there.
                    String tmpScriptFile = Globals.TempDataDir + @"\" + SmartCardUtilsClass.SC4ChangeIPScriptFileName;

                    MakeChangeIPScript(tmpScriptFile);

                    // MakeChangeIPScript throws on write errors; this check also stops the upload
                    // if it returned but left no file.
                    if (!File.Exists(tmpScriptFile))
                    {
                        throw new Exception(String.Format("Failed to find the script '{0}': Unknown error.", tmpScriptFile));
                    }

                    ftpu.StoreFileFTP(scURIScriptFile, tmpScriptFile, false);

                    Logger.Instance.Log("ChangeScannerNIConfigCtrl", LogScope.UI, LogLevel.Info, "Uploaded the changing IP script");

                }
                else
                {
                    Logger.Instance.Log("ChangeScannerNIConfigCtrl", LogScope.UI, LogLevel.Info, "Found the changing IP script on SC4 server");
                }

            }
            catch (Exception ex)
            {
                throw new ScannerException("Could not setup the script for changing scanner IP address.", ex);
            }
        }
        /// <summary>
        /// Workflow body for reading the scanner's current settings; progress starts at 10 and then
        /// follows ActionProgress from m_scUtils. The result is shown only when no cancel was
        /// requested. On failure the error is logged and shown, progress is reset to 0 and the
        /// exception is rethrown to the workflow runner.
        /// </summary>
        protected WorkflowResult.ResultCodes DoGetCurrentNISettingsWF()
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                TaskProgress = 10;
                Logger.Instance.Log(151126273, "GetScannerNISettings");

                ScannerIPInfoClass scannerNIConfigInfo = m_scUtils.GetScannerNIConfigInfo(CurIPAddr, StopEvent);
                if (!StopRequested)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxInfo, String.Format("Current scanner NI settings: \r\n\tIPAddress = {0}\r\n\tSubnet Mask = {1}\r\n\tGetway = {2}",
                                     scannerNIConfigInfo.IpAddress, scannerNIConfigInfo.SubnetMask, scannerNIConfigInfo.Gateway));
                }
            }
            catch (Exception ex)
            {
                result = WorkflowResult.ResultCodes.WorkflowFailed;
                ScannerException.Log(151060742, ex, "GetScannerNISettings");
                ShowMessageBox(MsgBoxType.MsgBoxInfo, String.Format("Failed to get scanner NI settings: {0}", ex.Message));
                TaskProgress = 0;
                throw ex;
            }
            finally
            {
                Logger.Instance.Log(151126275, "GetScannerNISettings");
            }
            return result;
        }
        /// <summary>
        /// Workflow body for applying new settings, in order: make sure the script is on the
        /// scanner (progress 10 to 20), store the host's matching address in CurrentHostIPAddress
        /// (25), then pass the current and new values with StopEvent to m_scUtils. A failed script
        /// setup throws before the change call runs. Error handling matches
        /// DoGetCurrentNISettingsWF.
        /// </summary>
        protected WorkflowResult.ResultCodes DoChangeScannerNISettingsWF()
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                TaskProgress = 10;
                Logger.Instance.Log(151126273, "ChangeScannerNISettings");

                SetupChangeIPScript();

                TaskProgress = 20;
                CurrentHostIPAddress = GetHostNIConfigInfo(CurIPAddr);
                TaskProgress = 25;
                m_scUtils.ChangeScannerNIConfig(CurIPAddr, NewIPAddr, NewSnMask, NewGateway, StopEvent);
                // A canceled run leaves LastUpdatedScannerIPInfo unchanged; the object is created
                // on the first completed run and updated in place after that.
                if (!StopRequested)
                {
                    if (LastUpdatedScannerIPInfo == null)
                    {
                        LastUpdatedScannerIPInfo = new ScannerIPInfoClass();
                    }
                    LastUpdatedScannerIPInfo.IpAddress = NewIPAddr;
                    LastUpdatedScannerIPInfo.SubnetMask = NewSnMask;
                    LastUpdatedScannerIPInfo.Gateway = NewGateway;
                }
            }
            catch (Exception ex)
            {
                result = WorkflowResult.ResultCodes.WorkflowFailed;
                ScannerException.Log(151060742, ex, "ChangeScannerNISettings");
                ShowMessageBox(MsgBoxType.MsgBoxInfo,
                    String.Format("Failed to change scanner NI settings: {0}", ex.Message));
                TaskProgress = 0;
                throw ex;
            }
            finally
            {
                Logger.Instance.Log(151126275, "ChangeScannerNISettings");
            }
            return result;
        }
        /// <summary>
        /// Exit callback for both workflows, passed to RunWfTask; it queues OnSCUtilsWFExitFinished
        /// on the application dispatcher with the workflow name, so bound properties and the
        /// message box are touched on the UI thread.
        /// </summary>
        protected void OnSCUtilsWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OneStrArgDelegate(OnSCUtilsWFExitFinished), wf.Name);
        }
        /// <summary>
        /// Clearing IsBusy re-enables both buttons through IsIdle. The cancel message relies on
        /// StopEvent still being set, which holds because only the button handlers reset it; wfName
        /// is not consulted.
        /// </summary>
        protected void OnSCUtilsWFExitFinished(String wfName)
        {
            IsBusy = false;
            if (StopRequested)
            {
                ShowMessageBox(MsgBoxType.MsgBoxInfo, "Task canceled successfully!");
            }
        }

        /// <summary>
        /// Only the current address is validated here; if Parse throws, for example on empty text,
        /// the handler shows a message and starts nothing.
        /// </summary>
        private void GetCurrentNIConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IPAddress ipAddr = IPAddress.Parse(CurIPAddr);
            }
            catch (Exception)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Current IP Address field must contain a fully qualitfied IPAddress (e.g. 127.0.0.1)");
                return;
            }

            try
            {
                // IsBusy is set before the task starts so both buttons disable at once; if
                // starting throws, it is cleared again in the catch.
                IsBusy = true;
                // Reset clears a cancel left over from a previous run, which would otherwise make
                // StopRequested true from the start.
                StopEvent.Reset();
                RunWfTask("GetScannerNISettings", DoGetCurrentNISettingsWF, OnSCUtilsWFExit);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to get scanner NI settings: {0}", ex.Message));
            }
        }

        private void ChangeNIConfig_Click(object sender, RoutedEventArgs e)
        {
            // ipName is updated before each parse so the catch can name the first field that
            // failed, checked in the order current IP, new IP, gateway, mask.
            String ipName = String.Empty;
            try
            {
                //validate the param of input
                ipName = "Current IP Address";
                IPAddress ipAddr = IPAddress.Parse(CurIPAddr);
                ipName = "New IP Address";
                ipAddr = IPAddress.Parse(NewIPAddr);
                ipName = "New Gateway";
                ipAddr = IPAddress.Parse(NewGateway);
                ipName = "New Subnet Mask";
                ipAddr = IPAddress.Parse(NewSnMask);
            }
            catch (Exception)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("{0} field must contain a fully qualitfied IPAddress (e.g. 127.0.0.1)", ipName));
                return;
            }

            try
            {
                IsBusy = true;
                StopEvent.Reset();
                RunWfTask("ChangeScannerNISettings", DoChangeScannerNISettingsWF, OnSCUtilsWFExit);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to change scanner NI settings: {0}", ex.Message));
            }
        }

        /// <summary>
        /// All bindings are built in code with this control as their source. The text fields and
        /// the check box are two-way so typing updates the properties; enabled states, the progress
        /// bar and the progress text are one-way from the derived properties.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Binding binding = new Binding("CurIPAddr");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            txCurIpAddr.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("NewIPAddr");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            txNewIpAddr.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("NewSnMask");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            txNewSnMask.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("NewGateway");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            txNewGateway.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("IsAutoSetSubnetAndGateway");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            chkBoxAutoSetSNandGW.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("NeedSetSubnetAndGateway");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            // The mask and gateway boxes can be edited only while auto-fill is off.
            txNewSnMask.SetBinding(CheckBox.IsEnabledProperty, binding);

            binding = new Binding("NeedSetSubnetAndGateway");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            txNewGateway.SetBinding(CheckBox.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            btChangeNICfg.SetBinding(Button.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            btGetCurNICfg.SetBinding(Button.IsEnabledProperty, binding);

            binding = new Binding("TaskProgress");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            pgbProgress.SetBinding(ProgressBar.ValueProperty, binding);

            binding = new Binding("TaskProgressInfo");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            tbProgress.SetBinding(TextBlock.TextProperty, binding);

            // Hooks ActionProgress updates so the progress bar follows the progress the utility
            // object reports.
            if (m_scUtils != null)
            {
                m_scUtils.PropertyChanged += OnSCUtilsPropertyChanged;
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// While auto-fill is on, each edit of the new IP recomputes the mask and gateway,
        /// overwriting any values typed by hand.
        /// </summary>
        private void NewIpAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsAutoSetSubnetAndGateway)
            {
                ResetDefaultNewSnMaskAndGetway();
            }
        }

        /// <summary>
        /// Checking the box also recomputes them, so turning auto-fill back on replaces values
        /// typed while it was off.
        /// </summary>
        private void ChkBoxAutoSetSNandGW_Checked(object sender, RoutedEventArgs e)
        {
            if (IsAutoSetSubnetAndGateway)
            {
                ResetDefaultNewSnMaskAndGetway();
            }
        }

        /// <summary>
        /// Forwards only ActionProgress; the TaskProgress setter clamps it to 100 and raises the
        /// notifications that the progress bar and progress text bind to.
        /// </summary>
        public void OnSCUtilsPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "ActionProgress")
            {
                TaskProgress = m_scUtils.ActionProgress;
            }
        }

    }
}
