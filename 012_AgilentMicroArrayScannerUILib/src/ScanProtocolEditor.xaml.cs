/*
 * Provides a window where the user picks, edits, saves, saves under a new name, removes, imports
 * and exports the scan protocols held by the scanner manager's protocol manager. The constructor
 * chooses a starting protocol, builds the parameter grid control that edits a working copy
 * (CurProtocol), and records which protocol names are assigned to slots; those names can be
 * neither saved over nor removed here. The combo box of names is bound to SelProtocolName, and its
 * selection handler reloads the grid, so most actions switch protocols by changing the combo
 * selection. Changes to protocols go through ScannerMgr, and ProtocolNamesUpdated tells the caller
 * when the set of names changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Resources;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for ScanProtocolEditor.xaml
    /// </summary>
    public partial class ScanProtocolEditor : Window
    {
        /// <summary>
        /// Editing control for the current protocol; it stays null when there is no protocol
        /// manager or it holds no names, and then nothing is placed in ParamsUIFrame.
        /// </summary>
        public ScanProtocolParamCtrl ProtocolPropertyGridCtrl { get; set; }
        public ScannerMgrClass ScannerMgr { get; set; }
        public ScanProtocolDataMgr ProtocolMgr { get; set; }
        /// <summary>
        /// The protocol as stored in the manager, as opposed to the grid's CurProtocol, which
        /// carries the user's edits; the flag and in-use checks test this one.
        /// </summary>
        public ScanProtocolClass SelectedProtocol { get; set; }
        /// <summary>
        /// Bound to the combo box's SelectedItem, so it follows whichever name is selected, whether
        /// the user or this code picked it.
        /// </summary>
        public string SelProtocolName { get; set; }
        public string SaveAsNewName { get; set; }

        /// <summary>
        /// Set to true after a save-as, a removal or an import that added at least one protocol; it
        /// is never reset to false here.
        /// </summary>
        public bool ProtocolNamesUpdated { get; set; }

        /// <summary>
        /// Distinct names of protocols assigned to any slot, collected once in the constructor and
        /// not refreshed while the window is open.
        /// </summary>
        protected List<string> m_ReferencedProtocols; 

        public ScanProtocolEditor(ScannerMgrClass scannerMgr, string selectedProtocolName)
        {
            this.ScannerMgr = scannerMgr;
            this.ProtocolMgr = scannerMgr.ScanProtocolMgr;

            // With no manager or no names, SelectedProtocol and the grid control stay null.
            if (ProtocolMgr != null && ProtocolMgr.ProtocolNames.Count > 0 ) 
            {
                // A null or unknown name falls back to the first listed name; for example, asking
                // for "X" when the names are A and B selects A.
                if (selectedProtocolName == null || !ProtocolMgr.HasProtocol(selectedProtocolName)) 
                {
                    SelectedProtocol = ProtocolMgr.GetProtocol(ProtocolMgr.ProtocolNames.First<string>());
                }
                else
                {
                    SelectedProtocol = ProtocolMgr.GetProtocol(selectedProtocolName);
                }
                ProtocolPropertyGridCtrl = new ScanProtocolParamCtrl(this, SelectedProtocol, ScannerMgr);
            }

            m_ReferencedProtocols = new List<string>();
            foreach (SlotClass slot in ScannerMgr.SlotMgr.Slots) 
            {
                // The Contains test keeps a name listed only once when several slots share the
                // same protocol.
                if(slot.HasScanProtocol && !m_ReferencedProtocols.Contains(slot.ScanProtocolName)) 
                {
                    m_ReferencedProtocols.Add(slot.ScanProtocolName);
                }
            }

            // The frame's Initialized handler reads ProtocolPropertyGridCtrl and ProtocolMgr, so
            // both are set before the XAML is built here.
            InitializeComponent();
        }

        private void ParamsUIFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // Save is enabled only while the grid control reports unsaved modifications; the
            // one-way binding follows that property.
            Binding protocolModBinding = new Binding("IsScanProtocolModified");
            protocolModBinding.Source = ProtocolPropertyGridCtrl;
            protocolModBinding.Mode = BindingMode.OneWay;
            btSave.SetBinding(Button.IsEnabledProperty, protocolModBinding);

            // Remove follows the grid control's removability flag, and OnRemove_Click still
            // repeats its own checks before deleting.
            Binding removeEnabledBinding = new Binding("CanScanProtocolRemoved");
            removeEnabledBinding.Source = ProtocolPropertyGridCtrl;
            removeEnabledBinding.Mode = BindingMode.OneWay;
            btRemove.SetBinding(Button.IsEnabledProperty, removeEnabledBinding);
        }

        private void ParamsUIFrame_Initialized(object sender, EventArgs e)
        {
            // SelectedItem binds two-way by default, so a new selection is written to
            // SelProtocolName, which the selection handler then reads.
            Binding selProtocolBinding = new Binding("SelProtocolName");
            selProtocolBinding.Source = this;
            cbProtocolNames.SetBinding(ComboBox.SelectedItemProperty, selProtocolBinding);

            // Clearing first makes sure the grid control is hosted only once.
            ParamsUIFrame.Children.Clear();
            if (ProtocolPropertyGridCtrl != null)
            {
                ParamsUIFrame.Children.Add(ProtocolPropertyGridCtrl);
            }

            // Filling the list also selects the first name, which goes through the selection
            // handler and loads that protocol.
            LoadScanProtocolNames();
        }

        /// <summary>
        /// Writes the grid's working copy over the stored protocol of the same name. Each guard
        /// below shows an error and returns without writing anything.
        /// </summary>
        protected void DoProtocolSave()
        {
            if (SelectedProtocol == null)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolNotLoadedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
                return;
            }

            if (SelectedProtocol.AgilentDefined)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolAgilentModifiedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (SelectedProtocol.IsLocked)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolLockedModifiedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Protocols that a slot uses are refused, because slots refer to them by name.
            if (m_ReferencedProtocols.Contains(SelectedProtocol.Name))
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolInUseUpdatedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The stored copy was already found unlocked, so this prompt appears only when the
            // edit itself sets the lock. Once the protocol is saved locked, later saves and
            // removals are refused by the checks above.
            if (ProtocolPropertyGridCtrl.CurProtocol.IsLocked)
            {
                if (MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolLockPrompt_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }
            }

            try
            {
                // The protocol is fetched again after the update so that SelectedProtocol is the
                // manager's stored instance, and the grid is reloaded from it.
                ScannerMgr.UpdateScanProtocol(ProtocolPropertyGridCtrl.CurProtocol);
                SelectedProtocol = ProtocolMgr.GetProtocol(SelectedProtocol.Name);
                ProtocolPropertyGridCtrl.LoadScanProtocol(SelectedProtocol, true);
            }
            catch (Exception errEx)
            {
                // If the update throws, SelectedProtocol and the grid keep their previous state,
                // and the exception text is shown in the message.
                MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolSaveErr_Msg"), errEx.Message), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
            }

        }

        /// <summary>
        /// Stores a copy of the grid's working protocol under a new name, leaving the original as
        /// it was.
        /// </summary>
        protected void DoProtocolSaveAs(string newName)
        {
            if (SelectedProtocol == null)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolNotLoadedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
                return;
            }

            // Only the exact empty string is caught here; a name made of spaces passes this test.
            if (newName == String.Empty)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolSaveAsNoNameErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
                return;
            }

            // An existing name is rejected, so save-as never overwrites a protocol.
            if (ProtocolMgr.HasProtocol(newName))
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolNameExistErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string selProtocol = String.Empty;

            try
            {
                selProtocol = SelectedProtocol.Name;

                // The copy has both flags cleared, so the new protocol can be edited and removed
                // even when its source could not.
                ScanProtocolClass addProtocol = new ScanProtocolClass();
                addProtocol.Copy(ProtocolPropertyGridCtrl.CurProtocol);
                addProtocol.AgilentDefined = false;
                addProtocol.IsLocked = false;
                addProtocol.Name = newName;

                ScannerMgr.AddScanProtocol(addProtocol);

                ProtocolNamesUpdated = true;
                // Selecting the new name goes through the selection handler, which loads the newly
                // stored protocol into the grid.
                cbProtocolNames.Items.Add(newName);
                cbProtocolNames.SelectedItem = newName;
            }
            catch (Exception errEx)
            {
                MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolAddErr_Msg"), errEx.Message), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);

                // After a failure the previous name is selected again, so the grid goes back to
                // the protocol that was being edited.
                if (selProtocol != null) 
                {
                    cbProtocolNames.SelectedItem = selProtocol;
                }
            }
        }



        /// <summary>
        /// Rebuilds the combo list in the manager's order and selects the first entry, which loads
        /// it into the grid; with no names, nothing is selected.
        /// </summary>
        private void LoadScanProtocolNames()
        {
            cbProtocolNames.Items.Clear();
            foreach (string name in ProtocolMgr.ProtocolNames)
            {
                cbProtocolNames.Items.Add(name);
            }
            if (cbProtocolNames.Items.Count > 0)
            {
                cbProtocolNames.SelectedItem = (string)cbProtocolNames.Items[0];
            }

        }

        /// <summary>
        /// Runs for the user's picks and for selections made in code (list reload, save-as,
        /// remove).
        /// </summary>
        private void cbProtocolNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a pick made with the drop-down open offers to save. At this point
            // SelectedProtocol is still the previous protocol, so DoProtocolSave writes the edits
            // of the protocol being left.
            if (((ComboBox)sender).IsDropDownOpen)
            {
                if (ProtocolPropertyGridCtrl.IsScanProtocolModified)
                {
                    if (MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolNeedSavePrompt_Msg"), SelectedProtocol.Name), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        DoProtocolSave();
                    }
                }
            }

            string selProName = SelProtocolName;  // keep this because UI code below will change underlying SelProtocolName causing below code cannot work

            // The name is null or empty when the selection was cleared, for example after the last
            // item is removed; the grid is then left as it is.
            if (selProName != null && selProName != String.Empty)
            {
                // An unknown name keeps the previous protocol loaded and shows an error.
                if (!ProtocolMgr.HasProtocol(SelProtocolName))
                {
                    MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolNotFoundErr_Msg"), SelProtocolName), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
                    return;
                }

                SelectedProtocol = ProtocolMgr.GetProtocol(SelProtocolName);
                ProtocolPropertyGridCtrl.LoadScanProtocol(SelectedProtocol, false);
            }
        }

        private void ProtocolUIFrame_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void ProtocolUIFrame_Initialized(object sender, EventArgs e)
        {
        }

        private void OnSave_Click(object sender, RoutedEventArgs e)
        {
            DoProtocolSave();
        }

        private void OnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets a snapshot of the current names and a default text. DoProtocolSaveAs
            // still repeats the empty-name and duplicate checks.
            SaveAsNewNameWnd wnd = new SaveAsNewNameWnd(ProtocolMgr.ProtocolNames.ToList<string>());
            wnd.Owner = this;
            wnd.txNewName.Text = "NewScanProtocol";

            if (wnd.ShowDialog() == true)
            {
                DoProtocolSaveAs(wnd.NewName);
            }
        }

        /// <summary>
        /// Deletes the selected protocol after the same guards as Save: it must be loaded, pass
        /// both flag checks and not be used by a slot.
        /// </summary>
        private void OnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedProtocol == null)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolNotLoadedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (SelectedProtocol.AgilentDefined)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolAgilentRemoveErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (SelectedProtocol.IsLocked)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolLockedRemoveErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (m_ReferencedProtocols.Contains(SelectedProtocol.Name))
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbProtocolInUseUpdatedErr_Msg"), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // The name is taken from the combo binding before the selection is moved below,
                // because moving the selection changes SelProtocolName.
                string curProtocolName = SelProtocolName;
                ScannerMgr.RemoveScanProtocol(curProtocolName);

                ProtocolNamesUpdated = true;

                // The selection moves to a neighbour before the item is removed: the next name, or
                // the previous one if the removed name was last. For example, with A, B, C,
                // removing C selects B and removing A selects B. With a single name nothing else
                // can be selected, and the grid keeps showing the removed protocol.
                if (cbProtocolNames.Items.Count > 1)
                {
                    int pro_index = cbProtocolNames.Items.IndexOf(curProtocolName);
                    if (pro_index == (cbProtocolNames.Items.Count - 1))
                    {
                        cbProtocolNames.SelectedIndex = pro_index - 1;
                    }
                    else
                    {
                        cbProtocolNames.SelectedIndex = pro_index + 1;
                    }
                }
                // The item is removed only after the selection has moved off it. If it was the
                // only item, this clears the selection.
                cbProtocolNames.Items.Remove(curProtocolName);
            }
            catch (Exception errEx)
            {
                MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolRemoveErr_Msg"), errEx.Message), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);                            
            }

        }

        /// <summary>
        /// Reads an exported file and adds each protocol that passes its checks, adding any missing
        /// scan region and chip package first.
        /// </summary>
        private void OnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ScanConfigDataExport dataExport = null;
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Filter = "Exported Files (*.exp)|*.exp";
                // If the dialog is cancelled, dataExport stays null and the method ends without
                // showing a summary.
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dataExport = ScanConfigDataExport.DeSerialize(fileDialog.FileName);
                }

                // Two report texts are built up, one for names that were added and one for names
                // that were skipped with their reason.
                string imported = LocalizedUILibMsgResources.GetString("mbProtocolHaveImportedInfo_Msg") + "\n\r"; 
                string failed = LocalizedUILibMsgResources.GetString("mbProtocolNotImportedInfo_Msg") + "\n\r";
                bool haveImported = false;
                bool haveFailed = false;

                if (dataExport != null)
                {
                    // For each protocol the checks run in this order: name already present,
                    // protocol checksum, then region and package. A failure appends a line and
                    // moves on to the next protocol.
                    for (int i = 0; i < dataExport.ScanProtocolList.Count; i++)
                    {
                        ScanProtocolClass protocol = dataExport.ScanProtocolList[i];
                        if (ScannerMgr.ScanProtocolMgr.HasProtocol(protocol.Name))
                        {
                            failed += String.Format("'{0}': {1}\n\r", protocol.Name, LocalizedUILibMsgResources.GetString("mbProtocolNameExistErr_Msg"));
                            haveFailed = true;
                            continue;
                        }

                        // The MD5 of the protocol's validation text must equal its stored
                        // checksum, so content changed after export is rejected.
                        if (ScanConfigDataMgr.GetMd5Sum(protocol.ToStringForValidation()) != protocol.Checksum)
                        {
                            failed += String.Format("'{0}': {1}\n\r", protocol.Name, LocalizedUILibMsgResources.GetString("mbProtocolCheckSumErr_Msg"));
                            haveFailed = true;
                            continue;
                        }

                        // A region with the same name already exists. It must have the same
                        // checksum as the imported one, and the protocol then uses it without
                        // adding the region again.
                        if (ScannerMgr.ScanRegionMgr.HasRegion(protocol.ScanRegionName))
                        {
                            if (ScannerMgr.ScanRegionMgr.GetRegion(protocol.ScanRegionName).Checksum != protocol.ScanRegion.Checksum)
                            {
                                failed += String.Format("'{0}': {1}\n\r", protocol.Name, LocalizedUILibMsgResources.GetString("mbProtocolRegionDiffErr_Msg"));
                                haveFailed = true;
                                continue;
                            }
                            ScannerMgr.AddScanProtocol(protocol);

                            imported += String.Format("'{0}'\n\r", protocol.Name);
                            haveImported = true;
                        }
                        else
                        {
                            // A new region must match its own checksum before it is added.
                            if (ScanConfigDataMgr.GetMd5Sum(protocol.ScanRegion.ToString()) != protocol.ScanRegion.Checksum)
                            {
                                failed += String.Format("'{0}': {1}\n\r", protocol.Name, LocalizedUILibMsgResources.GetString("mbRegionCheckSumErr_Msg"));
                                haveFailed = true;
                                continue;
                            }

                            // When the chip package already exists, the imported package's
                            // checksum is not compared. Only the region and the protocol are
                            // added.
                            if (ScannerMgr.ChipPackageMgr.HasPackage(protocol.ScanRegion.ChipPackageName))
                            {
                                ScannerMgr.AddScanRegion(protocol.ScanRegion);
                                ScannerMgr.AddScanProtocol(protocol);

                                imported += String.Format("'{0}'\n\r", protocol.Name);
                                haveImported = true;
                            }
                            else 
                            { 
                                // A missing package is checked and then added before the region,
                                // and the region before the protocol, so each item is added after
                                // what it depends on.
                                if (ScanConfigDataMgr.GetMd5Sum(protocol.ScanRegion.ChipPackage.ToString()) != protocol.ScanRegion.ChipPackage.Checksum)
                                {
                                    failed += String.Format("'{0}': {1}\n\r", protocol.Name, LocalizedUILibMsgResources.GetString("mbChipPkgCheckSumErr_Msg"));
                                    haveFailed = true;
                                    continue;
                                }

                                ScannerMgr.ChipPackageMgr.AddPackage(protocol.ScanRegion.ChipPackage);
                                ScannerMgr.AddScanRegion(protocol.ScanRegion);
                                ScannerMgr.AddScanProtocol(protocol);

                                imported += String.Format("'{0}'\n\r", protocol.Name);
                                haveImported = true;
                            }
                        }
                    }

                    // A single summary lists the successes and failures; an empty protocol list
                    // gives an empty message.
                    MessageBox.Show(this, (haveImported ? imported + "\n\r\n\r" : "") + (haveFailed ? failed : ""), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"));
                    // The names are reloaded only if something was added. Reloading selects the
                    // first name.
                    if(haveImported) 
                    {
                        ProtocolNamesUpdated = true;
                        LoadScanProtocolNames();
                    }
                }
            }
            catch (Exception errEx)
            {
                // An exception from reading the file or from any add call ends the whole import at
                // that point with one error message.
                MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolImportErr_Msg"), errEx.Message), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export is handled entirely by this dialog, and nothing here changes the protocol
            // list.
            ScanConfigDataExportDialog exportWnd = new ScanConfigDataExportDialog(ScannerMgr, true);
            exportWnd.ShowDialog();
        }

    }
}
