/*
 * Starts the datum check-out summary: Setup builds an HWTestLibSupport tagged with the
 * instrument's serial number, make and model, and Run opens a summary named CO2-Datum at the
 * environment's test level.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO2_Datum_A0_Setup.
	/// </summary>
	public class CO2_Datum_A0_Setup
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

			HTLS.SetupSummary("CO2-Datum", "Scanner Datum Test Summary", Env.TestLevel);
		}
	}
}
