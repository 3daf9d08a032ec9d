using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Windows;
namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Class that manages the scanner's workflow to submit scan results.
    /// </summary>
    public class SubmitToAGWWf : ScannerWorkflow
    {
        #region Properties
        /// <summary>
        /// Set once by the constructor; the constructor comment requires it to be non-null.
        /// </summary>
        protected ScanClass m_Scan;
        public ScanClass Scan { get { return m_Scan; } }
        #endregion


        #region Constructors
        /// <summary>
        /// SubmitToAGWWf class constructor.
        /// Runs on a thread and submits the scan results.
        /// </summary>
        /// <param name="scan">Scan with image files and XML. Objects contain file names.  Objects cannot be null.</param>
        /// <param name="scannerMgr">Reference to the ScannerMgr object.</param>
        public SubmitToAGWWf(ScanClass scan, ScannerMgrClass scannerMgr)
            : base(Lex.SS.SSSubmitSlotWf, scannerMgr)
        {
            m_Scan = scan;
        }
        #endregion
          
        #region Methods
        /// <summary>
        /// Workflow to submit the scan results.
        /// </summary>
        protected override void WfRun()
        {
            // Zero when AlwaysZeroTimeouts is set, otherwise 10000 ms, passed to SubmitResults.
            uint timeoutSubmitToAGW = (uint)(AlwaysZeroTimeouts ? 0 : 10 * 1000);

            // Start the workflow.
            BeginWorkflow(null, 0);

            #region Try to start workflow
            try
            {
                // Submit the scan to AGW.
                ScannerMgr.Instrument.SubmitResults(ScannerMgr, Scan, timeoutSubmitToAGW);

            }
            #region Catch anything remaining
            catch (Exception ex)
            {
                // Only exceptions change WfResult here; the value returned by BeginWorkflow is not
                // checked or kept.
                WfResult = Lex.Workflow.WorkflowResult.ResultCodes.UnexpectedError;

                ScannerException.Log((int)Lex.Workflow.General.Errs.UnexpectedException, ex, Name, ActivityName);
            }
            #endregion
            #region Finally
            finally
            {
                // No resources were claimed, so null is passed to match the BeginWorkflow call.
                EndWorkflow(null);
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
