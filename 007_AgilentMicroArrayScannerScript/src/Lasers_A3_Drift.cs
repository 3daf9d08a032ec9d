/*
 * Runs a timed laser power-stability test. Run writes the report headers and picks the collection
 * time from the test level. AcquireData then brings both lasers to a stable set power and has the
 * status monitor log six laser channels to a CSV while a stopwatch runs. ProcessData reads that
 * same CSV back, and PlotDriftData draws one report plot per logged column. Setup must be called
 * first, because it binds the laser, status monitor and report helper objects that every later
 * step uses. SetupReport fills outputFolder, which the logging and reading steps share.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Diagnostics;

namespace Agilent.MicroArrayScanner.Script
{
        public class Lasers_A3_Drift
        {
            private ScriptEnvironment Env;
            private ScannerMgrClass ScannerMgr;
            private Instrument Instr;
            private RedLaserClass RL;
            private GreenLaserClass GL;
            private StatusMonitorClass SM;

            private HWTestLibSupport HTLS;

            private List<int> statusMonitors;
            /// <summary>
            /// Column name to values, as read back from the drift CSV by ProcessData; it includes
            /// the TimeStamp column, which plotting skips.
            /// </summary>
            private Dictionary<string, List<double>> LaserDriftData;
            private string outputFolder = "";
            /// <summary>
            /// Appended to outputFolder both when logging starts and when the log is read back, so
            /// the written path and the read path always match.
            /// </summary>
            private string LaserDrift = "LaserDrift.csv";
            private Stopwatch SW;
            /// <summary>
            /// Collection length in seconds, set by SetTestParams and compared with the stopwatch
            /// in AcquireData.
            /// </summary>
            private int dataCollectionTime;

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
                Env = env;
                ScannerMgr = scannerMgr;
                Instr = ScannerMgr.Instrument;
                RL = Instr.RedLaser;
                GL = Instr.GreenLaser;
                SM = Instr.StatusMonitor;
                HTLS = new HWTestLibSupport(Instr.SerialNumber);
                HTLS.Make = Instr.Make;
                HTLS.Model = Instr.Model;

                statusMonitors = new List<int>();
                SW = new Stopwatch();
            }
            /// <summary>
            /// Maps Env.TestLevel to a run length: level 1 gives 60 s, level 2 gives 15 × 60 = 900
            /// s, and level 3 or any other value gives 240 × 60 = 14,400 s (four hours).
            /// </summary>
            private void SetTestParams()
            {
                switch (Env.TestLevel)
                {
                    case 1:
                        {
                            dataCollectionTime = 60;
                            break;
                        }
                    case 2:
                        {
                            dataCollectionTime = 15 * 60;
                            break;
                        }
                    case 3:
                        {
                            dataCollectionTime = 240 * 60;
                            break;
                        }
                    default:
                        {
                            dataCollectionTime = 240 * 60;
                            break;
                        }
                }
            }
            public void Run()
            {
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Lasers Test A3: Drift.");
                Env.Report.WriteLine("-");
                // SetupReport and the header writes sit before the try block, so an exception here
                // leaves Run without setting ScriptResult and without reaching CloseReport.
                HTLS.SetupReport(out outputFolder, "Lasers", @"Drift", "Lasers Drift Test");
                SetTestParams();

                HTLS.ReportSectionHeader("Lasers Drift Test");
                HTLS.WriteReportResult("");
                HTLS.ReportSubSectionHeader("Test Params");
                HTLS.WriteReportResult(string.Format("Data Collection Time: {0} sec", dataCollectionTime));
                try
                {
                    HTLS.OpenSummaryCommentBlock();
                    AcquireData();
                    ProcessData();
                    HTLS.CloseSummaryCommentBlock();

                    // The pass result comes only from HTLS.testPassed; this class compares no
                    // drift value against a limit.
                    if (HTLS.testPassed)
                        Env.ScriptResult = "Pass";
                    else
                        Env.ScriptResult = "Fail";
                }
                catch (Exception ex)
                {
                    // On any exception from acquisition or processing, the result is set to Fail,
                    // the message goes to the script report, the helper is flagged, and the
                    // exception is rethrown to the caller.
                    Env.ScriptResult = "Fail";
                    string exceptionMessage = string.Format("Exception Occurred: {0}", ex.Message);
                    Env.Report.WriteLine(exceptionMessage);
                    HTLS.ExceptionOccurred = true;
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the report is closed even when the
                    // exception is rethrown.
                    HTLS.CloseReport();
                }
            }
            /// <summary>
            /// The order matters here. The channel list is built, both lasers are enabled, the
            /// green laser waits for its TEC, both powers are set, and both lasers wait for stable
            /// variance before logging starts, so the logged drift begins from settled lasers.
            /// </summary>
            private void AcquireData()
            {
                // Lasers Current or Status Monitor
                statusMonitors.Add((int)Status.RLCurrentLaserPower);    // Red Laser Power
                statusMonitors.Add((int)Status.GLCurrentLaserPower);    // Green Laser Power
                statusMonitors.Add((int)Status.LaserPowerCtlState);     // PowerControlState: 3= PLC_READY

                statusMonitors.Add((int)Status.RLCurrentTemp);          // Case Temp (C)
                statusMonitors.Add((int)Status.GLCurrentTemp);          // TEC Sink Temp (C)
                statusMonitors.Add((int)Status.LaserTECCtlState);       // 3= LaserTECCtlState.TEC_READY

                RL.Enable();
                GL.Enable();
                GL.WaitForTEC();
                RL.SetPower();
                GL.SetPower();
                RL.WaitForVarianceStable();
                GL.WaitForVarianceStable();

                // The stopwatch is reset and started just before logging, so elapsed time counts
                // only the collection period and not the warm-up waits above.
                SW.Reset();
                SW.Start();
                // Starts status logging of the listed channels to outputFolder + LaserDrift; the
                // third argument 1 is passed as given.
                SM.Configure(statusMonitors, outputFolder + LaserDrift, 1);
                // Polls rather than blocks: each pass writes a progress line and then sleeps 5000,
                // so the loop can end up to one sleep after dataCollectionTime.
                while (SW.Elapsed.TotalSeconds < dataCollectionTime)
                {
                    Env.Report.WriteLine(String.Format("Laser Drift Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, dataCollectionTime));
                    Env.Sleep(5000);
                }
                // The log is closed before ProcessData reads the same file; the lasers are then
                // put in standby.
                SM.CloseLogFile();
                RL.Standby();
                GL.Standby();
            }

            private void ProcessData()
            {
                LaserDriftData = Stats.LoadCSV(outputFolder + LaserDrift);
                PlotDriftData(LaserDriftData);
            }
            // Plot the output in report file.
            public void PlotDriftData(Dictionary<string, List<double>> LaserDriftData)
            {
                HTLS.WriteLine(" ");
                HTLS.WriteLine(" ");
                HTLS.ReportSubSectionHeader("Data Plots");
                // Every column except TimeStamp gets a plot. Empty columns are skipped, so
                // PlotData never receives a zero-length array. The same 10.0, 0 and "mW" arguments
                // are passed for every column.
                foreach (string key in LaserDriftData.Keys)
                {
                    if (key != "TimeStamp")
                    {
                        List<double> data = LaserDriftData[key];
                        if (data.Count > 0)
                        {
                            HTLS.WriteLine(key);
                            HTLS.PlotData(data.ToArray(), 10.0, 0, "", key, "mW");
                            HTLS.WriteLine(" ");
                        }
                    }
                }
            }
        }
}
