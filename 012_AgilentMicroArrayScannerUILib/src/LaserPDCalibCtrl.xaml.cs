/*
 * Drives a wizard that calibrates one scanner laser's power DAC and its external and internal
 * power-sensing ADCs against an external power meter. The operator picks the red or green laser.
 * The wizard then drives the laser to a high and then a low target power and waits for it to
 * stabilize, recording the laser's own external and internal power readings. The operator types
 * the meter readings for each point. From these two points, Step 5 fits new full-scale and offset
 * factors; Apply pushes them to the laser and Save writes them to the instrument configuration.
 * Each laser's factors are snapshotted when the control is selected, and Cancel restores that
 * snapshot. Hardware calls run as background workflow tasks whose exit callbacks return to the UI
 * thread to re-enable buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Wizard;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// Interaction logic for LaserPDCalibCtrl.xaml
	/// </summary>
	public partial class LaserPDCalibCtrl : CalibWizardBase, INotifyPropertyChanged
	{
        /// <summary>
        /// Builds the camera position control and the script path before InitializeComponent. The
        /// XAML Initialized handler for the camera frame reads CameraPosCtrl, so it must already
        /// exist when the markup loads.
        /// </summary>
        public LaserPDCalibCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
		{
            CameraPosCtrl = new CameraPositionCtrl(scannerMgr);
            CameraPosCtrl.FlipVertical = true;
            // Path of the analysis script that OnSaveAnalysisClick runs when the default script is
            // not used.
            CurScriptFilePath = ScriptFilesRootPath + @"\CheckOut\CO6-Laser\A3_Calib_SaveResult.cs";

			// Required to initialize variables
			InitializeComponent();

            // Associate wizard control to a property which it is and derived classes use
            WizardCtrl = wizard;

            // Only the info page is enabled here. Later pages get their buttons from
            // wizard_SelectedPageChanged and the per-step handlers.
            EnablePageButtons(InfoPage, true);

            this.cbNewSession.IsChecked = true;
            // With CurLaser null, the Cur* setters below store nothing and only raise change
            // notifications. The New* and m_ values are kept in fields. The target powers set here
            // are replaced by Step3Page_Selected and Step4Page_Selected.
            CurLaser = null;
            this.TargetPowerHi = 0.016; // Watt
            this.TargetPowerLo = 0.040;
            CurTargetPower = TargetPowerHi;
            MeasuredPowerHi = -0.1;
            MeasuredPowerLo = -0.1;
            CurPowerDACFullScale = 0.020;
            CurPowerDACOffset = 0;
            NewPowerDACFullScale = 0;
            NewPowerDACOffset = 0;
            CurExternalPowerADCFullScale = 0.025;
            CurExternalPowerADCOffset = 0;
            CurInternalPowerADCFullScale = 0.025;
            CurInternalPowerADCOffset = 0;
            NewExternalPowerADCFullScale = 0;
            NewExternalPowerADCOffset = 0;
            NewInternalPowerADCFullScale = 0;
            NewInternalPowerADCOffset = 0;
            m_DACValCalibHi = 0.8;
            m_DACValCalibLo = 0.2;
		}

		#region Camera Position dialog
        /// <summary>
        /// Camera view hosted inside CameraPosCtrlFrame. It is created in the constructor with
        /// FlipVertical set.
        /// </summary>
        protected CameraPositionCtrl CameraPosCtrl { get; set; }
        /// <summary>
        /// Clears the frame first, so that initializing it again shows the camera control once
        /// instead of adding a second copy. It subscribes to the control's property changes only
        /// when the control exists.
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
		#endregion

        #region Informational Page
        private void InfoPage_Initialized(object sender, EventArgs e)
        {

        }
        #endregion

        #region Wizard Page Handling
        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every page change re-enables the new page's buttons. The Step handlers and workflow
        /// callbacks then narrow them while hardware work is running.
        /// </summary>
        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // enable the back, next, cancel, and finish buttons
            this.EnablePageButtons(e.NewSelectedPage, true);
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Cancel reverts the selected laser to the factors captured by OnSelected, or by the last
        /// Save, when any of the six differ. SavedLaserParams is null until a laser is chosen, so
        /// cancelling before that only jumps to the report page.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            if (SavedLaserParams != null)
            {
                if ((SavedLaserParams.PowerDACFullScale != CurPowerDACFullScale) ||
                    (SavedLaserParams.PowerDACOffset != CurPowerDACOffset) ||
                    (SavedLaserParams.InternalPowerADCFullScale != CurInternalPowerADCFullScale) ||
                    (SavedLaserParams.InternalPowerADCOffset != CurInternalPowerADCOffset) ||
                    (SavedLaserParams.ExternalPowerADCFullScale != CurExternalPowerADCFullScale) ||
                    (SavedLaserParams.ExternalPowerADCOffset != CurExternalPowerADCOffset))
                {
                    // The restore is best effort: any exception from the laser is swallowed, so
                    // the wizard still reaches the report page.
                    try
                    {
                        CurPowerDACFullScale = SavedLaserParams.PowerDACFullScale;
                        CurPowerDACOffset = SavedLaserParams.PowerDACOffset;
                        CurExternalPowerADCFullScale = SavedLaserParams.ExternalPowerADCFullScale;
                        CurExternalPowerADCOffset = SavedLaserParams.ExternalPowerADCOffset;
                        CurInternalPowerADCFullScale = SavedLaserParams.InternalPowerADCFullScale;
                        CurInternalPowerADCOffset = SavedLaserParams.InternalPowerADCOffset;

                        // Assigning the Cur* properties only changes LaserParams;
                        // SetCalibrationFactors is the call that hands them to the laser.
                        CurLaser.SetCalibrationFactors();
                        Lasers.SelectedForCalibration = null;
                    }
                    catch (Exception) { }
                }
            }
            
            // Go to report page
            wizard.GoToPage(ReportPage);
        }

        /// <summary>
        /// Finish puts the laser in standby and clears the selection so the wizard can start over.
        /// A standby failure is reported but does not stop the reset.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            if (CurLaser != null)
            {
                // turn off the laser
                try { CurLaser.Standby(); }
                catch (Exception ex)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, 
                        String.Format("Failed to disable {0} laser.\r\n\r\n {1}",
                        CurLaser.LaserName, ex.Message));
                }

                CurLaser = null;

                NewPowerDACFullScale = CurPowerDACFullScale;
                NewPowerDACOffset = CurPowerDACOffset;
                NewExternalPowerADCFullScale = CurExternalPowerADCFullScale;
                NewExternalPowerADCOffset = CurExternalPowerADCOffset;
                NewInternalPowerADCFullScale = CurInternalPowerADCFullScale;
                NewInternalPowerADCOffset = CurInternalPowerADCOffset;
            }
            // Re-enables the laser combo box and clears it. Clearing fires OnLaserSelectionChanged
            // with no item, which only updates Step 2's Next button.
            cbLaser.IsEnabled = true;
            cbLaser.SelectedIndex = -1;

            // Go to the beginning of the wizard
            wizard.GoToPage(InfoPage);
            Lasers.SelectedForCalibration = null;
        }

        /// <summary>
        /// Bindings are created in code with this control as the source, so the text boxes follow
        /// the *MWatt properties whenever a setter raises its change notification. The three step
        /// pages share one status line.
        /// </summary>
        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
            // Bind the scaling factor displays and the status lines to this control
            SetOneWayBinding(txCurDACFullScale, TextBox.TextProperty, "CurPowerDACFullScaleMWatt");
            SetOneWayBinding(txCurDACOffset, TextBox.TextProperty, "CurPowerDACOffsetMWatt");
            SetOneWayBinding(txNewDACFullScale, TextBox.TextProperty, "NewPowerDACFullScaleMWatt");
            SetOneWayBinding(txNewDACOffset, TextBox.TextProperty, "NewPowerDACOffsetMWatt");
            SetOneWayBinding(txCurADCFullScale, TextBox.TextProperty, "CurPowerADCFullScaleMWatt");
            SetOneWayBinding(txCurADCOffset, TextBox.TextProperty, "CurPowerADCOffsetMWatt");
            SetOneWayBinding(txNewADCFullScale, TextBox.TextProperty, "NewPowerADCFullScaleMWatt");
            SetOneWayBinding(txNewADCOffset, TextBox.TextProperty, "NewPowerADCOffsetMWatt");
            SetOneWayBinding(tbStep3LaserStatus, TextBlock.TextProperty, "CurLaserStatus");
            SetOneWayBinding(tbStep4LaserStatus, TextBlock.TextProperty, "CurLaserStatus");
            SetOneWayBinding(tbStep5LaserStatus, TextBlock.TextProperty, "CurLaserStatus");

            IsPowerAutoReadingEnabled = false;
        }

        /// <summary>
        /// Helper that binds a target property one-way to a property of this control, found by
        /// name. The path is a plain string, so renaming a property silently breaks its display.
        /// </summary>
        private void SetOneWayBinding(FrameworkElement target, DependencyProperty property, string path)
        {
            Binding binding = new Binding(path);
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            target.SetBinding(property, binding);
        }
        #endregion

		#region Properties

        /// <summary>
        /// Candidate factors in watts: computed in Step 5 or copied from the current factors on
        /// laser selection. They reach the laser only through DoApplyCalibResults or
        /// UpdateFlashFile.
        /// </summary>
        private double m_NewPowerDACFullScale;
        private double m_NewPowerDACOffset;
        private double m_NewExternalPowerADCFullScale;
        private double m_NewExternalPowerADCOffset;
        private double m_NewInternalPowerADCFullScale;
        private double m_NewInternalPowerADCOffset;
        private double m_DACValCalibHi;
        private double m_DACValCalibLo;
        /// <summary>
        /// One snapshot per laser, filled by OnSelected and refreshed after Save. SavedLaserParams
        /// points at the one matching the selected laser.
        /// </summary>
        private LaserParamsClass m_SavedLaserParamsRed = new LaserParamsClass();
        private LaserParamsClass m_SavedLaserParamsGreen = new LaserParamsClass();

        /// <summary>
        /// Set in OnLaserSelectionChanged and cleared in wizard_Finish. Most hardware calls in this
        /// file dereference it without a check, so they rely on a laser having been chosen first.
        /// </summary>
        public Lasers CurLaser { get; protected set; }

        /// <summary>
        /// Target powers in watts for the two calibration points. CurTargetPower is the value
        /// DoSetLaserPowerWF sends to the laser.
        /// </summary>
        public double TargetPowerHi { get; protected set; }
        public double TargetPowerLo { get; protected set; }
        public double CurTargetPower { get; protected set; }
        /// <summary>
        /// Laser power readings captured in OnSetLaserPowerFinished once the laser is stable at
        /// each target.
        /// </summary>
        public double ExternalPowerHi { get; protected set; }
        public double ExternalPowerLo { get; protected set; }
        public double InternalPowerHi { get; protected set; }
        public double InternalPowerLo { get; protected set; }
        /// <summary>
        /// Meter readings in watts typed by the operator. Their initial value of -0.1 makes Step
        /// 5's MeasuredPowerHi &gt; 0 test fail until a real value is entered.
        /// </summary>
        public double MeasuredPowerHi { get; protected set; }
        public double MeasuredPowerLo { get; protected set; }

        public LaserParamsClass SavedLaserParams { get; protected set; }

        /// <summary>
        /// The Cur* properties read and write the selected laser's LaserParams directly, so they
        /// hold no state of their own. With no laser they read 0 and writes are dropped. Each
        /// setter raises the matching *MWatt notification for the bound display.
        /// </summary>
        public double CurPowerDACFullScale
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.PowerDACFullScale;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.PowerDACFullScale = value;
                OnPropertyChanged("CurPowerDACFullScaleMWatt");
            }
        }

        public double CurPowerDACOffset
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.PowerDACOffset;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.PowerDACOffset = value;
                OnPropertyChanged("CurPowerDACOffsetMWatt");
            }
        }

        public double NewPowerDACFullScale
        {
            get { return m_NewPowerDACFullScale; }
            set
            {
                m_NewPowerDACFullScale = value;
                OnPropertyChanged("NewPowerDACFullScaleMWatt");
            }
        }

        public double NewPowerDACOffset
        {
            get { return m_NewPowerDACOffset; }
            set
            {
                m_NewPowerDACOffset = value;
                OnPropertyChanged("NewPowerDACOffsetMWatt");
            }
        }

        public double CurExternalPowerADCFullScale
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.ExternalPowerADCFullScale;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.ExternalPowerADCFullScale = value;
                OnPropertyChanged("CurPowerADCFullScaleMWatt");
            }
        }

        public double CurExternalPowerADCOffset
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.ExternalPowerADCOffset;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.ExternalPowerADCOffset = value;
                OnPropertyChanged("CurPowerADCOffsetMWatt");
            }
        }

        /// <summary>
        /// The internal ADC factors have no bound display, so this setter and the next raise no
        /// change notification.
        /// </summary>
        public double CurInternalPowerADCFullScale
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.InternalPowerADCFullScale;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.InternalPowerADCFullScale = value;
            }
        }

        public double CurInternalPowerADCOffset
        {
            get
            {
                if (CurLaser != null)
                    return CurLaser.LaserParams.InternalPowerADCOffset;
                return 0;
            }
            set
            {
                if (CurLaser != null)
                    CurLaser.LaserParams.InternalPowerADCOffset = value;
            }
        }

        public double NewExternalPowerADCFullScale
        {
            get { return m_NewExternalPowerADCFullScale; }
            set
            {
                m_NewExternalPowerADCFullScale = value;
                OnPropertyChanged("NewPowerADCFullScaleMWatt");
            }
        }

        public double NewExternalPowerADCOffset
        {
            get { return m_NewExternalPowerADCOffset; }
            set
            {
                m_NewExternalPowerADCOffset = value;
                OnPropertyChanged("NewPowerADCOffsetMWatt");
            }
        }

        /// <summary>
        /// The internal New* values are not shown, so these setters raise no notification either.
        /// </summary>
        public double NewInternalPowerADCFullScale
        {
            get { return m_NewInternalPowerADCFullScale; }
            set
            {
                m_NewInternalPowerADCFullScale = value;
            }
        }

        public double NewInternalPowerADCOffset
        {
            get { return m_NewInternalPowerADCOffset; }
            set
            {
                m_NewInternalPowerADCOffset = value;
            }
        }

        /// <summary>
        /// Status text shown on Steps 3–5. Workflow code sets it, and it reaches the screen through
        /// the binding made in wizard_Loaded.
        /// </summary>
        string m_LaserStatus = "Idle";
        public string CurLaserStatus
        {
            get { return m_LaserStatus; }
            set
            {
                m_LaserStatus = value;
                OnPropertyChanged("CurLaserStatus");
            }
        }

        bool m_IsPowerAutoReadingEnabled;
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
        /// True when any of the six candidate factors differs from the laser's current one. Exact
        /// floating-point comparison is enough here because New* is either copied from Cur* or
        /// rounded to 6 decimals. IsFlashModified uses this to decide whether flash needs writing.
        /// </summary>
        public bool IsCurPowerScalingModified
        {
            get
            {
                if (NewPowerDACFullScale != CurPowerDACFullScale ||
                    NewPowerDACOffset != CurPowerDACOffset ||
                    NewInternalPowerADCFullScale != CurInternalPowerADCFullScale ||
                    NewInternalPowerADCOffset != CurInternalPowerADCOffset ||
                    NewExternalPowerADCFullScale != CurExternalPowerADCFullScale ||
                    NewExternalPowerADCOffset != CurExternalPowerADCOffset)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Display-only conversions of the watt values via Lasers.WattToMWatt. The "ADC" displays
        /// show only the external ADC factors.
        /// </summary>
        public double CurPowerDACFullScaleMWatt
        { get { return Lasers.WattToMWatt(CurPowerDACFullScale); } }
        public double CurPowerDACOffsetMWatt
        { get { return Lasers.WattToMWatt(CurPowerDACOffset); } }
        public double CurPowerADCOffsetMWatt
        { get { return Lasers.WattToMWatt(CurExternalPowerADCOffset); } }
        public double CurPowerADCFullScaleMWatt
        { get { return Lasers.WattToMWatt(CurExternalPowerADCFullScale); } }
        public double NewPowerDACFullScaleMWatt
        { get { return Lasers.WattToMWatt(NewPowerDACFullScale); } }
        public double NewPowerDACOffsetMWatt
        { get { return Lasers.WattToMWatt(NewPowerDACOffset); } }
        public double NewPowerADCOffsetMWatt
        { get { return Lasers.WattToMWatt(NewExternalPowerADCOffset); } }
        public double NewPowerADCFullScaleMWatt
        { get { return Lasers.WattToMWatt(NewExternalPowerADCFullScale); } }
        #endregion

        # region Wizard step handling
        /// <summary>
        /// Returning to the first step clears the shared selection flag on Lasers, so no laser is
        /// left marked for calibration.
        /// </summary>
        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            Lasers.SelectedForCalibration = null;
        }

        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Next on the laser choice page is allowed only after a laser has been picked.
            Step2Page.NextButtonEnabled = (CurLaser != null);
        }

        private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // The high-power point is set only when moving forward, so stepping Back onto this
            // page keeps the existing reading and capture.
            if ((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) == WizardPageSelectionFlags.ForwardProgress)
            {
                try
                {
                    cbLaser.IsEnabled = false;
                    // Clearing the text fires OnMeasuredPowerInput_TextChanged. The empty string
                    // fails to parse silently and leaves Next disabled until the laser is stable
                    // and a value is typed.
                    txMeasuredPowerInputHi.Text = "";
                    txMeasuredPowerInputHi.IsEnabled = false;
                    Step3Page.BackButtonEnabled = false;
                    Step3Page.NextButtonEnabled = false;

					// The high target is the laser's calibrated power capped at 0.013 W. For
					// example, a CalibratedPower of 0.010 gives 0.010, and 0.015 gives 0.013.
					TargetPowerHi = (CurLaser.LaserParams.CalibratedPower < 0.013) ? CurLaser.LaserParams.CalibratedPower : 0.013;
					CurTargetPower = TargetPowerHi;
                    // Shown in mW, so 0.013 W appears as "13".
                    txtHiPwr.Text = Convert.ToString(CurTargetPower * 1000);
                    // Runs the power setting in the background. OnSetLaserPowerWFExit later
                    // records the readings on the UI thread and re-enables the input box.
                    RunWfTask("SetLaserHiPower",
                        new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
                }
                catch (Exception ex)
                {
                    // If the task could not be started, the operator can go back and pick again,
                    // but Next stays off.
                    cbLaser.IsEnabled = true;
                    Step3Page.BackButtonEnabled = true;
                    txMeasuredPowerInputHi.IsEnabled = false;
                    Step3Page.NextButtonEnabled = false;
                }
            }
        }

        private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            if ((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) == WizardPageSelectionFlags.ForwardProgress)
            {
                try
                {
                    cbLaser.IsEnabled = false;
                    txMeasuredPowerInputLo.Text = "";
                    txMeasuredPowerInputLo.IsEnabled = false;
                    Step4Page.BackButtonEnabled = false;
                    Step4Page.NextButtonEnabled = false;

                    // The low calibration point is a fixed 0.003 W, displayed as "3" mW. The rest
                    // mirrors Step 3 with the low-side controls.
                    TargetPowerLo = 0.003;
                    CurTargetPower = TargetPowerLo;
                    txtLoPwr.Text = Convert.ToString(CurTargetPower * 1000);
                    RunWfTask("SetLaserLoPower",
                        new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
                }
                catch (Exception ex)
                {
                    cbLaser.IsEnabled = true;
                    Step4Page.BackButtonEnabled = true;
                    txMeasuredPowerInputLo.IsEnabled = false;
                    Step4Page.NextButtonEnabled = false;
                }
            }
        }

        private void Step5Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Factors are computed only when arriving from Step 4, using both recorded points.
            // Each failed block below leaves its New* values as they were: copies of the current
            // factors from laser selection, or an earlier result.
            if ((e.SelectionFlags & WizardPageSelectionFlags.ForwardProgress) == WizardPageSelectionFlags.ForwardProgress)
            {
                // Logs all inputs under the "Parameters for calculating" message registered in
                // BuildLogMsgs.
                Logger.Instance.Log(167903491, CurLaser.LaserName,
                                    string.Format("{0}, {1}, {2}, {3}", 
                                    string.Format("TargetPowerHi={0}, TargetPowerLo={1}", TargetPowerHi, TargetPowerLo),
                                    string.Format("MeasuredPowerHi={0}, MeasuredPowerLo={1}", MeasuredPowerHi, MeasuredPowerLo),
                                    string.Format("ExternalPowerHi={0}, ExternalPowerLo={1}", ExternalPowerHi, ExternalPowerLo),
                                    string.Format("InternalPowerHi={0}, InternalPowerLo={1}", InternalPowerHi, InternalPowerLo)));

                // Requires a real high reading above the low one. Both start at -0.1, so skipping
                // the input steps ends up in the error branch.
                if (MeasuredPowerHi > 0 && MeasuredPowerHi > MeasuredPowerLo)
                {
                    double slope = 0;
                    double temp1 = 0;
                    double temp2 = 0;

                    // The guard keeps both divisors below non-zero: TargetPowerLo - TargetPowerHi
                    // and TargetPowerHi - CurPowerDACOffset.
                    if (TargetPowerHi != TargetPowerLo && TargetPowerHi != CurPowerDACOffset)
                    {
                        // Fits a line through (target, measured) at both points and evaluates it
                        // at the current DAC offset to get the new offset. Example with offset 0
                        // and full scale 0.020: targets 0.013 and 0.003 measuring 0.012 and 0.002
                        // give temp1 = 0.000036 and temp2 = 0.000026, so the new offset is 0.00001
                        // / -0.01 = -0.001.
                        temp1 = (TargetPowerLo - CurPowerDACOffset) * MeasuredPowerHi;
                        temp2 = (TargetPowerHi - CurPowerDACOffset) * MeasuredPowerLo;
                        NewPowerDACOffset = (temp1 - temp2) / (TargetPowerLo - TargetPowerHi);

                        // Evaluates the same line at the current full-scale command. Continuing
                        // the example: slope = (0.012 + 0.001) * 0.020 = 0.00026, and 0.00026 /
                        // 0.013 - 0.001 = 0.019 is the new full scale.
                        slope = (MeasuredPowerHi - NewPowerDACOffset) * (CurPowerDACFullScale - CurPowerDACOffset);
                        NewPowerDACFullScale = (slope / (TargetPowerHi - CurPowerDACOffset)) + NewPowerDACOffset;
                        // Rounding happens only after the full scale has been computed from the
                        // unrounded offset.
                        NewPowerDACOffset = Math.Round(NewPowerDACOffset, 6);
                        NewPowerDACFullScale = Math.Round(NewPowerDACFullScale, 6);
                    }
                    else
                    {
                        Logger.Instance.Log(167904002, CurLaser.LaserName);
                        ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to calculate the DAC power scaling factors due to some wrong parameters, please review the SysLog file.");
                    }

                    // The guard keeps a1 non-zero, and the ADC offset subtraction keeps the two
                    // points distinct.
                    if (ExternalPowerHi != ExternalPowerLo && ExternalPowerHi != CurExternalPowerADCOffset)
                    {
                        // Models measured = O + a*(F - O), where a is each reading's fraction of
                        // the current ADC range. Dividing by a gives X = F + O*(1 - a)/a at each
                        // point. Subtracting the two equations gives O; substituting back gives F.
                        double aRange = CurExternalPowerADCFullScale - CurExternalPowerADCOffset;
                        double a1 = (ExternalPowerHi - CurExternalPowerADCOffset) / aRange;
                        double a2 = (ExternalPowerLo - CurExternalPowerADCOffset) / aRange;
                        double aX = MeasuredPowerHi / a1;
                        double aY = MeasuredPowerLo / a2;
                        double aXX = (1 - a1) / a1;
                        double aYY = (1 - a2) / a2;
                        // Example with offset 0 and full scale 0.025: readings 0.0125 and 0.0025
                        // give a1 = 0.5 and a2 = 0.1. Meter values 0.012 and 0.002 then give aX =
                        // 0.024, aY = 0.02, aXX = 1 and aYY = 9, so the offset is 0.004 / -8 =
                        // -0.0005 and the full scale is 0.0245.
                        NewExternalPowerADCOffset = Math.Round(((aX - aY) / (aXX - aYY)), 6);
                        NewExternalPowerADCFullScale = Math.Round((aX - (aXX * NewExternalPowerADCOffset)), 6);
                    }
                    else
                    {
                        Logger.Instance.Log(167904003, CurLaser.LaserName);
                        ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to calculate the ADC external power scaling factors due to some wrong parameters, please review the SysLog file.");
                    }

                    // Same two-point solve as the external ADC, applied to the internal readings
                    // and the internal ADC's current range.
                    if (InternalPowerHi != InternalPowerLo && InternalPowerHi != CurInternalPowerADCOffset)
                    {
                        double iRange = CurInternalPowerADCFullScale - CurInternalPowerADCOffset;
                        double i1 = (InternalPowerHi - CurInternalPowerADCOffset) / iRange;
                        double i2 = (InternalPowerLo - CurInternalPowerADCOffset) / iRange;
                        double iX = MeasuredPowerHi / i1;
                        double iY = MeasuredPowerLo / i2;
                        double iXX = (1 - i1) / i1;
                        double iYY = (1 - i2) / i2;
                        NewInternalPowerADCOffset = Math.Round(((iX - iY) / (iXX - iYY)), 6);
                        NewInternalPowerADCFullScale = Math.Round((iX - (iXX * NewInternalPowerADCOffset)), 6);
                    }
                    else
                    {
                        Logger.Instance.Log(167904004, CurLaser.LaserName);
                        ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to calculate the ADC internal power scaling factors due to some wrong parameters, please review the SysLog file.");
                    }

                    // Records the candidate factors, whether newly computed or left unchanged,
                    // under the "New calculated" message.
                    Logger.Instance.Log(167903490, CurLaser.LaserName,
                                        string.Format("{0}, {1}, {2}", 
                                        string.Format("DACFullScale={0}, DACOffset={1}", NewPowerDACFullScale, NewPowerDACOffset),
                                        string.Format("ADCFullScaleExt={0}, ADCOffsetExt={1}", NewExternalPowerADCFullScale, NewExternalPowerADCOffset),
                                        string.Format("ADCFullScaleInt={0}, ADCOffsetInt={1}", NewInternalPowerADCFullScale, NewInternalPowerADCOffset)));
                }
                else
                {
                    Logger.Instance.Log(167904001, CurLaser.LaserName);
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to calculate any power scaling factors due to some wrong parameters, please review the SysLog file.");
                }
            }
        }

        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // IsCanceled comes from the base class and selects the wording of the final message.
            txReportMsg.Text = String.Format("Laser power and PD calibration {0}.",
                IsCanceled ? "canceled" : "completed");
        }
        #endregion

        #region Flash handling
        /// <summary>
        /// Called when this calibration view is selected. It snapshots the six factors of both
        /// lasers into separate objects, so Cancel can restore either laser whichever one the
        /// operator later picks. Nothing is captured without a scanner manager.
        /// </summary>
        public override void OnSelected()
        {
            if (ScannerMgr != null)
            {
                // RED
                m_SavedLaserParamsRed.PowerDACFullScale =
                    ScannerMgr.Instrument.RedLaser.LaserParams.PowerDACFullScale;
                m_SavedLaserParamsRed.PowerDACOffset =
                    ScannerMgr.Instrument.RedLaser.LaserParams.PowerDACOffset;
                m_SavedLaserParamsRed.ExternalPowerADCFullScale =
                    ScannerMgr.Instrument.RedLaser.LaserParams.ExternalPowerADCFullScale;
                m_SavedLaserParamsRed.ExternalPowerADCOffset =
                    ScannerMgr.Instrument.RedLaser.LaserParams.ExternalPowerADCOffset;
                m_SavedLaserParamsRed.InternalPowerADCFullScale =
                    ScannerMgr.Instrument.RedLaser.LaserParams.InternalPowerADCFullScale;
                m_SavedLaserParamsRed.InternalPowerADCOffset =
                    ScannerMgr.Instrument.RedLaser.LaserParams.InternalPowerADCOffset;

                // GREEN
                m_SavedLaserParamsGreen.PowerDACFullScale =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.PowerDACFullScale;
                m_SavedLaserParamsGreen.PowerDACOffset =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.PowerDACOffset;
                m_SavedLaserParamsGreen.ExternalPowerADCFullScale =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.ExternalPowerADCFullScale;
                m_SavedLaserParamsGreen.ExternalPowerADCOffset =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.ExternalPowerADCOffset;
                m_SavedLaserParamsGreen.InternalPowerADCFullScale =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.InternalPowerADCFullScale;
                m_SavedLaserParamsGreen.InternalPowerADCOffset =
                    ScannerMgr.Instrument.GreenLaser.LaserParams.InternalPowerADCOffset;

            }
        }

        /// <summary>
        /// The base class asks this to decide whether a flash update is pending. It is true
        /// whenever the candidate factors differ from the laser's current ones.
        /// </summary>
        protected override bool IsFlashModified()
        {
            return IsCurPowerScalingModified;
        }

        /// <summary>
        /// Copies each differing candidate factor into the laser's parameters. The factors go to
        /// the laser only if at least one changed. The laser's parameters are then always written
        /// into the instrument configuration and saved. This needs CurLaser to be set.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            bool modified = false;

            if (CurPowerDACFullScale != NewPowerDACFullScale)
            {
                CurPowerDACFullScale = NewPowerDACFullScale;
                modified = true;
            }
            if (CurPowerDACOffset != NewPowerDACOffset)
            {
                CurPowerDACOffset = NewPowerDACOffset;
                modified = true;
            }
            if (CurExternalPowerADCFullScale != NewExternalPowerADCFullScale)
            {
                CurExternalPowerADCFullScale = NewExternalPowerADCFullScale;
                modified = true;
            }
            if (CurExternalPowerADCOffset != NewExternalPowerADCOffset)
            {
                CurExternalPowerADCOffset = NewExternalPowerADCOffset;
                modified = true;
            }
            if (CurInternalPowerADCFullScale != NewInternalPowerADCFullScale)
            {
                CurInternalPowerADCFullScale = NewInternalPowerADCFullScale;
                modified = true;
            }
            if (CurInternalPowerADCOffset != NewInternalPowerADCOffset)
            {
                CurInternalPowerADCOffset = NewInternalPowerADCOffset;
                modified = true;
            }
            
            if (modified)
            {
                CurLaser.SetCalibrationFactors();
            }

            CurLaser.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }
        #endregion

        #region Laser control
        private void OnEnableISChecked(object sender, RoutedEventArgs e)
        { }
        private void OnZeroISBackgroundClick(object sender, RoutedEventArgs e)
        { }
        private void OnISPositionXYClick(object sender, RoutedEventArgs e)
        { }
        private void OnRecordISReadClick(object sender, RoutedEventArgs e)
        { }

        /// <summary>
        /// Choosing a laser locks the combo box and Step 2's navigation until the enable workflow
        /// finishes. Starting the task and waiting for the laser's TEC happen off the UI thread.
        /// </summary>
        private void OnLaserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem != null)
            {
                cbLaser.IsEnabled = false;
                Step2Page.BackButtonEnabled = false;
                Step2Page.NextButtonEnabled = false;

                // The choice is made from the combo item's text: exactly "Red" picks the red
                // laser, and any other item picks green.
                if (((ComboBoxItem)((ComboBox)sender).SelectedItem).Content.ToString() == "Red")
                {
                    CurLaser = ScannerMgr.Instrument.RedLaser;
                    SavedLaserParams = m_SavedLaserParamsRed;
                }
                else
                {
                    CurLaser = ScannerMgr.Instrument.GreenLaser;
                    SavedLaserParams = m_SavedLaserParamsGreen;
                }

				// Marks the chosen laser in the shared static, which Cancel, Finish and Step 1
				// clear again.
				Lasers.SelectedForCalibration = CurLaser;

                Logger.Instance.Log(167903489, CurLaser.LaserName,
                                    string.Format("{0}, {1}, {2}", 
                                    string.Format("DACFullScale={0}, DACOffset={1}", CurPowerDACFullScale, CurPowerDACOffset),
                                    string.Format("ADCFullScaleExt={0}, ADCOffsetExt={1}", CurExternalPowerADCFullScale, CurExternalPowerADCOffset),
                                    string.Format("ADCFullScaleInt={0}, ADCOffsetInt={1}", CurInternalPowerADCFullScale, CurInternalPowerADCOffset)));

                // Candidates start equal to the current factors, so IsCurPowerScalingModified is
                // false and a failed Step 5 block leaves real values instead of zeros.
                NewPowerDACFullScale = CurPowerDACFullScale;
                NewPowerDACOffset = CurPowerDACOffset;
                NewExternalPowerADCFullScale = CurExternalPowerADCFullScale;
                NewExternalPowerADCOffset = CurExternalPowerADCOffset;
                NewInternalPowerADCFullScale = CurInternalPowerADCFullScale;
                NewInternalPowerADCOffset = CurInternalPowerADCOffset;
                // CurLaser changed without any Cur* setter running, so the bound displays are told
                // to refresh here.
                OnPropertyChanged("CurPowerDACFullScaleMWatt");
                OnPropertyChanged("CurPowerDACOffsetMWatt");
                OnPropertyChanged("CurPowerADCFullScaleMWatt");
                OnPropertyChanged("CurPowerADCOffsetMWatt");

                try
                {
                    RunWfTask("EnableLaserForCalib",
                        new UITaskWorkflow.UITaskDelegate(DoEnableLaserForCalibWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnEnableLaserForCalibWFExit));
                }
                catch (Exception ex)
                {
                    // If the workflow could not be started, the page is unlocked so the operator
                    // can try again or move on.
                    cbLaser.IsEnabled = true;
                    Step2Page.BackButtonEnabled = true;
                    Step2Page.NextButtonEnabled = true;
                }
            }

            // This runs only when no laser is selected. Next depends only on whether a laser is
            // chosen; after a selection the workflow finish handler enables it.
            if (((ComboBox)sender).SelectedItem == null)
                Step2Page.NextButtonEnabled = (CurLaser != null);
        }

        /// <summary>
        /// Shared handler for the high and low meter inputs, which are typed in mW and stored in
        /// watts both here and on the laser's parameters. Double.Parse uses the current culture. A
        /// parse failure leaves measuredPower at -1, and so does an empty box, though that shows no
        /// message. Next is then disabled, as it is for a negative entry. For example, "12.5"
        /// enables Next and "-1" or "abc" does not.
        /// </summary>
        private void OnMeasuredPowerInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            double measuredPower = -1;

            try
            {
                measuredPower = Double.Parse(((TextBox)sender).Text);

                if (sender == txMeasuredPowerInputHi)
                {
                    MeasuredPowerHi = Lasers.MWattToWatt(measuredPower);
                    CurLaser.LaserParams.MeasuredPowerHi = MeasuredPowerHi;
                }
                else
                {
                    MeasuredPowerLo = Lasers.MWattToWatt(measuredPower);
                    CurLaser.LaserParams.MeasuredPowerLo = MeasuredPowerLo;
                }
            }
            catch (Exception ex)
            {
                if (((TextBox)sender).Text != "")
                    MessageBox.Show(ex.Message);

                wizard.SelectedPage.NextButtonEnabled = false;
            }

            wizard.SelectedPage.NextButtonEnabled = (measuredPower >= 0);
        }

        /// <summary>
        /// Pushes the Step 5 candidates to the laser and drives it to its calibrated power as a
        /// check. Controls stay locked until OnApplyResultsFinished re-enables them.
        /// </summary>
        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disable controls
                cbLaser.IsEnabled = false;
                btApplyResults.IsEnabled = false;
                wizard.SelectedPage.BackButtonEnabled = false;
                wizard.SelectedPage.NextButtonEnabled = false;

                RunWfTask("SetLaserValidatePower",
                          new UITaskWorkflow.UITaskDelegate(this.ApplyCalibResults),
                          new UITaskWorkflow.WfExitCallbackEx(this.OnDoApplyResultsWFExit));
            }
            catch (Exception ex)
            {
                cbLaser.IsEnabled = true;
                btApplyResults.IsEnabled = true;
                wizard.SelectedPage.BackButtonEnabled = true;
                wizard.SelectedPage.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Writes the factors to the laser and the saved configuration. The snapshot is then
        /// updated, so a later Cancel keeps the saved values instead of reverting to the earlier
        /// ones.
        /// </summary>
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateFlashFile();

                SavedLaserParams.PowerDACFullScale = CurPowerDACFullScale;
                SavedLaserParams.PowerDACOffset = CurPowerDACOffset;
                SavedLaserParams.ExternalPowerADCFullScale = CurExternalPowerADCFullScale;
                SavedLaserParams.ExternalPowerADCOffset = CurExternalPowerADCOffset;
                SavedLaserParams.InternalPowerADCFullScale = CurInternalPowerADCFullScale;
                SavedLaserParams.InternalPowerADCOffset = CurInternalPowerADCOffset;
                // Notifies listeners that the modified flag may have changed now that the current
                // and candidate factors match.
                OnPropertyChanged("IsCurPowerScalingModified");
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format(
                    "Save to flash failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }

        }
        #endregion

		#region Workflow

        /// <summary>
        /// The workflow body wraps the hardware call and rethrows failures, so the workflow layer
        /// sees the exception. rc only matters on success.
        /// </summary>
        protected WorkflowResult.ResultCodes DoEnableLaserForCalibWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;

            try
            {
                EnableLaserForCalib(true);
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return (rc);
        }

        /// <summary>
        /// Workflow exit callbacks hand off to the application dispatcher, so the finish handler
        /// updates controls on the UI thread.
        /// </summary>
        protected void OnEnableLaserForCalibWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new NoArgDelegate(OnEnableLaserForCalibFinished));
        }

        /// <summary>
        /// Unlocks the combo box and Step 2's Back and Next once the enable task has run.
        /// </summary>
        protected void OnEnableLaserForCalibFinished()
        {
            EnablePageButtons(this.wizard.SelectedPage, true);
            CurLaserStatus = "Laser enabled";
            cbLaser.IsEnabled = true;
            wizard.SelectedPage.NextButtonEnabled = true;
            wizard.SelectedPage.BackButtonEnabled = true;
        }

        /// <summary>
        /// Drives the laser to whatever CurTargetPower the calling step set just before starting
        /// the task.
        /// </summary>
        protected WorkflowResult.ResultCodes DoSetLaserPowerWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;

            try
            {
                SetLaserCalibPower(CurTargetPower);
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return (rc);
        }

        protected void OnSetLaserPowerWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new NoArgDelegate(OnSetLaserPowerFinished));
        }

        /// <summary>
        /// Runs on the UI thread after a power change. Readings are captured only if the laser
        /// reports stable variance, and they are assigned to the high or low point according to the
        /// page being shown.
        /// </summary>
        protected void OnSetLaserPowerFinished()
        {
            EnablePageButtons(this.wizard.SelectedPage, true);
            cbLaser.IsEnabled = true;
            if (CurLaser.IsVarianceStable())
            {
                CurLaserStatus = "Laser ready";

                if (this.wizard.SelectedPage == Step3Page)
                {
                    ExternalPowerHi = CurLaser.ExternalPower;
                    InternalPowerHi = CurLaser.InternalPower;

                    txMeasuredPowerInputHi.IsEnabled = true;
                    // Next is enabled here only if a meter value is already present. Otherwise
                    // typing one enables it via OnMeasuredPowerInput_TextChanged.
                    Step3Page.NextButtonEnabled = (txMeasuredPowerInputHi.Text != "");
                }
                else if (this.wizard.SelectedPage == Step4Page)
                {
                    ExternalPowerLo = CurLaser.ExternalPower;
                    InternalPowerLo = CurLaser.InternalPower;

                    txMeasuredPowerInputLo.IsEnabled = true;
                    Step4Page.NextButtonEnabled = (txMeasuredPowerInputLo.Text != "");
                }
            }
            else
            {
                // An unstable laser blocks progress: Next stays off and the operator is told to
                // retry later. Back remains available.
                CurLaserStatus = "Laser is not stable";
                wizard.SelectedPage.NextButtonEnabled = false;
                MessageBox.Show(String.Format("{0} laser is not stable, please try the calibration later", CurLaser.LaserName));
            }
            wizard.SelectedPage.BackButtonEnabled = true;
        }

        /// <summary>
        /// Same wrapper pattern as DoEnableLaserForCalibWF, around DoApplyCalibResults.
        /// </summary>
        protected WorkflowResult.ResultCodes ApplyCalibResults()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;

            try
            {
                DoApplyCalibResults();
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return (rc);
        }

        protected void OnDoApplyResultsWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new NoArgDelegate(OnApplyResultsFinished));
        }

        /// <summary>
        /// After Apply, the laser's stability is only reported. Unlike the measurement steps, Next
        /// is enabled either way.
        /// </summary>
        protected void OnApplyResultsFinished()
        {
            EnablePageButtons(this.wizard.SelectedPage, true);
            cbLaser.IsEnabled = true;
            if (CurLaser.IsVarianceStable())
            {
                CurLaserStatus = "Laser ready";
            }
            else
            {
                CurLaserStatus = "Laser is not stable";
                MessageBox.Show(String.Format("{0} laser is not stable, please try the calibration later", CurLaser.LaserName));
            }
            btApplyResults.IsEnabled = true;
            wizard.SelectedPage.NextButtonEnabled = true;
            wizard.SelectedPage.BackButtonEnabled = true;
        }
		#endregion

        /// <summary>
        /// Enables the selected laser, waits for its TEC, and puts the other laser in standby, so
        /// only the laser being calibrated is on. The argument is not read; the laser is chosen by
        /// CurLaser.
        /// </summary>
        protected void EnableLaserForCalib(bool bRed)
        {
            CurLaser.Enable();
            CurLaser.WaitForTEC();
            if (CurLaser == ScannerMgr.Instrument.RedLaser)
                ScannerMgr.Instrument.GreenLaser.Standby();
            else
                ScannerMgr.Instrument.RedLaser.Standby();
        }

        /// <summary>
        /// Sets the target power after the laser is enabled and its TEC has settled. It then
        /// tightens the stability tolerances on the laser's parameters and waits for stability at
        /// most twice, stopping at the first success. The outcome is checked afterwards through
        /// IsVarianceStable in the finish handlers.
        /// </summary>
        protected void SetLaserCalibPower(double watt)
        {
            CurLaserStatus = String.Format("Set {0} laser power to {1} mWatt", 
                CurLaser.LaserName, Lasers.WattToMWatt(watt));

            CurLaser.Enable();
            CurLaser.WaitForTEC();
            CurLaser.SetPower(watt);

            CurLaser.LaserParams.StabilityPowerTolerance = 0.01;
            CurLaser.LaserParams.StabilityCOVLimit = 0.01;
            CurLaserStatus = "Waiting for laser stability ...";
            for (int stableTimes = 0; stableTimes < 2; stableTimes++)
            {
                if (CurLaser.WaitForVarianceStable())
                    break;
            }
        }

        /// <summary>
        /// Copies the candidates into the laser's parameters, sends them to the laser, and logs
        /// them under the "Current factors" message. It then drives the laser to its calibrated
        /// power so the operator can check the new calibration with the meter.
        /// </summary>
        protected void DoApplyCalibResults()
        {
            CurPowerDACFullScale = NewPowerDACFullScale;
            CurPowerDACOffset = NewPowerDACOffset;
            CurExternalPowerADCFullScale = NewExternalPowerADCFullScale;
            CurExternalPowerADCOffset = NewExternalPowerADCOffset;
            CurInternalPowerADCFullScale = NewInternalPowerADCFullScale;
            CurInternalPowerADCOffset = NewInternalPowerADCOffset;
            CurLaser.SetCalibrationFactors();

            Logger.Instance.Log(167903489, CurLaser.LaserName, 
                string.Format("{0}, {1}, {2}", 
                string.Format("DACFullScale={0}, DACOffset={1}", CurPowerDACFullScale, CurPowerDACOffset),
                string.Format("ADCFullScaleExt={0}, ADCOffsetExt={1}", CurExternalPowerADCFullScale, CurExternalPowerADCOffset),
                string.Format("ADCFullScaleInt={0}, ADCOffsetInt={1}", CurInternalPowerADCFullScale, CurInternalPowerADCOffset)));

            // Set laser to calibrated power for validation
            CurTargetPower = CurLaser.LaserParams.CalibratedPower;
            SetLaserCalibPower(CurTargetPower);
        }
        #region Script run handling
        /// <summary>
        /// Runs the CO6-Laser analysis script. A custom script must exist on disk first. With "new
        /// session" checked, fresh session info and a summary are set up before the run. Navigation
        /// and the action buttons stay disabled until OnScriptRunFinished.
        /// </summary>
        private void OnSaveAnalysisClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the default script is used, the file check is skipped and StartRunScript
                // gets IsUseDefaultScript instead.
                if (!IsUseDefaultScript)
                {
                    if (CurScriptFilePath == "" || !System.IO.File.Exists(CurScriptFilePath))
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Script file '{0}' not found.", 
                            CurScriptFilePath));
                        return;
                    }
                }

                if (cbNewSession.IsChecked.Value)
                {
                    HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "CO6-Laser");
                    HWTestSupport.SetupSummary("CO6-Laser", "Scanner Check Out Test Summary",
                                                m_ScriptEngine.Env.TestLevel);
                }
                // The output directory is taken after any session update, so a new session's
                // directory is used.
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
                // Controls are locked only when the script actually started.
                if (StartRunScript(CurScriptFilePath, IsUseDefaultScript))
                {
                    btApplyResults.IsEnabled = false;
                    btSaveAnalysis.IsEnabled = false;
                    this.CurrentPage.CancelButtonEnabled = false;
                    this.CurrentPage.BackButtonEnabled = false;
                    this.CurrentPage.NextButtonEnabled = false;
                    this.CurrentPage.FinishButtonEnabled = false;
                    CurLaserStatus = "Executing analysis script 'CO6-Laser', please wait ...";
                }
            }
            catch (ScannerException ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Analysis failed.\r\n\r\n" + ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        /// <summary>
        /// Script completion callback: it unlocks the page, closes the summary and opens it with
        /// Process.Start. A failure there is reported without stopping the status update.
        /// </summary>
        public override void OnScriptRunFinished()
        {
            btApplyResults.IsEnabled = true;
            btSaveAnalysis.IsEnabled = true;
            this.CurrentPage.CancelButtonEnabled = true;
            this.CurrentPage.BackButtonEnabled = true;
            this.CurrentPage.NextButtonEnabled = true;
            this.CurrentPage.FinishButtonEnabled = true;
            HWTestLibSupport.CloseSummary();

            try
            {
                System.Diagnostics.Process.Start(HWTestSupport.SwSummaryPath);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to display analysis report.\r\n\r\n {0}",
                    ex.Message));
            }

            // The status reports the selected laser's mode after the script. Any laser other than
            // red, including none, is checked as green.
            bool laserEnabled = true;
            if (CurLaser == ScannerMgr.Instrument.RedLaser)
            {
                if (ScannerMgr.Instrument.RedLaser.Mode != Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes.ModeEnabled)
                    laserEnabled = false;
            }
            else
            {
                if (ScannerMgr.Instrument.GreenLaser.Mode != Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes.ModeEnabled)
                    laserEnabled = false;
            }

            CurLaserStatus = String.Format("Laser {0}", laserEnabled ? "enabled" : "disabled");

            DoScriptOutputDump("");
        }

        /// <summary>
        /// Registers the text for this file's log IDs. In each message, {0} is the laser name and
        /// {1} is the comma-joined factor or parameter string built at the Logger.Log call sites.
        /// The new modifier hides the base class's static method of the same name.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static new void BuildLogMsgs()
        {
            LogMsg.LogScope testScope = LogMsg.LogScope.Local;
            LogMsg.LogLevel info = LogMsg.LogLevel.Info;

            // Info messages for the current factors (on selection and after Apply), the Step 5
            // inputs and the computed candidates.
            LogMsgs.Add(new LogMsg(info, testScope, 167903489,
                "Current '{0}' laser power scaling factors: {1}."));
            LogMsgs.Add(new LogMsg(info, testScope, 167903491,
                "Parameters for calculating the new '{0}' laser power scaling factors: {1}."));
            LogMsgs.Add(new LogMsg(info, testScope, 167903490,
                "New calculated '{0}' laser power scaling factors: {1}."));

            // Error messages for a failed input check and for each of the three independent fits
            // in Step5Page_Selected.
            LogMsg.LogLevel error = LogMsg.LogLevel.Error;

            LogMsgs.Add(new LogMsg(error, testScope, 167904001,
               "Failed to calculate '{0}' laser any power scaling factors due to some wrong parameters"));
            LogMsgs.Add(new LogMsg(error, testScope, 167904002,
               "Failed to calculate '{0}' laser DAC power scaling factors due to some wrong parameters"));
            LogMsgs.Add(new LogMsg(error, testScope, 167904003,
               "Failed to calculate '{0}' laser ADC external power scaling factors due to some wrong parameters"));
            LogMsgs.Add(new LogMsg(error, testScope, 167904004,
               "Failed to calculate '{0}' laser ADC internal power scaling factors due to some wrong parameters"));
        }
        #endregion
    }

}
