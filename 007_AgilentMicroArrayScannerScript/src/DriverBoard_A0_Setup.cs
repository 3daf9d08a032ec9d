/*
 * Starts the driver board test sequence by writing a banner and creating the driver board summary.
 * SetupSummary gets a folder name, a title and the environment's test level, and later steps build
 * on the summary it opens. Setup must run first so that HTLS carries the instrument's serial
 * number, make and model.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.DataProcLib;
using D = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;

namespace Agilent.MicroArrayScanner.Script
{
	using make = ScannerLexicon;

	public class DriverBoard_A0_Setup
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
		} // Setup()

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Driver Board Test A0: Setup.");
			Env.Report.WriteLine("-");
			
			// "DriverBoard" is the folder name that DriverBoard_A01 later reads back as its test
			// group.
			HTLS.SetupSummary("DriverBoard", "Driver Board Test Summary", Env.TestLevel);
		} // Run()
	}
}
