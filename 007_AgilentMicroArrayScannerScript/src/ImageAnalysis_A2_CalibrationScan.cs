/*
 * Runs a calibration-reference scan of slot 1 and reports the mean red and green signal counts
 * from the resulting image. Setup caches the instrument subsystems and sets SkipLoader from the
 * test level. Run enables both lasers and runs the scan-slot, collate and submit workflows in
 * turn, waiting on each, then takes the image file name from the scan. SetupParams opens that
 * image to size a cross-section with a 50-pixel margin on every side. Run then extracts that
 * region for two channels and reports their means; the final script result follows the scan-slot
 * result code, overwriting anything the exit handlers set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.UtilLib;
using WorkflowResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult;
using ScannerLexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon;

namespace Agilent.MicroArrayScanner.Script
{
    public class ImageAnalysis_A2_CalibrationScan
    {
        #region Script Vars
        private ScriptEnvironment       Env;
        private ScannerMgrClass         ScannerMgr;
        private Instrument              Instr;

        /// <summary>
        /// Collator used in Run to read cross-section pixel data out of the collated image file.
        /// </summary>
        private ScanCollatorClass       SC;

        CODepthScanParamsClass          DepthScanParams;
        CODepthScanResultClass          DepthScanResults;
        private FastStageClass          FS;
        private SlowStageClass          SS;
        private AutoFocusClass          AF;
        private DSPTraceClass           DSPTrace;
        private DAQClass                DAQ;
        private SimClass                Sim;

        /// <summary>
        /// Kept as a field so OnSubmitScanExit can read the collate workflow's result after it
        /// finishes.
        /// </summary>
        private CollateScanWf           wfCollateScan;
        private SubmitToAGWWf           wfSubmit;
        protected ScannerLexicon        m_Lex = ScannerLexicon.Instance;
        /// <summary>
        /// Result of the scan-slot workflow; OnCollateSlotExit and the final pass/fail decision in
        /// Run both read it.
        /// </summary>
        private WorkflowResult.ResultCodes wfResult;
        string outputFolder = "";

        /// <summary>
        /// Run sets this from the scan's ImageFileName; SetupParams throws if it is still null.
        /// </summary>
        public string TiffInputFile;
        /// <summary>
        /// Passed for both boolean arguments of DoScanSlotWorkflows.
        /// </summary>
        bool SkipLoader;

        /// <summary>
        /// Cross-section orientation and row selection, fixed in Setup to rows and even rows.
        /// </summary>
        CrossSectionType eRowColumn;
        CrossSectionRows eEvenOdd;
        /// <summary>
        /// Region width and height in pixels, computed by SetupParams as the image size minus twice
        /// the start margin.
        /// </summary>
        int SizeX;
        int SizeY;
        int StartX;                                         // Location for crosssection
        int StartY;                                         // Location for crosssection

        /// <summary>
        /// Channel means, the measured results written to the report.
        /// </summary>
        double rMean;
        double gMean;

        #region HWTest Params
        // HWTest Libray
        HWTestLibSupport                HTLS;
        #endregion
        #endregion

        /// <summary>
        /// Must run before Run, which uses every subsystem and the report helper assigned here.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            FS = Instr.FastStage;
            SS = Instr.SlowStage; 
            AF = Instr.AutoFocus; 
            Sim = Instr.Sim;
            DSPTrace = Instr.DSPTrace;
            SC = Instr.ScanCollator;
            DAQ = Instr.DAQ;

            DepthScanParams = Instr.COP.CODepthScanParams; 
            DepthScanResults = Instr.COP.CODepthScanResult;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            eRowColumn = CrossSectionType.eRow;
            eEvenOdd = CrossSectionRows.eEven;

            // Only test level 2 sets SkipLoader true; level 1 and any other value leave it false.
            switch (Env.TestLevel)
            {
                case 1:                                     // Dry Run: No Hardware Interaction
                    SkipLoader = false;
                    break;
                case 2:                                     // Full System Test: Input from Midplane
                    SkipLoader = true;
                    break;
                default:                                    // Unknown
                    SkipLoader = false;
                    break;
            }
        }

        /// <summary>
        /// This is called when the test is run from within the workflow
        /// In this case the tiff file to turn into optical params is specified in member TiffInputFile
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scan slot workflows test:");
            Env.Report.WriteLine("- Start the scan slot workflows.");
            Env.Report.WriteLine("-");

            // This test is a third unit test runner. 
            SlotClass theSlot = new SlotClass(1);

            // The scan uses the calibration-reference protocol looked up by name from the protocol
            // manager.
            theSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-CalibrationReference");

            // set the type. The default is ScanType.PROTOCOLBASED
            theSlot.CurScanType = ScanType.SCANTYPE_NORMAL;

            // Both lasers are enabled and set to power before the scan so both channels receive
            // signal.
            Instr.RedLaser.Enable();
            Instr.RedLaser.SetPower();
            Instr.GreenLaser.Enable();
            Instr.GreenLaser.SetPower();

            wfResult = WorkflowResult.ResultCodes.Success;

            // Do the scans in the wrokflow
            try
            {
                // An exception is caught and recorded as UnexpectedError, so collation and
                // submission still run afterwards.
                wfResult = ScannerMgr.DoScanSlotWorkflows(theSlot, SkipLoader, SkipLoader, null, Env);
            }
            catch (Exception ex)
            {
                wfResult = WorkflowResult.ResultCodes.UnexpectedError;
                Env.Report.WriteLine(ex.Message);
            }

            // Translate the waorkflow result
            string str = (m_Lex[(int)wfResult]).FQName;

            // The result code indexes the scanner lexicon, and its fully qualified name goes to
            // the report.
            Env.Report.WriteLine(string.Format("Scan slot workflows completed.  Result code = {0}", str));
            // The slot's scan state moves through scanned, collating and collated as each workflow
            // step starts or ends.
            theSlot.ScanState = ScanStateType.SCAN_SCANNED;

            // Call the workflows to do all the advanced work.
            Env.Report.WriteLine("Starting collate slot workflow...");
            ScanClass scan = theSlot.GetCurrentScanForCollating();
            wfCollateScan = new CollateScanWf(scan, ScannerMgr);
            // Start takes the exit handler, which runs when the collate workflow ends; Run still
            // blocks on WaitForCompletion below.
            wfCollateScan.Start(OnCollateSlotExit);

            theSlot.ScanState = ScanStateType.SCAN_COLLATING;

            Env.Report.WriteLine("Waiting for collate slot to finish...");
            // Run goes on after this wait whatever the collate outcome; only the empty file name
            // check below stops it.
            wfCollateScan.WaitForCompletion(2400 * 1000);           // Up to 40 min
            Env.Report.WriteLine("Finished wait on colalte slot exit.");

            theSlot.ScanState = ScanStateType.SCAN_COLLATED;
            // Setup the Submit to AGW here as well
            wfSubmit = new SubmitToAGWWf(scan, ScannerMgr);
            wfSubmit.Start(OnSubmitScanExit);

            Env.Report.WriteLine("Waiting for submit scan to finish...");
            // 600 * 1000 is a ten-minute limit, on the same millisecond scale as the 40-minute
            // collate wait.
            wfSubmit.WaitForCompletion(600 * 1000);
            Env.Report.WriteLine("Finished wait on submit scan exit.");

            Env.Report.WriteLine(scan.ImageFileName);

            theSlot.CurState = SlotStateType.SLOT_COMPLETE;

            // Compute results and return
            if (scan.ImageFileName != "")
            {
                TiffInputFile = scan.ImageFileName;
            }
            else
            {
                // With no image there is nothing to measure, so the script fails and returns
                // before any report is set up or closed.
                Env.ScriptResult = "Fail";
                return;
            }

            try
            {
                // Must come first: it sets up the report and computes StartX, StartY, SizeX and
                // SizeY for the extraction calls.
                SetupParams();
                // Arrays to save each test set

                List<double[]> XRedChannelOfInterestNoCorrectionsArray = new List<double[]>();
                double[] XRedChannelOfInterestNoCorrections = null;

                double[] XGreenChannelOfInterestNoCorrections = null;

                Env.Report.WriteLine(String.Format("Extract image cross section..."));
                // Bounds are inclusive. For a 2000 x 1000 image, SizeX is 1900 and SizeY is 900,
                // so columns 50 to 1949 and rows 50 to 949 are read. Channel 0 fills the red array
                // and channel 1 the green.
                SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)StartY, (uint)(StartY + SizeY - 1), (uint)StartX, (uint)(StartX + SizeX - 1), eRowColumn, eEvenOdd, 0, ref XRedChannelOfInterestNoCorrections);
                SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)StartY, (uint)(StartY + SizeY - 1), (uint)StartX, (uint)(StartX + SizeX - 1), eRowColumn, eEvenOdd, 1, ref XGreenChannelOfInterestNoCorrections);

                // Each mean is taken over all samples returned for its channel.
                rMean = Stats.Mean(XRedChannelOfInterestNoCorrections);
                gMean = Stats.Mean(XGreenChannelOfInterestNoCorrections);

                HTLS.WriteReportResult(String.Format("Red   Mean: {0:0.0} Counts", rMean));
                HTLS.WriteReportResult(String.Format("Green Mean: {0:0.0} Counts ", gMean));
                // All done here.
            }
            catch (Exception e)
            {
                string s = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(s);
                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
                Env.ScriptResult = "Fail";
                // The exception is rethrown after the script is marked Fail; the finally block
                // closes the report on both paths.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }

            // The final result depends only on wfResult: Pass on Success, Cancelled on
            // ScanSlotCancelled, Fail otherwise.
            Env.ScriptResult = "Fail";
            if (wfResult == WorkflowResult.ResultCodes.Success)
                Env.ScriptResult = "Pass";
            else if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
                Env.ScriptResult = "Cancelled";


        }   // *** End Run ***

        /// <summary>
        /// Opens the report, reads the image header to size the cross-section, and records the file
        /// name and glass thickness.
        /// </summary>
        public void SetupParams()
        {
            // A 50-pixel margin is left on each edge, so the image must exceed 100 pixels in each
            // direction for a non-empty region.
            StartX = 50;
            StartY = 50;

            Env.Report.WriteLine(String.Format("Setup Report Summary..."));
            // SetupReport fills outputFolder through the ref argument.
            HTLS.SetupReport(ref outputFolder, "ImageAnalysis", "CalibrationScan", "CalibrationScan");

            if (TiffInputFile == null)
                throw new Exception("Can't find the depth scan image");

            Env.Report.WriteLine(String.Format("Open Image file..."));
            var doc = new ScanDocument(TiffInputFile);

            // ImageWidth sets the X extent and ImageLength the Y extent.
            SizeX = (int)doc.ImageHeader.ImageWidth - StartX*2;
            SizeY = (int)doc.ImageHeader.ImageLength - StartY*2;

            var GlassThickness = doc.ImageHeader.GlassThickness;

            HTLS.ReportSectionHeader("Test Results");
            HTLS.WriteReportResult(String.Format("Image File: {0}", TiffInputFile));
            HTLS.WriteReportResult(String.Format("Glass Thickness: {0:0.0} um ", GlassThickness));
            // The document is closed once the header values have been read, before Run reads the
            // same file for cross-sections.
            doc.Close();
        }

        /// <summary>
        /// Local handler for collate exit
        /// </summary>
        /// <param name="wf"></param>
        protected void OnCollateSlotExit(ScannerWorkflow wf)
        {
            // Sets Fail, then Pass only when the scan-slot result is ScanSlotCancelled. It reads
            // the wfResult field, not the wf argument, and any exception is logged rather than
            // propagated.
            try
            {
                Env.ScriptResult = "Fail";

                string str = (m_Lex[(int)wfResult]).FQName;

                Env.Report.WriteLine(String.Format("TestScanSlot workflow completed.  Activity result code = {0}", str));

                if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
                    Env.ScriptResult = "Pass";
            }
            catch (Exception e)
            {
                Env.Report.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Local handler for submit scan exit
        /// </summary>
        /// <param name="wf"></param>
        protected void OnSubmitScanExit(ScannerWorkflow wf)
        {
            // The logged name comes from the collate workflow's result, while Pass depends on the
            // submit workflow's result being Success. Exceptions are logged and swallowed.
            try
            {
                Env.ScriptResult = "Fail";

                string str = (m_Lex[(int)wfCollateScan.WfResult]).FQName;

                Env.Report.WriteLine(String.Format("Submit Scan workflow completed.  Activity result code = {0}", str));

                if (wfSubmit.WfResult == WorkflowResult.ResultCodes.Success)
                    Env.ScriptResult = "Pass";
            }
            catch (Exception e)
            {
                Env.Report.WriteLine(e.Message);
            }
        }
    }
}
