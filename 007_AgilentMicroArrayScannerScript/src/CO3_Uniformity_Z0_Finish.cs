/*
 * Finishes the uniformity check-out by writing a banner to the script report and then calling the
 * static HWTestLibSupport.CloseSummary to close the test summary. Setup only keeps the script
 * environment, and it must run before Run uses it.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	//|   This class is used as a finish entry for all Depth Scan script.
	//-------------------------------------------------------------------------------------------------
	public class CO3_Uniformity_Z0_Finish
	{
		//the subsystem
		ScriptEnvironment		Env;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env				= env;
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
