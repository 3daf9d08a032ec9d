/*
 * Starts the scanner check-out test summary under the name CO5-PMT at the environment's test
 * level, using a helper created from the instrument's serial number, make and model.
 */
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO7_ScanCheck_A0_Setup.
	/// </summary>
	public class CO7_ScanCheck_A0_Setup
	{
		private ScriptEnvironment		Env;
		private Instrument				Instr;
        private HWTestLibSupport HTLS;

		public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr ) 
		{
			Env = env;
			Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
		}

		public void Run( ) 
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
            Env.Report.WriteLine("-");
            
            // Only the summary is set up here; no per-test report is opened.
            HTLS.SetupSummary("CO5-PMT", "Scanner Check Out Test Summary", Env.TestLevel);
		}
	}
}
