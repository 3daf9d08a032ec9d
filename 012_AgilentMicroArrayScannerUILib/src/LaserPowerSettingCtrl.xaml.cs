  /*
   * Hosts a WPF panel for setting the red and green scanner laser powers and showing each laser's
   * target range and status. A click stores the chosen laser and power in shared fields, then
   * starts a named workflow task whose body enables the laser, sets the power and waits for
   * stability. When the workflow exits, the result is queued onto the UI dispatcher, which
   * refreshes that laser's status text and the ready and busy flags. Bindings made at
   * initialization connect the text fields to the change-notifying properties.
   */
  #region Using namespaces
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using Microsoft.Win32;
using Util = Agilent.MicroArrayScanner.UtilLib;
using sys = Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
  #endregion

namespace Agilent.MicroArrayScanner.UILib
{
  /// <summary>
  /// Interaction logic for LaserPowerSettingCtrl.xaml
  /// </summary>

  public partial class LaserPowerSettingCtrl : UICtrlBase
  {
    #region properties
    public MicroArrayScanner.SubSysLib.RedLaserClass RedLaser { get; protected set; }
    public MicroArrayScanner.SubSysLib.GreenLaserClass GreenLaser { get; protected set; }
    /// <summary>
    /// Shared with DoSetLaserPowerWF: OnSetLaserPowerClick writes it before starting the workflow,
    /// and the workflow body reads it.
    /// </summary>
    protected Lasers CurrentLaser { get; set; }
    protected double TargetPower { get; set; }
    public UITaskWorkflow LPSettingWFRed { get; protected set; }
    public UITaskWorkflow LPSettingWFGreen { get; protected set; }
    public double TargetMinRed { get; protected set; }
    /// <summary>
    /// A negative maximum means no range is loaded yet: the range text shows "n/a" and
    /// UpdateLPSettingRange will always apply the next range it gets.
    /// </summary>
    public double TargetMaxRed { get; protected set; }
    public double TargetMinGreen { get; protected set; }
    public double TargetMaxGreen { get; protected set; }
    /// <summary>
    /// The setter raises no change notification, so code that changes it in code-behind goes
    /// through UpdateLPTarget to refresh the bound text box.
    /// </summary>
    public double TargetPowerRed { get; set; }
    public double TargetPowerGreen { get; set; }
    protected string m_PromptMessage;
    public string PromptMessage
    {
      get { return m_PromptMessage; }
      set
      {
        m_PromptMessage = value;
        OnPropertyChanged("PromptMessage");
      }
    }
    protected string m_LaserStatusRed;
    public string LaserStatusRed
    {
      protected set
      {
        m_LaserStatusRed = value;
        OnPropertyChanged("LaserStatusRed");
      }
      get { return m_LaserStatusRed; }
    }
    protected string m_LaserStatusGreen;
    public string LaserStatusGreen
    {
      protected set
      {
        m_LaserStatusGreen = value;
        OnPropertyChanged("LaserStatusGreen");
      }
      get { return m_LaserStatusGreen; }
    }
    public bool IsLPSettingBusy
    {
      // Null checks cover the time before a laser's first workflow has started.
      get { return (LPSettingWFGreen != null && LPSettingWFGreen.IsBusy) || (LPSettingWFRed != null && LPSettingWFRed.IsBusy); }
    }
    public bool IsBothLaserReady
    {
      get { return RedLaser.IsVarianceStable() && GreenLaser.IsVarianceStable(); }
    }
    public string TargetMinMaxInfoRed
    {
      get
      {
        if (TargetMaxRed < 0)
        {
          return string.Format("[ Range: n/a ]");
        }
        // For example, limits 0.5 and 20 display as "[ Range: 0.50 ~ 20.00 ]".
        return string.Format("[ Range: {0:F2} ~ {1:F2} ]", TargetMinRed, TargetMaxRed);
      }
    }
    public string TargetMinMaxInfoGreen
    {
      get
      {
        if (TargetMaxGreen < 0)
        {
          return string.Format("[ Range: n/a ]");
        }
        return string.Format("[ Range: {0:F2} ~ {1:F2} ]", TargetMinGreen, TargetMaxGreen);
      }
    }
    #endregion

    #region construction and intialization
    public LaserPowerSettingCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
    {
      GreenLaser = scannerMgr.Instrument.GreenLaser;
      RedLaser = scannerMgr.Instrument.RedLaser;
      LPSettingWFGreen = null;
      LPSettingWFRed = null;
      TargetMinRed = 0;
      // -1 is the "range not loaded" marker tested by the range text and by UpdateLPSettingRange.
      TargetMaxRed = -1;
      TargetMinGreen = 0;
      TargetMaxGreen = -1;
      TargetPowerRed = 0;
      TargetPowerGreen = 0;
      InitializeComponent();
    }
    public LaserPowerSettingCtrl(ScannerMgrClass scannerMgr, double defLPRed, double defLPGreen)
      : base(scannerMgr)
    {
      GreenLaser = scannerMgr.Instrument.GreenLaser;
      RedLaser = scannerMgr.Instrument.RedLaser;
      LPSettingWFGreen = null;
      LPSettingWFRed = null;
      TargetMinRed = 0;
      TargetMaxRed = -1;
      TargetMinGreen = 0;
      TargetMaxGreen = -1;
      TargetPowerRed = defLPRed;
      TargetPowerGreen = defLPGreen;
      InitializeComponent();
    }

    #endregion

    #region Methods
    /// <summary>
    /// Copies the limits and default of lp into the chosen laser's fields only on an explicit reset
    /// or while no range is loaded, so a user-edited target survives later non-reset calls. The
    /// default becomes the new target.
    /// </summary>
    public void UpdateLPSettingRange(bool bRed, LaserPowerClass lp, bool reset)
    {
      if (bRed)
      {
        if (reset || TargetMaxRed < 0)
        {
          TargetMinRed = lp.LowLimit;
          TargetMaxRed = lp.HighLimit;
          UpdateLPTarget(true, lp.Default);
          // The range text is computed, so its binding must be told to read it again.
          OnPropertyChanged("TargetMinMaxInfoRed");
        }
      }
      else
      {
        if (reset || TargetMaxGreen < 0)
        {
          TargetMinGreen = lp.LowLimit;
          TargetMaxGreen = lp.HighLimit;
          UpdateLPTarget(false, lp.Default);
          OnPropertyChanged("TargetMinMaxInfoGreen");
        }
      }
    }

    public void UpdateLPTarget(bool bRed, double target)
    {
      if (bRed)
      {
        TargetPowerRed = target;
        OnPropertyChanged("TargetPowerRed");
      }
      else
      {
        TargetPowerGreen = target;
        OnPropertyChanged("TargetPowerGreen");
      }
    }

    /// <summary>
    /// Start an async task for setting laser power
    /// </summary>
    public void OnSetLaserPowerClick(Lasers targetLaser, double targetPower)
    {
      CurrentLaser = targetLaser;
      TargetPower = targetPower;

      // The name becomes "SetRedLaserPower" or "SetGreenLaserPower"; OnSetLaserPowerWFExit relies
      // on this exact name to tell which laser finished.
      string wfName = string.Format("Set{0}LaserPower", CurrentLaser.LaserName);
      try
      {
        if (CurrentLaser.LaserName == "Red")
        {
          LPSettingWFRed = RunWfTask(wfName, DoSetLaserPowerWF, OnSetLaserPowerWFExit);
        }
        else
        {
          LPSettingWFGreen = RunWfTask(wfName, DoSetLaserPowerWF, OnSetLaserPowerWFExit);
        }
      }
      catch (Exception xp)
      {
        ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to set {0} laser power: {1}", CurrentLaser.LaserName, xp.Message));
        OnSetLaserPowerFinished(CurrentLaser.LaserName == "Red");
      }
      // Raised right after the start, so the busy flag reflects the workflow that was just
      // launched.
      OnPropertyChanged("IsBothLaserReady");
      OnPropertyChanged("IsLPSettingBusy");
    }

    /// <summary>
    /// The order matters: the laser is enabled and its TEC wait completes before power is applied.
    /// mWatt is converted to watts for the device, and the stability limits are tightened before
    /// the wait for variance stability.
    /// </summary>
    protected void SetLaserPower(Lasers targetLaser, double mWatt)
    {
      targetLaser.Enable();
      targetLaser.WaitForTEC();
      targetLaser.SetPower(Lasers.MWattToWatt(mWatt));
      // Both stability limits are set to 0.01 on every power change, so the stability check that
      // follows uses these values.
      targetLaser.LaserParams.StabilityPowerTolerance = 0.01;
      targetLaser.LaserParams.StabilityCOVLimit = 0.01;
      if (targetLaser.LaserName == "Red")
      {
        LaserStatusRed = "Waiting for laser stability ...";
      }
      else
      {
        LaserStatusGreen = "Waiting for laser stability ...";
      }
      for (uint i = 0; i < 2; i += 2 )
      {
        if (targetLaser.WaitForVarianceStable() == true)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Runs as the workflow body using the CurrentLaser and TargetPower stored by
    /// OnSetLaserPowerClick. Exceptions from the hardware are rethrown so the workflow sees the
    /// failure.
    /// </summary>
    protected Util.Lexicon.Workflow.WorkflowResult.ResultCodes DoSetLaserPowerWF()
    {
      Util.Lexicon.Workflow.WorkflowResult.ResultCodes eRet = Util.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
      try
      {
        SetLaserPower(CurrentLaser, TargetPower);
      }
      catch
      {
        eRet = Util.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return eRet;
    }

    protected void OnSetLaserPowerWFExit(UITaskWorkflow wf)
    {
      // The exit handler runs from the workflow. BeginInvoke queues the status update on the
      // application dispatcher, where the bound properties are changed, and passes true when the
      // red workflow finished.
      Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new OneArgDelegate(OnSetLaserPowerFinished), wf.Name == "SetRedLaserPower");
    }

    protected void OnSetLaserPowerFinished(bool bRedLaser)
    {
      // Picks the laser from the flag, so one callback serves both workflows.
      Lasers curLaser = (!bRedLaser) ? GreenLaser : RedLaser as Lasers;
      UpdateLaserPowerStatusInfo(curLaser);
      OnPropertyChanged("IsBothLaserReady");
      OnPropertyChanged("IsLPSettingBusy");
    }

    /// <summary>
    /// Standby mode takes precedence over stability. A laser in standby reads "Standby" even if
    /// unstable, an active unstable laser reads "Not stable", and anything else reads "Ready".
    /// Errors while querying the device are shown in a message box and leave the old status text.
    /// </summary>
    protected void UpdateLaserPowerStatusInfo(Lasers targetLaser)
    {
      try
      {
        string strStatus = "Ready";
        if (targetLaser.LaserName == "Red")
        {
          // The cast is needed because Mode is read from the concrete red or green laser class,
          // and each class has its own mode enumeration.
          if (((RedLaserClass)targetLaser).Mode == Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes.ModeStandby)
          {
            strStatus = "Standby";
          }
          else if (targetLaser.IsVarianceStable() == false)
          {
            strStatus = "Not stable";
          }
          LaserStatusRed = strStatus;
        }
        else
        {
          if (((GreenLaserClass)targetLaser).Mode == Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes.ModeStandby)
          {
            strStatus = "Standby";
          }
          else if (targetLaser.IsVarianceStable() == false)
          {
            strStatus = "Not stable";
          }
          LaserStatusGreen = strStatus;
        }
        OnPropertyChanged("IsBothLaserReady");
      }
      catch (Exception xp)
      {
        ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to get laser status: {0}", xp.Message));
      }
    }


    #endregion

    #region Event Handlers

    private void UserControl_Initialized(object sender, EventArgs e)
    {
      // Bindings are set in code with this control as the source. The target powers are two-way,
      // so typed values are written back to TargetPowerRed and TargetPowerGreen. Everything else
      // is one-way display.
      System.Windows.Data.Binding binding;
      binding = new Binding("TargetPowerRed");
      binding.Source = this;
      binding.Mode = BindingMode.TwoWay;
      txTargetPowerRed.SetBinding(TextBox.TextProperty, binding);

      binding = new Binding("TargetPowerGreen");
      binding.Source = this;
      binding.Mode = BindingMode.TwoWay;
      txTargetPowerGreen.SetBinding(TextBox.TextProperty, binding);

      binding = new Binding("TargetMinMaxInfoRed");
      binding.Source = this;
      binding.Mode = BindingMode.OneWay;
      txbMinMaxPowerRed.SetBinding(TextBlock.TextProperty, binding);

      binding = new Binding("TargetMinMaxInfoGreen");
      binding.Source = this;
      binding.Mode = BindingMode.OneWay;
      txbMinMaxPowerGreen.SetBinding(TextBlock.TextProperty, binding);

      binding = new Binding("LaserStatusRed");
      binding.Source = this;
      binding.Mode = BindingMode.OneWay;
      txbStatusRed.SetBinding(TextBlock.TextProperty, binding);

      binding = new Binding("LaserStatusGreen");
      binding.Source = this;
      binding.Mode = BindingMode.OneWay;
      txbStatusGreen.SetBinding(TextBlock.TextProperty, binding);

      binding = new Binding("PromptMessage");
      binding.Source = this;
      binding.Mode = BindingMode.OneWay;
      txbPromptMsg.SetBinding(TextBlock.TextProperty, binding);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Queries the lasers only when the instrument is connected. Otherwise both statuses show
      // "n/a" and no hardware is touched.
      if (ScannerMgr.Instrument.IsConnected)
      {
        UpdateLaserPowerStatusInfo(RedLaser);
        UpdateLaserPowerStatusInfo(GreenLaser);
      }
      else
      {
        LaserStatusRed = "n/a";
        LaserStatusGreen = "n/a";
        OnPropertyChanged("IsBothLaserReady");
      }
    }


    private void OnSetLaserPowerGreen_Click(object sender, RoutedEventArgs e)
    {
      // Passes the current bound value, so the power sent is whatever the green text box last
      // wrote back.
      OnSetLaserPowerClick(GreenLaser, TargetPowerGreen);
    }

    private void OnSetLaserPowerRed_Click(object sender, RoutedEventArgs e)
    {
      OnSetLaserPowerClick(RedLaser, TargetPowerRed);
    }
    #endregion
  }
}
