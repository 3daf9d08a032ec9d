using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// The screen of the normal (operation) mode: the slot table, the scan settings, description
    /// and user information of the selected slots, the scan queue and door buttons, and the status
    /// and scan logs. The scanner manager's state machine scans the queued slots whenever the door
    /// is closed, so starting a scan means queueing slots.
    /// </summary>
    public partial class OperationUICtrl : UICtrlBase
    {
        public OperationUICtrl(ScannerMgrClass scannerMgr, LogViewerCtrl scanLogViewer, LogViewerCtrl userLogViewer)
            : base(scannerMgr)
        {
            ScanLogViewer = scanLogViewer;
            UserLogViewer = userLogViewer;

            InitializeComponent();

            ScanProtocolPropertyCtrl = new ScanProtocolParamCtrl(this, new ScanProtocolClass(), scannerMgr);
            ScanProtocolFrame.Children.Add(ScanProtocolPropertyCtrl);

            SlotGrid.OnInit(this);
            UpdateProtocolNames();
            txScanDescription.TextChanged += SlotGrid.OnScanDescInfoChanged;
            txUserInfo.TextChanged += SlotGrid.OnScanUserInfoChanged;
            SlotGrid.UpdateScanParamUI();
            UpdateOperationButtons();
        }

        #region Properties
        public SlotMgrClass SlotMgr
        {
            get { return ScannerMgr.SlotMgr; }
        }

        /// <summary>
        /// The scan settings of the selected slots.
        /// </summary>
        public ScanProtocolParamCtrl ScanProtocolPropertyCtrl
        {
            get;
            protected set;
        }

        public LogViewerCtrl ScanLogViewer
        {
            get;
            protected set;
        }

        public LogViewerCtrl UserLogViewer
        {
            get;
            protected set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes the log viewers out of the log tabs, so that another screen can show them.
        /// </summary>
        public void ReleaseLogViewers()
        {
            foreach (TabItem tabItem in LogReportTabCtrl.Items)
            {
                tabItem.Content = null;
            }
            LogReportTabCtrl.Items.Clear();
        }

        /// <summary>
        /// The protocol names offered by the protocol column of the slot table.
        /// </summary>
        protected void UpdateProtocolNames()
        {
            ArrayList protocolNames = ((SlotInfoTableProtocolColumn)SlotGrid.ColumnScanProtocol).ItemsSource as ArrayList;
            protocolNames.Clear();
            protocolNames.AddRange(new List<string>(ScannerMgr.ScanProtocolMgr.ProtocolNames));
        }

        protected void UpdateOperationButtons()
        {
            btOpenDoor.Content = ScannerMgr.IsDoorOpen ? XamlLocalized.Resources.btCloseDoor_Text : XamlLocalized.Resources.btOpenDoor_Text;
            btStopScan.IsEnabled = (ScannerMgr.MainState == SystemStates.Scanning);
            btEmptyQueue.IsEnabled = (SlotMgr.ScanQueue.Count > 0);
        }

        /// <summary>
        /// Queues the given slots after the checks of the slot table (file names, disk space).
        /// </summary>
        protected void AddToQueue(ArrayList slots)
        {
            if (slots.Count == 0)
            {
                return;
            }
            try
            {
                SlotGrid.ValidateScanFileNames(slots);
            }
            catch (Exception eErr)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format(LocalizedUILibMsgResources.GetString("mbValidateScanFileNameErr_Msg"), eErr.Message));
                return;
            }
            try
            {
                SlotGrid.CheckDiskFreeSpaceForScan(slots);
            }
            catch (Exception eErr)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format(LocalizedUILibMsgResources.GetString("mbCheckDiskSpaceErr_Msg"), eErr.Message));
                return;
            }
            foreach (SlotClass slot in slots)
            {
                SlotMgr.UpdateScanQueue(slot, ScanQueueAction.EnQueue, 0);
            }
            SlotGrid.UpdateScanParamUI();
            UpdateOperationButtons();
        }

        public override void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<object, PropertyChangedEventArgs>(OnScannerMgrPropertyChanged), sender, data);
                return;
            }
            if (data.PropertyName == "AddScanProtocol" || data.PropertyName == "RemoveScanProtocol")
            {
                UpdateProtocolNames();
            }
            UpdateOperationButtons();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Queues the selected slots that are ready.
        /// </summary>
        private void OnAddToQueue_Click(object sender, RoutedEventArgs e)
        {
            ArrayList slots = new ArrayList();
            foreach (SlotClass slot in SlotGrid.SelectedSlots)
            {
                if (slot.IsReadyToQueue)
                {
                    slots.Add(slot);
                }
            }
            AddToQueue(slots);
        }

        /// <summary>
        /// Queues every slot that is ready, so that the scanner scans them all.
        /// </summary>
        private void OnStartScan_Click(object sender, RoutedEventArgs e)
        {
            ArrayList slots = new ArrayList();
            foreach (SlotClass slot in SlotMgr.Slots)
            {
                if (slot.IsReadyToQueue)
                {
                    slots.Add(slot);
                }
            }
            AddToQueue(slots);
        }

        /// <summary>
        /// Stops the running scan and empties the queue, after the user confirms.
        /// </summary>
        private void OnStopScan_Click(object sender, RoutedEventArgs e)
        {
            if (ShowYesNoMessageBox(MsgBoxType.MsgBoxWarn, "The current scan will be stopped and the scan queue emptied.\r\n\r\nAre you sure you want to stop scanning now?"))
            {
                ScannerMgr.StopImmediateClick = true;
            }
        }

        private void OnEmptyQueue_Click(object sender, RoutedEventArgs e)
        {
            foreach (SlotClass slot in new List<SlotClass>(SlotMgr.ScanQueue))
            {
                SlotMgr.UpdateScanQueue(slot, ScanQueueAction.DeQueue, 0);
            }
            SlotGrid.UpdateScanParamUI();
            UpdateOperationButtons();
        }

        /// <summary>
        /// Opens a closed door and closes an open one (the scanner manager runs the door workflow).
        /// </summary>
        private void OnOpenCloseDoor_Click(object sender, RoutedEventArgs e)
        {
            ScannerMgr.DoorClick = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (LogReportTabCtrl.Items.Count == 0)
            {
                LogReportTabCtrl.Items.Add(new TabItem { Header = XamlLocalized.Resources.tabStatusLog_Text, Content = UserLogViewer });
                LogReportTabCtrl.Items.Add(new TabItem { Header = XamlLocalized.Resources.tabScanLog_Text, Content = ScanLogViewer });
                LogReportTabCtrl.SelectedIndex = 0;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ReleaseLogViewers();
        }
        #endregion
    }
}
