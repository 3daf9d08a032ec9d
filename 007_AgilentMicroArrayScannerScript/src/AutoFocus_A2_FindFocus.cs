/*
 * Checks the repeatability of autofocus find-focus. With a slide loaded, it finds focus at a 4 x 4
 * grid of stage positions and records the inverted PSD slope and a glass-thickness value at each
 * point. It then reports the standard deviations of both against limits. Afterward it reads the
 * newest FindFocus trace file in the trace folder and plots the PSD signals against actual
 * position, once over the full trace and once zoomed near the fitted region. The test level read
 * in Setup decides whether slide handling and the focus grid are skipped. ProcessOutputfile fills
 * the shared lists that PlotData draws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoFocus_A2_FindFocus
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private AutoFocusClass AF;
        private DSPTraceClass DSPTrace;
        private bool CommentBlockOpen;
        private HWTestLibSupport HTLS;
        private List<double> ActualPosition = new List<double>();
        private List<double> PSDLow = new List<double>();
        private List<double> PSDHigh = new List<double>();
        private List<double> PSDCombined = new List<double>();
        private List<double> FittedPSD = new List<double>();
        private List<double> FindFocusSlope = new List<double>();
        private List<double> GlassThickness = new List<double>();
        /// <summary>
        /// Column names looked up in the trace file. ProcessOutputfile maps positions 0 to 4 onto
        /// ActualPosition, PSDLow, PSDHigh, PSDCombined and FittedPSD, so the order must stay.
        /// </summary>
        private string[] TraceNames = new string[] { "ActualPos", "PSD-A", "PSD-B", "PSDCombined", "FittedSignal" };
        private string ScanPlotName = "AutoFocus_FindFocus_Plot.txt";
        private string ScanPlotName2 = "AutoFocus_FindFocus_Plot2.txt";
        /// <summary>
        /// Series buffer reused for both plots; PlotData clears it between them.
        /// </summary>
        private List<double[]> xData = new List<double[]>();
        /// <summary>
        /// Tab, the column separator of the trace file.
        /// </summary>
        private static char SPLITCHAR = (char)9;
        private bool SkipLoader = false;
        private bool SkipFindFocus = false;
        /// <summary>
        /// Slow- and fast-stage targets. The nested loop in Run visits all 16 pairs, and the
        /// failure message prints them as mm.
        /// </summary>
        private double[] SSPosition = new double[]{ 0.04, 0.05, 0.065, 0.07 };
        private double[] FSPosition = new double[]{ 0.015, 0.02, 0.025, 0.03 };

        /// <summary>
        /// Limit on the standard deviation of the inverted PSD slopes; a run passes only when the
        /// deviation is strictly below it.
        /// </summary>
        double spec = 2000; //PSD Units / meter 
        /// <summary>
        /// 200 um expressed in meters, compared against the standard deviation of the glass
        /// thickness.
        /// </summary>
        private double Glass_spec = 0.0002; //glass thickness spec: meter
        private string outputFolder = string.Empty;
        private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        private List<double> ConstantPositionData = new List<double>();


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

            // Level 1 runs everything, and level 2 skips slide load and eject. Level 3 also skips
            // the focus grid and only plots the newest trace file. Other levels run everything, as
            // level 1 does.
            switch (Env.TestLevel)
            {
                case 1:
                    SkipLoader = false;
                    SkipFindFocus = false;
                    break;
                case 2:
                    SkipLoader = true;
                    SkipFindFocus = false;
                    break;
                case 3:
                    SkipLoader = true;
                    SkipFindFocus = true;
                    break;
                default:
                    SkipLoader = false;
                    SkipLoader = false;
                    break;
            }


        }

        public void Run()
        {
            HTLS.SetupReport(ref outputFolder, "AutoFocus", "FindFocus Test", "AutoFocus FindFocus Test");
            HTLS.ReportSectionHeader("AutoFocus Findfocus Test");
            if (Env.TestLevel == 2 || Env.TestLevel == 3)
            {
                if (Env.TestLevel == 2)
                    HTLS.WriteReportResult("[Test level = 2: Skip load/eject slide]");
                else
                    HTLS.WriteReportResult("[Test level = 3: Show last successful FindFocus data plots only]");
                HTLS.WriteReportResult("");
            }

            // Timeout passed to LoadSlide and EjectSlide.
            uint timeoutMS = 10000;
            SlotClass source = new SlotClass(1);
            List<int> zone = new List<int>();

            // CommentBlockOpen tells the finally block to close the comment block. The early
            // returns below also pass through finally, so the block and the report are closed even
            // when the test stops early.
            HTLS.OpenSummaryCommentBlock();
            CommentBlockOpen = true;

            try
            {

                if (!SkipFindFocus)
                {
                    // Find-focus needs the red laser enabled; otherwise the test fails before any
                    // slide or stage moves.
                    if (Instr.RedLaser.Mode != UtilLib.Lexicon.Laser.RedLaser.Modes.ModeEnabled)
                    {
                        string msg = "Test failed: Red laser is not enabled.";
                        HTLS.WriteReportResult(msg);
                        Env.Report.WriteLine(msg);
                        Env.ScriptResult = "Fail";
                        return;
                    }

                    if (!SkipLoader)
                    {
                        Env.Report.Write("Load Slide...");
                        // A missing slide fails the test before LoadSlide is tried.
                        if (Instr.Cassette.IsSlidePresent(0) == false)
                        {
                            string msg = "Test failed: No slide in slot 1.";
                            HTLS.WriteReportResult(msg);
                            Env.Report.WriteLine(msg);
                            Env.ScriptResult = "Fail";
                            return;
                        }

                        // Any result other than Success stops the test with no statistics or
                        // plots.
                        if (Instr.LoadSlide(zone, source, false, timeoutMS) != UtilLib.Lexicon.Activity.ActivityResult.ResultCodes.Success)
                        {
                            string msg = "Test failed: LoadSlide function was unsuccessful.";
                            HTLS.WriteReportResult(msg);
                            Env.Report.WriteLine($"{msg} [Check the SysLog for details]");
                            Env.ScriptResult = "Fail";
                            return;
                        }
                    }

                    bool testFail = false;
                    Env.Report.WriteLine("Move to Position and FindFocus...");
                    // Slow stage in the outer loop, fast stage in the inner loop, giving 4 x 4 =
                    // 16 attempts. A failed point is logged and the grid continues.
                    for (int ss = 0; ss < SSPosition.Length; ss++)
                    {
                        for (int fs = 0; fs < FSPosition.Length; fs++)
                        {
                            if (!MoveToPositionFindFocus(FSPosition[fs], SSPosition[ss]))
                            {
                                string msg = $"Failed to find focus at target position: SS = {SSPosition[ss]:0.000}mm, FS = {FSPosition[fs]:0.000}mm";
                                Env.Report.WriteLine(msg);
                                testFail = true;
                            }
                            else
                            {
                                // The slope is stored inverted: a PSDSlope of 5E-4 becomes 2000,
                                // the figure compared with spec.
                                FindFocusSlope.Add(1 / Instr.AutoFocus.AFFocusParams.PSDSlope);
                                // Glass thickness in meters is the target position divided by
                                // GlassThicknessSlope, plus 1E-3. For example, 0.02 / 100 + 1E-3 =
                                // 0.0012 m, logged as 1200.0um.
                                GlassThickness.Add(Instr.AutoFocus.AFFocusParams.PSDTargetPosition / Instr.AutoFocus.GlassThicknessSlope + 1E-3);
                                Env.Report.WriteLine($"Slope: {1 / Instr.AutoFocus.AFFocusParams.PSDSlope:0.0}; GlassThickness: {(Instr.AutoFocus.AFFocusParams.PSDTargetPosition / Instr.AutoFocus.GlassThicknessSlope + 1E-3)*1E6:0.0}um");
                            }
                        }
                    }

                    // A single failed point skips both statistics; only the failure message goes
                    // to the report and summary.
                    if (testFail)
                    {
                        string msg = "Test failed: Find focus was unsuccessful.";
                        HTLS.WriteReportResult(msg);
                        HTLS.WriteSummaryResult(msg);
                        HTLS.WriteReportResult("");
                    }
                    else
                    {
                        HTLS.WriteReportResult($"Mean_PSD_Slope: {Stats.Mean(FindFocusSlope)} (PSD Units/m) ");
                        double stddev = Stats.StdDev(FindFocusSlope);
                        string msg = $"Stddev_PSD_Slope: {stddev:0.0}  [<={spec:0.0}] [{(stddev<spec?"Pass":"Fail")}]";
                        HTLS.WriteReportResult(msg);
                        HTLS.WriteSummaryResult(msg);
                        HTLS.WriteReportResult("");

                        HTLS.WriteReportResult($"Mean_Glass_Thickness: {Stats.Mean(GlassThickness)*1E6} um ");
                        stddev = Stats.StdDev(GlassThickness);
                        // Both the standard deviation and the limit are in meters and are shown in
                        // um through the 1E6 factor; pass again needs a strictly smaller value.
                        msg = $"Stddev_GlassThickness: {stddev * 1E6:0.0} um [<={Glass_spec*1E6:0.0}] [{(stddev < Glass_spec ? "Pass" : "Fail")}]";
                        HTLS.WriteReportResult(msg);
                        HTLS.WriteSummaryResult(msg);
                        HTLS.WriteReportResult("");
                     }



                    // The slide is ejected only when this run loaded it.
                    if (!SkipLoader)
                    {
                        Env.Report.Write("Eject Slide...");
                        Instr.EjectSlide(zone, source, timeoutMS);
                    }
                }

                // ProcessOutputfile overwrites dtDataFile with the chosen file's write time. This
                // step runs at every level, so level 3 plots the newest existing trace.
                DateTime dtDataFile = DateTime.Now;
                ProcessOutputfile(TraceNames, ref dtDataFile);
                PlotData(dtDataFile);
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
                if (CommentBlockOpen) HTLS.CloseSummaryCommentBlock();
                HTLS.CloseReport();

            }
        }

        /// <summary>
        /// Moves the fast stage, then the slow stage, holds autofocus and runs the focus search. It
        /// holds again whatever the result, then returns that result.
        /// </summary>
        private bool MoveToPositionFindFocus(double FSPos, double SSPos)
        {
            Instr.FastStage.Move(FSPos);
            Instr.SlowStage.Move(SSPos);
            Instr.AutoFocus.Hold();

            bool msg = Instr.GoToFocusCurrentLocation(10000);
            Instr.AutoFocus.Hold();

            return msg;
        }

        public void ProcessOutputfile(string[] RequiredColumns, ref DateTime dtLatestData)
        {
            ActualPosition.Clear();
            PSDLow.Clear();
            PSDHigh.Clear();
            PSDCombined.Clear();
            FittedPSD.Clear();

            TextReader tr = null;
            string InputFile = Globals.TraceDataDir + "\\FindFocus.txt";

            // find latest findfocus trace file
            string[] fileArray = Directory.GetFiles(Globals.TraceDataDir, "FindFocus*_withCombined.txt");
            DateTime dtLatest;
            // Finding no matching file throws before the inner try, so the catch in Run marks the
            // test failed.
            if (fileArray.Length == 0)  
            {
                InputFile = "";
                throw new Exception("Cannot find findfocus trace file.", null);
            }
            else
            {
                // Picks the file with the latest last-write time. On a tie the earlier-listed file
                // keeps the slot, because the comparison is strict.
                dtLatest = File.GetLastWriteTime(fileArray[0]);
                InputFile = fileArray[0];
                for (int i = 0; i < fileArray.Length; i++)
                {
                    DateTime dt = File.GetLastWriteTime(fileArray[i]);
                    if (dt > dtLatest)
                    {
                        dtLatest = dt;
                        InputFile = fileArray[i];
                    }
                }
            }

            try
            {
                Env.Report.WriteLine($"{InputFile} [FindFocus function execution time around {dtLatest.ToString("yyyy-MM-dd HH:mm:ss")}]");
                // The file's time is handed back before reading, so PlotData can state when the
                // data was produced.
                dtLatestData = dtLatest;
                tr = new StreamReader(InputFile);

                string[] header = tr.ReadLine().Split(new char[] { SPLITCHAR });
                int row = 1;


                // Peek returns -1 at end of file, which ends the loop.
                while (tr.Peek() > 0)
                {
                    row++;
                    string[] arrLine = tr.ReadLine().Split(new char[] { SPLITCHAR });

                    for (int i = 0; i < arrLine.Length; i++)
                    {
                        // Columns are matched by header name, so their order in the file doesn't
                        // matter. An unparsable value is logged and stored as 0, so each matched
                        // list keeps one entry per row.
                        if (header[i] == RequiredColumns[0])
                        {
                            double output;
                            if (double.TryParse(arrLine[i], out output))
                            {
                                ActualPosition.Add(output);
                            }
                            else
                            {
                                string msg = $"Failed to get {RequiredColumns[0]} at row {row}";
                                Env.Report.WriteLine(msg);
                                ActualPosition.Add(0);
                            }
                        }
                        if (header[i] == RequiredColumns[1])
                        {
                            double output;
                            if (double.TryParse(arrLine[i], out output))
                            {
                                PSDLow.Add(output);
                            }
                            else
                            {
                                string msg = $"Failed to get {RequiredColumns[1]} at row {row}";
                                Env.Report.WriteLine(msg);
                                PSDLow.Add(0);
                            }
                        }
                        if (header[i] == RequiredColumns[2])
                        {
                            double output;
                            if (double.TryParse(arrLine[i], out output))
                            {
                                PSDHigh.Add(output);
                            }
                            else
                            {
                                string msg = $"Failed to get {RequiredColumns[2]} at row {row}";
                                Env.Report.WriteLine(msg);
                                PSDHigh.Add(0);
                            }
                        }
                        if (header[i] == RequiredColumns[3])
                        {
                            double output;
                            if (double.TryParse(arrLine[i], out output))
                            {
                                PSDCombined.Add(output);
                            }
                            else
                            {
                                string msg = $"Failed to get {RequiredColumns[3]} at row {row}";
                                Env.Report.WriteLine(msg);
                                PSDCombined.Add(0);
                            }
                        }
                        if (header[i] == RequiredColumns[4])
                        {
                            double output;
                            if (double.TryParse(arrLine[i], out output))
                            {
                                FittedPSD.Add(output);
                            }
                            else
                            {
                                string msg = $"Failed to get {RequiredColumns[4]} at row {row}";
                                Env.Report.WriteLine(msg);
                                FittedPSD.Add(0);
                            }
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                // Read errors are logged but not rethrown. The lists keep the rows read before the
                // error, and the finally block closes the reader.
                Env.Report.WriteLine(e.Message);
            }
            finally
            {
                if (tr != null)
                {
                    tr.Close();
                }
            }
        }

        public void PlotData(DateTime dtDataFileProcessed)
        {
            HTLS.WriteReportResult($"Last Successful FindFocus Plots");
            HTLS.WriteReportResult($"[Note: Function executed arround {dtDataFileProcessed.ToString("G")}, may not be from this script run]");
            HTLS.WriteReportResult("");
            // The first plot covers the whole trace. The combined and fitted signals are unscaled,
            // while PSD-A and PSD-B are each divided by their own maximum.
            xData.Add(List2Array(PSDCombined,false));
            xData.Add(List2Array(FittedPSD, false));
            xData.Add(List2Array(PSDLow, true));
            xData.Add(List2Array(PSDHigh, true));

            string[] legend = new string[] { "Combined PSD Signal", "Fitted PSD Signal", "PSD-A", "PSD-B", " " };
            Stats.Plot(xData, List2Array(ActualPosition, false), outputFolder + "\\" + ScanPlotName, "AutoFocus Actual Position (m)", "Scaled PSD Signals", legend, false, false);
            HTLS.InsertLink(ScanPlotName, "[Scanner AutoFocus - FindFocus Plot]");

            xData.Clear();

            int startVertex = 0;
            int endVertex=0;
            // Finds the first run of nonzero fitted values. startVertex is its first index and
            // endVertex its last, and the loop stops at the first zero after the run.
            for (int i = 0; i < FittedPSD.Count; i++)
            {
                if (FittedPSD[i] != 0)
                {
                    if (startVertex == 0)  startVertex = i;
                    endVertex = i;
                }
                else
                {
                    if (endVertex > 0) break;
                }
            }

            // Centre of the fitted region: nonzero values from index 100 to 300 give 200.
            int midVertex = (startVertex + endVertex) / 2;

            // The window spans 50 um (50E-6 m) of actual position on each side of the centre. It
            // reaches back to the first sample below that band and forward to the first sample
            // above it. Without such a sample, the window runs to index 0 or to the end.
            startVertex = 0;
            for (int i = midVertex; i >=0 ; i--)
            {
                if (ActualPosition[i] < ActualPosition[midVertex]-50E-6)
                {
                    startVertex = i;
                    break;
                }
            }
            endVertex = ActualPosition.Count;
            for (int i = midVertex; i < ActualPosition.Count; i++)
            {
                if (ActualPosition[i] > ActualPosition[midVertex]+50E-6)
                {
                    endVertex = i;
                    break;
                }
            }

            HTLS.WriteReportResult($"");
            // The end index is exclusive in List2Array, so the sample just past the upper edge is
            // left out.
            xData.Add(List2Array(PSDCombined, startVertex, endVertex, false));
            xData.Add(List2Array(FittedPSD, startVertex, endVertex, false));
            xData.Add(List2Array(PSDLow, startVertex, endVertex, true));
            xData.Add(List2Array(PSDHigh, startVertex, endVertex, true));
            Stats.Plot(xData, List2Array(ActualPosition, startVertex, endVertex, false), outputFolder + "\\" + ScanPlotName2, "AutoFocus Actual Position (m)", "Scaled PSD Signals", legend, false, false);
            HTLS.InsertLink(ScanPlotName2, "[Scanner AutoFocus - FindFocus Plot(Near back surface)]");
        }

        public double[] List2Array(List<double>  Value, bool scale)
        {
            // Divides by the list maximum only when scale is set and the maximum is positive;
            // otherwise values are copied unchanged.
            double maxVal = Stats.Max(Value);
            double[] outArray = new double[Value.Count];
            for (int i = 0; i < Value.Count; i++)
            {
                outArray[i] = Value[i];
                if (scale && maxVal > 0) outArray[i] = outArray[i] / maxVal;
            }
            return (outArray);
        }
        public double[] List2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
        {
            // The maximum is taken over the whole list, not just the range, so the zoomed plot
            // keeps the scaling of the full plot. The range runs from StartIndex inclusive to
            // StopIndex exclusive.
            double maxVal = Stats.Max(Value);
            double[] outArray = new double[StopIndex-StartIndex];
            for (int i = StartIndex; i < StopIndex; i++)
            {
                outArray[i-StartIndex] = Value[i];
                if (scale && maxVal > 0) outArray[i - StartIndex] = outArray[i - StartIndex] / maxVal;
            }
            return (outArray);
        }
    }
}
