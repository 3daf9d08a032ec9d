/*
 * Saves a passed datum calibration into the instrument configuration and reports the values. Setup
 * gathers the instrument, its datum results and a report helper, and presets the result to Fail.
 * Run opens a report and, only when the datum result passed, moves the datum, laser and even/odd
 * offsets into the transform, configuration and scan protocol before saving the configuration. The
 * final result follows the helper's testPassed flag, and the report is closed whether or not Run
 * throws.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class CO2_Datum_A3_Datum_SaveResult 
	{
		private ScriptEnvironment Env;
		private Instrument Instr;
		private ScannerMgrClass ScannerMgr;
		private ScanCollatorClass SC;
		private CODatumParamsClass DatumParams;
		private CODatumResultClass DatumResults;

		// report output folder
		private string outputFolder = "";

		//Test Log File Header for BETA Test Result Report
		private HWTestLibSupport HTLS;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
			HTLS = new HWTestLibSupport(Instr.SerialNumber);
			HTLS.Make = Instr.Make;
			HTLS.Model = Instr.Model;
			SC = Instr.ScanCollator;
			DatumParams = Instr.COP.CODatumParams;
			DatumResults = Instr.COP.CODatumResult;
			// Preset to Fail so that a run that stops early leaves a failing result.
			Env.ScriptResult = "Fail";
		}
		public void Run() 
		{
			Env.Report.WriteLine(string.Format("Setup Report Summary..."));
			HTLS.SetupReport(ref this.outputFolder, "CO2-Datum", "DatumSaveResult", "Datum");

			try
			{
				HTLS.ReportSectionHeader("Result");
				if (DatumResults.Passed == true)
				{
					Transform transform = new Transform();
					// The datum goes through Transform into the instrument configuration, which
					// SaveInstrumentConfig writes out further down.
					transform.SetDatum(ScannerMgr.Instrument.COP.CODatumResult.DatumX, ScannerMgr.Instrument.COP.CODatumResult.DatumY);
					transform.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
					// Multiplying by 1000 gives mm, e.g. 0.01234 is reported as Datum_X:12.34 mm.
					HTLS.WriteReportResult(string.Format("Datum_X:{0:0.00} mm", ScannerMgr.Instrument.COP.CODatumResult.DatumX * 1000));
					HTLS.WriteReportResult(string.Format("Datum_Y:{0:0.00} mm", ScannerMgr.Instrument.COP.CODatumResult.DatumY * 1000));
					HTLS.WriteReportResult(string.Format(""));
										
					ScanProtocolClass.GreenLaserOffsetX = ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetX;
					ScanProtocolClass.GreenLaserOffsetY = ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetY;
					ScanProtocolClass.RedEvenOddOffset = ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset;
					// The single even/odd offset is applied to both the red and green channels.
					ScanProtocolClass.GreenEvenOddOffset = ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset;
					HTLS.WriteReportResult(string.Format("Even_Odd_Shift: {0} ", ScannerMgr.Instrument.COP.CODatumResult.EvenOddOffset));
					// Scaled by 1,000,000 and truncated to int, e.g. 0.0000127 is reported as 12
					// um.
					HTLS.WriteReportResult(string.Format("Laser_Offset_X: {0} um ", (int)(ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetX * 1000000)));
					HTLS.WriteReportResult(string.Format("Laser_Offset_Y: {0} um ", (int)(ScannerMgr.Instrument.COP.CODatumResult.GreenLaserOffsetY * 1000000)));
					ScannerMgr.ConfigMgr.SaveInstrumentConfig();
					HTLS.WriteReportResult(string.Format("Result Saved"));

				}
				else
				{
					HTLS.WriteReportResult(string.Format("Result not Saved"));
				}

				if(HTLS.testPassed)
					Env.ScriptResult = "Pass";
				else
					Env.ScriptResult = "Fail";				
			}
			catch(Exception ex)
			{
				string err = string.Format("Exception Occurred: {0}",ex.Message);
				Env.Report.WriteLine(err);
				HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
				Env.ScriptResult = "Fail";				
				// Rethrows after logging so the caller still sees the failure, and the finally
				// block still closes the report.
				throw;
			}
			finally
			{
				HTLS.CloseReport();
			}
		}
	}
}
