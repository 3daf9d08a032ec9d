/*
 * Shuts the system down on a worker thread. It calls ShutdownSystem with the message list and the
 * scanner manager itself, then maps the returned activity result into WfResult through
 * CheckActivity.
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
    public class ShutdownWf: ScannerWorkflow
    {
        public ShutdownWf(ScannerMgrClass scannerMgr)
            : base(SS.SSShutdownWf, scannerMgr)
        {
        }
        
        //Shuts down the system.
        protected override void WfRun()
        {
            try
            {
                // No list is passed, so nothing is locked and BeginWorkflow returns Success.
                BeginWorkflow(null, 0);

                // The activity name is taken from the lasers-shutdown code, and it appears in the
                // failure and exception logs.
                ActivityName = Instr.GetFullName(SS.SSShutDownLasers);
                CheckActivity(ScannerMgr.Instrument.ShutdownSystem(this.WfMessages,ScannerMgr));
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
