/*
 * Starts the EMC test sequence by writing a banner and creating the EMC summary, using the
 * environment's test level. Setup must run first so that HTLS carries the instrument's serial
 * number, make and model.
 */
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using System.Windows.Forms;

namespace Agilent.MicroArrayScanner.Script
{
    public class EMC_A0_Setup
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
            Env.Report.WriteLine("- EMC Test A0: Setup.");
            Env.Report.WriteLine("-");

            // The arguments are the summary folder name, the title and the test level, in the same
            // form as the driver board setup.
            HTLS.SetupSummary("EMC", "EMC Test Summary", Env.TestLevel);
        } // Run()
    }
}
