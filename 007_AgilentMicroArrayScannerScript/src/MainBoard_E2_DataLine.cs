/*
 * Checks the MSEE bus data lines by writing a walking-one pattern to a single register through the
 * DSP instrument and reading each value back. Setup stores the environment and instrument and
 * builds the report helper; Run opens the report, records the test parameters, then does 31
 * write-read pairs. Each pair is logged as Pass or Fail to the console report, the report file and
 * the summary. The script result comes from the helper's testPassed flag, and the report is closed
 * on both normal exit and exception.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using System;

    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;


    /// <summary>
    /// Test the Mainboard MSEE Bus  Data Line
    /// </summary>
    public class MainBoard_E2_DataLine
    {

        // Parent objects.
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        // Our references for ease of use.
        private HWTestLibSupport HTLS;

        // Our test params.
        private int numRuns;
        /// <summary>
        /// The register written and then read back on every pass of the data-line loop.
        /// </summary>
        private int DataReg = 387;      //0x183

        private string outputFolder = "";


        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;


            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;


        }

        // Get the TestParams from globals.  For conveninence.
        private void SetTestParams()
        {

            // Every test level, including unknown ones, gives numRuns of 1.
            switch (Env.TestLevel)
            {
                case 1:
                    numRuns = 1;
                    break;
                case 2:
                    numRuns = 1;
                    break;
                case 3:
                    numRuns = 1;
                    break;
                default:
                    numRuns = 1;
                    break;

            }

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumRuns: {0}", numRuns));

        }  // END SetTestParams()

      

        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Main Board Test E2: MSEE Bus data Line Test.");
            Env.Report.WriteLine("-");

            // SetTestParams is called after SetupReport, so its header and NumRuns line land in
            // the report just opened.
            HTLS.SetupReport(ref outputFolder, "MainBoard", "Data", "MSEE Bus Data Line Test");

            // Get our local references.
            SetTestParams();

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running Data Line Test...");

                HTLS.ReportSectionHeader("Data Line Test");
                int WriteValue; int ReadValue;
                bool bResult = false;
                // Pass 0 writes 0, so every bit must read back clear; passes 1 to 30 write
                // 2^(i-1), i.e. 1, 2, 4 up to 2^29 = 536870912, setting one bit at a time across
                // the low 30 bits.
                for (int i = 0; i < 31; i++)
                {
                    if (i == 0)
                        WriteValue = 0;
                    else
                        WriteValue = (int) Math.Pow(2, (i-1));
                    // Math.Pow returns a double; powers of two up to 2^29 convert to int exactly.
                    Instr.DSPInstr.Poke(DataReg, WriteValue);

                    // The read follows the write to the same register, so any bit that does not
                    // hold the written value shows up as a mismatch.
                    Instr.DSPInstr.Peek(DataReg);
                    ReadValue = Instr.DSPInstr.PeekData;
                    // The full int is compared, so an extra bit set beside the written one also
                    // fails the pass.
                    bResult = (WriteValue == ReadValue);

                    Env.Report.WriteLine(String.Format("Write Value:{0}; Read Value:{1}[{2}]",
                        WriteValue,
                        ReadValue,
                        bResult ? "Pass" : "Fail"));
                    HTLS.WriteReportResult(String.Format("Write Value:{0}; Read Value:{1}[{2}]",
                        WriteValue,
                        ReadValue,
                        bResult ? "Pass" : "Fail"
                        ));

                    HTLS.WriteSummaryResult(String.Format("Write Value:{0}; Read Value:{1}[{2}]",
                        WriteValue,
                        ReadValue,
                        bResult ? "Pass" : "Fail"
                        ));

                }



                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";

                return;
            }
            catch (Exception ex)
            {
                // A failure marks the script Fail and flags the exception on the helper before
                // rethrowing; the finally block closes the report.
                Env.ScriptResult = "Fail";

                string s = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(s);

                HTLS.ExceptionOccurred = true;

                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }

        }  // END RUN() ================



    }
}
