/*
 * Ends the session: the summaries are closed through the static CloseSummary first, and only then
 * is the session summary generated, by a helper built with the name "SummaryGeneration" rather
 * than an instrument serial number.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class Optics_Z0_Finish
    {
        ScriptEnvironment Env;
        HWTestLibSupport HTLS;
        
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            this.Env = env;
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Optics Test Z0: Finish.");
            Env.Report.WriteLine("-");

            //close all summary handles.
            HWTestLibSupport.CloseSummary();

            //generate session summary
            HTLS.GenerateSessionSummary();
        }
    }
}
