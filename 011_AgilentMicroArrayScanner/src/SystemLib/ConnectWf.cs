/*
 * Connects to the instrument on a worker thread. It passes the workflow's message list and the
 * application configuration to ConnectToInstrument and maps the returned activity result into
 * WfResult through CheckActivity.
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
    public class ConnectWf : ScannerWorkflow
    {
        public ConnectWf(ScannerMgrClass scannerMgr)
            : base(SS.SSConnectWf, scannerMgr)
        {
        }

        //Connects to the instrument.
        protected override void WfRun()
        {
            try
            {
                BeginWorkflow(null, 0);

                // Sets the activity name directly, to the same full name BeginActivity would give,
                // so that a failure logged by CheckActivity or by the catch block names the
                // connect step.
                ActivityName = Instr.GetFullName(SS.SSConnect);
                CheckActivity(ScannerMgr.Instrument.ConnectToInstrument(this.WfMessages, ScannerMgr.AppConfig));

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
