/*
 * Runs a laser drift test in which both lasers are switched between enabled and standby during
 * logging. Setup binds the lasers, status monitor and report helper. Run sets the collection time
 * from the test level and wraps AcquireData and ProcessData in the report's summary block.
 * AcquireData logs eight laser and TEC channels to a CSV under outputFolder while toggling the
 * lasers on a fixed schedule. ProcessData reads that CSV back and plots every non-timestamp column
 * into the report. Logging must be closed before the file is read.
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
        public class Lasers_A4_OnOffDrift
        {
            private ScriptEnvironment Env;
            private ScannerMgrClass ScannerMgr;
            private Instrument Instr;
            private RedLaserClass RL;
            private GreenLaserClass GL;
            private StatusMonitorClass SM;

            private HWTestLibSupport HTLS;

            private List<int> statusMonitors;
            private Dictionary<string, List<double>> LaserDriftData;
            private string outputFolder = "";
            /// <summary>
            /// Shared by logging and read-back, so the CSV opened by ProcessData is the one the
            /// status monitor just wrote.
            /// </summary>
            private string LaserDrift = "OnOffLaserDrift.csv";
            private Stopwatch SW;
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
            /// Level 1 gives 60 s, level 2 gives 900 s, and level 3 or any unlisted level gives
            /// 14,400 s; this total also sets the length of each on/off slice in AcquireData.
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
                // Called before the try block, so a failure in SetupReport or SetTestParams
                // propagates without a Fail result or CloseReport.
                HTLS.SetupReport(out outputFolder, "Lasers", @"OnOffDrift", "Lasers OnOffDrift Test");
                SetTestParams();

                HTLS.ReportSectionHeader("On-Off Lasers Drift Test");
                HTLS.WriteReportResult("");
                HTLS.ReportSubSectionHeader("Test Params");
                HTLS.WriteReportResult(string.Format("Data Collection Time: {0} sec", dataCollectionTime));
                try
                {
                    HTLS.OpenSummaryCommentBlock();
                    AcquireData();
                    ProcessData();
                    HTLS.CloseSummaryCommentBlock();

                    // ScriptResult follows HTLS.testPassed only; the drift values themselves are
                    // not tested here.
                    if (HTLS.testPassed)
                        Env.ScriptResult = "Pass";
                    else
                        Env.ScriptResult = "Fail";
                }
                catch (Exception ex)
                {
                    // Any exception marks the script Fail, is echoed to the report, sets
                    // ExceptionOccurred and is rethrown; the finally block still closes the
                    // report.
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
            private void AcquireData()
            {
                // Lasers Current or Status Monitor
                statusMonitors.Add((int)Status.RLCurrentLaserPower);    // Red Laser Power
                statusMonitors.Add((int)Status.GLCurrentLaserPower);    // Green Laser Power
                statusMonitors.Add((int)Status.LaserPowerCtlState);     // PowerControlState: 3= PLC_READY

                statusMonitors.Add((int)Status.RLCurrentTemp);          // Case Temp (C)
                statusMonitors.Add((int)Status.GLCurrentTemp);          // TEC Sink Temp (C)
                statusMonitors.Add((int)Status.LaserTECCtlState);       // 3= LaserTECCtlState.TEC_READY

                // Two TEC readings are logged in addition to the six power, temperature and state
                // channels logged by the plain drift test.
                statusMonitors.Add((int)Status.GLCurrentTECCurrent);    // TEC Current
                statusMonitors.Add((int)Status.GLCurrentTECVoltage);    // TEC Voltage

                // Unlike the plain drift test, there is no wait for the TEC or for variance
                // stability here, so logging starts right after the power is set.
                RL.Enable();
                GL.Enable();
                RL.SetPower();
                GL.SetPower();

                // Elapsed time starts from zero here; the on/off schedule below is computed from
                // it.
                SW.Reset();
                SW.Start();
                SM.Configure(statusMonitors, outputFolder + LaserDrift, 1);
                while (SW.Elapsed.TotalSeconds < dataCollectionTime)
                {
                    // Splits the run into ten equal slices and enables the lasers in even slices
                    // and puts them in standby in odd ones. With 60 s, each slice is 6 s: at 7 s
                    // elapsed, 10 × 7 / 60 = 1.16, which truncates to 1, an odd slice, so the
                    // lasers go to standby. Because the check runs once per sleep, a switch can
                    // happen up to one sleep after the slice boundary.
                    if ( (int)(10*SW.Elapsed.TotalSeconds/dataCollectionTime)%2 == 0)
                    {
                        RL.Enable();
                        GL.Enable();
                    }
                    else
                    {
                        RL.Standby();
                        GL.Standby();
                    }
                    Env.Report.WriteLine(String.Format("Laser Drift Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, dataCollectionTime));
                    Env.Sleep(5000);
                }
                // The log is closed before the lasers are put in standby and before ProcessData
                // opens the file.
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
                // Each column except TimeStamp with at least one value is plotted with the same
                // 10.0, 0 and "mW" arguments.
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
