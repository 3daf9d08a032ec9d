/*
 * Ends a FastStage test session: Run writes a banner to the script report, closes the shared
 * summary through the static CloseSummary, and only then has an HWTestLibSupport instance generate
 * the session summary.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using Agilent.MicroArrayScanner.SystemLib;
  using Agilent.MicroArrayScanner.UtilLib;

    public class FastStage_Z0_Finish
    {
        ScriptEnvironment Env;
        HWTestLibSupport HTLS;

        #region IScript Members

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- FastStage Test Z0: Finish.");
            Env.Report.WriteLine("-");
            HWTestLibSupport.CloseSummary();
            HTLS.GenerateSessionSummary();
        }

        #endregion
    }
}
