/*
 * Runs a step-by-step WPF wizard that calibrates the red and the green PMT voltage against a laser
 * power the user types in, then calibrates the PMT reference light intensity and saves the results
 * to the instrument configuration. Two embedded CalibratePMTCtrl children do the per-channel
 * voltage work; their PropertyChanged events are copied into this control's notifying properties,
 * which wizard_Loaded binds to the step and report text boxes. Each page's Selected handler drives
 * the hardware: lasers to standby, PMT voltages to zero, ADC calibration, and the reference light
 * and input switch. The red step (Step3) must come before the green step (Step5), because the
 * green timeout is counted from the moment red finished, and Step6 uses the child results only
 * when both channels are calibrated. The LED calibration runs as a workflow task (DoCalibRefLED).
 * IsFlashModified then compares the new values with the stored ones, and UpdateFlashFile writes
 * and saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls;
using System.Threading;
using QuaneniaSoftware.Windows.Controls.Wizard;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using WizardInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.CalibWizard.General.Info;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// Implement interaction logic for PMTRefLightCalibCtrl.xaml
	/// </summary>
	public partial class PMTRefLightCalibCtrl : CalibWizardBase,INotifyPropertyChanged
	{
		/// <summary>
		/// Calibration flags. The red and green child-control events set the first two, and
		/// DoCalibRefLED sets the third. IsFlashModified reports nothing to save unless all three
		/// are true, and ResetWizard clears them.
		/// </summary>
		protected bool IsPMTVoltCalibratedRed { get; set; }
		protected bool IsPMTVoltCalibratedGrn { get; set; }
		protected bool IsRefLEDCalibrated { get; set; }

		/// <summary>
		/// The voltage stored in the channel before this run. Step3/Step5 fill it, the report page
		/// shows it, and it is refreshed from the channel after saving.
		/// </summary>
		protected double m_LastCalibratedVoltRed = 0.0;
		public double LastCalibratedVoltRed
		{
			get { return m_LastCalibratedVoltRed; }
			protected set
			{
				m_LastCalibratedVoltRed = value;
				OnPropertyChanged("LastCalibratedVoltRed");
			}
		}
		protected double m_LastCalibratedVoltGrn = 0.0;
		public double LastCalibratedVoltGrn
		{
			get { return m_LastCalibratedVoltGrn; }
			protected set
			{
				m_LastCalibratedVoltGrn = value;
				OnPropertyChanged("LastCalibratedVoltGrn");
			}
		}

		protected double m_NewCalibratedVoltRed = 0.0;
		/// <summary>
		/// Calibrated signal reported by each child control. UpdateFlashFile and IsFlashModified
		/// divide it by the entered power to get ActualFUPerNanoWt.
		/// </summary>
		public uint NewCalibratedPMTSignalRed { get; set; }
		public uint NewCalibratedPMTSignalGrn { get; set; }
		protected double m_multiplierFactorRed;  //0-1, PMT multiplier factor at current voltage
		protected double m_multiplierFactorGrn;  //0-1, PMT multiplier factor at current voltage

		/// <summary>
		/// DoCalibRefLED divides the measured LED signal by this factor. A value of 0 or less
		/// leaves the signal unnormalized.
		/// </summary>
		public double NewMultiplierFactorRed
		{
			get { return m_multiplierFactorRed; }
			set
			{
				m_multiplierFactorRed = value;
				OnPropertyChanged("NewMultiplierFactorRed");
			}
		}

		public double NewMultiplierFactorGrn
		{
			get { return m_multiplierFactorGrn; }
			set
			{
				m_multiplierFactorGrn = value;
				OnPropertyChanged("NewMultiplierFactorGrn");
			}
		}

		protected int m_RunningSignal = 0;

		protected double m_CurRefIntensity = 0.0;    //Ratio, 0-1
		protected double m_NewRefIntensity = 0.0;    //Ratio, 0-1

		/// <summary>
		/// Clamps to [0, 1] and rounds to 4 decimals, e.g. 1.3 becomes 1.0 and 0.123456 becomes
		/// 0.1235. The TwoWay binding on txNewRefIntenity sends typed values through this clamp.
		/// </summary>
		public double NewRefIntensity
		{
			get
			{
				return m_NewRefIntensity;
			}
			set
			{
				if (value > 1.0)
					value = 1.0;
				if (value < 0.0)
					value = 0.0;
				m_NewRefIntensity = Math.Round(value, 4);
				OnPropertyChanged("NewRefIntensity");
			}
		}
		/// <summary>
		/// Filled from the DAQ's stored intensity divided by 65535, and clamped and rounded like
		/// NewRefIntensity.
		/// </summary>
		public double CurRefIntensity
		{
			get
			{
				return m_CurRefIntensity;
			}
			set
			{
				if (value > 1.0)
					value = 1.0;
				if (value < 0.0)
					value = 0.0;
				m_CurRefIntensity = Math.Round(value, 4);
				OnPropertyChanged("CurRefIntensity");
			}
		}
		public double NewCalibratedVoltRed
		{
			get { return m_NewCalibratedVoltRed; }
			protected set
			{
				m_NewCalibratedVoltRed = value;
				OnPropertyChanged("NewCalibratedVoltRed");
			}
		}

		protected double m_NewCalibratedVoltGrn = 0.0;
		public double NewCalibratedVoltGrn
		{
			get { return m_NewCalibratedVoltGrn; }
			protected set
			{
				m_NewCalibratedVoltGrn = value;
				OnPropertyChanged("NewCalibratedVoltGrn");
			}
		}

		/// <summary>
		/// Reference light signal stored in the channel before this run. Step6 reads it and saving
		/// refreshes it.
		/// </summary>
		protected int m_LastCalibLEDSignalRed = 0;
		public int LastCalibLEDSignalRed
		{
			get { return m_LastCalibLEDSignalRed; }
			protected set
			{
				m_LastCalibLEDSignalRed = value;
				OnPropertyChanged("LastCalibLEDSignalRed");
			}
		}

		protected int m_LastCalibLEDSignalGrn = 0;
		public int LastCalibLEDSignalGrn
		{
			get { return m_LastCalibLEDSignalGrn; }
			protected set
			{
				m_LastCalibLEDSignalGrn = value;
				OnPropertyChanged("LastCalibLEDSignalGrn");
			}
		}

		/// <summary>
		/// LED signal measured by DoCalibRefLED after dividing by the multiplier factor. It becomes
		/// ReferenceLightSignal when saved.
		/// </summary>
		protected int m_NewCalibLEDSignalRed = 0;
		public int NewCalibLEDSignalRed
		{
			get { return m_NewCalibLEDSignalRed; }
			protected set
			{
				m_NewCalibLEDSignalRed = value;
				OnPropertyChanged("NewCalibLEDSignalRed");
			}
		}

		protected int m_NewCalibLEDSignalGrn = 0;
		public int NewCalibLEDSignalGrn
		{
			get { return m_NewCalibLEDSignalGrn; }
			protected set
			{
				m_NewCalibLEDSignalGrn = value;
				OnPropertyChanged("NewCalibLEDSignalGrn");
			}
		}

		/// <summary>
		/// Shared by both power boxes. The green box overwrites the red value, so from Step4 on
		/// this holds the green power.
		/// </summary>
		protected double m_InputPower = 0.0;
		public double InputPower
		{
			get { return m_InputPower; }
			set
			{
				m_InputPower = value;
				OnPropertyChanged("InputPower");
			}
		}

		/// <summary>
		/// Red power kept apart from InputPower and used as the red divisor. Only a successful
		/// parse in the red box updates it, so clearing that box in ResetWizard leaves it
		/// unchanged.
		/// </summary>
		private double m_InputPowerRed = 0.0;

		protected bool m_IsPowerAutoReadingEnabled = false;
		public bool IsPowerAutoReadingEnabled
		{
			get { return m_IsPowerAutoReadingEnabled; }
			set
			{
				m_IsPowerAutoReadingEnabled = value;
				OnPropertyChanged("IsPowerAutoReadingEnabled");
			}
		}
		/// <summary>
		/// Bound to lbStatusInfo. It mirrors the params object's CalibStatusInfo and is set to the
		/// success text when the LED calibration completes.
		/// </summary>
		protected string m_CalibLEDStatusInfo = string.Empty;
		public string CalibLEDStatusInfo
		{
			get { return m_CalibLEDStatusInfo; }
			protected set
			{
				m_CalibLEDStatusInfo = value;
				OnPropertyChanged("CalibLEDStatusInfo");
			}
		}

		/// <summary>
		/// Bound to the progress bar. It is copied from the params object's CalibProgress.
		/// </summary>
		protected uint m_RefLightCalibProgress = 0;
		public uint RefLightCalibProgress
		{
			get { return m_RefLightCalibProgress; }
			protected set
			{
				m_RefLightCalibProgress = value;
				OnPropertyChanged("RefLightCalibProgress");
			}
		}

		/// <summary>
		/// Created on the first LED calibration click and reused afterwards. Each click subscribes
		/// to it, and OnCalibRefLEDTaskFinished unsubscribes.
		/// </summary>
		private PMTRefLightCalibParamsClass m_RefLightCalibParams = null;
		/// <summary>
		/// Created lazily and unsignaled in DoCalibRefLED, then handed to the instrument
		/// calibration call.
		/// </summary>
		protected ManualResetEvent m_StopRunRequestEvt = null;

		/// <summary>
		/// The camera control is built in the constructor. The two PMT controls stay null until
		/// their frames' Initialized handlers run, and the Step3/Step5 handlers dereference them.
		/// </summary>
		private CameraPositionCtrl CameraPosCtrl { get; set; }
		private CalibratePMTCtrl CalibPMTCtrlRed { get; set; }
		private CalibratePMTCtrl CalibPMTCtrlGrn { get; set; }
		/// <summary>
		/// MaxValue until the red PMT reports calibrated. Step5 counts the green timeout from this
		/// time.
		/// </summary>
		private DateTime m_RedPMTCalibEndTime = DateTime.MaxValue;

		/// <summary>
		/// Builds the camera control, points the analysis script at its path and initialises the
		/// XAML. It starts with the new-session box checked and the info page buttons enabled.
		/// </summary>
		public PMTRefLightCalibCtrl(ScannerMgrClass scannerMgr)
			: base(scannerMgr)
		{
			CameraPosCtrl = new CameraPositionCtrl(scannerMgr);
			CalibPMTCtrlRed = null;
			CalibPMTCtrlGrn = null;

			CurScriptFilePath = ScriptFilesRootPath + "\\CheckOut\\CO5-PMT\\A2_RefLightCalib_SaveResult.cs";

			InitializeComponent();

			// The wizard field is created by InitializeComponent, so this and the next lines must
			// come after it.
			WizardCtrl = wizard;
			cbNewSession.IsChecked = true;

			EnablePageButtons(InfoPage, true);
		}

		/// <summary>
		/// Clears the frame first so a repeated Initialized never hosts the camera control twice.
		/// </summary>
		private void OnCameraPosCtrlFrame_Initialized(object sender, EventArgs e)
		{
			CameraPosCtrlFrame.Children.Clear();
			if (CameraPosCtrl != null)
			{
				CameraPosCtrlFrame.Children.Add(CameraPosCtrl);
				CameraPosCtrl.PropertyChanged += new PropertyChangedEventHandler(OnCameraPosCtrlPropertyChanged);
			}
		}

		private void OnCameraPosCtrlFrame_Loaded(object sender, RoutedEventArgs e)
		{
		}

		public void OnCameraPosCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
		{
		}

		#region RefLight LED calibration functions

		/// <summary>
		/// Creates a new red PMT control each time the frame initialises and subscribes to its
		/// notifications.
		/// </summary>
		private void OnCalibRedPMTCtrlFrame_Initialized(object sender, EventArgs e)
		{
			CalibRedPMTCtrlFrame.Children.Clear();
			CalibPMTCtrlRed = new CalibratePMTCtrl(ScannerMgr);
			CalibRedPMTCtrlFrame.Children.Add(CalibPMTCtrlRed);
			CalibPMTCtrlRed.PropertyChanged += new PropertyChangedEventHandler(OnCalibRedPMTCtrlPropertyChanged);
		}

		private void OnCalibRedPMTCtrlFrame_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Ignores events from any control other than the current red one. It copies each named
		/// value, and on a calibration change it refreshes Step3's Next button and stamps the end
		/// time used for the green timeout.
		/// </summary>
		public void OnCalibRedPMTCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
		{
			if (sender != CalibPMTCtrlRed)
				return;

			if (data.PropertyName == "IsPMTVoltCalibrated")
			{
				IsPMTVoltCalibratedRed = CalibPMTCtrlRed.IsPMTVoltCalibrated;
				OnPMTVoltCalibrated(true);
				if (IsPMTVoltCalibratedRed)
				{
					// Save end time
					m_RedPMTCalibEndTime = DateTime.Now;
				}
			}

			else if (data.PropertyName == "NewCalibratedSignal")
			{
				NewCalibratedPMTSignalRed = CalibPMTCtrlRed.NewCalibratedSignal;
			}

			else if (data.PropertyName == "NewMultiplierFactor")
			{
				NewMultiplierFactorRed = CalibPMTCtrlRed.NewMultiplierFactor;
			}

			else if (data.PropertyName == "NewCalibratedVolt")
			{
				NewCalibratedVoltRed = CalibPMTCtrlRed.NewCalibratedVolt;
			}
		}

		private void OnCalibGrnPMTCtrlFrame_Initialized(object sender, EventArgs e)
		{
			CalibGrnPMTCtrlFrame.Children.Clear();
			CalibPMTCtrlGrn = new CalibratePMTCtrl(ScannerMgr);
			CalibGrnPMTCtrlFrame.Children.Add(CalibPMTCtrlGrn);
			CalibPMTCtrlGrn.PropertyChanged += new PropertyChangedEventHandler(OnCalibGrnPMTCtrlPropertyChanged);
		}

		private void OnCalibGrnPMTCtrlFrame_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Marshals to the UI thread synchronously, does nothing until loaded, then disables
		/// Step5's Next while the green control reports a timeout.
		/// </summary>
		public void OnCalibGreenPMTTimedOut()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.Invoke(new NoArgDelegate(OnCalibGreenPMTTimedOut));
				return;
			}

			if (!IsLoaded)
				return;

			Step5Page.NextButtonEnabled = !CalibPMTCtrlGrn.IsTimedoutForCalibPMT;
		}

		/// <summary>
		/// Re-enters itself on the UI thread through Invoke. The flag picks Step3 (red) or Step5
		/// (green), and Next is enabled whenever that control has not timed out, whatever the
		/// calibrated value is.
		/// </summary>
		public void OnPMTVoltCalibrated(bool bRed)
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.Invoke(new OneArgDelegate(OnPMTVoltCalibrated), bRed);
				return;
			}

			if (!IsLoaded)
				return;

			if (bRed)
			{
				Step3Page.NextButtonEnabled = !CalibPMTCtrlRed.IsTimedoutForCalibPMT;
			}
			else
			{
				Step5Page.NextButtonEnabled = !CalibPMTCtrlGrn.IsTimedoutForCalibPMT;
			}
		}

		/// <summary>
		/// Same mapping as the red handler, except that it records no end time and it also reacts
		/// to the green control's timeout notification.
		/// </summary>
		public void OnCalibGrnPMTCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
		{
			if (sender != CalibPMTCtrlGrn)
				return;

			if (data.PropertyName == "IsPMTVoltCalibrated")
			{
				IsPMTVoltCalibratedGrn = CalibPMTCtrlGrn.IsPMTVoltCalibrated;
				OnPMTVoltCalibrated(false);
			}

			else if (data.PropertyName == "NewCalibratedSignal")
			{
				NewCalibratedPMTSignalGrn = CalibPMTCtrlGrn.NewCalibratedSignal;
			}

			else if (data.PropertyName == "NewMultiplierFactor")
			{
				NewMultiplierFactorGrn = CalibPMTCtrlGrn.NewMultiplierFactor;
			}

			else if (data.PropertyName == "NewCalibratedVolt")
			{
				NewCalibratedVoltGrn = CalibPMTCtrlGrn.NewCalibratedVolt;
			}

			else if (data.PropertyName == "CalibPMTTimedout")
			{
				OnCalibGreenPMTTimedOut();
			}
		}

		/// <summary>
		/// Copies status text and progress from the LED calibration params into the bound
		/// properties, and ignores these events while the params object is null.
		/// </summary>
		public void OnCalibRefLightPropertyChanged(object sender, PropertyChangedEventArgs data)
		{
			if (data.PropertyName == "CalibStatusInfo")
			{
				if (m_RefLightCalibParams != null)
				{
					CalibLEDStatusInfo = m_RefLightCalibParams.CalibStatusInfo;
				}
			}

			else if (data.PropertyName == "CalibProgress")
			{
				if (m_RefLightCalibParams != null)
				{
					RefLightCalibProgress = m_RefLightCalibParams.CalibProgress;
				}
			}
		}

		/// <summary>
		/// Lets the base enable the new page's buttons, then hides Back on Step2 to Step6 so the
		/// hardware steps cannot be left backwards.
		/// </summary>
		protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
		{
			EnablePageButtons(e.NewSelectedPage, true);

			if (e.NewSelectedPage == Step2Page || e.NewSelectedPage == Step3Page || e.NewSelectedPage == Step4Page ||
				e.NewSelectedPage == Step5Page || e.NewSelectedPage == Step6Page)
			{
				e.NewSelectedPage.BackButtonVisible = false;
				e.NewSelectedPage.BackButtonEnabled = false;
			}
		}

		private void InfoPage_Initialized(object sender, EventArgs e)
		{
		}

		private void wizard_Initialized(object sender, EventArgs e)
		{
		}

		private void ReportPage_Initialized(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clears the analysis selection and jumps to ReportPage, whose handler words the message
		/// with IsCanceled and zeroes both PMT voltages.
		/// </summary>
		private void wizard_Cancel(object sender, RoutedEventArgs e)
		{
			AnalogChannelClass.SelectedForAnalysis = null;
			wizard.GoToPage(ReportPage);
		}

		/// <summary>
		/// Returns to InfoPage. ResetWizard runs later only when Step2 or Step4 is entered straight
		/// from InfoPage.
		/// </summary>
		private void wizard_Finish(object sender, RoutedEventArgs e)
		{
			AnalogChannelClass.SelectedForAnalysis = null;
			wizard.GoToPage(InfoPage);
		}

		/// <summary>
		/// Sets up the calibration buffer (128K samples, no decimation, binning 256) before one
		/// acquisition into a fresh data row. The click handler uses its per-channel means.
		/// </summary>
		protected Agilent.MicroArrayScanner.SubSysLib.DAQADCData DoAcquireDACData()
		{
			DAQClass theDaq = ScannerMgr.Instrument.DAQ;

			theDaq.CalibBufferParams.BufferSize = 131072; // 128*1024
			theDaq.CalibBufferParams.DecimationRate = 0;
			theDaq.CalibBufferParams.BinningFactor = 256;

			SubSysLib.DAQADCData dataRow = new SubSysLib.DAQADCData();
			theDaq.AcquireCalibration(dataRow);
			return dataRow;
		}

		/// <summary>
		/// The workflow exit may arrive off the UI thread, so finishing is queued to the dispatcher
		/// asynchronously.
		/// </summary>
		protected void OnCalibRefLEDTaskWFExit(UITaskWorkflow wf)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
			                                           new NoArgDelegate(OnCalibRefLEDTaskFinished));
		}

		/// <summary>
		/// Removing a new delegate works because delegates compare equal on target and method. Next
		/// on Step6 stays disabled after a failure or abort, because the flag is left false.
		/// </summary>
		protected void OnCalibRefLEDTaskFinished()
		{
			m_RefLightCalibParams.PropertyChanged -= new PropertyChangedEventHandler(OnCalibRefLightPropertyChanged);
			Step6Page.NextButtonEnabled = IsRefLEDCalibrated;
		}

		#endregion RefLight LED calibration functions

		/// <summary>
		/// Binds the step and report boxes to this control. Because Source is this object, each
		/// OnPropertyChanged call updates them, and a repeated Loaded replaces the earlier
		/// bindings.
		/// </summary>
		private void wizard_Loaded(object sender, RoutedEventArgs e)
		{
			Binding binding = null;

			// Step6Page
			binding = new Binding("LastCalibLEDSignalRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txLastCalibLEDSignalRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("LastCalibLEDSignalGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txLastCalibLEDSignalGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibLEDSignalRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txNewCalibLEDSignalRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibLEDSignalGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txNewCalibLEDSignalGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("CalibLEDStatusInfo");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			lbStatusInfo.SetBinding(Label.ContentProperty, binding);

			binding = new Binding("NewRefIntensity");
			binding.Source = this;
			binding.Mode = BindingMode.TwoWay;
			txNewRefIntenity.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("CurRefIntensity");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txCurRefIntenity.SetBinding(TextBox.TextProperty, binding);

			// Step7Page
			binding = new Binding("LastCalibratedVoltRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptLastCalibPMTVoltRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("LastCalibratedVoltGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptLastCalibPMTVoltGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibratedVoltRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptNewCalibPMTVoltRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibratedVoltGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptNewCalibPMTVoltGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("LastCalibLEDSignalRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptLastCalibLEDSignalRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("LastCalibLEDSignalGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptLastCalibLEDSignalGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibLEDSignalRed");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptNewCalibLEDSignalRed.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("NewCalibLEDSignalGrn");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			txRptNewCalibLEDSignalGrn.SetBinding(TextBox.TextProperty, binding);

			binding = new Binding("RefLightCalibProgress");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			pgbProgress.SetBinding(ProgressBar.ValueProperty, binding);
		}

		/// <summary>
		/// Zeros the results and disables Next on steps 1, 3, 5 and 6. Clearing the power boxes
		/// fires their TextChanged handlers, which see empty text, set InputPower to 0 and disable
		/// the current page's Next.
		/// </summary>
		private void ResetWizard()
		{
			LastCalibratedVoltRed = 0.0;
			LastCalibratedVoltGrn = 0.0;
			NewCalibratedVoltRed = 0.0;
			NewCalibratedVoltGrn = 0.0;
			NewCalibratedPMTSignalRed = 0;
			NewCalibratedPMTSignalGrn = 0;
			LastCalibLEDSignalRed = 0;
			LastCalibLEDSignalGrn = 0;
			NewCalibLEDSignalRed = 0;
			NewCalibLEDSignalGrn = 0;
			InputPower = 0.0;
			IsPowerAutoReadingEnabled = false;
			CalibLEDStatusInfo = string.Empty;

			txInputPowerRed.Text = "";
			txInputPowerGrn.Text = "";

			//Page1
			Step1Page.NextButtonEnabled = false;

			//Page3
			IsPMTVoltCalibratedRed = false;
			IsPMTVoltCalibratedGrn = false;
			IsRefLEDCalibrated = false;
			Step3Page.NextButtonEnabled = false;

			Step5Page.NextButtonEnabled = false;
			Step6Page.NextButtonEnabled = false;
		}

		/// <summary>
		/// Puts both lasers in standby and both PMTs at 0 V. Any failure, including a null from an
		/// as cast, is swallowed so the page still shows.
		/// </summary>
		private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			try
			{
				(ScannerMgr.Instrument.RedLaser as Lasers).Standby();
				(ScannerMgr.Instrument.GreenLaser as Lasers).Standby();

				AnalogChannelClass.SelectedForAnalysis = null;

				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).SetPMTVoltage(0);
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).SetPMTVoltage(0);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Entering from InfoPage resets the wizard, and coming from Step3 zeroes the red PMT if
		/// PMTs are enabled. It then calibrates the ADC with an empty order list, turns the
		/// reference light on and routes input to the reference, ignoring errors.
		/// </summary>
		private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			if (e.OldSelectedPage == InfoPage)
			{
				ResetWizard();
			}
			else if (e.OldSelectedPage == Step3Page)
			{
				if (ScannerMgr.Instrument.DAQ.IsPMTEnabled)
				{
					(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).SetPMTVoltage(0);
				}
			}

			// Next requires a power of 8 to 12 inclusive, e.g. 12.0 enables it and 12.01 does not.
			Step2Page.NextButtonEnabled = (InputPower >= 8.0 && InputPower <= 12.0);

			try
			{
				List<int> calOrder = new List<int>();
				ScannerMgr.Instrument.CalibrateADC(calOrder);
				ScannerMgr.Instrument.DAQ.SetReferenceLight(DAQ.RefLightStates.RLSLightOn);
				ScannerMgr.Instrument.DAQ.SetInputSwitch(DAQ.InputSwitchPositions.ISPReference);
			}
			catch (System.Exception ex)
			{
			}
		}

		/// <summary>
		/// Red and green input boxes both write the shared InputPower; the red power is also kept
		/// separately for the red division. An empty box silently resets it to 0, while unparsable text
		/// shows the parse error. Either way, Next is disabled.
		/// </summary>
		private void txInputPowerRed_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				InputPower = double.Parse(txInputPowerRed.Text);
				m_InputPowerRed = InputPower;
				Step2Page.NextButtonEnabled = (InputPower >= 8.0 && InputPower <= 12.0);
			}
			catch (System.Exception ex)
			{
				if (txInputPowerRed.Text != "")
				{
					MessageBox.Show(ex.Message);
				}
				else
					InputPower = 0.0;

				// Disables whichever page is current, not only Step2. That includes the page
				// showing when ResetWizard clears this box.
				wizard.SelectedPage.NextButtonEnabled = false;
			}
		}

		/// <summary>
		/// Writes only InputPower, so the red value is overwritten there while m_InputPowerRed
		/// keeps it. The range check drives Step4's Next.
		/// </summary>
		private void txInputPowerGrn_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				InputPower = double.Parse(txInputPowerGrn.Text);
				Step4Page.NextButtonEnabled = (InputPower >= 8.0 && InputPower <= 12.0);
			}
			catch (System.Exception ex)
			{
				if (txInputPowerGrn.Text != "")
				{
					MessageBox.Show(ex.Message);
				}
				else
					InputPower = 0.0;

				wizard.SelectedPage.NextButtonEnabled = false;
			}
		}

		private void Step3Page_Initialized(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Records the stored red voltage and starts the red control with the red power and -1 as
		/// its timeout limit.
		/// </summary>
		private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			LastCalibratedVoltRed = (ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastCalibratedVoltage;
			Step3Page.NextButtonEnabled = false;				// Disable til signal reaches considerable level
			CalibPMTCtrlRed.ResetCtrl(DAQClass.AnalogChannel.Red, InputPower, -1);
		}

		private void Step3Page_Unselected(object sender, WizardSelectedPageChangeEventArgs e)
		{
		}

		/// <summary>
		/// Green counterpart of Step2: reset when entered from InfoPage, zero the green PMT when
		/// returning from Step5, then ADC calibration and reference light setup.
		/// </summary>
		private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			if (e.OldSelectedPage == InfoPage)
			{
				ResetWizard();
			}
			else if (e.OldSelectedPage == Step5Page)
			{
				if (ScannerMgr.Instrument.DAQ.IsPMTEnabled)
				{
					(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).SetPMTVoltage(0);
				}
			}

			Step4Page.NextButtonEnabled = (InputPower >= 8.0 && InputPower <= 12.0);

			try
			{
				List<int> calOrder = new List<int>();
				ScannerMgr.Instrument.CalibrateADC(calOrder);
				ScannerMgr.Instrument.DAQ.SetReferenceLight(DAQ.RefLightStates.RLSLightOn);
				ScannerMgr.Instrument.DAQ.SetInputSwitch(DAQ.InputSwitchPositions.ISPReference);
			}
			catch (System.Exception ex)
			{
			}
		}

		private void Step5Page_Initialized(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The green control gets 15 minus the whole minutes since red finished, e.g. 6.8 minutes
		/// elapsed truncates to 6 and gives 9. From 15 minutes on, an error shows and 0 is passed,
		/// and without a red calibration -1 is passed.
		/// </summary>
		private void Step5Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			LastCalibratedVoltGrn = (ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastCalibratedVoltage;
			int nTimedoutLimit = -1;
			if (IsPMTVoltCalibratedRed)
			{
				TimeSpan span = (DateTime.Now - m_RedPMTCalibEndTime);
				nTimedoutLimit = 15 - (int)(span.TotalMinutes);
				if (nTimedoutLimit <= 0)
				{
					string msg = "Timed out for Green PMT calibration, please cancel the current task and start over the wizard again.";
					ShowMessageBox(MsgBoxType.MsgBoxErr, msg);
					nTimedoutLimit = 0;
				}
			}
			Step5Page.NextButtonEnabled = false;				// Disable til signal reaches considerable level
			CalibPMTCtrlGrn.ResetCtrl(DAQClass.AnalogChannel.Green, InputPower, nTimedoutLimit);
		}

		/// <summary>
		/// Both child controls are exited here, so the red control keeps running until Step5 is
		/// left.
		/// </summary>
		private void Step5Page_Unselected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			CalibPMTCtrlRed.ExitCtrl();
			CalibPMTCtrlGrn.ExitCtrl();
		}

		/// <summary>
		/// With both channels calibrated, it snapshots the stored LED signals and re-reads the
		/// final values from both children. Only arriving from Step5 reloads the current intensity
		/// and clears the new intensity and the LED flag, so other arrivals keep an earlier LED
		/// result.
		/// </summary>
		private void Step6Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			if (IsPMTVoltCalibratedRed && IsPMTVoltCalibratedGrn)
			{
				LastCalibLEDSignalRed = (int)(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ReferenceLightSignal;
				LastCalibLEDSignalGrn = (int)(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ReferenceLightSignal;
				NewCalibratedVoltRed = CalibPMTCtrlRed.NewCalibratedVolt;
				NewCalibratedVoltGrn = CalibPMTCtrlGrn.NewCalibratedVolt;
				NewCalibratedPMTSignalRed = CalibPMTCtrlRed.NewCalibratedSignal;
				NewCalibratedPMTSignalGrn = CalibPMTCtrlGrn.NewCalibratedSignal;
				NewMultiplierFactorRed = CalibPMTCtrlRed.NewMultiplierFactor;
				NewMultiplierFactorGrn = CalibPMTCtrlGrn.NewMultiplierFactor;
			}

			if (e.OldSelectedPage == Step5Page)
			{
				// For example, a stored 32768 gives 0.500008, which the setter rounds to 0.5.
				CurRefIntensity = (ScannerMgr.Instrument.DAQ.ReferenceLightIntensity / 65535.0);	// Get from Flash file
				NewRefIntensity = 0.0;
				IsRefLEDCalibrated = false;

				Step6Page.NextButtonEnabled = false;
			}
		}

		/// <summary>
		/// Save is offered only when something differs from storage, and analysis waits until
		/// saving succeeds.
		/// </summary>
		private void Step7Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			btSaveCalibResults.IsEnabled = IsFlashModified();
			btSaveAnalysis.IsEnabled = false;
		}

		/// <summary>
		/// Zeroes both PMT voltages whether canceled or completed, swallowing hardware errors.
		/// </summary>
		private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			txReportMsg.Text = string.Format("PMT reference light calibration {0}.", IsCanceled ? "canceled" : "completed");

			try
			{
				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).SetPMTVoltage(0);
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).SetPMTVoltage(0);
			}
			catch
			{
			}
		}

		/// <summary>
		/// When connected, it first checks that no outside light reaches the PMTs. A high-gain mean
		/// above its offset by more than 100 on either channel aborts, e.g. mean 1250 with offset
		/// 1100 gives 150. It then switches the PMTs on at the new voltages. When disconnected, it
		/// goes straight to the task.
		/// </summary>
		private void OnCalibRefLEDClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (ScannerMgr.Instrument.IsConnected == true)
				{
					SubSysLib.DAQADCData dataRow = this.DoAcquireDACData();
					if (((int)(dataRow.RedHigh.Mean) - ScannerMgr.Instrument.CurScanCalibParams.RedHighOffset) > 100 ||
						((int)(dataRow.GreenHigh.Mean) - ScannerMgr.Instrument.CurScanCalibParams.GreenHighOffset) > 100)
					{
						MessageBox.Show("Light source detected, please make sure it is turned off.");
						return;
					}

					if (ScannerMgr.Instrument.DAQ.EnablePMT != (int)(DAQ.PMTSwitchPositions.PMTSwitchOn))
					{
						ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(DAQ.PMTSwitchPositions.PMTSwitchOn);
					}
					(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).SetPMTVoltage(NewCalibratedVoltRed);
					(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).SetPMTVoltage(NewCalibratedVoltGrn);

					double redVolt = (ScannerMgr.Instrument.RedChannel as AnalogChannelClass).PMTVoltage;
					double grnVolt = (ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).PMTVoltage;
				}
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("PMT reference light calibration failed: \r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
				return;
			}

			try
			{
				// The subscription added here is removed in OnCalibRefLEDTaskFinished, so each
				// completed run leaves no extra handler.
				if (m_RefLightCalibParams == null)
					m_RefLightCalibParams = new PMTRefLightCalibParamsClass(2, 20, ""); //Dark, Bright
				m_RefLightCalibParams.PropertyChanged += new PropertyChangedEventHandler(OnCalibRefLightPropertyChanged);
				// Runs DoCalibRefLED as a named workflow task, with OnCalibRefLEDTaskWFExit as its
				// exit callback.
				this.RunWfTask("WizardCalibRefLED", DoCalibRefLED, OnCalibRefLEDTaskWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("PMT reference light calibration failed:\r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
			}
		}

		/// <summary>
		/// Without a connection it marks the LED calibrated and returns Success without measuring.
		/// A user abort also returns Success but leaves the flag false. Any other failed status is
		/// thrown and turned into WorkflowFailed with an error box.
		/// </summary>
		protected WorkflowResult.ResultCodes DoCalibRefLED()
		{
			WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
			if (ScannerMgr.Instrument.IsConnected == false)
			{
				IsRefLEDCalibrated = true;
				OnPropertyChanged("IsRefLEDCalibrated");
				return result;
			}

			try
			{
				List<int> calOrder = new List<int>();
				if (m_StopRunRequestEvt == null)
				{
					m_StopRunRequestEvt = new ManualResetEvent(false);
				}
				ActivityResult.ResultCodes status = ScannerMgr.Instrument.CalibPMTRefLightIntensitySetPt(calOrder, m_RefLightCalibParams, m_StopRunRequestEvt);
				if (status == ActivityResult.ResultCodes.Success)
				{
					// Passes through the clamping setter, so the set point is kept within [0, 1]
					// at 4 decimals.
					NewRefIntensity = m_RefLightCalibParams.SelectedIntensitySetPt;
					ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(DAQ.PMTSwitchPositions.PMTSwitchOn);
					(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).SetPMTVoltage(NewCalibratedVoltRed);
					(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).SetPMTVoltage(NewCalibratedVoltGrn);

					// Scales the ratio to the DAQ's integer range with truncation, e.g. 0.4321 ×
					// 65535 = 28317.67 becomes 28317.
					int intValue = (int)(NewRefIntensity * 65535);
					ScannerMgr.Instrument.DAQ.SetReferenceLight(DAQ.RefLightStates.RLSLightOn, intValue);
					// Blocks the workflow thread for 2 seconds between setting the light and
					// acquiring the measurement.
					Thread.Sleep(2000);

					SubSysLib.DAQADCData dmgData = new SubSysLib.DAQADCData();
					ScannerMgr.Instrument.DAQ.AcquireCalibration(dmgData);
					// GetNetPMTSignal resets this flag on every call, so after the green call it
					// reports the green channel's state, and both log lines below print that
					// value.
					bool bSaturated = false;
					NewCalibLEDSignalRed = (int)GetNetPMTSignal(dmgData, DAQClass.AnalogChannel.Red, ref bSaturated);
					NewCalibLEDSignalGrn = (int)GetNetPMTSignal(dmgData, DAQClass.AnalogChannel.Green, ref bSaturated);

					Logger.Instance.Log((int)WizardInfo.RefLightSetAndMeasured,
						ScannerMgr.Instrument.DAQ.ReferenceLight.ToString(), DAQClass.AnalogChannel.Red, 
						NewCalibLEDSignalRed, bSaturated ? " [High gain channel saturated]" : "");

					Logger.Instance.Log((int)WizardInfo.RefLightSetAndMeasured,
						ScannerMgr.Instrument.DAQ.ReferenceLight.ToString(), DAQClass.AnalogChannel.Green, 
						NewCalibLEDSignalGrn, bSaturated ? " [High gain channel saturated]" : "");

					// Example: a raw 12000 with factor 0.6 becomes 20000.
					if (NewMultiplierFactorRed > 0.0)	//Convert actual PMT Photon to normalized
						NewCalibLEDSignalRed = (int)(NewCalibLEDSignalRed / NewMultiplierFactorRed);

					if (NewMultiplierFactorGrn > 0.0)	//Convert actual PMT Photon to normalized
						NewCalibLEDSignalGrn = (int)(NewCalibLEDSignalGrn / NewMultiplierFactorGrn);

					// Switches the light on again through the overload without an intensity, as
					// the Step2 and Step4 handlers do.
					ScannerMgr.Instrument.DAQ.SetReferenceLight(DAQ.RefLightStates.RLSLightOn);

					IsRefLEDCalibrated = true;
					CalibLEDStatusInfo = "PMT Reference light calibrated!";
					OnPropertyChanged("IsRefLEDCalibrated");
				}
				else if (status != ActivityResult.ResultCodes.UserAbort)
				{
					throw new ScannerException("Calibrate PMT RefLight Intensity SetPt Failure: " + status.ToString());
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.LogException(ex.Message);
				result = WorkflowResult.ResultCodes.WorkflowFailed;
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Task 'DoCalibRefLED' failed.\r\n\r\n{0}", ex.Message));
			}
			return result;
		}

		/// <summary>
		/// Returns the high-gain mean minus its offset. When high gain is saturated it returns the
		/// low-gain mean minus its offset, scaled by the gain ratio, e.g. (5100 − 100) × 16 =
		/// 80000. Any other channel value returns 0 and leaves the flag false.
		/// </summary>
		private double GetNetPMTSignal(SubSysLib.DAQADCData data, DAQClass.AnalogChannel acType, ref bool saturated)
		{
			double value = 0;
			saturated = false;
			SubSysLib.ScanCalibParamsClass calibParams = ScannerMgr.Instrument.CurScanCalibParams;
			if (acType == DAQClass.AnalogChannel.Red)
			{
				if (!data.RedHigh.IsSaturated)	//20bit Saturated=1048575
				{
					value = data.RedHigh.Mean - calibParams.RedHighOffset;
				}
				else
				{
					saturated = true;
					value = (data.RedLow.Mean - calibParams.RedLowOffset) * calibParams.RedGainRatio;
				}
			}
			else if (acType == DAQClass.AnalogChannel.Green)
			{
				if (!data.GreenHigh.IsSaturated)	//20bit Saturated=1048575
				{
					value = data.GreenHigh.Mean - calibParams.GreenHighOffset;
				}
				else
				{
					saturated = true;
					value = (data.GreenLow.Mean - calibParams.GreenLowOffset) * calibParams.GreenGainRatio;
				}
			}
			return value;
		}

		/// <summary>
		/// Writes everything, then re-reads the stored values into the Last and current properties
		/// so the report shows what was saved. Only after that is analysis enabled.
		/// </summary>
		private void OnSaveCalibResultsClick(object sender, RoutedEventArgs e)
		{
			try
			{
				UpdateFlashFile();

				LastCalibratedVoltRed = (ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastGoodVoltage;
				LastCalibratedVoltGrn = (ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastGoodVoltage;

				LastCalibLEDSignalRed = (int)(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ReferenceLightSignal;
				LastCalibLEDSignalGrn = (int)(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ReferenceLightSignal;

				CurRefIntensity = ScannerMgr.Instrument.DAQ.ReferenceLightIntensity/65535.0;

				btSaveAnalysis.IsEnabled = true;
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Save results to flash failed.\r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
			}
		}

		/// <summary>
		/// Stores only the new intensity (truncated to an integer) in the DAQ and saves the
		/// configuration, leaving the PMT values unchanged.
		/// </summary>
		private void OnSetRefIntensityClick(object sender, RoutedEventArgs e)
		{
			try
			{
				ScannerMgr.Instrument.DAQ.ReferenceLightIntensity = (int)(NewRefIntensity * 65535);
				ScannerMgr.Instrument.DAQ.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
				ScannerMgr.ConfigMgr.SaveInstrumentConfig();
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Save results to flash failed.\r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
			}
		}

		/// <summary>
		/// Reports false until both PMTs and the LED are calibrated. Otherwise it returns true on
		/// the first stored value that differs, computing ActualFUPerNanoWt and the intensity
		/// exactly as UpdateFlashFile writes them.
		/// </summary>
		protected override bool IsFlashModified()
		{
			if (!IsPMTVoltCalibratedRed || !IsPMTVoltCalibratedGrn || !IsRefLEDCalibrated)
				return false;

			if ((ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastCalibratedVoltage != NewCalibratedVoltRed ||
				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastGoodVoltage != NewCalibratedVoltRed ||
				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ReferenceLightSignal != NewCalibLEDSignalRed ||
				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ActualFUPerNanoWt != (uint)(NewCalibratedPMTSignalRed/m_InputPowerRed) ||
				(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).PMTMultiplierFactor != NewMultiplierFactorRed)
				return true;

			if ((ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastCalibratedVoltage != NewCalibratedVoltGrn ||
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastGoodVoltage != NewCalibratedVoltGrn ||
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ReferenceLightSignal != NewCalibLEDSignalGrn ||
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ActualFUPerNanoWt != (uint)(NewCalibratedPMTSignalGrn/InputPower) ||
				(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).PMTMultiplierFactor != NewMultiplierFactorGrn)
				return true;

			if ((int)(NewRefIntensity * 65535) != ScannerMgr.Instrument.DAQ.ReferenceLightIntensity)
				return true;

			return false;
		}

		/// <summary>
		/// Sets the channel fields and pushes them into the instrument config through both service
		/// and user parameters, then the DAQ intensity. A single SaveInstrumentConfig at the end
		/// persists them, so a throw midway saves nothing.
		/// </summary>
		protected override void UpdateFlashFile()
		{
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastCalibratedVoltage = NewCalibratedVoltRed;
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).LastGoodVoltage = NewCalibratedVoltRed;
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ReferenceLightSignal = NewCalibLEDSignalRed;
			// The red result is divided by the power typed for the red step. If that power is
			// 0, the division yields infinity and the cast to uint is undefined.
			double actualFUPerNanoWat = (NewCalibratedPMTSignalRed / m_InputPowerRed);
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).ActualFUPerNanoWt = (uint)(actualFUPerNanoWat);
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).PMTMultiplierFactor = NewMultiplierFactorRed;
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
			(ScannerMgr.Instrument.RedChannel as AnalogChannelClass).UpdateUserConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);

			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastCalibratedVoltage = NewCalibratedVoltGrn;
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).LastGoodVoltage = NewCalibratedVoltGrn;
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ReferenceLightSignal = NewCalibLEDSignalGrn;
			// Green uses InputPower, which holds the Step4 power. For example, a signal of 50000
			// at 10 gives 5000, and the uint-by-double division is done in floating point before
			// truncation.
			actualFUPerNanoWat = (NewCalibratedPMTSignalGrn / InputPower);
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).ActualFUPerNanoWt = (uint)(actualFUPerNanoWat);
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).PMTMultiplierFactor = NewMultiplierFactorGrn;
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
			(ScannerMgr.Instrument.GreenChannel as AnalogChannelClass).UpdateUserConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);

			ScannerMgr.Instrument.DAQ.ReferenceLightIntensity = (int)(NewRefIntensity * 65535);
			ScannerMgr.Instrument.DAQ.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);

			ScannerMgr.ConfigMgr.SaveInstrumentConfig();
		}

		/// <summary>
		/// Unless the default script is used, the script file must exist. A checked new-session box
		/// first creates session info and the summary, and then the script runs with its output
		/// going to the session's test directory.
		/// </summary>
		private void OnSaveAnalysisClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!IsUseDefaultScript)
				{
					if (CurScriptFilePath == "" || !System.IO.File.Exists(CurScriptFilePath))
					{
						ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Script file '{0}' not found.", CurScriptFilePath));
						return;
					}
				}
				if (cbNewSession.IsChecked.Value)
				{
					HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir,"CheckOut","CO5-PMT");
					HWTestSupport.SetupSummary("CO5-PMT", "Scanner Check Out Test Summary",
						m_ScriptEngine.Env.TestLevel);
				}
				CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
				AnalogChannelClass.SelectedForAnalysis = null;
				StartRunScript(CurScriptFilePath, IsUseDefaultScript);
			}
			catch (ScannerException ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", ex.Message));
				Logger.Instance.LogException(ex.Message);
			}
		}

		/// <summary>
		/// Closes the summary whether or not this run opened a new session, then dumps the script
		/// output.
		/// </summary>
		public override void OnScriptRunFinished()
		{
			HWTestLibSupport.CloseSummary();

			DoScriptOutputDump("");
		}
	}
}
