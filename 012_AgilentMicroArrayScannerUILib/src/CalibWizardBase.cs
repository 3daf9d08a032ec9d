using System;
using SysLocal = Agilent.MicroArrayScanner.SystemLib;
using SSLocal = Agilent.MicroArrayScanner.SubSysLib;
using Microsoft.Win32;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Wizard;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Shared base for calibration wizard pages. It wires the wizard events, sets page buttons by
    /// page name, logs begin, cancel and end, and offers to save changed configuration on finish.
    /// </summary>
    public class CalibWizardBase : ExtendedUICtrlBase
    {
        public string ErrorResult { get; set; }

        #region Wizard Property
        private Wizard m_WizardCtrl = null;
        public Wizard WizardCtrl
        {
            get { return m_WizardCtrl; }
            // Handlers are attached on each assignment and never detached, so setting the same
            // wizard twice makes every event fire twice.
            protected set
            {
                m_WizardCtrl = value;
                if (m_WizardCtrl != null)
                {
                    m_WizardCtrl.PreviewFinish += OnWizardPreviewFinish;
                    m_WizardCtrl.PreviewCancel += OnWizardPreviewCancel;
                    m_WizardCtrl.Cancel += OnWizardCancel;
                    m_WizardCtrl.Finish += OnWizardFinish;
                    m_WizardCtrl.SelectedPageChanged += OnWizardSelectedPageChanged;
                }
            }
        }

        public WizardPage CurrentPage
        {
            get { if (WizardCtrl == null) return null; return WizardCtrl.SelectedPage; }
        }

        public bool IsStarted
        {
            get
            {
                if (CurrentPage == null)
                    return false;
                // Any page other than the one named "InfoPage" counts as started, so the first
                // page must keep that name.
                return (CurrentPage.Name != "InfoPage");
            }
        }

        public bool IsCanceled
        {
            get;
            set;
        }
        #endregion

        protected SysLocal.ScannerWorkflow CurWfTask = null;

        public CalibWizardBase() { }
        public CalibWizardBase(SysLocal.ScannerMgrClass scannerMgr)
            : base(scannerMgr) { }

        public virtual void OnSelected()
        {}

        protected virtual void CalibWizardBase_Loaded()
        {
        }

        /// <summary>
        /// Buttons depend only on the page name: "InfoPage" shows only Start, "ReportPage" shows
        /// only Done, and every other page gets Back, Next and Cancel. The idle flag is not read
        /// here.
        /// </summary>
        protected virtual void EnablePageButtons(WizardPage page, bool idle)
        {
            if (page.Name == "InfoPage")
            {
                page.NextButtonVisible = true;
                if (WizardCtrl != null)
                    WizardCtrl.NextButtonText = "_Start";
                page.BackButtonVisible = false;
                page.CancelButtonVisible = false;
                page.FinishButtonVisible = false;
            }
            else if (page.Name == "ReportPage")
            {
                page.FinishButtonVisible = true;
                if (WizardCtrl != null)
                    WizardCtrl.FinishButtonText = "_Done";
                page.BackButtonVisible = false;
                page.NextButtonVisible = false;
                page.CancelButtonVisible = false;
            }
            else
            {
                page.FinishButtonVisible = false;
                page.BackButtonVisible = true;
                page.NextButtonVisible = true;
                if (WizardCtrl != null)
                    WizardCtrl.NextButtonText = "_Next";
                page.CancelButtonVisible = true;
            }
        }

        #region Wizard Event
        protected virtual bool IsFlashModified() { return false; }
        protected virtual void UpdateFlashFile() { }

        /// <summary>
        /// Runs before the wizard finishes. A save failure is shown and logged but does not stop
        /// the finish, so the wizard still closes with nothing saved.
        /// </summary>
        protected void OnWizardPreviewFinish(object sender, EventArgs e)
        {
            // A cancel sets IsCanceled first, so a canceled run never offers to save.
            if (!IsCanceled && IsFlashModified())
            {
                if( MessageBox.Show("Some of the configuration items have been modified.\r\n\r\n"
                    +"Do you want to save to flash?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        UpdateFlashFile();
                    }
                    catch (Exception exc)
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Save to flash failed.\r\n\r\n{0}", exc.Message));
                        Logger.Instance.LogException(exc.Message);
                    }
                }
            }
        }

        protected void OnWizardPreviewCancel(object sender, EventArgs e)
        {
            // Cleared again only when the user leaves the info page, so a cancel holds until the
            // next start.
            IsCanceled = true;
        }

        [ScannerMethod(LogMsgBuilder = true)]
        public static void CalibWizardBaseBuildLogMsgs()
        {
            LogMsg.LogScope s = LogMsg.LogScope.UI;
            LogMsg.LogLevel l = LogMsg.LogLevel.INFO;
            LogMsgs.Add(new LogMsg(l, s, (int)LogReader.ClientMessageCodes.UI_WIZARD_BEGIN, "Begin CalibWizard '{0}'."));
            LogMsgs.Add(new LogMsg(l, s, (int)LogReader.ClientMessageCodes.UI_WIZARD_CANCEL, "CalibWizard '{0}' canceled."));
            LogMsgs.Add(new LogMsg(l, s, (int)LogReader.ClientMessageCodes.UI_WIZARD_END, "End CalibWizard '{0}'."));
        }

        protected void OnWizardSelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            try
            {
                // OldSelectedPage is only read when there is an old page.
                if (e.OldSelectedPage != null)
                {
                    // Compares Title, not Name as the button and IsStarted code do, so the begin
                    // entry is logged only if the info page's title is also "InfoPage".
                    if (e.OldSelectedPage.Title == "InfoPage")
                    {
                        IsCanceled = false;
                        // Leaving the info page marks the start of a run: the cancel flag is reset
                        // and the begin entry logged with the concrete class name.
                        Logger.Instance.Log((int)LogReader.ClientMessageCodes.UI_WIZARD_BEGIN, this.GetType().Name);
                    }
                }
            }
            catch (Exception) { }
        }

        protected void OnWizardCancel(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Instance.Log((int)LogReader.ClientMessageCodes.UI_WIZARD_CANCEL, this.GetType().Name);
            }
            catch (Exception) { }
        }

        protected void OnWizardFinish(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Instance.Log((int)LogReader.ClientMessageCodes.UI_WIZARD_END, this.GetType().Name);
            }
            catch (Exception) { }
        }
        #endregion
    }
}
