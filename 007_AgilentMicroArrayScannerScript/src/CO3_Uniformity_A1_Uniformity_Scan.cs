using System;

using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Workflow = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	/// COUniformity_A1_UniformityScan
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public class CO3_Uniformity_A1_Uniformity_Scan
	{
		//the subsystem
		ScriptEnvironment			Env;
		ScannerMgrClass				ScannerMgr;
		Instrument					Instr;
		COUniformityParamsClass		UniformityParams;
		COUniformityResultClass		UniformityResults;
		FastStageClass				FS;
		SlowStageClass				SS;
		AutoFocusClass				AF;
		DSPTraceClass				DSPTrace;
		DAQClass					DAQ;
		SimClass					Sim;


		//scan collate submit workflows variables
		CollateScanWf				wfCollateScan;
		SubmitToAGWWf				wfSubmit;

		protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
		Workflow.WorkflowResult.ResultCodes		wfResult;
		//the flag of skip loader
		bool SkipLoader;

		/// <summary>
		/// Builds its references in Setup so Run can use them; the loader skip flag is true only at
		/// SR2_TEST, and every other level, SR1 included, initializes the loader.
		/// </summary>
		public void Setup(ScriptEnvironment env,  ScannerMgrClass scannerMgr)
		{
			//initialize script environment
			Env				= env;
			ScannerMgr		= scannerMgr;
			Instr			= ScannerMgr.Instrument; 
			FS				= Instr.FastStage;
			SS				= Instr.SlowStage;
			AF				= Instr.AutoFocus;
			Sim				= Instr.Sim;
			DSPTrace		= Instr.DSPTrace;
			DAQ				= Instr.DAQ;
			UniformityParams = Instr.COP.COUniformityParams;
			UniformityResults= Instr.COP.COUniformityResult;

			//Chcek which test level to set loaderskip.
			if(Env.TestLevel == 1)
			{
				SkipLoader = false;//need to initialize loader
			}
			else if(Env.TestLevel == 2)
			{
				SkipLoader = true;
			}
			else
			{
				SkipLoader = false;
			}
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Scan slot workflows test:");
			Env.Report.WriteLine("- Start the scan slot workflows.");
			Env.Report.WriteLine("-");
			//initialize slot object
			SlotClass Slot = new SlotClass(UniformityParams.SlotNum);
			// The protocol is looked up by the name held in the uniformity params, and the scan
			// type is forced to a depth scan.
			Slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(UniformityParams.Protocol);
			Slot.CurScanType = ScanType.SCANTYPE_DEPTHSCAN;
			//assign the laser power value to the default ones
			( (Lasers)Instr.RedLaser ).Enable();
			( (Lasers)Instr.RedLaser ).SetPower(UniformityParams.RedLaser.Default * 0.001);
			( (Lasers)Instr.GreenLaser ).Enable();
			( (Lasers)Instr.GreenLaser ).SetPower(UniformityParams.GreenLaser.Default * 0.001);

			// Starts as Success so that only an exception from the scan call or its returned code
			// can change it; an exception maps to Failed and its message goes to the report.
			wfResult = Workflow.WorkflowResult.ResultCodes.Success;
			try
			{
				//scan slot
				wfResult = ScannerMgr.DoScanSlotWorkflows(Slot, SkipLoader, SkipLoader, null, Env);
			}
			catch(Exception Ex)
			{
				wfResult = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
				Env.Report.WriteLine(Ex.Message);
			}
			//get the result short description
			string wfShortRes = m_Lex[ (int)wfResult].FQName;
			string s = String.Format("Scan slot workflows completed.  Result code = {0}", wfShortRes);
			Env.Report.WriteLine(s);
			//second part of the test, collate the scans
			//complete scanning
			Slot.ScanState = ScanStateType.SCAN_COLLATING;

			Env.Report.WriteLine("Starting collate slot workflow...");
			// Collate and submit run even when the scan failed or was cancelled; only the final
			// ScriptResult reflects the scan result.
			ScanClass MyScan = Slot.GetCurrentScanForCollating();
			wfCollateScan = new CollateScanWf(MyScan, ScannerMgr);
			wfCollateScan.Start(new ScannerWorkflow.WfExitCallback(OnCollateSlotExit));
			Slot.ScanState = ScanStateType.SCAN_SCANNED;
			Env.Report.WriteLine("Waiting for collate slot to finish...");
			// Waits up to 2400000 ms (40 minutes) for collation; the next lines run whether the
			// wait ended by completion or by timeout.
			bool collated = wfCollateScan.WaitForCompletion(2400000 );
			Env.Report.WriteLine("Finished wait on colalte slot exit.");
			Slot.ScanState	= ScanStateType.SCAN_COLLATED;
			//submit scan
			wfSubmit = new SubmitToAGWWf(MyScan, ScannerMgr);
			wfSubmit.Start(new ScannerWorkflow.WfExitCallback(OnSubmitScanExit));
			Env.Report.WriteLine("Waiting for submit scan to finish...");
			// Waits up to 600000 ms (10 minutes) for the submit workflow.
			bool submitted = wfSubmit.WaitForCompletion(600000);
			Env.Report.WriteLine("Finished wait on submit scan exit.");
			Env.Report.WriteLine(MyScan.ImageFileName);
			Slot.CurState	= SlotStateType.SLOT_COMPLETE;

			//get the tiff image file name (depth scan)
			UniformityParams.TiffFile	= MyScan.ImageFileName;
			Env.Report.WriteLine(string.Format("DepthScan Image: {0}", MyScan.ImageFileName));

			// Both exit callbacks also write ScriptResult, but the value set here is written after
			// both waits and decides the script result: Pass only on a successful scan, collate and
			// submit, Cancelled on cancel, otherwise Fail.
			Env.ScriptResult = "Fail";
			if ( wfResult == Workflow.WorkflowResult.ResultCodes.Success && collated && submitted
				&& wfCollateScan.WfResult == Workflow.WorkflowResult.ResultCodes.Success && wfSubmit.WfResult == Workflow.WorkflowResult.ResultCodes.Success )
			{
				Env.ScriptResult = "Pass";
			}
			else
			{
				if ( wfResult == Workflow.WorkflowResult.ResultCodes.ScanSlotCancelled )
				{
					Env.ScriptResult = "Cancelled";
				}
			}

		}
		// Called when a CollateScanWf exits.
		protected void OnCollateSlotExit(ScannerWorkflow wf)
		{
			try
			{
				Env.ScriptResult = "Fail";
				// Reports the scan workflow result saved in wfResult, not the collate workflow's
				// own result.
				string actResult = m_Lex[(int)wfResult].FQName;
				Env.Report.WriteLine(string.Format("TestScanSlot workflow completed.  Activity result code = {0}", actResult));
				// Evaluate the result
				if ( wfResult == Workflow.WorkflowResult.ResultCodes.ScanSlotCancelled )
				{
					Env.ScriptResult = "Pass";
				}

			}
			catch ( Exception e)
			{
				Env.Report.WriteLine(e.Message);
			}
		}
		// Called when a SubmitToAGWWf exits.
		protected void OnSubmitScanExit(ScannerWorkflow wf)
		{
			try
			{
				Env.ScriptResult = "Fail";
				// The code logged here is the collate workflow's, while the pass check below uses
				// the submit workflow's.
				string actResult = m_Lex[(int)wfCollateScan.WfResult].FQName;
				Env.Report.WriteLine(string.Format("Submit Scan workflow completed.  Activity result code = {0}",  actResult));
				// Evaluate the result
				if ( wfSubmit.WfResult == Workflow.WorkflowResult.ResultCodes.Success)
				{
					Env.ScriptResult = "Pass";
				}
			}
			catch ( Exception e)
			{
				Env.Report.WriteLine(e.Message);
			}
		}
	}
}
