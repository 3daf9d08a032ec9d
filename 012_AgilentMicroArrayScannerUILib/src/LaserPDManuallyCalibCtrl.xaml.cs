/*
 * Runs a wizard in which an operator calibrates one laser's power DAC and its external and
 * internal power ADC scaling from two power points, then applies, saves or rolls back the result.
 * OnSelected snapshots both lasers' scaling, and choosing a laser points CurLaser and
 * SavedLaserParams at one of them, so every Cur* property reads and writes that laser's
 * LaserParams. Steps 3 and 4 set a high and a low power and capture ADC readings once the laser is
 * stable, and step 5 solves the New* values from them. Apply, Save and Cancel push, persist or
 * restore values, and hardware work runs through RunWfTask with exit callbacks that finish on the
 * dispatcher.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for LaserPDManuallyCalibCtrl.xaml
    /// </summary>
    public partial class LaserPDManuallyCalibCtrl : CalibWizardBase, INotifyPropertyChanged
    {
        #region Member Variable
        /// <summary>
        /// Created in the constructor before InitializeComponent, because the frame's Initialized
        /// handler, raised while the XAML loads, is what places it in CameraPosCtrlFrame.
        /// </summary>
        protected CameraPositionCtrl CameraPosCtrl { get; set; }

        /// <summary>
        /// Null until a laser is picked on step 2 and again after Finish. While it is null every
        /// Cur* getter returns 0 and every Cur* setter stores nothing but still raises its
        /// notification.
        /// </summary>
        public Lasers CurLaser { get; protected set; }

        /// <summary>
        /// Powers here are in watts and are multiplied by 1000 for the text boxes. The constructor
        /// values are replaced on entry: step 3 takes the laser's CalibratedPower as the high point
        /// and step 4 uses a fixed 0.003 W as the low point.
        /// </summary>
        public double TargetPowerHi { get; protected set; }
        public double TargetPowerLo { get; protected set; }
        /// <summary>
        /// The value DoSetLaserPowerWF sends to the laser. UI handlers must set it before
        /// RunWfTask, because the worker reads it only when it runs.
        /// </summary>
        public double CurTargetPower { get; protected set; }

        /// <summary>
        /// Laser readings captured in OnSetLaserPowerFinished after a stable set on step 3 (Hi) or
        /// step 4 (Lo). Step 5 uses them as the two points of the ADC fit.
        /// </summary>
        public double  ExternalPowerHi { get; protected set; }
        public double  ExternalPowerLo { get; protected set; }

        /// <summary>
        /// Same capture as the external pair, taken from CurLaser.InternalPower and fitted
        /// separately on step 5.
        /// </summary>
        public double  InternalPowerHi { get; protected set; }
        public double  InternalPowerLo { get; protected set; }

        /// <summary>
        /// Start at -0.1 and are seeded with the target power on steps 3 and 4. Step 5 uses them as
        /// the measured side of both the DAC fit and the two ADC fits.
        /// </summary>
        public double  MeasuredPowerHi { get; protected set; }
        public double  MeasuredPowerLo { get; protected set; }

        /// <summary>
        /// Refers to the red or green snapshot object for the selected laser, not a copy, so Save
        /// updates the snapshot itself and Cancel restores from it.
        /// </summary>
        public LaserParamsClass SavedLaserParams{ get; protected set; }

        /// <summary>
        /// Watts added or removed per Inc/Dec click: 0.001 (1 mW) for coarse and 0.0001 (0.1 mW)
        /// for fine.
        /// </summary>
        protected double PowerStepSize { get; set; }

        /// <summary>
        /// Bound two-way to both wait-for-stable check boxes. The auto setter raises no
        /// notification, so the click handler raises it for the other box.
        /// </summary>
        public bool IsWaitForStableAsked { get; set; }
        /// <summary>
        /// Forces a stability wait whatever the check boxes say. It is set before the first power
        /// set on steps 3 and 4 and before Apply, and it is cleared after the next accepted result.
        /// </summary>
        protected bool ForcedWaitForStable { get; set; }

        /// <summary>
        /// Cleared whenever a laser is chosen and set after the first stable reading on the
        /// matching page.
        /// </summary>
        protected bool Is1stInputPowerHiSet { get; set; }
        protected bool Is1stInputPowerLoSet { get; set; }

        private double m_DACValCalibHi;
        private double m_DACValCalibLo;

        // UI elements
        private string m_LaserStatus = "Idle";

        /// <summary>
        /// Snapshots of each laser's six scaling values, filled by OnSelected. SavedLaserParams
        /// points at one of them once a laser is chosen.
        /// </summary>
        private LaserParamsClass m_SavedLaserParamsRed = new LaserParamsClass();
        private LaserParamsClass m_SavedLaserParamsGreen = new LaserParamsClass();
        #endregion

        #region Properties
        /// <summary>
        /// Drives two places: SetLaserCalibPower waits for variance stability only when it is true,
        /// and OnSetLaserPowerFinished accepts an unstable laser only when it is false.
        /// </summary>
        protected bool NeedWaitForVarianceStable
        {
            get { return (ForcedWaitForStable || IsWaitForStableAsked); }
        }

        /// <summary>
        /// Reads and writes the selected laser's parameters directly. The setter notifies the MWatt
        /// name because the text box is bound to the milliwatt property, not to this one.
        /// </summary>
        public double CurPowerDACFullScale
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.PowerDACFullScale);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.PowerDACFullScale = value;
                }
                OnPropertyChanged("CurPowerDACFullScaleMWatt");
            }
        }
        /// <summary>
        /// Same pass-through as the full-scale property, notifying the bound milliwatt offset
        /// property.
        /// </summary>
        public double CurPowerDACOffset
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.PowerDACOffset);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.PowerDACOffset = value;
                }
                OnPropertyChanged("CurPowerDACOffsetMWatt");
            }
        }
        /// <summary>
        /// Holds the step 5 result until Apply or Save copies it into the laser. Its backing field
        /// is declared further down and the setter refreshes the bound milliwatt text.
        /// </summary>
        public double NewPowerDACFullScale
        {
            get { return (m_NewPowerDACFullScale);}
            set
            {
                m_NewPowerDACFullScale = value;
                OnPropertyChanged("NewPowerDACFullScaleMWatt");
            }
        }
        public double NewPowerDACOffset
        {
            get { return (m_NewPowerDACOffset);}
            set
            {
                m_NewPowerDACOffset = value;
                OnPropertyChanged("NewPowerDACOffsetMWatt");
            }
        }

        /// <summary>
        /// The external ADC values are what the "ADC" text boxes show, so this setter notifies the
        /// CurPowerADC milliwatt property.
        /// </summary>
        public double CurExternalPowerADCFullScale
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.ExternalPowerADCFullScale);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.ExternalPowerADCFullScale = value;
                }
                OnPropertyChanged("CurPowerADCFullScaleMWatt");
            }
        }
        public double CurExternalPowerADCOffset
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.ExternalPowerADCOffset);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.ExternalPowerADCOffset = value;
                }
                OnPropertyChanged("CurPowerADCOffsetMWatt");
            }
        }

        /// <summary>
        /// The internal ADC values have no bound text box, so these setters raise no notification.
        /// </summary>
        public double CurInternalPowerADCFullScale
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.InternalPowerADCFullScale);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.InternalPowerADCFullScale = value;
                }
            }
        }
        public double CurInternalPowerADCOffset
        {
            get
            {
                if (CurLaser != null)
                {
                    return (CurLaser.LaserParams.InternalPowerADCOffset);
                }
                return 0;
            }
            set
            {
                if (CurLaser != null)
                {
                    CurLaser.LaserParams.InternalPowerADCOffset = value;
                }
            }
        }

        /// <summary>
        /// Result of the external two-point fit on step 5, notifying the bound NewPowerADC
        /// milliwatt property.
        /// </summary>
        public double NewExternalPowerADCFullScale
        {
            get { return (m_NewExternalPowerADCFullScale);}
            set
            {
                m_NewExternalPowerADCFullScale = value;
                OnPropertyChanged("NewPowerADCFullScaleMWatt");
            }
        }
        public double NewExternalPowerADCOffset
        {
            get { return (m_NewExternalPowerADCOffset);}
            set
            {
                m_NewExternalPowerADCOffset = value;
                OnPropertyChanged("NewPowerADCOffsetMWatt");
            }
        }

        /// <summary>
        /// Result of the internal fit on step 5. Nothing is bound to it, so there is no
        /// notification.
        /// </summary>
        public double NewInternalPowerADCFullScale
        {
            get { return (m_NewInternalPowerADCFullScale); }
            set
            {
                m_NewInternalPowerADCFullScale = value;
            }
        }
        public double NewInternalPowerADCOffset
        {
            get { return (m_NewInternalPowerADCOffset); }
            set
            {
                m_NewInternalPowerADCOffset = value;
            }
        }
        /// <summary>
        /// Shown by three text blocks, one for each of steps 3 to 5. It is also set from the
        /// workflow worker functions, not only from UI handlers.
        /// </summary>
        public string CurLaserStatus
        {
            get { return (m_LaserStatus); }
            set
            {
                m_LaserStatus = value;
                OnPropertyChanged("CurLaserStatus");
            }
        }

        private bool m_IsPowerAutoReadingEnabled;
        /// <summary>
        /// Raises its own change notification and is set to false when the wizard loads.
        /// </summary>
        public bool IsPowerAutoReadingEnabled
        {
            get { return (m_IsPowerAutoReadingEnabled); }
            set
            {
                m_IsPowerAutoReadingEnabled = value;
                OnPropertyChanged("IsPowerAutoReadingEnabled");
            }
        }

        /// <summary>
        /// Backing fields for the New* properties. They start at zero and stay there until step 5
        /// copies and solves them.
        /// </summary>
        private double m_NewPowerDACFullScale = 0;
        private double m_NewPowerDACOffset = 0;
        private double m_NewExternalPowerADCFullScale = 0;
        private double m_NewExternalPowerADCOffset = 0;
        private double m_NewInternalPowerADCFullScale = 0;
        private double m_NewInternalPowerADCOffset = 0;

        /// <summary>
        /// Any exact inequality across the six New/Cur pairs counts as a change. Before step 5
        /// runs, the New* values are still 0, so a laser whose DAC full scale is 0.020 already
        /// reports true; once step 5 has copied values and both fits were skipped, it reports
        /// false.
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
                    return (true);
                }
                return (false);
            }
        }
        /// <summary>
        /// Read-only milliwatt views used only as binding sources. They refresh when the matching
        /// watt setter, or a laser change, raises their names.
        /// </summary>
        public double CurPowerDACFullScaleMWatt
        {
            get { return (Lasers.WattToMWatt(CurPowerDACFullScale)); }
        }
        public double CurPowerDACOffsetMWatt
        {
            get { return (Lasers.WattToMWatt(CurPowerDACOffset)); }
        }
        public double CurPowerADCOffsetMWatt
        {
            get { return (Lasers.WattToMWatt(CurExternalPowerADCOffset)); }
        }
        public double CurPowerADCFullScaleMWatt
        {
            get { return (Lasers.WattToMWatt(CurExternalPowerADCFullScale)); }
        }
        public double NewPowerDACFullScaleMWatt
        {
            get { return (Lasers.WattToMWatt(NewPowerDACFullScale)); }
        }
        public double NewPowerDACOffsetMWatt
        {
            get { return (Lasers.WattToMWatt(NewPowerDACOffset)); }
        }
        public double NewPowerADCOffsetMWatt
        {
            get { return (Lasers.WattToMWatt(NewExternalPowerADCOffset)); }
        }
        public double NewPowerADCFullScaleMWatt
        {
            get { return (Lasers.WattToMWatt(NewExternalPowerADCFullScale)); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The scanner manager is passed to both the base wizard and the camera control.
        /// </summary>
        public LaserPDManuallyCalibCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            CameraPosCtrl = new CameraPositionCtrl(scannerMgr);
            CameraPosCtrl.FlipVertical = true;

            // Script run later by OnSaveAnalysisClick when the default script is not used.
            CurScriptFilePath = ScriptFilesRootPath + @"\CheckOut\CO6-Laser\A3_Calib_SaveResult.cs";

            InitializeComponent();

            // Set wizard control object for page validation
            WizardCtrl = wizard;

            // Set wizard button states
            EnablePageButtons(InfoPage, true);

            cbNewSession.IsChecked = true;

            // With CurLaser null at this point, the Cur* assignments below store nothing, and
            // their getters keep returning 0 until a laser is picked. Only the New* fields really
            // take these values.
            CurLaser = null;
            TargetPowerHi = 0.016;
            TargetPowerLo = 0.04;
            CurTargetPower = TargetPowerHi;
            MeasuredPowerHi = -0.1;
            MeasuredPowerLo = -0.1;
            CurPowerDACFullScale = 0.020;
            CurPowerDACOffset = 0.0;
            NewPowerDACFullScale = 0.0;
            NewPowerDACOffset = 0.0;
            CurExternalPowerADCFullScale = 0.025;
            CurExternalPowerADCOffset = 0.0;
            CurInternalPowerADCFullScale = 0.025;
            CurInternalPowerADCOffset = 0.0;
            NewExternalPowerADCFullScale = 0.0;
            NewExternalPowerADCOffset = 0.0;
            NewInternalPowerADCFullScale = 0.0;
            NewInternalPowerADCOffset = 0.0;

			m_DACValCalibHi = 0.8;
			m_DACValCalibLo = 0.2;
            // Both flags start true, so the first power set after entering a page always waits for
            // stability.
            ForcedWaitForStable = true;
            IsWaitForStableAsked = true;

            Is1stInputPowerHiSet = false;
            Is1stInputPowerLoSet = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Clears the frame before adding the control so it is hosted once. It also subscribes to
        /// the control's property changes.
        /// </summary>
        private void OnCameraPosCtrlFrame_Initialized(object sender, EventArgs e)
        {
            CameraPosCtrlFrame.Children.Clear();
            if (CameraPosCtrl != null)
            {
                CameraPosCtrlFrame.Children.Add(CameraPosCtrl);
                // Register event handler
                CameraPosCtrl.PropertyChanged += OnCameraPosCtrlPropertyChanged;
            }
        }

        private void OnCameraPosCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void OnCameraPosCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Coarse steps are the default on both power pages, matching the 1 mW step size set here.
        /// </summary>
        private void wizard_Initialized(object sender, EventArgs e)
        {
            rbHiPowerCoarseStep.IsChecked = true;
            rbLoPowerCoarseStep.IsChecked = true;
            PowerStepSize = 0.001;
        }

        /// <summary>
        /// Lets the base class set the navigation buttons for each newly shown page.
        /// </summary>
        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Restores only when at least one of the six current values differs from the snapshot. The
        /// Cur setters write the snapshot back into LaserParams and SetCalibrationFactors applies
        /// it; any exception is swallowed, so Cancel always ends on the report page.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            //into report page  to restore changes
            if (SavedLaserParams != null &&
                (SavedLaserParams.PowerDACFullScale != CurPowerDACFullScale ||
                SavedLaserParams.PowerDACOffset != CurPowerDACOffset ||
                // Power ADC
                SavedLaserParams.InternalPowerADCFullScale != CurInternalPowerADCFullScale ||
                SavedLaserParams.InternalPowerADCOffset != CurInternalPowerADCOffset ||
                SavedLaserParams.ExternalPowerADCFullScale != CurExternalPowerADCFullScale ||
                SavedLaserParams.ExternalPowerADCOffset != CurExternalPowerADCOffset))
            {
                try
                {
                    CurPowerDACFullScale = SavedLaserParams.PowerDACFullScale;
                    CurPowerDACOffset = SavedLaserParams.PowerDACOffset;
                    // Power ADC
                    CurExternalPowerADCFullScale = SavedLaserParams.ExternalPowerADCFullScale;
                    CurExternalPowerADCOffset = SavedLaserParams.ExternalPowerADCOffset;
                    // PD ADC
                    CurInternalPowerADCFullScale = SavedLaserParams.InternalPowerADCFullScale;
                    CurInternalPowerADCOffset = SavedLaserParams.InternalPowerADCOffset;
                    CurLaser.SetCalibrationFactors();
                    Lasers.SelectedForCalibration = null;
                }
                catch (Exception) { }
            }
            wizard.GoToPage(ReportPage);
        }

        /// <summary>
        /// CurLaser is cleared before the combo box is reset, so the SelectionChanged raised by
        /// index -1 finds no item and leaves step 2's Next disabled.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            CurLaser = null;

            cbLaser.IsEnabled = true;
            cbLaser.SelectedIndex = -1;
            wizard.GoToPage(InfoPage);
            Lasers.SelectedForCalibration = null;
        }

        /// <summary>
        /// Bindings are built in code with this control as Source, so no DataContext is needed.
        /// Each one is one-way except the check-box binding, which is shared by both boxes and
        /// writes back the flag.
        /// </summary>
        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
            Binding curPowerDACFullScaleBind = new Binding("CurPowerDACFullScaleMWatt");
            curPowerDACFullScaleBind.Source = this;
            curPowerDACFullScaleBind.Mode = BindingMode.OneWay;
            txCurDACFullScale.SetBinding(TextBox.TextProperty, curPowerDACFullScaleBind);
            Binding curPowerDACOffsetBind = new Binding("CurPowerDACOffsetMWatt");
            curPowerDACOffsetBind.Source = this;
            curPowerDACOffsetBind.Mode = BindingMode.OneWay;
            txCurDACOffset.SetBinding(TextBox.TextProperty, curPowerDACOffsetBind);
             Binding NewPowerDACFullScaleBind = new Binding("NewPowerDACFullScaleMWatt");
            NewPowerDACFullScaleBind.Source = this;
            NewPowerDACFullScaleBind.Mode = BindingMode.OneWay;
            txNewDACFullScale.SetBinding(TextBox.TextProperty, NewPowerDACFullScaleBind);
            Binding NewPowerDACOffsetBind = new Binding("NewPowerDACOffsetMWatt");
            NewPowerDACOffsetBind.Source = this;
            NewPowerDACOffsetBind.Mode = BindingMode.OneWay;
            txNewDACOffset.SetBinding(TextBox.TextProperty, NewPowerDACOffsetBind);

            Binding CurPowerADCFullScaleBind = new Binding("CurPowerADCFullScaleMWatt");
            CurPowerADCFullScaleBind.Source = this;
            CurPowerADCFullScaleBind.Mode = BindingMode.OneWay;
            txCurADCFullScale.SetBinding(TextBox.TextProperty, CurPowerADCFullScaleBind);
            Binding CurPowerADCOffsetBind = new Binding("CurPowerADCOffsetMWatt");
            CurPowerADCOffsetBind.Source = this;
            CurPowerADCOffsetBind.Mode = BindingMode.OneWay;
            txCurADCOffset.SetBinding(TextBox.TextProperty, CurPowerADCOffsetBind);
            Binding NewPowerADCFullScaleBind = new Binding("NewPowerADCFullScaleMWatt");
            NewPowerADCFullScaleBind.Source = this;
            NewPowerADCFullScaleBind.Mode = BindingMode.OneWay;
            txNewADCFullScale.SetBinding(TextBox.TextProperty, NewPowerADCFullScaleBind);
            Binding NewPowerADCOffsetBind = new Binding("NewPowerADCOffsetMWatt");
            NewPowerADCOffsetBind.Source = this;
            NewPowerADCOffsetBind.Mode = BindingMode.OneWay;
            txNewADCOffset.SetBinding(TextBox.TextProperty, NewPowerADCOffsetBind);

            Binding curStageStatusCalibHiBind = new Binding("CurLaserStatus");
            curStageStatusCalibHiBind.Source = this;
            curStageStatusCalibHiBind.Mode = BindingMode.OneWay;
            tbStep3LaserStatus.SetBinding(TextBlock.TextProperty, curStageStatusCalibHiBind);
            Binding curStageStatusCalibLoBind = new Binding("CurLaserStatus");
            curStageStatusCalibLoBind.Source = this;
            curStageStatusCalibLoBind.Mode = BindingMode.OneWay;
            tbStep4LaserStatus.SetBinding(TextBlock.TextProperty, curStageStatusCalibLoBind);
            Binding curStageStatusCalibDACBind = new Binding("CurLaserStatus");
            curStageStatusCalibDACBind.Source = this;
            curStageStatusCalibDACBind.Mode = BindingMode.OneWay;
            tbStep5LaserStatus.SetBinding(TextBlock.TextProperty, curStageStatusCalibDACBind);

            Binding isWaitForStableAskedBind = new Binding("IsWaitForStableAsked");
            isWaitForStableAskedBind.Source = this;
            isWaitForStableAskedBind.Mode = BindingMode.TwoWay;
            chkBoxWaitForStableHi.SetBinding(ToggleButton.IsCheckedProperty, isWaitForStableAskedBind);
            chkBoxWaitForStableLo.SetBinding(ToggleButton.IsCheckedProperty, isWaitForStableAskedBind);

            IsPowerAutoReadingEnabled = false;
        }
        /// <summary>
        /// Empty body.
        /// </summary>
        private void ResetWizard()
        {
        }

        /// <summary>
        /// Going back to step 1 clears the laser marked for calibration.
        /// </summary>
        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            Lasers.SelectedForCalibration = null;
        }

        /// <summary>
        /// Step 2 can only move on once a laser has been chosen.
        /// </summary>
        private void Step2Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            Step2Page.NextButtonEnabled = (CurLaser != null);
        }

        /// <summary>
        /// Step 3 reacts only when it is reached with Next or Back. It first reloads the chosen
        /// laser's DAC scaling from the read/write instrument config, picking red keys for "Red"
        /// and green keys otherwise, and keeps the current values if that throws. It then locks the
        /// page and starts the high-power workflow.
        /// </summary>
        private void Step3Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            PowerStepSize = (rbHiPowerCoarseStep.IsChecked.Value) ? 0.001 : 0.0001;
            if ((e.SelectionFlags & (QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.NextPageCommand | QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.PreviousPageCommand)) != 0)
            {
                try
                {
                    // backup existed config from cc1_rw
                    Config instrConfig = ScannerMgr.ConfigMgr.GetInstrReadWriteDefaultConfig();
                    if (instrConfig != null)
                    {
                        if (CurLaser.LaserName == "Red")
                        {
                            CurPowerDACFullScale = instrConfig.GetDouble((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.FlashValues.PowerDACFullScale);
                            CurPowerDACOffset = instrConfig.GetDouble((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.FlashValues.PowerDACOffset);
                        }
                        else
                        {
                            CurPowerDACFullScale = instrConfig.GetDouble((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.FlashValues.PowerDACFullScale);
                            CurPowerDACOffset = instrConfig.GetDouble((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.FlashValues.PowerDACOffset);
                        }
                    }
                }
                catch (Exception) { }

                try
                {
                    // Disable control buttons
                    cbLaser.IsEnabled = false;
                    Step3Page.BackButtonEnabled = false;
                    Step3Page.NextButtonEnabled = false;
                    btnHiPowerInc.IsEnabled = false;
                    btnHiPowerDec.IsEnabled = false;
                    // The high point is whatever CalibratedPower the laser reports, for example
                    // 0.016 W shown as "16".
                    TargetPowerHi = CurLaser.LaserParams.CalibratedPower;
                    CurTargetPower = TargetPowerHi;
                    txtHiPwr.Text = Convert.ToString(CurTargetPower*1000);
                    //save current laser power as initial target power to decide adding or decreasing is needed
                    MeasuredPowerHi = TargetPowerHi;
                    txtMeasuredPwrHi.Text = Convert.ToString(MeasuredPowerHi*1000);

                    ForcedWaitForStable = true;
                    // The page, the Inc/Dec buttons and the laser combo stay disabled until
                    // OnSetLaserPowerFinished re-enables them.
                    RunWfTask("SetLaserHiPower", new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
                }
                catch (Exception)
                {
                    cbLaser.IsEnabled = true;
                    Step3Page.BackButtonEnabled = true;
                    Step3Page.NextButtonEnabled = true;
                }
            }
        }
       
        /// <summary>
        /// Same flow as step 3 for the low point, but without the config reload and with a fixed 3
        /// mW target.
        /// </summary>
        private void Step4Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            PowerStepSize = (rbLoPowerCoarseStep.IsChecked.Value) ? 0.001 : 0.0001;
            if ((e.SelectionFlags & (QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.NextPageCommand | QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.PreviousPageCommand)) != 0)
            {
                try
                {
                    // Disable control buttons
                    cbLaser.IsEnabled = false;
                    Step4Page.BackButtonEnabled = false;
                    Step4Page.NextButtonEnabled = false;
                    btnLoPowerInc.IsEnabled = false;
                    btnLoPowerDec.IsEnabled = false;
                    TargetPowerLo = 0.003;
                    CurTargetPower = TargetPowerLo;
                    txtLoPwr.Text = Convert.ToString(CurTargetPower*1000);
                    //save current laser power as initial target power to decide adding or decreasing is needed
                    MeasuredPowerLo = TargetPowerLo;
                    txtMeasuredPwrLo.Text = Convert.ToString(MeasuredPowerLo*1000);

                    ForcedWaitForStable = true;
                    RunWfTask("SetLaserLoPower", new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
                }
                catch (Exception)
                {
                    cbLaser.IsEnabled = true;
                    Step4Page.BackButtonEnabled = true;
                    Step4Page.NextButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Runs only when the page is reached with Next or Back. It first copies all six current
        /// values into New* so that any fit skipped by its guard leaves that pair unchanged, then
        /// solves the DAC and ADC pairs from the two captured points.
        /// </summary>
        private void Step5Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            if ((e.SelectionFlags & (QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.NextPageCommand | QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags.PreviousPageCommand)) != 0)
            {
                // calculate the new set
                double pwrScale = 0.0;
                NewPowerDACFullScale = CurPowerDACFullScale;
                NewPowerDACOffset = CurPowerDACOffset;
                NewExternalPowerADCFullScale = CurExternalPowerADCFullScale;
                NewExternalPowerADCOffset = CurExternalPowerADCOffset;
                NewInternalPowerADCFullScale = CurInternalPowerADCFullScale;
                NewInternalPowerADCOffset = CurInternalPowerADCOffset;

                // First DAC setting (power control)
                double valHi;
                double valLo;
                // Both guards keep the denominators below from being zero. If either fails, the
                // new DAC values keep the current ones set above, so Apply leaves them unchanged.
                if ((TargetPowerHi != TargetPowerLo) &&
                    (TargetPowerHi != CurPowerDACOffset))
                {
                    // Fits a line of measured power against requested power through the high and
                    // low points and evaluates it at the current offset and full scale. Example
                    // with offset 0, full scale 0.020, targets 0.016 and 0.003, measured 0.015 and
                    // 0.0025: valHi 0.000045, valLo 0.00004, new offset 0.000005/-0.013 =
                    // -0.000385.
                    valHi = (TargetPowerLo - CurPowerDACOffset) * MeasuredPowerHi;
                    valLo = (TargetPowerHi - CurPowerDACOffset) * MeasuredPowerLo;
                    NewPowerDACOffset = (valHi - valLo) / (TargetPowerLo - TargetPowerHi);
                    // The unrounded offset is used here, since rounding happens afterwards.
                    // Continuing the example: (0.015 + 0.000385) * 0.020 = 0.000308, divided by
                    // 0.016 gives 0.019231, and adding the offset gives 0.018846.
                    pwrScale = ((MeasuredPowerHi - NewPowerDACOffset) * (CurPowerDACFullScale - CurPowerDACOffset));
                    NewPowerDACFullScale = (pwrScale / (TargetPowerHi - CurPowerDACOffset)) + NewPowerDACOffset;

                    // truncate the results
                    NewPowerDACOffset = Math.Round(NewPowerDACOffset, 6);
                    NewPowerDACFullScale = Math.Round(NewPowerDACFullScale, 6);
                }

                // Second ADC setting (power calibration)
                // apply two point calibration also so the power calibration curves can be calculated
                // Solution: http://mathworld.wolfram.com/HyperbolicSystemofEquations.html
                // Note: the ADC signs could be either direction. For example, +ADC from AMP, and -ADC from Sensor
                if ((ExternalPowerHi != ExternalPowerLo) &&
                    (ExternalPowerHi + CurExternalPowerADCOffset != 0))
                {
                    // Each reading is first normalised against the current ADC range, then the two
                    // equations P = S + C * Z are solved for the new full scale S and offset Z by
                    // elimination.
                    double d = CurExternalPowerADCFullScale - CurExternalPowerADCOffset;
                    double ratioHi = (ExternalPowerHi - CurExternalPowerADCOffset) / d;
                    double ratioLo = (ExternalPowerLo - CurExternalPowerADCOffset) / d;
                    double PHi = MeasuredPowerHi / ratioHi; //PBeam
                    double PLo = MeasuredPowerLo / ratioLo;
                    double C1 = (1 - ratioHi) / ratioHi; // Tz/(S-Tz)
                    double C2 = (1 - ratioLo) / ratioLo;
                    // Example with full scale 0.025, offset 0, readings 0.02 and 0.004, measured
                    // 0.015 and 0.0025: ratios 0.8 and 0.16, P 0.01875 and 0.015625, C 0.25 and
                    // 5.25, so the offset is 0.003125 / -5 = -0.000625 and the full scale is
                    // 0.01875 + 0.00015625 = 0.018906.
                    NewExternalPowerADCOffset = Math.Round((PHi - PLo) / (C1 - C2), 6);
                    NewExternalPowerADCFullScale = Math.Round(PHi - C1 * NewExternalPowerADCOffset, 6);
                }
                // Same solution as the external ADC, using the internal readings but the same
                // measured powers.
                if ((InternalPowerHi != InternalPowerLo) &&
                    (InternalPowerHi + CurInternalPowerADCOffset != 0))
                {
                    double d = CurInternalPowerADCFullScale - CurInternalPowerADCOffset;
                    double ratioHi = (InternalPowerHi - CurInternalPowerADCOffset) / d;
                    double ratioLo = (InternalPowerLo - CurInternalPowerADCOffset) / d;
                    double PHi = MeasuredPowerHi / ratioHi; //PBeam
                    double PLo = MeasuredPowerLo / ratioLo;
                    double C1 = (1 - ratioHi) / ratioHi; // Tz/(S-Tz)
                    double C2 = (1 - ratioLo) / ratioLo;
                    NewInternalPowerADCOffset = Math.Round((PHi - PLo) / (C1 - C2), 6);
                    NewInternalPowerADCFullScale = Math.Round(PHi - C1 * NewInternalPowerADCOffset, 6);
                }
            }
        }
        /// <summary>
        /// IsCanceled comes from the base wizard and picks the wording of the report.
        /// </summary>
        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            txReportMsg.Text = string.Format("Laser power and PD manual calibration {0}.", IsCanceled ? "canceled" : "completed");
        }

        /// <summary>
        /// Snapshots all six scaling values of both lasers each time this wizard is selected. That
        /// snapshot is what Cancel restores and what Save later overwrites for the chosen laser.
        /// </summary>
        public override void OnSelected()
        {
            if (ScannerMgr != null)
            {
                m_SavedLaserParamsRed.PowerDACFullScale = ScannerMgr.Instrument.RedLaser.LaserParams.PowerDACFullScale;
                m_SavedLaserParamsRed.PowerDACOffset = ScannerMgr.Instrument.RedLaser.LaserParams.PowerDACOffset;
                // Power ADC
                m_SavedLaserParamsRed.ExternalPowerADCFullScale = ScannerMgr.Instrument.RedLaser.LaserParams.ExternalPowerADCFullScale;
                m_SavedLaserParamsRed.ExternalPowerADCOffset = ScannerMgr.Instrument.RedLaser.LaserParams.ExternalPowerADCOffset;
                // PD ADC
                m_SavedLaserParamsRed.InternalPowerADCFullScale = ScannerMgr.Instrument.RedLaser.LaserParams.InternalPowerADCFullScale;
                m_SavedLaserParamsRed.InternalPowerADCOffset = ScannerMgr.Instrument.RedLaser.LaserParams.InternalPowerADCOffset;

                m_SavedLaserParamsGreen.PowerDACFullScale = ScannerMgr.Instrument.GreenLaser.LaserParams.PowerDACFullScale;
                m_SavedLaserParamsGreen.PowerDACOffset = ScannerMgr.Instrument.GreenLaser.LaserParams.PowerDACOffset;
                // Power ADC
                m_SavedLaserParamsGreen.ExternalPowerADCFullScale = ScannerMgr.Instrument.GreenLaser.LaserParams.ExternalPowerADCFullScale;
                m_SavedLaserParamsGreen.ExternalPowerADCOffset = ScannerMgr.Instrument.GreenLaser.LaserParams.ExternalPowerADCOffset;
                // PD ADC
                m_SavedLaserParamsGreen.InternalPowerADCFullScale = ScannerMgr.Instrument.GreenLaser.LaserParams.InternalPowerADCFullScale;
                m_SavedLaserParamsGreen.InternalPowerADCOffset = ScannerMgr.Instrument.GreenLaser.LaserParams.InternalPowerADCOffset;
            }
        }
        #endregion

        /// <summary>
        /// Reports a change whenever any New value differs from the laser's current one.
        /// </summary>
        protected override bool IsFlashModified()
        {
            return IsCurPowerScalingModified;
        }
        /// <summary>
        /// Copies each changed New value into the laser through the Cur setters and reapplies
        /// calibration factors only if something changed. It always pushes the laser's parameters
        /// into the instrument config and saves that config.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            bool isModified = false;

            if (CurPowerDACFullScale != NewPowerDACFullScale)
            {
                CurPowerDACFullScale = NewPowerDACFullScale;
                isModified = true;
            }
            if (CurPowerDACOffset != NewPowerDACOffset)
            {
                CurPowerDACOffset = NewPowerDACOffset;
                isModified = true;
            }

            // Power AMP
            if (CurExternalPowerADCFullScale != NewExternalPowerADCFullScale)
            {
                CurExternalPowerADCFullScale = NewExternalPowerADCFullScale;
                isModified = true;
            }
            if (CurExternalPowerADCOffset != NewExternalPowerADCOffset)
            {
                CurExternalPowerADCOffset = NewExternalPowerADCOffset;
                isModified = true;
            }
            // PD
            if (CurInternalPowerADCFullScale != NewInternalPowerADCFullScale)
            {
                CurInternalPowerADCFullScale = NewInternalPowerADCFullScale;
                isModified = true;
            }
            if (CurInternalPowerADCOffset != NewInternalPowerADCOffset)
            {
                CurInternalPowerADCOffset = NewInternalPowerADCOffset;
                isModified = true;
            }

            if (isModified)
            {
                CurLaser.SetCalibrationFactors();
            }
            CurLaser.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        /// <summary>
        /// Empty handler, like the three below it.
        /// </summary>
        private void OnEnableISChecked(object sender, RoutedEventArgs e)
        {
            // do nothing
        }

        private void OnZeroISBackgroundClick(object sender, RoutedEventArgs e)
        {
            // do nothing
        }

        private void OnISPositionXYClick(object sender, RoutedEventArgs e)
        {
            // do nothing
        }

        private void OnRecordISReadClick(object sender, RoutedEventArgs e)
        {
            // do nothing
        }

        /// <summary>
        /// Selecting a laser locks the combo and step 2's navigation until the enable workflow
        /// finishes. The item's text decides the laser: "Red" picks red, and any other text picks
        /// green together with the green snapshot.
        /// </summary>
        private void OnLaserSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem != null)
            {
                cbLaser.IsEnabled = false;
                Step2Page.BackButtonEnabled = false;
                Step2Page.NextButtonEnabled = false;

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
                Lasers.SelectedForCalibration = CurLaser;
                Is1stInputPowerHiSet = false;
                Is1stInputPowerLoSet = false;

                // Update laser UI
                OnPropertyChanged("CurPowerDACFullScaleMWatt");
                OnPropertyChanged("CurPowerDACOffsetMWatt");
                OnPropertyChanged("CurPowerADCFullScaleMWatt");
                OnPropertyChanged("CurPowerADCOffsetMWatt");
                try
                {
                    RunWfTask("EnableLaserForCalib", new UITaskWorkflow.UITaskDelegate(DoEnableLaserForCalibWF),
                        new UITaskWorkflow.WfExitCallbackEx(OnEnableLaserForCalibWFExit));
                }
                catch (Exception)
                {
                    cbLaser.IsEnabled = true;
                    Step2Page.BackButtonEnabled = true;
                    Step2Page.NextButtonEnabled = true;
                }
            }
            // Runs for every selection change. With no item, as after Finish sets the index to -1,
            // it simply disables Next while no laser is set.
            Step2Page.NextButtonEnabled = (CurLaser != null);
        }

        /// <summary>
        /// Takes effect on the next Inc/Dec click without resending power.
        /// </summary>
        private void OnPowerFineStep_Click(object sender, RoutedEventArgs e)
        {
            PowerStepSize = 0.0001;
        }

        private void OnPowerCoarseStep_Click(object sender, RoutedEventArgs e)
        {
            PowerStepSize = 0.001;
        }

        /// <summary>
        /// Steps the target on the current page by PowerStepSize and sends it. Any page other than
        /// step 3 is treated as the low page. The first increment of CurTargetPower is overwritten
        /// below by the page target, so a high target of 0.016 in coarse mode becomes 0.017 and
        /// shows "17".
        /// </summary>
        private void OnPowerInc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurTargetPower += PowerStepSize;
                string task = string.Empty;

                if (wizard.SelectedPage == Step3Page)
                {
                    task = "SetLaserHiPower";
                    btnHiPowerInc.IsEnabled = false;
                    btnHiPowerDec.IsEnabled = false;
                    TargetPowerHi += PowerStepSize;
                    CurTargetPower = TargetPowerHi;
                    txtHiPwr.Text = Convert.ToString(CurTargetPower*1000);
                }
                else
                {
                    task = "SetLaserLoPower";
                    btnLoPowerInc.IsEnabled = false;
                    btnLoPowerDec.IsEnabled = false;
                    TargetPowerLo += PowerStepSize;
                    CurTargetPower = TargetPowerLo;
                    txtLoPwr.Text = Convert.ToString(CurTargetPower*1000);
                }
                // Navigation is locked here and restored by OnSetLaserPowerFinished.
                wizard.SelectedPage.NextButtonEnabled = false;
                wizard.SelectedPage.BackButtonEnabled = false;
                RunWfTask(task, new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                    new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
            }
            catch (Exception)
            {
                cbLaser.IsEnabled = true;
                wizard.SelectedPage.BackButtonEnabled = true;
                wizard.SelectedPage.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Mirror of the increment handler: it subtracts one step from the current page's target
        /// and sends that value unchanged.
        /// </summary>
        private void OnPowerDec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string task = string.Empty;

                if (wizard.SelectedPage == Step3Page)
                {
                    task = "SetLaserHiPower";
                    btnHiPowerInc.IsEnabled = false;
                    btnHiPowerDec.IsEnabled = false;
                    TargetPowerHi -= PowerStepSize;
                    CurTargetPower = TargetPowerHi;
                    txtHiPwr.Text = Convert.ToString(CurTargetPower*1000);
                }
                else
                {
                    task = "SetLaserLoPower";
                    btnLoPowerInc.IsEnabled = false;
                    btnLoPowerDec.IsEnabled = false;
                    TargetPowerLo -= PowerStepSize;
                    CurTargetPower = TargetPowerLo;
                    txtLoPwr.Text = Convert.ToString(CurTargetPower*1000);
                }
                wizard.SelectedPage.NextButtonEnabled = false;
                wizard.SelectedPage.BackButtonEnabled = false;
                RunWfTask(task, new UITaskWorkflow.UITaskDelegate(DoSetLaserPowerWF),
                    new UITaskWorkflow.WfExitCallbackEx(OnSetLaserPowerWFExit));
            }
            catch (Exception)
            {
                cbLaser.IsEnabled = true;
                wizard.SelectedPage.BackButtonEnabled = true;
                wizard.SelectedPage.NextButtonEnabled = true;
            }
        }


        /// <summary>
        /// Applies the step 5 results to the laser on a workflow and re-emits power with them. All
        /// inputs stay locked until OnApplyResultsFinished.
        /// </summary>
        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                cbLaser.IsEnabled = false;
                btApplyResults.IsEnabled = false;
                wizard.SelectedPage.BackButtonEnabled = false;
                wizard.SelectedPage.NextButtonEnabled = false;

                RunWfTask("SetLaserValidatePower", new UITaskWorkflow.UITaskDelegate(ApplyCalibResults),
                    new UITaskWorkflow.WfExitCallbackEx(OnDoApplyResultsWFExit));
            }
            catch (Exception)
            {
                cbLaser.IsEnabled = true;
                btApplyResults.IsEnabled = true;
                wizard.SelectedPage.BackButtonEnabled = true;
                wizard.SelectedPage.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Writes the results to the laser and config, then copies the now-current values into the
        /// snapshot. A later Cancel therefore restores the saved values instead of the pre-wizard
        /// ones. Any failure is reported in a message box and logged.
        /// </summary>
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateFlashFile();

                SavedLaserParams.PowerDACFullScale = CurPowerDACFullScale;
                SavedLaserParams.PowerDACOffset = CurPowerDACOffset;
                // Power ADC
                SavedLaserParams.ExternalPowerADCFullScale = CurExternalPowerADCFullScale;
                SavedLaserParams.ExternalPowerADCOffset = CurExternalPowerADCOffset;
                // PD ADC
                SavedLaserParams.InternalPowerADCFullScale = CurInternalPowerADCFullScale;
                SavedLaserParams.InternalPowerADCOffset = CurInternalPowerADCOffset;

                // IsCurPowerScalingModified is computed, so bindings to it only update when its
                // name is raised.
                OnPropertyChanged("IsCurPowerScalingModified");
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Save to flash failed.\r\n\r\n{0}", exp.Message));
                Agilent.MicroArrayScanner.LogLib.Logger.Instance.LogException(exp.Message);
            }
        }

#region UITaskWorkflow work functions and callback
        //
        // Worker function for workflow
        //
        protected WorkflowResult.ResultCodes DoEnableLaserForCalibWF()
        {
            // A failure leaves by rethrowing to the workflow, so only Success is ever returned.
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                EnableLaserForCalib(true);
            }
            catch
            {
                result = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return (result);
        }

        /// <summary>
        /// Queues the follow-up on the application dispatcher at Normal priority so that controls
        /// are only touched on the UI thread.
        /// </summary>
        protected void OnEnableLaserForCalibWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnEnableLaserForCalibFinished));
        }

        /// <summary>
        /// Re-enables what OnLaserSelectionChanged locked and marks the laser enabled.
        /// </summary>
        protected void OnEnableLaserForCalibFinished()
        {
            EnablePageButtons(wizard.SelectedPage, true);
            CurLaserStatus = "Laser enabled";
            cbLaser.IsEnabled = true;
            wizard.SelectedPage.NextButtonEnabled = true;
            wizard.SelectedPage.BackButtonEnabled = true;
        }

        //
        // Worker function for workflow
        //
        protected WorkflowResult.ResultCodes DoSetLaserPowerWF()
        {
            // Sends CurTargetPower as it stands when the worker runs.
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                SetLaserCalibPower(CurTargetPower);
            }
            catch
            {
                result = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return (result);
        }

        protected void OnSetLaserPowerWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnSetLaserPowerFinished));
        }

        /// <summary>
        /// Accepts the result when the laser is stable or no wait is required. On step 3 or 4 it
        /// then captures the external and internal readings for that point and clears the forced
        /// wait, so later Inc/Dec sets follow only the check boxes. An unstable laser blocks Next
        /// and leaves Inc/Dec disabled, while Back is always restored.
        /// </summary>
        protected void OnSetLaserPowerFinished()
        {
            EnablePageButtons(wizard.SelectedPage, true);
            cbLaser.IsEnabled = true;

            // IsVarianceStable is called first, so it is queried even when no wait is needed.
            if (CurLaser.IsVarianceStable() || !NeedWaitForVarianceStable)
            {
                CurLaserStatus = "Laser ready";
                if (wizard.SelectedPage == Step3Page)
                {
                    ExternalPowerHi = CurLaser.ExternalPower;
                    InternalPowerHi = CurLaser.InternalPower;
                    Step3Page.NextButtonEnabled = true;
                    if (!Is1stInputPowerHiSet)
                    {
                        Is1stInputPowerHiSet = true;
                    }
                }
                else if (wizard.SelectedPage == Step4Page)
                {
                    ExternalPowerLo = CurLaser.ExternalPower;
                    InternalPowerLo = CurLaser.InternalPower;
                    Step4Page.NextButtonEnabled = true;
                    if (!Is1stInputPowerLoSet)
                    {
                        Is1stInputPowerLoSet = true;
                    }
                }
                if (ForcedWaitForStable)
                {
                    ForcedWaitForStable = false;
                }
                btnHiPowerInc.IsEnabled = true;
                btnHiPowerDec.IsEnabled = true;
                btnLoPowerInc.IsEnabled = true;
                btnLoPowerDec.IsEnabled = true;
            }
            else
            {
                CurLaserStatus = "Laser is not stable";
                wizard.SelectedPage.NextButtonEnabled = false;
                MessageBox.Show(string.Format("{0} laser is not stable, please try the calibration later", CurLaser.LaserName));
            }
            wizard.SelectedPage.BackButtonEnabled = true;
        }

        //
        // Worker function for workflow
        //
        protected WorkflowResult.ResultCodes ApplyCalibResults()
        {
            // Same pattern as the other workers: Success or a rethrown exception.
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;
            try
            {
                DoApplyCalibResults();
            }
            catch
            {
                result = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return (result);
        }
        protected void OnDoApplyResultsWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnApplyResultsFinished));
        }
        /// <summary>
        /// Stability is only reported here. Next is enabled whether or not the laser is stable.
        /// </summary>
        protected void OnApplyResultsFinished()
        {
            EnablePageButtons(wizard.SelectedPage, true);
            cbLaser.IsEnabled = true;

            if (CurLaser.IsVarianceStable())
            {
                CurLaserStatus = "Laser ready";
            }
            else
            {
                CurLaserStatus = "Laser is not stable";
                MessageBox.Show(string.Format("{0} laser is not stable, please try the calibration later", CurLaser.LaserName));
            }
            btApplyResults.IsEnabled = true;
            wizard.SelectedPage.NextButtonEnabled = true;
            wizard.SelectedPage.BackButtonEnabled = true;
        }
#endregion

#region Calibration functions
        /// <summary>
        /// Enables and waits for the TEC of CurLaser, then puts the other laser in standby, chosen
        /// by comparing against the instrument's red laser instance.
        /// </summary>
        protected void EnableLaserForCalib(bool bRed)
        {
            // make sure it's drive is on
            CurLaser.Enable();
            // wait for TEC to stabilize if necessary
            CurLaser.WaitForTEC();
            if (CurLaser == ScannerMgr.Instrument.RedLaser)
            {
                ScannerMgr.Instrument.GreenLaser.Standby();
            }
            else
            {
                ScannerMgr.Instrument.RedLaser.Standby();
            }
        }

        /// <summary>
        /// Takes power in watts. The status text shows milliwatts, and the tolerance and COV limit
        /// written below stay in LaserParams after this call.
        /// </summary>
        protected void SetLaserCalibPower(double watt)
        {
            CurLaserStatus = string.Format("Set {0} laser power to {1} mWatt", CurLaser.LaserName, Lasers.WattToMWatt(watt));
            // energize the laser
            CurLaser.Enable();
            // wait for TEC to stabilize if necessary
            CurLaser.WaitForTEC();
            CurLaser.SetPower(watt);

            // have to change the tolerance to 0.01 in order to exit the stabilization loop
            // since internalPowerTarget min is 0.50 hard coded in Lasers.IsVarianceStable
            CurLaser.LaserParams.StabilityPowerTolerance = 0.01;
            CurLaser.LaserParams.StabilityCOVLimit = 0.01;
            // The loop body runs once, with i equal to 0, so at most one WaitForVarianceStable
            // call is made.
            if (NeedWaitForVarianceStable)
            {
                CurLaserStatus = "Waiting for laser stability ...";
                for (int i = 0; i < 2; i += 2)
                {
                    if (CurLaser.WaitForVarianceStable())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the workflow. The Cur setters write New* into LaserParams, SetCalibrationFactors
        /// applies them, and only then is CalibratedPower read and sent with a forced stability
        /// wait.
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

            // now change the power emit to new setting
            CurTargetPower = CurLaser.LaserParams.CalibratedPower;
            ForcedWaitForStable = true;
            SetLaserCalibPower(CurTargetPower);
        }

#endregion

        /// <summary>
        /// Runs the check-out script and locks all navigation until OnScriptRunFinished. A custom
        /// script must exist on disk, and a checked "new session" box starts new result info and a
        /// summary first.
        /// </summary>
        private void OnSaveAnalysisClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsUseDefaultScript)
                {
                    // Check script file name - required for run/pause/continue
                    if (CurScriptFilePath == "" || !File.Exists(CurScriptFilePath))
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr,
                            string.Format("Script file '{0}' not found.", CurScriptFilePath));
                        return;
                    }
                }

                // Update test result file dir if needed - check checkbox
                if ((bool)(cbNewSession.IsChecked))
                {
                    HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "CheckOut", "CO6-Laser");
                    HWTestSupport.SetupSummary("CO6-Laser", "Scanner Check Out Test Summary",
                        m_ScriptEngine.Env.TestLevel);
                }
                // Set output dir for this checkout
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;

                // The buttons are locked only if the script actually started.
                if (StartRunScript(CurScriptFilePath, IsUseDefaultScript))
                {
                    // Disable cancel/back buttons while script is still running
                    CurrentPage.CancelButtonEnabled = false;
                    CurrentPage.BackButtonEnabled = false;
                    CurrentPage.NextButtonEnabled = false;
                    CurrentPage.FinishButtonEnabled = false;
                }
            }
            catch (ScannerException exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", exp.Message));
                Agilent.MicroArrayScanner.LogLib.Logger.Instance.LogException(exp.Message);
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Analysis failed.\r\n\r\n{0}", exp.Message));
                Agilent.MicroArrayScanner.LogLib.Logger.Instance.LogException(exp.Message);
            }
        }

        /// <summary>
        /// Undoes the lock from OnSaveAnalysisClick, then closes the summary and dumps the script
        /// output.
        /// </summary>
        override public void OnScriptRunFinished()
        {
            CurrentPage.CancelButtonEnabled = true;
            CurrentPage.BackButtonEnabled = true;
            CurrentPage.NextButtonEnabled = true;
            CurrentPage.FinishButtonEnabled = true;

            HWTestLibSupport.CloseSummary();
            DoScriptOutputDump("");
        }

        /// <summary>
        /// The two-way binding has already stored the new value. Raising the name lets the other
        /// check box, bound to the same flag, show it.
        /// </summary>
        private void chkBoxWaitForStable_Clicked(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("IsWaitForStableAsked");
        }
    }
}
