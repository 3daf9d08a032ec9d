/*
 * Drives a firmware upgrade of the scanner's programmable logic devices over JTAG from a
 * user-chosen XSVF file. Browsing reads the file's four-character usercode, which picks the target
 * device and the file's revision. Starting an upgrade compares that revision with the device's
 * hardware revision, loads the file into the DSP instrument and runs a background workflow that
 * enters JTAG mode, streams the data and always leaves JTAG mode. A busy flag gates every button
 * through bindings set up on load, and the workflow's exit callback is sent back to the UI
 * dispatcher to clear that flag and report the outcome from the instrument's JTAG state.
 */
namespace Agilent.MicroArrayScanner.UILib
{
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Threading;

    public partial class JTagPlayerCtrl : ExtendedUICtrlBase
    {
        /// <summary>
        /// DevNone means no device chosen; HasTargetDevice and everything gated on it stay false
        /// until this holds a value in the accepted range.
        /// </summary>
        protected JTagDevice m_TargetJTagDevice = JTagDevice.DevNone;
        /// <summary>
        /// Set while a workflow task runs and cleared only on the UI thread after it ends, or at
        /// once if starting the upgrade throws.
        /// </summary>
        protected bool m_IsJTagExecBusy;
        /// <summary>
        /// Revision decoded from the file's usercode, or -1 when it could not be decoded; passed by
        /// ref to CPLDUsercodeToDevice, which writes it directly.
        /// </summary>
        protected int m_UpgradeFWRevision = -1;

        /// <summary>
        /// Empty strings are assigned so the string.Empty comparisons in HasXSVFFile,
        /// HasXSVFUsercode and UpgradeFWRevision hold from the start; DSPInstr is set before
        /// InitializeComponent so it exists before the XAML is built.
        /// </summary>
        public JTagPlayerCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
        {
            this.DSPInstr = scannerMgr.Instrument.DSPInstr;
            this.InitializeComponent();
            this.IsJTagExecBusy = false;
            this.XSVFFilePath = "";
            this.TargetJTagDevice = JTagDevice.DevNone;
            this.CurrentXSVFUsercode = "";
        }

        /// <summary>
        /// Maps a four-character usercode to a device and writes the matching revision to
        /// verNumber, or -1 with DevNone on any failure. Named codes get fixed revisions, e.g.
        /// "LASE" gives DevLaser with 2. Otherwise the first letter picks the device and the other
        /// three characters are parsed as the revision: "L012" gives DevLaser with 12, while "X012"
        /// or "Dabc" give DevNone with -1.
        /// </summary>
        public JTagDevice CPLDUsercodeToDevice(string userCode, ref int verNumber)
        {
            string str;
            JTagDevice none;
            // Any length but four, including an empty code, is rejected before either lookup.
            if (userCode.Length != 4)
            {
                verNumber = -1;
                return JTagDevice.DevNone;
            }
            switch ((str = userCode.ToUpper()))
            {
                case "AUTO":
                    verNumber = 5;
                    return JTagDevice.DevAutoloader;

                case "DRIV":
                    verNumber = 0;
                    return JTagDevice.DevDriver;

                case "LASE":
                    verNumber = 2;
                    return JTagDevice.DevLaser;

                case "PSD":
                    verNumber = 10;
                    return JTagDevice.DevPSD;
            }
            // A failed parse leaves -1, which makes every letter case below fall through to
            // DevNone.
            try
            {
                verNumber = int.Parse(userCode.Substring(1));
            }
            catch
            {
                verNumber = -1;
            }
            char ch = userCode.ToUpper()[0];
            switch (ch)
            {
                case 'A':
                    // A negative parsed value, e.g. "A-12", is treated the same as an unparsable
                    // one.
                    if (verNumber >= 0)
                    {
                        none = JTagDevice.DevAutoloader;
                        return none;
                    }
                    break;


                case 'D':
                    if (verNumber >= 0)
                    {
                        none = JTagDevice.DevDriver;
                        return none;
                    }
                    break;


                case 'L':
                    if (verNumber >= 0)
                    {
                        none = JTagDevice.DevLaser;
                        return none;
                    }
                    break;


                case 'P':
                    if (verNumber >= 0)
                    {
                        none = JTagDevice.DevPSD;
                        return none;
                    }
                    break;
            }
            verNumber = -1;
            return JTagDevice.DevNone;
        }

        /// <summary>
        /// Runs as a workflow task; the usercode is read for whichever device is selected when the
        /// task runs.
        /// </summary>
        protected WorkflowResult.ResultCodes DoGetCPLDUsercodeWF()
        {
            WorkflowResult.ResultCodes s_UnknownTaskError = WorkflowResult.ResultCodes.Success;
            try
            {
                this.CurCPLDUserCode = base.ScannerMgr.Instrument.DSPInstr.GetJTagDeviceUsercode(this.TargetJTagDevice);
                base.OnPropertyChanged("CurCPLDUserCode");
            }
            catch
            {
                s_UnknownTaskError = WorkflowResult.ResultCodes.UnexpectedError;
                // Rethrown, so the UnexpectedError code is never returned; the failure reaches the
                // workflow instead.
                throw;
            }
            return s_UnknownTaskError;
        }

        /// <summary>
        /// Sends the file set by SetJTagXSVFile in OnStartUpgradeClick, so that call must come
        /// before this task starts.
        /// </summary>
        protected WorkflowResult.ResultCodes DoJTagUpgradeWF()
        {
            WorkflowResult.ResultCodes s_UnknownTaskError = WorkflowResult.ResultCodes.Success;
            try
            {
                base.ScannerMgr.Instrument.DSPInstr.StartJTag(this.TargetJTagDevice);
                base.ScannerMgr.Instrument.DSPInstr.SendXSVFDataToDSP();
            }
            catch
            {
                s_UnknownTaskError = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                base.ScannerMgr.Instrument.DSPInstr.ExitJTag();
            }
            return s_UnknownTaskError;
        }

        /// <summary>
        /// A negative hardware revision from the instrument is shown as "Unknown"; e.g. 3 becomes
        /// "3".
        /// </summary>
        public string GetCurSelDeviceFWVerInfo(JTagDevice device)
        {
            int num = base.ScannerMgr.Instrument.DSPInstr.GetCPLDDeviceHardwareRevision(device);
            return ((num < 0) ? "Unknown" : string.Format("{0}", num));
        }

        private void OnGetCurCPLDUserCodeClick(object sender, RoutedEventArgs e)
        {
            if (!this.HasTargetDevice)
            {
                base.ShowMessageBox(MsgBoxType.MsgBoxErr, "Please select a target device");
            }
            else
            {
                try
                {
                    this.IsJTagExecBusy = true;
                    // Clicking with no device selected only shows an error; otherwise the flag is
                    // set before the task starts so the bound buttons disable at once.
                    base.RunWfTask("GetCPLDUsercodeTask", new UITaskWorkflow.UITaskDelegate(this.DoGetCPLDUsercodeWF), new UITaskWorkflow.WfExitCallbackEx(this.OnJTagExecWFExit));
                }
                catch (Exception exception)
                {
                    base.ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to get current FPGA version info for selected device: {0}", exception.Message));
                }
            }
        }

        /// <summary>
        /// Queues the finishing work on the application dispatcher so the busy flag, property
        /// notifications and message box run on the UI thread.
        /// </summary>
        protected void OnJTagExecWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UICtrlBase.NoArgDelegate(this.OnJTagExecWFExitFinished));
        }

        /// <summary>
        /// Shared exit handler for both workflow tasks; success or failure is read from the
        /// instrument's JTAG mode and transfer-error flag, not from the task's result code.
        /// </summary>
        protected void OnJTagExecWFExitFinished()
        {
            this.IsJTagExecBusy = false;
            // Re-reads the device's hardware revision, which may have changed after loading.
            base.OnPropertyChanged("CurSelDeviceFWVersion");
            string message = "";
            if ((this.DSPInstr.JTagMode == JTagModes.ModeError) || this.DSPInstr.IsJTageXferError)
            {
                message = "Upgrading failed, please check the system log for details.";
            }
            else
            {
                message = "Device has been successfully loaded, power-cycle scanner to complete upgrading.";
            }
            base.ShowMessageBox(MsgBoxType.MsgBoxInfo, message);
        }

        private void OnStartUpgradeClick(object sender, RoutedEventArgs e)
        {
            // The error message explains why the button was refused: busy first, then a missing
            // file, then a missing device.
            if (!this.CanStartUpgrade)
            {
                string message;
                if (!this.IsJTagExecIdle)
                {
                    message = "System is busy right now, please try later.";
                }
                else
                {
                    message = this.HasXSVFFile ? "Please select a device!" : "Please provide a firmware file!";
                }
                base.ShowMessageBox(MsgBoxType.MsgBoxErr, message);
            }
            else
            {
                // File revision is compared with the device's current hardware revision; only a
                // strictly newer file skips the confirmation. With a file revision of 3 and a
                // device revision of 3, the user is asked about the same revision; with a device
                // revision of -1 and a file revision of 2, it goes straight on.
                int deviceHardwareRevision = base.ScannerMgr.Instrument.DSPInstr.GetCPLDDeviceHardwareRevision(this.TargetJTagDevice);
                if (this.m_UpgradeFWRevision <= deviceHardwareRevision)
                {
                    string str2 = string.Empty;
                    // The reasons are checked in order, so a missing usercode (revision -1) is
                    // reported before an unrecognized revision.
                    if (this.CurrentXSVFUsercode == string.Empty)
                    {
                        str2 = "Provided firmware file doesn't have the device and revision info";
                    }
                    else if (this.m_UpgradeFWRevision < 0)
                    {
                        str2 = "Provided firmware file has unrecognized revision info";
                    }
                    else if (this.m_UpgradeFWRevision == deviceHardwareRevision)
                    {
                        str2 = "Provided firmware file has the same revision number";
                    }
                    else
                    {
                        str2 = "Provided firmware file has an old revision number";
                    }
                    // Answering No cancels without touching the instrument or the busy flag.
                    if (MessageBox.Show(Window.GetWindow(this), string.Format("{0}, are you sure that you still want to continue?", str2), "Upgrade Firmware", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                try
                {
                    // Loads the file into the instrument before the busy flag is set; if this or
                    // the task start throws, the flag is reset so the controls re-enable.
                    base.ScannerMgr.Instrument.DSPInstr.SetJTagXSVFile(this.XSVFFilePath);
                    this.IsJTagExecBusy = true;
                    base.RunWfTask("JTagUpgradeTask", new UITaskWorkflow.UITaskDelegate(this.DoJTagUpgradeWF), new UITaskWorkflow.WfExitCallbackEx(this.OnJTagExecWFExit));
                }
                catch (Exception exception2)
                {
                    base.ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to upgrade: {0}", exception2.Message));
                    this.IsJTagExecBusy = false;
                }
            }
        }

        /// <summary>
        /// Lets the user pick an XSVF file and derives the target device and upgrade revision from
        /// its usercode. Notifications after the try block run whether the dialog was cancelled,
        /// accepted or failed, so the enable states always reflect the current values.
        /// </summary>
        private void OnBrowseXSVFFilePathClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog;
            string str;
            string str2 = string.Empty;
            try
            {
                dialog = new OpenFileDialog {
                    Filter = "XSVF files (.xsvf)|*.xsvf"
                };
                // Reopens the dialog in the folder of the previous file when that folder still
                // exists.
                if (this.XSVFFilePath != string.Empty)
                {
                    str = Path.GetDirectoryName(this.XSVFFilePath);
                    if (Directory.Exists(str))
                    {
                        dialog.InitialDirectory = str;
                    }
                }
                bool? nullable = dialog.ShowDialog();
                // Only an explicit OK counts; a cancelled or closed dialog returns false or null
                // and leaves the earlier file selected.
                if ((nullable.GetValueOrDefault() == true) ? nullable.HasValue : false)
                {
                    this.XSVFFilePath = dialog.FileName;
                    base.OnPropertyChanged("XSVFFilePath");
                    base.OnPropertyChanged("HasXSVFFile");
                    string curUserCode = string.Empty;
                    // When the usercode is found, the device and revision both come from it; when
                    // it is not, only the usercode is cleared and the previous device and
                    // m_UpgradeFWRevision stay as they were.
                    if (XSVFReader.GetXSVFUserCode(this.XSVFFilePath, ref curUserCode))
                    {
                        this.CurrentXSVFUsercode = curUserCode;
                        this.TargetJTagDevice = this.CPLDUsercodeToDevice(this.CurrentXSVFUsercode, ref this.m_UpgradeFWRevision);
                    }
                    else
                    {
                        this.CurrentXSVFUsercode = string.Empty;
                    }
                    base.OnPropertyChanged("CurrentXSVFUsercode");
                    base.OnPropertyChanged("UpgradeFWRevision");
                    base.OnPropertyChanged("JTagXferProgress");
                    base.OnPropertyChanged("JTagXferProgressInfo");
                }
            }
            catch (Exception exception)
            {
                str2 = exception.Message;
                base.ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to read firmware file: {0}", str2));
            }
            base.OnPropertyChanged("TargetJTagDevice");
            base.OnPropertyChanged("CanStartUpgrade");
            base.OnPropertyChanged("CanSelectDevice");
        }

        /// <summary>
        /// Subscribed to the DSP instrument in UserControl_Loaded; passes only transfer-progress
        /// changes through so the progress bar and percentage text refresh while data streams.
        /// </summary>
        public void OnJTagPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName != "JTagXferProgress")
            {
                return;
            }
            base.OnPropertyChanged("JTagXferProgress");
            base.OnPropertyChanged("JTagXferProgressInfo");
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Fills the device combo with the JTagDevice values before the bindings are made on
            // load.
            this.cbJTagDevices.ItemsSource = ScanLexEnumToNameConverter.GetValues(typeof(JTagDevice), true);
        }

        /// <summary>
        /// Bindings are made here in code; the device combo is two-way so a user choice goes
        /// through the TargetJTagDevice setter and its notifications.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Binding binding = new Binding("XSVFFilePath")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.txXSVFFilePath.SetBinding(TextBox.TextProperty, binding);
            binding = new Binding("TargetJTagDevice")
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };
            this.cbJTagDevices.SetBinding(Selector.SelectedItemProperty, binding);
            binding = new Binding("UpgradeFWRevision")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.txUpgradeFWRevision.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("CurSelDeviceFWVersion")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.txCurSelDeviceFWVersion.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("CanSelectDevice")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.cbJTagDevices.SetBinding(UIElement.IsEnabledProperty, binding);
            binding = new Binding("CanStartUpgrade")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.btStartUpgrade.SetBinding(UIElement.IsEnabledProperty, binding);
            binding = new Binding("IsJTagExecIdle")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.btBrowseXSVFFilePath.SetBinding(UIElement.IsEnabledProperty, binding);
            binding = new Binding("JTagXferProgress")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.pgbProgress.SetBinding(RangeBase.ValueProperty, binding);
            binding = new Binding("JTagXferProgressInfo")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            this.tbProgress.SetBinding(TextBlock.TextProperty, binding);
            base.ScannerMgr.Instrument.DSPInstr.PropertyChanged += new PropertyChangedEventHandler(this.OnJTagPropertyChanged);
        }

        public DSPInstrClass DSPInstr { get; protected set; }

        public bool CanGetCPLDUsercode
        {
            get
            {
                // Requires a device in the accepted range and no running task.
                return (this.HasTargetDevice && this.IsJTagExecIdle);
            }
        }

        public bool CanSelectDevice
        {
            get
            {
                // The combo is locked once the file's usercode resolves to a valid device, so a
                // device decoded from the file cannot be overridden; it stays enabled when the
                // usercode is missing or unresolved.
                return (!this.HasValidXSVFUsercode && this.IsJTagExecIdle);
            }
        }

        public bool CanStartUpgrade
        {
            get
            {
                // HasXSVFFile checks the disk on every read, so a file deleted after browsing
                // disables the button when this is next evaluated.
                return (this.HasXSVFFile && this.HasTargetDevice && this.IsJTagExecIdle);
            }
        }

        public string CurCPLDUserCode { get; set; }

        public string CurrentXSVFUsercode { get; set; }

        public string CurSelDeviceFWVersion
        {
            get
            {
                // Asks the instrument each time it is read, so every change notification for this
                // property causes a new revision query.
                return (this.HasTargetDevice ? this.GetCurSelDeviceFWVerInfo(this.TargetJTagDevice) : string.Empty);
            }
        }

        public bool HasTargetDevice
        {
            get
            {
                // Valid only for values above DevNone and no greater than DevLaser in enum order.
                return ((this.m_TargetJTagDevice > JTagDevice.DevNone) && (this.m_TargetJTagDevice <= JTagDevice.DevLaser));
            }
        }

        public bool HasValidXSVFUsercode
        {
            get
            {
                return (this.HasXSVFUsercode && this.HasTargetDevice);
            }
        }

        public bool HasXSVFFile
        {
            get
            {
                return (!(this.XSVFFilePath == string.Empty) && File.Exists(this.XSVFFilePath));
            }
        }

        public bool HasXSVFUsercode
        {
            get
            {
                return (this.CurrentXSVFUsercode != string.Empty);
            }
        }

        public bool IsJTagExecBusy
        {
            get
            {
                return this.m_IsJTagExecBusy;
            }
            // Each assignment notifies all the enable flags that depend on the busy state, so the
            // bound buttons and combo update together.
            protected set
            {
                this.m_IsJTagExecBusy = value;
                base.OnPropertyChanged("IsJTagExecBusy");
                base.OnPropertyChanged("IsJTagExecIdle");
                base.OnPropertyChanged("CanGetCPLDUsercode");
                base.OnPropertyChanged("CanStartUpgrade");
                base.OnPropertyChanged("CanSelectDevice");
            }
        }

        public bool IsJTagExecIdle
        {
            get
            {
                return !this.m_IsJTagExecBusy;
            }
        }

        public uint JTagXferProgress
        {
            get
            {
                return this.DSPInstr.JTagXferProgress;
            }
        }

        public string JTagXferProgressInfo
        {
            get
            {
                // The value is unsigned, so this test only catches 0, which shows no text.
                if (this.DSPInstr.JTagXferProgress <= 0)
                {
                    return "";
                }
                // Values of 100 or more are capped, e.g. 130 shows "100%", while 45 shows "45%".
                if (this.DSPInstr.JTagXferProgress >= 100)
                {
                    return "100%";
                }
                return string.Format("{0}%", this.DSPInstr.JTagXferProgress);
            }
        }

        public JTagDevice TargetJTagDevice
        {
            get
            {
                return this.m_TargetJTagDevice;
            }
            // Only an actual change updates the field and raises notifications; setting the same
            // device again does nothing.
            set
            {
                if (this.m_TargetJTagDevice != value)
                {
                    this.m_TargetJTagDevice = value;
                    base.OnPropertyChanged("TargetJTagDevice");
                    base.OnPropertyChanged("CurSelDeviceFWVersion");
                    base.OnPropertyChanged("HasTargetDevice");
                    base.OnPropertyChanged("CanGetCPLDUsercode");
                    base.OnPropertyChanged("CanStartUpgrade");
                    base.OnPropertyChanged("JTagXferProgress");
                    base.OnPropertyChanged("JTagXferProgressInfo");
                }
            }
        }

        public string UpgradeFWRevision
        {
            get
            {
                // Blank when the file had no usercode; "Unrecognized" when a usercode was read but
                // CPLDUsercodeToDevice left the revision at -1.
                if (this.CurrentXSVFUsercode == string.Empty)
                {
                    return string.Empty;
                }
                return ((this.m_UpgradeFWRevision >= 0) ? string.Format("{0}", this.m_UpgradeFWRevision) : "Unrecognized");
            }
        }

        public string XSVFFilePath { get; protected set; }
    }
}
