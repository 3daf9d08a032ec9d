/*
 * Starts the PSD board test summary by building a support object from the instrument serial
 * number, make and model. Run then calls SetupSummary with the board name, a title and the
 * environment's test level. Setup must run before Run, because Run uses Env and HTLS.
 */
using System.Windows.Forms;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class PSDBoard_A0_Setup
    {
        #region Reference Declarations
        private ScriptEnvironment Env;
        private Instrument Instr;
        private HWTestLibSupport HTLS;
        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            // setup report file
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PSD Board Test A0: Setup.");
            Env.Report.WriteLine("-");


            HTLS.SetupSummary("PSDBoard", "PSD Board Test Summary",Env.TestLevel);
        }
    }
}
