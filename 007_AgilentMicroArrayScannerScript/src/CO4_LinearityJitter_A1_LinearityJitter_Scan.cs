using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// LinearityJitter.
	/// </summary>
	public class CO4_LinearityJitter_A1_LinearityJitter_Scan
	{
		private ScriptEnvironment Env;
		private ScannerMgrClass ScannerMgr;
		private Instrument Instr;
		private COLinearityJitterParamsClass LinearityJitterParams;
		private COLinearityJitterResultClass LinearityJitterResults;

		// Subsystems being used.
		private FastStageClass FS;				// FastStage
		private SlowStageClass SS;				// SlowStage
		private AutoFocusClass AF;				// AutoFocus
		private DSPTraceClass  DSPTrace;		// DSPTrace
		private DAQClass DAQ;					// DAQSCC
		private SimClass Sim;

		// Workflows
		private CollateScanWf wfCollateScan;
		private SubmitToAGWWf wfSubmit;
		protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

		// Scan slot workflow return codes.
		WorkflowResult.ResultCodes wfResult;

		// If true then skip loader tests.
		bool SkipLoader;

		// Setup.
		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
			FS = Instr.FastStage;
			SS = Instr.SlowStage;
			AF = Instr.AutoFocus;
			Sim = Instr.Sim;
			DSPTrace = Instr.DSPTrace;
			DAQ = Instr.DAQ;
			LinearityJitterParams = Instr.COP.COLinearityJitterParams;
			LinearityJitterResults = Instr.COP.COLinearityJitterResult;

			// Only test level 2 skips the loader. Level 1 and any other level run it.
			switch (Env.TestLevel) 
			{
				case 1: SkipLoader = false; break;
				case 2: SkipLoader = true; break;
				default: SkipLoader = false; break;
			}
		}

		/// <summary>
		/// This script will do a scan using the linearity jitter parameters,
		/// then collate and submit the resulting image.
		/// </summary>
		public void Run() {
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Scan slot workflows test:");
			Env.Report.WriteLine("- Start the scan slot workflows.");
			Env.Report.WriteLine("-");

			// Create temporary slot for this test and initialize its parameters.
			SlotClass tmpSlot = new SlotClass(LinearityJitterParams.SlotNum);
			// The slot is built only for this test, with the slot number and protocol taken from
			// the linearity jitter parameters.
			tmpSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(LinearityJitterParams.Protocol);
			tmpSlot.CurScanType = ScanType.SCANTYPE_LINEARITYJITTER;

			// Enable lasers (assume they have enough warm-up time since they were turned off).
			((Lasers)Instr.RedLaser).Enable();
			((Lasers)Instr.RedLaser).SetPower(LinearityJitterParams.RedLaser.Default * 0.001);
			((Lasers)Instr.GreenLaser).Enable();
			((Lasers)Instr.GreenLaser).SetPower(LinearityJitterParams.GreenLaser.Default * 0.001);

			// Use workflows for loading, loader unloading is optional.
			wfResult = WorkflowResult.ResultCodes.Success; // default to success

			// Scan slot workflow test.
			try 
			{
				// SkipLoader is passed for both loader arguments, so loading and unloading are
				// skipped together.
				wfResult = ScannerMgr.DoScanSlotWorkflows(tmpSlot, SkipLoader, SkipLoader, null, Env);
			} 
			catch(Exception exc) 
			{
				// Indicate harware failure and save a message.
				wfResult = WorkflowResult.ResultCodes.WorkflowFailed;
				Env.Report.WriteLine(exc.Message);
			}

			// Log the reason (abort code) for workflow exit.
			string wfExitCode = m_Lex[(int)wfResult].FQName;
			Env.Report.WriteLine(string.Format("Scan slot workflows completed.  Result code = {0}", wfExitCode));
			// The slot is marked Scanned even when the scan workflow aborted, so collating and
			// submitting always go ahead.
			tmpSlot.ScanState = ScanStateType.SCAN_SCANNED;

			// Collate the image.
			Env.Report.WriteLine("Starting collate slot workflow...");
			ScanClass CurrentScan = tmpSlot.GetCurrentScanForCollating();
			wfCollateScan = new CollateScanWf(CurrentScan, ScannerMgr);
			wfCollateScan.Start(new ScannerWorkflow.WfExitCallback(OnCollateSlotExit));

			tmpSlot.ScanState = ScanStateType.SCAN_SCANNED;

			// Wait for the collate slot workflow to signal us, or timeout.
			Env.Report.WriteLine("Waiting for collate slot to finish...");
			// The wait is 2,400,000 ms, which is 40 minutes. A timeout still moves on to the
			// submit step, and fails the result below.
			bool collated = wfCollateScan.WaitForCompletion(2400000);
			Env.Report.WriteLine("Finished wait on colalte slot exit.");

			// Transfer the scan to Agilent.
			tmpSlot.ScanState = ScanStateType.SCAN_COLLATED;
			wfSubmit = new SubmitToAGWWf(CurrentScan, ScannerMgr);
			wfSubmit.Start(new ScannerWorkflow.WfExitCallback(OnSubmitScanExit));

			// Wait for the submit scan workflow to signal us, or timeout.
			Env.Report.WriteLine("Waiting for submit scan to finish...");
			// The wait is 600,000 ms, which is 10 minutes; a timeout fails the result below.
			bool submitted = wfSubmit.WaitForCompletion(600000);
			Env.Report.WriteLine("Finished wait on submit scan exit.");

			Env.Report.WriteLine(CurrentScan.ImageFileName);
			tmpSlot.CurState = SlotStateType.SLOT_COMPLETE;
			// The image file name is stored in the parameters whatever the outcome of the scan.
			LinearityJitterParams.TiffFile = CurrentScan.ImageFileName;
			Env.Report.WriteLine(string.Format("LinearityJitter Image: {0}", CurrentScan.ImageFileName));

			// The final result passes only when the scan, collate and submit workflows all finished
			// with success. The callbacks may have set ScriptResult earlier, but that value is
			// replaced here.
			Env.ScriptResult = "Fail";
			if(wfResult == WorkflowResult.ResultCodes.Success && collated && submitted
				&& wfCollateScan.WfResult == WorkflowResult.ResultCodes.Success && wfSubmit.WfResult == WorkflowResult.ResultCodes.Success)
				Env.ScriptResult = "Pass";
			if(wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
				Env.ScriptResult = "Cancelled";

		}

		protected void OnCollateSlotExit(ScannerWorkflow wf)
		{
			try 
			{
				Env.ScriptResult = "Fail";
				// This reads the scan workflow result, wfResult, not the result of the collate
				// workflow.
				string wfExitCode = m_Lex[(int)wfResult].FQName;
				Env.Report.WriteLine(string.Format("TestScanSlot workflow completed.  Activity result code = {0}", wfExitCode));
				// An operator-cancelled scan is marked Pass here, whereas Run marks the same code
				// as Cancelled.
				if(wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
					Env.ScriptResult = "Pass";
			} 
			catch(Exception exc) 
			{
				Env.Report.WriteLine(exc.Message);
			}
		}
		protected void OnSubmitScanExit(ScannerWorkflow wf)
		{
			try 
			{
				// Exceptions are caught and written to the report so they do not escape from the
				// workflow callback.
				Env.ScriptResult = "Fail";
				string wfExitCode = m_Lex[(int)wfSubmit.WfResult].FQName;
				Env.Report.WriteLine(string.Format("Submit Scan workflow completed.  Activity result code = {0}", wfExitCode));
				// Did the activity suceed?
				if(wfSubmit.WfResult == WorkflowResult.ResultCodes.Success) 
				{
					Env.ScriptResult = "Pass";
				}
			} 
			catch(Exception exc) 
			{
				Env.Report.WriteLine(exc.Message);
			}
		}

	}
}
