namespace Agilent.MicroArrayScanner.Script
{
    using System;
    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;

    /// <summary>
    /// Perform a BERT test on the 10-bit 1Mword ADC DCM.
    /// </summary>
    public class MainBoard_D2_ADCBERT
    {
        // Parent objects.
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Agilent.MicroArrayScanner.SystemLib.Instrument Instr;
        private Agilent.MicroArrayScanner.SubSysLib.DAQClass DAQ;
        private Agilent.MicroArrayScanner.SubSysLib.ADCDCMClass DCM;

        // Our references for ease of use.
        private HWTestLibSupport HTLS;

        // Our test params.
        private int numRuns;

        private string outputFolder = "";

        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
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

        // Get the TestParams from globals.  For conveninence.
        private void SetTestParams()
        {

            // Any test level other than 1, 2 or 3 falls back to a single run.
            switch (Env.TestLevel)
            {
                case 1:
                    numRuns = 1;
                    break;
                case 2:
                    numRuns = 3;
                    break;
                case 3:
                    numRuns = 50;
                    break;
                default:
                    numRuns = 1;
                    break;

            }

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumRuns: {0}", numRuns));

        }  // END SetTestParams()

        // Get the test limits from globals, for ease of use.
        private void SetTestLimits()
        {

        }  // END SetTestLimits()

        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Main Board Test D2: ADC Bit Error Rate.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "MainBoard", "ADCBERT", "Main Board ADC Bit Error Rate");

            // Turn off safety, else you can't take data in tomosar mode!!!
            bool prevEnable = Instr.DAQ.DAQSafetyParams.Enable;
            // Safety is turned off before the try block, so an exception from here on still
            // reaches the finally block that restores it.
            Instr.DAQ.SetSafety(false);

            // Get our local references.
            SetTestParams();
            SetTestLimits();

            try
            {
                HTLS.OpenSummaryCommentBlock();


                Env.Report.WriteLine("Running ADC BERT...");

                HTLS.ReportSectionHeader("BERT Test");

                // Get the DCM running.
                DCM.CalibrateDCM();

                // Redirect input to ADC data inputs.
                UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions adc = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPPRBS;
                DAQ.SetInputSwitch(adc);

                // Wait for switch settle and DCM to sync() again.
                Env.Sleep(1000);

                // Good and Bad are never reset, so they add up across all four channels and every
                // run.
                int Good = 0;
                int Bad=0;


                bool first = true;

                // Set up the buffer size.
                DAQ.CalibBufferParams.BufferSize      = 0x20000;
                DAQ.CalibBufferParams.DecimationRate  = 0;
                DAQ.SetCalibrationBufferParams();

                for (int i = 0; i < numRuns; i++)
                {
                    DAQADCTestData data = new DAQADCTestData();


                    // Take a buffer of data.
                    DAQ.AcquireCalibration(data);
                    // Each buffer is matched four times, once per channel, so one run adds four
                    // channels' worth of words to the counts.
                    data.RedHigh.   MatchPattern(adc, ref Good, ref  Bad);
                    data.RedLow.    MatchPattern(adc, ref Good, ref  Bad);
                    data.GreenHigh. MatchPattern(adc, ref Good, ref  Bad);
                    data.GreenLow.  MatchPattern(adc, ref Good, ref  Bad);

                    // Write out one buffer.
                    if (first)
                    {
                        // Only the first buffer is written to PRBS.csv, so the file size does not
                        // grow with the number of runs.
                        data.OutputData(HTLS.OutputFolder + @"\" + "PRBS.csv", true);
                        first = false;
                    }

                }   // END for (int i = 0; i < numRuns; i++)

                Env.Report.WriteLine("Good word count: " + Good.ToString());
                Env.Report.WriteLine("Bad word count: " + Bad.ToString());

                // Return our outcome 
                bool totalPassed = (Bad == 0);

                HTLS.WriteReportResult(String.Format("WordCount: {0}", Good + Bad));
                // Any bad word on any channel in any run fails the test.
                HTLS.WriteReportResult(String.Format("ADCBERT: {0} [= 0] [{1}]", Bad, totalPassed ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("ADCBERT: {0} [= 0] [{1}]", Bad, totalPassed ? "Pass" : "Fail"));

                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
                return;
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string s = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(s);

                HTLS.ExceptionOccurred = true;

                throw;
            }
            finally
            {
                HTLS.CloseReport();
                // Safety is put back to the value saved before the test, not simply turned on.
                Instr.DAQ.SetSafety(prevEnable);

            }

        }  // END RUN() ================

    }
}
