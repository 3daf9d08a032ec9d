/*
 * Closes the session summary and then generates the summary report from it, using a helper created
 * with a fixed name instead of a serial number.
 */
using System.Windows.Forms;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for AutoLoader_Z0_Finish.
	/// </summary>
	public class AutoLoader_Z0_Finish
	{
		private ScriptEnvironment	Env;
		private HWTestLibSupport    HTLS;

		public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr ) 
		{
			Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
		}

		public void Run() 
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test Z0: Finish.");
            Env.Report.WriteLine("-");
			// A static call, so it needs no instance; it runs before the instance generates the
			// summary.
			HWTestLibSupport.CloseSummary( );
            HTLS.GenerateSessionSummary();
		}
	}
}
