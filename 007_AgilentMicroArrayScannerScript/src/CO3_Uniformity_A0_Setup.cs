/*
 * Starts the CO3-Uniformity checkout run. Setup stores the script environment and builds the
 * hardware-test support object from the instrument. Run writes a banner and then opens the test
 * summary at the environment's test level.
 */
using System.Runtime.InteropServices;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;


namespace Agilent.MicroArrayScanner.Script
{
    public class CO3_Uniformity_A0_Setup
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// Setup must be called before Run, because Run uses Env and HTLS. The support object is
        /// keyed by the instrument serial number and is given its make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            // Initialize script environment
            Env = env;
            Instr = scannerMgr.Instrument;

            //HWTest support library
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("CO3-Uniformity", "Scanner Check Out Test Summary", Env.TestLevel);
        }
    }
}
