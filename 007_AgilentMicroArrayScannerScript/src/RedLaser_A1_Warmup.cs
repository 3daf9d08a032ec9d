/*
 * Runs a two-phase red laser warm-up check and writes pass/fail results to the HTLS report and
 * summary. Setup binds the instrument objects and limits. Run first logs the status monitors to
 * LaserWarmup.csv before the laser is enabled, then reads that table back. Only if the last TEC-OK
 * entry is true does it enable the laser and log LaserPowerMonitor.csv. ProcessData then derives
 * the TEC ready time, the 30 s interval means and COVs, the time to reach the power threshold and
 * the settled power spread. It stores them in fields that Run reads for the verdict, and Setup
 * must be called before Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class RedLaser_A1_Warmup
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private RedLaserClass RL;
        private StatusMonitorClass SM;
        private HWTestLibSupport HTLS;
        private Stopwatch SW;
        /// <summary>
        /// Set by ProcessPowerIntervalData from the TimeStamp column at the first sample that
        /// reaches PowerMinimumThreshold of the calibrated power; Run compares it in seconds
        /// against TimeToPowerUp * 60.
        /// </summary>
        private double timeToReach95PercentPowerLevel;
        /// <summary>
        /// Standard deviation of external power from the threshold sample onward, expressed as a
        /// percent of CalibratedLaserPower.
        /// </summary>
        private double powerStdDev;
        private double CalibratedLaserPower;
        /// <summary>
        /// Seconds from the first TEC log row to the first row whose TEC-OK value parses as true;
        /// stays 0.0 if either column is missing.
        /// </summary>
        private double RedLaserWarmupInterval;

        private string outputFolder = "";
        private string LaserWarmup = "LaserWarmup.csv";
        private string LaserPowerMonitor = "LaserPowerMonitor.csv";

        /// <summary>
        /// TEC log read back as text in Run and reused by ProcessData, so it must be loaded before
        /// ProcessData runs.
        /// </summary>
        private Dictionary<string, List<string>> TECData;

        // Set Test Parameters
        private int warmupDuration = 2 * 60;                        // Seconds
        private int powerMonitorDuration = 5 * 60;                  // Seconds

        // Statistical Analysis Parameters
        private List<int> statusMonitors;

        /// <summary>
        /// Fraction of CalibratedLaserPower the external power must reach; with 0.8 and a
        /// calibrated power of 10, the threshold is 8.
        /// </summary>
        private double PowerMinimumThreshold;
        private double TimeToPowerUp;
        private double PowerStdDevLimit;

        // Data Monitors
        private List<double> TimeIndexes;
        /// <summary>
        /// Columns taken from the power log by ProcessWarmupIntervalData; all three are indexed
        /// alike, one entry per logged row.
        /// </summary>
        private List<double> RedLaserPowerMonitorEx;
        private List<double> RedLaserPowerMonitorIn;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)  
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            RL = Instr.RedLaser;
            SM = Instr.StatusMonitor;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            SW = new Stopwatch();
            statusMonitors = new List<int>();
            // Read once here and used both as the threshold base and as the denominator of
            // powerStdDev.
            CalibratedLaserPower = ((Lasers)Instr.RedLaser).LaserParams.CalibratedPower;

            PowerMinimumThreshold = 0.8;
            TimeToPowerUp = 2.0;            // min
            PowerStdDevLimit = 2.0;         // %
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test A1: Warmup.");
            Env.Report.WriteLine("-");
            // SetupReport fills outputFolder, which every later file path is built from, so it
            // must run before any logging.
            HTLS.SetupReport(ref outputFolder, "RedLaser", "Warmup", "Red Laser Warmup Test");
            HTLS.WriteReportResult("");                
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Warmup Duration: {0} sec", warmupDuration));
            HTLS.WriteReportResult(string.Format("Power Monitor Duration: {0} sec", powerMonitorDuration));

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            try
            {
                statusMonitors.Add(0x04030442);  // 67306562    - SubSysIDType.SubSys_Laser - SubSysIdType.Laser_LaserId0 - (Byte)SubSysIDType.Laser_PowerExternalPowerMw
                statusMonitors.Add(0x04030443);  // 67306563    - SubSysIDType.SubSys_Laser - SubSysIdType.Laser_LaserId0 - (Byte)SubSysIDType.Laser_PowerTecTemperatureOk
                statusMonitors.Add(0x04030481);  // 67306625    - SubSysIDType.SubSys_Laser - SubSysIdType.Laser_LaserId0 - (Byte)SubSysIDType.Laser_PowerStatus

                HTLS.OpenSummaryCommentBlock();

                // The warm-up log is written first; TECData can only be loaded after AcquireTec
                // closes that log file.
                AcquireTec();
                if (!Env.StopRequested)
                {
                    // Wait for TEC to Warmup
                    TECData = Stats.LoadCSVTable(outputFolder + LaserWarmup);
                    // Only a true final TEC-OK entry lets the laser be enabled; a false,
                    // unparsable or missing value leads to the TEC failure branch.
                    if(IsTecOK(TECData) == true)
                    {
                        AcquireData();
                        if (!Env.StopRequested)
                        {
                            // ProcessData runs before the verdict lines because it sets
                            // timeToReach95PercentPowerLevel and powerStdDev.
                            ProcessData();

                            HTLS.WriteLine(" ");
                            HTLS.WriteLine(" ");
                            // Pass requires the time strictly below TimeToPowerUp minutes; with
                            // the 2.0 limit, 119.5 s passes and 120 s fails.
                            HTLS.WriteReportResult(string.Format("{0} {1:F2} {2} [<{3} min][{4}]", "Time To Calibrated Power:", timeToReach95PercentPowerLevel, @"sec", TimeToPowerUp, (timeToReach95PercentPowerLevel < (TimeToPowerUp * 60.0)) ? "Pass" : "Fail"));
                            HTLS.WriteSummaryResult(string.Format("{0} {1} {2} [<{3} min][{4}]", "Red_Time_To_Calibrated_Power:", timeToReach95PercentPowerLevel, @"sec", TimeToPowerUp, (timeToReach95PercentPowerLevel < (TimeToPowerUp * 60.0)) ? "Pass" : "Fail"));
                            // powerStdDev must be strictly below PowerStdDevLimit, both in
                            // percent.
                            HTLS.WriteReportResult(string.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Power StdDev:", powerStdDev, @"%", PowerStdDevLimit, (powerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
                            HTLS.WriteSummaryResult(string.Format("{0} {1:F3} {2} [<{3} %][{4}]",  "Red_Power_StdDev:", powerStdDev, @"%", PowerStdDevLimit, (powerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
                            HTLS.WriteLine(" ");
                            HTLS.InsertLink(LaserPowerMonitor, "[Laser Power Monitor Plot]");
                        }
                    }
                    else
                    {
                        Env.Report.WriteLine(" ");
                        Env.Report.WriteLine(string.Format("The TEC failed to warm up. Aborting Warmup Test."));
                        Env.Report.WriteLine(" ");
                        HTLS.WriteReportResult(string.Format("{0}: {1} [{2}]", "TEC_Warmup", "Fail", "Fail"));
                        HTLS.WriteSummaryResult(string.Format("{0}: {1} [{2}]", "TEC_Warmup", "Fail", "Fail"));
                    }
                }
                // Reached on every path without an exception, including a stop request or a TEC
                // failure, so the summary block is always closed there.
                HTLS.CloseSummaryCommentBlock();

                // testPassed decides the result only when no stop was requested; a stop overrides
                // it with Aborted.
                if(Env.StopRequested == false)
                    Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
                else                                                                    // User stopped the test before completion.
                {
                    Env.Report.WriteLine("Red Laser Warmup Test aborted by user."); 
                    Env.ScriptResult = "Aborted";
                    HWTestLibSupport.TestAborted = true;
                }
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string buffer = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(buffer);
                HTLS.ExceptionOccurred = true;
                // Rethrows after the result and exception flag are set; finally still closes the
                // report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }

        }

        /// <summary>
        /// Logs the status monitors to LaserWarmup.csv for warmupDuration seconds, polling every 5
        /// s so the elapsed time is reported and a stop request ends the wait early. Because the
        /// check happens before each 5 s sleep, logging can run a few seconds past the duration.
        /// The log is closed afterwards so Run can read the file.
        /// </summary>
        public void AcquireTec()
        {
            SM.Configure(statusMonitors, outputFolder + LaserWarmup, 1);
            SW.Reset();
            SW.Start();
            while (SW.Elapsed.TotalSeconds < warmupDuration)
            {
                Env.Report.WriteLine(string.Format("Warmup Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, warmupDuration));
                Env.Sleep(5000);
                if (Env.StopRequested) break;
            }
            SM.CloseLogFile();
        }

        /// <summary>
        /// Enables the laser and applies its power setting before restarting the stopwatch and
        /// opening the second log, so the timed window starts once the power command has been
        /// issued. It waits powerMonitorDuration seconds with the same 5 s polling as AcquireTec,
        /// then closes the log and puts the laser in standby even when a stop cut the wait short.
        /// </summary>
        public void AcquireData()
        {
            ((Lasers)RL).Enable();
            ((Lasers)RL).SetPower();
            SW.Reset();
            SW.Start();
            SM.Configure(statusMonitors, outputFolder + LaserPowerMonitor, 1);
            while (SW.Elapsed.TotalSeconds < powerMonitorDuration)
            {
                Env.Report.WriteLine(string.Format("Power Monitor Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, powerMonitorDuration));
                Env.Sleep(5000);
                if (Env.StopRequested) break;
            }
            SM.CloseLogFile();
            ((Lasers)RL).Standby();
        }

        /// <summary>
        /// Plots the power log, loads it numerically and runs three analyses. The TEC pass uses
        /// TECData from Run, the interval pass fills the mean and COV lists that
        /// ReportIntervalStatistics prints, and the power pass sets the values Run judges.
        /// </summary>
        public void ProcessData()
        {
            SM.PlotSMLog(new int[] { 2, 3 }, new double[] { 1000.0, 1000.0 }, @"Laser Power (mW)", false, false);
            Dictionary<string, List<double>> PowerMonitorData = Stats.LoadCSV(outputFolder + LaserPowerMonitor);

            ProcessTECIntervalData(TECData);
            ProcessWarmupIntervalData(PowerMonitorData);
            ProcessPowerIntervalData(PowerMonitorData);

            HTLS.ReportSubSectionHeader("TEC Warmup Elapsed Time");
            HTLS.WriteLine(string.Format("Red Laser TEC Ready Elapsed Time:  {0:F2} sec", RedLaserWarmupInterval));
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            HTLS.ReportSectionHeader("Power Analysis Data (30 Second Intervals)");
            HTLS.ReportSubSectionHeader("Red Laser InternalPower Mean & COV");
            ReportIntervalStatistics(RedLaserIntervalPowerIn, RedLaserIntervalCovIn);
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Red Laser ExternalPower Mean & COV");
            ReportIntervalStatistics(RedLaserIntervalPowerEx, RedLaserIntervalCovEx);
        }

        /// <summary>
        /// Returns the parsed final entry of the TEC-OK column, so an earlier true does not count,
        /// only the state at the end of the warm-up log. A missing column or text that
        /// Boolean.TryParse rejects gives false.
        /// </summary>
        public bool IsTecOK(Dictionary<string, List<string>> Data)
        {
            bool retVal = false;
            bool boolVal = false;
            foreach (string key in Data.Keys)
            {
                if (key == @"Laser.RedLaser.Power.TECTemperatureOK")
                {
                    List<string> v = Data[key];
                    Boolean.TryParse(v[v.Count - 1], out boolVal);
                    retVal = boolVal;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Prints one line per interval, labelling entry i as 30*i to 30*i+30 s from its position
        /// rather than from logged times. Means are scaled by 1000 to mW and COVs by 100 to
        /// percent, so 0.0105 and 0.002 print as 10.50 mW and 0.200 %. mean and cov must have the
        /// same count.
        /// </summary>
        public void ReportIntervalStatistics(List<double> mean, List<double> cov)
        {
            int inc = 0;
            for (int i = 0; i < mean.Count; i++)
            {
                string buffer = string.Format("{0} - {1}:&nbsp;&nbsp;&nbsp;&nbsp;Mean: {2:F2} mW&nbsp;&nbsp;COV: {3:F3} %", inc, (inc + 30), mean[i] * 1000.0, cov[i] * 100.0);
                HTLS.WriteLine(buffer);
                inc += 30;
            }
        }
        // Statistical Analysis in 30 second intervals
        private List<int> IntervalStart = new List<int>();
        /// <summary>
        /// Row index bounds of each 30 s interval, filled by ProcessWarmupIntervalData and consumed
        /// pairwise by PopulateRanges.
        /// </summary>
        private List<int> IntervalEnd = new List<int>();

        // Determine the Time of Transition from Not OK to TEC temperature OK
        public void ProcessTECIntervalData(Dictionary<string, List<string>> tecData)
        {
            // Start is the first logged timestamp and end the first one whose TEC-OK value parses
            // as true; both must parse as numbers, and a side that does not parse stays 0.0.
            string start, end;
            double startFloat, endFloat;
            List<string> time = null;
            List<string> ok = null;
            start = end = string.Empty;
            startFloat = endFloat = this.RedLaserWarmupInterval = 0.0;

            foreach (string key in tecData.Keys)
            {
                if (key.CompareTo("TimeStamp") == 0)
                    time = tecData[key];
                if (key.CompareTo("Laser.RedLaser.Power.TECTemperatureOK") == 0)
                    ok = tecData[key];
            }
            // If the logged columns are missing, RedLaserWarmupInterval is not calculated (hence remains at its initialized value)
            if (time != null && ok != null)
            {
                // initial time ldg - start monitoring
                start = time[0];
                // The loop stops at the first true value, so later drops back to false are
                // ignored; rows that are neither true nor false are skipped.
                for (int i = 0; i < ok.Count; i++)
                {
                    bool b;
                    if (Boolean.TryParse(ok[i], out b))
                    {
                        // TEC start or transition to OK
                        if (b)
                        {
                            end = time[i];
                            break;
                        }
                    }
                }
                double tmp;
                if (double.TryParse(start, out tmp))
                {
                    startFloat = tmp;
                }
                if (double.TryParse(end, out tmp))
                {
                    endFloat = tmp;
                }
                // With a first timestamp of 3.0 and the first true row at 45.0, the interval is
                // 42.0 seconds.
                this.RedLaserWarmupInterval = endFloat - startFloat;
            }
        }

        /// <summary>
        /// Per-interval results, one entry per IntervalStart entry; Ex lists come from
        /// ExternalPower, In lists from InternalPower.
        /// </summary>
        List<double> RedLaserIntervalPowerEx = new List<double>();
        List<double> RedLaserIntervalCovEx = new List<double>();
        List<double> RedLaserIntervalPowerIn = new List<double>();
        List<double> RedLaserIntervalCovIn = new List<double>();

        /// <summary>
        /// Splits the power log into 30 s slices by row index and fills the per-interval mean and
        /// COV lists. A boundary is recorded at the first row whose timestamp reaches 30, 60, 90
        /// and so on; that row ends one slice and the next row starts the following one.
        /// </summary>
        public void ProcessWarmupIntervalData(Dictionary<string, List<double>> warmupData)
        {
            List<List<double>> dataRedLaserEx  = new List<List<double>>();
            List<List<double>> dataRedLaserIn = new List<List<double>>();

            foreach (string key in warmupData.Keys)
            {
                if (key.CompareTo("TimeStamp") == 0)
                    TimeIndexes = warmupData[key];
                if (key.CompareTo("Laser.RedLaser.Power.ExternalPower") == 0)
                    RedLaserPowerMonitorEx = warmupData[key];
                if (key.CompareTo("Laser.RedLaser.Power.InternalPower") == 0)
                    RedLaserPowerMonitorIn = warmupData[key];
            }
            //Compute 30 second intervals
            double intervalBegin = 30.0;                    // seconds
            // The first slice always starts at row 0.
            IntervalStart.Add(0);
            // With one row per second and timestamps 0 to 65, rows 30 and 60 close slices and rows
            // 31 and 61 open the next, giving starts 0, 31, 61 and ends 30, 60.
            for (int i = 0; i < TimeIndexes.Count; i++)
            {
                // Record Transition
                if (((TimeIndexes[i]) / intervalBegin) >= 1.0)
                {
                    IntervalEnd.Add(i);
                    // No new start is added on the last row, so no slice starts past the data.
                    if (i < (TimeIndexes.Count - 1))
                        IntervalStart.Add(i + 1);
                    intervalBegin += 30.0;
                }
            }
            // An open final slice is closed at the last row; in the 0 to 65 example the ends
            // become 30, 60, 65.
            if (IntervalEnd.Count < IntervalStart.Count)
                IntervalEnd.Add(TimeIndexes.Count - 1);
            // PopulateRanges takes end minus start rows from each start, so the row at each end
            // index is not included: the example yields slices of 30, 29 and 4 rows.
            PopulateRanges(IntervalStart, IntervalEnd, RedLaserPowerMonitorEx, dataRedLaserEx);
            PopulateRanges(IntervalStart, IntervalEnd, RedLaserPowerMonitorIn, dataRedLaserIn);
            
            PopulateMeanValues(RedLaserIntervalPowerEx, dataRedLaserEx);
            PopulateCovValues(RedLaserIntervalCovEx, dataRedLaserEx);

            PopulateMeanValues(RedLaserIntervalPowerIn, dataRedLaserIn);
            PopulateCovValues(RedLaserIntervalCovIn, dataRedLaserIn);
        }

        /// <summary>
        /// Finds the first external-power sample at or above PowerMinimumThreshold times
        /// CalibratedLaserPower, records its timestamp and measures the spread of power from that
        /// sample to the end. Columns are matched by substring, so every column whose name contains
        /// TimeStamp or ExternalPower is appended to the same list.
        /// </summary>
        public void ProcessPowerIntervalData(Dictionary<string, List<double>> PowerMonitorData)
        {
            int index = 0;
            powerStdDev = 0.0;

            List<double> Time = new List<double>();
            List<double> ExternalPowerV = new List<double>();
            List<double> StdDevCalibReady = new List<double>();

            #region Read in the Data Arrays
            foreach (string key in PowerMonitorData.Keys)
            {
                if (key.Contains("TimeStamp"))
                {
                    Time.AddRange(PowerMonitorData[key]);
                }
                else if (key.Contains("ExternalPower"))
                {
                    ExternalPowerV.AddRange(PowerMonitorData[key]);
                }
            }

            #endregion

            #region Compute Time to Reach Calibrated Power and Std Dev
            // Compute when the external laser power reaches a given threshold
            for (index = 0; index < ExternalPowerV.Count; index++)
            {
                if (ExternalPowerV[index] >= (CalibratedLaserPower * PowerMinimumThreshold))
                    break;
            }
            // If we did not reach a power level then set to max
            if (index == ExternalPowerV.Count)
                index = index - 1;
            timeToReach95PercentPowerLevel = Time[index];
            // Example: with a calibrated power of 10, a threshold of 8 first met at row 25 of 300
            // leaves 275 samples, and a standard deviation of 0.05 gives 0.5 %. With two or fewer
            // samples the whole series is used instead.
            StdDevCalibReady.AddRange(ExternalPowerV.GetRange(index, (ExternalPowerV.Count - index)));

            // Compute the standard deviation in power once the threshold level is achieved
            if (StdDevCalibReady.Count > 2)
                powerStdDev = Stats.StdDev(StdDevCalibReady.ToArray()) / CalibratedLaserPower * 100.0;
            else
                powerStdDev = Stats.StdDev(ExternalPowerV.ToArray()) / CalibratedLaserPower * 100.0;
            #endregion
        }

        /// <summary>
        /// Copies src from start[i] up to end[i]-1 into a new list per interval; start and end must
        /// be aligned and in range, and end equal to start gives an empty slice.
        /// </summary>
        public void PopulateRanges(List<int> start, List<int> end, List<double> src, List<List<double>> dst)
        {
            for (int i = 0; i < start.Count; i++)
            {
                dst.Add(new List<double>());
                dst[i].AddRange(src.GetRange(start[i], (end[i] - start[i])));
            }
        }

        /// <summary>
        /// Appends one mean per slice in slice order, so results add to whatever dst already holds.
        /// </summary>
        public void PopulateMeanValues(List<double> dst, List<List<double>> srcData)
        {
            for (int i = 0; i < srcData.Count; i++)
            {
                double temp = Stats.Mean(srcData[i]);
                dst.Add(temp);
            }
        }

        /// <summary>
        /// Same shape as PopulateMeanValues, using Stats.COV per slice.
        /// </summary>
        public void PopulateCovValues(List<double> dst, List<List<double>> srcData)
        {
            for (int i = 0; i < srcData.Count; i++)
            {
                double temp = Stats.COV(srcData[i]);
                dst.Add(temp);
            }
        }
    }
}
