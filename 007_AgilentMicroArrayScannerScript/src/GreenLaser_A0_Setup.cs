/*
 * Starts a Green Laser test run. Setup builds an HWTestLibSupport stamped with the instrument's
 * serial number, make and model. Run writes a banner and sets up a GreenLaser summary at the
 * environment's test level.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using Agilent.MicroArrayScanner.SystemLib;
  using Agilent.MicroArrayScanner.UtilLib;

    public class GreenLaser_A0_Setup
    {
        ScriptEnvironment Env;
    Instrument Instr;
        HWTestLibSupport HTLS;

        #region IScript Members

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
            Env.Report.WriteLine("- Green Laser Test A0: Setup.");
            Env.Report.WriteLine("-");
      HTLS.SetupSummary("GreenLaser", "Green Laser Test Summary", Env.TestLevel);
    }

        #endregion
    }
}
