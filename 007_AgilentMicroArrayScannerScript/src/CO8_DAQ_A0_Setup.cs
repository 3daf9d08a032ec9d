/*
 * Opens a check-out summary for the DAQ tests. Setup creates an HWTestLibSupport from the
 * instrument's serial number, make and model. Run then writes a banner and calls SetupSummary with
 * the "CO5-PMT" name, the summary title and Env.TestLevel. Setup must be called before Run.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	//|   This class is used as a Setup entry for DAQ.
	//-------------------------------------------------------------------------------------------------
	public class CO8_DAQ_A0_Setup
	{
		ScriptEnvironment		Env;
		Instrument				Instr;
		HWTestLibSupport		HTLS;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env 		= env;
			Instr 		= scannerMgr.Instrument; 
			HTLS        = new HWTestLibSupport(Instr.SerialNumber); 
			HTLS.Make   = Instr.Make; 
			HTLS.Model  = Instr.Model; 
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
			Env.Report.WriteLine("-");

			HTLS.SetupSummary("CO5-PMT","Scanner Check Out Test Summary", Env.TestLevel);
		}
	}
}
