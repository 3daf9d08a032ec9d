/*
 * Opens the PMT board test summary: SetupSummary is called with the "PMTBoard" group, its title
 * and the environment's test level, on a helper tagged with the instrument's serial number, make
 * and model.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_A0_Setup
    {
        ScriptEnvironment Env;
        Instrument Instr;
        HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            this.Env = env;
            this.Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("PMTBoard", "PMT Board Test Summary", Env.TestLevel);
        }
    }
}
