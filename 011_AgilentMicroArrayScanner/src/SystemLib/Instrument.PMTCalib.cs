using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using PMTSwitchPositions = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions;
using InputSwitchPositions = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions;
using RefLightStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.RefLightStates;
using DAQLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using RedLaserLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using GreenLaserLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// The "teeth" of the software.
	/// Provides functions to move instrument sub-systems
	/// and acquire data, signals, etc. by integrating
	/// various subsystems
	/// </summary>
	public partial class Instrument : InstrumentBase, IConfigurable
	{
        #region PrevArrayCalibrations
        #region public methods
		/// <summary>
		/// Perform PMT calibration
		/// </summary>
		/// <param name="WfMessages">holds reasons for warnings and errors</param>
		/// <param name="analogChannel">The analog channel that needs calibration</param>
		/// <param name="sensitivity">what sensitivity to calibrate to (usually 100%)</param>
		/// <returns>overall result of this step</returns>
		public override ActivityResult.ResultCodes CalibratePMT(List<Int32> WfMessages, AnalogChannelClass analogChannel, double sensitivity, ConfigMgrClass configMgr)
		{
			ActivityResult.ResultCodes overallResult = ActivityResult.ResultCodes.Success;
			SS ssID = SS.SSCalibPMT;

			// Starting PMT Calibration for channel {0}...
			Logger.Instance.Log(152044043, analogChannel.ChannelName);

			if (!CAP.DoPMTCal)
			{
				SkipActivity(ssID);
				return overallResult;
			}

			if ((CurScanCalibParams == null) || (!CurScanCalibParams.IsValid))
			{
				// Error setting PMT. ScanCalibParams are not set .
				Logger.Instance.Log(152043780);
				overallResult = ActivityResult.ResultCodes.ActivityError;
				return overallResult;
			}

			List<SS> inParams = new List<SS>();
			inParams.Add(DAQ.GetID());
			inParams.Add(analogChannel.GetID());
			overallResult = BeginActivity(ssID, inParams);
			if (overallResult != ActivityResult.ResultCodes.Success) return overallResult;

			try
			{
				// Setting {0} PMT to {1}%...
				Logger.Instance.Log(152044033, analogChannel.ChannelName, (int)(sensitivity * 100));

				// First select the mux for the eight channels.
				DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOn);

				// increment isteps until you build up to the new signal
				double lastVoltage = analogChannel.LastGoodVoltage;
				// A last good voltage of zero means the channel has never stored one, so the
				// manufacturing default is the starting point.
				if (lastVoltage == 0)
					lastVoltage = analogChannel.MfgDefaultVoltage;

				// Last good voltage for this channel is {0}. Using {1} as the initial {0} PMT voltage...
				Logger.Instance.Log(152044038, analogChannel.ChannelName, lastVoltage);

				double pmt_v = lastVoltage;
				// Minimum PMT signal expected at the requested sensitivity
				double sigLinear = analogChannel.ReferenceLightSignal * sensitivity * analogChannel.PMTMultiplierFactor;

				// Scanner reference light signal = {0}. Minimum PMT signal = {1}...
				Logger.Instance.Log(152044035, analogChannel.ReferenceLightSignal, sigLinear);

				// A channel already flagged is not iterated again. It gets the computed voltage
				// and a warning until a caller clears the flag.
				if (analogChannel.CalibrationError)
				{
					// Channel has CalibrationError...
					Logger.Instance.Log(152043786);
					pmt_v = analogChannel.CalculatePMTVoltage(sensitivity, lastVoltage);

					// Calculated {0} PMT voltage = {1} v...
					Logger.Instance.Log(152044034, analogChannel.ChannelName, pmt_v);
					analogChannel.SetPMTVoltage(pmt_v);
					overallResult = ActivityResult.ResultCodes.ActivityWarning;
					return overallResult;
				}
				
				// Sensitivity adjust iteration loop 
				double sensitivity_delta = sensitivity;
				int iter = 0;
				double pmt_v_adj = 0;
				double pmt_high_sig = 0;
				double pmt_sig1_adj = 0;
				double pmt_signal = 0;
				bool hi_gain_sat = false;

				// Each pass sets a voltage, measures the net signal at high and low reference
				// light, and rescales the voltage. Every early exit sets the voltage computed from
				// the requested sensitivity and the last good voltage, then returns a warning.
				while (iter < CAP.MaxPMTIterations)
				{
					pmt_v = analogChannel.CalculatePMTVoltage(sensitivity_delta, pmt_v);

					// Voltage is too high.
					// Calculated PMT voltage exceeds {0} volts. Cannot calibrate the {0} PMT.
					if (pmt_v > analogChannel.DACFullScaleVoltage)
					{
						Logger.Instance.Log(152043784, analogChannel.ChannelName);
						analogChannel.CalibrationError = true;
						pmt_v = analogChannel.CalculatePMTVoltage(sensitivity, lastVoltage);

						// Setting {0} PMT to calculated voltage {1} v...
						Logger.Instance.Log(152044037, analogChannel.ChannelName, pmt_v);
						analogChannel.SetPMTVoltage(pmt_v);
						overallResult = ActivityResult.ResultCodes.ActivityWarning;
						return overallResult;
					}

					// Calculated {0} PMT voltage = {1} v...
					Logger.Instance.Log(152044034, analogChannel.ChannelName, pmt_v);
					analogChannel.SetPMTVoltage(pmt_v);

					// The input is at the pmt mux.
					DAQ.SetInputSwitch(InputSwitchPositions.ISPPMT);

					// The reference light is at high intensity.
					DAQ.SetReferenceLight(RefLightStates.RLSLightOn);

					// DAQ data to hold the calibration outputs
					DAQADCData daqOut = new DAQADCData();

					// acquire light
					DAQ.AcquireCalibration(daqOut);

					// Channel has saturated high gain channel
					bool is_saturated = false;
					// extract the PMT output from the reference light scan.
					pmt_high_sig = GetNetPMTSignal(daqOut, analogChannel.AnalogChannel, ref is_saturated);

					// {0} light. {1} PMT - signal = [{2}]""
					Logger.Instance.Log(152044039, DAQ.ReferenceLight, analogChannel.ChannelName,
						pmt_high_sig, (is_saturated) ? " [High gain channel saturated]" : "");

					// The input is at the pmt mux.
					DAQ.SetInputSwitch(InputSwitchPositions.ISPPMT);

					// The reference light is at low intensity.
					DAQ.SetReferenceLight(RefLightStates.RLSLightOff);

					DAQ.AcquireCalibration(daqOut);

					// Channel has saturated high gain channel
					is_saturated = false;
					// extract the PMT output from the reference light scan.
					pmt_v_adj = GetNetPMTSignal(daqOut, analogChannel.AnalogChannel, ref is_saturated);

					// {0} light. {1} PMT - signal = [{2}]""
					Logger.Instance.Log(152044039, DAQ.ReferenceLight, analogChannel.ChannelName,
						pmt_v_adj, (is_saturated) ? " [High gain channel saturated]" : "");

					// calculate the current minimum PMT signal.
					pmt_signal = pmt_high_sig - pmt_v_adj;

					// Minimum PMT Signal = {0}...
					Logger.Instance.Log(152044040, pmt_signal);

					// A net signal below 25 counts is too small to divide by at the next step, so
					// the loop ends here with the fallback voltage instead of iterating on noise.
					if (pmt_signal < 25.0)
					{

						// Insufficient PMT signal reported from Scanner...
						Logger.Instance.Log(152043781);
						// Flag it and set it to calculated default and return warning
						analogChannel.CalibrationError = true;

						pmt_v = analogChannel.CalculatePMTVoltage(sensitivity, lastVoltage);

						// Setting {0} PMT to calculated voltage {1} v...
						Logger.Instance.Log(152044037, analogChannel.ChannelName, pmt_v);
						analogChannel.SetPMTVoltage(pmt_v);
						overallResult = ActivityResult.ResultCodes.ActivityWarning;
						return overallResult;
					}

					if (iter == 0 && Math.Abs(sensitivity - 1) < double.Epsilon)
					{
						// Store signal from 1st iteration for caluclation of CalibrationError
						// at the end of this method.
						pmt_sig1_adj = pmt_signal;
					}

					// Ratio of the wanted signal to the measured net signal; it is fed back as the
					// sensitivity for the next voltage calculation. Example: wanted 1200, measured
					// 1000 gives 1.2, asking for a higher voltage on the next pass.
					sensitivity_delta = sigLinear / pmt_signal;

					// Sensitivity adjustment {0}. Calibration iteration {1}...
					Logger.Instance.Log(152044041, sensitivity_delta, iter + 1);

					// Below 2% sensitivity the wanted signal is small and noisy, so the tolerance
					// is widened to ±5%; otherwise the loop stops only within ±1%.
					if (sensitivity < .02)
					{
						if ((sensitivity_delta < 1.05) && (sensitivity_delta > .95))
							break;  // done...
					}
					else if ((sensitivity_delta < 1.01) && (sensitivity_delta > .99))
						break;  // done...

					iter++;
				}

				// Exhausted {0} iterations. Unable to retain original {1} PMT signal.
				if (iter >= CAP.MaxPMTIterations)
				{
					Logger.Instance.Log(152043782, iter);
					pmt_v = analogChannel.CalculatePMTVoltage(sensitivity, lastVoltage);

					// Setting {0} PMT to calculated voltage {1} v...
					Logger.Instance.Log(152044037, analogChannel.ChannelName, pmt_v);
					analogChannel.SetPMTVoltage(pmt_v);
					overallResult = ActivityResult.ResultCodes.ActivityWarning;
					return overallResult;
				}

				// For a previously calibrated channel at full sensitivity, compare the signal of the
				// first iteration with the final signal. If they differ by more than the allowed delta,
				// the channel is flagged with a calibration error.
				if ((analogChannel.HasBeenCalibrated) && (Math.Abs(sensitivity - 1) < double.Epsilon))
				{
					// pmt_sig1_adj is set only when iter was 0 and sensitivity is 1, and this
					// block runs under the same sensitivity test, so the ratio compares the first
					// measured net signal with the last one. A ratio of 1.04 with MaxPMTDelta 0.03
					// flags a calibration error.
					double rel_diff = pmt_sig1_adj / pmt_signal;
					// {0} PMT Sensitivity adjustment = {1}%...
					Logger.Instance.Log(152044042, Math.Abs(rel_diff) * 100);
					if (Math.Abs(rel_diff - 1) > CAP.MaxPMTDelta)
					{
						analogChannel.CalibrationError = true;
						// Sensitivity adjustment = {0}% which exceeds maximum of {1}%...
						Logger.Instance.Log(152043783, Math.Abs(rel_diff - 1) * 100, CAP.MaxPMTDelta * 100);
						// Condition may involve dirty light path, or photoreceptor..
						Logger.Instance.Log(152043785);
						pmt_v = analogChannel.CalculatePMTVoltage(sensitivity, lastVoltage);

						// Setting {0} PMT to calculated voltage {1} v...
						Logger.Instance.Log(152044037, analogChannel.ChannelName, pmt_v);
						analogChannel.SetPMTVoltage(pmt_v);
						overallResult = ActivityResult.ResultCodes.ActivityWarning;
					}
				}

				// The voltage is stored as last good, and the channel marked calibrated, only on a
				// clean success at full sensitivity, so partial-sensitivity runs never move the
				// baseline.
				if (Math.Abs(sensitivity - 1) < double.Epsilon && overallResult == ActivityResult.ResultCodes.Success)
				{
					analogChannel.LastGoodVoltage = pmt_v;
					analogChannel.HasBeenCalibrated = true;
				}
				// store PMT voltage in user config params XML
				if (configMgr != null)
				{
					analogChannel.UpdateUserConfigParams(configMgr.InstrumentConfig);
					configMgr.SaveInstrumentConfig();
				}
			}

			catch (ScannerException se)
			{
				LastErrorByteCode = se.ByteCode;
				overallResult = ActivityResult.ResultCodes.SubSystemError;
				Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ssID));
			}
			catch (Exception e)
			{
				overallResult = ActivityResult.ResultCodes.UnexpectedError;
				ScannerException.Log((Int32)overallResult, e, GetFullName(ssID));
			}
			finally
			{
				// The reset is wrapped so that a device failure here cannot skip the messages and
				// EndActivity below it.
				try
				{
					DAQ.SetReferenceLight(RefLightStates.RLSLightOff);
				}
				catch
				{
					// Failing to reset the reference light does not affect
					// the result of this phase, so the exception is ignored.
				}

				if (overallResult == ActivityResult.ResultCodes.ActivityWarning)
				{
					// Any channel name other than "Green" reports the red warning code.
					if (analogChannel.ChannelName == "Green")
					{
						WfMessages.Add(152043778);
					}
					else
					{
						WfMessages.Add(152043779);
					}
				}
				if (overallResult == ActivityResult.ResultCodes.ActivityError ||
					overallResult == ActivityResult.ResultCodes.UnexpectedError ||
					overallResult == ActivityResult.ResultCodes.SubSystemError)
				{
					WfMessages.Add(152043777);
				}

				EndActivity(ssID, overallResult, inParams);
			}

			return overallResult;
		}

		/// <summary>
		/// Calibrate the PMT with respect to the reference light 
		/// intensity set points.
		/// </summary>
		/// <param name="WfMessages">holds reasons for warnings and errors</param>
		/// <param name="calibParams">parameters to guide the PMT ref light calibration process</param>
		/// <param name="stopEvent">allows for canceling the calib process mid-run</param>
		/// <returns>overall result of this step</returns>
		public ActivityResult.ResultCodes CalibPMTRefLightIntensitySetPt(List<Int32> WfMessages, PMTRefLightCalibParamsClass calibParams,
			ManualResetEvent stopEvent)
		{
			ActivityResult.ResultCodes overallResult = ActivityResult.ResultCodes.Success;
			SS ssID = SS.SSCalibPMTRefLight;

			// These flags are never set in this method, so the result comes only from the activity
			// and the exceptions.
			Boolean isWarn = false, isError = false;

			Logger.Instance.Log(153485825);

			List<SS> inParams = new List<SS>();
			inParams.Add(DAQ.GetID());

			overallResult = BeginActivity(ssID, inParams);
			if (overallResult != ActivityResult.ResultCodes.Success)
				return overallResult;

			RefLightStates refLightState = RefLightStates.RLSLightOff;
			try
			{
				calibParams.Reset();

				DAQ.SetInputSwitch(InputSwitchPositions.ISPPMT);

				// Current red/green PMT gain = {0}v, {1}v.
				Logger.Instance.Log(153485826, RedChannel.PMTVoltage,
					GreenChannel.PMTVoltage);

				// read the current ref. light state to revert to back later.
				refLightState = DAQ.ReferenceLight;

				int refLightSetting = 0;
				List<double> redHighCts = null, redLowCts = null, grnHighCts = null, grnLowCts = null;
				DAQADCData daqOut = new DAQADCData();

				calibParams.CalibProgress = 0;
				for (int refLightStep = 0; refLightStep < calibParams.RefLightIntensityLevels.Count; refLightStep++)
				{
					// A 10 ms wait acts as a cancellation poll before each intensity step. The
					// return still passes through the finally block, so the light is restored and
					// EndActivity runs.
					if (stopEvent != null && stopEvent.WaitOne(10))
					{
						calibParams.CalibStatusInfo = "Test stopped by user!";
						// Test stopped by user
						Logger.Instance.Log(153486081);

						return ActivityResult.ResultCodes.UserAbort;
					}
					redHighCts = new List<double>();
					redLowCts = new List<double>();
					grnHighCts = new List<double>();
					grnLowCts = new List<double>();

					// Intensity levels are fractions from 0 to 1 scaled to the 16-bit light
					// setting. For example, 0.5 gives 32767.
					refLightSetting = (int)(calibParams.RefLightIntensityLevels[refLightStep] * 65535);

					// When disconnected, the light is not set and no new data is acquired. The
					// repeats then record the means left in daqOut, which start as the values of a
					// new DAQADCData.
					if (IsConnected)
					{
						calibParams.CalibStatusInfo = "Set Reference Light intensity level to " + refLightSetting + " ct...";
						DAQ.SetReferenceLight(RefLightStates.RLSLightOn, refLightSetting);
						// pause for some time to make sure scanner has reacted on ref light intensity change.
						Thread.Sleep(2000);
					}

					// A maxed-out alarm is only logged and shown in the status text. The sweep
					// goes on, and neither isWarn nor isError is set.
					if ((DAQ.DSPExecError == DAQLex.ErrorCodes.MaxSignalExceeded) || (DAQ.DSPExecError == DAQLex.ErrorCodes.MaxMaxSignalExceeded))
					{
						Logger.Instance.Log(153486082,
							DAQ.DSPExecError == DAQLex.ErrorCodes.MaxSignalExceeded ? "MaxSignalExceeded" : "MaxMaxSignalExceeded",
							calibParams.RefLightIntensityLevels[refLightStep], refLightSetting);
						string errMsg = string.Format("The PMT rearched it's {0} error at Ref Light intensity level " +
							"{1} [count = {2}]",
							DAQ.DSPExecError == DAQLex.ErrorCodes.MaxSignalExceeded ? "MaxSignalExceeded" : "MaxMaxSignalExceeded",
							calibParams.RefLightIntensityLevels[refLightStep], refLightSetting);
						calibParams.CalibStatusInfo = errMsg;
					}

					for (int repeat = 0; repeat < calibParams.NumMeasuringRepeats; repeat++)
					{
						if (stopEvent != null && stopEvent.WaitOne(10))
						{
							Logger.Instance.Log(153486081);
							calibParams.CalibStatusInfo = "Test stopped by user!";
							return ActivityResult.ResultCodes.UserAbort;
						}
						if (IsConnected)
							DAQ.AcquireCalibration(daqOut);

						redHighCts.Add(daqOut.RedHigh.Mean);
						redLowCts.Add(daqOut.RedLow.Mean);
						grnHighCts.Add(daqOut.GreenHigh.Mean);
						grnLowCts.Add(daqOut.GreenLow.Mean);
						System.Threading.Thread.Sleep(1000);
					}

					// Progress is recorded after each step as the share of steps begun, for
					// example step 2 of 5 gives 40. It reaches 100 only after the loop ends.
					calibParams.CalibProgress = (uint)(refLightStep * 100.0 / 
						calibParams.RefLightIntensityLevels.Count);

					// The four step lists stay index-aligned with RefLightIntensityLevels. Each
					// entry holds NumMeasuringRepeats means, one per repeat.
					calibParams.MeanRedHighSteps.Add(redHighCts);
					calibParams.MeanRedLowSteps.Add(redLowCts);
					calibParams.MeanGrnHighSteps.Add(grnHighCts);
					calibParams.MeanGrnLowSteps.Add(grnLowCts);
				} // for refLightStep calib list

				calibParams.CalibProgress = 100;
				AnalyzeData(calibParams);
			} // try
			catch (ScannerException se)
			{
				LastErrorByteCode = se.ByteCode;
				overallResult = ActivityResult.ResultCodes.SubSystemError;
				Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ssID));
			}
			catch (Exception e)
			{
				overallResult = ActivityResult.ResultCodes.UnexpectedError;
				ScannerException.Log((Int32)overallResult, e, GetFullName(ssID));
			}
			finally
			{

				// The original light state is restored with the intensity currently reported by
				// the DAQ, not with the swept setting.
				DAQ.SetReferenceLight(refLightState, DAQ.ReferenceLightIntensity);
				// pause for some time to make sure scanner react on ref light intensitylevel change
				Thread.Sleep(2000);

				if (isError)
				{
					overallResult = ActivityResult.ResultCodes.ActivityError;
				}
				else if (isWarn)
				{
					overallResult = ActivityResult.ResultCodes.ActivityWarning;
				}

				if (overallResult == ActivityResult.ResultCodes.ActivityWarning)
				{
					WfMessages.Add(153486083);
				}

				if (overallResult == ActivityResult.ResultCodes.ActivityError ||
					overallResult == ActivityResult.ResultCodes.SubSystemError ||
					overallResult == ActivityResult.ResultCodes.UnexpectedError)
				{
					WfMessages.Add(153485569);
				}
				EndActivity(ssID, overallResult, inParams);
			}

			return overallResult;
		}
		/// <summary>
		/// Check the Dark Noise 
		/// </summary>
		/// <param name="WfMessages">holds reasons for warnings and errors</param>
		/// <returns>overall result of this step</returns>
		public ActivityResult.ResultCodes CheckDarkNoise(List<Int32> WfMessages)
		{
			ActivityResult.ResultCodes overallResult = ActivityResult.ResultCodes.Success;
			SS ssID = SS.SSCheckDarkNoise;
			if (!CAP.DoADCCal)
			{
				SkipActivity(ssID);
				return overallResult;
			}

			List<SS> inParams = new List<SS>();
			inParams.Add(DAQ.GetID());
			inParams.Add(GreenChannel.GetID());
			inParams.Add(RedChannel.GetID());

			overallResult = BeginActivity(ssID, inParams);
			if (overallResult != ActivityResult.ResultCodes.Success) return overallResult;

			double rgen=0;

			//these need to be set so that we can reset the state of the 
			// scanner after this operation has been performed.  We do not
			// want there to be any side effects for other operations.
			rgen = RedChannel.PMTVoltage;
			// The voltages and stage positions are captured before any change so the PMTs can be
			// put back in the finally block.
			double ggen = GreenChannel.PMTVoltage;
			int currentPositionX = (int)SlowStage.CurrentPosition ;
			int currentPositionY = (int)FastStage.CurrentPosition ;

			Boolean isWarn = false, isError = false;

			try
			{
				DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOn);

				// We need to make sure that the PMT voltages are the same as the previous ones
				// It has been observed that sometimes the LastGoodVoltage is the same as the current
				// voltage.  When they are the same then we do not need to reset it.

				// Current red PMT voltage is not the same as the previous / last red PMT voltage.
				if (Math.Abs(rgen - RedChannel.LastGoodVoltage)/RedChannel.LastGoodVoltage >= 0.005)
				{
					RedChannel.SetPMTVoltage(RedChannel.LastGoodVoltage);
				}

				// Current green PMT voltage is not the same as the previous / last green PMT voltage.
				if (Math.Abs(ggen - GreenChannel.LastGoodVoltage)/GreenChannel.LastGoodVoltage >= 0.005)
				{
					GreenChannel.SetPMTVoltage(GreenChannel.LastGoodVoltage);
				}
							
					
				DAQADCData daqOut = new DAQADCData();
				string redLaserPower = "Off";
				if (RedLaser.Mode == RedLaserLex.Modes.ModeEnabled)
				{
					redLaserPower = string.Format("{0:F2} mW (External)", RedLaser.ExternalPower * 1000);
				}
				string grnLaserPower = "Off";
				if (GreenLaser.Mode == GreenLaserLex.Modes.ModeEnabled)
				{
					grnLaserPower = string.Format("{0:F2} mW (External)", GreenLaser.ExternalPower * 1000);
				}
				// Create log string containing relevant info about machine state
				String daqInfoLog = String.Format("Red PMT voltage = {0:F2} v, Green PMT voltage = {1:F2} v, " +
					"Red Laser (power) = {2}, Green Laser (power) = {3}, SS position = {4:F2} mm, FS position = {5:F2}.",
					RedChannel.PMTVoltage, GreenChannel.PMTVoltage, redLaserPower, grnLaserPower, SlowStage.CurrentPosition, FastStage.CurrentPosition);

				// Acquire single DAQ input from DAQ system.
				DAQ.AcquireCalibration(daqOut);
				
				// Dark noise std/mean, Red high = {0}, Red low = {1}, Green high = {2}, Green low = {3}. {4}.
				Logger.Instance.Log(152109318, daqOut.RedHigh.StdDev, daqOut.RedLow.StdDev,
					daqOut.GreenHigh.StdDev, daqOut.GreenLow.StdDev, daqInfoLog);

				// The mean is 0 because dark noise is judged as the distance of the standard
				// deviation from zero. The error tolerance is checked first, and the warning
				// tolerance only when the error check passes.
				double mean = 0.0;
				double sample = daqOut.RedHigh.StdDev;
				double range = CAP.DarkNoiseToleranceError;
				
				if (!Stats.InRange(sample, mean, range))
				{
					// The last argument is how far the sample lies beyond the tolerance.
					Logger.Instance.Log(152109063, "Red High", sample, range, sample - range);
					isError = true;
				}
				else
				{
					range = CAP.DarkNoiseToleranceWarning;

					if (!Stats.InRange(sample, mean, range))
					{
						Logger.Instance.Log(152109064, "Red High", sample, range, sample - range);
						isWarn = true;
					}
				}
				// Take a sample of the Red Low Signal
				sample = daqOut.RedLow.StdDev;
				range = CAP.DarkNoiseToleranceError;
				
				if (!Stats.InRange(sample, mean, range))
				{
					isError = true;
					Logger.Instance.Log(152109063, "Red Low", sample, range, sample - range);
				}
				else
				{
					range = CAP.DarkNoiseToleranceWarning;

					if (!Stats.InRange(sample, mean, range))
					{
						isWarn = true;
						Logger.Instance.Log(152109064, "Red Low", sample, range, sample - range);
					}
				}
				// Take a sample of the Green High Signal
				sample = daqOut.GreenHigh.StdDev;
				range = CAP.DarkNoiseToleranceError;
				
				if (!Stats.InRange(sample, mean, range))
				{

					isError = true;
					Logger.Instance.Log(152109063, "Green High", sample, range, sample - range);
				}
				else
				{
					range = CAP.DarkNoiseToleranceWarning;

					if (!Stats.InRange(sample, mean, range))
					{
						isWarn = true;
						Logger.Instance.Log(152109064, "Green High", sample, range, sample - range);
					}
				}

				// Take a sample from of the green low signal
				sample = daqOut.GreenLow.StdDev;
				range = CAP.DarkNoiseToleranceError;
				if (!Stats.InRange(sample, mean, range))
				{

					isError = true;
					Logger.Instance.Log(152109063, "Green Low", sample, range, sample - range);
				}
				else
				{
					range = CAP.DarkNoiseToleranceWarning;

					if (!Stats.InRange(sample, mean, range))
					{
						isWarn = true;
						Logger.Instance.Log(152109064, "Green Low",  sample, range, sample - range);
					}
				}
			
			}
			catch (ScannerException se)
			{
				LastErrorByteCode = se.ByteCode;
				overallResult = ActivityResult.ResultCodes.SubSystemError;
				Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ssID));
			}
			catch (Exception e)
			{
				overallResult = ActivityResult.ResultCodes.UnexpectedError;
				ScannerException.Log((Int32)overallResult, e, GetFullName(ssID));
			}
			finally
			{
				// Resetting voltage of red PMT. and green PMT
				/* Here we need to set the values of the PMT's back to the intial 
					 * states that they were in prior to this check */
				if (Math.Abs(RedChannel.PMTVoltage - rgen)/rgen >= 0.005)
				{
					RedChannel.SetPMTVoltage(rgen);
				}
				if (Math.Abs(GreenChannel.PMTVoltage - ggen)/ggen >= 0.005)
				{
					GreenChannel.SetPMTVoltage(ggen);
				}



				// this pause time is needed to give the PMT's time to recuperate from the state that 
				// they are in when moving between their finally blocks and restoring back to their 
				// positions
				System.Threading.Thread.Sleep(200);

				// A tolerance error recorded before an exception overrides its result; a tolerance
				// warning applies only when no exception was caught.
				if (isError)
				{
					overallResult = ActivityResult.ResultCodes.ActivityError;
				}
				else if(isWarn && overallResult == ActivityResult.ResultCodes.Success)
				{
					overallResult = ActivityResult.ResultCodes.ActivityWarning;
				}
				
				if (overallResult == ActivityResult.ResultCodes.ActivityWarning)
				{
					// The dark-noise log codes are reused as the workflow warning and error codes.
					WfMessages.Add(152109064);
				}
				if (overallResult == ActivityResult.ResultCodes.ActivityError ||
					overallResult == ActivityResult.ResultCodes.SubSystemError ||
					overallResult == ActivityResult.ResultCodes.UnexpectedError)
				{
					WfMessages.Add(152109063);
				}

				EndActivity(ssID, overallResult, inParams);
			}

			return overallResult;
		}
		#endregion
		#endregion
	}
}
