using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// One cassette slot: its number, its state in the slot table and the scan queue, and the scan
    /// (ScanClass) of the slide in it. The scan settings are read and written through the slot;
    /// change notices of the scan are passed on with the slot as sender.
    /// </summary>
    public class SlotClass : INotifyPropertyChanged
    {
        private int m_SlotNum;
        private SlotStateType m_CurState = SlotStateType.SLOT_AVAILABLE;
        private int m_InQOrder;
        private uint m_ScanProgress;
        private ScanClass m_CurScan;

        public event PropertyChangedEventHandler PropertyChanged;

        public SlotClass()
            : this(0)
        {
        }

        public SlotClass(int slotNum)
        {
            m_SlotNum = slotNum;
            AttachScan(new ScanClass(slotNum));
        }

        #region Slot state

        public int SlotNum
        {
            get { return m_SlotNum; }
        }

        /// <summary>
        /// Gives the slot another number; its scan is renewed for that slot, keeping the scan
        /// settings (protocol, output folder, description, user info, scan type).
        /// </summary>
        public void SetSlotNumber(int slotNum)
        {
            ScanClass scan = new ScanClass(slotNum);
            scan.ScanProtocol = m_CurScan.ScanProtocol;
            scan.OutputPath = m_CurScan.OutputPath;
            scan.Description = m_CurScan.Description;
            scan.UserInfo = m_CurScan.UserInfo;
            scan.Type = m_CurScan.Type;
            m_CurScan.PropertyChanged -= OnScanPropertyChanged;
            AttachScan(scan);
            m_SlotNum = slotNum;
            OnPropertyChanged("SlotNum");
        }

        public SlotStateType CurState
        {
            get { return m_CurState; }
            set
            {
                if (m_CurState != value)
                {
                    m_CurState = value;
                    OnPropertyChanged("CurState");
                    OnPropertyChanged("StateInfo");
                }
            }
        }

        /// <summary>
        /// The label of the slot state: the first field of its description, as SlotCtrl reads it
        /// for the slot table and the cassette LEDs.
        /// </summary>
        public string GetCurStateInfo()
        {
            return EnumDescriptionConverter.GetDescription(typeof(SlotStateType), m_CurState.ToString()).Split(',')[0];
        }

        public string StateInfo
        {
            get { return GetCurStateInfo(); }
        }

        /// <summary>
        /// Position in the scan queue (1 = next); 0 when not queued.
        /// </summary>
        public int InQOrder
        {
            get { return m_InQOrder; }
            set
            {
                if (m_InQOrder != value)
                {
                    m_InQOrder = value;
                    OnPropertyChanged("InQOrder");
                }
            }
        }

        /// <summary>
        /// Percent of the scan done.
        /// </summary>
        public uint ScanProgress
        {
            get { return m_ScanProgress; }
            set
            {
                if (m_ScanProgress != value)
                {
                    m_ScanProgress = value;
                    OnPropertyChanged("ScanProgress");
                }
            }
        }

        /// <summary>
        /// A slide with a protocol that is not queued yet.
        /// </summary>
        public bool IsReadyToQueue
        {
            get { return m_CurState == SlotStateType.SLOT_READY; }
        }

        /// <summary>
        /// The queue state can be changed by the user (ready slides and queued slides).
        /// </summary>
        public bool CanStateModify
        {
            get { return m_CurState == SlotStateType.SLOT_READY || m_CurState == SlotStateType.SLOT_INQUEUE; }
        }

        /// <summary>
        /// The scan settings can be changed: a slide is present and it is neither queued nor busy.
        /// </summary>
        public bool CanProtocolModify
        {
            get
            {
                return m_CurState == SlotStateType.SLOT_PRESENT
                    || m_CurState == SlotStateType.SLOT_NO_PROTOCOL
                    || m_CurState == SlotStateType.SLOT_READY;
            }
        }

        /// <summary>
        /// The slot can be selected for configuration in the slot table.
        /// </summary>
        public bool IsUIConfigurable
        {
            get { return CanProtocolModify || CanStateModify; }
        }

        /// <summary>
        /// Longest slide ID (barcode) that the slot table and the barcode input take.
        /// </summary>
        public const int MaxSlideIdLength = 32;

        /// <summary>
        /// The slide ID and the output folder can be changed while the scan settings can.
        /// </summary>
        public bool CanSlideIDModify
        {
            get { return CanProtocolModify; }
        }

        public bool CanOutputPathModify
        {
            get { return CanProtocolModify; }
        }

        /// <summary>
        /// Colour of the slot state (the LED of the slot table), from the state's description.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StateBrush
        {
            get { return new System.Windows.Media.SolidColorBrush(SlotStatusLookup.Instance[m_CurState].RGBColor); }
        }

        /// <summary>
        /// The LED of the slot blinks in this state.
        /// </summary>
        public bool IsInBlinkState
        {
            get { return SlotStatusLookup.Instance[m_CurState].Blinking; }
        }

        #endregion

        #region Scan of the slot

        /// <summary>
        /// A copy of the current scan; collating works on it, so the slot can take the next scan.
        /// </summary>
        public ScanClass GetCurrentScanForCollating()
        {
            return (ScanClass)m_CurScan.Clone();
        }

        public ScanStateType ScanState
        {
            get { return m_CurScan.State; }
            set
            {
                m_CurScan.State = value;
                OnPropertyChanged("ScanState");
            }
        }

        public string ScanStateInfo
        {
            get { return m_CurScan.StateInfo; }
        }

        public ScanType CurScanType
        {
            get { return m_CurScan.Type; }
            set
            {
                m_CurScan.Type = value;
                OnPropertyChanged("CurScanType");
            }
        }

        public ScanProtocolClass ScanProtocol
        {
            get { return m_CurScan.ScanProtocol; }
            set { m_CurScan.ScanProtocol = value; }
        }

        public string ScanProtocolName
        {
            get { return m_CurScan.ScanProtocolName; }
        }

        public bool HasScanProtocol
        {
            get { return m_CurScan.HasScanProtocol; }
        }

        /// <summary>
        /// The barcode information of the slide (its possible workflows).
        /// </summary>
        public BarcodeInfo AgwBarcodeInfo
        {
            get { return m_CurScan.AgwBarcodeInfo; }
        }

        /// <summary>
        /// Called after the protocol of the slot was changed in place.
        /// </summary>
        public void OnScanProtocolCustomized()
        {
            OnPropertyChanged("ScanProtocol");
            OnPropertyChanged("ScanProtocolName");
        }

        public string OutputPath
        {
            get { return m_CurScan.OutputPath; }
            set { m_CurScan.OutputPath = value; }
        }

        public string Description
        {
            get { return m_CurScan.Description; }
            set { m_CurScan.Description = value; }
        }

        public string UserInfo
        {
            get { return m_CurScan.UserInfo; }
            set { m_CurScan.UserInfo = value; }
        }

        public string SlideID
        {
            get { return m_CurScan.SlideID; }
            set { m_CurScan.SlideID = value; }
        }

        public string Barcode
        {
            get { return m_CurScan.Barcode; }
        }

        public void UpdateBarcode(string newBarcode, bool isUserInput)
        {
            m_CurScan.UpdateBarcode(newBarcode, isUserInput);
        }

        public double GlassThickness
        {
            get { return m_CurScan.GlassThickness; }
            set { m_CurScan.GlassThickness = value; }
        }

        public double PercentAutoFocusHold
        {
            get { return m_CurScan.PercentAutoFocusHold; }
            set { m_CurScan.PercentAutoFocusHold = value; }
        }

        public double RedPMTVoltage
        {
            get { return m_CurScan.RedPMTVoltage; }
            set { m_CurScan.RedPMTVoltage = value; }
        }

        public double GreenPMTVoltage
        {
            get { return m_CurScan.GreenPMTVoltage; }
            set { m_CurScan.GreenPMTVoltage = value; }
        }

        public bool IsSecondScan
        {
            get { return m_CurScan.IsSecondScan; }
            set { m_CurScan.IsSecondScan = value; }
        }

        public bool SecondAttempt
        {
            get { return m_CurScan.SecondAttempt; }
            set { m_CurScan.SecondAttempt = value; }
        }

        public bool IsDepthScan
        {
            get { return m_CurScan.IsDepthScan; }
        }

        public bool IsScanned
        {
            get { return m_CurScan.IsScanned; }
        }

        public string ImageFileName
        {
            get { return m_CurScan.ImageFileName; }
            set { m_CurScan.ImageFileName = value; }
        }

        public string ImageFileNameXDRLow
        {
            get { return m_CurScan.ImageFileNameXDRLow; }
            set { m_CurScan.ImageFileNameXDRLow = value; }
        }

        public string XDRScanID
        {
            get { return m_CurScan.XDRScanID; }
            set { m_CurScan.XDRScanID = value; }
        }

        public string RawImageBaseFileName
        {
            get { return m_CurScan.RawImageBaseFileName; }
            set { m_CurScan.RawImageBaseFileName = value; }
        }

        public string GetPreviewImageFileName()
        {
            return m_CurScan.GetPreviewImageFileName();
        }

        public void AddScanLogMessage(int byteCode, params object[] formatStringParams)
        {
            m_CurScan.AddScanLogMessage(byteCode, formatStringParams);
        }

        public void OutputLogMessages()
        {
            m_CurScan.OutputLogMessages();
        }

        /// <summary>
        /// Reserves the output file name(s) of the current scan (ScanClass.LockOutputFileName).
        /// </summary>
        public void LockOutputFileName()
        {
            m_CurScan.LockOutputFileName();
        }

        #endregion

        private void AttachScan(ScanClass scan)
        {
            m_CurScan = scan;
            m_CurScan.PropertyChanged += OnScanPropertyChanged;
        }

        private void OnScanPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName == "State" ? "ScanState" : e.PropertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
