/*
 * Finishes the PMT check-out by writing a banner to the script report and then closing the test
 * summary through the static HWTestLibSupport.CloseSummary. Setup only stores the environment that
 * Run writes to, so it must be called first.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	//|   This class is used as a finish entry for PMT.
	//-------------------------------------------------------------------------------------------------
	public class CO5_PMT_Z0_Finish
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
