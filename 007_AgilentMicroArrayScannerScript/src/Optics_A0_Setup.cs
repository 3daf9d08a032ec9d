namespace Agilent.MicroArrayScanner.Script
{
    using System.Resources;
    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;

    /// <summary>
    /// Setup Optics tests.
    /// </summary>
    public class Optics_A0_Setup
    {
        // Parent objects.
        private ScriptEnvironment Env;
        private Instrument Instr;

        // Our helper class
        private HWTestLibSupport HTLS;


        // Our setup function.  Called from Agilent.MicroArrayScanner.HwTest..., with parent object references.
        public void Setup(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

        }


        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Optics Test A0: Setup.");
            Env.Report.WriteLine("-");

            // This starts the Optics summary at the current test level for the Optics tests that
            // follow.
            HTLS.SetupSummary("Optics", "Optics Test Summary", Env.TestLevel);

        }  // END RUN() ================

     


    }
}
