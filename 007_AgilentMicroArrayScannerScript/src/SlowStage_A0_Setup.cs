/*
 * Starts a SlowStage test session: it identifies the instrument to the helper and opens a summary
 * titled for the SlowStage group at the current test level, with no hardware access, report or
 * script result.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    #region SlowStage_A0_Setup

    public class SlowStage_A0_Setup
    {
        #region Fields

        private ScriptEnvironment Env;
        private Instrument Instr;
        private HWTestLibSupport HTLS;

        #endregion

        #region Setup

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }
        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- SlowStage Test A0: Setup.");
            Env.Report.WriteLine("-");

            // The test level from the environment is passed to the summary along with the group
            // name and title.
            HTLS.SetupSummary("SlowStage", "SlowStage Test Summary", Env.TestLevel);
        }
        #endregion
    }

    #endregion
}
