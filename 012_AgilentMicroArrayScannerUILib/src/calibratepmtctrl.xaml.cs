/*
 * Drives a WPF wizard page that calibrates the voltage of one PMT channel, red or green, so its
 * net signal hits a target count. ResetCtrl must run first: it picks the current and the other
 * channel, loads input power, multiplier and start voltage, and for green starts a per-second
 * countdown that can block calibration. The set-voltage workflow task powers the current PMT at
 * StartVolt, zeroes the other one and starts a 200 ms UI timer whose samples fill m_RunningSignal.
 * The calibrate workflow task then scales the voltage by target/current signal ratios for up to
 * six tries, stopping once the reading is within 0.5% of TargetPMTSignalCts. Property-change names
 * raised here feed the bindings made in BindUIParamItems.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using DataAcquisition = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// CalibratePMTCtrl.xaml 的互動邏輯
    /// </summary>
    public partial class CalibratePMTCtrl : ExtendedUICtrlBase
    {
        /// <summary>
        /// Stays empty until DoCalibPMT writes its per-try, complete or failed text.
        /// </summary>
        protected string m_CalibPMTStatusInfo = string.Empty;
        /// <summary>
        /// True only after DoCalibPMT lands within tolerance, or straight away in offline mode;
        /// cleared in BindUIParamItems and at the start of each calibration run. The setter raises
        /// nothing, so callers raise "IsPMTVoltCalibrated" themselves.
        /// </summary>
        public bool IsPMTVoltCalibrated { get; set; }
        /// <summary>
        /// Cleared by ResetCtrl and set when DoPMTSetVolt finishes without throwing; it is one of
        /// the three conditions in CanDoCalibPMT, so a voltage must be set before each calibration.
        /// </summary>
        public bool IsPMTVoltSet { get; set; }
        protected bool IsRefLEDCalibrated { get; set; }

        /// <summary>
        /// Lets UserControl_Loaded restart status sampling when the page is shown again; true only
        /// after a voltage is set on a connected instrument.
        /// </summary>
        protected bool ShowStatusUpdate { get; set; }
        /// <summary>
        /// False on init, true once the calibration workflow has launched without throwing.
        /// </summary>
        public bool IsCalibratePMTClicked { get; set; }

        /// <summary>
        /// Chosen in ResetCtrl; most members read it without a null check and assume ResetCtrl has
        /// already run.
        /// </summary>
        protected AnalogChannelClass CurPMTChannel { get; set; }
        /// <summary>
        /// Driven to 0 V in DoPMTSetVolt so that only the channel under calibration is powered.
        /// </summary>
        protected AnalogChannelClass OtherPMTChannel { get; set; }

        /// <summary>
        /// Plain property with no change event; ResetCtrl sets it before NewMultiplierFactor, whose
        /// setter raises TargetPMTSignalCts for both.
        /// </summary>
        public double InputPower { get; set; }
        /// <summary>
        /// 0 after construction and 360.0 after each ResetCtrl; two-way bound to txStartVolt.
        /// DoPMTSetVolt applies it and DoCalibPMT uses it as the first voltage of its iteration.
        /// </summary>
        public double StartVolt
        {
            get
            {
                return m_StartVolt;
            }
            set
            {
                m_StartVolt = value;
                OnPropertyChanged("StartVolt");
            }
        }
        /// <summary>
        /// Copied from the channel in ResetCtrl and only shown, never used in the math.
        /// </summary>
        public double LastCalibratedVolt
        {
            get
            {
                return m_LastCalibratedVolt;
            }
            protected set
            {
                m_LastCalibratedVolt = value;
                OnPropertyChanged("LastCalibratedVolt");
            }
        }
        /// <summary>
        /// Holds the reading that passed the tolerance check in DoCalibPMT.
        /// </summary>
        public uint NewCalibratedSignal
        {
            get
            {
                return m_NewCalibratedSignal;
            }
            protected set
            {
                m_NewCalibratedSignal = value;
                OnPropertyChanged("NewCalibratedSignal");
            }
        }

        /// <summary>
        /// The setter also raises TargetPMTSignalCts and CanDoCalibPMT, because both are derived
        /// from this factor.
        /// </summary>
        public double NewMultiplierFactor
        {
            get
            {
                return m_multiplierFactor;
            }
            set
            {
                m_multiplierFactor = value;
                OnPropertyChanged("NewMultiplierFactor");
                OnPropertyChanged("TargetPMTSignalCts");
                OnPropertyChanged("CanDoCalibPMT");
            }
        }

        /// <summary>
        /// Set only on success, rounded to one decimal.
        /// </summary>
        public double NewCalibratedVolt
        {
            get
            {
                return m_NewCalibratedVolt;
            }
            protected set
            {
                m_NewCalibratedVolt = value;
                OnPropertyChanged("NewCalibratedVolt");
            }
        }

        /// <summary>
        /// A string so that "n/a" can be shown when the instrument is disconnected; written by each
        /// status tick and each calibration try.
        /// </summary>
        public string CurCalibPMTSignal
        {
            get
            {
                return m_CurCalibPMTSignal;
            }
            protected set
            {
                m_CurCalibPMTSignal = value;
                OnPropertyChanged("CurCalibPMTSignal");
            }
        }

        public string CalibPMTStatusInfo
        {
            get
            {
                return m_CalibPMTStatusInfo;
            }
            protected set
            {
                m_CalibPMTStatusInfo = value;
                OnPropertyChanged("CalibPMTStatusInfo");
            }
        }

        protected double m_LastCalibratedVolt;
        protected double m_NewCalibratedVolt;
        /// <summary>
        /// Latest net signal from the status timer, truncated to int; DoCalibPMT takes it as the
        /// signal measured at StartVolt.
        /// </summary>
        protected int m_RunningSignal;
        /// <summary>
        /// txSetMult_TextChanged writes this field directly and raises only the two derived names,
        /// not "NewMultiplierFactor".
        /// </summary>
        protected double m_multiplierFactor;
        protected double m_refIntensity;
        protected double m_StartVolt;

        protected uint m_NewCalibratedSignal;
        protected string m_CurCalibPMTSignal;

        protected double m_InputPower;
        protected bool m_IsPowerAutoReadingEnabled;

        /// <summary>
        /// Channel target times multiplier, rounded by Convert.ToUInt32 to the nearest whole number
        /// (ties to even); for example 150 * 1.2 gives 180. It returns 0 before any channel is
        /// chosen, and a negative product throws OverflowException.
        /// </summary>
        public uint FUPerNanoWt
        {
            get
            {
                if (CurPMTChannel == null)
                {
                    return 0;
                }

                return System.Convert.ToUInt32(CurPMTChannel.TargetFUPerNanoWt * NewMultiplierFactor);
            }
        }
        /// <summary>
        /// The cast truncates: InputPower 2.5 with FUPerNanoWt 181 gives 452.5, which becomes 452.
        /// </summary>
        public uint TargetPMTSignalCts
        {
            get
            {
                return (uint)(InputPower * FUPerNanoWt);
            }
        }

        /// <summary>
        /// Bound to the calibrate button's IsEnabled; a zero target, an unset voltage or an expired
        /// green countdown disables it.
        /// </summary>
        public bool CanDoCalibPMT
        {
            get
            {
                return TargetPMTSignalCts > 0 && IsPMTVoltSet && !IsTimedoutForCalibPMT;
            }
        }

        #region controls timeout
        /// <summary>
        /// Shown with two decimals, for example "[ Range: 0.50 ~ 2.00 ]"; raised in
        /// UserControl_Loaded, after the channel is normally known.
        /// </summary>
        public string MultiplierRangeInfo
        {
            get
            {
                if (CurPMTChannel == null)
                {
                    return string.Format("[ Range: n/a ]");
                }
                else
                {
                    return string.Format("[ Range: {0:F2} ~ {1:F2} ]", CurPMTChannel.MinPMTMultiplierFactor, CurPMTChannel.MaxPMTMultiplierFactor);
                }
            }
        }

        /// <summary>
        /// Created once and reused by later ResetCtrl calls, so its Elapsed handler is attached
        /// only once; its ticks run on a thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer m_CalibTimeOutTimer;
        /// <summary>
        /// Minutes allowed for green calibration; a negative value switches the countdown off.
        /// </summary>
        private int m_TimeoutForCalibPMT = -1;
        /// <summary>
        /// The countdown is recomputed from this wall-clock start on each tick rather than
        /// decremented, so late or missed ticks do not make it drift.
        /// </summary>
        private DateTime m_TimeoutStartedTime = DateTime.MaxValue;
        /// <summary>
        /// Starts at int.MaxValue so nothing reads as timed out before ResetCtrl sets a real
        /// countdown.
        /// </summary>
        private int m_TimeoutCountdownSec = int.MaxValue;

        /// <summary>
        /// Only the green channel with a non-negative timeout can time out. A timeout of 0 minutes
        /// gives 0 seconds in ResetCtrl, so this is true at once and the button stays disabled.
        /// </summary>
        public bool IsTimedoutForCalibPMT
        {
            get
            {
                if (CurPMTChannel == null || CurPMTChannel.AnalogChannel != DAQClass.AnalogChannel.Green || m_TimeoutForCalibPMT < 0)
                {
                    return false;
                }
                else
                {
                    return m_TimeoutCountdownSec <= 0;
                }
            }
        }

        public string TimeoutCountdown
        {
            get
            {
                if (CurPMTChannel == null || CurPMTChannel.AnalogChannel != DAQClass.AnalogChannel.Green || m_TimeoutForCalibPMT < 0)
                {
                    return string.Empty;
                }
                else
                {
                    // Minutes and seconds from the remaining seconds, e.g. 125 gives "02:05";
                    // empty for red or when no timeout applies.
                    return string.Format("{0:00}:{1:00}", (m_TimeoutCountdownSec / 60), (m_TimeoutCountdownSec % 60));
                }
            }
        }
        #endregion

        // <member name="M:CalibratePMTCtrl.ResetCtrl(Agilent.MicroArrayScanner.SubSysLib.DAQClass.AnalogChannel,System.Double,System.Int32)">
        /// <summary>
        /// Resets the wizard UI.
        /// </summary>
        /// <param name="channle">The channle.</param>
        /// <param name="inputPower">The input power.</param>
        /// <param name="timeOutMinutes">The time out minutes.</param>
        // </member>
        public void ResetCtrl(DAQClass.AnalogChannel channle, double inputPower, int timeOutMinutes)
        {
            // The red branch starts no timer and leaves the timeout fields as they were;
            // IsTimedoutForCalibPMT ignores them for red anyway.
            if (channle == DAQClass.AnalogChannel.Red)
            {
                CurPMTChannel = ScannerMgr.Instrument.RedChannel;
                OtherPMTChannel = ScannerMgr.Instrument.GreenChannel;

                // Red PMT doesn't need to count down.
                txCalibTimeoutInfo.Visibility = Visibility.Hidden;
                txTimerCountdown.Visibility = Visibility.Hidden;
            }
            else
            {
                CurPMTChannel = ScannerMgr.Instrument.GreenChannel;
                OtherPMTChannel = ScannerMgr.Instrument.RedChannel;

                txCalibTimeoutInfo.Visibility = Visibility.Visible;
                txTimerCountdown.Visibility = Visibility.Visible;

                // A negative value skips the block below, and the countdown text and timed-out
                // check then fall back to their no-timeout results.
                m_TimeoutForCalibPMT = timeOutMinutes;
                if (m_TimeoutForCalibPMT >= 0)
                {
                    m_TimeoutStartedTime = DateTime.Now;
                    //calculate count down secs for timeout adjustment value
                    m_TimeoutCountdownSec = m_TimeoutForCalibPMT * 60;

                    // With 0 seconds the timer is not started and the page is already timed out.
                    if (m_TimeoutCountdownSec > 0)
                    {
                        if (m_CalibTimeOutTimer == null)
                        {
                            m_CalibTimeOutTimer = new System.Timers.Timer(m_TimeoutCountdownSec);
                            m_CalibTimeOutTimer.Elapsed += OnCalibTimeOutTimerTick;
                            // The interval is set to 1000 ms here, so the countdown is refreshed
                            // once a second.
                            m_CalibTimeOutTimer.Interval = 1000;
                        }

                        // The start time and seconds were reset above, so a new ResetCtrl gives a
                        // full countdown again.
                        m_CalibTimeOutTimer.Start();
                    }
                }

                OnPropertyChanged("TimeoutCountdown");
                OnPropertyChanged("CanDoCalibPMT");
            }

            // Set before NewMultiplierFactor so that the target-count change that setter raises
            // already uses the new power.
            InputPower = inputPower;

            // Each reset replaces any start voltage typed earlier with 360.0.
            StartVolt = 360.0;

            NewMultiplierFactor = CurPMTChannel.PMTMultiplierFactor;
            LastCalibratedVolt = CurPMTChannel.LastCalibratedVoltage;
            // Static selection, shared beyond this control, set to the channel under calibration.
            AnalogChannelClass.SelectedForAnalysis = CurPMTChannel;

            // A fresh voltage set is required after every reset before calibration can be enabled.
            IsPMTVoltSet = false;

            OnPropertyChanged("CanDoCalibPMT");
            OnPropertyChanged("NewMultiplierFactor");
        }

        /// <summary>
        /// Stops both timers without disposing them, so a later ResetCtrl can reuse the timeout
        /// timer.
        /// </summary>
        public void ExitCtrl()
        {
            if (m_CalibTimeOutTimer != null)
            {
                m_CalibTimeOutTimer.Stop();
            }
            if (m_StatusUpdateTimer != null)
            {
                m_StatusUpdateTimer.Stop();
            }
        }
        /// <summary>
        /// Ticks on the UI thread, so each tick's data acquisition and property updates run there;
        /// the handler and the 200 ms interval are attached in UserControl_Initialized.
        /// </summary>
        private DispatcherTimer m_StatusUpdateTimer = new DispatcherTimer(DispatcherPriority.Normal);
        public CalibratePMTCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            InitializeComponent();

            ScannerMgr = scannerMgr;

            // Stays 0 until ResetCtrl supplies the start voltage.
            StartVolt = 0.0;
        }

        /// <summary>
        /// Each tick acquires one calibration buffer and stores the current channel's net signal
        /// for DoCalibPMT and for display; the saturation flag is ignored here. When disconnected
        /// it shows "n/a" and leaves m_RunningSignal unchanged.
        /// </summary>
        private void StatusScheduledUpdate()
        {
            if (ScannerMgr.Instrument.IsConnected)
            {
                DAQADCData data = DoAcquireDACData();

                bool bSaturated =false;
                m_RunningSignal = (int)GetNetPMTSignal(data, CurPMTChannel.AnalogChannel, out bSaturated);

                CurCalibPMTSignal = m_RunningSignal.ToString();

                if (!m_StatusUpdateTimer.IsEnabled)
                {
                    m_StatusUpdateTimer.Start();
                }
            }
            else
            {
                CurCalibPMTSignal = "n/a";
            }
        }

        /// <summary>
        /// Runs off the UI thread. Example: with 5 minutes and 61.7 s passed, the countdown is 300
        /// - 61 = 239 seconds, shown as "03:59".
        /// </summary>
        private void OnCalibTimeOutTimerTick(object source, System.Timers.ElapsedEventArgs e)
        {
            if (CurPMTChannel.AnalogChannel == DAQClass.AnalogChannel.Green && m_TimeoutForCalibPMT >= 0)
            {
                // Once expired, later ticks return here, so the timeout message appears only once.
                if (m_TimeoutCountdownSec <= 0)
                {
                    return;
                }

                TimeSpan passedTime = DateTime.Now - m_TimeoutStartedTime;
                m_TimeoutCountdownSec = m_TimeoutForCalibPMT * 60 - (int)passedTime.TotalSeconds;
                OnPropertyChanged("TimeoutCountdown");

                if (m_TimeoutCountdownSec <= 0)
                {
                    m_CalibTimeOutTimer.Stop();

                    // Clamped because the wall-clock difference can overshoot below zero, so the
                    // display ends at "00:00".
                    m_TimeoutCountdownSec = 0;
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "Timed out for Green PMT calibration, please cancel the current task and start over the wizard again.");

                    OnPropertyChanged("CalibPMTTimedout");
                    OnPropertyChanged("CanDoCalibPMT");
                }
            }
        }

        /// <summary>
        /// Re-raises the values that depend on the channel and restarts sampling if a voltage was
        /// already set before the page was unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("MultiplierRangeInfo");
            OnPropertyChanged("TargetPMTSignalCts");

            if (ShowStatusUpdate && !m_StatusUpdateTimer.IsEnabled)
            {
                m_StatusUpdateTimer.Start();
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            OnUICtrlLoaded();

            // Attached here, once per control, so reloading the page does not add duplicate tick
            // handlers.
            m_StatusUpdateTimer.Tick += (c, d) => { StatusScheduledUpdate(); };
            m_StatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(200);

            IsCalibratePMTClicked = false;

            ShowStatusUpdate = false;
       }

        /// <summary>
        /// Keeps the multiplier live while typing. Empty text counts as 0, and a lone "." also
        /// counts as 0 without an error so a decimal can still be typed. Any other parse failure
        /// shows the message and leaves the factor unchanged. Parsing uses the current culture.
        /// </summary>
        private void txSetMult_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = 0.0;
            try
            {
                if (txSetMult.Text != "")
                {
                    value = Double.Parse(txSetMult.Text);
                }
            }
            catch (Exception ee)
            {
                if (txSetMult.Text != ".")
                {
                    MessageBox.Show(ee.Message);
                    return;
                }
            }

            // Nothing is raised when the parsed value equals the current factor.
            if (NewMultiplierFactor != value)
            {
                m_multiplierFactor = value;
                OnPropertyChanged("TargetPMTSignalCts");
                OnPropertyChanged("CanDoCalibPMT");
            }
        }
        /// <summary>
        /// The bounds are inclusive; an out-of-range value shows a message and Undo reverts the
        /// text box's last edit.
        /// </summary>
        private void txSetMult_LostFocus(object sender, RoutedEventArgs e)
        {
            if (NewMultiplierFactor < CurPMTChannel.MinPMTMultiplierFactor ||
                NewMultiplierFactor > CurPMTChannel.MaxPMTMultiplierFactor)
            {
                MessageBox.Show("Input multiplier is out of allowed range.");
                txSetMult.Undo();
                return;
            }
        }
        /// <summary>
        /// Uses the high-gain reading minus its offset unless it is saturated; then it uses the
        /// low-gain reading minus its offset, scaled by the gain ratio. For example a low mean of
        /// 1000, offset 50 and ratio 20 give 19000. Any other channel returns 0 with saturated
        /// false.
        /// </summary>
        private double GetNetPMTSignal(DAQADCData data, DAQClass.AnalogChannel acType, out bool saturated)
        {
            double signal = 0.0;

            saturated = false;
            ScanCalibParamsClass calibParams = ScannerMgr.Instrument.CurScanCalibParams;
            if (acType == DAQClass.AnalogChannel.Red)
            {
                if (!data.RedHigh.IsSaturated)
                {
                    signal = data.RedHigh.Mean - calibParams.RedHighOffset;
                }
                else
                {
                    saturated = true;
                    signal = (data.RedLow.Mean - calibParams.RedLowOffset) * calibParams.RedGainRatio;
                }
            }
            else if (acType == DAQClass.AnalogChannel.Green)
            {
                if (!data.GreenHigh.IsSaturated)
                {
                    signal = data.GreenHigh.Mean - calibParams.GreenHighOffset;
                }
                else
                {
                    saturated = true;
                    signal = (data.GreenLow.Mean - calibParams.GreenLowOffset) * calibParams.GreenGainRatio;
                }
            }

            return signal;
        }


        /// <summary>
        /// Runs DoPMTSetVolt as a workflow task; only a failure to launch it is reported here,
        /// since DoPMTSetVolt reports its own errors.
        /// </summary>
        private void OnPMTSetVoltClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RunWfTask("WizardCalibSetPMT", new UITaskWorkflow.UITaskDelegate(DoPMTSetVolt),
                    new UITaskWorkflow.WfExitCallbackEx(OnPMTCalibTaskWFExit));
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("{0} PMT set voltage failed:\r\n\r\n{1}", CurPMTChannel.ChannelName, ee.Message));
            }
        }

        /// <summary>
        /// Repeats the range check because a click can follow text edits whose range was never
        /// checked. For green it stops and hides the countdown first, then refuses if time has
        /// already run out. Offline it marks success without running any task.
        /// </summary>
        private void OnCalibPMTClick(object sender, RoutedEventArgs e)
        {
            if (NewMultiplierFactor < CurPMTChannel.MinPMTMultiplierFactor ||
                NewMultiplierFactor > CurPMTChannel.MaxPMTMultiplierFactor)
            {
                MessageBox.Show("Input multiplier is out of allowed range.");
                return;
            }

            //for Green PMT calibrate
            if (CurPMTChannel.AnalogChannel == DAQClass.AnalogChannel.Green)
            {
                if (m_CalibTimeOutTimer != null)
                {
                    m_CalibTimeOutTimer.Stop();
                }
                txTimerCountdown.Visibility = Visibility.Hidden;

                //check if Green PMT calibration timeouts
                if (IsTimedoutForCalibPMT)
                {
                    OnPropertyChanged("CalibPMTTimedout");
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "Timed out for Green PMT calibration, please cancel the current task and start over the wizard again!");
                    return;
                }
            }

            // Sampling stops so status ticks do not acquire data while DoCalibPMT drives the
            // voltage; m_RunningSignal keeps its last sample as the starting signal.
            m_StatusUpdateTimer.Stop();
            ShowStatusUpdate = false;

            // for offline mode, just assume the calibration is done successfully.
            if (ScannerMgr.Instrument.IsConnected == false)
            {
                // The offline shortcut leaves NewCalibratedVolt and NewCalibratedSignal untouched.
                IsPMTVoltCalibrated = true;
                OnPropertyChanged("IsPMTVoltCalibrated");
                return;
            }

            try
            {
                RunWfTask("WizardCalibratePMT", new UITaskWorkflow.UITaskDelegate(DoCalibPMT),
                    new UITaskWorkflow.WfExitCallbackEx(OnPMTCalibTaskWFExit));

                // Set only when RunWfTask returned without throwing.
                IsCalibratePMTClicked = true;
            }
            catch (Exception ee)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("{0} PMT calibration failed:\r\n\r\n{1}", CurPMTChannel.ChannelName, ee.Message));
                LogLib.Logger.Instance.LogException(ee.Message);
            }
        }
        /// <summary>
        /// perfom DoPMTSetVolt in WF
        /// </summary>
        protected WorkflowResult.ResultCodes DoPMTSetVolt()
        {
            WorkflowResult.ResultCodes retVal = WorkflowResult.ResultCodes.Success;
            try
            {
                if (ScannerMgr.Instrument.IsConnected)
                {
                    ScannerMgr.Instrument.DAQ.SetInputSwitch(DataAcquisition.DAQ.InputSwitchPositions.ISPPMT);
                    ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(DataAcquisition.DAQ.PMTSwitchPositions.PMTSwitchOn);
                    CurPMTChannel.SetPMTVoltage(StartVolt);
                    OtherPMTChannel.SetPMTVoltage(0);

                    ShowStatusUpdate = true;
                    if (!m_StatusUpdateTimer.IsEnabled)
                    {
                        m_StatusUpdateTimer.Start();
                    }
                }
                else
                {
                    CurCalibPMTSignal = "n/a";
                }

                IsPMTVoltSet = true;
                OnPropertyChanged("CanDoCalibPMT");
            }
            catch (Exception ex)
            {
                retVal = WorkflowResult.ResultCodes.ActivityFailed;
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Task 'DoPMTSetVolt' failed.\r\n\r\n{0}", ex.Message));
            }
            return retVal;
        }
        /// <summary>
        /// Rewrites the shared calibration buffer settings on every call before acquiring into a
        /// new DAQADCData, so each reading uses the same buffer size, decimation and binning.
        /// </summary>
        protected DAQADCData DoAcquireDACData()
        {
            DAQClass daq = ScannerMgr.Instrument.DAQ;
            daq.CalibBufferParams.BufferSize = 131072;
            daq.CalibBufferParams.DecimationRate = 0;

            DAQADCData data = new DAQADCData();
            daq.CalibBufferParams.BinningFactor = 256;
            daq.AcquireCalibration(data);
            return data;
        }

        #region PMT Calib
        /// <summary>
        /// Exit callback for both workflow tasks; it queues OnPMTCalibTaskFinished on the UI
        /// dispatcher without waiting for it.
        /// </summary>
        protected void OnPMTCalibTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnPMTCalibTaskFinished));
        }
        protected void OnPMTCalibTaskFinished()
        {
        }

        /// <summary>
        /// Starts from StartVolt and the last sampled signal and returns WorkflowFailed unless a
        /// try lands within tolerance. Any exception gives ActivityFailed with a message box, and
        /// the status text is then left at its last try.
        /// </summary>
        protected WorkflowResult.ResultCodes DoCalibPMT()
        {
            WorkflowResult.ResultCodes retVal = WorkflowResult.ResultCodes.WorkflowFailed;
            try
            {
                double volt = StartVolt;
                int signal = m_RunningSignal;

                {
                    // The switches are set only if the PMT is not already enabled, such as when
                    // this runs without a prior voltage set.
                    if (ScannerMgr.Instrument.DAQ.IsPMTEnabled == false)
                    {
                        ScannerMgr.Instrument.DAQ.SetInputSwitch(DataAcquisition.DAQ.InputSwitchPositions.ISPPMT);
                        ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(DataAcquisition.DAQ.PMTSwitchPositions.PMTSwitchOn);
                    }

                    // Cleared so that the check after the loop reports failure unless this run
                    // succeeds.
                    IsPMTVoltCalibrated = false;
                    OnPropertyChanged("IsPMTVoltCalibrated");
                    int tryCount = 0;
                    // At most six tries, shown as try 0 to 5 in the status text.
                    while (tryCount < 6)
                    {
                        CalibPMTStatusInfo = string.Format("Calibrating {0} PMT -  try {1}...", CurPMTChannel.ChannelName, tryCount);

                        // The ratio of target to current signal drives the voltage step. For
                        // example, a target of 40000 counts and a reading of 20000 gives a ratio
                        // of 2.0, which CalculatePMTVoltage turns into a new voltage starting from
                        // the last one applied. A signal of zero or less ends the tries before a
                        // ratio is taken.
                        if (signal <= 0)
                        {
                            break;
                        }
                        double ratio = System.Convert.ToDouble(this.TargetPMTSignalCts) / System.Convert.ToDouble(signal);
                        // Each step starts from the voltage applied on the previous try, not from
                        // StartVolt.
                        double calibVolt = CurPMTChannel.CalculatePMTVoltage(ratio, volt);
                        CurPMTChannel.SetPMTVoltage(calibVolt);

                        DAQADCData data = DoAcquireDACData();

                        bool saturated;
                        int newSignal = (int)GetNetPMTSignal(data, CurPMTChannel.AnalogChannel, out saturated);

                        CurCalibPMTSignal = newSignal.ToString();

                        // A relative miss above 0.5% forces another try. With a target of 450, a
                        // reading of 452 gives 2/450 ≈ 0.0044 and is accepted, while 455 gives
                        // about 0.011 and is retried.
                        if ((double)((int)Math.Abs(newSignal - this.TargetPMTSignalCts)) / System.Convert.ToDouble(this.TargetPMTSignalCts) > 0.005)
                        {
                            // On a miss the next ratio uses this voltage and this reading.
                            volt = calibVolt;
                            signal = newSignal;
                            ++tryCount;
                        }
                        else
                        {
                            // Rounded for display, e.g. 512.347 becomes 512.3.
                            NewCalibratedVolt = Math.Round(calibVolt, 1);
                            NewCalibratedSignal = (uint)newSignal;
                            IsPMTVoltCalibrated = true;
                            OnPropertyChanged("IsPMTVoltCalibrated");
                            CalibPMTStatusInfo = string.Format("{0} PMT calibration complete", CurPMTChannel.ChannelName);
                            retVal = WorkflowResult.ResultCodes.Success;
                            break;
                        }
                    }
                    // Reached after six misses or a non-positive signal, neither of which sets the
                    // flag.
                    if (!IsPMTVoltCalibrated)
                    {
                        CalibPMTStatusInfo = string.Format("{0} PMT calibration failed", CurPMTChannel.ChannelName);
                    }
                }
            }
            catch (Exception ee)
            {
                retVal = WorkflowResult.ResultCodes.ActivityFailed;
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Task 'DoCalibPMT' failed.\r\n\r\n{0}", ee.Message));
            }
            return retVal;
        }
        #endregion

        // <member name="M:CalibratePMTCtrl.BindUIParamItems">
        /// <summary>
        /// Binds the UI parameter items.
        /// </summary>
        // </member>
        protected override void BindUIParamItems()
        {
            base.BindUIParamItems();

            System.Windows.Data.Binding binding;
            binding = new System.Windows.Data.Binding("NewMultiplierFactor");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.txSetMult.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding("MultiplierRangeInfo");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txbMultiplierRange.SetBinding(TextBlock.TextProperty, binding);

            binding = new System.Windows.Data.Binding("StartVolt");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.txStartVolt.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding("CurCalibPMTSignal");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txCalibPMTSignal.SetBinding(TextBlock.TextProperty, binding);

            binding = new System.Windows.Data.Binding("TargetPMTSignalCts");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txTargetPMTSignal.SetBinding(TextBlock.TextProperty, binding);

            binding = new System.Windows.Data.Binding("LastCalibratedVolt");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txLastCalibPMTVolt.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding("NewCalibratedVolt");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txNewCalibPMTVolt.SetBinding(TextBox.TextProperty, binding);

            binding = new System.Windows.Data.Binding("CanDoCalibPMT");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.btCalibPMT.SetBinding(TextBox.IsEnabledProperty, binding);


            binding = new System.Windows.Data.Binding("CalibPMTStatusInfo");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txCalibPMTStatus.SetBinding(TextBlock.TextProperty, binding);

            binding = new System.Windows.Data.Binding("TimeoutCountdown");
            binding.Source = this;
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.txTimerCountdown.SetBinding(TextBlock.TextProperty, binding);

            // Reset without raising a change, so bound listeners see it only at the next raise of
            // "IsPMTVoltCalibrated".
            IsPMTVoltCalibrated = false;
        }

        /// <summary>
        /// handle control when closing the wizard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_StatusUpdateTimer.IsEnabled)
            {
                m_StatusUpdateTimer.Stop();
            }
        }
    }
}
