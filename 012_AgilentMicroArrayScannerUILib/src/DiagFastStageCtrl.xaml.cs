using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor;
using Agilent.MicroArrayScanner.UtilLib;


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DiagFastStageCtrl.xaml
    /// </summary>
    public partial class DiagFastStageCtrl : DiagMotionStageCtrlBase 
    {
        private FastStage.Positions[] m_fsPos;

        public DiagFastStageCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // Stage and m_ParamsUICtrl are set before InitializeComponent so
            // ParamsUIGrid_Initialized can add the parameter control while the XAML loads.
            this.Stage = scannerMgr.Instrument.FastStage;
            this.m_ParamsUICtrl = new MotionStageParamsCtrl(this.Stage, false);
            ScannerMgr = scannerMgr;

            InitializeComponent();

            // Order here maps combo box indexes to positions in MovePos_Click, so both must stay
            // in step.
            this.m_fsPos = new FastStage.Positions[] { FastStage.Positions.Load, FastStage.Positions.Unload};

            this.cbMovePosition.Items.Clear();
            foreach (FastStage.Positions pos in this.m_fsPos)
            {
                this.cbMovePosition.Items.Add(pos.ToString());
            }

            // Selecting index 0 means Move to Pos has a target without the user choosing one.
            this.cbMovePosition.SelectedIndex = 0;

        }


        /// <summary>
        /// Both text boxes bind to this control's MoveTargetAbs and MoveTargetRel properties.
        /// </summary>
        protected override void BindUIParamItems()
        {
            base.BindUIParamItems();
            Binding binding = new Binding("MoveTargetAbs");
            binding.Source = this;
            this.txMoveTargetAbs.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("MoveTargetRel");
            binding.Source = this;
            this.txMoveTargetRel.SetBinding(TextBox.TextProperty, binding);
        }

        /// <summary>
        /// The button stays disabled while homing and is re-enabled by OnHomeFinished, or at once
        /// if the home request returns false.
        /// </summary>
        private void Home_Click(object sender, RoutedEventArgs e)
        {
            this.btHome.IsEnabled = false;
            if (!this.OnHomeClicked())
            {
                this.btHome.IsEnabled = true;
            }
        }

        protected override void OnHomeFinished()
        {
            this.btHome.IsEnabled = true;
        }

        private void Hold_Click(object sender, RoutedEventArgs e)
        {
            this.OnHoldClicked();
        }

        private void OpenLoop_Click(object sender, RoutedEventArgs e)
        {
            this.OnOpenLoopClicked();
        }

        private void Uninit_Click(object sender, RoutedEventArgs e)
        {
            this.OnUnInitClicked();
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {

        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.OnUICtrlLoaded();
        }

        /// <summary>
        /// Same pattern as Home: re-enabled by OnMoveAbsFinished or when the request is refused.
        /// </summary>
        private void MoveAbs_Click(object sender, RoutedEventArgs e)
        {
            this.btMoveAbs.IsEnabled = false;
            if (!this.OnMoveAbsClicked())
            {
                this.btMoveAbs.IsEnabled = true;
            }
        }

        protected override void OnMoveAbsFinished()
        {
            this.btMoveAbs.IsEnabled = true;
        }

        private void MoveRelInc_Click(object sender, RoutedEventArgs e)
        {
            this.OnMoveRelIncClicked();
        }

        private void MoveRelDec_Click(object sender, RoutedEventArgs e)
        {
            this.OnMoveRelDecClicked();
        }
        private void ParamsUIGrid_Loaded(object sender, RoutedEventArgs e)
        {
            MotionStageMgrClass stage  = this.Stage;
        }

        private void ParamsUIGrid_Initialized(object sender, EventArgs e)
        {
            // Clear first so a second Initialized does not add the parameter control twice.
            this.ParamsUIGrid.Children.Clear();
            if (this.m_ParamsUICtrl != null)
            {
                this.ParamsUIGrid.Children.Add(this.m_ParamsUICtrl);
            }
        }
        private void MovePos_Click(object sender, RoutedEventArgs e)
        {
            if (this.cbMovePosition.SelectedIndex == -1)
            {
                return;
            }
            // The stage's position value is multiplied by 1000 to match the units of
            // MoveTargetAbs; for example 12.5 becomes 12500.
            this.MoveTargetAbs = this.Stage.Position((int)m_fsPos[this.cbMovePosition.SelectedIndex]) * 1000;
            // The text is set directly so the box shows the new target before the move starts.
            this.txMoveTargetAbs.Text = this.MoveTargetAbs.ToString();
            // Unlike MoveAbs_Click, this path does not disable btMoveAbs or check the return
            // value.
            this.OnMoveAbsClicked();
        }
    }
}
