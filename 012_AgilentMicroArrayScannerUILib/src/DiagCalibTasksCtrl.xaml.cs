/*
 * Hosts a set of calibration, checkout and test wizards and shows one of them at a time, chosen
 * from a combo box. The wizards are built once and kept in a dictionary keyed by the task name
 * shown in the combo box. When the selection changes, LoadTaskWizard places the matching wizard in
 * CalibWizardFrame and makes it current. CanSwitchWizard is bound to the combo box's IsEnabled, so
 * the task choice is locked while the current wizard has started. Wizard events raise a change
 * notification on that property so the binding re-reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using QuaneniaSoftware.Windows.Controls.Wizard;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DiagCalibTasksCtrl.xaml
    /// </summary>
    public partial class DiagCalibTasksCtrl : UICtrlBase
    {
        // keyword is the name of the task list. the value is the wizard.
        protected Dictionary<string, CalibWizardBase> m_WizardDict = new Dictionary<string, CalibWizardBase>();

        /// <summary>
        /// Holds the key of the wizard last loaded, and stays null until the first selection.
        /// </summary>
        public string CurWizardName
        {
            get;
            set;
        }

        public CalibWizardBase CurWizard
        {
            get;
            set;
        }

        /// <summary>
        /// True when no wizard is loaded yet or the current one has not started, so switching is
        /// blocked only while a wizard is in progress.
        /// </summary>
        public bool CanSwitchWizard
        {
            get
            {
                if (this.CurWizard == null)
                {
                    return true;
                }

                return !this.CurWizard.IsStarted;

            }
        }

        public DiagCalibTasksCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // The dictionary must be filled before InitializeComponent, since the Initialized
            // handlers read its keys to fill the combo box.
            LoadWizardDict();
            InitializeComponent();
        }

        public void OnWizardCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsStarted")
            {
                // Only IsStarted changes affect CanSwitchWizard, so other property changes are
                // ignored.
                this.OnPropertyChanged("CanSwitchWizard");
            }
        }

        public void OnWizardCtrlPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Any page change may follow a start or stop of the wizard, so the bound value is
            // re-read.
            this.OnPropertyChanged("CanSwitchWizard");
        }

        protected void LoadWizardDict()
        {
            this.m_WizardDict.Add("Calibration: Autoloader Setup", new CassetteTabSensorCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: Barcode Reader", new BarcodeReaderCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: Laser Power", new LaserPDCalibCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: Find Optical Axis", new CameraPosWzrdCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: PSD Alignment", new PSDAlignmentCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: AF Gapping", new AFGappingCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: PMT and PMT Reference Light", new PMTRefLightCalibCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: Refraction Index", new RefractionIndexCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: DepthScan", new DepthScanCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Calibration: Datum", new DatumFindingCtrl(this.ScannerMgr));

            this.m_WizardDict.Add("Checkout: Uniformity", new UniformityTestCtrl(this.ScannerMgr));
            this.m_WizardDict.Add("Checkout: Linearity/Jitter", new LinearityJitterTestCtrl(this.ScannerMgr));

            this.m_WizardDict.Add("Test: Data Acquisition", new PmtCtrl(this.ScannerMgr));
        }

        protected void LoadTaskWizard(string taskName)
        {
            // A name not in the dictionary leaves the current wizard and frame unchanged.
            if (this.m_WizardDict.ContainsKey(taskName))
            {
                this.CurWizard = this.m_WizardDict[taskName];
                // The frame is cleared first so it only ever shows the newly selected wizard.
                this.CalibWizardFrame.Children.Clear();
                this.CalibWizardFrame.Children.Add(this.CurWizard);

                this.CurWizardName = taskName;
                // OnSelected runs after the wizard is in the frame, so it acts on a control that
                // is already placed.
                this.CurWizard.OnSelected();
                this.CurWizard.WizardCtrl.SelectedPageChanged += new EventHandler<WizardSelectedPageChangeEventArgs>(OnWizardCtrlPageChanged);
            }
        }

        private void CalibWizard_Initialized(object sender, EventArgs e)
        {
            // The binding is one-way from this control, so the combo box only follows
            // CanSwitchWizard and never writes back to it.
            Binding binding = new Binding("CanSwitchWizard");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            this.cbCalibTaskNames.SetBinding(Button.IsEnabledProperty, binding);
        }

        private void CalibWizard_Loaded(object sender, EventArgs e)
        {
            // do nothing
        }

        private void CalibTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo items are the dictionary keys as strings, so the ToString of the selected
            // item is a valid key.
            this.LoadTaskWizard(((ComboBox)sender).SelectedItem.ToString());
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {
            foreach (string name in this.m_WizardDict.Keys)
            {
                cbCalibTaskNames.Items.Add(name);
            }

            // Setting the selection raises SelectionChanged, which loads the wizard for the first
            // key, so a wizard is shown as soon as the control starts.
            cbCalibTaskNames.SelectedItem = m_WizardDict.Keys.First();
        }

    }
}
