/*
 * Tracks one laser's power, current draw and TEC status for the scanner subsystem. Each status
 * update pushes the latest internal power reading into a rolling window of up to 150 samples.
 * Mean, standard deviation and COV are computed over that window, and IsStable and the wait loops
 * judge stability from them. SetPower clears the window, so after every power change a full window
 * of fresh samples is needed before the laser can read as stable. Hardware-specific actions are
 * virtual no-ops here for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.CommLib;

using SSC     = Agilent.MicroArrayScanner.UtilLib.Lexicon.SSC;
using SS      = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;

namespace Agilent.MicroArrayScanner.SubSysLib
{
  public class Lasers : SubSystem
  {
    #region Class Properties

    /// <summary>
    /// Static, so it is shared by every laser, and every Lasers constructor resets it to null.
    /// </summary>
    public static Lasers SelectedForCalibration {get; set;}

    #endregion

    #region Instance Properties

    public string LaserName     { get; protected set; }

    /// <summary>
    /// IsStable returns NotEnoughData until the window is full. After that, the result combines the
    /// power-tolerance check with the COV-limit check.
    /// </summary>
    public enum StabilityState
    {
      Unknown, 
      NotEnoughData,
      OutofTolerance,
      COVToleranceOnly,
      PowerToleranceOnly,
      WithinTolerance
    }

    public LaserParamsClass LaserParams    { get; private set; }

    /// <summary>
    /// SetPower sets this; IsStable compares MeanPower against it. Log calls multiply it by 1000 to
    /// match the mW wording of the messages.
    /// </summary>
    public double  TargetPower      { get; set; }

    // Stats
    public double MeanPower         { get; set; }
    /// <summary>
    /// This value and the other statistics are rewritten together under m_StatLock by
    /// CheckStability.
    /// </summary>
    public double PowerStdDev      { get; set; }
    public double PowerCOV          { get; set; }

    /// <summary>
    /// Fraction of LaserParams.InitialCurrentDraw that the current draw may rise by before
    /// CheckLaserCurrentDraw warns.
    /// </summary>
    public double MFGDeltaCurrent { get; set; }

    /// <summary>
    /// This status value and the three below lock on m_StatusLock, which is inherited because this
    /// class does not declare it.
    /// </summary>
    public uint CurrentDraw
    {
      get
      {
        lock (m_StatusLock)
        {
          return m_CurrentDraw;
        }
      }
      set
      {
        lock (m_StatusLock)
        {
          m_CurrentDraw = value;
        }
      }
    }

    public double  ExternalPower
    {
      get
      {
        lock (m_StatusLock)
        {
          return m_ExternalPower;
        }
      }

      set
      {
        lock (m_StatusLock)
        {
          m_ExternalPower = value;
        }
      }
    }

    public double InternalPower
    {
      get
      {
        lock (m_StatusLock)
        {
          return m_InternalPower;
        }
      }

      set
      {
        lock (m_StatusLock)
        {
          m_InternalPower = value;
        }
      }
    }

    public bool TECTemperatureOK
    {
      get
      {
        lock (m_StatusLock)
        {
          return m_TECCurrentOk;
        }
      }

      set
      {
        lock (m_StatusLock)
        {
          m_TECCurrentOk = value;
        }
      }
    }

    /// <summary>
    /// True only after SetReducedPower, and reset to false by SetPower().
    /// </summary>
    public bool PowerIsReduced
    {
      get;
      private set;
    }

    #endregion

    public Lasers()
      : base()
    {
      // Must exist before any stats or window method locks on it.
      m_StatLock        = new object();

      LaserParams       = new LaserParamsClass();
      SelectedForCalibration = null;
    }

    #region List Management

    /// <summary>
    /// Created lazily on the first sample. It holds the newest readings, oldest first.
    /// </summary>
    private List<double> m_Measurements;
    /// <summary>
    /// Used both as the window's maximum length and as the sample count IsStable and
    /// WaitForVarianceStable require.
    /// </summary>
    protected int m_ListSize            = 150;
    /// <summary>
    /// Latch that limits the end-of-life warning to once until ResetOldLaserWarning clears it.
    /// </summary>
    private bool m_oldLaserWarning     = false;
    protected object m_StatLock;
    #endregion

    #region Members

    private double m_ExternalPower      = 0.0d;
    private double m_InternalPower      = 0.0d;
    private bool   m_TECCurrentOk       = false;
    private uint   m_CurrentDraw        = 0;
    #endregion

    #region Overriden Members

    /// <summary>
    /// updates all non-settable private fields of this class.
    /// Status block is accessible by all
    /// </summary>
    protected override void GetStatusUpdate()
    {
      base.GetStatusUpdate();

      // Each status poll adds one sample, so the window fills at the rate of status updates.
      UpdatePowerCheck(InternalPower);
    }

    protected void CheckLaserCurrentDraw(uint current)
    {
      double c = (double) current;
      // Example: InitialCurrentDraw 100 and MFGDeltaCurrent 0.2 give a limit of 20, so a draw of
      // 125 (a rise of 25) warns and a draw of 118 does not.
      double alarmlimit = MFGDeltaCurrent * LaserParams.InitialCurrentDraw;

      // Skips the check when the target is above 110% of calibrated power, for example above 11
      // when CalibratedPower is 10.
      if (TargetPower > (LaserParams.CalibratedPower +
                                            (LaserParams.CalibratedPower * 0.1)))
      {
        return;
      }

      // With no recorded initial draw, the limit would be 0, so the check is skipped.
      if (LaserParams.InitialCurrentDraw == 0.0d) 
      {
        return;
      }

      if ((c - LaserParams.InitialCurrentDraw) > alarmlimit)
      {
        if (m_oldLaserWarning == false)
        {
          // Logs the warning registered under this id in BuildLogMsgs, with both draws passed
          // through CurrentDrawToMWatt.
          Logger.Instance.Log(67174657, LaserName,
                              CurrentDrawToMWatt(
                                  (uint)LaserParams.InitialCurrentDraw),
                              CurrentDrawToMWatt(current));
          m_oldLaserWarning = true;
        }
      }
    }

    // virtual since not all lasers may have this feature

    public virtual void UpdateNewLaserInitialCurrent(Config cfg)
    {
    }

    /// <summary>
    /// Adds one sample under m_StatLock, so it cannot interleave with CheckStability or SetPower
    /// clearing the list.
    /// </summary>
    protected void UpdatePowerCheck(double Power)
    {
      lock (m_StatLock)
      {
      // check to see if the list has been build
      if (m_Measurements == null)
      {
        m_Measurements = new List<double>();
      }

      // add the measurement
      m_Measurements.Add(Power);

      // check to see if the lenght of the list is greater then then the max size
      if (m_Measurements.Count > m_ListSize)
      {
        // On the 151st sample the oldest reading is dropped, keeping the window at m_ListSize.
        m_Measurements.RemoveAt(0);
      }
      }
    }

    /// <summary>
    /// Blocks until laser output is stable [or some timeout expires].
    /// </summary>
    public bool TryToStabilize()
    {
      return WaitForPowerStable();
    }

    public bool WaitForPowerStable()
    {
      // Waits for up to the configured laser warmup time. The loop continues while CheckTimeOut
      // returns true.
      HWTimeOut timeout = new HWTimeOut(ScannerTimeOut.Instance.LaserWarmup, 0);

      while (timeout.CheckTimeOut())
      {
        // Only WithinTolerance counts; power-only or COV-only results keep the loop waiting.
        if (IsStable() == StabilityState.WithinTolerance)
        {
          return true;
        }
        // Polls every 50 ms, leaving status updates free to add samples meanwhile.
        System.Threading.Thread.Sleep(50);
      }

      // Reached on timeout. It reports the last mean and the target, multiplied by 1000 to give
      // mW.
      Logger.Instance.Log(67174913, LaserName,
                          this.MeanPower * 1000.0d, this.TargetPower * 1000.0d);
      return false;
    }

    public bool WaitForVarianceStable()
    {
      HWTimeOut timeout = new HWTimeOut(ScannerTimeOut.Instance.LaserWarmup, 0);

      while (timeout.CheckTimeOut())
      {
        // Variance is checked only once the window is full, since a short window would give
        // unreliable statistics.
        if (m_Measurements != null && m_Measurements.Count >= m_ListSize)
        {
          if (IsVarianceStable())
          {
            return true;
          }
        }
        System.Threading.Thread.Sleep(50);
      }

      Logger.Instance.Log(67174914, LaserName);
      return false;
    }
    
    public bool IsVarianceStable()
    {
      CheckStability();

      // True when either the COV or the standard deviation is at or below StabilityCOVLimit.
      return this.PowerCOV <= LaserParams.StabilityCOVLimit || this.PowerStdDev <= LaserParams.StabilityCOVLimit;
    }

    public StabilityState IsStable()
    {
      StabilityState stable = StabilityState.Unknown;

      // A missing or partly filled window, for example right after SetPower cleared it, gives
      // NotEnoughData without computing statistics.
      if (m_Measurements == null || m_Measurements.Count < m_ListSize)
      {
        stable = StabilityState.NotEnoughData;
      }
      else
      {
        // update stats
        CheckStability();

        // Example: target 0.020, mean 0.0205 and tolerance 0.001 give a difference of 0.0005,
        // which is in power.
        bool inPower = Math.Abs(MeanPower - TargetPower) <= LaserParams.StabilityPowerTolerance;
        bool inCOV   = (PowerCOV <= LaserParams.StabilityCOVLimit);

        // Both checks passing gives WithinTolerance, one passing names the check that passed, and
        // neither gives OutofTolerance.
        if (inPower && inCOV)
        {
          stable = StabilityState.WithinTolerance;
        }
        else if (inPower && !inCOV)
        {
          stable = StabilityState.PowerToleranceOnly;
        }
        else if (inCOV && !inPower)
        {
          stable = StabilityState.COVToleranceOnly;
        }
        else
        {
          stable = StabilityState.OutofTolerance;
        }      
      }

      return stable;
    }

    protected void StatusUpdateHandler(object sender, EventArgs e)
    {
      CheckStability();
    }

    protected void CheckStability()
    {
      lock (m_StatLock)
      {
        // All three statistics are computed from the same locked snapshot of the window, so they
        // stay consistent with each other.
        MeanPower   = Stats.Mean(m_Measurements);
        PowerStdDev = Stats.StdDev(m_Measurements);
        PowerCOV    = Stats.COV(m_Measurements);
      }
    }

    #endregion

    public static double MWattToWatt(double mWatt)
    {
      return ((double)mWatt)/(1000.0d);
    }

    public static double WattToMWatt(double watt)
    {
      return watt * 1000.0d;
    }

    public virtual void SetPower()
    {
      // Full calibrated power, with the reduced flag cleared before the new target is applied.
      PowerIsReduced = false;
      SetPower(LaserParams.CalibratedPower);
    }

    public virtual void SetReducedPower()
    {
      PowerIsReduced = true;
      // Example: CalibratedPower 0.02 with PowerReductionFactor 0.5 gives a target of 0.01.
      SetPower(LaserParams.CalibratedPower * LaserParams.PowerReductionFactor);
    }

    public virtual void SetPower(double power)
    {
      // Sets the new target first. Clearing the window then discards samples taken at the old
      // power, so stability checks wait for 150 new readings.
      TargetPower = power;

      lock (m_StatLock)
      {
        if (m_Measurements != null)
        {
          m_Measurements.Clear();
        }
      }
    }

    public virtual void Enable()
    {
    }

    public virtual void Standby()
    {
    }

    public virtual void SetCalibrationFactors()
    {
    }

    public virtual void UpdateConfigParams(Config cfg)
    {
    }

    public void UpdateCalibrationParams(LaserParamsClass newLaserParams)
    {
      // Copies only the four ADC/DAC calibration fields, leaving every other LaserParams value
      // unchanged.
      this.LaserParams.ExternalPowerADCFullScale = newLaserParams.ExternalPowerADCFullScale;
      this.LaserParams.ExternalPowerADCOffset = newLaserParams.ExternalPowerADCOffset;
      this.LaserParams.PowerDACFullScale = newLaserParams.PowerDACFullScale;
      this.LaserParams.PowerDACOffset = newLaserParams.PowerDACOffset;

      // Lets a subclass recompute its conversion factors from the fields just copied.
      this.SetCalibrationFactors();
    }

    public void WaitForTEC()
    {
      HWTimeOut timeout = new HWTimeOut(ScannerTimeOut.Instance.LaserTECTempOK, 67174920, LaserName);

      // Spins without sleeping until TECTemperatureOK turns true; a status update has to set it.
      while (!TECTemperatureOK)
      {
        timeout.CheckTimeOut();
      }
    }

    public double AllowedPowerRangeMax
    {
      get
      {
        // Upper bound of commandable power: DAC full scale plus DAC offset.
        return this.LaserParams.PowerDACFullScale + this.LaserParams.PowerDACOffset;
      }
    }

    public override SS GetID()
    {
      return SS.SSGeneralLaser;
    }

    public override void Configure(Config cfg)
    {
    }

    /// <summary>
    /// Returns a string representation of this object
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // Output is one "section,name,value" line per item, with LaserParams lines prefixed by
      // Utils.Prepend.
      sb.AppendLine(Utils.Prepend("LaserParams", this.LaserParams.ToString()));
      sb.AppendLine("InternalParams,TargetPower," + this.TargetPower.ToString());
      sb.AppendLine("InternalParams,PowerIsReduced," + this.PowerIsReduced.ToString());
      sb.AppendLine("ComputedStatus,MeanPower," + this.MeanPower.ToString());
      sb.AppendLine("ComputedStatus,PowerCOV," + this.PowerCOV.ToString());
      sb.AppendLine("Status,ExternalPower," + this.ExternalPower.ToString());
      sb.AppendLine("Status,InternalPower," + this.InternalPower.ToString());
      sb.AppendLine("Status,TECTemperatureOK," + this.TECTemperatureOK.ToString());

      // TrimEnd drops the newline left by the last AppendLine.
      return sb.ToString().TrimEnd();
    }

    public virtual void DoCheckLaserCurrentDraw(bool bResetOldLaserWarning)
    {
      // The base version only clears the warning latch, so the next CheckLaserCurrentDraw can warn
      // again.
      ResetOldLaserWarning();
    }

    public virtual double CurrentDrawToMWatt(uint draw)
    {
      // The base version returns the raw draw unchanged; subclasses may convert it.
      return ((double)draw);
    }
    protected void ResetOldLaserWarning()
    {
      m_oldLaserWarning = false;
    }
    #region LogMessages

    [ScannerMethod(LogMsgBuilder = true)]
    public static void BuildLogMsgs()
    {
      #region Info
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, LogMsg.LogScope.Library, 67174403, "Placing {0} laser into mode '{1}'."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, LogMsg.LogScope.Library, 67174404, "Setting {0} laser power  to '{1:0.00}' mW."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, LogMsg.LogScope.Local, 67174409, "Current {0} Laser power info: {1}."));
      #endregion

      #region Warning

      // Used by CheckLaserCurrentDraw. The placeholders take the laser name, the initial draw and
      // the current draw.
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning, LogMsg.LogScope.Library, 67174657, "{0} laser nearing end of life [InitialCurrentDraw = {1} mA, CurrentDraw = {2} mA].", LogMsg.LogRendering.MessageBox));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning, LogMsg.LogScope.Library, 67174658, "{0} Laser is misaligned.", LogMsg.LogRendering.MessageBox));

      #endregion

      #region Error
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174913, "Set {0} laser power failed: Measured power is '{1:0.00}' mW; target power is '{2:0.00}' mW."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174914, "Set {0} laser power failed: Variance is not within tolerance"));

      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174919, "{0} laser mode change timed out while changing mode to '{1}'."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174918, "Set {0} laser power failed: Laser must be enabled to set power. Currently mode '{1}'."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174917, "Enable {0} laser failed: TECTemp must be OK to enable."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174916, "Enable '{0}' laser failed: Lasers are not configured"));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174915, "Enable '{0}' laser failed: Illegal mode change. Current mode '{1}'; requested mode '{2}'"));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174920, "Laser warmup failed: {0} laser TEC did not stabilize within the timeout period."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174921, "Set {0} laser power failed: power  '{1:0.00}' mW is outside the allowed range '{2:0.00}' mW to '{3:0.00}' mW."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174922, "{0} laser power error: Instrument operation halted.", LogMsg.LogRendering.MessageBox));    

      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Local, 67174923, "Detected {0} laser external power variation during scan exceeded the allowed limit."));
      LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Library, 67174924, "{0} laser power drift error: scan data discarded, instrument operation halted.", LogMsg.LogRendering.ExceptionDialogNoRethrow));
      #endregion
    }
    #endregion

  }
}
