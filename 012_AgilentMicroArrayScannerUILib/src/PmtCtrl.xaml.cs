using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

using QuaneniaSoftware.Windows.Controls.Wizard;

using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
  /// <summary>
  /// Interaction logic for PmtCtrl.xaml
  /// </summary>
  public partial class PmtCtrl : CalibWizardBase, INotifyPropertyChanged
  {
    /// <summary>
    /// This maps display text to switch position. The keys are the strings shown in cbISPositions
    /// and must be unique.
    /// </summary>
    private Dictionary<string, InputSwitchPositions> m_ISPositionDict = new Dictionary<string, InputSwitchPositions>();

    private string m_GreenHiMean = "0.0";
    private string m_GreenHiSD = "0.0";
    private string m_GreenHiBSD = "0.0";
    private string m_GreenLoMean = "0.0";
    private string m_GreenLoSD = "0.0";
    private string m_GreenLoBSD = "0.0";
    private string m_RedHiMean = "0.0";
    private string m_RedHiSD = "0.0";
    private string m_RedHiBSD = "0.0";
    private string m_RedLoMean = "0.0";
    private string m_RedLowSD = "0.0";
    private string m_RedLoBSD = "0.0";
    private double m_NewLightIntensity = 0.5;

    protected int SampleSize { get; set;  }
    protected int BinningRate { get; set; }
    private bool StartCollecting { get; set; }

    public string GreenHiMean
    {
      get { return m_GreenHiMean; }
      set { m_GreenHiMean = value; OnPropertyChanged("GreenHiMean"); }
    }
    public string GreenHiSD
    {
      get { return m_GreenHiSD; }
      set { m_GreenHiSD = value; OnPropertyChanged("GreenHiSD"); }
    }
    public string GreenHiBSD
    {
      get { return m_GreenHiBSD; }
      set { m_GreenHiBSD = value; OnPropertyChanged("GreenHiBSD"); }
    }
    public string GreenLoMean
    {
      get { return m_GreenLoMean; }
      set { m_GreenLoMean = value; OnPropertyChanged("GreenLoMean"); }
    }
    public string GreenLoSD
    {
      get { return m_GreenLoSD; }
      set { m_GreenLoSD = value; OnPropertyChanged("GreenLoSD"); }
    }
    public string GreenLoBSD
    {
      get { return m_GreenLoBSD; }
      set { m_GreenLoBSD = value; OnPropertyChanged("GreenLoBSD"); }
    }
    public string RedHiMean
    {
      get { return m_RedHiMean; }
      set { m_RedHiMean = value; OnPropertyChanged("RedHiMean"); }
    }
    public string RedHiSD
    {
      get { return m_RedHiSD; }
      set { m_RedHiSD = value; OnPropertyChanged("RedHiSD"); }
    }
    public string RedHiBSD
    {
      get { return m_RedHiBSD; }
      set { m_RedHiBSD = value; OnPropertyChanged("RedHiBSD"); }
    }
    public string RedLoMean
    {
      get { return m_RedLoMean; }
      set { m_RedLoMean = value; OnPropertyChanged("RedLoMean"); }
    }
    public string RedLoSD
    {
      get { return m_RedLowSD; }
      set { m_RedLowSD = value; OnPropertyChanged("RedLoSD"); }
    }
    public string RedLoBSD
    {
      get { return m_RedLoBSD; }
      set { m_RedLoBSD = value; OnPropertyChanged("RedLoBSD"); }
    }
    public double NewLightIntensity
    {
      get { return m_NewLightIntensity; }
      set 
      {
        // Intensity is held in 0..1 and rounded to 4 places, so 1.23456 is stored as 1.0 and
        // 0.123456 as 0.1235. This keeps the value scaled to 65535 within range.
        if (value > 1.0) value = 1.0;
        if (value < 0) value = 0;
        m_NewLightIntensity = Math.Round(value, 4);
        OnPropertyChanged("NewLightIntensity"); 
      }
    }

    public string SelectedISPosTypeName { get; set; }
    public bool IsWFTaskIdle { get; protected set; }
    public string WfTaskStatus { get; set; }
    public bool AskingShowPMTSignal { get; set; }
    /// <summary>
    /// The net signal is shown only when the user asks, the switch is in RGPMT, and calibration
    /// parameters exist.
    /// </summary>
    public bool NeedToShowPMTSignal
    {
      get 
      {
        return (this.AskingShowPMTSignal && this.CanShowNetPMTSignal 
            && this.ScannerMgr.Instrument.CurScanCalibParams != null);
      }
    }

    /// <summary>
    /// Net values are only meaningful with the PMTs on the input, so the checkbox is enabled for
    /// RGPMT alone.
    /// </summary>
    public bool CanShowNetPMTSignal
    {
      get
      {
        InputSwitchPositions posType = this.GetISPosTypeByName(this.SelectedISPosTypeName);
        return (posType == InputSwitchPositions.RGPMT);
      }
    }

    public PmtCtrl(ScannerMgrClass scannerMgr)
      : base(scannerMgr)
    {
      // The position dictionary has to be filled before InitializeComponent. Page2_Initialized
      // runs during it and copies the dictionary keys into cbISPositions.
      this.LoadISPositionList();

      this.InitializeComponent();

      this.WizardCtrl = this.wizard;
      this.EnablePageButtons(this.InfoPage, true);
      this.InitializeParameters();

      this.SelectedISPosTypeName = string.Empty;
      this.IsWFTaskIdle = true;
      this.WfTaskStatus = string.Empty;
    }

    private void InitializeParameters()
    {

      cbSamples.Items.Add("64k");
      cbSamples.Items.Add("128k");
      cbSamples.Items.Add("256k");
      cbSamples.Items.Add("512k");
      cbSamples.Items.Add("1M");
      cbSamples.Items.Add("2M");
      cbSamples.SelectedIndex = 0;

      for (int i = 0; i < 19; i++)
      {
        cbBinning.Items.Add(i.ToString());
      }
      // Index 8 selects "8", which is a binning factor of 256 in DoAcquireDACData.
      cbBinning.SelectedIndex = 8;
    }
    private void InfoPage_Initialized(object sender, EventArgs e)
    {

    }
    private void ReportPage_Initialized(object sender, EventArgs e)
    {

    }
    private void Page1_Initialized(object sender, EventArgs e)
    {

    }
    private void Page2_Initialized(object sender, EventArgs e)
    {
      Binding bindingText = new Binding("GreenHiMean");
      bindingText.Source = this;
      txtGreenHiMn.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("GreenHiSD");
      bindingText.Source = this;
      txtGreenHiSD.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("GreenHiBSD");
      bindingText.Source = this;
      txtGreenHiBSD.SetBinding(TextBox.TextProperty, bindingText);


      bindingText = new Binding("GreenLoMean");
      bindingText.Source = this;
      txtGreenLoMn.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("GreenLoSD");
      bindingText.Source = this;
      txtGreenLoSD.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("GreenLoBSD");
      bindingText.Source = this;
      txtGreenLoBSD.SetBinding(TextBox.TextProperty, bindingText);


      bindingText = new Binding("RedHiMean");
      bindingText.Source = this;
      txtRedHiMn.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("RedHiSD");
      bindingText.Source = this;
      txtRedHiSD.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("RedHiBSD");
      bindingText.Source = this;
      txtRedHiBSD.SetBinding(TextBox.TextProperty, bindingText);


      bindingText = new Binding("RedLoMean");
      bindingText.Source = this;
      txtRedLoMn.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("RedLoSD");
      bindingText.Source = this;
      txtRedLoSD.SetBinding(TextBox.TextProperty, bindingText);
      bindingText = new Binding("RedLoBSD");
      bindingText.Source = this;
      txtRedLoBSD.SetBinding(TextBox.TextProperty, bindingText);

      bindingText = new Binding("NewLightIntensity");
      bindingText.Source = this;
      txtNewLightIntensity.SetBinding(TextBox.TextProperty, bindingText);

      Binding bindingStatus = new Binding("IsWFTaskIdle");
      bindingStatus.Source = this;
      bindingStatus.Mode = BindingMode.OneWay;
      this.btSetISPosition.SetBinding(UIElement.IsEnabledProperty, bindingStatus);

      bindingStatus = new Binding("IsWFTaskIdle");
      bindingStatus.Source = this;
      bindingStatus.Mode = BindingMode.OneWay;
      this.btSetLightOn.SetBinding(UIElement.IsEnabledProperty, bindingStatus);

      bindingStatus = new Binding("IsWFTaskIdle");
      bindingStatus.Source = this;
      bindingStatus.Mode = BindingMode.OneWay;
      this.btSetLightOff.SetBinding(UIElement.IsEnabledProperty, bindingStatus);

      bindingStatus = new Binding("IsWFTaskIdle");
      bindingStatus.Source = this;
      bindingStatus.Mode = BindingMode.OneWay;
      this.btSetLightIntensity.SetBinding(UIElement.IsEnabledProperty, bindingStatus);
      
      Binding bindingTask = new Binding("WfTaskStatus");
      bindingTask.Source = this;
      bindingTask.Mode = BindingMode.OneWay;
      this.tbWfTaskStatus.SetBinding(TextBlock.TextProperty, bindingTask);

      foreach (string typeName in this.m_ISPositionDict.Keys)
      {
        this.cbISPositions.Items.Add(typeName);
      }

      Binding bindingSel = new Binding("SelectedISPosTypeName");
      bindingSel.Source = this;
      bindingSel.Mode = BindingMode.TwoWay;
      this.cbISPositions.SetBinding(Selector.SelectedItemProperty, bindingSel);

      Binding bindingPMT = new Binding("CanShowNetPMTSignal");
      bindingPMT.Source = this;
      bindingPMT.Mode = BindingMode.OneWay;
      this.chkBoxShowNetPMTSignal.SetBinding(UIElement.IsEnabledProperty, bindingPMT);

      bindingPMT = new Binding("AskingShowPMTSignal");
      bindingPMT.Source = this;
      bindingPMT.Mode = BindingMode.TwoWay;
      this.chkBoxShowNetPMTSignal.SetBinding(ToggleButton.IsCheckedProperty, bindingPMT);
    }

    private void Page2_Selected(object sender, WizardSelectedPageChangeEventArgs e)
    {
      try
      {
        //fresh IS position
        InputSwitchPositions posType = (InputSwitchPositions)ScannerMgr.Instrument.DAQ.InputSwitchPosition;
        string typeName = this.GetISPosTypeName(posType);
        // The change notice is only raised when the name differs, which avoids a needless
        // SelectionChanged round trip.
        if (typeName != this.SelectedISPosTypeName)
        {
          this.SelectedISPosTypeName = typeName;
          OnPropertyChanged("SelectedISPosTypeName");
        }
      }
      catch
      {
      }
    }

    private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
    {
      this.txReportMsg.Text = string.Format("Data acquisition test {0}.", IsCanceled ? "canceled" : "completed");
    }

    protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
    {
      this.EnablePageButtons(e.NewSelectedPage, true);
      OnPropertyChanged("IsWFTaskIdle");
    }

    private void SetCollecting(bool bCollect)
    {
      if (bCollect == false)
      {
        this.EnablePageButtons(this.Page2, true);
        this.btStartCollection.Content = "Start data acquisition";
        this.StartCollecting = false;
        return;
      }

      // While collecting, Back and Next on Page2 are off. Cancel stays on through
      // EnablePageButtons so collection can always be stopped.
      this.EnablePageButtons(this.Page2, false);
      this.btStartCollection.Content = "Stop data acquisition";
      this.StartCollecting = true;
    }

    private void cbSamples_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Each entry in cbSamples is a power of two starting at 2^16, so index 0 gives 1 << 16 =
      // 65536 ("64k") and index 5 gives 1 << 21 = 2097152 ("2M"). The list order in
      // InitializeParameters must stay in step with this shift.
      this.SampleSize = 1 << (this.cbSamples.SelectedIndex + 16);
    }

    private void cbBinning_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      this.BinningRate = Convert.ToInt32(this.cbBinning.SelectedItem.ToString());
    }

    private void StartCollection_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // The button toggles. The flag is set before the task starts, so DoAcquireDACData sees it
      // true on entry, and a second click clears it to end the loop.
      SetCollecting(StartCollecting == false);
      if (StartCollecting == true)
      {
        this.OnCollectionClicked();
      }
    }
    private void cbISPositions_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      InputSwitchPositions posType = this.GetISPosTypeByName(this.SelectedISPosTypeName);

      // The switch is only changed when the selection differs from the hardware. Page2_Selected
      // sets the selection from the hardware, and this check keeps that refresh from starting a
      // workflow.
      if ((int)posType == ScannerMgr.Instrument.DAQ.InputSwitchPosition)
      {
        //just ignore
        return;
      }

      this.RunSetISPositionWf();
    }
    private void wizard_Initialized(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Collection is stopped before leaving the page so the acquisition loop ends instead of
    /// running on behind the report page.
    /// </summary>
    private void wizard_Cancel(object sender, RoutedEventArgs e)
    {
      SetCollecting(false);      
      wizard.GoToPage(this.ReportPage);
    }
    private void wizard_Finish(object sender, RoutedEventArgs e)
    {
      wizard.GoToPage(this.InfoPage);   
    }
    protected override void EnablePageButtons(WizardPage page, bool idle)
    {
      base.EnablePageButtons(page, idle);

      switch (page.Name)
      {
        case "Page1":
          page.BackButtonEnabled = idle;
          page.NextButtonEnabled = idle;
          page.CancelButtonEnabled = idle;
          break;

        case "Page2":
          // Cancel on Page2 is never disabled, because wizard_Cancel is the route that stops a
          // running acquisition.
          page.CancelButtonEnabled = true;
          page.BackButtonEnabled = idle;
          page.NextButtonEnabled = idle;
          break;
      }
    }

    protected void LoadISPositionList()
    {
      foreach (object obj in System.Enum.GetValues(typeof(InputSwitchPositions)))
      {
        InputSwitchPositions posType = (InputSwitchPositions)obj;
        string typeName = string.Empty;

        switch (posType)
        {
          case InputSwitchPositions.RGReference: 
            typeName = "R&G Reference";
            break;
          case InputSwitchPositions.RGOffset:
            typeName = "R&G Offset";
            break;
          case InputSwitchPositions.RGPMT:
            typeName = "R&G PMT";
            break;

          case InputSwitchPositions.GOffset100kHzR:
            typeName = "R=Offset, G=100kHz switch";
            break;
          case InputSwitchPositions.ROffset100kHzG:
            typeName = "G=Offset, R=100kHz switch";
            break;
          case InputSwitchPositions.AllOnes:
            typeName = "ADC output all 1's";
            break;
          case InputSwitchPositions.AllZeros:
            typeName = "ADC output all 0's";
            break;
          case InputSwitchPositions.Word10Bit:
            typeName = "ADC output 10 BIT pattern";
            break;
          case InputSwitchPositions.Word1010:
            typeName = "ADC output 1010 WORD pattern";
            break;
        }

        // Enum values without a display name, such as Unknown, are left out of the dictionary and
        // never offered in the list.
        if (typeName != string.Empty)
        {
          this.m_ISPositionDict.Add(typeName, posType);
        }
      }
    }
    /// <summary>
    /// This is a reverse lookup by value. It returns an empty string for a position that has no
    /// display name, which leaves the combo box with no selection.
    /// </summary>
    protected string GetISPosTypeName(InputSwitchPositions posType)
    {
      foreach (string type in this.m_ISPositionDict.Keys)
      {
        if (this.m_ISPositionDict[type] == posType)
        {
          return type;
        }
      }
      return string.Empty;
    }

    protected InputSwitchPositions GetISPosTypeByName(string typeName)
    {
      try
      {
        // ContainsKey throws on a null name. That exception is caught here, so a null also yields
        // Unknown.
        if (this.m_ISPositionDict.ContainsKey(typeName))
          return this.m_ISPositionDict[typeName];
      }
      catch
      {
      }
      return InputSwitchPositions.Unknown;
    }

    protected void RunSetISPositionWf()
    {
      try
      {
        InputSwitchPositions posType = this.GetISPosTypeByName(this.SelectedISPosTypeName);
        // Names missing from the dictionary map to Unknown, as does an empty selection. Unknown
        // and any value at or below it are refused before a workflow is started.
        if ((int)posType <= (int)InputSwitchPositions.Unknown)
        {
          MessageBox.Show( string.Format("Specfied Electrometer Input Switch position '{0}' is not supported this time.", posType.ToString()));
          return;
        }
        // The buttons are disabled before the task starts so a second hardware workflow cannot be
        // started while one is running. OnWFTaskFinished enables them again.
        this.IsWFTaskIdle = false;
        OnPropertyChanged("IsWFTaskIdle");
        this.RunWfTask("SetISPosition", new UITaskWorkflow.UITaskDelegate(this.DoSetISPosition), new UITaskWorkflow.WfExitCallbackEx(this.OnDoSetISPositionWFExit));
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("Caught an unknown error: {0}", ex.Message));
        this.OnWFTaskFinished();
      }
    }
    private void SetISPosition_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // An empty name means nothing is selected, and it would otherwise map to Unknown.
      if (this.SelectedISPosTypeName == string.Empty)
      {
        MessageBox.Show("Please select a valid Electrometer Input Switch position.");
        return;
      }

      this.RunSetISPositionWf();
    }

    private void SetLightOn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        this.IsWFTaskIdle = false;
        OnPropertyChanged("IsWFTaskIdle");
        this.RunWfTask("SetISPosition", new UITaskWorkflow.UITaskDelegate(this.DoSetRefLightOn), new UITaskWorkflow.WfExitCallbackEx(this.OnDoSetRefLightOnOffWFExit));
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("Caught an unknown error: {0}", ex.Message));
        this.OnWFTaskFinished();
      }
    }

    private void SetLightOff_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        this.IsWFTaskIdle = false;
        OnPropertyChanged("IsWFTaskIdle");
        this.RunWfTask("SetISPosition", new UITaskWorkflow.UITaskDelegate(this.DoSetRefLightOff), new UITaskWorkflow.WfExitCallbackEx(this.OnDoSetRefLightOnOffWFExit));
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("Caught an unknown error: {0}", ex.Message));
        this.OnWFTaskFinished();
      }
    }

    private void SetLightIntensity_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        this.IsWFTaskIdle = false;
        OnPropertyChanged("IsWFTaskIdle");
        this.RunWfTask("SetISPosition", new UITaskWorkflow.UITaskDelegate(this.DoSetLightIntensity), new UITaskWorkflow.WfExitCallbackEx(this.OnDoSetLightIntensityWFExit));
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("Caught an unknown error: {0}", ex.Message));
        this.OnWFTaskFinished();
      }
    }

    protected bool OnCollectionClicked()
    {
      bool bResult = false;

      try
      {
        this.RunWfTask("ADCSample", new UITaskWorkflow.UITaskDelegate(this.DoAcquires), new UITaskWorkflow.WfExitCallbackEx(this.OnCollectionWFExit));
        bResult = true;
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(string.Format("Caught an unknown error: {0}", ex.Message));
        this.OnWFTaskFinished();
      }

      return bResult;
    }

    protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoAcquires()
    {

      Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

      try
      {
        this.DoAcquireDACData();
      }
      catch
      {
        result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return result;
    }
    protected void OnCollectionWFExit(UITaskWorkflow wf)
    {
      // The exit callback may run off the UI thread. Finishing is therefore queued on the
      // dispatcher, because it raises change notices for bound controls.
      System.Windows.Application.Current.Dispatcher.BeginInvoke(
        DispatcherPriority.Normal, new UICtrlBase.NoArgDelegate(OnCollectioFinished));
    }

    protected void OnCollectioFinished()
    {
      this.OnWFTaskFinished();
    }

    protected void DoAcquireDACData()
    {
      DAQClass daq = ScannerMgr.Instrument.DAQ;

      // Buffer size and binning are read once when collection starts. Changing them on Page1 takes
      // effect on the next start.
      daq.CalibBufferParams.BufferSize = SampleSize;
      daq.CalibBufferParams.DecimationRate = 0;
      DAQADCData data = new DAQADCData();
      // BinningRate is an exponent, not a factor. The default index 8 gives 1 << 8 = 256, and the
      // largest entry, 18, gives 262144.
      daq.CalibBufferParams.BinningFactor = 1 << BinningRate;
      // This loop runs on the workflow task until StartCollecting is cleared from the UI by the
      // Stop button or wizard_Cancel. Each pass takes one buffer and refreshes all twelve
      // displayed values.
      while (StartCollecting)
      {
        // When a net signal is requested in the RGPMT position, the offsets are calibrated first
        // if there are none or they are invalid. Otherwise the subtraction below would have
        // nothing current to subtract.
        if (this.AskingShowPMTSignal && this.CanShowNetPMTSignal)
        {
          if (this.ScannerMgr.Instrument.CurScanCalibParams == null ||
            this.ScannerMgr.Instrument.CurScanCalibParams.IsValid == false)
          {
            List<int> ADCChanModeList = new List<int>();
            this.ScannerMgr.Instrument.CalibrateADC(ADCChanModeList);
          }
        }
        daq.AcquireCalibration(data);

        // NeedToShowPMTSignal also requires CurScanCalibParams to be non-null. The offsets are
        // therefore only read when adcParams exists, and raw means are shown otherwise.
        ScanCalibParamsClass adcParams = this.ScannerMgr.Instrument.CurScanCalibParams;
        double currData = data.GreenLow.Mean;
        // Only the means are shifted by the calibrated offset. SD and binned SD are shown
        // unchanged, since a constant offset does not alter spread.
        if (this.NeedToShowPMTSignal)
        {
          currData -= adcParams.GreenLowOffset;
        }
        GreenLoMean = string.Format("{0:F2}", currData);
        currData = data.GreenLow.StdDev;
        GreenLoSD = string.Format("{0:F2}", currData);
        currData = data.GreenLow.BinnedStdDev;
        GreenLoBSD = string.Format("{0:F2}", currData);

        currData = data.GreenHigh.Mean;
        if (this.NeedToShowPMTSignal)
        {
          currData -= adcParams.GreenHighOffset;
        }
        GreenHiMean = string.Format("{0:F2}", currData);
        currData = data.GreenHigh.StdDev;
        GreenHiSD = string.Format("{0:F2}",currData);
        currData = data.GreenHigh.BinnedStdDev;
        GreenHiBSD = string.Format("{0:F2}", currData);

        currData = data.RedLow.Mean;
        if (this.NeedToShowPMTSignal)
        {
          currData -= adcParams.RedLowOffset;
        }
        RedLoMean = string.Format("{0:F2}", currData);
        currData = data.RedLow.StdDev;
        RedLoSD = string.Format("{0:F2}", currData);
        currData = data.RedLow.BinnedStdDev;
        RedLoBSD = string.Format("{0:F2}", currData);

        currData = data.RedHigh.Mean;
        if (this.NeedToShowPMTSignal)
        {
          currData -= adcParams.RedHighOffset;
        }
        RedHiMean = string.Format("{0:F2}", currData );
        currData = data.RedHigh.StdDev;
        RedHiSD = string.Format("{0:F2}", currData);
        currData = data.RedHigh.BinnedStdDev;
        RedHiBSD = string.Format("{0:F2}", currData);
      }
    }
    protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoSetISPosition()
    {

      Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

      try
      {
        InputSwitchPositions posType = this.GetISPosTypeByName(this.SelectedISPosTypeName);
        ScannerMgr.Instrument.DAQ.SetInputSwitch(posType);
        // For RGPMT, the PMT is enabled after the switch is set, and the code waits one second
        // before reading EnablePMT back.
        if (posType == InputSwitchPositions.RGPMT)
        {
          ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(PMTSwitchPositions.eEnabled);
          System.Threading.Thread.Sleep(1000);
          if (ScannerMgr.Instrument.DAQ.EnablePMT != (int)PMTSwitchPositions.eEnabled)
          {
            // The status is set from the workflow task. It reaches tbWfTaskStatus through the
            // OneWay binding and the property change notice.
            WfTaskStatus = "Waiting for PMT safety reset .";
            OnPropertyChanged("WfTaskStatus");
            // This retries the enable once a second up to 20 times, so the wait is about 21
            // seconds at most. A dot is added to the status text after each failed try. If it
            // still fails, the user is told and the task ends normally.
            for (int i = 0; i < 20; i++)
            {
              ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(PMTSwitchPositions.eEnabled);
              System.Threading.Thread.Sleep(1000);
              if (ScannerMgr.Instrument.DAQ.EnablePMT == (int)PMTSwitchPositions.eEnabled)
              {
                break;
              }
              WfTaskStatus += ".";
              OnPropertyChanged("WfTaskStatus");
            }
            if (ScannerMgr.Instrument.DAQ.EnablePMT != (int)PMTSwitchPositions.eEnabled)
            {
              MessageBox.Show("Waiting for PMT safety reset timed out, you can try to enable the PMT later.");
            }
          }
        }
      }
      catch
      {
        result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return result;
    }
    protected void OnDoSetISPositionWFExit(UITaskWorkflow wf)
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(
        DispatcherPriority.Normal, new UICtrlBase.NoArgDelegate(OnDoSetISPositionFinished));
    }

    protected void OnDoSetISPositionFinished()
    {
      this.OnWFTaskFinished();
    }

    protected void SetRefLightOnOff(bool setOn)
    {
      if (setOn)
      {
        // Intensity in 0..1 is scaled to the 16-bit range and truncated. For example, 0.5 * 65535
        // = 32767.5, which becomes 32767. The Off call passes the same value.
        ScannerMgr.Instrument.DAQ.SetReferenceLight(RefLightStates.On, (int)(this.NewLightIntensity * 65535));
      }
      else
      {
        ScannerMgr.Instrument.DAQ.SetReferenceLight(RefLightStates.Off, (int)(this.NewLightIntensity * 65535));
      }
    }
    protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoSetRefLightOn()
    {

      Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

      try
      {
        SetRefLightOnOff(true);
      }
      catch
      {
        result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return result;
    }
    protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoSetRefLightOff()
    {

      Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

      try
      {
        SetRefLightOnOff(false);
      }
      catch
      {
        result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return result;
    }
    protected void OnDoSetRefLightOnOffWFExit(UITaskWorkflow wf)
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(
        DispatcherPriority.Normal, new UICtrlBase.NoArgDelegate(OnDoSetRefLightOnOffFinished));
    }

    protected void OnDoSetRefLightOnOffFinished()
    {
      this.OnWFTaskFinished();
    }

    protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoSetLightIntensity()
    {

      Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

      try
      {
        // This uses the same 0..65535 scaling as SetRefLightOnOff, so 1.0 sends 65535 and 0 sends
        // 0.
        ScannerMgr.Instrument.DAQ.SetReferenceLightIntensity((int)(this.NewLightIntensity * 65535));
      }
      catch
      {
        result = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
        throw;
      }

      return result;
    }
    protected void OnDoSetLightIntensityWFExit(UITaskWorkflow wf)
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(
        DispatcherPriority.Normal, new UICtrlBase.NoArgDelegate(OnDoSetLightIntensityFinished));
    }

    protected void OnDoSetLightIntensityFinished()
    {
      this.OnWFTaskFinished();
    }

    /// <summary>
    /// This re-enables the buttons bound to IsWFTaskIdle and clears the status. It also refreshes
    /// the selection and net-signal checkbox, since the input switch may have changed during the
    /// task.
    /// </summary>
    protected void OnWFTaskFinished()
    {
      this.IsWFTaskIdle = true;
      OnPropertyChanged("IsWFTaskIdle");
      WfTaskStatus = string.Empty;
      OnPropertyChanged("WfTaskStatus");
      OnPropertyChanged("SelectedISPosTypeName");
      OnPropertyChanged("CanShowNetPMTSignal");
    }
  }
}
