/*
 * Registers the calibration log message templates, loads calibration acceptance limits from
 * configuration into CAP, and checks measured ADC offsets and gain ratios against those limits.
 * The check methods compare each value with its error tolerance first and fall back to the warning
 * tolerance only when the error test passes. They report outcomes through caller-owned ref flags
 * and log calls whose ids must match templates registered here. GetNetPMTSignal turns a raw ADC
 * reading into a net PMT signal using the offsets and gain ratios held in CurScanCalibParams.
 * GetRefLightControlSettingKneePointIdx locates where a rising series of step readings flattens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
  public partial class Instrument : InstrumentBase, IConfigurable
  {
    /// <summary>
    /// Adds each template to LogMsgs under a numeric id. The {n} placeholders must line up with the
    /// argument order that Logger.Instance.Log callers pass for that id; for example, the callers
    /// of 152109065 pass color, gain level, measured value, nominal value and tolerance percent.
    /// </summary>
    [ScannerMethod(LogMsgBuilder = true)]
    public static void BuildCalibActTable()
    {
      // Every template in this method uses the Activity scope; only the level changes between the
      // info, warning and error groups.
      const LogMsg.LogScope scope = LogMsg.LogScope.Activity;
      const LogMsg.LogLevel info = LogMsg.LogLevel.Info;

      #region 152109313-
      // The four-value ADC templates take arguments in the fixed order RedHigh, RedLow, GreenHigh,
      // GreenLow.
      LogMsgs.Add(new LogMsg(info, scope, 152109313,
        "Measured ADC offset (FU): RedHigh='{0:F2}'; RedLow='{1:F2}'; GreenHigh='{2:F2}'; GreenLow='{3:F2}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152109314,
        "Measured ADC offset noise (FU): RedHigh='{0:F2}'; RedLow='{1:F2}'; GreenHigh='{2:F2}'; GreenLow='{3:F2}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152109315,
        "Measured ADC reference (FU): RedHigh='{0:F2}'; RedLow='{1:F2}'; GreenHigh='{2:F2}'; GreenLow='{3:F2}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152109316,
        "Computed ADC gain ratio: Red='{0:F2}'; Green='{1:F2}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152109317,
        "Measured ADC dark offset (FU): Red='{0:F2}'; Green='{1:F2}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152109318,
        "Measured ADC dark noise (FU): RedHigh='{0:F2}'; RedLow='{1:F2}'; GreenHigh='{2:F2}'; GreenLow='{3:F2}' [{4}]."));

      // Only some templates carry the UserLog rendering argument; the rest use the LogMsg
      // constructor without it.
      LogMsgs.Add(new LogMsg(info, scope, 152109319,
        "Calibrating ADC.",
        LogMsg.LogRendering.UserLog
        ));
      #endregion

      #region 152044033-
      // Placeholder {0} takes a channel name and {1} a sensitivity percentage.
      LogMsgs.Add(new LogMsg(info, scope, 152044033,
        "Begin '{0}' channel PMT calibration at '{1}%' sensitivity."));
      
      LogMsgs.Add(new LogMsg(info, scope, 152044043,
        "Calibrating '{0}' channel PMT.",
        LogMsg.LogRendering.UserLog
        ));

      LogMsgs.Add(new LogMsg(info, scope, 152044034,
        "PMT calibration 100% sensitivity starting voltage: '{1:F2}' V."));

      LogMsgs.Add(new LogMsg(info, scope, 152044035,
        "Computed target calibration signal: NominalCalSignal='{0:F2}' FU; TargetCalSignal='{1:F2}' FU."));

      LogMsgs.Add(new LogMsg(info, scope, 152044036,
        "PMT calibration started with factory default value."));

      LogMsgs.Add(new LogMsg(info, scope, 152044037,
        "Setting '{0}' channel PMT voltage to '{1:F2}' V."));

      LogMsgs.Add(new LogMsg(info, scope, 152044038,
        "Setting '{0}' channel PMT voltage to '{1:F2}' V based on last successful calibration."));

      // Placeholder {3} is written directly after "FU" with no separator, so whatever the caller
      // supplies there becomes a suffix of that text.
      LogMsgs.Add(new LogMsg(info, scope, 152044039,
        "Measured PMT signal: Light source='{0}'; net '{1}' signal='{2:F2}' FU{3}."));

      LogMsgs.Add(new LogMsg(info, scope, 152044040,
        "Calibration signal='{0:F2}' FU."));

      LogMsgs.Add(new LogMsg(info, scope, 152044041,
        "Computed TargetSignal/MeasuredSignal: ratio='{0:F2}'; retry='{1}'."));

      LogMsgs.Add(new LogMsg(info, scope, 152044042,
        "PMT sensitivity is '{0:F2}%' of sensitivity at previous full-sensitivity calibration."));

      #endregion

      #region 153485825-

      LogMsgs.Add(new LogMsg(info, scope, 153485825,
        "Calibrating PMT Ref Light."));

      LogMsgs.Add(new LogMsg(info, scope, 153485826,
        "Begin PMT Ref Light calibration at PMT voltages (volt): Red = {0:F2}, Green = {1:F2}."));

      LogMsgs.Add(new LogMsg(info, scope, 153485827,
        "Detected PMT Ref Light control setting knee point indices of measuring level steps: Red = {0}, Green = {1}."));

      // The knee point index logged in {3} is the kind of index that
      // GetRefLightControlSettingKneePointIdx returns.
      LogMsgs.Add(new LogMsg(info, scope, 153485828,
        "Selected Ref Light control setting knee point for both channels: KneePoint = {0}, RedPMTOutputCts = {1:F2}, GreenPMTOutputCts = {2:F2} [KneePoint index = {3}]."));

      LogMsgs.Add(new LogMsg(info, scope, 153485831,
        "The HiGain of the higher output PMT channel exceeded 30,000 counts at the detected Ref Light control setting knee point: Channel = {0}, output = {1:F2}."));

      LogMsgs.Add(new LogMsg(info, scope, 153485829,
        "Selected Ref Light intensity setpoint level = {0:F2} [value = {1}]."));

      LogMsgs.Add(new LogMsg(info, scope, 153485830,
        "Estimated PMT output counts at selected Ref Light intensity setpoint: Red = {0:F2}, Green = {1:F2}, HiLoOutputRatio = {2:F2}."));

      LogMsgs.Add(new LogMsg(info, scope, 153485832,
        "{0} PMT HiGain rising info: slope = {1:F2}, intecept = {2:F2}."));

      #endregion

      #region 152109066-

      // The warning level is declared at this point, so it applies from here to the error region
      // below.
      const LogMsg.LogLevel warning = LogMsg.LogLevel.Warning;

      // {0}{1} joins a color and a gain level into one name such as "RedHigh", matching the pairs
      // CheckOffsets passes. The last argument is the relative tolerance already multiplied by
      // 100.
      LogMsgs.Add(new LogMsg(warning, scope, 152109066,
        "'{0}{1}' channel offset is out of normal range: Measured value '{2:F2}' FU differs from nominal value '{3:F2}' FU by more than '{4:F2}%'."));
      LogMsgs.Add(new LogMsg(warning, scope, 152109060,
        "'{0}' channel gain ratio is out of normal range: Measured value '{1:F2}' differs from nominal value '{2:F2}' by more than '{3:F2}%'."));
      // Unlike the offset and gain ratio templates, the dark offset and dark noise templates state
      // their tolerance in FU rather than as a percentage.
      LogMsgs.Add(new LogMsg(warning, scope, 152109062,
        "'{0}' channel dark offset is out of normal range: Measured value '{1:F2}' FU differs from nominal value '{2:F2}' FU by more than '{3:F2}' FU."));
      LogMsgs.Add(new LogMsg(warning, scope, 152109064,
        "'{0}' channel dark noise is out of normal range: Measured value '{1:F2}' FU differs from max typical value '{2:F2}' FU by more than '{3:F2}' FU."));
      LogMsgs.Add(new LogMsg(warning, scope, 152043785,
        "Calibration cannot be trusted; setting PMT calibration warning flag."));
      LogMsgs.Add(new LogMsg(warning, scope, 152043786,
        "PMT calibration warning: PMTWarning flag is set; PMT voltage set to last known good value."));
      LogMsgs.Add(new LogMsg(warning, scope, 152109058,
        "Data system calibration completed with warnings.",
        LogMsg.LogRendering.UserLog
        ));
      LogMsgs.Add(new LogMsg(warning, scope, 152043779,
        "Red PMT calibration completed with warnings.",
        LogMsg.LogRendering.UserLog
        ));
      LogMsgs.Add(new LogMsg(warning, scope, 152043778,
        "Green PMT calibration completed with warnings.",
        LogMsg.LogRendering.UserLog
        ));

      LogMsgs.Add(new LogMsg(warning, scope, 153486081,
        "PMT Ref Light calibration task stopped by user."));

      LogMsgs.Add(new LogMsg(warning, scope, 153486082,
        "The PMT reached it's {0} error at Ref Light intensity level {1} [count = {2}]."));

      LogMsgs.Add(new LogMsg(warning, scope, 153486083,
        "The difference in PMT outputs between the highest output color and the lowest output color is more than 100%."));
      #endregion

      #region 152043777-
      //error*
      const LogMsg.LogLevel error = LogMsg.LogLevel.Error;

      // Error-level templates start here; the "//err" block below holds the allowed-range
      // counterparts of the out-of-normal-range warnings above.
      LogMsgs.Add(new LogMsg(error, scope, 152043780,
        "Calibrate PMT failed: ADC has not been calibrated."));

      LogMsgs.Add(new LogMsg(error, scope, 152043784,
        "Calibrate PMT failed: '{0}' channel voltage exceeded maximum allowed voltage."));

      LogMsgs.Add(new LogMsg(error, scope, 152043782,
        "Calibrate PMT failed: Did not reach target sensitivity after '{0}' iterations."));

      LogMsgs.Add(new LogMsg(error, scope, 152043783,
        "Calibrate PMT failed: Sensitivity change '{0:F2}%' exceeded allowed value '{1:F2}%'."));

      LogMsgs.Add(new LogMsg(error, scope, 152043781,
        "Calibrate PMT failed: No signal observed with reference light turned on."));

      //err
      LogMsgs.Add(new LogMsg(error, scope, 152109059,
        "'{0}' channel gain ratio is out of allowed range: Measured value '{1:F2}' differs from nominal value '{2:F2}' by more than '{3:F2}%'."));
      LogMsgs.Add(new LogMsg(error, scope, 152109061,
        "'{0}' channel dark offset is out of allowed range: Measured value '{1:F2}' FU differs from nominal value '{2:F2}' FU by more than '{3:F2}' FU."));
      LogMsgs.Add(new LogMsg(error, scope, 152109063,
        "'{0}' channel dark noise is out of allowed range: Measured value '{1:F2}' FU differs from allowed value '{2:F2}' FU by more than '{3:F2}' FU."));
      // Error counterpart of 152109066, with the same five arguments in the same order.
      LogMsgs.Add(new LogMsg(error, scope, 152109065,
        "'{0}{1}' channel offset is out of allowed range: Measured value '{2:F2}' FU differs from nominal value '{3:F2}' FU by more than '{4:F2}%'."));
      LogMsgs.Add(new LogMsg(error, scope, 152043777,
        "PMT calibration failed.",
        LogMsg.LogRendering.UserLog
        ));
      LogMsgs.Add(new LogMsg(error, scope, 152109057,
        "Data system calibration failed.",
        LogMsg.LogRendering.UserLog
        ));

      LogMsgs.Add(new LogMsg(error, scope, 153485569,
        "Calibrate PMT Ref Light failed: An error occurred during PMT Ref Light calibration."));

      LogMsgs.Add(new LogMsg(error, scope, 153485570,
        "Calibrate PMT Ref Light failed: The output of the lower HiGain PMT channel is less than 2000 counts [channel = {0}, counts = {1}]"));

      LogMsgs.Add(new LogMsg(error, scope, 153485571,
        "Calibrate PMT Ref Light failed: couldn't find the PMT Ref Light control setting knee point."));
      #endregion
    }

    /// <summary>
    /// Copies calibration switches and limits from configuration into CAP by numeric key. It must
    /// run before CheckOffsets or CheckGainRatios, which read these CAP values.
    /// </summary>
    private void ConfigureCalibAct(Config cfg)
    {
      CAP.DoADCCal = cfg.GetBool(152110017);
      CAP.DoPMTCal = cfg.GetBool(152044481);

      // Each measured quantity has a nominal value plus an error tolerance and a warning
      // tolerance; the check methods test the error tolerance first.
      CAP.OffsetNominalValue = cfg.GetDouble(152109889);
      CAP.OffsetRelToleranceError = cfg.GetDouble(152109890);
      CAP.OffsetRelToleranceWarning = cfg.GetDouble(152109891);

      CAP.GainRatioNominalValue = cfg.GetDouble(152109892);
      CAP.GainRatioRelToleranceError = cfg.GetDouble(152109893);
      CAP.GainRatioRelToleranceWarning = cfg.GetDouble(152109894);

      CAP.DarkOffsetNominalValue = cfg.GetDouble(152109895);
      CAP.DarkOffsetToleranceError = cfg.GetDouble(152109896);
      CAP.DarkOffsetToleranceWarning = cfg.GetDouble(152109897);

      CAP.DarkNoiseNominalValue = cfg.GetDouble(152109898);
      CAP.DarkNoiseToleranceError = cfg.GetDouble(152109899);
      CAP.DarkNoiseToleranceWarning = cfg.GetDouble(152109900);

      // Only the iteration limit is read as an integer; every other limit is a double.
      CAP.MaxPMTIterations = cfg.GetInt(152044289);
      CAP.MaxPMTDelta = cfg.GetDouble(152044353);
    }

    /// <summary>
    /// Checks the four ADC offsets (Red/Green by High/Low) against one shared nominal value. A
    /// value outside the error tolerance sets actyErrorFlag, logs 152109065 and skips the warning
    /// test for that value. Otherwise a value outside the warning tolerance sets actyWarningFlag
    /// and logs 152109066. The flags are only ever set to true, never cleared, so the caller must
    /// initialise them and can accumulate results across several checks.
    /// </summary>
    private void CheckOffsets(ScanCalibParamsClass ScanCalibParams, ref bool actyWarningFlag, ref bool actyErrorFlag)
    {
      // Red high
      double val = ScanCalibParams.RedHighOffset;
      // All four offsets are compared with this one nominal value; it is not reassigned for the
      // later channels.
      double nom = CAP.OffsetNominalValue;
      double tolerance = CAP.OffsetRelToleranceError;

      // The tolerance is logged multiplied by 100, so a configured 0.05 appears as 5 in the
      // message's percentage.
      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109065,
          "Red",
          "High",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.OffsetRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109066,
            "Red",
            "High",
            val,
            nom,
            tolerance * 100
            );
        }
      }

      // Red low
      val = ScanCalibParams.RedLowOffset;
      // Resets the tolerance to the error limit because the warning branch above may have left the
      // warning limit in this variable.
      tolerance = CAP.OffsetRelToleranceError;

      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109065,
          "Red",
          "Low",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.OffsetRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109066,
            "Red",
            "Low",
            val,
            nom,
            tolerance * 100
            );
        }
      }

      // Green high
      val = ScanCalibParams.GreenHighOffset;
      // Reset for the same reason as the Red low check; omitting it would test Green high against
      // the warning limit at error level.
      tolerance = CAP.OffsetRelToleranceError;

      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109065,
          "Green",
          "High",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.OffsetRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109066,
            "Green",
            "High",
            val,
            nom,
            tolerance * 100
            );
        }
      }

      // Green low
      val = ScanCalibParams.GreenLowOffset;
      // Same reset as above, before the last offset.
      tolerance = CAP.OffsetRelToleranceError;

      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109065,
          "Green",
          "Low",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.OffsetRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109066,
            "Green",
            "Low",
            val,
            nom,
            tolerance * 100
            );
        }
      }
    }

    /// <summary>
    /// Applies the same two-tier error-then-warning check to the Red and Green gain ratios against
    /// one nominal value. It logs 152109059 or 152109060 and sets the caller's ref flags the same
    /// way CheckOffsets does.
    /// </summary>
    private void CheckGainRatios(ScanCalibParamsClass ScanCalibParams, ref bool actyWarningFlag, ref bool actyErrorFlag)
    {
      double val = ScanCalibParams.RedGainRatio;
      double nom = CAP.GainRatioNominalValue;
      double tolerance = CAP.GainRatioRelToleranceError;
      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109059,
          "Red",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.GainRatioRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109060,
            "Red",
            val,
            nom,
            tolerance * 100
            );
        }
      }

      val = ScanCalibParams.GreenGainRatio;
      // Restores the error tolerance, which the Red warning branch may have replaced.
      tolerance = CAP.GainRatioRelToleranceError;
      if (!Stats.InRelativeRange(val, nom, tolerance))
      {
        actyErrorFlag = true;
        Logger.Instance.Log(
          152109059,
          "Green",
          val,
          nom,
          tolerance * 100
          );
      }
      else
      {
        tolerance = CAP.GainRatioRelToleranceWarning;
        if (!Stats.InRelativeRange(val, nom, tolerance))
        {
          actyWarningFlag = true;
          Logger.Instance.Log(
            152109060,
            "Green",
            val,
            nom,
            tolerance * 100
            );
        }
      }
    }

    /// <summary>
    /// Returns the offset-corrected signal for the Red or Green channel from the high-gain reading.
    /// If that reading is saturated, it uses the low-gain reading minus its offset, scaled by the
    /// gain ratio to high-gain units, and sets saturated. For example, RedLow.Mean 1200,
    /// RedLowOffset 200 and RedGainRatio 16 give (1200 − 200) × 16 = 16000. It depends on
    /// CurScanCalibParams already holding ADC calibration results. Any other channel returns 0 with
    /// saturated false.
    /// </summary>
    private double GetNetPMTSignal(DAQADCData data, DAQClass.AnalogChannel acType, ref bool saturated)
    {
      double sig = 0;
      // Cleared on every call so the caller's flag reflects only this reading and not a previous
      // one.
      saturated = false;

      // Compute net signal for the current type of PMT
      if (acType == DAQClass.AnalogChannel.Red)
      {
        if (!data.RedHigh.IsSaturated)
          sig = data.RedHigh.Mean - CurScanCalibParams.RedHighOffset;
        else
        {
          saturated = true;
          // The low-gain path is used only when the high-gain channel is saturated, so the gain
          // ratio puts both paths on one scale.
          sig = (data.RedLow.Mean - CurScanCalibParams.RedLowOffset) * CurScanCalibParams.RedGainRatio;
        }
      }
      else if (acType == DAQClass.AnalogChannel.Green)
      {
        if (!data.GreenHigh.IsSaturated)
          sig = data.GreenHigh.Mean - CurScanCalibParams.GreenHighOffset;
        else
        {
          saturated = true;
          sig = (data.GreenLow.Mean - CurScanCalibParams.GreenLowOffset) * CurScanCalibParams.GreenGainRatio;
        }
      }

      return sig;
    }

    /// <summary>
    /// Finds the step where the rise between consecutive readings falls below a quarter of the
    /// previous rise. It returns the index before that step, which is the end of the steep part.
    /// Element 0 is never used in a slope, and fewer than 4 readings return -1. For example, [5,
    /// 10, 20, 30, 32] starts with prevSlope 10; at i=3 the ratio is 1, and at i=4 the slope is 2,
    /// giving 2/10 = 0.2, so it returns 3.
    /// </summary>
    private int GetRefLightControlSettingKneePointIdx(List<double> stepData)
    {
      if (stepData.Count < 4)
        return -1;

      double prevSlope = stepData[2] - stepData[1];

      for (int i = 3; i < stepData.Count; i++)
      {
        double slope = stepData[i] - stepData[i - 1];
        // The test runs only after a positive rise. A drop after a rise gives a negative ratio,
        // which also counts as a knee. A zero or negative previous slope skips the test instead of
        // dividing by it.
        if (prevSlope > 0 && slope / prevSlope < 0.25)
          return i - 1;
        // Each slope is compared only with the one immediately before it, so a slow, gradual
        // flattening may never trigger the 0.25 threshold.
        prevSlope = slope;
      }

      // If no knee is found, the last index is returned, so the caller receives a valid index
      // rather than -1 whenever there are at least 4 readings.
      return stepData.Count - 1;
    }
  }
}
