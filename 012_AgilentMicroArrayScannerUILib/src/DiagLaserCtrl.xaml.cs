namespace Agilent.MicroArrayScanner.UILib
{
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System;
    using System.Windows.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for DiagLaserCtrl.xaml
    /// </summary>
    public partial class DiagLaserCtrl : UICtrlBase
    {
       
        /// <summary>
        /// Set by the Enable and Disable clicks and read later by DoGreenLsrMode on the workflow
        /// task.
        /// </summary>
        private GreenLaser.Modes grnMode;
        private RedLaser.Modes redMode;
        /// <summary>
        /// Shared by both lasers and holds watts, not milliwatts. It is stored on the UI thread and
        /// read later by DoGreenPwr or DoRedPwr when the task runs.
        /// </summary>
        private double PowerSetting;

        public Instrument Instr { get; set; }

        public DiagLaserCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            InitializeComponent();
            this.Instr = scannerMgr.Instrument;
        }


        #region Green Laser

        private void btnGrnLsrEnable_Click(object sender, RoutedEventArgs e)
        {
            grnMode = GreenLaser.Modes.GrnEnable;
            this.OnGreenLaserModeClicked();
        }

        private void btnGrnLsrDisble_Click(object sender, RoutedEventArgs e)
        {
            grnMode = GreenLaser.Modes.GrnDisble;
            this.OnGreenLaserModeClicked();
        }


        private void btnGrnPower_Click(object sender, RoutedEventArgs e)
        {
            if (CheckToDouble(txtGrnPower.Text))
            {
                // The box is in milliwatts but SetPower takes this value, so 25 typed becomes
                // 0.025. If CheckToDouble rejects the text, nothing is sent and no message is
                // shown.
                PowerSetting = Convert.ToDouble(txtGrnPower.Text) / 1000.0;
                this.OnGreenPowerClicked();
            }
        }

        private void btnGrnGetMaxValue_Click(object sender, RoutedEventArgs e)
        {
           // The maximum is scaled by 1000 to show milliwatts, so 0.05 shows as 50. It is
           // formatted in the current culture so Set Power can parse it back.
           string allowedPower = string.Format("{0}", this.Instr.GreenLaser.AllowedPowerRangeMax * 1000.0) ;

            txtGrnPower.Text = allowedPower;
        }

        /// <summary>
        /// Returns true once the task is started. It returns false, with the exception swallowed,
        /// if RunWfTask throws.
        /// </summary>
        protected bool OnGreenLaserModeClicked()
        {
            bool result = false;

            try
            {
                RunWfTask("GreenLsrMode", new UITaskWorkflow.UITaskDelegate(DoGreenLsrMode), new UITaskWorkflow.WfExitCallbackEx(this.OnSetLaserTaskWFExit));
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Runs as the workflow task. A mode other than the two handled does nothing and returns
        /// Ok. A laser exception is rethrown to the workflow.
        /// </summary>
        protected WorkflowResult.ResultCodes DoGreenLsrMode()
        {
            WorkflowResult.ResultCodes retCode = WorkflowResult.ResultCodes.Success;

            try
            {
                if (grnMode == GreenLaser.Modes.GrnDisble)
                {
                    Instr.GreenLaser.Standby();
                }

                else if (grnMode == GreenLaser.Modes.GrnEnable)
                {
                    Instr.GreenLaser.Enable();
                }
            }

            catch
            {
                retCode = WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }

            return retCode;
        }


        protected bool OnGreenPowerClicked()
        {
            bool result = false;

            try
            {
                RunWfTask("GreenPwr", new UITaskWorkflow.UITaskDelegate(DoGreenPwr), new UITaskWorkflow.WfExitCallbackEx(this.OnSetLaserTaskWFExit));
                result = true;
            }
            catch
            {
            }
            return result;
        }

        protected WorkflowResult.ResultCodes DoGreenPwr()
        {
            WorkflowResult.ResultCodes retCode = WorkflowResult.ResultCodes.Success;

            try
            {
                Instr.GreenLaser.SetPower(PowerSetting);
            }

            catch
            {
                retCode = WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }

            return retCode;
        }

        # endregion



        #region Red Laser

        private void btnRedLsrEnable_Click(object sender, RoutedEventArgs e)
        {
            redMode = RedLaser.Modes.RedEnable;
            this.OnRedLaserModeClicked();
        }

        private void btnRedLsrDisble_Click(object sender, RoutedEventArgs e)
        {
            redMode = RedLaser.Modes.RedDisble;
            this.OnRedLaserModeClicked();
        }

        private void btnRedPower_Click(object sender, RoutedEventArgs e)
        {
            if (CheckToDouble(txtRedPower.Text))
            {
                // Same milliwatt to watt scaling as the green laser, written to the same shared
                // field.
                PowerSetting = Convert.ToDouble(txtRedPower.Text) / 1000.0;
                this.OnRedPowerClicked();
            }
        }

        private void btnRedGetMaxValue_Click(object sender, RoutedEventArgs e)
        {
            // Scaled by 1000 to milliwatts, matching the division in btnRedPower_Click.
            string allowedPower = string.Format("{0}", this.Instr.RedLaser.AllowedPowerRangeMax * 1000.0);

            txtRedPower.Text = allowedPower;
        }

        protected bool OnRedLaserModeClicked()
        {
            bool result = false;

            try
            {
                RunWfTask("RedLsrMode", new UITaskWorkflow.UITaskDelegate(DoRedLsrMode), new UITaskWorkflow.WfExitCallbackEx(this.OnSetLaserTaskWFExit));
                result = true;
            }
            catch
            {
            }
            return result;
        }

        protected WorkflowResult.ResultCodes DoRedLsrMode()
        {
            WorkflowResult.ResultCodes retCode = WorkflowResult.ResultCodes.Success;

            try
            {
                if (redMode == RedLaser.Modes.RedDisble)
                {
                    Instr.RedLaser.Standby();
                }

                else if (redMode == RedLaser.Modes.RedEnable)
                {
                    Instr.RedLaser.Enable();
                }
            }

            catch
            {
                retCode = WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }

            return retCode;
        }


        protected bool OnRedPowerClicked()
        {
            bool result = false;

            try
            {
                RunWfTask("RedPwr", new UITaskWorkflow.UITaskDelegate(DoRedPwr), new UITaskWorkflow.WfExitCallbackEx(this.OnSetLaserTaskWFExit));
                result = true;
            }
            catch
            {
            }
            return result;
        }

        protected WorkflowResult.ResultCodes DoRedPwr()
        {
            WorkflowResult.ResultCodes retCode = WorkflowResult.ResultCodes.Success;

            try
            {
                Instr.RedLaser.SetPower(PowerSetting);
            }

            catch
            {
                retCode = WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }

            return retCode;
        }


        protected void OnSetLaserTaskWFExit(UITaskWorkflow wf)
        {
           // The exit callback is not assumed to be on the UI thread, so the finish step is queued
           // to the dispatcher. BeginInvoke does not wait for it.
           Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnSetLaserFinished));
        }

        protected void OnSetLaserFinished()
        {

        }

        public bool CheckToDouble(string txtDouble)
        {
            bool retCode = true;
            try
            {
                double dd = Convert.ToDouble(txtDouble);
            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                retCode = false;
            }

            return retCode;
        }
        
        #endregion

         
    }
}
