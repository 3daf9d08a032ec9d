/*
 * Checks the MSEE bus address lines by reading a fixed set of addresses through the DSP instrument
 * and comparing the low byte of each reading with an expected value. Setup must run first to store
 * the instrument and build the report helper. Run opens the report and walks the two parallel
 * arrays at the bottom of the class, logging one Pass or Fail line per address. The script result
 * is taken from the helper's testPassed flag, and the report is closed whether Run ends normally
 * or by exception.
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
    /// Test the Mainboard MSEE Bus Address Line
    /// </summary>
    public class MainBoard_E1_AddressLine
    {

        // Parent objects.
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        // Our references for ease of use.
        private HWTestLibSupport HTLS;

        private string outputFolder = "";


        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;


            // The helper is keyed by the instrument's serial number and given make and model
            // before Run writes any report through it.
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            
        }  // END SET UP ----------------------------------

        // Get the TestParams from globals.  For conveninence.
        private void SetTestParams()
        {
        }  // END SetTestParams()

        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Main Board Test E1: MSEE Bus Address Line Test.");
            Env.Report.WriteLine("-");

            // outputFolder is passed by reference so SetupReport can fill in the folder it uses.
            HTLS.SetupReport(ref outputFolder, "MainBoard", "Address", "MSEE Bus Address Line Test");

            // Get our local references.
            SetTestParams();

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running MSEE Address Line Test...");

                HTLS.ReportSectionHeader("MSEE Address Line Test");


                uint Data = 0;
                bool bResult = false;
                // Addresses and Values are walked in step, so they must stay the same length;
                // Values[i] is the expected reading for Addresses[i].
                for (uint i = 0; i < Addresses.Length; i++)
                {
                   Instr.DSPInstr.Peek(Addresses[i]);
                   Data = (uint) Instr.DSPInstr.PeekData;
                   // Only the low 8 bits are compared; any higher bits in PeekData are dropped.
                   Data &= 0xFF;
                   bResult = (Data == Values[i]);
                   // Numbers print in decimal, so address 0x184 shows as 388 with expected value
                   // 4.
                   string sOut = String.Format("Read MSEE Adress {0}; Value:{1}; Expected Value:{2}[{3}]",
                        Addresses[i],
                        Data,
                        Values[i],
                        bResult ? "Pass" : "Fail");
       
                  Env.Report.WriteLine(sOut);

                  HTLS.WriteReportResult(sOut);
                  HTLS.WriteSummaryResult(sOut);
                   
                }

                               
                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";

                return;
            }
            catch (Exception ex)
            {
                // A failure marks the script Fail and flags the exception on the helper before
                // rethrowing; the finally block then closes the report.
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

        /// <summary>
        /// Each address is 0x180 with at most one extra bit set, and its expected value is exactly
        /// that extra bit, e.g. 0x188 expects 0x08 and 0x180 expects 0.
        /// </summary>
        private int[] Addresses = { 0x180, 0x181, 0x182, 0x184, 0x188, 0x190, 0x1A0, 0x1C0 };
        private uint[] Values = { 0x00, 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };
    }
}
