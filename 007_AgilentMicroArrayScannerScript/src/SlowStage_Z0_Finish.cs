using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Last script of the slow stage set: closes the shared summary and builds the session report.
    /// </summary>
    public class SlowStage_Z0_Finish
    {
        private ScriptEnvironment Env;       // object
        private HWTestLibSupport HTLS;       // object

        // This method is called before every script is run
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        // This method is called to run the diagnostic script
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- SlowStage Test Z0: Finish.");
            Env.Report.WriteLine("-");

            // Static call, so it closes the summary shared across scripts rather than one tied to
            // this HTLS.
            HWTestLibSupport.CloseSummary();

            // Runs after the summary is closed so the session summary sees its final content.
            HTLS.GenerateSessionSummary();
        }
    }
}
