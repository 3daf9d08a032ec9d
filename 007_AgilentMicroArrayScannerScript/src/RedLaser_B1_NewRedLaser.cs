/*
 * Brings a red laser up and, only if its power becomes stable, stores its new initial current in
 * the instrument configuration and saves it. Run waits in RL.WaitForTEC, enables the laser at its
 * set power, and waits for stable power. It then puts the laser in standby and reports the initial
 * current draw. The verdict is Pass only when the report library passed and the warmup succeeded.
 */
using System;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    #region RedLaser_B1_NewRedLaser

    public class RedLaser_B1_NewRedLaser
    {
        #region Fields

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private RedLaserClass RL;
        private HWTestLibSupport HTLS;

        private string outputFolder = "";

        double CalibratedLaserPower;

        #endregion

        #region Setup

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;

            Instr = ScannerMgr.Instrument;
            RL = Instr.RedLaser;

            CalibratedLaserPower = Instr.RedLaser.LaserParams.CalibratedPower;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }
        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test B1: NewLaser.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "RedLaser", "New Laser", "New Laser Test");

            try
            {

                RL.WaitForTEC();

                // If WaitForPowerStable returns false, the configuration is left unchanged and a
                // LaserPowerStable failure is written inside the summary block.
                bool warmedUp = WaitForWarmup();
                if (warmedUp)
                {
                    SaveNewCurrentValue();
                }

                // Standby follows whether or not the warmup succeeded, but is skipped if an
                // earlier call throws.
                RL.Standby();

                HTLS.OpenSummaryCommentBlock();

                HTLS.WriteReportResult("InitialCurrentDraw: " + RL.CurrentDrawToMWatt((uint)RL.LaserParams.InitialCurrentDraw).ToString("F2") + " mA");
                if (!warmedUp)
                    HTLS.WriteReportResult("LaserPowerStable: [Fail]");

                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = (HTLS.testPassed && warmedUp) ? "Pass" : "Fail";

            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string eMsg = string.Format("Exception Occurred: {0}", ex.Message);
                // The script is marked Fail and the exception is rethrown; the report is still
                // closed in finally.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }
        #endregion

        #region public

        public bool WaitForWarmup()
        {
            RL.Enable();
            RL.SetPower();
            return RL.WaitForPowerStable();
        }

        /// <summary>
        /// Order matters: the laser writes its new value into the in-memory instrument
        /// configuration first, then the configuration manager saves it.
        /// </summary>
        public void SaveNewCurrentValue()
        {
            RL.UpdateNewLaserInitialCurrent(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }
        #endregion
    }

    #endregion
}
