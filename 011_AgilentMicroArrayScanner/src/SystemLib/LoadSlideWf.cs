using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// Class that manages the LoadSlide workflow for the scanner.
	/// </summary>
	public class LoadSlideWf : ScannerWorkflow
	{
		#region Constants
		/// <summary>
		/// Scan log message index: blank line.
		/// </summary>
		internal const int LogIdxBlank = 0x08030201;
		/// <summary>
		/// Scan log message index: begin scan of slot.
		/// </summary>
		internal const int LogIdxBeginScan = 0x08030202;
		/// <summary>
		/// Scan log message index: finished scan of slot.
		/// </summary>
		internal const int LogIdxFinishedScan = 0x08030203;
		/// <summary>
		/// Scan log message index: scan cancelled.
		/// </summary>
		internal const int LogIdxScanCancelled = 0x08030204;
		/// <summary>
		/// Scan log message index: scan failed.
		/// </summary>
		internal const int LogIdxScanFailed = 0x08030101;
		#endregion

		#region Properties
        /// <summary>
        /// Slot being processed in the workflow.
        /// </summary>
        public SlotClass Slot { get; private set; }
		/// <summary>
		/// Workflow used for scanner calibration during loadslide workflow.
		/// </summary>
		public ScannerWorkflow CalWf { get; private set; } = null;
        #endregion

        #region Constructors
        /// <summary>
        /// LoadSlideWf class constructor.
        /// </summary>
        /// <param name="slot">Slot being processed during this workflow.</param>
        /// <param name="scannerMgr">Reference to the ScannerMgr object.</param>
        public LoadSlideWf(SlotClass slot, ScannerMgrClass scannerMgr)
            : base(Lex.SS.SSLoadSlide, scannerMgr)
        {
            Slot = slot;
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
			LogMsg.LogScope scopeUI = LogMsg.LogScope.UI;
			LogMsg.LogLevel level = LogMsg.LogLevel.Info;

			// Add our log messages.
			LogMsgs.Add(new LogMsg(level, scopeUI, LogIdxBlank, " "));
			LogMsgs.Add(new LogMsg(level, scopeUI, LogIdxBeginScan, "Begin scan of slot {0} @ {1}."));
			LogMsgs.Add(new LogMsg(level, scopeUI, LogIdxFinishedScan, "Finished scan of slot {0} @ {1}."));
			LogMsgs.Add(new LogMsg(level, scopeUI, LogIdxScanCancelled, "Scan cancelled."));
			LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scopeUI, LogIdxScanFailed, "Scan failed."));
		}
        #pragma warning restore 169
        #endregion

        #region Methods
        /// <summary>
        /// Workflow to load slide.
        /// <para>Overrides base class WfRun() method.</para>
        /// </summary>
        protected override void WfRun()
		{
			// Zero when AlwaysZeroTimeouts is set, otherwise 10 * 1000 = 10000; the same value
			// bounds both acquiring the stage lock and the LoadSlide activity.
			uint timeoutLoadSlide = (uint)(AlwaysZeroTimeouts ? 0 : 10 * 1000);
			List<Lex.SS> lockList = new List<Lex.SS>();

			// Log starting scan.
			Slot.AddScanLogMessage(LogIdxBlank);
			// The begin line is written before any lock is taken, so it appears even when
			// BeginWorkflow fails; EjectSlideWf writes the matching finished line later using
			// LogIdxFinishedScan.
			Slot.AddScanLogMessage(LogIdxBeginScan,
								   Slot.SlotNum, DateTime.Now.ToString(Logger.ScanLogPaneDateTimeFormat));

			#region Try to start workflow
			// The finally block always calls EndWorkflow with lockList, including after the early
			// returns below, so the stage lock is released on every path.
			try
			{
				// Make sure workflow can claim all of its resources before it goes.
				lockList.Add(Instr.SlowStage.GetID());

				// Only the slow stage is requested; the workflow stops here without touching the
				// slot state if the lock cannot be had within the timeout.
				WfResult = BeginWorkflow(lockList, timeoutLoadSlide);
				
				if (WfResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
					return; // Resources not available.
				Slot.CurState = SlotStateType.SLOT_LOADING;

		     	#region Load slide and set workflow result
				// Start scanner calibration while the slide is being loaded.
				CalWf = new CalibrateScanWf(Slot, ScannerMgr);
				// Calibration runs on its own workflow in parallel with the physical load, so both
				// must be joined before the result is judged.
				CalWf.Start(null);

				// Do the activity
				BeginActivity(Lex.SS.SSLoadSlide);
		     	Lex.Activity.ActivityResult.ResultCodes result = Instr.LoadSlide(WfMessages,
																		  Slot, 
																		  ScannerMgr.IsInDiagMode, 
																		  timeoutLoadSlide);

                // Set the barcode in BarcodeInfoManager
                // ************************************************************************
                // Though Scan Protocol is not known at this point, the previous scan
                // protocol will be provided to the scanner by the BarcodeInfo constructor
                // if the external provider has valid ScanProtocol info on this barcode.
                // ************************************************************************

                if( ScannerMgr.ScanProtocolMgr.HasProtocol(Slot.ScanProtocolName) ) {
                    // Only registered when the slot's protocol name is known to the protocol
                    // manager; otherwise no barcode entry is added.
                    ScannerMgr.BarcodeInfoMgr.AddNewBarcodeInfo(ScannerMgr.BarcodeInfoMgr.ResolveAMADID(Slot.Barcode), Slot.ScanProtocolName, "", true);
                }

				// Wait for calibration workflow and copy its messages to our own (if any leftover).
				// The wait is capped at 60000 ms; calibration still running then counts as failed
				// and its messages are not copied.
				if (!CalWf.WaitForCompletion(60000))
				{
					WfResult = Lex.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
					return;
				}
				for (int i = 0; i < CalWf.WfMessages.Count; i++)
					WfMessages.Add(CalWf.WfMessages[i]);

				// The activity result is checked only after calibration has been joined, so a
				// failed load still waits for calibration and keeps its messages.
				if (!CheckActivity(result))
					return;

				// A calibration failure downgrades a successful load to WorkflowFailed, but the
				// loaded slide stays in place.
				if (CalWf.WfResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
					WfResult = Lex.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                #endregion
            #endregion
            }
            #region Catch anything remaining
            catch (Exception ex)
			{
				// Any exception, including one from calibration start or barcode registration,
				// ends up as UnexpectedError after being logged.
				WfResult = Lex.Workflow.WorkflowResult.ResultCodes.UnexpectedError;

				ScannerException.Log((int)Lex.Workflow.General.Errs.UnexpectedException, ex, Name, ActivityName);
			}
            #endregion
            #region Finally
            finally
			{
				EndWorkflow(lockList);
			}
            #endregion
        }
		#endregion
	}
}
