/*
 * Provides a window for browsing, editing, copying, removing, importing and exporting the scan
 * regions held by a scanner manager. Choosing a name loads the stored region and clones it into a
 * preview that the property grid edits through a ScanRegionProperties wrapper. Each grid change is
 * copied back into the preview and redrawn as a scaled rectangle inside an outline of the chip
 * package's scannable bounds. Save writes the preview back through the manager, Save As copies the
 * stored region under a new name, and removal is refused for protected or referenced regions.
 * ReferencedScanRegions, rebuilt by LoadScanRegionNames, decides which regions may be changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;

using System.Text;
using System.Xml.Serialization;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;

using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for ScanRegionEditor.xaml
    /// </summary>
    /// 
    public partial class ScanRegionEditor : Window
    {
        #region >>>>>>>>>>>>>     Constructor       <<<<<<<<<<<<<<<<    

        /// <summary>
        /// Order matters here. ScannerMgr, the controls, m_RegionProperties and
        /// ReferencedScanRegions must all exist before LoadScanRegionNames runs, because selecting
        /// the first name raises SelectionChanged, and that handler reads the manager, fills the
        /// wrapper and draws on the controls. The PropertyChanged handler is attached only after
        /// this first load.
        /// </summary>
        public ScanRegionEditor(ScannerMgrClass ScannerManager)
        {
            ScannerMgr = ScannerManager;
            InitializeComponent();                          // Create controls 
            // The wrapper starts on a blank region and is never replaced; later selections only
            // load new values into it.
            m_RegionProperties = new ScanRegionProperties(new ScanRegionClass());
            ReferencedScanRegions = new List<string>();

            BottomRightCord = null;
            TopLeftCord = null;

            LoadScanRegionNames();

            // The barcode marker is filled once here; cbScanRegionNames_SelectionChanged only
            // toggles its visibility.
            rectBarcode.Fill = new SolidColorBrush(Colors.Black);

            ScanRegionControl.SelectedObject = m_RegionProperties;
            m_RegionProperties.PropertyChanged += new PropertyChangedEventHandler(OnScanRegionPropertyChanged);
        }
        #endregion
        #region >>>>>>>>>>>>>     PropertyGrid Events       <<<<<<<<<<<<<<<<    

        /// <summary>
        /// Runs on each grid property change. It copies the wrapper's position and size into
        /// PreviewScanRegion, dividing each by 1000, then redraws. For example, TopLeftX_mm of 5000
        /// becomes TopLeft.X = 5. Resetting the tooltip clears any message left by
        /// ScanRegionControl_Error.
        /// </summary>
        public void OnScanRegionPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            ScanRegionControl.ToolTip = "Scan region";
            PointClass ScanRegionTopLeft = new PointClass();
            ScanRegionTopLeft.X = m_RegionProperties.TopLeftX_mm/1000;
            ScanRegionTopLeft.Y = m_RegionProperties.TopLeftY_mm/1000;

            SizeClass ScanRegionSize = new SizeClass();
            ScanRegionSize.Width = m_RegionProperties.SizeX_mm/1000;
            ScanRegionSize.Height = m_RegionProperties.SizeY_mm/1000;

            PreviewScanRegion.TopLeft = ScanRegionTopLeft;
            PreviewScanRegion.Size = ScanRegionSize;
            DrawScanRegion();
        }
        #endregion

        #region >>>>>>>>>>>>>     Properties       <<<<<<<<<<<<<<<<   
        /// <summary>
        /// All region, protocol, slot and chip package lookups and changes in this window go
        /// through this manager.
        /// </summary>
        private ScannerMgrClass ScannerMgr;

        /// <summary>
        /// Scannable bounds of the selected region's chip package, multiplied by 1000 in
        /// UpdateScanRegionValues and read by DrawScanRegion to place the outline.
        /// </summary>
        private double MinimumTopLeftX{get;set;}
        private double MinimumTopLeftY{get;set;}
        private double MaximumWidth{get;set;}
        private double MaximumHeight{get;set;}

     
        /// <summary>
        /// SelectedScanRegion is the manager's stored copy. PreviewScanRegion is a clone that the
        /// grid edits, so changes reach the manager only through DoSaveScanRegion.
        /// </summary>
        ScanRegionClass SelectedScanRegion;
        ScanRegionClass PreviewScanRegion;

        TextBlock TopLeftCord;
        TextBlock BottomRightCord;
        /// <summary>
        /// Names of regions used by a scan protocol or by a slot's protocol, held without
        /// duplicates. Such regions cannot be saved or removed here.
        /// </summary>
        public List<string> ReferencedScanRegions;

        private ScanRegionProperties m_RegionProperties;
        #endregion

        #region >>>>>>>>>>>>>     Method       <<<<<<<<<<<<<<<<  

        /// <summary>
        /// Refills the combo box with every stored region name and rebuilds ReferencedScanRegions.
        /// Called from the constructor and again after an import, so new names appear and
        /// references are recomputed.
        /// </summary>
        public void LoadScanRegionNames()
        {
            cbScanRegionNames.Items.Clear();
            foreach (string RegionName in ScannerMgr.ScanRegionMgr.RegionNames)
            {
                cbScanRegionNames.Items.Add(RegionName);
            }
            
            // Cleared first so that a reload drops names collected by an earlier call.
            ReferencedScanRegions.Clear();
            foreach (string ProtoName in ScannerMgr.ScanProtocolMgr.ProtocolNames)
            {
                string RegionName = ScannerMgr.ScanProtocolMgr.GetRegionName(ProtoName);
                if (!ReferencedScanRegions.Contains(RegionName)) ReferencedScanRegions.Add(RegionName);
            }

            // A slot counts as a reference only when it carries a protocol.
            foreach (SlotClass slot in ScannerMgr.SlotMgr.Slots)
            {
                if (slot.HasScanProtocol)
                {
                    string RegionName = slot.ScanProtocol.ScanRegionName;
                    if (!ReferencedScanRegions.Contains(RegionName))
                        ReferencedScanRegions.Add(RegionName);
                }
            }

            // Selecting the first name fires cbScanRegionNames_SelectionChanged, which loads and
            // draws that region. With no names, nothing is selected and the preview stays unset.
            if (cbScanRegionNames.Items.Count > 0) cbScanRegionNames.SelectedItem = (string)cbScanRegionNames.Items[0];
        }

        /// <summary>
        /// A null selection, as after the last name is removed, leaves the previous preview and
        /// buttons unchanged.
        /// </summary>
        private void cbScanRegionNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbScanRegionNames.SelectedItem != null)
            {
                SelectedScanRegion = ScannerMgr.ScanRegionMgr.GetRegion((string)cbScanRegionNames.SelectedItem);
                // Cloned so that grid edits touch only the preview. Closing the window or choosing
                // another name drops them unsaved.
                PreviewScanRegion = (ScanRegionClass)SelectedScanRegion.Clone();

                UpdateScanRegionValues();
                // Save and Remove are enabled only for a region that is unreferenced, unlocked and
                // not AgilentDefined. ChangeButtonStatus leaves Save As alone.
                if (ReferencedScanRegions.Contains((string)cbScanRegionNames.SelectedItem) || PreviewScanRegion.IsLocked || PreviewScanRegion.AgilentDefined)
                    ChangeButtonStatus(false);
                else
                    ChangeButtonStatus(true);

                // The barcode marker shows only when the package name equals this exact literal,
                // compared case-sensitively.
                if (this.SelectedScanRegion.ChipPackageName.Equals("AgilentSlide"))
                    this.rectBarcode.Visibility = Visibility.Visible;
                else
                    this.rectBarcode.Visibility = Visibility.Hidden;

            }
        }

        public void ChangeButtonStatus(bool bEnable)
        {
            btnSave.IsEnabled = bEnable;
            btnRemove.IsEnabled = bEnable;
        }

        /// <summary>
        /// Pushes the preview into the grid, then sets the outline limits from the stored region's
        /// chip package. The limits must be set before DrawScanRegion, which reads them.
        /// </summary>
        public void UpdateScanRegionValues()
        {

            m_RegionProperties.SetScanRegionProperties(PreviewScanRegion);
            ScanRegionControl.SelectedObject = m_RegionProperties;
            ScanRegionControl.Refresh();
         
            
            MinimumTopLeftX = SelectedScanRegion.ChipPackage.ScannableRegionLeft * 1000;
            MinimumTopLeftY = SelectedScanRegion.ChipPackage.ScannableRegionTop * 1000;
            MaximumWidth = SelectedScanRegion.ChipPackage.ScannableRegionSizeWidth * 1000;
            MaximumHeight = SelectedScanRegion.ChipPackage.ScannableRegionSizeHeight * 1000;

            DrawScanRegion();
        }

        /// <summary>
        /// Maps values to canvas units with one factor per axis: preview width / 75 and preview
        /// height / 25. For example, a 300 by 100 preview gives factors 4 and 4, so a region 20 by
        /// 10 at (5, 2) becomes an 80 by 40 rectangle at left 20, top 8.
        /// </summary>
        public void DrawScanRegion()
        {
            rectScanRegion.Width = PreviewScanRegion.SizeX_mm * (rectScanRegionPreview.Width/75.0);
            rectScanRegion.Height = PreviewScanRegion.SizeY_mm * (rectScanRegionPreview.Height/25.0);

            double topLeftX = PreviewScanRegion.TopLeftX_mm * (rectScanRegionPreview.Width/75.0);
            double topLeftY = PreviewScanRegion.TopLeftY_mm * (rectScanRegionPreview.Height/25.0);

            Canvas.SetTop(rectScanRegion, topLeftY);
            Canvas.SetLeft(rectScanRegion, topLeftX);

            // The four lines outline the scannable area. Left and top sit at the minimum offset,
            // right and bottom at the offset plus the maximum size, and all use the region's scale
            // factors.
            LeftLine.X1 = LeftLine.X2 = MinimumTopLeftX * (rectScanRegionPreview.Width/75.0);
            RightLine.X1 = RightLine.X2 = MinimumTopLeftX * (rectScanRegionPreview.Width/75.0) + MaximumWidth * (rectScanRegionPreview.Width / 75.0);
            TopLine.Y1 = TopLine.Y2 = MinimumTopLeftY * (rectScanRegionPreview.Height/25.0);
            BottomLine.Y1 = BottomLine.Y2 = MinimumTopLeftY * (rectScanRegionPreview.Height / 25.0) + MaximumHeight * (rectScanRegionPreview.Height / 25.0);

            // Copying endpoints between the lines closes the box. These steps must follow the four
            // assignments above, which set the values being copied.
            LeftLine.Y1 = RightLine.Y1 = TopLine.Y1;
            LeftLine.Y2 = RightLine.Y2 = BottomLine.Y1;
            BottomLine.X1 = TopLine.X1 = LeftLine.X1;
            BottomLine.X2 = TopLine.X2 = RightLine.X1;
        }
        #endregion

        #region >>>>>>>>>>>>>     Events and Handlers       <<<<<<<<<<<<<<<<    

        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current region names and starts with a default name.
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancelled.
            SaveAsNewNameWnd saveAsNewNameWnd = new SaveAsNewNameWnd(ScannerMgr.ScanRegionMgr.RegionNames.ToList());
            saveAsNewNameWnd.Owner = this;
            saveAsNewNameWnd.txNewName.Text = "NewScanRegion";
            if (true == saveAsNewNameWnd.ShowDialog())
            {
                DoScanRegionSaveAs(saveAsNewNameWnd.NewName);
            }
        }

        /// <summary>
        /// Checks run in order: a region must be loaded, the name must be non-empty, and the name
        /// must not already exist. Any failure shows an error and stops.
        /// </summary>
        private void DoScanRegionSaveAs(string newRegionName)
        {
            if (null == SelectedScanRegion)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionNotLoadedErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
               
                return;
            }
            else if (newRegionName == string.Empty)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionSaveAsNoNameErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
               
                return;
            }
            else if (ScannerMgr.ScanRegionMgr.HasRegion(newRegionName))
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionNameExistErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
               
                return;
            }

            string selectedRegionName = string.Empty;
            try
            {
                selectedRegionName = SelectedScanRegion.Name;
                // The copy comes from SelectedScanRegion, the stored version, so unsaved grid
                // edits in the preview are not carried over.
                ScanRegionClass newScanRegion = new ScanRegionClass();
                newScanRegion.Copy(SelectedScanRegion);
                // Clearing both flags makes the copy editable and removable even when its source
                // was protected.
                newScanRegion.AgilentDefined = false;
                newScanRegion.IsLocked = false;
                newScanRegion.Name = newRegionName;

                ScannerMgr.AddScanRegion(newScanRegion);
      
                cbScanRegionNames.Items.Add(newRegionName);
                // Selecting the new name fires SelectionChanged, which loads the copy from the
                // manager into the preview.
                cbScanRegionNames.SelectedItem = newRegionName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbRegionAddErr_Msg"), ex.Message), 
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);

                // On failure, the selection is set back to the source region's name.
                if (null != selectedRegionName)
                    cbScanRegionNames.SelectedItem = selectedRegionName;
            }
        }

        /// <summary>
        /// Refuses to save when nothing is loaded, or when the preview is AgilentDefined or already
        /// locked. If the grid's IsLocked is set, the user must confirm: No saves nothing, and Yes
        /// locks the preview before it is written.
        /// </summary>
        private void DoSaveScanRegion()
        {
            if (null == PreviewScanRegion)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionNotLoadedErr_Msg"),
                   LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                
                return;
            }
            else if(PreviewScanRegion.AgilentDefined)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionAgilentModifiedErr_Msg"),
                     LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
               
                return;
            }

            else if (PreviewScanRegion.IsLocked)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionLockedModifiedErr_Msg"),
                     LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                
                return;
            }
           
            if (m_RegionProperties.IsLocked)
            {
                if (MessageBoxResult.No == MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionLockPrompt_Msg"),
                                LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Warning))
                {
                    return;
                }
                else
                    PreviewScanRegion.IsLocked = true;
            }
            try
            {
                ScannerMgr.UpdateScanRegion(PreviewScanRegion);
                // Re-read from the manager so that later Save As and Remove act on the saved
                // state.
                SelectedScanRegion = ScannerMgr.ScanRegionMgr.GetRegion(PreviewScanRegion.Name);

                // Once a region is locked, the grid fields are refreshed and Save and Remove are
                // disabled, matching what selecting a locked region does.
                if (PreviewScanRegion.IsLocked)
                {
                    m_RegionProperties.ChangeScanRegionFieldsStatus();
                    ScanRegionControl.UpdateLayout();
                    ScanRegionControl.Refresh();
                    ChangeButtonStatus(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbRegionSaveErr_Msg"),ex.Message), 
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Protected regions are rejected first. A referenced region is rejected inside the try
        /// block, before the manager removes anything.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (null == SelectedScanRegion )
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionNotLoadedErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else if (SelectedScanRegion.AgilentDefined)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionAgilentRemoveErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else if (SelectedScanRegion.IsLocked)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionLockedRemoveErr_Msg"),
                     LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                string SelectedRegion = SelectedScanRegion.Name;
                if (ReferencedScanRegions.Contains(SelectedRegion))
                {
                    MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbRegionInUseUpdatedErr_Msg"),
                     LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ScannerMgr.RemoveScanRegion(SelectedRegion);
                
                // A neighbour is selected before the name leaves the list. For example, with A, B,
                // C: removing C (index 2, the last) selects B, and removing A also selects B. With
                // a single name nothing is reselected, and the list ends empty.
                if (cbScanRegionNames.Items.Count > 1)
                {
                    int SelectedIndex = cbScanRegionNames.Items.IndexOf((string)SelectedRegion);
                    if (SelectedIndex == (cbScanRegionNames.Items.Count - 1))
                        cbScanRegionNames.SelectedIndex = SelectedIndex - 1;
                    else
                        cbScanRegionNames.SelectedIndex = SelectedIndex + 1;

                }

                cbScanRegionNames.Items.Remove(SelectedRegion);

            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbRegionRemoveErr_Msg"), ex.Message), 
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DoSaveScanRegion();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ScanRegionControl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Enter in a grid field commits the typed value at once, so the preview is redrawn
        /// without leaving the field.
        /// </summary>
        private void OnScanRegionPropertyGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Only a focused TextBox is committed; for other focused elements, Enter is left
            // unhandled.
            TextBox editor = Keyboard.FocusedElement as TextBox;
            if (editor != null)
            {
                BindingExpression binding = editor.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                    binding.UpdateSource();
                // Marked handled so that ancestor KeyDown handlers do not also act on this Enter
                // press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows a validation failure as the grid tooltip, preferring the inner exception's message
        /// when there is one. The next accepted change puts the default tooltip back.
        /// </summary>
        private void ScanRegionControl_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Error.Exception != null && e.Error.Exception.InnerException != null)
                ScanRegionControl.ToolTip = e.Error.Exception.InnerException.Message;
            else
                ScanRegionControl.ToolTip = e.Error.ErrorContent;
        }

        private void btExport_Click(object sender, RoutedEventArgs e)
        {
            ScanConfigDataExportDialog dlg = new ScanConfigDataExportDialog(this.ScannerMgr, false);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Loads an .exp file and adds each listed region that passes its checks. Accepted names
        /// and rejection reasons are collected into two messages, shown together at the end.
        /// Cancelling the file dialog leaves dataExport null, so nothing is imported or shown.
        /// </summary>
        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ScanConfigDataExport dataExport = null;
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

                dlg.Filter = "Exported Files (*.exp)|*.exp";
                if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                {
                    dataExport = ScanConfigDataExport.DeSerialize(dlg.FileName);
                }

                 string msg = LocalizedUILibMsgResources.GetString("mbRegionHaveImportedInfo_Msg") + "\n\r";
                string warningMsg = LocalizedUILibMsgResources.GetString("mbRegionNotImportedInfo_Msg") + "\n\r";
                bool bHaveImported = false;
                bool bNotImported = false;

                if (null != dataExport)
                {  
                    for (int i = 0; i < dataExport.ScanRegionList.Count; i++)
                    {
                        ScanRegionClass region = dataExport.ScanRegionList[i];
                        // Checks run in order: a name clash, then the region checksum against an
                        // MD5 of its text, then whether its chip package is already known.
                        if (ScannerMgr.ScanRegionMgr.HasRegion(region.Name))
                        {
                            warningMsg += string.Format("'{0}': {1}\n\r", region.Name, LocalizedUILibMsgResources.GetString("mbRegionNameExistErr_Msg"));
                            bNotImported = true;
                            continue;
                        }
                        else if (ScanConfigDataMgr.GetMd5Sum(region.ToString()) != region.Checksum)
                        {
                            warningMsg += string.Format("'{0}': {1}\n\r", region.Name, LocalizedUILibMsgResources.GetString("mbRegionCheckSumErr_Msg"));
                            bNotImported = true;
                            continue;
                        }
                        else if (ScannerMgr.ChipPackageMgr.HasPackage(region.ChipPackageName))
                        {
                            ScannerMgr.AddScanRegion(region);
                            
                            msg += string.Format("'{0}'\n\r", region.Name);
                            bHaveImported = true;
                        }
                        else
                        {
                            // An unknown package is added only if its own checksum matches.
                            // Otherwise the region is skipped as well, so a region is never added
                            // without its package.
                            if (ScanConfigDataMgr.GetMd5Sum(region.ChipPackage.ToString()) != region.ChipPackage.Checksum)
                            {
                                warningMsg += string.Format("'{0}': {1}\n\r", region.Name, LocalizedUILibMsgResources.GetString("mbChipPkgCheckSumErr_Msg"));
                                bNotImported = true;
                                continue;
                            }
                            else
                            {
                                ScannerMgr.ChipPackageMgr.AddPackage(region.ChipPackage);
                                ScannerMgr.AddScanRegion(region);
                            }

                            msg += string.Format("'{0}'\n\r", region.Name);
                            bHaveImported = true;
                        }
                    }
                    // Each section appears only when it has entries. The list is then reloaded so
                    // imported names show and references are recomputed.
                    MessageBox.Show((bHaveImported ? msg + "\n\r\n\r" : "") + (bNotImported ? warningMsg : ""), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"));
                    LoadScanRegionNames();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbRegionImportErr_Msg"), ex.Message), 
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_RegionProperties.ChangePropertyItemsStatus(false);
        }
    
        #endregion

        #region >>>>>>>>>>>>>     Utility Methods       <<<<<<<<<<<<<<<<

        /// <summary>
        /// Searches the visual tree depth-first from visual for the first
        /// PropertyGridDataAccessorItem whose ValueName equals name. Returns null for a null start
        /// or when nothing matches.
        /// </summary>
        private PropertyGridDataAccessorItem GetPropertyGridDataAccessorItem(Visual visual, string name)
        {
            if (visual != null)
            {
                if ((visual is PropertyGridDataAccessorItem) && ((PropertyGridDataAccessorItem)visual).ValueName == name)
                    return (PropertyGridDataAccessorItem)visual;
                int numberVisualChildren = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < numberVisualChildren; i++)
                {
                    Visual visualChild = VisualTreeHelper.GetChild(visual, i) as Visual;
                    PropertyGridDataAccessorItem item = GetPropertyGridDataAccessorItem(visualChild, name);
                    if (item != null)
                        return item;
                }
            }

            return null;
        }
       
        #endregion



    }

}
