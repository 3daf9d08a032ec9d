/*
 * Resets the PM counters through the scanner manager; Setup must run first to store the references
 * Run uses.
 */
using System;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.Script;



namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Description of Misc_ResetPMCounts.
	/// </summary>
	public class Misc_ResetPMCounts
	{
		ScriptEnvironment Env = null;
		Instrument Instr = null;
		Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass ScannerMgr = null;    
		Agilent.MicroArrayScanner.SubSysLib.ScanCollatorClass SC;
		Agilent.MicroArrayScanner.SystemLib.CODatumParamsClass DatumParams;
		Agilent.MicroArrayScanner.SystemLib.CODatumResultClass DatumResults;

		public void Setup(ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
		{			
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = scannerMgr.Instrument;
			SC = Instr.ScanCollator;			
			DatumParams = Instr.COP.CODatumParams;
			DatumResults = Instr.COP.CODatumResult;
			
			// The result starts as Pass and only the catch in Run changes it, so a reset that
			// returns normally leaves Pass.
			Env.ScriptResult = "Pass";
		}
		
		public void Run()
		{
			try
			{
				ScannerMgr.ResetPMCounters();
			}
			catch (Exception ex)
			{
				// A failing reset is logged, marks the script Fail and is rethrown to the caller.
				string s = String.Format("Exception Occurred: {0}", ex.Message);
				Env.Report.WriteLine(s);
				Env.ScriptResult = "Fail";
				throw;
			}
		}
		
	}
}
