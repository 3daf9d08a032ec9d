/*
 * Writes the main board banner and starts the board's test summary for the current test level
 * through HWTestLibSupport.SetupSummary.
 */
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
        public class MainBoard_A0_Setup
        {
            private ScriptEnvironment Env;
            private Instrument Instr;
            private HWTestLibSupport HTLS;

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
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
                Env.Report.WriteLine("- Main Board Test A0: Setup.");
                Env.Report.WriteLine("-");
                // "MainBoard" and the test level are passed to the helper, which sets up the
                // summary used by the board's later test scripts.
                HTLS.SetupSummary("MainBoard", "Main Board Test Summary", Env.TestLevel);
            }
        }
}
