/*
 * Starts the autoloader test session. Setup builds the report helper from the instrument's serial
 * number, make and model. Run writes a banner and opens the summary under the Autoloader group,
 * passing the environment's test level, the same value other scripts read to pick their
 * parameters.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

/// <summary>
/// Script to Autoloader Test.
/// 
/// 2011/11/26 - Automation Test Script.
/// </summary>
namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_A0_Setup
    {
        
        // class objects
        ScriptEnvironment Env;
        Instrument Instr;
        HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber );
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Autoloader Test A0: Setup.");
            Env.Report.WriteLine("-");
            HTLS.SetupSummary("Autoloader", "Autoloader Test Summary", Env.TestLevel);
        }
    }
}
