/*
 * Reads back a laser's calibrated power values, reports them with pass or fail marks, and writes
 * each laser's results to its own report. Setup takes the laser selected for calibration; if none
 * is selected, Run handles the red laser and then the green one. For each laser, Run enables it,
 * sets its power and waits for the power to settle before reading. The finally block always
 * returns the laser to standby and closes its report.
 */
using System;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO6_Laser_A3_Calib_SaveResult.
	/// </summary>
	public class CO6_Laser_A3_Calib_SaveResult
	{
		private ScriptEnvironment		Env;
		private ScannerMgrClass			ScannerMgr;
		private Instrument				Instr;
		/// <summary>
		/// Stays true when a laser was selected for calibration; false makes Run pick the lasers
		/// itself.
		/// </summary>
		private bool					bNoWizard = true;
		
		Lasers							CurLaser;
		private string					outputFolder = "";
        private HWTestLibSupport HTLS;


		public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr ) 
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;

			CurLaser = Lasers.SelectedForCalibration;
			
			if (CurLaser == null)
				bNoWizard = false;
		}

		public void Run( ) 
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Lasers Test A3: Calibration Results.");
            Env.Report.WriteLine("-");

			bool bGoToBlue = false;	//If there is no wizard, then it needs to go through both red and green laser, red is first.

			do
			{
				if (!bNoWizard)
				{
					// With no selected laser, the first pass sees CurLaser null, picks red and
					// sets bGoToBlue so the loop repeats. The second pass sees red already set,
					// picks green and clears bGoToBlue, so exactly two passes run.
					bGoToBlue = CurLaser == null;
					CurLaser = CurLaser != null ? (Lasers)Instr.GreenLaser : Instr.RedLaser;
				}
				string colorName = CurLaser.LaserName;
				HTLS.SetupReport(ref outputFolder, "CO6-Laser", CurLaser.LaserName + "Laser", "Laser Calibrated Parameters");
				HTLS.WriteReportResult("");

				try 
				{
					CurLaser.Enable();
					CurLaser.SetPower();
					CurLaser.WaitForPowerStable();

					HTLS.OpenSummaryCommentBlock();

					double laserPower = 0.0;
					// Power readings are multiplied by 1000 to match the mW labels. The internal
					// power passes only between 12.74 and 13.26 inclusive, which is 13 plus or
					// minus 0.26.
					laserPower = CurLaser.InternalPower*1000;
					bool bPassed = laserPower <= 13.26 && laserPower >= 12.74;
                    HTLS.WriteReportResult(colorName + string.Format("LaserPower: {0:0.00} mW [13 +/- 0.26 mW][{1}]", laserPower, bPassed?"Pass":"Fail"));
                    HTLS.WriteSummaryResult(colorName + string.Format("_Laser_Power: {0:0.00} mW [13 +/- 0.26  mW][{1}]", laserPower, bPassed ? "Pass" : "Fail"));

                    double externalPower = 0.0;
                    externalPower = CurLaser.ExternalPower*1000;
                    bool bPassed2 = externalPower > 11;
                    HTLS.WriteReportResult(colorName + string.Format("LaserExternalPower: {0:0.00} mW [ > 11.0 mW][{1}]", externalPower, bPassed2 ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(colorName + string.Format("_Laser_External_Power: {0:0.00} mW [ > 11.0 mW][{1}]", externalPower, bPassed2 ? "Pass" : "Fail"));

					// bPassed is reused for the DAC full-scale check, which must exceed 15.
					laserPower = CurLaser.LaserParams.PowerDACFullScale*1000;
					bPassed = laserPower > 15;
                    HTLS.WriteReportResult(colorName + string.Format("DACFullScale: {0:0.00} mW [> 15 mW][{1}]", laserPower, bPassed ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(colorName + string.Format("_DAC_Full_Scale: {0:0.00} mW [> 15 mW][{1}]", laserPower, bPassed ? "Pass" : "Fail"));

					// The offset and photodiode ADC values below are reported without a pass or
					// fail mark.
					laserPower = CurLaser.LaserParams.PowerDACOffset*1000;
                    HTLS.WriteReportResult(colorName + string.Format("DACOffset: {0:0.00} mW", laserPower));

					laserPower = CurLaser.LaserParams.InternalPowerADCFullScale*1000;
                    HTLS.WriteReportResult(colorName + string.Format("IntPhotodiodeADCFullScale: {0:0.00} mW", laserPower));

					laserPower = CurLaser.LaserParams.InternalPowerADCOffset*1000;
                    HTLS.WriteReportResult(colorName + String.Format("IntPhotodiodeADCOffset: {0:0.00} mW [~1 mW]", laserPower));

					laserPower = CurLaser.LaserParams.ExternalPowerADCFullScale*1000;
                    HTLS.WriteReportResult(colorName + string.Format("ExtPhotodiodeADCFullScale: {0:0.00} mW", laserPower));

					laserPower = CurLaser.LaserParams.ExternalPowerADCOffset*1000;
                    HTLS.WriteReportResult(colorName + string.Format("ExtPhotodiodeADCOffset: {0:0.00} mW [~1 mW]", laserPower));

					HTLS.CloseSummaryCommentBlock();
				} 
				catch (Exception ex)
				{
					// A failure marks the whole script as Fail and writes a failure line for this
					// laser; in the two-laser case the loop still goes on to the next laser.
					Env.Report.WriteLine(ex.Message);
					Env.ScriptResult="Fail";
					HTLS.WriteReportResult(string.Format("{0} Laser Power [Fail]", CurLaser.LaserName));
                    HTLS.WriteSummaryResult(string.Format("{0} Laser Power [Fail]", CurLaser.LaserName));
				} 
				finally
				{
					CurLaser.Standby();
					HTLS.CloseReport();
				} 
			} while (bGoToBlue);
		}
	}
}
