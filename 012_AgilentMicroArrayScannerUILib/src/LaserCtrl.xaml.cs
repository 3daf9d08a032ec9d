/*
 * Drives a wizard that calibrates one scanner laser at a time, either green or red. Checking a
 * laser on the first page starts a warmup workflow. Page 2 rescales the power DAC full scale and
 * page 3 the external power ADC full scale, in each case from a power the user types in
 * milliwatts. Page 4 shows the results, and the save button writes them to the instrument config.
 * SelectedLaser, m_MeasuredPower and the bound LaserState are shared by every page. Each hardware
 * step runs through RunWfTask with a work delegate and an exit callback, and that callback
 * re-enables the page's buttons on the dispatcher.
 */
using System;
using System.Timers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using QuaneniaSoftware.Windows.Controls.Wizard;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// This class implements the LaserCtrl UI.
    /// It inherits CalibWizardBase class which allows it to interact with the system layer of Scanner software.
    /// </summary>
    public partial class LaserCtrl : CalibWizardBase, INotifyPropertyChanged
    {
        
        #region Properties

        /// <summary>
        /// Selected laser - none, green or red
        /// </summary>
        enum SelLaser
        {
            None,
            Green,
            Red
        };

        /// <summary>
        /// Stays None until a laser radio button is checked; most branches below treat anything
        /// other than Green as Red.
        /// </summary>
        private LaserCtrl.SelLaser SelectedLaser { get; set; } // Laser selected to calibrate

        /// <summary>
        /// string holding the current laser state being diplayed in the UI.
        /// </summary>
        public string LaserState
        {
            // Bound as the Text of three page text boxes in the PageN_Initialized handlers, so
            // every assignment is shown on whichever page is visible.
            get { return m_LaserState; }
            set
            {
                m_LaserState = value;
                // The bindings use this object as Source, so the text boxes only refresh when this
                // notification is raised.
                OnPropertyChanged("LaserState");
            }
        }
        /// <summary>
        /// Shown until the first laser is selected; the workflow activities later move it through
        /// the warmup and stability messages.
        /// </summary>
        private string m_LaserState = "Idle"; // Contains the current Laser state

        #endregion Properties

        #region Member attributes

        GreenLaserClass m_GreenLaser = null;
        RedLaserClass m_RedLaser = null;
        /// <summary>
        /// Shared by the DAC and ADC pages: whichever measured-power box changed last sets it, so a
        /// page-2 value carries into page 3 until the page-3 box is edited. While it is still 0,
        /// both previews show a new full scale of 0.0.
        /// </summary>
        double m_MeasuredPower = 0.0; // PEM measured laser output power in Watt

        #endregion Member attributes

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public LaserCtrl( ScannerMgrClass scannerMgr ) : base( scannerMgr )
        {
            // Must run first so that the named wizard pages, radio buttons and text boxes exist
            // before anything below uses them.
            InitializeComponent();

            // Set base class WizardCtrl property to this panel's Wizard control
            this.WizardCtrl = this.wizard;

            // The InfoPage case of EnablePageButtons touches only radio buttons and page buttons,
            // so it is safe to call here before the laser references are set. The Page2 to Page4
            // cases read the lasers and would need them assigned first.
            EnablePageButtons( InfoPage, true );

            // Initialize variables
            InitializeParameters();

            // Get laser object references
            this.m_RedLaser = scannerMgr.Instrument.RedLaser;
            // Every later laser call and preview depends on these two references.
            this.m_GreenLaser = scannerMgr.Instrument.GreenLaser;

        }

        #endregion Constructor

        #region Private and Protected Methods

        private void InitializeParameters()
        {
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        private void Page1_Initialized(object sender, EventArgs e)
        {
            // Page1 also resets the displayed state to Idle each time it is initialized.
            this.txtPage1LaserState.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("LaserState") { Source = this });
            this.LaserState = "Idle";
        }

        private void Page2_Initialized(object sender, EventArgs e)
        {
            this.txtPage2LaserState.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("LaserState") { Source = this });
        }

        private void Page3_Initialized(object sender, EventArgs e)
        {
            this.txtPage3LaserState.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("LaserState") { Source = this });
        }

        private void Page4_Initialized(object sender, EventArgs e)
        {
        }

        private void redLaser_Checked(object sender, RoutedEventArgs e)
        {
            // Selecting a laser locks both radio buttons so that a second Checked event cannot
            // start a second warmup. Only the InfoPage and ReportPage cases of EnablePageButtons
            // unlock them again.
            this.SelectedLaser = LaserCtrl.SelLaser.Red;
            this.redLaser.IsEnabled = false;
            this.grnLaser.IsEnabled = false;
            // Page1 back and next stay disabled until OnWarmupFinished re-enables them with idle
            // true.
            this.EnablePageButtons( this.Page1, false );
            this.LaserState = "Red laser selected";
            // The report text is preset here; wizard_Cancel overwrites it if the run is cancelled.
            this.txReportMsg.Text = this.SelectedLaser.ToString() + " laser calibration successful...";
            this.LaserWarmup();
        }

        /// <summary>
        /// Mirrors redLaser_Checked with the green laser.
        /// </summary>
        private void grnLaser_Checked(object sender, RoutedEventArgs e)
        {
            this.SelectedLaser = LaserCtrl.SelLaser.Green;
            this.redLaser.IsEnabled = false;
            this.grnLaser.IsEnabled = false;
            this.EnablePageButtons( this.Page1, false );
            this.LaserState = "Green laser selected";
            this.txReportMsg.Text = this.SelectedLaser.ToString() + " laser calibration successful...";
            this.LaserWarmup();
        }

        private void txtMeasuredPower_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.m_MeasuredPower = Convert.ToDouble(this.txtMeasuredPower.Text);
                // Example: typing 18 gives 0.018 W, the unit the laser parameters use.
                this.m_MeasuredPower = this.m_MeasuredPower / (double)1000; // Convert from mW to W
                UpdatePage2GUI();
            }
            catch
            {
            }
        }

        private void txtADCMeasuredPower_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same parsing and silent-failure rule as the page-2 box, but it refreshes the ADC
                // preview.
                this.m_MeasuredPower = Convert.ToDouble(this.txtADCMeasuredPower.Text);
                this.m_MeasuredPower = this.m_MeasuredPower / (double)1000; // Convert from mW to W
                UpdatePage3GUI();
            }
            catch
            {
            }
        }

        private void btnResetDAC_Click(object sender, RoutedEventArgs e)
        {
            // Disables Page2 back and next while the DAC workflow runs; OnNewDACFinished
            // re-enables them.
            this.EnablePageButtons( this.Page2, false );
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                // Scales the full scale by measured over calibrated power, the same formula
                // UpdatePage2GUI previews. If CalibratedPower is 0, double division gives infinity
                // or NaN rather than an exception.
                this.m_GreenLaser.LaserParams.PowerDACFullScale = this.m_GreenLaser.LaserParams.PowerDACFullScale * ( this.m_MeasuredPower / this.m_GreenLaser.LaserParams.CalibratedPower );
            }
            else
            {
                this.m_RedLaser.LaserParams.PowerDACFullScale = this.m_RedLaser.LaserParams.PowerDACFullScale * ( this.m_MeasuredPower / this.m_RedLaser.LaserParams.CalibratedPower );
            }
            LaserNewDACValue();

        }

        /// <summary>
        /// The ADC step is split. This handler applies one rescale immediately, and
        /// DoNewADCActivity then applies further rescales inside the workflow.
        /// </summary>
        private void btnResetADC_Click(object sender, RoutedEventArgs e)
        {
            this.EnablePageButtons( this.Page3, false );
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                // Uses the laser's ExternalPower reading as the denominator, where the DAC step
                // uses the stored CalibratedPower.
                this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale = this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_GreenLaser.ExternalPower );
            }
            else
            {
                this.m_RedLaser.LaserParams.ExternalPowerADCFullScale = this.m_RedLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_RedLaser.ExternalPower );
            }
            LaserNewADCValue();

        }

        /// <summary>
        /// Runs synchronously on the UI thread, outside any workflow. The else branch also covers
        /// None, so the red laser's parameters are written if nothing was selected.
        /// </summary>
        private void btnSaveLaserParams_Click(object sender, RoutedEventArgs e)
        {
            Config config = this.ScannerMgr.ConfigMgr.InstrumentConfig;
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                this.m_GreenLaser.UpdateConfigParams( config );
            }
            else
            {
                this.m_RedLaser.UpdateConfigParams( config );
            }
            // The parameters are first copied into the in-memory config, so saving writes the new
            // full-scale values.
            this.ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        /// <summary>
        /// Event handler for Wizard.Initialized event.
        /// </summary>
        private void wizard_Initialized(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Wizard event handler to set appropriate button enable/disable state
        /// </summary>
        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Handle resetting/setting button states
            EnablePageButtons( e.NewSelectedPage, true );
        }

        /// <summary>
        /// Event handler for Wizard.Cancel event.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Replaces the success text preset at selection, so the report page shows the
            // cancellation.
            this.txReportMsg.Text = this.SelectedLaser.ToString() + " laser lalibration canceled...";
            this.wizard.GoToPage( this.ReportPage );
        }

        /// <summary>
        /// Event handler for Wizard.Finish event.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            // Returns the wizard to the start; once the InfoPage buttons are set, both radio
            // buttons are unchecked and enabled again for another run.
            this.wizard.GoToPage( this.InfoPage );
        }

        /// <summary>
        /// Wizard UICtrl, must override the pure method from base class to set
        /// back/next/finish/cancel buttons state.
        /// </summary>
        protected override void EnablePageButtons(WizardPage page, bool idle)
        {
            // Handle resetting/setting button states
            base.EnablePageButtons( page, idle );

            // Handle page specific button states
            switch ( page.Name )
            {
                case "InfoPage":
                    this.redLaser.IsEnabled = true;
                    // Setting IsChecked to false does not raise Checked, so resetting here starts
                    // no warmup.
                    this.redLaser.IsChecked = false;
                    this.grnLaser.IsEnabled = true;
                    this.grnLaser.IsChecked = false;
                    page.BackButtonEnabled = false;
                    page.NextButtonEnabled = true;
                    page.CancelButtonEnabled = true;
                    break;

                case "Page1":
                    // While a workflow runs, idle is false and the user can cancel but cannot
                    // navigate.
                    page.BackButtonEnabled = idle;
                    page.NextButtonEnabled = idle;
                    page.CancelButtonEnabled = true;
                    break;

                case "Page2":
                    page.CancelButtonEnabled = true;
                    page.BackButtonEnabled = idle;
                    page.NextButtonEnabled = idle;
                    // Refreshes the preview whenever the page's button state is set, including
                    // when the page is entered.
                    UpdatePage2GUI();
                    break;

                case "Page3":
                    page.CancelButtonEnabled = true;
                    page.BackButtonEnabled = idle;
                    page.NextButtonEnabled = idle;
                    UpdatePage3GUI();
                    break;

                case "Page4":
                    page.CancelButtonEnabled = true;
                    page.BackButtonEnabled = idle;
                    page.NextButtonEnabled = idle;
                    UpdatePage4GUI();
                    break;

                case "ReportPage":
                    // Unlocks selection again after a finished or cancelled run; back, next and
                    // cancel are left as the base method set them.
                    this.redLaser.IsEnabled = true;
                    this.redLaser.IsChecked = false;
                    this.grnLaser.IsEnabled = true;
                    this.grnLaser.IsChecked = false;
                    break;

                default:
                    break;
            }
        }

        private void UpdatePage2GUI()
        {
            // SelectedLaser.ToString() gives the enum name, for example "Calibrating Green
            // laser...".
            this.tbCalPg2.Text = "Calibrating " + this.SelectedLaser.ToString() + " laser...";
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                // Full-scale values are stored in watts and shown in milliwatts to one decimal
                // place.
                this.txtCurrDACFS.Text = String.Format( "{0:0.0}", this.m_GreenLaser.LaserParams.PowerDACFullScale * ( double )1000 );
                // Worked example: full scale 0.030 W, measured 0.018 W and calibrated 0.020 W give
                // 0.030 × 0.9 = 0.027 W, shown as 27.0.
                double newDACFullScale = this.m_GreenLaser.LaserParams.PowerDACFullScale * ( this.m_MeasuredPower / this.m_GreenLaser.LaserParams.CalibratedPower );
                this.txtNewDACFS.Text = String.Format( "{0:0.0}", newDACFullScale * ( double )1000 );
            }
            else
            {
                this.txtCurrDACFS.Text = String.Format( "{0:0.0}", this.m_RedLaser.LaserParams.PowerDACFullScale * ( double )1000 );
                double newDACFullScale = this.m_RedLaser.LaserParams.PowerDACFullScale * ( this.m_MeasuredPower / this.m_RedLaser.LaserParams.CalibratedPower );
                this.txtNewDACFS.Text = String.Format( "{0:0.0}", newDACFullScale * ( double )1000 );
            }

        }

        private void UpdatePage3GUI()
        {
            double newADCFullScale;

            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                this.txtCurrADCFS.Text = String.Format( "{0:0.0}", this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale * ( double )1000 );
                // Reads ExternalPower live, so the preview changes with the laser's current
                // reading as well as with the typed value. Example: 0.050 W full scale, 0.019 W
                // measured and 0.020 W read give 47.5.
                newADCFullScale = this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_GreenLaser.ExternalPower );
                this.txtNewADCFS.Text = String.Format( "{0:0.0}", newADCFullScale * ( double )1000 );
            }
            else
            {
                this.txtCurrADCFS.Text = String.Format( "{0:0.0}", this.m_RedLaser.LaserParams.ExternalPowerADCFullScale * ( double )1000 );
                newADCFullScale = this.m_RedLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_RedLaser.ExternalPower );
                this.txtNewADCFS.Text = String.Format( "{0:0.0}", newADCFullScale * ( double )1000 );
            }

        }

        private void UpdatePage4GUI()
        {
            // Shows the final DAC and ADC full scales that the save button will write.
            this.tbCalPg4.Text = "Save " + this.SelectedLaser.ToString() + " laser data";
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                this.txtDACCalPower.Text = String.Format( "{0:0.0}", this.m_GreenLaser.LaserParams.PowerDACFullScale * ( double )1000 );
                this.txtADCCalPower.Text = String.Format( "{0:0.0}", this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale * ( double )1000 );
            }
            else
            {
                this.txtDACCalPower.Text = String.Format( "{0:0.0}", this.m_RedLaser.LaserParams.PowerDACFullScale * ( double )1000 );
                this.txtADCCalPower.Text = String.Format( "{0:0.0}", this.m_RedLaser.LaserParams.ExternalPowerADCFullScale * ( double )1000 );
            }

        }

        #endregion Private and Protected Methods

        #region Workflow methods

        protected bool LaserWarmup()
        {
            // Returns true only if RunWfTask returns without throwing; exceptions are swallowed
            // and false is returned. The callers in this class ignore the result.
            bool rc = false;
            try
            {
                // start wait for state setting dispatcher operation
                this.RunWfTask( "LaserWarmup", new UITaskWorkflow.UITaskDelegate( DoWarmupWF ), new UITaskWorkflow.WfExitCallbackEx( OnWarmupWFExit ) );
                rc = true;
            }
            catch ( Exception e )
            {
            }
            return rc;
        }

        protected WorkflowResult.ResultCodes DoWarmupWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            try
            {
                DoWarmupActivity();
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                // The rethrow means a failure reaches the workflow runner as an exception, so the
                // assigned failure code is never returned.
                throw;
            }
            return rc;
        }

        /// <summary>
        /// Callback that is called when wf is done
        /// </summary>
        protected void OnWarmupWFExit(UITaskWorkflow wf)
        {
            // BeginInvoke queues OnWarmupFinished on the application dispatcher, so the button and
            // text updates run on the UI thread whichever thread calls this callback.
            Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new NoArgDelegate( OnWarmupFinished ) );

        }

        /// <summary>
        /// UI method that is called when the performwf is done
        /// </summary>
        protected void OnWarmupFinished()
        {
            // This is the point where the user can first leave Page1 after selecting a laser.
            this.EnablePageButtons( this.Page1, true );
            this.LaserState = "Laser ready";
        }

        protected bool LaserNewADCValue()
        {
            bool rc = false;
            try
            {
                // start wait for state setting dispatcher operation
                this.RunWfTask( "LaserNewADCValue", new UITaskWorkflow.UITaskDelegate( DoNewADCWF ), new UITaskWorkflow.WfExitCallbackEx( OnNewADCWFExit ) );
                rc = true;
            }
            catch ( Exception e )
            {
            }
            return rc;
        }

        protected WorkflowResult.ResultCodes DoNewADCWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            try
            {
                DoNewADCActivity();
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return rc;
        }

        /// <summary>
        /// Callback that is called when wf is done
        /// </summary>
        protected void OnNewADCWFExit(UITaskWorkflow wf)
        {
            // Same dispatcher hand-off as the warmup exit callback, ending in OnNewADCFinished.
            Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new NoArgDelegate( OnNewADCFinished ) );
        }

        /// <summary>
        /// UI method that is called when the performwf is done
        /// </summary>
        protected void OnNewADCFinished()
        {
            this.EnablePageButtons( this.Page3, true );
            // Refreshes the current and new ADC values so they reflect the rescales applied by the
            // workflow.
            this.UpdatePage3GUI();
            this.LaserState = "Laser ready";
        }

        protected bool LaserNewDACValue()
        {
            bool rc = false;
            try
            {
                // start wait for state setting dispatcher operation
                this.RunWfTask( "LaserNewDACValue", new UITaskWorkflow.UITaskDelegate( DoNewDACWF ), new UITaskWorkflow.WfExitCallbackEx( OnNewDACWFExit ) );
                rc = true;
            }
            catch ( Exception e )
            {
            }
            return rc;
        }

        protected WorkflowResult.ResultCodes DoNewDACWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            try
            {
                DoNewDACActivity();
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return rc;
        }

        /// <summary>
        /// Callback that is called when wf is done
        /// </summary>
        protected void OnNewDACWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new NoArgDelegate( OnNewDACFinished ) );
        }

        /// <summary>
        /// UI method that is called when the performwf is done
        /// </summary>
        protected void OnNewDACFinished()
        {
            this.EnablePageButtons( this.Page2, true );
            // Shows the updated DAC full scale as current; the new-value preview is recomputed
            // with the same measured power.
            this.UpdatePage2GUI();
            this.LaserState = "Laser ready";
        }

        #endregion Workflow methods

        #region Activities

        /// <summary>
        /// Runs as the warmup workflow's work: enable, wait for the TEC, set power, then wait for
        /// variance stability. With SelectedLaser None neither branch runs, but both state messages
        /// are still shown.
        /// </summary>
        protected void DoWarmupActivity()
        {
            // Update our state
            this.LaserState = "Waiting for laser warmup";

            // Enable laser to settle down the laser
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                this.m_GreenLaser.Enable();
                this.m_GreenLaser.WaitForTEC();
                this.m_GreenLaser.SetPower();
                // The tolerance is set after SetPower and before the stability wait, which uses
                // it.
                this.m_GreenLaser.LaserParams.StabilityPowerTolerance = 0.01;
            }
            else if ( this.SelectedLaser == LaserCtrl.SelLaser.Red )
            {
                this.m_RedLaser.Enable();
                this.m_RedLaser.WaitForTEC();
                this.m_RedLaser.SetPower();
                this.m_RedLaser.LaserParams.StabilityPowerTolerance = 0.01;
            }


            // Update our state
            this.LaserState = "Waiting for laser stability";

            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                // Warmup waits for variance stability, where the DAC step waits for power
                // stability.
                this.m_GreenLaser.WaitForVarianceStable();
            }
            else if ( this.SelectedLaser == LaserCtrl.SelLaser.Red )
            {
                this.m_RedLaser.WaitForVarianceStable();
            }
        }

        /// <summary>
        /// Applies the calibration factors that follow from the PowerDACFullScale written by
        /// btnResetDAC_Click, re-enables the laser at that setting, and then waits for its power to
        /// settle.
        /// </summary>
        protected void DoNewDACActivity()
        {
            // Enable laser to new DAC value
            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                // Factors are applied before Enable and SetPower, so the laser comes up with the
                // rescaled DAC full scale.
                this.m_GreenLaser.SetCalibrationFactors();
                this.m_GreenLaser.Enable();
                this.m_GreenLaser.SetPower();
                this.m_GreenLaser.LaserParams.StabilityPowerTolerance = 0.01;
            }
            else if ( this.SelectedLaser == LaserCtrl.SelLaser.Red )
            {
                this.m_RedLaser.SetCalibrationFactors();
                this.m_RedLaser.Enable();
                this.m_RedLaser.SetPower();
                this.m_RedLaser.LaserParams.StabilityPowerTolerance = 0.01;
            }


            // Update our state
            this.LaserState = "Waiting for laser stability";

            if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
            {
                this.m_GreenLaser.WaitForPowerStable();
            }
            else if ( this.SelectedLaser == LaserCtrl.SelLaser.Red )
            {
                this.m_RedLaser.WaitForPowerStable();
            }
        }

        /// <summary>
        /// Runs five passes. Each pass multiplies the ADC full scale by measured power over the
        /// ExternalPower read at that moment, then applies the factors. Counting the rescale
        /// already done in btnResetADC_Click, the stored value is the product of six such ratios.
        /// </summary>
        protected void DoNewADCActivity()
        {
            for ( int retries = 0; retries < 5; retries++ )
            {
                if ( this.SelectedLaser == LaserCtrl.SelLaser.Green )
                {
                    this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale = this.m_GreenLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_GreenLaser.ExternalPower );
                    this.m_GreenLaser.SetCalibrationFactors();
                }
                else
                {
                    this.m_RedLaser.LaserParams.ExternalPowerADCFullScale = this.m_RedLaser.LaserParams.ExternalPowerADCFullScale * ( this.m_MeasuredPower / this.m_RedLaser.ExternalPower );
                    // The else branch also covers None, so the red laser is adjusted when nothing
                    // is selected.
                    this.m_RedLaser.SetCalibrationFactors();
                }
            }
        }


        #endregion Activities

    }

}
