/*
 * Runs three scanner autofocus tests, each class building its own report helper in Setup before
 * Run. AutoFocus_A7_VibCoupling traces the autofocus position error twice, first with the slow and
 * fast stages scanning and then without starting them. It cuts the scanning trace to a span of
 * four fast-stage turnarounds and reports the maximum and RMS error of each pass against a 2 µm
 * limit. It then plots both error traces in one file. AutoFocus_A8_PlotFindFocus loads a
 * tab-separated trace file named by the user, rebuilds a normalized PSD difference signal, and
 * plots the signals against autofocus position, with a zoomed plot when a fitted signal is
 * present. AutoFocus_Z0_Finish closes the summary and generates the session summary.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using System.Windows;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using AFTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.TraceChannels;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Run drives two trace captures in a fixed order; results of the scanning pass must be stored
    /// in xData before the hold pass replaces the channel lists.
    /// </summary>
    public class AutoFocus_A7_VibCoupling
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private AutoFocusClass AF;
        private DSPTraceClass DSPTrace;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// Per-sample channel data from the latest ExtractData call; each call replaces all four
        /// lists with the channels of the newest capture.
        /// </summary>
        private List<double> m_Error = new List<double>();
        private List<string> m_FSMode = new List<string>();
        private List<double> m_ActualPosition = new List<double>();
        private List<double> m_CommandedPosition = new List<double>();
        private String ScanPlotName = "AutoFocus_VibCoupling_Plot.txt";

        /// <summary>
        /// Plot series: index 0 is the scan-window error added by ProcessScanData, index 1 the hold
        /// error added by ProcessHoldData, which also takes its sample count from index 0.
        /// </summary>
        private List<double[]> xData = new List<double[]>();
        /// <summary>
        /// Values are multiplied by 1E6 when printed, so this shows as 2.0, and a result passes
        /// only when strictly below it.
        /// </summary>
        private Double spec = 2E-6; // 2 Microns is the spec

        /// <summary>
        /// True skips both slide load and eject; chosen from the test level in Setup.
        /// </summary>
        private bool SkipLoader = false;

        private string outputFolder = string.Empty;
        private string DumpFile = string.Empty;

        /// <summary>
        /// Lets the finally block in Run close the summary comment block only once it has been
        /// opened.
        /// </summary>
        private bool CommentBlockOpen = false;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            AF = Instr.AutoFocus;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            // Levels 2 and 3 skip slide handling; level 1 and any other value load and eject a
            // slide.
            switch (Env.TestLevel)
            {
                case 1:
                    SkipLoader = false;
                    break;
                case 2:
                    SkipLoader = true;
                    break;
                case 3:
                    SkipLoader = true;
                    break;
                default:
                    SkipLoader = false;
                    break;
            }
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoFocus Test A3: Autofocus tracking Test.");
            Env.Report.WriteLine("-");

            // SetupReport fills outputFolder through ref, so DumpFile and both plot paths depend
            // on this call running first.
            HTLS.SetupReport(ref outputFolder, "AutoFocus", "Vibration Coupling Test", "AutoFocus Vibrational Coupling Test");
            HTLS.ReportSectionHeader("AutoFocus Vibration Coupling Test");
            DumpFile = outputFolder + @"AF_VibCouplingTest_Trace.txt";

            HTLS.OpenSummaryCommentBlock();
            CommentBlockOpen = true;

            // Timeout passed to load and eject; the channel list passed with it stays empty.
            uint usTimeout = 10000;
            var channels = new List<int>();
            SlotClass slot;

            try
            {
                Env.Report.Write("Load Scan Protocols...");
                // Slot 1 with the named protocol supplies the scan parameters for both stages and
                // the slide for load and eject.
                slot = new SlotClass(1);
                slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-SmallCenter_5um");

                if (!SkipLoader)
                {
                    Env.Report.Write("Load Slide...");
                    Instr.LoadSlide(channels, slot, false, usTimeout);
                }

                Env.Report.Write("Set up FS, SS scan Params...");
                Instr.FastStage.SetScanParams(slot);
                Instr.SlowStage.SetScanParams(slot);

                // Dump any trace data previously in the trace buffer
                Env.Report.WriteLine("Setup Trace...");

                SetupTrace();

                Env.Report.WriteLine("Scan and trace...");
                // First pass with DoScan true: both stages scan while tracing, giving the trace
                // ProcessScanData windows.
                TraceScan(true);

                Env.Report.WriteLine("Extract trace result and plot...");
                ExtractData();

                Env.Report.WriteLine("Plot Tracking Error for four scan lines...");
                // Must finish before the hold pass below, since it adds xData[0] and the next
                // ExtractData replaces m_Error.
                ProcessScanData();

                HTLS.WriteReportResult("");

                //Hold the AFStage and Plot it
                TraceScan(false);
                // Second pass ran with DoScan false, so no stage was started; its error is judged
                // over the same sample count as the scan window.
                ExtractData();
                ProcessHoldData(ScanPlotName);

                if (!SkipLoader)
                {
                    Env.Report.Write("Eject Slide...");
                    Instr.EjectSlide(channels, slot, usTimeout);
                }

                // Reached only when every step above returned without throwing.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                // Marks the run failed and sets the helper's exception flag, then rethrows so the
                // caller still sees the exception after finally closes the report.
                Env.ScriptResult = "Fail";
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // The report is closed on success, failure and exception alike, the comment block
                // only if it was opened.
                if (CommentBlockOpen)
                {
                    HTLS.CloseSummaryCommentBlock();
                }

                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Finds a window of the scan-pass error from the fast-stage substate channel, reports max
        /// and RMS of the absolute error over it, and stores the signed window for plotting.
        /// </summary>
        private void ProcessScanData()
        {
            bool FS_ColamateScan_Passed = false;
            int StartIndex = 0;
            int StopIndex = 0;
            int TurnaroundCounter = 0;

            // Three phases: wait for the first non-Coast sample, take the next Coast sample as
            // StartIndex, then count Coast-to-non-Coast steps and stop at the fourth. Example:
            // non-Coast at 0 and 1, Coast from 2, and such steps at 10, 20, 30 and 40 give
            // StartIndex 2 and StopIndex 40, so samples 2 to 39 are used.
            for (int i = 0; i < m_FSMode.Count; i++)
            {
                // Contains matches Coast anywhere in the substate text; a trace that opens in
                // Coast is passed over until a non-Coast sample appears.
                if(!m_FSMode[i].Contains("Coast") && !FS_ColamateScan_Passed)
                {
                    FS_ColamateScan_Passed = true;
                }

                if(FS_ColamateScan_Passed && (m_FSMode[i].Contains("Coast") && StartIndex == 0))
                {
                    StartIndex = i;
                }
                else if (StartIndex > 0 && TurnaroundCounter < 4 && !m_FSMode[i].Contains("Coast") && m_FSMode[i - 1].Contains("Coast"))
                {
                    // This branch only runs for i greater than StartIndex, so m_FSMode[i - 1] is
                    // always in range.
                    TurnaroundCounter++;
                    if (TurnaroundCounter >= 4)
                    {
                        StopIndex = i;
                        break;
                    }
                }
            }

            Env.Report.WriteLine(string.Format("StartIndex{0},StopIndex{1}", StartIndex, StopIndex));

            HTLS.WriteReportResult(string.Format("AutoFocus Tracking Error with Faststage scanning"));
            //Create Data for plot
            xData.Add(List2Array(m_Error, StartIndex, StopIndex, false));

            //Summary Result Log: Max_Error;
            Double MaxValue = Stats.Max(ABSList2Array(m_Error, StartIndex, StopIndex, false));
            // Max is taken over absolute values, so a -2.5E-6 excursion counts as 2.5 µm. Example:
            // 1.53E-6 prints "1.5 um [<=2.0] [Pass]", while exactly 2E-6 fails.
            string resultstring = string.Format("Max_Error: {0:0.0} um  [<={1:0.0}] [{2}]", (MaxValue * 1E6), (spec * 1E6), (MaxValue < spec ? "Pass" : "Fail"));
            
            HTLS.WriteReportResult(resultstring);
            HTLS.WriteSummaryResult(resultstring);

            //Summary Result Log: RMS;
            Double RMS = RootMeanSquare(ABSList2Array(m_Error, StartIndex, StopIndex, false));
            // RMS uses the same window and limit; squaring makes the absolute step immaterial
            // here.
            resultstring = string.Format("RMS_Error: {0:0.0} um  [<={1:0.0}] [{2}]", (RMS * 1E6), (spec * 1E6), (RMS < spec ? "Pass" : "Fail"));
            
            HTLS.WriteReportResult(resultstring);
            HTLS.WriteSummaryResult(resultstring);
        }

        /// <summary>
        /// Judges samples 0 to xData[0].Length - 1 of the hold pass, then plots both series. Needs
        /// ProcessScanData to have added xData[0] and m_Error to hold at least that many samples.
        /// </summary>
        private void ProcessHoldData(string ScanPlot)
        {
            HTLS.WriteReportResult(string.Format("AutoFocus Tracking Error without Faststage scanning"));
            //Summary Result Log: Max_Error;
            Double MaxValue = Stats.Max(ABSList2Array(m_Error, 0, xData[0].Length, false));
            string resultstring = string.Format("Max_Error: {0:0.0} um  [<={1:0.0}] [{2}]", (MaxValue * 1E6), (spec * 1E6), (MaxValue < spec ? "Pass" : "Fail"));

            HTLS.WriteReportResult(resultstring);
            HTLS.WriteSummaryResult(resultstring);

            // Added after the scan series, so it plots as the second series and takes the second
            // label in Header.
            xData.Add(List2Array(m_Error, 0, xData[0].Length, false));

            //Summary Result Log: RMS;
            Double RMS = RootMeanSquare(ABSList2Array(m_Error, 0, xData[0].Length, false));
            resultstring = string.Format("RMS_Error: {0:0.0} um  [<={1:0.0}] [{2}]", (RMS * 1E6), (spec * 1E6), (RMS < spec ? "Pass" : "Fail"));

            HTLS.WriteReportResult(resultstring);
            HTLS.WriteSummaryResult(resultstring);

            //Save Plot file

            HTLS.WriteReportResult(""); //For Plot making
            // Five labels, of which only the first two have series; the rest are blank.
            string[] Header = new string[] { "AF Hold Error with FS scanning", "AF hold Error without FS scanning", " ", " ", " " };
            // The x axis is built from the first series' length; both series have the same count.
            Stats.Plot(xData, GetX(xData[0]), outputFolder + "\\" + ScanPlot, "Time (ms)", "Tracking Error(m)", Header, false, false);
            HTLS.InsertLink(ScanPlot, "[Scanner AutoFocus - Coupling Error Plot]");
        }

        /// <summary>
        /// Evenly spaced axis of 0.08 per sample under the Time (ms) label; 8000 samples span 0 to
        /// 639.92.
        /// </summary>
        private Double[] GetX(Double[] Value)
        {
            Double[] ReturnValue = new Double[Value.Length];
            for (int i = 0; i < Value.Length; i++)
            {
                ReturnValue[i] = i * 0.08;
            }

            return ReturnValue;
        }

        /// <summary>
        /// One capture: optional scan start, Sleep(500), trace for Sleep(1000), stop, fast-stage
        /// hold, wait for completion, dump and clear the buffer. Both passes dump to the same
        /// DumpFile path.
        /// </summary>
        private void TraceScan(bool DoScan)
        {
            DSPTrace.SetTraceParams();

            // BeginScan...
            Env.Report.WriteLine("Begin FS SS scan...");
            // The slow stage starts before the fast stage, and autofocus Hold is called once both
            // have begun.
            if (DoScan)
            {
                Instr.SlowStage.BeginScan();
                Instr.FastStage.BeginScan();
                Instr.AutoFocus.Hold();
            }
            Env.Sleep(500);

            // Start dumping trace data into buffer...
            Env.Report.WriteLine("Start Trace...");
            DSPTrace.Start();
            Env.Sleep(1000);

            // Stop tracing...
            Env.Report.WriteLine("Stop Trace...");
            DSPTrace.Stop();
            // The fast stage is held after every capture, including the hold pass where it was not
            // started here.
            Instr.FastStage.Hold();

            // Wait for no more trace data...
            WaitForTraceCompletion();

            // Dump trace data to file...
            DSPTrace.Dump(DumpFile, true);
            DSPTrace.ClearTraceBuffer();
        }

        /// <summary>
        /// The Clear calls empty the previous lists before the fields are reassigned. Arrays built
        /// earlier by List2Array keep their own copies, so xData survives the reassignment.
        /// </summary>
        private void ExtractData()
        {
            m_FSMode.Clear();
            m_ActualPosition.Clear();
            m_Error.Clear();
            m_CommandedPosition.Clear();

            m_FSMode = DSPTrace.GetChannelAsString((int)AFTrace.TCSubState);
            m_ActualPosition = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPosition);
            m_Error = DSPTrace.GetChannelAsDouble((int)AFTrace.TCPositionError);
            m_CommandedPosition = DSPTrace.GetChannelAsDouble((int)AFTrace.TCCommandedPosition);
        }

        /// <summary>
        /// Shifts each element by OffsetValue in place; an empty list is left as it is.
        /// </summary>
        private void OffsetSubtract(ref List<double> Positions, double OffsetValue)
        {
            for (int i = 0; i < Positions.Count; i++)
            {
                Positions[i] = Positions[i] - OffsetValue;
            }
        }

        /// <summary>
        /// Polls the trace mode once per Sleep(1000) and logs it each time. Returns only once the
        /// mode reads ModeComplete, with no retry limit.
        /// </summary>
        private void WaitForTraceCompletion()
        {
            while (true)
            {
                string msg = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(msg);
                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                {
                    break;
                }

                Env.Sleep(1000);
            }
        }

        /// <summary>
        /// Clears the earlier channel selection and selects substate, error, actual and commanded
        /// position. Sets 25000 pre-trigger samples, no post-trigger and rate 1, then pushes the
        /// params; TraceScan pushes them again before each capture.
        /// </summary>
        private void SetupTrace()
        {
            DSPTrace.Clear();
            DSPTrace.SetTraceChannel((int)AFTrace.TCSubState);
            DSPTrace.SetTraceChannel((int)AFTrace.TCPositionError);
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)AFTrace.TCCommandedPosition);

            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 1;

            DSPTrace.SetTraceParams();
        }

        /// <summary>
        /// Copies the list into a new array. With scale true, each value is divided by the list
        /// maximum when that maximum is positive, e.g. 1, 2, 4 becomes 0.25, 0.5, 1.
        /// </summary>
        public double[] List2Array(List<double> Value, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[Value.Count];
            for (int i = 0; i < Value.Count; i++)
            {
                ReturnValue[i] = Value[i];
                if (scale && maxV > 0) ReturnValue[i] /= maxV;
            }
            return ReturnValue;
        }
        /// <summary>
        /// Stores absolute values, but the scale divisor is the signed maximum, so an all-negative
        /// list is never scaled.
        /// </summary>
        public double[] ABSList2Array(List<double> Value, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[Value.Count];
            for (int i = 0; i < Value.Count; i++)
            {
                ReturnValue[i] = Math.Abs(Value[i]);
                if (scale && maxV > 0) ReturnValue[i] /= maxV;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Copies Value[StartIndex] through Value[StopIndex - 1], giving StopIndex - StartIndex
        /// entries; start 2 and stop 5 copy indices 2, 3 and 4. Scaling uses the maximum of the
        /// whole list, not of the window.
        /// </summary>
        public double[] List2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[StopIndex - StartIndex];

            for (int i = StartIndex; i < StopIndex; i++)
            {
                ReturnValue[i - StartIndex] = Value[i];
                if (scale && maxV > 0) ReturnValue[i - StartIndex] /= maxV;
            }
            return ReturnValue;
        }
        /// <summary>
        /// Root mean square about zero, so a steady tracking offset counts in full.
        /// </summary>
        private double RootMeanSquare(double[] Value)
        {
            // An empty array gives 0/0, so the result is NaN. Example: 1E-6 and 3E-6 give
            // sqrt(5E-12), about 2.24E-6.
            double SumSq = 0;
            foreach (double v in Value)
                SumSq += v * v;
            return Math.Sqrt(SumSq / Value.Length);
        }
        /// <summary>
        /// Windowed form of ABSList2Array: absolute values of indices StartIndex to StopIndex - 1,
        /// scaled by the signed whole-list maximum when scale is true and that maximum is positive.
        /// </summary>
        public double[] ABSList2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[StopIndex - StartIndex];

            for (int i = StartIndex; i < StopIndex; i++)
            {
                ReturnValue[i - StartIndex] = Math.Abs(Value[i]);
                if (scale && maxV > 0) ReturnValue[i - StartIndex] /= maxV;
            }
            return ReturnValue;
        }
    }

    #region AutoFocus_A8_PlotFindFocus
    /// <summary>
    /// Moves no hardware. Run prompts for a trace file, ProcessOutputfile loads it and derives the
    /// combined signal, and PlotData writes one or two plot files linked in the report.
    /// </summary>
    public class AutoFocus_A8_PlotFindFocus
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private AutoFocusClass AF;
        private DSPTraceClass DSPTrace;

        private List<double> ActualPosition = new List<double>();
        private List<double> PSDLow = new List<double>();
        private List<double> PSDHigh = new List<double>();
        private List<double> PSDCombined = new List<double>();
        private List<double> FittedPSD = new List<double>();
        private List<double> FindFocusSlope = new List<double>();
        private List<double> GlassThickness = new List<double>();

        /// <summary>
        /// Header names matched in the trace file. Indices 0 and 5 both feed ActualPosition, and 1
        /// to 4 feed PSD-A, PSD-B, the combined signal and the fitted signal.
        /// </summary>
        private string[] TraceNames = new string[] { "ActualPosition", "PSD-A", "PSD-B", "PSDCombined", "FittedSignal", "ActualPos" };
        private String ScanPlotName = "AutoFocus_FindFocus_Plot.txt";
        private String ScanPlotName2 = "AutoFocus_FindFocus_Plot2.txt";

        /// <summary>
        /// Series for the current plot; PlotData clears it before building the zoomed plot.
        /// </summary>
        private List<double[]> xData = new List<double[]>();

        private static char SPLITCHAR = '\t';

        private string outputFolder = string.Empty;
        private string TraceFileName = string.Empty;
        private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        private List<double> ConstantPositionData = new List<double>(); //Quartz, Resin, Polymer

        /// <summary>
        /// Never set true in this class, so Run's finally block only closes the report.
        /// </summary>
        private bool CommentBlockOpen = false;
        
        private HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            AF = Instr.AutoFocus;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

        }

        public void Run()
        {
            HTLS.SetupReport(ref outputFolder, "AutoFocus", "PlotFindFocus Test", "AutoFocus Plot FindFocus Test");
            HTLS.ReportSectionHeader("AutoFocus Plot Findfocus Test");

            try
            {
                // An empty answer cancels the test and flags it aborted; the finally block still
                // closes the report after the return.
                TraceFileName = Env.Input.ShowDialog("AutoFocus Trace Name:"); 
                if (TraceFileName == string.Empty)
                {
                    Env.Report.WriteLine("Test stopped: No trace data file has been provided.");
                    Env.ScriptResult = "Cancelled";
                    HWTestLibSupport.TestAborted = true;
                    return;
                }

                ProcessOutputfile(TraceNames);
                PlotData();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                if (CommentBlockOpen)
                {
                    HTLS.CloseSummaryCommentBlock();
                }

                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Reads the first line as tab-separated headers and each later line as a row, appending
        /// one value per matched column. A cell that fails Double.TryParse is logged with its row
        /// number and stored as 0, keeping the lists row-aligned.
        /// </summary>
        private void ProcessOutputfile(string[] RequiredColumns)
        {
            //Initialize the buffer
            ActualPosition.Clear();
            PSDLow.Clear();
            PSDHigh.Clear();
            PSDCombined.Clear();
            FittedPSD.Clear();

            TextReader readFile = null;
            string sFileName = TraceFileName;
            try
            {
                Env.Report.WriteLine(string.Format("Trying to process trace file '{0}'", sFileName));

                readFile = new StreamReader(sFileName);
                // The header order fixes which cell index feeds which list for every row.
                string[] Firstline = readFile.ReadLine().Split(SPLITCHAR);
                int LineNumber = 1; //We have already read the first line
                // Reading stops once Peek is not positive, which includes end of file.
                while (readFile.Peek() > 0)
                {
                    LineNumber++;
                    string[] datapoints = readFile.ReadLine().Split(SPLITCHAR);

                    // Save the storage procedure by row per file (increase the memory utilization)
                    for (int i = 0; i < datapoints.Length; i++)
                    {
                        // Either position header name feeds the same list.
                        if (Firstline[i] == RequiredColumns[0] || Firstline[i] == RequiredColumns[5])
                        {
                            Double dValue;

                            if (Double.TryParse(datapoints[i], out dValue))
                            {
                                ActualPosition.Add(dValue);
                            }
                            else
                            {
                                string msg = string.Format("Failed to get {0} at row {1}", RequiredColumns[0], LineNumber);
                                Env.Report.WriteLine(msg);
                                ActualPosition.Add(0);
                            }
                        }
                        if (Firstline[i] == RequiredColumns[1])
                        {
                            Double dValue;

                            if (Double.TryParse(datapoints[i], out dValue))
                            {
                                PSDLow.Add(dValue);
                            }
                            else
                            {
                                string msg = string.Format("Failed to get {0} at row {1}", RequiredColumns[1], LineNumber);
                                Env.Report.WriteLine(msg);
                                PSDLow.Add(0);
                            }
                        }
                        if (Firstline[i] == RequiredColumns[2])
                        {
                            Double dValue;

                            if (Double.TryParse(datapoints[i], out dValue))
                            {
                                PSDHigh.Add(dValue);
                            }
                            else
                            {
                                string msg = string.Format("Failed to get {0} at row {1}", RequiredColumns[2], LineNumber);
                                Env.Report.WriteLine(msg);
                                PSDHigh.Add(0);
                            }
                        }
                        if (Firstline[i] == RequiredColumns[3])
                        {
                            Double dValue;

                            if (Double.TryParse(datapoints[i], out dValue))
                            {
                                PSDCombined.Add(dValue);
                            }
                            else
                            {
                                string msg = string.Format("Failed to get {0} at row {1}", RequiredColumns[3], LineNumber);
                                Env.Report.WriteLine(msg);
                                PSDCombined.Add(0);
                            }
                        }
                        if (Firstline[i] == RequiredColumns[4])
                        {
                            Double dValue;

                            if (Double.TryParse(datapoints[i], out dValue))
                            {
                                FittedPSD.Add(dValue);
                            }
                            else
                            {
                                string msg = string.Format("Failed to get {0} at row {1}", RequiredColumns[4], LineNumber);
                                Env.Report.WriteLine(msg);
                                FittedPSD.Add(0);
                            }
                        }
                    }
                }

                // The file's own combined column is discarded and rebuilt per row as (B - A) / (A
                // + B), or 0 when the sum is 0; PSD-A 1 and PSD-B 3 give 0.5. The loop runs over
                // ActualPosition.Count, so PSD-A and PSD-B need at least that many rows.
                PSDCombined.Clear();
                for(int i=0;i<ActualPosition.Count;i++)
                {
                    double sum = PSDHigh[i] + PSDLow[i];
                    double diff;

                    if (sum == 0d)
                    {
                        diff = 0.0;
                    }
                    else
                    {
                         diff = ( PSDHigh[i] - PSDLow[i]) / sum;
                    }

                    PSDCombined.Add(diff);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (readFile != null)
                {
                    readFile.Close();
                }
            }

        }
        /// <summary>
        /// The first plot shows every loaded signal against actual position. Combined and fitted
        /// series are added only when non-empty, and PSD-A and PSD-B are each divided by their own
        /// positive maximum.
        /// </summary>
        private void PlotData()
        {
            Env.Report.WriteLine("Trying to plotting data");
            HTLS.WriteReportResult(string.Format("Find Focus Plot of{0}:", TraceFileName));

            //Plot the Data
            if (PSDCombined.Count > 0)
            {
                xData.Add(List2Array(PSDCombined, false));
            }

            if (FittedPSD.Count > 0)
            {
                xData.Add(List2Array(FittedPSD, false));
            }

            xData.Add(List2Array(PSDLow, true));
            xData.Add(List2Array(PSDHigh, true));
            string[] Header = new string[] { "Combined PSD Signal", "Fitted PSD Signal", "PSD-A", "PSD-B", " " };
            Stats.Plot(xData, List2Array(ActualPosition, false), outputFolder + "\\" + ScanPlotName, "AutoFocus Actual Position (m)", "Scaled PSD Signals", Header, false, false);
            HTLS.InsertLink(ScanPlotName, "[Scanner AutoFocus - FindFocus Plot]");

            // A second, zoomed plot is made only when a fitted signal was loaded.
            if(FittedPSD.Count>0)
            {
                xData.Clear();

                //Find max, min point of nonzero region
                int MinIndex = 0;
                int MaxIndex = 0;

                for (int i = 0; i < FittedPSD.Count; i++)
                {
                    if (FittedPSD[i] != 0)
                    {
                        if (MinIndex == 0)
                        {
                            MinIndex = i;
                        }

                        MaxIndex = i;
                    }
                    else if(MaxIndex>0)
                    {
                        break;
                    }
                }

                // The middle of that run, e.g. a run from 400 to 600 gives 500.
                int midIndex = (MinIndex+MaxIndex)/2;

                //find distance 50um from the Line..
                MinIndex = 0;
                // Walks back to the first sample more than 50E-6 below the midpoint position;
                // stays 0 if there is none.
                for (int j = midIndex; j >= 0; j--)
                {
                    if (ActualPosition[j] < ActualPosition[midIndex] - 50E-6)
                    {
                        MinIndex = j;
                        break;
                    }
                }

                // Walks forward to the first sample more than 50E-6 above it, or stays at Count,
                // the exclusive end. With positions rising 1E-6 per sample, the window spans about
                // 50 samples each side of midIndex.
                MaxIndex = ActualPosition.Count;
                for (int j = midIndex; j < ActualPosition.Count; j++)
                {
                    if (ActualPosition[j] > ActualPosition[midIndex] + 50E-6)
                    {
                        MaxIndex = j;
                        break;
                    }
                }

                HTLS.WriteReportResult(string.Format("")); //For the demand of plot making

                HTLS.WriteReportResult(string.Format("FindFocus Plot (Near the back surface)"));
                // All four series and the x axis share the MinIndex to MaxIndex - 1 window. PSD-A
                // and PSD-B are divided by their whole-list maximum, not the window's.
                xData.Add(List2Array(PSDCombined, MinIndex, MaxIndex, false));
                xData.Add(List2Array(FittedPSD, MinIndex, MaxIndex, false));
                xData.Add(List2Array(PSDLow, MinIndex, MaxIndex, true));
                xData.Add(List2Array(PSDHigh, MinIndex, MaxIndex, true));
                
                Stats.Plot(xData, List2Array(ActualPosition, MinIndex, MaxIndex, false), outputFolder + "\\" + ScanPlotName2, "AutoFocus Actual Position (m)", "Scaled PSD Signals", Header, false, false);
                HTLS.InsertLink(ScanPlotName2, "[Scanner AutoFocus - FindFocus Plot(Near back surface)]");
            }
        }
        /// <summary>
        /// Copies the whole list, dividing by its maximum only when scale is true and that maximum
        /// is positive.
        /// </summary>
        public double[] List2Array(List<double> Value, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[Value.Count];
            for (int i = 0; i < Value.Count; i++)
            {
                ReturnValue[i] = Value[i];
                if (scale && maxV > 0) ReturnValue[i] /= maxV;
            }
            return ReturnValue;
        }
        /// <summary>
        /// Copies indices StartIndex to StopIndex - 1; scaling again uses the whole-list maximum.
        /// </summary>
        public double[] List2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
        {
            double maxV = Stats.Max(Value);
            double[] ReturnValue = new double[StopIndex - StartIndex];

            for (int i = StartIndex; i < StopIndex; i++)
            {
                ReturnValue[i - StartIndex] = Value[i];
                if (scale && maxV > 0) ReturnValue[i - StartIndex] /= maxV;
            }
            return ReturnValue;
        }
    }
    #endregion

    #region AutoFocus_Z0_Finish
    /// <summary>
    /// Last step of the autofocus sequence; uses no instrument handle.
    /// </summary>
    public class AutoFocus_Z0_Finish
    {
        private ScriptEnvironment Env;
        
        private HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            // The helper is labelled SummaryGeneration rather than with a serial number.
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoFocus Test Z0: Finish.");
            Env.Report.WriteLine("-");

            // The static CloseSummary call runs first, then the instance generates the session
            // summary.
            HWTestLibSupport.CloseSummary();
            HTLS.GenerateSessionSummary();
        }
    }
    #endregion
}
