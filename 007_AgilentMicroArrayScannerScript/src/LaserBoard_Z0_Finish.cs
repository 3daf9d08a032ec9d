/*
 * Ends a laser-board test session. Run closes the shared summary through the static CloseSummary,
 * then a library instance built with the fixed label "SummaryGeneration" instead of a serial
 * number generates the session summary.
 */
using System.Reflection;            // For ability to introspect Repro Props
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class LaserBoard_Z0_Finish
    {
        #region Script Vars

        private ScriptEnvironment Env;

        // HWTest Libray
        HWTestLibSupport HTLS;

        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Laser Board Test Z0: Finish.");
            Env.Report.WriteLine("-");

            HWTestLibSupport.CloseSummary();
            HTLS.GenerateSessionSummary();
        }
    }
}
