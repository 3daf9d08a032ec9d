/*
 * Ends a PMT board test session: it closes the summary through the static
 * HWTestLibSupport.CloseSummary and then generates the session summary from a support object built
 * with a fixed name instead of a serial number. Setup must run before Run, because Run uses Env
 * and HTLS.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_Z0_Finish
    {
        #region Reference Declarations
        private ScriptEnvironment Env;
        private HWTestLibSupport HTLS;
        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;

            // setup report file
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMTBoard Test Z0: Finish.");
            Env.Report.WriteLine("-");

            HWTestLibSupport.CloseSummary();
            HTLS.GenerateSessionSummary();         
        }
    }
}
