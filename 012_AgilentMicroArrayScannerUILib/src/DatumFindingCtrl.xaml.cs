using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;
using QuaneniaSoftware.Windows.Controls.Wizard;
using Microsoft.Win32;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DatumFindingCtrl.xaml
    /// </summary>
    public partial class DatumFindingCtrl : CalibWizardBase
    {
        #region private data members

        protected string m_LaserStatusRed;
        protected string m_LaserStatusGreen;

        #endregion private data members

        #region public properties
        protected LaserPowerSettingCtrl LPSettingCtrl { get; set; }
        protected DiagScanTestCtrl ScanTestCtrl { get; set; }
        protected CODatumParamsClass COParams { get; set; }
        public string ImageFilePath1 { get; protected set; }	// full path string of the scanned datum slide image file 1
        public string ImageFilePath2 { get; protected set; }	// full path string of the scanned datum slide image file 2

        /// <summary>
        /// The UI works in micrometres and COParams stores metres. Entering 5 stores 5e-6, and
        /// reading 5e-6 back gives 5.
        /// </summary>
        public double DatumXCorrection {
            get { return COParams.DatumXCorrection * 1.0e6; }
            set { COParams.DatumXCorrection = (value/1.0E6); OnPropertyChanged("DatumXCorrection"); }
        }
        public double DatumYCorrection {
            get { return COParams.DatumYCorrection * 1.0e6; }
            set { COParams.DatumYCorrection = (value/1.0E6); OnPropertyChanged("DatumYCorrection"); }
        }
        /// <summary>
        /// The UI works in milliradians and COParams stores radians. Entering 2 stores 0.002.
        /// </summary>
        public double DatumAngleCorrection {
            get { return COParams.DatumAngleCorrection * 1.0E3; }
            set { COParams.DatumAngleCorrection = (value/1000.0); OnPropertyChanged("DatumAngleCorrection"); }
        }

        public bool IsAnalysisOnly { get; set; }
        public bool IsAnalysisIdle { get; set; }
        public bool IsShowResults { get; set; }

        /// <summary>
        /// Ready only when the script path, both image paths and the results folder are all
        /// non-empty.
        /// </summary>
        public bool IsReadyToAnalyse {
            get {
                return ((CurScriptFilePath != "") && (ImageFilePath1 != "") && (ImageFilePath2 != "") && (ScriptResultsDir != ""));
            }
        }

        public bool HasNewResults {get; protected set;}

        #endregion public properties

        #region public methods
        public DatumFindingCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            IsAnalysisOnly = false;
            IsShowResults = true;

            LPSettingCtrl = new LaserPowerSettingCtrl(scannerMgr);
            ScanTestCtrl = new DiagScanTestCtrl(scannerMgr,ScanType.Normal);

            CurScriptFilePath = ScriptFilesRootPath + @"\CheckOut\CO2-Datum\A2-Datum_Analysis.cs";
            COParams = scannerMgr.Instrument.COP.CODatumParams;

            InitializeComponent();

            // enable wizard buttons
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }

        /// <summary>
        /// Keeps the Step 3 buttons disabled while a scan is running or collating, so the user
        /// cannot leave mid-scan. Buttons are only touched on the UI thread. After each collation,
        /// the file is recorded as the left (scan 1) or right (scan 2) image; other scan numbers
        /// are ignored.
        /// </summary>
        public void OnScanTestCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if ((data.PropertyName == "IsCollating")||(data.PropertyName == "IsInScanning")||(data.PropertyName == "IsCollated")) {
                if (this.Dispatcher.CheckAccess()) {
                    Step3Page.NextButtonEnabled = ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating;
                    Step3Page.BackButtonEnabled = ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating;;
                    Step3Page.CancelButtonEnabled = ScanTestCtrl.IsIdle && !ScanTestCtrl.IsCollating;;
                }
	            if (data.PropertyName == "IsCollated") {
                    switch (ScanTestCtrl.CurCollatingScanNo) {
                        case 1:
                            ImageFilePath1 = ScanTestCtrl.CollatedFileName;
                            OnPropertyChanged("ImageFilePath1");
                            break;
                        case 2:
                            ImageFilePath2 = ScanTestCtrl.CollatedFileName;
                            OnPropertyChanged("ImageFilePath2");
                            break;
                    }
	            }
            }
        }

        /// <summary>
        /// Locks Step 1 navigation while the laser power setting is busy.
        /// </summary>
        public void OnLPSettingCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsLPSettingBusy") {
                Step1Page.NextButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.BackButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.CancelButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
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
        /// The session is finished first so the completion line is in the text before it is dumped.
        /// </summary>
        public override void OnScriptRunFinished()
        {
            OnAnalysisFinished(true);
            DoScriptOutputDump(txScriptOutMsg.Text);
        }
        #endregion public methods

        #region protected methods

        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        /// <summary>
        /// Runs one analysis of two images. When the script starts, this returns at once and
        /// OnScriptRunFinished completes the session later. On any failure to start,
        /// OnAnalysisFinished(false) runs here, so the buttons and idle state are restored either
        /// way.
        /// </summary>
        protected void StartRunAnalysis(string imagePath1, string imagePath2, string scriptPath)
        {
            txScriptOutMsg.Clear();
            DoWriteScriptOutMsg(String.Format("***\r\n*** Beginning Datum analysis session @ {0} \r\n***\r\n",DateTime.Now));
            DoWriteScriptOutMsg(String.Format("Datum left image file: {0} \r\n",imagePath1));
            DoWriteScriptOutMsg(String.Format("Datum right image file: {0} \r\n",imagePath2));
            DoWriteScriptOutMsg(String.Format("Analysis script file: {0} \r\n",scriptPath));

            try {
                HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "Datum");
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
                HWTestSupport.SerialNumber = ScannerMgr.Instrument.SerialNumber;
                HWTestSupport.Make = ScannerMgr.Instrument.Make;
                HWTestSupport.Model = ScannerMgr.Instrument.Model;
                HWTestSupport.SetupSummary("CO2-Datum", "Datum Analysis Summary", m_ScriptEngine.Env.TestLevel);

                // The image paths are stored in the shared datum parameters before the script
                // starts, so the script can read them from there.
                ScannerMgr.Instrument.COP.CODatumParams.LeftTiffFile = imagePath1;
                ScannerMgr.Instrument.COP.CODatumParams.RightTiffFile = imagePath2;

                // The Next and Back buttons stay disabled until OnAnalysisFinished turns them back
                // on. The "New" values read "n/a" until the script reports a pass.
                if (StartRunScript(scriptPath, IsUseDefaultScript)) {
                    Step4Page.NextButtonEnabled = false;	// disabled the navigation buttons so that users cannot navigate away
                    Step4Page.BackButtonEnabled = false;
                    txbDatumNew.Text = "n/a";
                    txbLaserOffsetNew.Text = "n/a";
                    txbEvenOddOffsetNew.Text = "n/a";
                    return;
                }

                ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to start analysis script.");
            }
            catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to analyze: {0}", ex.Message));
            }

            OnAnalysisFinished(false);
        }

        /// <summary>
        /// Only new results that passed count as a change. A failed run or a cancel (HasNewResults
        /// false) never reports a modification, whatever the values are.
        /// </summary>
        protected override bool IsFlashModified()
        {
            if (!(HasNewResults && ScannerMgr.Instrument.COP.CODatumResult.Passed))
                return false;

            // The single even/odd result is compared against both the red and green offsets,
            // because UpdateFlashFile writes it to both.
            if ((Transform.ScannerDatumX != ScannerMgr.Instrument.COP.CODatumResult.DatumX) ||
                (Transform.ScannerDatumY != ScannerMgr.Instrument.COP.CODatumResult.DatumY) ||
                (ScanProtocolClass.GreenLaserOffsetX != ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetX) ||
                (ScanProtocolClass.GreenLaserOffsetY != ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetY) ||
                (ScanProtocolClass.RedEvenOddOffset != ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset)||
                (ScanProtocolClass.GreenEvenOddOffset != ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset))
                return true;

            return false;
        }

        /// <summary>
        /// The static offsets must be assigned before the new ScanProtocolClass copies them into
        /// the instrument configuration. The configuration is saved only after both Transform and
        /// ScanProtocolClass have updated it.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            Transform trans = new Transform();

            trans.SetDatum(ScannerMgr.Instrument.COP.CODatumResult.DatumX, ScannerMgr.Instrument.COP.CODatumResult.DatumY);
            trans.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScanProtocolClass.GreenLaserOffsetX = ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetX;
            ScanProtocolClass.GreenLaserOffsetY = ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetY;
            ScanProtocolClass.RedEvenOddOffset = ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset;
            ScanProtocolClass.GreenEvenOddOffset = ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset;

            ScanProtocolClass scanProtocol = new ScanProtocolClass();
            scanProtocol.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();

            // Cleared after saving, so IsFlashModified reports false until another analysis
            // finishes.
            HasNewResults = false;
        }

        /// <summary>
        /// Shared end of every analysis, whether the script started or not. With scriptStarted
        /// false, only the summary is closed and the UI is reset; no report is opened and the "New"
        /// values are left alone.
        /// </summary>
        private void OnAnalysisFinished(bool scriptStarted)
        {
            try {
                HWTestLibSupport.CloseSummary();
                DoWriteScriptOutMsg(String.Format("***\r\n*** Completed Datum analysis session @ {0} \r\n***\r\n",DateTime.Now));

                if (scriptStarted) {
                    string sumFile = HWTestSupport.GenerateSessionSummary();
                    sumFile = CurSessionOutputDir + "\\CO2-Datum\\DatumAnalysisReport.html";
                    DoWriteScriptOutMsg(String.Format("Session Summary file: {0}\r\n",sumFile));
                    btSaveResults.IsEnabled = ScannerMgr.Instrument.COP.CODatumResult.Passed;

                    if (ScannerMgr.Instrument.COP.CODatumResult.Passed) {
                        // Datum results are scaled by 1e3 and offsets by 1e6 for display in mm and
                        // um. For example, DatumX 0.0125 shows as "12.5" and an offset of 3.2e-6
                        // shows as "3.2".
                        txbDatumNew.Text = String.Format("X = {0:F1}, Y = {1:F1}",
                                                        ScannerMgr.Instrument.COP.CODatumResult.DatumX*1.0E3, ScannerMgr.Instrument.COP.CODatumResult.DatumY*1.0E3);
                        txbLaserOffsetNew.Text = String.Format("X = {0:F1}, Y = {1:F1}",
                                                        ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetX*1.0E6,
                                                        ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetY*1.0E6);
                        txbEvenOddOffsetNew.Text = String.Format("{0:F1}", ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset*1.0E6);
                    }
                    else {
                        txbDatumNew.Text = "n/a";
                        txbLaserOffsetNew.Text = "n/a";
                        txbEvenOddOffsetNew.Text = "n/a";
                    }

                    // The report is opened only when the user left "Show analysis report" checked.
                    // A failure to launch the browser lands in the catch below, and the UI reset
                    // still runs.
                    if (IsShowResults) {
                        Process p = new Process();
                        p.StartInfo.FileName = "iexplore";
                        p.StartInfo.Arguments = sumFile;
                        p.Start();
                    }
                }
            }
            catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to open test results: {0}", ex.Message));
            }

            // This is set even after a failed start. The save button and IsFlashModified still
            // check Passed on their own.
            HasNewResults = true;
            btRunScript.Content = "Start Analysis";
            btRunScript.IsEnabled = true;
            IsAnalysisIdle = true;
            OnPropertyChanged("IsAnalysisIdle");
            OnPropertyChanged("IsTestingIdle");

            Step4Page.NextButtonEnabled = true;
            Step4Page.BackButtonEnabled = true;
        }
        #endregion protected methods

        #region private methods
        private void InfoPage_Initialized(object sender, EventArgs e)
        {
            Binding binding = new Binding("IsAnalysisOnly");
            binding.Source = this;
            ckAnalysisOnly.SetBinding(CheckBox.IsCheckedProperty, binding);

            HasNewResults = false;
        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {
        }

        private void Step2Page_Initialized(object sender, EventArgs e)
        {
            Binding binding = new Binding("DatumXCorrection");
            binding.Source = this;
		    binding.Mode = BindingMode.TwoWay;
		    txXCorr.SetBinding(TextBox.TextProperty, binding);

		    binding = new Binding("DatumYCorrection");
		    binding.Source = this;
		    binding.Mode = BindingMode.TwoWay;
		    txYCorr.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("DatumAngleCorrection");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            txAngleCorr.SetBinding(TextBox.TextProperty, binding);
        }

        private void Step3Page_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The result labels start as "n/a" until an analysis passes.
        /// </summary>
        private void Step4Page_Initialized(object sender, EventArgs e)
        {
            IsAnalysisIdle = true;

            Binding binding = new Binding("ImageFilePath1");
            binding.Source = this;
		    binding.Mode = BindingMode.OneWay;
		    txImageFilePath1.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("ImageFilePath2");
            binding.Source = this;
		    binding.Mode = BindingMode.OneWay;
		    txImageFilePath2.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("IsAnalysisIdle");
            binding.Source = this;
		    binding.Mode = BindingMode.OneWay;
		    btImageFileBrowser1.SetBinding(Button.IsEnabledProperty, binding);

            binding = new Binding("IsAnalysisIdle");
            binding.Source = this;
		    binding.Mode = BindingMode.OneWay;
            btImageFileBrowser2.SetBinding(Button.IsEnabledProperty, binding);

            binding = new Binding("IsShowResults");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            ckShowResults.SetBinding(CheckBox.IsCheckedProperty, binding);

            txbDatumNew.Text = "n/a";
            txbLaserOffsetNew.Text = "n/a";
            txbEvenOddOffsetNew.Text = "n/a";
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel drops any unsaved results, so nothing is seen as modified.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            HasNewResults = false;
            wizard.GoToPage(ReportPage);
        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(InfoPage);
        }

        /// <summary>
        /// The corrections reset to zero each time the wizard loads, and the setters write zero
        /// through to COParams.
        /// </summary>
        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
            // set default correction value
            DatumXCorrection = 0.0;
            DatumYCorrection = 0.0;
            DatumAngleCorrection = 0.0;
        }

        private void ResetWizard()
        {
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

        /// <summary>
        /// The "Current" values are shown only when connected; otherwise they read "n/a". The
        /// even/odd current value shows the red offset.
        /// </summary>
        private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            btSaveResults.IsEnabled = ScannerMgr.Instrument.COP.CODatumResult.Passed;

            txbDatumCur.Text = "n/a";
            txbLaserOffsetCur.Text = "n/a";
            txbEvenOddOffsetCur.Text = "n/a";
            if (ScannerMgr.Instrument.IsConnected) {
                txbDatumCur.Text = String.Format("X = {0:F1}, Y = {1:F1}",
                                                Transform.ScannerDatumX*1.0E3, Transform.ScannerDatumY*1.0E3);
                txbLaserOffsetCur.Text = String.Format("X = {0:F1}, Y = {1:F1}",
                                                ScanProtocolClass.GreenLaserOffsetX*1.0E6,
                                                ScanProtocolClass.GreenLaserOffsetY*1.0E6);
                txbEvenOddOffsetCur.Text = String.Format("{0:F1}", ScanProtocolClass.RedEvenOddOffset*1.0E6);
            }
        }

        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            txReportMsg.Text = String.Format("Datum finding checkout {0}.", IsCanceled ? "canceled" : "completed");
        }

		/// <summary>
		/// In analysis-only mode, Steps 1 to 3 are skipped: going forward from the info page jumps
		/// to Step 4, and going back from Step 4 returns to the info page.
		/// </summary>
		private void wizard_PreviewSelectedPageChanging(object sender, WizardSelectedPageChangeEventArgs e)
		{
			if (e.OldSelectedPage == InfoPage) {
				if ((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) == WizardPageSelectionFlags.ForwardProgress)
				{
                    // Entering the wizard from the info page discards results from an earlier
                    // pass.
                    HasNewResults = false;
					if (IsAnalysisOnly) {
						e.NewSelectedPage = Step4Page;
						return;
					}
				}
			}
			if (e.OldSelectedPage == Step4Page) {
				if ((e.SelectionFlags & WizardPageSelectionFlags.BackwardProgress) == WizardPageSelectionFlags.BackwardProgress)
				{
					if (IsAnalysisOnly) {
						e.NewSelectedPage = InfoPage;
						return;
					}
				}
			}
		}

        /// <summary>
        /// The frame is cleared before the control is added, because a WPF element can have only
        /// one parent. The handler is attached only when the control exists.
        /// </summary>
        private void OnScanTestCtrlFrame_Initialized(object sender, EventArgs e)
        {
            ScanTestCtrlFrame.Children.Clear();
            if (ScanTestCtrl != null) {
                ScanTestCtrlFrame.Children.Add(ScanTestCtrl);
                ScanTestCtrl.PropertyChanged += OnScanTestCtrlPropertyChanged;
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
                LPSettingCtrl.PropertyChanged += OnLPSettingCtrlPropertyChanged;
            }
        }

        /// <summary>
        /// Laser ranges are applied only on a configured instrument. Errors are shown and logged,
        /// and never leave this handler.
        /// </summary>
        private void OnLPSettingCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                if (ScannerMgr.Instrument.IsConfigured) {
                    // The first argument selects the red laser (true) or the green laser (false).
                    LPSettingCtrl.UpdateLPSettingRange(true, COParams.RedLaser, false);
                    LPSettingCtrl.UpdateLPSettingRange(false, COParams.GreenLaser, false);
                }
            }
            catch (ScannerException ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Laser range setting failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Laser range setting failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnImageFileBrowser1_Click(object sender, RoutedEventArgs e)
        {
            try {
                OpenFileDialog openDlg = new OpenFileDialog();
                if (openDlg.ShowDialog() == true) {
                    ImageFilePath1 = openDlg.FileName;
                    OnPropertyChanged("ImageFilePath1");
                }
            }
            catch (ScannerException ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Open image browser failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Open image browser  failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnImageFileBrowser2_Click(object sender, RoutedEventArgs e)
        {
            try {
                OpenFileDialog openDlg = new OpenFileDialog();
                if (openDlg.ShowDialog() == true) {
                    ImageFilePath2 = openDlg.FileName;
                    OnPropertyChanged("ImageFilePath2");
                }
            }
            catch (ScannerException ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Open image browser failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Open image browser  failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
        }

        /// <summary>
        /// The button caption is the state: "Start Analysis" means idle. All three inputs are
        /// checked before anything changes. A default script skips the script file check.
        /// </summary>
        private void OnRunScript_Click(object sender, RoutedEventArgs e)
        {
            try {
                if (btRunScript.Content.ToString() == "Start Analysis") {
                    if (!IsUseDefaultScript && ((CurScriptFilePath == "") || !File.Exists(CurScriptFilePath))) {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Script file '{0}' not found.", CurScriptFilePath));
                        return;
                    }
                    if ((ImageFilePath1 == "") || !File.Exists(ImageFilePath1)) {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Scan image file 1 '{0}' not found.", ImageFilePath1));
                        return;
                    }
                    if ((ImageFilePath2 == "") || !File.Exists(ImageFilePath2)) {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Scan image file 2 '{0}' not found.", ImageFilePath2));
                        return;
                    }

                    btRunScript.Content = "Stop Analysis";
                    IsAnalysisIdle = false;
                    OnPropertyChanged("IsAnalysisIdle");

                    StartRunAnalysis(ImageFilePath1, ImageFilePath2, CurScriptFilePath);
                }
                else {
                    // The button stays disabled until OnAnalysisFinished re-enables it, so stop
                    // cannot be requested twice.
                    DoWriteScriptOutMsg("Stop analyzing request set...\r\n");
                    btRunScript.IsEnabled = false;
                    m_ScriptEngine.StopTask();
                }
            }
            catch (ScannerException ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex) {
	            ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
	            Logger.Instance.LogException(ex.Message);
            }
        }

        /// <summary>
        /// The "Current" column is copied from "New" only when the save did not throw, so the
        /// display matches what was stored.
        /// </summary>
        private void OnSaveResults_Click(object sender, RoutedEventArgs e)
        {
            try {
                UpdateFlashFile();

                txbDatumCur.Text = txbDatumNew.Text;
                txbLaserOffsetCur.Text = txbLaserOffsetNew.Text;
                txbEvenOddOffsetCur.Text = txbEvenOddOffsetNew.Text;
            }
            catch (Exception ex) {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to save result: {0}",ex.Message));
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
            // enable the context menu when needed...
            ScriptOutMsgMenu_Copy.IsEnabled = (txScriptOutMsg.SelectionLength > 0);
        }
        #endregion private methods
    }
}
