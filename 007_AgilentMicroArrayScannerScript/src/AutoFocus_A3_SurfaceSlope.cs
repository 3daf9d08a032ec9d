/*
 * Measures how far the slide surface tilts under the autofocus while the stages sweep, and reports
 * pass/fail against a slope limit. Run loads a slide (unless the test level skips the loader),
 * finds focus and configures the DSP trace once. It then sweeps the fast stage at three slow-stage
 * positions and the slow stage at four fast-stage positions, tracing stage and autofocus positions
 * for each sweep. ProcessFSData and ProcessSSData fit a line to each trace and report its slope,
 * and ProcessCombinedData merges the two worst slopes into one plane tilt. All of them share the
 * trace buffers and the slope and intercept fields.
 */
using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

using Agilent.MicroArrayScanner.UtilLib;

using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using FSTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.TraceChannels;
using SSTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage.TraceChannels;
using AFTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.TraceChannels;
using ActivityResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ActivityResult;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoFocus_A3_SurfaceSlope
    {
        // Protocol Lexicons reference.
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;

        AutoFocusClass AF;
        FastStageClass FS;
        SlowStageClass SS;
        DSPTraceClass DSPTrace;

        HWTestLibSupport HTLS = null;

        string outputFolder = String.Empty;
        string DumpFile = String.Empty;

        /// <summary>
        /// Each slow-stage sweep runs from SSStartPos to SSEndPos. This is wider than the
        /// SSAnalysisStart..SSAnalysisEnd window, so the trace covers the whole window with a
        /// margin at both ends.
        /// </summary>
        double SSStartPos = 0.036;
        double SSEndPos = 0.1;



        /// <summary>
        /// Each fast-stage sweep runs from 0.012 to 0.033, which brackets the 0.015..0.030 analysis
        /// window.
        /// </summary>
        double FSStartPos = 0.012;
        double FSEndPos = 0.033;

        /// <summary>
        /// These analysis windows select which samples ProcessFSData and ProcessSSData fit.
        /// ProcessCombinedData also uses their widths as the sides of the surface patch.
        /// </summary>
        double SSAnalysisStart = 0.04;
        double SSAnalysisEnd = 0.095;

        double FSAnalysisStart = 0.015;
        double FSAnalysisEnd = 0.03;

        /// <summary>
        /// The fast-stage sweep is repeated at each SSPosition and the slow-stage sweep at each
        /// FSPosition. Every entry lies inside the matching analysis window, and the end entries
        /// sit on its edges.
        /// </summary>
        double[] SSPosition = new double[]{0.040,0.0650,0.095};
        double[] FSPosition = new double[]{0.015,0.020,0.025,0.030};

        /// <summary>
        /// Each ProcessFSData or ProcessSSData call replaces these with the channels of the latest
        /// trace.
        /// </summary>
        List<double> FSPos = new List<double>();
        List<double> SSPos = new List<double>();
        List<double> AFPos = new List<double>();
        List<double> PSDPos = new List<double>();

        bool SkipLoader = false;

        /// <summary>
        /// Whichever processing method ran last has overwritten these, ProcessCombinedData
        /// included. Read them only right after the call that set them.
        /// </summary>
        double slope;
        double intercept;

        List<double> FSSlope = new List<double>();
        List<double> SSSlope = new List<double>();

        #region Define variables for report file
        /// <summary>
        /// Set once the summary comment block is opened, so the finally block in Run closes only a
        /// block that exists.
        /// </summary>
        bool CommentBlockOpen = false;
        #endregion

		public AutoFocus_A3_SurfaceSlope()
		{
		}

        /// <summary>
        /// Must run before Run, because Run uses every reference bound here. Builds the report
        /// helper from the instrument's serial number, make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            AF = Instr.AutoFocus;
            FS = Instr.FastStage;
            SS = Instr.SlowStage;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            int testLevel = Env.TestLevel;

            // Extension and ScannerOnly levels skip slide loading and ejecting. Standard and any
            // unlisted level use the loader.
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
            Env.Report.WriteLine("- AutoFocus Test A3: Autofocus Surface Slope Test.");
            Env.Report.WriteLine("-");

            // SetupReport fills outputFolder through ref, so DumpFile can only be built after this
            // call.
            HTLS.SetupReport(ref outputFolder, "AutoFocus", "Surface Slope Test", "AutoFocus Surface Slope Test");
            HTLS.ReportSectionHeader("AutoFocus Surface Slope Test");

            DumpFile = outputFolder + "AF_SurfaceSlopeTest_Trace.txt";

            uint LoaderTimeOut = 10000;


            List<int> ArmResults = new List<int>();

            HTLS.OpenSummaryCommentBlock();
            CommentBlockOpen = true;

            // The early returns below still pass through the finally block, so the report is
            // closed on every exit path.
            try
            {
                Env.Report.Write("Load Scan Protocols...");

                SlotClass slideSlot = new SlotClass(1);
                slideSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-SmallCenter_5um");


                // With the loader skipped, a slide must already be in place, because nothing here
                // checks for one.
                if (!SkipLoader)
                {
                    // Load Slide
                    Env.Report.Write("Load Slide...");

                    // Make sure a slide is present
                    if (!Instr.Cassette.IsSlidePresent(0))
                    {
                        string SlideError = "Test failed: No slide in slot 1.";
                        HTLS.WriteReportResult(SlideError);
                        Env.Report.WriteLine(SlideError);
                        Env.ScriptResult = HTLS.FAILED;
                        return;
                    }

                    // Generate an error if the load is unsuccessful
                    if (Instr.LoadSlide(ArmResults, slideSlot, false, LoaderTimeOut) != ActivityResult.ResultCodes.Success)
                    {
                        string LoadSlideError = "Test failed: LoadSlide function was unsuccessful.";
                        HTLS.WriteReportResult(LoadSlideError);
                        Env.Report.WriteLine(string.Format("{0} [Check the SysLog for details]", LoadSlideError));
                        Env.ScriptResult = HTLS.FAILED;
                        return;
                    }
                }
                //turn on find focus
                Instr.SAP.DoFindFocus = true;

                // The fast stage takes its scan parameters from the slot's protocol before
                // FindFocus and before any sweep.
                FS.SetScanParams(slideSlot);

                // A FindFocus failure ejects the loaded slide before returning, so the slide is
                // not left in the instrument.
                if (Instr.FindFocus(ArmResults, slideSlot) != ActivityResult.ResultCodes.Success)
                {
                    string FindFocusError = "Test failed: FindFocus function was unsuccessful.";
                    HTLS.WriteReportResult(FindFocusError);
                    Env.Report.WriteLine(string.Format("{0} [Check the SysLog for details]", FindFocusError));
                    if (!SkipLoader)
                    {
                        Env.Report.Write("Eject Slide...");
                        Instr.EjectSlide(ArmResults, slideSlot, LoaderTimeOut);
                    }
                    Env.ScriptResult = HTLS.FAILED;
                    return;
                }

                // The trace is configured once here, and every sweep in both loops reuses the same
                // channels and parameters.
                SetupTrace();

                #region Find Fast Stage Direction Slope
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Fast Stage direction slope (Tip).....");
                Env.Report.WriteLine("-");

                HTLS.WriteReportResult(String.Format(
                    "Fast Stage Direction Slop (Tip):"));

                // For each slow-stage position, the fast stage is parked, the slow stage is moved,
                // and the fast stage goes to its start. Only the run from FSStartPos to FSEndPos
                // is then traced, so the trace holds a single fast-stage sweep.
                for (int iTemp = 0; iTemp < SSPosition.Length; iTemp ++)
                {
                    FS.Move(0.020);

                    SS.Move(SSPosition[iTemp]);

                    FS.Move(FSStartPos);
                    
                    DSPTrace.Start();

                    FS.Move(FSEndPos);
                    
                    DSPTrace.Stop();

                    WaitForTraceCompletion();

                    // Dump traced data to file
                    DSPTrace.Dump(DumpFile, false);

                    // Only the magnitude is kept, so tilts in either direction are compared
                    // against the same limit.
                    FSSlope.Add(Math.Abs(ProcessFSData(SSPosition[iTemp])));
                }

                double Max_FS_Slope = Stats.Max(FSSlope);

                // The slope is compared unscaled. It is multiplied by 1000 only for display, so
                // this limit shows as 3.5 mrad.
                double SlopeSpec = 3.5E-3;

                // The comparison is strict, so a slope exactly at the limit reads Fail. This text
                // is informational; the script result comes from HTLS.testPassed at the end.
                string reportLine = String.Format("Max_FS_Slope: {0:0.0} mrad [<={1:0.0}] [{2}]",
                    Max_FS_Slope * 1000,SlopeSpec*1000, Max_FS_Slope < SlopeSpec ? "Pass" : "Fail");
                HTLS.WriteReportResult(reportLine);

                HTLS.WriteSummaryResult(reportLine);
                #endregion

                #region Find Slow Stage Direction Slope

                HTLS.WriteReportResult(String.Format(""));

                HTLS.WriteReportResult(String.Format(
                    "Slow Stage Direction Slop (Tip):"));
                // This mirrors the fast-stage loop with the roles swapped: the fast stage is fixed
                // at each FSPosition and the slow stage is traced from SSStartPos to SSEndPos.
                for (int iTemp = 0; iTemp < FSPosition.Length; iTemp ++)
                {
                    FS.Move(0.020);
                    SS.Move(SSStartPos);

                    FS.Move(FSPosition[iTemp]);

                    DSPTrace.Start();

                    SS.Move(SSEndPos);

                    DSPTrace.Stop();

                    WaitForTraceCompletion();

                    // Dump traced data to file
                    DSPTrace.Dump(DumpFile, false);

                    SSSlope.Add(Math.Abs(ProcessSSData(FSPosition[iTemp])));
                }

                //hold af
                AF.Hold();

                // The slow-stage result is the worst of the four absolute slopes, judged by the
                // same SlopeSpec and strict comparison.
                double Max_SS_Slope = Stats.Max(SSSlope);

                reportLine = String.Format("Max_SS_Slope: {0:0.0} mrad [<={1:0.0}] [{2}]",
                    Max_SS_Slope * 1000, SlopeSpec*1000, (Max_SS_Slope < SlopeSpec) ? "Pass" : "Fail");
                HTLS.WriteReportResult(reportLine);

                HTLS.WriteSummaryResult(reportLine);

                #endregion

                // Combines the two worst-case slopes into the tilt of one plane. For small angles
                // this is about sqrt(a²+b²), so two slopes of 2 mrad give roughly 2.8 mrad.
                double Max_Slope = ProcessCombinedData(Max_FS_Slope, Max_SS_Slope);
                reportLine = String.Format("Max_Combined_Slope: {0:0.0} mrad [<={1:0.0}] [{2}]",
                    Max_Slope * 1000, SlopeSpec * 1000, Max_Slope < SlopeSpec ? "Pass" : "Fail");
                HTLS.WriteReportResult(reportLine);

                HTLS.WriteSummaryResult(reportLine);

                if (!SkipLoader)
                {
                    Env.Report.Write("Eject Slide...");
                    Instr.EjectSlide(ArmResults, slideSlot, LoaderTimeOut);
                }
                // The pass/fail strings above do not set the result themselves. The outcome is
                // read from the HTLS.testPassed flag.
                Env.ScriptResult = HTLS.testPassed ? HTLS.PASSED : HTLS.FAILED;
            }
            catch (Exception e)
            {
                // The failure is recorded and flagged on HTLS, and then the exception is rethrown
                // so the caller still sees it.
                Env.ScriptResult = HTLS.FAILED;
                string reportLine = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(reportLine);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // Runs on success, on an early return and on an exception, so the summary block
                // and the report are always closed.
                if (CommentBlockOpen)
                {
                    HTLS.CloseSummaryCommentBlock();
                }

                HTLS.CloseReport();

            }
        }

        /// <summary>
        /// Takes the last trace as one fast-stage sweep. It fits autofocus position against
        /// fast-stage position inside the FS analysis window, reports the slope with the slow-stage
        /// position SS, and returns the signed slope.
        /// </summary>
        public double ProcessFSData(double SS)
        {
            int StartIndex = 0;
            int StopIndex = 0;

            FSPos.Clear();
            SSPos.Clear();
            AFPos.Clear();
            PSDPos.Clear();

            FSPos = DSPTrace.GetChannelAsDouble((int)FSTrace.TCActualPosition);
            SSPos = DSPTrace.GetChannelAsDouble((int)SSTrace.TCActualPosition);
            AFPos = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPosition);
            PSDPos = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPSDPosition);

            // For a rising sweep, StartIndex ends on the last sample below FSAnalysisStart and
            // StopIndex on the last sample inside the window. With samples 0.0149, 0.0151, …,
            // 0.0300, 0.0301, StartIndex points at 0.0149 and StopIndex at 0.0300, so the fit
            // includes one sample just before the window.
            for (int i = 0; i < FSPos.Count; i++)
            {
                if (FSPos[i] < FSAnalysisStart)
                {
                    StartIndex = i;
                }
                else
                {
                    if (FSPos[i] <= FSAnalysisEnd)
                    {
                        StopIndex = i;
                    }
                }
            }

            // The + 1 makes the copy inclusive of both StartIndex and StopIndex.
            double[] temp1 = new double[StopIndex - StartIndex + 1];
            double[] temp2 = new double[StopIndex - StartIndex + 1];

            FSPos.CopyTo(StartIndex, temp2, 0, StopIndex - StartIndex + 1);
            AFPos.CopyTo(StartIndex, temp1, 0, StopIndex - StartIndex + 1);

            // The fast-stage positions are passed as the first array and the autofocus positions
            // as the second. The intercept comes back through the shared field.
            slope = Stats.SlopeAndIntercept(temp2, temp1, ref intercept);

            string reportLine = string.Format("Surface Slope at SS position {0:0.000} is:  {1:0.00}  mrad",
                SS, slope * 1000);

            Env.Report.WriteLine(reportLine);
            HTLS.WriteReportResult(reportLine);

            return slope;
        }

        /// <summary>
        /// Same procedure as ProcessFSData, but the window is chosen on slow-stage position and the
        /// fit is autofocus position against slow-stage position. FS is used only in the report
        /// line.
        /// </summary>
        public double ProcessSSData(double FS)
        {
            int StartIndex = 0;
            int StopIndex = 0;

            FSPos.Clear();
            SSPos.Clear();
            AFPos.Clear();
            PSDPos.Clear();

            FSPos = DSPTrace.GetChannelAsDouble((int)FSTrace.TCActualPosition);
            SSPos = DSPTrace.GetChannelAsDouble((int)SSTrace.TCActualPosition);
            AFPos = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPosition);
            PSDPos = DSPTrace.GetChannelAsDouble((int)AFTrace.TCActualPSDPosition);

            // Uses the same index rule as the fast-stage window: StartIndex is the last sample
            // below SSAnalysisStart and StopIndex the last sample at or below SSAnalysisEnd, both
            // assuming a rising sweep.
            for (int i = 0; i < SSPos.Count; i++)
            {
                if (SSPos[i] < SSAnalysisStart)
                {
                    StartIndex = i;
                }
                else
                {
                    if (SSPos[i] <= SSAnalysisEnd)
                    {
                        StopIndex = i;
                    }
                }
            }

            double[] temp1 = new double[StopIndex - StartIndex + 1];
            double[] temp2 = new double[StopIndex - StartIndex + 1];

            SSPos.CopyTo(StartIndex, temp2, 0, StopIndex - StartIndex + 1);
            AFPos.CopyTo(StartIndex, temp1, 0, StopIndex - StartIndex + 1);

            slope = Stats.SlopeAndIntercept(temp2, temp1, ref intercept);

            string reportLine = string.Format("Surface Slope at FS position{0:0.000} is:  {1:0.00} mrad",
                FS, slope*1000);
            Env.Report.WriteLine(reportLine);
            HTLS.WriteReportResult(reportLine);

            return slope;

        }

        /// <summary>
        /// Builds a rectangle spanning both analysis windows and raises its edges by each worst
        /// slope. It returns the angle between that plane's normal and vertical, and also stores it
        /// in the shared slope field.
        /// </summary>
        public double ProcessCombinedData(double Max_FS_Slope, double Max_SS_Slope)
        {
            double deltaX = SSAnalysisEnd - SSAnalysisStart;
            double deltaY = FSAnalysisEnd - FSAnalysisStart;

            // These are the height changes across each window: deltaX (0.055) is along the slow
            // stage and deltaY (0.015) along the fast stage.
            double temp1 = Math.Abs(Math.Tan(Max_SS_Slope)) * deltaX;
            double temp2 = Math.Abs(Math.Tan(Max_FS_Slope)) * deltaY;

            double temp3 = (deltaX * (deltaY));

            // temp is the length of the cross product of the two edge vectors (deltaX, 0, temp1)
            // and (0, deltaY, temp2). The acos of its vertical part over its length is the plane's
            // tilt, which is 0 when both slopes are 0.
            double temp = Math.Sqrt((Math.Pow(deltaY*temp1,2) + Math.Pow(deltaX*temp2,2) + Math.Pow(deltaX*deltaY,2)));

            slope = Math.Acos(temp3/temp);

            string reportLine = String.Format("Maximum Combined Surface Slope is:  {0:0.00} mrad", slope*1000);
            Env.Report.WriteLine(reportLine);
            HTLS.WriteReportResult(reportLine);

            return slope;
        }

        /// <summary>
        /// Clears any previous trace setup, then selects timestamp, both stage positions, autofocus
        /// position and PSD position. It uses 400000 pre-trigger samples and no post-trigger, so
        /// the whole capture comes from the window between Start and Stop.
        /// </summary>
        public void SetupTrace()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Setup Trace......");
            Env.Report.WriteLine("-");

            DSPTrace.Clear();

            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp); //Latency ID
            DSPTrace.SetTraceChannel((int)SSTrace.TCActualPosition);       //SS Position
            DSPTrace.SetTraceChannel((int)FSTrace.TCActualPosition);       //FS Position
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPosition);       //AF position
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPSDPosition);       //PSD position

            DSPTrace.DSPTraceParams.PreTriggerSize = 400000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 10;

            DSPTrace.SetTraceParams();

            // The dump column order is not the SetTraceChannel order: PSD comes before AF here,
            // and the column names follow this array.
            int[] m_Channels = new int[] { (int)DSPTraceNS.TraceChannels.TCTimeStamp, (int)SSTrace.TCActualPosition, (int)FSTrace.TCActualPosition, (int)AFTrace.TCActualPSDPosition, (int)AFTrace.TCActualPosition };
            string[] m_ColNames = new string[] { "TimeStamp", "SS", "FS", "PSD", "AF" };
            DSPTrace.SetDumpFileMap(m_Channels, m_ColNames);

            Env.Report.WriteLine("-");
        }

        /// <summary>
        /// Polls once per second with no timeout, and returns only when the trace reports
        /// ModeComplete.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (true)
            {
                if (DSPTrace.Mode == DSPTraceNS.TraceModes.ModeComplete)
                {
                    break;
                }
                Env.Sleep(1000);
            }
        }

    }
}
