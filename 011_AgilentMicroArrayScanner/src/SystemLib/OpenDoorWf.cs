/*
 * Opens the door while an LED resync workflow runs. The resync is started before the door is
 * opened and waited on afterward. Its messages are then appended to this workflow's messages.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public class OpenDoorWf : ScannerWorkflow
    {
        /// <summary>
        /// A new instance is assigned on each run, so this always holds the resync from the latest
        /// run.
        /// </summary>
        public ResyncDSPSlotLEDsWf ResyncLedWf { get; private set; }

        public OpenDoorWf(ScannerMgrClass scannerMgr) : base(SS.SSOpenDoorWf, scannerMgr)
        {
        }

        protected override void WfRun()
        {
		    BeginWorkflow(null, 0);
        
		    const uint MOTION_TIMEOUT_MS = 10000;

            try
            {
                ResyncLedWf = new ResyncDSPSlotLEDsWf(ScannerMgr);
                ResyncLedWf.Start(null);

                ActivityName = Instr.GetFullName(SS.SSOpenDoor);
                // The result of CheckActivity does not stop the run here. The LED wait and the
                // message copy still happen after a failed open.
                CheckActivity(ScannerMgr.Instrument.OpenDoor(WfMessages, MOTION_TIMEOUT_MS));

                // Waits at most 3000 ms. On timeout only a log entry is written, and whatever
                // messages the resync has so far are still copied.
                if (!ResyncLedWf.WaitForCompletion(3000))
                {
                    ScannerException.Log(134349057, new Exception("ResyncLedWf.WaitForCompletion timeout"),
                        ResyncLedWf.Name, ResyncLedWf.ActivityName);
                }

                // Resync messages go after this workflow's own messages, in their original order.
                for (int i = 0; i < ResyncLedWf.WfMessages.Count; i++)
                {
                    WfMessages.Add(ResyncLedWf.WfMessages[i]);
                }

            }
            catch (Exception ex)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log(134349057, ex, Name, ActivityName);
            }
            finally
            {
                EndWorkflow(null);
            }

        }
    }
}
