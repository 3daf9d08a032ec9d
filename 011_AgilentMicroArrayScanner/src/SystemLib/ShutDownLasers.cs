/*
 * Puts both lasers into standby on a worker thread, red first and then green, with no sub-system
 * locks. Success is never set explicitly: WfResult keeps its constructor value unless an exception
 * occurs.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;


using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
namespace Agilent.MicroArrayScanner.SystemLib
{
    public class ShutDownLasers:ScannerWorkflow
    {
        public ShutDownLasers(ScannerMgrClass scannerMgr)
            : base(SS.SSShutDownLasersWf, scannerMgr)
        {
        }

        protected override void WfRun()
        {
            try
            {
                BeginWorkflow(null, 0);
                // Only names the step for the exception log.
                ActivityName = ScannerMgr.Instrument.GetFullName(SS.SSShutDownLasers);
                ((Lasers)ScannerMgr.Instrument.RedLaser).Standby();
                ((Lasers)ScannerMgr.Instrument.GreenLaser).Standby();

            }
            catch (Exception e)
            {
                // A failed cast to Lasers, or an exception from the red laser's Standby, lands
                // here, and the green laser is then left untouched.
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
