/*
 * Opens the "CO6-Laser" check-out summary: Setup builds an HWTestLibSupport from the instrument's
 * serial number, make and model, and Run writes a banner to the script report and then starts the
 * summary at the current test level.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;


namespace Agilent.MicroArrayScanner.Script
   {
    public class CO6_Laser_A0_Setup
        {
        ScriptEnvironment Env;
        Instrument Instr;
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
            Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("CO6-Laser", "Scanner Check Out Test Summary", Env.TestLevel);
            }
        }
    }
