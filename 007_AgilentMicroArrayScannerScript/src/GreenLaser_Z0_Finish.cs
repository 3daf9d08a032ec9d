/*
 * Ends a green laser test session: Run closes the shared summary through the static
 * HWTestLibSupport.CloseSummary and then has an HTLS instance generate the session summary.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class GreenLaser_Z0_Finish
    {
        private ScriptEnvironment Env;
        HWTestLibSupport HTLS;

        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup( ScriptEnvironment env,
                           ScannerMgrClass scannerMgr )
        {
            Env = env;
            // Built with a fixed label where other tests pass the instrument serial number; the
            // scanner manager argument is not used.
            HTLS = new HWTestLibSupport( "SummaryGeneration" );
        }

        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine( "-" );
            Env.Report.WriteLine( "- Green Laser Test Z0: Finish." );
            Env.Report.WriteLine( "-" );

            HWTestLibSupport.CloseSummary();

            HTLS.GenerateSessionSummary();
        }
    }
}
