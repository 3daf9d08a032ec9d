/*
 * Re-initializes the cassette LEDs, then resyncs the DSP slot LEDs against the slot manager's
 * current slots, as one workflow.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public class ResyncDSPSlotLEDsWf : ScannerWorkflow
    {

        public ResyncDSPSlotLEDsWf(ScannerMgrClass scannerMgr) :
            base(SS.ResyncDSPSlotLEDsWf, scannerMgr)
        {
        }

        protected override void WfRun()
        {
            BeginWorkflow(null, 0);

            try
            {
                ActivityName = Instr.GetFullName(SS.SSInitCassetteLeds);
                // The check result does not branch the flow, so the resync step still runs after a
                // failed LED initialization.
                CheckActivity(ScannerMgr.Instrument.InitializeCassetteLeds());

                ActivityName = Instr.GetFullName(SS.SSResyncDSPSlotLEDs);

                CheckActivity(ScannerMgr.Instrument.ResyncDSPSlotLeds(ScannerMgr.SlotMgr.Slots));
            }
            catch (Exception ex)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                // The failure is logged with the name of whichever of the two activities was set
                // last.
                ScannerException.Log(134349057, ex, Name, ActivityName);
            }
            finally
            {
                // Runs after success, failure or exception.
                EndWorkflow(null);
            }
        }
    }
}
