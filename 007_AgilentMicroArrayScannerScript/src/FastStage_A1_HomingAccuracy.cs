/*
 * Runs a repeated fast-stage homing test and judges it by how much the reached positions spread.
 * Setup caches the instrument subsystems. Run then configures a four-channel DSP trace, saves the
 * original integral gains and calls AcquireData and ProcessData inside a summary block.
 * AcquireData homes the stage numRuns times under temporary PID gains and records, for each run,
 * the highest and lowest traced actual position and the position held afterwards, then writes them
 * to a CSV. ProcessData reloads those lists and reports each run and basic statistics, and
 * ReportPassFailResults compares standard deviations against TestLimit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.Script
{
    public class FastStage_A1_HomingAccuracy  
	{
		protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
		private ScannerLexicon Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Setup must run before Run, since these references are assigned only there and Run uses
        /// them without checks.
        /// </summary>
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private FastStageClass FS;
        private DSPTraceClass DSPTrace;
        private SimClass Sim;
        HWTestLibSupport HTLS;

        string outputFolder = "";

        /// <summary>
        /// Holds the actual-position channel of the latest trace and is replaced on every run.
        /// </summary>
        private List<Double> DblData ;

        /// <summary>
        /// Set to 0.02 in SetTestParams and compared directly against the unscaled standard
        /// deviations.
        /// </summary>
        private Double TestLimit;
        private string DumpFile = String.Empty;
        private string CsvFile = String.Empty;
        private int numRuns; 

        /// <summary>
        /// The four lists are filled in parallel with one entry per run, so index i refers to the
        /// same run in each. RangePositions reads HighPositions[i] and LowPositions[i], which
        /// assumes the lists are empty when the acquisition loop starts.
        /// </summary>
        private List<Double> HighPositions = new List<Double>();
        private List<Double> LowPositions = new List<Double>();
        private List<Double> ConstPositions = new List<Double>();
        private List<Double> RangePositions = new List<Double>();

        /// <summary>
        /// Saved in Run before AcquireData changes the gains, so ResetFsParams can restore them
        /// afterwards.
        /// </summary>
        Double OriginalKiLimit;
        Double OriginalKi;


        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            FS = Instr.FastStage;
            Sim = Instr.Sim;
            DSPTrace = Instr.DSPTrace;
            // HTLS collects report and summary output, and its testPassed flag is read for the
            // overall script result.
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {

            // Test level 2 gives 5 runs and level 3 gives 10; level 1 and any other value give 3.
            switch (Env.TestLevel)
            {
                case 1:
                    numRuns = 3;
                    break;
                case 2:
                    numRuns = 5;
                    break;
                case 3:
                    numRuns = 10;
                    break;
                default:
                    numRuns = 3;
                    break;
            }

            TestLimit = 20000E-6;
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Number of test cycles: {0}", numRuns));

        }

        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- FastStage Test A1: Homing Accuracy.");
            Env.Report.WriteLine("-");

            // SetupReport fills outputFolder by reference, so DumpFile gets its folder only after
            // this call.
            HTLS.SetupReport(ref outputFolder, "FastStage", "Homing Accuracy", "FastStage Homing Accuracy");
            DumpFile = outputFolder + "FS_HomingAccuracy_Trace.txt";
            CsvFile = "FS_HomingAccuracy_Trace.csv";


            HTLS.ReportSectionHeader("Homing Accuracy Test");
            SetTestParams();

            
            // Clears earlier channel selections before adding the four traced here; the same codes
            // are repeated in DumpChn so the dump file gets matching labels.
            DSPTrace.Clear();
            DSPTrace.SetTraceChannel(0x7E020301);
            DSPTrace.SetTraceChannel(0x02010F05);
            DSPTrace.SetTraceChannel(0x02010F06);
            DSPTrace.SetTraceChannel(0x02010F07);
            DSPTrace.DSPTraceParams.PreTriggerSize = 2500000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;		// no post trigger
            DSPTrace.DSPTraceParams.TraceRate = 1;		// fastest data rate capture
            DSPTrace.SetTraceParams();	// set trace trigger, buffer, and channel params
 

            int[] DumpChn = { 0x7E020301, 0x02010F05, 0x02010F06, 0x02010F07 };
            string[] ChnLabels = { "TimeStamp", "CommandedPos", "ActualPos", "PositionError" };

            try
            {

                Double HighMotionLimit = FS.HighMotionLimit;
                Double LowMotionLimit = FS.LowMotionLimit;
                Double MaxFollowingError = FS.MaxFollowingError;
                // Limits are held unscaled and multiplied by 1000 for the mm display, so 0.0125
                // prints as 12.500 mm.
                string str = String.Format("High Limit={0:F3} mm LowLimit={1:F3} mm MaxFollowError={2:F3} mm", HighMotionLimit * 1000.0, LowMotionLimit * 1000.0, MaxFollowingError * 1000.0);
                Env.Report.WriteLine(str);
                

                DSPTrace.SetDumpFileMap(DumpChn, ChnLabels);
                OriginalKiLimit = FS.PIDParams.KILimit;
                OriginalKi = FS.PIDParams.KI;


                HTLS.OpenSummaryCommentBlock();
                AcquireData();
                ProcessData();
                HTLS.CloseSummaryCommentBlock();
                HTLS.WriteLine(" ");
                HTLS.WriteLine(" ");
                Env.ScriptResult = (HTLS.testPassed == true) ? "Pass" : "Fail";
                HTLS.WriteReportResult(String.Format("Overall: Test [{0}]", (HTLS.testPassed == true) ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Overall: Test [{0}]", (HTLS.testPassed == true) ? "Pass" : "Fail"));

                // Leaves the stage homed again after the Constant call of the last run, then
                // deletes the text dump.
                FS.Uninitialize();
                FS.Home();
                File.Delete(DumpFile);
               Env.ScriptResult = (HTLS.testPassed == true) ? "Pass" : "Fail";
            }
            catch (Exception x)
            {
                Env.ScriptResult = "Fail";
                string str = String.Format("Exception Occurred: {0}", x.Message);
                Env.Report.WriteLine(str);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        private void WriteCollectedTestData()
        {
            // Label order must match the Data order, and LoadChannelData looks the columns up by
            // these same names.
            string[] labels = { "HighPositions", "LowPositions", "ConstPositions", "RangePositions" };
            HWTestLibSupport.DataContainer[] Data = { new HWTestLibSupport.DataContainer(), new HWTestLibSupport.DataContainer(),
                                                      new HWTestLibSupport.DataContainer(), new HWTestLibSupport.DataContainer()};
            Data[0].StoreThis(HighPositions);
            Data[1].StoreThis(LowPositions);
            Data[2].StoreThis(ConstPositions);
            Data[3].StoreThis(RangePositions);

            HTLS.DumpTraceData(CsvFile, labels, Data);
        }

        private void AcquireData()
        {
            Env.Report.WriteLine("Running homing accuracy test...");
            SetFsParams();

            // Each run starts uninitialized, traces the homing move, then switches to Constant
            // after another Uninitialize; the trace is stopped and awaited before it is read.
            for (int i = 0; i < numRuns; i++)
            {
                FS.Uninitialize();
                DSPTrace.Start();
                FS.Home();
                FS.Uninitialize();
                FS.Constant();
                DSPTrace.Stop();
                WaitForTraceCompletion();

                /////Store Test Data in variables

                DSPTrace.Dump(DumpFile, true);
                // Only the actual-position channel is used; its extremes give the high and low
                // positions of the run.
                DblData = DSPTrace.GetChannelAsDouble(0x02010F06, null);

                HighPositions.Add(Stats.Max(DblData));
                LowPositions.Add(Stats.Min(DblData));
                // Read after Constant, so this is the position the stage holds in that mode rather
                // than a traced sample.
                ConstPositions.Add(FS.CurrentPosition);
                // Example: a high of 0.0052 and a low of 0.0049 give a range of 0.0003, logged as
                // 0.300 mm.
                RangePositions.Add(HighPositions[i] - LowPositions[i]);

                string cmd = String.Format("Homing test #{0}: HighPosition = {1:F3} mm  LowPosition = {2:F3} mm  Range = {3:F3} mm",
                                         i + 1, HighPositions[i] * 1000.0, LowPositions[i] * 1000.0, RangePositions[i] * 1000.0);
                
                Env.Report.WriteLine(cmd);

                // Clearing between runs keeps each run's minimum and maximum from including
                // earlier samples.
                DSPTrace.ClearTraceBuffer();
                 

            }

            // Restores the saved gains before the CSV is written, and is reached only once every
            // run has completed.
            ResetFsParams();
            WriteCollectedTestData();
        }

        private void LoadChannelData()
        {
            // Reads the CSV at the DumpFile path with .txt swapped for .csv and replaces the
            // in-memory lists with its columns; a missing column name throws KeyNotFoundException.
            Dictionary<string, List<double>> channels = Stats.LoadCSV(DumpFile.Replace(".txt", ".csv"));

            HighPositions.Clear();
            LowPositions.Clear();
            ConstPositions.Clear();
            RangePositions.Clear();

            HighPositions.AddRange(channels["HighPositions"]);
            LowPositions.AddRange(channels["LowPositions"]);
            ConstPositions.AddRange(channels["ConstPositions"]);
            RangePositions.AddRange(channels["RangePositions"]);
        }

        private void ProcessData()
        {
            LoadChannelData();
            HTLS.ReportSubSectionHeader("Homing Accuracy Performance Results");
            // The loop bound is HighPositions.Count, so every list is expected to hold one value
            // per run after loading.
            for (int i = 0; i < HighPositions.Count; i++)
            {
                string cmd = String.Format("Homing test #{0}: HighPosition = {1:F3} mm &nbsp;LowPosition = {2:F3} mm Range = {3:F3} mm",
                                        i + 1, HighPositions[i] * 1000, LowPositions[i] * 1000, RangePositions[i] * 1000.0);
                HTLS.WriteLine(cmd);

            }

            HTLS.ReportSubSectionHeader("Homing Accuracy Statistical Results");
            
            // Values are scaled by 1000 into mm with three decimals. RangePositions is written to
            // the CSV but is not passed to these statistics.
            HTLS.ReportBasicStats("Homing High Positioning", HighPositions, "mm", 1000.0, 3);
            HTLS.ReportBasicStats("Homing Low Positioning", LowPositions, "mm", 1000.0, 3);
            HTLS.ReportBasicStats("Homing Constant Current Positioning", ConstPositions, "mm", 1000.0, 3);
            ReportPassFailResults();

        }

        private void ReportPassFailResults()
        {

            HTLS.ReportSubSectionHeader("Homing Accuracy Pass/Fail Results");

            // Only the high and constant positions are judged here; low positions and ranges are
            // reported but are not used in these comparisons.
            Double HighStdDev = Stats.StdDev(HighPositions);
            Double ConstStdDev = Stats.StdDev(ConstPositions);

            // The comparison is a strict less-than, so a deviation exactly equal to TestLimit
            // fails.
            String results = String.Format("{0}: {1:F3} mm [<{2:F3} mm][{3}]", "High_Position_StdDev", HighStdDev * 1000.0, TestLimit, (HighStdDev < TestLimit) ? "Pass" : "Fail");
            HTLS.WriteReportResult(results);
            HTLS.WriteSummaryResult(results);

            results = String.Format("{0}: {1:F3} mm [<{2:F3} mm][{3}]", "Constant_Position_StdDev", ConstStdDev * 1000.0, TestLimit, (ConstStdDev < TestLimit) ? "Pass" : "Fail");
            HTLS.WriteReportResult(results);
            HTLS.WriteSummaryResult(results);

        }

        public void SetFsParams()
        {
            // These values stay in effect for the whole acquisition loop. Both assignments must
            // come before SetPIDParams, which sends the parameter object to the stage.
            FS.PIDParams.KILimit = 0.10;
            FS.PIDParams.KI = 0.000001;
            FS.SetPIDParams();
        }


        public void ResetFsParams()
        {
            FS.PIDParams.KILimit = OriginalKiLimit;
            FS.PIDParams.KI = OriginalKi;
            FS.SetPIDParams();
        }

        /// <summary>
        /// Called after DSPTrace.Stop so that Dump and GetChannelAsDouble read a completed trace.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            // This loop returns only when the trace mode reads ModeComplete, polling once per
            // sleep and logging the mode each time.
            do
            {
                string str = String.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(str);
                if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete) break;
                Env.Sleep(1000);

            } while (true);
        }
    }
}
