/*
 * Closes out the autoloader board self-test session. Setup keeps the environment and builds the
 * helper from a fixed label instead of an instrument serial number. Run writes a banner, closes
 * the summary through a static call, and then has the helper generate the session summary.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

/// <summary>
/// Script to Wrap AutoLoader Board Self-Test.
/// 
/// 2015/06/15 - Initial release.
/// </summary>
namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoaderBoard_Z0_Finish
    {
        // class objects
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
            Env.Report.WriteLine("- AutoLoader Board Test Z0: Finish.");
            Env.Report.WriteLine("-");

            HWTestLibSupport.CloseSummary();
            HTLS.GenerateSessionSummary();
        }
    }
}
