/*
 * Runs a wizard page for barcode reader alignment on the instrument's cassette. Button handlers
 * start cassette moves and barcode reads as named workflow tasks through RunWfTask, while the
 * test-mode buttons call the cassette directly on the UI thread. The move and home delegates hold
 * the cassette lock for the whole operation and release it in finally. After a barcode read, the
 * exit callback hands control back to the dispatcher, which fills the barcode list from the
 * cassette's per-slot values. The selected page drives the button state, and Cancel and Finish
 * jump to the report and info pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for BarcodeReaderCtrl.xaml
    /// </summary>
    public partial class BarcodeReaderCtrl : CalibWizardBase, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Cassette taken from the scanner manager's instrument; every move, lock, test-mode toggle
        /// and barcode lookup in this page goes through it.
        /// </summary>
        private CassetteClass m_cas;
        /// <summary>
        /// Filled with the slot 23 position each time step 1 is selected.
        /// </summary>
        private double m_calibPosition;
        /// <summary>
        /// Written on the UI thread just before the move task starts and read later by
        /// DoCassettePosition inside the workflow, so it must be set before RunWfTask is called.
        /// </summary>
        private double m_currentMovePosition;

        public BarcodeReaderCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a scanner manager whose Instrument.Cassette is available, because m_cas is bound
        /// here once and never reassigned.
        /// </summary>
        public BarcodeReaderCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            InitializeComponent();

            // This must follow InitializeComponent, since the XAML-named wizard control exists
            // only after it runs.
            WizardCtrl = wizard;
            m_cas = scannerMgr.Instrument.Cassette;

            // Initialize paramters
            EnablePageButtons(InfoPage, true);
            InitializeParameters();

         }

        #region Private Methods
        private void InitializeParameters()
        {
        }

        /// <summary>
        /// Enables the navigation buttons of whichever page has just become selected.
        /// </summary>
        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel does not close the wizard; it routes to the report page, which shows the canceled
        /// message.
        /// </summary>
        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(ReportPage);
        }

        /// <summary>
        /// Finish returns to the info page, so the wizard can be run again from the start.
        /// </summary>
        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ResetWizard()
        {
        }
        /// <summary>
        /// The wording comes from the inherited IsCanceled flag, for example "Barcode reader
        /// alignment canceled." after a cancel.
        /// </summary>
        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
                // Report the test result
                txReportMsg.Text = String.Format( "Barcode reader alignment {0}.",
                    (IsCanceled) ? "canceled" : "completed" );
        }

        #endregion Private Methods

        #region Event Handlers
        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
        }
        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            m_calibPosition = m_cas.SlotPosition(23);
        }

        private void btnCasHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The task name is the cassette's brief display name plus ".CassetteHome". This
                // catch only sees exceptions raised while the RunWfTask call itself runs.
                RunWfTask(m_cas.GetBriefDisplayName() + ".CassetteHome", new UITaskWorkflow.UITaskDelegate(DoCassHome));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Cassette home failed.\r\n\r\n" + ex.Message));
            }
        }

        private void btnCasPosition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captures the slot 23 target before the task starts, because the workflow
                // delegate reads the field rather than taking an argument.
                m_currentMovePosition = m_cas.SlotPosition(23);
                RunWfTask(m_cas.GetBriefDisplayName() + ".CassetteMove", new UITaskWorkflow.UITaskDelegate(DoCassettePosition));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Cassette move failed.\r\n\r\n" + ex.Message));
            }
        }

        private void Step2Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
           
            QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags newFlags = e.SelectionFlags;        
        }

        private void btnreaderOn_click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches the cassette's barcode test mode on directly, outside any workflow and
                // without taking the cassette lock.
                m_cas.SetBarcodeTestOnOff(true); 
            }
            catch (Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Turn barcode test mode on failed.\r\n\r\n" + ex.Message));
            }
        }

        private void btnreaderOff_click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_cas.SetBarcodeTestOnOff(false);  
            }
            catch (Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Turn barcode test mode off failed.\r\n\r\n" + ex.Message));            
            }
        }

        private void Step3Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags newFlags = e.SelectionFlags;

        }

        private void btnscanBarcodes_click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing first means a failed read leaves the list empty, since entries are
                // added only when the workflow succeeds.
                cbBarcodes.Items.Clear();
                // DoneReadBarcodes is registered as the exit callback, which is how the results
                // reach the list.
                RunWfTask("InstrumentActivity.ReadBarcodes",
                    new UITaskWorkflow.UITaskDelegate(DoReadBarcodesWF),
                    new UITaskWorkflow.WfExitCallbackEx(DoneReadBarcodes));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
            }
        }


        /// <summary>
        /// Returns WorkflowFailedToLockResources without touching the cassette if the lock cannot
        /// be taken. Otherwise it homes the cassette and holds the motor. Any exception is rethrown
        /// to the workflow, and the finally block releases the lock in both cases.
        /// </summary>
        protected WorkflowResult.ResultCodes DoCassHome()
        {
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            try
            {
                // Move cassette to the home sensor
                m_cas.Home();

                // Clear the error bit by holding the motor
                m_cas.Hold();
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rc;
        }

        /// <summary>
        /// Uses the same lock, try and finally pattern as DoCassHome, but moves the cassette to the
        /// position captured in m_currentMovePosition.
        /// </summary>
        protected WorkflowResult.ResultCodes DoCassettePosition()
        {
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            try
            {
                // Move cassette
                m_cas.Move(m_currentMovePosition);
            }
            catch
            {
                rc = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rc;
        }

        /// <summary>
        /// Any activity code other than Success becomes a ScannerException whose message carries
        /// the code name. The barcodes themselves are read back later through GetBarcodeAtSlot.
        /// </summary>
        protected WorkflowResult.ResultCodes DoReadBarcodesWF()
        {
            WorkflowResult.ResultCodes rc = WorkflowResult.ResultCodes.Success;
            ActivityResult.ResultCodes arc = ActivityResult.ResultCodes.Success;
            List<Int32> values = new List<Int32>();

            arc = ScannerMgr.Instrument.ReadBarcodes(values);            

            if (arc != ActivityResult.ResultCodes.Success)
            {
                throw new ScannerException("Reading Barcodes Failure: " + arc.ToString());
            }

            return rc;
        }



        private void DoneReadBarcodes(UITaskWorkflow wf)
        {
            // Queues OnBarcodeReadingFinished asynchronously on the application dispatcher, so
            // cbBarcodes is updated on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new OneWFArgDelegate(OnBarcodeReadingFinished), wf);
        }

        protected void OnBarcodeReadingFinished(UITaskWorkflow wf)
        {
            WorkflowResult.ResultCodes rc = wf.WfResult;

            if (rc == WorkflowResult.ResultCodes.Success)
            {
                // Slot indexes 0 through 23 are shown with 1-based labels, for example i = 0 gives
                // "1:" followed by the barcode at slot 0, and i = 23 gives "24:".
                for (int i = 0; i < 24; i++)
                {
                     int j = i + 1;
                     cbBarcodes.Items.Add(j.ToString() + ":" + m_cas.GetBarcodeAtSlot(i));
                }
            }
        }
        /// <summary>
        /// Matches the single UITaskWorkflow argument that BeginInvoke passes to
        /// OnBarcodeReadingFinished.
        /// </summary>
        private delegate void OneWFArgDelegate(UITaskWorkflow arg);

 
        #endregion Event Handlers

    }
}
