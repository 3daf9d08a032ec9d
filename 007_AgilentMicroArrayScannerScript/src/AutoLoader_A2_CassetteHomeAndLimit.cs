/*
 * Repeatedly homes the cassette and drives it to its high and low motion limits while a DSP trace
 * records time stamp, controller mode, commanded position, actual position and position error.
 * Setup must run before Run, which sets the cycle count from the test level, runs the cycles,
 * dumps the trace to a tab-delimited text file and reports the encoder error at each limit.
 * ProcessData then reloads that dump, keeps only samples inside move-mode intervals, fails the
 * test if any kept error exceeds MaxFollowingError, and writes statistics, plots and a data-file
 * link. The methods share their results through the data fields and testPassed, and Run's finally
 * block homes the cassette and closes the report on both normal and exception paths.
 */
namespace Agilent.MicroArrayScanner.Script
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Threading;

  using Agilent.MicroArrayScanner.SystemLib;
  using Agilent.MicroArrayScanner.SubSysLib;
  using Agilent.MicroArrayScanner.UtilLib;
  using Agilent.MicroArrayScanner.LogLib;

  using Agilent.MicroArrayScanner.UtilLib.Lexicon;
  
  /// <summary>
  /// Inventory software test for Autoloader subsystem A2.
  /// </summary>
  public class AutoLoader_A2_CassetteHomeAndLimit
  {
    protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

    /// <summary>
    /// Filled in by HTLS.SetupReport through its ref parameter and used as the prefix for the dump
    /// and plot file names, so it is empty until Run has called SetupReport.
    /// </summary>
    private string outputFolder = "";

    // Test Params
    private int NumberOfCycles = 10;

    private ScriptEnvironment Env;

    private ScannerMgrClass ScannerMgr;

    private Instrument Instr;

    private CassetteClass Cass;

    private DSPTraceClass DSPTrace;

    private HWTestLibSupport HTLS;

    /// <summary>
    /// Only EvaluateTest sets this to false, and nothing in this class sets it back to true.
    /// </summary>
    private bool testPassed = true;

    /// <summary>
    /// Trace dump columns as numbers, keyed by the names in TraceNames; LoadData replaces the whole
    /// dictionary.
    /// </summary>
    private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();

    /// <summary>
    /// The same dump read as text, needed for the controller mode column, whose values are mode
    /// names rather than numbers.
    /// </summary>
    private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();

    /// <summary>
    /// ProcessMoveRegion appends to this list and the position error list in step, so both always
    /// have the same length; neither is cleared here.
    /// </summary>
    private List<double> MovePositionData = new List<double>();

    private List<double> MovePositionErrorData = new List<double>();

    /// <summary>
    /// Caches the instrument's subsystems for the other methods and creates the report helper for
    /// this serial number; Run uses these fields, so this must be called first.
    /// </summary>
    public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
    {
      Env = env;
      ScannerMgr = scannerMgr;
      Instr = ScannerMgr.Instrument;
      Cass = Instr.Cassette;
      DSPTrace = Instr.DSPTrace;
      HTLS = new HWTestLibSupport(Instr.SerialNumber);
      HTLS.Make = Instr.Make;
      HTLS.Model = Instr.Model;
    }

    /// <summary>
    /// Level 2 gives 15 cycles and any other level gives 3, replacing the field's initial value; it
    /// writes to the HTLS report, so it must run after SetupReport.
    /// </summary>
    private void SetTestParams()
    {
      switch(Env.TestLevel)
      {
        case 1:
          NumberOfCycles = 3;
          break;

        case 2:
          NumberOfCycles = 15;
          break;

        default:
          NumberOfCycles = 3;
          break;
      }

      // Log test params
      HTLS.WriteLine(" ");
      Env.Report.WriteLine("Test Params");
      Env.Report.WriteLine(string.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
      HTLS.ReportSubSectionHeader("Test Params");
      HTLS.WriteReportResult(string.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
    }

    /// <summary>
    /// A2: Homing And Move Limits Test
    /// </summary> 
    public void Run()
    {
      Env.Report.WriteLine("-");
      Env.Report.WriteLine(string.Format("- Cassette Test A2: Homing and Move Limits Test."));
      Env.Report.WriteLine("-");

      // Check that the loader arm is not in the cassette path
      if (Instr.Loader.LoadSensorInCassette)
      {
        Env.Report.WriteLine(string.Format("Failed to run this test: Loader arm is in cassette path!"));
        Logger.Instance.Log((int)UtilLib.Lexicon.Activity.InitLoader.Info.LoaderInCassette, new object[] { });
        return;
      }

      HTLS.SetupReport(ref outputFolder, "Autoloader", "CassetteHoming", "Cassette Home and Move Limits Test");
      SetTestParams();

      DSPTrace.Clear();
      DSPTrace.SetTraceChannel(0x7E020301);  // Time Stamp
      DSPTrace.SetTraceChannel(0x03011901);  // Controller Mode
      DSPTrace.SetTraceChannel(0x03011904);  // Commanded Position
      DSPTrace.SetTraceChannel(0x03011905);  // Actual Position 
      DSPTrace.SetTraceChannel(0x03011907);  // Position Error
      // The test starts and stops the trace itself; the buffer sizes and rate set here take effect
      // only through the SetTraceParams call that follows.
      DSPTrace.DSPTraceParams.PreTriggerSize = 100000;
      DSPTrace.DSPTraceParams.PostTriggerSize = 0;
      DSPTrace.DSPTraceParams.TraceRate = 125;
      DSPTrace.SetTraceParams();

      // The order must match TraceNames, because ProcessMoveRegion reads index 1 as the mode, 2 as
      // the commanded position and 4 as the position error.
      int[] TraceChannels = { 0x7E020301, 0x03011901, 0x03011904, 0x03011905, 0x03011907 };
      string[] TraceNames = { "TimeStamp",  "Mode",     "CommandedPos",      "ActualPos", "PositionError" };
      bool abortedOnException = false;
      string ExceptionMsg = String.Empty;
      string testDataFileName = outputFolder + "CassetteHomingAndLimitsTest.txt";

      try
      {
        // Setup trace dump file map for the cassette
        DSPTrace.SetDumpFileMap(TraceChannels, TraceNames);

        Env.Report.WriteLine("Running homing and limits test...");
        List<double> PositionErrorAtHighLimit = new List<double>();
        List<double> PositionErrorAtLowLimit = new List<double>();

        // One trace spans all cycles, so the dump holds every homing and limit move.
        DSPTrace.Start();
        for (int i = 1; i <= NumberOfCycles; ++i)
        {
          // A stop request is only checked here, so a cycle that has begun always finishes its
          // homing and both moves.
          if (Env.StopRequested)
            break;

          Env.Report.WriteLine(string.Format("Home and Limits testing: cycle = {0}", i));

          // Homing 
          Env.Report.WriteLine("Homing...");
          // Uninitializing first makes Home perform a fresh homing in every cycle.
          Cass.Uninitialize();
          Thread.Sleep(500);
          Cass.Home();
          Cass.Hold();
          Thread.Sleep(500);

          // Move to high motion limit
          Env.Report.WriteLine("Moving to HighMotionLimit position...");
          Cass.Move(Cass.GeneralParams.HighMotionLimit);
          // Error is encoder minus target in the units of GeneralParams, and the report multiplies
          // by 1000 to show mm; for example a limit of 0.050 read as 0.05002 stores 0.00002 and
          // prints 0.020 mm.
          PositionErrorAtHighLimit.Add(Cass.EncoderPosition - Cass.GeneralParams.HighMotionLimit);
          // Index i - 1 is this cycle's entry, because i starts at 1 and each cycle adds exactly
          // one value.
          Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                                                                    PositionErrorAtHighLimit[i - 1] * 1000,
                                                                    Cass.EncoderPosition * 1000));
          Thread.Sleep(500);

          // Move to low motion limit
          Env.Report.WriteLine("Moving to LowMotionLimit position...");
          Cass.Move(Cass.GeneralParams.LowMotionLimit);
          PositionErrorAtLowLimit.Add(Cass.EncoderPosition - Cass.GeneralParams.LowMotionLimit);
          Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                                                                    PositionErrorAtLowLimit[i - 1] * 1000,
                                                                    Cass.EncoderPosition * 1000));
          Thread.Sleep(500);
        }

        // Stop Dump Trace buffer
        DSPTrace.Stop();
        // The dump is written only after WaitForTraceCompletion has seen ModeComplete.
        WaitForTraceCompletion();
        DSPTrace.Dump(testDataFileName, true);
        DSPTrace.ClearTraceBuffer();

        // Process data
        if (!Env.StopRequested)
        {
          // Move to HighMotionLimit data
          HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to HighMotionLimit position [{0:F3} mm]",
                                                     Cass.GeneralParams.HighMotionLimit * 1000));

          // Stats in mm
          double convUnits = 1000;
          // The reported Max is the larger magnitude of the extremes; with a max of 0.012 mm and a
          // min of -0.030 mm it prints 0.030 mm.
          double high = Stats.Max(PositionErrorAtHighLimit) * convUnits;
          double low = Stats.Min(PositionErrorAtHighLimit) * convUnits;
          Stats.Mean(PositionErrorAtHighLimit);
          double sd = Stats.StdDev(PositionErrorAtHighLimit) * convUnits;
          HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                                  Math.Abs(Math.Max(Math.Abs(high),Math.Abs(low))), sd));

          // Move to LowMotionLimit data
          HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to LowMotionLimit position [{0:F3} mm]",
                                                     Cass.GeneralParams.LowMotionLimit * 1000));
          high = Stats.Max(PositionErrorAtLowLimit) * convUnits;
          low = Stats.Min(PositionErrorAtLowLimit) * convUnits;
          Stats.Mean(PositionErrorAtLowLimit);
          sd = Stats.StdDev(PositionErrorAtLowLimit) * convUnits;
          HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                                  Math.Abs(Math.Max(Math.Abs(high), Math.Abs(low))), sd));

          // Reads back the dump file written above.
          ProcessData(testDataFileName, TraceNames);
        }
      }
      catch (Exception e)
      {
        // This flag makes the finally block report Fail whatever testPassed holds.
        abortedOnException = true;
        ExceptionMsg = string.Format("Home and Limits test failed: {0}", e.Message);
        Env.Report.WriteLine(ExceptionMsg);
        HTLS.WriteLine(ExceptionMsg);
        HTLS.ExceptionOccurred = true;
      }
      finally
      {
        // Make sure the Dump Buffer is in idle
        if (DSPTrace.Mode != UtilLib.Lexicon.DSP.Trace.TraceModes.ModeIdle)
        {
          DSPTrace.Stop();
          WaitForTraceCompletion();
          DSPTrace.Dump(testDataFileName, true);
          DSPTrace.ClearTraceBuffer();
        }

        // Put in holding position safe!
        try
        {
          // A failure here is only written to the report and does not change the test result.
          Cass.Home();
          Cass.Hold();
        }
        catch (Exception f)
        {
          ExceptionMsg = string.Format("Failed to move Cassette to safe (home) position: {0}", f.Message);
          Env.Report.WriteLine(ExceptionMsg);
        }

        // Present report
        HTLS.WriteLine(" ");
        HTLS.WriteLine(" ");
        HTLS.ReportSubSectionHeader("Results");
        if (abortedOnException)
        {
          Env.ScriptResult = "Fail";
          HTLS.WriteReportResult(string.Format("Overall: Cassette Homing And Limits Test [Fail]"));
          HTLS.WriteSummaryResult(string.Format("Overall: Cassette Homing And Limits Test [Fail]"));
        }
        else
        {
          if (Env.StopRequested)
          {
            Env.Report.WriteLine("USER STOPPED TEST!");
            HTLS.WriteLine("USER STOPPED TEST!");
            HWTestLibSupport.TestAborted = true;
          }

          // On this path the result strings are "Passed" or "Failed", while the exception path
          // sets "Fail".
          Env.ScriptResult = (testPassed) ? "Passed" : "Failed";

          HTLS.WriteReportResult(string.Format("Overall: Cassette Homing And Limits Test [{0}]", (testPassed) ? "Pass" : "Fail"));
          HTLS.WriteSummaryResult(string.Format("Overall: Cassette Homing And Limits Test [{0}]", (testPassed) ? "Pass" : "Fail"));
        }
        HTLS.CloseReport();

        Env.Report.WriteLine("Script Finished");
      }
    }

    /// <summary>
    /// LoadData must come first, because ProcessMoveRegion reads the dictionaries it fills;
    /// evaluation uses MaxFollowingError, while the plot draws FollowingErrorTolerance.
    /// </summary>
    public void ProcessData(string dumpFile, string[] TraceNames)
    {
      LoadData(dumpFile);
      ProcessMoveRegion(TraceNames);
      EvaluateTest(MovePositionErrorData);
      PresentStats(MovePositionErrorData);
      PlotMotionErrorData(MovePositionData, MovePositionErrorData, Cass.GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);
      AddCsvDataFileLink(dumpFile);
    }

    public void PresentStats(List<double> data)
    {
      HTLS.WriteLine(" ");

      // Stats in mm
      double convUnits = 1000;
      // As in Run, the larger magnitude of the max and min, scaled to mm, is reported as Max.
      double high = Stats.Max(MovePositionErrorData) * convUnits;
      double low = Stats.Min(MovePositionErrorData) * convUnits;
      Stats.Mean(MovePositionErrorData);
      double sd = Stats.StdDev(MovePositionErrorData) * convUnits;
      HTLS.ReportSubSectionHeader("Cassette Motion Performance Statistics");
      HTLS.WriteReportResult(string.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                              Math.Abs(Math.Max(Math.Abs(high), Math.Abs(low))), sd));
    }

    /// <summary>
    /// Scans the mode column from sample 100 onward. A start is recorded one sample after the first
    /// ModeMove sample, and an end one sample before the first non-move sample. Intervals under 5
    /// samples are dropped. Example: ModeMove at 200 to 299 gives start 201 and, at i = 300, end
    /// 299; 300 - 201 is 99, so it is kept, and GetRange(201, 98) copies samples 201 to 298.
    /// ModeMove only at 200 to 202 is dropped, because 203 - 201 is 2.
    /// </summary>
    public void ProcessMoveRegion(string[] TraceNames)
    {
      bool moving = false;
      List<int> startPoint = new List<int>();
      List<int> endPoint = new List<int>();

      if (TxtData.Count > 0)
      {
        int i = 100;
        List<string> modeData = TxtData[TraceNames[1]];
        for (; i < modeData.Count; ++i)
        {
          if (!moving && modeData[i].Contains(".ModeMove"))
          {
            startPoint.Add(i + 1);
            moving = true;
          }

          if (moving && !modeData[i].Contains(".ModeMove"))
          {
            endPoint.Add(i - 1);
            moving = false;

            // Remove bad detection 
            if (i - startPoint[startPoint.Count - 1] < 5)
            {
              startPoint.RemoveAt(startPoint.Count - 1);
              endPoint.RemoveAt(endPoint.Count - 1);
            }
          }
        }

        // Close the last move interval if it is still open
        if (startPoint.Count > endPoint.Count)
        {
          // Here i equals the sample count, so an interval still open at the end closes two
          // samples before the last index plus one.
          endPoint.Add(i - 2);
        }

        if (startPoint.Count == endPoint.Count)
        {
          for (i = 0; i < startPoint.Count; ++i)
          {
            MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(startPoint[i], endPoint[i] - startPoint[i]));
            MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(startPoint[i], endPoint[i] - startPoint[i]));
          }
        }
        else
        {
          // Thrown when the start and end counts differ; Run catches it and reports Fail.
          throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match."));
        }
      }
    }

    /// <summary>
    /// Compares the signed error, so only samples above MaxFollowingError clear testPassed, and any
    /// single such sample is enough.
    /// </summary>
    public void EvaluateTest(List<double> feData)
    {
      foreach (double pos in feData)
      {
        // Check pos against spec and evaluate result
        if (pos > Cass.MaxFollowingError)
        {
          testPassed = false;
        }
      }
    }

    public void LoadData(string dataFile)
    {
      char saved = Stats.ValueDelimiter;
      // The dump is tab-delimited, so the shared Stats delimiter is switched for both loads and
      // then put back to its previous value.
      Stats.ValueDelimiter = '\t';

      // Load trace data
      DoubleData = Stats.LoadCSV(dataFile);
      TxtData = Stats.LoadCSVTable(dataFile);

      Stats.ValueDelimiter = saved;
    }

    /// <summary>
    /// The CSV is written next to the text dump, and the link uses only its file name, so it
    /// resolves relative to the report.
    /// </summary>
    public void AddCsvDataFileLink(string fileName)
    {
      // Convert the data into csv format
      Stats.ConvertTxt2Csv(fileName);

      HTLS.WriteLine(" ");
      HTLS.ReportSubSectionHeader("Homing Data File Links");
      string csvFile = fileName.Replace(".txt", ".csv");
      string localFileName = Path.GetFileName(csvFile); ;
      Path.GetFileNameWithoutExtension(csvFile);
      HTLS.InsertExplicitLink(localFileName, "Home And Limits Test Data File");
    }

    public void WaitForTraceCompletion()
    {
      // Polls once per second and logs the mode each time; the only exit is the trace reaching
      // ModeComplete.
      while(true)
      {
        string msg = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
        Env.Report.WriteLine(msg);
        if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
        {
          break;
        }
        Env.Sleep(1000);
      }
    }

    /// <summary>
    /// Plots the commanded positions and the position errors of the cassette moves.
    /// </summary>
    /// <param name="CmdPositionData">Commanded positions during the moves</param>
    /// <param name="PositionErrData">Position errors during the moves</param>
    /// <param name="errSpec">Following error tolerance</param>
    /// <param name="dataSamplingRate">Trace rate of the data</param>
    public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
    {
      HTLS.WriteLine(" ");
      HTLS.WriteLine(" ");
      HTLS.ReportSubSectionHeader("Motion Performance Plots");

      // Dimension data array
      List<double> idx = new List<double>();
      List<double> commandedPosData = new List<double>();
      List<double> motionErrorData = new List<double>();

      // The x axis is the sample index within the joined move intervals, and both series are
      // scaled by 1000 to mm; the error list is indexed with the commanded list's count, which
      // works because ProcessMoveRegion fills both lists to the same length.
      for (int i = 0; i < CmdPositionData.Count; ++i)
      {
        idx.Add(i);
        commandedPosData.Add(CmdPositionData[i] *1000);
        motionErrorData.Add(PositionErrData[i]*1000);
      }

      // Commanded Position plot
      HTLS.WriteReportResult(string.Format("Commended Positions"));
      string fileName = "CassetteMotion_CommandedPos_Plot";
      string[] legend = { "MotionStep", "CommandedPos" };
      Stats.Plot(idx.ToArray(), commandedPosData.ToArray(), string.Format("{0}{1}", outputFolder + "\\", fileName), "Motion Step", "Commanded Position (mm)", legend, false, false);
      HTLS.InsertLink(fileName, "[Cassette Motion Commanded Position Plot]");
      HTLS.WriteLine(" ");

      // Position Error plot
      HTLS.WriteReportResult(string.Format("Position Errors"));
      List<double> highErrSpec = new List<double>();
      List<double> lowErrSpec = new List<double>();
      // One upper and one lower tolerance value per sample, so the limits plot as flat lines over
      // the same x range as the error series.
      for (int i = 0; i < CmdPositionData.Count; ++i)
      {
        highErrSpec.Add(errSpec*1000);
        lowErrSpec.Add(-errSpec *1000);
      }
      List<double[]> y = new List<double[]>();
      y.Add(motionErrorData.ToArray());
      y.Add(highErrSpec.ToArray());
      y.Add(lowErrSpec.ToArray());
      fileName = "CassetteMotion_PositionErr_Plot";
      legend = new string[] { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };
      string xLabel = "Motion step";
      string yLabel = "Position Error";
      xLabel += string.Format(" [Data Rrace Rate = {0}]", dataSamplingRate);
      yLabel += string.Format(" [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec*1000);
      // The three y series are passed in the order error, upper limit, lower limit, which the
      // legend entries after "MotionStep" follow.
      Stats.Plot(y, idx.ToArray(), outputFolder + "\\" + fileName, xLabel, yLabel, legend, false, false);
      HTLS.InsertLink(fileName, "[Cassette Motion Position Error Plot]");
      HTLS.WriteLine(" ");
    }
  }
}
