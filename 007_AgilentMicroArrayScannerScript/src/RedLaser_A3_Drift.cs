/*
 * Measures red laser power drift. The laser is enabled at its set power while the status monitor
 * logs chosen channels to a CSV file for a time set by the test level. The log is then read back
 * and split into roughly one-second intervals using its timestamp column. The spread of the
 * external power interval means is reported as a percentage against a 5% limit. Setup must run
 * before Run, and Run calls SetupReport first because it fills outputFolder, the path both the
 * logger and the reader use. A user stop ends logging early and skips processing.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using System.Diagnostics;

namespace Agilent.MicroArrayScanner.Script
{
    #region RedLaser_A3_Drift

    public class RedLaser_A3_Drift
    {
        #region Fields

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private RedLaserClass RL;
        private StatusMonitorClass SM;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// Channel codes handed to the status monitor; AcquireData appends to it, so it stays empty
        /// until Run starts acquiring.
        /// </summary>
        List<int> statusMonitors;

        private string outputFolder = "";
        string LaserDrift = "LaserDrift.csv";

        /// <summary>
        /// Column name to values, as loaded from the drift CSV; shared by ProcessData, the interval
        /// processing and the plots.
        /// </summary>
        Dictionary<string, List<double>> LaserDriftData;//container for data

        Stopwatch SW;
        /// <summary>
        /// Standard deviation of the external power interval means divided by their mean, times
        /// 100, so it is a percentage compared with StdDevLaserDriftTolerance.
        /// </summary>
        double StdDevOfMeans;
        /// <summary>
        /// Paired by position: IntervalStart[k] and IntervalEnd[k] bound the kth interval of
        /// samples, both indices inclusive.
        /// </summary>
        List<int> IntervalStart = new List<int>();
        List<int> IntervalEnd = new List<int>();
        List<double> TimeIndexes;
        List<double> ExternalLaserPower;
        List<double> InternalLaserPower;

        List<double> ExternalLaserMeanIntervalData = new List<double>();
        List<double> InternalLaserMeanIntervalData = new List<double>();

        /// <summary>
        /// Logging time in seconds, chosen from the test level in SetTestParams.
        /// </summary>
        int dataCollectionTime;
        double StdDevLaserDriftTolerance;

        #endregion

        #region Setup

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

            statusMonitors = new List<int>();

            SW = new Stopwatch();
        }

        private void SetTestParams()
        {
            // Level 1 logs for 4 minutes, level 2 for 15 minutes and level 3 for an hour; any
            // other level falls back to 4 minutes.
            switch (Env.TestLevel)
            {
                case 1:
                    dataCollectionTime = 240; //Seconds
                    break;
                case 2:
                    dataCollectionTime = 900; //Seconds
                    break;
                case 3:
                    dataCollectionTime = 3600; //Seconds
                    break;
                default://If user did not select a Test Level use default settings
                    dataCollectionTime = 240; //Seconds
                    break;
            } 
            // Percent limit; a result passes only when strictly below it, so exactly 5.000 is
            // reported as Fail.
            StdDevLaserDriftTolerance = 5;
        }

        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test A3: Drift.");
            Env.Report.WriteLine("-");

            // Passing outputFolder by reference lets SetupReport set it; every later file path is
            // built from it, so this call has to come first.
            HTLS.SetupReport(ref outputFolder, "RedLaser", "Drift", "Red Laser Drift Test");
            SetTestParams();
            HTLS.ReportSectionHeader("Red Laser Drift Test");
            HTLS.WriteReportResult(""); //Skip a line

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult("Data Collection Time: " + dataCollectionTime.ToString() + " sec");

            try
            {
                HTLS.OpenSummaryCommentBlock();

                AcquireData();

                // After a stop the log may be short, so no statistics are computed and the run is
                // reported as Aborted instead of Pass or Fail.
                if (!Env.StopRequested)
                {
                    ProcessData();
                }

                HTLS.CloseSummaryCommentBlock();

                if (Env.StopRequested)
                {
                    Env.Report.WriteLine("Red Laser Drift Test aborted by user.");
                    Env.ScriptResult = "Aborted";
                    HWTestLibSupport.TestAborted = true;
                }
                else
                {
                    Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
                }
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string eMsg = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(eMsg);
                HTLS.ExceptionOccurred = true;
                // Rethrown after the failure is marked so the caller still sees the exception; the
                // finally block closes the report on both paths.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        #endregion

        #region Helper Functions

        private void AcquireData()
        {
            // Channel codes the status monitor writes to the log; the analysis later finds its
            // columns by text in their names, not by these codes.
            statusMonitors.Add(0x04030442);
            statusMonitors.Add(0x04030443);
            statusMonitors.Add(0x7F850285);

            RL.Enable();
            RL.SetPower();

            SW.Reset();
            SW.Start();

            // Logging to outputFolder + LaserDrift starts only once the laser is on and the
            // stopwatch is running; ProcessData reads the same path back.
            SM.Configure(statusMonitors, outputFolder + LaserDrift, 1);

            // The loop only waits and prints progress while the monitor logs. It checks every 5
            // seconds, so a run can exceed dataCollectionTime by up to about 5 seconds, and a stop
            // request takes effect within that time.
            while (SW.Elapsed.TotalSeconds < dataCollectionTime)
            {
                if (Env.StopRequested)
                {
                    break;
                }
                Env.Report.WriteLine(String.Format("Laser Drift Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, dataCollectionTime));
                Env.Sleep(5 * 1000);
            }
            // The log is closed before the laser goes to standby and before ProcessData reads the
            // file.
            SM.CloseLogFile();
            RL.Standby();

        }

        private void ProcessData()
        {
            LaserDriftData = Stats.LoadCSV(outputFolder + LaserDrift);
            ProcessDriftIntervalData(LaserDriftData);

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Results");
            // The same verdict is written twice: once to the report and once to the summary, with
            // underscores in the name.
            HTLS.WriteReportResult("Red Laser Drift StdDev: " + StdDevOfMeans.ToString("F3") + " " + "%" + " [<" + StdDevLaserDriftTolerance.ToString() + " " + "%" + "][" + (StdDevOfMeans < StdDevLaserDriftTolerance ? "Pass" : "Fail") + "]");
            HTLS.WriteSummaryResult("Red_Laser_Drift_StdDev: " + StdDevOfMeans.ToString("F3") + " " + "%" + " [<" + StdDevLaserDriftTolerance.ToString() + " " + "%" + "][" + (StdDevOfMeans < StdDevLaserDriftTolerance ? "Pass" : "Fail") + "]");
            PlotDriftData(LaserDriftData);
        }

        public void ProcessDriftIntervalData(Dictionary<string, List<double>> warmupData)
        {
            List<List<double>> extIntervalData = new List<List<double>>();
            List<List<double>> intIntervalData = new List<List<double>>();
            List<List<double>> pdMonitorIntervalData = new List<List<double>>();
            double time = 1;

            // Columns are matched by substring, so any key containing "ExternalPower" matches; if
            // several keys contain the same text, the last one enumerated is used.
            foreach (string key in warmupData.Keys)
            {
                if (key.Contains("TimeStamp"))
                {
                    TimeIndexes = warmupData[key];
                }
                if (key.Contains("ExternalPower"))
                {
                    ExternalLaserPower = warmupData[key];
                }
                if (key.Contains("InternalPower"))
                {
                    InternalLaserPower = warmupData[key];
                }
            }

            // Trace with timestamps 0.5, 1.2, 1.8, 2.4, 3.1. Index 1 (1.2/1 ≥ 1) ends the first
            // interval and starts one at 2. Index 3 (2.4/2 ≥ 1) ends the second interval. Index 4
            // (3.1/3 ≥ 1) ends the third, and no start is added because it is the last sample.
            // Starts 0, 2, 4 and ends 1, 3, 4 give intervals of 2, 2 and 1 samples. The threshold
            // rises by one second per closed interval, so after a timestamp gap each following
            // sample may close its own interval until the threshold catches up.
            time = 1;
            IntervalStart.Add(0);
            for (int i = 0; i < TimeIndexes.Count; i++)
            {
                if ((TimeIndexes[i] / time) >= 1)
                {
                    IntervalEnd.Add(i);
                    if (i < (TimeIndexes.Count - 1))
                    {
                        IntervalStart.Add(i + 1);
                    }
                    time++;
                }
            }

            // If the last interval was opened but no sample reached the next threshold, it is
            // closed at the last index so every start has an end.
            if (IntervalEnd.Count < IntervalStart.Count)
            {
                IntervalEnd.Add(TimeIndexes.Count - 1);
            }

            int numEnd = IntervalEnd.Count;
            int numStart = IntervalStart.Count;

            // Both power columns are cut with the timestamp-based indices, so each must be at
            // least as long as the timestamp column or GetRange throws.
            PopulateRanges(IntervalStart, IntervalEnd, ExternalLaserPower, extIntervalData);
            PopulateRanges(IntervalStart, IntervalEnd, InternalLaserPower, intIntervalData);

            PopulateMeanValues(ExternalLaserMeanIntervalData, extIntervalData);
            PopulateMeanValues(InternalLaserMeanIntervalData, intIntervalData);
            // Only the external means feed this value, their spread relative to their mean scaled
            // by 100 for percent; the internal means are computed but not used here.
            StdDevOfMeans = (Stats.StdDev(ExternalLaserMeanIntervalData) / Stats.Mean(ExternalLaserMeanIntervalData.ToArray()) * 100);
        }

        /// <summary>
        /// Each range takes end minus start plus one items, so the sample at the end index is
        /// included and an interval with start equal to end holds one value.
        /// </summary>
        public void PopulateRanges(List<int> start, List<int> end, List<double> src, List<List<double>> dst)
        {
            for (int i = 0; i < start.Count; i++)
            {
                dst.Add(new List<double>());
                dst[i].AddRange(src.GetRange(start[i], (end[i] - start[i] + 1)));
            }
        }

        /// <summary>
        /// Appends one mean per interval in interval order, so dst index k matches interval k; dst
        /// is appended to, not cleared first.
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
        /// Plots every column except the one named exactly "TimeStamp" and skips empty columns;
        /// names containing "Laser_PDMonitor" are labelled in volts, all others in mW.
        /// </summary>
        public void PlotDriftData(Dictionary<string, List<double>> LaserDriftData)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Data Plots");
            foreach (string dataChannelName in LaserDriftData.Keys)//Graph laser power
            {
                if (dataChannelName == "TimeStamp")
                    continue;

                string units = "mW";

                if (dataChannelName.Contains("Laser_PDMonitor"))
                    units = "V";

                List<double> dataSet = LaserDriftData[dataChannelName];
                if (dataSet.Count > 0)
                {
                    HTLS.WriteLine(dataChannelName);
                    HTLS.PlotData(dataSet.ToArray(), 10, 0, "", dataChannelName, units);
                    HTLS.WriteLine(" ");
                }
            }
        }

        #endregion
    }

    #endregion
}
