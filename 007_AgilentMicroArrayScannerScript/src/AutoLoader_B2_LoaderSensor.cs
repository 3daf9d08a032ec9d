/*
 * Drives the autoloader loader back and forth while a DSP trace records the timestamp, mode,
 * commanded position and sensor-state word. The trace is dumped to a tab-separated text file and
 * loaded back. For each of four sensor bits, the code finds the position span over which that bit
 * is set. The test fails if the spread of the span starts or ends across cycles exceeds TestLimit.
 * Setup must precede Run. Run configures and runs the trace, and ProcessData then calls LoadData,
 * ProcessSensorPositions, ProcessSensorData and AddCsvDataFileLink in that order. These calls
 * share the DoubleData/TxtData tables, the four interval lists and testPassed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using LoaderTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader.TraceChannels;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Script module.
    /// </summary>
    public class AutoLoader_B2_LoaderSensor
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        LoaderClass Ldr;
        DSPTraceClass DSPTrace;
        HWTestLibSupport HTLS;

        private string outputFolder = "";
        /// <summary>
        /// Default only; SetTestParams overwrites it from the test level before the motion loop
        /// uses it.
        /// </summary>
        private int NumberOfCycles = 3;
        /// <summary>
        /// Largest allowed standard deviation of a sensor edge position in trace units. The reports
        /// multiply by 1000 and label the result mm, so 0.0004 prints as 0.400 mm.
        /// </summary>
        private double TestLimit = 0.0004;
        /// <summary>
        /// Only ProcessStats clears this, when a spread exceeds TestLimit; it stays true whenever
        /// processing is skipped.
        /// </summary>
        private bool testPassed = true;

        public AutoLoader_B2_LoaderSensor()
        { }

        public class SensorPos
        {
            public double min;
            public double max;

            /// <summary>
            /// Orders the pair, so a span recorded while moving either way gives min &lt;= max; for
            /// example (2.3, 2.1) gives min 2.1 and max 2.3.
            /// </summary>
            public SensorPos(double pos1, double pos2)
            {
                min = Math.Min(pos1,pos2);
                max = Math.Max(pos1, pos2);
            }
        }

        /// <summary>
        /// One SensorPos per completed on-span of each sensor, filled by ProcessSensorPositions and
        /// summarised by ProcessStats. Nothing clears these lists, so repeated ProcessData calls
        /// accumulate entries.
        /// </summary>
        List<SensorPos> InCass = new List<SensorPos>();
        List<SensorPos> AtPark = new List<SensorPos>();
        List<SensorPos> AtLoaded = new List<SensorPos>();
        List<SensorPos> AtEject = new List<SensorPos>();

        /// <summary>
        /// Maps each dump column name to its values, and LoadData replaces both tables wholesale.
        /// DoubleData holds the numbers, while the Count of TxtData serves as the check that data
        /// is present.
        /// </summary>
        Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();

        /// <summary>
        /// Bit meanings of the top four bits of the SensorStates value after a right shift by 28;
        /// for example, a raw 0x50000000 gives 0x5, meaning InCassette and Loaded are set.
        /// </summary>
        private enum SensorMask
        {
            InCassette = 0x1,
            Parked = 0x2,
            Loaded = 0x4,
            RdyToEject = 0x8,
        }    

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

        /// <summary>
        /// Sets test parameters based on test level.
        /// </summary>
        private void SetTestParams()
        {            
            // Level 2 gives 15 cycles; level 1 and any other level give 3. The count is written to
            // both reports.
            switch (Env.TestLevel)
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

            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test B2: Sensor Test.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "Autoloader", "Loader Sensors", "Loader Sensor Position Test");
            SetTestParams();

            // Clears and reconfigures the trace before use; the four channels enabled here must
            // match LDR_Channels so that each dump column receives the right name.
            DSPTrace.Clear();
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);  //echo time stamp
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCMode);              //echo current state
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCCommandedPosition);    // display motor position  
            DSPTrace.SetTraceChannel((int)LoaderTrace.TCSensorStates);
            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 125;
            DSPTrace.SetTraceParams();

            // LDR_Channels and LDR_Traces pair up by index, and ProcessSensorPositions relies on
            // index 2 being CommandedPos and index 3 being SensorStates.
            int[] LDR_Channels =
                new int[] {  (int)DSPTraceNS.TraceChannels.TCTimeStamp, 
                             (int)LoaderTrace.TCMode,
                             (int)LoaderTrace.TCCommandedPosition, 
                             (int)LoaderTrace.TCSensorStates };
            string[] LDR_Traces = new string[] { "TimeStamp", "Mode", "CommandedPos", "SensorStates" };

            bool caughtExceptionFlag = false;
            string errorStr = String.Empty;
            // Joined with no separator, so outputFolder as set by SetupReport must already end in
            // a path separator.
            string LDR_DumpFile = this.outputFolder + "LoaderSensorsTest.txt";

            try
            {
                int count;

                DSPTrace.SetDumpFileMap(LDR_Channels, LDR_Traces);

                Env.Report.WriteLine("Running Loader Sensor test...");

                // Uninitialize, Home and Hold bring the loader to a known reference, and the move
                // to 0.05 happens before DSPTrace.Start, so it is not part of the recorded data.
                Ldr.Uninitialize();
                Ldr.Home();
                Ldr.Hold();
                Ldr.Move(0.05);

                DSPTrace.Start();

                // Each cycle drives the loader to the ReadyToLoad position and back to
                // LowMotionLimit, so one cycle can produce an on-span for each sensor it passes in
                // each direction. A stop request is checked only at the top of a cycle.
                for (count = 1; count <= (int)this.NumberOfCycles; count++)
                {
                    if (Env.StopRequested)
                    {
                        break;
                    }

                    Env.Report.WriteLine("Loader sensors : Loop = " + count.ToString());
                    Ldr.Move(Ldr.Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.ReadyToLoad));
                    Ldr.Move(Ldr.GeneralParams.LowMotionLimit);
                }
                DSPTrace.Stop();

                // The dump is taken only after the trace reports complete, and this file is the
                // sole input to ProcessData.
                WaitForTraceCompletion();
                DSPTrace.Dump(LDR_DumpFile, true);
                DSPTrace.ClearTraceBuffer();

                // A user stop skips analysis, so the interval lists stay empty and testPassed
                // keeps its value.
                if (!Env.StopRequested)
                {
                    ProcessData(LDR_DumpFile, LDR_Traces);
                }
            }
            catch (Exception e)
            {
                // Exceptions from setup, motion, tracing or analysis all land here; the flag
                // forces a Fail result in the finally block whatever testPassed holds.
                caughtExceptionFlag = true;
                errorStr = String.Format("Sensor test failed: {0}", e.Message);
                Env.Report.WriteLine(errorStr);
                HTLS.WriteLine(errorStr);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                // Stop the trace if it is started
                if (DSPTrace.Mode != DSPTraceNS.TraceModes.ModeIdle)
                {
                    // If an exception left the trace running after DSPTrace.Start, this writes
                    // whatever was captured to the same dump file.
                    DSPTrace.Stop();
                    WaitForTraceCompletion();
                    DSPTrace.Dump(LDR_DumpFile, true);
                    DSPTrace.ClearTraceBuffer();
                }

                // Home the Loader to ensure it is in a safe fixed position
                try
                {
                    // Has its own try, so a homing failure is only logged and the result section
                    // and CloseReport still run.
                    Ldr.Home();
                    Ldr.Hold();
                }
                catch (Exception exp)
                {
                    errorStr = String.Format("Failed to move Loader to safe (home) position: {0}", exp.Message);
                    Env.Report.WriteLine(errorStr);
                }

                HTLS.WriteLine(" ");
                HTLS.WriteLine(" ");
                HTLS.ReportSubSectionHeader("Results");

                if (caughtExceptionFlag)
                {
                    // An exception always reports Fail, even if some sensor statistics had already
                    // been written.
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult(String.Format("Overall: Loader Sensor Position Test [Fail]"));
                    HTLS.WriteSummaryResult(String.Format("Overall: Loader Sensor Position Test [Fail]"));
                }
                else
                {
                    if (Env.StopRequested)
                    {
                        Env.Report.WriteLine("USER STOPPED TEST!");
                        HTLS.WriteLine("USER STOPPED TEST!");
                        // Sets a static flag on HWTestLibSupport, so it is visible beyond this
                        // instance.
                        HWTestLibSupport.TestAborted = true;
                    }

                    // ScriptResult gets "Passed"/"Failed" here, while the report lines below use
                    // "Pass"/"Fail".
                    if (testPassed) Env.ScriptResult = "Passed";
                    else Env.ScriptResult = "Failed";

                    HTLS.WriteLine(" ");
                    HTLS.WriteLine(" ");
                    HTLS.ReportSubSectionHeader("Results");
                    HTLS.WriteReportResult(String.Format("Overall: Loader Sensor Position Test [{0}]", (testPassed) ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("Overall: Loader Sensor Position Test [{0}]", (testPassed) ? "Pass" : "Fail"));

                }
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }

        /// <summary>
        /// Needs the dump file to exist. LoadData fills the tables that ProcessSensorPositions
        /// reads, ProcessSensorData turns the resulting spans into statistics, and the CSV link is
        /// added last.
        /// </summary>
        public void ProcessData(string DumpFile, string[] TraceNames)
        {
            // Load the data for processing
            LoadData(DumpFile);        
            
            // Process the stored data
            ProcessSensorPositions(TraceNames);

            // Present statistics
            ProcessSensorData();

            AddCsvDataFileLink(DumpFile);
        }

        /// <summary>
        /// Walks the samples in order and treats each of the four sensor bits independently. It
        /// records the commanded position where a bit turns on as start and the last position where
        /// it is still on as stop. When the bit turns off, the pair is stored. For example,
        /// positions 1.0, 1.1, 1.2 and 1.3 with Parked set only at 1.1 and 1.2 add SensorPos(1.1,
        /// 1.2) to AtPark. A span still on at the last sample is not stored.
        /// </summary>
        public void ProcessSensorPositions(string[] TraceNames)
        {
            bool onStartup = false;
            bool onPark = false;
            bool onLoad = false;
            bool onEject = false;

            double start1 = 0, stop1 = 0, start2 = 0, stop2 = 0, start3 = 0, stop3 = 0, start4 = 0, stop4 = 0;

            // With no rows loaded nothing is recorded, and the statistics later run on empty
            // lists.
            if (TxtData.Count > 0) // Check to make sure that data is present, if not, then there was a problem.
            {
                //*** Loop through data ***//
                for (int index = 0; index < DoubleData[TraceNames[2]].Count; index++)
                {
                    // Conversion for uint is necessary for bit masks
                    uint state = (uint)DoubleData[TraceNames[3]][index] >> 28;

                    //*** Look for InCassette sensor transitions ***//
                    if (onStartup == false && (state & (uint)SensorMask.InCassette) == (uint)SensorMask.InCassette)
                    {
                        // The same sample also sets stop1 just below, so a span lasting one sample
                        // gives min equal to max.
                        start1 = DoubleData[TraceNames[2]][index];
                        onStartup = true;
                    }
                    if (onStartup == true)
                    {
                        if ((state & (uint)SensorMask.InCassette) == (uint)SensorMask.InCassette)
                        {
                            stop1 = DoubleData[TraceNames[2]][index];
                        }
                        else
                        {
                            onStartup = false;
                            // SensorPos orders the pair, so spans from the outward and the return
                            // move both give min <= max.
                            InCass.Add(new SensorPos(start1, stop1));
                        }
                    }

                    //*** Look for Park sensor transitions ***//
                    if (onPark == false && (state & (uint)SensorMask.Parked) == (uint)SensorMask.Parked)
                    {
                        start2 = DoubleData[TraceNames[2]][index];
                        onPark = true;
                    }
                    if (onPark == true)
                    {
                        if ((state & (uint)SensorMask.Parked) == (uint)SensorMask.Parked)
                        {
                            stop2 = DoubleData[TraceNames[2]][index];
                        }
                        else
                        {
                            onPark = false;
                            AtPark.Add(new SensorPos(start2, stop2));
                        }
                    }

                    //*** Look for Load sensor transitions ***//
                    if (onLoad == false && (state & (uint)SensorMask.Loaded) == (uint)SensorMask.Loaded)
                    {
                        start3 = DoubleData[TraceNames[2]][index];
                        onLoad = true;
                    }
                    if (onLoad == true)
                    {
                        if ((state & (uint)SensorMask.Loaded) == (uint)SensorMask.Loaded)
                        {
                            stop3 = DoubleData[TraceNames[2]][index];
                        }
                        else
                        {
                            onLoad = false;
                            AtLoaded.Add(new SensorPos(start3, stop3));
                        }
                    }

                    //*** Look for Eject sensor transitions ***//
                    if (onEject == false && (state & (uint)SensorMask.RdyToEject) == (uint)SensorMask.RdyToEject)
                    {
                        start4 = DoubleData[TraceNames[2]][index];
                        onEject = true;
                    }
                    if (onEject == true)
                    {
                        if ((state & (uint)SensorMask.RdyToEject) == (uint)SensorMask.RdyToEject)
                        {
                            stop4 = DoubleData[TraceNames[2]][index];
                        }
                        else
                        {
                            onEject = false;
                            AtEject.Add(new SensorPos(start4, stop4));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the four sensors in a fixed order; each call may add a failure line and clear
        /// testPassed.
        /// </summary>
        public void ProcessSensorData()
        {
            ProcessStats("In Cassette", InCass);
            ProcessStats("At Park", AtPark);
            ProcessStats("At Loaded", AtLoaded);
            ProcessStats("At Eject", AtEject);
        }

        /// <summary>
        /// Writes each stored span to the plain script report, one line per SensorPos, in list
        /// order.
        /// </summary>
        public void DisplaySensorList(string name, List<SensorPos> sensList)
        {
            Env.Report.WriteLine(name + ":");
            foreach (SensorPos sP in sensList)
            {
                Env.Report.WriteLine("Min = " + sP.min + ". Max =" + sP.max);
            }
        }

        /// <summary>
        /// Splits the spans into start-edge and end-edge lists, reports each list, and fails when
        /// the standard deviation of either exceeds TestLimit. Only one value is printed: minStd
        /// when it exceeds the limit, otherwise maxStd. For example, minStd 0.0005 against a limit
        /// of 0.0004 prints 0.500 mm [&gt;0.400 mm].
        /// </summary>
        public void ProcessStats(string name, List<SensorPos> sensList)
        {
            List<double> min = new List<double>();
            List<double> max = new List<double>();
            foreach (SensorPos sP in sensList)
            {
                min.Add(sP.min);
                max.Add(sP.max);
            }

            PresentStats(name + " (Minimum positions)", min);
            PresentStats(name + " (Maximum position)", max);

            double minStd = Stats.StdDev(min);
            double maxStd = Stats.StdDev(max);

            if (minStd > TestLimit || maxStd > TestLimit)
            {
                string errorMsg = String.Format("{0} Sensor Position Error: {1:F3} mm [>{2:F3} mm]. Fail", name,
                    (minStd > TestLimit) ? minStd * 1000.0 : maxStd * 1000.0, TestLimit * 1000.0);
                HTLS.WriteReportResult(errorMsg);
                HTLS.WriteSummaryResult(errorMsg);
                testPassed = false; 
            }
        }

        public void PresentStats(string name, List<double> data)
        {
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Loader Sensor Statistics: " + name);
            // Scales the values by 1000 for display in mm, matching the units in the TestLimit
            // failure message.
            HTLS.ReportBasicStats("Loader Sensor Position Statistics", data, "mm", 1000.0, 2);
        }

        public void LoadData(string dataFile)
        {
            // Stats.ValueDelimiter is shared state, so it is switched to tab for the tab-separated
            // dump and then restored to its prior value.
            char tmpDelimiter = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            DoubleData = Stats.LoadCSV(dataFile);
            TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = tmpDelimiter;
        }

        public void AddCsvDataFileLink(string fileName)
        {
            // The link names a .csv file made by replacing ".txt" and dropping the directory; for
            // example, a path ending LoaderSensorsTest.txt gives LoaderSensorsTest.csv.
            Stats.ConvertTxt2Csv(fileName);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Sensor Data File Links");
            string posFileLink = fileName.Replace(".txt", ".csv");
            string csvName = Path.GetFileName(posFileLink);
            HTLS.InsertExplicitLink(csvName, "Loader Sensor Positions Data File");
        }

        /// <summary>
        /// Blocks until DSPTrace.Mode reads ModeComplete, logging the mode and sleeping one second
        /// between polls. There is no time limit, so Run waits for as long as the trace takes.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            string tmmpStr;

            while (true)
            {
                tmmpStr = String.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(tmmpStr);

                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                    break;

                Env.Sleep(1000);
            }
        }
    }
}
