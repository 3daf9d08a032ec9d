/*
 * Ends the CO4 linearity and jitter checkout sequence. Setup keeps only the environment. Run
 * writes a finishing banner and closes the test summary through a static call on the support
 * library.
 */
using System.Runtime.InteropServices;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class CO4_LinearityJitter_Z0_Finish
    {
        private ScriptEnvironment Env;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test Z0: Finish.");
            Env.Report.WriteLine("-");
            HWTestLibSupport.CloseSummary();
        }
    }
}
