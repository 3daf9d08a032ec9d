/*
 * Ends the driver board sequence: it writes a finish banner, closes the shared summary, and then
 * builds a session summary. Setup creates HTLS from a fixed label instead of an instrument serial
 * number, so this step reads nothing from the instrument.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.DataProcLib;
using D = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
    using make = ScannerLexicon;

    public class DriverBoard_Z0_Finish
    {
        private ScriptEnvironment Env;
        private HWTestLibSupport HTLS;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            // The fixed string is passed where other steps pass the instrument's serial number.
            HTLS = new HWTestLibSupport("SummaryGeneration");
        } // Setup()

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Driver Board Test Z0: Finish.");
            Env.Report.WriteLine("-");

            HWTestLibSupport.CloseSummary();
            // Runs after the static CloseSummary call, so the session summary is generated once
            // the driver board summary has been closed.
            HTLS.GenerateSessionSummary();
        }
    }
}
