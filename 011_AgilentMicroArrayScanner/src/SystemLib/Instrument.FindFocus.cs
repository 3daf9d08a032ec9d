/*
 * The code calibrates the autofocus from a traced sweep and prepares its feed-forward drive. For
 * focus, the autofocus is swept while the DSP traces commanded and actual position and two PSD
 * signals. The channels are copied into member lists, checked for range and baseline,
 * offset-corrected and combined into (high − low)/(low + high), and a line is fitted in a window
 * around the low/high crossing, first in the early part of the sweep and then in the rest. The
 * fitted slope and x-intercepts give the PSD slope, the slide thickness and the focus move, while
 * results and failure flags collect in a FindFocusQuality passed by ref and failed checks throw
 * UnwindException. For feed-forward, a fast-stage sweep yields the surface slope, and a
 * system-identification trace is averaged per feed-forward index into a drive table sent to the
 * autofocus. The steps share the member lists and the SAP fields FirstArraySize, StartIndex and
 * StopIndex, so each step must run after the one that fills what it reads.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Activity = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.SubSysLib;
using SubSystem = Agilent.MicroArrayScanner.SubSysLib.SubSystem;
using MotionStage = Agilent.MicroArrayScanner.SubSysLib.MotionStage;
using AFLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using FSLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using FindFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FindFocus;
using FeedForwardLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FeedForward;
using TraceModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace.TraceModes;

/// <summary>
/// Class for SystemLib Instrument
/// </summary>
namespace Agilent.MicroArrayScanner.SystemLib
{
	///<summary>
	/// Instrument Class
	///</summary>
	public partial class Instrument : InstrumentBase, IConfigurable
	{
		#region UnlockFindFocusSubSystems
		///<summary>
		/// UnlockFindFocusSubSystems
		///</summary>
		private void UnlockFindFocusSubSystems()
		{
			// Collects the IDs of the five subsystems the find-focus sequence drives (both stages,
			// autofocus, DAQ and trace) and releases them in one call tagged with the find-focus
			// activity's full name.
			List<SS> SSList = new List<SS>();
			SSList.Add(FastStage.GetID());
			SSList.Add(SlowStage.GetID());
			SSList.Add(AutoFocus.GetID());
			SSList.Add(DAQ.GetID());
			SSList.Add(DSPTrace.GetID());
			UnlockSubsys(SSList, GetFullName(SS.SSFindFocus));
		}
		#endregion

		#region InitFindFocusParams
		///<summary>
		/// InitFindFocusParams
		///</summary>
		private void InitFindFocusParams()
		{
			// Both PSD offsets are zeroed and sent to the autofocus before anything else, so
			// offsets from an earlier calibration no longer apply to the new trace.
			AutoFocus.AFFocusParams.PSDLowOffset = 0.00000;
			AutoFocus.AFFocusParams.PSDHighOffset = 0.00000;
			AutoFocus.SetFocusParams();
			// Only an initialized autofocus is put into hold. An uninitialized one raises
			// ScannerException, but the zeroed offsets have already been sent by then.
			if (AutoFocus.Mode != AFLex.Modes.ModeUninitialized)
			{
				AutoFocus.Hold();
				return;
			}
			throw new ScannerException("Autofocus is not initialized.");
		}
		#endregion

		#region SetFindFocusParams
		///<summary>
		/// SetFindFocusParams
		///</summary>
		/// <param name="ffq"></param>
		private void SetFindFocusParams(FindFocusQuality ffq)
		{
			// Skipped when the quality record already holds an activity error, so the autofocus
			// keeps its previous focus parameters. The autofocus takes the reciprocal of the
			// fitted slope, e.g. a fitted slope of 4.0 is stored as a PSDSlope of 0.25, and the
			// intercept is forced to zero.
			if (ffq.ActyResult != Activity.ActivityResult.ResultCodes.ActivityError)
			{
				AutoFocus.AFFocusParams.PSDIntercept = 0d;
				AutoFocus.AFFocusParams.PSDSlope = 1 / ffq.Slope;
				AutoFocus.AFFocusParams.PSDLowOffset = ffq.PSDLowOffset;
				AutoFocus.AFFocusParams.PSDHighOffset = ffq.PSDHighOffset;
				AutoFocus.SetFocusParams();
			}
		}
		#endregion

		#region ExtractTraceData
		///<summary>
		/// Extract Trace Data
		///</summary>
		private void ExtractTraceData()
		{
			// Each list is emptied and then replaced by the channel just captured, so this must
			// follow the trace dump. Later steps index the four lists in parallel and rely on them
			// having equal length.
			Logger.Instance.Log((int)FindFocusLex.Info.ExtractingTraceData);
			m_PSDHigh.Clear();
			m_PSDLow.Clear();
			m_ActualPosition.Clear();
			m_TargetPosition.Clear();
			m_PSDLow = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCPSDLowSignal);
			m_PSDHigh = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCPSDHighSignal);
			m_ActualPosition = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCActualPosition);
			m_TargetPosition = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCCommandedPosition);

		}
		#endregion

		#region CheckStageLinearity
		///<summary>
		/// Check Stage Linearity
		///</summary>
		///<param name="ffq"></param>
		private void CheckStageLinearity(ref FindFocusQuality ffq)
		{
			// Keeps the largest |target − actual| over all samples. For example, pairs (10.0,
			// 10.3) and (9.8, 9.9) give 0.3, and an empty trace gives 0 and passes.
			double maxAbsoluteError = 0;
			for (int i = 0; i < m_TargetPosition.Count; i++)
			{
				// The absolute difference is used, so error in either direction counts.
				maxAbsoluteError = Math.Max(maxAbsoluteError, Math.Abs(m_TargetPosition[i] - m_ActualPosition[i]));
			}
			// The error is scaled by 1e6 only for the log and exception text; the comparison uses
			// the unscaled values.
			Logger.Instance.Log((int)FindFocusLex.Info.StageLinearity, maxAbsoluteError * 1e6);
			if (maxAbsoluteError > SAP.MaxPositionError)
			{
				// The flag is set before the throw so that the caller's record, passed by ref,
				// still shows the cause after the unwind.
				ffq.AFLinearityError = true;
				throw new UnwindException((int)FindFocusLex.Warning.StageLinearity, maxAbsoluteError * 1e6, SAP.MaxPositionError * 1e6);
			}
		}

		#endregion
		#region MoveToFindFocusPositionAndFocus
		///<summary>
		/// Move To FindFocus Position And Focus
		///</summary>
		///<param name="ffq"></param>
		private void MoveToFindFocusPositionAndFocus(FindFocusQuality ffq)
		{
			if (ffq.ActyResult != Activity.ActivityResult.ResultCodes.ActivityError)
			{
				// After a successful fit, the PSD target comes from the measured slide thickness
				// less 0.001, times the autofocus glass-thickness slope. The autofocus is then
				// held, moved to the first x-intercept and put into closed-loop focus.
				AutoFocus.AFFocusParams.PSDTargetPosition = (ffq.SlideThickness - 0.001) * AutoFocus.GlassThicknessSlope;
				Logger.Instance.Log((int)FindFocusLex.Info.PSDTargetPosition, ffq.SlideThickness * 1e6, AutoFocus.AFFocusParams.PSDTargetPosition * 1e6);
				AutoFocus.Hold();
				AutoFocus.Move(ffq.FirstXIntercept);
				AutoFocus.Focus();
			}
			else
			{
				// On an activity error, no fitted values are used: the autofocus goes to a fixed
				// position and is left open loop.
				AutoFocus.Move(0.0003);
				AutoFocus.OpenLoop();
			}
		}
		#endregion

		#region CalculateCombinedSignal
		///<summary>
		/// Calculate Combined Signal
		///</summary>
		private void CalculateCombinedSignal()
		{
			// Both output lists are rebuilt to the length of the scaled low signal. The fitted
			// list starts as zeros and is only filled inside the fit windows by
			// GetSlopeAndIntercepts.
			m_CombinedSignal.Clear();
			m_FittedSignal.Clear();
			for (int i = 0; i < m_PSDLowScaled.Count; i++)
			{
				m_FittedSignal.Add(0);
				// A zero sum would divide by zero, so that sample gets 0. For example, low 0.3 and
				// high 0.1 give (−0.3 + 0.1)/0.4 = −0.5, and equal signals give 0.
				if ((m_PSDLowScaled[i] + m_PSDHighScaled[i]) != 0)
				{
					m_CombinedSignal.Add((-m_PSDLowScaled[i] + m_PSDHighScaled[i]) / (m_PSDLowScaled[i] + m_PSDHighScaled[i]));
				}
				else
				{
					m_CombinedSignal.Add(0);
				}
			}
		}

		#endregion

		#region WriteCombinedSignal
		///<summary>
		/// Write Combined Signal
		///</summary>
		///<param name="ffq"></param>
		private void WriteCombinedSignal(ref FindFocusQuality ffq)
		{
			// The new file sits next to the last trace file with "_withCombined" before the
			// extension, e.g. FindFocus.txt becomes FindFocus_withCombined.txt.
			using (StreamReader traceFile = new StreamReader(DSPTrace.LastTraceFileName))
			{
				string path = Path.GetDirectoryName(DSPTrace.LastTraceFileName);
				string newFileName = Path.GetFileNameWithoutExtension(DSPTrace.LastTraceFileName) + "_withCombined" + Path.GetExtension(DSPTrace.LastTraceFileName);
				using (StreamWriter stringWriter = new StreamWriter(Path.Combine(path, newFileName)))
				{
					stringWriter.WriteLine("ActualPos\tPSD-A\tPSD-B\tPSDCombined\tFittedSignal");// header
					// Writes one row per combined sample, taking raw position and PSD values at
					// the same index. This needs the raw lists to be at least as long as the
					// combined list.
					for (int i = 0; i < m_CombinedSignal.Count; i++)
					{
						string line = traceFile.ReadLine();
						double extraVal = m_FittedSignal[i];
						// Columns follow the header: the low signal is written as PSD-A and the
						// high signal as PSD-B, the same naming the dump map and the error texts
						// use.
						line = m_ActualPosition[i] + "\t" + m_PSDLow[i] + "\t" + m_PSDHigh[i] + "\t" + m_CombinedSignal[i] + "\t" + extraVal;
						stringWriter.WriteLine(line);
					}
				}
			}
		}
		#endregion

		#region CalculateFirstArraySize
		///<summary>
		/// Calculate First Array Size
		///</summary>
		private void CalculateFirstArraySize()
		{
			// The threshold is a percentage of the largest actual position, and FirstArraySize
			// becomes the index of the first sample above it. For example, a max of 200 at 50
			// percent gives 100, and positions 0, 40, 80, 120 give FirstArraySize 3.
			double halfMaxPosition = Stats.Max(m_ActualPosition) * SAP.PercentMaxAFPosition * 0.01;
			// If no sample exceeds the threshold (e.g. a percentage of 100 or more),
			// FirstArraySize keeps whatever value it had before.
			for (int i = 0; i < m_ActualPosition.Count; i++)
			{
				if (m_ActualPosition[i] > halfMaxPosition)
				{
					SAP.FirstArraySize = i;
					break;
				}
			}
		}
		#endregion

		#region IsPSDHighFirst
		///<summary>
		/// Is PSDHighFirst
		///</summary>
		///<returns></returns>
		private bool IsPSDHighFirst()
		{
			bool psdHighFirst = false;
			// Both peaks are taken only within the first FirstArraySize scaled samples, so
			// CalculateFirstArraySize and FindPSDBaselines must have run.
			double[] rawFirstPeak = new double[SAP.FirstArraySize];
			m_PSDLowScaled.CopyTo(0, rawFirstPeak, 0, SAP.FirstArraySize);
			double maxPSDAval = Stats.Max(rawFirstPeak);
			double[] rawSecondPeak = new double[SAP.FirstArraySize];
			m_PSDHighScaled.CopyTo(0, rawSecondPeak, 0, SAP.FirstArraySize);
			double maxPSDBval = Stats.Max(rawSecondPeak);
			// IndexOf finds the first occurrence in the whole list. That index is never past the
			// segment's own maximum, so it stays inside the segment.
			int IndexPSDAmaxVal = m_PSDLowScaled.IndexOf(maxPSDAval);
			int IndexPSDBmaxVal = m_PSDHighScaled.IndexOf(maxPSDBval);
			// True only when the high signal peaks strictly earlier; for example, high at 25 and
			// low at 40 gives true, and equal indices give false.
			if (IndexPSDBmaxVal < IndexPSDAmaxVal)
			{
				psdHighFirst = true;
			}
			return psdHighFirst;
		}
		#endregion

		#region GetFirstLinearPSDRegion
		///<summary>
		/// Get First Linear PSD Region
		///</summary>
		private void GetFirstLinearPSDRegion()
		{
			//break into two signals to find max values for beginning of AF scan.
			double[] rawFirstPeak = new double[SAP.FirstArraySize];
			// Only the first FirstArraySize samples are searched, so this region lies in the part
			// of the sweep before the position threshold.
			m_PSDLowScaled.CopyTo(0, rawFirstPeak, 0, SAP.FirstArraySize);
			double maxPSDAval = Stats.Max(rawFirstPeak);
			double[] rawSecondPeak = new double[SAP.FirstArraySize];
			m_PSDHighScaled.CopyTo(0, rawSecondPeak, 0, SAP.FirstArraySize);
			double maxPSDBval = Stats.Max(rawSecondPeak);
			int startAIndex = 0;
			int stopAIndex = 0;
			int startBIndex = 0;
			int stopBIndex = 0;
			// Each start index is the first sample above PercentMaxPeakOne percent of that
			// signal's maximum. Each stop index is the first sample at or after the peak that
			// falls back below it, and stays 0 if the signal never drops again inside the segment.
			for (int i = 0; i < rawFirstPeak.Length; i++)
			{
				if (rawFirstPeak[i] > ((maxPSDAval) * SAP.PercentMaxPeakOne * 0.01))
				{
					startAIndex = i;
					break;
				}
			}
			for (int i = m_PSDLowScaled.IndexOf(maxPSDAval); i < rawFirstPeak.Length; i++)
			{
				if (rawFirstPeak[i] < ((maxPSDAval) * SAP.PercentMaxPeakOne * 0.01))
				{
					stopAIndex = i;
					break;
				}
			}
			//to analyze psdb signal, reset indicies
			for (int i = 0; i < rawSecondPeak.Length; i++)
			{
				if (rawSecondPeak[i] > ((maxPSDBval) * SAP.PercentMaxPeakOne * 0.01))
				{
					startBIndex = i;
					break;
				}
			}
			for (int i = m_PSDHighScaled.IndexOf(maxPSDBval); i < rawSecondPeak.Length; i++)
			{
				if (rawSecondPeak[i] < ((maxPSDBval) * SAP.PercentMaxPeakOne * 0.01))
				{
					stopBIndex = i;
					break;
				}
			}
			int startIndex;
			int stopIndex;
			if (stopBIndex > stopAIndex)
			{
				startIndex = startBIndex;
				stopIndex = stopAIndex;
			}
			else
			{
				startIndex = startAIndex;
				stopIndex = stopBIndex;
			}
			//now try new method:
			int index_for_extreem_spot = 0;
			// Looks for the first sample, between the low signal's rise and the high signal's
			// fall, where the low signal drops under the high one, i.e. where the combined signal
			// turns positive.
			for (int i = startAIndex; i < stopBIndex; i++)
			{
				if (rawFirstPeak[i] < rawSecondPeak[i])
				{
					index_for_extreem_spot = i;
					break;
				}
			}

			// The window half width is the smaller of the low signal's peak width and the gap
			// between the two stop indices. For example, startA 10, stopA 30 and stopB 45 give
			// min(20, 15) = 15.
			int possibleExtremePointMagnitude = Math.Min(Math.Abs(stopAIndex - startAIndex), Math.Abs(stopBIndex - stopAIndex));

			// The window is centred on the crossing, so a crossing at 25 with a half width of 15
			// gives samples 10 to 40.
			startIndex = index_for_extreem_spot - possibleExtremePointMagnitude;
			stopIndex = index_for_extreem_spot + possibleExtremePointMagnitude;


			SAP.StartIndex = startIndex;
			SAP.StopIndex = stopIndex;
			// A crossing index of 0, including the case where none was found, always fails here: a
			// positive half width makes the start negative, and a zero one makes stop equal start.
			if ((SAP.StopIndex <= SAP.StartIndex) || (SAP.StartIndex < 0))
			{
				throw new UnwindException((int)FindFocusLex.Errs.NoFrontSurface);
			}
			Logger.Instance.Log((int)FindFocusLex.Info.FirstLinearPSDRegionIndices, m_ActualPosition[SAP.StartIndex] * 1e6, m_ActualPosition[SAP.StopIndex] * 1e6);
		}
		#endregion

		#region GetSecondLinearPSDRegion
		///<summary>
		/// Get Second PSD Linear Region
		///</summary>
		private void GetSecondLinearPSDRegion()
		{
			//break into two signals to find max values for beginning of AF scan.
			int secondArraySize = m_PSDLowScaled.Count - SAP.FirstArraySize;
			double[] rawFirstPeak = new double[secondArraySize];
			m_PSDLowScaled.CopyTo(SAP.FirstArraySize, rawFirstPeak, 0, secondArraySize);
			double maxPSDAval = Stats.Max(rawFirstPeak);
			double[] rawSecondPeak = new double[secondArraySize];
			m_PSDHighScaled.CopyTo(SAP.FirstArraySize, rawSecondPeak, 0, secondArraySize);
			double maxPSDBval = Stats.Max(rawSecondPeak);
			int startAIndex = 0;
			int stopAIndex = 0;
			int startBIndex = 0;
			int stopBIndex = 0;
			// The start and stop rules are the same as for the first region, but use
			// PercentMaxPeakTwo and find the peak with Array.IndexOf on the tail copy.
			for (int i = 0; i < rawSecondPeak.Length; i++)
			{
				if (rawFirstPeak[i] > ((maxPSDAval) * SAP.PercentMaxPeakTwo * 0.01))
				{
					startAIndex = i;
					break;
				}
			}
			for (int i = Array.IndexOf(rawFirstPeak, maxPSDAval); i < rawFirstPeak.Length; i++)
			{
				if (rawFirstPeak[i] < ((maxPSDAval) * SAP.PercentMaxPeakTwo * 0.01))
				{
					stopAIndex = i;
					break;
				}
			}
			//to analyze psdb signal, reset indicies
			int startIndex = 0;
			int stopIndex = 0;
			for (int i = 0; i < rawSecondPeak.Length; i++)
			{
				if (rawSecondPeak[i] > ((maxPSDBval) * SAP.PercentMaxPeakTwo * 0.01))
				{
					startIndex = i;
					break;
				}
			}
			for (int i = Array.IndexOf(rawSecondPeak, maxPSDBval); i < rawSecondPeak.Length; i++)
			{
				if (rawSecondPeak[i] < ((maxPSDBval) * SAP.PercentMaxPeakTwo * 0.01))
				{
					stopIndex = i;
					break;
				}
			}
			if (stopIndex > stopAIndex)
			{
				startBIndex = startIndex + SAP.FirstArraySize;
				stopBIndex = stopAIndex + SAP.FirstArraySize;
			}
			else
			{
				startBIndex = startAIndex + SAP.FirstArraySize;
				stopBIndex = stopIndex + SAP.FirstArraySize;
			}
			//now try new method:
			int index_for_extreem_spot = 0;
			// The crossing search runs from the low signal's rise up to the high signal's fall in
			// the tail.
			for (int i = startAIndex; i < stopIndex; i++)
			{
				if (rawFirstPeak[i] < rawSecondPeak[i])
				{
					index_for_extreem_spot = i;
					break;
				}
			}

			// Unlike the first region, the half width here is the smaller of the two peak widths,
			// taken without absolute values.
			int possibleExtremePointMagnitude = Math.Min(stopAIndex - startAIndex, stopIndex - startIndex);

			// The window is still local. For example, FirstArraySize 500, a local crossing at 60
			// and a half width of 12 give SAP indices 548 to 572.
			startBIndex = index_for_extreem_spot - possibleExtremePointMagnitude;
			stopBIndex = index_for_extreem_spot + possibleExtremePointMagnitude;


			// A window start before the second window, as when no crossing is found, is rejected
			// together with StopIndex <= StartIndex.
			SAP.StartIndex = startBIndex + SAP.FirstArraySize;
			SAP.StopIndex = stopBIndex + SAP.FirstArraySize;
			if ((SAP.StopIndex <= SAP.StartIndex) || (startBIndex < 0))
			{
				throw new UnwindException((int)FindFocusLex.Errs.NoBackSurface);
			}
			Logger.Instance.Log((int)FindFocusLex.Info.SecondLinearPSDRegionIndices, m_ActualPosition[SAP.StartIndex] * 1e6, m_ActualPosition[SAP.StopIndex] * 1e6);
		}
		#endregion

		#region CheckLinearPSDRegion
		///<summary>
		/// Check Linear PSD Region
		///</summary>
		///<param name="ffq"></param>
		///<param name="IsSecondRegion"></param>
		private void CheckLinearPSDRegion(ref FindFocusQuality ffq, bool IsSecondRegion)
		{
			// The width test uses StopIndex − StartIndex, while the fit uses one more point. With
			// a minimum of 20, a window of 100 to 119 (19) fails even though the fit would have 20
			// samples.
			Logger.Instance.Log((int)FindFocusLex.Info.LinearPSDRegionNumPts, SAP.StopIndex - SAP.StartIndex);
			if (SAP.StopIndex - SAP.StartIndex < SAP.MinNumPointsLinearFit)
			{
				ffq.LinearFitError++;
				throw new UnwindException((int)FindFocusLex.Errs.FitWindowTooNarrow,
																	SAP.StopIndex - SAP.StartIndex,
																	SAP.MinNumPointsLinearFit);
			}
			// This reads the intercepts and slope written by GetSlopeAndIntercepts, so it must run
			// after the fit of the same region.
			double variation;
			if (IsSecondRegion)
			{
				variation = Math.Abs(ffq.SecondXIntercept - SAP.FrontSideExpectedAFValue);
				// The comparisons are strict: a deviation equal to the warning tolerance logs
				// nothing, and one equal to the error tolerance neither logs nor throws.
				if ((variation > SAP.FrontSideAFPositionWarningTolerance) && (variation < SAP.FrontSideAFPositionErrorTolerance))
				{
					Logger.Instance.Log((int)FindFocusLex.Info.AFPositionWarning, "frontside", ffq.SecondXIntercept,
															SAP.FrontSideExpectedAFValue, SAP.FrontSideAFPositionWarningTolerance);
				}
				else if (variation > SAP.FrontSideAFPositionErrorTolerance)
				{
					ffq.LinearFitError++;
					throw new UnwindException((int)FindFocusLex.Errs.AFPositionError,
								"frontside",
								ffq.SecondXIntercept,
								SAP.FrontSideExpectedAFValue,
								SAP.FrontSideAFPositionErrorTolerance);

				}
			}
			else
			{
				variation = Math.Abs(ffq.FirstXIntercept - SAP.BackSideExpectedAFValue);
				if ((variation > SAP.BackSideAFPositionWarningTolerance) && (variation < SAP.BackSideAFPositionErrorTolerance))
				{
					Logger.Instance.Log((int)FindFocusLex.Info.AFPositionWarning, "backside", ffq.FirstXIntercept,
															SAP.BackSideExpectedAFValue, SAP.BackSideAFPositionWarningTolerance);
				}
				else if (variation > SAP.BackSideAFPositionErrorTolerance)
				{
					ffq.LinearFitError++;
					throw new UnwindException((int)FindFocusLex.Errs.AFPositionError,
								"backside",
								ffq.FirstXIntercept,
								SAP.BackSideExpectedAFValue,
								SAP.BackSideAFPositionErrorTolerance);
				}
				// Only the first-region fit is checked for intercept sign and slope, since only
				// that fit stores Intercept and Slope.
				if (ffq.Intercept > 0)
				{
					throw new UnwindException((int)FindFocusLex.Errs.InterceptNotInTolerance);
				}
				// The expected slope is written back to SAP as the reciprocal of the autofocus
				// standard PSD slope, e.g. 0.25 gives 4.0.
				SAP.SlopeExpectedValue = 1 / AutoFocus.PSDStandardSlope;
				variation = Math.Abs(ffq.Slope - SAP.SlopeExpectedValue);  //only do this once on the Back side linear fit
				if ((variation > SAP.SlopeWarningTolerance) && (variation < SAP.SlopeErrorTolerance))
				{
					Logger.Instance.Log((int)FindFocusLex.Info.SlopeWarning, ffq.Slope, SAP.SlopeExpectedValue, SAP.SlopeWarningTolerance);
				}
				else if (variation > SAP.SlopeErrorTolerance)
				{
					ffq.LinearFitError++;
					throw new UnwindException((int)FindFocusLex.Errs.SlopeError,
																		ffq.Slope,
																		SAP.SlopeExpectedValue,
																		SAP.SlopeErrorTolerance);
				}
			}
		}
		#endregion

		#region GetSlopeAndIntercepts
		///<summary>
		/// Get Slope And Intercepts
		///</summary>
		///<param name="ffq"></param>
		///<param name="IsSecondRegion"></param>
		private void GetSlopeAndIntercepts(ref FindFocusQuality ffq, bool IsSecondRegion)
		{
			double presetInt = 0;
			double reducedSlope = 0;
			double[] xData;
			double[] yData;
			// Copies StartIndex through StopIndex inclusive from position (x) and combined signal
			// (y).
			xData = new double[SAP.StopIndex - SAP.StartIndex + 1];
			yData = new double[SAP.StopIndex - SAP.StartIndex + 1];
			m_ActualPosition.CopyTo(SAP.StartIndex, xData, 0, SAP.StopIndex - SAP.StartIndex + 1);
			m_CombinedSignal.CopyTo(SAP.StartIndex, yData, 0, SAP.StopIndex - SAP.StartIndex + 1);

			// The fit returns the slope and passes the intercept back through presetInt. The
			// x-intercept −b/m is where the fitted combined signal crosses zero; for example,
			// slope 2 and intercept −6 give 3.
			reducedSlope = Stats.SlopeAndIntercept(xData, yData, ref presetInt);
			Logger.Instance.Log((int)FindFocusLex.Info.SlopeAndIntercept, reducedSlope, presetInt);
			double reducedXIntercept = -presetInt / reducedSlope;
			Logger.Instance.Log((int)FindFocusLex.Info.XIntercept, reducedXIntercept);

			// The fitted line is written for indices StartIndex up to but not including StopIndex,
			// and those values appear in the file written by WriteCombinedSignal.
			for (int i = SAP.StartIndex; i < SAP.StopIndex; i++) //fit whole psd_combined signal to line calculated above
			{
				m_FittedSignal[i] = ((m_ActualPosition[i] - reducedXIntercept) * reducedSlope);
			}
			// The second region contributes only its x-intercept. Slope and intercept come from
			// the first region, which the slope checks and SetFindFocusParams then use.
			if (IsSecondRegion)
			{
				ffq.SecondXIntercept = reducedXIntercept;
			}
			else
			{
				ffq.FirstXIntercept = reducedXIntercept;
				ffq.Intercept = presetInt;
				ffq.Slope = reducedSlope;
			}
		}
		#endregion

		#region CheckSlideThickness
		///<summary>
		/// Check Slide Thickness
		///</summary>
		///<param name="ffq"></param>
		private void CheckSlideThickness(ref FindFocusQuality ffq)
		{
			// Thickness is the reflection index times the distance between the two zero crossings.
			// For example, index 1.5 with intercepts 0.0002 and 0.0009 gives 0.00105, and a second
			// intercept below the first gives a negative thickness.
			ffq.SlideThickness = SAP.GlassReflectionIndex * (ffq.SecondXIntercept - ffq.FirstXIntercept);
			Logger.Instance.Log((int)FindFocusLex.Info.GlassThickness, ffq.SlideThickness * 1e6);
			// The limits are compared against thickness × 1000 (1.05 in the example above), while
			// the log shows ×1e6.
			if ((ffq.SlideThickness * 1000.0 < SAP.SlideThicknessLowerLimit) || (ffq.SlideThickness * 1000.0 > SAP.SlideThicknessUpperLimit))
			{
				ffq.SlideThicknessError = true;
				throw new UnwindException((int)FindFocusLex.Errs.GlassThicknessNotInLimits,
																	ffq.SlideThickness,
																	SAP.SlideThicknessLowerLimit,
																	SAP.SlideThicknessUpperLimit);
			}
		}
		#endregion

		#region SetUpAutoFocusTrace
		///<summary>
		/// SetUp AutoFocus Trace
		///</summary>
		private void SetUpAutoFocusTrace()
		{
			// Sets up the four channels read by ExtractTraceData, a pre-trigger of 100000 samples,
			// trace rate 1 and a trigger on autofocus hold.
			int preTriggerCount = 100000;
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCActualPosition);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCCommandedPosition);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCPSDLowSignal);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCPSDHighSignal);
			DSPTrace.DSPTraceParams.PreTriggerSize = preTriggerCount;
			DSPTrace.DSPTraceParams.TraceRate = 1;
			DSPTrace.SetTraceTrigger((int)AFLex.TraceTriggers.TTHold);

			// The dump map gives the file columns their names, so the trace file lists the low PSD
			// as PSD-A and the high one as PSD-B.
			DSPTrace.SetDumpFileMap(new int[] {(int)AFLex.TraceChannels.TCActualPosition,
                (int)AFLex.TraceChannels.TCCommandedPosition,
                (int)AFLex.TraceChannels.TCPSDLowSignal,
                (int)AFLex.TraceChannels.TCPSDHighSignal
            },
																			new string[] {  "ActualPosition",
                "TargetPosition",
                "PSD-A",
                "PSD-B"
            });
		}
		#endregion

		#region FrontSurfaceTrace
		///<summary>
		/// FrontSurfaceTrace
		///</summary>
		private void FrontSurfaceTrace()
		{
			// Parks the autofocus at its neutral position and lets it settle open loop before
			// holding. The trace then covers a single move up to the high trace position, which is
			// dumped to FrontSurface.txt.
			Logger.Instance.Log((int)FindFocusLex.Info.BeginFrontSurfaceTrace);
			string fileName = Globals.TraceDataDir + "\\FrontSurface.txt";
			DSPTrace.SetTraceParams();
			AutoFocus.Move(AutoFocus.Position((int)AFLex.Positions.Neutral));
			AutoFocus.OpenLoop();
			Thread.Sleep(100); // wait 100 ms for vibration damping
			AutoFocus.Hold();
			DSPTrace.Start();
			AutoFocus.Move(AutoFocus.AFFocusTraceParams.HighPosition);
			DSPTrace.Stop();
			WaitForTraceCompletion(m_ScannerTimeOut.TraceCompletion);
			DSPTrace.Dump(fileName, false);
		}
		#endregion

		#region DoFindFocusTrace
		///<summary>
		/// Do FindFocusTrace
		///</summary>
		private void DoFindFocusTrace()
		{
			// The sweep runs from the low to the high trace position with the trace running only
			// during the move. It is dumped to FindFocus.txt, whose path DSPTrace keeps as the
			// last trace file for WriteCombinedSignal.
			Logger.Instance.Log((int)FindFocusLex.Info.BeginFindFocusTrace);
			string fileName = Globals.TraceDataDir + "\\FindFocus.txt";
			DSPTrace.SetTraceParams();
			AutoFocus.Move(AutoFocus.AFFocusTraceParams.LowPosition);
			DSPTrace.Start();
			AutoFocus.Move(AutoFocus.AFFocusTraceParams.HighPosition);
			DSPTrace.Stop();
			WaitForTraceCompletion(m_ScannerTimeOut.TraceCompletion);
			DSPTrace.Dump(fileName, false);
		}
		#endregion

		#region FindPSDBaselines
		///<summary>
		/// Find PSDBaselines
		/// </summary>
		///<param name="ffq"></param>
		private void FindPSDBaselines(ref FindFocusQuality ffq)
		{
			// Takes the five smallest raw values of each signal. Remove drops one occurrence at a
			// time, so duplicates count separately: 3, 1, 1, 2, 5, 4 gives 1, 1, 2, 3, 4.
			int numMin = 5;
			double[] minima = new double[numMin];
			List<double> psdLowtempList = new List<double>(m_PSDLow);
			List<double> psdHightempList = new List<double>(m_PSDHigh);
			for (int i = 0; i < numMin; i++)
			{
				minima[i] = Stats.Min(psdLowtempList);
				psdLowtempList.Remove(minima[i]);
			}
			// CheckPSDBaseline either throws or returns true. So whenever this continues, the
			// offset and scaled list are both set, and the scaled lists used by later steps exist
			// only after this method.
			if (CheckPSDBaseline(minima, ref ffq, true))
			{
				ffq.PSDLowOffset = Stats.Mean(minima);
				m_PSDLowScaled = Stats.Rescale(m_PSDLow, ((ffq.PSDLowOffset * -1) + 0.1 * 1e-3), 1.0f);  //added 0.1 mV offset
			}
			minima = new double[numMin];
			for (int i = 0; i < numMin; i++)
			{
				minima[i] = Stats.Min(psdHightempList);
				psdHightempList.Remove(minima[i]);
			}
			if (CheckPSDBaseline(minima, ref ffq, false))
			{
				ffq.PSDHighOffset = Stats.Mean(minima);
				m_PSDHighScaled = Stats.Rescale(m_PSDHigh, ((ffq.PSDHighOffset * -1) + 0.1 * 1e-3), 1.0f); //added 0.1 mV offset
			}
		}
		#endregion

		#region CheckPSDBaseline
		///<summary>
		/// CheckPSDBaseline
		///</summary>
		/// <returns></returns>
		///<param name="minima"></param>
		///<param name="ffq"></param>
		///<param name="IsLowData"></param>
		private bool CheckPSDBaseline(double[] minima, ref FindFocusQuality ffq, bool IsLowData)
		{
			bool baselineOK = true;
			// Both tests use the five minima only: their largest value against MaxValueOffset,
			// then their standard deviation against MaxValueStdDevOffset.
			double maxMinima = Stats.Max(minima);
			double meanMinima = Stats.Mean(minima);

			Logger.Instance.Log((int)FindFocusLex.Info.PSDBaseline, IsLowData ? "A" : "B", meanMinima, minima.Length);
			if (maxMinima > SAP.MaxValueOffset)
			{
				// TotalErrors and the matching flag are updated before the throw so they survive
				// in the caller's record.
				ffq.TotalErrors++;
				ffq.BaselineTooHighError = true;
				baselineOK = false;
				throw new UnwindException((int)FindFocusLex.Errs.PSDBaselineTooHigh,
						IsLowData ? "A" : "B", maxMinima, SAP.MaxValueOffset);
			}
			if (Stats.StdDev(minima) > SAP.MaxValueStdDevOffset)
			{
				ffq.TotalErrors++;
				ffq.BaselineStdDevErrors = true;
				baselineOK = false;
				throw new UnwindException((int)FindFocusLex.Errs.PSDBaselineStdDevTooHigh,
								IsLowData ? "A" : "B",
								Stats.StdDev(minima),
								SAP.MaxValueStdDevOffset);
			}
			return baselineOK;
		}
		#endregion

		#region CheckPSDExtremes
		///<summary>
		/// Check PSDExtremes
		///</summary>
		/// <param name="ffq"></param>
		private void CheckPSDExtremes(ref FindFocusQuality ffq)
		{
			// These checks use the raw, uncorrected signals. They run in a fixed order (both
			// minima, range A, both maxima, range B), and the first failure throws.
			double low_A_min = Stats.Min(m_PSDLow);
			double low_B_min = Stats.Min(m_PSDHigh);
			double low_A_max = Stats.Max(m_PSDLow);
			double low_B_max = Stats.Max(m_PSDHigh);

			if (low_A_min > SAP.MaxValuePSDMin)
			{
				throw new UnwindException((int)FindFocusLex.Errs.MinPSDTooLarge, "A", low_A_min, SAP.MaxValuePSDMin);
			}
			if (low_B_min > SAP.MaxValuePSDMin)
			{
				throw new UnwindException((int)FindFocusLex.Errs.MinPSDTooLarge, "B", low_B_min, SAP.MaxValuePSDMin);
			}
			if ((low_A_max - low_A_min) < AutoFocus.AFFocusParams.PSDThreshold)
			{
				throw new UnwindException((int)FindFocusLex.Errs.PSDRangeTooSmall, "A", low_A_max, low_A_min, low_A_max - low_A_min, AutoFocus.AFFocusParams.PSDThreshold);
			}
			if (low_A_max < SAP.MinValuePSDMax)
			{
				ffq.PSDLowMaxTooSmall = true;
				throw new UnwindException((int)FindFocusLex.Errs.MaxPSDTooSmall, "A", low_A_max, SAP.MinValuePSDMax);
			}
			if (low_B_max < SAP.MinValuePSDMax)
			{
				ffq.PSDHighMaxTooSmall = true;
				throw new UnwindException((int)FindFocusLex.Errs.MaxPSDTooSmall, "B", low_B_max, SAP.MinValuePSDMax);
			}
			// A range failure on B sets PSDHighMinTooHigh, while a range failure on A sets no
			// flag.
			if ((low_B_max - low_B_min) < AutoFocus.AFFocusParams.PSDThreshold)
			{
				ffq.PSDHighMinTooHigh = true;
				throw new UnwindException((int)FindFocusLex.Errs.PSDRangeTooSmall, "B", low_B_max, low_B_min, low_B_max - low_B_min, AutoFocus.AFFocusParams.PSDThreshold);
			}
		}
		#endregion

		#region FindSurfaceSlope

		/// <summary>
		/// Runs the slide-slope trace steps in order and returns FindSlideSlope's verdict; true
		/// means the feed-forward is not carried out.
		/// </summary>
		private bool FindSurfaceSlope(SlotClass slotInfo, SS actyByteCode, out Activity.ActivityResult.ResultCodes actyResult)
		{
			SetupSlideSlopeTrace();
			DoSlideSlopeTrace(slotInfo);
			ExtractSlideSlope();
			return FindSlideSlope(slotInfo, actyByteCode, out actyResult);
		}
		#endregion

		#region SetupFastStage
		/// <summary>
		/// Centres the fast stage, runs its feed-forward trajectory and waits up to the FSFF
		/// timeout for it to leave feed-forward mode, then applies the model-based feed-forward
		/// before leaving the stage open loop.
		/// </summary>
		private void SetupFastStage(SlotClass slotInfo)
		{
			FastStage.SetScanParams(slotInfo);
			FastStage.Hold();
			FastStage.Move(FastStage.Position((int)FSLex.Positions.FOVCenter));
			Logger.Instance.Log((int)FeedForwardLex.Info.BeginFSTrajectory);
			FastStage.FeedForward();
			WaitForFSFFCompletion(m_ScannerTimeOut.FSFF);
			Logger.Instance.Log((int)FeedForwardLex.Info.FinishedFSTrajectory);
			ModelBasedFFatCurrentFrequency();
			FastStage.OpenLoop();
		}
		#endregion

		#region CalculateFFDrive
		///<summary>
		/// CalculateFFDrive
		///</summary>
		///<returns></returns>
		private bool CalculateFFDrive()
		{
			// A first trace with the autofocus held measures its drive, and the mean drive becomes
			// the system-identification amplitude for the second trace. A true result from
			// ProcessFFData means no drive table was built.
			SetupFFSysIDParams();
			SetupFFTrace();
			DoGetCurrentTrace();
			ExtractCurrentData();
			AutoFocus.SysIDParams.Amp = Stats.Mean(m_DriveSignal);
			AutoFocus.SetSysIDParams();
			DoFFTrace();
			ExtractFFData();
			return ProcessFFData();
		}
		#endregion

		#region DoFFTrace
		///<summary>
		/// DoFFTrace
		///</summary>
		private void DoFFTrace()
		{
			// The trace starts before the identification so the whole run is recorded, and it is
			// stopped only after the autofocus has left identification mode.
			Logger.Instance.Log((int)FeedForwardLex.Info.BeginFFSysIDTrace);
			string fileName = Globals.TraceDataDir + "\\FeedForward.txt";
			DSPTrace.SetTraceParams();
			DSPTrace.Start();
			AutoFocus.SysID();
			WaitForSysIDCompletion(m_ScannerTimeOut.AFFFSysID);
			DSPTrace.Stop();
			WaitForTraceCompletion(m_ScannerTimeOut.TraceCompletion);
			DSPTrace.Dump(fileName, false);
			Logger.Instance.Log((int)FeedForwardLex.Info.FinishedFFSysIDTrace);
		}
		#endregion
		#region ExtractFFData
		///<summary>
		/// ExtractFFData
		///</summary>
		private void ExtractFFData()
		{
			Logger.Instance.Log((int)FeedForwardLex.Info.ExtractingFFSysIDTrace);
			// These lists, including m_ActualPosition, are the same members the find-focus steps
			// use, so a feed-forward extraction replaces any find-focus position data.
			m_CommandedPosition.Clear();
			m_DriveSignal.Clear();
			m_ActualPosition.Clear();
			m_FFIndex.Clear();
			m_CommandedPosition = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCCommandedPosition);
			m_ActualPosition = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCActualPosition);
			m_DriveSignal = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCCurrent);
			m_FFIndex = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCFFIndex);
		}
		#endregion

		#region DoGetCurrentTrace
		///<summary>
		/// DoGetCurrentTrace
		///</summary>
		private void DoGetCurrentTrace()
		{
			// Records for about one second with no motion commanded, so the drive channel captures
			// the autofocus at rest.
			string fileName = Globals.TraceDataDir + "\\Current.txt";
			DSPTrace.SetTraceParams();
			DSPTrace.Start();
			Thread.Sleep(1000); // wait for trigger
			DSPTrace.Stop();
			WaitForTraceCompletion(m_ScannerTimeOut.TraceCompletion);
			DSPTrace.Dump(fileName, true);
		}
		#endregion
		#region ExtractCurrentData
		///<summary>
		/// ExtractCurrentData
		///</summary>
		private void ExtractCurrentData()
		{
			m_DriveSignal.Clear();
			m_DriveSignal = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCCurrent);
		}
		#endregion
	
		#region FeedForward internals
		///<summary>
		/// Waits until the running trace has completed (or has been brought to the host); throws
		/// after timeOut seconds.
		///</summary>
		private void WaitForTraceCompletion(double timeOut)
		{
			// Idle counts as done as well as Complete.
			WaitUntil(() => DSPTrace.Mode == TraceModes.ModeComplete || DSPTrace.Mode == TraceModes.ModeIdle,
				timeOut, (int)FeedForwardLex.Errs.TraceTimedOut);
		}

		///<summary>
		/// Waits until the autofocus has left its system identification mode.
		///</summary>
		private void WaitForSysIDCompletion(double timeOut)
		{
			WaitUntil(() => AutoFocus.Mode != AFLex.Modes.ModeSysID, timeOut, (int)FeedForwardLex.Errs.SysIDTimedOut);
		}

		///<summary>
		/// Waits until the fast stage has left its feed-forward mode.
		///</summary>
		private void WaitForFSFFCompletion(double timeOut)
		{
			WaitUntil(() => FastStage.Mode != FSLex.Modes.ModeFeedForward, timeOut, (int)FeedForwardLex.Errs.FastStageMoveTimedOut);
		}

		/// <summary>
		/// The deadline is set once from the wall clock. The condition is checked before the
		/// deadline, so a condition already true returns at once even with a zero timeout, and 2
		/// seconds allows about 200 polls of 10 ms each.
		/// </summary>
		private void WaitUntil(Func<bool> done, double timeOut, int timeOutByteCode)
		{
			DateTime deadline = DateTime.Now.AddSeconds(timeOut);
			while (!done())
			{
				if (DateTime.Now > deadline)
					throw new ScannerException(timeOutByteCode);
				Thread.Sleep(10);
			}
		}

		///<summary>
		/// Traces the fast stage and autofocus positions while the autofocus follows the surface.
		///</summary>
		private void SetupSlideSlopeTrace()
		{
			// Only the fast-stage and autofocus positions are traced, so the autofocus height can
			// be fitted against the stage position.
			DSPTrace.SetTraceChannel((int)FSLex.TraceChannels.TCActualPosition);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCActualPosition);
			DSPTrace.DSPTraceParams.TraceRate = 1;
			DSPTrace.SetTraceTrigger((int)AFLex.TraceTriggers.TTHold);
			DSPTrace.SetDumpFileMap(new int[] { (int)FSLex.TraceChannels.TCActualPosition, (int)AFLex.TraceChannels.TCActualPosition },
				new string[] { "FSPosition", "AFPosition" });
		}

		///<summary>
		/// Sweeps the fast stage over the scan line (its half length on each side of the focus
		/// position) with the autofocus focusing, and records the trace.
		///</summary>
		private void DoSlideSlopeTrace(SlotClass slotInfo)
		{
			Logger.Instance.Log(152371971);
			string fileName = Globals.TraceDataDir + "\\SlideSlope.txt";
			// The centre is read before the scan parameters are applied, and the stage returns to
			// it afterwards. For example, a centre of 10 and half length of 3 sweep from 7 to 13
			// and come back to 10.
			double center = FastStage.CurrentPosition;
			FastStage.SetScanParams(slotInfo);
			DSPTrace.SetTraceParams();
			// Focus is closed before the sweep so the autofocus position follows the surface
			// during the traced move, and it is held again at the end.
			AutoFocus.Focus();
			FastStage.Move(center - FastStage.FSHalfLength);
			DSPTrace.Start();
			FastStage.Move(center + FastStage.FSHalfLength);
			DSPTrace.Stop();
			WaitForTraceCompletion(m_ScannerTimeOut.TraceCompletion);
			DSPTrace.Dump(fileName, false);
			FastStage.Move(center);
			AutoFocus.Hold();
			Logger.Instance.Log(152371972);
		}

		private void ExtractSlideSlope()
		{
			Logger.Instance.Log(152371973);
			// These lists are replaced without first being cleared, unlike the other extraction
			// steps.
			m_FSPosition = DSPTrace.GetChannelAsDouble((int)FSLex.TraceChannels.TCActualPosition);
			m_ActualPSDPosition = DSPTrace.GetChannelAsDouble((int)AFLex.TraceChannels.TCActualPosition);
		}

		///<summary>
		/// Fits the surface slope from the slope trace. Returns true (and the activity result)
		/// when no feed-forward is to be done: too few points or too steep a surface (warning), or
		/// a surface too flat to need it (success).
		///</summary>
		private bool FindSlideSlope(SlotClass slotInfo, SS actyByteCode, out Activity.ActivityResult.ResultCodes actyResult)
		{
			Logger.Instance.Log(152371974);
			// Both channels are cut to the shorter count so the fit gets pairs of equal length.
			int numPoints = Math.Min(m_FSPosition.Count, m_ActualPSDPosition.Count);
			if (numPoints < SAP.MinNumPointsSlopeFit)
			{
				Logger.Instance.Log(152371457, numPoints, SAP.MinNumPointsSlopeFit);
				actyResult = Activity.ActivityResult.ResultCodes.ActivityWarning;
				return true;
			}
			double intercept = 0.0;
			// rad -> mrad
			double slope = Stats.SlopeAndIntercept(m_FSPosition.GetRange(0, numPoints), m_ActualPSDPosition.GetRange(0, numPoints), ref intercept) * 1000.0;
			Logger.Instance.Log(152371975, slope);
			// The slope is stored in mrad even when one of the checks below ends the feed-forward.
			m_FFParams.SlideSlope = slope;
			// With Max 5 and Min 0.5, a fitted 0.0025 becomes 2.5 and passes both tests. A value
			// equal to either bound also passes on to the feed-forward.
			if (Math.Abs(slope) > SAP.MaxSlideSlope)
			{
				Logger.Instance.Log(152371458, slope, SAP.MaxSlideSlope);
				actyResult = Activity.ActivityResult.ResultCodes.ActivityWarning;
				return true;
			}
			if (Math.Abs(slope) < SAP.MinSlideSlope)
			{
				Logger.Instance.Log(152371984, slope, SAP.MinSlideSlope);
				actyResult = Activity.ActivityResult.ResultCodes.Success;
				return true;
			}
			// The autofocus receives the slope converted back to its original unit, e.g. 2.5
			// becomes 0.0025.
			AutoFocus.FFParams.SurfaceSlope = slope / 1000.0;
			actyResult = Activity.ActivityResult.ResultCodes.Success;
			return false;
		}

		///<summary>
		/// The system identification runs from a held autofocus.
		///</summary>
		private void SetupFFSysIDParams()
		{
			AutoFocus.Hold();
		}

		///<summary>
		/// Traces the commanded and actual autofocus positions, its drive and the feed-forward
		/// index.
		///</summary>
		private void SetupFFTrace()
		{
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCCommandedPosition);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCActualPosition);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCCurrent);
			DSPTrace.SetTraceChannel((int)AFLex.TraceChannels.TCFFIndex);
			DSPTrace.DSPTraceParams.TraceRate = 1;
			DSPTrace.SetTraceTrigger((int)AFLex.TraceTriggers.TTHold);
			DSPTrace.SetDumpFileMap(new int[] { (int)AFLex.TraceChannels.TCCommandedPosition, (int)AFLex.TraceChannels.TCActualPosition,
				(int)AFLex.TraceChannels.TCCurrent, (int)AFLex.TraceChannels.TCFFIndex },
				new string[] { "CommandedPosition", "ActualPosition", "Drive", "FFIndex" });
		}

		///<summary>
		/// Builds the feed-forward drive table - the mean identified drive at each feed-forward
		/// index of the scan line (fftN points) - and downloads it to the autofocus. Returns true
		/// when the trace does not cover a whole line (no feed-forward).
		///</summary>
		private bool ProcessFFData()
		{
			Logger.Instance.Log(152371981);
			// The table has fftN entries. Averaging starts at the first sample whose feed-forward
			// index is 0, and at least fftN samples must follow from there.
			int numPoints = SAP.fftN;
			int count = Math.Min(m_DriveSignal.Count, m_FFIndex.Count);
			int start = 0;
			while (start < count && m_FFIndex[start] != 0.0)
				start++;
			if (count == 0 || start >= count || count - start < numPoints)
			{
				Logger.Instance.Log(152371459, start, count, numPoints);
				return true;
			}
			double[] sum = new double[numPoints];
			int[] n = new int[numPoints];
			for (int i = start; i < count; i++)
			{
				// Each index is truncated to int, and samples with an index outside 0 to fftN − 1
				// are ignored. With fftN 4, indices 0, 1, 2, 3, 0, 1 and drives 1 to 6 give the
				// table 3, 4, 3, 4.
				int k = (int)m_FFIndex[i];
				if (k >= 0 && k < numPoints)
				{
					sum[k] += m_DriveSignal[i];
					n[k]++;
				}
			}
			AutoFocus.FFDriveTable = new List<double>(numPoints);
			for (int k = 0; k < numPoints; k++)
				AutoFocus.FFDriveTable.Add(n[k] > 0 ? sum[k] / n[k] : 0.0);
			Logger.Instance.Log(152371982);

			Logger.Instance.Log(152371983);
			// The table goes down in blocks of commands of a sensible size.
			const int blockSize = 64;
			// With fftN 200 the calls are (0, 64), (64, 64), (128, 64) and (192, 8). SetFFParams
			// follows only after the whole table has been sent.
			for (int i = 0; i < numPoints; i += blockSize)
				AutoFocus.SetFFDriveParams(i, Math.Min(blockSize, numPoints - i));
			AutoFocus.SetFFParams();
			return false;
		}

		///<summary>
		/// Ends the feed-forward activity: the autofocus goes back to the focus position found
		/// before it, and runs in feed-forward mode unless the feed-forward was given up.
		///</summary>
		private void MoveToFocusPositionAndFeedForward(bool goToFindFocusPosition)
		{
			// The autofocus returns to the stored focus position in every case. Only the flag
			// decides between hold and feed-forward mode.
			AutoFocus.Move(m_FFParams.FocusPosition);
			if (goToFindFocusPosition)
				AutoFocus.Hold();
			else
				AutoFocus.FeedForward();
			Logger.Instance.Log(152371970);
		}
		#endregion
}
}
