/*
 * Runs a slow-stage homing repeatability test. After homing, the stage moves back and forth
 * between 51 mm and 50 mm for a number of cycles set by the test level. Meanwhile the DSP traces
 * timestamp, mode, commanded position, actual position and position error into a tab-separated
 * dump. The dump is reloaded, cut into intervals where the mode reports hold, and each interval's
 * actual positions are pooled by target. The standard deviation of each pool is compared with a
 * fixed tolerance and written to the report and summary, and a CSV copy of the dump is linked.
 * Setup must run before Run, which drives the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib;
using SSTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage.TraceChannels;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;

namespace Agilent.MicroArrayScanner.Script
{
    public class SlowStage_A2_HomingRepeatability
    {
        private ScriptEnvironment Env;       // object
        private ScannerMgrClass ScannerMgr;       // object
        private Instrument Instr;       // object
        private FastStageClass FS;      // object
        private SlowStageClass SS;      // object
        private DSPTraceClass DSPTrace;      // object
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;      // object
        private HWTestLibSupport HTLS;      // object
        /// <summary>
        /// Starts empty and is filled by HTLS.SetupReport through its ref parameter in Run; the
        /// trace dump path is built by concatenating a file name onto it.
        /// </summary>
        private String outputFolder = String.Empty;      // object

        /// <summary>
        /// Start value only; SetTestParams overwrites it on every Run.
        /// </summary>
        private int NumberOfHomingCycles = 10;      // int
        /// <summary>
        /// Pass limit on the standard deviation of pooled positions, in trace units; set in
        /// SetTestParams.
        /// </summary>
        private Double testTolerance;      // Double
        /// <summary>
        /// Numeric and text forms of the trace dump, keyed by the column names given to
        /// SetDumpFileMap; filled by LoadDataFile.
        /// </summary>
        private Dictionary<String, List<Double>> ScanData;      // Dictionary<String, List<Double>>
        private Dictionary<String, List<String>> ScanTxtData;      // Dictionary<String, List<String>>
        private String DumpFile = String.Empty;      // String
        /// <summary>
        /// Pooled actual-position samples for the 50 mm target, with the next field holding the 51
        /// mm target. They are only appended to and never cleared, so a second ProcessData call on
        /// the same instance adds to the earlier samples.
        /// </summary>
        private List<Double> Encoder50MmFlatData = new List<Double>();      // List<Double>
        private List<Double> Encoder51MmFlatData = new List<Double>();      // List<Double>

        // This method is called before every script is run
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            FS = Instr.FastStage;
            SS = Instr.SlowStage;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            // Level 2 runs 100 cycles; level 1 and every other level run 10.
            switch (Env.TestLevel)
            {
                case 1: //QC Level
                    NumberOfHomingCycles = 10;
                    break;
                case 2: //Post Maintenance Level
                    NumberOfHomingCycles = 100;
                    break;
                default: //Diagnostic Level
                    NumberOfHomingCycles = 10;
                    break;
            }

            // 0.5 / 1000 / 1000 = 0.0000005 in trace units. Positions are scaled by 1000 for
            // display in mm (Move(0.0510) is the 51 mm target), so this limit prints as 0.00050
            // mm.
            testTolerance = (0.5 / 1000) / 1000;

            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfHomingCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of homing cycles: {1}", Env.TestLevel, NumberOfHomingCycles));
        }

        // This method is called to run the diagnostic script
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- SlowStage Test A2: Homing Repeatability Test.");
            Env.Report.WriteLine("-");

            // SetupReport fills outputFolder, so it has to run before DumpFile is built from it.
            HTLS.SetupReport(ref outputFolder, "SlowStage", "Homing Repeatability Test", "SlowStage Homing Repeatability Test");
            HTLS.ReportSectionHeader("Homing Repeatability Test");
            SetTestParams();

            DSPTrace.Clear();
            // The channel order matches the traces and namedTraces arrays below. ProcessRegions
            // reads columns by their position in namedTraces: 1 mode, 2 commanded, 3 actual, 4
            // error.
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            DSPTrace.SetTraceChannel((int)SSTrace.TCMode);
            DSPTrace.SetTraceChannel((int)SSTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)SSTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)SSTrace.TCPositionError);
            // These sizes and the rate take effect only when SetTraceParams is called next.
            DSPTrace.DSPTraceParams.PreTriggerSize = 250000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 8;
            DSPTrace.SetTraceParams();

            int[] traces = { (int)DSPTraceNS.TraceChannels.TCTimeStamp, (int)SSTrace.TCMode, (int)SSTrace.TCCommandedPosition, (int)SSTrace.TCActualPosition, (int)SSTrace.TCPositionError };
            string[] namedTraces = { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };

            try
            {
                // Names each dumped column; the same names become the dictionary keys when the
                // dump is reloaded.
                DSPTrace.SetDumpFileMap(traces, namedTraces);

                DumpFile = outputFolder + "SS_HomingRepeatability_Trace.txt";

                // The summary comment block is closed only on the success path; the report itself
                // is closed in finally either way.
                HTLS.OpenSummaryCommentBlock();

                AcquireData();
                ProcessData(DumpFile, namedTraces);

                HTLS.CloseSummaryCommentBlock();
                // The result comes from HTLS.testPassed, not from the pass/fail strings this
                // script prints itself.
                Env.ScriptResult = (HTLS.testPassed ? "Pass" : "Fail"); 
            }
            catch (Exception e)
            {
                // Exceptions are logged, flagged on HTLS and rethrown to the caller after the
                // result is set to Fail.
                Env.ScriptResult = "Fail";
                String strLog = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(strLog);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Order matters. Scan params (0.001 step, 0.05 low edge) are set while uninitialized, then
        /// the stage is homed and held. Tracing starts only once the stage reports hold, so the
        /// homing move itself is not traced.
        /// </summary>
        private void AcquireData()
        {
            Env.Report.WriteLine("Running homing repeatability test...");

            SS.Uninitialize();
            SetSsParams(0.001, 0.05);
            SS.Home();
            SS.Hold();
            WaitForMoveCompletion();
            DSPTrace.Start();
            for (int i = 0; i < NumberOfHomingCycles; i++)
            {
                // Each cycle goes to 51 mm and back to 50 mm, waiting for hold after each move, so
                // every cycle should yield one hold interval per target in the trace.
                SS.Move(0.0510);
                WaitForMoveCompletion();
                SS.Move(0.0500);
                WaitForMoveCompletion();
            }
            DSPTrace.Stop();
            // The dump is written only after the trace reports complete; this file is what
            // ProcessData later reads.
            WaitForTraceCompletion();
            DSPTrace.Dump(DumpFile, true);

            DSPTrace.ClearTraceBuffer();
            SS.Uninitialize();
        }

        /// <summary>
        /// Steps must run in this order. LoadDataFile fills ScanData and ScanTxtData,
        /// ProcessRegions fills the two pooled lists from them, PresentStats judges those lists,
        /// and the link step converts the same file to CSV.
        /// </summary>
        public void ProcessData(String dataFile, String[] TraceNames)
        {
            Env.Report.WriteLine("Processing test data.");

            LoadDataFile(dataFile);
            ProcessRegions(ScanData, ScanTxtData, TraceNames);
            PresentStats(Encoder50MmFlatData, Encoder51MmFlatData);
            AddCsvDataFileLink(dataFile);
        }

        public void PresentStats(List<Double> Flat50MmData, List<Double> Flat51MmData)
        {
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Homing Repeatability Statistics");
            // A scale of 1000 and 5 decimals makes these stats print in mm, matching the pass/fail
            // lines below.
            HTLS.ReportBasicStats("Encoder 50 mm Position Repeatability", Flat50MmData, "mm", (1000.0), 5);
            HTLS.ReportBasicStats("Encoder 51 mm Position Repeatability", Flat51MmData, "mm", (1000.0), 5);
    
            HTLS.ReportSubSectionHeader("Homing Repeatability Pass/Fail Criteria");
     
            // Pass needs the standard deviation strictly below the tolerance, so an equal value
            // fails. Only the spread is judged, not the mean position.
            double value = Stats.StdDev(Flat50MmData);
            HTLS.WriteReportResult(String.Format("{0} mm Position Repeatability: {1:F5} mm [<{2:F5} mm] [{3}]", "50", value * (1000.0), testTolerance * (1000.0), value < testTolerance ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0}_mm_Position_Repeatability: {1:F5} mm [<{2:F5} mm] [{3}]", "50", value * (1000.0), testTolerance * (1000.0), value < testTolerance ? "Pass" : "Fail"));
            
            value = Stats.StdDev(Flat51MmData);
            HTLS.WriteReportResult(String.Format("{0} mm Position Repeatability: {1:F5} mm [<{2:F5} mm] [{3}]", "51", value * (1000.0), testTolerance * (1000.0), value < testTolerance ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0}_mm_Position_Repeatability: {1:F5} mm [<{2:F5} mm] [{3}]", "51", value * (1000.0), testTolerance * (1000.0), value < testTolerance ? "Pass" : "Fail"));
        }

        /// <summary>
        /// Finds hold intervals in the Mode text column and slices the numeric columns over each
        /// one.
        /// </summary>
        public void ProcessRegions(Dictionary<String, List<Double>> DoubleData, Dictionary<String, List<String>> TxtData, String[] TraceNames)
        {
            bool onInterval = false;
            List<Int32> StartPoints = new List<Int32>();
            List<Int32> EndPoints = new List<Int32>();
            Dictionary<Int32, List<Double>> positionList = new Dictionary<Int32, List<Double>>();
            Dictionary<Int32, List<Double>> modeList = new Dictionary<Int32, List<Double>>();
            Dictionary<Int32, List<Double>> errorList = new Dictionary<Int32, List<Double>>();

            Dictionary<Int32, List<Double>> subIntervalPosList = new Dictionary<int, List<double>>();
            Dictionary<Int32, List<Double>> subIntervalEditPosList = new Dictionary<int, List<double>>();

            if (TxtData.Count > 0)
            {
                // Scanning starts at sample 100, so the first 100 samples never open an interval.
                // With 100 samples or fewer, no intervals are found and the pooled lists stay
                // unchanged.
                int i = 100;
                List<String> modeData = TxtData[TraceNames[1]];
                while (i < modeData.Count)
                {
                    // An interval starts at the first sample whose mode text contains .ModeHold
                    // and ends at the first later sample that does not; the end index itself is
                    // excluded from the slice.
                    if (!onInterval && modeData[i].Contains(".ModeHold"))
                    {
                        StartPoints.Add(i);
                        onInterval = true;
                    }
                    if (onInterval && !modeData[i].Contains(".ModeHold"))
                    {
                        EndPoints.Add(i);
                        onInterval = false;
                        // Intervals under 5 samples are dropped with both their points. Example:
                        // hold at 100–103 and move at 104 gives 104 − 100 = 4, so it is removed.
                        // Hold at 110–200 and move at 201 keeps start 110, end 201.
                        if (i - StartPoints[StartPoints.Count - 1] < 5) //block accidental interval ends/starts
                        {
                            StartPoints.RemoveAt(StartPoints.Count - 1);
                            EndPoints.RemoveAt(EndPoints.Count - 1);
                        }
                    }
                    i++;
                }
                // If the trace ends still in hold, the end is set to count − 2, and since the end
                // is excluded the last two samples are left out.
                if (StartPoints.Count > EndPoints.Count)
                {
                    EndPoints.Add(i - 2);
                }
                if (StartPoints.Count == EndPoints.Count)
                {
                    for (i = 0; i < StartPoints.Count; i++)
                    {
                        // Each slice takes end − start samples from start; with start 110 and end
                        // 201 that is 91 samples, indices 110–200. modeList takes column 3, the
                        // actual position, as its name stands.
                        positionList.Add(i, DoubleData[TraceNames[2]].GetRange(StartPoints[i], EndPoints[i] - StartPoints[i]));
                        modeList.Add(i, DoubleData[TraceNames[3]].GetRange(StartPoints[i], EndPoints[i] - StartPoints[i]));
                        errorList.Add(i, DoubleData[TraceNames[4]].GetRange(StartPoints[i], EndPoints[i] - StartPoints[i]));

                        // 0.0505 is midway between the 0.050 and 0.051 targets. The first
                        // actual-position sample decides the bucket: 0.05099 goes to 51 mm,
                        // 0.05001 to 50 mm.
                        if (modeList[i][0] > 0.0505)//indicates position target is 51 mm and not 50 mm
                        {
                            //Splitting up the position data into subintervals of where the stage is supposed to be steady and constant 
                            subIntervalPosList.Add(subIntervalPosList.Count, modeList[i]); //add the 51 mm intervals
                        }
                        else
                        {
                            subIntervalEditPosList.Add(subIntervalEditPosList.Count, modeList[i]); //add the 50 mm intervals
                        }
                    }

                    int j = 0;
                    // Every interval's samples are appended in order into one pool per target, so
                    // the standard deviation mixes scatter within each hold with shifts between
                    // holds.
                    for (int z = j; z < subIntervalPosList.Count; z++)
                    {
                        Encoder51MmFlatData.AddRange(subIntervalPosList[z]);                 
                    }

                    for (int z = j; z < subIntervalEditPosList.Count; z++)
                    {
                        Encoder50MmFlatData.AddRange(subIntervalEditPosList[z]);
                    }
                }
                else
                {
                    // Run's catch logs this, marks the result Fail and rethrows it.
                    throw new Exception("Invalid Homing Repeatability Interval Data.",
                        new Exception("The start and end point counts do not match."));
                }
            }
        }

        /// <summary>
        /// Stats.ValueDelimiter is shared state; it is switched to tab for both loads of the
        /// tab-separated dump and restored afterwards.
        /// </summary>
        public void LoadDataFile(String dataFile)
        {
            char delimTemp = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            ScanData = Stats.LoadCSV(dataFile);
            ScanTxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = delimTemp;
        }

        public void AddCsvDataFileLink(String fileName)
        {
            // The CSV is written beside the text dump; the link names the file produced by
            // replacing .txt with .csv in the path.
            Stats.ConvertTxt2Csv(fileName);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Homing Data File Links");

            String csvName = fileName.Replace(".txt", ".csv");
            String fileNameForLink = System.IO.Path.GetFileName(csvName);
            String linkLabel = System.IO.Path.GetFileNameWithoutExtension(csvName);

            HTLS.InsertExplicitLink(fileNameForLink, "Homing Repeatability Data File");
        }

        /// <summary>
        /// StepSize goes to IncrementDistance and Location to LowScanRegionEdge, with one scan line
        /// at 0.001 velocity; nothing takes effect until SetScanParams pushes them.
        /// </summary>
        public void SetSsParams(Double StepSize, Double Location)
        {
            double ScanVelocityRatio = 5.0;
            // The ratio is 2.0 only for steps under 0.0000025, otherwise 5.0; with 0.001 from
            // AcquireData it is 5.0.
            if (StepSize < 0.0000025)
            {
                ScanVelocityRatio = 2.0;
            }
            Env.Report.WriteLine(String.Format("ScanVelocityRatio = {0:F1}", ScanVelocityRatio));
            SSScanParamsClass sp = SS.ScanParams;
            sp.IncrementDistance = StepSize;
            sp.LowScanRegionEdge = Location;
            sp.NumScanLines = 1;
            sp.ScanBaseVelocity = 0.001;
            sp.ScanVelocity = 0.001;
            SS.SetScanParams();
        }

        /// <summary>
        /// Polls every 100 ms and logs the mode on each poll; there is no timeout, so it returns
        /// only once ModeHold is read.
        /// </summary>
        public void WaitForMoveCompletion()
        {
            while (true)
            {
                string msg = String.Format("WaitForMoveCompletion Mode: {0}", SS.Mode.ToString());
                Env.Report.WriteLine(msg);
                if (SS.Mode == UtilLib.Lexicon.Motor.SlowStage.Modes.ModeHold)    // true if Scan or Move have Completed 
                {
                    break;
                }
                Env.Sleep(100);
            }
        }

        /// <summary>
        /// Same polling as the move wait, but at 1 s intervals until the trace mode is
        /// ModeComplete, again with no timeout.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                String msg = String.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(msg);
                if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }
    }
}
