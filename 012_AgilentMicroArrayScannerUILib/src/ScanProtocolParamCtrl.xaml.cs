/*
 * Shows one scan protocol, or a merge of several, as rows in a property grid and turns the user's
 * edits into change events for the hosting window. The constructor wraps the protocol in a
 * ScanProtocolUIClass, registers custom combo and prefix editors, and then builds one grid row per
 * protocol field, grouped by category. Edits come back through the combo handlers and
 * OnPropertyItemValueChanged. These raise PropertyChanged for bindings and
 * ScanProtocolPropertyChanged for the owner, and some edits call UpdateConstraints, which coerces
 * dependent values and sets rows read-only. IsLoading is set while values are loaded by code, so
 * those loads are not reported as edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;

using QuaneniaSoftware.Windows;
using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using Agilent.MicroArrayScanner.UILib.XamlLocalized;

namespace Agilent.MicroArrayScanner.UILib
{    
    public partial class ScanProtocolParamCtrl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Container that hosts this control. Only its runtime type is used: it decides editor
        /// mode, which adds the General and Image File Info categories and lets the two protocol
        /// flags force every row read-only.
        /// </summary>
        protected ContentControl Owner { get; set;}
        /// <summary>
        /// Read for the licence check in AllowHiResolution and as the source of ScanRegionMgr. It
        /// is null under the designer constructor.
        /// </summary>
        protected ScannerMgrClass ScannerMgr { get; set;}
        /// <summary>
        /// Supplies the region names for the region combo and the region objects that
        /// OnScanRegionChanged clones. When null, UpdateRegionList leaves RegionList as it is and
        /// region selections are ignored.
        /// </summary>
        protected ScanRegionDataMgr ScanRegionMgr { get; set;}

        /// <summary>
        /// Cleared after each construction and load. This is a plain flag, separate from
        /// IsScanProtocolModified, which is recomputed from the grid rows on every read.
        /// </summary>
        public bool IsModified { get; set; }
        /// <summary>
        /// True while a protocol is copied in or the rows are rebuilt. While it is set,
        /// OnPropertyItemValueChanged and OnScanProtocolPropertyChanged do nothing and
        /// OnPMTScaleChanged skips the constraint update, so values set by code are not reported as
        /// user edits.
        /// </summary>
        public bool IsLoading { get; protected set; }
        /// <summary>
        /// ValueName of the grid row the user last selected, set in ParamView_SelectedItemChanged
        /// and reset to "" on each load. Only a change to this row is forwarded as
        /// ScanProtocolPropertyChanged and can trigger constraint updates.
        /// </summary>
        public string CurProtocolParamName { get; protected set; }

        #region Views
        /// <summary>
        /// Exposes the grid element that InitializeComponent creates from the XAML.
        /// </summary>
        public ScanProtocolPropertyGrid ParamViewer
        {
            get { return ParamView; }
        }
        #endregion

        /// <summary>
        /// True only when Owner is a ScanProtocolEditor. A null owner, as in the designer
        /// constructor, gives false.
        /// </summary>
        public bool IsInEditorMode
        {
            get
            {
                return (this.Owner is ScanProtocolEditor ? true : false);
            }
        }

        /// <summary>
        /// The object every row and custom editor is bound to. LoadScanProtocol copies new values
        /// into this same instance instead of replacing it, so editors that were handed CurProtocol
        /// at construction stay attached.
        /// </summary>
        ScanProtocolUIClass m_CurProtocol;
        public ScanProtocolUIClass CurProtocol 
        {
            get { return m_CurProtocol; }
            set { m_CurProtocol = value; }
        }
        /// <summary>
        /// Computed on each read by walking the grid rows. OnPropertyItemValueChanged raises its
        /// change notification after every item change so bindings re-read it.
        /// </summary>
        public bool IsScanProtocolModified { get { return IsAnyPropertyItemModified(); } }
        /// <summary>
        /// Delegates to CurProtocol. Its notification is raised again whenever the IsLocked row
        /// changes and after each load.
        /// </summary>
        public bool CanScanProtocolRemoved { get { return CurProtocol.CanRemoved; } }

        #region XDR Ratio
        /// <summary>
        /// Choices for the XDRRatioAsString combo. The combo editor gets this control plus the
        /// property name as a string, so renaming this property means changing those strings as
        /// well.
        /// </summary>
        List<string> m_XDRRatioStringList;
        public List<string> XDRRatioStringList
        {
            get { return m_XDRRatioStringList; }
            // A new list is assigned rather than the old one changed, so this setter runs and
            // raises the change for the combo.
            set
            {
                m_XDRRatioStringList = value;
                OnPropertyChanged("XDRRatioStringList");
            }
        }
        #endregion

        #region PMT Scale
        /// <summary>
        /// Gain choices shared by the PMTScaleRed and PMTScaleGreen combos. Both constructors fill
        /// it from ScanProtocolUIClass.DefaultPMTScales.
        /// </summary>
        List<int> m_PMTScaleList;
        public List<int> PMTScaleList
        {
            get { return m_PMTScaleList; }
            set
            {
                m_PMTScaleList = value;
                OnPropertyChanged("PMTScaleList");
            }
        }
        #endregion

        #region Region Collection
        /// <summary>
        /// Region names for the ScanRegion combo. UpdateRegionList always assigns a fresh list, so
        /// this setter's notification fires.
        /// </summary>
        List<string> m_RegionList;
        public List<string> RegionList
        {
            get { return m_RegionList; }
            set
            {
                m_RegionList = value;
                OnPropertyChanged("RegionList");
            }
        }
        #endregion

        bool m_IsPrefixCustomized1;
        public bool IsPrefixCustomized1
        {
            get { return m_IsPrefixCustomized1; }
            set
            {
                m_IsPrefixCustomized1 = value;
                OnPropertyChanged("IsPrefixCustomized1");
            }
        }
        /// <summary>
        /// Editor mode allows it without checking the licence. The || stops evaluation before
        /// ScannerMgr is read in that case.
        /// </summary>
        public bool AllowHiResolution { get { return IsInEditorMode || ScannerMgr.HasHiResLicense; } }
        /// <summary>
        /// Only an exact SplitImage of False allows it. The Undefined value that a merged
        /// multi-protocol view can hold counts as not allowed, as does a null protocol.
        /// </summary>
        public bool CanSetupTwoDyeChannels
        {
            get 
            {
                if (m_CurProtocol == null)
                    return false;

                return m_CurProtocol.SplitImage == ScanConfig.BoolExtType.False;
            }
        }
        /// <summary>
        /// Needs both no XDR scan and SplitImage False. For example, an XDR scan with SplitImage
        /// False still gives false.
        /// </summary>
        public bool CanSetupTiff20bits
        {
            get
            {
                if (m_CurProtocol == null)
                    return false;

                return !m_CurProtocol.IsXDRScan && m_CurProtocol.SplitImage == ScanConfig.BoolExtType.False;
            }
        }
        /// <summary>
        /// Only Tiff16bits allows an XDR ratio. Tiff20bits and Undefined both block it, and
        /// UpdateConstraints uses this to set the XDRRatioAsString row read-only.
        /// </summary>
        public bool CanSetupXDRScan
        {
            get 
            {
                if (m_CurProtocol == null)
                    return false;

                return m_CurProtocol.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff16bits;
            }
        }
        /// <summary>
        /// All three conditions must hold. UpdateConstraints resets SplitImage to False only when
        /// the range is Tiff20bits, the dye is not RedGreen, or XDR is on. So an Undefined range
        /// makes the row read-only here without changing its value.
        /// </summary>
        public bool CanSetupSplitImage
        {
            get
            {
                if (m_CurProtocol == null)
                    return false;

                return m_CurProtocol.DyeChannel == ScanConfig.DyeChannelType.RedGreen &&
                        m_CurProtocol.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff16bits &&
                        !m_CurProtocol.IsXDRScan;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Designer-only constructor: outside design mode it throws at once. It builds a blank
        /// protocol with no owner or managers, so RegionList stays empty and editor mode is off.
        /// </summary>
        public ScanProtocolParamCtrl()
        {
            if ( ! DesignerProperties.GetIsInDesignMode(this) )
                throw new Exception(string.Format("The default constructor of ScanProtocolParamCtrl class is for XAML designer using only"));

            Owner = null;
            ScannerMgr = null;
            ScanRegionMgr = null;
            CurProtocol = new ScanProtocolUIClass();
            
            XDRRatioStringList = new List<string>();
            PMTScaleList = new List<int>();
            RegionList = new List<string>();
            // Copies the default gain steps one by one into the fresh list. The list is already
            // assigned, so these Add calls raise no further notification.
            for(int i=0;i<ScanProtocolUIClass.DefaultPMTScales.Count<int>();i++)
                PMTScaleList.Add(ScanProtocolUIClass.DefaultPMTScales[i]);

            // Must run before the try block, because ParamView only exists once the XAML has been
            // loaded.
            InitializeComponent();
            try
            {
                // Gives the grid a reference back to this control.
                ParamView.ParentCtrl = this;

                // Editors are registered first and rows added second, so the custom editors are
                // already in ParamView.PropertyEditors when the rows that use them are created.
                LoadCustomPropertyItemEditor();
                LoadPropertyGridItems(CurProtocol);

                UpdateXDRRatioStringList();

                // Both modified flags are cleared as the last step, so the control starts
                // unmodified whatever the setup steps above set.
                CurProtocol.IsModified = false;
                IsModified = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runtime constructor. scannerMgr is dereferenced at once, so it must be non-null. With a
        /// null protocol, only the managers and InitializeComponent are set up: CurProtocol and the
        /// three lists stay null and the grid gets no rows.
        /// </summary>
        public ScanProtocolParamCtrl(ContentControl owner, ScanProtocolClass protocol, 
                                     ScannerMgrClass scannerMgr)
        {
            Owner = owner;
            ScannerMgr = scannerMgr;
            ScanRegionMgr = scannerMgr.ScanRegionMgr;

            if (protocol != null)
            {
                // Wraps the caller's protocol in a UI object. Later edits go to this wrapper, not
                // directly to the protocol that was passed in.
                CurProtocol = new ScanProtocolUIClass(protocol);

                XDRRatioStringList = new List<string>();
                PMTScaleList = new List<int>();
                RegionList = new List<string>();

                // Region names are loaded before the rows are built, so the region combo has its
                // choices when its row is created.
                UpdateRegionList();

                for (int i = 0; i < ScanProtocolUIClass.DefaultPMTScales.Count<int>(); i++)
                    PMTScaleList.Add(ScanProtocolUIClass.DefaultPMTScales[i]);
            }

            // No row is selected yet, so no change is forwarded until the user selects one.
            IsLoading = false;
            CurProtocolParamName = "";

            InitializeComponent();
            if (protocol != null)
            {
                try
                {
                    ParamView.ParentCtrl = this;

                    // Same setup order as the designer constructor: editors, then rows, then XDR
                    // choices, then the modified flags are cleared.
                    LoadCustomPropertyItemEditor();
                    LoadPropertyGridItems(CurProtocol);

                    UpdateXDRRatioStringList();

                    CurProtocol.IsModified = false;
                    IsModified = false;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Notify by PropertyChanged
        /// <summary>
        /// Standard binding notification for this control's own properties, such as the three
        /// choice lists and IsScanProtocolModified.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised to the owner with a protocol field name and its new and old values. XDR changes
        /// are reported under the name XDRRatio as numbers.
        /// </summary>
        public event ScanProtocolPropertyChangeHandler ScanProtocolPropertyChanged;
        public delegate void ScanProtocolPropertyChangeHandler(object sender, ScanProtocolPropertyChangeEventArgs data);
        /// <summary>
        /// The sender argument is not used: the event is always raised with this control as sender.
        /// Nothing is raised while IsLoading is set.
        /// </summary>
        protected void OnScanProtocolPropertyChanged(object sender, ScanProtocolPropertyChangeEventArgs  data)
        {
            if (IsLoading == true)
                return;

            if (ScanProtocolPropertyChanged != null)
                ScanProtocolPropertyChanged(this, data);
        }
        /// <summary>
        /// Main path for a grid row edit. It raises the binding notifications for any row, forwards
        /// the change and updates constraints only for the selected row, and then records the new
        /// value as PreviousValue. A null item or a call during loading returns before
        /// PreviousValue is touched.
        /// </summary>
        public void OnPropertyItemValueChanged(ScanProtocolPropertyItem item)
        {
            if (item == null || IsLoading == true)
                return;
            // These general notifications go out for every row, including rows changed by code
            // such as a SplitImage reset.
            OnPropertyItemValueChanged(item.ValueName);

            // Rows changed by code are not the selected row, so they raise no owner event here.
            // UpdateConstraints raises its own events for the values it coerces.
            if (CurProtocolParamName == item.ValueName)
            {
                #region Notify ScanProtocolPropertyChanged Event
                string name = item.ValueName;
                object value = item.Value;
                object oldValue = item.PreviousValue;
                // The string form is turned back into the numeric ratio for both values, so
                // listeners see XDRRatio numbers. Both Value and PreviousValue must be non-null
                // here, because ToString is called on each.
                if (item.ValueName == "XDRRatioAsString")
                {
                    name = "XDRRatio";
                    value = ScanProtocolUIClass.StringToXDRRatio(item.Value.ToString());
                    oldValue = ScanProtocolUIClass.StringToXDRRatio(item.PreviousValue.ToString());
                }
                OnScanProtocolPropertyChanged(this, new ScanProtocolPropertyChangeEventArgs(name, value, oldValue));
                #endregion

                #region Update other constraints
                // Only these four fields affect other rows' limits. needReset is true, so
                // read-only states are recomputed from the current values instead of only being
                // tightened.
                if (item.ValueName == "DyeChannel" || 
                     item.ValueName == "XDRRatioAsString" || 
                     item.ValueName == "TiffDynamicRange" || 
                     item.ValueName == "SplitImage")
                {
                    UpdateConstraints(true);
                }
                #endregion
            }
            // Recorded after the event, so the next change reports this value as its old value.
            item.PreviousValue = item.Value;

        }
        /// <summary>
        /// Raises IsScanProtocolModified, which also refreshes the image file info rows. For
        /// IsLocked it also raises CanScanProtocolRemoved, and then it raises the row's own name.
        /// </summary>
        public void OnPropertyItemValueChanged(string valueName)
        {
            OnPropertyChanged("IsScanProtocolModified");
            if (valueName == "IsLocked")
                OnPropertyChanged("CanScanProtocolRemoved");
            OnPropertyChanged(valueName);

        }

        #endregion

        #region Load Scan Protocol
        /// <summary>
        /// Loads a protocol into the existing CurProtocol and rebinds the rows in place. A null
        /// protocol shows an error box. A protocol whose name matches the one shown is skipped
        /// unless reload is true. For example, selecting "A" again while "A" is shown does nothing.
        /// </summary>
        public void LoadScanProtocol(ScanProtocolClass protocol, bool reload)
        {
            if (protocol == null)
            {
                MessageBox.Show(LocalizedUILibMsgResources.GetString("mbProtocolNotDefinedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (protocol.Name == CurProtocol.Name && !reload)
                return;

            // Held true until the end, so the value copies and row resets below are not forwarded
            // as user edits.
            IsLoading = true;

            // Clears the selection name, so nothing is forwarded until the user selects a row
            // again.
            CurProtocolParamName = "";

            // The values are copied in place, so editors and rows keep pointing at the same
            // object. The default copy is then reset, and the rows below re-read it as their
            // default descriptors.
            CurProtocol.Copy(protocol);
            CurProtocol.ResetDefaultValueCopy();

            UpdateXDRRatioStringList();
            UpdateRegionList();
            CurProtocol.IsModified = false;
            IsModified = false;

            ComboBox comboBoxCtrl = null;
            // SelectedObject is null in the row mode that LoadPropertyGridItems sets up. In that
            // mode the existing rows are pointed at fresh descriptors by name instead of being
            // rebuilt. In the object mode of LoadPropertyGridObject this block is skipped.
            if (ParamView.SelectedObject == null)
            {
                PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(CurProtocol);
                PropertyDescriptorCollection defaultValueDescriptors = null;
                if (CurProtocol.DefaultValueCopy != null)
                    defaultValueDescriptors = TypeDescriptor.GetProperties(CurProtocol.DefaultValueCopy);

                foreach (ScanProtocolPropertyItem item in ParamView.Properties)
                {
                    // Matching is by the row's Name. A row whose name CurProtocol lacks gets a
                    // null descriptor.
                    item.TargetDescriptor = descriptors[item.Name];
                    if (defaultValueDescriptors != null)
                        item.DefaultValueDescriptor = defaultValueDescriptors[item.Name];
                    // Re-reads the row's starting value from the newly copied data. The
                    // editor-mode flag is passed along.
                    item.ResetInitialValues(IsInEditorMode);

                    #region To update PropertyItemCtrl IsReadOnly and IsEnabled state
                    // Brings the combo editor and the child rows in line with the row's read-only
                    // state. A child row is only ever disabled here, never re-enabled, so a
                    // Customized text row that was already off stays off.
                    if (item.PropertyItemCtrl != null)
                    {
                        comboBoxCtrl = item.PropertyItemCtrl.GetComboBoxEditorCtrl();
                        if (comboBoxCtrl != null)
                        {
                            comboBoxCtrl.IsReadOnly = item.IsReadOnly;
                            comboBoxCtrl.IsEnabled = !item.IsReadOnly;
                        }
                        if (item.PropertyItemCtrl != null && item.PropertyItemCtrl.ChildItems.Count > 0)
                        {
                            foreach (ScanProtocolPropertyGridDataAccessorItem childItem in item.PropertyItemCtrl.ChildItems.Values)
                            {
                                if (childItem.IsEnabled)
                                    childItem.IsEnabled = !item.IsReadOnly;
                            }
                        }
                    }
                    #endregion

                    item.Refresh();
                }

                // needReset is false, so the XDR and SplitImage limits are OR-ed onto the
                // read-only states set above instead of replacing them.
                UpdateConstraints(false); 
            }
            ParamView.Refresh();

            // Bindings for the modified and removable states are refreshed before IsLoading is
            // cleared.
            OnPropertyChanged("IsScanProtocolModified");
            OnPropertyChanged("CanScanProtocolRemoved");
            
            IsLoading = false;
        }
        /// <summary>
        /// Shows a list of protocols as one. A null or empty list shows the error box. A single
        /// protocol is shown as a clone of itself. Several protocols are merged field by field into
        /// a clone of the first.
        /// </summary>
        public void LoadScanProtocol(System.Collections.ArrayList protocolList)
        {
            if (protocolList == null || protocolList.Count == 0)
            {
                MessageBox.Show(LocalizedUILibMsgResources.GetString("mbProtocolNotDefinedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // This placeholder is replaced at once by a clone of the first entry, so the list's
            // own first protocol is never changed by the merge.
            var dummyProtocol = new ScanProtocolClass();

            dummyProtocol = ((ScanProtocolClass)protocolList[0]).Clone() as ScanProtocolClass;

            if (protocolList.Count > 1)
            {
                for (int i = 1; i < protocolList.Count; i++)
                {
                    // Merge rule: the view starts as a clone of the first protocol. Each field
                    // that differs in any later protocol collapses to a fixed value: Undefined
                    // (the region name "Undefined"), 0 for the gains or -1 for the ratio.
                    // Because each test checks the field is not already that value,
                    // a field stays collapsed once set. For example, red gains of 100, 100 and 80
                    // give 0. A first protocol that already holds one of these values keeps it
                    // whatever the later protocols hold.
                    if (dummyProtocol.DyeChannel != ScanConfig.DyeChannelType.Undefined && dummyProtocol.DyeChannel != ((ScanProtocolClass)protocolList[i]).DyeChannel)
                        dummyProtocol.DyeChannel = ScanConfig.DyeChannelType.Undefined;

                    // The comparison uses ScanRegionName, but both the region object's Name and
                    // ScanRegionName are set, so the two stay in agreement.
                    if (dummyProtocol.ScanRegionName != "Undefined" && dummyProtocol.ScanRegionName != ((ScanProtocolClass)protocolList[i]).ScanRegionName)
                    {
                        dummyProtocol.ScanRegion.Name = "Undefined";
                        dummyProtocol.ScanRegionName = "Undefined";
                    }

                    if (dummyProtocol.ScanResPassInfo != ScanConfig.ScanResPassType.Undefined && dummyProtocol.ScanResPassInfo != ((ScanProtocolClass)protocolList[i]).ScanResPassInfo)
                        dummyProtocol.ScanResPassInfo = ScanConfig.ScanResPassType.Undefined;

                    if (dummyProtocol.TiffDynamicRange != ScanConfig.TiffDynamicRangeType.Undefined && dummyProtocol.TiffDynamicRange != ((ScanProtocolClass)protocolList[i]).TiffDynamicRange)
                        dummyProtocol.TiffDynamicRange = ScanConfig.TiffDynamicRangeType.Undefined;

                    if (dummyProtocol.PMTScaleRed != 0 && dummyProtocol.PMTScaleRed != ((ScanProtocolClass)protocolList[i]).PMTScaleRed)
                        dummyProtocol.PMTScaleRed = 0;

                    if (dummyProtocol.PMTScaleGreen != 0 && dummyProtocol.PMTScaleGreen != ((ScanProtocolClass)protocolList[i]).PMTScaleGreen)
                        dummyProtocol.PMTScaleGreen = 0;

                    if (dummyProtocol.XDRRatio != -1 && dummyProtocol.XDRRatio != ((ScanProtocolClass)protocolList[i]).XDRRatio)
                        dummyProtocol.XDRRatio = -1;

                    if (dummyProtocol.ImageTransform != ScanConfig.TransformType.Undefined && dummyProtocol.ImageTransform != ((ScanProtocolClass)protocolList[i]).ImageTransform)
                        dummyProtocol.ImageTransform = ScanConfig.TransformType.Undefined;

                    if (dummyProtocol.SplitImage != ScanConfig.BoolExtType.Undefined && dummyProtocol.SplitImage != ((ScanProtocolClass)protocolList[i]).SplitImage)
                        dummyProtocol.SplitImage = ScanConfig.BoolExtType.Undefined;

                    if (dummyProtocol.CompressTiff != ScanConfig.BoolExtType.Undefined && dummyProtocol.CompressTiff != ((ScanProtocolClass)protocolList[i]).CompressTiff)
                        dummyProtocol.CompressTiff = ScanConfig.BoolExtType.Undefined;

                    // If the prefix types differ, the prefix resets to Undefined with empty text.
                    // If both types are Customize but the texts differ, the type stays and only
                    // the text is cleared: Customize "A" and Customize "B" give Customize "".
                    if (dummyProtocol.FileNamingPrefix1.PrefixType != ScanConfig.NamingPrefixType.Undefined && dummyProtocol.FileNamingPrefix1.PrefixType != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix1.PrefixType)
                    {
                        dummyProtocol.FileNamingPrefix1.PrefixType = ScanConfig.NamingPrefixType.Undefined;
                        dummyProtocol.FileNamingPrefix1.Customized = "";
                    }
                    else if (dummyProtocol.FileNamingPrefix1.PrefixType == ScanConfig.NamingPrefixType.Customize && dummyProtocol.FileNamingPrefix1.Customized != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix1.Customized)
                        dummyProtocol.FileNamingPrefix1.Customized = "";

                    // Prefixes 2 and 3 follow the same two-step rule as prefix 1.
                    if (dummyProtocol.FileNamingPrefix2.PrefixType != ScanConfig.NamingPrefixType.Undefined && dummyProtocol.FileNamingPrefix2.PrefixType != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix2.PrefixType)
                    {
                        dummyProtocol.FileNamingPrefix2.PrefixType = ScanConfig.NamingPrefixType.Undefined;
                        dummyProtocol.FileNamingPrefix2.Customized = "";
                    }
                    else if (dummyProtocol.FileNamingPrefix2.PrefixType == ScanConfig.NamingPrefixType.Customize && dummyProtocol.FileNamingPrefix2.Customized != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix2.Customized)
                        dummyProtocol.FileNamingPrefix2.Customized = "";

                    if (dummyProtocol.FileNamingPrefix3.PrefixType != ScanConfig.NamingPrefixType.Undefined && dummyProtocol.FileNamingPrefix3.PrefixType != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix3.PrefixType)
                    {
                        dummyProtocol.FileNamingPrefix3.PrefixType = ScanConfig.NamingPrefixType.Undefined;
                        dummyProtocol.FileNamingPrefix3.Customized = "";
                    }
                    else if (dummyProtocol.FileNamingPrefix3.PrefixType == ScanConfig.NamingPrefixType.Customize && dummyProtocol.FileNamingPrefix3.Customized != ((ScanProtocolClass)protocolList[i]).FileNamingPrefix3.Customized)
                        dummyProtocol.FileNamingPrefix3.Customized = "";
                }
            }
            // reload is true because the merged clone usually carries the first protocol's name,
            // which may match the protocol already shown.
            LoadScanProtocol(dummyProtocol, true);
        }
        #endregion

        #region Update Constraints for ScanProtocol
        /// <summary>
        /// Keeps dependent fields consistent after a change. It adjusts the XDR ratio, then the
        /// read-only state of the XDRRatioAsString row, then the value and read-only state of the
        /// SplitImage row. With needReset true, read-only is recomputed from the rules. With false,
        /// it is OR-ed with the current state, so a locked row stays locked. It does nothing for a
        /// null or undefined protocol.
        /// </summary>
        protected void UpdateConstraints(bool needReset)
        {
            if (CurProtocol == null || CurProtocol.IsUndefined)
                return;

            ScanProtocolPropertyItem someProperty = null;

            #region XDR Ratio
            // Skipped unless the ratio and both gains are positive, so the merged view's -1 ratio
            // or 0 gains are left alone. For example, a ratio of 5 with a minimum of 10 becomes
            // 10. Tiff20bits always gives 0, and a minimum of 0 also gives 0.
            if (CurProtocol.XDRRatio > 0 && CurProtocol.PMTScaleRed > 0 && CurProtocol.PMTScaleGreen > 0)
            {
                double minLoPMTRatio = CurProtocol.MinAllowedXDRLoPMTRatio;
                double preRatio = CurProtocol.XDRRatio;
                double curRatio = preRatio;
                if (CurProtocol.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff20bits)
                {
                    curRatio = 0;
                }
                else
                {
                    if ((minLoPMTRatio == 0) || (preRatio < minLoPMTRatio))
                        curRatio = minLoPMTRatio;
                }

                // The ratio is written straight to CurProtocol, not through its grid row, so
                // OnPropertyItemValueChanged does not run. The owner is told here instead, with
                // the new and old ratios.
                if (curRatio != preRatio)
                {
                    CurProtocol.XDRRatio = curRatio;
                    OnScanProtocolPropertyChanged(this, new ScanProtocolPropertyChangeEventArgs("XDRRatio", curRatio, preRatio));
                }
            }
            #endregion

            #region Setup XDRRatioAsString
            // Rows are found by name, and a missing row skips the block. In editor mode, either of
            // the two flags that force read-only wins over the XDR rule.
            someProperty = ParamView.Properties["XDRRatioAsString"] as ScanProtocolPropertyItem;
            if (someProperty != null)
            {
                if (IsInEditorMode)
                {
                    if (CurProtocol.AgilentDefined || CurProtocol.IsLocked)
                        someProperty.IsReadOnly = true;
                    else
                    {
                        #region Set readonly state
                        // Example with needReset false: a row that is already read-only stays
                        // read-only even when CanSetupXDRScan is now true. Only a reset can unlock
                        // it.
                        if (needReset)
                            someProperty.IsReadOnly = !CanSetupXDRScan;
                        else
                            someProperty.IsReadOnly = someProperty.IsReadOnly | !CanSetupXDRScan;
                        #endregion
                    }
                }
                else
                {
                    #region Set readonly state
                    if (needReset)
                        someProperty.IsReadOnly = !CanSetupXDRScan;
                    else
                        someProperty.IsReadOnly = someProperty.IsReadOnly | !CanSetupXDRScan;
                    #endregion
                }

                #region Update PropertyItemCtrl readonly state and IsEnabled
                // The combo editor's own IsReadOnly and IsEnabled are set to match the row, in the
                // same way LoadScanProtocol does.
                if (someProperty.PropertyItemCtrl != null)
                {
                    ComboBox comboCtrl = someProperty.PropertyItemCtrl.GetComboBoxEditorCtrl();
                    if (comboCtrl != null)
                    {
                        comboCtrl.IsReadOnly = someProperty.IsReadOnly;
                        comboCtrl.IsEnabled = !someProperty.IsReadOnly;
                    }
                }
                #endregion

            }
            #endregion

            #region Setup SplitImage
            // When Tiff20bits, a non-RedGreen dye or an XDR scan rules out splitting, a True value
            // is reset to False through the row. The owner then gets a SplitImage event from True
            // to False. The cast needs the row's Value to hold a BoolExtType.
            someProperty = ParamView.Properties["SplitImage"] as ScanProtocolPropertyItem;
            if (someProperty != null)
            {
                if (CurProtocol.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff20bits ||
                    CurProtocol.DyeChannel != ScanConfig.DyeChannelType.RedGreen ||
                    CurProtocol.IsXDRScan)
                {
                    #region Set default value
                    if ((ScanConfig.BoolExtType)someProperty.Value == ScanConfig.BoolExtType.True)
                    {
                        someProperty.Value = ScanConfig.BoolExtType.False;
                        ScanConfig.BoolExtType preVal = ScanConfig.BoolExtType.True;
                        ScanConfig.BoolExtType lastVal = ScanConfig.BoolExtType.False;
                        OnScanProtocolPropertyChanged(this, new ScanProtocolPropertyChangeEventArgs("SplitImage", lastVal, preVal));
                    }
                    #endregion

                }

                // The read-only state is set after any reset above. In editor mode, either forcing
                // flag makes the row read-only whatever CanSetupSplitImage says.
                if (IsInEditorMode)
                {
                    if (CurProtocol.AgilentDefined || CurProtocol.IsLocked)
                        someProperty.IsReadOnly = true;
                    else
                    {
                        #region Set readonly state
                        if (needReset)
                            someProperty.IsReadOnly = !CanSetupSplitImage;
                        else
                            someProperty.IsReadOnly = someProperty.IsReadOnly | !CanSetupSplitImage;
                        #endregion
                    }
                }
                else
                {
                    #region Set readonly state
                    if (needReset)
                        someProperty.IsReadOnly = !CanSetupSplitImage;
                    else
                        someProperty.IsReadOnly = someProperty.IsReadOnly | !CanSetupSplitImage;
                    #endregion
                }
            }
            #endregion

        }
        #endregion

        /// <summary>
        /// Returns true at the first row in any category whose CanReset is set. For a row holding a
        /// FileNamingPrefixClass, it also checks that row's Customized child, so an edited prefix
        /// text on its own counts as a change. Such rows must have a PropertyItemCtrl, because it
        /// is dereferenced.
        /// </summary>
        protected bool IsAnyPropertyItemModified()
        {
            foreach (CategoryDataAccessor category in ParamView.Items)
            {
                foreach (IPropertyDataAccessor item in category.Accessors)
                {
                    if (item.CanReset == true)
                        return true;

                    if (item.Value is FileNamingPrefixClass)
                    {
                        foreach (PropertyGridDataAccessorItem childItem in ((ScanProtocolPropertyItem)item).PropertyItemCtrl.ChildItems.Values)
                        {
                            if (childItem.ValueName == "Customized" && childItem.CanReset == true)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        #region Property Grid item
        /// <summary>
        /// Registers seven custom editors with the grid: four combos and three prefix editors. Each
        /// combo gets the field it edits, the value name it shows, CurProtocol, the name of its
        /// choice-list property on this control, this control, and a selection handler.
        /// </summary>
        protected void LoadCustomPropertyItemEditor()
        {
            ExtendedComboBoxPropertyEditor customizeEditor;

            #region PMT Scale Red
            customizeEditor = new ExtendedComboBoxPropertyEditor("PMTScaleRed", "PMTScaleRed", CurProtocol, "PMTScaleList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnPMTScaleChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region PMT Scale Green
            customizeEditor = new ExtendedComboBoxPropertyEditor("PMTScaleGreen", "PMTScaleGreen", CurProtocol, "PMTScaleList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnPMTScaleChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region XDRRatioAsString
            customizeEditor = new ExtendedComboBoxPropertyEditor("XDRRatioAsString", "XDRRatioAsString", CurProtocol, "XDRRatioStringList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnXDRRatioChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region Scan region
            // Edits the ScanRegion object but shows and selects by ScanRegionName, with choices
            // from RegionList.
            customizeEditor = new ExtendedComboBoxPropertyEditor("ScanRegion", "ScanRegionName", CurProtocol, "RegionList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnScanRegionChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region FileNamingPrefix1
            // All three prefix editors share OnNamigPrefixChanged, which tells them apart by the
            // combo's Name.
            FileNamingPrefixPropertyEditor fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix1", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefixChanged));
            ParamView.PropertyEditors.Add(fnameEditor);
            #endregion

            #region FileNamingPrefix2
            fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix2", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefixChanged));
            ParamView.PropertyEditors.Add(fnameEditor);
            #endregion

            #region FileNamingPrefix3
            fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix3", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefixChanged));
            ParamView.PropertyEditors.Add(fnameEditor);
            #endregion

            // The grid's data factory is set after all editors have been added.
            ParamView.DataFactory = new ExtendedTypeDescriptorFactory();
        }
        /// <summary>
        /// Rebuilds every row for the protocol, in the order added: General (editor mode only),
        /// Scan Settings, Image Settings, File Naming Settings, then Image File Info (editor mode
        /// only). A null protocol shows the error box. The indexing into defaultValueDescriptors
        /// below needs the protocol to carry a DefaultValueCopy.
        /// </summary>
        protected void LoadPropertyGridItems(ScanProtocolUIClass protocol)
        {
            if (protocol == null)
            {
                MessageBox.Show(LocalizedUILibMsgResources.GetString("mbProtocolNotDefinedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            IsLoading = true;

            PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(protocol);
            PropertyDescriptorCollection defaultValueDescriptors = null;
            if (protocol.DefaultValueCopy != null)
                defaultValueDescriptors = TypeDescriptor.GetProperties(protocol.DefaultValueCopy);

            // EndUpdate and the IsLoading reset sit in finally, so the grid resumes updates and
            // loading ends even if a row fails to build.
            ParamView.BeginUpdate();
            try
            {
                // Clearing first means repeated calls replace the rows instead of adding
                // duplicates.
                ParamView.Properties.Clear();
                PropertyDescriptor descriptor = null;
                PropertyDescriptor defaultValueDescriptor = null;
                ScanProtocolPropertyItem item = null;
                string CategoryName = string.Empty;
                bool isReadOnly = false;

                #region General category
                // isReadOnly is only computed in editor mode. Elsewhere it stays false and only
                // UpdateConstraints locks rows. In editor mode, the two flag rows are locked too
                // once either flag is set, so the flags cannot be cleared from the grid.
                if (IsInEditorMode)
                {
                    isReadOnly = protocol.AgilentDefined || protocol.IsLocked;
                    CategoryName = XamlLocalized.Resources.ctgGeneral_Text;

                    #region AgilentDefined
                    descriptor = descriptors["AgilentDefined"];
                    defaultValueDescriptor = defaultValueDescriptors["AgilentDefined"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "AgilentDefined", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = isReadOnly;
                    ParamView.Properties.Add(item);
                    #endregion

                    #region IsLocked
                    descriptor = descriptors["IsLocked"];
                    defaultValueDescriptor = defaultValueDescriptors["IsLocked"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "IsLocked", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = isReadOnly;
                    ParamView.Properties.Add(item);
                    #endregion
                }
                #endregion

                #region Scan Settings category
                CategoryName = XamlLocalized.Resources.ctgScanSettings_Text;

                #region DyeChannel
                descriptor = descriptors["DyeChannel"];
                defaultValueDescriptor = defaultValueDescriptors["DyeChannel"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "DyeChannel", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region ScanRegion

                descriptor = descriptors["ScanRegion"];
                defaultValueDescriptor = defaultValueDescriptors["ScanRegion"];

                item = new ScanProtocolPropertyItem(this, CategoryName, "ScanRegion", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region ScanResPassInfo
                descriptor = descriptors["ScanResPassInfo"];
                defaultValueDescriptor = defaultValueDescriptors["ScanResPassInfo"];
                // ScanResPassInfo uses its own row subclass. Its standard values are loaded when
                // the row is selected, in ParamView_SelectedItemChanged.
                item = new ScanResPassInfoPropertyItem(this, CategoryName, "ScanResPassInfo", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region TiffDynamicRange
                descriptor = descriptors["TiffDynamicRange"];
                defaultValueDescriptor = defaultValueDescriptors["TiffDynamicRange"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "TiffDynamicRange", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region PMTScaleRed
                descriptor = descriptors["PMTScaleRed"];
                defaultValueDescriptor = defaultValueDescriptors["PMTScaleRed"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "PMTScaleRed", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region PMTScaleGreen
                descriptor = descriptors["PMTScaleGreen"];
                defaultValueDescriptor = defaultValueDescriptors["PMTScaleGreen"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "PMTScaleGreen", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region XDRRatioAsString
                // The XDR ratio is shown as a string row. UpdateConstraints later switches its
                // read-only state depending on the Tiff range and the protection flags.
                descriptor = descriptors["XDRRatioAsString"];
                defaultValueDescriptor = defaultValueDescriptors["XDRRatioAsString"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "XDRRatioAsString", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion
                #endregion

                #region Image Settings category
                CategoryName = XamlLocalized.Resources.ctgImageSettings_Text;

                #region ImageTransform
                descriptor = descriptors["ImageTransform"];
                defaultValueDescriptor = defaultValueDescriptors["ImageTransform"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "ImageTransform", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region SplitImage
                descriptor = descriptors["SplitImage"];
                defaultValueDescriptor = defaultValueDescriptors["SplitImage"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "SplitImage", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region CompressTiff
                descriptor = descriptors["CompressTiff"];
                defaultValueDescriptor = defaultValueDescriptors["CompressTiff"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "CompressTiff", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion
                #endregion

                #region File Naming Settings category
                // Each prefix row has a Customized child row. Its enabled state is kept in line by
                // OnNamigPrefixChanged and OnItemExpanded.
                CategoryName = XamlLocalized.Resources.ctgFileNamingSettings_Text;

                #region FileNamingPrefix1
                descriptor = descriptors["FileNamingPrefix1"];
                defaultValueDescriptor = defaultValueDescriptors["FileNamingPrefix1"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "FileNamingPrefix1", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region FileNamingPrefix2
                descriptor = descriptors["FileNamingPrefix2"];
                defaultValueDescriptor = defaultValueDescriptors["FileNamingPrefix2"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "FileNamingPrefix2", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion

                #region FileNamingPrefix3
                descriptor = descriptors["FileNamingPrefix3"];
                defaultValueDescriptor = defaultValueDescriptors["FileNamingPrefix3"];
                item = new ScanProtocolPropertyItem(this, CategoryName, "FileNamingPrefix3", protocol, descriptor, defaultValueDescriptor);
                item.IsReadOnly = isReadOnly;
                ParamView.Properties.Add(item);
                #endregion
                #endregion

                #region Image File Info
                // These rows are always read-only. OnPropertyChanged refreshes them whenever
                // IsScanProtocolModified is raised, so they re-read the protocol after each edit.
                if (IsInEditorMode)
                {
                    CategoryName = XamlLocalized.Resources.ctgImageFileInfo_Text;

                    #region ImageFile
                    descriptor = descriptors["FileNameAsString"];
                    defaultValueDescriptor = defaultValueDescriptors["FileNameAsString"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "FileNameAsString", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = true;
                    ParamView.Properties.Add(item);
                    #endregion

                    #region NumImageLines
                    descriptor = descriptors["NumImageLines"];
                    defaultValueDescriptor = defaultValueDescriptors["NumImageLines"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "NumImageLines", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = true;
                    ParamView.Properties.Add(item);
                    #endregion

                    #region NumImagePixels
                    descriptor = descriptors["NumImagePixels"];
                    defaultValueDescriptor = defaultValueDescriptors["NumImagePixels"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "NumImagePixels", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = true;
                    ParamView.Properties.Add(item);
                    #endregion

                    #region ImageFileSizeAsString
                    descriptor = descriptors["ImageFileSizeAsString"];
                    defaultValueDescriptor = defaultValueDescriptors["ImageFileSizeAsString"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "ImageFileSizeAsString", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = true;
                    ParamView.Properties.Add(item);
                    #endregion

                    #region ScanTimeAsString
                    descriptor = descriptors["ScanTimeAsString"];
                    defaultValueDescriptor = defaultValueDescriptors["ScanTimeAsString"];
                    item = new ScanProtocolPropertyItem(this, CategoryName, "ScanTimeAsString", protocol, descriptor, defaultValueDescriptor);
                    item.IsReadOnly = true;
                    ParamView.Properties.Add(item);
                    #endregion
                }
                #endregion
            }
            finally
            {
                ParamView.EndUpdate();
                IsLoading = false;
            }
        }
        /// <summary>
        /// The other binding mode: the whole protocol goes in as SelectedObject instead of as
        /// individual rows. The prefix editors get a separate handler each. In this mode
        /// SelectedObject is non-null, so the prefix, region and XDR handlers skip their row
        /// updates.
        /// </summary>
        protected void LoadPropertyGridObject()
        {
            ParamView.SelectedObject = CurProtocol;

            ParamView.MiscCategoryTitle = "General";

            ExtendedComboBoxPropertyEditor customizeEditor;

            #region PMT Scale
            customizeEditor = new ExtendedComboBoxPropertyEditor("PMTScaleRed", "PMTScaleRed", CurProtocol, "PMTScaleList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnPMTScaleChanged));
            ParamView.PropertyEditors.Add(customizeEditor);

            customizeEditor = new ExtendedComboBoxPropertyEditor("PMTScaleGreen", "PMTScaleGreen", CurProtocol, "PMTScaleList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnPMTScaleChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region XDRRatio
            customizeEditor = new ExtendedComboBoxPropertyEditor("XDRRatioAsString", "XDRRatioAsString", CurProtocol, "XDRRatioStringList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnXDRRatioChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region Scan region
            customizeEditor = new ExtendedComboBoxPropertyEditor("ScanRegion", "ScanRegionName", CurProtocol, "RegionList", this, new ExtendedComboBoxPropertyEditor.SelChangedEventDelegate(OnScanRegionChanged));
            ParamView.PropertyEditors.Add(customizeEditor);
            #endregion

            #region File naming prefixes
            FileNamingPrefixPropertyEditor fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix1", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefix1Changed));
            ParamView.PropertyEditors.Add(fnameEditor);

            fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix2", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefix2Changed));
            ParamView.PropertyEditors.Add(fnameEditor);

            fnameEditor = 
                new FileNamingPrefixPropertyEditor("FileNamingPrefix3", CurProtocol, new FileNamingPrefixPropertyEditor.SelChangedEventDelegate(OnNamigPrefix3Changed));
            ParamView.PropertyEditors.Add(fnameEditor);
            #endregion

            ParamView.DataFactory = new ExtendedTypeDescriptorFactory();
        }
        #endregion

        /// <summary>
        /// Replaces the XDR choices with the protocol's current list. It runs on each construction
        /// and load, and each time the XDR row is selected.
        /// </summary>
        protected void UpdateXDRRatioStringList()
        {
            XDRRatioStringList = CurProtocol.LoadXDRRatioStringList();
        }
        /// <summary>
        /// Copies the manager's region names into a new list. Without a manager, RegionList keeps
        /// its previous value, which is null under the runtime constructor with a null protocol.
        /// </summary>
        public void UpdateRegionList()
        {
            List<string> regionList = new List<string>();

            if (ScanRegionMgr != null)
            {
                foreach(string name in ScanRegionMgr.RegionNames)
                    regionList.Add(name);

                RegionList = regionList;
            }
        }

        #region Notify by PropertyChanged
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "Value" && e.NewValue.Equals(e.OldValue) == false)
            {
                IsAnyPropertyItemModified();
            }
        }

        /// <summary>
        /// Raises the binding event. For IsScanProtocolModified it also refreshes each row of the
        /// category whose display name is "Image File Info", so those read-only rows follow each
        /// edit.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            if (propertyName == "IsScanProtocolModified")
            {
                CategoryDataAccessor categoryItem = GetPropertyCategoryItem("Image File Info");
                if (categoryItem != null)
                {
                    foreach (IPropertyDataAccessor property in categoryItem.Accessors)
                    {
                        property.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// Passes prepared event arguments straight to PropertyChanged subscribers, with no extra
        /// refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion

        #region Notification for changing the  naming prefix
        /// <summary>
        /// Shared handler for the three prefix combos. The row is found by the combo's Name, so
        /// each combo's Name must equal its value name, for example FileNamingPrefix1.
        /// SelectedValue is cast to NamingPrefixType, so the combo must hold that enum. Rows are
        /// only updated in row mode.
        /// </summary>
        protected virtual void OnNamigPrefixChanged(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            ScanConfig.NamingPrefixType selValue = (ScanConfig.NamingPrefixType)comboBoxCtrl.SelectedValue;

            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, comboBoxCtrl.Name) as PropertyGridDataAccessorItem;
            if (ParamView.SelectedObject == null && item != null)
            {
                if (item.Value is FileNamingPrefixClass)
                {
                    #region Update naming prefix value
                    // The current prefix is read from the row's target through its descriptor. A
                    // clone is then assigned, so the row gets a new object rather than the same
                    // reference the protocol holds.
                    var dataItem = item.DataContext as ScanProtocolPropertyItem;
                    var dataItemVal = dataItem.TargetDescriptor.GetValue(dataItem.Target);
                    dataItemVal.Equals(item.Value);
                    item.Value = ((FileNamingPrefixClass)dataItemVal).Clone();
                    #endregion

                    #region Update child item =  "Customized" enabled property
                    // The Customized text child is enabled only when the row is editable and the
                    // new prefix is a customized one. For example, switching away from Customize
                    // disables the text.
                    foreach (PropertyGridDataAccessorItem childItem in ((ScanProtocolPropertyGridDataAccessorItem)item).ChildItems.Values)
                    {
                        if (childItem.Name == "Customized" || childItem.ValueName == "Customized")
                        {
                            childItem.IsEnabled = !item.IsReadOnly && ((FileNamingPrefixClass)item.Value).IsCustomized;
                        }
                    }
                    #endregion
                }

                item.Refresh();
            }
        }
        public virtual void OnNamigCustomizedChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Fixed-name variant used by object mode: it looks up the FileNamingPrefix1 row directly.
        /// In row mode it assigns that row a clone of CurProtocol's prefix before refreshing it.
        /// </summary>
        protected virtual void OnNamigPrefix1Changed(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            ScanConfig.NamingPrefixType selValue = (ScanConfig.NamingPrefixType)comboBoxCtrl.SelectedValue;

            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "FileNamingPrefix1") as PropertyGridDataAccessorItem;
            if (ParamView.SelectedObject == null)
            {
                if (item != null && item.ValueName == "FileNamingPrefix1")
                    item.Value = CurProtocol.FileNamingPrefix1.Clone();
                if (item != null)
                    item.Refresh();
            }
        }
        /// <summary>
        /// Same as the prefix 1 handler, for FileNamingPrefix2.
        /// </summary>
        protected virtual void OnNamigPrefix2Changed(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            ScanConfig.NamingPrefixType selValue = (ScanConfig.NamingPrefixType)comboBoxCtrl.SelectedValue;

            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "FileNamingPrefix2") as PropertyGridDataAccessorItem;
            if (ParamView.SelectedObject == null)
            {
                if (item != null && item.ValueName == "FileNamingPrefix2")
                    item.Value = CurProtocol.FileNamingPrefix2.Clone();
                if (item != null)
                    item.Refresh();
            }
        }
        /// <summary>
        /// Same as the prefix 1 handler, for FileNamingPrefix3.
        /// </summary>
        protected virtual void OnNamigPrefix3Changed(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            ScanConfig.NamingPrefixType selValue = (ScanConfig.NamingPrefixType)comboBoxCtrl.SelectedValue;

            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "FileNamingPrefix3") as PropertyGridDataAccessorItem;
            if (ParamView.SelectedObject == null)
            {
                if (item != null && item.ValueName == "FileNamingPrefix3")
                    item.Value = CurProtocol.FileNamingPrefix3.Clone();
                if (item != null)
                    item.Refresh();
            }
        }
        #endregion

        #region Notification for changing the  Scan Region
        /// <summary>
        /// Region selection handler. It acts only when the chosen name differs from the current
        /// region, a manager exists and it knows that name. For example, choosing the region that
        /// is already set changes nothing. Any exception raised inside is caught and dropped.
        /// </summary>
        protected virtual void OnScanRegionChanged(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            string selValue = "";
            selValue = (string)comboBoxCtrl.SelectedValue;
            try
            {
                if (selValue != null && 
                    CurProtocol.ScanRegion.Name != selValue && 
                    ScanRegionMgr != null && 
                    ScanRegionMgr.HasRegion(selValue) == true)
                {
                    #region Update region value
                    // The manager's region is cloned before it goes into the protocol, so the
                    // protocol does not share the manager's object. The row then receives its own
                    // further copy.
                    ScanRegionClass region = ScanRegionMgr.GetRegion(selValue);
                    CurProtocol.UpdateScanRegion((ScanRegionClass)region.Clone());

                    PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "ScanRegion") as PropertyGridDataAccessorItem;
                    if (ParamView.SelectedObject == null && item != null)
                    {
                        ScanRegionClass clonedRegion = new ScanRegionClass();
                        clonedRegion.Copy(CurProtocol.ScanRegion);

                        item.Value = clonedRegion;
                        item.Refresh();
                    }

                    #endregion

                    // Sent through the common item path, so the owner event and PreviousValue
                    // tracking work as they do for other edits.
                    OnPropertyItemValueChanged((ScanProtocolPropertyItem)((ScanProtocolPropertyGridDataAccessorItem)item).DataContext);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Notification for changing the  XDR Ratio
        /// <summary>
        /// Writes the selected ratio string to the XDRRatioAsString row in row mode. Any exception
        /// sets CurProtocol.XDRRatio to 0 directly.
        /// </summary>
        protected virtual void OnXDRRatioChanged(object sender, EventArgs eArgs)
        {
            try
            {
                ComboBox comboBoxCtrl = sender as ComboBox;
                string selValue = "";
                selValue = (string)comboBoxCtrl.SelectedValue;
                PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "XDRRatioAsString") as PropertyGridDataAccessorItem;
                if (ParamView.SelectedObject == null && item != null)
                {
                    item.Value = selValue;
                }
            }
            catch (Exception)
            {
                CurProtocol.XDRRatio = 0;
            }
        }

        #endregion

        #region Notification for changing the  PMT Scale
        /// <summary>
        /// Gain handler shared by both gain combos. The row is found by the combo's Name,
        /// PMTScaleRed or PMTScaleGreen. The value is written even during loading, but constraints
        /// are only updated outside loading, with needReset true, since a gain change can move the
        /// XDR ratio.
        /// </summary>
        protected virtual void OnPMTScaleChanged(object sender, EventArgs eArgs)
        {
            ComboBox comboBoxCtrl = sender as ComboBox;
            object selValue = comboBoxCtrl.SelectedValue;
            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, comboBoxCtrl.Name) as PropertyGridDataAccessorItem;
            if (item != null)
            {
                item.Value = selValue;
            }
            if (IsLoading == true)
                return;
            UpdateConstraints(true); 
        }
        #endregion

        #region Get Property Control

        /// <summary>
        /// Counts the PropertyGridDataAccessorItem elements in the visual subtree, including visual
        /// itself, by depth-first recursion.
        /// </summary>
        private int GetContainerCount(Visual visual)
        {
            int count = 0;
            if (visual != null)
            {
                if (visual is PropertyGridDataAccessorItem)
                    count++;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual child = VisualTreeHelper.GetChild(visual, i) as Visual;
                    count += GetContainerCount(child);
                }
            }

            return count;
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first row whose ValueName equals name.
        /// Only rows that already exist as visuals can be found, and callers treat null as nothing
        /// to update.
        /// </summary>
        private PropertyGridDataAccessorItem GetPropertyDataAccessorItem(Visual visual,string name)
        {
            if (visual != null)
            {
                if (visual is PropertyGridDataAccessorItem && ((PropertyGridDataAccessorItem)visual).ValueName == name)
                    return (PropertyGridDataAccessorItem)visual;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual child = VisualTreeHelper.GetChild(visual, i) as Visual;
                    PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(child,name);
                    if (item != null)
                        return item;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first top-level category whose DisplayName matches exactly, or null when
        /// none does.
        /// </summary>
        private CategoryDataAccessor GetPropertyCategoryItem(string displayName)
        {
            foreach (CategoryDataAccessor category in ParamView.Items)
            {
                if (category.DisplayName == displayName)
                    return category;
            }

            return null;
        }
        /// <summary>
        /// Searches ParamView.Properties in order for the first item whose DisplayName is exactly
        /// "Scan Region".
        /// </summary>
        private PropertyGridPropertyItem GetScanRegionPropertyItem(Visual visual)
        {
            PropertyGridPropertyItem item = null;
            for (int i = 0; i < ParamView.Properties.Count(); i++)
            {
                
                item = ParamView.Properties[i] as PropertyGridPropertyItem;
                if (item.DisplayName == "Scan Region")
                    return item;
            }

            return null;
        }
        #endregion

        #region Event handler
        private void UIGrid_Loaded(object sender, RoutedEventArgs e)
        {
            PropertyGridDataAccessorItem item = GetPropertyDataAccessorItem(ParamView, "NamingPrefix1") as PropertyGridDataAccessorItem;
        }

        /// <summary>
        /// Records which protocol field the user is on, which decides which later edits are
        /// forwarded. A Customized child maps to its parent prefix name, so prefix text edits count
        /// as edits of that prefix. Selecting a category leaves the previous name in place.
        /// </summary>
        private void ParamView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is PropertyDescriptorDataAccessor || e.NewValue is PropertyGridPropertyItem)
            {
                IPropertyDataAccessor accessor = (IPropertyDataAccessor)e.NewValue;

                CurProtocolParamName = accessor.ValueName;
                if (CurProtocolParamName == "Customized")
                    CurProtocolParamName = accessor.Parent.ValueName;
                else if(CurProtocolParamName == "ScanResPassInfo")
                {
                    ((ScanProtocolPropertyItem)e.NewValue).LoadStandardValues();
                }
                
                // The XDR choices are reloaded each time that row is selected, so they follow the
                // protocol's current settings.
                if (accessor.ValueName.ToString() == "XDRRatioAsString")
                {
                    UpdateXDRRatioStringList();
                }
            }
            else if (e.NewValue is CategoryDataAccessor)
            {
                CategoryDataAccessor accessor = (CategoryDataAccessor)e.NewValue;
            }

            if (e.OldValue is PropertyDescriptorDataAccessor)
            {
                PropertyDescriptorDataAccessor accessor = (PropertyDescriptorDataAccessor)e.OldValue;
            }
            else if (e.OldValue is CategoryDataAccessor)
            {
                CategoryDataAccessor accessor = (CategoryDataAccessor)e.OldValue;
            }
        }

        private void ParamView_SelectedObjectsChanged(object sender, IEnumerablePropertyChangedRoutedEventArgs e)
        {
        }

        private void ParamView_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void ParamView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void ParamView_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// With sorting cleared, rows keep the order in which LoadPropertyGridItems added them.
        /// </summary>
        private void ParamView_Loaded(object sender, RoutedEventArgs e)
        {
            ParamView.SortDescriptions.Clear();
        }

        private void ParamView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void ParamView_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when a row expands. For an expanded prefix row, its Customized child now exists in
        /// the visual tree, so the child is enabled only when the row is editable and the prefix is
        /// customized. Category rows are skipped.
        /// </summary>
        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is PropertyGridDataAccessorItem)
            {
                #region Update FileNamingPrefixClass Customized child item default IsEnabled
                var item = (PropertyGridDataAccessorItem)e.OriginalSource;
                if (item.DataAccessorType != DataAccessorType.Category && 
                    item != null && 
                    item.Value != null && 
                    item.ValueType.Equals(typeof(FileNamingPrefixClass)))
                {
                    PropertyGridDataAccessorItem childItem = GetPropertyDataAccessorItem(item, "Customized");
                    if (childItem != null)
                    {
                        childItem.IsEnabled = !item.IsReadOnly && ((FileNamingPrefixClass)item.Value).IsCustomized;
                    }
                }
                #endregion
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        private void ParamView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ParamView_LayoutUpdated(object sender, EventArgs e)
        {
        }

        private void UserControl_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        private void UserControl_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        private void ParamView_OnContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        private void ParamView_OnContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first ScanRegionNameComboBox, or null if
        /// there is none.
        /// </summary>
        private ScanRegionNameComboBox GetScanRgnNameComboBox(Visual visual)
        {
            if (visual != null)
            {
                if (visual is ScanRegionNameComboBox)
                    return (ScanRegionNameComboBox)visual;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual child = VisualTreeHelper.GetChild(visual, i) as Visual;
                    ScanRegionNameComboBox item = GetScanRgnNameComboBox(child);
                    if (item != null)
                        return item;
                }
            }

            return null;
        }
        #endregion
    }
}
