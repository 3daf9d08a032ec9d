/*
 * Starts a laser-board test session. Setup builds the test library helper from the instrument's
 * serial number, make and model. Run opens the session summary under the LaserBoard group and
 * title, passing the environment test level.
 */
using System.Reflection;            // For ability to introspect Repro Props
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class LaserBoard_A0_Setup
    {
        #region Script Vars
        private ScriptEnvironment Env;
        private Instrument Instr;

        // HWTest Libray
        HWTestLibSupport HTLS;
        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Laser Board Test A0: Setup.");
            Env.Report.WriteLine("-");

            // The Z0 Finish script later closes this summary through the static
            // HWTestLibSupport.CloseSummary.
            HTLS.SetupSummary("LaserBoard", "Laser Board Test Summary", Env.TestLevel);
        }
    }
}
