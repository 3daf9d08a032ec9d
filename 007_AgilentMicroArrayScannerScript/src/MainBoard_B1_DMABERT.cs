/*
 * Runs a bit error rate test on the main board DMA path. The DAQ input is switched to its DMA
 * counter pattern, and calibration buffers are captured repeatedly. Each buffer is checked against
 * the same pattern, and the word and error counts are summed over all runs. The test passes only
 * when the total error count is zero. The run count grows with the test level, and the result is
 * written to both the report and the summary.
 */
using System;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
        public class MainBoard_B1_DMABERT
        {
            private ScriptEnvironment Env;
            private ScannerMgrClass ScannerMgr;
            private Instrument Instr;
            private DAQClass DAQ;

            private HWTestLibSupport HTLS;

            private string outputFolder = "";

            private int numPoints;
            private int numRuns;

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
                Env = env;
                ScannerMgr = scannerMgr;
                Instr = ScannerMgr.Instrument;
                DAQ = ScannerMgr.Instrument.DAQ;
                HTLS = new HWTestLibSupport(Instr.SerialNumber);
                HTLS.Make = Instr.Make;
                HTLS.Model = Instr.Model;
            }
            private void SetTestParams()
            {
                // Each capture holds 2^22 = 4,194,304 points.
                numPoints = (int)(Math.Pow(2, 22));
                // Level 1 gives 1 run, level 2 gives 3, level 3 gives 50, and any other level
                // falls back to 1.
                switch (Env.TestLevel)
                {
                    case 1:
                        {
                            numRuns = 1;
                            break;
                        }
                    case 2:
                        {
                            numRuns = 3;
                            break;
                        }
                    case 3:
                        {
                            numRuns = 50;
                            break;
                        }
                    default:
                        {
                            numRuns = 1;
                            break;
                        }
                }
                HTLS.ReportSectionHeader("Test Params");
                HTLS.WriteReportResult(string.Format("NumPoints: {0}", numPoints));
                HTLS.WriteReportResult(string.Format("NumRuns: {0}", numRuns));
            }
            private void SetTestLimits()
            {

            }
            public void Run()
            {
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Main Board Test B1: DMABERT.");
                Env.Report.WriteLine("-");
                HTLS.SetupReport(ref outputFolder, "MainBoard", @"DMABERT", "Main Board DMA Bit Error Rate");
                SetTestParams();
                SetTestLimits();

                try
                {
                    Env.Report.WriteLine("Running BERT test...");
                    HTLS.ReportSectionHeader("Bit Error Rate Test");

                    // Totals are kept as long and summed across every run; at level 3 the point
                    // count alone is 50 × 4,194,304 = 209,715,200.
                    long wordCount = 0;
                    long errorCount = 0;

                    HTLS.OpenSummaryCommentBlock();
                    DAQ.CalibBufferParams.BufferSize = numPoints;
                    DAQ.CalibBufferParams.DecimationRate = 0;
                    // The buffer size and decimation are applied to the DAQ here, before the input
                    // switch is set and before any capture.
                    DAQ.SetCalibrationBufferParams();

                    // The BERT input is the DMA counter pattern. The same value is later passed to
                    // MatchPattern so it checks the pattern this input produces.
                    UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions testInput = UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPDMACounter;
                    DAQ.SetInputSwitch(testInput);

                    DAQTestData calibTestData = new DAQTestData();
                    // One DAQTestData object is reused; each AcquireCalibration fills it again
                    // before its pattern is matched.
                    for (int calibRunIndex = 0; calibRunIndex < numRuns; calibRunIndex++)
                    {
                        DAQ.AcquireCalibration(calibTestData);
                        int numWords = 0;
                        int numErrors = 0;
                        // numWords and numErrors are reset to 0 before each call and filled by
                        // ref, so each run adds only its own counts to the totals.
                        calibTestData.Data.MatchPattern(testInput, ref numWords, ref numErrors);
                        wordCount += numWords;
                        errorCount += numErrors;
                    }
                    // A single error in any run fails the test.
                    bool errorTest = errorCount == 0;
                    HTLS.WriteReportResult(string.Format("WordCount: {0}", wordCount + errorCount));
                    HTLS.WriteReportResult(string.Format("ErrorCount: {0} [= 0] [{1}]", errorCount, errorTest ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(string.Format("DMABERTErrorCount: {0} [= 0] [{1}]", errorCount, errorTest ? "Pass" : "Fail"));
                    HTLS.CloseSummaryCommentBlock();

                    // The final result follows HTLS.testPassed; on an exception the catch block
                    // sets Fail, logs, flags and rethrows, and the report is always closed in
                    // finally.
                    if (HTLS.testPassed)
                        Env.ScriptResult = "Pass";
                    else
                        Env.ScriptResult = "Fail";
                }
                catch (Exception ex)
                {
                    Env.ScriptResult = "Fail";
                    string exceptionMessage = string.Format("Exception Occurred: {0}", ex.Message);
                    Env.Report.WriteLine(exceptionMessage);
                    HTLS.ExceptionOccurred = true;
                    throw;
                }
                finally
                {
                    HTLS.CloseReport();
                }
            }
        }
}
