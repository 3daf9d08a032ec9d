using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;

using System.Windows.Forms;


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Dialog to export ScanProtocolClasses or ScanRegionClasses to .exp files.
    /// </summary>
    public partial class ScanConfigDataExportDialog : Window
    {
        /// <summary>
        /// This stays null until Export is pressed with at least one item selected, and is set back
        /// to null when the dialog is closed.
        /// </summary>
        private List<string> m_SelectedNames;
        private bool m_bIsProtocols;
        ScannerMgrClass ScannerMgr;
        
        /// <summary>
        /// boolean to denote whether dialog is exporting protocols or regions
        /// true for protocols, false for regions.
        /// </summary>
        public bool IsProtocols
        {
            get { return m_bIsProtocols; }
            set { m_bIsProtocols = value; }
        }

        /// <summary>
        /// Get the names of the items to be serialized
        /// </summary>
        public List<string> SelectedItems
        {
            get { return m_SelectedNames; }
        }

        /// <summary>
        /// Pack the GUI with catalogue ScanRegionClass names or ScanProtocolClass names
        /// depending upon the isProtocols boolean.
        /// </summary>
        /// <param name="ScannerManager">Scanner manager holding the catalogues</param>
        /// <param name="bProtocols">true to export protocols, false to export regions</param>
        public ScanConfigDataExportDialog(ScannerMgrClass ScannerManager,bool bProtocols)
        {
            this.InitializeComponent();
            ScannerMgr = ScannerManager;
            m_bIsProtocols = bProtocols;

            string[] names = null;
            if (bProtocols)
            {
                this.Title = XamlLocalized.Resources.wndExportScanProtocol_Title;
                // Names are copied once when the dialog opens. Later catalogue changes do not
                // appear in the list.
                names = ScannerMgr.ScanProtocolMgr.ProtocolNames.ToArray();
            }
            else
            {
                this.Title = XamlLocalized.Resources.wndExportScanRegion_Title;
                names = ScannerMgr.ScanRegionMgr.RegionNames.ToArray();
            }
            for (int i = 0; i < names.Length; ++i)
            {
                NamesList.Items.Add(names[i]);
            }
        }

        /// <summary>
        /// Create ExportPkg and save output to a file.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, a message is shown and any earlier selection is kept
            // unchanged.
            if (NamesList.SelectedItems.Count == 0)
            {
                System.Windows.MessageBox.Show(LocalizedUILibMsgResources.GetString("mbNoItemSelectedErr_Msg"),
                    LocalizedUILibMsgResources.GetString("mbMsgBox_Title"));
                return;
            }

            // A new list is built on each press, so repeated exports do not accumulate names.
            m_SelectedNames = new List<string>();

            for (int i = 0; i < NamesList.SelectedItems.Count; ++i)
            {
                m_SelectedNames.Add((string)NamesList.SelectedItems[i]);
            }

            if (IsProtocols)
            {
                // The dialog stays open after exporting, so several exports can be made in one
                // session.
                ExportProtocols();
            }
            else
            {
                ExportRegions();
            }
        }

        /// <summary>
        /// Just close the dialog gracefully.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Callers that read SelectedItems after the dialog has closed always get null.
            m_SelectedNames = null;
            this.Close();
        }

        /// <summary>
        /// Add the selected protocols to an export package and serialize it.
        /// </summary>
        private void ExportProtocols()
        {
            ScanConfigDataExport spe = new ScanConfigDataExport();

            for (int i = 0; i < SelectedItems.Count; ++i)
            {
                // The name comes from the catalogue list shown when the dialog opened, and the
                // result is added to the package unchecked.
                ScanProtocolClass prot = ScannerMgr.ScanProtocolMgr.GetProtocol(SelectedItems[i]);
                spe.AddProtocol(prot);
            }
            Serialize(spe);
        }

        /// <summary>
        /// Add the selected regions to an export package and serialize it.
        /// </summary>
        private void ExportRegions()
        {
            ScanConfigDataExport spe = new ScanConfigDataExport();

            for (int i = 0; i < SelectedItems.Count; ++i)
            {
                ScanRegionClass prot = ScannerMgr.ScanRegionMgr.GetRegion(SelectedItems[i]);
                spe.AddRegion(prot);
            }
            Serialize(spe);
        }

        /// <summary>
        /// Serialize ExportPkg.
        /// </summary>
        /// <param name="spe">Export package to save</param>
        public void Serialize(ScanConfigDataExport spe)
        {
            // put up a save file dialog
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Filter = "Exported Files (*.exp)|*.exp";
            
            // If the user cancels the save dialog, nothing is written.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                spe.Serialize(dlg.FileName);
            }
        }
	}
}
