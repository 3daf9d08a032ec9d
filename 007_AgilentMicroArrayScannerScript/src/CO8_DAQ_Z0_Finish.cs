/*
 * Runs last in the CO8 sequence: it writes a finish banner to the environment report and then
 * closes the shared summary through a static HWTestLibSupport call. Setup only stores the
 * environment.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using Agilent.MicroArrayScanner.CommLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.Script;
    using UtilLib.Lexicon.DataAcquisition;

    public class CO8_DAQ_Z0_Finish
    {
        private ScriptEnvironment Env;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test Z0: Finish.");
            Env.Report.WriteLine("-");

            // The call is static, so it needs no instance, serial number or instrument.
            HWTestLibSupport.CloseSummary();
        }
    }
}
