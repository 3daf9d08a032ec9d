/*
 * Runs the collation of one scan on the workflow's own thread. The instrument's CollateScan is
 * given the scan passed at construction and a 10000 ms lock time-out, and its activity result
 * becomes WfResult through CheckActivity. No sub-systems are locked here, and EndWorkflow always
 * runs from the finally block.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;

using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
namespace Agilent.MicroArrayScanner.SystemLib
{
    public class CollateScanWf : ScannerWorkflow
    {
        protected ScanClass m_Scan;
        public ScanClass Scan
        {
            get { return m_Scan; }
        }

        public CollateScanWf(ScanClass scan, ScannerMgrClass scannerMgr)
            : base(SS.SSCollateSlotWf, scannerMgr)
        {
            m_Scan = scan;
        }

        //Collate the scan.
        protected override void WfRun()
        {
            // Milliseconds handed to CollateScan as its lock time-out.
            uint dioBankLockTimeOut_ms = 10000;

            BeginWorkflow(null, 0);

            try
            {

                CheckActivity(ScannerMgr.Instrument.CollateScan(Scan, dioBankLockTimeOut_ms));

            }
            catch (Exception e)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                // Any exception, from the instrument or elsewhere, ends as UnexpectedError.
                // ActivityName still holds its "UNKNOWN" default because no activity is begun in
                // this workflow.
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, ActivityName);
            }
            finally
            {
                EndWorkflow(null);
            }

        }
    }
}
