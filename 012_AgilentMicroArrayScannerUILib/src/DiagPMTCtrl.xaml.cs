using System;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Agilent.MicroArrayScanner.SubSysLib;
using WORKFLOW = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult;
using WIN = System.Windows;

namespace Agilent.MicroArrayScanner.UILib
{
    // -------------------------------------------------------------------------
    /// <summary>
    ///   Defines the <see cref="DiagPMTCtrl" /> class for pmt calibration and
    ///  setting pmt voltage to the mentioned value.
    /// </summary>
    /// <remarks>
    ///  Goal of the class is to help in calibrate and setting the pmt  voltage
    ///  to the mentioned value.
    /// </remarks>
    // -------------------------------------------------------------------------
    // ReSharper disable InconsistentNaming
    public partial class DiagPMTCtrl : UICtrlBase
    // ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// Gets or sets the PctIntensity Property
        /// </summary>
        /// <value>The intensity value.</value>
        public double PctIntensity { get; set; }

        /// <summary>
        /// Gets or sets the full intensity.
        /// </summary>
        /// <value>The full intensity.</value>
        public double FullIntensity { get; set; }

        /// <summary>
        /// Gets or sets the PMT channel.
        /// </summary>
        /// <value>The PMT channel.</value>
        public AnalogChannelClass PMTChannel { get; set; }

        /// <summary>
        /// Gets or sets the green channel PMT voltage.
        /// </summary>
        /// <value>The green PMT voltage.</value>
        protected double GreenPower { get; set; }

        /// <summary>
        /// Gets or sets the red channel PMT voltage.
        /// </summary>
        /// <value>The red PMT voltage.</value>
        protected double RedPower { get; set; }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions PMTSwitch { get; set; }
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions InputSwitch { get; set; }
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.RefLightStates RefLight { get; set; }
        /// <summary>
        /// Gets or sets the instrument class refrence.
        /// </summary>
        /// <value>The Instr refrence.</value>
        public Instrument Instr { get; set; }

        // ---------------------------------------------------------------------
        #region ----------------------- Constructors -------------------------


        // ---------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagPMTCtrl"/> class.
        /// </summary>
        /// <param name="scannerMgr">The scanner mgr.</param>
        // ---------------------------------------------------------------------
        public DiagPMTCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // Instr is assigned before InitializeComponent and before PMTChannel, since PMTChannel
            // reads Instr.GreenChannel.
            Instr = scannerMgr.Instrument;
            InitializeComponent();
            PMTChannel = Instr.GreenChannel;
        }

        #endregion -------------------- Constructors -------------------------


        #region -------------------- UI Control Event Handlers -------------------------

        //---------------------------------------------------------------------
        /// <summary>
        /// Handles the Click event of the btnGrnChOff control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        //---------------------------------------------------------------------
        private void btnPMTOff_Checked(object sender, RoutedEventArgs e)
        {
            // PMTSwitch is written before the task is queued because DoPMTSwitch reads the
            // property later on the worker thread, not a copy taken at click time. A second click
            // before the first task runs can change which position gets sent.
            try
            {
                PMTSwitch = DAQ.PMTSwitchPositions.PMTSwitchOff;
                OnPMTSwitchClicked();
            }
            catch (ScannerException)
            {
                return;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Handles the Click event of the btnGrnChOn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        //---------------------------------------------------------------------
        private void btnPMTOn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                PMTSwitch = DAQ.PMTSwitchPositions.PMTSwitchOn;
                OnPMTSwitchClicked();
            }
            catch (ScannerException)
            {
                return;
            }
        }


        //---------------------------------------------------------------------
        /// <summary>
        /// Handles the Click event of the btnGrnPower control.
        /// Sets the green channel PMT voltage.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        //---------------------------------------------------------------------
        private void btnGrnPower_Click(object sender, RoutedEventArgs e)
        {
            if (CheckToDouble(txtGrnPower.Text))
            {
                // GreenPower is stored on the control and read later by DoGreen on the worker
                // thread. No range check is made here, so any value that parses, negative ones
                // included, is passed on to SetPMTVoltage.
                GreenPower = Convert.ToDouble(txtGrnPower.Text);
                OnGreenPowerClicked();
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Handles the Click event of the btnRedPower control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        //---------------------------------------------------------------------
        private void btnRedPower_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the green channel: the voltage is sent only if the text parses as a
            // double, and nothing is sent otherwise.
            if (CheckToDouble(txtRedPower.Text))
            {
                RedPower = Convert.ToDouble(txtRedPower.Text);
                OnRedPowerClicked();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnRestFlashVal control.
        /// </summary> 
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>

        //----------------------------------------------------------------------------------
        private void btnRestFlashVal_Checked(object sender, RoutedEventArgs e)
        {
            double aLastVltg = Instr.RedChannel.LastGoodVoltage;
            // An exact zero is taken to mean no last good voltage is stored, and the factory
            // default is used in its place. Only the text boxes are filled here; nothing reaches
            // the instrument until Set Voltage is pressed.
            if (aLastVltg == 0)
            {
                aLastVltg = Instr.RedChannel.MfgDefaultVoltage;
            }
            var aStrIntns = String.Format("{0:F2}", aLastVltg);
            txtRedPower.Text = aStrIntns;

            aLastVltg = Instr.GreenChannel.LastGoodVoltage;
            if (aLastVltg == 0)
            {
                aLastVltg = Instr.GreenChannel.MfgDefaultVoltage;
            }
            aStrIntns = String.Format("{0:F2}", aLastVltg);
            txtGrnPower.Text = aStrIntns;
        }


        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, WIN.RoutedEventArgs e)
        {

        }



        /// <summary>
        /// Handles the Click event of the btnGrnCh control.
        /// Changes the PMTChannel to Green.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="WIN.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnGrnCh_Click(object sender, WIN.RoutedEventArgs e)
        {
            PMTChannel = Instr.GreenChannel;
        }

        /// <summary>
        /// Handles the Click event of the btnRedCh control.
        /// Changes the PMTChannel to Red.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="WIN.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRedCh_Click(object sender, WIN.RoutedEventArgs e)
        {
            PMTChannel = Instr.RedChannel;
        }

        /// <summary>
        /// Method called when the RxRefLight button is clicked
        /// </summary>
        protected bool OnRefLight()
        {
            bool aResult = false;
            // Only an exception thrown while queuing the task is caught here, and the result then
            // stays false. Failures inside DoRefLight happen later on the worker and do not change
            // this return value.
            try
            {
                RunWfTask("RefLight", new UITaskWorkflow.UITaskDelegate(DoRefLight), OnRefLightTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }


        /// <summary>
        /// The worker function that sets the reference light state.
        /// </summary>
        protected WORKFLOW.ResultCodes DoRefLight()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                Instr.DAQ.SetReferenceLight(RefLight);
            }
            catch
            {
                // The result code is set and the exception is then rethrown, so the Failed code is
                // never returned to the caller. Reporting of the failure is left to the task
                // runner that catches the rethrown exception.
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }

            return aWfResult;
        }


        /// <summary>
        /// Raises notifications that <see cref="OnRefLight"/> wf has finished.
        /// </summary>
        /// <param name="wf">The WF.</param>
        protected void OnRefLightTaskWFExit(UITaskWorkflow wf)
        {
            // The exit callback may run off the UI thread, so the finish handler is queued onto
            // the application dispatcher. This relies on Application.Current being set.
            WIN.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new NoArgDelegate(OnRefLightFinished));  
        }


        /// <summary>
        /// Invoked by Dispatcher upon <see cref="OnRefLight"/>
        /// completion.
        /// </summary>
        protected void OnRefLightFinished()
        {

        }

        /// <summary>
        /// Method called when the Inputswitch button is clicked
        /// </summary>
        protected bool OnInputSwitch()
        {
            bool aResult = false;
            try
            {
                RunWfTask("InputSwitch", new UITaskWorkflow.UITaskDelegate(DoSwitch), OnInputSwitchTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }
        /// <summary>
        /// The worker function that sets the input switch position.
        /// </summary>
        protected WORKFLOW.ResultCodes DoSwitch()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                Instr.DAQ.SetInputSwitch(InputSwitch);
            }
            catch
            {
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }
            return aWfResult;
        }
        /// <summary>
        /// Raises notifications that <see cref="OnInputSwitch"/> wf has finished.
        /// </summary>
        /// <param name="wf">The WF.</param>
        protected void OnInputSwitchTaskWFExit(UITaskWorkflow wf)
        {
            WIN.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new NoArgDelegate(OnInputSwitchFinished));
        }


        /// <summary>
        /// Invoked by Dispatcher upon <see cref="OnInputSwitch()"/>
        /// completion.
        /// </summary>
        protected void OnInputSwitchFinished()
        {

        }
        /// <summary>
        /// method to set the green channel PMT voltage.
        /// Method called when the Green voltage button is clicked
        /// </summary>
        protected bool OnGreenPowerClicked()
        {
            bool aResult = false;
            try
            {
                RunWfTask("GrnVoltage", new UITaskWorkflow.UITaskDelegate(DoGreen), OnSetChannelParamTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }
        /// <summary>
        /// The worker function that sets the green channel PMT voltage.
        /// </summary>
        protected WORKFLOW.ResultCodes DoGreen()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                Instr.GreenChannel.SetPMTVoltage(GreenPower);
            }
            catch
            {
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }
            return aWfResult;
        }

        /// <summary>
        /// method to set the red channel PMT voltage.
        /// Method called when the Red voltage button is clicked
        /// </summary>
        protected bool OnRedPowerClicked()
        {
            bool aResult = false;
            try
            {
                RunWfTask("RedVoltage", new UITaskWorkflow.UITaskDelegate(DoRed), OnSetChannelParamTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }
        /// <summary>
        /// The worker function that sets the red channel PMT voltage.
        /// </summary>
        protected WORKFLOW.ResultCodes DoRed()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                Instr.RedChannel.SetPMTVoltage(RedPower);
            }
            catch
            {
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }
            return aWfResult;
        }

        /// <summary>
        /// method to set the Pmt switch. 
        /// Method called when the Pmt switch button is clicked     
        /// </summary>
        protected bool OnPMTSwitchClicked()
        {
            bool aResult = false;
            try
            {
                // Switch, green voltage and red voltage tasks all end in
                // OnSetChannelParamTaskWFExit, so the finish handler cannot tell which of them
                // completed.
                RunWfTask("PMTSetSwitch", new UITaskWorkflow.UITaskDelegate(DoPMTSwitch), OnSetChannelParamTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }
        /// <summary>
        /// The worker function run by the ON/OFF background process
        /// </summary>
        protected WORKFLOW.ResultCodes DoPMTSwitch()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                Instr.DAQ.SetPMTSwitchPos(PMTSwitch);
            }
            catch
            {
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }
            return aWfResult;
        }

        /// <summary>
        /// Raises notifications that a channel parameter wf has finished.
        /// </summary>
        /// <param name="wf">The WF.</param>
        protected void OnSetChannelParamTaskWFExit(UITaskWorkflow wf)
        {
            WIN.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new NoArgDelegate(OnSetChannelFinished));
        }


        /// <summary>
        /// Invoked by Dispatcher upon <see cref="OnSetChannelParamTaskWFExit"/>
        /// completion.
        /// </summary>
        protected void OnSetChannelFinished()
        {

        }


        /// <summary>
        /// Methode to calibrate PMT. 
        /// </summary>
        /// <param name="channel">the channel to calibrate.</param>           
        protected bool OnCalibratePMTClicked(string channel)
        {
            bool aResult = false;
            try
            {
                // The task name is the channel text followed by "CalPMT", so "Red" gives
                // "RedCalPMT". A null channel concatenates as empty and gives just "CalPMT".
                RunWfTask(channel + "CalPMT", new UITaskWorkflow.UITaskDelegate(DoCalibrate), OnCalibrateTaskWFExit);
                aResult = true;
            }
            catch (Exception)
            {

            }

            return aResult;
        }
        /// <summary>
        /// The worker function that calibrates the ADC and the PMT.
        /// </summary>
        protected WORKFLOW.ResultCodes DoCalibrate()
        {
            WORKFLOW.ResultCodes aWfResult = WORKFLOW.ResultCodes.Success;
            try
            {
                // The list starts empty. CalibrateADC is given this list first and CalibratePMT
                // then gets the same instance, so the ADC step has to run before the PMT step.
                System.Collections.Generic.List<int> aRawData = new System.Collections.Generic.List<int>();
                Instr.CalibrateADC(aRawData);
                // PctIntensity is held as a percentage and passed on as a fraction, so 75 becomes
                // 0.75. PMTChannel starts as the green channel from the constructor, and only
                // btnGrnCh_Click or btnRedCh_Click changes it.
                Instr.CalibratePMT(aRawData, PMTChannel, PctIntensity * 0.01, null);
            }
            catch
            {
                aWfResult = WORKFLOW.ResultCodes.SubSystemError;
                throw;
            }

            return aWfResult;
        }
        /// <summary>
        /// Raises notifications that <see cref="OnCalibratePMTClicked"/> wf has finished.
        /// </summary>
        /// <param name="wf">The WF.</param>
        protected void OnCalibrateTaskWFExit(UITaskWorkflow wf)
        {
            WIN.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new NoArgDelegate(OnCalibrateFinished));
        }


        /// <summary>
        /// Invoked by Dispatcher upon <see cref="OnCalibrateTaskWFExit"/>
        /// completion.
        /// </summary>
        protected void OnCalibrateFinished()
        {

        }

        #endregion -------------- UI Control Event Handlers -------------------------




        //---------------------------------------------------------------------
        /// <summary>
        ///  Checks the string passed is of Double.
        /// </summary>
        /// <param name="txtDouble">The given string.</param>
        /// <returns>
        ///   true if the given string is of doubleType, 
        ///   else false
        /// </returns>
        //---------------------------------------------------------------------
        public bool CheckToDouble(string txtDouble)
        {
            bool result = true;
            try
            {
                Convert.ToDouble(txtDouble);
            }
            catch (Exception ex)
            {
                // The message is read but not used; any parse failure, whether format, overflow or
                // other, makes the method return false.
                string aMsg = ex.Message;
                result = false;
            }
            return result;
        }

    }
}
