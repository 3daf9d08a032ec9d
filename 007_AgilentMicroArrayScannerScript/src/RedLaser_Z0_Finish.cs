/*
 * Ends a red laser test session by closing the summary through the static
 * HWTestLibSupport.CloseSummary, then building the session summary. Its helper is built with a
 * fixed label instead of the instrument serial number, and it opens no report of its own.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    #region RedLaser_Z0_Finish

    public class RedLaser_Z0_Finish
    {
        #region Fields

        private ScriptEnvironment Env;
        private HWTestLibSupport HTLS;
        #endregion

        #region Setup

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }
        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test Z0: Finish.");
            Env.Report.WriteLine("-");
            HWTestLibSupport.CloseSummary();

            HTLS.GenerateSessionSummary();
        }
        #endregion
    }

    #endregion
}
