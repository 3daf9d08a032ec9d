/*
 * Diagnostic WPF control for the instrument's slow stage. It hosts a motion parameters control,
 * binds the absolute and relative move target text boxes to this control, and forwards button
 * clicks to the base class's On...Clicked methods. The Home and absolute move buttons stay
 * disabled while their operation runs. They are re-enabled when the start call returns false, or
 * when the base calls the matching Finished override. A combo box lists named stage positions
 * whose indices map into m_ssPos, so a chosen name becomes an absolute move.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor;
using SlowStage = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DiagSlowStageCtrl.xaml
    /// </summary>
    public partial class DiagSlowStageCtrl : DiagMotionStageCtrlBase
    {
        public DiagSlowStageCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // Stage must be set before the parameters control is built from it.
            Stage = scannerMgr.Instrument.SlowStage;
            m_ParamsUICtrl = new MotionStageParamsCtrl(Stage, false);
            ScannerMgr = scannerMgr;
            // The combo box only exists after InitializeComponent, so it is filled afterwards.
            InitializeComponent();
            m_ssPos = new SlowStage.Positions[] 
            { 
                SlowStage.Positions.CassetteLoad,
                SlowStage.Positions.FOVCenter,
            };
            cbMovePosition.Items.Clear();
            foreach (SlowStage.Positions p in m_ssPos)
            {
                cbMovePosition.Items.Add(p.ToString());
            }
            // Preselects the first entry, CassetteLoad, so a move by position has a target without
            // user input.
            cbMovePosition.SelectedIndex = 0;
        }

        /// <summary>
        /// Same order as the combo box items; a combo box index is used directly as an index into
        /// this array.
        /// </summary>
        private SlowStage.Positions[] m_ssPos;

        protected override void BindUIParamItems()
        {
            base.BindUIParamItems();
            Binding bind = new Binding("MoveTargetAbs");
            bind.Source = this;
            // The text boxes read and write the MoveTargetAbs and MoveTargetRel properties on this
            // control.
            txMoveTargetAbs.SetBinding(TextBox.TextProperty, bind);
            bind = new Binding("MoveTargetRel");
            bind.Source = this;
            txMoveTargetRel.SetBinding(TextBox.TextProperty, bind);
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            btHome.IsEnabled = false;
            // A false result means the home did not start, so the button is re-enabled at once;
            // otherwise OnHomeFinished re-enables it.
            if (!OnHomeClicked())
            {
                btHome.IsEnabled = true;
            }
        }

        protected override void OnHomeFinished()
        {
            btHome.IsEnabled = true;
        }

        private void Hold_Click(object sender, RoutedEventArgs e)
        {
            OnHoldClicked();
        }

        private void OpenLoop_Click(object sender, RoutedEventArgs e)
        {
            OnOpenLoopClicked();
        }

        private void Uninit_Click(object sender, RoutedEventArgs e)
        {
            OnUnInitClicked();
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnUICtrlLoaded();
        }

        private void MoveAbs_Click(object sender, RoutedEventArgs e)
        {
            btMoveAbs.IsEnabled = false;
            if (!OnMoveAbsClicked())
            {
                btMoveAbs.IsEnabled = true;
            }
        }

        protected override void OnMoveAbsFinished()
        {
            btMoveAbs.IsEnabled = true;
        }

        private void MoveRelInc_Click(object sender, RoutedEventArgs e)
        {
            OnMoveRelIncClicked();
        }

        private void MoveRelDec_Click(object sender, RoutedEventArgs e)
        {
            OnMoveRelDecClicked();
        }

        private void MovePos_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (cbMovePosition.SelectedIndex < 0)
            {
                return;
            }
            // The stage's stored position is scaled by 1000; for example 12.5 becomes 12500.
            double target = Stage.Position((int)m_ssPos[cbMovePosition.SelectedIndex])*1000;
            MoveTargetAbs = target;
            // The text box is set directly so it shows the new target before the move starts.
            txMoveTargetAbs.Text = MoveTargetAbs.ToString();
            OnMoveAbsClicked();
        }

        private void ParamsUIGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var iStage = Stage;
        }

        private void ParamsUIGrid_Initialized(object sender, EventArgs e)
        {
            ParamsUIGrid.Children.Clear();
            if (m_ParamsUICtrl != null)
            {
                ParamsUIGrid.Children.Add(m_ParamsUICtrl);
                m_ParamsUICtrl.GrpPIDCtrl.Visibility = System.Windows.Visibility.Hidden;
                // Hidden alone keeps the group's layout space; a height of zero also removes that
                // space.
                m_ParamsUICtrl.GrpPIDCtrl.Height = 0;
            }
        }
    }
}
