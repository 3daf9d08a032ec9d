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
    /// Perform a BERT test on the 22-bit 1Mword Main Board SDRAM.
    /// </summary>
    public class MainBoard_C2_SDRamBERT
    {
        // Parent objects.
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Agilent.MicroArrayScanner.SystemLib.Instrument Instr;
        private Agilent.MicroArrayScanner.SubSysLib.DAQClass DAQ;

        // Our references for ease of use.
        private HWTestLibSupport HTLS;

        // Our test params.
        private int numPoints;
        private int numRuns;

        private string outputFolder = "";

        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;
            DAQ = ScannerMgr.Instrument.DAQ;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

 
        }

        // Get the TestParams from globals.  For conveninence.
        private void SetTestParams()
        {
            // 0x200000 is 2,097,152 points per acquisition, so a level 3 run of 50 buffers checks
            // about 104.9 million words in all.
            numPoints = 0x200000;                

            // Any test level other than 1, 2 or 3 falls back to a single run, the same as level 1.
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
            HTLS.WriteReportResult(String.Format("NumPoints: {0}", numPoints));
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
            Env.Report.WriteLine("- Main Board Test C2: SDRAMBERT.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "MainBoard", "SDRAMBERT", "Main Board SDRAM Bit Error Rate");

            // Get our local references.
            SetTestParams();
            SetTestLimits();

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running BERT test...");

                HTLS.ReportSectionHeader("Bit Error Rate Test");

                // The totals are long because a level 3 run reaches about 104.9 million words, and
                // summing many runs could outgrow an int.
                long totalGoodWords = 0, totalBadWords = 0;

    
                // The buffer size must be set and sent to the DAQ before the input switch moves
                // and any acquisition starts.
                DAQ.CalibBufferParams.BufferSize      = (int)numPoints;
                DAQ.CalibBufferParams.DecimationRate  = 0;
                DAQ.SetCalibrationBufferParams();

                // Redirect input to the 22-bit PRBS.
                UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions prbs = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPPRBS;
                // From here on, every acquired buffer is read from the SDRAM source, and
                // MatchPattern below is checked against this same switch position.
                DAQ.SetInputSwitch(prbs  );

                // Create a place for the collected data.
                DAQTestData data      = new DAQTestData();
              
                // Each run reuses the same data object, so every acquisition overwrites the
                // previous buffer before it is matched.
                for (int i = 0; i < numRuns; i++)
                {
                    // Gather a buffer of data.
                    DAQ.AcquireCalibration(data);

                    // Analyze.

                    int GoodWords = 0;
                    int BadWords  = 0;

                    // The counts come back from the current buffer only, and are added to the
                    // running totals straight after.
                    data.Data.MatchPattern(prbs, ref GoodWords, ref BadWords);
           

                    totalGoodWords   +=  GoodWords;
                    totalBadWords    +=  BadWords;


                   

                }   // END for (int i = 0; i < numRuns; i++)


                // set input switch back to normal setting too, because these
                // input sample buffers are  expensive to collect and we can still
                // continue to aquire data for serial number, etc.
                DAQ.SetInputSwitch(Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPPMT);	


                // Return our outcome 
                bool totalPassed   = (totalBadWords == 0);
        
                // The word count is good plus bad words over all runs, for example 2,097,152 per
                // run times 3 runs at level 2.
                HTLS.WriteReportResult(String.Format("WordCount: {0}", totalGoodWords + totalBadWords));
                // Any single bad word in any run fails the test; the limit is exactly zero.
                HTLS.WriteReportResult(String.Format("ErrorCount: {0} [= 0] [{1}]", totalBadWords, totalPassed ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("SDRAMBERT: {0} [= 0] [{1}]", totalBadWords, totalPassed ? "Pass" : "Fail"));
     



                HTLS.CloseSummaryCommentBlock();

                // The script result comes from HTLS.testPassed, not from the local totalPassed
                // value.
                Env.ScriptResult = HTLS.testPassed? "Pass" : "Fail";
                return;
            }	
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string s = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(s);

                HTLS.ExceptionOccurred = true;

                // The exception is rethrown after it is logged; the finally block still closes the
                // report.
                throw;
            }
            finally
            {
                // The report is closed on every path, including a thrown exception.
                HTLS.CloseReport();
            }

        }  // END RUN() ================

    }
}
