/*
 * Starts the AutoFocus test summary. Setup caches the environment and instrument and builds the
 * support object from the instrument's serial number, make and model. Run then writes a banner to
 * the report and opens the summary under the "AutoFocus" group at the current test level.
 */
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
    using System.Windows.Forms;
    using SystemLib;
    using UtilLib;

    public class AutoFocus_A0_Setup
    {
        private ScriptEnvironment Env = null;
        private Instrument Instr = null;
        private HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoFocus Test A0: Setup.");
            Env.Report.WriteLine("-");
            HTLS.SetupSummary("AutoFocus", "AutoFocus Test Summary", Env.TestLevel);
        }
    }
}
