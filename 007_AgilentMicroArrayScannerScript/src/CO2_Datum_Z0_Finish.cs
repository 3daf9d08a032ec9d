/*
 * Ends the datum check-out sequence by writing a closing banner to the script report, then closing
 * the summary report through the static HWTestLibSupport.CloseSummary.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class CO2_Datum_Z0_Finish
	{
		private ScriptEnvironment Env;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr) 
		{
			Env = env;
		}

		public void Run() {
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Scanner Check Out Test Z0: Finish.");
			Env.Report.WriteLine("-");

			// Close HW Test Beta Summary Report File
			HWTestLibSupport.CloseSummary();

		}
	}
}
