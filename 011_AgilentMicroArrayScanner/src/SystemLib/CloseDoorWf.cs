/*
 * Runs the close-door sequence as one workflow. It closes the door, reads the barcodes, and then
 * has the scanner manager reload its barcode information. It stops at the first activity that
 * CheckActivity rejects.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public class CloseDoorWf : ScannerWorkflow
    {
        public CloseDoorWf(ScannerMgrClass scannerMgr) : base(SS.SSCloseDoorWf, scannerMgr)
        {
        }

        protected override void WfRun()
        {
            try
            {
                BeginWorkflow(null, 0);

                ActivityName = Instr.GetFullName(SS.SSCloseDoor);
                // ActivityName is set before each step, so an exception caught below is logged
                // against the step that was running.
                if (!CheckActivity(ScannerMgr.Instrument.CloseDoor(WfMessages, false)))
                    return;

                ActivityName = Instr.GetFullName(SS.SSReadBarcodes);
                if (!CheckActivity(ScannerMgr.Instrument.ReadBarcodes(WfMessages)))
                    return;

                // Reached only when both the door-close and barcode-read activities passed
                // CheckActivity.
                ScannerMgr.LoadAGWBarcodeInfo(false);
            }
            catch (Exception ex)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log(134349057, ex, Name, ActivityName);
            }
            finally
            {
                // Runs on early return and on exception alike, so every run ends its workflow.
                EndWorkflow(null);
            }

        }
    }
}
