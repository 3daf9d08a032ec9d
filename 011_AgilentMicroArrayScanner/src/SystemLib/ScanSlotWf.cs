/*
 * Runs one slide through the scanner. It locks the slow stage and starts calibration on a second
 * workflow thread while the slide loads; after both finish, it focuses, scans and ejects.
 * Calibration messages are merged into this workflow's list once calibration has ended. A focus or
 * scan failure still ejects the slide, while a load or calibration failure returns with the slide
 * in place. On a non-success result the finally block adds a cancelled or failed message before
 * EndWorkflow releases the stage lock.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;

using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
using ScanSlotLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.ScanSlotWf;
namespace Agilent.MicroArrayScanner.SystemLib
{
    public class ScanSlotWf : ScannerWorkflow
    {
        //Slot Device
        public SlotClass Slot { get; private set; }
        //Calibration WF
        public ScannerWorkflow CalWf { get; private set; }
        
        public ScanSlotWf(SlotClass slot, ScannerMgrClass scannerMgr)
            : base(SS.SSScanSlotWf, scannerMgr)
        {
            Slot = slot;
        }
        /// <summary>
        /// Marked as a log-message builder, but it adds no messages.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {        }
        protected override void WfRun()
        {
            // Lock time-out for the stage, also passed to the load and eject calls.
            uint dioBankLockTimeOut_ms = 10000;
            List<SS> componentList = new List<SS>();

            try
            {
                {
                    //stage
                    componentList.Add(Instr.SlowStage.GetID());
                }
                //Begin Workflow
                WfResult = BeginWorkflow(componentList, dioBankLockTimeOut_ms);
                // A non-success result here means the stage lock was not taken. The finally block
                // then adds ScanFailed.
                if (WfResult != WorkflowResult.ResultCodes.Success)
                {
                    return;
                }

                //Launch Auto-calibrate WF in steps: ADCCal,PMTCal and FocusCheckCalibrateScan Workflow
                CalWf = new CalibrateScanWf(this.Slot, ScannerMgr);

                // Runs CalibrateScanWf on its own thread with no exit callback, so ADC and PMT
                // calibration overlap the slide load below.
                CalWf.Start(null);

                BeginActivity(SS.SSLoadSlide);
                ActivityResult.ResultCodes CaptureActyResult = Instr.LoadSlide(WfMessages, Slot, ScannerMgr.IsInDiagMode, dioBankLockTimeOut_ms);

                // Waits at most 60 seconds; calibration still running then counts as a failed
                // calibration, and its result and messages are not read.
                if (!CalWf.WaitForCompletion(60000))
                {
                    WfResult = WorkflowResult.ResultCodes.WorkflowFailed;
                    return;
                }


                // Copied only after the calibration thread has ended, so the list is not read
                // while it is still being filled. The copy happens before the load result is
                // checked, so calibration messages are kept even when the load fails.
                for (int i = 0; i < CalWf.WfMessages.Count; i++)
                {
                    WfMessages.Add(CalWf.WfMessages[i]);
                }

                // Checked before the calibration result, so a load failure takes precedence in
                // WfResult.
                if (!CheckActivity(CaptureActyResult))
                {
                    return;
                }
                // A failed calibration returns without ejecting the loaded slide, with WfResult
                // set to WorkflowFailed.
                if (CalWf.WfResult != WorkflowResult.ResultCodes.Success)
                {
                    WfResult = WorkflowResult.ResultCodes.WorkflowFailed;
                    return;
                }
                //Focus scan.
                BeginActivity(SS.SSFindFocus);
                if (!CheckActivity(Instr.FindFocus(WfMessages, Slot)))
                {
                    EjectSlideActivity(Slot, dioBankLockTimeOut_ms);
                    return;
                }

                // Keeps the instrument and the line data processor on the same calibration
                // parameters. The instrument's copy wins when present; otherwise the instrument
                // adopts the processor's.
                if (Instr.CurScanCalibParams != null)
                {
                    Instr.LineDataProcessor.ScanCalibParams = Instr.CurScanCalibParams;
                }
                else
                {
                    Instr.CurScanCalibParams = Instr.LineDataProcessor.ScanCalibParams;
                }

                //Scan
                BeginActivity(SS.SSScanSlide);
                // The event given to ScanSlide is new and unsignaled, and this workflow holds no
                // other reference to it.
                if (!CheckActivity(Instr.ScanSlide(WfMessages, Slot, new System.Threading.ManualResetEvent(false))))
                {
                    EjectSlideActivity(Slot, dioBankLockTimeOut_ms);
                    return;
                }

                //Eject
                BeginActivity(SS.SSEjectSlide);
                CheckActivity(Instr.EjectSlide(WfMessages,Slot, dioBankLockTimeOut_ms));

            }
            catch (Exception e)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, ActivityName);
            }
            finally
            {
                if (WfResult != WorkflowResult.ResultCodes.Success)
                {
                    // ScanSlotCancelled comes from CheckActivity on a UserAbort result.
                    if (WfResult == WorkflowResult.ResultCodes.ScanSlotCancelled)
                    {
                        //ScanSlide workflow was cancelled by the user
                        WfMessages.Add((int)ScanSlotLex.Info.ScanCanceled);
                    }
                    else
                    { 
                        WfMessages.Add((int)ScanSlotLex.Errs.ScanFailed);
                    }
                }

                EndWorkflow(componentList);

            }

        }

        /// <summary>
        /// Performs Eject for the slot.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="lockTimeOut"></param>
        /// <returns></returns>
        protected ActivityResult.ResultCodes EjectSlideActivity(SlotClass slot, uint lockTimeOut)
        {
            // Used after a focus or scan failure to get the slide out. WfResult keeps that
            // failure whatever the eject gives. Always returns Success.
            WorkflowResult.ResultCodes failedResult = WfResult;
            BeginActivity(SS.SSEjectSlide);
            CheckActivity(Instr.EjectSlide(WfMessages, Slot, lockTimeOut));
            // Restored because CheckActivity sets WfResult to Success when the eject passes.
            WfResult = failedResult;
            return ActivityResult.ResultCodes.Success;
        }

        

    }

}
