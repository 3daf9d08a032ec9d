/*
 * Ends the depth-scan check-out sequence by writing a banner and closing the shared test summary
 * through the static HWTestLibSupport.CloseSummary.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for Z0_Finish.
	/// </summary>
	public class CO1_DepthScan_Z0_Finish
	{
		private ScriptEnvironment Env;
		
		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Scanner Check Out Test Z0: Finish.");
			Env.Report.WriteLine("-");

			HWTestLibSupport.CloseSummary();

		}
	}


}
