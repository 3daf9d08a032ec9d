/*
 * Runs a slow-stage step-and-settle test and grades it against limits for each step size. Run sets
 * parameters and DSP trace channels, then AcquireData performs one traced scan for each of five
 * locations and three step sizes, dumping each trace to a text file. ProcessData reloads those
 * files and cuts each trace into "Coast" sub-state regions, one per step. For each step it
 * computes the absolute commanded-minus-actual error and that step's mean. From these it derives
 * 1st/99th-percentile accuracy, stability and step-to-step figures, and reports each against its
 * limit. The per-file dictionaries are shared fields filled in a fixed order, so each stage
 * depends on the previous one having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon;




namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Holds all state for one test run, so a fresh instance is needed per run: several collections
    /// are only appended to and use Dictionary.Add, which throws on a repeated key.
    /// </summary>
    public class SlowStage_A1_StepSettle
    {
        /// <summary>
        /// Set by Setup; every other member dereferences it, so Setup must run before Run.
        /// </summary>
        private ScriptEnvironment Env = null;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private FastStageClass FS;
        private SlowStageClass SS;
        private DSPTraceClass DSPTrace;
        /// <summary>
        /// Report helper created in Setup; its testPassed flag decides the final Pass/Fail result.
        /// </summary>
        private HWTestLibSupport HTLS;
        /// <summary>
        /// Slow-stage scan lines per scan, chosen from Env.TestLevel in SetTestParams and also
        /// copied to the fast stage.
        /// </summary>
        private int NumberOfScanSteps;
        /// <summary>
        /// Limits are in metres and are compared with 99th-percentile values; the report multiplies
        /// by 1e6 to print micrometres, so 1e-06 appears as 1.00 um.
        /// </summary>
        private double PositionErrorLimit_2Micron;
        private double PositionErrorLimit_3Micron;
        private double PositionErrorLimit_5Micron;
        private double StepMeanLimit_2Micron;
        private double StepMeanLimit_3Micron;
        private double StepMeanLimit_5Micron;
        private double PairwiseLimit_2Micron;
        private double PairwiseLimit_3Micron;
        private double PairwiseLimit_5Micron;

        // lexicon to avoid magic strings
        protected Lexicon m_Lex = Lexicon.Instance;

        /// <summary>
        /// File key names in the form SS_{step}Micron_{location}mm, built by GenerateLabels; they
        /// set the order in which PresentStats prints.
        /// </summary>
        private List<string> ScanFileKeyNames = new List<string>();
        /// <summary>
        /// Maps each key name to a human caption, for example SS_3Micron_45mm to "3 um Scan @ 45
        /// mm".
        /// </summary>
        private Dictionary<string, string> CsvFileCaptions = new Dictionary<string, string>();
        /// <summary>
        /// Full paths of the dumped .txt trace files, in acquisition order: location in the outer
        /// loop, step size in the inner loop.
        /// </summary>
        private List<string> DataFileNames = new List<string>();
        /// <summary>
        /// Per file key, then per trace name, the raw column values as strings; ProcessRegions
        /// reads the SubState column from here.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> ScanTxtData = new Dictionary<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// Per file key, then per trace name, the numeric columns used to slice out the position
        /// data.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<double>>> ScanData = new Dictionary<string, Dictionary<string, List<double>>>();
        /// <summary>
        /// Per file key, then per step index (0-based and contiguous after dropped steps are
        /// removed), the commanded positions inside one coast region.
        /// </summary>
        private Dictionary<string, Dictionary<int, List<double>>> CoastCommandPosStepData = new Dictionary<string, Dictionary<int, List<double>>>();
        private Dictionary<string, Dictionary<int, List<double>>> CoastActualPosStepData = new Dictionary<string, Dictionary<int, List<double>>>();
        /// <summary>
        /// Filled first by ProcessRegions with the traced PositionError channel, then replaced by
        /// CalculateSlowStagePositionError with computed absolute errors.
        /// </summary>
        private Dictionary<string, Dictionary<int, List<double>>> PositionErrorStepData = new Dictionary<string, Dictionary<int, List<double>>>();
        /// <summary>
        /// Per file key, the mean absolute error of each step; this feeds accuracy, stability and
        /// incremental accuracy.
        /// </summary>
        private Dictionary<string, Dictionary<int, double>> PositionErrorMean = new Dictionary<string, Dictionary<int, double>>();
        private Dictionary<string, double> PositionErrorStdDev = new Dictionary<string, double>();
        private Dictionary<string, List<double>> PositionErrorFlatData = new Dictionary<string, List<double>>();
        private Dictionary<string, List<double>> CombinedPosError = new Dictionary<string, List<double>>();
        private Dictionary<string, List<double>> CombinedCommandPos = new Dictionary<string, List<double>>();
        private Dictionary<string, List<double>> CombinedActualPos = new Dictionary<string, List<double>>();
        private Dictionary<string, List<double>> ComparedPosErrorValues = new Dictionary<string, List<double>>();
        /// <summary>
        /// The three result maps are keyed by file key, then by percentile (1 or 99); only the 99
        /// entry is compared with limits.
        /// </summary>
        private Dictionary<string, Dictionary<int, double>> PositionAccuracyResults = new Dictionary<string, Dictionary<int, double>>();
        private Dictionary<string, Dictionary<int, double>> PositionStabilityResults = new Dictionary<string, Dictionary<int, double>>();
        private Dictionary<string, Dictionary<int, double>> IncrementalAccuracyResults = new Dictionary<string, Dictionary<int, double>>();
        /// <summary>
        /// Filled by HTLS.SetupReport through ref; trace file paths are built by plain
        /// concatenation onto it.
        /// </summary>
        private string outputFolder = "";
        private List<int> scanLines = new List<int>();
        private List<int> scanLocations = new List<int>();
        /// <summary>
        /// Number of coast regions discarded at each end of a scan; SetTestParams overwrites this
        /// with 10 before any scan runs.
        /// </summary>
        private int NumberOfScanStepsToDrop = 5;

        public SlowStage_A1_StepSettle()
        {
        }

        /// <summary>
        /// Caches the instrument's fast stage, slow stage and DSP trace objects, and creates the
        /// report helper from the serial number, make and model.
        /// </summary>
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

        /// <summary>
        /// Test level 1 or any unknown level gives 100 steps, level 2 gives 200 and level 3 gives
        /// 1000.
        /// </summary>
        private void SetTestParams()
        {
            switch (Env.TestLevel)
            {
                case 1:
                    NumberOfScanSteps = 100;
                    break;
                case 2:
                    NumberOfScanSteps = 200;
                    break;
                case 3:
                    NumberOfScanSteps = 1000;
                    break;
                default:
                    NumberOfScanSteps = 100;
                    break;
            }
            NumberOfScanStepsToDrop = 10;

            // Step sizes in micrometres and locations in millimetres used only to build labels;
            // they must match the values AcquireData scans, or later key lookups fail.
            scanLines.Add(2);
            scanLines.Add(3);
            scanLines.Add(5);

            scanLocations.Add(15);
            scanLocations.Add(30);
            scanLocations.Add(45);
            scanLocations.Add(60);
            scanLocations.Add(75);

            PositionErrorLimit_2Micron = 1e-06;
            PositionErrorLimit_3Micron = 1.5e-06;
            PositionErrorLimit_5Micron = 2e-06;
            StepMeanLimit_2Micron = 1e-06;
            StepMeanLimit_3Micron = 1.5e-06;
            StepMeanLimit_5Micron = 2e-06;
            PairwiseLimit_2Micron = 1.1e-06;
            PairwiseLimit_3Micron = 1.6e-06;
            PairwiseLimit_5Micron = 2.1e-06;

            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(string.Format("Test level {0}. Number of scan cycles: {1}", Env.TestLevel, NumberOfScanSteps));
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteLine(string.Format("Test level {0}. Number of scan cycles: {1}", Env.TestLevel, NumberOfScanSteps));
        }

        /// <summary>
        /// Top-level entry point, which needs Setup to have run first. Success or failure is
        /// recorded in Env.ScriptResult, and an exception is rethrown only after the cleanup in
        /// finally has run.
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- SlowStage Test A1: Step Settle Test.");
            Env.Report.WriteLine("-");
            HTLS.SetupReport(ref outputFolder, "SlowStage", "Step Settle Test", "SlowStage Step Settle Test");
            // Must run before GenerateLabels and AcquireData, which use the lists and step count
            // it sets.
            SetTestParams();

            DSPTrace.Clear();
            DSPTrace.SetTraceChannel(2114061057);
            DSPTrace.SetTraceChannel(33623810);
            DSPTrace.SetTraceChannel(33689859);
            DSPTrace.SetTraceChannel(33689860);
            DSPTrace.SetTraceChannel(33689861);
            // The trace parameters are set on DSPTraceParams and only take effect when
            // SetTraceParams pushes them to the DSP.
            DSPTrace.DSPTraceParams.PreTriggerSize = 1000000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 1;
            DSPTrace.SetTraceParams();

            // The channel IDs and names are paired by position: the name at index n labels the
            // column for channel n in the dump file. ProcessRegions reads the columns by indices 1
            // to 4 of this name array.
            int[] traceChannels = new int[] { 2114061057, 33623810, 33689859, 33689860, 33689861 };
            string[] traceNames = new string[] { "TimeStamp", "SubState", "CommandedPos", "ActualPos", "PositionError" };

            try
            {
                GenerateLabels();
                DSPTrace.SetDumpFileMap(traceChannels, traceNames);
                HTLS.OpenSummaryCommentBlock();
                AcquireData();
                // A user stop skips processing, so a partial data set is never graded.
                if (!Env.StopRequested)
                {
                    ProcessData(outputFolder, traceNames);
                }
                HTLS.CloseSummaryCommentBlock();
                // The verdict comes from the HTLS flag, which the limit reports in ProcessData
                // update.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string message = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(message);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // A trace may still be armed if an exception interrupted a scan; stopping it,
                // waiting for completion and clearing the buffer leaves the DSP idle.
                if (DSPTrace.Mode != UtilLib.Lexicon.DSP.Trace.TraceModes.ModeIdle)
                {
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.ClearTraceBuffer();
                }
                // Homing failures are only logged here, so they cannot hide the original exception
                // or stop the report from closing.
                try
                {
                    FS.Home();
                    FS.Hold();
                    SS.Home();
                    SS.Hold();
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to move FS/SS to safe (home) position: {0}", ex.Message);
                    Env.Report.WriteLine(message);
                }
                if (Env.StopRequested)
                {
                    Env.Report.WriteLine("USER STOPPED TEST!");
                    HTLS.WriteLine("USER STOPPED TEST!");
                    HWTestLibSupport.TestAborted = true;
                }
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }

        /// <summary>
        /// Both stages are uninitialised, homed and held before scanning so every run starts from a
        /// known state.
        /// </summary>
        public void AcquireData()
        {
            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Running step & settle test...");
            SS.Uninitialize();
            FS.Uninitialize();
            SS.Home();
            FS.Home();
            SS.Hold();
            FS.Hold();
            SetFsParams();

            // locationIndex runs from 1 to 5, giving locations 0.015 to 0.075 m, which are
            // reported as 15.00 to 75.00 mm; a stop request is checked only between locations.
            for (double locationIndex = 1d; locationIndex < 6d; locationIndex++)
            {
                if (Env.StopRequested)
                {
                    break;
                }
                double location = 0.015 * locationIndex;
                Env.Report.WriteLine(string.Format("Scanning {0}  Location {1:F2}", "2.0", location * 1000d));
                PerformScanActivity(location, 2e-06);
                Env.Report.WriteLine(string.Format("Scanning {0}  Location {1:F2}", "3.0", location * 1000d));
                PerformScanActivity(location, 3e-06);
                Env.Report.WriteLine(string.Format("Scanning {0}  Location {1:F2}", "5.0", location * 1000d));
                PerformScanActivity(location, 5e-06);
            }

            // Stages are released even on a user stop; CSV conversion is then skipped.
            FS.Uninitialize();
            SS.Uninitialize();

            if (Env.StopRequested)
            {
                return;
            }

            foreach (string fileName in DataFileNames)
            {
                Env.Report.WriteLine(string.Format("Converting {0} to CSV format.", fileName));
                Stats.ConvertTxt2Csv(fileName);
            }
        }

        /// <summary>
        /// The fast stage scans as many lines as the slow stage steps, so each fast-stage line
        /// matches one slow-stage increment.
        /// </summary>
        public void SetFsParams()
        {
            FSScanParamsClass scanParams = FS.FSScanParams;
            scanParams.NumScanLines = NumberOfScanSteps;
            scanParams.NumScanPasses = 1;
            scanParams.NumPixelsPerLine = 4000;
            scanParams.LowScanRegionEdge = 0.015;
            scanParams.PixelSize = 5e-06;
            scanParams.LowGlassLimit = 0.0127;
            scanParams.HighGlassLimit = 0.0343;
            FS.SetScanParams();
        }

        /// <summary>
        /// Step sizes below 2.5e-06 m (only the 2 um case here) use a velocity ratio of 2; the 3
        /// and 5 um cases use 5. This gives scan velocities of 0.0002 or 0.0005 against the 0.0001
        /// base.
        /// </summary>
        public void SetSsParams(double StepSize, double Location)
        {
            double scanVelocityRatio = 5d;
            if (StepSize < 2.5e-06)
            {
                scanVelocityRatio = 2d;
            }
            Env.Report.WriteLine(string.Format("ScanVelocityRatio = {0:F1}", scanVelocityRatio));

            SSScanParamsClass scanParams = SS.ScanParams;
            scanParams.IncrementDistance = StepSize;
            scanParams.LowScanRegionEdge = Location;
            scanParams.NumScanLines = NumberOfScanSteps;
            scanParams.ScanBaseVelocity = 0.0001;
            scanParams.ScanVelocity = scanParams.ScanBaseVelocity * scanVelocityRatio;
            SS.SetScanParams();
        }

        /// <summary>
        /// The order matters: the slow stage is armed, the trace started, then the fast-stage scan
        /// begun. The trace is stopped only after the fast stage returns to hold, so the whole scan
        /// is captured.
        /// </summary>
        public void PerformScanActivity(double Location, double StepSize)
        {
            SetSsParams(StepSize, Location);
            SS.BeginScan();
            DSPTrace.Start();
            FS.BeginScan();
            WaitForScanCompletion();
            DSPTrace.Stop();

            // Convert.ToInt32 rounds to the nearest integer, so a product such as 3e-06 * 1e+06
            // that lands just off 3 still gives "SS_3Micron_45mm.txt"; this must match the
            // GenerateLabels key format.
            string fileName = string.Format("SS_{0}Micron_{1}mm.txt", Convert.ToInt32(StepSize * 1e+06), Convert.ToInt32(Location * 1000d));
            string filePath = outputFolder + fileName;
            DataFileNames.Add(filePath);
            DSPTrace.Dump(filePath, true);
            DSPTrace.ClearTraceBuffer();
        }

        /// <summary>
        /// The order of calls is required. Regions must be loaded before errors are computed, and
        /// errors before means. Means feed all three percentile calculations, which must be
        /// complete before the stats and pass/fail sections are written.
        /// </summary>
        public void ProcessData(string outputPath, string[] TraceNames)
        {
            Env.Report.WriteLine("Processing data.");
            LoadScannerData();
            LoadRegionData(TraceNames);
            CalculateSlowStagePositionError();
            LoadRegionStats();
            MakeDictDataAbsolteValue(PositionErrorStepData);
            CombineStepLists(PositionErrorStepData, PositionErrorFlatData);
            CalculatePositionAccuracy();
            CalculatePositionStability();
            CalculateIncrementalAccuracy();

            HTLS.WriteLine(" ");
            PresentStats(ScanFileKeyNames, CsvFileCaptions, PositionErrorFlatData, PositionErrorMean, IncrementalAccuracyResults);

            HTLS.WriteLine(" ");
            HTLS.ReportSectionHeader("Pass/Fail");
            HTLS.ReportSubSectionHeader("Step Error (99th percentile)");
            ReportOnPositionAccuracy();
            HTLS.ReportSubSectionHeader("Step Stability (99th percentile)");
            ReportOnPositionStability();
            HTLS.ReportSubSectionHeader("Step Size (99th percentile)");
            ReportOnIncrementalAccuracy();

            HTLS.WriteLine(" ");
            HTLS.ReportSectionHeader("Data Files");
            AddCsvDataFileLinks();
        }

        /// <summary>
        /// Links to the .csv files produced by AcquireData; a data file without a generated caption
        /// raises KeyNotFoundException.
        /// </summary>
        public void AddCsvDataFileLinks()
        {
            foreach (string dataFile in DataFileNames)
            {
                string csvPath = dataFile.Replace(".txt", ".csv");
                string fileName = Path.GetFileName(csvPath);
                string keyName = Path.GetFileNameWithoutExtension(csvPath);
                HTLS.InsertExplicitLink(fileName, CsvFileCaptions[keyName]);
            }
        }

        /// <summary>
        /// Rebuilds PositionErrorStepData as |commanded - actual| for each sample, replacing the
        /// traced error channel. Both position maps must hold the same keys and steps, and the loop
        /// uses the commanded list's length for both.
        /// </summary>
        public void CalculateSlowStagePositionError()
        {
            PositionErrorStepData.Clear();
            foreach (string key in CoastCommandPosStepData.Keys)
            {
                Dictionary<int, List<double>> errorSteps = new Dictionary<int, List<double>>();
                Dictionary<int, List<double>> commandSteps = CoastCommandPosStepData[key];
                Dictionary<int, List<double>> actualSteps = CoastActualPosStepData[key];
                foreach (int step in commandSteps.Keys)
                {
                    List<double> errors = new List<double>();
                    List<double> commanded = commandSteps[step];
                    List<double> actual = actualSteps[step];
                    for (int i = 0; i < commandSteps[step].Count; i++)
                    {
                        errors.Add(Math.Abs(commanded[i] - actual[i]));
                    }
                    errorSteps.Add(step, errors);
                }
                PositionErrorStepData.Add(key, errorSteps);
            }
        }

        /// <summary>
        /// Flattens commanded, actual and error data per key, and stores commanded - actual - error
        /// for each sample. ComparedPosErrorValues is not cleared first, so a second call adds an
        /// existing key and throws.
        /// </summary>
        public void ComparePositionError()
        {
            CombineStepLists(CoastCommandPosStepData, CombinedCommandPos);
            CombineStepLists(CoastActualPosStepData, CombinedActualPos);
            CombineStepLists(PositionErrorStepData, CombinedPosError);
            foreach (string key in CombinedPosError.Keys)
            {
                List<double> commanded = CombinedCommandPos[key];
                List<double> actual = CombinedActualPos[key];
                List<double> errors = CombinedPosError[key];
                List<double> compared = new List<double>();
                for (int i = 0; i < errors.Count; i++)
                {
                    compared.Add(commanded[i] - actual[i] - errors[i]);
                }
                ComparedPosErrorValues.Add(key, compared);
            }
        }

        /// <summary>
        /// Builds absolute-value copies and then refills the same dictionary object, so every
        /// caller holding the reference sees the converted data.
        /// </summary>
        public void MakeDictDataAbsolteValue(Dictionary<string, Dictionary<int, List<double>>> data)
        {
            Dictionary<string, Dictionary<int, List<double>>> result = new Dictionary<string, Dictionary<int, List<double>>>();
            foreach (string key in data.Keys)
            {
                Dictionary<int, List<double>> steps = data[key];
                Dictionary<int, List<double>> absSteps = new Dictionary<int, List<double>>();
                foreach (int step in steps.Keys)
                {
                    List<double> values = new List<double>();
                    foreach (double value in steps[step])
                    {
                        values.Add(Math.Abs(value));
                    }
                    absSteps.Add(step, values);
                }
                result.Add(key, absSteps);
            }
            data.Clear();
            foreach (string key in result.Keys)
            {
                data.Add(key, result[key]);
            }
        }

        public void MakeListDataAbsoluteValue(Dictionary<string, List<double>> data)
        {
            Dictionary<string, List<double>> result = new Dictionary<string, List<double>>();
            foreach (string key in data.Keys)
            {
                List<double> source = data[key];
                List<double> values = new List<double>();
                foreach (double value in source)
                {
                    values.Add(Math.Abs(value));
                }
                result.Add(key, values);
            }
            data.Clear();
            foreach (string key in result.Keys)
            {
                data.Add(key, result[key]);
            }
        }

        /// <summary>
        /// Concatenates each key's step lists in the inner dictionary's enumeration order; outDict
        /// is cleared first, so earlier contents are discarded.
        /// </summary>
        public void CombineStepLists(Dictionary<string, Dictionary<int, List<double>>> inDict, Dictionary<string, List<double>> outDict)
        {
            outDict.Clear();
            foreach (string key in inDict.Keys)
            {
                List<double> combined = new List<double>();
                Dictionary<int, List<double>> steps = inDict[key];
                foreach (int step in steps.Keys)
                {
                    combined.AddRange(steps[step]);
                }
                outDict.Add(key, combined);
            }
        }

        /// <summary>
        /// Comparison delegate for List.Sort in descending order: it returns -1 when x is larger.
        /// NaN compares as equal to everything because both tests are false.
        /// </summary>
        public static int SortDoublesHi2Lo(double x, double y)
        {
            if (x > y)
            {
                return -1;
            }
            if (x < y)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Ascending counterpart of SortDoublesHi2Lo, with the same treatment of equal values and
        /// NaN.
        /// </summary>
        public static int SortDoublesLo2Hi(double x, double y)
        {
            if (x < y)
            {
                return -1;
            }
            if (x > y)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The parameters share names with the fields and hide them inside this method. Every key
        /// in ScanFileKeyNames must exist in each map; the 1e+06 factor turns metres into the "um"
        /// figures.
        /// </summary>
        public void PresentStats(List<string> ScanFileKeyNames, Dictionary<string, string> CsvFileCaptions, Dictionary<string, List<double>> PositionErrorFlatData, Dictionary<string, Dictionary<int, double>> PositionErrorMean, Dictionary<string, Dictionary<int, double>> IncrementalAccuracyResults)
        {
            HTLS.ReportSectionHeader("Slowstage Performance Statistics");
            HTLS.ReportSubSectionHeader("Step Error");
            foreach (string key in ScanFileKeyNames)
            {
                HTLS.ReportMediumStats(CsvFileCaptions[key], PositionErrorFlatData[key], "um", 1e+06, 2);
            }

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Step Stability");
            foreach (string key in ScanFileKeyNames)
            {
                HTLS.ReportMediumStats(CsvFileCaptions[key], DictToList(PositionErrorMean[key]), "um", 1e+06, 2);
            }

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Step Distance (99th percentile)");
            foreach (string key in ScanFileKeyNames)
            {
                HTLS.WriteLine(string.Format("{0}: {1:F2} um", CsvFileCaptions[key], IncrementalAccuracyResults[key][99] * 1e+06));
            }
        }

        /// <summary>
        /// Takes each step's mean error and records the 1st and 99th percentiles across steps. The
        /// loop reads steps 0 to Count-1, which relies on ProcessRegions numbering steps
        /// contiguously from 0.
        /// </summary>
        public void CalculatePositionAccuracy()
        {
            PositionAccuracyResults.Clear();
            foreach (string key in PositionErrorMean.Keys)
            {
                List<double> means = new List<double>();
                Dictionary<int, double> stepMeans = PositionErrorMean[key];
                for (int step = 0; step < stepMeans.Count; step++)
                {
                    means.Add(stepMeans[step]);
                }
                Dictionary<int, double> percentiles = new Dictionary<int, double>();
                percentiles.Add(1, Stats.Percentile1(means));
                percentiles.Add(99, Stats.Percentile99(means));
                PositionAccuracyResults.Add(key, percentiles);
            }
        }

        /// <summary>
        /// For each sample, takes the absolute distance from its own step mean. It then keeps each
        /// step's 1st and 99th percentile, and records the 1st percentile of the low values and the
        /// 99th of the high values. For a step with mean 0.8e-6 and a sample at 1.1e-6, the
        /// deviation is 0.3e-6.
        /// </summary>
        public void CalculatePositionStability()
        {
            PositionStabilityResults.Clear();
            Dictionary<string, Dictionary<int, List<double>>> deviations = new Dictionary<string, Dictionary<int, List<double>>>();
            foreach (string key in PositionErrorStepData.Keys)
            {
                Dictionary<int, List<double>> stepDeviations = new Dictionary<int, List<double>>();
                Dictionary<int, List<double>> steps = PositionErrorStepData[key];
                for (int step = 0; step < steps.Count; step++)
                {
                    List<double> values = new List<double>();
                    double mean = PositionErrorMean[key][step];
                    for (int i = 0; i < steps[step].Count; i++)
                    {
                        values.Add(Math.Abs(steps[step][i] - mean));
                    }
                    stepDeviations.Add(step, values);
                }
                deviations.Add(key, stepDeviations);
            }

            foreach (string key in deviations.Keys)
            {
                List<double> lowPercentiles = new List<double>();
                List<double> highPercentiles = new List<double>();
                Dictionary<int, List<double>> steps = deviations[key];
                for (int step = 0; step < steps.Count; step++)
                {
                    lowPercentiles.Add(Stats.Percentile1(steps[step]));
                    highPercentiles.Add(Stats.Percentile99(steps[step]));
                }
                Dictionary<int, double> percentiles = new Dictionary<int, double>();
                percentiles.Add(1, Stats.Percentile1(lowPercentiles));
                percentiles.Add(99, Stats.Percentile99(highPercentiles));
                PositionStabilityResults.Add(key, percentiles);
            }
        }

        /// <summary>
        /// Compares the mean error of each key with the next key's mean at the same step index, in
        /// PositionErrorMean's enumeration order. The last key is compared with the first, so keys
        /// A, B, C give A-B, B-C and C-A. Each pair needs at least as many steps as the first key
        /// has.
        /// </summary>
        public void CalculateIncrementalAccuracy()
        {
            IncrementalAccuracyResults.Clear();
            Dictionary<string, List<double>> differences = new Dictionary<string, List<double>>();
            Dictionary<string, List<double>> means = new Dictionary<string, List<double>>();
            List<string> keys = new List<string>();
            foreach (string key in PositionErrorMean.Keys)
            {
                keys.Add(key);
            }
            foreach (string key in PositionErrorMean.Keys)
            {
                List<double> values = new List<double>();
                for (int step = 0; step < PositionErrorMean[key].Count; step++)
                {
                    values.Add(PositionErrorMean[key][step]);
                }
                means.Add(key, values);
            }

            for (int k = 0; k < keys.Count; k++)
            {
                List<double> values = new List<double>();
                for (int step = 0; step < means[keys[k]].Count; step++)
                {
                    double difference = 0d;
                    // Wrap-around case: the final key is paired with key 0 so every key gets a
                    // difference list.
                    if (k == keys.Count - 1)
                    {
                        difference = Math.Abs(means[keys[k]][step] - means[keys[0]][step]);
                    }
                    else
                    {
                        difference = Math.Abs(means[keys[k]][step] - means[keys[k + 1]][step]);
                    }
                    values.Add(difference);
                }
                differences.Add(keys[k], values);
            }

            foreach (string key in differences.Keys)
            {
                Dictionary<int, double> percentiles = new Dictionary<int, double>();
                percentiles.Add(1, Stats.Percentile1(differences[key]));
                percentiles.Add(99, Stats.Percentile99(differences[key]));
                IncrementalAccuracyResults.Add(key, percentiles);
            }
        }

        /// <summary>
        /// Returns the values in the dictionary's enumeration order, without sorting by key.
        /// </summary>
        public List<double> DictToList(Dictionary<int, double> data)
        {
            List<double> result = new List<double>();
            foreach (int key in data.Keys)
            {
                result.Add(data[key]);
            }
            return result;
        }

        /// <summary>
        /// Only the 99th percentile is graded; a key with no step size matched by TryGetStepLimit
        /// is skipped silently.
        /// </summary>
        public void ReportOnPositionAccuracy()
        {
            foreach (string key in PositionAccuracyResults.Keys)
            {
                double value = PositionAccuracyResults[key][99];
                double limit;
                if (TryGetStepLimit(key, PositionErrorLimit_2Micron, PositionErrorLimit_3Micron, PositionErrorLimit_5Micron, out limit))
                {
                    ReportLimitResult(key, "position_accuracy", value, limit);
                }
            }
        }

        public void ReportOnPositionStability()
        {
            foreach (string key in PositionStabilityResults.Keys)
            {
                double value = PositionStabilityResults[key][99];
                double limit;
                if (TryGetStepLimit(key, StepMeanLimit_2Micron, StepMeanLimit_3Micron, StepMeanLimit_5Micron, out limit))
                {
                    ReportLimitResult(key, "position_stability", value, limit);
                }
            }
        }

        public void ReportOnIncrementalAccuracy()
        {
            foreach (string key in IncrementalAccuracyResults.Keys)
            {
                double value = IncrementalAccuracyResults[key][99];
                double limit;
                if (TryGetStepLimit(key, PairwiseLimit_2Micron, PairwiseLimit_3Micron, PairwiseLimit_5Micron, out limit))
                {
                    ReportLimitResult(key, "incremental_accuracy", value, limit);
                }
            }
        }

        /// <summary>
        /// Chooses a limit by substring, testing 2, 3 and 5 in turn. For "SS_5Micron_30mm" only the
        /// last test matches, so limit5Micron is used; a key with no match returns false and leaves
        /// limit at 0.
        /// </summary>
        private static bool TryGetStepLimit(string key, double limit2Micron, double limit3Micron, double limit5Micron, out double limit)
        {
            limit = 0d;
            if (key.Contains("2Micron"))
            {
                limit = limit2Micron;
            }
            else if (key.Contains("3Micron"))
            {
                limit = limit3Micron;
            }
            else if (key.Contains("5Micron"))
            {
                limit = limit5Micron;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A value fails when its magnitude exceeds the limit. For example, 1.2e-06 against 1e-06
        /// prints "1.200 um [&lt; 1.00 um] [Fail]". The same line goes to the summary, with the
        /// percentile and metric name added to the key.
        /// </summary>
        private void ReportLimitResult(string key, string summaryName, double value, double limit)
        {
            string verdict = (value > limit || value < -limit) ? "Fail" : "Pass";
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} um  [< {2:F2} um] [{3}]", key, value * 1e+06, limit * 1e+06, verdict));
            HTLS.WriteSummaryResult(string.Format("{0}_99%_{1}: {2:F3} um  [< {3:F2} um] [{4}]", key, summaryName, value * 1e+06, limit * 1e+06, verdict));
        }

        /// <summary>
        /// Computes the mean of each step's absolute error for every key; it must run after
        /// CalculateSlowStagePositionError so the means use the computed error.
        /// </summary>
        public void LoadRegionStats()
        {
            foreach (string key in PositionErrorStepData.Keys)
            {
                Dictionary<int, double> stepMeans = new Dictionary<int, double>();
                Dictionary<int, List<double>> steps = PositionErrorStepData[key];
                foreach (int step in steps.Keys)
                {
                    stepMeans.Add(step, Stats.Mean(steps[step]));
                }
                PositionErrorMean.Add(key, stepMeans);
            }
        }

        /// <summary>
        /// The dumps are tab-separated, so the shared Stats delimiter is switched to a tab while
        /// the files load, then set back. Each file is loaded twice: once as numbers and once as
        /// text for the SubState strings.
        /// </summary>
        public void LoadScannerData()
        {
            if (DataFileNames.Count > 0)
            {
                char previousDelimiter = Stats.ValueDelimiter;
                Stats.ValueDelimiter = '\t';
                foreach (string fileName in DataFileNames)
                {
                    string keyName = Path.GetFileNameWithoutExtension(fileName);
                    Dictionary<string, List<double>> data = Stats.LoadCSV(fileName);
                    ScanData.Add(keyName, data);
                    Dictionary<string, List<string>> txtData = Stats.LoadCSVTable(fileName);
                    ScanTxtData.Add(keyName, txtData);
                }
                Stats.ValueDelimiter = previousDelimiter;
            }
        }

        public void LoadRegionData(string[] TraceNames)
        {
            if (ScanData.Count > 0)
            {
                foreach (string key in ScanData.Keys)
                {
                    Dictionary<string, List<double>> doubleData = ScanData[key];
                    Dictionary<string, List<string>> txtData = ScanTxtData[key];
                    ProcessRegions(doubleData, txtData, key, TraceNames);
                }
            }
        }

        /// <summary>
        /// Finds each run of consecutive SubState values containing "Coast" and trims 2 samples at
        /// each end. Runs of fewer than 10 samples are dropped, then NumberOfScanStepsToDrop
        /// regions are removed from each end of the scan. For example, a coast from index 100 to
        /// 149 gives start 102, end 148 and 46 samples from index 102.
        /// </summary>
        public void ProcessRegions(Dictionary<string, List<double>> DoubleData, Dictionary<string, List<string>> TxtData, string KeyName, string[] TraceNames)
        {
            bool inCoast = false;
            List<int> startPoints = new List<int>();
            List<int> endPoints = new List<int>();
            if (TxtData.Count > 0)
            {
                List<string> subStates = TxtData[TraceNames[1]];
                int index = 0;
                for (; index < subStates.Count; index++)
                {
                    if (!inCoast && subStates[index].Contains("Coast"))
                    {
                        startPoints.Add(index + 2);
                        inCoast = true;
                    }
                    if (inCoast && !subStates[index].Contains("Coast"))
                    {
                        endPoints.Add(index - 2);
                        inCoast = false;
                        // The gap is measured from the trimmed start to the first non-coast index.
                        // A coast from 100 to 107 gives 108 - 102 = 6, so the pair is removed.
                        if (index - startPoints[startPoints.Count - 1] < 10)
                        {
                            startPoints.RemoveAt(startPoints.Count - 1);
                            endPoints.RemoveAt(endPoints.Count - 1);
                        }
                    }
                }
                // A coast still running at the end of the data is closed at the last index minus
                // 2; after the loop, index equals subStates.Count.
                if (startPoints.Count > endPoints.Count)
                {
                    endPoints.Add(index - 2);
                }

                if (startPoints.Count == endPoints.Count)
                {
                    Dictionary<int, List<double>> commandSteps = new Dictionary<int, List<double>>();
                    Dictionary<int, List<double>> actualSteps = new Dictionary<int, List<double>>();
                    Dictionary<int, List<double>> errorSteps = new Dictionary<int, List<double>>();
                    // With 102 regions and 10 dropped at each end, regions 10 to 91 become steps 0
                    // to 81. Fewer than 21 regions gives no steps at all.
                    for (int region = NumberOfScanStepsToDrop; region < startPoints.Count - NumberOfScanStepsToDrop; region++)
                    {
                        int step = region - NumberOfScanStepsToDrop;
                        // GetRange excludes the end point, so the sample at endPoints[region]
                        // itself is not copied.
                        int length = endPoints[region] - startPoints[region];
                        commandSteps.Add(step, DoubleData[TraceNames[2]].GetRange(startPoints[region], length));
                        actualSteps.Add(step, DoubleData[TraceNames[3]].GetRange(startPoints[region], length));
                        errorSteps.Add(step, DoubleData[TraceNames[4]].GetRange(startPoints[region], length));
                    }
                    CoastCommandPosStepData.Add(KeyName, commandSteps);
                    CoastActualPosStepData.Add(KeyName, actualSteps);
                    PositionErrorStepData.Add(KeyName, errorSteps);
                }
                else
                {
                    throw new Exception("Invalid Step Settle Interval Data.", new Exception("The start and end point counts do not match."));
                }
            }
        }

        /// <summary>
        /// Step size is the outer loop, so keys are ordered by step size and then by location: all
        /// 2 um keys first, then 3 um, then 5 um. These keys set the order of the PresentStats
        /// output.
        /// </summary>
        public void GenerateLabels()
        {
            foreach (int stepSize in scanLines)
            {
                foreach (int location in scanLocations)
                {
                    string keyName = string.Format("SS_{0}Micron_{1}mm", stepSize, location);
                    ScanFileKeyNames.Add(keyName);
                    CsvFileCaptions.Add(keyName, string.Format("{0} um Scan @ {1} mm", stepSize, location));
                }
            }
        }

        /// <summary>
        /// Adds every .txt file in the folder to DataFileNames, in the order Directory.GetFiles
        /// returns them.
        /// </summary>
        public void PopulateFileNameList(string path)
        {
            foreach (string fileName in Directory.GetFiles(path, "*.txt"))
            {
                DataFileNames.Add(fileName);
            }
        }

        /// <summary>
        /// Polls the fast-stage mode, logging it each time and calling Env.Sleep(1000) between
        /// polls. It returns only once the stage reports hold, which marks the end of the scan.
        /// </summary>
        public void WaitForScanCompletion()
        {
            while (true)
            {
                string message = string.Format("WaitForScanCompletion Mode: {0}", FS.Mode.ToString());
                Env.Report.WriteLine(message);
                if (FS.Mode == UtilLib.Lexicon.Motor.FastStage.Modes.ModeHold)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }

        /// <summary>
        /// Polls in the same way until the DSP trace reports complete; Run calls it after Stop so
        /// the buffer is not cleared while the trace is still finishing.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string message = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(message);
                if (DSPTrace.Mode == UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }
    }
}
