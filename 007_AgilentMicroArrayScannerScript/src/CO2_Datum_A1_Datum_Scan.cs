/*
 * Runs a datum-finding scan of one slot twice, first with the left protocol and then with the
 * right, and stores each resulting image file name in the datum parameters. Setup must run before
 * Run, because it caches the instrument subsystems and picks the loader flag from the test level.
 * Each scan goes through ScanAndCollate, which runs the scan slot workflows, then a collate
 * workflow and then a submit workflow, waiting on each in turn. The shared wfResult field carries
 * each scan's outcome back to Run, which combines the two outcomes into Pass, Fail or Cancelled.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using System;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.DataProcLib;

    public class CO2_Datum_A1_Datum_Scan
    {
	private ScriptEnvironment Env;
	private ScannerMgrClass ScannerMgr;
	private Instrument Instr;
	private CODatumParamsClass DatumParams;
	private CODatumResultClass DatumResults;
	private FastStageClass FS;
	private SlowStageClass SS;
	private AutoFocusClass AF;
	private DSPTraceClass DSPTrace;
	private DAQClass DAQ;
	private SimClass Sim;
	private CollateScanWf wfCollateScan;
	private SubmitToAGWWf wfSubmit;
	protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
	private WorkflowResult.ResultCodes wfResult;
	private bool SkipLoader;
	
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
		DatumParams = Instr.COP.CODatumParams;
		DatumResults = Instr.COP.CODatumResult;

		// Only test level 2 sets SkipLoader; level 1 and every other value fall to the default
		// label and leave it false.
		switch(Env.TestLevel)
		{
			default:
			case 1:
				SkipLoader = false;
				break;
			case 2:
				SkipLoader = true;
				break;
		}
	}

	public void Run()
	{
		Env.Report.WriteLine("-");
		Env.Report.WriteLine("- Scan slot workflows test:");
		Env.Report.WriteLine("- Start the scan slot workflows.");
		Env.Report.WriteLine("-");

		Instr.RedLaser.Enable();
		// The stored default is multiplied by 0.001 before it is applied, so a default of 5 is
		// passed as 0.005.
		Instr.RedLaser.SetPower(DatumParams.RedLaser.Default * 0.001);
		Instr.GreenLaser.Enable();
		Instr.GreenLaser.SetPower(DatumParams.GreenLaser.Default * 0.001);
		// The same slot object serves both scans; only its protocol and scan type are reassigned
		// between them.
		SlotClass slot = new SlotClass(DatumParams.SlotNum);
		
		slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(DatumParams.LeftProtocol);
		slot.CurScanType = ScanType.SCANTYPE_DATUMFINDING;
		DatumParams.LeftTiffFile = ScanAndCollate(slot, true);
		// Kept here because the right scan's ScanAndCollate resets wfResult before it runs.
		WorkflowResult.ResultCodes leftResult = wfResult;
		Env.Report.WriteLine(string.Format("Datum Left Image: {0}",DatumParams.LeftTiffFile));
		
		slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(DatumParams.RightProtocol);
		slot.CurScanType = ScanType.SCANTYPE_DATUMFINDING;
		DatumParams.RightTiffFile = ScanAndCollate(slot, false);
		Env.Report.WriteLine(string.Format("Datum Right Image: {0}",DatumParams.RightTiffFile));
		// A failed left scan overrides a successful right one, so if the left ends in
		// WorkflowFailed and the right in Success, the run reports Fail.
		if (leftResult != WorkflowResult.ResultCodes.Success)
			wfResult = leftResult;

		// Fail is the fallback: any code other than Success or ScanSlotCancelled, such as
		// UnexpectedError, leaves it in place.
		Env.ScriptResult = "Fail";
		if (wfResult == WorkflowResult.ResultCodes.Success)
		{
			Env.ScriptResult = "Pass";
		}
		else if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
		{
			Env.ScriptResult = "Cancelled";
		}
	}

	protected string ScanAndCollate(SlotClass slot, bool Left)
	{
		// Reset so that a failure recorded by the previous scan cannot carry over; Run keeps the
		// left scan's value and reports it if it was not OK, otherwise the right scan decides
		// Pass, Fail or Cancelled.
		wfResult = WorkflowResult.ResultCodes.Success;
		try
		{
			// The left scan passes SkipLoader as the second argument and true as the third, and
			// the right scan swaps the two.
			if (Left)
				wfResult = (WorkflowResult.ResultCodes)ScannerMgr.DoScanSlotWorkflows(slot,SkipLoader, true, null, Env);
			else
				wfResult = (WorkflowResult.ResultCodes)ScannerMgr.DoScanSlotWorkflows(slot,true,SkipLoader, null, Env);
		}
		catch (Exception e)
		{
			// After an exception the method still goes on to collate and submit, carrying
			// UnexpectedError as its result.
			wfResult = WorkflowResult.ResultCodes.UnexpectedError;
			Env.Report.WriteLine(e.Message);
		}
		// The lexicon is indexed by the code's integer value to get a printable name.
		string result = m_Lex[(int)wfResult].FQName;
		Env.Report.WriteLine(string.Format("Scan slot workflows completed.  Result code = {0}", result));
		
		// Start a collate
		slot.ScanState = ScanStateType.SCAN_SCANNED;
		Env.Report.WriteLine("Starting collate slot workflow...");
		ScanClass currentScan = slot.GetCurrentScanForCollating();
		wfCollateScan = new CollateScanWf(currentScan, ScannerMgr);
		wfCollateScan.Start (new ScannerWorkflow.WfExitCallback (OnCollateSlotExit));
		slot.ScanState = ScanStateType.SCAN_COLLATING;
		Env.Report.WriteLine("Waiting for collate slot to finish...");
		// Waits with a limit of 40 * 60 * 1000 = 2,400,000; the returned flag feeds the final
		// check below.
		bool collated = wfCollateScan.WaitForCompletion(40 * 60 * 1000);
		Env.Report.WriteLine("Finished wait on colalte slot exit.");
		slot.ScanState = ScanStateType.SCAN_COLLATED;
		
		// Submit the scan for data processing
		wfSubmit = new SubmitToAGWWf(currentScan, ScannerMgr);
		wfSubmit.Start (new ScannerWorkflow.WfExitCallback (OnSubmitScanExit));
		Env.Report.WriteLine("Waiting for submit scan to finish...");
		// Uses a limit of 10 * 60 * 1000 = 600,000, a quarter of the collate wait.
		bool submitted = wfSubmit.WaitForCompletion(10 * 60 * 1000);
		Env.Report.WriteLine("Finished wait on submit scan exit.");
		Env.Report.WriteLine( currentScan.ImageFileName);

		slot.CurState = SlotStateType.SLOT_COMPLETE;
		// A scan whose collate or submit failed or timed out fails the run as a failed scan does.
		if (wfResult == WorkflowResult.ResultCodes.Success && !(collated && submitted
			&& wfCollateScan.WfResult == WorkflowResult.ResultCodes.Success && wfSubmit.WfResult == WorkflowResult.ResultCodes.Success))
			wfResult = WorkflowResult.ResultCodes.WorkflowFailed;
		// The image name is returned even when a workflow failed; only wfResult records the
		// failure.
		return currentScan.ImageFileName;
	}

	/// <summary>
	/// Reports the scan slot code held in wfResult rather than the collate workflow's own result;
	/// the ScriptResult set here is replaced when Run finishes.
	/// </summary>
	protected void OnCollateSlotExit(ScannerWorkflow wf)
	{
		try
		{
			Env.ScriptResult = "Fail";
			string result = m_Lex[(int)wfResult].FQName;
			Env.Report.WriteLine(string.Format("TestScanSlot workflow completed.  Activity result code = {0}", result));
			if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
			{
				Env.ScriptResult = "Pass";
			}
		}
		catch (Exception e)
		{
			Env.Report.WriteLine(e.Message);
		}
	}

	/// <summary>
	/// Reads the submit workflow's own WfResult; as with the collate callback, Run later overwrites
	/// the ScriptResult set here.
	/// </summary>
	protected void OnSubmitScanExit(ScannerWorkflow wf)
	{
		try
		{
			Env.ScriptResult = "Fail";
			string result = m_Lex[(int)wfSubmit.WfResult].FQName;
			Env.Report.WriteLine(string.Format("Submit Scan workflow completed.  Activity result code = {0}", result));
			if ((int)wfSubmit.WfResult == (int)WorkflowResult.ResultCodes.Success)
			{
				Env.ScriptResult = "Pass";
			}
		}
		catch (Exception e)
		{
			Env.Report.WriteLine(e.Message);
		}
	}
    }
}
