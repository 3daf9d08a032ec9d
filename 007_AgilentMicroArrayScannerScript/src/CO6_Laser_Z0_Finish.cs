/*
 * Finishes the laser check-out by writing a report banner and then calling the static
 * HWTestLibSupport.CloseSummary. It uses fully qualified SystemLib types, and Setup only stores
 * the environment that Run needs.
 */
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	//|   This class is used as a finish entry for Laser.
	//-------------------------------------------------------------------------------------------------
	public class CO6_Laser_Z0_Finish
	{
		//the subsystem
		Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment		Env;

		public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env,  Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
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
