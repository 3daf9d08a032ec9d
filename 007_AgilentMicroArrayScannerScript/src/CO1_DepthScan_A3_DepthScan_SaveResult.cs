/*
 * Saves the depth-scan result produced by the analysis step, which it reads through the shared
 * CODepthScanResult object on the instrument. Run writes the best focus position to a new report
 * and, when the analysis marked the test passed, copies BestFocusValue into the autofocus
 * BestFocusPSDValue, pushes it into the instrument config and saves that config. Otherwise the
 * config is left unchanged and the report says so.
 */
using System;

using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;


namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO1_DepthScan_A3_DepthScan_SaveResult.
	/// </summary>
	public class CO1_DepthScan_A3_DepthScan_SaveResult
	{
		private ScriptEnvironment Env;
		private Instrument Instr;
		private ScannerMgrClass ScannerMgr;
		private ScanCollatorClass SC;

		private CODepthScanParamsClass DepthScanParams;
		private CODepthScanResultClass DepthScanResults;
		
		private string outputFolder = "";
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

			DepthScanParams = Instr.COP.CODepthScanParams;
			DepthScanResults = Instr.COP.CODepthScanResult;	
			
			// Starts as Fail so that an exit before the final assignment leaves a failing result.
			Env.ScriptResult = "Fail";
		}

		public void Run()
		{
			
			Env.Report.WriteLine("Setup Report Summary...");
			// Runs outside the try, so an exception here reaches neither the catch lines nor
			// CloseReport.
			HTLS.SetupReport(ref outputFolder, "CO1-DepthScan", "DepthScanSaveResult", "DepthScan");

			try
			{
				HTLS.ReportSectionHeader("Result");
				HTLS.WriteReportResult(String.Format("Best_Focus_Position: {0:0.0} um [0 +/- {1:0.0}] [{2}]", 
					DepthScanResults.BestFocusPosition*1E6, DepthScanParams.FocusOffsetSpec*1E6,
					(DepthScanResults.FocusOffsetPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
					
				if(DepthScanResults.Passed)
				{
					HTLS.WriteReportResult(String.Format("Result Saved"));

					//Save result and update config file
					ScannerMgr.Instrument.AutoFocus.AFFocusParams.BestFocusPSDValue =
						ScannerMgr.Instrument.COP.CODepthScanResult.BestFocusValue;
					// The order matters: the new value is set first, then copied into the
					// instrument config object, and only then is that config saved.
					ScannerMgr.Instrument.AutoFocus.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
					ScannerMgr.ConfigMgr.SaveInstrumentConfig();
				}
				else
				{
					HTLS.WriteReportResult(String.Format("Result not Saved"));
				}
				
				Env.ScriptResult = HTLS.testPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail;
			}
			catch (Exception e)
			{
				string errorStr = String.Format("Exception Occurred: {0}", e.Message);
				Env.Report.WriteLine(errorStr);
				HTLS.WriteReportResult("Test failed to execute: Test [" + HWTestLibSupport.Fail + "]");
				Env.ScriptResult = HWTestLibSupport.Fail;
				throw;
			}
			finally
			{
				HTLS.CloseReport();
			}
		}
	}
}
