/*
 * Brings up a new green laser and, if its power settles, stores its initial current in the
 * instrument config and saves that config. Run waits for the TEC, then enables the laser at its
 * power setting through WaitForWarmup. The laser is put in standby whether or not it settled. Run
 * then writes the initial current draw to the summary, adding a failing stability line when the
 * power did not settle.
 */
using System;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class GreenLaser_B1_NewGreenLaser
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        private GreenLaserClass GL;

        HWTestLibSupport HTLS;

        private string outputFolder = "";
        private double CalibratedLaserPower;

        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            //Prepare the subsystems
            GL = (GreenLaserClass)Instr.GreenLaser;

            CalibratedLaserPower = Instr.GreenLaser.LaserParams.CalibratedPower;
            
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Green Laser Test B1: NewLaser.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "GreenLaser", "New Laser", "New Laser Test");  
            try
            {
                // The TEC wait comes before WaitForWarmup enables the laser.
                GL.WaitForTEC();

                // The power-stable result from GL.WaitForPowerStable; only true leads to a config
                // update.
                bool warmedUp = WaitForWarmup();
                if (warmedUp)
                {
                    SaveNewCurrentValue();
                }

                // Reached on both outcomes, so the laser ends in standby unless an exception was
                // thrown earlier.
                GL.Standby();

                HTLS.OpenSummaryCommentBlock();
                HTLS.WriteReportResult(string.Format( "InitialCurrentDraw: {0:F2} mA",
                                       GL.CurrentDrawToMWatt( (uint)GL.LaserParams.InitialCurrentDraw )) );
                // A failed warm-up shows in the summary as this line, after the current draw.
                if (!warmedUp)
                    HTLS.WriteReportResult("LaserPowerStable: [Fail]");
                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail;
            }
            catch (Exception e)
            {
                Env.ScriptResult = HWTestLibSupport.Fail;
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Warm-up the lasers
        /// </summary>
        public bool WaitForWarmup()
        {

            GL.Enable();
            GL.SetPower();

            return GL.WaitForPowerStable();
        }

        /// <summary>
        /// Save new laser current level
        /// </summary>
        public void SaveNewCurrentValue()
        {

            // The config object is updated first and then saved; saving alone would persist
            // whatever the config already held.
            GL.UpdateNewLaserInitialCurrent(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }
    }
}
