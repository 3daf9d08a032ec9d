using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Class that manages the scanner's scan slide workflow.
    /// </summary>
    public class ScanSlideWf : ScannerWorkflow
    {
		#region Constants
		/// <summary>
		/// Scan log message index: slide ID.
		/// </summary>
		private const int LogIdxSlideID = 0x0C03000F;
		/// <summary>
		/// Scan log message index: scan protocol name.
		/// </summary>
		private const int LogIdxScanProtocolName = 0x0C03000E;
		/// <summary>
		/// Scan log message index: image file name.
		/// </summary>
		private const int LogIdxImageFileName = 0x0C030004;
		/// <summary>
		/// Scan log message index: scan protocol settings.
		/// </summary>
		private const int LogIdxScanProtocolSettings = 0x0C030005;
		/// <summary>
		/// Scan log message index: red laser power is reduced.
		/// </summary>
		private const int LogIdxRedLaserReduced = 0x0C030010;
		/// <summary>
		/// Scan log message index: green laser power is reduced.
		/// </summary>
		private const int LogIdxGreenLaserReduced = 0x0C030011;
		/// <summary>
		/// Error code: fast stage mode is not valid for scanning.
		/// </summary>
		private const int ErrFastStageInvalidMode = 0x02010808;
		/// <summary>
		/// Error code of the fast stage for which the maximum velocity is logged.
		/// </summary>
		private const int ErrFastStageVelocity = 0x02010802;
		/// <summary>
		/// Log message index used to log the fast stage maximum velocity.
		/// </summary>
		private const int LogIdxFastStageVelocity = 0x091D0209;
		#endregion

		#region Properties
		/// <summary>
		/// Slot being processed in the workflow.
		/// </summary>
		public SlotClass Slot { get; private set; }
		/// <summary>
		/// Event that is used to abort this workflow.
		/// </summary>
		public ManualResetEvent AbortWFEvent { get; protected set; }
		/// <summary>
		/// Workflow used for scanner calibration during Scan Slide workflow.
		/// </summary>
		public ScannerWorkflow CalWf { get; private set; } = null;
		#endregion

		#region Constructors
		/// <summary>
		/// ScanSlideWf class constructor.
		/// </summary>
		/// <param name="slot">Slot being processed during this workflow.</param>
        /// <param name="scannerMgr">Reference to the ScannerMgr object.</param>
        public ScanSlideWf(SlotClass slot, ScannerMgrClass scannerMgr)
            : base(Lex.SS.SSScanSlide, scannerMgr)
        {
            Slot = slot;

			AbortWFEvent = new ManualResetEvent(false);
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
			LogMsg.LogLevel level = LogMsg.LogLevel.Info;
			LogMsg.LogScope scope = LogMsg.LogScope.Workflow;
			LogMsg.LogRendering scan = LogMsg.LogRendering.ScanLog;
			LogMsgs.Add(new LogMsg(level, scope, LogIdxSlideID, "Slide ID: {0}", scan));
			LogMsgs.Add(new LogMsg(level, scope, LogIdxScanProtocolName, "Scan protocol: {0}", scan));
			LogMsgs.Add(new LogMsg(level, scope, LogIdxImageFileName, "Image file: {0}", scan));
			LogMsgs.Add(new LogMsg(level, scope, LogIdxScanProtocolSettings, "Scan protocol settings: {0}", scan));
			LogMsgs.Add(new LogMsg(level, scope, LogIdxRedLaserReduced, "Red laser power is reduced.", scan));
			LogMsgs.Add(new LogMsg(level, scope, LogIdxGreenLaserReduced, "Green laser power is reduced.", scan));
		}
        #pragma warning restore 169
		#endregion

		#region Methods
		/// <summary>
		/// Workflow to scan a slide.  The slide MUST already be loaded and in the expected
		/// Slot.WaferPosition or this Activity will soon result in a collision.
		/// <para>Overrides base class WfRun() method.</para>
		/// </summary>
		protected override void WfRun()
		{
			// Zero when AlwaysZeroTimeouts is set, otherwise 10000 ms, used for acquiring the
			// stage lock.
			uint timeoutScanSlide = (uint)(AlwaysZeroTimeouts ? 0 : 10 * 1000);
            List<Lex.SS> lockList = new List<Lex.SS>();

			#region Try to start workflow
			try
			{
				// Make sure workflow can claim all of its resources before it goes.
				lockList.Add(Instr.SlowStage.GetID());

				WfResult = BeginWorkflow(lockList, timeoutScanSlide);
				
				if (WfResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
					return; // Resources not available.
			    // Set only after the lock is held, so a lock failure leaves the slot's previous
			    // state unchanged.
			    Slot.CurState = SlotStateType.SLOT_SCANNING;
                
				Lex.Activity.ActivityResult.ResultCodes result = Lex.Activity.ActivityResult.ResultCodes.Success;

				#region Log scan details
                // Log scan details.
				Slot.AddScanLogMessage(LogIdxSlideID, Slot.SlideID);
				Slot.AddScanLogMessage(LogIdxScanProtocolName, Slot.ScanProtocolName);
				Slot.AddScanLogMessage(LogIdxImageFileName, Slot.ImageFileName);
				// A split image produces a second file, so its name is logged with the same
				// message index as the first.
				if( Slot.ScanProtocol.SplitImage == Lex.Host.ScanConfig.BoolExtType.True ) {
					Slot.AddScanLogMessage(LogIdxImageFileName, Slot.ImageFileNameXDRLow);
				}
				string xml = Slot.ScanProtocol.ToString();
				// Line breaks are replaced by commas so the whole protocol fits on one scan log
				// line.
				xml = xml.Replace("\r\n", ",");
				Slot.AddScanLogMessage(LogIdxScanProtocolSettings, xml);
				// Note reduced laser powerlevels.
				if( Instr.RedLaser.PowerIsReduced )
					Slot.AddScanLogMessage(LogIdxRedLaserReduced);
				if( Instr.GreenLaser.PowerIsReduced )
					Slot.AddScanLogMessage(LogIdxGreenLaserReduced);
#endregion

				// Calibrate scanner again for a second scan or a second attempt.
				if (Slot.IsSecondScan || Slot.SecondAttempt)
				{
					CalWf = new CalibrateScanWf(Slot, ScannerMgr);
					CalWf.Start(null);
					// This calibration runs in series, unlike in LoadSlideWf; a failure, or a
					// calibration still running after 60 seconds, returns with WfResult set to
					// WorkflowFailed.
					if (!CalWf.WaitForCompletion(60000))
					{
						WfResult = Lex.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
						return;
					}
					for (int i = 0; i < CalWf.WfMessages.Count; i++)
						WfMessages.Add(CalWf.WfMessages[i]);
					if (CalWf.WfResult != Lex.Workflow.WorkflowResult.ResultCodes.Success)
					{
						WfResult = Lex.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
						return;
					}
				}

				// Make sure the Fast Stage mode is valid for scanning, and if it is,
				// setup params in advance to save time.
				try
				{
					// Only SpeedMode and SpeedHiresMode are accepted; any other mode throws and is
					// caught below as a failed workflow.
					if (((int)Instr.FastStage.Mode != (int)Lex.Motor.FastStage.Modes.ModeHold) &&
						((int)Instr.FastStage.Mode != (int)Lex.Motor.FastStage.Modes.ModeScanVelocityControl))
						throw new ScannerException(ErrFastStageInvalidMode,
									Instr.FastStage.Mode, Lex.Motor.FastStage.Modes.ModeHold);
					Instr.FastStage.SetScanParams(Slot);
				}
				catch (ScannerException scanEx)
				{
					// Log the fast stage maximum velocity for this error.
					if (scanEx.ByteCode == ErrFastStageVelocity)
						Logger.Instance.Log(LogIdxFastStageVelocity,
							string.Format("FastStageMaxVelocity= {0:F4} mm/s", Instr.FastStage.TrajectoryParams.MaxVelocity * 1000d));
					// A stage mode or parameter error is reported as WorkflowFailed rather than
					// the UnexpectedError used by the outer catch.
					WfResult = Lex.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
					return;
				}

				if( !ScannerMgr.IsSimulator )
				{
					// Have to Focus first before running FF since FF required a good
					// RefLight signal for PinDiode scaling.
					BeginActivity(Lex.SS.SSFindFocus);
					// Focus must succeed before FeedForward, which needs a good RefLight signal
					// for PinDiode scaling.
					if (!CheckActivity(Instr.FindFocus(WfMessages, Slot)))
						return;
				
					// Do any intensitty activities before the slide is scanned.
					BeginActivity(Lex.SS.SSFeedForward);
					// The FeedForward result is checked but does not stop the workflow; the scan
					// proceeds either way.
					CheckActivity(Instr.FeedForward(WfMessages, Slot));
				}

				// Both branches leave Instr.CurScanCalibParams and the line data processor holding
				// the same parameters before scanning.
				if ( Instr.CurScanCalibParams != null ) {
					// Apply CurScanCalibParams at the last MOMENT when scan workflow is
					// performed and then leave it unchanged after scanning because
					// Datadictionary needs to have CalibDataLR locked until both of the
					// scan and analysis workflows are completed for Premium +.
					Instr.LineDataProcessor.ScanCalibParams = Instr.CurScanCalibParams;
				} else {
					// Scan should have CurScanCalibParams, but if it doesn't,
					// use LineDataProcessor's ScanCalibParams.
					Instr.CurScanCalibParams = Instr.LineDataProcessor.ScanCalibParams;
				}
					
				// Do the activity
				BeginActivity(Lex.SS.SSScanSlide);
                // The scan can be stopped early through AbortWFEvent, which the constructor
                // creates unsignalled.
                result = Instr.ScanSlide(WfMessages, Slot, AbortWFEvent);
				CheckActivity(result);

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
				EndWorkflow(lockList);
			}
            #endregion
        }
        #endregion
    }
}
