/*
 * Measures the main-board ADC DCM eye width. After switching the DAQ input to the ADC word-toggle
 * pattern and calibrating the DCM, Run steps the DCM delay down and then up from the calibrated
 * point, recording each step's frame and channel words in SignalsClass entries. A step counts
 * toward the eye when all five words match the expected pattern. Each sweep stops when the DCM
 * refuses a step, or when the frame word is off and all four channel words read as the bitwise
 * inverse; the DCM is then stepped back. The count of good steps on both sides is compared with
 * the limit. Setup must run before Run, since Run uses the instrument, DAQ, DCM and report helper
 * that Setup caches.
 */
using System;
using System.Linq;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Test D1: Main Board ADC DCM Eyewidth.
    /// </summary>
    public class MainBoard_D1_ADCDCM
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private DAQClass DAQ;
        private ADCDCMClass DCM;
        private HWTestLibSupport HTLS;
        private string outputFolder = "";

        public MainBoard_D1_ADCDCM()
        {
        }

        /// <summary>
        /// Caches the instrument subsystems Run uses, and builds the report helper keyed by the
        /// instrument serial number, copying make and model onto it.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            DCM = Instr.ADCDCM;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private int numStabilityRuns;
        private void SetTestParams()
        {
            // The test level picks the stability run count: 1 gives 3, 2 gives 15 and 3 gives 50,
            // and any other level falls back to 3.
            switch (Env.TestLevel)
            {
                case 1:
                    numStabilityRuns = 3;
                    break;
                case 2:
                    numStabilityRuns = 15;
                    break;
                case 3:
                    numStabilityRuns = 50;
                    break;
                default:
                    numStabilityRuns = 3;
                    break;
            }
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("NumStabilityRuns: {0}", numStabilityRuns));
        }

        private int reqEyeWidth;
        private void SetTestLimits()
        {
            // Run passes only when the eye width is strictly greater than this value, so exactly
            // 40 good steps fails.
            reqEyeWidth = 40;
        }

        private class SignalsClass
        {
            public bool IsSet;
            public int Delay;
            public int Index;
            public int Frame;
            public int RedHigh;
            public int RedLow;
            public int GreenHigh;
            public int GreenLow;
            public bool Good;
            public bool Inverted;

            /// <summary>
            /// These are expected 14-bit words. The inverted pattern is the complement of the
            /// channel pattern within 14 bits, so 0x2AAA gives 0x1555.
            /// </summary>
            private static int goodFrameSignal = 0x3F80;
            private static int goodChannelSignal = 0x2AAA;
            private static int invertedChannelSignal = (~goodChannelSignal) & 0x3FFF;

            public void Set(int delay, ADCDCMClass DCM)
            {
                this.IsSet = true;
                this.Delay = delay;
                this.Index = DCM.DCMIndex;
                this.Frame = DCM.Frame;
                this.RedHigh = DCM.RedHigh;
                this.RedLow = DCM.RedLow;
                this.GreenHigh = DCM.GreenHigh;
                this.GreenLow = DCM.GreenLow;
                // Good needs the frame word and all four channel words to match at once. Inverted
                // checks only the channel words, so the sweeps pair it with a separate frame
                // check.
                this.Good = (this.Frame == goodFrameSignal) & (this.RedHigh == goodChannelSignal) & (this.RedLow == goodChannelSignal) & (this.GreenHigh == goodChannelSignal) & (this.GreenLow == goodChannelSignal);
                this.Inverted = (this.RedHigh == invertedChannelSignal) & (this.RedLow == invertedChannelSignal) & (this.GreenHigh == invertedChannelSignal) & (this.GreenLow == invertedChannelSignal);
            }

            public override string ToString()
            {
                // Builds one CSV-style row: delay and index in decimal, the five words as
                // four-digit hex, then the Good flag.
                return string.Format("{0},{1},{2:X4},{3:X4},{4:X4},{5:X4},{6:X4},{7}", this.Delay, this.Index, this.Frame, this.RedHigh, this.RedLow, this.GreenHigh, this.GreenLow, this.Good);
            }
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Main Board Test D1: ADC DCM Eyewidth.");
            Env.Report.WriteLine("-");
            //Setup debug, report, and raw data file 
            HTLS.SetupReport(ref outputFolder, "MainBoard", "ADCDCM", "Main Board ADC DCM Eyewidth");

            SetTestParams();
            SetTestLimits();

            //Disable safety 
            bool daqSafe = Instr.DAQ.DAQSafetyParams.Enable;
            Instr.DAQ.SetSafety(false);

            int goodFrameSignal = 0x3F80;

            try
            {
                HTLS.OpenSummaryCommentBlock();
                Env.Report.WriteLine("Running eyewidth test...");
                HTLS.ReportSectionHeader("Eyewidth Test");
                DAQ.SetInputSwitch(InputSwitchPositions.ISPADCWordToggle);
                Env.Sleep(1000);
                DCM.CalibrateDCM();
                DCM.OutputResults(outputFolder + "ADCDCMEyeWidthReport.csv");

                // Slot 500 holds delay 0. Negative step n lands at 500 - n and positive step n at
                // 500 + n, so each side has room for 500 steps.
                SignalsClass[] Signals = new SignalsClass[1001];
                for (int i = 0; i < 1001; i++)
                {
                    Signals[i] = new SignalsClass();
                }
                // The calibrated centre is recorded but not counted toward either edge.
                Signals[500].Set(0, DCM);

                int negativeSteps = 0;
                int negativeEdge = 0;
                bool scanDone;
                do
                {
                    negativeSteps++;
                    scanDone = !DCM.DecrementDCM();
                    if (!scanDone)
                    {
                        Signals[500 - negativeSteps].Set(-negativeSteps, DCM);
                        if (Signals[500 - negativeSteps].Good)
                        {
                            negativeEdge++;
                        }
                        // Stops once the frame word is no longer good and every channel word reads
                        // inverted, which marks the sweep as having left the eye.
                        scanDone = (DCM.Frame != goodFrameSignal) && Signals[500 - negativeSteps].Inverted;
                    }
                    else
                    {
                        // A refused decrement did not move the DCM, so it is taken back out of the
                        // count used to return to centre.
                        negativeSteps--;
                    }
                }
                while (!scanDone);

                // Issues one increment for each decrement the DCM accepted, to bring the DCM back
                // before the positive sweep.
                for (int i = 0; i < negativeSteps; i++)
                {
                    DCM.IncrementDCM();
                }

                int positiveSteps = 0;
                int positiveEdge = 0;
                do
                {
                    positiveSteps++;
                    scanDone = !DCM.IncrementDCM();
                    Signals[500 + positiveSteps].Set(positiveSteps, DCM);
                    if (!scanDone)
                    {
                        Signals[500 + positiveSteps].Set(positiveSteps, DCM);
                        if (Signals[500 + positiveSteps].Good)
                        {
                            positiveEdge++;
                        }
                        scanDone = (DCM.Frame != goodFrameSignal && Signals[500 + positiveSteps].Inverted);
                    }
                }
                while (!scanDone);

                for (int i = 0; i < positiveSteps; i++)
                {
                    DCM.DecrementDCM();
                }

                // Worked example: 22 good steps below centre and 20 above give 42, which passes
                // against the limit of 40.
                int eyeWidth = positiveEdge + negativeEdge;

                bool pass = (eyeWidth > reqEyeWidth);
                HTLS.WriteReportResult(string.Format("ADCEyewidth: {0} [> {1}] [{2}]", eyeWidth, reqEyeWidth, pass ? "Pass" : "Fail"));

                HTLS.InsertExplicitLink("ADCDCMEyeWidthReport.csv", "ADCDCMEyeWidthReport.csv");
                HTLS.WriteSummaryResult(string.Format("ADCEyewidth: {0} [> {1}] [{2}]", eyeWidth, reqEyeWidth, pass ? "Pass" : "Fail"));

                // Switches the DAQ input back to the PMT and waits a second; this happens on the
                // success path only.
                DAQ.SetInputSwitch(InputSwitchPositions.ISPPMT);
                Env.Sleep(1000);
                HTLS.CloseSummaryCommentBlock();
                // The script result comes from the helper's pass state, not directly from the
                // local pass flag.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail"; 
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string exception = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(exception);
                HTLS.ExceptionOccurred = true;
                // Rethrows after marking the failure so the caller still sees the exception; the
                // finally block still closes the report and restores safety.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
                Instr.DAQ.SetSafety(daqSafe);
            }
        } 
    }
}
