/*
 * Tests loader homing and motion limits: the loader is homed repeatedly and moved to the park
 * position and to the low motion limit, while a DSP trace records mode, commanded position, actual
 * position and position error. Run configures and starts the trace, runs NumberOfCycles cycles and
 * records how far the encoder lands from each target. It then stops the trace, waits for
 * completion and dumps it to a tab-delimited file. ProcessData reloads that file, cuts out the
 * samples taken while the mode shows a move, checks them against the maximum following error, and
 * reports statistics, plots and a file link. The finally block stops any running trace, tries to
 * home and hold the loader, and writes the overall result.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using LoaderTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader.TraceChannels;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_A1_LoaderHomeAndLimits
    {
        // class objects
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        LoaderClass Ldr;
        DSPTraceClass DSPTrace;
        HWTestLibSupport HTLS;
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        // global data
        string outputFolder = "";
        /// <summary>
        /// Default only; SetTestParams replaces it with 3 or 15 depending on the test level.
        /// </summary>
        int NumberOfCycles = 10;
        /// <summary>
        /// Set false by EvaluateTest when a traced following error exceeds the limit.
        /// </summary>
        bool testPassed = true;
        /// <summary>
        /// Trace columns parsed as numbers and keyed by the names given in the dump-file map;
        /// filled by LoadData.
        /// </summary>
        Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        /// <summary>
        /// The same file parsed as text, needed because the Mode column holds mode names that
        /// ProcessMoveRegion searches for ".ModeMove".
        /// </summary>
        Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();

        /// <summary>
        /// Samples from move segments only; ProcessMoveRegion appends to these lists without
        /// clearing them first.
        /// </summary>
        List<double> MovePositionData = new List<double>();
        List<double> MovePositionErrorData = new List<double>();

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Ldr = Instr.Loader;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            // Level 2 gives 15 cycles; level 1 and every other level give 3.
            switch (Env.TestLevel)
            {
                case 1: // fast and functional
                    NumberOfCycles = 3;
                    break;
                case 2: // thorough
                    NumberOfCycles = 15;
                    break;
                default: // safest to default to fast and functional
                    NumberOfCycles = 3;
                    break;
            }

            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test A1: Homing and Move Limits Test.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "Autoloader", "LoaderHoming", "Loader Home and Move Limits Test");

            // Set test parameters
            SetTestParams();

            // Clear the DSPTrace Buffer, and prepare tracing
            DSPTrace.Clear();
            // Five channels are traced; their dump-file column names come from TraceCodes and
            // TraceNames below.
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCMode);
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCPositionError);
            // 100000 pre-trigger samples with no post-trigger part; the TraceRate of 125 is also
            // printed on the position error plot's axis title.
            DSPTrace.DSPTraceParams.PreTriggerSize = 100000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;
            DSPTrace.SetTraceParams();

            // Set the dump file variable maps
            int[] TraceCodes = new int[] { (int)DSPTraceNS.TraceChannels.TCTimeStamp, (int)LoaderTrace.TCMode, (int)LoaderTrace.TCCommandedPosition, (int)LoaderTrace.TCActualPosition, (int)LoaderTrace.TCPositionError };
            // TraceNames pairs index by index with TraceCodes; ProcessMoveRegion relies on index 1
            // being Mode, 2 CommandedPos and 4 PositionError.
            string[] TraceNames = new string[] { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };

            bool fail = false;
            string errMsg = String.Empty;
            String SingleMotionTestOutputFile = outputFolder + "LoaderHomingAndLimitsTest.txt";

            try
            {
                // Kept inside the try, so a failure here still reaches the finally cleanup and
                // result reporting.
                DSPTrace.SetDumpFileMap(TraceCodes, TraceNames);

                Env.Report.WriteLine("Running homing and limits test...");

                //Get the hold position parameter
                double holdPosition = Ldr.Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.Park);

                // Create position error statistics container
                List<double> PositionErrorAtReadyPosition = new List<double>();
                // Each list gets one entry per completed cycle, so the current cycle's entry is at
                // count - 1.
                List<double> PositionErrorAtLowMotionLimitPosition = new List<double>();

                // Start DSP Trace
                DSPTrace.Start();

                // count is 1-based; the loop can also end early when a stop is requested, which
                // leaves fewer entries than NumberOfCycles.
                int count = 1; // for the number of homing runs
                while (count <= NumberOfCycles)
                {
                    // escape if requested
                    if (Env.StopRequested)
                        break;

                    Env.Report.WriteLine(String.Format("Home and Limits testing: cycle = {0}", count));

                    // perform home
                    Env.Report.WriteLine("Homing...");
                    // Each cycle repeats the full uninitialize, home and hold sequence before the
                    // two moves.
                    Ldr.Uninitialize();
                    Ldr.Home();
                    Ldr.Hold();
                    // Fixed 500 ms pause before the next move.
                    System.Threading.Thread.Sleep(500);

                    // Move to ready to eject position
                    Env.Report.WriteLine("Moving to ReadyToEjectPos position...");
                    Ldr.Move(holdPosition);
                    // Signed error in base units, e.g. encoder 0.0102 against a 0.0100 target
                    // stores 0.0002, which is printed as 0.200 after the ×1000 scale with an mm
                    // label.
                    PositionErrorAtReadyPosition.Add(Ldr.EncoderPosition - holdPosition);
                    Env.Report.WriteLine(String.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                        PositionErrorAtReadyPosition[count - 1] * 1000.0, Ldr.EncoderPosition * 1000));

                    System.Threading.Thread.Sleep(500);

                    // Move to forward move limit
                    Env.Report.WriteLine("Moving to LowMotionLimit position...");
                    // The low motion limit is read from the loader's general parameters each time
                    // it is used.
                    Ldr.Move(Ldr.GeneralParams.LowMotionLimit);
                    PositionErrorAtLowMotionLimitPosition.Add(Ldr.EncoderPosition - Ldr.GeneralParams.LowMotionLimit);
                    Env.Report.WriteLine(String.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                        PositionErrorAtLowMotionLimitPosition[count - 1] * 1000.0, Ldr.EncoderPosition * 1000.0));

                    System.Threading.Thread.Sleep(500);

                    count++;
                }

                // Stop and Dump DSP Trace
                DSPTrace.Stop();
                // The dump is written only after the trace reports ModeComplete; it goes to the
                // .txt file that ProcessData later loads.
                WaitForTraceCompletion();
                DSPTrace.Dump(SingleMotionTestOutputFile, true);
                DSPTrace.ClearTraceBuffer();

                // Processing and report
                if (!Env.StopRequested)
                {
                    // Process Error Positions and Statistics - To Ready Position and Low Limit
                    HTLS.ReportSubSectionHeader(String.Format("Motion Statistics - Move to ReadyToEject position [{0:F3} mm]", holdPosition * 1000.0));
                    double unitScale = 1000;
                    double ErrMax = Stats.Max(PositionErrorAtReadyPosition) * unitScale;
                    double ErrMin = Stats.Min(PositionErrorAtReadyPosition) * unitScale;
                    double ErrAvg = Stats.Mean(PositionErrorAtReadyPosition);
                    double ErrStd = Stats.StdDev(PositionErrorAtReadyPosition) * unitScale;
                    // The reported max is the larger magnitude of the two extremes, e.g. Max =
                    // 0.12 and Min = -0.35 give 0.350.
                    HTLS.WriteReportResult(String.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(ErrMax), Math.Abs(ErrMin))), ErrStd));

                    HTLS.ReportSubSectionHeader(String.Format("Motion Statistics - Move to LowMotionLimit position [{0:F3} mm]", Ldr.GeneralParams.LowMotionLimit * 1000.0));
                    ErrMax = Stats.Max(PositionErrorAtLowMotionLimitPosition) * unitScale;
                    ErrMin = Stats.Min(PositionErrorAtLowMotionLimitPosition) * unitScale;
                    ErrAvg = Stats.Mean(PositionErrorAtLowMotionLimitPosition);
                    ErrStd = Stats.StdDev(PositionErrorAtLowMotionLimitPosition) * unitScale;
                    HTLS.WriteReportResult(String.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(ErrMax), Math.Abs(ErrMin))), ErrStd));

                    // Extract and Process the Trace results - Commanded Position and Position Error, Generate plots
                    ProcessData(SingleMotionTestOutputFile, TraceNames);
                }

            }
            catch (Exception ex)
            {
                // An exception skips statistics and processing; the failure flag set here is
                // turned into the result in finally.
                fail = true;
                errMsg = String.Format("Home and Limits test failed: {0}", ex.Message);
                Env.Report.WriteLine(errMsg);
                HTLS.WriteLine(errMsg);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                // Stops and dumps again only while the trace mode is not idle, e.g. when an
                // exception came before the normal stop.
                if (DSPTrace.Mode != DSPTraceNS.TraceModes.ModeIdle)
                {   // Stop and Dump DSP Trace
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.Dump(SingleMotionTestOutputFile, true);
                    DSPTrace.ClearTraceBuffer();
                }
                // Homing has its own try, so a motion failure here is logged and the results and
                // CloseReport below still run.
                try
                {
                    // Move to home position
                    Ldr.Home();
                    Ldr.Hold();
                }
                catch (Exception exc)
                {
                    errMsg = String.Format("Failed to move Loader to safe (home) position: {0}", exc.Message);
                    Env.Report.WriteLine(errMsg);
                }

                // write results
                HTLS.WriteLine(" ");
                HTLS.WriteLine(" ");
                HTLS.ReportSubSectionHeader("Results");
                // An exception forces Fail regardless of testPassed; otherwise testPassed, which
                // only EvaluateTest clears, decides the result.
                if (fail)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Overall: Loader Homing And Limits Test [Fail]");
                    HTLS.WriteSummaryResult("Overall: Loader Homing And Limits Test [Fail]");
                }
                else
                {
                    // A user stop skips the processing block, so testPassed keeps its initial true
                    // value and the result reflects no following-error check.
                    if (Env.StopRequested)
                    {
                        Env.Report.WriteLine("USER STOPPED TEST!");
                        HTLS.WriteLine("USER STOPPED TEST!");
                        HWTestLibSupport.TestAborted = true;
                    }
                    if (testPassed)
                        Env.ScriptResult = "Passed";
                    else
                        Env.ScriptResult = "Failed";
                    HTLS.WriteReportResult(String.Format("Overall: Loader Homing And Limits Test [{0}]", testPassed ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("Overall: Loader Homing And Limits Test [{0}]", testPassed ? "Pass" : "Fail"));
                }
                // The report is closed last, after the results section has been written.
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }

        /// <summary>
        /// The order is required: LoadData fills DoubleData and TxtData, ProcessMoveRegion builds
        /// the move lists from them, and every later step reads those lists.
        /// </summary>
        public void ProcessData(string dumpFile, string[] TraceNames)
        {
            // Process the data
            LoadData(dumpFile);

            // get the move section
            ProcessMoveRegion(TraceNames);

            // Evaluate the following error against the limit
            EvaluateTest(MovePositionErrorData);

            // Present Stats
            PresentStats(MovePositionData, MovePositionErrorData);

            // Plot Commanded Position and Position Error
            PlotMotionErrorData(MovePositionData, MovePositionErrorData, Ldr.GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);

            // Add data file link
            AddCsvDataFileLink(dumpFile);
        }

        /// <summary>
        /// The statistics come from the MovePositionErrorData field, the same list ProcessData
        /// passes in; ×1000 turns base units into the printed mm values.
        /// </summary>
        public void PresentStats(List<double> posData, List<double> feData)
        {
            HTLS.WriteLine(" ");
            double unitScale = 1000;
            double ErrMax = Stats.Max(MovePositionErrorData) * unitScale;
            double ErrMin = Stats.Min(MovePositionErrorData) * unitScale;
            double ErrAvg = Stats.Mean(MovePositionErrorData);
            double ErrStd = Stats.StdDev(MovePositionErrorData) * unitScale;
            HTLS.ReportSubSectionHeader("Loader Motion Performance Statistics");
            HTLS.WriteReportResult(String.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(ErrMax), Math.Abs(ErrMin))), ErrStd));
        }

        /// <summary>
        /// Finds runs of samples whose Mode text contains ".ModeMove" and copies the matching
        /// commanded-position and position-error samples. Scanning starts at sample 100. A run
        /// starts one sample after its first move sample and ends one before the first non-move
        /// sample. A run is dropped when that non-move sample is fewer than 5 samples past the
        /// recorded start. Example: move samples 200-299 give start 201 and end 299, so GetRange
        /// copies 98 samples, 201 through 298.
        /// </summary>
        public void ProcessMoveRegion(string[] TraceNames)
        {
            bool move_found = false;
            List<int> HomingStarts = new List<int>();
            List<int> HomingEnds = new List<int>();
            // With no text data nothing is collected, and the move lists keep whatever they
            // already held.
            if (TxtData.Count > 0)
            {
                int i = 100;
                List<string> traceMode = TxtData[TraceNames[1]];
                while (i < traceMode.Count)
                {
                    if (!move_found && traceMode[i].Contains(".ModeMove"))
                    {
                        HomingStarts.Add(i + 1);
                        move_found = true;
                    }
                    if (move_found && !traceMode[i].Contains(".ModeMove"))
                    {
                        HomingEnds.Add(i - 1);
                        move_found = false;

                        if (((i - HomingStarts[HomingStarts.Count - 1]) < 5))
                        {   // Remove both Start and Stop if segment is too short
                            HomingStarts.RemoveAt(HomingStarts.Count - 1);
                            HomingEnds.RemoveAt(HomingEnds.Count - 1);
                        }
                    }
                    i++;
                }
                // A move still active at the end of the data is closed here: i equals Count after
                // the loop, so the end index is Count - 2.
                if (HomingStarts.Count > HomingEnds.Count)
                    HomingEnds.Add(i - 2);
                if (HomingStarts.Count == HomingEnds.Count)
                {
                    for (i = 0; i < HomingStarts.Count; i++)
                    {
                        // Both columns use the same start and length, so the two move lists stay
                        // the same length, which PlotMotionErrorData needs when it indexes both by
                        // i.
                        MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(HomingStarts[i], HomingEnds[i] - HomingStarts[i]));
                        MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(HomingStarts[i], HomingEnds[i] - HomingStarts[i]));
                    }
                }
                else
                    throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match."));
            }
        }

        /// <summary>
        /// Compares each signed sample with Ldr.MaxFollowingError; one sample above it clears
        /// testPassed, and nothing sets the flag back to true.
        /// </summary>
        public void EvaluateTest(List<double> feData)
        {
            foreach (double error in feData)
            {
                if (error > Ldr.MaxFollowingError)
                {
                    testPassed = false;
                }
            }
        }

        public void LoadData(string dataFile)
        {
            // Stats.ValueDelimiter is shared state: it is set to tab for both loads and then
            // restored, so later CSV reads use the previous delimiter.
            char mdelim = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';  // file was written tab delimited
            DoubleData = Stats.LoadCSV(dataFile);
            TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = mdelim;
        }

        public void AddCsvDataFileLink(string fileName)
        {
            // Writes a .csv beside the dump; the link uses the name made by replacing ".txt" with
            // ".csv".
            Stats.ConvertTxt2Csv(fileName);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Homing Data File Links");

            String csvFileName = fileName.Replace(".txt", ".csv");
            String name_of_file = Path.GetFileName(csvFileName);

            // add link to report
            string linkFileTitle = Path.GetFileNameWithoutExtension(csvFileName); // remove file extension
            HTLS.InsertExplicitLink(name_of_file, "Home And Limits Test Data File");
        }

        /// <summary>
        /// Polls the trace mode once a second and logs each poll; the method returns only once
        /// ModeComplete is seen.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string dbgMsg = String.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(dbgMsg);

                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                    break;
                else
                    Env.Sleep(1000); // keep all thread-sleep statements inside script

            } // while
        }

        /// <summary>
        /// Scales both series by 1000 and plots them against sample index. The error plot adds
        /// constant lines at ±errSpec, e.g. errSpec 0.0005 draws lines at +0.5 and -0.5.
        /// PositionErrData must be at least as long as CmdPositionData, since both are indexed by
        /// the same i.
        /// </summary>
        public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Motion Performance Plots");

            List<double> steps = new List<double>();
            List<double> cmdpos = new List<double>();
            List<double> poserr = new List<double>();

            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                steps.Add(i);
                cmdpos.Add(CmdPositionData[i] * 1000.0);
                poserr.Add(PositionErrData[i] * 1000.0);
            }

            // Plot Commanded Positions
            HTLS.WriteReportResult(String.Format("Commended Positions", new object[0]));
            String Title = "LoaderMotion_CommandedPos_Plot";
            string[] linename = new string[] { "MotionStep", "CommandedPos" };
            // The plot path is outputFolder, a backslash, then Title; InsertLink is given the same
            // Title.
            Stats.Plot(steps.ToArray(), cmdpos.ToArray(), String.Format("{0}{1}", outputFolder + "\\", Title), "Motion Step", "Commanded Position (mm)", linename, false, false);
            HTLS.InsertLink(Title, "[Loader Motion Commanded Position Plot]");

            // Plot Position Errors
            HTLS.WriteLine(" ");
            HTLS.WriteReportResult(String.Format("Position Errors", new object[0]));
            List<double> PoserrorSpecPositive = new List<double>();
            List<double> PoserrorSpecNegative = new List<double>();
            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                PoserrorSpecPositive.Add(errSpec * 1000.0);
                PoserrorSpecNegative.Add(errSpec * -1000.0);
            }
            // The error series comes first, then the upper and lower tolerance lines, matching
            // LineNames after its leading x-axis name.
            List<double[]> PlotData = new List<double[]>();
            PlotData.Add(poserr.ToArray());
            PlotData.Add(PoserrorSpecPositive.ToArray());
            PlotData.Add(PoserrorSpecNegative.ToArray());
            Title = "LoaderMotion_PositionErr_Plot";
            string[] LineNames = new string[] { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };
            string xTitle = String.Format("Motion step [Data Rrace Rate = {0}]", dataSamplingRate);
            string yTitle = String.Format("Position Error [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec * 1000.0);
            Stats.Plot(PlotData, steps.ToArray(), outputFolder + "\\" + Title, xTitle, yTitle, LineNames, false, false);
            HTLS.InsertLink(Title, "[Loader Motion Position Error Plot]");

            HTLS.WriteLine(" ");
        }
    }
}
