/*
 * Runs a repeated cassette motion check that drives the cassette between its calibrated slot 1 and
 * slot 24 positions, records the encoder's final position error after each move, and judges every
 * error against a fixed limit. Setup must be called first to bind the environment, instrument,
 * cassette, trace and report helper that Run and the other methods share through fields. During
 * the moves a five-channel DSP trace is recorded and dumped to a tab-delimited text file.
 * ProcessData then reloads that file, cuts out the samples taken while moving, and reports
 * statistics, plots and a CSV link. Once past its precondition checks, Run's finally block tries
 * to re-home the cassette and writes the overall result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;


using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;



namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_G2_CassetteHomeAndSlot1_Slot24
    {
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon m_Lex = ScannerLexicon.Instance;
        //Script I/O
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Agilent.MicroArrayScanner.SystemLib.Instrument Instr;
        private CassetteClass Cass;
        private DSPTraceClass DSPTrace;
        //mechanism for users to interact with the script and communicate to the host
        private HWTestLibSupport HTLS;
        private string outputFolder = "";

        /// <summary>
        /// Default cycle count; SetTestParams replaces it from the test level before any motion
        /// starts.
        /// </summary>
        private int numCycles = 3;
        /// <summary>
        /// Starts true and is only ever cleared, so one out-of-limit error in either slot list
        /// fails the whole run.
        /// </summary>
        private bool testPassed = true;
        /// <summary>
        /// Held in millimetres for the report; Run divides it by 1000 so it is compared in the same
        /// units as the encoder readings, e.g. 0.005 / 1000 = 0.000005.
        /// </summary>
        private double expectedPosErrRange = 0.005; // +/- 5 microns
          //Local Variables
        private List<double> Slot1PosErrors = new List<double>();
        private List<double> Slot24PosErrors = new List<double>();

        /// <summary>
        /// Numeric trace columns keyed by trace name, replaced wholesale by LoadData from the dump
        /// file.
        /// </summary>
        private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        /// <summary>
        /// The same dump file loaded as text, also keyed by trace name; ProcessMoveRegion reads the
        /// mode column from here because mode values are text.
        /// </summary>
        private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        
        /// <summary>
        /// Accumulated commanded positions and position errors from every detected move region;
        /// filled by ProcessMoveRegion and read by PresentStats and the plot.
        /// </summary>
        private List<double> MovePositionData = new List<double>();
        private List<double> MovePositionErrorData = new List<double>();

        /// <summary>
        /// Must run before Run, since every other method dereferences the fields bound here; the
        /// report helper is created from the instrument's serial number.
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
        /// Maps test level 1, 2 and 3 to 3, 15 and 50 cycles; any other level falls back to 3, then
        /// echoes the chosen parameters to both the script report and the test report.
        /// </summary>
        private void SetTestParams()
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
            Env.Report.WriteLine(string.Format("Test level {0}. Number of test cycles: {1}", Env.TestLevel, numCycles));

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Test level {0}. Number of test cycles: {1}", Env.TestLevel, numCycles));
            HTLS.WriteReportResult(string.Format("Expected Position Error Range: +/- {0:F3} mm", expectedPosErrRange));
        }

        public void Run()
        {            
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Cassette Test G2: Slot1/Slot24 Motion Test.");
            Env.Report.WriteLine("-");

            // Motion is refused while the loader arm sits in the cassette path, and also when slot
            // positions are not calibrated, because the targets come from Cass.SlotPosition; both
            // exits happen before the report is set up or the trace is armed.
            if (Instr.Loader.LoadSensorInCassette)
            {
                Env.Report.WriteLine("Failed to run this test: Loader arm is in cassette path!");
                Logger.Instance.Log(50403092);                
                return;
            }

            if (!Instr.Cassette.IsCalibrated)
            {
                Env.Report.WriteLine("Failed to run this test: Cassette slot positios have not been Calibratdeda!");
                Logger.Instance.Log(50403089);
                return;
            }

            // Fills outputFolder through the ref parameter; the dump file, plots and links below
            // are all built from that folder.
            HTLS.SetupReport(ref outputFolder, "Autoloader", "CassetteMotion", "Cassette Slot1/Slot24 Motion Test");

            SetTestParams();

            // The five channels are registered in the same order as writeOutMap and traceNames, so
            // column positions line up: index 1 is the mode, 2 the commanded position and 4 the
            // position error, which ProcessMoveRegion relies on.
            DSPTrace.Clear();
            DSPTrace.SetTraceChannel(2114061057);
            DSPTrace.SetTraceChannel(50403585);
            DSPTrace.SetTraceChannel(50403588);
            DSPTrace.SetTraceChannel(50403589);
            DSPTrace.SetTraceChannel(50403591);

            // With a post-trigger size of zero, all 25000 samples come from before the trigger, so
            // the trace holds the most recent stretch of motion when it is stopped.
            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;
            DSPTrace.SetTraceParams();

            int[] writeOutMap = new int[] {    
                        2114061057,
                        50403585,
                        50403588,
                        50403589,
                        50403591
                    };

            string[] traceNames = new string[] {
                                     "TimeStamp",
                                     "Mode",
                                     "CommandedPos",
                                     "ActualPos",
                                     "PositionError"
                                    };

            // Despite its name, this flag is set only by the catch block and sends the finally
            // block down its Fail branch.
            bool tempTestsPassed = false;
            string commands = string.Empty;
            string outputFile = outputFolder + "CassetteSlot1Slot24MotionTest.txt";

            try
            {
                DSPTrace.SetDumpFileMap(writeOutMap, traceNames);

                // Slot indices are zero-based, so 0 and 23 are the first and twenty-fourth slots.
                double Slot1_SensorPos = Cass.SlotPosition(0);
                double Slot24_SensorPos = Cass.SlotPosition(23);

                Env.Report.WriteLine("Running Slot1/Slot24 Motion test...");
                
                //Home machine and run axis
                Env.Report.WriteLine("Homing...");
                // Trace starts before homing, so the home move and every slot move fall inside the
                // recording.
                DSPTrace.Start();
                Cass.Home();
                Cass.Hold();
                Thread.Sleep(500);

                // collect data...
                for (int i = 1; i <= numCycles; i++)
                {
                    // A stop request ends the loop between cycles, never mid-move; statistics
                    // below are skipped in that case.
                    if (Env.StopRequested)
                    {
                        break;
                    }

                    Env.Report.WriteLine("Slot1/Slot24 motion testing: cycle = " + i.ToString());
                    
                    //Move to Slot1
                    Env.Report.WriteLine("Moving to Slot1 position...");
                    Cass.Move(Slot1_SensorPos);
                    Cass.Hold();
                    // The error is sampled once the hold has been applied after the move; reading
                    // Slot1PosErrors[i-1] next works because the list gains exactly one entry per
                    // cycle and starts empty on a new instance.
                    Slot1PosErrors.Add(Cass.EncoderPosition - Slot1_SensorPos);
                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Current Postion = {1:F3}mm]", (Slot1PosErrors[i-1] * 1000), (Cass.EncoderPosition * 1000)));
                    Thread.Sleep(500);

                    //Move to Slot24
                    Env.Report.WriteLine("Moving to Slot24 position...");
                    Cass.Move(Slot24_SensorPos);
                    Cass.Hold();
                    Slot24PosErrors.Add(Cass.EncoderPosition - Slot24_SensorPos);
                    Env.Report.WriteLine(string.Format("Position error at target: {0:F3} mm [Current Postion = {1:F3}mm]", (Slot24PosErrors[i-1] * 1000), (Cass.EncoderPosition * 1000)));
                    Thread.Sleep(500);

                    Env.Report.WriteLine(""); //cycle complete, add empty line as delimiter
                }
                // Stop, wait for completion, dump, clear: the dump is only written after the DSP
                // reports the trace complete, otherwise the file could be incomplete.
                DSPTrace.Stop();
                WaitForTraceCompletion();
                
                DSPTrace.Dump(outputFile, true);
                DSPTrace.ClearTraceBuffer();

                if (!Env.StopRequested)
                {
                    // calculate statistics
                    HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to Slot1 position [{0:F3} mm]", Slot1_SensorPos*1000));
                    double toMm = 1000;

                    // Max and min are scaled to millimetres; the report shows the larger
                    // magnitude, e.g. max 0.002 mm and min -0.004 mm are reported as 0.004 mm.
                    double max = Stats.Max(Slot1PosErrors) * toMm;
                    double min = Stats.Min(Slot1PosErrors) * toMm;
                    double avg = Stats.Mean(Slot1PosErrors);
                    double stdDev = Stats.StdDev(Slot1PosErrors) * toMm;

                    HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(max), Math.Abs(min))), stdDev));

                    HTLS.ReportSubSectionHeader(string.Format("Motion Statistics - Move to Slot24 position [{0:F3} mm]", Slot24_SensorPos * 1000));
                    
                    max = Stats.Max(Slot24PosErrors) * toMm;
                    min = Stats.Min(Slot24PosErrors) * toMm;
                    avg = Stats.Mean(Slot24PosErrors);
                    stdDev = Stats.StdDev(Slot24PosErrors) * toMm;

                    HTLS.WriteReportResult(string.Format("Target Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(max), Math.Abs(min))), stdDev));                    

                    // Both slot lists must stay within the limit for the run to pass; the check
                    // uses the raw encoder-unit errors, not the scaled statistics.
                    if (!EvaluateTest(Slot1PosErrors, expectedPosErrRange / 1000) || !EvaluateTest(Slot24PosErrors, expectedPosErrRange / 1000))
                    {
                        testPassed = false;
                    }

                    // Post-processing runs inside the try, so a failure while reading or plotting
                    // the dump is reported as a test failure.
                    ProcessData(outputFile, traceNames);
                }
            }
            catch (Exception e)
            {
                // Any exception from trace setup, motion, dumping or post-processing lands here;
                // the message goes to both reports and the helper is flagged.
                tempTestsPassed = true;
                commands = string.Format("Slot1/Slot24 Motion test failed: {0}", e.Message);
                    
                Env.Report.WriteLine(commands);
                HTLS.WriteLine(commands);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                //Check to see if we need to stop trace
                if (DSPTrace.Mode != UtilLib.Lexicon.DSP.Trace.TraceModes.ModeIdle)
                {
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.Dump(outputFile, true);
                    DSPTrace.ClearTraceBuffer();
                }

                // Homing gets its own try so a failure to reach the home position is reported
                // without replacing the result of the test itself.
                try
                {
                    Cass.Home();
                    Cass.Hold();
                }
                catch (Exception ex)
                {
                    commands = string.Format("Failed to move Cassette to safe (home) position: {0}", ex.Message);
                    Env.Report.WriteLine(commands);
                }

                //report test results
                HTLS.ReportSubSectionHeader("Results");
                // An exception always yields Fail; otherwise the result follows testPassed, and a
                // stop request additionally marks the run as aborted.
                if (tempTestsPassed)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Overall: Slot1/Slot24 Motion Test [Fail]");
                    HTLS.WriteSummaryResult("Overall: Slot1/Slot24 Motion Test [Fail]");
                }
                else
                {
                    if (Env.StopRequested)
                    {
                        Env.Report.WriteLine("USER STOPPED TEST!");
                        HTLS.WriteLine("USER STOPPED TEST!");
                        HWTestLibSupport.TestAborted = true;
                    }

                    if (testPassed) Env.ScriptResult = "Passed";
                    else Env.ScriptResult = "Failed";

                    HTLS.WriteReportResult(string.Format("Overall: Slot1/Slot24 Motion Test [{0}]", testPassed ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(string.Format("Overall: Slot1/Slot24 Motion Test [{0}]", testPassed ? "Pass" : "Fail"));

                }
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }        

        /// <summary>
        /// Order matters: LoadData fills the trace dictionaries, ProcessMoveRegion turns them into
        /// the move lists, and the stats and plot read those lists.
        /// </summary>
        public void ProcessData(string dumpFile, string[] TraceNames)
        {
            //first, load data...
            LoadData(dumpFile);

            //get data for move
            ProcessMoveRegion(TraceNames);
            PresentStats(MovePositionData, MovePositionErrorData);

            //plot the data             
            PlotMotionErrorData(MovePositionData, MovePositionErrorData, Cass.GeneralParams.FollowingErrorTolerance, DSPTrace.DSPTraceParams.TraceRate);

            //add link to data
            AddCsvDataFileLink(dumpFile);
        }

        /// <summary>
        /// Works from the MovePositionErrorData field filled by ProcessMoveRegion and reports the
        /// largest error magnitude and standard deviation in millimetres, using the same max/min
        /// rule as Run.
        /// </summary>
        public void PresentStats(List<double> posData, List<double> feData)
        {
            HTLS.WriteLine(" ");

            double toMm = 1000;

            double max = Stats.Max(MovePositionErrorData) * toMm;
            double min = Stats.Min(MovePositionErrorData) * toMm;
            double avg = Stats.Mean(MovePositionErrorData);
            double stdDev = Stats.StdDev(MovePositionErrorData) * toMm;

            HTLS.ReportSubSectionHeader("Cassette Slot1/Slot24 Motion Performance Statistics");

            HTLS.WriteReportResult(string.Format("Commanded/Actual Position Error: Max = {0:F3} mm, StdDev = {1:F3} mm", Math.Abs(Math.Max(Math.Abs(max), Math.Abs(min))), stdDev));                        
        }

        /// <summary>
        /// Scans the mode column for runs of samples containing ".ModeMove" and appends the
        /// commanded position and error of each run to the move lists; with no loaded text data
        /// nothing is appended.
        /// </summary>
        public void ProcessMoveRegion(string[] TraceNames)
        {
            bool moving = false;
            List<int> moveStart = new List<int>();
            List<int> moveEnd = new List<int>();            

            //Get move start
            if (TxtData.Count > 0)
            {
                // The first 100 samples are never examined, so a move already under way at the
                // start of the trace is not detected there.
                int moveCount = 100;
                int i = moveCount;
                for (; i < TxtData[TraceNames[1]].Count; ++i)
                {
                    if (!moving && TxtData[TraceNames[1]][i].Contains(".ModeMove"))
                    {
                        // The start is the sample after the first move-mode sample, and the end is
                        // the sample before the first non-move one; e.g. move mode at samples 200
                        // to 203 gives start 201 and end 203.
                        moveStart.Add(i + 1);
                        moving = true;
                    }

                    if (moving &&  !TxtData[TraceNames[1]][i].Contains(".ModeMove"))
                    {
                        moveEnd.Add(i - 1);
                        moving = false;

                        // remove any moves < 5 pts
                        if ((i - moveStart[moveStart.Count - 1]) < 5)
                        {
                            moveStart.RemoveAt(moveStart.Count - 1);
                            moveEnd.RemoveAt(moveEnd.Count - 1);
                        }
                    }                    
                }

                //trace may have ended while moving, if so add last data pt.
                if (moveStart.Count > moveEnd.Count)
                {
                    // After the loop i equals the sample count, so a move still running at the end
                    // of the trace is closed at count - 2.
                    moveEnd.Add(i-2);
                }

                if (moveStart.Count == moveEnd.Count)
                {
                    for (i = 0; i < moveStart.Count; ++i)
                    {
                        // GetRange takes end - start samples from start, so the end sample itself
                        // is excluded; start 201 and end 300 copy samples 201 to 299.
                        MovePositionData.AddRange(DoubleData[TraceNames[2]].GetRange(moveStart[i], moveEnd[i] - moveStart[i]));
                        MovePositionErrorData.AddRange(DoubleData[TraceNames[4]].GetRange(moveStart[i], moveEnd[i] - moveStart[i]));
                    }
                }
                else
                {
                    throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match."));
                }                
            }
        }

        // testing that no data exceeds the max error spec.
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

        public void LoadData(string dataFile)
        {
            // The parser's shared delimiter is switched to tab for both loads and then restored,
            // so other users of Stats keep their own setting.
            char delimiter = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            DoubleData = Stats.LoadCSV(dataFile); 
            TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = delimiter; // reset
        }

        /// <summary>
        /// Converts the dump to CSV and links the CSV by file name; the name is derived by
        /// replacing ".txt", so it assumes the dump file carries that extension.
        /// </summary>
        public void AddCsvDataFileLink(string fileName)
        {
            Stats.ConvertTxt2Csv(fileName);

            HTLS.ReportSubSectionHeader("Slot1/Slot24 Motion Data File Links");

            string expFile = fileName.Replace(".txt", ".csv");
            string expFileName = Path.GetFileName(expFile);
            string expFileNoExt = Path.GetFileNameWithoutExtension(expFile);

            HTLS.InsertExplicitLink(expFileName, "Slot1/Slot24 Motion Test Data File");
        }
        /// <summary>
        /// Returns only once the trace mode reads ModeComplete, polling every 1000 ms and logging
        /// the mode on each pass.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string commands = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(commands);
                if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }

        /// <summary>
        /// The x axis is the sample index within the joined move regions, not time; positions and
        /// errors are scaled by 1000 into millimetres, and PositionErrData must be at least as long
        /// as CmdPositionData.
        /// </summary>
        public void PlotMotionErrorData(List<double> CmdPositionData, List<double> PositionErrData, double errSpec, int dataSamplingRate)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");

            HTLS.ReportSubSectionHeader("Motion Performance Plots");

            List<double> xData = new List<double>();            
            List<double> posData = new List<double>();
            List<double> poseData = new List<double>();

            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                xData.Add(i);                
                posData.Add(CmdPositionData[i] * 1000); // convert to mm
                poseData.Add(PositionErrData[i] * 1000); // convert to mm
            }

            //plot commanded positions
            HTLS.WriteReportResult(string.Format(@"Commended Positions"));
            string positionFileName = "CassetteMotion_CommandedPos_Plot";
            string[] positionVarNames = new string[] { "MotionStep", "CommandedPos" };
            
            Stats.Plot(xData.ToArray(), posData.ToArray(), string.Format(@"{0}{1}", outputFolder + "\\", positionFileName),
                                    string.Format("Motion Step"),
                                    string.Format("Commanded Position (mm)"),
                                    positionVarNames,
                                    false, false);
            HTLS.InsertLink(positionFileName, "[Cassette Motion Commanded Position Plot]");
            HTLS.WriteLine(" ");

            //plot position errors
            HTLS.WriteReportResult(string.Format(@"Position Errors"));
            List<double> tolUpper = new List<double>();
            List<double> tolLower = new List<double>();

            // The tolerance band is drawn as two constant series with one point per sample, so all
            // three plotted series have the same length as xData.
            for (int i = 0; i < CmdPositionData.Count; i++)
            {
                tolUpper.Add(errSpec * 1000);
                tolLower.Add(errSpec * -1000);
            }

            List<double[]> dataList = new List<double[]>();
            dataList.Add(poseData.ToArray());
            dataList.Add(tolUpper.ToArray());
            dataList.Add(tolLower.ToArray());

            string errorFileName = "CassetteMotion_PositionErr_Plot";
            string[] errorVarNames = new string[] { "MotionStep", "PositionErr", "ErrToleranceUpper", "ErrToleranceLower" };

            string xLabel = string.Format("Motion step [Data Rrace Rate = {0}]", dataSamplingRate);
            string yLabel = string.Format("Position Error [FollowingErrorTolerance = +/-{0:F3}] (mm)", errSpec * 1000);

            Stats.Plot(dataList, xData.ToArray(),
                                  outputFolder + "\\" + errorFileName,
                                  xLabel,
                                  yLabel,
                                  errorVarNames,
                                  false, false);
            HTLS.InsertLink(errorFileName, "[Cassette Motion Position Error Plot]");
            HTLS.WriteLine(" ");
        }
    }
}
