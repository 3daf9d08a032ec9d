using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

using QuaneniaSoftware.Windows.Controls.Wizard ;

using Agilent.MicroArrayScanner.SystemLib ;
using Agilent.MicroArrayScanner.UtilLib ;
using Agilent.MicroArrayScanner.LogLib ;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class LinearityJitterTestCtrl : CalibWizardBase, System.ComponentModel.INotifyPropertyChanged
    {
        #region Attributes
        protected LaserPowerSettingCtrl LPSettingCtrl { get; set; }
        protected DiagScanTestCtrl ScanTestCtrl { get; set; }
        protected Agilent.MicroArrayScanner.SystemLib.COLinearityJitterParamsClass COParams { get; set; }
        #endregion
        #region Properties
        public string ImageFilePath { get; protected set; }
        public bool IsAnalysisOnly { get; set; }
        public bool IsAnalysisIdle { get; set; }
        public bool IsShowResults { get; set; }
        /// <summary>
        /// All three paths must be non-empty; an empty CurSessionOutputDir does not block analysis.
        /// </summary>
        public bool IsReadyToAnalyse { get { return (CurScriptFilePath != "" && ImageFilePath != "" && ScriptResultsDir != "") ; } }
        public bool IsVJitterOnly { get; set; }
        public bool IsDoHLSlopeRemovedTest { get; set; }
        /// <summary>
        /// Vertical-jitter-only analysis does not use the slope-removed option, so its checkbox is
        /// disabled then. The value is computed, so CkVJitterOnly_Clicked raises its change by
        /// hand.
        /// </summary>
        public bool CanDoHLSlopeRemovedTest { get { return !IsVJitterOnly; } }
        #endregion 
        
        #region Operations
        /// <summary>
        /// The script paths and result directory are set before InitializeComponent, because page
        /// Initialized handlers that run during it read these members.
        /// </summary>
        public LinearityJitterTestCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
        {
            IsAnalysisOnly = false;
            IsShowResults = true;

            LPSettingCtrl = new LaserPowerSettingCtrl(scannerMgr);
            ScanTestCtrl = new DiagScanTestCtrl(scannerMgr, ScanType.FocalPointTestScan);
            ScriptResultsDir = Globals.TestOutputDir;
            CurScriptFilePath = ScriptFilesRootPath + @"\CheckOut\CO4-LinearityJitter\A2-LinearityJitter_Analysis.cs";
            CurSessionOutputDir = "";

            COParams = scannerMgr.Instrument.COP.COLinearityJitterParams;

            IsDoHLSlopeRemovedTest = false;
            InitializeComponent();

            // WizardCtrl can be assigned only after InitializeComponent has created the named
            // wizard.
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }
        /// <summary>
        /// The scan page's Next, Back and Cancel are enabled only while the scan control is idle
        /// and not collating, so the operator cannot leave mid-scan. A finished collation also
        /// becomes the image used for analysis.
        /// </summary>
        public void OnScanTestCtrlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsCollating" || data.PropertyName == "IsInScanning" || data.PropertyName == "IsCollated")
            {
                Step2Page.NextButtonEnabled  = (ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating);
                Step2Page.BackButtonEnabled  = (ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating);
                Step2Page.CancelButtonEnabled  = (ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating);
                if (data.PropertyName == "IsCollated")
                {
                    // ImageFilePath is set from code, so the change is raised by hand to refresh
                    // the one-way binding on txImageFilePath.
                    ImageFilePath = ScanTestCtrl.CollatedFileName;
                    OnPropertyChanged("ImageFilePath");
                }
            }
        }

        /// <summary>
        /// Laser-power page navigation is locked while a power setting is in progress.
        /// </summary>
        public void OnLPSettingCtrlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsLPSettingBusy")
            {
                Step1Page.NextButtonEnabled = (LPSettingCtrl.IsLPSettingBusy == false);
                Step1Page.BackButtonEnabled = (LPSettingCtrl.IsLPSettingBusy == false);
                Step1Page.CancelButtonEnabled = (LPSettingCtrl.IsLPSettingBusy == false);
            }
        }
        public override void DoWriteScriptOutMsg(string str)
        {
            txScriptOutMsg.AppendText(str);
            txScriptOutMsg.LineDown();
        }

        public override void DoClearScriptOutMsg()
        {
            txScriptOutMsg.Clear();
        }

        /// <summary>
        /// Runs when the script engine reports completion; the log is dumped after the finish
        /// banner is appended, so the dump includes it.
        /// </summary>
        public override void OnScriptRunFinished()
        {
            OnAnalysisFinished(true);
            DoScriptOutputDump(txScriptOutMsg.Text);
        }

        #endregion

        #region Event Handlers
        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }
        protected void StartRunAnalysis(string imagePath, string scriptPath)
        {
            txScriptOutMsg.Clear();
            DoWriteScriptOutMsg(String.Format("***\r\n*** Beginning LinearityJitter scan analysis session @ {0} \r\n***\r\n", System.DateTime.Now));
            DoWriteScriptOutMsg(String.Format("LinearityJitter scan image file: {0} \r\n", imagePath));
            DoWriteScriptOutMsg(String.Format("Analysis script file: {0} \r\n", scriptPath));
            try
            {
                // Session info must be updated before reading HWSessionTestDir, because the report
                // path in OnAnalysisFinished is built from CurSessionOutputDir.
                HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "LinearityJitter");
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
                HWTestSupport.SerialNumber = ScannerMgr.Instrument.SerialNumber;
                HWTestSupport.Make = ScannerMgr.Instrument.Make;
                HWTestSupport.Model = ScannerMgr.Instrument.Model;
                HWTestSupport.SetupSummary("CO4-LinearityJitter", "LinearityJitter scan Analysis Summary", m_ScriptEngine.Env.TestLevel);
                COParams.TiffFile = imagePath;
                // The slope-removed flag is written to the shared parameters only when the full
                // analysis runs; in vertical-jitter-only mode the value already held in COParams
                // stays as it was.
                if (!IsVJitterOnly) COParams.DoHLSlopeRemovedTest = IsDoHLSlopeRemovedTest;
                // On a successful start the page buttons stay disabled and OnAnalysisFinished is
                // left to OnScriptRunFinished when the script ends; every other path falls through
                // to OnAnalysisFinished(false) below.
                if (StartRunScript(scriptPath, IsUseDefaultScript))
                {
                    Step3Page.NextButtonEnabled = false;
                    Step3Page.BackButtonEnabled = false;
                    return;
                }
                else
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start analysis script."));
                }
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to analyze: {0}", e.Message));
            }
            // Reached only when the script did not start or setup threw, so the Start button, idle
            // state and page buttons are restored without producing a report.
            OnAnalysisFinished(false);
        }
        /// <summary>
        /// Shared end of a session for both success and failure: closes the summary, and only for a
        /// started script generates the session summary and opens the report. The UI reset after
        /// the try block runs even when report handling throws.
        /// </summary>
        private void OnAnalysisFinished(bool scriptStarted)
        {
            try
            {
                HWTestLibSupport.CloseSummary();
                DoWriteScriptOutMsg(String.Format("***\r\n*** Completed LinearityJitter scan analysis session @ {0} \r\n***\r\n", System.DateTime.Now));
                if (scriptStarted)
                {
                    string reportFile = HWTestSupport.GenerateSessionSummary();
                    reportFile = CurSessionOutputDir + @"\CO4-LinearityJitter\LinearityJitterAnalysisReport.html";
                    DoWriteScriptOutMsg(String.Format("Session Summary file: {0}\r\n", reportFile));
                    if (IsShowResults)
                        new System.Diagnostics.Process { StartInfo = { FileName = "iexplore", Arguments = "\"" + reportFile + "\"" } }.Start();
                }
            }
            catch (Exception e) { ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to open test results: {0}", e.Message)); }
            btRunScript.Content = "Start Analysis";
            btRunScript.IsEnabled = true;
            IsAnalysisIdle = true;
            OnPropertyChanged("IsAnalysisIdle");
            OnPropertyChanged("IsTestingIdle");
            Step3Page.NextButtonEnabled = true;
            Step3Page.BackButtonEnabled = true;
        }
        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
            System.Windows.Data.Binding binding = null;
            binding = new System.Windows.Data.Binding("IsAnalysisOnly");
            binding.Source = this;
            ckAnalysisOnly.SetBinding(CheckBox.IsCheckedProperty, binding);
        }

        /// <summary>
        /// Default target powers for this checkout, red 3.0 and green 1.0, in the units used by
        /// LaserPowerSettingCtrl.
        /// </summary>
        private void Step1Page_Initialized(object sender, EventArgs e)
        {
            LPSettingCtrl.TargetPowerRed = 3.0;
            LPSettingCtrl.TargetPowerGreen = 1.0;
        }

        private void Step2Page_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Bindings are set in code with this control as source. Image path and idle state are
        /// one-way because they are changed only here; the checkboxes are two-way so the operator's
        /// choices reach the properties read at analysis start.
        /// </summary>
        private void Step3Page_Initialized(object sender, EventArgs e)
        {
            // Set before the bindings are created so the browse button starts enabled.
            IsAnalysisIdle = true;
            System.Windows.Data.Binding binding = null;

            binding = new System.Windows.Data.Binding("ImageFilePath");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            txImageFilePath.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding("IsAnalysisIdle");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            btImageFileBrowser.SetBinding(Button.IsEnabledProperty, binding);

            binding = new System.Windows.Data.Binding("IsShowResults");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            ckShowResults.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding("IsVJitterOnly");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            ckVJitterOnly.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding("IsDoHLSlopeRemovedTest");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            ckDoHLSlopeRemovedTest.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new System.Windows.Data.Binding("CanDoHLSlopeRemovedTest");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            ckDoHLSlopeRemovedTest.SetBinding(Button.IsEnabledProperty, binding);

        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel goes to the report page rather than closing, so the canceled outcome is shown
        /// there.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(ReportPage);
        }

        /// <summary>
        /// Finish returns to the first page so the wizard can run again.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void ResetWizard()
        {
        }
        /// <summary>
        /// In analysis-only mode the scan steps are skipped: leaving the info page forward or by
        /// Finish jumps straight to Step3Page, and leaving Step3Page by Back or Cancel returns to
        /// the info page, so Step1Page and Step2Page are never shown in either direction.
        /// </summary>
        private void wizard_PreviewSelectedPageChanging(object sender, WizardSelectedPageChangeEventArgs e)
        {
            if (IsAnalysisOnly)
            {
                if ((e.OldSelectedPage == InfoPage) &&
                   ((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) == WizardPageSelectionFlags.ForwardProgress))
                    e.NewSelectedPage = Step3Page;
                if ((e.OldSelectedPage == Step3Page) &&
                    ((e.SelectionFlags & WizardPageSelectionFlags.BackwardProgress) == WizardPageSelectionFlags.BackwardProgress))
                    e.NewSelectedPage = InfoPage;
            }
        }

        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        /// <summary>
        /// The report text depends on IsCanceled from the base class.
        /// </summary>
        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            txReportMsg.Text = String.Format("LinearityJitter scan checkout {0}.", IsCanceled?"canceled":"completed");
        }

        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// The scan control is created in the constructor and placed in its frame here; the frame
        /// is cleared first so it holds only that control, and the change handler is attached once
        /// when the frame initializes.
        /// </summary>
        private void OnScanTestCtrlFrame_Initialized(object sender, EventArgs e)
        {
            ScanTestCtrlFrame.Children.Clear();
            if (ScanTestCtrl != null)
            {
                ScanTestCtrlFrame.Children.Add(ScanTestCtrl);
                ScanTestCtrl.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnScanTestCtrlPropertyChanged);
            }
        }

        private void OnScanTestCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Same hosting pattern as the scan frame, for the laser-power control.
        /// </summary>
        private void OnLPSettingCtrlFrame_Initialized(object sender, EventArgs e)
        {
            LPSettingCtrlFrame.Children.Clear();
            if (LPSettingCtrl != null)
            {
                LPSettingCtrlFrame.Children.Add(LPSettingCtrl);
                LPSettingCtrl.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnLPSettingCtrlPropertyChanged);
            }
        }

        /// <summary>
        /// The power ranges come from the checkout parameters and are applied only on a configured
        /// instrument; otherwise the control keeps its own ranges.
        /// </summary>
        private void OnLPSettingCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
            if (ScannerMgr.Instrument.IsConfigured)
            {
                LPSettingCtrl.UpdateLPSettingRange(true, COParams.RedLaser, false);
                LPSettingCtrl.UpdateLPSettingRange(false, COParams.GreenLaser, false);
            }
        }

        /// <summary>
        /// Only a confirmed dialog changes the image path; cancelling keeps the previous path.
        /// </summary>
        private void OnImageFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    ImageFilePath = dlg.FileName;
                    OnPropertyChanged("ImageFilePath");
                }
            }
            catch (ScannerException m) { ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Browse image files failed.\r\n\r\n" + m.Message)); Logger.Instance.LogException(m.Message); }
            catch (Exception m) { ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Browse image files failed.\r\n\r\n" + m.Message)); Logger.Instance.LogException(m.Message); }
        }

        private void OnRunScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button caption doubles as the run state: "Start Analysis" starts a session,
                // any other caption is treated as a stop request. OnAnalysisFinished restores this
                // exact text, so both strings must stay identical.
                if (btRunScript.Content.ToString() == "Start Analysis")
                {
                    // The script path is checked only when a non-default script is used; the image
                    // file is always required.
                    if (!IsUseDefaultScript)
                    {
                        if (CurScriptFilePath == "" || !File.Exists(CurScriptFilePath))
                        {
                            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Script file '{0}' not found.", CurScriptFilePath));
                            return;
                        }
                    }

                    // An empty path is rejected before File.Exists so the message shows the empty
                    // value instead of relying on the existence check.
                    if (ImageFilePath == "" || !File.Exists(ImageFilePath))
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Scan image file '{0}' not found.", ImageFilePath));
                        return;
                    }
                    btRunScript.Content = "Stop Analysis";
                    IsAnalysisIdle = false;
                    OnPropertyChanged("IsAnalysisIdle");
                    // Vertical-jitter-only mode runs a fixed script under ScriptFilesRootPath and
                    // ignores CurScriptFilePath.
                    if(IsVJitterOnly)
                    {
                        string scriptPath = ScriptFilesRootPath + @"\CheckOut\CO4-LinearityJitter\A3-VerticalJitter_Analysis.cs";
                        StartRunAnalysis(ImageFilePath, scriptPath);
                    }
                    else
                        StartRunAnalysis(ImageFilePath, CurScriptFilePath);
                }
                else
                {
                    // Stop only requests the engine to end its task; the button stays disabled
                    // until OnAnalysisFinished re-enables it when the script reports completion.
                    DoWriteScriptOutMsg("Stop analyzing request set...\r\n");
                    btRunScript.IsEnabled = false;
                    m_ScriptEngine.StopTask();
                }
            }
            catch (ScannerException m) { ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + m.Message)); Logger.Instance.LogException(m.Message); }
            catch (Exception m) { ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + m.Message)); Logger.Instance.LogException(m.Message); }
        }

        private void ScriptOutMsgMenuClear_Click(object sender, RoutedEventArgs e)
        {
            txScriptOutMsg.Clear();
        }
        private void ScriptOutMsgMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            txScriptOutMsg.Copy();
        }
        private void ScriptOutMsgMenuSelAll_Click(object sender, RoutedEventArgs e)
        {
            txScriptOutMsg.SelectAll();
        }
        private void txScriptOutMsg_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Copy is offered only when text is selected.
        /// </summary>
        private void txScriptOutMsg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ScriptOutMsgMenu_Copy.IsEnabled = txScriptOutMsg.SelectionLength > 0;
        }

        /// <summary>
        /// Needed because CanDoHLSlopeRemovedTest has no setter that would notify the binding on
        /// ckDoHLSlopeRemovedTest.
        /// </summary>
        private void CkVJitterOnly_Clicked(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("CanDoHLSlopeRemovedTest");
        }
        #endregion
    }
}
