/*
 * Measures how closely the autofocus holds the slide surface during real scans, first in plain
 * focus mode and then, when the instrument enters it, in feed-forward mode. Run loads a slide
 * unless skipped, sets scan parameters and finds focus. SetupTrace, TraceScan and ExtractData then
 * capture one second of autofocus substate, positions and PSD error. ProcessData picks the first
 * four coast segments, reports maximum, RMS and 95th-percentile PSD error, and appends the trace
 * to xData. Because xData persists, the second pass is plotted beside the first and trimmed to the
 * same length.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.DataProcLib;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using AFTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.TraceChannels;
using AFModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.Modes;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoFocus_A6_ScanTracking
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;

        AutoFocusClass AF;
        DSPTraceClass DSPTrace;

        /// <summary>
        /// These hold the channels of the latest trace. ExtractData replaces them on every capture,
        /// and the PSD list holds error from the focus target.
        /// </summary>
        private List<double> m_ActualPSDPosition = new List<double>();
        /// <summary>
        /// Holds the autofocus substate of each sample as text; ProcessData looks for "Coast" in
        /// it.
        /// </summary>
        private List<string> m_FSMode = new List<string>();
        private List<double> m_ActualPosition = new List<double>();
        private List<double> m_CommandedPosition = new List<double>();
        private List<double> m_ComputedError = new List<double>();
        private string ScanPlotName = "AutoFocus_Tracking_Plot.txt";
        private string ScanPlotName2 = "AutoFocus_Tracking_Plot_FeedForward.txt";
        /// <summary>
        /// Holds one PSD series per ProcessData call, in call order: the focus-mode trace first,
        /// then the feed-forward one. It is never cleared, so later plots include earlier series.
        /// </summary>
        List<double[]> xData = new List<double[]>();

        bool CommentBlockOpen = false;
        private bool SkipFeedForward = false;

        HWTestLibSupport HTLS = null;
        string outputFolder = String.Empty;
        string DumpFile = String.Empty;

        bool SkipLoader = false;

        /// <summary>
        /// Both limits are in the PSD units and are multiplied by 1E6 for display. Max_spec (3.0
        /// um) applies to the maximum and 95th-percentile errors, and spec (1.0 um) to the RMS.
        /// </summary>
        double Max_spec = 3E-6;

        double spec = 1E-6;

		public AutoFocus_A6_ScanTracking()
												
		{
		}

        /// <summary>
        /// Must run before Run. It binds the instrument subsystems and the report helper, and sets
        /// SkipLoader the same way for each test level: Extension and ScannerOnly skip the loader.
        /// </summary>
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

            int testLevel = Env.TestLevel;

            switch (testLevel)
            {
                case (int)HWTestLibSupport.SystemTypes.Standard:
                    SkipLoader = false;
                    break;
                case (int)HWTestLibSupport.SystemTypes.Extension:
                    SkipLoader = true;
                    break;
                case (int)HWTestLibSupport.SystemTypes.ScannerOnly:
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

            HTLS.SetupReport(ref outputFolder, "AutoFocus", "Tracking Test", "AutoFocus Tracking Test");
            HTLS.ReportSectionHeader("AutoFocus Tracking Test");

            // DumpFile depends on outputFolder, which SetupReport has just filled through ref.
            DumpFile = outputFolder + "AF_ScanTrackingTest_Trace.txt";

            uint LoaderTimeOut = 10000;

            List<int> ArmResults = new List<int>();

            HTLS.OpenSummaryCommentBlock();
            CommentBlockOpen = true;

            try
            {
                Env.Report.Write("Load Scan Protocols...");

                SlotClass slideSlot = new SlotClass(1);
                slideSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-SmallCenter_5um");
                

                if (!SkipLoader)
                {
                    Env.Report.Write("Load Slide...");
                    Instr.LoadSlide(ArmResults, slideSlot, false, LoaderTimeOut);
                }

                Env.Report.Write("Set up FS, SS scan Params...");

                // Both stages take their scan parameters from the slot's protocol, because
                // TraceScan starts real scans with BeginScan.
                Instr.FastStage.SetScanParams(slideSlot);
                Instr.SlowStage.SetScanParams(slideSlot);

                Env.Report.Write("FindFocus...");

                Instr.FindFocus(ArmResults, slideSlot);

                // Failure is detected from the autofocus mode rather than a return code, and is
                // turned into an exception so the catch and finally blocks handle it.
                if (Instr.AutoFocus.Mode != AFModes.ModeFocus)
                {
                    Env.Report.WriteLine("FindFocus failed");
                    throw new Exception("FindFocus Failed");
                }

                Env.Report.WriteLine("Setup Trace...");
                SetupTrace();

                Env.Report.WriteLine("Scan and trace...");
                TraceScan();

                Env.Report.WriteLine("Extract trace result and plot...");
                ExtractData();

                Env.Report.WriteLine("Plot Tracking Error for four scan lines...");
                HTLS.WriteReportResult(String.Format(
                    "TrackingResult With ModeFocus:"));
                // This first ProcessData call fixes the length of every later xData series.
                ProcessData(ScanPlotName, true);

                Env.Report.WriteLine("FindFous...");

                // Focus is found again before FeedForward, because TraceScan left the autofocus in
                // Hold.
                Instr.FindFocus(ArmResults, slideSlot);

                if (Instr.AutoFocus.Mode != AFModes.ModeFocus)
                {
                    Env.Report.WriteLine("FindFocus failed");
                    throw new Exception("FindFocus Failed");
                }

                Env.Report.WriteLine("FeedForward...");

                Instr.FeedForward(ArmResults, slideSlot);

                // Either mode is accepted: staying in ModeFocus means feed-forward did not engage.
                // In that case the second scan is skipped, and only the focus-mode result is
                // reported.
                if (Instr.AutoFocus.Mode != AFModes.ModeFeedForward && 
                    Instr.AutoFocus.Mode != AFModes.ModeFocus)
                {
                    Env.Report.WriteLine("FeedForward failed");
                    throw new Exception("FeedFoward Failed");
                }

                if (Instr.AutoFocus.Mode == AFModes.ModeFocus)
                {
                    Env.Report.WriteLine("Skipped FeedForward");
                    SkipFeedForward = true;
                }

                if (!SkipFeedForward)
                {
                    Env.Report.WriteLine("Scan and trace...");
                    // The trace is reconfigured before the second scan.
                    SetupTrace();
                    TraceScan();

                    Env.Report.WriteLine("Extract trace result and plot...");
                    ExtractData();

                    HTLS.WriteReportResult(String.Format(""));

                    HTLS.WriteReportResult(String.Format(
                        "TrackingResult With ModeFeedForward:"));
                    ProcessData(ScanPlotName2, true);
                }
                
                if (!SkipLoader)
                {
                    Env.Report.Write("Eject Slide...");
                    Instr.EjectSlide(ArmResults, slideSlot, LoaderTimeOut);
                }

                // The result comes from HTLS.testPassed, not from the Pass/Fail strings written by
                // ProcessData.
                Env.ScriptResult = HTLS.testPassed ? HTLS.PASSED : HTLS.FAILED;
			}
			catch(Exception e)
			{
				Env.ScriptResult = HTLS.FAILED;
                string reportLine = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(reportLine);
				HTLS.ExceptionOccurred = true;
				// The exception is flagged on HTLS and rethrown. The finally block still closes
				// the summary block and the report.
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
        /// Scans the substate channel for coast segments. It only starts looking after the first
        /// non-coast sample, so a segment already in progress at trace start is ignored.
        /// </summary>
        private void ProcessData(String ScanPlot, bool DoPlot)
        {
            bool StartFind = false;
            int StartIndex = 0;
            int StopIndex = 0;
            int index = 0;

            List<double> PSDTemp = new List<double>();

            for (int i = 0; i < m_FSMode.Count; i++)
            {
                // Example with modes N N C C N C N C N C N: StartFind is set at 0 and StartIndex
                // becomes 2. Coast-to-non-coast transitions at 4, 6, 8 and 10 raise index to 4, so
                // StopIndex is 10. PSDTemp then holds |PSD| from samples 2, 3, 5, 7 and 9.
                if (!m_FSMode[i].Contains("Coast") && (!StartFind))
                    StartFind = true;

                //Find the coasting data
                if (StartFind && (m_FSMode[i].Contains("Coast")))
                    PSDTemp.Add(Math.Abs(m_ActualPSDPosition[i]));

                if (StartFind && (m_FSMode[i].Contains("Coast")) && (StartIndex==0))
                    StartIndex = i;
                else if ((StartIndex > 0) && (index < 4) && (!m_FSMode[i].Contains("Coast")) && (m_FSMode[i-1].Contains("Coast")))
                {
                    index++;
                    if (index >= 4)
                    {
                        StopIndex = i;
                        break;
                    }
                }
            }

            Env.Report.WriteLine(string.Format("StartIndex{0},StopIndex{1}",StartIndex, StopIndex));

            // PSDTemp holds absolute values, so Max is the largest PSD error magnitude in the four
            // coast segments.
            double Max =  Math.Max(Stats.Max(PSDTemp), -Stats.Min(PSDTemp));
            string reportLine = String.Format("Max_PSD_Error: {0:0.0} um  [<={1:0.0}] [{2}]",
                    Max * 1E6, Max_spec*1E6, Max < Max_spec ? "Pass" : "Fail");
            HTLS.WriteReportResult(reportLine);

            HTLS.WriteSummaryResult(reportLine);

            // RMS is taken about zero, so a steady focus offset counts in full.
            double SumSq = 0;
            foreach (double v in PSDTemp)
                SumSq += v * v;
            // If no coast sample was found, Count is 0 and RMS becomes NaN. NaN < spec is false,
            // so the line reads Fail.
            double RMS = Math.Sqrt(SumSq / PSDTemp.Count);
            reportLine = String.Format("RMS_PSD_Error: {0:0.0} um  [<={1:0.0}] [{2}]",
                    RMS * 1E6, spec * 1E6, RMS < spec ? "Pass" : "Fail");
            HTLS.WriteReportResult(reportLine);

            HTLS.WriteSummaryResult(reportLine);

            double Max95 = Stats.Percentile95(PSDTemp);
            reportLine = String.Format("Max_PSD_Error_95%: {0:0.0} um  [<={1:0.0}] [{2}]",
                    Max95 * 1E6, Max_spec * 1E6, Max95 < Max_spec ? "Pass" : "Fail");
            HTLS.WriteReportResult(reportLine);

            HTLS.WriteSummaryResult(reportLine);

            // On the second pass, StopIndex is reset so this series has the same length as the
            // first. Both series can then share one X axis.
            if (xData.Count > 0)
                StopIndex = StartIndex + xData[0].Length;

            Env.Report.WriteLine(string.Format("StartIndex{0},StopIndex{1}", StartIndex, StopIndex));
            // The stored series is the signed, target-offset PSD trace from StartIndex up to, but
            // not including, StopIndex. It includes non-coast samples between segments.
            xData.Add(List2Array(m_ActualPSDPosition, StartIndex, StopIndex, false));

            if (DoPlot)
            {
                String[] TitlePlot = { "Tracking Error with ModeFocus", "Tracking Error with ModeFeedForward", " ", " ", " " };
                // Every call plots all of xData against time built from the first series. The
                // feed-forward plot file therefore shows both curves, titled by the first two
                // TitlePlot entries.
                Stats.Plot(xData, GetX(xData[0]), outputFolder + "\\" + ScanPlot, "Time (ms)", "Tracking Error(m)", TitlePlot, false, false);
                HTLS.InsertLink(ScanPlot, "[Scanner AutoFocus - Tracking Plot]");
            }
        }

        /// <summary>
        /// Builds an axis with 0.08 time units per sample, labelled ms in the plot. A length of 4
        /// gives 0, 0.08, 0.16, 0.24.
        /// </summary>
        private double[] GetX(double[] Value)
        {
            double[] temp = new double[Value.Length];
            for (int i = 0; i < Value.Length; i++)
            {
                temp[i] = i*0.08;
            }
            return temp;
        }

        /// <summary>
        /// Re-applies the trace parameters and starts the slow and then the fast scan. After one
        /// second it traces for about one second, then holds the fast stage and autofocus and waits
        /// for the trace to finish. Finally it dumps the capture to file and clears the trace
        /// buffer.
        /// </summary>
        private void TraceScan()
        {
            DSPTrace.SetTraceParams();

            Env.Report.WriteLine("Begin FS SS scan...");
            Instr.SlowStage.BeginScan();
            Instr.FastStage.BeginScan();

            Env.Sleep(1000);

            Env.Report.WriteLine("Start Trace...");
            // Start trace
            DSPTrace.Start();

            Env.Sleep(1000);

            Env.Report.WriteLine("Stop Trace...");
            // Stop trace
            DSPTrace.Stop();

            Instr.FastStage.Hold();
            Instr.AutoFocus.Hold();

            WaitForTraceCompletion();

            // Dump traced data to file
            DSPTrace.Dump(DumpFile, true);

            DSPTrace.ClearTraceBuffer();
        }

        /// <summary>
        /// Reads the four traced channels and converts PSD position into error relative to
        /// PSDTargetPosition. For example, 5.2e-6 with a target of 5.0e-6 becomes 0.2e-6, shown as
        /// 0.2 um.
        /// </summary>
        private void ExtractData()
        {
            m_FSMode.Clear();
            m_ActualPosition.Clear();
            m_ActualPSDPosition.Clear();
            m_CommandedPosition.Clear();

            m_FSMode = DSPTrace.GetChannelAsString((int)AFTrace.TCSubState);
            m_ActualPosition = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPosition);
            m_ActualPSDPosition = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPSDPosition);
            m_CommandedPosition = DSPTrace.GetChannelAsDouble((int)AFTrace.TCCommandedPosition);

            m_ComputedError = SubtractArray(m_ActualPosition, m_CommandedPosition);
            OffsetSubtract(ref m_ActualPSDPosition, Instr.AutoFocus.AFFocusParams.PSDTargetPosition);

        }

        /// <summary>
        /// Subtracts element by element over the actual-position count. The commanded list must be
        /// at least as long, or indexing throws.
        /// </summary>
        private List<double> SubtractArray(List<double> m_ActualPosition, List<double> m_CommandedPosition)
        {
            List<double> ResultList = new List<double>();
            for (int iTemp = 0; iTemp < m_ActualPosition.Count; iTemp++)
            {
                ResultList.Add(m_ActualPosition[iTemp] - m_CommandedPosition[iTemp]);
            }
            return ResultList;
        }

        /// <summary>
        /// Edits the list in place, shifting every sample by the same offset.
        /// </summary>
        private void OffsetSubtract(ref List<double> Positions, double OffsetValue)
        {
            for (int iTemp = 0; iTemp < Positions.Count; iTemp++)
            {
                Positions[iTemp] = Positions[iTemp] - OffsetValue;
            }
        }

        /// <summary>
        /// Logs the trace mode on every one-second poll, and stops polling only when the trace
        /// reports ModeComplete.
        /// </summary>
        private void WaitForTraceCompletion()
        {
            while (true)
            {
                string OutputString = String.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(OutputString);
                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }

        /// <summary>
        /// Captures autofocus substate, PSD, actual and commanded position, with 25000 pre-trigger
        /// samples and no post-trigger samples.
        /// </summary>
        private void SetupTrace()
        {
            DSPTrace.Clear();
            DSPTrace.SetTraceChannel((int)AFTrace.TCSubState); //AF substate channel
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPSDPosition);
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)AFTrace.TCCommandedPosition);

            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 1;

            DSPTrace.SetTraceParams();

            int[] m_Channels = new int[] { (int)AFTrace.TCSubState, (int)AFTrace.TCCommandedPosition, (int)AFTrace.TCActualPosition, (int)AFTrace.TCActualPSDPosition };
            string[] m_ColNames = new string[] { "FSSubState", "CommandedPos", "ActualPos", "PSDPosition" };
        }

        /// <summary>
        /// Copies the list to an array. With scale set and a positive maximum, every value is
        /// divided by that maximum, so [1, 2, 4] becomes [0.25, 0.5, 1]. If the maximum is zero or
        /// negative, the values stay as they are.
        /// </summary>
        public double[] List2Array(List<double> Value, bool scale)
        {
            double Max = Stats.Max(Value);
            double[] temp = new double[Value.Count];
            for (int i = 0; i < Value.Count; i++)
            {
                 temp[i] = Value[i];
                 if ((scale) && (Max > 0))
                     temp[i] = temp[i] / Max;
            }
            return temp;
        }

        /// <summary>
        /// Copies the half-open range from StartIndex up to, but not including, StopIndex. Any
        /// scaling uses the maximum of the whole list, not of the slice.
        /// </summary>
        public double[] List2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
        {
            double Max = Stats.Max(Value);
            double[] temp = new double[StopIndex - StartIndex];
            for (int i = StartIndex; i < StopIndex; i++)
            {
                temp[i - StartIndex] = Value[i];
                if ((scale) && (Max > 0))
                    temp[i - StartIndex] = temp[i - StartIndex]/Max;
            }
            return temp;
        }

    }

}
