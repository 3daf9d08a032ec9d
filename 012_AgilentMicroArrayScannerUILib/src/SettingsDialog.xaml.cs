/*
 * A WPF settings window with two parts: a grid that edits the design ID to scan protocol map held
 * by ScannerMgr.BarcodeInfoMgr, and general application settings that are read from and written to
 * ScannerMgr.AppConfig. The constructor loads both. If reading any config value throws, the
 * general Save button is disabled, and the m_bConfigItemsFound flag also blocks saving later. Grid
 * edits change the BarcodeInfo objects in m_BarcodeInfoList, and Save_Click copies them back into
 * the manager and persists them. RowDataInfoValidationRule checks each edited row for item errors
 * and duplicate design IDs, using the grid reference the constructor gives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;

using WForms = System.Windows.Forms;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;
using Agilent.MicroArrayScanner.SystemLib;
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// View over m_BarcodeInfoList that the grid binds to; sorting or filtering through the
        /// view leaves the list's own order untouched.
        /// </summary>
        public ICollectionView AmadidMap { get; private set; }
        /// <summary>
        /// True when the Run FE combo shows "Yes"; it gates the FE path box, the browse button and
        /// the FE path check on save.
        /// </summary>
        public bool IsRunFE { get; set; }

        private ScannerMgrClass ScannerMgr;
        private List<BarcodeInfo> m_BarcodeInfoList;
        /// <summary>
        /// Set to false only when the constructor's config reads throw; while false, general
        /// settings can't be saved and the FE controls stay disabled.
        /// </summary>
        private bool m_bConfigItemsFound = true;

        public SettingsDialog(ScannerMgrClass ScannerManager)
        {
            InitializeComponent();

            ScannerMgr = ScannerManager;
            // The grid edits the objects in this list; BarcodeInfoMgr is rebuilt from it by
            // UpdateAmadidSettingsFromGrid.
            m_BarcodeInfoList = ScannerMgr.BarcodeInfoMgr.GetAmadidMap().Values.ToList();
            AmadidMap = CollectionViewSource.GetDefaultView(m_BarcodeInfoList);

            this.gridDesignIDMApping.ItemsSource = AmadidMap;
            foreach (System.Windows.Controls.DataGridColumn dgcol in this.gridDesignIDMApping.Columns)
            {
                // The protocol column is found by its header text, so a different header in the
                // XAML would leave its drop-down without choices.
                if (dgcol.Header.Equals("Scan Protocol"))
                {
                    var dccol = (System.Windows.Controls.DataGridComboBoxColumn)dgcol;
                    dccol.ItemsSource = ScannerMgr.ScanProtocolMgr.ProtocolNames.ToList();
                }
            }

            // These two strings are what the stored StartFE value must match and what IsRunFE is
            // compared against.
            cbRunFE.Items.Add("Yes");
            cbRunFE.Items.Add("No");

            // Filled before the config reads so that the preferred user guide below can be
            // selected among the names found.
            LoadUserGuideFileNames();
            try
            {
                txtDefScanDataFolder.Text = ScannerMgr.AppConfig.GetString((int)ApplicationSettings.DefaultScanDataFolder);

                // initialize cbRunFE
                cbRunFE.SelectedItem = ScannerMgr.AppConfig.GetString((int)ApplicationSettings.StartFE);
                // If the stored StartFE value is neither "Yes" nor "No", SelectedItem stays null,
                // this line throws, and the catch marks the config as incomplete.
                IsRunFE = cbRunFE.SelectedItem.ToString() == "Yes";

                // initialize txtFEPath
                txtFEPath.Text = ScannerMgr.AppConfig.GetString((int)ApplicationSettings.FEPath);

                // initialize AutoControlHost
                ((WForms.NumericUpDown)this.AutoControlHost.Child).Value = ((ScannerMgr.AppConfig.GetInt((int)ApplicationSettings.AutoLaserTimeout)));

                // initialize cbUserGuideFiles
                string strPreferredUGFile = ScannerMgr.AppConfig.GetString((int)ApplicationSettings.UserGuideFile);
                // The match ignores case, so a stored "abc" selects a listed "ABC"; with an empty
                // setting or no match, nothing is selected.
                if (!string.IsNullOrEmpty(strPreferredUGFile))
                {
                    for (int i = 0; i < cbUserGuideFiles.Items.Count; ++i)
                    {
                        string strFilename = (string)cbUserGuideFiles.Items[i];
                        if (string.Compare(strFilename, strPreferredUGFile, ignoreCase: true) == 0)
                        {
                            cbUserGuideFiles.SelectedItem = strFilename;
                            break;
                        }
                    }
                }

                m_bConfigItemsFound = true;
            } catch (Exception)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbSettingLoadItemMissingErr_Msg"),
                                LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                // Any failure above lands here, whether a missing config item or an unexpected
                // StartFE value; fields assigned before the failure keep what they loaded.
                m_bConfigItemsFound = false;
            }

            this.btnSaveGeneralSettings.IsEnabled = m_bConfigItemsFound;
            // Editing the FE path needs both a complete config and Run FE set to Yes;
            // cbRunFE_SelectionChanged keeps these two controls in step afterwards.
            this.txtFEPath.IsEnabled = m_bConfigItemsFound && IsRunFE;
            this.cbRunFE.IsEnabled = m_bConfigItemsFound;
            this.btnBrowse.IsEnabled = m_bConfigItemsFound && IsRunFE;

            ((RowDataInfoValidationRule)this.gridDesignIDMApping.RowValidationRules[0]).dataGrid = this.gridDesignIDMApping;
        }

        /// <summary>
        /// Rebuilds the manager's map from the grid list: it clears the map, then re-adds each row
        /// whose design ID and protocol name are both non-empty, so a row with either one blank is
        /// dropped. Example: rows (A, P1) and (B, "") leave only A in the manager. Nothing is
        /// written to disk here; Save_Click follows with SaveAmadidInfo.
        /// </summary>
        public void UpdateAmadidSettingsFromGrid()
        {
            ScannerMgr.BarcodeInfoMgr.Clear();
            for (int i = 0; i < m_BarcodeInfoList.Count; ++i)
            {
                string designId = m_BarcodeInfoList[i].InputBarcode;
                string protocolName = m_BarcodeInfoList[i].PreferredProtocolName;
                if (designId != null && designId != string.Empty &&
                    protocolName != null && protocolName != string.Empty)
                {
                    ScannerMgr.BarcodeInfoMgr.AddNewBarcodeInfo(designId, protocolName, m_BarcodeInfoList[i].DesignDescription, false);
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            UpdateAmadidSettingsFromGrid();
            // Must come after the rebuild above, otherwise the map saved would be the one from
            // before the grid edits.
            ScannerMgr.BarcodeInfoMgr.SaveAmadidInfo();
        }

        private void btnFEPathBrowse_Click(object sender, RoutedEventArgs e)
        {
            WForms.OpenFileDialog dlg = new WForms.OpenFileDialog();
            dlg.InitialDirectory = Globals.ExeDir;
            dlg.Filter = "EXE Files (*.exe)|*.exe";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == WForms.DialogResult.OK)
            {
                this.txtFEPath.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// The chosen folder is accepted only if Utils.IsFolderWriteAccessible succeeds; otherwise
        /// its message is shown and the text box keeps its old value.
        /// </summary>
        private void btnDefScanDataFolderBrowse_Click(object sender, RoutedEventArgs e)
        {
            WForms.FolderBrowserDialog baseDataFolderDialog = new WForms.FolderBrowserDialog();
            baseDataFolderDialog.SelectedPath = txtDefScanDataFolder.Text;
            if (baseDataFolderDialog.ShowDialog() == WForms.DialogResult.OK)
            {
                string exMsg = string.Empty;
                if (!Utils.IsFolderWriteAccessible(baseDataFolderDialog.SelectedPath, out exMsg))
                {
                    MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbFolderWriteAccessErr_Msg"),
                        baseDataFolderDialog.SelectedPath, exMsg),
                        LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                txtDefScanDataFolder.Text = baseDataFolderDialog.SelectedPath;
            }

        }

        /// <summary>
        /// Validates the inputs, then writes each general setting and saves the config. The checks
        /// run in order, and any failure returns before anything is written: a non-empty data
        /// folder must be writable, the FE path must name an existing file when Run FE is Yes, and
        /// on a connected Dx instrument the user must confirm a user guide name that lacks the Dx
        /// key. An empty folder text skips the write check and is stored as it is.
        /// </summary>
        private void btnSaveGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            if (m_bConfigItemsFound)
            {
                string exMsg = string.Empty;
                if (this.txtDefScanDataFolder.Text != null && this.txtDefScanDataFolder.Text != string.Empty &&
                    !Utils.IsFolderWriteAccessible(this.txtDefScanDataFolder.Text, out exMsg))
                {
                    MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbFolderWriteAccessErr_Msg"),
                        this.txtDefScanDataFolder.Text, exMsg),
                        LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (this.IsRunFE)
                {
                    if (string.IsNullOrEmpty(txtFEPath.Text) || !File.Exists(txtFEPath.Text))
                    {
                        MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbSettingFENotFoundErr_Msg"),
                            LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Only applies when an instrument is connected and reports a Dx model; answering
                // No cancels the whole save.
                if (ScannerMgr.Connected && ScannerMgr.Instrument.IsDxModel &&
                    !cbUserGuideFiles.SelectionBoxItem.ToString().Contains(Globals.DxScannerModelKey))
                {
                    if (MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbPreferredUserGuideNotMatchDxPrompt_Msg"),
                        LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        return;
                    }

                }

                //
                // save the settings
                //
                int configItemKey = (int)ApplicationSettings.DefaultScanDataFolder;
                ScannerMgr.AppConfig.SetString(configItemKey, txtDefScanDataFolder.Text);
                // Also updates the running Globals value, so the new folder takes effect without
                // reloading the config.
                Globals.DefaultDataDir = txtDefScanDataFolder.Text;

                configItemKey = (int)ApplicationSettings.FEPath;
                ScannerMgr.AppConfig.SetString(configItemKey, txtFEPath.Text);

                configItemKey = (int)ApplicationSettings.StartFE;
                ScannerMgr.AppConfig.SetString(configItemKey, cbRunFE.SelectionBoxItem.ToString());

                configItemKey = (int)ApplicationSettings.AutoLaserTimeout;
                // The spinner value is stored as entered, while the copy in
                // ScannerMgr.m_LaserOffTimeout is multiplied by 60, so 15 is stored as 15 and
                // becomes 900. The int cast drops any fraction of the decimal value.
                ScannerMgr.AppConfig.SetInt(configItemKey, (int)((WForms.NumericUpDown)this.AutoControlHost.Child).Value);
                ScannerMgr.m_LaserOffTimeout = ((int)((WForms.NumericUpDown)this.AutoControlHost.Child).Value) * 60;

                configItemKey = (int)ApplicationSettings.UserGuideFile;
                ScannerMgr.AppConfig.SetString(configItemKey, cbUserGuideFiles.SelectionBoxItem.ToString());

                // Runs once, after every check has passed and every value above has been set.
                ScannerMgr.SaveAppConfig();
            }
            else
            {
                // Reached when the constructor failed to read the config, so a partial set of
                // values is never saved.
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbSettingSaveItemMissingErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds the picked guide's name without its extension, so "G1.pdf" becomes "G1", unless
        /// that name is already listed, and then selects it. Only the name is kept, not the folder
        /// it came from.
        /// </summary>
        private void btnUserGuideFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            WForms.OpenFileDialog dlg = new WForms.OpenFileDialog();
            dlg.InitialDirectory = Globals.ExeDir;
            dlg.Filter = "User Guide Files (G*.pdf)|G*.pdf";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == WForms.DialogResult.OK)
            {
                string strFilenameWOExt = Path.GetFileNameWithoutExtension(dlg.FileName);
                if (!cbUserGuideFiles.Items.Contains(strFilenameWOExt))
                {
                    cbUserGuideFiles.Items.Add(strFilenameWOExt);
                }
                cbUserGuideFiles.SelectedItem = strFilenameWOExt;
            }
        }

        /// <summary>
        /// Lists the PDFs at the top level of Globals.HelpDocDir whose names contain the standard
        /// model key followed by "-9", then those with the Dx key; for a key K the pattern is
        /// "*K-9*.pdf". Names are added without their extension, standard ones first. A failure,
        /// such as a missing folder, shows a warning and leaves the list as filled so far.
        /// </summary>
        private void LoadUserGuideFileNames()
        {
            try
            {
                string strStdUGFilePattern = string.Format("*{0}-9*.pdf", Globals.StdScannerModelKey);
                string strDxUGFilePattern = string.Format("*{0}-9*.pdf", Globals.DxScannerModelKey);

                var stdUGFilesFound = Directory.GetFiles(Globals.HelpDocDir, strStdUGFilePattern, SearchOption.TopDirectoryOnly);
                var dxUGFilesFound = Directory.GetFiles(Globals.HelpDocDir, strDxUGFilePattern, SearchOption.TopDirectoryOnly);

                string strFilenameWOExt;
                foreach (string stdUGFilePath in stdUGFilesFound)
                {
                    strFilenameWOExt = Path.GetFileNameWithoutExtension(stdUGFilePath);
                    cbUserGuideFiles.Items.Add(strFilenameWOExt);
                }
                foreach (string dxUGFilePath in dxUGFilesFound)
                {
                    strFilenameWOExt = Path.GetFileNameWithoutExtension(dxUGFilePath);
                    cbUserGuideFiles.Items.Add(strFilenameWOExt);
                }
            } catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show(this, string.Format(LocalizedUILibMsgResources.GetString("mbUserGuideFilesLoadingErr_Msg"), ex.Message),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCloseGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Recomputes IsRunFE from the new selection and enables the FE path box and browse button
        /// only when the config loaded and the choice is "Yes".
        /// </summary>
        private void cbRunFE_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.IsRunFE = cbRunFE.SelectedItem.ToString() == "Yes";
            this.txtFEPath.IsEnabled = m_bConfigItemsFound && this.IsRunFE;
            this.btnBrowse.IsEnabled = m_bConfigItemsFound && this.IsRunFE;
        }
    }

    /// <summary>
    /// Row-level rule for the design ID grid; it needs dataGrid to be set, which the dialog's
    /// constructor does, before any duplicate check can run.
    /// </summary>
    public class RowDataInfoValidationRule : ValidationRule
    {

        public System.Windows.Controls.DataGrid dataGrid { get; set; }


        /// <summary>
        /// The value is the row's BindingGroup. Every non-empty IDataErrorInfo.Error from its items
        /// is joined with ", ", for example "E1, E2". The duplicate design ID check runs only while
        /// no error has been collected, and a duplicate fails at once with its own message.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            BindingGroup bg = (BindingGroup)value;

            StringBuilder result = null;
            //
            // Collect the errors of each item, if any.
            //
            foreach (var column in bg.Items)  
            {
                IDataErrorInfo barcode = column as IDataErrorInfo;

                if (barcode != null && !string.IsNullOrEmpty(barcode.Error))
                {
                    if (result == null)
                    {
                        result = new StringBuilder();
                    }
                    result.Append((result.Length == 0 ? "" : ", ") + barcode.Error);
                }

                //Check If Property Is Already Present in the Table/DataGrid
                if(result == null && CheckIfBarcodeAlreadyPresent((BarcodeInfo)barcode))
                {
                    return new ValidationResult(false, "Design ID is already present in the table");
                }
            }

            if (result != null)
            {
                return new ValidationResult(false, result.ToString());
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }

        /// <summary>
        /// Compares bc's InputBarcode, case-sensitively, with each grid item except the last one in
        /// Items and except bc itself by reference, so a row never matches its own entry. Example:
        /// with items [A, B, A', extra], where A' has the same ID as A, checking A' matches item 0
        /// and returns true.
        /// </summary>
        public bool CheckIfBarcodeAlreadyPresent(BarcodeInfo bc )
        {
            bool alreadyPresent = false;

            for(int i=0; i <dataGrid.Items.Count -1 ;i++)
            {
                if (bc.InputBarcode.Equals(((BarcodeInfo)dataGrid.Items[i]).InputBarcode) && (object)bc != dataGrid.Items[i])
                {
                    alreadyPresent = true;
                    break;
                }
            }

            return alreadyPresent;
        }

    }


}
