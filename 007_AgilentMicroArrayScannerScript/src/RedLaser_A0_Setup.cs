/*
 * Starts a red laser test session by opening a summary under the group "RedLaser" at the
 * environment's test level. Setup must run first because it builds HTLS from the instrument's
 * serial number, make and model.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.Script
{
	public class RedLaser_A0_Setup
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
			Env.Report.WriteLine("- Red Laser Test A0: Setup.");
			Env.Report.WriteLine("-");

			HTLS.SetupSummary("RedLaser", "Red Laser Test Summary", Env.TestLevel);
		}
	}
}
