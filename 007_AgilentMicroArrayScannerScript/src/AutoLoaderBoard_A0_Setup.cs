/*
 * Opens the AutoLoader board test sequence. Setup creates the report helper from the instrument's
 * serial number, make and model. Run writes a banner and starts the summary for the
 * AutoLoaderBoard group at the current test level.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoaderBoard_A0_Setup
    {
        private ScriptEnvironment Env;
        private Instrument Instr;

        private HWTestLibSupport HTLS;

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
            Env.Report.WriteLine("- AutoLoader Board Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("AutoLoaderBoard", "AutoLoader Board Test Summary", Env.TestLevel);
        }
    }
}
