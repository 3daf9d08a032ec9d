/*
 * Measures how steady the autofocus actual position stays in constant-current mode after homing,
 * and passes when its standard deviation is below 1 um. Run opens a report and configures a
 * five-channel DSP trace. AcquireData then homes the axis, switches to constant mode, records the
 * trace and dumps it to a tab-delimited file. ProcessData reloads that file and keeps the
 * actual-position samples inside stretches where the mode channel reads constant. It accumulates
 * them in ConstantPositionData, reports their statistics and links the data file. The PID integral
 * gains are replaced for the measurement and restored afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using AFTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.TraceChannels;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoFocus_A1_Homing
    {
        protected ScannerLexicon    m_Lex = ScannerLexicon.Instance;
        private ScriptEnvironment   Env = null;
        private ScannerMgrClass     ScannerMgr = null;
        private Instrument          Instr = null;
        private AutoFocusClass      AF = null;
        private DSPTraceClass       DSPTrace = null;
        private HWTestLibSupport    HTLS;

        private string outputFolder = string.Empty;
        private string DumpFile = string.Empty;
        private double OldKi;
        private double OldKiLimit;
        private Dictionary<String, List<double>> DoubleData = new Dictionary<string, List<double>>();
        private Dictionary<String, List<string>> TxtData = new Dictionary<string, List<string>>();
        private List<double> ConstantPositionData = new List<double>();

        /// <summary>
        /// Pass limit in meters for the standard deviation, set by SetTestParams; 1E-6 m is 1 um.
        /// </summary>
        private double AutoFocusLimit;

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

        private void SetTestParams()
        {
            // homing repeatability check, limit set to 1um
            AutoFocusLimit = 1E-6;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoFocus Test A1: Homing Test.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "AutoFocus", "Homing Test", "AutoFocus Homing Test");
            HTLS.ReportSectionHeader("AutoFocus Homing Test");

            SetTestParams();

            DSPTrace.Clear();
            DSPTrace.SetTraceChannel((int)DSPTraceNS.TraceChannels.TCTimeStamp);
            DSPTrace.SetTraceChannel((int)AFTrace.TCMode);
            DSPTrace.SetTraceChannel((int)AFTrace.TCCommandedPosition);
            DSPTrace.SetTraceChannel((int)AFTrace.TCActualPosition);
            DSPTrace.SetTraceChannel((int)AFTrace.TCPositionError);
            // The capture is all pre-trigger: 25000 samples before the trigger and none after it.
            DSPTrace.DSPTraceParams.PreTriggerSize = 25000;
            DSPTrace.DSPTraceParams.PostTriggerSize = 0;
            DSPTrace.DSPTraceParams.TraceRate = 1;
            DSPTrace.SetTraceParams();

            // This order must match traceNames. ProcessConstantRegion reads the mode as
            // traceNames[1] and the position as traceNames[3].
            int[] channels = new int[] {(int)DSPTraceNS.TraceChannels.TCTimeStamp, 
                                                        (int)AFTrace.TCMode,
                                                        (int)AFTrace.TCCommandedPosition,
                                                        (int)AFTrace.TCActualPosition,
                                                        (int)AFTrace.TCPositionError};
            string[] traceNames = new string[] { "TimeStamp", "Mode", "CommandedPos", "ActualPos", "PositionError" };


            try
            {
                DSPTrace.SetDumpFileMap(channels, traceNames);
                // outputFolder is joined here without a separator, so it relies on SetupReport
                // returning a folder that already ends in one.
                DumpFile = outputFolder + "AF_HomingTest_Trace.txt";

                Env.Report.WriteLine("Running homing test...");
                HTLS.OpenSummaryCommentBlock();

                AcquireData();
                ProcessData(DumpFile, traceNames);


                HTLS.CloseSummaryCommentBlock();
                // The verdict comes from the support object's testPassed flag, not from the
                // Pass/Fail text that PresentStats writes.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";

            }
            catch (Exception e)
            {
                // Marks the failure and rethrows; the finally block still closes the report.
                Env.ScriptResult = "Fail";
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        private void AcquireData()
        {
            // The gains are swapped before any motion and are restored only at the end, after the
            // dump.
            SetAfParams();

            // The axis homes from an uninitialized state, then drops out again and switches to
            // constant-current mode for the measurement.
            AF.Uninitialize();
            AF.Home();
            AF.Uninitialize();
            AF.Constant();

            Env.Report.WriteLine("30 second delay while current ramps up.");
            Env.Sleep(30000);
            // The recording spans the end of constant mode. The Uninitialize between Start and
            // Stop makes the mode channel leave .ModeConstant, and ProcessConstantRegion uses that
            // change to close the region.
            DSPTrace.Start();
            AF.Uninitialize();
            DSPTrace.Stop();

            WaitForTraceCompletion();

            // The dump file is written before the buffer is cleared. ProcessData reads this file,
            // not the buffer.
            DSPTrace.Dump(DumpFile, true);
            DSPTrace.ClearTraceBuffer();
            RestoreAfParams();
        }

        public void ProcessData(string DumpFile, string[] TraceNames)
        {
                // Order matters here. LoadData fills DoubleData and TxtData, which
                // ProcessConstantRegion then reads, and the .txt file is converted to .csv last.
                LoadData(DumpFile);
                ProcessConstantRegion(TraceNames);
                PresentStats(ConstantPositionData);
                AddCsvDataFileLink(DumpFile);
        }

        public void PresentStats(List<double> data)
        {
            // sd is in meters and is reported in um through the 1E6 factor. For example, 4E-7 m
            // prints as 0.400 um and passes because it is strictly below 1E-6.
            double sd = Stats.StdDev(data);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("AutoFocus Performance Statistics");
            HTLS.ReportBasicStats("AutoFocus Constant Current Actual Position Statistics", data, "um", 1E6, 3);
            HTLS.WriteLine(" ");
            HTLS.WriteReportResult(string.Format("{0}: {1:F3} {2} [<{3} {2}][{4}]", "AutoFocus Constant Current StdDev", sd * 1E6, "um", AutoFocusLimit*1E6, (sd < AutoFocusLimit ? "Pass" : "Fail")));
            HTLS.WriteSummaryResult(string.Format("{0}: {1:F3} {2} [<{3} {2}][{4}]", "AutoFocus_Constant_Current_StdDev", sd * 1E6, "um", AutoFocusLimit*1E6, (sd < AutoFocusLimit ? "Pass" : "Fail")));
        }

        public void ProcessConstantRegion(string[] TraceNames)
        {
            bool inConstantRegion = false;

            List<int> Start = new List<int>(), End = new List<int>();
            if (TxtData.Count > 0)
            {
                int i;
                for (i = 0; i < TxtData[TraceNames[1]].Count; i++)
                {
                    // A region starts one sample after the first Mode entry containing
                    // .ModeConstant and ends one sample before the first entry that doesn't. For
                    // example, constant at indices 10..20 and not at 21 gives Start 11 and End 20.
                    if (!inConstantRegion && TxtData[TraceNames[1]][i].Contains(".ModeConstant"))
                    {
                        Start.Add(i + 1);
                        inConstantRegion = true;
                    }

                    if (inConstantRegion && !TxtData[TraceNames[1]][i].Contains(".ModeConstant"))
                    {
                        End.Add(i - 1);
                        inConstantRegion = false;

                        // Regions shorter than 5 samples, measured from Start to the exit index,
                        // are dropped. For example, constant at 10..12 exits at 13, and 13 - 11 =
                        // 2 discards it.
                        if (i - Start[Start.Count - 1] < 5)
                        {
                            Start.RemoveAt(Start.Count - 1);
                            End.RemoveAt(End.Count - 1);
                        }
                    }
                }

                // A region still open at the end of the trace is closed at Count - 2, because i
                // equals Count after the loop.
                if (Start.Count > End.Count) End.Add(i - 2);

                if (Start.Count == End.Count)
                {
                    for (i = 0; i < Start.Count; i++)
                    {
                        // Actual positions from each region are appended to ConstantPositionData.
                        // For Start 11 and End 20, GetRange(11, 9) takes indices 11..19. An empty
                        // TxtData adds nothing.
                        ConstantPositionData.AddRange(DoubleData[TraceNames[3]].GetRange(Start[i], End[i] - Start[i]));
                    }
                }
                else
                    throw new Exception("Invalid Homing Test Interval Data.", new Exception("The start and end point counts do not match."));
            }
        }

        public void LoadData(string dataFile)
        {
            // Stats.ValueDelimiter is shared, so it is switched to tab only for these two reads
            // and then put back. The same file is read twice: once as numbers, and once as text
            // for the mode strings.
            char TempValueDelimiter = Stats.ValueDelimiter;
            Stats.ValueDelimiter = '\t';
            DoubleData = Stats.LoadCSV(dataFile);
            TxtData = Stats.LoadCSVTable(dataFile);
            Stats.ValueDelimiter = TempValueDelimiter;
        }

        public void AddCsvDataFileLink(string fileName)
        {
            // The .txt file is converted first; the link then uses only the file name of the
            // matching .csv.
            Stats.ConvertTxt2Csv(fileName);

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Homing Data File Links");
            string csvFile = fileName.Replace(".txt", ".csv");
            string name = Path.GetFileName(csvFile);
            string justname = Path.GetFileNameWithoutExtension(csvFile);
            HTLS.InsertExplicitLink(name, "Homing Repeatability Data File");
        }

        public void WaitForTraceCompletion()
        {
            // Polls once a second, logging each mode reading, and returns only when the trace
            // reports ModeComplete.
            while (true)
            {
                string message = string.Format("WaitForTraceCompletion Mode: {0}", DSPTrace.Mode.ToString());
                Env.Report.WriteLine(message);

                if ((int)DSPTrace.Mode == (int)DSPTraceNS.TraceModes.ModeComplete)
                    break;

                Env.Sleep(1000);
            }
        }

        public void SetAfParams()
        {
            // Saves the current KI and KILimit in fields before setting both to 0.06.
            // RestoreAfParams reads these fields, so it must follow this call.
            OldKiLimit = AF.PIDParams.KILimit;
            OldKi = AF.PIDParams.KI;

            AF.PIDParams.KILimit = 0.06;
            AF.PIDParams.KI = 0.06;
            AF.SetPIDParams();
        }

        public void RestoreAfParams()
        {
            AF.PIDParams.KILimit = OldKiLimit;
            AF.PIDParams.KI = OldKi;
            AF.SetPIDParams();
        }
    }
}
