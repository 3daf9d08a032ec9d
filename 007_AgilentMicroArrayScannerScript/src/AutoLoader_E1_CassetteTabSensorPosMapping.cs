/*
 * Maps the cassette's travel against its front and back tab sensors and derives a load position
 * for each slot. Run records a DSP trace of three channels while the cassette sweeps from 4 mm to
 * just below its high motion limit, waits for the trace to finish and reads the channels back as
 * sample lists. Samples where either sensor changes state are written to a slot-position file, and
 * each span where both sensors are on gives one slot's position. When the HTLS summary path is
 * set, it also plots the sensor states and checks the positions with ValidateCalibPos, which
 * decides the pass or fail result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_E1_CassetteTabSensorPosMapping
    {
        /// <summary>
        /// Position, in metres, below which no slot is expected; slot indices are counted from
        /// here.
        /// </summary>
        private double m_Slot1LoadPosOffset = 0.04; // m
        /// <summary>
        /// Spacing between neighbouring slots in metres, used both to turn a position into a slot
        /// index and as the base of the gap check.
        /// </summary>
        private double m_SlotsGap = 0.012; // m

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private DSPTraceClass DSPTrace;
        private SimClass Sim;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// Must run before Run, which uses every field set here.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Sim = Instr.Sim;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;

        }

        public void Run()
        {
            try
            {
                this.Env.Report.WriteLine("-");
                this.Env.Report.WriteLine("- Cassette and Tab Sensor Position Mapping trace:");
                this.Env.Report.WriteLine("-");

                DSPTrace.Clear();
                // These three channels are the ones named CurrentPos, F-Tab and B-Tab in the dump
                // map below, and they are read back by the same addresses.
                DSPTrace.SetTraceChannel(0x3011906);
                DSPTrace.SetTraceChannel(0x301190D);
                DSPTrace.SetTraceChannel(0x301190E);
                // All samples are kept before the trigger and none after it, so the capture covers
                // the sweep up to the Stop call.
                DSPTrace.DSPTraceParams.PreTriggerSize = 4000000;
                DSPTrace.DSPTraceParams.PostTriggerSize = 0;
                DSPTrace.DSPTraceParams.TraceRate = 10; // reduce posttrigger size and tx time
                DSPTrace.SetTraceParams();
                int[] AddressList = { 0x3011906,
                                      0x301190D,
                                      0x301190E};
                string[] OutNames = { "CurrentPos", "F-Tab", "B-Tab" };
                DSPTrace.SetDumpFileMap(AddressList, OutNames);

                // Homing first gives a known reference, and the move to 4 mm happens before the
                // trace starts, so that part of the travel is not recorded.
                Instr.Cassette.Home();
                Instr.Cassette.Hold();
                Instr.Cassette.Move(0.004); // 4mm
                DSPTrace.Start();
                this.Env.Report.WriteLine("- Trace started.");
                // The sweep stops 0.1 mm short of the high motion limit.
                Instr.Cassette.Move(Instr.Cassette.GeneralParams.HighMotionLimit - 0.0001);
                DSPTrace.Stop();
                this.Env.Report.WriteLine("- Stopping trace.");
                // The channels are read only after the trace reports completion, so the lists
                // below hold the whole capture.
                WaitForTraceCompletion();
                this.Env.Report.WriteLine("- Trace stopped:");
                string dumpfilename = Globals.TraceDataDir + @"\CassetteTabSensorPosMapping.txt";
                DSPTrace.Dump(dumpfilename, false);
                this.Env.Report.WriteLine(string.Format("- Trace data dumped to file: '{0}'", dumpfilename));
                List<double> CurrPosValue = DSPTrace.GetChannelAsDouble(0x3011906);
                List<int> FTab = DSPTrace.GetChannelAsInt(0x301190D);
                List<int> BTab = DSPTrace.GetChannelAsInt(0x301190E);
                // Slots that are never found stay at 0, which ValidateCalibPos treats as a
                // failure.
                double[] SlotsLoadPosCalib = new double[CassetteClass.NumSlots];
                for (int Slot = 0; Slot < CassetteClass.NumSlots; Slot++)
                {
                    SlotsLoadPosCalib[Slot] = 0;
                }

                List<double> PlotSensTransData = new List<double>();
                List<double> PlotFTabTransData = new List<double>();
                List<double> PlotBTabTransData = new List<double>();

                // Sample i of each list is taken as one moment, so the lists must be the same
                // length; if they are not, no slot file is written and every slot stays 0.
                if (CurrPosValue.Count == FTab.Count && CurrPosValue.Count == BTab.Count)
                {
                    List<double> CurrPosValueCopy = new List<double>();
                    List<int> FTabCopy = new List<int>();
                    List<int> BTabCopy = new List<int>();

                    // Starting from -1 makes the first sample always count as a change, so the
                    // first state is recorded.
                    int PrevF = -1; //undefined
                    int PrevB = -1; //undefined
                    int i;
                    for (i = 0; i < CurrPosValue.Count; i++)
                    {


                        // Only the plot data is limited to positions from the slot 1 offset on;
                        // the transition lists below take every sample.
                        if (CurrPosValue[i] >= m_Slot1LoadPosOffset)//only collect data if curr pos is more than offset for slot 1
                        {
                            PlotSensTransData.Add(CurrPosValue[i] * 1e3);
                            // True is drawn as 0.995 for F-Tab and 1.005 for B-Tab so the two
                            // traces stay apart when both are on, matching the axis label of about
                            // 1.0.
                            PlotFTabTransData.Add((FTab[i] > 0) ? 0.995 : 0);
                            PlotBTabTransData.Add((BTab[i] > 0) ? 1.005 : 0);
                        }

                        // Only samples where either sensor changes state are kept, so each kept
                        // entry marks the position where a new state began.
                        if ((PrevF != FTab[i] || PrevB != BTab[i]))
                        {
                            PrevF = FTab[i];
                            PrevB = BTab[i];

                            CurrPosValueCopy.Add(CurrPosValue[i]);
                            FTabCopy.Add(PrevF);
                            BTabCopy.Add(PrevB);
                        }
                    }

                    // The slot file sits next to the last trace file, with _SlotLoadPos added
                    // before the extension, so "X.txt" becomes "X_SlotLoadPos.txt".
                    string filename = String.Format("{0}_SlotLoadPos{1}", Path.GetFileNameWithoutExtension(DSPTrace.LastTraceFileName), Path.GetExtension(DSPTrace.LastTraceFileName));
                    string outputpath = Path.Combine(Path.GetDirectoryName(DSPTrace.LastTraceFileName), filename);
                    TextWriter tw = new StreamWriter(outputpath);
                    tw.WriteLine(String.Format("CurPos\tF-Tab\tB-Tab\tSlotPos\tSlotNum"));
                    double SlotLoadPos = 0;

                    for (i = 0; i < CurrPosValueCopy.Count; i++)
                    {
                        int SlotNum = 0;
                        tw.Write(String.Format("{0:F2}\t{1}\t{2}", CurrPosValueCopy[i] * 1e3, FTabCopy[i], BTabCopy[i]));

                        SlotLoadPos = 0;
                        // The i < Count - 1 bound guarantees that i + 1 exists. It also means the
                        // last transition is never used for a slot.
                        if (FTabCopy[i] > 0 && BTabCopy[i] > 0 && i < CurrPosValueCopy.Count - 1)//calculate slot load pos
                        {
                            // Entry i + 1 is the next state change, so this is the middle of the
                            // span where both sensors read on; for example, changes at 0.053 m and
                            // 0.055 m give 0.054 m.
                            SlotLoadPos = (CurrPosValueCopy[i + 1] + CurrPosValueCopy[i]) / 2;//mid point b/w slot load and unload - hysterisis

                            // The cast truncates toward zero: 0.054 m gives (0.054 - 0.04) / 0.012
                            // = 1.17, so index 1, which is written as slot 2.
                            int Slot = (int)((SlotLoadPos - m_Slot1LoadPosOffset) / m_SlotsGap);
                            // A span past the last slot is still written to the file with its
                            // number, but it is not stored.
                            if (Slot < CassetteClass.NumSlots)
                            {
                                SlotsLoadPosCalib[Slot] = SlotLoadPos;
                            }
                            SlotNum = Slot + 1;

                        }
                        tw.WriteLine(String.Format("\t{0:F2}\t{1}", SlotLoadPos * 1e3, SlotNum));
                    }
                    tw.Close();
                    this.Env.Report.WriteLine(String.Format("- Calibrated slot load position mapping dumped to file: '{0}'", outputpath));
                }

                // The HTLS report, the plot and the pass or fail result are all produced only when
                // a summary path is set; otherwise ScriptResult is left unchanged unless an error
                // occurs.
                if (HTLS.SwSummaryPath != string.Empty)
                {
                    string outputFolder = "";
                    HTLS.SetupReport(ref outputFolder, "Autoloader", "CassetteTabSensorPosMapping", "Cassette position and Tab Sensor Mapping");
                    HTLS.WriteLine(" ");
                    List<double[]> plotDataList = new List<double[]>();
                    HTLS.WriteReportResult(string.Format("Mapping Plot"));
                    string graphName = "CassetteTabSensor_Mapping_Plot";

                    // With scale set to false, List2Array only copies the values, so the plot
                    // shows the 0.995 and 1.005 levels as set above.
                    plotDataList.Add(List2Array(PlotFTabTransData, false));
                    plotDataList.Add(List2Array(PlotBTabTransData, false));
                    // second arguement is the x-axis data
                    string[] traceLabels = { "CassettePos(mm)", "F-Tab", "B-Tab" };
                    Stats.Plot(plotDataList, List2Array(PlotSensTransData, false), outputFolder + "\\" + graphName, "Cassette Current Position (mm)", "Tab Sensor State Transition (True: ~1.0, False: 0)", traceLabels, false, false);
                    HTLS.InsertLink(graphName, "[Autoloader Cassette Position and TabSensors Mapping Plot]");
                    HTLS.WriteLine(" ");

                    HTLS.ReportSubSectionHeader("Calibrated slot load positions:");
                    for (int Slot = 0; Slot < CassetteClass.NumSlots; Slot++)
                    {
                        HTLS.WriteLine(String.Format("Slot{0} = {1:F2}", Slot + 1, SlotsLoadPosCalib[Slot] * 1e3));
                    }
                    HTLS.WriteLine(" ");
                    // Every slot must have a position here; a slot that was not found still reads
                    // 0 and fails the test.
                    bool bPass = ValidateCalibPos(SlotsLoadPosCalib);
                    HTLS.WriteReportResult(String.Format("Overall: Slot Load Position Calibration Test [{0}]", bPass ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("Overall: Slot Load Position Calibration Test [{0}]", bPass ? "Pass" : "Fail"));
                    Env.ScriptResult = bPass ? "Pass" : "Fail";
                }



            }
            catch (Exception x)
            {
                // Errors are reported, not rethrown; the run is recorded as failed, and so is the
                // HTLS report when it closes.
                this.Env.Report.WriteLine(String.Format("- Script execution error: '{0}'", x.Message));
                Env.ScriptResult = "Fail";
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                if (HTLS.SwSummaryPath != string.Empty)
                {
                    HTLS.CloseReport();
                }
            }
        }

        /// <summary>
        /// Copies the list to an array and, when scale is true and the largest value is above zero,
        /// divides each value by that largest value, so 2 and 4 become 0.5 and 1.
        /// </summary>
        public double[] List2Array(List<double> Value, bool scale)
        {
            double[] Val = new double[Value.Count];
            double max = Stats.Max(Value);
            for (int i = 0; i < Value.Count; i++)
            {
                Val[i] = Value[i];

                if (scale && max > 0)
                    Val[i] = Val[i] / max;
            }
            return Val;
        }
        /// <summary>
        /// Checks the slots in order and returns false at the first slot that is unset, lies below
        /// the slot 1 offset, or sits too close to the slot before it.
        /// </summary>
        protected bool ValidateCalibPos(double[] calibPos)
        {
            for (int i = 0; i < CassetteClass.NumSlots; i++)
            {
                if (calibPos[i] <= 0)
                {
                    return false;
                }
                if (i == 0)
                {
                    if (calibPos[i] < m_Slot1LoadPosOffset)
                    {
                        return false;
                    }
                }
                else
                {
                    // Neighbouring slots must be more than 0.012 - 0.002 = 0.010 m apart; 0.040 m
                    // followed by 0.049 m differs by 0.009 m and fails.
                    if (calibPos[i] - calibPos[i - 1] <= (m_SlotsGap - 2e-3)) // due to y slides at slot 6 appearing to be too close together
                    {
                        return false;
                    }

                }
            }
            return true;
        }
        /// <summary>
        /// Polls the trace mode once a second and returns only when it reads ModeComplete.
        /// </summary>
        public void WaitForTraceCompletion()
        {
            while (DSPTrace.Mode != UtilLib.Lexicon.DSP.Trace.TraceModes.ModeComplete)
            {
                Env.Sleep(1000);
            }
        }
    }

}
