/*
 * Wraps a single delegate as a scanner workflow marked as a UI workflow. WfRun calls
 * BeginWorkflow, runs the delegate and stores its result code in WfResult, and always calls
 * EndWorkflow afterwards. Any exception becomes UnexpectedError, with its message kept in
 * LastErrorMsg and logged. The delegate and an extended exit callback can be passed to a
 * constructor or set later, before the workflow runs.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument;
using Workflow = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.UILib
{
    public class UITaskWorkflow : ScannerWorkflow {
        private UICtrlBase m_UICtrlWnd;
        /// <summary>
        /// Null unless given to a constructor or SetupUITaskDelegate; if still null when WfRun
        /// calls it, the resulting exception is turned into UnexpectedError.
        /// </summary>
        private UITaskDelegate m_UITaskDelegate = null;
        /// <summary>
        /// Only stored here and exposed through ExitCallbackEx; no code shown here calls it.
        /// </summary>
        private WfExitCallbackEx m_ExitCallbackEx = null;

        public UITaskWorkflow.WfExitCallbackEx ExitCallbackEx {
            get { return m_ExitCallbackEx; }
        }

        public string LastErrorMsg { get; set; }

        public delegate Workflow.WorkflowResult.ResultCodes UITaskDelegate();
        public delegate void WfExitCallbackEx(UITaskWorkflow uiWF );

        public UITaskWorkflow(UICtrlBase uiCtrl, string taskWFName)
            : base(taskWFName, uiCtrl.ScannerMgr) {
            m_UICtrlWnd = uiCtrl;
            // Every constructor sets this flag, so each instance reports itself as a UI workflow.
            IsUIWf = true;
        }

        public UITaskWorkflow(UICtrlBase uiCtrl, string taskWFName, UITaskDelegate taskDelegate) :
            base(taskWFName,uiCtrl.ScannerMgr) {
            m_UICtrlWnd = uiCtrl;
            m_UITaskDelegate = taskDelegate;
            IsUIWf = true; 
        }

        public UITaskWorkflow(UICtrlBase uiCtrl, string taskWFName, UITaskDelegate taskDelegate,
            WfExitCallbackEx exitCBEx)
            : base(taskWFName, uiCtrl.ScannerMgr) {
                m_UICtrlWnd = uiCtrl;
                m_UITaskDelegate = taskDelegate;
                m_ExitCallbackEx = exitCBEx;
                IsUIWf = true; 
        }

        public void SetupUITaskDelegate(UITaskDelegate taskDelegate) {
            m_UITaskDelegate = taskDelegate;
        }

        public void SetupExitCallbackEX(WfExitCallbackEx exitCBEx ) {
            m_ExitCallbackEx = exitCBEx;
        }

        /// <summary>
        /// Only forwards to the base Start and returns its event.
        /// </summary>
        public override System.Threading.ManualResetEvent Start(WfExitCallback callback) {
            return base.Start(callback);
        }

        protected override void WfRun() {
            try {
                // Reset at the start of each run, so after a run without an exception it reads
                // "Unknown".
                LastErrorMsg = "Unknown";
                BeginWorkflow(null, 0);
                WfResult = m_UITaskDelegate();
            }
            catch (Exception exp) {
                WfResult = Workflow.WorkflowResult.ResultCodes.UnexpectedError;
                LastErrorMsg = exp.Message;
                Logger.Instance.Log(Name,LogMsg.LogScope.UI,LogMsg.LogLevel.Error,LastErrorMsg);
            }
            finally {
                // Runs whether the delegate returned or threw, so each BeginWorkflow is paired
                // with an EndWorkflow.
                EndWorkflow(null);
            }
        }
    }
}
