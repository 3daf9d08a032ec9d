/*
 * Runs a depth scan on one slot and then carries the scanned image through the collate and submit
 * workflows. Setup caches the instrument's subsystems and the check-out depth-scan parameter and
 * result objects, and turns the test level into the SkipLoader flag. Run sets the lasers and runs
 * the scan-slot workflows in one blocking call. It then starts each follow-on workflow with an
 * exit callback and waits on WaitForCompletion before going on. The scan result is kept in the
 * wfResult field, which the collate exit callback also reads, and Run sets the final pass/fail
 * after both waits.
 */
using System;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon;
using WorkflowResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult;

namespace Agilent.MicroArrayScanner.Script
   {
    public class CO1_DepthScan_A1_DepthScan_Scan
        {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        CODepthScanParamsClass DepthScanParams;
        CODepthScanResultClass DepthScanResults;
        FastStageClass FS;
        SlowStageClass SS;
        AutoFocusClass AF;
        DSPTraceClass DSPTrace;
        DAQClass DAQ;
        SimClass Sim;

        CollateScanWf wfCollateScan;
        SubmitToAGWWf wfSubmit;
        /// <summary>
        /// Holds the scan-slot workflow result; Run and OnCollateSlotExit both read it, so it must
        /// be set before the collate workflow starts.
        /// </summary>
        WorkflowResult.ResultCodes wfResult;

        /// <summary>
        /// Maps a result code, cast to int, to a lexicon entry whose FQName is used in the report
        /// lines.
        /// </summary>
        protected Lex m_Lex = Lex.Instance;

        bool SkipLoader;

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
            DepthScanParams = Instr.COP.CODepthScanParams;
            DepthScanResults = Instr.COP.CODepthScanResult;

            // Only test level 2 sets SkipLoader; level 1 and every other level leave it false.
            switch (Env.TestLevel)
                {
                default:
                    SkipLoader = false;
                    break;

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

            // The slot number, protocol name and laser defaults all come from the depth-scan
            // parameters cached in Setup.
            SlotClass locSlot = new SlotClass(DepthScanParams.SlotNum);

            locSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(DepthScanParams.Protocol);
            locSlot.CurScanType = ScanType.SCANTYPE_DEPTHSCAN;
            Instr.RedLaser.Enable();
            // The default is scaled by 0.001 before it is passed on, so a Default of 20 is set as
            // 0.02; the green laser below is handled the same way.
            Instr.RedLaser.SetPower(DepthScanParams.RedLaser.Default * 0.001);
            Instr.GreenLaser.Enable();
            Instr.GreenLaser.SetPower(DepthScanParams.GreenLaser.Default * 0.001);


            // Preset to Success; an exception in the call below replaces it with UnexpectedError,
            // and the script still goes on into collate and submit.
            wfResult = WorkflowResult.ResultCodes.Success;

            try
                {
                // SkipLoader is passed for two arguments, so both follow the test level chosen in
                // Setup.
                wfResult = ScannerMgr.DoScanSlotWorkflows( locSlot, SkipLoader, SkipLoader, null, Env);
                }
            catch (Exception ex)
                {
                wfResult = WorkflowResult.ResultCodes.UnexpectedError;
                Env.Report.WriteLine(ex.Message);
                }

            string resultString = m_Lex[(int)wfResult].FQName;
            Env.Report.WriteLine(string.Format("Scan slot workflows completed.  Result code = {0}", resultString));
            

            // Start the collate slot workflow
            locSlot.ScanState = ScanStateType.SCAN_COLLATING;
            Env.Report.WriteLine("Starting collate slot workflow...");
            // The same scan object is handed to both the collate workflow and the submit workflow.
            ScanClass locScan = locSlot.GetCurrentScanForCollating();
            wfCollateScan = new CollateScanWf(locScan, ScannerMgr);
            wfCollateScan.Start(OnCollateSlotExit);

            // Wait for collate slot completion
            locSlot.ScanState = ScanStateType.SCAN_COLLATED;
            Env.Report.WriteLine("Waiting for collate slot to finish...");
            // 2400000 ms is 40 minutes; the returned flag and the workflow's own WfResult both
            // feed the final pass check.
            bool collated = wfCollateScan.WaitForCompletion(2400000);
            Env.Report.WriteLine("Finished wait on colalte slot exit.");

            locSlot.ScanState = ScanStateType.SCAN_SUBMITTED;

            // Start the submit scan workflow
            wfSubmit = new SubmitToAGWWf (locScan, ScannerMgr);
            wfSubmit.Start(OnSubmitScanExit);

            // wait for the submit scan workflow completion
            Env.Report.WriteLine("Waiting for submit scan to finish...");
            // 600000 ms is 10 minutes; as with collate, the returned flag is part of the final
            // pass check.
            bool submitted = wfSubmit.WaitForCompletion(600000);
            Env.Report.WriteLine("Finished wait on submit scan exit.");

            Env.Report.WriteLine(locScan.ImageFileName);

            locSlot.CurState = SlotStateType.SLOT_COMPLETE;

            // The image path is stored back into the depth-scan parameter object taken from
            // Instr.COP, so it stays with that shared object after this script.
            DepthScanParams.TiffFile = locScan.ImageFileName;
            Env.Report.WriteLine(string.Format("DepthScan Image: {0}",locScan.ImageFileName ));

            // The workflow exit callbacks have already set the script result by this point; this
            // line overrides them with a result that passes only when the scan, collate and
            // submit workflows all finished with success.
            Env.ScriptResult = "Fail";
            if (wfResult == WorkflowResult.ResultCodes.Success && collated && submitted
                && wfCollateScan.WfResult == WorkflowResult.ResultCodes.Success && wfSubmit.WfResult == WorkflowResult.ResultCodes.Success)
                {
                Env.ScriptResult = "Pass";
                }
            else if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
                {
                // User cancelled the scan through the Scanner Software,
                // continue on.
                Env.ScriptResult = "Cancelled";
                }
            }

        /// <summary>
        /// This function is called when the collate slot workflow exits
        /// </summary>
        /// <param name="wf">collate slot workflow</param>
        protected void OnCollateSlotExit(ScannerWorkflow wf)
            {
            try
                {
                // Starts from Fail; the code reported is the scan-slot result in wfResult rather
                // than one read from wf, and Pass is set only for ScanSlotCancelled; Run later
                // overwrites this value.
                Env.ScriptResult = "Fail";
                string resultString = m_Lex[(int)wfResult].FQName;
                Env.Report.WriteLine(string.Format("TestScanSlot workflow completed.  Activity result code = {0}", resultString));

                if (wfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
                    {
                    Env.ScriptResult = "Pass";
                    }
                }
            catch (Exception ex)
                {
                // Exceptions in the callback are written to the report and go no further.
                Env.Report.WriteLine(ex.Message);
                }
            }

        /// <summary>
        /// This function is called when the submit scan workflow exits
        /// </summary>
        /// <param name="wf">submit scan workflow</param>
        protected void OnSubmitScanExit(ScannerWorkflow wf)
            {
            try
                {
                // Pass only when the submit workflow's WfResult is Success; Run's final check
                // overwrites this either way.
                Env.ScriptResult = "Fail";
                string resultString = m_Lex[(int)wfSubmit.WfResult].FQName;
                Env.Report.WriteLine(string.Format("Submit Scan workflow completed.  Activity result code = {0}", resultString));

                if (wfSubmit.WfResult == WorkflowResult.ResultCodes.Success)
                    {
                    Env.ScriptResult = "Pass";
                    }
                }
            catch (Exception ex)
                {
                Env.Report.WriteLine(ex.Message);
                }
            }
        }
    }
