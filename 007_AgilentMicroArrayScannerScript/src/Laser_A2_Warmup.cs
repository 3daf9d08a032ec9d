/*
 * Runs a warm-up test on a scanner's red and green lasers and writes pass/fail results to a
 * report. Run first logs status monitors to a CSV for a fixed time. It then checks the last logged
 * row, and only if both lasers' TEC temperature flags are true does it turn both lasers on, log a
 * second CSV, and analyze red and then green. For each color, the analysis finds when the TEC
 * first reported ready and splits the power log into 30-second windows for mean and COV. It also
 * finds when external power first reached 95% of calibrated power and how much it varied
 * afterward. Setup must run before Run, because it wires the hardware objects and sets the limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Script object driven by a harness: Setup stores the hardware handles and limits, then Run
    /// performs the whole test. Intermediate results live in fields so the acquisition, processing
    /// and reporting methods can share them.
    /// </summary>
    public class Laser_A2_Warmup
    {
        /// <summary>
        /// Passed by ref to HTLS.SetupReport, which may fill it in; every log and plot path is this
        /// string followed by one of the file names below.
        /// </summary>
        private string outputFolder = @"";
        /// <summary>
        /// CSV written during the TEC wait, then reloaded into TECData.
        /// </summary>
        private string LaserWarmup = "LaserWarmup.csv";
        /// <summary>
        /// CSV written while both lasers are on; it is the source for all power analysis and is
        /// copied once per plot.
        /// </summary>
        private string LaserPowerMonitor = "LaserPowerMonitor.csv";
        private string RedLaserPowerMonitor = "RedLaserPowerMonitor.csv";
        private string RedLaserPhotoDiodePowerMonitor = "RedLaserPhotoDiodePowerMonitor.csv";
        private string GreenLaserPowerMonitor = "GreenLaserPowerMonitor.csv";
        private string GreenLaserPhotoDiodePowerMonitor = "GreenLaserPhotoDiodePowerMonitor.csv";

        //  Warmup is the amount of time in seconds to monitor the TEC state and warm up the laser.
        private int warmupDuration = 5;
        /// <summary>
        /// Seconds the lasers stay on while the power log is written.
        /// </summary>
        private int powerMonitorDuration = 5;

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        /// <summary>
        /// RL, GL and SM are taken from the instrument in Setup and stay null until then.
        /// </summary>
        private RedLaserClass RL = null;
        private GreenLaserClass GL = null;
        private StatusMonitorClass SM = null;
        private HWTestLibSupport HTLS = null;
        private Stopwatch SW = null; // Stop watch measures elapsed time.

        /// <summary>
        /// Timestamp of the first sample at or above 95% of calibrated power; it is compared
        /// against 60 times TimeToPowerUp.
        /// </summary>
        private double RedtimeToReach95PercentPowerLevel;
        private double GreentimeToReach95PercentPowerLevel;
        /// <summary>
        /// Standard deviation of external power from the 95% point on, as a percent of calibrated
        /// power.
        /// </summary>
        private double RedpowerStdDev;
        private double GreenpowerStdDev;
        /// <summary>
        /// Read from the laser parameters in Setup; the reference for both the 95% threshold and
        /// the percent standard deviation.
        /// </summary>
        private double RedCalibratedLaserPower;
        private double GreenCalibratedLaserPower;

        //  This value is the time at the first report instance that the TEC temp is OK.
        //  Note: It is possible for the TEC ready bit to turn off anytime after that.
        private double RedLaserWarmupInterval;
        private double GreenLaserWarmupInterval;

        /// <summary>
        /// Loaded from LaserWarmup in Run and shared by IsTecOK and both TEC interval methods; keys
        /// are CSV column names, values are that column's cells as text.
        /// </summary>
        private Dictionary<string, List<string>> TECData;
        /// <summary>
        /// Status monitor IDs passed to SM.Configure for both the TEC log and the power log.
        /// </summary>
        private List<int> statusMonitors = null;

        /// <summary>
        /// Fraction of calibrated power that counts as powered up.
        /// </summary>
        private double PowerMinimumThreshold;
        private double TimeToPowerUp;
        private double PowerStdDevLimit;

        /// <summary>
        /// Start and end sample indexes of each 30-second window; both WarmupIntervalData methods
        /// clear and rebuild them, so the green pass overwrites the red indexes.
        /// </summary>
        private List<int> IntervalStart = new List<int>();
        private List<int> IntervalEnd = new List<int>();

        /// <summary>
        /// Time column of the power log, set by whichever WarmupIntervalData method ran last.
        /// </summary>
        List<double> TimeIndexes;
        List<double> RedLaserPower;
        List<double> RedPowerMonitor;

        /// <summary>
        /// Per-window mean and COV of red external power, one entry appended per window.
        /// </summary>
        private List<double> RedLaserIntervalPower = new List<double>();
        private List<double> RedLaserIntervalCov = new List<double>();

        /// <summary>
        /// Per-window mean and COV of the red photodiode monitor column.
        /// </summary>
        private List<double> RedMonitorIntervalPower = new List<double>();
        private List<double> RedMonitorIntervalCov = new List<double>();

        List<double> GreenLaserPower;
        List<double> GreenPowerMonitor;

        /// <summary>
        /// Green counterparts of the red window lists.
        /// </summary>
        private List<double> GreenLaserIntervalPower = new List<double>();
        private List<double> GreenLaserIntervalCov = new List<double>();

        private List<double> GreenMonitorIntervalPower = new List<double>();
        private List<double> GreenMonitorIntervalCov = new List<double>();

        /// <summary>
        /// This method is called from the HDW script harness during initialization
        /// </summary>
        /// <param name="env"></param>
        /// <param name="scannerMgr"></param>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            // Every other method relies on these handles, so Setup must run before Run.
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            RL = Instr.RedLaser;
            GL = Instr.GreenLaser;
            SM = Instr.StatusMonitor;
            // HTLS writes the report and holds testPassed; a new one is created on each Setup
            // call.
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            SW = new Stopwatch();
            statusMonitors = new List<int>();

            RedCalibratedLaserPower = Instr.RedLaser.LaserParams.CalibratedPower;
            GreenCalibratedLaserPower = Instr.GreenLaser.LaserParams.CalibratedPower;

            PowerMinimumThreshold = 0.95;  // 95% Power is adequate.
            // Minutes; the result lines compare seconds against 60 * TimeToPowerUp, which is 240
            // s.
            TimeToPowerUp = 4;  
            PowerStdDevLimit = 2.0; // Percent Standard deviation
        }

        /// <summary>
        /// Entry point after Setup: writes the report header, acquires the TEC log, gates on the
        /// TEC flags, then acquires and analyzes power.
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Laser Test A1: Warmup.");
            Env.Report.WriteLine("-");

            // SetupReport can change outputFolder through ref, so it must run before any path is
            // built below.
            HTLS.SetupReport(ref outputFolder, "Laser", "Warmup", "Laser Warmup Test");
            HTLS.WriteReportResult("");
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Warmup Duration: {0} sec", warmupDuration));
            HTLS.WriteReportResult(string.Format("Power Monitor Duration: {0} sec", powerMonitorDuration));
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            try
            {
                // Status Monitors we will query.
                statusMonitors.Add(0x04030442);
                // These IDs are appended on each call to Run; SM.Configure gets the same list for
                // both logs.
                statusMonitors.Add(0x7F850285);
                statusMonitors.Add(0x04030481);
                statusMonitors.Add(0x04020442);
                statusMonitors.Add(0x7F850284);
                statusMonitors.Add(0x04020481);

                // Summary results written below fall inside this block until
                // CloseSummaryCommentBlock.
                HTLS.OpenSummaryCommentBlock();

                //  TEC monitor 
                AcquireTec();

                //  Power Monitor - Only if the TEC is OK!
                TECData = Stats.LoadCSVTable(outputFolder + LaserWarmup);
                // Power is acquired only when the last logged row shows both TEC flags true;
                // otherwise a TEC failure is written and the lasers are never enabled.
                if (IsTecOK(TECData))  
                {  
                    // Red is processed before green; both read the same power log, and each
                    // refills the shared window index lists.
                    AcquireData();

                    Env.Report.WriteLine("Start to analyze red");
                    ProcessRedData();

                    Env.Report.WriteLine("Start to analyze green");
                    ProcessGreenData();
                }
                else
                {
                    Env.Report.WriteLine(" ");
                    Env.Report.WriteLine(String.Format("The TEC failed to warm up. Aborting Warmup Test."));
                    Env.Report.WriteLine(" ");

                    HTLS.WriteReportResult(String.Format("{0}: {1} [{2}]", "TEC_Warmup", "Fail", "Fail"));
                    HTLS.WriteSummaryResult(String.Format("{0}: {1} [{2}]", "TEC_Warmup", "Fail", "Fail"));
                }
                HTLS.CloseSummaryCommentBlock();
                // The script result follows HTLS.testPassed rather than any flag kept in this
                // class.
                Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                // On any exception the result is Fail, the flag is set on HTLS, and the exception
                // is rethrown to the harness after finally closes the report.
                Env.ScriptResult = "Fail";
                string text = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(text);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the report is closed in each
                // case.
                HTLS.CloseReport();
            }
        }

        // Monitor the warmup for the TEC. Requires waiting at least 2 minutes or so per cycle.
        public void AcquireTec()
        {
            // The status monitor writes the listed monitors to LaserWarmup between Configure and
            // CloseLogFile; the loop below only waits and reports progress.
            SM.Configure(statusMonitors, outputFolder + LaserWarmup, 1);

            SW.Reset();
            SW.Start();

            // Elapsed time is checked before each sleep, so the wait can run up to one Env.Sleep
            // call past warmupDuration.
            while (SW.Elapsed.TotalSeconds < warmupDuration)
            {
                Env.Report.WriteLine(string.Format("Warmup Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, warmupDuration));
                Env.Sleep(5000);
            }

            // The log must be closed here because Run reloads it with Stats.LoadCSVTable right
            // after.
            SM.CloseLogFile();
        }

        // Collect the power monitor data for the red and green lasers into one log file.
        public void AcquireData()
        {
            // Both lasers are enabled and set to power before logging is configured, so the first
            // logged rows already follow the turn-on.
            RL.Enable();
            RL.SetPower();

            GL.Enable();
            GL.SetPower();

            // Reset is needed because AcquireTec left the stopwatch running.
            SW.Reset();
            SW.Start();
            SM.Configure(statusMonitors, outputFolder + LaserPowerMonitor, 1);

            while (SW.Elapsed.TotalSeconds < powerMonitorDuration)
            {
                Env.Report.WriteLine(string.Format("Power Monitor Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, powerMonitorDuration));
                Env.Sleep(5000);
            }

            SM.CloseLogFile();

            // Lasers return to standby after the log is closed; they are on only for the
            // power-monitor window.
            RL.Standby();
            GL.Standby();
        }


        /// <summary>
        /// Plots the red columns, runs the three red analyses, then writes the red report section
        /// and its two pass/fail results.
        /// </summary>
        public void ProcessRedData()
        {
            Env.Report.WriteLine("ProcessRedData");

            // Make red power monitor chart in this sequence.

            Env.Report.WriteLine("Begin: Plot Red Laser Power Monitor");
            // File.Copy without an overwrite flag throws IOException if the destination exists, so
            // the output folder must not already hold these plot files. The original log stays
            // untouched as the analysis source.
            File.Copy(outputFolder + LaserPowerMonitor, outputFolder + RedLaserPowerMonitor);
            SM.AlternatePlotFileSource(outputFolder + RedLaserPowerMonitor,
                                       new int[] { 3, 4 },
                                       new double[] { 1.00, 1.00 },
                                       "Laser Power mW", false, false);

            Env.Report.WriteLine("End: Plot Red Laser Power Monitor");


            Env.Report.WriteLine("Begin: Plot Red Laser PhotoDiode Power Monitor");
            File.Copy(outputFolder + LaserPowerMonitor, outputFolder + RedLaserPhotoDiodePowerMonitor);
            SM.AlternatePlotFileSource(outputFolder + RedLaserPhotoDiodePowerMonitor,
                                       new int[] { 2, 3 },
                                       new double[] { 1.00, 1.00 },
                                       "Laser Power mW", false, false);

            Env.Report.WriteLine("End: Plot Red Laser PhotoDiode Power Monitor");

            // Conditional reporting requires values visible to the text and the methods.

            // Get the red payload and red laser internal power monitor data.
            Dictionary<string, List<double>> PowerMonitorData = Stats.LoadCSV(outputFolder + LaserPowerMonitor);

            // Get step function from TEC Temp OK - Red.
            ProcessRedTECIntervalData(TECData);

            // Fills TimeIndexes, the shared window indexes and the red window mean and COV lists
            // used by the report lines below.
            ProcessRedWarmupIntervalData(PowerMonitorData);

            // Pick time at first report exceeding 95% of calibrated power level.
            ProcessRedPowerIntervalData(PowerMonitorData);

            // Time to power monitor plot
            HTLS.ReportSubSectionHeader("TEC Warmup Elapsed Time");
            // RedLaserWarmupInterval was set by ProcessRedTECIntervalData just above.
            HTLS.WriteLine(string.Format("Red Laser TEC Ready Elapsed Time:  {0:F2} sec", RedLaserWarmupInterval));
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            HTLS.ReportSectionHeader("Red Power Analysis Data (30 Second Intervals)");
            HTLS.ReportSubSectionHeader("Red Laser Power Mean & COV");
            ReportIntervalStatistics(RedMonitorIntervalPower, RedMonitorIntervalCov);
            HTLS.WriteLine(" ");

            HTLS.ReportSubSectionHeader("Red Monitor Photo Diode Mean & COV");
            ReportIntervalStatistics(RedLaserIntervalPower, RedLaserIntervalCov);
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            // Display Red Laser Plots
            HTLS.InsertLink(RedLaserPowerMonitor, "[Red Laser Power Monitor Plot]");
            HTLS.InsertLink(RedLaserPhotoDiodePowerMonitor, "[Red Laser Photo Diode Monitor Plot]");
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            // Passes when the 95% timestamp is below 60 * TimeToPowerUp seconds; with 4 minutes,
            // 180 s passes and 240 s fails. If power never reached 95%, this is the last sample's
            // timestamp.
            HTLS.WriteReportResult(String.Format("{0} {1} {2} [<{3} min][{4}]", "Red Time To Calibrated Power:", RedtimeToReach95PercentPowerLevel, "sec", TimeToPowerUp, (RedtimeToReach95PercentPowerLevel < 60 * TimeToPowerUp) ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0} {1} {2} [<{3} min][{4}]", "Red_Time_To_Calibrated_Power:", RedtimeToReach95PercentPowerLevel, "sec", TimeToPowerUp, (RedtimeToReach95PercentPowerLevel < 60 * TimeToPowerUp) ? "Pass" : "Fail"));

            // Passes only when strictly below the limit. For example, 0.3 mW on 20 mW calibrated
            // is 1.5 % and passes.
            HTLS.WriteReportResult(String.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Red Power StdDev:", RedpowerStdDev, "%", PowerStdDevLimit, (RedpowerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Red_Power_StdDev:", RedpowerStdDev, "%", PowerStdDevLimit, (RedpowerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
            HTLS.WriteLine(" ");


            // Done Red.
        }

        /// <summary>
        /// Same sequence as ProcessRedData for the green columns, including the File.Copy rule that
        /// the plot files must not already exist.
        /// </summary>
        public void ProcessGreenData()
        {
            File.Copy(outputFolder + LaserPowerMonitor, outputFolder + GreenLaserPowerMonitor);
            SM.AlternatePlotFileSource(outputFolder + GreenLaserPowerMonitor,
                                       new int[] { 6, 7 },
                                       new double[] { 1.00, 1.00 },
                                       "Laser Power mW", false, false);

            File.Copy(outputFolder + LaserPowerMonitor, outputFolder + GreenLaserPhotoDiodePowerMonitor);
            SM.AlternatePlotFileSource(outputFolder + GreenLaserPhotoDiodePowerMonitor,
                                       new int[] { 5, 6 },
                                       new double[] { 1.00, 1.00 },
                                       "Laser Power mW", false, false);

            // Conditional reporting requires values visible to the text and the methods.

            // Get the green payload and green laser internal power monitor data.
            Dictionary<string, List<double>> PowerMonitorData = Stats.LoadCSV(outputFolder + LaserPowerMonitor);

            // Get step function from TEC Temp OK - Green.
            ProcessGreenTECIntervalData(TECData);

            // Refills TimeIndexes and the shared window indexes that the red pass built, then
            // fills the green window lists.
            ProcessGreenWarmupIntervalData(PowerMonitorData);

            // Pick time at first report exceeding 95% of calibrated power level.
            ProcessGreenPowerIntervalData(PowerMonitorData);

            // Time to power monitor plot
            HTLS.ReportSubSectionHeader("TEC Warmup Elapsed Time");
            HTLS.WriteLine(string.Format("Green Laser TEC Ready Elapsed Time:  {0:F2} sec", GreenLaserWarmupInterval));
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            HTLS.ReportSectionHeader("Green Power Analysis Data (30 Second Intervals)");
            HTLS.ReportSubSectionHeader("Green Laser Power Mean & COV");
            ReportIntervalStatistics(GreenMonitorIntervalPower, GreenMonitorIntervalCov);
            HTLS.WriteLine(" ");

            HTLS.ReportSubSectionHeader("Green Monitor Photo Diode Mean & COV");
            ReportIntervalStatistics(GreenLaserIntervalPower, GreenLaserIntervalCov);
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            // Display Green Laser Plots
            HTLS.InsertLink(GreenLaserPowerMonitor, "[Laser Power Monitor Plot]");
            HTLS.InsertLink(GreenLaserPhotoDiodePowerMonitor, "[Laser Photo Diode Monitor Plot]");
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            // Same limits as red: under 240 seconds to 95% power and under 2.0 % standard
            // deviation.
            HTLS.WriteReportResult(String.Format("{0} {1} {2} [<{3} min][{4}]", "Green Time To Calibrated Power:", GreentimeToReach95PercentPowerLevel, "sec", TimeToPowerUp, (GreentimeToReach95PercentPowerLevel < 60 * TimeToPowerUp) ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0} {1} {2} [<{3} min][{4}]", "Green_Time_To_Calibrated_Power:", GreentimeToReach95PercentPowerLevel, "sec", TimeToPowerUp, (GreentimeToReach95PercentPowerLevel < 60 * TimeToPowerUp) ? "Pass" : "Fail"));

            HTLS.WriteReportResult(String.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Green Power StdDev:", GreenpowerStdDev, "%", PowerStdDevLimit, (GreenpowerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Green_Power_StdDev:", GreenpowerStdDev, "%", PowerStdDevLimit, (GreenpowerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
            HTLS.WriteLine(" ");

        }


        // This can be used to detect if TEC failed to reach target expectations.
        public bool IsTecOK(Dictionary<string, List<string>> Data)
        {
            // Only the last row of each TEC flag column is read, so a flag that was true earlier
            // but false at the end fails. A missing column leaves its flag false, and a cell that
            // does not parse as a bool makes TryParse set Ok to false.
            bool red = false;
            bool green = false;
            bool Ok = false;

            foreach (string n in Data.Keys)
            {
                if (n == "Laser.RedLaser.Power.TECTemperatureOK")
                {
                    List<string> col = Data[n];
                    // An empty column would make this index -1 and throw.
                    bool.TryParse(col[(col.Count - 1)], out Ok);
                    red = Ok;
                }
                if (n == "Laser.GreenLaser.Power.TECTemperatureOK")
                {
                    List<string> col = Data[n];
                    bool.TryParse(col[(col.Count - 1)], out Ok);
                    green = Ok;
                }
            }
            // Both colors must end true.
            return (red && green);
        }

        /// <summary>
        /// Prints one line per window, labelled on the assumption that each window spans 30
        /// seconds: entry 0 is 0 - 30, entry 1 is 30 - 60. cov must have at least as many entries
        /// as mean.
        /// </summary>
        public void ReportIntervalStatistics(List<double> mean, List<double> cov)
        {
            int start_range = 0;
            for (int i = 0; i < mean.Count; i++)
            {
                // COV is stored as a fraction and printed times 100, so 0.004 prints as 0.400 %;
                // the &nbsp; entities are HTML spacing.
                string res = string.Format("{0} - {1}:&nbsp;&nbsp;&nbsp;&nbsp;Mean: {2:F2} mW&nbsp;&nbsp;COV: {3:F3} %", start_range, start_range + 30, mean[i], cov[i]*100);
                HTLS.WriteLine(res);
                start_range += 30;
            }
        }

        /// <summary>
        /// Sets RedLaserWarmupInterval to the first timestamp at which the red TEC flag reads true,
        /// minus the log's first timestamp. Example: timestamps start at 0.0 and the first true row
        /// holds 42.5, giving 42.5.
        /// </summary>
        public void ProcessRedTECIntervalData(Dictionary<string, List<string>> tecData)
        {
            string tr1 = string.Empty;
            string tr2 = string.Empty;
            double x1 = 0;
            double x2 = 0;
            List<string> ts = null;   //  Rarely null if ever
            List<string> data = null; //  Rarely null if ever
            RedLaserWarmupInterval = x1 = x2 = 0;

            foreach (string n in tecData.Keys)
            {
                if (n.CompareTo("TimeStamp") == 0) { ts = tecData[n]; }
                if (n.CompareTo("Laser.RedLaser.Power.TECTemperatureOK") == 0) { data = tecData[n]; }
            }

            if (ts != null && data != null)
            {
                // Needs a non-empty TimeStamp column; ts[0] throws otherwise.
                tr1 = ts[0]; 
                for (int t = 0; t < data.Count; t++)
                {
                    bool ready;
                    if (Boolean.TryParse(data[t], out ready))
                    {
                        // Only the first true row counts; later drops back to false do not change
                        // the result.
                        if (ready) { tr2 = ts[t]; break; }
                    }
                }
                double value;
                if (double.TryParse(tr1, out value)) { x1 = value; } 
                // If no row reads true, tr2 stays empty, x2 stays 0 and the result is minus the
                // first timestamp.
                if (double.TryParse(tr2, out value)) { x2 = value; }

                RedLaserWarmupInterval = x2 - x1;
            }
        }

        // First data list is the ranges, second is the data for each range.
        public void ProcessRedWarmupIntervalData(Dictionary<string, List<double>> warmupData)
        {
            // Each inner list will hold one 30-second window's samples.
            List<List<double>> RedLaserRange = new List<List<double>>();
            List<List<double>> RedMonitorRange = new List<List<double>>();

            // Keys must match exactly; a missing column leaves the field as set by an earlier
            // call, or null on the first call.
            foreach (string n in warmupData.Keys)
            {
                if (n.CompareTo("TimeStamp") == 0) { TimeIndexes = warmupData[n]; }
                if (n.CompareTo("Laser.RedLaser.Power.ExternalPower") == 0) { RedLaserPower = warmupData[n]; }
                if (n.CompareTo("Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_PDMonitorRed") == 0) { RedPowerMonitor = warmupData[n]; }
            }

            double intervalLimit = 30;

            // Collect the range indexes of the range between each 30 second interval.
            IntervalStart.Clear();
            IntervalEnd.Clear();
            IntervalStart.Add(0);
            // A window closes at the first sample whose time reaches the current limit, then the
            // limit rises by 30. Example: times 0,10,20,30,40,50,60,65 give starts {0,4,7} and
            // ends {3,6}, and the tail end 7 is added below.
            for (int t = 0; t < TimeIndexes.Count; t++)
            {
                // For a positive limit this test equals time >= limit. The limit rises by only 30
                // per matching sample, so a time gap of more than 30 s closes one window per
                // following sample.
                if (TimeIndexes[t] / intervalLimit >= 1)
                {
                    IntervalEnd.Add(t);
                    // When the crossing sample is the last one, no new window starts after it.
                    if (t < TimeIndexes.Count - 1)  // Trusting TimeIndexes to count >= 2
                    {
                        IntervalStart.Add(t+1);
                    }
                    intervalLimit += 30;
                }
            }
            // An open last window is closed at the final index, so both index lists end at the
            // same length.
            if (IntervalEnd.Count < IntervalStart.Count)
            {
                IntervalEnd.Add(TimeIndexes.Count - 1);
            }

            // Create a list of ranges 0-30, 31-60 and so on, for each monitor.
            PopulateRanges(IntervalStart, IntervalEnd, RedLaserPower, RedLaserRange);

            // Same for the photo diode monitor.
            PopulateRanges(IntervalStart, IntervalEnd, RedPowerMonitor, RedMonitorRange);

            // The laser and monitor lists each get one mean and one COV per window, in window
            // order.
            PopulateMeanValues(RedLaserIntervalPower, RedLaserRange);
            PopulateCovValues(RedLaserIntervalCov, RedLaserRange);

            PopulateMeanValues(RedMonitorIntervalPower, RedMonitorRange);
            PopulateCovValues(RedMonitorIntervalCov, RedMonitorRange);
        }

        /// <summary>
        /// Same rule as ProcessRedTECIntervalData, applied to the green TEC flag column and stored
        /// in GreenLaserWarmupInterval.
        /// </summary>
        public void ProcessGreenTECIntervalData(Dictionary<string, List<string>> tecData)
        {
            string tr1 = string.Empty;
            string tr2 = string.Empty;
            double x1 = 0;
            double x2 = 0;
            List<string> ts = null; //  Rarely null if ever
            List<string> data = null; //  Rarely null if ever
            GreenLaserWarmupInterval = x1 = x2 = 0;

            foreach (string n in tecData.Keys)
            {
                if (n.CompareTo("TimeStamp") == 0) { ts = tecData[n]; }
                if (n.CompareTo("Laser.GreenLaser.Power.TECTemperatureOK") == 0) { data = tecData[n]; }
            }

            if (ts != null && data != null)
            {
                tr1 = ts[0];
                for (int t = 0; t < data.Count; t++)
                {
                    bool ready;
                    if (Boolean.TryParse(data[t], out ready))
                    {
                        if (ready) { tr2 = ts[t]; break; }
                    }
                }
                double value;
                if (double.TryParse(tr1, out value)) { x1 = value; }
                if (double.TryParse(tr2, out value)) { x2 = value; }
                GreenLaserWarmupInterval = x2 - x1;
            }
        }

        /// <summary>
        /// Same 30-second windowing as the red version, read from the green columns; it clears and
        /// refills the shared IntervalStart and IntervalEnd.
        /// </summary>
        public void ProcessGreenWarmupIntervalData(Dictionary<string, List<double>> warmupData)
        {
            List<List<double>> GreenLaserRange = new List<List<double>>();
            List<List<double>> GreenMonitorRange = new List<List<double>>();

            foreach (string n in warmupData.Keys)
            {
                if (n.CompareTo("TimeStamp") == 0) { TimeIndexes = warmupData[n]; }
                if (n.CompareTo("Laser.GreenLaser.Power.ExternalPower") == 0) { GreenLaserPower = warmupData[n]; }
                if (n.CompareTo("Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_PDMonitorGreen") == 0) { GreenPowerMonitor = warmupData[n]; }
            }

            double intervalLimit = 30;

            // Collect the range indexes of the range between each 30 second interval.
            IntervalStart.Clear();
            IntervalEnd.Clear();
            IntervalStart.Add(0);
            for (int t = 0; t < TimeIndexes.Count; t++)
            {
                if (TimeIndexes[t] / intervalLimit >= 1)
                {
                    IntervalEnd.Add(t);
                    if (t < TimeIndexes.Count - 1)  // Trusting TimeIndexes at count 2 
                    {
                        IntervalStart.Add(t + 1);
                    }
                    intervalLimit += 30;
                }
            }
            if (IntervalEnd.Count < IntervalStart.Count)
            {
                IntervalEnd.Add(TimeIndexes.Count - 1);
            }

            // Create a list of ranges 0-30, 31-60 and so on, for each monitor.
            PopulateRanges(IntervalStart, IntervalEnd, GreenLaserPower, GreenLaserRange);

            // Same for the photo diode monitor.
            PopulateRanges(IntervalStart, IntervalEnd, GreenPowerMonitor, GreenMonitorRange);

            PopulateMeanValues(GreenLaserIntervalPower, GreenLaserRange);
            PopulateCovValues(GreenLaserIntervalCov, GreenLaserRange);

            PopulateMeanValues(GreenMonitorIntervalPower, GreenMonitorRange);
            PopulateCovValues(GreenMonitorIntervalCov, GreenMonitorRange);
        }

        /// <summary>
        /// Sets RedtimeToReach95PercentPowerLevel and RedpowerStdDev from the red external power
        /// column of the power log.
        /// </summary>
        public void ProcessRedPowerIntervalData(Dictionary<string, List<double>> PowerMonitorData)
        {
            int count = 0;
            RedpowerStdDev = 0;
            List<double> time = new List<double>();
            List<double> result = new List<double>();
            List<double> dataAfterReach = new List<double>();

            foreach (string n in PowerMonitorData.Keys)
            {
                // Keys are matched with Contains, so any column whose name includes TimeStamp is
                // appended to time; else-if keeps a single column from landing in both lists.
                if (n.Contains("TimeStamp"))
                {
                    time.AddRange(PowerMonitorData[n].ToArray());
                }
                else if (n.Contains("Laser.RedLaser.Power.ExternalPower"))
                {
                    result.AddRange(PowerMonitorData[n].ToArray());
                }
            }

            // Finds the first sample at or above calibrated power times 0.95; for 20 mW
            // calibrated, the threshold is 19 mW.
            for (count = 0; count < result.Count; count++ )
            {
                if (result[count] >= RedCalibratedLaserPower * PowerMinimumThreshold)
                {
                    break;
                }
            }
            // If no sample reached the threshold, the loop ends at result.Count and is stepped
            // back to the last sample, so the reported time is the last timestamp. An empty result
            // would leave -1 and throw at the next line.
            if (count == result.Count)
            {
                count--;
            }
            // time and result are indexed together, so the two columns must have the same length
            // and order.
            RedtimeToReach95PercentPowerLevel = time[count];

            // Collect the data from the point the 95% power level is reached.
            dataAfterReach.AddRange(result.GetRange(count, (result.Count - count)));
            // With three or more samples from the crossing onward, only those are used; otherwise
            // the whole run's spread is used. The standard deviation is divided by calibrated
            // power and multiplied by 100, so 0.2 mW on 20 mW gives 1.0.
            if (dataAfterReach.Count > 2)
            {
                RedpowerStdDev = Stats.StdDev(dataAfterReach.ToArray()) / RedCalibratedLaserPower * 100;
            }
            else
            {
                // Unlikely we will reach maximum power level until the end of the power monitor cycle.
                RedpowerStdDev = Stats.StdDev(result.ToArray()) / RedCalibratedLaserPower * 100;
            }
        }

        /// <summary>
        /// Green counterpart of ProcessRedPowerIntervalData, using the green calibrated power and
        /// the same 0.95 threshold and fallback rules.
        /// </summary>
        public void ProcessGreenPowerIntervalData(Dictionary<string, List<double>> PowerMonitorData)
        {
            int count = 0;
            GreenpowerStdDev = 0;
            List<double> time = new List<double>();
            List<double> result = new List<double>();
            List<double> dataAfterReach = new List<double>();

            foreach (string n in PowerMonitorData.Keys)
            {
                if (n.Contains("TimeStamp"))
                {
                    time.AddRange(PowerMonitorData[n].ToArray());
                }
                else if (n.Contains("Laser.GreenLaser.Power.ExternalPower"))
                {
                    result.AddRange(PowerMonitorData[n].ToArray());
                }
            }

            for (count = 0; count < result.Count; count++)
            {
                if (result[count] >= GreenCalibratedLaserPower * PowerMinimumThreshold)
                {
                    break;
                }
            }
            if (count == result.Count)
            {
                count--;
            }
            GreentimeToReach95PercentPowerLevel = time[count];

            // Collect the data from the point the 95% power level is reached.
            dataAfterReach.AddRange(result.GetRange(count, (result.Count - count)));
            if (dataAfterReach.Count > 2)
            {
                GreenpowerStdDev = Stats.StdDev(dataAfterReach.ToArray()) / GreenCalibratedLaserPower * 100;
            }
            else
            {
                // Unlikely we will reach maximum power level until the end of the power monitor cycle.
                GreenpowerStdDev = Stats.StdDev(result.ToArray()) / GreenCalibratedLaserPower * 100;
            }
        }

        /// <summary>
        /// Each window takes end - start samples beginning at start, so the sample at the end index
        /// is left out. With starts {0,4,7} and ends {3,6,7}, the windows hold indexes 0-2, 4-5 and
        /// none; GetRange throws if a window reaches past src.
        /// </summary>
        public void PopulateRanges(List<int> start, List<int> end, List<double> src, List<List<double>> dst)
        {
            for (int s = 0; s < start.Count; s++)
            {
                dst.Add(new List<double>());
                dst[s].AddRange(src.GetRange(start[s], (end[s] - start[s])));
            }
        }

        /// <summary>
        /// Appends one Stats.Mean per window to dst in window order; dst is not cleared first.
        /// </summary>
        public void PopulateMeanValues(List<double> dst, List<List<double>> srcData)
        {
            for (int i = 0; i < srcData.Count; i++)
            {
                double mean = Stats.Mean(srcData[i]);
                dst.Add(mean);
            }
        }

        /// <summary>
        /// Appends one Stats.COV per window to dst; ReportIntervalStatistics prints these values
        /// times 100 as percent.
        /// </summary>
        public void PopulateCovValues(List<double> dst, List<List<double>> srcData)
        {
            for (int i = 0; i < srcData.Count; i++)
            {
                double cov = Stats.COV(srcData[i]);
                dst.Add(cov);
            }
        }
    }

}
