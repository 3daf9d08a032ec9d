/*
 * Tests the main board SDRAM DCM calibration in two parts. The eye-width test runs the DCM
 * calibration once, writes its results to a CSV and requires the longest run length times
 * IncDecCounter to exceed a limit. The stability test then recalibrates several times, records
 * each final offset and requires their spread, scaled by IncDecCounter, to stay within a second
 * limit. The number of stability runs depends on the test level. Results go to the report and to
 * the summary, and the script result follows the helper's testPassed flag.
 */
using System;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
        public class MainBoard_C1_SDRamDCM
        {
            private ScriptEnvironment Env;
            private ScannerMgrClass ScannerMgr;
            private Instrument Instr;
            private DAQClass DAQ;
            private SDRamDCMClass SDRamDCM;

            private HWTestLibSupport HTLS;

            private string outputFolder = "";

            private int numPoints;
            private int numStabilityRuns;

            /// <summary>
            /// reqEyeWidth and reqStability are set in SetTestLimits and compared in Run; both are
            /// in the same scaled units as RunLength × IncDecCounter.
            /// </summary>
            private int reqEyeWidth;
            private int reqStability;

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
                Env = env;
                ScannerMgr = scannerMgr;
                Instr = ScannerMgr.Instrument;
                DAQ = ScannerMgr.Instrument.DAQ;
                SDRamDCM = ScannerMgr.Instrument.SDRamDCM;
                HTLS = new HWTestLibSupport(Instr.SerialNumber);
                HTLS.Make = Instr.Make;
                HTLS.Model = Instr.Model;
            }
            private void SetTestParams()
            {
                // 2^14 = 16,384 data points are given to SDRamDCM before calibration.
                numPoints = (int)Math.Pow(2, 14);
                // Level 1 gives 3 stability runs, level 2 gives 15, level 3 gives 50, and any
                // other level falls back to 3.
                switch (Env.TestLevel)
                {
                    case 1:
                        {
                            numStabilityRuns = 3;
                            break;
                        }
                    case 2:
                        {
                            numStabilityRuns = 15;
                            break;
                        }
                    case 3:
                        {
                            numStabilityRuns = 50;
                            break;
                        }
                    default:
                        {
                            numStabilityRuns = 3;
                            break;
                        }
                }
                HTLS.ReportSectionHeader("Test Params");
                HTLS.WriteReportResult(string.Format("NumPoints: {0}", numPoints));
                HTLS.WriteReportResult(string.Format("NumStabilityRuns: {0}", numStabilityRuns));
            }
            private void SetTestLimits()
            {
                reqEyeWidth = 40;
                reqStability = 15;
            }
            public void Run()
            {
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Main Board Test C1: SDRAMDCM.");
                Env.Report.WriteLine("-");
                HTLS.SetupReport(ref outputFolder, "MainBoard", @"SDRAMDCM", "Main Board SDRAM DCM");
                SetTestParams();
                SetTestLimits();
                try
                {
                    HTLS.OpenSummaryCommentBlock();
                    Env.Report.WriteLine("Running eyewidth test...");
                    HTLS.ReportSectionHeader("Eyewidth Test");

                    // Must be set before CalibrateDCM so that the calibration uses this point
                    // count.
                    SDRamDCM.NumDataPoints = numPoints;

                    string filePath = outputFolder + "SDRamDCM.csv";
                    // The first calibration feeds both the CSV written by OutputResults and the
                    // eye-width check below.
                    SDRamDCM.CalibrateDCM();
                    SDRamDCM.OutputResults(filePath);
                    // The input switch is moved to the SDRAM pattern only after the first
                    // calibration and its output.
                    DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPSDPattern);

                    // Get eye width (length)
                    bool eyewidthTest = SDRamDCM.RunLength[SDRamDCM.LongestRunIndex] * SDRamDCM.IncDecCounter > reqEyeWidth;
                    HTLS.WriteReportResult(string.Format("SDRAMEyewidth: {0} [>{1}] [{2}]", SDRamDCM.RunLength[SDRamDCM.LongestRunIndex] * SDRamDCM.IncDecCounter, reqEyeWidth, eyewidthTest ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(string.Format("SDRAMEyewidth: {0} [>{1}] [{2}]", SDRamDCM.RunLength[SDRamDCM.LongestRunIndex] * SDRamDCM.IncDecCounter, reqEyeWidth, eyewidthTest ? "Pass" : "Fail"));

                    Env.Report.WriteLine("Running stability test...");
                    HTLS.ReportSectionHeader("Stability Test");

                    // Each pass recalibrates and keeps FinalOffset cast to short; numStabilityRuns
                    // sets the array length, and the loop fills every entry.
                    short[] finalOffsets = new short[numStabilityRuns];
                    for (int index = 0; index < numStabilityRuns; index++)
                    {
                        SDRamDCM.CalibrateDCM();
                        finalOffsets[index] = (short)SDRamDCM.FinalOffset;
                    }

                    // The spread is (max − min) × IncDecCounter, truncated to int. Example:
                    // offsets from 10 to 13 with IncDecCounter 4 give 12, which passes against 15.
                    // A spread exactly equal to 15 also passes.
                    int count = (int)((Stats.Max(finalOffsets) - Stats.Min(finalOffsets)) * SDRamDCM.IncDecCounter);
                    bool checkerTest = count <= reqStability;
                    HTLS.WriteReportResult(string.Format("SDRAMStability: {0} [<{1}] [{2}]", count, reqStability, checkerTest ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(string.Format("SDRAMStability: {0} [<{1}] [{2}]", count, reqStability, checkerTest ? "Pass" : "Fail"));
                    HTLS.CloseSummaryCommentBlock();

                    // SDRamDCM is left in the state of the last stability calibration. On an
                    // exception the catch block sets Fail, logs, flags and rethrows, and finally
                    // closes the report.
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
