/*
 * Checks the main board supply rails by sampling six voltage monitor channels through the DAQ in
 * one calibration capture. Run opens the report, sets the sample count and the per-rail limits,
 * points the DAQ input at the monitor, acquires once and writes the raw data out. For each rail it
 * then compares the mean with a nominal value and tolerance and the standard deviation with a
 * noise limit. Each result goes to the report and to the summary, and a plot of the samples is
 * added. The script result follows the helper's testPassed flag, and the report is closed in every
 * case.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Status = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.MainBoardMonitor.MainBoard;

namespace Agilent.MicroArrayScanner.Script
{
        public class MainBoard_A1_PowerSupply
        {
            private ScriptEnvironment Env;
            private ScannerMgrClass ScannerMgr;
            private Instrument Instr;
            private DAQClass DAQ;

            private HWTestLibSupport HTLS;

            private ScannerLexicon Lex = ScannerLexicon.Instance;
            private string outputFolder = "";

            // Setup          
            private int numMonitorPoints;
            /// <summary>
            /// Keyed by monitor index; each array holds {nominal volts, allowed deviation of the
            /// mean, maximum standard deviation}. Every index in monitorIndices needs an entry
            /// here, or the lookup in the loop throws and the script fails.
            /// </summary>
            private Dictionary<int, double[]> limits = new Dictionary<int, double[]>();

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
                Env = env;
                ScannerMgr = scannerMgr;
                Instr = ScannerMgr.Instrument;
                DAQ = Instr.DAQ;
                HTLS = new HWTestLibSupport(Instr.SerialNumber);
                HTLS.Make = Instr.Make;
                HTLS.Model = Instr.Model;
            }
            private void SetTestParams()
            {
                // 2^20 = 1,048,576 samples are taken in the single capture that feeds all six
                // channels.
                numMonitorPoints = (int)Math.Pow(2, 20);
                HTLS.ReportSectionHeader("Test Params");
                HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
            }
            private void SetTestLimits()
            {
                // Example for the 5 V entry: a mean of 4.95 V lies within 5 ± 0.1 V and passes,
                // while a standard deviation of 0.012 V (12 mV) is not below 1e-2 V (10 mV) and
                // fails the noise check.
                limits.Add((int)Status.Main_V15a, new double[] { 15, 5e-1, 1e-2 });     // 15V
                limits.Add((int)Status.Main_V5, new double[] { 5, 1e-1, 1e-2 });       // 5V
                limits.Add((int)Status.Main_Ref3_3, new double[] { 3.5, 1.5e-1, 1e-2 });     // 3.3V Ref
                limits.Add((int)Status.Main_V1_2, new double[] { 1.2, 1e-1, 1e-2 });       // 1.2V
                limits.Add((int)Status.Main_V3_3, new double[] { 3.3, 1.5e-1, 1e-2 });       // 3.3V
                limits.Add((int)Status.Main_Ref2_5, new double[] { 2.5, 2.0e-1, 1e-2 });    // 2.5V Ref
            }

            public void Run()
            {
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Main Board Test A1: Power Supply.");
                Env.Report.WriteLine("-");
                // Called before SetTestLimits, and both run outside the try; limits uses Add, so
                // each key may be added only once per instance.
                HTLS.SetupReport(ref outputFolder, "MainBoard", @"PowerSupply", "Main Board Power Supply");
                SetTestParams();
                SetTestLimits();
                List<int> monitorIndices = new List<int>();
                monitorIndices.Add((int)Status.Main_V15a);       // 15V
                monitorIndices.Add((int)Status.Main_V5);        // 5V
                monitorIndices.Add((int)Status.Main_Ref3_3);   // 3.3V Ref
                monitorIndices.Add((int)Status.Main_V1_2);           // 1.2V
                monitorIndices.Add((int)Status.Main_Ref2_5);        // 2.5V Ref
                monitorIndices.Add((int)Status.Main_V3_3);       // 3.3V

                try
                {
                    Env.Report.WriteLine("Running power supply test...");
                    HTLS.ReportSectionHeader("Power Supply Test");

                    // The buffer size and a decimation rate of 0 are set, and the input switch is
                    // moved to the monitor position, before the capture that uses them.
                    DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
                    DAQ.CalibBufferParams.DecimationRate = 0;
                    DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);

                    DAQMonitorData calibMonitorData = new DAQMonitorData();
                    DAQ.AcquireCalibration(calibMonitorData);
                    // byteCodes is assigned after acquisition and before OutputData and
                    // GetMonitorChannel, which then work on these six indices.
                    calibMonitorData.byteCodes = monitorIndices;
                    calibMonitorData.OutputData(outputFolder, true);

                    // The loop never uses this as a time; its reciprocal, 1 / 3.2e-6 = 312,500, is
                    // passed as the second PlotData argument.
                    double uSec = 3.2e-6;
                    HTLS.OpenSummaryCommentBlock();
                    foreach (int monitorIndex in monitorIndices)
                    {
                        double[] monitorData = calibMonitorData.GetMonitorChannel(monitorIndex);
                        double mean = Stats.Mean(monitorData);
                        double stdv = Stats.StdDev(monitorData);
                        double testMean = limits[monitorIndex][0];
                        double meanSpec = limits[monitorIndex][1];
                        double stdvSpec = limits[monitorIndex][2];
                        // The mean test uses the nominal and tolerance as a ± band, as the report
                        // line prints it. The noise test is a strict less-than, so a deviation
                        // equal to the limit fails.
                        bool meanTest = Stats.InRange(mean, testMean, meanSpec);
                        bool stdvTest = stdv < stdvSpec;
                        HTLS.ReportSubSectionHeader(Lex[monitorIndex].ParamName);
                        HTLS.WriteReportResult(string.Format("Pts: {0}", monitorData.Length));
                        HTLS.WriteReportResult(string.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]",
                            mean, testMean, meanSpec, meanTest ? "Pass" : "Fail"));
                        HTLS.WriteSummaryResult(string.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]",
                            Lex[monitorIndex].ParamName, mean, testMean, meanSpec, meanTest ? "Pass" : "Fail"));
                        // Standard deviation and its limit are scaled by 1e3 so that noise is
                        // shown in mV while the limits stay in volts.
                        HTLS.WriteReportResult(string.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]",
                            1e3 * stdv, 1e3 * stdvSpec, stdvTest ? "Pass" : "Fail"));
                        HTLS.WriteSummaryResult(string.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]",
                            Lex[monitorIndex].ParamName, 1e3 * stdv, 1e3 * stdvSpec, stdvTest ? "Pass" : "Fail"));
                        HTLS.PlotData(monitorData, 1 / uSec, 0, "", Lex[monitorIndex].ParamName, "volts");
                    }
                    HTLS.CloseSummaryCommentBlock();

                    // ScriptResult is read from HTLS.testPassed; the local meanTest and stdvTest
                    // flags only appear in the written lines.
                    if (HTLS.testPassed)
                        Env.ScriptResult = "Pass";
                    else
                        Env.ScriptResult = "Fail";
                }
                catch (Exception ex)
                {
                    // Any exception sets Fail, writes its message to the report, flags the helper
                    // and is rethrown; the finally block still closes the report.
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
