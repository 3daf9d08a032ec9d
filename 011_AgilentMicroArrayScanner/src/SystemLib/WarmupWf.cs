/*
 * Warms up the lasers on a worker thread. WarmupLasers fills the message list, and its activity
 * result becomes WfResult through CheckActivity, where a warning still counts as Success and an
 * abort becomes ScanSlotCancelled.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.LogLib;

using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
namespace Agilent.MicroArrayScanner.SystemLib
{
    public class WarmupWf : ScannerWorkflow
    {
        public WarmupWf(ScannerMgrClass scannerMgr)
            : base(SS.SSWarmupWf, scannerMgr)
        {
        }

        //Warm up the lasers.
        protected override void WfRun()
        {
            try
            {
                BeginWorkflow(null, 0);

                // Set before the call, so a failure log or the exception handler names the
                // laser-start step.
                ActivityName = Instr.GetFullName(SS.SSStartLasers);
                CheckActivity(ScannerMgr.Instrument.WarmupLasers(this.WfMessages));
               
            }
            catch (Exception e)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, ActivityName);
            }
            finally
            {
                EndWorkflow(null);
            }

        }
    }
}
