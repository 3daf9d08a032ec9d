using System;
using System.ComponentModel;
using System.Windows;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// The script window: a script typed in the upper box is compiled by the script engine (a
    /// plain body becomes the Run method of a script with the instrument fields; "//standard",
    /// "//advanced" and "//list" scripts as the engine takes them) and run on its own thread. The
    /// compile errors and the output of the script go to the lower box.
    /// </summary>
    public partial class ScriptWin : Window
    {
        private readonly ScriptRunner m_Runner;

        public ScriptWin(ScannerMgrClass scannerMgr)
        {
            InitializeComponent();
            m_Runner = new ScriptRunner(this, scannerMgr);
        }

        private bool CompileScript()
        {
            txScriptOutMsg.Clear();
            try
            {
                return m_Runner.CompileText(txScript.Text);
            }
            catch (Exception ex)
            {
                txScriptOutMsg.AppendText(string.Format("Script compile failed: {0}\r\n", ex.Message));
                return false;
            }
        }

        private void SetRunning(bool running)
        {
            btCompile.IsEnabled = !running;
            btRun.IsEnabled = !running;
            btStop.IsEnabled = running;
        }

        private void OnCompile_Click(object sender, RoutedEventArgs e)
        {
            if (CompileScript())
            {
                txScriptOutMsg.AppendText("Script compiled.\r\n");
            }
        }

        private void OnRun_Click(object sender, RoutedEventArgs e)
        {
            if (CompileScript())
            {
                SetRunning(true);
                m_Runner.Run();
            }
        }

        /// <summary>
        /// Asks the script to stop (it polls Env.StopRequested).
        /// </summary>
        private void OnStop_Click(object sender, RoutedEventArgs e)
        {
            m_Runner.Stop(false);
        }

        /// <summary>
        /// A script still running when the window closes is aborted.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            m_Runner.Stop(true);
        }

        /// <summary>
        /// The script engine of the window, with the output and the input dialogs of
        /// ExtendedUICtrlBase; the output goes to the window.
        /// </summary>
        private class ScriptRunner : ExtendedUICtrlBase
        {
            private readonly ScriptWin m_Wnd;

            public ScriptRunner(ScriptWin wnd, ScannerMgrClass scannerMgr)
                : base(scannerMgr)
            {
                m_Wnd = wnd;
            }

            public override void DoWriteScriptOutMsg(string str)
            {
                if (m_Wnd == null)
                {
                    base.DoWriteScriptOutMsg(str);
                    return;
                }
                m_Wnd.txScriptOutMsg.AppendText(str);
                m_Wnd.txScriptOutMsg.ScrollToEnd();
            }

            public override void DoClearScriptOutMsg()
            {
                m_Wnd.txScriptOutMsg.Clear();
            }

            public override void OnScriptRunFinished()
            {
                m_Wnd.SetRunning(false);
                DoScriptOutputDump(m_Wnd.txScriptOutMsg.Text);
            }

            /// <summary>
            /// True when the script compiled; the errors are written to the output otherwise.
            /// </summary>
            public bool CompileText(string scriptText)
            {
                CompileScript(scriptText, true);
                return !m_ScriptEngine.CompileResults.Errors.HasErrors;
            }

            public void Run()
            {
                m_ScriptEngine.Run();
            }

            public void Stop(bool abort)
            {
                if (abort)
                {
                    m_ScriptEngine.StopRun();
                }
                else
                {
                    m_ScriptEngine.StopTask();
                }
            }
        }
    }
}
