/*
 * Holds the settings and progress of one slide scan in a scanner slot, and raises property-change
 * notifications so bound views can follow it. Barcode, protocol, state and file-name properties
 * feed derived read-only views such as Barcode, StateInfo and the tooltips. LockOutputFileName
 * picks the first free numbered image name under OutputPath, opens it (and a second file for XDR
 * or split-image scans) with no sharing, and stamps ScanDate and XDRScanID. The locks are released
 * through UnLockOutputFileName and UnLockOutputFileNameSecond; setting State to SCAN_COLLATED
 * releases the first one. Per-slot log messages are buffered in SlotMessageList until they are
 * written to the Logger and cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using System.IO;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Implements INotifyPropertyChanged for binding and ICloneable so a working copy can be made;
    /// see Clone for which references the copy shares with the original.
    /// </summary>
    public class ScanClass : INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// Static, so one value serves every ScanClass instance; it is set through UpadteScannerSN
        /// and used when a naming prefix is InstrSN.
        /// </summary>
        public static string ScannerSN { get; protected set; }

        /// <summary>
        /// The slot this scan came from; it becomes the file-name prefix when the naming prefix
        /// type is SlotNumber.
        /// </summary>
        public int FromSlotNum { get; protected set; }

        /// <summary>
        /// Image file name used for Auto-evaluation processing
        /// </summary>
        public string RawImageBaseFileName { get; set; }

        /// <summary>
        /// Indicates whether scan is a Manual Align, Focus, or regular Scan
        /// </summary>
        public ScanType Type { get; set; }

        #region Public Property

        /// <summary>
        /// Changing the state also drives file handling: reaching SCAN_COLLATED releases the first
        /// output file lock, and returning to SCAN_NOT_SCANNED clears both image names.
        /// </summary>
        public ScanStateType State
        {
            get
            {
                return m_CurState;
            }

            set
            {
                // Assigning the current value again does nothing, so the side effects below run
                // only on a real transition.
                if (m_CurState != value)
                {
                    m_CurState = value;

                    OnPropertyChanged("State");
                    // Only the first stream is closed here; the second stream of an XDR or
                    // split-image scan must be released with UnLockOutputFileNameSecond.
                    if (m_CurState == ScanStateType.SCAN_COLLATED)
                        this.UnLockOutputFileName();

                    if (m_CurState == ScanStateType.SCAN_NOT_SCANNED)
                        this.ImageFileName = this.ImageFileNameXDRLow = string.Empty;
                }

            }
        }

        /// <summary>
        /// Log messages associated with the scan
        /// </summary>
        public List<LogMsgEntry> SlotMessageList
        {
            get
            {
                return m_SlotMessageList;
            }

            set
            {
                // Unlike most setters this one raises no PropertyChanged, so bound views are not
                // told about a replaced list.
                if (m_SlotMessageList != value)
                {
                    m_SlotMessageList = value;
                }
            }
        }


        public string ImageFileName
        {
            get
            {
                return m_ImageFileName;
            }

            set
            {
                if (m_ImageFileName != value)
                {
                    m_ImageFileName = value;
                    OnPropertyChanged("ImageFileName");
                }
            }
        }


        public double GreenPMTVoltage
        {
            get
            {
                return m_GreenPMTVoltage;
            }
            set
            {
                if (m_GreenPMTVoltage != value)
                {
                    m_GreenPMTVoltage = value;
                    OnPropertyChanged("GreenPMTVoltage");
                }
            }
        }

        public double RedPMTVoltage
        {
            get
            {
                return m_RedPMTVoltage;
            }
            set
            {
                if (m_RedPMTVoltage != value)
                {
                    m_RedPMTVoltage = value;
                    OnPropertyChanged("RedPMTVoltage");
                }
            }
        }

        public string ImageFileNameXDRLow
        {
            get
            {
                return m_ImageFileNameXDRLow;
            }

            set
            {
                if (m_ImageFileNameXDRLow != value)
                {
                    m_ImageFileNameXDRLow = value;
                    OnPropertyChanged("ImageFileNameXDRLow");
                }
            }
        }

        // ScanID is common for both High and Low Data Range scans
        private string m_XDRScanID = "" ;    // MMddyyyyHHmmss  
        /// <summary>
        /// Set by LockOutputFileName from ScanDate for XDR and split-image scans, and reset to
        /// empty for single-file scans.
        /// </summary>
        public string XDRScanID
        {
            get
            {
                return m_XDRScanID;
            }
            set
            {
                if (m_XDRScanID != value)
                {
                    m_XDRScanID = value;
                    OnPropertyChanged("XDRScanID");
                }
            }
        }


        /// <summary>
        /// Set to true by SwitchImageNamesforSecondScan; the XDR progress properties below use it
        /// to tell which pass the current State describes.
        /// </summary>
        public bool IsSecondScan
        {
            get
            {
                return m_bIsSecondScan;
            }

            set
            {
                if (m_bIsSecondScan != value)
                {
                    m_bIsSecondScan = value;
                    OnPropertyChanged("IsSecondScan");
                }
            }
        }

        /// <summary>
        /// Stored without raising PropertyChanged.
        /// </summary>
        public bool SecondAttempt
        {
            get
            {
                return m_bSecondAttempt;
            }

            set
            {
                if (m_bSecondAttempt != value)
                {
                    m_bSecondAttempt = value;
                }
            }
        }

        public double GlassThickness
        {
            get
            {
                return m_GlassThickness;
            }

            set
            {
                if (m_GlassThickness != value)
                {
                    m_GlassThickness = value;
                    OnPropertyChanged("GlassThickness");
                }
            }
        }

        public double PercentAutoFocusHold
        {
            get
            {
                return m_PercentAutoFocusHold;
            }

            set
            {
                if (m_PercentAutoFocusHold != value)
                {
                    m_PercentAutoFocusHold = value;
                    OnPropertyChanged("PercentAutoFocusHold");
                }
            }
        }

        public DateTime ScanDate
        {
            get
            {
                return m_ScanStartDateTime;
            }
            set
            {
                if (m_ScanStartDateTime != value)
                {
                    m_ScanStartDateTime = value;
                    OnPropertyChanged("ScanDate");
                }
            }
        }

        /// <summary>
        /// Read-only text for State; OnPropertyChanged raises a change for this name whenever State
        /// changes.
        /// </summary>
        public string StateInfo
        {
            get
            {
                return this.GetCurStateInfo();
            }
        }

        /// <summary>
        /// Every state counts as scanned except SCAN_NOT_SCANNED and SCAN_ERROR.
        /// </summary>
        public bool IsScanned
        {
            get
            {
                return !(this.State == ScanStateType.SCAN_NOT_SCANNED || this.State == ScanStateType.SCAN_ERROR);
            }
        }

        /// <summary>
        /// False for any non-XDR protocol. Once the second pass has started the first counts as
        /// done regardless of State; before that it follows IsScanned, so State SCAN_ERROR with
        /// IsSecondScan false gives false.
        /// </summary>
        public bool IsXDR1stScanned
        {
            get
            {
                if (!this.ScanProtocol.IsXDRScan)
                    return false;
                else
                {
                    if (IsSecondScan)
                        return true;
                    else
                        return this.IsScanned;
                }
            }
        }

        /// <summary>
        /// False until IsSecondScan is set, since before that State describes the first pass.
        /// </summary>
        public bool IsXDR2ndScanned
        {
            get
            {
                if (!this.ScanProtocol.IsXDRScan)
                    return false;
                else
                {
                    if (!IsSecondScan)
                        return false;
                    else
                        return this.IsScanned;
                }
            }
        }
        public bool IsDepthScan
        {
            get
            {
                return this.Type == ScanType.SCANTYPE_DEPTHSCAN;
            }
        }
        /// <summary>
        /// Submitted scans count as collated as well.
        /// </summary>
        public bool IsCollated
        {
            get
            {
                return (this.State == ScanStateType.SCAN_COLLATED || this.State == ScanStateType.SCAN_SUBMITTED);
            }
        }

        /// <summary>
        /// Same pattern as IsXDR1stScanned, but testing the collated states instead of IsScanned.
        /// </summary>
        public bool IsXDR1stScanCollated
        {
            get
            {
                if (!this.ScanProtocol.IsXDRScan)
                    return false;
                else
                {
                    if (IsSecondScan)
                        return true;
                    else
                    {
                        return (this.State == ScanStateType.SCAN_COLLATED || this.State == ScanStateType.SCAN_SUBMITTED);
                    }
                }
            }
        }

        public bool IsXDR2ndScanCollated
        {
            get
            {
                if (!this.ScanProtocol.IsXDRScan)
                    return false;
                else
                {
                    if (!IsSecondScan)
                        return false;
                    else
                    {
                        return (this.State == ScanStateType.SCAN_COLLATED || this.State == ScanStateType.SCAN_SUBMITTED);
                    }
                }
            }
        }
        /// <summary>
        /// A barcode typed by the user takes priority; the read barcode is returned only while the
        /// input is empty. For example, input "ABC" and read "XYZ" gives "ABC".
        /// </summary>
        public string Barcode
        {
            get
            {
                if (m_BarcodeInput != string.Empty)
                    return m_BarcodeInput;

                return m_BarcodeRead;
            }
        }

        public bool HasBarcodeInput
        {
            get
            {
                return (m_BarcodeInput != string.Empty);
            }
        }

        public string SlideID
        {
            get
            {
                return m_SlideID;
            }

            set
            {
                if (m_SlideID != value)
                {
                    m_SlideID = value;
                    OnPropertyChanged("SlideID");
                }
            }
        }

        public string OutputPath
        {
            get
            {
                return m_OutputPath;
            }
            set
            {
                if (m_OutputPath != value)
                {
                    m_OutputPath = value;
                    OnPropertyChanged("OutputPath");
                }
            }
        }


        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public string UserInfo       // Not the current user
        {
            get
            {
                return m_UserInfo;
            }
            set
            {
                if (m_UserInfo != value)
                {
                    m_UserInfo = value;
                    OnPropertyChanged("UserInfo");
                }
            }
        }

        /// <summary>
        /// A protocol object that exists but reports IsUndefined counts as no protocol.
        /// </summary>
        public bool HasScanProtocol
        {
            get
            {
                return (m_ScanProtocol != null) && (!m_ScanProtocol.IsUndefined);
            }
        }

        public string ScanProtocolName
        {
            get
            {
                if (m_ScanProtocol == null || m_ScanProtocol.IsUndefined)
                    return "<NONE>";
                else
                    return m_ScanProtocol.Name;
            }
            set
            {
                if (m_ScanProtocol.Name != value)
                {
                }
            }
        }

        /// <summary>
        /// The setter copies the given protocol into the held instance instead of keeping the
        /// caller's object; null resets it to a new default protocol.
        /// </summary>
        public ScanProtocolClass ScanProtocol
        {
            get
            {
                return m_ScanProtocol;
            }
            set
            {
                if (value == null)
                {
                    m_ScanProtocol = new ScanProtocolClass();
                }
                else
                {
                    if (m_ScanProtocol == null)
                        m_ScanProtocol = new ScanProtocolClass();

                    m_ScanProtocol.Copy(value);
                }

                // The protocol name and image tooltip derive from the protocol, so their bindings
                // are refreshed too.
                OnPropertyChanged("ScanProtocol");
                OnPropertyChanged("ScanProtocolName");
                OnPropertyChanged("ImageFileInfoToolTip");
            }
        }

        /// <summary>
        /// Assigned as given, with no copy and no equality check, so a notification is raised on
        /// every set.
        /// </summary>
        public BarcodeInfo AgwBarcodeInfo
        {
            get
            {
                return m_AgwBarcodeInfo;
            }
            set
            {
                m_AgwBarcodeInfo = value;
                OnPropertyChanged("AgwBarcodeInfo");
            }
        }

        /// <summary>
        /// When the user has entered a barcode, both the entered and the read values are added on
        /// separate lines, because Barcode alone would hide the read value.
        /// </summary>
        public string BarcodeInfoToolTip
        {
            get
            {
                string sBarcodeInfo;

                sBarcodeInfo = string.Format("Barcode: {0}", this.Barcode);
                if (this.HasBarcodeInput)
                {
                    sBarcodeInfo += string.Format ("\r\nBarcode entered: {0}\r\nBarcode read: {1}", this.m_BarcodeInput, this.m_BarcodeRead);
                }

                return sBarcodeInfo;
            }

        }


        /// <summary>
        /// Every line falls back to "n/a" when HasScanProtocol is false; otherwise each value comes
        /// from ScanProtocol.
        /// </summary>
        public string ImageFileInfoToolTip
        {
            get
            {
                string sImageInfo = string.Empty;

                if (!HasScanProtocol)
                {
                    sImageInfo = "Image size (pixels): n/a";
                    sImageInfo += "\r\nFile Size: n/a";
                    sImageInfo += "\r\nFile Naming: n/a";
                    sImageInfo += "\r\nScan Time: n/a";
                }
                else
                {
                    sImageInfo = string.Format("Image size (pixels): width = {0}, Height = {1}",
                                        this.ScanProtocol.NumImageLines, this.ScanProtocol.NumImagePixels);
                    sImageInfo += "\r\nFile Size: " + this.ScanProtocol.ImageFileSizeInfo;
                    sImageInfo += "\r\nFile Naming: " + this.ScanProtocol.FileNamingInfo;
                    sImageInfo += "\r\nScan Time: " + this.ScanProtocol.ScanTimeInfo;
                }

                return sImageInfo;
            }

        }

        public string AgwWorkflowName
        {
            get
            {
                return m_AgwWorkflowName;
            }
            set
            {
                if (m_AgwWorkflowName != value)
                {
                    m_AgwWorkflowName = value;
                    OnPropertyChanged("AgwWorkflowName");
                }
            }
        }

        #endregion Public Property


        #region Constructor(s)
        /// <summary>
        /// Both constructors set the same defaults; they differ only in FromSlotNum. OutputPath
        /// starts at Globals.DefaultDataDir and ScanDate at the time of construction.
        /// </summary>
        public ScanClass()
        {
            FromSlotNum = 0;
            m_SlideID = string.Empty;
            // The setter acts only if SCAN_NOT_SCANNED differs from the field's starting value,
            // which is the enum's default.
            State = ScanStateType.SCAN_NOT_SCANNED;
            AgwWorkflowName = string.Empty;
            OutputPath = Globals.DefaultDataDir;
            this.ImageFileName = string.Empty;
            m_BarcodeRead = string.Empty;
            m_BarcodeInput = string.Empty;
            m_ScanProtocol = new ScanProtocolClass();
            m_AgwBarcodeInfo = new BarcodeInfo();
            m_SlotMessageList = new List<LogMsgEntry>();
            this.Type = ScanType.SCANTYPE_NORMAL;
            this.ScanDate = DateTime.Now;
            this.SaveImageForEvaluation = false ;
        }

        /// <summary>
        /// Same initialisation as the parameterless constructor, but recording the given slot
        /// number.
        /// </summary>
        public ScanClass(int slotNum)
        {
            FromSlotNum = slotNum;
            m_SlideID = string.Empty;
            State = ScanStateType.SCAN_NOT_SCANNED;
            AgwWorkflowName = string.Empty;
            OutputPath = Globals.DefaultDataDir;
            this.ImageFileName = string.Empty;
            m_BarcodeRead = string.Empty;
            m_BarcodeInput = string.Empty;
            m_ScanProtocol = new ScanProtocolClass();
            m_AgwBarcodeInfo = new BarcodeInfo();
            m_SlotMessageList = new List<LogMsgEntry>();
            this.Type = ScanType.SCANTYPE_NORMAL;
            this.ScanDate = DateTime.Now;
            this.SaveImageForEvaluation = false ;
        }

        #endregion Constructor(s)

        #region Public Methods

        /// <summary>
        /// This is used by the log files to write out the scan parameters when a scan is started.
        /// </summary>
        /// <returns>
        /// A string containing the scan parameters.
        /// </returns>
        public override string ToString()
        {
            // Formatting of the properties is left to Utils.ParameterObjectToString.
            return Utils.ParameterObjectToString(this);
        }

        /// <summary>
        /// Updates the scanner serial number when the scanner is initialized.
        /// </summary>
        /// <param name="sn"></param>
        public static void UpadteScannerSN(string sn)
        {
            // Affects every instance because ScannerSN is static; names built before this call use
            // the earlier value.
            ScannerSN = sn;
        }

        /// <summary>
        /// Gets the message for the provided state code.
        /// </summary>
        /// <param name="state">
        /// The state code.
        /// </param>
        /// <returns>
        /// A string containing the message for the associated state.
        /// </returns>
        public static string GetScanStateInfo(ScanStateType state)
        {
            // Looks up the DescriptionAttribute on the enum member and falls back to the member
            // name when none is present.
            string stateInfo = string.Empty;

            try
            {
                Type type = state.GetType();
                string info = state.ToString();


                // Get the property of the state
                System.ComponentModel.DescriptionAttribute[] attributes;
                // For a value that is not a named enum member, ToString yields a number, GetField
                // returns null and the call throws NullReferenceException, which is caught below.
                attributes = (System.ComponentModel.DescriptionAttribute[])type.GetField(info).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                // There is no attribute or there is no message, just get the string of the state
                if (attributes.Length == 0)
                    stateInfo = state.ToString();
                else
                    stateInfo = attributes[0].Description; // The description attribute for the state

            }
            catch (NullReferenceException)
            {
            }
            finally
            {
                // Runs after the caught exception as well, so an unnamed value, or a member with
                // an empty description, gives "Unknown".
                if (string.IsNullOrEmpty(stateInfo))
                    stateInfo = "Unknown";
            }

            return stateInfo;
        }


        /// <summary>
        /// Uses the current State; this is the source of StateInfo.
        /// </summary>
        public string GetCurStateInfo()
        {
            return GetScanStateInfo(this.State);
        }

        /// <summary>
        /// Adds a message to the slot log message list
        /// </summary>
        /// <param name="byteCode">Particular bytecode message that identifies this message</param>
        /// <param name="formatStringParams">Parameters to be used with the bytecode message string for formatting</param>
        public void AddScanLogMessage(int byteCode, params object[] formatStringParams)
        {
            // The entry is kept only when FillForScanLog reports success, so a byte code it cannot
            // fill is dropped without error.
            LogMsgEntry newEntry = new LogMsgEntry();

            if ( newEntry.FillForScanLog(byteCode, formatStringParams))
                m_SlotMessageList.Add(newEntry);

        }

        /// <summary>
        /// Writes the buffered entries to the logger in insertion order and then empties the list,
        /// so each entry is output once.
        /// </summary>
        public void OutputLogMessages()
        {

            if (m_SlotMessageList != null)
            {
                for (int i = 0; i < m_SlotMessageList.Count; i++)
                {
                    Logger.Instance.Log(m_SlotMessageList[i]);
                }

                m_SlotMessageList.Clear();
            }
        }

        /// <summary>
        /// With false the buffered entries are discarded unlogged; with true each one is redirected
        /// to the system log before writing, unlike OutputLogMessages, which keeps each entry's own
        /// rendering level.
        /// </summary>
        public void ClearScanLogMessageList(bool bWriteToSystemLog)
        {
            if (bWriteToSystemLog == false)
            {
                this.m_SlotMessageList.Clear();
            }
            else
            {
                if (m_SlotMessageList != null)
                {
                    for (int i = 0; i < m_SlotMessageList.Count; i++)
                    {
                        m_SlotMessageList[i].RenderingLevel = LogMsg.LogRendering.SysLog;
                        Logger.Instance.Log(m_SlotMessageList[i]);
                    }

                    m_SlotMessageList.Clear();
                }
            }
        }

        /// <summary>
        /// The user-input flag chooses which barcode source is replaced; Barcode is notified in
        /// both cases because either source can change its value.
        /// </summary>
        public void UpdateBarcode(string newBarcode, bool isUserInput)
        {
            if (isUserInput)
                m_BarcodeInput = newBarcode;
            else
                m_BarcodeRead = newBarcode;

            OnPropertyChanged("Barcode");
            OnPropertyChanged((isUserInput ? "BarcodeInput" : "BarcodeRead"));
        }

        /// <summary>
        /// Clones the ScanClass object. Used by the GA to create a copy of the calling scan
        /// object.  The clone is used for all processing so that if the scan is halted and not
        /// saved for analysis, no files are left orphaned.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies every field, so the copy starts with the same file streams,
            // event handlers and references; the protocol, barcode info and message list are
            // replaced below.
            ScanClass newScan = (ScanClass)this.MemberwiseClone();

            // A separate protocol so changes made to the copy's protocol do not reach the
            // original.
            newScan.m_ScanProtocol = (ScanProtocolClass)this.ScanProtocol.Clone();

            if (this.AgwBarcodeInfo != null)
                newScan.AgwBarcodeInfo = (BarcodeInfo)this.AgwBarcodeInfo.Clone();
            else
                newScan.AgwBarcodeInfo = null;

            // A new list so that adding to or clearing one scan's messages does not change the
            // other's list.
            newScan.SlotMessageList = new List<LogMsgEntry>();

            foreach (LogMsgEntry entry in this.m_SlotMessageList)
            {
                newScan.SlotMessageList.Add(entry);
            }
            return newScan;
        }

        /// <summary>
        /// Copies the passed in scan object to the current scanClass object.
        /// </summary>
        /// <param name="scan">Passed in ScanClass object.</param>
        public void CopyFrom(ScanClass scan)
        {
            // A null argument leaves this object unchanged. Only description, slide ID, slot,
            // state, workflow name, protocol and barcode info are taken; paths, image names,
            // barcodes and file streams keep their current values.
            if (scan != null)
            {
                this.Description = scan.Description;
                this.m_SlideID = scan.m_SlideID;
                this.FromSlotNum = scan.FromSlotNum;
                // Goes through the State setter, so copying SCAN_COLLATED or SCAN_NOT_SCANNED also
                // releases the first lock or clears the image names here.
                this.State = scan.State;
                this.m_AgwWorkflowName = scan.m_AgwWorkflowName;
                // Copies into the existing protocol instance, so references already handed out to
                // it see the new values.
                this.m_ScanProtocol.Copy(scan.m_ScanProtocol);

                // The barcode info is copied into a new object rather than shared with the source
                // scan.
                if (scan.m_AgwBarcodeInfo != null)
                {
                    this.m_AgwBarcodeInfo = new BarcodeInfo();
                    this.m_AgwBarcodeInfo.Copy(scan.m_AgwBarcodeInfo);
                }
                else
                {
                    this.m_AgwBarcodeInfo = null;
                }
            }
        }
        /// <summary>
        /// Returns the text for one naming prefix type; a type with no case here gives an empty
        /// string, which the name builders then skip.
        /// </summary>
        private string GetNamingPrefixString(ScanConfig.NamingPrefixType type)
        {
            string result = string.Empty;

            switch (type)
            {
                case ScanConfig.NamingPrefixType.InstrSN:
                    result = ScanClass.ScannerSN;
                    break;
                case ScanConfig.NamingPrefixType.SlideID:
                    result = this.SlideID;
                    break;
                case ScanConfig.NamingPrefixType.SlotNumber:
                    result = this.FromSlotNum.ToString();
                    break;
                case ScanConfig.NamingPrefixType.ScanDateTime:
                    // Read from the clock at each call, so two names built at different moments
                    // get different timestamps.
                    result = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Keeps the output file name in a locked state (read/write, but no share) until the image
        /// has been completeing both scanned and processed into a tiff file.  This should then be followed
        /// by the UnLockOutputFileName method to open up the file again.
        /// </summary>
        public void LockOutputFileName()
        {
            // Must be called before scanning starts; it sets ImageFileName, the XDR low or second
            // name, ScanDate and XDRScanID, and leaves the chosen files open for release by the
            // UnLock methods.
            string rootFileName;
            bool done;

            // Cleared first so the empty-name test after the search shows that no free name was
            // found.
            this.ImageFileName = string.Empty;
            this.ImageFileNameXDRLow = string.Empty;
            try
            {
                // If the output folder cannot be created, the error is logged and
                // Globals.OutputImages is used instead; a failure there is not caught.
                Directory.CreateDirectory(this.OutputPath);
            }
            catch(Exception ex)
            {
                Logger.Instance.Log("ScanClass", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Error,
                    "Error Details: {0}", new object[] { ex.Message});
                this.OutputPath = Globals.OutputImages;
                Directory.CreateDirectory(this.OutputPath);
            }
            //Set implicit SplitImage for only RedGreen Dyechannel.
            //For other channel combinations, SplitImage nullifies.
            if (ScanProtocol.DyeChannel != ScanConfig.DyeChannelType.RedGreen &&
                ScanProtocol.SplitImage == ScanConfig.BoolExtType.True)
            {
                ScanProtocol.SplitImage = ScanConfig.BoolExtType.False;
            }

            //For XDR, SPLIT_IMAGE = OFF must be assigned;
            if (ScanProtocol.IsXDRScan)
            { 
                ScanProtocol.SplitImage = ScanConfig.BoolExtType.False;
            }
            
            // The name is the output folder plus each non-empty prefix followed by "_". For
            // example, folder "C:\Data", prefix1 "S1", prefix2 empty and prefix3 "2" give the root
            // "C:\Data\S1_2_".
            if (this.m_ScanProtocol != null)
            {
                string prefix1 = string.Empty;
                string prefix2 = string.Empty;
                string prefix3 = string.Empty;

                if (m_ScanProtocol.FileNamingPrefix1.IsCustomized)
                    prefix1 = m_ScanProtocol.FileNamingPrefix1.Customized;
                else
                    prefix1 = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix1.PrefixType);

                if (m_ScanProtocol.FileNamingPrefix2.IsCustomized)
                    prefix2 = m_ScanProtocol.FileNamingPrefix2.Customized;
                else
                    prefix2 = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix2.PrefixType);

                if (m_ScanProtocol.FileNamingPrefix3.IsCustomized)
                    prefix3 = m_ScanProtocol.FileNamingPrefix3.Customized;
                else
                    prefix3 = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix3.PrefixType);


                rootFileName = this.OutputPath;
                if (!this.OutputPath.EndsWith("\\"))
                    rootFileName += "\\";
                if (prefix1 != string.Empty)
                    rootFileName += prefix1 + "_";
                if (prefix2 != string.Empty)
                    rootFileName += prefix2 + "_";
                if (prefix3 != string.Empty)
                    rootFileName += prefix3 + "_";

                done = false;
                // Tries sequence numbers S001 up to S999 and stops at the first free one; the root
                // above with S001 free gives "C:\Data\S1_2_S001.tif", or the "_H.tif" and "_L.tif"
                // pair for XDR.
                for (int i = 0; (i < 999) && !done; i++)
                {
                    string sTestFileName = rootFileName;
                    string formatSpec = string.Format("S{0:000}", i + 1);

                    if (m_ScanProtocol.IsXDRScan)
                    {
                        string imageFileNameToCheckH = sTestFileName + formatSpec + "_H.tif";
                        string imageFileNameToCheckL = sTestFileName + formatSpec + "_L.tif";

                        // A number is used only when both files of the pair are absent, so the
                        // high and low images always share one sequence number.
                        if (File.Exists(imageFileNameToCheckH) || File.Exists(imageFileNameToCheckL))
                            continue;    // try the next file name
                        else
                        {
                            this.ImageFileName = imageFileNameToCheckH;
                            this.ImageFileNameXDRLow = imageFileNameToCheckL;

                            done = true;
                        }
                    }
                    else if (ScanProtocol.SplitImage == ScanConfig.BoolExtType.True)
                    {
                        string imageFileNameToCheckRed = sTestFileName + formatSpec + "_Red.tif";
                        string imageFileNameToCheckGreen = sTestFileName + formatSpec + "_Green.tif";

                        if (File.Exists(imageFileNameToCheckRed) || File.Exists(imageFileNameToCheckGreen))
                            continue;    // try the next file name
                        else
                        {
                            // For split images the red name goes in ImageFileName and the green
                            // name in the XDR low slot.
                            this.ImageFileName = imageFileNameToCheckRed;
                            this.ImageFileNameXDRLow = imageFileNameToCheckGreen;

                            done = true;
                        }
                    }
                    else
                    {
                        sTestFileName += formatSpec + ".tif";

                        if (!File.Exists(sTestFileName))
                        {
                            this.ImageFileName = sTestFileName;
                            done = true;
                        }
                    }
                }

                // All 999 numbers taken, for either single files or pairs, ends here.
                if (ImageFileName == string.Empty)
                    throw new ScannerException("Unable to find a file name for the output file");

                // If the file is already open, this will throw an exception
                m_FileStreamFirst = File.Open(ImageFileName, FileMode.Create,
                    FileAccess.ReadWrite, FileShare.None);
                // Set after the file is opened and before GenerateXDRScanID reads it, so the ID
                // matches this scan's recorded start time.
                this.ScanDate = DateTime.Now ;

                if (m_ScanProtocol.IsXDRScan || (ScanProtocol.SplitImage == ScanConfig.BoolExtType.True ))
                {

                    // The second file is opened only for XDR or split-image scans, and the shared
                    // ID is generated only once that file is held.
                    if (ImageFileNameXDRLow != string.Empty)
                    {
                        m_FileStreamSecond = File.Open(ImageFileNameXDRLow, FileMode.Create,
                          FileAccess.ReadWrite, FileShare.None);

                        // Generate ScanID here
                        XDRScanID = GenerateXDRScanID();
                    }
                    else XDRScanID = "";
                }
                else XDRScanID = "";
            }
        }

        // Generate ScanID for identifing corresponding high and low data range scan
        // by using MMddyyyyHHmmss in the scan date
        // e.g. ScanID = 10312019231954 is for both S001_Green.tif and S001_Red.tif of user's requested
        // If user's image is S002_H.tif and S002_L.tif, the same scanID = 10312019231954 is also used
        public string GenerateXDRScanID()
        {

            // Because it reads ScanDate, which LockOutputFileName sets just before calling, both
            // images of a pair receive the same ID.
            return (this.ScanDate.ToString("MMddyyyyHHmmss"));
        }



        /// <summary>
        /// Moves the second image name into ImageFileName, and the first name into the low slot,
        /// before the second pass.
        /// </summary>
        public void SwitchImageNamesforSecondScan()
        {
            // As the 1st scan used to store green PMT data, but 2nd scan actually stores red data
            // Hence, the 1st scan image name should be higher (Red) than 2nd scan
            // Swap both names in this manner from one scan type to other: XDR or SplitImage

            var firstTempName = this.ImageFileName;
            this.ImageFileName = this.ImageFileNameXDRLow;
            // After this both stream fields refer to the stream opened for the name now in
            // ImageFileName.
            this.m_FileStreamFirst = this.m_FileStreamSecond;
            this.ImageFileNameXDRLow = firstTempName;

            // From here on, the XDR progress properties read State as describing the second pass.
            this.IsSecondScan = true;
        }

        /// <summary>
        /// Closes the first file's stream and returns its name; returns null when nothing is held,
        /// so a second call returns null.
        /// </summary>
        public string UnLockOutputFileName()
        {
            if (this.m_FileStreamFirst != null)
            {
                m_FileStreamFirst.Close();
                m_FileStreamFirst.Dispose();
                m_FileStreamFirst = null;

                return (this.ImageFileName);
            }
            else
                return null;
        }

        /// <summary>
        /// Counterpart for the second stream, returning the name held in ImageFileNameXDRLow.
        /// </summary>
        public string UnLockOutputFileNameSecond()
        {
            if (this.m_FileStreamSecond != null)
            {
                m_FileStreamSecond.Close();
                m_FileStreamSecond.Dispose();
                m_FileStreamSecond = null;

                return (this.ImageFileNameXDRLow);
            }
            else
                return null;
        }

        /// <summary>
        /// Builds an example name without folder and with "Sxxx" in place of the sequence number.
        /// Only the first non-empty prefix is written without a leading "_": prefix1 empty and
        /// prefix2 "S1" give "_S1_Sxxx.tif".
        /// </summary>
        public string GetPreviewImageFileName()
        {
            if (!HasScanProtocol)
                return string.Empty;

            string result = string.Empty;
            string prefix = string.Empty;

            if (m_ScanProtocol.FileNamingPrefix1.IsCustomized)
                prefix = m_ScanProtocol.FileNamingPrefix1.Customized;
            else
                prefix = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix1.PrefixType);

            if (prefix != string.Empty)
                result = result + prefix;

            if (m_ScanProtocol.FileNamingPrefix2.IsCustomized)
                prefix = m_ScanProtocol.FileNamingPrefix2.Customized;
            else
                prefix = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix2.PrefixType);

            if (prefix != string.Empty)
                result = result + "_" + prefix;

            if (m_ScanProtocol.FileNamingPrefix3.IsCustomized)
                prefix = m_ScanProtocol.FileNamingPrefix3.Customized;
            else
                prefix = GetNamingPrefixString(m_ScanProtocol.FileNamingPrefix3.PrefixType);

            if (prefix != string.Empty)
                result = result + "_" + prefix;

            result = result + "_Sxxx";

            // XDR previews show the "_H" name and split-image previews the "_Green" name.
            if (m_ScanProtocol.IsXDRScan)
                result = result + "_H";
            else if (this.ScanProtocol.SplitImage == ScanConfig.BoolExtType.True)
                result = result + "_Green";

            result = result + ".tif";

            return result;
        }
        #endregion Public Methods

        #region Private Members

        private string m_SlideID;
        private ScanProtocolClass m_ScanProtocol;
        private BarcodeInfo m_AgwBarcodeInfo;
        private string m_AgwWorkflowName;
        private ScanStateType m_CurState;
        private string m_ImageFileName;
        private string m_ImageFileNameXDRLow;
        private bool m_bIsSecondScan;
        private bool m_bSecondAttempt;
        private string m_OutputPath;
        private string m_Description;
        private string m_UserInfo;  // Not the current user
        private string m_BarcodeRead;     // The barcode as read from the slide
        private string m_BarcodeInput;    // If no barcode, allow the user to input and save it
        /// <summary>
        /// Held open with FileShare.None between LockOutputFileName and the matching UnLock call,
        /// so the reserved names stay taken.
        /// </summary>
        private FileStream m_FileStreamFirst;
        private FileStream m_FileStreamSecond;
        /// <summary>
        /// Starts at creation time; the constructors set it again through ScanDate, and
        /// LockOutputFileName when the files are opened.
        /// </summary>
        private DateTime m_ScanStartDateTime = DateTime.Now;
        /// <summary>
        /// Used for evaluation -- store the slot message list with the scan
        /// </summary>
        private List<LogMsgEntry> m_SlotMessageList = null;


        double m_GlassThickness;
        double m_PercentAutoFocusHold;
        double m_GreenPMTVoltage;
        double m_RedPMTVoltage;
        #endregion Private Members

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        //Create the OnPropertyChanged method to raise the event 
        private void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised while there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

                // StateInfo is computed from State and has no setter, so its change is announced
                // here along with State.
                if (propertyName == "State")
                    PropertyChanged(this, new PropertyChangedEventArgs("StateInfo"));
            }
        }
        #endregion
        /// <summary>
        /// False after construction; this object does nothing further with it.
        /// </summary>
        public bool SaveImageForEvaluation { get; set; }
    }
}
