/*
 * Runs the green laser warmup test in stages. AcquireTec first logs three status monitors to
 * LaserWarmup.csv for warmupDuration seconds. If the last logged TEC flag reads true, AcquireData
 * enables the laser and logs the same monitors to LaserPowerMonitor.csv for powerMonitorDuration
 * seconds. ProcessData reads both CSVs back and fills the shared fields: the TEC ready time,
 * per-30-second power means and COVs, the time to threshold power and the power spread. Run grades
 * the last two against limits set in Setup. Every stage checks Env.StopRequested, so a stop skips
 * the stages that follow.
 */
namespace Agilent.MicroArrayScanner.Script
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.SubSysLib;
  using Agilent.MicroArrayScanner.UtilLib;

    public class GreenLaser_A1_Warmup
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        HWTestLibSupport HTLS;
        GreenLaserClass GL;
        StatusMonitorClass SM;

        /// <summary>
        /// SetupReport fills this through ref, and the CSV names are appended to it directly.
        /// </summary>
        private string outputFolder = "";
        private string LaserWarmup = "LaserWarmup.csv";
        private string LaserPowerMonitor = "LaserPowerMonitor.csv";
    private Stopwatch SW;
        /// <summary>
        /// Length, in seconds, of the TEC logging phase; the loop polls every 5 s, so the real
        /// length can run up to 5 s over.
        /// </summary>
        private int warmupDuration = 120;
        /// <summary>
        /// Length, in seconds, of the laser power logging phase.
        /// </summary>
        private int powerMonitorDuration = 300;
        /// <summary>
        /// Despite the name, this is the TimeStamp of the first external power sample at or above
        /// PowerMinimumThreshold times the calibrated power.
        /// </summary>
        private double timeToReach95PercentPowerLevel;
        /// <summary>
        /// Standard deviation of external power as a percentage of CalibratedLaserPower.
        /// </summary>
        private double powerStdDev;
        private double CalibratedLaserPower;

    /// <summary>
    /// Paired index lists into TimeIndexes; entry k of each marks the first and boundary sample of
    /// the k-th 30-second window.
    /// </summary>
    private List<int> IntervalStart = new List<int>();
    private List<int> IntervalEnd = new List<int>();
        private List<int> statusMonitors;

        /// <summary>
        /// Seconds from the first TEC log row to the first row whose TECTemperatureOK flag parses
        /// as true.
        /// </summary>
        private double GreenLaserWarmupInterval;

        /// <summary>
        /// One entry per 30-second window, filled in window order by ProcessWarmupIntervalData.
        /// </summary>
        private List<double> GreenLaserIntervalPowerEx = new List<double>();
    private List<double> GreenLaserIntervalCovEx = new List<double>();
        private List<double> GreenLaserIntervalPowerIn = new List<double>();
    private List<double> GreenLaserIntervalCovIn = new List<double>();

    /// <summary>
    /// These alias columns of the power monitor CSV and are set by ProcessWarmupIntervalData.
    /// </summary>
    private List<double> TimeIndexes;
    private List<double> GreenLaserPowerMonitorEx;
    private List<double> GreenLaserPowerMonitorIn;

    /// <summary>
    /// TEC log read back as strings, so IsTecOK and ProcessTECIntervalData can parse the boolean
    /// flag text.
    /// </summary>
    Dictionary<string, List<string>> TECData;

        private double PowerMinimumThreshold;
        private double TimeToPowerUp;
        private double PowerStdDevLimit;

    /// <summary>
    /// * Start laser
    /// * Monitor Laser Power 
    /// * Monitor TEC state
    /// * Monitor warmup time
    /// </summary>
    #region IScript Members

    public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            GL = Instr.GreenLaser;
            SM = Instr.StatusMonitor;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            SW = new Stopwatch();

      statusMonitors = new List<int>();

      CalibratedLaserPower = GL.LaserParams.CalibratedPower;

      // A fraction of the calibrated power, used to find the threshold sample.
      PowerMinimumThreshold = .8;
      // Run multiplies this by 60 before comparing it with a time in seconds.
      TimeToPowerUp = 2; // in minutes
      // Limit in percent, compared with powerStdDev.
      PowerStdDevLimit = 2;

        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Green Laser Test A1: Warmup.");
            Env.Report.WriteLine("-");

      // This must come before any log path is built, because it sets outputFolder.
      HTLS.SetupReport(ref outputFolder, "GreenLaser", "Warmup", "Green Laser Warmup Test");

      HTLS.WriteReportResult("");
      HTLS.ReportSubSectionHeader("Test Params");
      HTLS.WriteReportResult(string.Format("Warmup Duration: {0} sec", warmupDuration));
      HTLS.WriteReportResult(string.Format("Power Monitor Duration: {0} sec", powerMonitorDuration));
      HTLS.WriteLine(" ");
      HTLS.WriteLine(" ");

      try
      {
        // The analysis later looks up CSV columns named as in these comments, so the codes and
        // those string keys have to stay in step.
        statusMonitors.Add(0x04020442); // Laser.GreenLaser.Power.TECTemperatureOK
        statusMonitors.Add(0x04020443); // Laser.GreenLaser.Power.ExternalPower
        statusMonitors.Add(0x04020481); // Laser.GreenLaser.Power.InternalPower


        HTLS.OpenSummaryCommentBlock();
        AcquireTec();

        if (Env.StopRequested == false)
        {
          // I/O TEC data from file
          TECData = Stats.LoadCSVTable(outputFolder + LaserWarmup);
          // The power phase runs only when the TEC flag was true at the end of the warmup log.
          if (IsTecOK(TECData))
          {
            AcquireData();
            if (Env.StopRequested == false)
            {

              // Process data
              ProcessData();

              #region ReportStats      
              HTLS.WriteLine(" ");
              HTLS.WriteLine(" ");
              // Example: a threshold time of 95 s against TimeToPowerUp 2 gives 95 < 120, so the
              // result is Pass.
              HTLS.WriteReportResult(string.Format("{0} {1:F2} {2} [<{3} min][{4}]", "Time To Calibrated Power:", timeToReach95PercentPowerLevel, "sec", TimeToPowerUp,
                  (timeToReach95PercentPowerLevel < TimeToPowerUp*60) ? "Pass" : "Fail"));
              HTLS.WriteSummaryResult(string.Format("{0} {1} {2} [<{3} min][{4}]", "Grn_Time_To_Calibrated_Power:", timeToReach95PercentPowerLevel, "sec", TimeToPowerUp,
                  (timeToReach95PercentPowerLevel < TimeToPowerUp*60) ? "Pass" : "Fail"));
              HTLS.WriteReportResult(string.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Power StdDev:", powerStdDev, "%", PowerStdDevLimit,
                  (powerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
              HTLS.WriteSummaryResult(string.Format("{0} {1:F3} {2} [<{3} %][{4}]", "Grn_Power_StdDev:", powerStdDev, "%", PowerStdDevLimit,
                  (powerStdDev < PowerStdDevLimit) ? "Pass" : "Fail"));
              HTLS.WriteLine(" ");
              HTLS.InsertLink(LaserPowerMonitor, "[Laser Power Monitor Plot]");
              #endregion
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

        HTLS.CloseSummaryCommentBlock();
        // A stop takes precedence over the pass flag that HTLS has gathered.
        if (Env.StopRequested)
        {
            Env.Report.WriteLine("Green Laser Warmup Test aborted by user.");
            Env.ScriptResult = "Aborted";
        HWTestLibSupport.TestAborted = true;
        }
        else
        {
          Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
        }
        return;
      }
      catch (Exception e)
      {
        // The result is marked Fail and the exception is rethrown; the finally block still closes
        // the report.
        Env.ScriptResult = "Fail";
        string s = string.Format("Exception Occurred: {0}", e.Message);
        Env.Report.WriteLine(s);
        HTLS.ExceptionOccurred = true;
        throw;
      }
      finally
      {
        HTLS.CloseReport();
      }
    }


    public void AcquireTec()
        {
      // Logging goes to the warmup CSV until CloseLogFile. The laser is not enabled during this
      // phase, so only the TEC state is in question.
      SM.Configure(statusMonitors, outputFolder + LaserWarmup, 1);

      SW.Reset();
      SW.Start();
      // The stopwatch is reset first, so the loop measures only this phase; a stop request ends it
      // early, and the partial log is still closed.
      while (SW.Elapsed.TotalSeconds < warmupDuration)
      {
        Env.Report.WriteLine(string.Format("Warmup Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, warmupDuration));
        Env.Sleep(5000);
        if (Env.StopRequested)
        {
          break;
        }

      }
      
      SM.CloseLogFile();
    }

    public void AcquireData()
    {
            // The laser is enabled and set to power before logging starts, so the log captures the
            // ramp up that ProcessPowerIntervalData times.
            GL.Enable();
        GL.SetPower();

        SW.Reset();
        SW.Start();

        SM.Configure(statusMonitors, outputFolder + LaserPowerMonitor, 1);

          while (SW.Elapsed.TotalSeconds < powerMonitorDuration)
          {
            Env.Report.WriteLine(string.Format("Power Monitor Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec", SW.Elapsed.TotalSeconds, powerMonitorDuration));
            Env.Sleep(5000);
            if (Env.StopRequested)
            {
                break;
            }

        }

        // The log is closed before the laser goes to standby, so no standby samples reach the CSV.
        SM.CloseLogFile();

      GL.Standby();
    }

        public void ProcessData()
        {
      // The plot is made from the status monitor log before the CSV is loaded for analysis.
      SM.PlotSMLog(new int[] { 2,3 }, new double[] { 1000, 1000 }, "Laser Power (mW)", false, false);

      // TECData must already be loaded by Run. The warmup step fills the interval lists that are
      // reported below, and the power step sets the values that Run grades.
      Dictionary<string, List<double>> PowerMonitorData = Stats.LoadCSV(outputFolder + LaserPowerMonitor);
      ProcessTECIntervalData(TECData);
      ProcessWarmupIntervalData(PowerMonitorData);
      ProcessPowerIntervalData(PowerMonitorData);

      HTLS.ReportSubSectionHeader("TEC Warmup Elapsed Time");

      HTLS.WriteLine(string.Format("Green Laser TEC Ready Elapsed Time:  {0:F2} sec", GreenLaserWarmupInterval));
      HTLS.WriteLine(" ");
      HTLS.WriteLine(" ");
      HTLS.ReportSectionHeader("Power Analysis Data (30 Second Intervals)");

      HTLS.ReportSubSectionHeader("Green Laser InternalPower Mean & COV");
      ReportIntervalStatistics(GreenLaserIntervalPowerIn, GreenLaserIntervalCovIn);

      HTLS.WriteLine(" ");

      HTLS.ReportSubSectionHeader("Green Laser ExternalPower Mean & COV");
      ReportIntervalStatistics(GreenLaserIntervalPowerEx, GreenLaserIntervalCovEx);

    }


    public bool IsTecOK(Dictionary<string, List<string>> Data)
        {

            bool result = false;
            bool tempResult = false;

            // The result comes from the last row of the TECTemperatureOK column. It is false if
            // that column is missing or the text does not parse as a boolean.
            foreach (string key in Data.Keys)
            {
                if (key == "Laser.GreenLaser.Power.TECTemperatureOK")
                {
                  List<string> validResult = Data[key];
                  bool.TryParse(validResult[validResult.Count - 1], out tempResult);
                  result = tempResult;
                }
            }

            return result;
        }


    public void ReportIntervalStatistics(List<double> mean, List<double> cov)
    {
      int startTime = 0;

      for (int i = 0; i < mean.Count; i++)
      {
        // Each line covers 30 s and scales the mean by 1000 and the COV by 100; a mean of 0.0255
        // and a COV of 0.0012 print as "0 - 30: Mean: 25.50 mW COV: 0.120 %".
        string s = string.Format("{0} - {1}:&nbsp;&nbsp;&nbsp;&nbsp;Mean: {2:F2} mW&nbsp;&nbsp;COV: {3:F3} %", startTime, startTime + 30, mean[i] * 1000.0, cov[i] * 100.0);

        HTLS.WriteLine(s);
        startTime += 30;
      }
    }

    public void ProcessTECIntervalData(Dictionary<string, List<string>> tecData)
    {
      string startingTimestamp, endingTimestamp;
      double firstTimestamp, lastTimestamp;

          List<string> TimeData = null;
          List<string> IsTempOK = null;

      startingTimestamp = endingTimestamp = string.Empty;
      firstTimestamp = lastTimestamp = GreenLaserWarmupInterval = 0;

            Int32 index;
            double tempConvert;

            foreach (string s in tecData.Keys)
            {
                if (s.CompareTo("TimeStamp") == 0)
                {
                    TimeData = tecData[s];
                }
                if (s.CompareTo("Laser.GreenLaser.Power.TECTemperatureOK") == 0)
                {
                    IsTempOK = tecData[s];
                }
            }

            // If either column is missing, GreenLaserWarmupInterval stays 0.
            if ((TimeData != null) && (IsTempOK != null))
            {



                startingTimestamp = TimeData[0];

                // look for first true
                for (index = 0; index < IsTempOK.Count; index++)
                {
                    bool isOk;
                    // Rows that do not parse as a boolean are skipped, and the search stops at the
                    // first true row.
                    if (bool.TryParse(IsTempOK[index], out isOk))
                    {
                        if (isOk)
                        {
                            endingTimestamp = TimeData[index];
                            break;
                        }
                    }
                }

                // Convert to double
                if (double.TryParse(startingTimestamp, out tempConvert))
                    firstTimestamp = tempConvert;
                if (double.TryParse(endingTimestamp, out tempConvert))
                    lastTimestamp = tempConvert;


                // Example: a first stamp of 0.5 and a first true row at 42.5 give 42.0 s.
                GreenLaserWarmupInterval = lastTimestamp - firstTimestamp;
            }

        }

        /// <summary>
        /// Splits the power monitor log into 30-second windows by timestamp, then stores the mean
        /// and COV of each window for both power columns.
        /// </summary>
        public void ProcessWarmupIntervalData(Dictionary<string, List<double>> warmupData)
    {
      // Setup lists
      List<List<double>> GreenLaserPowerEx = new List<List<double>>();
      List<List<double>> GreenLaserPowerIn = new List<List<double>>();


            foreach (string s in warmupData.Keys)
            {
                if (s.CompareTo("TimeStamp") == 0)
                {
                    TimeIndexes = warmupData[s];
                }
                if (s.CompareTo("Laser.GreenLaser.Power.ExternalPower") == 0)
                {
                    GreenLaserPowerMonitorEx = warmupData[s];
                }
                if (s.CompareTo("Laser.GreenLaser.Power.InternalPower") == 0)
                {
                    GreenLaserPowerMonitorIn = warmupData[s];
                }
            }

      // The next window boundary, in seconds, raised by 30 each time a sample reaches it.
      double CurrentIntervalTest = 30; // the active range to compare the timestamp value... changes as the Timestamp passes 30 seconds etc...

      // Define start
      IntervalStart.Add(0);


      for (int i = 0; i < TimeIndexes.Count; i++)
      {
        // Example: with stamps 0,10,20,30,40,...,60, the sample at index 3 (30 s) closes the first
        // window, with end 3 and next start 4, and the boundary moves to 60.
        if ((TimeIndexes[i]/CurrentIntervalTest) >= 1)
        {
          IntervalEnd.Add(i);
          if (i < (TimeIndexes.Count - 1))
            IntervalStart.Add(i + 1);

          // change active range
          CurrentIntervalTest += 30;
        }
      }


      // The last window, left open when the data runs out, is closed at the final sample.
      if (IntervalEnd.Count < IntervalStart.Count)
        IntervalEnd.Add(TimeIndexes.Count - 1);

      PopulateRanges(IntervalStart, IntervalEnd, GreenLaserPowerMonitorEx, GreenLaserPowerEx);
      PopulateRanges(IntervalStart, IntervalEnd, GreenLaserPowerMonitorIn, GreenLaserPowerIn);


      PopulateMeanValues(GreenLaserIntervalPowerEx, GreenLaserPowerEx);
      PopulateCovValues(GreenLaserIntervalCovEx, GreenLaserPowerEx);

      PopulateMeanValues(GreenLaserIntervalPowerIn, GreenLaserPowerIn);
      PopulateCovValues(GreenLaserIntervalCovIn, GreenLaserPowerIn);

    }

    public void ProcessPowerIntervalData(Dictionary<string, List<double>> PowerMonitorData)
    {
      List<double> TimeIndexes = new List<double>();
      List<double> GreenLaserPowerMoniterEx = new List<double>();
      List<double> GreenLaserPowerTemp = new List<double>();

      int i = 0;
      powerStdDev = 0;

      // Collect the time stamps and the external power readings
      foreach (string s in PowerMonitorData.Keys)
      {
        // Columns are matched by substring here, unlike the exact matches used elsewhere.
        if (s.Contains("TimeStamp"))
        {
          TimeIndexes.AddRange(PowerMonitorData[s]);
        }
        else if (s.Contains("ExternalPower"))
        {
          GreenLaserPowerMoniterEx.AddRange(PowerMonitorData[s]);
        }
      }


      for (i = 0; i < GreenLaserPowerMoniterEx.Count; i++)
      {
        // Example: with a calibrated power of 0.03 and a threshold of 0.8, the first sample of
        // 0.024 or more is chosen.
        if (GreenLaserPowerMoniterEx[i] >= (CalibratedLaserPower * PowerMinimumThreshold))
        {
          break;
        }
      }

      // If the green laser power never reached the threshold, use the last sample
      if (i == GreenLaserPowerMoniterEx.Count)
      {
        i--;
      }

      // Assumes TimeStamp and ExternalPower hold the same number of rows.
      timeToReach95PercentPowerLevel = TimeIndexes[i];

      // Only the samples from the threshold point onward count toward the spread, which leaves out
      // the ramp up.
      GreenLaserPowerTemp.AddRange(GreenLaserPowerMoniterEx.GetRange(i, GreenLaserPowerMoniterEx.Count - i));

      // With fewer than three samples past the threshold, the whole series is used. Example: a
      // standard deviation of 0.0003 at a calibrated power of 0.03 gives 1 %.
      if (GreenLaserPowerTemp.Count > 2)
      {
        powerStdDev = Stats.StdDev(GreenLaserPowerTemp.ToArray()) / CalibratedLaserPower * 100;
      }
      else
      {
        powerStdDev = Stats.StdDev(GreenLaserPowerMoniterEx.ToArray()) / CalibratedLaserPower * 100;
      }



    }

    public void PopulateRanges(List<int> start, List<int> end, List<double> src, List<List<double>> dst)
    {
      for (int i = 0; i < start.Count; i++)
      {
        dst.Add(new List<double>());
        // Copies end minus start elements beginning at start, so window k holds indices start[k]
        // to end[k] - 1.
        dst[i].AddRange((src.GetRange(start[i], (end[i] - start[i]))));
      }
    }

    public void PopulateMeanValues(List<double> dst, List<List<double>> srcData)
    {
      // One mean per window, appended in window order.
      for (int i = 0; i < srcData.Count; i++)
      {
        double tempMean = Stats.Mean(srcData[i]);
        dst.Add(tempMean);
      }
    }

    public void PopulateCovValues(List<double> dst, List<List<double>> srcData)
    {
      // One COV per window, in the same order as the means.
      for (int i = 0; i < srcData.Count; i++)
      {
        double tempCov = Stats.COV(srcData[i]);
        dst.Add(tempCov);
      }
    }

        #endregion

    }
}
