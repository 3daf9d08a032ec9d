using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// The frame of the main window: it hosts the operation screen (normal mode) or the
    /// diagnostic screen, hands the three log viewers and the status view to the screen it shows,
    /// and passes the main window's requests on to it. The switch to the diagnostic mode is one
    /// way; the frame takes the size of the screen it hosts.
    /// </summary>
    public partial class UIModeFrameCtrl : UserControl
    {
        private readonly ScannerMgrClass m_ScannerMgr;
        private readonly LogViewerCtrl m_ScanLogViewer;
        private readonly LogViewerCtrl m_UserLogViewer;
        private readonly LogViewerCtrl m_SysLogViewer;
        private readonly FullStatus m_FullStatusViewer;

        public UIModeFrameCtrl(ScannerMgrClass scannerMgr, LogViewerCtrl scanLogViewer, LogViewerCtrl userLogViewer, LogViewerCtrl sysLogViewer, FullStatus fullStatusUI, bool isDiagMode)
        {
            m_ScannerMgr = scannerMgr;
            m_ScanLogViewer = scanLogViewer;
            m_UserLogViewer = userLogViewer;
            m_SysLogViewer = sysLogViewer;
            m_FullStatusViewer = fullStatusUI;

            InitializeComponent();

            if (isDiagMode)
            {
                SwitchToDiagMode();
            }
            else
            {
                OperationUI = new OperationUICtrl(m_ScannerMgr, m_ScanLogViewer, m_UserLogViewer);
                HostModeUI(OperationUI);
            }
        }

        public OperationUICtrl OperationUI
        {
            get;
            private set;
        }

        public DiagnosticUIFrameCtrl DiagnosticUI
        {
            get;
            private set;
        }

        private void HostModeUI(FrameworkElement modeUI)
        {
            ModeFrameGrid.Children.Clear();
            Height = modeUI.Height;
            Width = modeUI.Width;
            ModeFrameGrid.Children.Add(modeUI);
        }

        /// <summary>
        /// Replaces the operation screen by the diagnostic screen (once).
        /// </summary>
        public void SwitchToDiagMode()
        {
            if (DiagnosticUI != null)
            {
                return;
            }
            if (OperationUI != null)
            {
                // The log viewers can have one parent only.
                OperationUI.ReleaseLogViewers();
            }
            DiagnosticUI = new DiagnosticUIFrameCtrl(m_ScannerMgr, m_ScanLogViewer, m_UserLogViewer, m_SysLogViewer, m_FullStatusViewer);
            HostModeUI(DiagnosticUI);
        }

        public bool CanClose()
        {
            if (DiagnosticUI != null)
            {
                return DiagnosticUI.CanClose();
            }
            return OperationUI.CanClose();
        }

        public void OpenScriptWindow()
        {
            if (DiagnosticUI != null)
            {
                DiagnosticUI.LaunchScriptWindow();
            }
            else
            {
                new ScriptWin(m_ScannerMgr).Show();
            }
        }

        public void OpenPreferencesWindow()
        {
            if (DiagnosticUI != null)
            {
                DiagnosticUI.LaunchPreferencesWindow();
            }
            else
            {
                new PreferencesWin().Show();
            }
        }
    }
}
