/*
 * Runs a PMT calibration sweep on the green and red channels and logs each outcome to the console
 * report and to the summary and report files. Setup must be called first, because it binds the
 * environment, instrument, DAQ, both channels and the support object that Run uses. Run calibrates
 * the ADC and then walks two ladders: six sensitivity fractions, then six starting voltages. At
 * each step it calls Instr.CalibratePMT for green and then for red. Each channel's LastGoodVoltage
 * is saved at the start of Run and restored in the finally block, together with a config update,
 * whatever the outcome.
 */
using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_E2_CalibratePMT
    {
        #region Reference Declarations
        private ScannerLexicon Lex = ScannerLexicon.Instance;
        private ScriptEnvironment Env;

        private ScannerMgrClass ScannerMgr;

        private Instrument Instr;
        private DAQClass DAQ;

        /// <summary>
        /// GC holds Instr.GreenChannel and RC holds Instr.RedChannel, both set in Setup; Run reads
        /// their PMTVoltage after each calibration and overwrites their LastGoodVoltage during the
        /// voltage ladder.
        /// </summary>
        private GreenChannelClass GC;
        private RedChannelClass RC;

        /// <summary>
        /// Built in Setup from the instrument serial number, with make and model copied on; it owns
        /// the report and summary output that Run opens with SetupReport and closes in the finally
        /// block.
        /// </summary>
        private HWTestLibSupport HTLS;
        #endregion

        #region Local variables

        /// <summary>
        /// Passed by ref to SetupReport so that call can set the folder the report goes to; it
        /// starts empty for each new instance.
        /// </summary>
        private string outputFolder = "";
        #endregion

        #region Script entry points

        /// <summary>
        /// Must run before Run: every field Run touches, apart from outputFolder, is assigned here,
        /// so calling Run first throws a NullReferenceException on Env.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;    
            ScannerMgr = scannerMgr;

            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;

            GC = Instr.GreenChannel;
            RC = Instr.RedChannel;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
        }

        private void SetTestLimits()
        {
        }

        public void Run()
        {
            ActivityResult.ResultCodes result;
            // A single list is shared by every calibration call and cleared before each
            // CalibratePMT call, so during a call it holds only that call's entries; the ADC call
            // receives it still empty.
            List<int> paramErrorList = new List<int>();
            bool passed;
            // Captured before any calibration so the finally block can put back the values the
            // voltage ladder overwrites; otherwise each channel keeps whatever the last ladder
            // step left.
            double prevVoltR = RC.LastGoodVoltage;
            double prevVoltG = GC.LastGoodVoltage;
            
            #region Housekeeping

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test E1: Calibrate PMT.");
            Env.Report.WriteLine("-");

            // This runs before the try block, so an exception here leaves Run without reaching the
            // catch or the finally.
            HTLS.SetupReport(ref outputFolder, "PMTBoard", "CalibratePMT", "PMT Board Calibrate PMT");
            SetTestParams();
            SetTestLimits();
            #endregion

            try 
            {
                HTLS.OpenSummaryCommentBlock();

                #region Main test algorithm

                Env.Report.WriteLine("Running PMT calibration test...");
                HTLS.ReportSectionHeader("PMT Calibration Test -- Sensitivity Ladder");

                // Calibrates the ADC before either PMT ladder runs.
                result = Instr.CalibrateADC(paramErrorList);

                // Clears each channel's CalibrationError before the ladders start, so any value
                // set earlier is no longer present when calibration begins.
                GC.CalibrationError = false;
                RC.CalibrationError = false;
            
                // Sensitivity levels in percent, run from highest to lowest; each is scaled by
                // 0.01 before the call, so 50 becomes 0.5 and 1 becomes 0.01.
                double[] topLevels = { 99, 50, 20, 10, 5, 1 };

                foreach (double value in topLevels)
                {
                    HTLS.ReportSubSectionHeader(string.Format("PMT Calibration @ {0}% Sensitivity", value));

                    // ---

                    paramErrorList.Clear();
                    Env.Report.WriteLine(string.Format("Calibrating green PMT at {0}% intensity...", value));
                    // Calibrates green at this step's fraction; the last argument is null at every
                    // call site in this file.
                    result = Instr.CalibratePMT(paramErrorList, GC, (double) value * 0.01, null);

                    Env.Report.WriteLine(string.Format("    Activity result: {0}", result.ToString()));
                    Env.Report.WriteLine(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));
                    HTLS.WriteSummaryResult(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));

                    HTLS.WriteReportResult(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));

                    // Only Success counts as a pass; any other activity result
                    // is logged as Fail.
                    passed = ((int)result == (int)UtilLib.Lexicon.Activity.ActivityResult.ResultCodes.Success);
            
                    // The summary key embeds the level as an integer, e.g. CalibrateGreenPMT20 for
                    // 20%, and the bracket records the expected result Success next to Pass or
                    // Fail.
                    HTLS.WriteSummaryResult(string.Format("CalibrateGreenPMT{0}: {1} [= Success] [{2}]", (int)value, result, passed ? "Pass" : "Fail"));
                    HTLS.WriteReportResult(string.Format("CalibrateGreenPMT{0}: {1} [= Success] [{2}]", (int)value, result, passed ? "Pass" : "Fail"));

                    // ---

                    paramErrorList.Clear();
                    Env.Report.WriteLine(string.Format("Calibrating red PMT at {0}% intensity...", value));
                    // Red is calibrated only after green's results for the same level are logged,
                    // with the error list cleared again in between.
                    result = Instr.CalibratePMT(paramErrorList, RC, (double)value * 0.01, null);

                    Env.Report.WriteLine(string.Format("    Activity result: {0}", result.ToString()));
                    Env.Report.WriteLine(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));
                    HTLS.WriteSummaryResult(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));

                    HTLS.WriteReportResult(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));

                    passed = ((int)result == (int)UtilLib.Lexicon.Activity.ActivityResult.ResultCodes.Success);
            
                    HTLS.WriteSummaryResult(string.Format("CalibrateRedPMT{0}: {1} [= Success] [{2}]", (int)value, result, passed ? "Pass" : "Fail"));
                    HTLS.WriteReportResult(string.Format("CalibrateRedPMT{0}: {1} [= Success] [{2}]", (int)value, result, passed ? "Pass" : "Fail"));

                }

                HTLS.ReportSectionHeader("PMT Calibration Test -- Voltage Ladder");

                // Six steps, i from 0 to 5, give starting voltages of 350, 370, 390, 410, 430 and
                // 450 V.
                for (int i = 0; i <= 5; i++)
                {
                    double startVoltage = 350 + i * 20;

                    HTLS.ReportSubSectionHeader(string.Format("PMT Calibration @ {0} V Starting Voltage", startVoltage));
                    
                    // ---

                    paramErrorList.Clear();
                    Env.Report.WriteLine(string.Format("Calibrating green PMT, 50% sensitivity, starting voltage {0}...", startVoltage));
                    // LastGoodVoltage is written right before the call to set this step's starting
                    // voltage; sensitivity stays at 0.5, so only the starting point varies across
                    // the ladder.
                    GC.LastGoodVoltage = startVoltage;
                    result = Instr.CalibratePMT(paramErrorList, GC, 0.5, null);

                    Env.Report.WriteLine(string.Format("    Activity result: {0}", result.ToString()));
                    Env.Report.WriteLine(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));
                    HTLS.WriteSummaryResult(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));

                    HTLS.WriteReportResult(string.Format("    Green PMT voltage: {0:0.00} V", GC.PMTVoltage));

                    passed = ((int)result == (int)UtilLib.Lexicon.Activity.ActivityResult.ResultCodes.Success);

                    // Keyed by the starting voltage, e.g. CalibrateGreenPMT350, so these keys stay
                    // distinct from the sensitivity ladder's keys, which run from 99 down to 1.
                    HTLS.WriteSummaryResult(string.Format("CalibrateGreenPMT{0}: {1} [= Success] [{2}]", (int)startVoltage, result, passed ? "Pass" : "Fail"));
                    HTLS.WriteReportResult(string.Format("CalibrateGreenPMT{0}: {1} [= Success] [{2}]", (int)startVoltage, result, passed ? "Pass" : "Fail"));

                    // ---

                    paramErrorList.Clear();
                    Env.Report.WriteLine(string.Format("Calibrating red PMT, 50% sensitivity, starting voltage {0}...", startVoltage));
                    RC.LastGoodVoltage = startVoltage;
                    result = Instr.CalibratePMT(paramErrorList, RC, 0.5, null);

                    Env.Report.WriteLine(string.Format("    Activity result: {0}", result.ToString()));
                    Env.Report.WriteLine(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));
                    HTLS.WriteSummaryResult(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));

                    HTLS.WriteReportResult(string.Format("    Red PMT voltage: {0:0.00} V", RC.PMTVoltage));

                    passed = ((int)result == (int)UtilLib.Lexicon.Activity.ActivityResult.ResultCodes.Success);

                    HTLS.WriteSummaryResult(string.Format("CalibrateRedPMT{0}: {1} [= Success] [{2}]", (int)startVoltage, result, passed ? "Pass" : "Fail"));
                    HTLS.WriteReportResult(string.Format("CalibrateRedPMT{0}: {1} [= Success] [{2}]", (int)startVoltage, result, passed ? "Pass" : "Fail"));
                }

                HTLS.CloseSummaryCommentBlock();

                #endregion

                // The script verdict comes from HTLS.testPassed; the local passed values feed only
                // the text lines above.
                Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string errMsg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(errMsg);
                HTLS.ExceptionOccurred = true;
                // Rethrows after logging so the caller still sees the exception; the finally block
                // runs either way.
                throw;
            }
            finally                 // On any return from the script code, leave the instrument in a safe condition.
            {
                // Restores the voltages captured at the start of Run, undoing the writes made by
                // the voltage ladder.
                RC.LastGoodVoltage = prevVoltR;
                GC.LastGoodVoltage = prevVoltG;

                // Called after the restore, so each channel's update sees the restored
                // LastGoodVoltage; the instrument config is cast to Config for the call.
                RC.UpdateUserConfigParams((Config)ScannerMgr.ConfigMgr.InstrumentConfig);
                GC.UpdateUserConfigParams((Config)ScannerMgr.ConfigMgr.InstrumentConfig);

                // close open files
                HTLS.CloseReport();
            }
        }
        #endregion

    
    }
}
