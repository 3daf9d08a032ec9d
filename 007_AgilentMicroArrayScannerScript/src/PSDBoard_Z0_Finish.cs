/*
 * Ends the PSD board session. The static CloseSummary runs first, then GenerateSessionSummary runs
 * on an instance labelled "SummaryGeneration" instead of an instrument serial number.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;


namespace Agilent.MicroArrayScanner.Script
{
	public class PSDBoard_Z0_Finish
	{
		ScriptEnvironment Env;
		HWTestLibSupport HTLS;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;

			HTLS = new HWTestLibSupport("SummaryGeneration");
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- PSD Board Test Z0: Finish.");
			Env.Report.WriteLine("-");

			HWTestLibSupport.CloseSummary();
			HTLS.GenerateSessionSummary();
		}

	}
}
