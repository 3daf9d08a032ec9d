namespace Agilent.MicroArrayScanner.UILib
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.CommLib;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using AutoLoader = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader;

    /// <summary>
    /// Interaction logic for DiagAutoloaderCtrl.xaml
    /// </summary>
    public partial class DiagAutoloaderCtrl : DiagAutoloaderCtrlBase
    {
        #region private declaration
        // last GUI locations selected
        private int m_LastDoorSel;
        private int m_LastCassetteSel;
        private int m_LastLoaderSel;
        private int m_slotOffset;

        private double[] m_LastCassetteVal;
        private double[] m_LastLoaderVal;
        private double[] m_LastDoorVal;

        AutoLoader.Door.Positions[] m_DoorPos;
        AutoLoader.Loader.Positions[] m_LoaderPos;
        AutoLoader.Cassette.Positions[] m_CassettePos;

        #endregion
        /// <summary>
        /// inits the params
        /// </summary>
        /// <param name="scMgr"></param>
        public DiagAutoloaderCtrl(ScannerMgrClass scMgr): base(scMgr)
        {
            ScannerMgr = scMgr;
             Instr = scMgr.Instrument;
            m_Loader = scMgr.Instrument.Loader;
            m_Cassette = scMgr.Instrument.Cassette;
            m_Door = scMgr.Instrument.Door;
           

            InitializeComponent();
            
            // store the move dropdowns lists for switching params
            InitMovePositions();
            // Setting cbSlot's index raises Slot_SelectionChanged, so ActivitySlide starts at slot
            // 0.
            InitActivityGroup();

            // Init the subsystem dropdown list
            cbSubSystem.Items.Clear();
            cbSubSystem.Items.Add("Cassette");
            cbSubSystem.Items.Add("Loader");
            cbSubSystem.Items.Add("Door");
            // Setting the index raises SelectionChanged, which runs SetCassetteGUIParams. That
            // method needs the position arrays and value buffers, so InitMovePositions must run
            // first.
            cbSubSystem.SelectedIndex = 0;
           
        }

        /// <summary>
        /// inits the movement params
        /// </summary>
        private void InitMovePositions()
        {
            m_DoorPos = new AutoLoader.Door.Positions[] { 
                AutoLoader.Door.Positions.Opened, AutoLoader.Door.Positions.Closed, AutoLoader.Door.Positions.Park};

            m_LoaderPos = new AutoLoader.Loader.Positions[] 
                {AutoLoader.Loader.Positions.Park, AutoLoader.Loader.Positions.ReadyToLoad, AutoLoader.Loader.Positions.LoadComplete, AutoLoader.Loader.Positions.ReadyToEject, AutoLoader.Loader.Positions.EjectComplete};

            m_CassettePos = new AutoLoader.Cassette.Positions[] {AutoLoader.Cassette.Positions.Park};



            // In each buffer, index 0 holds the last absolute target and index 1 the last relative
            // step. They are kept per subsystem so switching motors restores what was typed.
            m_LastCassetteVal = new double[2];
            m_LastLoaderVal = new double[2];
            m_LastDoorVal = new double[2];
        }

        private void InitActivityGroup()
        {
            int slot = 0;
            cbSlot.Items.Clear();

            for (int i = 1; i <= CassetteClass.NumSlots; i++)
            {
                cbSlot.Items.Add("Slot " + i.ToString());
            }
            cbSlot.SelectedIndex = slot;
        }

        #region Dropdown selection and current initialization
        
        /// <summary>
        /// called on dialog enter to update param displays
        /// </summary>
        protected override void BindUIParamItems()
        {
            base.BindUIParamItems();

            // params
            Binding bindM = new Binding("MoveTargetAbs");
            // Binding to this control exposes MoveTargetAbs and MoveTargetRel as the text box
            // sources.
            bindM.Source = this;
            txMoveTargetAbs.SetBinding(TextBox.TextProperty, bindM);

            bindM = new Binding("MoveTargetRel");
            bindM.Source = this;
            txMoveTargetRel.SetBinding(TextBox.TextProperty, bindM);

            // disable/enble the gui buttons
            Binding bindC = new Binding("IsCurWFTaskIdle");
            bindC.Source = this;
            bindC.Mode = BindingMode.OneWay;
            // OneWay binding lets IsCurWFTaskIdle grey out every command while a workflow task
            // runs.
            cbSubSystem.SetBinding(Button.IsEnabledProperty, bindC);

            btHome.SetBinding(Button.IsEnabledProperty, bindC);
            btHold.SetBinding(Button.IsEnabledProperty, bindC);
            btOpenLoop.SetBinding(Button.IsEnabledProperty, bindC);
            btUninit.SetBinding(Button.IsEnabledProperty, bindC);
            btMoveAbs.SetBinding(Button.IsEnabledProperty, bindC);
            btMoveBackward.SetBinding(Button.IsEnabledProperty, bindC);
            btMoveForward.SetBinding(Button.IsEnabledProperty, bindC);
            btMovetoPos.SetBinding(Button.IsEnabledProperty, bindC);
            btRestHWParams.SetBinding(Button.IsEnabledProperty, bindC);
            btSetParams.SetBinding(Button.IsEnabledProperty, bindC);
            btInitAutoLoader.SetBinding(Button.IsEnabledProperty, bindC);
            btEjectSlide.SetBinding(Button.IsEnabledProperty, bindC);
            btLoadSlide.SetBinding(Button.IsEnabledProperty, bindC);
            btCalCassette.SetBinding(Button.IsEnabledProperty, bindC);
        }

        /// <summary>
        /// get the door position setting and set cbox displays
        /// </summary>
        private double DoorPos()
        {
            m_LastDoorSel = cbMovePosition.SelectedIndex;
            // Stage positions are in metres and the GUI shows mm, so 0.0125 m shows as 12.5.
            return m_Door.Position((int)m_DoorPos[m_LastDoorSel]) * 1000.0;
        }

        /// <summary>
        /// get the loader position setting and set cbox displays
        /// </summary>
        private double LoaderPos()
        {
            m_LastLoaderSel = cbMovePosition.SelectedIndex;
            // The selected index maps through m_LoaderPos, so the dropdown order must match that
            // array.
            return m_Loader.Position((int)m_LoaderPos[m_LastLoaderSel]) * 1000.0;
        }

        private bool CheckCassettePositionSelection()
        {
            bool bIsSlideSel = false;

            // get the cassette position setting and set cbox displays
            m_LastCassetteSel = cbMovePosition.SelectedIndex;

            // if dropdown box index is not a preset position, check for a slot
            // to set the slide index
            if (m_LastCassetteSel >= m_slotOffset)
            {
                // Turns the dropdown index into a zero-based slot. With one preset, index 1 gives
                // PositionSlide 0 and index 3 gives 2.
                PositionSlide = (m_LastCassetteSel - m_slotOffset);
                bIsSlideSel = true;
            }
            return bIsSlideSel;
        }

        private double CassetteSlotPos()
        {
            // get the cassette position setting and set cbox displays
            m_LastCassetteSel = cbMovePosition.SelectedIndex;

            // This is only reached for preset indexes, so the index stays inside m_CassettePos.
            return m_Cassette.Position((int)m_CassettePos[m_LastCassetteSel]) * 1000.0;
        }
        /// <summary>
        /// update the screen when a new pos is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbMovePosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ignore this if reloading dropdown
            if (cbMovePosition.SelectedIndex == -1)
            {
                return;
            }

            // store the current change index for the subsystem/position
            if (m_CurrentStage == m_Loader)
            {
                m_LastLoaderSel = cbMovePosition.SelectedIndex;
            }
            else if (m_CurrentStage == m_Door)
            {
                m_LastDoorSel = cbMovePosition.SelectedIndex;
            }
            else if (m_CurrentStage == m_Cassette)
            {
                m_LastCassetteSel = cbMovePosition.SelectedIndex;
            }
        }
        #endregion

        #region Click Events
        /// <summary>
        /// disables buttons on move
        /// </summary>
        /// <param name="bEnable"></param>
        private void EnableOnMove(bool bEnable)
        {
        }
        /// <summary>
        /// move to abs position click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveAbs_Click(object sender, RoutedEventArgs e)
        {
            EnableOnMove(false);
            OnMoveAbsClicked();
        }
        /// <summary>
        /// move to a stage position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MovePos_Click(object sender, RoutedEventArgs e)
        {
            EnableOnMove(false);

            // exit if nothing selected
            if (cbMovePosition.SelectedIndex == -1)
            {
                return;
            }

            // if loader
            if (m_CurrentStage == m_Loader)
            {
                MoveTargetAbs = LoaderPos();
            }
            else if (m_CurrentStage == m_Door)
            {
                MoveTargetAbs = DoorPos();
            }
            else if (m_CurrentStage == m_Cassette)
            {
                // if move to a slide, exit
                if (CheckCassettePositionSelection())
                {
                    // Slot moves go through OnMoveToSlotClicked using PositionSlide, and the
                    // absolute target box is left unchanged.
                    OnMoveToSlotClicked();
                    return;
                }

                MoveTargetAbs = CassetteSlotPos();
            }

            
            // Writing the text raises txMoveTargetAbs_TextChanged, which also stores the target in
            // the current subsystem's buffer.
            txMoveTargetAbs.Text = MoveTargetAbs.ToString();
            OnMoveAbsClicked();
        }

        /// <summary>
        /// move rel dec
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveRelDec_Click(object sender, RoutedEventArgs e)
        {
            EnableOnMove(false);

            // reverse direction for the loader
            if (m_CurrentStage == m_Loader)
            {
                OnMoveRelIncClicked();
            }
            else
            {
                OnMoveRelDecClicked();
            }
        }
        /// <summary>
        /// move rel in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveRelInc_Click(object sender, RoutedEventArgs e)
        {
            EnableOnMove(false);

            // reverse direction for the loader
            if (m_CurrentStage == m_Loader)
            {
                OnMoveRelDecClicked();
            }
            else
            {
                OnMoveRelIncClicked();
            }
        }

        /// <summary>
        /// store the value on text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txMoveTargetAbs_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse is ignored, so the buffer keeps its last valid value while
            // the user is typing.
            if (CheckToDouble(txMoveTargetAbs.Text))
            {
                double val = Convert.ToDouble(txMoveTargetAbs.Text);

                if (m_CurrentStage == m_Loader)
                {
                    m_LastLoaderVal[0] = val;
                }
                else if (m_CurrentStage == m_Door)
                {
                    m_LastDoorVal[0] = val;
                }
                else if (m_CurrentStage == m_Cassette)
                {
                    m_LastCassetteVal[0] = val;
                }
            }
        }

        private void txMoveTargetRel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckToDouble(txMoveTargetRel.Text))
            {
                double val = Convert.ToDouble(txMoveTargetRel.Text);

                if (m_CurrentStage == m_Loader)
                {
                    m_LastLoaderVal[1] = val;
                }
                else if (m_CurrentStage == m_Door)
                {
                    m_LastDoorVal[1] = val;
                }
                else if (m_CurrentStage == m_Cassette)
                {
                    m_LastCassetteVal[1] = val;
                }
            }
        }

        /// <summary>
        /// home the pos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Home_Click(object sender, RoutedEventArgs e)
        {
            EnableOnMove(false);
            OnHomeClicked();
        }

        /// <summary>
        /// call hold
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hold_Click(object sender, RoutedEventArgs e)
        {
            OnHoldClicked();
        }

        /// <summary>
        /// opern loop the motors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenLoop_Click(object sender, RoutedEventArgs e)
        {
            OnOpenLoopClicked();
        }

        /// <summary>
        /// unitialize and do the uninit work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Uninit_Click(object sender, RoutedEventArgs e)
        {
            OnUnInitClicked();
        }

        /// <summary>
        /// disables and enbables the workflow buttons
        /// </summary>
        protected override void OnHomeFinished()
        {
            EnableOnMove(true);
            // Marks the workflow task finished so IsCurWFTaskIdle can turn the controls back on.
            OnCurWFTaskFinished();
        }

        protected override void OnMoveAbsFinished()
        {
            EnableOnMove(true);
            OnCurWFTaskFinished();
        }

        protected override void OnMoveRelFinished()
        {
            EnableOnMove(true);
            OnCurWFTaskFinished();
        }

        #endregion

        /// <summary>
        /// calibrate the cassette
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalCassetteClick(object sender, RoutedEventArgs e)
        {
            OnCalCassette();
        }

        private void cbSubSystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // interpret the choice!
            switch (cbSubSystem.SelectedIndex)
            {
                case 0:
                    SetCassetteGUIParams();
                    break;
                case 1:
                    SetLoaderGUIParams();
                    break;
                case 2:
                    SetDoorGUIParams();
                    break;
            }
        }

        /// <summary>
        /// sets the param items for cassette motor
        /// </summary>
        private void SetCassetteGUIParams()
        {
            m_CurrentStage = m_Cassette;
            this.CurrentStage = m_Cassette;

            // m_slotOffset counts the preset entries so that slot entries start right after them.
            // With the single Transfer preset, "Slot 1" sits at index 1.
            m_slotOffset = 0;

            cbMovePosition.Items.Clear();
            foreach (AutoLoader.Cassette.Positions pos in m_CassettePos)
            {
                cbMovePosition.Items.Add(pos.ToString());
                m_slotOffset++;
            }

            // build the slot dropdown list
            int numslots = CassetteClass.NumSlots;
            for (int i = 1; i <= numslots; i++)
            {
                cbMovePosition.Items.Add("Slot " + i.ToString());

            }

            // set the dropdown and last params
            int selected = m_LastCassetteSel;
            cbMovePosition.SelectedIndex = selected;
            cbMovePosition.Text = cbMovePosition.SelectedItem.ToString();
            txMoveTargetAbs.Text = m_LastCassetteVal[0].ToString();
            txMoveTargetRel.Text = m_LastCassetteVal[1].ToString();
            // The cassette button captions are swapped as well. Only the captions change, not the
            // handlers.
            btMoveBackward.Content = "Forward";
            btMoveForward.Content = "Backward";
            // Filling these boxes raises their TextChanged handlers, which write the same values
            // back into m_CurrentStage. m_CurrentStage must therefore be set before this.
            SetGUITrajectoryParams(m_Cassette.TrajectoryParams);
            SetGUIHomeTrajectoryParams(m_Cassette.TrajectoryHomeParams);
        }

        /// <summary>
        /// sets the params for the door motor
        /// </summary>
        private void SetDoorGUIParams()
        {
            m_CurrentStage = m_Door;
            this.CurrentStage = m_Door;
            int selected = m_LastDoorSel;

            cbMovePosition.Items.Clear();
            foreach (AutoLoader.Door.Positions pos in m_DoorPos)
            {
                cbMovePosition.Items.Add(pos.ToString());
            }

            cbMovePosition.SelectedIndex = selected;
            cbMovePosition.Text = cbMovePosition.SelectedItem.ToString();
            txMoveTargetAbs.Text = m_LastDoorVal[0].ToString();
            txMoveTargetRel.Text = m_LastDoorVal[1].ToString();
            // The door uses Close/Open captions, the loader uses Left/Right, and the cassette uses
            // the swapped Forward/Backward.
            btMoveBackward.Content = "Close";
            btMoveForward.Content = "Open";
            SetGUITrajectoryParams(m_Door.TrajectoryParams);
            SetGUIHomeTrajectoryParams(m_Door.TrajectoryHomeParams);
        }

        /// <summary>
        /// sets the params for the loader pos
        /// </summary>
        private void SetLoaderGUIParams()
        {
            m_CurrentStage = m_Loader;
            CurrentStage = m_Loader;
            int selected = m_LastLoaderSel;

            cbMovePosition.Items.Clear();
            foreach (AutoLoader.Loader.Positions pos in m_LoaderPos)
            {
                cbMovePosition.Items.Add(pos.ToString());
            }
            cbMovePosition.SelectedIndex = selected;
            cbMovePosition.Text = cbMovePosition.SelectedItem.ToString();
            txMoveTargetAbs.Text = m_LastLoaderVal[0].ToString();
            txMoveTargetRel.Text = m_LastLoaderVal[1].ToString();
            btMoveBackward.Content = "Left";
            btMoveForward.Content = "Right";
            SetGUITrajectoryParams(m_Loader.TrajectoryParams);
            SetGUIHomeTrajectoryParams(m_Loader.TrajectoryHomeParams);
        }

        /// <summary>
        /// display the current trajectory params. Internal is in m, GUI is in mm. Internal is in m/s, GUI is in mm.
        /// </summary>
        /// <param name="traj"></param>
        private void SetGUITrajectoryParams(TrajectoryParamsClass traj)
        {
            // The stage stores acceleration in m/s² and the GUI uses mm/s², so 0.2 shows as 200.
            double value = traj.MaxAcceleration * 1000.0;// m to mm

            txTrajA.Text = value.ToString();

            value = traj.MaxVelocity * 1000.0;// m to mm

            txTrajVel.Text = value.ToString();
        }
        /// <summary>
        /// temp
        /// </summary>
        /// <param name="traj"></param>
        private void SetGUIHomeTrajectoryParams(TrajectoryParamsClass traj)
        {
            double value = traj.MaxAcceleration * 1000.0;// m to mm

            txTrajAHome.Text = value.ToString();

            value = traj.MaxVelocity * 1000.0;// m to mm

            txTrajVHome.Text = value.ToString();
        }

        /// <summary>
        /// temp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txTrajAHome_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckToDouble(txTrajAHome.Text))
            {
                // Each valid edit goes straight into the current stage's parameter object. It is
                // converted from mm to m, so 50 becomes 0.05. Nothing is sent until Set Params
                // calls SetTrajectoryParams and SetTrajectoryHomeParams.
                m_CurrentStage.TrajectoryHomeParams.MaxAcceleration = Convert.ToDouble(txTrajAHome.Text) / 1000.0;// mm to m
            }
        }
        /// <summary>
        /// temp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txTrajVHome_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckToDouble(txTrajVHome.Text))
            {
                m_CurrentStage.TrajectoryHomeParams.MaxVelocity = Convert.ToDouble(txTrajVHome.Text) / 1000.0;// mm to m
            }
        }
        /// <summary>
        /// sets the traj params when the user changes them
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txTrajA_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckToDouble(txTrajA.Text))
            {
                m_CurrentStage.TrajectoryParams.MaxAcceleration = Convert.ToDouble(txTrajA.Text) / 1000.0;// mm to m
            }
        }
        /// <summary>
        /// updates when the user changes the text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txTrajVel_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (CheckToDouble(txTrajVel.Text))
            {
                m_CurrentStage.TrajectoryParams.MaxVelocity = Convert.ToDouble(txTrajVel.Text) / 1000.0;// mm to m
            }
        }

        /// <summary>
        /// sets the traj params
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SetParams_Click(object sender, RoutedEventArgs e)
        {
            // Both the normal and the homing trajectory are applied together from the values typed
            // for the current stage.
            m_CurrentStage.SetTrajectoryParams();
            m_CurrentStage.SetTrajectoryHomeParams();
        }

        /// <summary>
        /// reset the params from the machine infocals
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RestParams_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the trajectory from the instrument configuration and applies it. It then
            // refreshes the boxes, so the screen matches what was applied.
            m_CurrentStage.ConfigureTrajectory(ScannerMgr.InstrumentConfig);
            m_CurrentStage.SetTrajectoryParams();
            m_CurrentStage.SetTrajectoryHomeParams();
            SetGUITrajectoryParams(m_CurrentStage.TrajectoryParams);
            SetGUIHomeTrajectoryParams(m_CurrentStage.TrajectoryHomeParams);
        }

        private void InitAutoLoaderClick(object sender, RoutedEventArgs e)
        {
            OnInitAutoloaderClicked();
        }

        private void LoadSlideClick(object sender, RoutedEventArgs e)
        {
            // Load needs a slide in the chosen slot. Eject below needs the slot empty.
            if (m_Cassette.IsSlidePresent(ActivitySlide))
            {
                OnLoadSlideClicked();
            }
            else
            {
                // ActivitySlide is zero-based, so it is shown plus one to match the "Slot n"
                // labels.
                ShowMessageBox(MsgBoxType.MsgBoxWarn,
                    String.Format("Slot {0} is empty", ActivitySlide + 1));
            }
        }

        private void EjectSlideClick(object sender, RoutedEventArgs e)
        {
            if (!m_Cassette.IsSlidePresent(ActivitySlide))
            {
                OnEjectSlideClicked();
            }
            else
            {
                ShowMessageBox(MsgBoxType.MsgBoxWarn,
                    String.Format("Slot {0} is occupied", ActivitySlide + 1));
            }
        }

        private void Slot_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The dropdown was filled from slot 1 upward with no presets, so the index is the
            // zero-based slot.
            ActivitySlide = cbSlot.SelectedIndex;
        }


        public bool CheckToDouble(string txtDouble)
        {
            bool bret = true;

            try
            {
                Convert.ToDouble(txtDouble);
            }
            catch (Exception e)
            {
                string check = e.Message;
                bret = false;
            }

            return bret;
        }

		/// <summary>
		/// When IsVisible changed, refresh the current position
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DiagAutoloaderCtrlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Force raise selectionChange again to refresh current position...
			int index = cbSubSystem.SelectedIndex;
			// Setting the index to -1 first makes the selection really change, so SelectionChanged
			// fires again even though the same subsystem is reselected. The -1 pass matches no
			// case in cbSubSystem_SelectionChanged and does nothing.
			cbSubSystem.SelectedIndex = -1;
			// Restoring the index reruns the Set...GUIParams method for that subsystem. That
			// reloads the position list, the last typed values and the trajectory fields.
			cbSubSystem.SelectedIndex = index;
		}

    }
}
