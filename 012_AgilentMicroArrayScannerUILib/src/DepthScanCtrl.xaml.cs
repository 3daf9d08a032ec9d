/*
 * Drives a depth-scan checkout wizard that moves from an info page through laser power setup, a
 * scan, and script analysis of the scanned image, then ends on a report page. The laser-power and
 * scan-test child controls are created in the constructor and placed into frames as the XAML
 * initializes. Their PropertyChanged events enable or disable the wizard buttons while they are
 * busy. The analysis step checks its inputs, opens a test session, starts the analysis script, and
 * restores the idle UI in OnAnalysisFinished when the script ends or fails to start. A passing
 * result can be saved, which copies the best-focus value into the autofocus parameters and saves
 * the instrument config.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using QuaneniaSoftware.Windows.Controls.Wizard;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DepthScanCtrl.xaml
    /// </summary>
    public partial class DepthScanCtrl : CalibWizardBase
    {
        protected string m_LaserStatusRed = "";
        protected string m_LaserStatusGreen = "";

        /// <summary>
        /// Created in the constructor before InitializeComponent, so the frame Initialized handlers
        /// find it non-null and can host it.
        /// </summary>
        protected LaserPowerSettingCtrl LPSettingCtrl { get; set; } = null;
        protected DiagScanTestCtrl ScanTestCtrl { get; set; } = null;
        /// <summary>
        /// Checkout parameters shared with the instrument; the laser ranges are read from it when
        /// the laser frame loads.
        /// </summary>
        protected CODepthScanParamsClass COParams { get; set; } = null;

        /// <summary>
        /// Filled from the scan test's collated file or from the browse dialog. The setter does not
        /// raise change notification, so each writer calls OnPropertyChanged("ImageFilePath")
        /// itself to update the bound text box.
        /// </summary>
        public string ImageFilePath { get; protected set; }
        /// <summary>
        /// Bound to the info-page checkbox. When true, wizard_PreviewSelectedPageChanging skips the
        /// laser and scan steps.
        /// </summary>
        public bool IsAnalysisOnly { get; set; } = false;
        /// <summary>
        /// Set false while an analysis runs and true again in OnAnalysisFinished. It is bound
        /// one-way to the image browse button's IsEnabled.
        /// </summary>
        public bool IsAnalysisIdle { get; set; }
        public bool IsShowResults { get; set; } = true;
        /// <summary>
        /// True only when none of the script path, image path, or results directory equals the
        /// empty string.
        /// </summary>
        public bool IsReadyToAnalyse => (CurScriptFilePath != "") && (ImageFilePath != "") && (ScriptResultsDir != "");


        /// <summary>
        /// The two child controls must exist before InitializeComponent, because the frame
        /// Initialized handlers run during it and skip hosting when the control is null.
        /// </summary>
        public DepthScanCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            LPSettingCtrl = new LaserPowerSettingCtrl(scannerMgr);
            ScanTestCtrl = new DiagScanTestCtrl(scannerMgr, Agilent.MicroArrayScanner.UtilLib.ScanType.SCANTYPE_DEPTHSCAN);
            // Default analysis script, found under the script root folder.
            CurScriptFilePath = ScriptFilesRootPath + "\\CheckOut\\CO1-DepthScan\\A2-DepthScan_Analysis.cs";

            COParams = scannerMgr.Instrument.COP.CODepthScanParams;

            InitializeComponent();

            // The named wizard element exists only after InitializeComponent, so the base class is
            // handed it here.
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }

        /// <summary>
        /// While a scan is running or its output is being collated, Next, Back and Cancel on the
        /// scan page are all disabled. They come back only when the control is idle and not
        /// collating.
        /// </summary>
        public void OnScanTestCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if ((data.PropertyName == "IsCollating") || (data.PropertyName == "IsInScanning") || (data.PropertyName == "IsCollated")) {

                Step2Page.NextButtonEnabled = ScanTestCtrl.IsIdle && !(ScanTestCtrl.IsCollating);
                Step2Page.BackButtonEnabled = ScanTestCtrl.IsIdle && !(ScanTestCtrl.IsCollating);
                Step2Page.CancelButtonEnabled = ScanTestCtrl.IsIdle && !(ScanTestCtrl.IsCollating);

                // When collation ends, the collated file becomes the image to analyse, so the
                // analysis page opens with its path already filled in.
                if (data.PropertyName == "IsCollated") {
                    ImageFilePath = ScanTestCtrl.CollatedFileName;
                    OnPropertyChanged("ImageFilePath");
                }
            }
        }

        /// <summary>
        /// Locks the laser-power page's navigation while the setting control reports it is busy.
        /// </summary>
        public void OnLPSettingCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsLPSettingBusy") {
                Step1Page.NextButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.BackButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.CancelButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
            }
        }

        /// <summary>
        /// Appends the text and moves down a line so the newest output stays in view.
        /// </summary>
        public override void DoWriteScriptOutMsg(string str)
        {
            txScriptOutMsg.AppendText(str);
            txScriptOutMsg.LineDown();
        }
        public override void DoClearScriptOutMsg() { txScriptOutMsg.Clear(); }

        /// <summary>
        /// Finishing runs first so the closing banner is written before the box text is dumped,
        /// which puts the banner in the dump.
        /// </summary>
        public override void OnScriptRunFinished()
        {
            OnAnalysisFinished(true);
            DoScriptOutputDump(txScriptOutMsg.Text);
        }

        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e) { EnablePageButtons(e.NewSelectedPage, true); }

        /// <summary>
        /// Writes a session header, sets up the test session and summary, records the image path in
        /// the depth-scan parameters, then starts the script. A start failure or an exception calls
        /// OnAnalysisFinished(false), which resets the UI without producing a report.
        /// </summary>
        protected void StartRunAnalysis(string imagePath, string scriptPath)
        {
            txScriptOutMsg.Clear();
            DoWriteScriptOutMsg(string.Format("***\r\n*** Beginning DepthScan analysis session @ {0} \r\n***\r\n", DateTime.Now));
            DoWriteScriptOutMsg(string.Format("DepthScan image file: {0} \r\n", imagePath));
            DoWriteScriptOutMsg(string.Format("Analysis script file: {0} \r\n", scriptPath));

            try {

                // The session info has to be updated before HWSessionTestDir is read, because that
                // directory comes from it.
                HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "DepthScan");
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;

                HWTestSupport.SerialNumber = ((ScannerMgrClass)ScannerMgr).Instrument.SerialNumber;
                HWTestSupport.Make = ((ScannerMgrClass)ScannerMgr).Instrument.Make;
                HWTestSupport.Model = ((ScannerMgrClass)ScannerMgr).Instrument.Model;
                HWTestSupport.SetupSummary("CO1-DepthScan", "DepthScan Analysis Summary", m_ScriptEngine.Env.TestLevel);

                ((ScannerMgrClass)ScannerMgr).Instrument.COP.CODepthScanParams.TiffFile = imagePath;

                // On success, navigation on the analysis page stays locked and the new best-focus
                // value shows n/a until OnAnalysisFinished runs.
                if (StartRunScript(scriptPath, IsUseDefaultScript)) {

                    Step3Page.NextButtonEnabled = false;
                    Step3Page.BackButtonEnabled = false;
                    txbBestFocusPosNew.Text = "n/a";
                } else {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to start analysis script.");
                    OnAnalysisFinished(false);
                }
            } catch (Exception ex) {

                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to analyze: {0}", ex.Message));
                OnAnalysisFinished(false);
            }
        }

        /// <summary>
        /// Reports a change when the best-focus PSD value stored in autofocus differs from the
        /// latest depth-scan result.
        /// </summary>
        protected override bool IsFlashModified()
        {
            return (ScannerMgr.Instrument.AutoFocus.AFFocusParams.BestFocusPSDValue !=
                     ScannerMgr.Instrument.COP.CODepthScanResult.BestFocusValue);
        }

        /// <summary>
        /// Copies the result into the autofocus parameters, writes them into the instrument config,
        /// then saves that config. Saving before the copy would store the old value.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            ScannerMgr.Instrument.AutoFocus.AFFocusParams.BestFocusPSDValue = ScannerMgr.Instrument.COP.CODepthScanResult.BestFocusValue;
            ScannerMgr.Instrument.AutoFocus.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        /// <summary>
        /// Runs both after a completed script and after a failed start. The UI reset after the try
        /// block runs even if building the summary or opening the viewer throws.
        /// </summary>
        private void OnAnalysisFinished(bool scriptStarted)
        {
            try {
                HWTestLibSupport.CloseSummary();
                DoWriteScriptOutMsg(string.Format("***\r\n*** Completed DepthScan analysis session @ {0} \r\n***\r\n", DateTime.Now));

                if (scriptStarted) {

                    // The summary is generated for its side effects. The path that is shown and
                    // opened is then set to the fixed report file in the session output directory.
                    string sessionSummaryFileName = HWTestSupport.GenerateSessionSummary();
                    sessionSummaryFileName = CurSessionOutputDir + "\\CO1-DepthScan\\DepthScanAnalysisReport.html";
                    DoWriteScriptOutMsg(string.Format("Session Summary file: {0}\r\n", sessionSummaryFileName));

                    // Saving is possible only when the depth scan passed.
                    btSaveResults.IsEnabled = ScannerMgr.Instrument.COP.CODepthScanResult.Passed;
                    if (ScannerMgr.Instrument.COP.CODepthScanResult.Passed) {
                        // The position is multiplied by one million and shown with one decimal, so
                        // 0.0000123 displays as 12.3.
                        txbBestFocusPosNew.Text = string.Format("{0:F1}", (ScannerMgr.Instrument.COP.CODepthScanResult.BestFocusPosition * 1000000.0));
                    } else txbBestFocusPosNew.Text = "n/a";

                    // Follows the bound checkbox and starts an external process with the report
                    // path as its argument.
                    if (IsShowResults) {
                        System.Diagnostics.Process MyProc = new System.Diagnostics.Process();
                        MyProc.StartInfo.FileName = "iexplore";
                        MyProc.StartInfo.Arguments = sessionSummaryFileName;
                        MyProc.Start();
                    }
                }

            } catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to open test results: {0}", ex.Message));
            }

            // OnRunScript_Click uses this exact text to tell start from stop, so the two literals
            // must stay the same.
            btRunScript.Content = "Start Analysis";
            btRunScript.IsEnabled = true;
            IsAnalysisIdle = true;
            OnPropertyChanged("IsAnalysisIdle");
            // Also raises a change for IsTestingIdle so anything bound to it updates.
            OnPropertyChanged("IsTestingIdle");

            Step3Page.NextButtonEnabled = true;
            Step3Page.BackButtonEnabled = true;
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
            // CheckBox.IsChecked binds two-way by default, so ticking the box writes
            // IsAnalysisOnly.
            Binding dataBind = new Binding("IsAnalysisOnly");
            dataBind.Source = this;
            ckAnalysisOnly.SetBinding(CheckBox.IsCheckedProperty, dataBind);
        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {
        }

        private void Step2Page_Initialized(object sender, EventArgs e)
        {
            
        }

        private void Step3Page_Initialized(object sender, EventArgs e)
        {
            // Set before the bindings are made so the browse button starts out enabled.
            IsAnalysisIdle = true;

            Binding dataBind = new Binding("ImageFilePath");
            dataBind.Source = this;
            dataBind.Mode = BindingMode.OneWay;
            txImageFilePath.SetBinding(TextBox.TextProperty, dataBind);

            dataBind = new Binding("IsAnalysisIdle");
            dataBind.Source = this;
            dataBind.Mode = BindingMode.OneWay;
            btImageFileBrowser.SetBinding(IsEnabledProperty, dataBind);

            dataBind = new Binding("IsShowResults");
            dataBind.Source = this;
            dataBind.Mode = BindingMode.TwoWay;
            // Two-way, so the checkbox both shows and sets whether the report is opened after
            // analysis.
            ckShowResults.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, dataBind);

            txbBestFocusPosNew.Text = "n/a";
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel goes to the report page, which shows the canceled text when IsCanceled is set.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e) { wizard.GoToPage(this.ReportPage); }
        /// <summary>
        /// Finish goes back to the info page so the wizard can be run again.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e) { wizard.GoToPage(this.InfoPage); }
        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ResetWizard() {}

        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {

        }

        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {

        }

        private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Each time the analysis page is entered, saving is re-enabled from the last result
            // and the current stored position is read again. It stays n/a when the instrument is
            // not connected.
            btSaveResults.IsEnabled = ScannerMgr.Instrument.COP.CODepthScanResult.Passed;

            txbBestFocusPosCur.Text = "n/a";
            if (ScannerMgr.Instrument.IsConnected) {
                // Uses the same one-million scale and one decimal as the new value, so the two can
                // be compared.
                txbBestFocusPosCur.Text = string.Format("{0:F1}", (ScannerMgr.Instrument.AutoFocus.BestFocusPSDPostion * 1000000.0));
            }
        }

        /// <summary>
        /// Shows canceled or completed depending on IsCanceled.
        /// </summary>
        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e) { txReportMsg.Text = string.Format("Depth scan checkout {0}.", IsCanceled ? "canceled" : "completed"); }

        /// <summary>
        /// For example, with analysis-only on, Next from the info page lands on the analysis page,
        /// and Back from there returns to the info page. All other moves are left alone.
        /// </summary>
        private void wizard_PreviewSelectedPageChanging(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // only allow going from the info page to the analysis page
            if (IsAnalysisOnly) {
                // forward button
                if ((e.OldSelectedPage == InfoPage) && (((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) ==
                                                          WizardPageSelectionFlags.ForwardProgress)
                                                    ||
                                                       ((e.SelectionFlags & WizardPageSelectionFlags.NextPageCommand) ==
                                                          WizardPageSelectionFlags.NextPageCommand))) {
                    e.NewSelectedPage = Step3Page;
                }
                // backward button
                else if ((e.OldSelectedPage == Step3Page) && (((e.SelectionFlags & WizardPageSelectionFlags.BackwardProgress) ==
                                                                WizardPageSelectionFlags.BackwardProgress) ||
                                                              ((e.SelectionFlags &
                                                                WizardPageSelectionFlags.PreviousPageCommand) ==
                                                                WizardPageSelectionFlags.PreviousPageCommand))) {
                    e.NewSelectedPage = InfoPage;
                }
            }
        }

        private void OnScanTestCtrlFrame_Initialized(object sender, EventArgs e)
        {
            // Clears the frame first so the control is hosted only once.
            ScanTestCtrlFrame.Children.Clear();
            if (ScanTestCtrl != null) {
                ScanTestCtrlFrame.Children.Add(ScanTestCtrl);
                ScanTestCtrl.PropertyChanged += new PropertyChangedEventHandler(OnScanTestCtrlPropertyChanged);
            }
        }

        private void OnScanTestCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void OnLPSettingCtrlFrame_Initialized(object sender, EventArgs e)
        {
            LPSettingCtrlFrame.Children.Clear();
            if (LPSettingCtrl != null) {
                LPSettingCtrlFrame.Children.Add(LPSettingCtrl);
                LPSettingCtrl.PropertyChanged += new PropertyChangedEventHandler(OnLPSettingCtrlPropertyChanged);
            }
        }

        private void OnLPSettingCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // Ranges are loaded only when the instrument is configured. The first call passes true
            // with the red laser parameters, and the second passes false with the green ones.
            if (ScannerMgr.Instrument.IsConfigured) {
                LPSettingCtrl.UpdateLPSettingRange(true, this.COParams.RedLaser, false);
                LPSettingCtrl.UpdateLPSettingRange(false, this.COParams.GreenLaser, false);
            }
        }

        /// <summary>
        /// A canceled dialog leaves the current path and the binding unchanged.
        /// </summary>
        private void OnImageFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            try {
                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == true) {
                    ImageFilePath = dlg.FileName;
                    OnPropertyChanged("ImageFilePath");
                }
            } catch (ScannerException se) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Browse image files failed.\r\n\r\n{0}", se.Message));
                Logger.Instance.LogException(se.Message);
            } catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Browse image files failed.\r\n\r\n{0}", ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnRunScript_Click(object sender, RoutedEventArgs e)
        {
            try {
                // The button both starts and stops analysis, depending on its current caption.
                if (btRunScript.Content.ToString() == "Start Analysis") {
                    if (!IsUseDefaultScript) {
                        // A custom script has to exist; when the default script is used, the path
                        // check is skipped.
                        if ((CurScriptFilePath == "") || (!File.Exists(CurScriptFilePath))) {
                            ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Script file '{0}' not found.", CurScriptFilePath));
                            return;
                        }
                    }
                    // An empty image path or a missing file stops the run before any UI state
                    // changes.
                    if ((ImageFilePath == "") || (!File.Exists(ImageFilePath))) {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Scan image file '{0}' not found.", ImageFilePath));
                        return;
                    }
                    btRunScript.Content = "Stop Analysis";
                    IsAnalysisIdle = false;
                    OnPropertyChanged("IsAnalysisIdle");

                    // The caption and idle flag are changed before starting, and a start failure
                    // restores them through OnAnalysisFinished.
                    StartRunAnalysis(ImageFilePath, CurScriptFilePath);

                } else {

                    // Stopping disables the button until OnAnalysisFinished enables it again after
                    // the script task ends.
                    DoWriteScriptOutMsg("Stop analyzing request set...\r\n");
                    btRunScript.IsEnabled = false;

                    m_ScriptEngine.StopTask();
                }
            } catch (ScannerException se) {

                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", se.Message));
                Logger.Instance.LogException(se.Message);
            } catch (Exception ex) {

                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnSaveResults_Click(object sender, RoutedEventArgs e)
        {
            try {
                // After the config is saved, the current value display takes on the new value
                // shown on screen.
                UpdateFlashFile();
                txbBestFocusPosCur.Text = txbBestFocusPosNew.Text;
            } catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to save result: {0}", ex.Message));
            }
        }

        private void ScriptOutMsgMenuClear_Click(object sender, RoutedEventArgs e) { txScriptOutMsg.Clear(); }
        private void ScriptOutMsgMenuCopy_Click(object sender, RoutedEventArgs e) { txScriptOutMsg.Copy(); }
        private void ScriptOutMsgMenuSelAll_Click(object sender, RoutedEventArgs e) { txScriptOutMsg.SelectAll(); }

        private void txScriptOutMsg_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
 
        }

        private void txScriptOutMsg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy is offered only when some text is selected.
            ScriptOutMsgMenu_Copy.IsEnabled = txScriptOutMsg.SelectionLength > 0;
        }
    }
}
