/*
 * Shows a motion stage's PID, home PID and trajectory settings in text boxes and lets the user
 * edit them through WPF data bindings. The base class owns the working parameter objects, and this
 * class supplies the concrete boxes by overriding its hooks for binding, loading text and
 * enabling. On load, or when UpdateSettingsToGUI is called, the boxes are bound and the working
 * objects are refreshed from the stage, with trajectory values scaled by 1000. Editing is then
 * enabled or disabled from IsReadOnly. Edited values stay in the working objects until the base
 * class's Update methods write them back to the stage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for MotionStageParamsCtrl.xaml
    /// </summary>
    public partial class MotionStageParamsCtrl : MotionStageParamsCtrlBase
    {
        /// <summary>
        /// The base constructor runs first and takes the working copies from the stage, so they
        /// exist before InitializeComponent builds the boxes. Binding happens later, in
        /// UserControl_Loaded or UpdateSettingsToGUI.
        /// </summary>
        public MotionStageParamsCtrl(MotionStage stage, bool readOnly)
            : base(stage, readOnly)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the parameter objects the caller passes in, with no stage attached. The refresh
        /// step in UserControl_Loaded and UpdateSettingsToGUI reads the stage, so those paths need
        /// the stage constructor.
        /// </summary>
        public MotionStageParamsCtrl(bool ReadOnly, PIDParamsClass PIDs, TrajectoryParamsClass Trajectory, TrajectoryParamsClass TrajectoryHome, PIDParamsClass HomePIDs, GeneralParamsClass General)
            : base(ReadOnly, PIDs, Trajectory, TrajectoryHome, HomePIDs, General)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the boxes, then pulls fresh values from the stage. ReadTrajectoryParams replaces
        /// the PID working objects and binds again, so the boxes end up tied to the new objects.
        /// Trajectory values are held at 1000 times the stage value, so a stage MaxJerk of 2
        /// becomes 2000.
        /// </summary>
        public void UpdateSettingsToGUI()
        {
            BindParamItems();
            ReadTrajectoryParams();
        }

        /// <summary>
        /// The enabled state comes from IsReadOnly alone: each listed box is enabled exactly when
        /// the control is not read-only. A box added to the layout but left out of this list keeps
        /// WPF's default enabled state even in read-only mode.
        /// </summary>
        protected override void EnableParamItems(bool Enable)
        {
            // PID Controls
            this.txKP.IsEnabled = !this.IsReadOnly;
            this.txKD.IsEnabled = !this.IsReadOnly;
            this.txKI.IsEnabled = !this.IsReadOnly;
            this.txKILimit.IsEnabled = !this.IsReadOnly;
            this.txC.IsEnabled = !this.IsReadOnly;
            this.txVF.IsEnabled = !this.IsReadOnly;
            this.txAF.IsEnabled = !this.IsReadOnly;
            this.txDACLimit.IsEnabled = !this.IsReadOnly;
            this.txHomeKP.IsEnabled = !this.IsReadOnly;
            this.txHomeKD.IsEnabled = !this.IsReadOnly;
            this.txHomeDACLimit.IsEnabled = !this.IsReadOnly;
            // trajectory
            this.txTrajVel.IsEnabled = !this.IsReadOnly;
            this.txTrajA.IsEnabled = !this.IsReadOnly;
            this.txTrajJ.IsEnabled = !this.IsReadOnly;
            this.txTrajAHome.IsEnabled = !this.IsReadOnly;
            this.txTrajVHome.IsEnabled = !this.IsReadOnly;
        }

        /// <summary>
        /// Writes each value once as text through ToString, with no link back to the objects, so
        /// edits typed afterwards do not reach the working objects by this path. Home PID shows
        /// only KP, KD and DACLimit, and home trajectory shows only acceleration and velocity.
        /// </summary>
        protected override void LoadParamItems()
        {
            this.txKP.Text = base.PIDParams.KP.ToString();
            this.txKD.Text = base.PIDParams.KD.ToString();
            this.txKI.Text = base.PIDParams.KI.ToString();
            this.txKILimit.Text = base.PIDParams.KILimit.ToString();
            this.txC.Text = base.PIDParams.C.ToString();
            this.txVF.Text = base.PIDParams.VF.ToString();
            this.txAF.Text = base.PIDParams.AF.ToString();
            this.txDACLimit.Text = base.PIDParams.DACLimit.ToString();
            this.txHomeKP.Text = base.PIDHomeParams.KP.ToString();
            this.txHomeKD.Text = base.PIDHomeParams.KD.ToString();
            this.txHomeDACLimit.Text = base.PIDHomeParams.DACLimit.ToString();

            this.txTrajVel.Text = base.TrajectoryParams.MaxVelocity.ToString();
            this.txTrajA.Text = base.TrajectoryParams.MaxAcceleration.ToString();
            this.txTrajJ.Text = base.TrajectoryParams.MaxJerk.ToString();
            this.txTrajAHome.Text = base.TrajectoryHomeParams.MaxAcceleration.ToString();
            this.txTrajVHome.Text = base.TrajectoryHomeParams.MaxVelocity.ToString();
        }

        /// <summary>
        /// Each box's Text is bound to a named property on the object the base class holds right
        /// now. Source is that object reference, so when the base replaces an object, as
        /// ReadTrajectoryParams does for the PID ones, this method must run again. TextBox.Text
        /// bindings are two-way by default, which is how typed values reach the working objects.
        /// Property names are strings, so renaming a property on a parameter class breaks its
        /// binding at run time rather than at compile time.
        /// </summary>
        protected override void BindParamItems()
        {
            // PID controls            
            Binding bd = new Binding("KP");
            bd.Source = base.PIDParams;
            this.txKP.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("KD");
            bd.Source = base.PIDParams;
            this.txKD.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("KI");
            bd.Source = base.PIDParams;
            this.txKI.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("KILimit");
            bd.Source = base.PIDParams;
            this.txKILimit.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("C");
            bd.Source = base.PIDParams;
            this.txC.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("VF");
            bd.Source = base.PIDParams;
            this.txVF.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("AF");
            bd.Source = base.PIDParams;
            this.txAF.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("DACLimit");
            bd.Source = base.PIDParams;
            this.txDACLimit.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("KP");
            bd.Source = base.PIDHomeParams;
            this.txHomeKP.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("KD");
            bd.Source = base.PIDHomeParams;
            this.txHomeKD.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("DACLimit");
            bd.Source = base.PIDHomeParams;
            this.txHomeDACLimit.SetBinding(TextBox.TextProperty, bd);

            // Trajectory controls
            bd = new Binding("MaxVelocity");
            bd.Source = base.TrajectoryParams;
            this.txTrajVel.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("MaxAcceleration");
            bd.Source = base.TrajectoryParams;
            this.txTrajA.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("MaxJerk");
            bd.Source = base.TrajectoryParams;
            this.txTrajJ.SetBinding(TextBox.TextProperty, bd);


            // The home trajectory has only acceleration and velocity boxes; it has no home jerk
            // box.
            bd = new Binding("MaxAcceleration");
            bd.Source = base.TrajectoryHomeParams;
            this.txTrajAHome.SetBinding(TextBox.TextProperty, bd);

            bd = new Binding("MaxVelocity");
            bd.Source = base.TrajectoryHomeParams;
            this.txTrajVHome.SetBinding(TextBox.TextProperty, bd);
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {            
        }

        /// <summary>
        /// Runs on each load: bind, refresh from the stage, then apply the read-only state. Loaded
        /// can fire again when the control is re-added to the visual tree, which repeats the
        /// refresh and overwrites any values edited but not yet written to the stage.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindParamItems();
            ReadTrajectoryParams();
            EnableParamItems(!IsReadOnly);
        }        
    }
}
