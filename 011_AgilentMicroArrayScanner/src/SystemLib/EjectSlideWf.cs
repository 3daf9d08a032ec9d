using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// Class that manages the scanner's workflow to eject the slide.
	/// </summary>
	public class EjectSlideWf : ScannerWorkflow
	{
		#region Properties
		/// <summary>
		/// Slot being processed in the workflow.
		/// </summary>
		public SlotClass Slot { get; private set; }
        /// <summary>
        /// Scanner workflow that was running before this workflow, used to see the WfResult.
        /// </summary>
        private Lex.Workflow.WorkflowResult.ResultCodes m_PreviousWFResult = Lex.Workflow.WorkflowResult.ResultCodes.Success;
		#endregion

		#region Constructors
		/// <summary>
		/// EjectSlideWf class constructor.
		/// </summary>
		/// <param name="scannerMgr">Reference to the ScannerMgr object.</param>
        public EjectSlideWf(SlotClass slot, ScannerMgrClass scannerMgr, Lex.Workflow.WorkflowResult.ResultCodes previousWFResult)
            : base(Lex.SS.SSEjectSlide, scannerMgr)
        {
            // previousWFResult decides the final slot state and which scan log lines are written
            // when the eject succeeds.
            Slot = slot;
            m_PreviousWFResult = previousWFResult;
        }
		 #endregion
          
		#region Static Methods
		/// <summary>
		/// Adds this class's error and status codes to the global log messages.
		/// </summary>
		#pragma warning disable 169
		[ScannerMethod(LogMsgBuilder = true)]
		public static void BuildLogMsgs()
		{
		}
		#pragma warning restore 169
		#endregion

		#region Methods
		/// <summary>
		/// Workflow to eject a slide.
		/// </summary>
		protected override void WfRun()
		{
			uint timeoutEjectSlide = (uint)(AlwaysZeroTimeouts ? 0 : 10 * 1000);
            List<Lex.SS> lockList = new List<Lex.SS>();

			#region Try to start workflow
			try
			{
				// Make sure workflow can claim all of its resources before it goes.
				lockList.Add(Instr.SlowStage.GetID());

				WfResult = BeginWorkflow(lockList, timeoutEjectSlide);
				
				if (WfResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
					return; // Resources not available.
			    Slot.CurState = SlotStateType.SLOT_EJECTING;

				#region Eject slide and set result
				// Do the activity
				BeginActivity(Lex.SS.SSEjectSlide);
				Lex.Activity.ActivityResult.ResultCodes result = Instr.EjectSlide(WfMessages, Slot, timeoutEjectSlide);
				CheckActivity(result);
				#endregion
				#endregion
			}
			#region Catch anything remaining
			catch (Exception ex)
			{
				WfResult = Lex.Workflow.WorkflowResult.ResultCodes.UnexpectedError;

				ScannerException.Log((int)Lex.Workflow.General.Errs.UnexpectedException, ex, Name, ActivityName);
			}
            #endregion
            #region Finally
            finally
            {
                // A failed eject marks the slot Failed whatever the previous workflow returned.
                if (WfResult == Lex.Workflow.WorkflowResult.ResultCodes.Success)
                {
                    // After a successful previous workflow the slot becomes Done, and no finished
                    // line is written here.
                    if (m_PreviousWFResult == Lex.Workflow.WorkflowResult.ResultCodes.Success)
                    {
                        Slot.CurState = SlotStateType.SLOT_COMPLETE;
                    }
                    else
                    {
                        // Log FinishedOrCancel @ now.
                        if (m_PreviousWFResult == Lex.Workflow.WorkflowResult.ResultCodes.ScanSlotCancelled)
                            Slot.AddScanLogMessage(LoadSlideWf.LogIdxScanCancelled);
                        else if (m_PreviousWFResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
                        {
                            // Every non-success result other than cancellation is logged as a
                            // failed scan.
                            Slot.AddScanLogMessage(LoadSlideWf.LogIdxScanFailed);
                        }
                        // Closes the begin line written by LoadSlideWf, using that class's message
                        // indices and the same date format.
                        Slot.AddScanLogMessage(LoadSlideWf.LogIdxFinishedScan,
                                                Slot.SlotNum, DateTime.Now.ToString(Logger.ScanLogPaneDateTimeFormat));
                        if (m_PreviousWFResult == Lex.Workflow.WorkflowResult.ResultCodes.ScanSlotCancelled)
                        {
                            Slot.CurState = SlotStateType.SLOT_CANCELLED;
                        }
                        else if (m_PreviousWFResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
                        {
                            Slot.CurState = SlotStateType.SLOT_ERROR;
                        }
                        // Log messages are output here only for slots that were not scanned.
                        if (!Slot.IsScanned)
                            Slot.OutputLogMessages();
                    }
                }
                else
                {
                    Slot.CurState = SlotStateType.SLOT_ERROR;
                }

                // Runs last, after the slot state is set, on every path including a failed lock.
                EndWorkflow(lockList);
            }
            #endregion
        }
		#endregion
	}
}
