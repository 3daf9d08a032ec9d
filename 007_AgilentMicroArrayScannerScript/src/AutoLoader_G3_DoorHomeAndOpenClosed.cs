/*
 * Runs a door motion test on the autoloader. It homes the door, then for a number of cycles set by
 * the test level moves the door between its opened and closed positions, recording the encoder
 * error at each target. Meanwhile a DSP trace captures mode, commanded position, actual position
 * and position error, and is stopped, waited on and dumped to a tab-delimited text file after the
 * loop. If no stop was requested, ProcessData reloads that file through LoadData,
 * ProcessMoveRegion keeps the move-mode samples, PresentStats and PlotMotionErrorData report them,
 * and AddCsvDataFileLink links a CSV copy. The finally block stops any trace still running, homes
 * the door and, unless an exception aborted the run, grades every endpoint error with
 * EvaluateTest; Setup must run before Run, since Run uses every field Setup assigns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using DoorTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door.TraceChannels;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_G3_DoorHomeAndOpenClosed
    {
        /// <summary>
        /// Assigned only in Setup; Run and its helpers dereference all of these, so Setup must be
        /// called first.
        /// </summary>
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        DoorClass Door;
        DSPTraceClass DSPTrace;
        HWTestLibSupport HTLS;

        /// <summary>
        /// Filled by HTLS.SetupReport through its ref argument; the dump file name is appended to
        /// it directly, while plot paths add a backslash between.
        /// </summary>
        String outputFolder = "";
        /// <summary>
        /// Overwritten by SetTestParams from the test level before the cycle loop reads it.
        /// </summary>
        int numCycles = 3;
        bool testPassed = true;
        /// <summary>
        /// Tolerance in millimetres; Run divides it by 1000 before comparing it with errors
        /// measured in metres, so 0.005 mm becomes 0.000005.
        /// </summary>
        double expectedPosErrRange = 0.005;
        /// <summary>
        /// One entry per completed move, as encoder position minus target in metres; the loop reads
        /// entry cycle - 1 right after adding it to log that cycle's error.
        /// </summary>
        List<double> OpenedPosErrors = new List<double>();
        List<double> ClosedPosErrors = new List<double>();
        /// <summary>
        /// Numeric and text views of the trace dump keyed by legend name; LoadData replaces both
        /// with the parsed file.
        /// </summary>
        Dictionary<String, List<double>> DoubleData = new Dictionary<String, List<double>>();
        Dictionary<String, List<String>> TxtData = new Dictionary<string, List<string>>();
        /// <summary>
        /// Commanded positions and position errors from move-mode regions only, appended by
        /// ProcessMoveRegion and consumed by the stats and plots.
        /// </summary>
        List<double> MovePositionData = new List<double>();
        List<double> MovePositionErrorData = new List<double>();

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            Door = Instr.Door;
            DSPTrace = Instr.DSPTrace;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Maps Env.TestLevel to a cycle count: level 1 gives 3, level 2 gives 15, level 3 gives
        /// 50, and any other level falls back to 3; then echoes the parameters to the run log and
        /// the report.
        /// </summary>
        void SetTestParams()
        {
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
            Env.Report.WriteLine(String.Format("Test level {0}. Number of test cycles: {1}", Env.TestLevel, numCycles));

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of test cycles: {1}", Env.TestLevel, numCycles));
            HTLS.WriteReportResult(String.Format("Expected Position Error Range: +/- {0:F3} mm", expectedPosErrRange));
        }


        /// <summary>
        /// The order matters: report setup supplies outputFolder, SetTestParams fixes numCycles,
        /// and the trace channels and parameters must be sent before the trace is started. Results
        /// are graded in finally so that a failure or a user stop still homes the door and closes
        /// the report.
        /// </summary>
        public void Run()
        {
            //
            // Initialization
            //
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Door Test G3: Door Open/Close Motion Test.");
            Env.Report.WriteLine("-");

            // HTLS setup and variables
            HTLS.SetupReport(ref outputFolder, "Autoloader", "DoorMotion", "Door Open/Close Motion Test");

            // Get test parameters
            SetTestParams();

            // Initialize
            DSPTrace.Clear();

            // Motion error
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            // Channels are enabled in the same order as dataMap below, so dump columns line up
            // with the legends.
            DSPTrace.SetTraceChannel((int)DoorTrace.TCMode);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCPositionError);
            // These values reach the DSP only through SetTraceParams, so they must be set before
            // that call.
            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;
            DSPTrace.SetTraceParams();

            // Collect, convert and display data
            int[] dataMap = new int[] { (int)DSPTraceNS.TraceChannels.TCTimeStamp, (int)DoorTrace.TCMode, (int)DoorTrace.TCCommandedPosition, (int)DoorTrace.TCActualPosition, (int)DoorTrace.TCPositionError };
            // Legends pair with dataMap by position, and later code reads columns by index: 1 is
            // Mode, 2 CommandedPos, 4 PositionError, so reordering this array changes which traces
            // ProcessMoveRegion and the plots use.
            String[] legends = new String[] { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };

            bool TestAborted = false;
            String TestAbortedReason = String.Empty;
            // The file name is appended to outputFolder with no separator added here.
            String dumpFile = outputFolder + "DoorOpenCloseMotionTest.txt";
            try
            {
                DSPTrace.SetDumpFileMap(dataMap, legends);

                // Targets come from the door's stored position table in metres; they are
                // multiplied by 1000 wherever they are shown in mm.
                double openedPos = ((AutoLoaderMotors)Door).Position((int)UtilLib.Lexicon.AutoLoader.Door.Positions.Opened);
                double closedPos = ((AutoLoaderMotors)Door).Position((int)UtilLib.Lexicon.AutoLoader.Door.Positions.Closed);

                Env.Report.WriteLine("Running Open/Close Motion test...");
                Env.Report.WriteLine("Homing...");

                // The trace is started before homing, so the homing motion is recorded along with
                // the cycles.
                DSPTrace.Start();
                ((AutoLoaderMotors)Door).Home();
                ((AutoLoaderMotors)Door).Hold();
                Thread.Sleep(500);
                // Each cycle is one open move and one close move; a stop request is checked only
                // at the start of a cycle, so a cycle in progress always finishes both moves.
                for (int cycle = 1; cycle <= numCycles; cycle++)        // cycle loop
                {
                    // Check if user requested a stop
                    if (Env.StopRequested)
                    {
                        break;
                    }

                    Env.Report.WriteLine("Open/Close motion testing: cycle = " + cycle.ToString());

                    // To Opened position
                    Env.Report.WriteLine("Moving to Opened position...");
                    ((AutoLoaderMotors)Door).Move(openedPos);
                    ((AutoLoaderMotors)Door).Hold();
                    // The error is read from the encoder after Hold returns; for example encoder
                    // 0.012003 with target 0.012 gives 0.000003 m, logged as 0.003 mm.
                    OpenedPosErrors.Add(Door.EncoderPosition - openedPos);
                    Env.Report.WriteLine(String.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]", OpenedPosErrors[cycle - 1] * 1000, Door.EncoderPosition * 1000));
                    Thread.Sleep(500);

                    // To Closed position
                    Env.Report.WriteLine("Moving to Closed position...");
                    ((AutoLoaderMotors)Door).Move(closedPos);
                    ((AutoLoaderMotors)Door).Hold();
                    // Same measurement for the closed target; ClosedPosErrors keeps the same cycle
                    // - 1 indexing as OpenedPosErrors.
                    ClosedPosErrors.Add(Door.EncoderPosition - closedPos);
                    Env.Report.WriteLine(String.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]", ClosedPosErrors[cycle - 1] * 1000, Door.EncoderPosition * 1000));
                    Thread.Sleep(500);
                }

                //
                // Results
                //
                DSPTrace.Stop();
                // The dump is taken only after the trace reports ModeComplete; the file written
                // here is the one ProcessData reloads and converts.
                WaitForTraceCompletion();
                DSPTrace.Dump(dumpFile, true);
                DSPTrace.ClearTraceBuffer();

                // Process Data, Plot and Report
                if (!Env.StopRequested)
                {
                    // Open motion position error stats
                    HTLS.ReportSubSectionHeader(String.Format("Motion Statistics - Move to Opened position [{0:F3} mm]", openedPos * 1000));
                    double converter = 1000;  // converter from "m" to "mm"
                    // Max and Min are scaled to mm and the reported figure is the larger magnitude
                    // of the two, so errors of +0.002 and -0.004 mm report Max = 0.004 mm.
                    double command_Pos_Error_Max = Stats.Max(OpenedPosErrors) * converter;
                    double command_Pos_Error_Min = Stats.Min(OpenedPosErrors) * converter;
                    Double command_Pos_Error_Mean = Stats.Mean(OpenedPosErrors);
                    double command_Pos_Error_StdDev = Stats.StdDev(OpenedPosErrors) * converter;
                    HTLS.WriteReportResult(String.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Max(Math.Abs(command_Pos_Error_Max), Math.Abs(command_Pos_Error_Min)), command_Pos_Error_StdDev));

                    // Close motion position error stats
                    HTLS.ReportSubSectionHeader(String.Format("Motion Statistics - Move to Closed position [{0:F3} mm]", closedPos * 1000));
                    // The same statistics for the closed target, reusing the variables from the
                    // opened block.
                    command_Pos_Error_Max = Stats.Max(ClosedPosErrors) * converter;
                    command_Pos_Error_Min = Stats.Min(ClosedPosErrors) * converter;
                    command_Pos_Error_Mean = Stats.Mean(ClosedPosErrors);
                    command_Pos_Error_StdDev = Stats.StdDev(ClosedPosErrors) * converter;
                    HTLS.WriteReportResult(String.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Max(Math.Abs(command_Pos_Error_Max), Math.Abs(command_Pos_Error_Min)), command_Pos_Error_StdDev));

                    // Plot and present data here
                    ProcessData(dumpFile, legends);
                }
            }
            catch (Exception e)
            {
                // Any exception in the test body, including one thrown by ProcessMoveRegion, marks
                // the run aborted; grading below then reports Fail without evaluating the errors.
                TestAborted = true;
                TestAbortedReason = String.Format("Open/Close Motion test failed: {0}", e.Message);
                Env.Report.WriteLine(TestAbortedReason);
                HTLS.WriteLine(TestAbortedReason);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                // A trace still running here means the body never reached its own stop, so it is
                // stopped, waited on and dumped now rather than left capturing.
                if(DSPTrace.Mode != DSPTraceNS.TraceModes.ModeIdle)
	            {
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.Dump(dumpFile, true);
                    DSPTrace.ClearTraceBuffer();
	            }
                

                // Homing runs in every outcome inside its own try, so a homing failure cannot skip
                // grading or report closing; its message replaces TestAbortedReason but
                // TestAborted is left unchanged, so the verdict is unaffected.
                try
                {
                    ((AutoLoaderMotors)Door).Home();
                    ((AutoLoaderMotors)Door).Hold();
                }
                catch (Exception e)
                {
                    TestAbortedReason = String.Format("Failed to move Door to safe (home) position: {0}", e.Message);
                    Env.Report.WriteLine(TestAbortedReason);
                }

                // Result & cleanup
                HTLS.ReportSubSectionHeader("Results");
                // An aborted run is reported as Fail without calling EvaluateTest on the partial
                // error lists.
                if (TestAborted)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Overall: Open/Close Motion Test [Fail]");
                    HTLS.WriteSummaryResult("Overall: Open/Close Motion Test [Fail]");
                }
                else
                {
                    // A user stop is still graded below from the errors measured so far; it is only
                    // flagged through HWTestLibSupport.TestAborted.
                    if (Env.StopRequested)
                    {
                        Env.Report.WriteLine("USER STOPPED TEST!");
                        HTLS.WriteLine("USER STOPPED TEST!");
                        HWTestLibSupport.TestAborted = true;
                    }

                    // testPassed is false when any opened or closed position error is outside
                    // the expected range.
                    testPassed = EvaluateTest(OpenedPosErrors, expectedPosErrRange / 1000) && EvaluateTest(ClosedPosErrors, expectedPosErrRange / 1000);
                    if(testPassed)
                    {
                        Env.ScriptResult = "Passed";
                    }
                    else
                    {
                        Env.ScriptResult = "Failed";
                    }

                    // The same Pass or Fail line goes to both the detailed report and the summary.
                    HTLS.WriteReportResult(String.Format("Overall: Open/Close Motion Test [{0}]", testPassed ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("Overall: Open/Close Motion Test [{0}]", testPassed ? "Pass" : "Fail"));
                }

                // Helper library, cleanup
                HTLS.CloseReport();
                // Logged after CloseReport, so it appears only in the run log.
                Env.Report.WriteLine("Script Finished");
            }
        }       // Run()



        // Data Process & File
        public void ProcessData(String dumpFile, String[] TraceNames)
        {
            // Process Data, Plot and Report
            LoadData(dumpFile);

            // Process Data to display
            ProcessMoveRegion(TraceNames);

            // Analysis
            PresentStats(MovePositionData, MovePositionErrorData);
            // The tolerance band drawn on the error plot is the door's FollowingErrorTolerance,
            // not expectedPosErrRange, and the trace rate only labels the x-axis.
            PlotMotionErrorData(MovePositionData, MovePositionErrorData, ((AutoLoaderMotors)Door).GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);

            // Link csv data file
            AddCsvDataFileLink(dumpFile);
        }


        /// <summary>
        /// Reports the largest magnitude and standard deviation, in mm, of the position error over
        /// every sample ProcessMoveRegion kept, using the same max-of-absolute rule as the endpoint
        /// statistics.
        /// </summary>
        public void PresentStats(List<double> posData, List<double> feData)
        {
            // Using Stats
            HTLS.WriteLine(" ");
            double converter = 1000;  // converter from "m" to "mm"
            double commandedPos_PosErr_Max = Stats.Max(MovePositionErrorData) * converter;
            double commandedPos_PosErr_Min = Stats.Min(MovePositionErrorData) * converter;
            Double commandedPos_PosErr_Mean = Stats.Mean(MovePositionErrorData);
            double commandedPos_PosErr_StdDev = Stats.StdDev(MovePositionErrorData) * converter;

            HTLS.ReportSubSectionHeader("Door Open/Close Motion Performance Statistics");
            HTLS.WriteReportResult(String.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Max(Math.Abs(commandedPos_PosErr_Max), Math.Abs(commandedPos_PosErr_Min)), commandedPos_PosErr_StdDev));
        }

        /// <summary>
        /// Scans the Mode column from sample 100 onward for runs whose text contains ".ModeMove"
        /// and copies the matching CommandedPos and PositionError samples. A region starts one
        /// sample after the first move entry and ends one before the first non-move entry; move
        /// runs of 5 samples or fewer are dropped. Example: move mode at indices 200 to 260 gives
        /// start 201 and end 260, and GetRange copies the 59 samples 201 to 259.
        /// </summary>
        public void ProcessMoveRegion(String[] TraceNames)
        {
            bool foundRegion = false;
            List<int> regionIndicesStart = new List<int>();
            List<int> regionIndicesEnd = new List<int>();
            // With no loaded data nothing is added and the move lists stay empty.
            if (TxtData.Count > 0)
            {
                // define the move points
                int dataIx = 100;
                // TraceNames[1] is the Mode column, read as text.
                while (dataIx < TxtData[TraceNames[1]].Count) //"Mode"
                {
                    if (!foundRegion && TxtData[TraceNames[1]][dataIx].Contains(".ModeMove"))
                    {
                        regionIndicesStart.Add(dataIx + 1);
                        foundRegion = true;
                    }
                    if (foundRegion && !TxtData[TraceNames[1]][dataIx].Contains(".ModeMove"))
                    {
                        regionIndicesEnd.Add(dataIx - 1);
                        foundRegion = false;
                        // make sure that the new end and start points are valid (at least a few points apart)
                        if (dataIx - regionIndicesStart[regionIndicesStart.Count - 1] < 5)
                        {
                            regionIndicesStart.RemoveAt(regionIndicesStart.Count - 1);
                            regionIndicesEnd.RemoveAt(regionIndicesEnd.Count - 1);
                        }
                    }
                    dataIx++;
                }

                // in case it did not break out because of not finding the exit point of the move step
                if (regionIndicesStart.Count > regionIndicesEnd.Count)
                {
                    // When the loop exits dataIx equals the sample count, so a move still open at
                    // the end closes two before it, e.g. 1000 samples gives end index 998.
                    regionIndicesEnd.Add(dataIx - 2);
                }

                // make sure tha the start and end points match up
                if (regionIndicesStart.Count == regionIndicesEnd.Count)
                {
                    dataIx = 0;
                    while (dataIx < regionIndicesStart.Count)
                    {
                        // The count passed to GetRange is end minus start, so the sample at the
                        // end index itself is not copied.
                        MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(regionIndicesStart[dataIx], regionIndicesEnd[dataIx] - regionIndicesStart[dataIx]));
                        MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(regionIndicesStart[dataIx], regionIndicesEnd[dataIx] - regionIndicesStart[dataIx]));
                        dataIx++;
                    }
                }
                else
                {
                    // This exception propagates to Run's catch, which turns it into an aborted,
                    // failed test.
                    throw new Exception("Invalid Test Interval Data.", new Exception("The start and end point counts do not match."));
                }
            }
        }

        /// <summary>
        /// Returns false at the first value whose magnitude exceeds evalSpec and true otherwise; an
        /// empty list passes and a value exactly at the limit passes, e.g. spec 0.000005 with error
        /// -0.000005.
        /// </summary>
        public bool EvaluateTest(List<double> testData, double evalSpec)
        {
            foreach (double data in testData)
            {
                if (Math.Abs(data) > evalSpec)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stats.ValueDelimiter is shared state, so it is switched to tab only long enough to read
        /// the tab-separated dump as numbers and as text, then restored to its previous value.
        /// </summary>
        public void LoadData(String dataFile)
        {
            var store = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            DoubleData = Stats.LoadCSV(dataFile);
            TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = store;
        }


        // Csv
        public void AddCsvDataFileLink(String fileName)
        {
            // Writes a CSV copy beside the text dump; the link uses only the file name, formed by
            // replacing ".txt" with ".csv".
            Stats.ConvertTxt2Csv(fileName);

            HTLS.ReportSubSectionHeader("Open/Close Motion Data File Links");
            string fullCsvFile = fileName.Replace(".txt", ".csv");
            string linkDataFile = Path.GetFileName(fullCsvFile);
            string linkcsvNoExt = Path.GetFileNameWithoutExtension(fullCsvFile);
            HTLS.InsertExplicitLink(linkDataFile, "Open/Close Motion Test Data File");
        }

        /// <summary>
        /// Polls the trace mode once per second and logs each reading until it reports
        /// ModeComplete; there is no timeout, so a trace that never completes keeps the script
        /// here.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string RunLogStr = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(RunLogStr);

                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                {
                    break;
                }

                Env.Sleep(1000);
            }
        }


        // Plotting DataS
        public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
        {
            HTLS.WriteLine(" ");       // Insert blank line before this plot
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Motion Performance Plots");

            // X values are sample indices within the concatenated move regions, not time, so
            // separate moves are drawn end to end.
            List<double> curve_1_x = new List<double>();
            List<double> curve_1_y = new List<double>();
            List<double> curve_2_Err = new List<double>();

            // Convert from m to mm for the positions only
            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                curve_1_x.Add(i);
                curve_1_y.Add(CmdPositionData[i] * 1000);
                // PositionErrData is indexed with CmdPositionData's count; ProcessMoveRegion fills
                // both lists from the same ranges, so their lengths match.
                curve_2_Err.Add(PositionErrData[i] * 1000);
            }
            // Plot Cmd Position
            HTLS.WriteReportResult(String.Format("Commended Positions"));
            String pltNamePrefix1 = "DoorMotion_CommandedPos_Plot";
            String[] curveNames1 = new String[] { "MotionStep", "CommandedPos" };
            Stats.Plot(curve_1_x.ToArray(), curve_1_y.ToArray(), String.Format("{0}{1}", outputFolder + "\\", pltNamePrefix1), "Motion Step", "Commanded Position (mm)", curveNames1, false, false);
            HTLS.InsertLink(pltNamePrefix1, "[Door Motion Commanded Position Plot]");

            // Plot Position Err
            HTLS.WriteLine(" ");
            HTLS.WriteReportResult(String.Format("Position Errors"));
            // Constant tolerance lines at plus and minus errSpec in mm, one point per sample so
            // they share x values with the error curve; errSpec 0.0001 m draws lines at +0.1 and
            // -0.1 mm.
            List<double> errTolUpper = new List<double>();
            List<double> errTolLower = new List<double>();
            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                errTolUpper.Add(errSpec * 1000);
                errTolLower.Add(errSpec * -1000);
            }

            List<double[]> ySet = new List<double[]>();
            ySet.Add(curve_2_Err.ToArray());  // position error
            ySet.Add(errTolUpper.ToArray());  // position error upper spec
            ySet.Add(errTolLower.ToArray());  // position error lower spec

            String pltNamePrefix2 = "DoorMotion_PositionErr_Plot";
            String[] curveNames2 = new String[] { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };
            String constrolTuneLbl = String.Format("Motion step [Data Rrace Rate = {0}]", dataSamplingRate);
            String curveLbl = String.Format("Position Error [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec * 1000);
            // The three y arrays share curve_1_x as x values, and curveNames2 gives the x name
            // first, then one name per array in ySet order.
            Stats.Plot(ySet, curve_1_x.ToArray(), outputFolder + "\\" + pltNamePrefix2, constrolTuneLbl, curveLbl, curveNames2, false, false);
            HTLS.InsertLink(pltNamePrefix2, "[Door Motion Position Error Plot]");

            HTLS.WriteLine(" ");       // Insert blank line after this plot
        }
    }
}
