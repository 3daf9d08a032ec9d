/*
 * Defines a workflow that holds a slot and, when run, only logs its begin and end and finishes
 * with WfResult set to WorkflowFailed. It makes no instrument call and locks no sub-systems.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
namespace Agilent.MicroArrayScanner.SystemLib
{
    class RecoveryWf:ScannerWorkflow
    {
        //Slot Device
        protected SlotClass m_Slot;
        public SlotClass Slot
        {
            get { return m_Slot; }
        }

        public RecoveryWf(SlotClass scan, ScannerMgrClass scannerMgr)
            : base(SS.SSCollateSlotWf, scannerMgr)
        {
            // The slot is stored and exposed through Slot, but WfRun does not read it.
            m_Slot = scan;
        }

        protected override void WfRun()
        {
 
            BeginWorkflow(null, 0);
            try
            {
                this.WfResult = WorkflowResult.ResultCodes.WorkflowFailed;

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
