//
// CameraPosWzrdCtrl.xaml.cs
//
// An uesr wizard control that consists of camera alignment and analysis of the results
//


using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using System.Diagnostics;
using System.IO;
using System.Windows.Forms.Integration;
using System.Windows.Threading;


using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;  // for ScannerMgrClass
using Agilent.MicroArrayScanner.UILib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class CameraPosWzrdCtrl : CalibWizardBase
    {
        private bool bAnalysis = false;
        protected CameraPositionCtrl CameraPosCtrl { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //
        // Constructor
        //
        public CameraPosWzrdCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // The frame's Initialized handler adds this control to the frame while the XAML loads
            // inside InitializeComponent, so it must exist before that call; created afterwards,
            // the frame would be left empty.
            CameraPosCtrl = new CameraPositionCtrl(scannerMgr);
            this.InitializeComponent();
            // The wizard field is only set by InitializeComponent, so the base class's WizardCtrl
            // can be assigned only after it.
            this.WizardCtrl = this.wizard;

            // initially, have to keep the info page buttons enabled, though it's user control's fault
            this.EnablePageButtons(InfoPage, true);
        }


        //
        // four major controls and therefore three major pages - initialize, instantiate, and connect
        //

        private void OnCameraPosCtrlFrame_Initialized(object sender, EventArgs e)
        {
            // Clearing first means the frame holds only the camera control, even if the handler
            // runs again.
            this.CameraPosCtrlFrame.Children.Clear();
            if (CameraPosCtrl != null)
            {
                this.CameraPosCtrlFrame.Children.Add(CameraPosCtrl);

                // Property changes raised by the camera control are routed to
                // OnCameraPosCtrlPropertyChanged.
                CameraPosCtrl.PropertyChanged += new PropertyChangedEventHandler(OnCameraPosCtrlPropertyChanged);
            }
        }

        private void OnCameraPosCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void OnCameraPosCtrlPropertyChanged(Object sender, PropertyChangedEventArgs data)
        {
        }

        private void WizardFrame_Initialized(object sender, EventArgs e)
        {
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {
        }

        private void Step2Page_Initialized(object sender, EventArgs e)
        {
        }

        // Common wizard events
        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancelling jumps straight to the report page, whose Selected handler builds the
            // closing message from IsCanceled.
            this.wizard.GoToPage(this.ReportPage);
        }

        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Every page the wizard moves to gets its navigation buttons enabled, not just the
            // info page enabled in the constructor.
            this.EnablePageButtons(e.NewSelectedPage, true);
        }

        private void wizard_PreviewSelectedPageChanging(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {

        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            // Finishing returns to the info page, so the wizard can be started over.
            this.wizard.GoToPage(this.InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {

        }

        private void Step2Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {

        }

        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // For example, with IsCanceled true the text reads "Camera position alignment
            // canceled."; otherwise it ends in "completed".
            txReportMsg.Text = string.Format("Camera position alignment {0}.", (IsCanceled) ? "canceled" : "completed");
        }

        // event handlers for laser script run
        private void OnRunCameraScript_Click(object sender, RoutedEventArgs e)
        {
            // launch the script with default script file and default script running context
            try
            {
                // The start script's path is the scripts root plus a fixed relative path. Clearing
                // bAnalysis makes OnScriptRunFinished skip closing the summary and opening
                // results.
                CurScriptFilePath = ScriptFilesRootPath + "\\" + @"Mfg-Interactive\Optics\A1-StartAlignment.cs";
                bAnalysis = false;
                LaunchSimple();
            }
            catch (ScannerException se)
            {
                // ScannerException is caught before the general Exception. Both branches show the
                // message to the user and log it.
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Alignment tool failed.\r\n\r\n{0}", se.Message));
                Logger.Instance.LogException(se.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Alignment tool  failed.\r\n\r\n{0}", ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnRunAnaylsis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finish script runs through the analysis path. Setting bAnalysis tells
                // OnScriptRunFinished to close and publish the summary that LaunchAnalysis opens.
                CurScriptFilePath = ScriptFilesRootPath + "\\" + @"Mfg-Interactive\Optics\A2-FinishAlignment.cs";
                bAnalysis = true;
                LaunchAnalysis();
            }
            catch (ScannerException se)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", se.Message));
                Logger.Instance.LogException(se.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        /// <summary>
        /// When IsUseDefaultScript is true, the file check is skipped and the run starts at once.
        /// Otherwise a missing file shows an error and returns false without starting a script. The
        /// true/false result comes from StartRunScript, but the click handler ignores it.
        /// </summary>
        private bool LaunchSimple()
        {
            // make sure the script path is valid if not a temp file
            if (!IsUseDefaultScript && !File.Exists(CurScriptFilePath))
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Script file '{0}' not found.", CurScriptFilePath));
                return false;
            }

            return StartRunScript(CurScriptFilePath, IsUseDefaultScript);
        }

        private void LaunchAnalysis()
        {
            // make sure the script path is valid if not a temp file
            if (!IsUseDefaultScript && !File.Exists(CurScriptFilePath))
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Script file '{0}' not found.", CurScriptFilePath));
                return;
            }

            // make summary file with the script test name and bla
            HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "Mfg-Interactive", "Optics");
            // This must follow UpdateSessionInfo, because HWSessionTestDir is read from the
            // session state that call has just set.
            CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;

            // The instrument's serial number, make and model are copied into HWTestSupport before
            // SetupSummary, so the summary is built from them.
            HWTestSupport.SerialNumber = ScannerMgr.Instrument.SerialNumber;
            HWTestSupport.Make = ScannerMgr.Instrument.Make;
            HWTestSupport.Model = ScannerMgr.Instrument.Model;
            HWTestSupport.SetupSummary("Optics", "Optics Test Summary", m_ScriptEngine.Env.TestLevel);

            // LaunchSimple checks the script file a second time and returns a bool that is dropped
            // here. If the run does not start, the summary opened above stays open.
            LaunchSimple();
        }

        public override void OnScriptRunFinished()
        {
            // Only a run started from the analysis button gets the summary closed, turned into a
            // report and shown. A plain alignment run finishes with no further action.
            if (bAnalysis)
            {
                {
                    // finish and close the save xml file  m_fsSummaryXmlFile
                    HWTestLibSupport.CloseSummary();

                    // do the XSL tranformation and pop up the browser with the test results
                    String resFile = HWTestSupport.GenerateSessionSummary();
                    // The generated results file opens in Internet Explorer. The path is wrapped
                    // in quotes so that spaces in it do not split it into several arguments.
                    Process p = new Process();
                    p.StartInfo.FileName = "iexplore";
                    p.StartInfo.Arguments = "\"" + resFile + "\"";
                    p.Start();

                    // do the script result dump
                    DoScriptOutputDump("");
                }
            }
        }

        private void ShowResults()
        {
        }
    }
}
