/*
 * Runs a door homing and travel-limit test. Each cycle uninitializes and homes the door, moves it
 * to a capped high limit and then to the low limit, and records encoder-minus-target error after
 * each move. A DSP trace meanwhile records mode, commanded position, actual position and position
 * error. After the cycles the trace is dumped to a tab-delimited text file, reloaded, cut into
 * move segments and reduced to statistics, a pass/fail check and plots in the HTML report. Setup
 * must run before Run, which relies on the door, trace and report helper it stores; Run's finally
 * re-homes the door and writes the overall verdict.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using DoorTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door.TraceChannels;

using System.IO;

#endregion

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Automation Script: AutoLoader_A3_DoorHomeAndLimit	
    /// 
    /// This script tests the homing and high/low motion limit of autoloader door. [A3]
    /// 
    /// </summary>
    public class AutoLoader_A3_DoorHomeAndLimit
    {
        #region Class Member Vaiables

        #region ================= Script Env Objects ====================

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        #endregion

        // Globals
        private string outputFolder = "";
        /// <summary>
        /// Default only; SetTestParams replaces it with 3 or 15 before the cycle loop runs.
        /// </summary>
        private int NumberOfCycles = 10;

        private bool testPassed = true;

        private DoorClass Door;
        private DSPTraceClass DSPTrace;

        /// <summary>
        /// Report helper created in Setup; SetupReport fills outputFolder through it, and every
        /// report section and result line below goes through it.
        /// </summary>
        private HWTestLibSupport HTLS;

        // Result Data

        private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        /// <summary>
        /// Column tables from the dumped trace file, keyed by the names passed to SetDumpFileMap
        /// and replaced by LoadData. ProcessMoveRegion reads the Mode column from TxtData because
        /// that column holds mode names, and reads numbers from DoubleData.
        /// </summary>
        private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Filled in parallel by ProcessMoveRegion over the same row ranges, so index i of each
        /// list comes from the same trace row; both are appended to and not cleared in this class.
        /// </summary>
        private List<double> MovePositionData = new List<double>();
        private List<double> MovePositionErrorData = new List<double>();
        #endregion

        #region ======== Script Start up and Initialization ========

        /// <summary>
        /// Caches the instrument subsystems that Run and its helpers use, so it must be called
        /// before Run; HTLS is tagged with make and model for the report header.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            this.Env = env;
            this.ScannerMgr = scannerMgr;
            this.Instr = ScannerMgr.Instrument;
            this.Door = Instr.Door;
            this.DSPTrace = Instr.DSPTrace;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
         }
        #endregion

        #region ============== Test Level Settings ===============

        private void SetTestParams()
        {
            // Only levels 1 and 2 are told apart; any other level, e.g. 3, gets the brief count of
            // 3 cycles.
            switch (Env.TestLevel)
            {
                case 1: //Brief
                    NumberOfCycles = 3;
                    break;

                case 2: //Full
                    NumberOfCycles = 15;
                    break;

                default://Custom is same as "Brief"
                    NumberOfCycles = 3;
                    break;
            }

            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(string.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfCycles));
        }

        #endregion


        #region ============== Main Test Procedures =============

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Door Test A3: Homing and Move Limits Test.");
            Env.Report.WriteLine("-");

            // Fills outputFolder through ref; the dump file path and the plot paths are built from
            // it afterwards, so this call must come first.
            HTLS.SetupReport(ref outputFolder, "Autoloader", "DoorHoming", "Door Home and Move Limits Test");

            SetTestParams();

            // Clears earlier channel selections before the five channels below are chosen; their
            // order matches ServoAddresses and ServoAddressNames.
            DSPTrace.Clear();

            // Set the Trace Parameters
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCMode);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)DoorTrace.TCPositionError);

            DSPTrace.DSPTraceParams.PreTriggerSize = 100000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;


            // Sends the channel selection and the buffer and rate settings to the DSP, so it must
            // follow all the assignments above.
            DSPTrace.SetTraceParams();

            int[] ServoAddresses = new int[] { (int)DSPTraceNS.TraceChannels.TCTimeStamp, (int)DoorTrace.TCMode, (int)DoorTrace.TCCommandedPosition, 
                                                       ( int )DoorTrace.TCActualPosition, ( int )DoorTrace.TCPositionError }; 

            // Index-aligned with ServoAddresses; ProcessMoveRegion depends on these positions,
            // reading index 1 as mode, 2 as commanded position and 4 as position error.
            string[] ServoAddressNames = new string[] { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };

            bool hadError = false;
            String ExceptionMessage = String.Empty;
            // Written both by the normal path and by the cleanup in finally; AddCsvDataFileLink
            // later derives the .csv name from it.
            string GetPresLoadingDataFile = outputFolder + "DoorHomingAndLimitsTest.txt";

            try
            {
                DSPTrace.SetDumpFileMap(ServoAddresses, ServoAddressNames);

                #region << Home and Limits Test >>

                Env.Report.WriteLine("Running homing and limits test...");

                // The upper target is the configured high limit capped at 0.3065; e.g. a limit of
                // 0.31 becomes 0.3065, reported as 306.500 mm with "adjusted" in the section
                // header.
                double moveToPosition = Door.GeneralParams.HighMotionLimit;
                if (moveToPosition > 0.3065)
                 {
                      moveToPosition = 0.3065;
                 }

                // atHome gets the error after each high-limit move and atLimit the error after
                // each low-limit move, one entry per completed cycle.
                List<double> atHome = new List<double>();
                List<double> atLimit = new List<double>();

                
                // A single trace spans all cycles: started once here and stopped after the loop,
                // so the dump covers every move.
                DSPTrace.Start();
                for (int cycle = 1; cycle <= NumberOfCycles; cycle++)
                {
                    // Stop is checked only at the start of a cycle, so a cycle in progress
                    // finishes; both lists therefore hold one entry per cycle, which the cycle - 1
                    // indexing below relies on.
                    if (Env.StopRequested)
                        break;
                    
                    Env.Report.WriteLine(string.Format("Home and Limits testing: cycle = {0}", cycle));

                    Env.Report.WriteLine("Homing...");
                    // Each cycle uninitializes, homes and holds the door before moving, with 500
                    // ms sleeps separating the steps.
                    Door.Uninitialize();

                    System.Threading.Thread.Sleep(500);
                    Door.Home();
                    Door.Hold();

                    System.Threading.Thread.Sleep(500);
                    Env.Report.WriteLine("Moving to HighMotionLimit position...");
                    Door.Move(moveToPosition);

                    // Signed error in the door's position units, positive when the encoder reads
                    // beyond the target value; reports multiply by 1000 to show mm.
                    atHome.Add((Door.EncoderPosition - moveToPosition));

                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                                                        atHome[cycle - 1] * 1000.0, Door.EncoderPosition * 1000.0));

                    System.Threading.Thread.Sleep(500);
                    Env.Report.WriteLine("Moving to LowMotionLimit position...");
                    Door.Move(Door.GeneralParams.LowMotionLimit);
                    atLimit.Add((Door.EncoderPosition - Door.GeneralParams.LowMotionLimit));
                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Encoder Postion = {1:F3}mm]",
                                                        atLimit[cycle - 1] * 1000.0, Door.EncoderPosition * 1000.0));

                    System.Threading.Thread.Sleep(500);
                }

                DSPTrace.Stop();

                // The dump is taken only after the trace reports complete.
                WaitForTraceCompletion();
                DSPTrace.Dump(GetPresLoadingDataFile, true);

                DSPTrace.ClearTraceBuffer();

                // Process data
                if (!Env.StopRequested)
                 {
                      HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to {0}HighMotionLimit position [{1:F3} mm]",
                                                                  (moveToPosition == Door.GeneralParams.HighMotionLimit)?"":"adjusted", 
                                                                  moveToPosition * 1000.0 ));

                      double multiplier = 1000.0;
                      // The reported Max is the larger magnitude of the two extremes: e.g. max
                      // 0.002 mm and min -0.005 mm give 0.005 mm.
                      double maxError = UtilLib.Stats.Max(atHome) * multiplier;
                      double minError = UtilLib.Stats.Min(atHome) * multiplier;
                      double mean = UtilLib.Stats.Mean(atHome);
                      double sd = UtilLib.Stats.StdDev(atHome) * multiplier;

                      HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                                                                  Math.Abs(Math.Max(Math.Abs(maxError), Math.Abs(minError))), sd));


                      HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to LowMotionLimit position [{0:F3} mm]",
                                                                  Door.GeneralParams.LowMotionLimit * 1000.0 ));


                      maxError = UtilLib.Stats.Max(atLimit) * multiplier;
                      minError = UtilLib.Stats.Min(atLimit) * multiplier;
                      mean = UtilLib.Stats.Mean(atLimit);
                      sd = UtilLib.Stats.StdDev(atLimit) * multiplier;

                      HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                                                                  Math.Abs(Math.Max(Math.Abs(maxError), Math.Abs(minError))), sd));

                      // Reloads the dump just written and evaluates the whole trace; this is the
                      // only path that can clear testPassed.
                      ProcessData(GetPresLoadingDataFile, ServoAddressNames);
                 }


                #endregion
            }
            catch (Exception E)
            {
                // Any exception in the test body marks the run failed; the message goes to both
                // reports, and cleanup still runs in finally.
                hadError = true;
                ExceptionMessage = string.Format("Home and Limits test failed: {0}", E.Message);
                Env.Report.WriteLine(ExceptionMessage);
                HTLS.WriteLine(ExceptionMessage);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                #region <<Cleanup>>

                // If the trace is still running, e.g. after an exception mid-loop, it is stopped
                // and dumped so data up to the failure is kept.
                if (DSPTrace.Mode != DSPTraceNS.TraceModes.ModeIdle)
                {
                    DSPTrace.Stop();

                    WaitForTraceCompletion();
                    DSPTrace.Dump(GetPresLoadingDataFile, true);

                    DSPTrace.ClearTraceBuffer();
                }

                // Homing is attempted even after a failure; an exception here is only logged and
                // does not change the result.
                try
                {
                    Door.Home();
                    Door.Hold();
                }

                catch (Exception E)
                {
                    ExceptionMessage = string.Format("Failed to move Loader to safe (home) position: {0}", E.Message);
                    Env.Report.WriteLine(ExceptionMessage);
                }
                #endregion

                #region <<Test Results>>

                HTLS.WriteLine(" ");
                HTLS.WriteLine(" ");
                HTLS.ReportSubSectionHeader("Results");
                // An exception takes precedence: the verdict is Fail whatever testPassed holds.
                if (hadError == true)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Overall: Door Homing And Limits Test [Fail]");
                    HTLS.WriteSummaryResult("Overall: Door Homing And Limits Test [Fail]");
                }
                else
                {
                    // A user stop is logged and flagged but not counted as a failure; the verdict
                    // then comes from testPassed, which stays true when ProcessData was skipped.
                    if (Env.StopRequested)
                    {
                        Env.Report.WriteLine("USER STOPPED TEST!");
                        HTLS.WriteLine("USER STOPPED TEST!");
                        HWTestLibSupport.TestAborted = true;
                    }

                    // testPassed starts true and is set false by EvaluateTest, called from
                    // ProcessData, when a following error exceeds the limit.
                    if (testPassed == true)
                        Env.ScriptResult = "Passed";
                    else
                        Env.ScriptResult = "Failed";

                    HTLS.WriteReportResult(string.Format("Overall: Door Homing And Limits Test [{0}]", (testPassed == true) ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(string.Format("Overall: Door Homing And Limits Test [{0}]", (testPassed == true) ? "Pass" : "Fail"));
                }
                HTLS.CloseReport();
                #endregion
                Env.Report.WriteLine("Script Finished");
            }
        }
        #endregion

        #region ============= Data Processing and Evaluation ==============

        /// <summary>
        /// Order matters: LoadData fills the tables that ProcessMoveRegion reads, that step fills
        /// the move lists used by the statistics, evaluation and plots, and the CSV conversion runs
        /// last.
        /// </summary>
        public void ProcessData(string dumpFile, string[] TraceNames)
        {
            LoadData(dumpFile);
            ProcessMoveRegion(TraceNames);
            PresentStats(MovePositionErrorData);
            EvaluateTest(MovePositionErrorData);
            PlotMotionErrorData(MovePositionData, MovePositionErrorData, Door.GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);

            AddCsvDataFileLink(dumpFile);
        }

        /// <summary>
        /// Same statistic as the per-target reports, computed over error samples from all move
        /// segments: Max is the larger absolute extreme in mm, StdDev is scaled to mm.
        /// </summary>
        public void PresentStats(List<double> data)
        {
            HTLS.WriteLine(" ");

            double multiplier = 1000.0;
            double maxError = UtilLib.Stats.Max(MovePositionErrorData) * multiplier;
            double minError = UtilLib.Stats.Min(MovePositionErrorData) * multiplier;
            double mean = UtilLib.Stats.Mean(MovePositionErrorData);
            double sd = UtilLib.Stats.StdDev(MovePositionErrorData) * multiplier;

            HTLS.ReportSubSectionHeader("Door Motion Performance Statistics");
            HTLS.WriteReportResult(string.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm",
                                                    Math.Abs(Math.Max(Math.Abs(maxError), Math.Abs(minError))), sd));
        }

        /// <summary>
        /// Finds runs of trace rows whose Mode text contains ".ModeMove" and copies commanded
        /// position and position error from those rows into the move lists; very short runs are
        /// discarded.
        /// </summary>
        public void ProcessMoveRegion(string[] TraceNames)
        {
            bool inMove = false;
            List<int> roughMoveStart = new List<int>();
            List<int> roughMoveEnd = new List<int>();

            // With no loaded table nothing is collected and the move lists stay as they were.
            if (TxtData.Count > 0)
            {
                // Scanning begins at row 100, so mode changes in the first 100 rows are not
                // considered.
                int rowIndex = 100;
                for (List<string> mode = TxtData[TraceNames[1]]; rowIndex < mode.Count; rowIndex++)
                {
                    // Find all start rows
                    if ((inMove == false) && mode[rowIndex].Contains(".ModeMove"))
                    {
                        roughMoveStart.Add(rowIndex + 1);
                        inMove = true;
                    }
                    // Find all end rows
                    if ((inMove == true) && !mode[rowIndex].Contains(".ModeMove"))
                    {
                        roughMoveEnd.Add(rowIndex - 1);
                        inMove = false;

                        // To ensure first and end (row number) cell not belong to a move.
                        if (rowIndex - roughMoveStart[roughMoveStart.Count - 1] < 5)
                        {
                            roughMoveStart.RemoveAt(roughMoveStart.Count - 1);
                            roughMoveEnd.RemoveAt(roughMoveEnd.Count - 1);
                        }
                    }
                }

                // A trace that ends inside a move gets a closing end; rowIndex equals mode.Count
                // after the loop, so the end becomes Count - 2.
                if (roughMoveStart.Count > roughMoveEnd.Count)
                {
                    roughMoveEnd.Add(rowIndex - 2);
                }

                if (roughMoveStart.Count == roughMoveEnd.Count)
                {
                    for (rowIndex = 0; rowIndex < roughMoveStart.Count; rowIndex++)
                    {
                        // GetRange(start, end - start) takes rows start through end - 1; e.g.
                        // start 201 and end 300 give 99 samples, rows 201 to 299. Using the same
                        // ranges for both columns keeps the two lists aligned.
                        MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(roughMoveStart[rowIndex], roughMoveEnd[rowIndex] - roughMoveStart[rowIndex]));
                        MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(roughMoveStart[rowIndex], roughMoveEnd[rowIndex] - roughMoveStart[rowIndex]));
                    }
                }
                else { throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match.")); }
            }
        }

        /// <summary>
        /// Clears testPassed when any sample is greater than Door.MaxFollowingError; an empty list
        /// leaves it unchanged.
        /// </summary>
        public void EvaluateTest(List<double> feData)
        {
            foreach (double val in feData)
            {
                if (val > Door.MaxFollowingError)
                    testPassed = false;
            }
        }

        #endregion

        #region ============= File Processing Routines =============

        /// <summary>
        /// The delimiter is a shared Stats setting, switched to tab for both loads and then
        /// restored so later Stats calls see their previous setting.
        /// </summary>
        public void LoadData(string dataFile)
        {
            char prevDelimiter = UtilLib.Stats.ValueDelimiter;
            UtilLib.Stats.ValueDelimiter = '\t';    // We ouput data with a tab delimiter

            DoubleData = UtilLib.Stats.LoadCSV(dataFile);

            TxtData = UtilLib.Stats.LoadCSVTable(dataFile);

            UtilLib.Stats.ValueDelimiter = prevDelimiter;


        }
        /// <summary>
        /// ConvertTxt2Csv writes the .csv version, and the link uses only its file name, e.g.
        /// DoorHomingAndLimitsTest.csv.
        /// </summary>
        public void AddCsvDataFileLink(string fileName)
        {
            // convert the files to csv format
            UtilLib.Stats.ConvertTxt2Csv(fileName);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Homing Data File Links");
            string csv = fileName.Replace(".txt", ".csv");
            string ShortFileName = Path.GetFileName(csv);
            string LabelName = Path.GetFileNameWithoutExtension(csv);

            HTLS.InsertExplicitLink(ShortFileName, "Home And Limits Test Data File");
        }

        #endregion

        #region ============= Auto Loader Methods ==============

        /// <summary>
        /// Polls once per second, logging the mode on each pass, and returns only once the trace
        /// reports ModeComplete.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string info = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(info);
                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete) break;
                Env.Sleep(1000);
            }
        }

        #endregion

        #region ============ Make Plot Functions ==============

        /// <summary>
        /// Plots against sample index, scaling positions and errors by 1000 to mm. The tolerance
        /// band is two constant series at plus and minus errSpec, e.g. 0.0005 gives lines at 0.5
        /// and -0.5 mm. PositionErrData is read at the same indices, so it must be at least as long
        /// as CmdPositionData.
        /// </summary>
        public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            HTLS.ReportSubSectionHeader("Motion Performance Plots");

            List<double> indx = new List<double>();
            List<double> posData = new List<double>();
            List<double> errData = new List<double>();

            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                indx.Add(i);
                posData.Add(CmdPositionData[i] * 1000.0);
                errData.Add(PositionErrData[i] * 1000.0);
            }

            HTLS.WriteReportResult(string.Format("Commended Positions"));

            // Commanded Positions
            string fileName = "DoorMotion_CommandedPos_Plot";
            string[] ySeriesNames = { "MotionStep", "CommandedPos" };

            // The plot is saved as outputFolder plus a backslash plus the name, while InsertLink
            // is given only the bare name.
            UtilLib.Stats.Plot(indx.ToArray(), posData.ToArray(), string.Format("{0}{1}", outputFolder + "\\", fileName),
                                                "Motion Step", "Commanded Position (mm)", ySeriesNames, false, false);

            HTLS.InsertLink(fileName, "[Door Motion Commanded Position Plot]");

            HTLS.WriteLine(" ");

            // Position Errors
            HTLS.WriteReportResult(string.Format("Position Errors"));

            List<double> upLimit = new List<double>();
            List<double> loLimit = new List<double>();

            for( int i =0; i < CmdPositionData.Count; i++)
            {
                upLimit.Add(errSpec * 1000.0);
                loLimit.Add(errSpec * -1000.0);
            }


            List<double[]> data = new List<double[]>();
            data.Add(errData.ToArray());
            data.Add(upLimit.ToArray());
            data.Add(loLimit.ToArray());

            fileName = "DoorMotion_PositionErr_Plot";
            ySeriesNames = new string[] { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };

            string xAxisTitle = string.Format("Motion step [Data Rrace Rate = {0}]", dataSamplingRate);
            string yAxisTitle = string.Format("Position Error [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec * 1000.0);

            UtilLib.Stats.Plot(data, indx.ToArray(), outputFolder + "\\" + fileName,
                                            xAxisTitle, yAxisTitle, ySeriesNames, false, false);

            HTLS.InsertLink(fileName, "[Door Motion Position Error Plot]");

            HTLS.WriteLine(" ");
        }

        #endregion
    }
}
