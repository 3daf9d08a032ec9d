/*
 * Opens the FastStage test summary at the start of its sequence, passing the environment's test
 * level. Setup must run first so the report helper carries the instrument's serial number, make
 * and model.
 */
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class FastStage_A0_Setup
	{
		ScriptEnvironment Env;
		Instrument Instr;

        HWTestLibSupport HTLS;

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
            Env.Report.WriteLine("- FastStage Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("FastStage", "FastStage Test Summary", Env.TestLevel);
        }
    }
}
