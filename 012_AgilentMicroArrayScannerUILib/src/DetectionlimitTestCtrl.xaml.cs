/*
 * Hosts a wizard for the detection-limit scan checkout as a WPF control built on the calibration
 * wizard base, which receives the scanner manager. The constructor loads the XAML, hands the
 * wizard element to the base through WizardCtrl and enables the info page's buttons. Each later
 * page change enables the buttons of the newly selected page. Cancel jumps to the report page,
 * which shows a canceled or completed message based on IsCanceled, and finish returns to the info
 * page so the flow can start again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UILib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class DetectionlimitTestCtrl: CalibWizardBase, INotifyPropertyChanged 
    {
        public DetectionlimitTestCtrl(ScannerMgrClass scannerMgr): base(scannerMgr)
        {
            // InitializeComponent must run first, because the named XAML elements wizard and
            // InfoPage used on the next lines do not exist before it.
            this.InitializeComponent(); 

            // The base class is given the wizard before any page buttons are enabled, starting
            // with the info page that opens the flow.
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage,true);
        }

        #region EventCallBacks

        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Runs on every page the wizard moves to, so each page gets its buttons enabled when
            // it becomes selected.
            EnablePageButtons(e.NewSelectedPage, true);
        }

        private void InfoPage_Initialized(object sender, System.EventArgs e)
        {
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {

        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// wizard cancelled callback. Switches to the report page.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancelling does not close the control; it routes to the report page, where
            // ReportPage_Selected reads IsCanceled to word the message.
            wizard.GoToPage(ReportPage);
        }

        /// <summary>
        /// wizard finished callback. Switches back to the info page.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            // Finishing restarts at the info page instead of closing, so the wizard can be run
            // again.
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ResetWizard()
        {
        }
  
        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step2Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            var selectionFlags = e.SelectionFlags;
        }
  
        private void Step3Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            var selectionFlags = e.SelectionFlags;
        }
      
        private void Step4Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        { 
            var selectionFlags = e.SelectionFlags;
         }
       
        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        { 
            // With IsCanceled true this reads "Detectionlimit scan checkout canceled."; otherwise
            // it reads "Detectionlimit scan checkout completed."
            txReportMsg.Text = string.Format("Detectionlimit scan checkout {0}.", IsCanceled ? "canceled" : "completed");
        }
        #endregion EventCallbacks

         private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
           
        }
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
