/*
 * Runs a loader motion test. After homing, the loader moves back and forth between its ReadyToLoad
 * and LoadComplete positions while a DSP trace records time, mode, commanded position, actual
 * position and position error. Setup must run first to bind the environment, instrument, loader,
 * trace and report helper. Run then calls SetTestParams, drives the cycles and records the
 * encoder-minus-target error at each stop. After the trace is dumped to a tab-delimited file, the
 * stop errors are checked against a +/-0.005 mm limit, and ProcessData reloads the dump, cuts out
 * the samples whose mode reads as moving, and reports statistics, plots and a CSV link. A finally
 * block tries to stop the trace and home the loader before the pass/fail result is written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    //! \addtogroup Scripts
    //@{

    /**
     * AutoLoader Loading Motion Test.
     * 
     * \param ScriptEnvironment Provides access to the script environment.
     * \param ScannerMgrClass ScannerMgr Provides access to the libraries with which you can interact
     *     with the instrument subsystems or take and process scans.
     * 
     */
    public class AutoLoader_G1_LoaderHomeAndLoadPositions
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private LoaderClass Ldr;
        private DSPTraceClass DSPTrace;
        private UtilLib.HWTestLibSupport HTLS;
        private string outputFolder = "";
        private int numCycles = 3;
        private bool testPassed = true;
        /// <summary>
        /// Limit in mm on each stop's absolute error. Run divides it by 1000 to compare it with raw
        /// errors, which the reports multiply by 1000 to show in mm.
        /// </summary>
        private double expectedPosErrRange = 0.005; // +/- mm
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon m_Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon.Instance;


        /// <summary>
        /// Holds one encoder-minus-commanded error per completed cycle, in raw units. The entry for
        /// cycle n is at index n-1, and the report lines in Run rely on that.
        /// </summary>
        List<double> ReadyToLoadPosError = new List<double>();
        List<double> LoadCompletePosError = new List<double>();

        // key = TraceName, value is corresponding data column.
        Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();

        // key = TraceName, value is corresponding data column of original string.
        Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        /// <summary>
        /// Filled by ProcessMoveRegion with the commanded position and position error samples of
        /// every kept move region, appended region after region so the two lists stay in step.
        /// </summary>
        List<double> MovePositionData = new List<double>();
        List<double> MovePositionErrorData = new List<double>();


        #region Setup

        /// <summary>
        /// Must be called before Run. It binds the environment and instrument subsystems and
        /// creates the report helper from the instrument's serial number, make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Ldr = Instr.Loader;
            DSPTrace = Instr.DSPTrace;
            HTLS = new UtilLib.HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            // Test level picks the cycle count: 1 gives 3, 2 gives 15, 3 gives 50, and any other
            // level falls back to 3.
            switch (Env.TestLevel)
            {
                case 1:
                    numCycles = 3;
                    break;

                case 2:
                    numCycles = 15;
                    break;

                case 3:
                    numCycles = 50;
                    break;

                default:
                    numCycles = 3;
                    break;
            }
            HTLS.WriteLine(" ");

            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(string.Format("Test level {0}. Number of testing cycles: {1}", Env.TestLevel, numCycles));

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Test level {0}. Number of testing cycles: {1}", Env.TestLevel, numCycles));
            HTLS.WriteReportResult(string.Format("Expected Position Error Range: +/- {0:F3} mm", expectedPosErrRange));
        }

        #endregion Setup


        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test G1: Loader Loading Motion Test.");
            Env.Report.WriteLine("-");


            // SetupReport fills outputFolder through ref, so it must run before dumpFile is built
            // below.
            HTLS.SetupReport(ref outputFolder, "Autoloader", "LoaderMotion", "Loader Loading Motion Test");
            SetTestParams();

            DSPTrace.Clear();
            DSPTrace.SetTraceChannel(0x7E020301);   // trace time
            DSPTrace.SetTraceChannel(0x03020E01); // loader mode
            DSPTrace.SetTraceChannel(0x03020E03); // loader commanded position
            DSPTrace.SetTraceChannel(0x03020E04); // loader actual position
            DSPTrace.SetTraceChannel(0x03020E05); // loader position error
            // Uses 25000 pre-trigger samples, no post-trigger samples and a trace rate of 125. The
            // rate is later shown in the error plot's subtitle.
            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;
            DSPTrace.SetTraceParams();

            // The keys are listed in the same order as the SetTraceChannel calls above, and
            // mapDataItems names their dump columns in that order. ProcessMoveRegion looks columns
            // up by these names (Mode, CommandedPos, PositionError).
            int[] mapKeys = {0x7E020301,// trace time
                                0x03020E01, // loader mode
                                0x03020E03, // loader commanded position
                                0x03020E04, // loader actual position
                                0x03020E05}; // loader position error

            string[] mapDataItems = { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };
            bool exceptionOccurred = false;
            string exceptionMessage = string.Empty;
            string dumpFile = outputFolder + "LoaderLoadingMotionTest.txt" ;

            try
            {
                DSPTrace.SetDumpFileMap(mapKeys, mapDataItems);
                // Both target positions are read from the loader once, before any motion, and
                // reused for every cycle.
                double cmdLdReadyToLoadPos = Ldr.Position(0x03020C42); // ReadyToLoad
                double cmdLdLoadCompletePos = Ldr.Position(0x03020C43); // LoadComplete

                Env.Report.WriteLine("Running Loading Motion test...");

                Env.Report.WriteLine("Homing...");

                // The trace starts before homing, so the dump also covers the homing move.
                // ProcessMoveRegion skips the first 100 samples.
                DSPTrace.Start();
                Ldr.Home();
                Ldr.Hold();
                System.Threading.Thread.Sleep(500);

                for (int cycle = 1; cycle <= numCycles; cycle++)
                {
                    // A stop request ends the loop early. The statistics block below is then
                    // skipped too, so testPassed keeps its initial true.
                    if (Env.StopRequested)
                        break;

                    Env.Report.WriteLine("Loading motion testing: cycle = " + cycle);

                    Env.Report.WriteLine("Moving to ReadyToLoad position...");
                    Ldr.Move(cmdLdReadyToLoadPos);
                    Ldr.Hold();

                    // The error is read after Hold returns, as encoder position minus commanded
                    // target. For example, an encoder reading of 0.012003 against a target of
                    // 0.012 gives 0.000003, printed as 0.003 mm.
                    ReadyToLoadPosError.Add(Ldr.EncoderPosition - cmdLdReadyToLoadPos);

                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]", ReadyToLoadPosError[cycle - 1] * 1000.0, Ldr.EncoderPosition * 1000.0));
                    Thread.Sleep(500);

                    // Loading Segment - out
                    Env.Report.WriteLine("Moving to LoadComplete position...");
                    Ldr.Move(cmdLdLoadCompletePos);
                    Ldr.Hold();

                    LoadCompletePosError.Add(Ldr.EncoderPosition - cmdLdLoadCompletePos);

                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]", LoadCompletePosError[cycle - 1] * 1000.0, Ldr.EncoderPosition * 1000.0));
                    Thread.Sleep(500);
                }

                // Stops the trace, waits until it reports complete, dumps it with the column map
                // set earlier, and clears the buffer. ProcessData later reads this dump file.
                DSPTrace.Stop();
                WaitForTraceCompletion();
                DSPTrace.Dump(dumpFile, true);
                DSPTrace.ClearTraceBuffer();


                // Report stats
                if (!Env.StopRequested)
                {
                    HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to ReadyToLoad position [{0:F3} mm]", cmdLdReadyToLoadPos * 1000.0));
                    double conversionUnit = 1000.0;
                    double max = UtilLib.Stats.Max(ReadyToLoadPosError) * conversionUnit;
                    double min = UtilLib.Stats.Min(ReadyToLoadPosError) * conversionUnit;
                    double mean = UtilLib.Stats.Mean(ReadyToLoadPosError);
                    double stdDev = UtilLib.Stats.StdDev(ReadyToLoadPosError) * conversionUnit;
                    // The reported max is the larger magnitude of max and min. For example, max
                    // 0.002 mm and min -0.004 mm report 0.004 mm.
                    HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(max), Math.Abs(min))), stdDev));

                    HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to LoadComplete position [{0:F3} mm]", cmdLdLoadCompletePos * 1000.0));
                    max = UtilLib.Stats.Max(LoadCompletePosError) * conversionUnit;
                    min = UtilLib.Stats.Min(LoadCompletePosError) * conversionUnit;
                    mean = UtilLib.Stats.Mean(LoadCompletePosError);
                    stdDev = UtilLib.Stats.StdDev(LoadCompletePosError) * conversionUnit;
                    HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(max), Math.Abs(min))), stdDev));
                    // Every stop error must lie within the limit. Here 0.005 / 1000 = 0.000005
                    // raw, so a single error of 0.000006 (0.006 mm) in either list fails the test.
                    if (!EvaluateTest(ReadyToLoadPosError, expectedPosErrRange / conversionUnit) || !EvaluateTest(LoadCompletePosError, expectedPosErrRange / conversionUnit))
                        testPassed = false;
                    // ProcessData runs only here, after a dump was written and no stop was
                    // requested.
                    ProcessData(dumpFile, mapDataItems);
                }

            } // end try
            catch (Exception e)
            {
                // An exception from any step in the try marks the run failed, whatever testPassed
                // holds. Its message goes to both the script report and the HTLS report.
                exceptionOccurred = true;
                exceptionMessage = string.Format("Loader Loading motion test failed: {0}", e.Message);
                Env.Report.WriteLine(exceptionMessage);
                HTLS.WriteLine(exceptionMessage);
                HTLS.ExceptionOccurred = true;
            }

            // Cleanup
            finally
            {
                // If the try ended before the trace was stopped, the trace is stopped and dumped
                // here so the captured data is still saved.
                if (DSPTrace.Mode != UtilLib.Lexicon.DSP.Trace.TraceModes.ModeIdle)
                {
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.Dump(dumpFile, true);
                    DSPTrace.ClearTraceBuffer();
                }

                // Homing is attempted whether the try succeeded or threw. A homing failure is only
                // logged, so it does not replace an earlier exception or change the result.
                try
                {
                    Ldr.Home();
                    Ldr.Hold();
                }
                catch (Exception e)
                {
                    exceptionMessage = string.Format("Failed to move Loader to safe (home) position: {0}", e.Message);
                    Env.Report.WriteLine(exceptionMessage);
                }


            }

            HTLS.ReportSubSectionHeader("Results");
            // An exception gives Fail. Otherwise testPassed decides Passed or Failed, and a stop
            // request also sets the shared TestAborted flag.
            if (exceptionOccurred)
            {
                Env.ScriptResult = "Fail";
                HTLS.WriteReportResult(string.Format("Overall: Loading Motion Test [{0}]", "Fail"));
                HTLS.WriteSummaryResult(string.Format("Overall: Loading Motion Test [{0}]", "Fail"));
            }
            else
            {
                // Set the script result.
                if (Env.StopRequested)
                {
                    Env.Report.WriteLine("USER STOPPED TEST!");
                    HTLS.WriteLine("USER STOPPED TEST!");
                    UtilLib.HWTestLibSupport.TestAborted = true;
                }

                if (testPassed)
                    Env.ScriptResult = "Passed";
                else
                    Env.ScriptResult = "Failed";

                HTLS.WriteReportResult(string.Format("Overall: Loading Motion Test [{0}]", testPassed ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(string.Format("Overall: Loading Motion Test [{0}]", testPassed ? "Pass" : "Fail"));
            }

            HTLS.CloseReport();

            Env.Report.WriteLine("Script Finished");
        }

        /// <summary>
        /// Reloads the dump, extracts the move-region samples, reports their statistics, plots them
        /// against the loader's following error tolerance, and links a CSV copy. The order matters
        /// because each step reads what the one before it filled.
        /// </summary>
        public void ProcessData(string dumpFile, string[] TraceNames)
        {
            // Load data
            LoadData(dumpFile);
            ProcessMoveRegion(TraceNames);
            PresentStats(MovePositionData, MovePositionErrorData);
            PlotMotionErrorData(MovePositionData, MovePositionErrorData, this.Ldr.GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);
            AddCsvDataFileLink(dumpFile);
        }


        public void PresentStats(List<double> posData, List<double> feData)
        {
            HTLS.WriteLine(" ");
            double conversionUnit = 1000.0;

            // Statistics come from the MovePositionErrorData field filled by ProcessMoveRegion.
            // Raw values are multiplied by 1000 to give mm.
            double maxPosErr = Stats.Max(MovePositionErrorData) * conversionUnit;
            double minPosErr = Stats.Min(MovePositionErrorData) * conversionUnit;
            double meanPosErr = Stats.Mean(MovePositionErrorData);
            double stdDevPosErr = Stats.StdDev(MovePositionErrorData) * conversionUnit;
            HTLS.ReportSubSectionHeader("Loader Loading Motion Performance Statistics");
            HTLS.WriteReportResult(string.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(maxPosErr), Math.Abs(minPosErr))), stdDevPosErr));
        }

        /// <summary>
        /// Finds runs of samples whose mode text contains .ModeMove and copies their commanded
        /// position and error samples, scanning from sample 100. A run at 200 to 260 gives start
        /// 201 (set at i=200) and end 260 (set at i=261), and GetRange(201, 59) copies samples 201
        /// through 259. A run where i minus start is under 5 is dropped; for modes at 300 to 302,
        /// 303 - 301 = 2.
        /// </summary>
        public void ProcessMoveRegion(string[] TraceNames)
        {
            bool MoveRegion = false;
            List<int> MoveStart = new List<int>();
            List<int> MoveEnd = new List<int>();

            // With no text data loaded, nothing is added and the move lists keep whatever they
            // held.
            if (this.TxtData.Count > 0)
            {
                int i = 100;
                List<string> tracestring = this.TxtData[TraceNames[1]];

                while (i < tracestring.Count)
                {
                    if (!MoveRegion && tracestring[i].Contains(".ModeMove"))
                    {
                        MoveStart.Add(i + 1);
                        MoveRegion = true;
                    }

                    if (MoveRegion && !(tracestring[i].Contains(".ModeMove")))
                    {
                        MoveEnd.Add(i - 1);
                        MoveRegion = false;

                        if (i - MoveStart[MoveStart.Count - 1] < 5)
                        {
                            MoveStart.RemoveAt(MoveStart.Count - 1);
                            MoveEnd.RemoveAt(MoveEnd.Count - 1);
                        }
                    }
                    i++;
                }

                // A run still open when the trace ends is closed at Count - 2.
                if (MoveStart.Count > MoveEnd.Count)
                    MoveEnd.Add(i - 2);

                if (MoveStart.Count == MoveEnd.Count)
                {
                    i = 0;

                    while (i < MoveStart.Count)
                    {
                        MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(MoveStart[i], (MoveEnd[i] - MoveStart[i])));
                        MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(MoveStart[i], (MoveEnd[i] - MoveStart[i])));
                        i++;
                    }
                }
                else
                {
                    // Mismatched start and end counts throw, and Run's catch turns that into a
                    // Fail.
                    throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match."));
                }
            }
        }

        /// <summary>
        /// Returns false at the first item whose magnitude exceeds evalSpec, and true otherwise, so
        /// an empty list passes. The comparison is strict, so an error exactly at the limit passes.
        /// </summary>
        public bool EvaluateTest(List<double> testData, double evalSpec)
        {
            foreach (double item in testData)
            {
                if (Math.Abs(item) > evalSpec)
                {
                    return false;
                }
            }
            return true;
        }



        public void LoadData(string dataFile)
        {
            // Stats.ValueDelimiter is shared state. It is switched to tab for the tab-delimited
            // dump and set back to its previous value after both loads.
            Char prevDelimiter = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            // The same file is loaded twice: as numbers for the position columns, and as text for
            // the mode column that ProcessMoveRegion searches.
            this.DoubleData = Stats.LoadCSV(dataFile);
            this.TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = prevDelimiter;
        }


        /// <summary>
        /// This function assumes that the caller already has already called ProcessData(string dumpFile, string[] TraceNames) to store data to collections and lists.
        /// </summary>
        public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
        {

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Motion Performance Plots");

            List<double> timeData = new List<double>();
            List<double> CmdPosData = new List<double>();
            List<double> PosErrData = new List<double>();

            // The x axis is the sample index within the joined move data, not time. Positions and
            // errors are multiplied by 1000 to give mm, and PositionErrData must hold at least as
            // many samples as CmdPositionData.
            for (int ii = 0; ii < CmdPositionData.Count; ++ii)
            {
                timeData.Add((double)ii);
                CmdPosData.Add(CmdPositionData[ii] * 1000.0);
                PosErrData.Add(PositionErrData[ii] * 1000.0);
            }

            HTLS.WriteReportResult("Commended Positions");
            string CmdPositionPlotFile = "LoaderMotion_CommandedPos_Plot";

            string[] CmdPositionLegends = { "MotionStep", "CommandedPos" };
            Stats.Plot(timeData.ToArray(), CmdPosData.ToArray(), string.Format("{0}{1}",
                    outputFolder + "\\",
                    CmdPositionPlotFile),
                    "Motion Step", "Commanded Position (mm)",
                    CmdPositionLegends, false, false);

            HTLS.InsertLink(CmdPositionPlotFile, "[Loader Motion Commanded Position Plot]");
            HTLS.WriteLine(" ");

            HTLS.WriteReportResult("Position Errors");

            List<double> errTorUpper = new List<double>();
            List<double> errTorLower = new List<double>();

            // Builds two constant series at plus and minus errSpec in mm, one value per sample, so
            // they span the same x range as the error.
            for (int jj = 0; jj < CmdPositionData.Count; ++jj)
            {
                errTorUpper.Add(errSpec * 1000.0);
                errTorLower.Add(errSpec * (-1.0) * 1000.0);
            }

            List<double[]> posErrorData = new List<double[]>();
            posErrorData.Add(PosErrData.ToArray());
            posErrorData.Add(errTorUpper.ToArray());
            posErrorData.Add(errTorLower.ToArray());

            string errPlotFile = "LoaderMotion_PositionErr_Plot";

            string[] errLegends = { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };
            string subTitle = string.Format("Motion step [Data Rrace Rate = {0}]", (object)dataSamplingRate);
            string yLabel = string.Format("Position Error [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec * 1000.0);
            // Plots the three y series against the shared sample-index x array.
            Stats.Plot(posErrorData, timeData.ToArray(), outputFolder + "\\" + errPlotFile,
                subTitle, yLabel,
                errLegends, false, false);

            HTLS.InsertLink(errPlotFile, "[Loader Motion Position Error Plot]");
            HTLS.WriteLine(" ");
        }
        /// <summary>
        /// Polls the trace mode once a second, logging it each time, and returns only when it reads
        /// ModeComplete.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string traceProcessStatus = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode);
                Env.Report.WriteLine(traceProcessStatus);

                if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
                    break;

                Env.Sleep(1000);
            }
        }


        #region Static links

        public void AddCsvDataFileLink(string fileName)
        {
            // The CSV copy is expected next to the dump, with .txt replaced by .csv. The link is
            // given only its file name.
            Stats.ConvertTxt2Csv(fileName);
            HTLS.ReportSubSectionHeader("Loading Motion Data File Links");
            string txtFile = fileName;
            string csvFile = txtFile.Replace(".txt", ".csv");
            string justFilename = Path.GetFileName(csvFile);
            string PwOFilename = Path.GetFileNameWithoutExtension(csvFile);
            HTLS.InsertExplicitLink(justFilename, "Loading Motion Test Data File");
        }
        #endregion Static links
        #endregion Run
    }
    //@}
}
