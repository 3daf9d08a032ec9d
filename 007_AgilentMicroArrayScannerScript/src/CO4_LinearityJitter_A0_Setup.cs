/*
 * Starts the linearity/jitter check-out sequence. Setup builds a report helper labelled with the
 * instrument's serial number, make and model. Run writes a banner and opens this test's summary
 * report at the environment's test level.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class CO4_LinearityJitter_A0_Setup 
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
			Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
			Env.Report.WriteLine("-");

			HTLS.SetupSummary("CO4-LinearityJitter", "Scanner Check Out Test Summary", Env.TestLevel);
		}
	}
}
