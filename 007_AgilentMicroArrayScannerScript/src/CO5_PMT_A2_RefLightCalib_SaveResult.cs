/*
 * Writes the saved PMT reference-light calibration values for one or both PMT channels to a
 * per-channel report and to the summary. Setup takes the channel chosen for analysis, if any; with
 * none chosen, Run loops over the red channel and then the green one. For each channel it reports
 * the calibrated voltage and checks the measured FU/nW against its target within 2.5%. It also
 * checks the reference-light signal against a floor of 2000 FU.
 */
using System;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;


namespace Agilent.MicroArrayScanner.Script
   {
    public class CO5_PMT_A2_RefLightCalib_SaveResult
        {
        ScriptEnvironment Env;
        Instrument Instr;
        DAQClass DAQ;
        private HWTestLibSupport HTLS;


        private string outputFolder = "";
        /// <summary>
        /// True if NoWizard move selected.
        /// </summary>
        private bool bNoWizard = true;

        protected AnalogChannelClass CurPMTChannel { get; set; }

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
            Env = env;
            Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;
            DAQ = Instr.DAQ;

            CurPMTChannel = AnalogChannelClass.SelectedForAnalysis;
            // With no channel selected, bNoWizard stays true and Run picks the channels itself;
            // otherwise only the selected channel is reported.
            bNoWizard = (CurPMTChannel == null);

            }

        public void Run()
            {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Reference Light Calibration Results.");
            Env.Report.WriteLine("-");

            bool channelsPresent = false;
            // In no-wizard mode the first pass finds CurPMTChannel null, so channelsPresent
            // becomes true and the red channel is used; the second pass finds it set, so the loop
            // ends after the green channel. Without no-wizard mode channelsPresent stays false and
            // the loop runs once.
            do
                {
                if (bNoWizard)
                    {
                    channelsPresent = (CurPMTChannel == null);
                    CurPMTChannel = (CurPMTChannel != null) ? (AnalogChannelClass)Instr.GreenChannel : Instr.RedChannel;
                    }

                String chName = CurPMTChannel.ChannelName;
                


                // Each channel gets its own report, named from the channel name, and the finally
                // block closes it before the next pass.
                HTLS.SetupReport (ref outputFolder, "CO5-PMT", chName + "Channel", "PMT Ref Light Calibrated Parameters");
                HTLS.WriteReportResult ("");
                try
                    {
                    // A non-positive FU/nW means no saved calibration; continue still runs the
                    // finally block and then tests the loop condition, so in no-wizard mode the
                    // next channel is still reported.
                    if (CurPMTChannel.ActualFUPerNanoWt <= 0)
                        {
                        HTLS.WriteReportResult (chName + String.Format (" PMT calibration results have not been saved. Please run 'PMT and PMT Reference Light' wizard"));
                        HTLS.WriteSummaryResult (chName + String.Format (" PMT calibration results have not been saved. Please run 'PMT and PMT Reference Light' wizard"));
                        continue;
                        }

                    HTLS.OpenSummaryCommentBlock ();

                    double calVoltage = 0;
                    calVoltage = CurPMTChannel.LastCalibratedVoltage;
                    HTLS.WriteReportResult (chName + String.Format ("CalVoltage: {0:0.00} V", calVoltage));
                    HTLS.WriteSummaryResult (chName + String.Format ("_Cal_Voltage: {0:0.00} V", calVoltage));

                    double meas = 0;
                    double target = 0;
                    bool good = true;
                    meas = CurPMTChannel.ActualFUPerNanoWt;
                    target = CurPMTChannel.TargetFUPerNanoWt;
                    // The relative error must be under 2.5%: a target of 1000 and a measurement of
                    // 1020 give 0.02, which passes, and the printed band is +/- 25; values are
                    // truncated to uint for printing.
                    good = Math.Abs((meas - target) / target) < 0.025;
                    HTLS.WriteReportResult (chName + String.Format ("MeasSignal: {0} FU/nW [{1}  +/- {2}  FU/nW][{3}]", (uint)meas, (uint)target, (uint)(0.025 * target), (good) ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult (chName + String.Format ("_Meas_Signal: {0} FU/nW [{1}  +/- {2} FU/nW][{3}]", (uint)meas, (uint)target, (uint)(0.025 * target), (good ? "Pass" : "Fail")));

                    double refLightSignal = 0;
                    double refLightSignalSpec = 2000.0;
                    refLightSignal = CurPMTChannel.ReferenceLightSignal;
                    // A signal of exactly 2000 passes, since the check is >=.
                    good = refLightSignal >= refLightSignalSpec;
                    HTLS.WriteReportResult (chName + String.Format ("RefLightSignal: {0} FU [ > {1} FU ] [{2}]", (uint)refLightSignal, (uint)refLightSignalSpec, (good ? "Pass" : "Fail")));
                    HTLS.WriteSummaryResult (chName + String.Format ("_Ref_Light_Signal: {0} FU [ > {1} FU ] [{2}]", (uint)refLightSignal, (uint)refLightSignalSpec, (good ? "Pass" : "Fail")));

                    HTLS.CloseSummaryCommentBlock ();
                    }
                catch (Exception ex)
                    {
                    // Only an exception sets ScriptResult to Fail; the Pass/Fail marks written in
                    // the try block do not change it.
                    Env.Report.WriteLine(ex.Message);
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult (String.Format ("{0}PMT Channel [Fail]",CurPMTChannel.ChannelName )); 
                    HTLS.WriteSummaryResult (String.Format ("{0}PMT Channel [Fail]",CurPMTChannel.ChannelName )); 
                    }
                finally
                    {
                    HTLS.CloseReport ();
                    }
                }
            while (channelsPresent); 
            }
        }
    }
