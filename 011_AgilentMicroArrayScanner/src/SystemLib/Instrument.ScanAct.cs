/*
 * Runs the scan-side activities of the instrument: it registers the activity log message table,
 * finds focus on a slide, sets up autofocus feed-forward at the current fast stage frequency, and
 * drives a scan through setup, start, data readout and teardown. Find focus first locks the
 * stages, autofocus, DAQ and trace subsystems, runs two traces through a fixed chain of analysis
 * steps that build up a shared FindFocusQuality, and unlocks in a finally block. The scan steps
 * are meant to run in order: SetupScan, BeginScan, ReadScanData, then EndScan. ConfigureScanAct
 * fills the SAP limits that the find focus and feed-forward steps read.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.LogLib;

using LoadSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide;
using FindFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FindFocus;
using ScanSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ScanSlide;
using EjectSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.EjectSlide;
using FeedForwardLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FeedForward;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using AFLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using FSLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
	
namespace Agilent.MicroArrayScanner.SystemLib
{
	public partial class Instrument : InstrumentBase, IConfigurable 
	{
		/// <summary>
		/// Registers every activity message template in LogMsgs, grouped by level, under a numeric
		/// id. Other code logs by that id and passes the placeholder values, so ReadScanData's
		/// Logger.Instance.Log(152896005, LinesProcessed) fills '{0}' in "End reading scan lines".
		/// UnwindException(152305937, args) carries an id and arguments from this table in the same
		/// way. An id that Log uses must be added here, or it has no template.
		/// </summary>
		[ScannerMethodAttribute(LogMsgBuilder = true)]
		public static void BuildScanActTable()
		{

			// One scope value serves every entry, so all messages in this table are
			// Activity-scoped.
			LogMsg.LogScope scope = LogMsg.LogScope.Activity;

			LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, 152371713, "Caught an unexpected activity error."));
			
			LogMsg.LogLevel info = LogMsg.LogLevel.Info;

			// The StatusBar rendering sends this text to the status bar; entries without a
			// rendering argument use the LogMsg default.
			LogMsgs.Add(new LogMsg(info, scope, 152306198, "Finding focus", LogMsg.LogRendering.StatusBar));
			LogMsgs.Add(new LogMsg(info, scope, 152306177, "Begin activity 'FindFocus'."));
			LogMsgs.Add(new LogMsg(info, scope, 152306178, "End activity 'FindFocus'."));
			LogMsgs.Add(new LogMsg(info, scope, 152306179, "Measured glass thickness: Thickness = '{0:F1}' um."));
			LogMsgs.Add(new LogMsg(info, scope, 152306184, "Begin FindFocus trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152306197, "Begin front surface trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152306185, "Computing PSD '{0}' signal baseline: Mean = '{1:F4}' calculated using '{2}' points."));
			LogMsgs.Add(new LogMsg(info, scope, 152306186, "Finding focus: Index='{0}'."));
			LogMsgs.Add(new LogMsg(info, scope, 152306187, "FindFocus position relative to scan region X='{0:F4}'; Y='{1:F4}' mm."));
			LogMsgs.Add(new LogMsg(info, scope, 152306188, "FindFocus position on slide: Index='{0}'; position relative to scan region X='{1:F4}'; Y='{2:F4}' mm."));
			LogMsgs.Add(new LogMsg(info, scope, 152306189, "Moving to FindFocus location: FaststagePos='{0:F4}' mm; SlowStagePos='{1:F4}' mm."));
			LogMsgs.Add(new LogMsg(info, scope, 152306190, "First PSD region used for linear fit: '{0:F1}' - '{1:F1}' um."));
			LogMsgs.Add(new LogMsg(info, scope, 152306191, "PSD region used '{0}' points for linear fit."));
			LogMsgs.Add(new LogMsg(info, scope, 152306192, "Second PSD region used for linear fit: '{0:F1} - {1:F1}' um."));
			// The three literals join into one template with a single '{0:F4}' placeholder for the
			// autofocus position.
			LogMsgs.Add(new LogMsg(info, scope, 152306195, "FindFocus warning: Did not find focus at any location. " +
			 "Moving to last auto focus location in Scan Protocol list of AF points. " +
			 " AF position = {0:F4}."));
			LogMsgs.Add(new LogMsg(info, scope, 152306196, "GlassThickness = '{0:F1}' um; PSDTargetPosition='{1:F1}' um."));
			
			LogMsgs.Add(new LogMsg(info, scope, 152896005, "End reading scan lines: Read '{0}' scan lines."));
			LogMsgs.Add(new LogMsg(info, scope, 152896006, "User requested stop before all scan lines were read. Image files will be deleted."));
			LogMsgs.Add(new LogMsg(info, scope, 152896007, "Failed to collect scan data before all scan lines were read. Image files will be deleted."));

			LogMsgs.Add(new LogMsg(info, scope, 152896003, "Setting scan parameters of all subsystems."));
			LogMsgs.Add(new LogMsg(info, scope, 152896008, "Scanning slide.", LogMsg.LogRendering.StatusBar));
			LogMsgs.Add(new LogMsg(info, scope, 152896002, "Begin scan in all subsystems."));
			LogMsgs.Add(new LogMsg(info, scope, 152896004, "Begin reading scan data."));
			LogMsgs.Add(new LogMsg(info, scope, 152896001, "Slow stage edge of scan region at X='{0:F4}' mm."));
			LogMsgs.Add(new LogMsg(info, scope, 152896009, "Current Scan Parameters: {0}"));
			LogMsgs.Add(new LogMsg(info, scope, 152896010, "Scan's AutoFocus hold percentage: {0}."));

			LogMsgs.Add(new LogMsg(info, scope, 152371969, "Begin activity 'Autofocus FeedForward'."));
			LogMsgs.Add(new LogMsg(info, scope, 152371970, "End activity 'Autofocus FeedForward'."));
			LogMsgs.Add(new LogMsg(info, scope, 152371971, "Begin slide slope trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371972, "End slide slope trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371973, "Extracting slope data from trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371974, "Calculating slope from trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371975, "Calculated slide slope: Slope = '{0}' mrad."));
			LogMsgs.Add(new LogMsg(info, scope, 152371976, "Begin to generate fast stage scan trajectory."));
			LogMsgs.Add(new LogMsg(info, scope, 152371977, "Finished generating fast stage scan trajectory."));
			LogMsgs.Add(new LogMsg(info, scope, 152371978, "Begin feed-forward SysID trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371979, "Finished feed-forward SysID trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371980, "Begin to extract feed-forward SysID trace."));
			LogMsgs.Add(new LogMsg(info, scope, 152371981, "Begin to calculate feed-forward drive signal."));
			LogMsgs.Add(new LogMsg(info, scope, 152371982, "Finished calculating feed-forward drive signal."));
			LogMsgs.Add(new LogMsg(info, scope, 152371983, "Downloading feed-forward drive signal."));
			LogMsgs.Add(new LogMsg(info, scope, 152371984, "Calculated surface slope is too small: '{0:F2}' mrad. Minimum surface slope is '{1:F2}' mrad."));
			LogMsgs.Add(new LogMsg(info, scope, 152895745, "Scan stopped by user."));

			LogMsg.LogLevel warning = LogMsg.LogLevel.Warning;

			LogMsgs.Add(new LogMsg(warning, scope, 152371457, "FeedForward failed: Number of points used to fit surface slope '{0}' is smaller than the minimum points allowed '{1}'."));
			LogMsgs.Add(new LogMsg(warning, scope, 152371458, "FeedForward failed: Calculated surface slope '{0:F2}' mrad is larger than the maximum allowed surface slope '{1:F2}' mrad.", LogMsg.LogRendering.StatusBar));
			LogMsgs.Add(new LogMsg(warning, scope, 152371459, "FeedForward failed: Wrong feedforward index range for feedforward drive calculation: FFIndex start at '{0}'; length of FFIndex is '{1}'; number of points per scan lines is '{2}'."));
			LogMsgs.Add(new LogMsg(warning, scope, 0, "FindFocus warning: Autofocus following error exceeded limit. MaxError = '{0:F4}' um; Limit = '{1:F4}' um."));
			LogMsgs.Add(new LogMsg(warning, scope, 152306194, "FindFocus warning:  Measured position of '{0}' is outside normal limit. Position '{1:F1}' um differs from nominal value '{2:F1}' um by more than '{3:F1}' um."));
			LogMsgs.Add(new LogMsg(warning, scope, 152306193, "FindFocus warning: Linear fit slope is outside normal limits. Slope '{0:F1}' differs from nominal value '{1:F1}' by more than '{2:F1}'. "));

			LogMsg.LogLevel error = LogMsg.LogLevel.Error;
			
			LogMsgs.Add(new LogMsg(error, scope, 152305938, "No Autofocus Position defined in scan protocol."));
			// UserLog rendering sends this generic failure to the user log, while the specific
			// FindFocus failure messages below use the default rendering.
			LogMsgs.Add(new LogMsg(error, scope, 152305939, "Find focus failed.", LogMsg.LogRendering.UserLog));
			LogMsgs.Add(new LogMsg(error, scope, 152305925, "FindFocus failed: Maximum PSD '{0}' signal '{1:F4}' did not reach limit '{2:F4}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305926, "FindFocus failed: Minimum PSD '{0}' signal '{1:F4}' exceeded limit '{2:F4}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305927, "FindFocus failed: PSD '{0}' signal range too small; '{1:F4}'-'{2:F4}'='{3:F4}' below limit '{4}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305928, "FindFocus failed: Slide thickness '{0:F4}' mm falls outside range '{1:F4}' mm - '{2:F4}' mm."));
			LogMsgs.Add(new LogMsg(error, scope, 152305929, "FindFocus failed: PSD '{0}' baseline '{1:F4}' exceeded limit '{2:F4}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305930, "FindFocus failed: PSD '{0}' baseline standard deviation '{1:F4}' exceeded limit '{2:F4}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305931, "FindFocus failed: Number of points '{0}' in linear range did not reach limit '{1}'."));
			LogMsgs.Add(new LogMsg(error, scope, 152305932, "FindFocus failed:  Measured position of '{0}' is outside limits. Position = '{1:F1}' um differs from nominal value '{2:F1}' um by more than '{3:F1}' um."));
			LogMsgs.Add(new LogMsg(error, scope, 152305933, "FindFocus failed: Y-intercept of linear fit is negative."));
			LogMsgs.Add(new LogMsg(error, scope, 152305922, "FindFocus failed: Failed to find the front surface."));
			LogMsgs.Add(new LogMsg(error, scope, 152305923, "FindFocus failed: Failed to find the back surface."));
			LogMsgs.Add(new LogMsg(error, scope, 152305934, "FindFocus failed: Linear fit slope exceeded limits. Slope '{0:F1}' differs from nominal value '{1:F1}' by more than '{2:F1}'. "));
			LogMsgs.Add(new LogMsg(error, scope, 152895746, "Scan slide failed."));
			LogMsgs.Add(new LogMsg(error, scope, 152305936, "FindFocus failed: PSD V1 and V2 are flipped."));
			LogMsgs.Add(new LogMsg(error, scope, 152305937, "FindFocus failed: Front surface too close to the scan lens." +
				" Front Surface focus position '{0:0.000}' mm is less than the minimum allowed value '{1:0.000}' mm."));
			LogMsgs.Add(new LogMsg(error, scope, 152371715, "FeedForward failed: Feedforward trace timed out."));
			LogMsgs.Add(new LogMsg(error, scope, 152371716, "FeedForward failed: Feedforward system identification timed out."));
			LogMsgs.Add(new LogMsg(error, scope, 152371717, "FeedForward failed: Feedforward FS move timed out."));
			LogMsgs.Add(new LogMsg(error, scope, 152371718, "FeedForward failed."));

			LogMsg.LogLevel debug = LogMsg.LogLevel.Debug;

			LogMsgs.Add(new LogMsg(debug, scope, 152306180, "Checked autofocus stage following error: MaxError = '{0:F4}' um."));
			LogMsgs.Add(new LogMsg(debug, scope, 152306181, "Extracting autofocus trace data."));
			LogMsgs.Add(new LogMsg(debug, scope, 152306182, "Slope='{0:F2}'; Y-Intercept='{1:F2}'."));
			LogMsgs.Add(new LogMsg(debug, scope, 152306183, "X-Intercept='{0:F6}'."));
		
		}


		/// <summary>
		/// Finds focus without moving first, then applies the result. ActivityWarning counts as
		/// usable, just like Success. Any other code returns false before SetFindFocusParams runs,
		/// so the stage is not moved to a failed result.
		/// </summary>
		public bool GoToFocusCurrentLocation(uint lockTimeOut)
		{
			FindFocusQuality findResult = new FindFocusQuality();
			findResult = FindFocusAtCurrentLocation(lockTimeOut);
			if ((findResult.ActyResult != ActivityResult.ResultCodes.Success) && (findResult.ActyResult != ActivityResult.ResultCodes.ActivityWarning))
			{
				return false;
			}

			SetFindFocusParams(findResult);
			// Needs the parameters set by the line above, because it moves to the position held in
			// the same findResult.
			MoveToFindFocusPositionAndFocus(findResult);

			return true;
		}


		public void ModelBasedFFatCurrentFrequency()
		{
			// make sure fast stage scan params are valid (assumes that slot protocol with fast stage scan frequency was stored permanently with the SetScanParams command
			FastStage.CheckProtocol();	// this sets minimum number of lines necessary for surface following calcs

			// from the frequency response, determine the amplitude and phase correction needed to get the drive signal required for compensation
			double driveAmp = 0.0, driveOffset = 0.0;
			// Fills driveAmp with the autofocus gain and driveOffset with the phase at the fast
			// stage scan frequency.
			AutoFocus.GetFreqResp(FastStage.ScanFreq, ref driveAmp, ref driveOffset);
				
			AutoFocus.FFParams.TargetAmp = FastStage.FSHalfLength;
			// Scales the target by the inverse of the gain. For example, a half length of 2.0 with
			// gain 0.5 gives a drive amplitude of 4.0. The phase is negated so the drive leads by
			// the amount the response lags.
			AutoFocus.FFParams.DriveAmp = AutoFocus.FFParams.TargetAmp / driveAmp;
			AutoFocus.FFParams.DrivePhase = -driveOffset;
			// Sends the parameters only after all three fields are assigned, so the subsystem
			// never receives a partial set.
			AutoFocus.SetFFParams();
		}


		/// <summary>
		/// Runs two traces. The first, front surface trace checks only that the front surface is
		/// not too close to the lens. The second, find focus trace fits both linear PSD regions and
		/// checks them. Every step adds to the same findResult, and a failed check throws
		/// UnwindException. The finally block unlocks the subsystems on every exit path, including
		/// exceptions that are not caught here.
		/// </summary>
		public FindFocusQuality FindFocusAtCurrentLocation(uint lockTimeOut)
		{
			FindFocusQuality findResult = new FindFocusQuality();

			try
			{
				// If locking fails, the method returns from inside the try.
				// UnlockFindFocusSubSystems in the finally block still runs for subsystems that
				// were never locked.
				ActivityResult.ResultCodes resultLockFindItems = LockFindFocusSubSystems(lockTimeOut);
				if (resultLockFindItems != ActivityResult.ResultCodes.Success)
				{
					++findResult.TotalErrors;
					findResult.ActyResult = resultLockFindItems;
			
					return findResult;
				}

				// Resets the find focus state before any trace, so data from an earlier call
				// cannot leak into this run.
				InitFindFocusParams();
				

				// find focus trace 1

				SetUpAutoFocusTrace();
				FrontSurfaceTrace();

				ExtractTraceData();

				FindPSDBaselines(ref findResult);
			
				CheckPSDExtremes(ref findResult);
				CalculateFirstArraySize();
				CalculateCombinedSignal();
				GetSecondLinearPSDRegion();
				// The true flag fits the second linear region, whose x-intercept is stored in
				// SecondXIntercept for the check below.
				GetSlopeAndIntercepts(ref findResult, true);

				// For example, an intercept of 0.45 against a minimum of 0.50 aborts. The catch
				// below turns that into ActivityError, and the values are multiplied by 1000 for
				// the message.
				if (findResult.SecondXIntercept < SAP.FrontSurfaceMinPos)
				{
					// Front surface found is less than minimum abort find focus positions. Speical error code related
					// to getting too close to the lens caused this error.  Exit and give distinct error message.
					throw new UnwindException(152305937,
						new object[] {findResult.SecondXIntercept * 1000.0, SAP.FrontSurfaceMinPos * 1000.0} );
				}


				// Second trace. Its data replaces the front surface trace data through
				// ExtractTraceData, so the analysis below sees only this trace.
				DoFindFocusTrace();
				ExtractTraceData();

				// find focus trace 2

				CheckStageLinearity(ref findResult);
				//unwinds if linear fit error, 



				FindPSDBaselines(ref findResult); // checks for position dependent baselines

				CheckPSDExtremes(ref findResult);
				CalculateFirstArraySize();
				CalculateCombinedSignal();
				// The first region is fitted with false and checked, then the second with true.
				// Each check pairs with the fit it follows, because the flag selects which
				// region's results are examined.
				GetFirstLinearPSDRegion();
				GetSlopeAndIntercepts(ref findResult, false);
				CheckLinearPSDRegion(ref findResult, false);
				GetSecondLinearPSDRegion();
				GetSlopeAndIntercepts(ref findResult, true);
				CheckLinearPSDRegion(ref findResult, true);
				WriteCombinedSignal(ref findResult); // for logging purposes
				// Runs last, after both regions are fitted, so the thickness can come from both
				// intercepts held in findResult.
				CheckSlideThickness(ref findResult);  // store info to findResult

				// Only LinearFitError decides the outcome once all checks have passed without
				// throwing. Any nonzero count gives ActivityError.
				if (findResult.LinearFitError == 0)
				{
					findResult.ActyResult = ActivityResult.ResultCodes.Success;
				}
				else
				{
					findResult.ActyResult = ActivityResult.ResultCodes.ActivityError;
				}
			}
			catch (UnwindException)
			{
				++findResult.TotalErrors;
				findResult.ActyResult = ActivityResult.ResultCodes.ActivityError;
		
				// unwind to function return
				return findResult;
			}
			catch (ScannerException)
			{
				++findResult.TotalErrors;
				findResult.ActyResult = ActivityResult.ResultCodes.SubSystemError;
		
				// unwind to function return
				return findResult;
			}
			finally
			{
				// return subsystems to UI control
				UnlockFindFocusSubSystems();
			}

			// Reached only when no exception occurred, and ActyResult has already been set above.
			return findResult;
		}


		protected void SetupScan(SlotClass slotInfo)
		{
			// Switches the DAQ input to the monitor position before any subsystem receives scan
			// parameters.
			DAQ.SetInputSwitch(Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);	// connect AF residual output to DAQ input

			((SubSystem)DAQ).SetScanParams(slotInfo);
			((SubSystem)FastStage).SetScanParams(slotInfo);
			((SubSystem)SlowStage).SetScanParams(slotInfo);
			((SubSystem)AutoFocus).SetScanParams(slotInfo);
			((SubSystem)AutoFocus).SetFocusParams(slotInfo);
			((SubSystem)LineDataProcessor).SetScanParams(slotInfo);
			// The current laser target powers are copied after LineDataProcessor.SetScanParams, so
			// these two values are the ones left in its ScanParams.
			LineDataProcessor.ScanParams.CurTargetPowerGreen = ((Lasers)GreenLaser).TargetPower;
			LineDataProcessor.ScanParams.CurTargetPowerRed = ((Lasers)RedLaser).TargetPower;
		}


		/// <summary>
		/// Arms the data processor and the slow stage, autofocus and DAQ before the fast stage.
		/// Starting the fast stage begins scanning, so lines produced then are not missed.
		/// </summary>
		protected void BeginScan()
		{
			// prepare all subsystems
			LineDataProcessor.BeginScan();
			((MotionStage)SlowStage).BeginScan();
			((MotionStage)AutoFocus).BeginScan();
			DAQ.BeginScan();	// analog inputs
			((MotionStage)FastStage).BeginScan();	// start scanning
		}


		/// <summary>
		/// Copies configuration into SAP, the shared limits that find focus and feed-forward read.
		/// Every value comes from cfg except SlopeExpectedValue.
		/// </summary>
		void ConfigureScanAct(Config cfg)
		{
			SAP.DoLoadSlide = cfg.GetBool((int)LoadSlideLex.Nominals.DoLoadSlide);
			SAP.DoFindFocus = cfg.GetBool((int)FindFocusLex.Nominals.DoFindFocus);
			SAP.DoScanSlide = cfg.GetBool((int)ScanSlideLex.Nominals.DoScanSlide);
			SAP.DoEjectSlide = cfg.GetBool((int)EjectSlideLex.Nominals.DoEjectSlide);
			SAP.DoFeedForward = cfg.GetBool((int)FeedForwardLex.Nominals.DoFeedForward);
			SAP.FrontSurfaceMinPos = cfg.GetDouble((int)FindFocusLex.Nominals.FrontSurfaceMinPos);
			SAP.PercentMaxPeakOne = cfg.GetDouble((int)FindFocusLex.LinearFitParams.PercentMaxPeakOne);
			SAP.PercentMaxPeakTwo = cfg.GetDouble((int)FindFocusLex.LinearFitParams.PercentMaxPeakTwo);
			SAP.PercentMaxAFPosition = cfg.GetDouble((int)FindFocusLex.LinearFitParams.PercentMaxAFPosition);
			SAP.SlideThicknessLowerLimit = cfg.GetDouble((int)FindFocusLex.SlideThicknessLimits.LowerLimit);
			SAP.SlideThicknessUpperLimit = cfg.GetDouble((int)FindFocusLex.SlideThicknessLimits.UpperLimit);
			SAP.GlassReflectionIndex = cfg.GetDouble((int)FindFocusLex.Nominals.GlassReflectionIndex);
			SAP.MinNumPointsLinearFit = cfg.GetInt((int)FindFocusLex.LinearFitParams.MinNumPointsLinearFit);
			SAP.FrontSideExpectedAFValue = cfg.GetDouble((int)FindFocusLex.LinearFitParams.FrontSideExpectedAFValue);
			SAP.FrontSideAFPositionErrorTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.FrontSideAFPositionErrorTolerance);
			SAP.FrontSideAFPositionWarningTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.FrontSideAFPositionWarningTolerance);
			SAP.BackSideExpectedAFValue = cfg.GetDouble((int)FindFocusLex.LinearFitParams.BackSideExpectedAFValue);
			SAP.BackSideAFPositionErrorTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.BackSideAFPositionErrorTolerance);
			SAP.BackSideAFPositionWarningTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.BackSideAFPositionWarningTolerance);
			// Taken from AutoFocus rather than cfg, so AutoFocus must already be configured. A
			// standard slope of 0.5 gives an expected slope of 2.0.
			SAP.SlopeExpectedValue = 1.0 / AutoFocus.PSDStandardSlope; // "AFGain"
			SAP.SlopeErrorTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.SlopeErrorTolerance);
			SAP.SlopeWarningTolerance = cfg.GetDouble((int)FindFocusLex.LinearFitParams.SlopeWarningTolerance);
			SAP.MaxPositionError = cfg.GetDouble((int)FindFocusLex.DataQuality.MaxPositionError);
			SAP.MaxValueOffset = cfg.GetDouble((int)FindFocusLex.DataQuality.MaxValueOffset);
			SAP.MaxValueStdDevOffset = cfg.GetDouble((int)FindFocusLex.DataQuality.MaxValueStdDevOffset);
			SAP.MaxValuePSDMin = cfg.GetDouble((int)FindFocusLex.DataQuality.MaxValuePSDMin);
			SAP.MinValuePSDMax = cfg.GetDouble((int)FindFocusLex.DataQuality.MinValuePSDMax);
			// The config stores an exponent, so a value of 10 gives an FFT length of 1024.
			SAP.fftN = 1 << cfg.GetInt((int)FeedForwardLex.Nominals.fftN); // convert exponent to power of 2;
			SAP.MaxSlideSlope = cfg.GetDouble((int)FeedForwardLex.SlopeQuality.MaxSlideSlope);
			SAP.MinSlideSlope = cfg.GetDouble((int)FeedForwardLex.SlopeQuality.MinSlideSlope);
			SAP.MinNumPointsSlopeFit = cfg.GetDouble((int)FeedForwardLex.SlopeQuality.MinNumPointsSlopeFit);
			SAP.NumSkippedCycles = cfg.GetInt((int)FeedForwardLex.Nominals.NumSkippedCycles);
		}

		/// <summary>
		/// Polls the line processor until it expects no more lines. An abort stops the scan and
		/// returns without setting ScanState, and so does a processor error. SCAN_SCANNED is set
		/// only when every line was read without error.
		/// </summary>
		void ReadScanData(SlotClass slot, ManualResetEvent abortEvt)
		{
			Logger.Instance.Log(152896004);

			uint progress = 0;

			// wait until all requested scan lines are processed
			while (LineDataProcessor.ExpectMoreScanLines() == 1)
			{
				// Drains every line that is ready before going back to the outer wait, and
				// rechecks ExpectMoreScanLines so it stops on the last line.
				while ((LineDataProcessor.ExpectMoreScanLines() == 1) && LineDataProcessor.ScanLinesAvailable())
				{
					// The 10 ms wait checks for a user stop before each line. It also slows the
					// loop by up to 10 ms per line.
					if (abortEvt.WaitOne(10))
					{
						LineDataProcessor.AbortScan();	// user "esc"
						Logger.Instance.Log(152896006);
						return;
					}

					LineDataProcessor.GetNextLines();

					// Percent of the expected lines read. For example, 150 of 600 lines gives 25,
					// which is odd and so not posted, while 300 of 600 gives 50, which is posted.
					progress = (uint)(((double)LineDataProcessor.LinesProcessed / LineDataProcessor.ScanParams.NumDataLines) * 100);

					// show progress only for evenly divisible numbers so it's not updated too often
					if ((progress % 2) == 0)
					{
						slot.ScanProgress = progress;
					}

					// update AF hold percentage to the GUI
					slot.PercentAutoFocusHold = this.AutoFocus.FocusPercentage;
				}

				// When no lines are ready, this 10 ms wait is the outer loop's poll interval and
				// also detects a stop.
				if (abortEvt.WaitOne(10))
				{
					LineDataProcessor.AbortScan();	// user "esc"
					Logger.Instance.Log(152896006);
					return;
				}
			}

			// Checked only after the loop ends normally, so an aborted scan never reaches this
			// check.
			if ((int)LineDataProcessor.Error != (int)Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.ErrorCodes.NoError)
			{
				// scan failed
				LineDataProcessor.AbortScan();
				Logger.Instance.Log(152896007);
				return;
			}


			slot.ScanState = ScanStateType.SCAN_SCANNED;
			Logger.Instance.Log(152896005, LineDataProcessor.LinesProcessed);
		}


		/// <summary>
		/// Each subsystem's EndScan is wrapped separately so that one failing does not stop the
		/// others from being shut down. LineDataProcessor.EndScan runs last and unwrapped, so its
		/// exceptions reach the caller.
		/// </summary>
		private void EndScan()
		{
			try 
			{
				DAQ.EndScan();
			} catch {}

			try { FastStage.EndScan(); } catch {}
			try { SlowStage.EndScan(); } catch {}
			try { AutoFocus.EndScan(); } catch {}
			LineDataProcessor.EndScan();
		}


		/// <summary>
		/// Locks the fast stage, slow stage, autofocus, DAQ and trace subsystems in one request
		/// under the find focus owner name. Any lock failure maps to FailedToLockResources, and the
		/// timeout is passed through unchanged.
		/// </summary>
		ActivityResult.ResultCodes LockFindFocusSubSystems(uint lockTimeOut)
		{
			ActivityResult.ResultCodes resultLockFindItems = ActivityResult.ResultCodes.Success;

			// lock stages and PSD
			List<SS> sulist = new List<SS>();
			sulist.Add(((SubSystem)FastStage).GetID());
			sulist.Add(((SubSystem)SlowStage).GetID());
			sulist.Add(((SubSystem)AutoFocus).GetID());
			sulist.Add(((SubSystem)DAQ).GetID());
			sulist.Add(((SubSystem)DSPTrace).GetID());
			if (!LockSubsys(sulist, GetFullName(SS.SSFindFocus), lockTimeOut))
			{
				resultLockFindItems = ActivityResult.ResultCodes.FailedToLockResources;
			}

			return resultLockFindItems;
		}
	}
}
