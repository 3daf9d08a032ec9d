/*
 * Ends the EMOD sequence by closing the summary and then generating a session summary, through a
 * helper built with a fixed name rather than the instrument serial number.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class EMOD_Z0_Finish
    {
        ScriptEnvironment Env;
        HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;

            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- EMOD Test Z0: Finish.");
            Env.Report.WriteLine("-");

            // The static close runs before GenerateSessionSummary, and Setup must have run so that
            // HTLS exists.
            HWTestLibSupport.CloseSummary();

            HTLS.GenerateSessionSummary();
        }
    }
}
