/*
 * Runs a fast-stage scan on the instrument, records a DSP trace of it, and grades one
 * back-and-forth scan cycle against following-error, velocity-error and motor-current limits. Run
 * drives the whole sequence: it sets the test limits and trace channels, then calls AcquireData to
 * home the stage, scan and dump the trace to a text file that is converted to CSV, and then calls
 * ProcessData. ProcessData loads the CSV columns into the field lists, trims them in place to a
 * single cycle, cuts out the constant-velocity (Coast) and constant-acceleration (PA/NA) spans,
 * and writes statistics and a plot. The worst-case values are kept in fields and then checked by
 * ReportPassFailResults. Setup must run first, because every other method uses the subsystems and
 * report helper it caches.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using FSTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.TraceChannels;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using System.Linq;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Holds all per-run state in fields, and the data lists are only appended to, never cleared,
    /// so each instance is meant to process a single acquisition.
    /// </summary>
    public class FastStage_A2_FollowingError
    {		
        ///
        /// FIELD MEMBERS
        ///
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Cached by Setup from the scanner manager; these stay null until Setup runs.
        /// </summary>
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private FastStageClass FS;
        private DSPTraceClass DSPTrace;

        private SimClass Sim;

        private HWTestLibSupport HTLS;

        /// <summary>
        /// 
        ///  Test Parameters
        /// 
        /// </summary>
        private double FollowErrorLimit, VelocityErrorLimit;    //m, m/s  
        private double CurrentMaxLimit, CurrentMeanLimit;       //fraction of full scale  

        /// <summary>
        /// Worst-case results that ProcessData writes and ReportPassFailResults reads; they are in
        /// metres, m/s or fractions of full-scale current, and are scaled only when printed.
        /// </summary>
        private double MaxPosFollowErr, MaxNegFollowErr;
        private double MaxPosVelErr, MaxNegVelErr;
        private double MaxPosOverallCurr, MaxNegOverallCurr;
        private double MaxPosCurr; 
        private double MaxNegCurr; 
        /// <summary>
        /// The CA current means keep their default 0 when no section with that sign of mean is
        /// found, and a 0 then passes its limit check.
        /// </summary>
        private double NegCaCurrMean; 
        private double PosCaCurrMean; 

        /// <summary>
        /// Only reported; every test level sets it to 1 and nothing loops on it.
        /// </summary>
        private int numRuns;

        /// <summary>
        /// 
        ///  Accessory objects
        /// 
        /// </summary>
        private string outputFolder = string.Empty;
        private ScannerLexicon Lex = ScannerLexicon.Instance;

        /// <summary>
        /// DumpFile is the text trace path built in Run, and CsvDataFile is derived from it by
        /// LoadChannelData.
        /// </summary>
        private string DumpFile = string.Empty;
        private string CsvDataFile = string.Empty;
        //trace data input containers
        //input every scan
        List<int> TimeStampData = new List<int>();               //in usec
        List<double> CommandPosData = new List<double>();        //in m
        List<double> ActualPositionData = new List<double>();    //in m
        List<double> PositionErrorData = new List<double>();     //in m 
        List<double> CurrentData = new List<double>();           //% of full current
        List<string> SubStatesData = new List<string>();

        //part of scan 3 sections.  
        List<double> ActualVelocityData = new List<double>();    //in m/s 
        //output every scan is const velocity section error
        List<double> VelocityErrorData = new List<double>();     //in m/s 


        /// <summary>
        /// Constant-velocity spans: the combined list holds the positive span followed by the
        /// negative span.
        /// </summary>
        List<double> FollowingErrorInCvSections = new List<double>();           //the data combined from both pos and neg constvel
        List<double> FollowingErrorInPositiveCvSection = new List<double>();    //data from 'first data set 
        List<double> FollowingErrorInNegativeCvSection = new List<double>();    //data from 'second data set

        List<double> VelocityErrorInCvSections = new List<double>();            //the data combined from both pos and neg constvel
        List<double> VelocityErrorInPositiveCvSection = new List<double>();     //data from 'first data set 
        List<double> VelocityErrorInNegativeCvSection = new List<double>();     //data from 'second data set

        //Totals for sorting out average velocity during accel section to determine which section is + and -
        List<double> PositveAccelerationTotals = new List<double>();
        /// <summary>
        /// Actual velocity over the PA and NA spans, each holding the first and then the second run
        /// of that direction.
        /// </summary>
        List<double> NegativeAccelerationTotals = new List<double>();

        //sections during the constant accel portion of scan    
        List<double> FollowingErrorInCaSections = new List<double>();           //the data combined from both pos and neg cA sections
        /// <summary>
        /// Constant-acceleration spans: the combined list is ordered PA1, PA2, NA1, NA2, while
        /// Section1 and Section2 run from the first accel start through the end of the first
        /// opposite accel run.
        /// </summary>
        List<double> FollowingErrorInPositiveCaSections = new List<double>();   //the data combined from both pos cA sections
        List<double> FollowingErrorInNegativeCaSections = new List<double>();   //the data combined from both neg cA sections
        List<double> FollowingErrorInPositiveCaSection1 = new List<double>();   //data from 'first positive cA set 
        List<double> FollowingErrorInNegativeCaSection1 = new List<double>();   //data from 'first negative cA set
        List<double> FollowingErrorInPositiveCaSection2 = new List<double>();   //data from 'second positive cA set 
        List<double> FollowingErrorInNegativeCaSection2 = new List<double>();   //data from 'second negative cA set
        List<double> FollowingErrorInCaSection1 = new List<double>();           //data from 'first cA set 
        List<double> FollowingErrorInCaSection2 = new List<double>();           //data from 'second cA set

        List<double> VelocityErrorInCaSections = new List<double>();            //the data combined from both pos and neg cA sections
        List<double> VelocityErrorInPositiveCaSections = new List<double>();    //the data combined from both pos cA sections
        List<double> VelocityErrorInNegativeCaSections = new List<double>();    //the data combined from both neg cA sections
        List<double> VelocityErrorInPositiveCaSection1 = new List<double>();    //data from 'first positive cA set 
        List<double> VelocityErrorInNegativeCaSection1 = new List<double>();    //data from 'first negative cA set
        List<double> VelocityErrorInPositiveCaSection2 = new List<double>();    //data from 'second positive cA set 
        List<double> VelocityErrorInNegativeCaSection2 = new List<double>();    //data from 'second negative cA set

        /// <summary>
        /// Motor current (fraction of full scale) over the same spans; the first and second CA
        /// sections each cover one PA run together with one NA run.
        /// </summary>
        List<double> CurrentInCvSections = new List<double>();
        List<double> CurrentInPositiveCvSection = new List<double>();
        List<double> CurrentInNegativeCvSection = new List<double>();
        List<double> CurrentInCaSections = new List<double>();
        List<double> CurrentInFirstCaSection = new List<double>();
        List<double> CurrentInSecondCaSection = new List<double>();

        /// <summary>
        /// Coast span bounds as [start, end) indices relative to the cycle start, filled by
        /// FindOffsetCycle.
        /// </summary>
        int[] PosCoast = new int[2];
        int[] NegCoast = new int[2];
        /// <summary>
        /// Accel bounds laid out as start1, end1, start2, end2 (end exclusive), as indices in the
        /// trimmed cycle, filled by FindSubsectionLocations.
        /// </summary>
        int[] PosAccel = new int[4];
        int[] NegAccel = new int[4];

        /// <summary>
        /// This one name serves as the dump file for CreatePlot, the plot input, and the target of
        /// the report link.
        /// </summary>
        string ScanPlotName = "FastStage_Performance_Plot.txt";

        /// <summary>
        /// Must be called before Run; it caches the fast stage, DSP trace and simulator from the
        /// instrument, and builds the report helper tagged with the instrument's serial number,
        /// make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            FS = Instr.FastStage;
            Sim = Instr.Sim;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }
        /// <summary>
        /// Sets the test parameters
        /// </summary>
        private void SetTestParams()
        {
            // Every branch sets numRuns to 1, so the test level has no effect on the run count.
            switch (Env.TestLevel)
            {
                case 1:
                    numRuns = 1;
                    break;
                case 2:
                    numRuns = 1;
                    break;
                case 3:
                    numRuns = 1;
                    break;

                default:
                    numRuns = 1;
                    break;
            }
            // The limits are compared against absolute values with a strict less-than, for example
            // 200e-6 m prints as 0.200 mm and 0.2 of full scale prints as 20.0 %.
            FollowErrorLimit = 200e-6; //m
            VelocityErrorLimit = 0.075;  //in m/s (use 60% .125 from summary report)
            CurrentMaxLimit = .2;       // in % of full scale
            CurrentMeanLimit = .4;       // in % of full scale


            // Must be called after SetupReport in Run, because it writes into the report that
            // SetupReport opened.
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Number of test cycles: {0}", numRuns));
        }

        /// <summary>
        /// Entry point. Report setup, parameters, trace configuration, acquisition and processing
        /// run in strict order, any exception marks the result Fail and is rethrown, and the report
        /// is closed on every path.
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- FastStage Test A2: FastStage Scan Performance Test.");
            Env.Report.WriteLine("-");

            // Fills outputFolder through ref, and that folder becomes the prefix of DumpFile
            // below.
            HTLS.SetupReport(ref outputFolder, "FastStage",
                "Scan Performance Test", "FastStage Scan Performance Test");

            HTLS.ReportSectionHeader("FastStage Scan Performance Test");

            SetTestParams();

            // Both the trace settings and the buffer are cleared so that only the eight channels
            // set next are recorded.
            DSPTrace.Clear();
            DSPTrace.ClearTraceBuffer();

            //set DSP trace channels
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            // The channel order here must match traceChanEnums and traceNames below, because
            // LoadChannelData reads the columns by position in traceNames.
            DSPTrace.SetTraceChannel((int)FSTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)FSTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)FSTrace.TCPositionError);
            DSPTrace.SetTraceChannel((int)FSTrace.TCCurrent);
            DSPTrace.SetTraceChannel((int)FSTrace.TCSubState);
            DSPTrace.SetTraceChannel((int)FSTrace.TCActualVelocity);
            DSPTrace.SetTraceChannel((int)FSTrace.TCVelocityError);

            //Setup and start the trace
            DSPTrace.DSPTraceParams.PreTriggerSize = 2500000;
            // A pre-trigger size with no post-trigger makes the trace keep the samples before
            // Stop, which AcquireData calls after the scan ends.
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 4;
            DSPTrace.SetTraceParams();

            // Parallel to traceNames: element i of one names the column of element i of the other
            // in the dump file.
            var traceChanEnums = new int[8] {
                (int)DSPTraceNS.TraceChannels.TCTimeStamp,
                (int)FSTrace.TCCommandedPosition,
                (int)FSTrace.TCActualPosition,
                (int)FSTrace.TCPositionError,
                (int)FSTrace.TCCurrent,
                (int)FSTrace.TCSubState,
                (int)FSTrace.TCActualVelocity,
                (int)FSTrace.TCVelocityError,
            };

            // Index meaning is fixed for the rest of the code: [0] time stamp, [5] substate text,
            // [6] actual velocity, and so on.
            var traceNames = new string[8] {
                "TimeStamp",
                "CommandedPos",
                "ActualPos",
                "PositionError",
                "Current",
                "SubStates",
                "ActualVelocity",
                "VelocityError",

            };

            try
            {
                //Set Fast Stage parameters.
                double fastHighMotionLimit = FS.HighMotionLimit;
                double fastLowMotionLimit = FS.LowMotionLimit;
                double fastMaxFollErr = FS.MaxFollowingError;

                // The file name is appended directly to the folder string returned by SetupReport.
                DumpFile = outputFolder + @"FS_ScanningPerformance_Trace.txt";
                // Maps each channel to its column header, so the dumped text and the CSV made from
                // it carry these names.
                DSPTrace.SetDumpFileMap(traceChanEnums, traceNames);

                // The pass/fail lines that ProcessData writes through WriteSummaryResult fall
                // between opening and closing this block.
                HTLS.OpenSummaryCommentBlock();
                // Acquisition must finish before processing, because ProcessData reads the CSV
                // that AcquireData writes.
                AcquireData();
                ProcessData(traceNames);             

                HTLS.CloseSummaryCommentBlock();
                HTLS.WriteLine(" ");
                HTLS.Write("Data File Link: ");
                // CsvDataFile is only set inside ProcessData, so this link relies on processing
                // having run before it.
                HTLS.InsertExplicitLink(Path.GetFileName(CsvDataFile), "[Velocity Data]");
                HTLS.Write("Data Plot Link: ");
                HTLS.InsertLink(ScanPlotName, "[Velocity Plot]");          

                // The verdict comes from the helper's testPassed flag and not from the local pass
                // checks in ReportPassFailResults.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception exc)
            {
                // Fail is recorded and the message is logged before rethrowing, so the caller
                // still sees the exception while the report keeps a reason.
                Env.ScriptResult = "Fail";
                string msg = string.Format("Exception Occurred: {0}", exc.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;

                throw;
            }
            finally
            {
                // Runs on success and on failure, so the report is always closed.
                HTLS.CloseReport();
            }
        }


        /// <summary>
        /// Fixed order: re-home the stage, load scan parameters, arm the trace, scan, wait for the
        /// stage, stop the trace, wait for the trace, then dump and convert.
        /// </summary>
        private void AcquireData()
        {
            Env.Report.WriteLine("Running scanning performance test...");


            // The stage is uninitialized, homed and held so that each scan starts from a homed,
            // stationary stage.
            FS.Uninitialize();
            FS.Home();
            FS.Hold();
                        
            // Scan parameters must be set before BeginScan, and the trace is started before the
            // scan so that the whole motion is captured.
            SetFsParams();
            DSPTrace.Start();

            FS.BeginScan();

            // Blocks until the stage reports Hold mode, with no timeout.
            WaitForScanCompletion();

            // The trace is stopped only after the stage holds, and the method then waits for
            // Complete mode before dumping, so the buffer is final.
            DSPTrace.Stop();
            WaitForTraceCompletion();


            // Writes the text trace and then converts it to a CSV with the same base name, which
            // LoadChannelData finds by swapping the extension.
            DSPTrace.Dump(DumpFile, true);
            Stats.ConvertTxt2Csv(DumpFile);
        }



        /// <summary>
        /// Appends every CSV column to its field list; the numeric columns come from LoadCSV and
        /// the substate text from LoadCSVTable.
        /// </summary>
        private void LoadChannelData(string[] TraceNames)
        {
            // Every ".txt" in the path is replaced, not only the extension.
            CsvDataFile = DumpFile.Replace(".txt",".csv");

            // The table form supplies the substate column as text, while the list form supplies
            // the numeric columns as doubles.
            var dataTable = Stats.LoadCSVTable(CsvDataFile);
            var dataList = Stats.LoadCSV(CsvDataFile);

            // Convert.ToInt32 rounds each time stamp to the nearest integer, with ties going to
            // even.
            foreach (double time in dataList[TraceNames[0]])
             {
                 TimeStampData.Add(Convert.ToInt32(time));
             }

            CommandPosData.AddRange(dataList[TraceNames[1]]);
            ActualPositionData.AddRange(dataList[TraceNames[2]]);
            PositionErrorData.AddRange(dataList[TraceNames[3]]);

            CurrentData.AddRange(dataList[TraceNames[4]]);
            SubStatesData.AddRange(dataTable[TraceNames[5]]);

            ActualVelocityData.AddRange(dataList[TraceNames[6]]);
            VelocityErrorData.AddRange(dataList[TraceNames[7]]);
        }

        /// <summary>
        /// Order matters: the lists must be loaded, then trimmed and sectioned by
        /// FindScanCycleData, before any statistic is computed, and the pass/fail check runs last,
        /// once all the result fields are set.
        /// </summary>
        private void ProcessData(string[] TraceNames)
        {
            LoadChannelData(TraceNames);
            // The field lists themselves are passed, so the trimming inside ExtractCycle changes
            // the fields that later statistics and the CA current code read.
            FindScanCycleData(TimeStampData, CommandPosData, ActualPositionData, PositionErrorData, CurrentData, SubStatesData, ActualVelocityData, VelocityErrorData);
          
            HTLS.ReportSubSectionHeader("Scanning Following Error Performance Statistics");
            // Taken over the whole trimmed cycle, not only the Coast spans, and this is the
            // largest signed value, not the largest magnitude.
            double MaxFollowingErrorInCvSections = Stats.Max(PositionErrorData);
            // The sign is kept, for example a span ranging from -0.00018 to 0.00012 m gives
            // -0.00018, which prints as -0.180 mm.
            double MaxFollowingErrorInPositiveCvSection = MaxMagnitude(FollowingErrorInPositiveCvSection);
            double MaxFollowingErrorInNegativeCvSection = MaxMagnitude(FollowingErrorInNegativeCvSection);
            double MaxFollowingErrorInCvSectionsAbs = Stats.Max(FollowingErrorInCvSections); //this needs to be the combined list

            double MaxVelocityErrorInPositiveCvSection = MaxMagnitude(VelocityErrorInPositiveCvSection);     
            double MaxVelocityErrorInNegativeCvSection = MaxMagnitude(VelocityErrorInNegativeCvSection);    
            double MaxVelocityErrorInCvSectionsAbs = Stats.Max(VelocityErrorInCvSections);

            // Values are in metres, so they are multiplied by 1000 to print millimetres.
            string message = string.Format("Max Overall: {0:F3} mm", MaxFollowingErrorInCvSections * 1000);
            HTLS.WriteLine(message);

            // These signed worst cases feed ReportPassFailResults, which compares their absolute
            // values to FollowErrorLimit.
            MaxPosFollowErr = MaxFollowingErrorInPositiveCvSection;   //use for pass fail results, need to return in M
            message = string.Format("Max Positive: {0:F3} mm", MaxFollowingErrorInPositiveCvSection * 1000);
            HTLS.WriteLine(message);
            MaxNegFollowErr = MaxFollowingErrorInNegativeCvSection;   //use for pass fail results
            message = string.Format("Max Negative: {0:F3} mm", MaxFollowingErrorInNegativeCvSection * 1000);
            HTLS.WriteLine(message);

            //Stats for plus
            HTLS.ReportBasicStats("Positive CV Stats", FollowingErrorInPositiveCvSection, "mm", 1000, 3);
            //Stats for minus
            HTLS.ReportBasicStats("Negative CV Stats", FollowingErrorInNegativeCvSection, "mm", 1000, 3);

            
            
            


            ///////////////////////////////////////////////////////////////////////////
            //////velocity error stats (m/s)
            //////////////////////////////////////////////////////////////////////////
            HTLS.ReportSubSectionHeader("Scanning Velocity Error Performance Statistics");
            
            // Velocity errors are stored and passed to ReportBasicStats with a scale of 1, so the
            // printed numbers are the raw trace values.
            MaxPosVelErr = MaxVelocityErrorInPositiveCvSection;
            message = string.Format("Max Positive: {0:F3} mm/s", MaxVelocityErrorInPositiveCvSection);
            HTLS.WriteLine(message);
            MaxNegVelErr = MaxVelocityErrorInNegativeCvSection;
            message = string.Format("Max Negative: {0:F3} mm/s", MaxVelocityErrorInNegativeCvSection);
            HTLS.WriteLine(message);

            //Stats for plus
            HTLS.ReportBasicStats("Positive CV Stats", VelocityErrorInPositiveCvSection, "mm/s", 1, 3);
            //Stats for minus
            HTLS.ReportBasicStats("Negative CV Stats", VelocityErrorInNegativeCvSection, "mm/s", 1, 3);



            ///////////////////////////////////////////////////////////////////////////
            //////Math for Symetry
            //////////////////////////////////////////////////////////////////////////
            HTLS.ReportSubSectionHeader("Scanning Symmetry Statistics");

            //calculate CV symetry
            double DataSet1Mean = Stats.Mean(FollowingErrorInPositiveCvSection);
            // Means of the positive and negative Coast following error, used for the
            // half-difference and half-sum below.
            double DataSet2Mean = Stats.Mean(FollowingErrorInNegativeCvSection);
            // For example, m+ = 20e-6 m and m- = -10e-6 m give an offset of (10e-6)/2*1000 = 0.005
            // mm and a symmetry error of (30e-6)/2*1000 = 0.015 mm.
            double VelocityOffsetMean = (DataSet1Mean + DataSet2Mean) / 2 * 1000; //expressed in mm
            double VelocitySymetryError = (DataSet1Mean - DataSet2Mean) / 2 * 1000;//expressed in mm

            //calc accel symetry
            double DataSet1MeanCA = Stats.Mean(FollowingErrorInCaSection1);
            // Section1 and Section2 are ordered by time, not by direction; each starts at the
            // earlier accel run and ends at the end of the opposite-direction run that follows it.
            double DataSet2MeanCA = Stats.Mean(FollowingErrorInCaSection2);
            double AccelerationOffsetMean = (DataSet1MeanCA + DataSet2MeanCA) / 2 * 1000; //expressed in mm
            double AccelerationSymetryError = (DataSet1MeanCA - DataSet2MeanCA) / 2 * 1000;//expressed in mm


            // Both lines are informational only; none of the symmetry values takes part in the
            // pass/fail checks.
            message = string.Format(
                "Constant Velocity: ((m+)-(m-))/2={0:F3} mm ((m+)+(m-))/2={1:F3} mm",
                VelocitySymetryError, VelocityOffsetMean);
            HTLS.WriteLine(message);

            message = string.Format(
                "Constant Acceleration: (m1-m2)/2={0:F3} mm (m1+m2)/2={1:F3} mm",
                AccelerationSymetryError, AccelerationOffsetMean);
            HTLS.WriteLine(message);
                       

            

            

            ///////////////////////////////////////////////////////////////////////////
            //////Current stats during constant velocity phase of scan (m/s)
            //////////////////////////////////////////////////////////////////////////
            HTLS.ReportSubSectionHeader("Scanning Constant Velocity Current Statistics (% of Full Scale)");
            // Stats.Max and Stats.Min keep their sign, so the overall minimum is the most negative
            // current sample.
            double MaxCurrentInCvSections = Stats.Max(CurrentInCvSections);     //min and max of full CV sections
            double MinCurrentInCvSections = Stats.Min(CurrentInCvSections);  
            double MaxCurrentInPositiveCvSection = Stats.Max(CurrentInPositiveCvSection);    //min and max of plus CV section
            double MinCurrentInPositiveCvSection = Stats.Min(CurrentInPositiveCvSection);   
            double MaxCurrentInNegativeCvSection = Stats.Max(CurrentInNegativeCvSection);    //min and max of minus CV section
            double MinCurrentInNegativeCvSection = Stats.Min(CurrentInNegativeCvSection);

            // MaxNegOverallCurr keeps the most negative current over both Coast spans, and its
            // magnitude is later compared to CurrentMaxLimit.
            MaxPosOverallCurr = MaxCurrentInCvSections;
            message = string.Format("Max Positve Overall: {0:F1} %", MaxCurrentInCvSections * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            MaxNegOverallCurr = MinCurrentInCvSections;
            message = string.Format("Max Overall Negative: {0:F1} %", MinCurrentInCvSections * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);

            // Both stored values come from the positive Coast span; the negative span's extremes
            // are printed below but are not kept for pass/fail.
            MaxPosCurr = MaxCurrentInPositiveCvSection;
            message = string.Format("Max Positve In Positive CV: {0:F1} %", MaxCurrentInPositiveCvSection * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            // MaxNegCurr is the minimum of the positive Coast span.
            MaxNegCurr = MinCurrentInPositiveCvSection;
            message = string.Format("Max Negative In Positive CV: {0:F1} %", MinCurrentInPositiveCvSection * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            //stats for plus direction
            HTLS.ReportBasicStats("Positive CV Stats", CurrentInPositiveCvSection, "%", 100, 1);

            // Report-only lines: neither of these values is stored in a field.
            message = string.Format("Max Positve In Negative CV: {0:F1} %", MaxCurrentInNegativeCvSection * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            message = string.Format("Max Negative In Negative CV: {0:F1} %", MinCurrentInNegativeCvSection * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            //stats for minus direction
            HTLS.ReportBasicStats("Negative CV Stats", CurrentInNegativeCvSection, "%", 100, 1);
            



            ///////////////////////////////////////////////////////////////////////////
            //////Current stats during constant acceleration phase of scan
            //////////////////////////////////////////////////////////////////////////
            HTLS.ReportSubSectionHeader("Scanning Constant Acceleration Current Statistics (% of Full Scale)");
            // Overall extremes across both CA sections, which are printed but not checked against
            // any limit.
            double MaxCurrentInCaSections = Stats.Max(CurrentInCaSections);     //min and max of full CA sections
            double MinCurrentInCaSections = Stats.Min(CurrentInCaSections);
            double MaxCurrentInFirstCaSection = Stats.Max(CurrentInFirstCaSection);    //min and max of first part of full section
            double MinCurrentInFirstCaSection = Stats.Min(CurrentInFirstCaSection);
            double MaxCurrentInSecondCaSection = Stats.Max(CurrentInSecondCaSection);    //min and max of second part of full section
            double MinCurrentInSecondCaSection = Stats.Min(CurrentInSecondCaSection);
            


            // Times 100 turns the fraction into percent, so 0.153 prints as 15.3 %.
            message = string.Format("Max Positve Overall: {0:F1} %", MaxCurrentInCaSections * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);
            message = string.Format("Max Negative Overall: {0:F1} %", MinCurrentInCaSections * 100); //scale by 100 for xx%
            HTLS.WriteLine(message);

            //First section can be pos or negative so check for that
            if (Stats.Mean(CurrentInFirstCaSection) > 0)
            {
                // The sign of the section's mean picks the direction label, and the
                // larger-magnitude extreme is then printed as Max, so for a mean above 0 with max
                // 0.05 and min -0.30 the line shows -30.0 %.
                if (Math.Abs(MaxCurrentInFirstCaSection) > Math.Abs(MinCurrentInFirstCaSection))
                {
                    message = string.Format("Max Positive: {0:F1} %", MaxCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Positive: {0:F1} %", MinCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                else
                {
                    message = string.Format("Max Positive: {0:F1} %", MinCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Positive: {0:F1} %", MaxCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                //Stats for plus
                PosCaCurrMean = Stats.Mean(CurrentInFirstCaSection);
                // The mean assigned on the line above is the value that ReportPassFailResults
                // checks against CurrentMeanLimit.
                HTLS.ReportBasicStats("Positive CA Section Stats", CurrentInFirstCaSection, "%", 100, 1);
            }
            else //if less than 0 flip signs
            {
                // A mean of exactly 0 also lands in this negative branch. For example, max 0.02
                // and min -0.25 print Max Negative -25.0 % and Min Negative 2.0 %.
                if (Math.Abs(MaxCurrentInFirstCaSection) > Math.Abs(MinCurrentInFirstCaSection))
                {
                    message = string.Format("Max Negative: {0:F1} %", MaxCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Negative: {0:F1} %", MinCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                else
                {
                    message = string.Format("Max Negative: {0:F1} %", MinCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Negative: {0:F1} %", MaxCurrentInFirstCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                // If both sections have a mean of the same sign, the second section overwrites
                // this field and the other mean field stays 0.
                NegCaCurrMean = Stats.Mean(CurrentInFirstCaSection);
                HTLS.ReportBasicStats("Negative CA Section Stats", CurrentInFirstCaSection, "%", 100, 1);
            }



            //Second section can be pos or negative so check for that
            if (Stats.Mean(CurrentInSecondCaSection) > 0)
            {
                // The same direction test as for the first section, applied to the second CA
                // section.
                if (Math.Abs(MaxCurrentInSecondCaSection) > Math.Abs(MinCurrentInSecondCaSection))
                {
                    message = string.Format("Max Positive: {0:F1} %", MaxCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Positive: {0:F1} %", MinCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                else
                {
                    message = string.Format("Max Positive: {0:F1} %", MinCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Positive: {0:F1} %", MaxCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                //stats for plus
                PosCaCurrMean = Stats.Mean(CurrentInSecondCaSection );
                HTLS.ReportBasicStats("Positive CA Section Stats", CurrentInSecondCaSection, "%", 100, 1);
            }
            else
            {
                // Negative or zero mean: the larger-magnitude extreme is printed as Max Negative.
                if (Math.Abs(MaxCurrentInSecondCaSection) > Math.Abs(MinCurrentInSecondCaSection))
                {
                    message = string.Format("Max Negative: {0:F1} %", MaxCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Negative: {0:F1} %", MinCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                }
                else
                {
                    message = string.Format("Max Negative: {0:F1} %", MinCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);
                    message = string.Format("Min Negative: {0:F1} %", MaxCurrentInSecondCaSection * 100); //scale by 100 for xx%
                    HTLS.WriteLine(message);                   
                }
                //stats for minus
                NegCaCurrMean = Stats.Mean(CurrentInSecondCaSection);
                HTLS.ReportBasicStats("Negative CA Section Stats", CurrentInSecondCaSection, "%", 100, 1);
            }


            // Runs last, because it reads every result field set above.
            ReportPassFailResults();
        }

        /// <summary>
        /// Returns the sample with the largest magnitude, keeping its sign.
        /// </summary>
        private static double MaxMagnitude(List<double> data)
        {
            // With an empty list the outcome depends on Stats.Max and Stats.Min. For a list
            // holding -3 and 2, |-3| > |2| returns -3.
            double max = Stats.Max(data);
            double min = Stats.Min(data);
            // On a tie of magnitudes the positive max is returned.
            return Math.Abs(min) > Math.Abs(max) ? min : max;
        }


        /// <summary>
        /// Each check passes only when the absolute value is strictly below its limit. The same
        /// text goes to the detailed report and, with underscores in the label, to the summary.
        /// </summary>
        private void ReportPassFailResults()
        {
            HTLS.ReportSubSectionHeader("Scan Performance Pass/Fail Results");

            // Local only: each check overwrites it, and it is used just to choose the Pass or Fail
            // text.
            bool passed;

            // For example, MaxPosFollowErr = -0.00015 gives 150e-6 < 200e-6, so it prints "-0.150
            // mm [<0.200 mm][Pass]".
            passed = Math.Abs(MaxPosFollowErr) < FollowErrorLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max Pos CV Following Error",
                MaxPosFollowErr * 1000, "mm", FollowErrorLimit * 1000, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max_Pos_CV_Following_Error",
                MaxPosFollowErr * 1000, "mm", FollowErrorLimit * 1000, passed == true ? "Pass" : "Fail"));


            passed = Math.Abs(MaxNegFollowErr) < FollowErrorLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max Neg CV Following Error",
                MaxNegFollowErr * 1000, "mm", FollowErrorLimit * 1000, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max_Neg_CV_Following_Error",
                MaxNegFollowErr * 1000, "mm", FollowErrorLimit * 1000, passed == true ? "Pass" : "Fail"));
            

            // Velocity values and their limit are printed without scaling, so 0.075 shows as
            // 0.075.
            passed = Math.Abs(MaxPosVelErr) < VelocityErrorLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max Pos CV Velocity Error",
                MaxPosVelErr, "m/s", VelocityErrorLimit, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max_Pos_CV_Velocity_Error",
                MaxPosVelErr, "m/s", VelocityErrorLimit, passed == true ? "Pass" : "Fail"));

            passed = Math.Abs(MaxNegVelErr) < VelocityErrorLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max Neg CV Velocity Error",
                MaxNegVelErr, "m/s", VelocityErrorLimit, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F3} {2} [<{3:F3} {2}][{4}]", "Max_Neg_CV_Velocity_Error",
                MaxNegVelErr, "m/s", VelocityErrorLimit, passed == true ? "Pass" : "Fail"));

            //use larger value for current data (abs value is what we are comparing)
            passed = Math.Abs(MaxPosOverallCurr) < CurrentMaxLimit;
            // The signed value is printed, and its magnitude is tested, so a current of -0.21
            // fails a 0.2 limit and prints -21.0 %.
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Overall Pos CV Current",
                (MaxPosOverallCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Overall_Pos_CV_Current",
                (MaxPosOverallCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));

            //use larger value for current data (abs value is what we are comparing)
            passed = Math.Abs(MaxNegOverallCurr) < CurrentMaxLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Overall Neg CV Current",
                (MaxNegOverallCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Overall_Neg_CV_Current",
                (MaxNegOverallCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));




            // Max and min taken from the positive Coast span are both tested against the same
            // CurrentMaxLimit.
            passed = Math.Abs(MaxPosCurr) < CurrentMaxLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Pos CV Current",
                (MaxPosCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Pos_CV_Current",
                (MaxPosCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));

                        //use larger value for current data (abs value is what we are comparing)
            passed = Math.Abs(MaxNegCurr) < CurrentMaxLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Neg CV Current",
                (MaxNegCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Neg_CV_Current",
                (MaxNegCurr) * 100, "%", CurrentMaxLimit * 100, passed == true ? "Pass" : "Fail"));

                        //use larger value for current data (abs value is what we are comparing)
            passed = Math.Abs(PosCaCurrMean) < CurrentMeanLimit;
            // The CA means use the looser CurrentMeanLimit (0.4, shown as 40.0 %), and a mean left
            // at its default 0 always passes.
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Pos CA Current Mean",
                (PosCaCurrMean) * 100, "%", CurrentMeanLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Pos_CA_Current_Mean",
                (PosCaCurrMean) * 100, "%", CurrentMeanLimit * 100, passed == true ? "Pass" : "Fail"));

            //use larger value for current data (abs value is what we are comparing)
            passed = Math.Abs(NegCaCurrMean) < CurrentMeanLimit;
            HTLS.WriteReportResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max Neg CA Current Mean",
                (NegCaCurrMean) * 100, "%", CurrentMeanLimit * 100, passed == true ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F1} {2} [<{3:F1} {2}][{4}]", "Max_Neg_CA_Current_Mean",
                (NegCaCurrMean) * 100, "%", CurrentMeanLimit * 100, passed == true ? "Pass" : "Fail"));

            
        }

        /// <summary>
        /// Fills the stage's scan-parameter object and then pushes it with SetScanParams, so the
        /// values take effect only after that call.
        /// </summary>
        public void SetFsParams()
        {
            FSScanParamsClass scanParams = FS.FSScanParams;

            //set scan parameters
            scanParams.NumScanLines = 50;
            // 4000 pixels of 5e-6 m make a 20e-3 m line, which starts at the 15e-3 m low edge.
            scanParams.NumScanPasses = 1;
            scanParams.NumPixelsPerLine = 4000;
            scanParams.LowScanRegionEdge = 15e-3;       //in meters
            scanParams.PixelSize = 5e-6;                //in meters
            scanParams.LowGlassLimit = 12.7e-3;         //in meters
            scanParams.HighGlassLimit = 34.3e-3;        //in meters
            FS.SetScanParams();
        }

        /// <summary>
        /// Order is required: the cycle is found on the untrimmed data, the lists are trimmed in
        /// place, the accel bounds are then found in the trimmed indices, the spans are copied, and
        /// the plot draws the trimmed cycle.
        /// </summary>
        public void FindScanCycleData(List<int>timeStampData, List<double>commandPosData, List<double>actualPositionData, List<double>positionErrorData, List<double>currentData, List<string>subStatesData, List<double>actualVelocityData, List<double> velocityErrorData)
        {
            //find the location/index in raw data list of cycle start and each substate (in array of pos or neg sections)
            int OffsetCycle;
            int OffsetCycleLength;
            // Also fills PosCoast and NegCoast with indices relative to the cycle start, matching
            // the lists once ExtractCycle has trimmed them.
            FindOffsetCycle(out OffsetCycle, out OffsetCycleLength, subStatesData, actualVelocityData);

            //extract cycle of interest
            ExtractCycle(OffsetCycle, OffsetCycleLength, timeStampData, commandPosData, actualPositionData, positionErrorData, currentData, subStatesData, actualVelocityData, velocityErrorData);

            //find the substate start and end points
            FindSubsectionLocations(subStatesData);

            //fill in data collections
            CreateDataCollections(positionErrorData, actualVelocityData, velocityErrorData);

            //plot scan cycle detail
            CreatePlot(timeStampData, actualPositionData, positionErrorData, actualVelocityData, currentData);
        }//FindScanCycleData

        /// <summary>
        /// Finds runs of substates whose text contains "Coast", recording each run's first index
        /// and its first index after the run, for up to 14 runs.
        /// </summary>
        private void FindOffsetCycle(out int CycleStart, out int CycleLength, List<string> subStatesData, List<double> actualVelocityData)
        {
            // working is true while inside a Coast run, and section counts the runs that have
            // ended.
            bool working = false;
            int section = 0;
            // Slots for runs that are not found stay 0, and a run still open at the end of the
            // data keeps an end of 0.
            int[] StartSub = new int[14];
            int[] EndSub = new int[14];
            // An empty substate list leaves both outputs 0 and leaves the coast bounds unchanged.
            CycleStart = CycleLength = 0;

            //find the coast substates
            if (subStatesData.Count > 0)
            {
                //mark all the start and end locations
                for (int i = 0; i < subStatesData.Count; i++)
                {
                    // Outside a run, the first Coast sample opens the next run.
                    if (working == false)
                    {
                        if (subStatesData[i].Contains("Coast"))
                        {
                            StartSub[section] = i;
                            working = true;
                        }
                    }
                    else
                    {
                        // Inside a run, the first non-Coast sample closes it, so EndSub is
                        // exclusive.
                        if (!subStatesData[i].Contains("Coast"))
                        {
                            EndSub[section] = i;
                            working = false;
                            section++;
                        }
                    }

                    // Stops scanning once 14 runs have closed, since later data is not needed.
                    if (section == 14)
                    {
                        break;
                    }
                } //for

                //NOTES:  Assumes the cv coast section is index [10] for the full 23mm stage travel.  
                //Also assumes that the first index always starts with pos

                //set cycle start (index 10 is the first of the four coast sections)
                CycleStart = StartSub[10];
                // The cycle runs from the start of Coast run 10 to the start of run 12, covering
                // runs 10 and 11 plus everything between them.
                var CycleEnd = StartSub[12];
                // For example, StartSub[10] = 5000 and StartSub[12] = 8000 give a cycle of 3000
                // samples.
                CycleLength = CycleEnd - CycleStart;

                //set the local pos and neg substate borders
                if (actualVelocityData[StartSub[10]] > 0) //starts in pos
                {
                    // Relative bounds: with EndSub[10] = 5800, StartSub[11] = 6500 and EndSub[11]
                    // = 7300, PosCoast becomes {0, 800} and NegCoast {1500, 2300}.
                    PosCoast[0] = StartSub[10] - CycleStart;
                    PosCoast[1] = EndSub[10] - CycleStart;
                    NegCoast[0] = StartSub[11] - CycleStart;
                    NegCoast[1] = EndSub[11] - CycleStart;
                }
                else
                {
                    // A velocity that is zero or negative at the start of run 10 makes run 10 the
                    // negative span and run 11 the positive one.
                    NegCoast[0] = StartSub[10] - CycleStart;
                    NegCoast[1] = EndSub[10] - CycleStart;
                    PosCoast[0] = StartSub[11] - CycleStart;
                    PosCoast[1] = EndSub[11] - CycleStart;
                }                
            }
        }//FindOffsetCycle

        /// <summary>
        /// Replaces each list's contents with samples [CycleStart, CycleStart + CycleLength), so
        /// every list then indexes from the cycle start.
        /// </summary>
        private void ExtractCycle(int CycleStart, int CycleLength, List<int> timeStampData, List<double> commandPosData, List<double> actualPositionData, List<double> positionErrorData, List<double> currentData, List<string> subStatesData, List<double> actualVelocityData, List<double> velocityErrorData)
        {
            // The slice is copied out before Clear, because the source list is emptied next.
            int[] timeStampData_temp = new int[CycleLength];
            timeStampData.CopyTo(CycleStart, timeStampData_temp, 0, CycleLength);
            timeStampData.Clear();
            timeStampData.InsertRange(0, timeStampData_temp);

            //normalize to the cycle start time
            int Diversion = timeStampData[0];
            for (int i = 0; i < timeStampData.Count; i++)
            {
                timeStampData[i] = timeStampData[i] - Diversion;
            }


            // One buffer is reused for all the double lists; this works because InsertRange copies
            // the elements into the list before the next CopyTo overwrites the buffer.
            double[] data_temp = new double[CycleLength];
            commandPosData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            commandPosData.Clear();
            commandPosData.InsertRange(0, data_temp);


            // The same slice is taken from each channel, so samples stay aligned by index across
            // the lists.
            actualPositionData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            actualPositionData.Clear();
            actualPositionData.InsertRange(0, data_temp);


            positionErrorData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            positionErrorData.Clear();
            positionErrorData.InsertRange(0, data_temp);


            currentData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            currentData.Clear();
            currentData.InsertRange(0, data_temp);


            actualVelocityData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            actualVelocityData.Clear();
            actualVelocityData.InsertRange(0, data_temp);


            velocityErrorData.CopyTo(CycleStart, data_temp, 0, CycleLength);
            velocityErrorData.Clear();
            velocityErrorData.InsertRange(0, data_temp);


            // Substates need their own string buffer, and FindSubsectionLocations then searches
            // this trimmed list.
            string[] data_temp2 = new string[CycleLength];
            subStatesData.CopyTo(CycleStart, data_temp2, 0, CycleLength);
            subStatesData.Clear();
            subStatesData.InsertRange(0, data_temp2);
        }//ExtractCycle

        /// <summary>
        /// Records the first two PA runs and the first two NA runs as start/end index pairs in the
        /// trimmed cycle.
        /// </summary>
        private void FindSubsectionLocations(List<string> subStatesData)
        {
            bool posAccelWorking = false;
            bool negAccelWorking = false;
            int posAccelSection = 0;
            int negAccelSection = 0;
            int charLength = 0;

            // The name must be exactly the prefix plus two characters, for a total length of 26 +
            // 2 = 28, so only the bare PA and NA substates match and longer names that begin with
            // PA or NA do not.
            charLength = "Motor.FastStage.SubStates.".Length + 2;
                 //get section locations            
                 for (int i = 0; i < subStatesData.Count; i++)
                 {
                 //positive section
                     if (posAccelSection < 4)
                     {
                         if (posAccelWorking == false)
                         {
                             // Opening a run writes the start into an even slot and advances to
                             // the odd slot that will hold its end.
                             if ((subStatesData[i].Contains("SubStates.PA")) && (subStatesData[i].Length == charLength))
                             {
                                 // Stops after four slots, which is two runs; a second run that
                                 // never closes leaves its end slot unchanged.
                                 PosAccel[posAccelSection] = i;
                                 posAccelWorking = true;
                                 posAccelSection++;
                             }
                         }
                         // Checked in the same pass just after a start; the current sample has
                         // just matched, so a run can't close on its own first sample.
                         if (posAccelWorking == true)
                         {
                             // The first sample that is not a bare PA closes the run, so the end
                             // index is exclusive.
                             if (!subStatesData[i].Contains("SubStates.PA") || (subStatesData[i].Length != charLength))
                             {
                                 PosAccel[posAccelSection] = i ;
                                 posAccelWorking = false;
                                 posAccelSection++;
                             }
                         }
                     }
                     //negative section
                     if (negAccelSection < 4)
                     {
                         // The negative accel runs are tracked independently with the same logic,
                         // so PA and NA runs may interleave in any order.
                         if (negAccelWorking == false)
                         {
                             if ((subStatesData[i].Contains("SubStates.NA")) &&(subStatesData[i].Length == charLength))
                             {                     
                                 NegAccel[negAccelSection] = i;
                                 negAccelWorking = true;
                                 negAccelSection++;
                             }
                         }
                         if (negAccelWorking == true)
                         {
                             if (!subStatesData[i].Contains("SubStates.NA") || (subStatesData[i].Length != charLength))
                             {
                                 NegAccel[negAccelSection] = i ;
                                 negAccelWorking = false;
                                 negAccelSection++;
                             }
                         }
                     }
                } //for
        }//FindSubsectionLocations


        /// <summary>
        /// Copies Coast and accel spans from the trimmed lists into the section lists. The buffers
        /// are reallocated only when the next span's length differs from the current buffer's
        /// length, so each CopyTo fills the whole buffer and InsertRange inserts exactly that span.
        /// </summary>
        private void CreateDataCollections(List<double> positionErrorData, List<double> actualVelocityData, List<double> velocityErrorData) 
        {
//Fill in all the lists           
            //CONST VEL TOP
            //setup ranges
            int PosCvDiff = PosCoast[1] - PosCoast[0];
            // End minus start of each exclusive range, for example PosCoast {0, 800} gives 800
            // samples.
            int NegCvDiff = NegCoast[1] - NegCoast[0];

            //setup arrays
            double[] PositionError = new double[PosCvDiff];
            // The span goes into both the combined list and the direction list, so the combined
            // list begins with the positive samples.
            positionErrorData.CopyTo(PosCoast[0], PositionError, 0, PosCvDiff);
            // The lists start empty, so inserting at 0 here and at PosCvDiff later amounts to
            // appending in order.
            FollowingErrorInCvSections.InsertRange(0, PositionError);
            FollowingErrorInPositiveCvSection.InsertRange(0, PositionError);


            // Velocity error is copied from the same positive span so that it lines up with the
            // position error.
            double[] Velocity = new double[PosCvDiff];
            velocityErrorData.CopyTo(PosCoast[0], Velocity, 0, PosCvDiff);
            VelocityErrorInCvSections.InsertRange(0, Velocity);
            VelocityErrorInPositiveCvSection.InsertRange(0, Velocity);


            //for the negative section
            if (PosCvDiff != NegCvDiff)
            {
                // The buffers are resized to the negative span only when it differs from the
                // current buffer length.
                PositionError = new double[NegCvDiff];
                Velocity = new double[NegCvDiff];
            }

            //error only
            positionErrorData.CopyTo(NegCoast[0], PositionError, 0, NegCvDiff);
            // Inserting at PosCvDiff places the negative span directly after the positive one.
            FollowingErrorInCvSections.InsertRange(PosCvDiff, PositionError);
            FollowingErrorInNegativeCvSection.InsertRange(0, PositionError);

            //velocity only
            velocityErrorData.CopyTo(NegCoast[0], Velocity, 0, NegCvDiff);
            VelocityErrorInCvSections.InsertRange(PosCvDiff, Velocity);
            VelocityErrorInNegativeCvSection.InsertRange(0, Velocity);
         
            
            
            //CONST ACC (includes both pos and neg sections)
            
            //setup ranges
            int PosAcc1Diff = PosAccel[1] - PosAccel[0];
            // Accel span lengths, for example PosAccel {100, 300, 2000, 2200} gives 200 and 200.
            int PosAcc2Diff = PosAccel[3] - PosAccel[2];
            int NegAcc1Diff = NegAccel[1] - NegAccel[0];
            int NegAcc2Diff = NegAccel[3] - NegAccel[2];

            // Start indices of the four accel spans in the trimmed lists.
            int PosCa1Pointer = PosAccel[0];
            int PosCa2Pointer = PosAccel[2];
            int NegCa1Pointer = NegAccel[0];
            int NegCa2Pointer = NegAccel[2];

            //setup arrays
            PositionError = new double[PosAcc1Diff];            
            // The velocity buffer is later reused to hold actual velocity for the acceleration
            // totals.
            Velocity = new double[PosAcc1Diff];

            //error
            positionErrorData.CopyTo(PosCa1Pointer, PositionError, 0, PosAcc1Diff);
            // The combined CA list grows in the order PA1, PA2, NA1, NA2.
            FollowingErrorInCaSections.InsertRange(0, PositionError);
            FollowingErrorInPositiveCaSections.InsertRange(0, PositionError);
            FollowingErrorInPositiveCaSection1.InsertRange(0, PositionError);

            //velocity
            velocityErrorData.CopyTo(PosCa1Pointer, Velocity, 0, PosAcc1Diff);
            VelocityErrorInCaSections.InsertRange(0, Velocity);
            VelocityErrorInPositiveCaSections.InsertRange(0, Velocity);
            VelocityErrorInPositiveCaSection1.InsertRange(0, Velocity);


            //Positve total velocity
            actualVelocityData.CopyTo(PosCa1Pointer, Velocity, 0, PosAcc1Diff);
            // Actual velocity overwrites the buffer after the velocity error has already been
            // copied into the lists.
            PositveAccelerationTotals.InsertRange(0, Velocity);
            
            //for the next postive line, if a diff error
            if (PosAcc1Diff != PosAcc2Diff)
            {
                // Resized only if the second PA span differs in length from the first, which is
                // the current buffer size.
                PositionError = new double[PosAcc2Diff]; 
                Velocity = new double[PosAcc2Diff];
            }

            //error
            positionErrorData.CopyTo(PosCa2Pointer, PositionError, 0, PosAcc2Diff);
            // Offset PosAcc1Diff appends PA2 after PA1.
            FollowingErrorInCaSections.InsertRange(PosAcc1Diff, PositionError);
            FollowingErrorInPositiveCaSections.InsertRange(PosAcc1Diff, PositionError);
            FollowingErrorInPositiveCaSection2.InsertRange(0, PositionError);

            //velocity
            velocityErrorData.CopyTo(PosCa2Pointer, Velocity, 0, PosAcc2Diff);
            VelocityErrorInCaSections.InsertRange(PosAcc1Diff, Velocity);
            VelocityErrorInPositiveCaSections.InsertRange(PosAcc1Diff, Velocity);
            VelocityErrorInPositiveCaSection2.InsertRange(0, Velocity);


            //Positve total velocity
            actualVelocityData.CopyTo(PosCa2Pointer, Velocity, 0, PosAcc2Diff);
            PositveAccelerationTotals.InsertRange(PosAcc1Diff, Velocity);


            //for the negative section, if a diff error
            if (NegAcc1Diff != PosAcc2Diff)
            {
                // Compared with PosAcc2Diff because that is the buffer's current length after the
                // previous step.
                PositionError = new double[NegAcc1Diff];
                Velocity = new double[NegAcc1Diff];
            }

            //error
            positionErrorData.CopyTo(NegCa1Pointer, PositionError, 0, NegAcc1Diff);
            // Offset PA1 + PA2 places NA1 after both positive spans.
            FollowingErrorInCaSections.InsertRange(PosAcc1Diff + PosAcc2Diff, PositionError);
            FollowingErrorInNegativeCaSections.InsertRange(0, PositionError);
            FollowingErrorInNegativeCaSection1.InsertRange(0, PositionError);

            //velocity
            velocityErrorData.CopyTo(NegCa1Pointer, Velocity, 0, NegAcc1Diff);
            VelocityErrorInCaSections.InsertRange(PosAcc1Diff + PosAcc2Diff, Velocity);
            VelocityErrorInNegativeCaSections.InsertRange(0, Velocity);
            VelocityErrorInNegativeCaSection1.InsertRange(0, Velocity);

            //Negative total velocity
            actualVelocityData.CopyTo(NegCa1Pointer, Velocity, 0, NegAcc1Diff);
            // Holds the NA1 actual velocity, with NA2 appended after it below.
            NegativeAccelerationTotals.InsertRange(0, Velocity);
            



            //for the last one, if a diff error
            if (NegAcc2Diff != NegAcc1Diff)
            {
                // Compared with NegAcc1Diff, which is the current buffer length.
                PositionError = new double[NegAcc2Diff];
                Velocity = new double[NegAcc2Diff];
            }

            //error
            positionErrorData.CopyTo(NegCa2Pointer, PositionError, 0, NegAcc2Diff);
            // NA2 is the last block, at offset PA1 + PA2 + NA1.
            FollowingErrorInCaSections.InsertRange(PosAcc1Diff + PosAcc2Diff + NegAcc1Diff, PositionError);
            FollowingErrorInNegativeCaSections.InsertRange(NegAcc1Diff, PositionError);
            FollowingErrorInNegativeCaSection2.InsertRange(0, PositionError);

            //velocity
            velocityErrorData.CopyTo(NegCa2Pointer, Velocity, 0, NegAcc2Diff);
            VelocityErrorInCaSections.InsertRange(PosAcc1Diff + PosAcc2Diff + NegAcc1Diff, Velocity);
            VelocityErrorInNegativeCaSections.InsertRange(NegAcc1Diff, Velocity);
            VelocityErrorInNegativeCaSection2.InsertRange(0, Velocity);


            //Negative total velocity
            actualVelocityData.CopyTo(NegCa2Pointer, Velocity, 0, NegAcc2Diff);
            // Offset NegAcc1Diff appends NA2 after NA1.
            NegativeAccelerationTotals.InsertRange(NegAcc1Diff, Velocity);



            //CURRENT
            
            CurrentInPositiveCvSection.InsertRange(0, CurrentData.GetRange(PosCoast[0], PosCoast[1] - PosCoast[0]));            
            // Current slices use the CurrentData field, which is the same list that was trimmed in
            // place, so the Coast indices apply to it directly.
            CurrentInNegativeCvSection.InsertRange(0, CurrentData.GetRange(NegCoast[0], NegCoast[1] - NegCoast[0]));

            //for CV CurrentInCvSections assumes pos and then negative list
            CurrentInCvSections.InsertRange(0, CurrentInPositiveCvSection.GetRange(0, CurrentInPositiveCvSection.Count));
            // The combined CV current is the positive span followed by the negative span.
            CurrentInCvSections.InsertRange(CurrentInPositiveCvSection.Count, CurrentInNegativeCvSection.GetRange(0, CurrentInNegativeCvSection.Count));
            
            //for CA
            //handle pos section parts
            
            if (PosAccel[0] < NegAccel[0])
            {
                // When PA comes first, each section runs from a PA start to the end of the NA run
                // that follows. For example, PosAccel {100, 300, 2000, 2200} and NegAccel {400,
                // 600, 2300, 2500} give ranges [100, 600) and [2000, 2500).
                CurrentInFirstCaSection.InsertRange(0, CurrentData.GetRange(PosAccel[0], NegAccel[1] - PosAccel[0]));
                CurrentInSecondCaSection.InsertRange(0, CurrentData.GetRange(PosAccel[2], NegAccel[3] - PosAccel[2]));

                //make the error sections
                FollowingErrorInCaSection1.InsertRange(0, PositionErrorData.GetRange(PosAccel[0], NegAccel[1] - PosAccel[0]));
                FollowingErrorInCaSection2.InsertRange(0, PositionErrorData.GetRange(PosAccel[2], NegAccel[3] - PosAccel[2]));
            }
            else
            {
                // When NA comes first, the roles swap and each section runs from an NA start to
                // the end of the following PA run.
                CurrentInFirstCaSection.InsertRange(0, CurrentData.GetRange(NegAccel[0], PosAccel[1] - NegAccel[0]));
                CurrentInSecondCaSection.InsertRange(0, CurrentData.GetRange(NegAccel[2], PosAccel[3] - NegAccel[2]));

                //make the error sections
                FollowingErrorInCaSection1.InsertRange(0, PositionErrorData.GetRange(NegAccel[0], PosAccel[1] - NegAccel[0]));
                FollowingErrorInCaSection2.InsertRange(0, PositionErrorData.GetRange(NegAccel[2], PosAccel[3] - NegAccel[2]));
            }
            
            //for cA CurrentInCaSections assumes first and then second list
            CurrentInCaSections.InsertRange(0, CurrentInFirstCaSection.GetRange(0, CurrentInFirstCaSection.Count));
            // The combined CA current is the first section followed by the second.
            CurrentInCaSections.InsertRange(CurrentInFirstCaSection.Count, CurrentInSecondCaSection.GetRange(0, CurrentInSecondCaSection.Count));

        }  //CreateDataCollections


        /// <summary>
        /// Writes the trimmed cycle's time, position, position error, velocity and current to
        /// ScanPlotName and then plots it.
        /// </summary>
        private void CreatePlot(List<int> timeStampData, List<double> actualPositionData, List<double> positionErrorData, List<double> actualVelocityData, List<double> currentData)
        {
            //Dump plot data
            HWTestLibSupport.DataContainer[] PlotParams = new HWTestLibSupport.DataContainer[5];
            // One container per column, and their order must match Labels.
            PlotParams[0] = new HWTestLibSupport.DataContainer();
            PlotParams[1] = new HWTestLibSupport.DataContainer();
            PlotParams[2] = new HWTestLibSupport.DataContainer();
            PlotParams[3] = new HWTestLibSupport.DataContainer();
            PlotParams[4] = new HWTestLibSupport.DataContainer();
            
            // Time stamps are already shifted so the cycle starts at 0.
            PlotParams[0].StoreThis(timeStampData);
            PlotParams[1].StoreThis(actualPositionData);
            PlotParams[2].StoreThis(positionErrorData);
            PlotParams[3].StoreThis(actualVelocityData);
            PlotParams[4].StoreThis(currentData);

            // The labels follow the scaled units, matching the column order of PlotParams.
            string[] Labels = new string[5] { "Data Count", "Position (mm)", "Position Err (um)", "Velocity (mm/s(/100))", "Current (%)"}; 
            // Writes the data file that PlotTraceData reads next and that Run links to.
            HTLS.DumpTraceData(ScanPlotName, Labels, PlotParams);

            //Xid's for Position, PositionError, ActualVelocity(/100), CurrentData
            int[] Xids = new int[4] { 2, 3, 4, 5 };
         
            //Y scale factors
            double[] yScaleFactors = new double[4] { 1000.0, 1000000.0, 10.0, 100.0 };
            // The scale factors turn metres into mm (×1000), metres into µm (×1e6), m/s into mm/s
            // divided by 100 (×10, so 0.2 m/s plots as 2), and a fraction into percent (×100).
            DSPTrace.PlotTraceData(ScanPlotName, Xids, yScaleFactors, "Position (mm)/Current (% of Full Scale)",false,false );
        }//createPlot

        /// <summary>
        /// Polls the stage once a second and returns only when its mode is Hold; with no timeout, a
        /// stage that never holds blocks forever.
        /// </summary>
        public void WaitForScanCompletion()
        {
            while (true)
            {
                // Each poll is logged, so the report shows the modes the stage passed through.
                string msg = string.Format("WaitForScanCompletion Mode: {0}", FS.Mode);
                Env.Report.WriteLine(msg);

                // Hold is the exit condition; AcquireData also puts the stage in Hold before the
                // scan, and the scan is started before this wait begins.
                if (FS.Mode == UtilLib.Lexicon.Motor.FastStage.Modes.ModeHold)
                {
                    break;
                }

                // Waits one second between polls.
                Env.Sleep(1000);
            }
        }

        /// <summary>
        /// Polls the trace once a second until its mode is Complete, so that Dump reads a finished
        /// buffer; there is no timeout.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                string msg = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode);
                Env.Report.WriteLine(msg);

                // Only Complete ends the wait; any other mode keeps polling.
                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                {
                    break;
                }

                Env.Sleep(1000);
            }
        }
    }
}
