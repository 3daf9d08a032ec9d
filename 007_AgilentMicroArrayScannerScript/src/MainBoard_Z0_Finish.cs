namespace Agilent.MicroArrayScanner.Script
{
    using System.Resources;
    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;

    /// <summary>
    /// Finish off test session.
    /// </summary>
    public class MainBoard_Z0_Finish
    {
        // Parent objects.
        private ScriptEnvironment Env;

        // Our references for ease of use.
        private HWTestLibSupport HTLS;
        

        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
        {
            Env = env;

            // This helper is created with a fixed name instead of the instrument serial number.
            HTLS = new HWTestLibSupport("SummaryGeneration");
        }


        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Main Board Test Z0: Finish.");
            Env.Report.WriteLine("-");

            // The shared summary is closed before the session summary is generated from it.
            HWTestLibSupport.CloseSummary();

            HTLS.GenerateSessionSummary();
            


        }  // END RUN() ================



    }
}
