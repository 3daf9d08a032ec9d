/*
 * Starts a lasers test session. Setup builds the test library helper from the instrument's serial
 * number, make and model. Run opens the session summary under the Lasers group and title, passing
 * the environment test level.
 */
using System.Reflection;            // For ability to introspect Repro Props
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class Lasers_A0_Setup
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
            Env.Report.WriteLine("- Lasers Test A0: Setup.");
            Env.Report.WriteLine("-");

            // This is the same call as the laser-board setup, with only the group name and summary
            // title changed.
            HTLS.SetupSummary("Lasers", "Lasers Test Summary", Env.TestLevel);
        }
    }
}
