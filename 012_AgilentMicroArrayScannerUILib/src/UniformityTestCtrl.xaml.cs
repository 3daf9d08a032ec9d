using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;

using Microsoft.Win32;   // for OpenFileDialog
using QuaneniaSoftware.Windows.Controls.Wizard;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Implements a Wizard control class for testing the
    /// uniformity(XY, power and beam width) of the scan.
    /// </summary>
    public partial class UniformityTestCtrl : CalibWizardBase
    {
        protected LaserPowerSettingCtrl LPSettingCtrl { get; set; }
        protected DiagScanTestCtrl ScanTestCtrl { get; set; }
        protected COUniformityParamsClass COParams { get; set; }

        public string ImageFilePath { get; protected set; }
        public bool IsAnalysisOnly { get; set; }
        public bool IsAnalysisIdle { get; set; }

        public bool IsShowResults { get; set; }
        public bool IsReadyToAnalyse
        {
            get
            {
                // All three paths must be non-empty; this checks only for empty strings, not
                // whether the files exist.
                return (CurScriptFilePath != "" && ImageFilePath != "" && ScriptResultsDir != "");
            }
        }

        public UniformityTestCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
        {
            IsAnalysisOnly = false; 
            IsShowResults = true;

            // setup data controls

            LPSettingCtrl = new LaserPowerSettingCtrl(scannerMgr);
            // The scan control is created for the uniformity scan type; the wizard only hosts it
            // and listens to its property changes.
            ScanTestCtrl = new DiagScanTestCtrl(scannerMgr, ScanType.SCANTYPE_UNIFORMITY);

            // get this test session script
            CurScriptFilePath = ScriptFilesRootPath + "\\CheckOut\\CO3-Uniformity\\A2-Uniformity_Analysis.cs";

            // get the checkout test parameters
            COParams = scannerMgr.Instrument.COP.COUniformityParams;

            InitializeComponent();
            // The base class reaches the wizard through WizardCtrl, so this must follow
            // InitializeComponent, which creates the named wizard.
            WizardCtrl = wizard;
            // enable buttons on the first page
            EnablePageButtons(InfoPage, true);
        }
        /// <summary>
        /// Handles event notifications from the scan test ctrl.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="data">Event data.</param>
        public void OnScanTestCtrlPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs data)
        {
            bool bFlag;

            // Only scan state changes affect the buttons. Navigation is allowed only when the scan
            // is idle and not collating, so the user cannot leave the page mid-scan.
            if (data.PropertyName == "IsCollating" || data.PropertyName == "IsInScanning" || data.PropertyName == "IsCollated")
            {
                // enable buttons on this page
                bFlag = ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating;
                Step2Page.NextButtonEnabled = bFlag;
                Step2Page.BackButtonEnabled = bFlag;
                Step2Page.CancelButtonEnabled = bFlag;

                // Once collation completes, the collated image becomes the analysis input and the
                // bound path text box is notified.
                if (data.PropertyName == "IsCollated")
                {
                    ImageFilePath = ScanTestCtrl.CollatedFileName;
                    OnPropertyChanged("ImageFilePath");
                }
            }
        }

        /// <summary>
        /// Handles event notifications from the laser power test ctrl.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="data">Event data.</param>
        public void OnLPSettingCtrlPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs data)
        {
            bool bFlag;

            // Navigation on the laser power page is locked while a power setting is in progress.
            if (data.PropertyName == "IsLPSettingBusy")
            {
                // enable buttons on this page
                bFlag = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.NextButtonEnabled = bFlag;
                Step1Page.BackButtonEnabled = bFlag;
                Step1Page.CancelButtonEnabled = bFlag;
            }
        }

        /// <summary>
        /// Writes the output message from the calibration script to the 
        /// calibration test output text box.
        /// </summary>
        /// <param name="str">Output message.</param>
        public override void DoWriteScriptOutMsg(string str)
        {
            txScriptOutMsg.AppendText(str);
            // Each message is followed by a scroll down so the latest output stays in view.
            txScriptOutMsg.LineDown(); 
        }

        /// <summary>
        /// Clears the output message from the calibration script in the 
        /// calibration test output text box.
        /// </summary>
        public override void DoClearScriptOutMsg()
        {
            txScriptOutMsg.Clear();
        }

        /// <summary>
        /// Callback function called when the diagnostic test script
        /// has finished execution.
        /// </summary>
        public override void OnScriptRunFinished()
        {
            // handle end of analysis here
            OnAnalysisFinished(true);

            // write the txScriptOutMsg contents to the TestOutput.txt file
            DoScriptOutputDump(txScriptOutMsg.Text);
        }

        /// <summary>
        /// Handles wizard selected page changed event.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param> 
        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        /// <summary>
        /// Starts the analysis session.
        /// </summary>
        /// <param name="imagePath">Uniformity scan image file.</param>
        /// <param name="scriptPath">Analysis script file.</param>
        protected void StartRunAnalysis(string imagePath, string scriptPath)
        {
            // clear the msg box and start
            txScriptOutMsg.Clear();
            DoWriteScriptOutMsg(String.Format("***\r\n*** Beginning Uniformity scan analysis session @ {0} \r\n***\r\n", DateTime.Now)); 
            DoWriteScriptOutMsg(String.Format("Uniformity scan image file: {0} \r\n", imagePath));
            DoWriteScriptOutMsg(String.Format("Analysis script file: {0} \r\n", scriptPath));

            try
            {
                // start the session
                HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "Uniformity");
                // The session output directory must be read after UpdateSessionInfo, since
                // OnAnalysisFinished builds the report path from it.
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
                HWTestSupport.SerialNumber = ScannerMgr.Instrument.SerialNumber;
                HWTestSupport.Make = ScannerMgr.Instrument.Make;
                HWTestSupport.Model = ScannerMgr.Instrument.Model;
                HWTestSupport.SetupSummary("CO3-Uniformity", "Uniformity scan Analysis Summary", m_ScriptEngine.Env.TestLevel);

                // update the parameters
                COParams.TiffFile = imagePath;

                // start running diag test and analysis
                if (StartRunScript(scriptPath, IsUseDefaultScript) == true)
                {
                    // Disable user input during script runs
                    Step3Page.NextButtonEnabled = false;
                    Step3Page.BackButtonEnabled = false;
                    return;
                }
                else ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to start analysis script.");
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to analyze: {0}", e.Message));
            }

            // fall through if exception occured
            OnAnalysisFinished(false);
        }

        /// <summary>
        /// Handles the end of test execution pass or fail.
        /// </summary>
        /// <param name="scriptStarted">True if the script execution started.</param>
        private void OnAnalysisFinished(bool scriptStarted)
        {
            // exit with appripriate message
            try
            {
                // close any open summary
                HWTestLibSupport.CloseSummary();
                DoWriteScriptOutMsg(String.Format("***\r\n*** Completed Uniformity scan analysis session @ {0} \r\n***\r\n", DateTime.Now));

                // write all the outputs to the session output dir specified.
                if (scriptStarted == true)
                {
                    string name;

                    name = HWTestSupport.GenerateSessionSummary();
                    // open up the session summary file
                    name = CurSessionOutputDir + "\\CO3-Uniformity\\UniformityAnalysisReport.html";
                    DoWriteScriptOutMsg(String.Format("Session Summary file: {0}\r\n", name));
                    if (IsShowResults == true)
                    {
                        // Launching the browser failing is caught below and reported, but the
                        // button and page reset after the try block still run.
                        Process proc = new Process();
                        proc.StartInfo.FileName = "iexplore";
                        proc.StartInfo.Arguments = name;
                        proc.Start();
                    }
                }
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to open test results: {0}", e.Message));
            }

            btRunScript.Content = "Start Analysis";
            btRunScript.IsEnabled = true;

            // Both change notifications are raised so bindings on the idle flag, such as the image
            // browse button, become usable again.
            IsAnalysisIdle = true;
            OnPropertyChanged("IsAnalysisIdle");
            OnPropertyChanged("IsTestingIdle");

            // Enable user input at the end of test
            Step3Page.NextButtonEnabled = true;
            Step3Page.BackButtonEnabled = true;
        }
        
        /// <summary>
        /// Updates binding and initializes controls when wizard control 
        /// is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void wizard_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Updates binding and initializes controls when page 1 is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void InfoPage_Initialized(object sender, EventArgs e)
        {
            Binding bind;

            // update controls with individual control values
            bind = new Binding("IsAnalysisOnly");
            bind.Source = this;
            ckAnalysisOnly.SetBinding(CheckBox.IsCheckedProperty, bind);
        }

        /// <summary>
        /// Updates binding and initializes controls when page 2 is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void Step1Page_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Updates binding and initializes controls when page 2 is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void Step2Page_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Updates binding and initializes controls when page 3 is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void Step3Page_Initialized(object sender, EventArgs e)
        {
            Binding bind;

            // Set before the bindings so the browse button starts enabled.
            IsAnalysisIdle = true;
            // update controls with individual control values
            bind = new Binding("ImageFilePath");
            bind.Source = this;
            bind.Mode = BindingMode.OneWay;
            txImageFilePath.SetBinding(TextBox.TextProperty, bind);

            bind = new Binding("IsAnalysisIdle");
            bind.Source = this;
            bind.Mode = BindingMode.OneWay;
            btImageFileBrowser.SetBinding(Control.IsEnabledProperty, bind);

            bind = new Binding("IsShowResults");
            bind.Source = this;
            // Two-way so the check box writes back the flag that decides whether the browser
            // opens.
            bind.Mode = BindingMode.TwoWay;
            ckShowResults.SetBinding(CheckBox.IsCheckedProperty, bind);
        }

        /// <summary>
        /// Updates binding and initializes controls when page last is initialized.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handle wizard cancel event. This is an abrupt stop of the test.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Go to the last page
            wizard.GoToPage(ReportPage); // to ReportPage
        }

        /// <summary>
        /// Handle wizard finish event. This is normal end of the test.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            // Go to the first page
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ResetWizard()
        {

        }

        private void wizard_PreviewSelectedPageChanging(object sender, WizardSelectedPageChangeEventArgs e)
        {
            if (IsAnalysisOnly == true)
            {
                // we bypass the test pages and go to the last test page.
                if (e.OldSelectedPage == InfoPage)
                {
                    // With "Analysis only" checked, Next on the info page jumps straight to the
                    // analysis page, skipping laser power setting and the test scan. Any other
                    // action, or clearing the check box, leaves the normal page order alone.
                    if ((e.SelectionFlags & WizardPageSelectionFlags.NextPageCommand) == WizardPageSelectionFlags.NextPageCommand)
                    {
                        e.NewSelectedPage = Step3Page;
                    }
                    return;
                }

                // user navigates back and forth between pages..
                if (e.OldSelectedPage == Step3Page)
                {
                    // Back from the analysis page returns to the info page in analysis-only mode,
                    // so the user never lands on the skipped setup pages.
                    if ((e.SelectionFlags & WizardPageSelectionFlags.PreviousPageCommand) == WizardPageSelectionFlags.PreviousPageCommand)
                    {
                        e.NewSelectedPage = InfoPage;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Handle the selected event for the first page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        /// <summary>
        /// Handle the selected event for the first page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        /// <summary>
        /// Handle the selected event for the second page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        /// <summary>
        /// Handle the selected event for the third page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        /// <summary>
        /// Handle the selected event for the report page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event data.</param>
        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // The wording depends on IsCanceled from the base class, since both Cancel and normal
            // flow can end on this page.
            txReportMsg.Text = String.Format("Uniformity scan checkout {0}.", (IsCanceled ? "canceled" : "completed"));
        }

        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {

        }

        private void OnScanTestCtrlFrame_Initialized(object sender, EventArgs e)
        {
            // Clearing first keeps the hosted control from being added twice if the frame is
            // initialised again. The event is subscribed only here, so button state tracks the
            // control only once it is hosted.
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

        private void OnLPSettingCtrlFrame_Initialized(object sender, EventArgs e)
        {
            // Same hosting pattern as the scan frame: clear, add, then subscribe to busy changes.
            LPSettingCtrlFrame.Children.Clear();
            if (LPSettingCtrl != null)
            {
                LPSettingCtrlFrame.Children.Add(LPSettingCtrl);
                LPSettingCtrl.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnLPSettingCtrlPropertyChanged);
            }

        }
        private void OnLPSettingCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // Power limits for both lasers come from the checkout parameters, but only once the
            // instrument is configured. Otherwise the control keeps its own ranges.
            if (ScannerMgr.Instrument.IsConfigured == true)
            {
                LPSettingCtrl.UpdateLPSettingRange(true, COParams.RedLaser, false);
                LPSettingCtrl.UpdateLPSettingRange(false, COParams.GreenLaser, false);
            }
        }

        private void OnImageFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openDlg;
                bool? flag;

                // let user pick image file
                openDlg = new OpenFileDialog();
                flag = openDlg.ShowDialog();

                if (flag == true)
                {
                    ImageFilePath = openDlg.FileName;
                    OnPropertyChanged("ImageFilePath");
                }
            }
            catch (ScannerException ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Browse image files failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Browse image files failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }


        private void OnRunScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button caption doubles as the run state: "Start Analysis" means idle,
                // anything else means a run is in progress. OnAnalysisFinished restores this exact
                // caption, so the two strings must stay identical or the button will only ever
                // stop.
                if (btRunScript.Content.ToString() == "Start Analysis")
                {
                    if (IsUseDefaultScript == false)
                    {
                        // With a custom script the file must exist before anything starts; with
                        // the default script the path is not checked here.
                        if (CurScriptFilePath == "" || File.Exists(CurScriptFilePath) == false)
                        {
                            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Script file '{0}' not found.", CurScriptFilePath));
                            return;
                        }
                    }

                    // check image file
                    if (ImageFilePath == "" || File.Exists(ImageFilePath) == false)
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Scan image file '{0}' not found.", ImageFilePath));
                        return;
                    }

                    // The caption and idle flag change before the run starts; if starting fails,
                    // StartRunAnalysis calls OnAnalysisFinished(false), which puts both back.
                    btRunScript.Content = "Stop Analysis";

                    IsAnalysisIdle = false;
                    OnPropertyChanged("IsAnalysisIdle");

                    // OK start OS runs..
                    StartRunAnalysis(ImageFilePath, CurScriptFilePath);
                }
                else
                {
                    DoWriteScriptOutMsg("Stop analyzing request set...\r\n");
                    // The button stays disabled until OnAnalysisFinished re-enables it, which
                    // stops repeated stop requests while the script engine winds down.
                    btRunScript.IsEnabled = false;
                    m_ScriptEngine.StopTask();
                }
            }
            catch (ScannerException ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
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

        private void txScriptOutMsg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy is offered only when text is selected.
            ScriptOutMsgMenu_Copy.IsEnabled = (txScriptOutMsg.SelectionLength > 0);
        }
    }
}
