/*
 * Runs the hardware test scripts of the diagnostic mode as a chain of callbacks rather than a
 * loop. StartRun queues the groups, StartGroupRun queues a group's tests and RunTest starts one
 * script. When the script engine reports a finished script, control passes through
 * OnTestRunFinished to the next test, then OnTestGroupRunFinished to the next group, and finally
 * OnTestSetRunFinished. A stop event, polled between steps, ends the chain early but still closes
 * the current group summary and writes the session summary. The test sets are read from the folder
 * tree under the scripts root and reach the tree view through the combo box selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// The HW Test tab of the diagnostic mode: the test sets under the scripts folder (set folder,
    /// group folders, one test script per .cs file) as a tree. Start runs the selected test, the
    /// selected group, or the whole set when nothing is selected, one test after the other through
    /// the script engine, and writes a summary per group and for the session.
    /// </summary>
    public partial class DiagHWTestCtrl : ExtendedUICtrlBase
    {
        /// <summary>
        /// Maps each test set folder name to its groups; the selected list becomes the tree view's
        /// ItemsSource.
        /// </summary>
        private readonly Dictionary<string, List<TestScriptViewModel>> m_TestSets = new Dictionary<string, List<TestScriptViewModel>>();
        private readonly Queue<TestScriptViewModel> m_GroupsQueue = new Queue<TestScriptViewModel>();
        private readonly Queue<TestScriptViewModel> m_TestsQueue = new Queue<TestScriptViewModel>();
        /// <summary>
        /// Manual reset: once a Stop click or a failed start sets it, every later WaitOne(0) check
        /// sees it until StartRun resets it.
        /// </summary>
        private readonly ManualResetEvent m_StopRunRequestEvt = new ManualResetEvent(false);
        /// <summary>
        /// Progress counters: the total is fixed by StartRun, and the done count rises once per
        /// finished test.
        /// </summary>
        private uint m_TotalTests;
        private uint m_NumTestsDone;
        private string m_LastResultsPath = string.Empty;

        public TestScriptViewModel CurrentTestGroup { get; protected set; }
        public TestScriptViewModel CurrentTest { get; protected set; }
        public bool IsTestingIdle { get; protected set; }

        public DiagHWTestCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            IsTestingIdle = true;
            InitializeComponent();
        }

        public override void DoWriteScriptOutMsg(string str)
        {
            txScriptOutMsg.AppendText(str);
            txScriptOutMsg.ScrollToEnd();
        }

        public override void DoClearScriptOutMsg()
        {
            txScriptOutMsg.Clear();
        }

        public override void OnScriptRunFinished()
        {
            // The engine calls this when a script ends; it advances the run chain and then dumps
            // the output box text.
            OnTestRunFinished();
            DoScriptOutputDump(txScriptOutMsg.Text);
        }

        /// <summary>
        /// A running script is stopped; closing is never refused.
        /// </summary>
        public override bool CanClose()
        {
            if (m_ScriptEngine.IsThreadAlive())
            {
                m_ScriptEngine.StopRun();
            }
            return true;
        }

        /// <summary>
        /// Each sub-folder of the scripts root is a test set, each of its sub-folders a group of
        /// the .cs scripts directly in it.
        /// </summary>
        protected void LoadTestSets()
        {
            m_TestSets.Clear();
            cbTestSets.Items.Clear();
            // With no scripts root the control has no sets, and UserControl_Loaded tries again on
            // the next load.
            if (ScriptFilesRootPath == string.Empty)
            {
                return;
            }
            try
            {
                foreach (string testSetDir in Directory.GetDirectories(ScriptFilesRootPath))
                {
                    List<TestScriptViewModel> testSet = new List<TestScriptViewModel>();
                    foreach (string testGroupDir in Directory.GetDirectories(testSetDir))
                    {
                        TestScriptViewModel testGroup = new TestScriptViewModel(testGroupDir, true);
                        foreach (string testFile in Directory.GetFiles(testGroupDir))
                        {
                            // ToLower makes the match case-insensitive, so .CS files count too;
                            // files lying directly in a set folder are not read.
                            if (Path.GetExtension(testFile).ToLower() == ".cs")
                            {
                                testGroup.Children.Add(new TestScriptViewModel(testFile, false));
                            }
                        }
                        testGroup.Initialize();
                        testSet.Add(testGroup);
                    }
                    m_TestSets.Add(Path.GetFileName(testSetDir), testSet);
                    cbTestSets.Items.Add(Path.GetFileName(testSetDir));
                }
            }
            catch (Exception err)
            {
                // An exception keeps the sets added before it, so a partial list can still be
                // shown.
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Load test script set failed: {0}", err.Message));
            }
            if (cbTestSets.Items.Count > 0)
            {
                // Selecting the first set fires cbTestSets_SelectionChanged, which fills the tree.
                cbTestSets.SelectedIndex = 0;
            }
        }

        private void StartRun()
        {
            m_GroupsQueue.Clear();
            m_TotalTests = 0;
            m_NumTestsDone = 0;
            m_StopRunRequestEvt.Reset();
            txScriptOutMsg.Clear();

            TestScriptViewModel selected = tvTests.SelectedItem as TestScriptViewModel;
            // Example: with a test selected, its parent group is queued alone and the total is 1.
            // With a group selected, only that group is queued. With nothing selected, every group
            // is queued and the total is the sum of their children.
            if (selected != null && !selected.IsTestGroup)
            {
                // One test: run it as the only test of its group.
                m_GroupsQueue.Enqueue(selected.Parent);
                m_TotalTests = 1;
            }
            else
            {
                foreach (TestScriptViewModel group in (List<TestScriptViewModel>)tvTests.ItemsSource)
                {
                    if (selected == null || group == selected)
                    {
                        m_GroupsQueue.Enqueue(group);
                        m_TotalTests += (uint)group.Children.Count;
                    }
                }
            }
            // When there is nothing to run, for instance a selected group with no scripts, this
            // returns before leaving the idle state, so Start stays available.
            if (m_TotalTests == 0)
            {
                return;
            }

            IsTestingIdle = false;
            btRun.Content = "Stop";
            DoWriteScriptOutMsg(string.Format("###\r\n### Begin session: Test set '{0}' @ {1}\r\n###\r\n\r\n", cbTestSets.SelectedItem, DateTime.Now));
            try
            {
                HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "HW Test", cbTestSets.SelectedItem.ToString());
                CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
                // The selected single test goes only to the first group; later groups get null and
                // run all their tests, which only happens when no single test was chosen.
                StartGroupRun(m_GroupsQueue.Dequeue(), (selected != null && !selected.IsTestGroup) ? selected : null);
            }
            catch (Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to run test set: {0}", err.Message));
                OnTestSetRunFinished();
            }
        }

        private void StartGroupRun(TestScriptViewModel group, TestScriptViewModel onlyTest)
        {
            CurrentTestGroup = group;
            HWTestSupport.SerialNumber = m_ScriptEngine.Instr.SerialNumber;
            HWTestSupport.Make = m_ScriptEngine.Instr.Make;
            HWTestSupport.Model = m_ScriptEngine.Instr.Model;
            HWTestSupport.SetupSummary(group.Name, string.Format("{0} Test Summary", group.Name), m_ScriptEngine.Env.TestLevel);
            DoWriteScriptOutMsg(string.Format("##\r\n## Begin test group: {0} @ {1}\r\n##\r\n\r\n", group.Name, DateTime.Now));

            m_TestsQueue.Clear();
            foreach (TestScriptViewModel test in group.Children)
            {
                if (onlyTest == null || test == onlyTest)
                {
                    m_TestsQueue.Enqueue(test);
                }
            }
            // An empty group ends at once, so its summary is still set up and closed.
            if (m_TestsQueue.Count > 0)
            {
                RunTest(m_TestsQueue.Dequeue());
            }
            else
            {
                OnTestGroupRunFinished();
            }
        }

        private void RunTest(TestScriptViewModel test)
        {
            CurrentTest = test;
            DoWriteScriptOutMsg(string.Format("#\r\n# Begin test: {0} @ {1}\r\n#\r\n\r\n", test.Name, DateTime.Now));
            bool startOK = false;
            try
            {
                startOK = StartRunScript(test.ScriptPath, IsUseDefaultScript);
            }
            catch (Exception)
            {
                // The reason is already in the output.
            }
            if (!startOK)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Start test failed.\r\n\r\nTest group = '{0}'\r\nTest script = '{1}'\r\n\r\nPlease check for compilation errors.",
                                                                   CurrentTestGroup.Name, test.Name));
                // Setting the stop event means no further test or group starts, but the group end
                // and the session summary are still written.
                m_StopRunRequestEvt.Set();
                OnTestRunFinished();
            }
        }

        private void OnTestRunFinished()
        {
            DoWriteScriptOutMsg(string.Format("\r\n#\r\n# End test: {0} @ {1}\r\n#\r\n\r\n", CurrentTest.Name, DateTime.Now));
            m_NumTestsDone++;
            // Example: 3 of 8 tests done gives 37.5, and Min caps the bar at 100. The total cannot
            // be zero here, because StartRun returns before running in that case.
            pgbProgress.Value = Math.Min(100.0, 100.0 * m_NumTestsDone / m_TotalTests);
            // WaitOne(0) only polls the stop event and never blocks the UI thread.
            if (!m_StopRunRequestEvt.WaitOne(0) && m_TestsQueue.Count > 0)
            {
                RunTest(m_TestsQueue.Dequeue());
                return;
            }
            OnTestGroupRunFinished();
        }

        private void OnTestGroupRunFinished()
        {
            DoWriteScriptOutMsg(string.Format("##\r\n## End test group: {0} @ {1}\r\n##\r\n\r\n", CurrentTestGroup.Name, DateTime.Now));
            // Closes the summary that StartGroupRun set up for this group, before the next group
            // sets up its own.
            HWTestLibSupport.CloseSummary();
            if (!m_StopRunRequestEvt.WaitOne(0) && m_GroupsQueue.Count > 0)
            {
                StartGroupRun(m_GroupsQueue.Dequeue(), null);
                return;
            }
            OnTestSetRunFinished();
        }

        private void OnTestSetRunFinished()
        {
            try
            {
                // The returned path is kept for the Show Last Result button.
                m_LastResultsPath = HWTestSupport.GenerateSessionSummary();
                DoWriteScriptOutMsg(string.Format("###\r\n### End session @ {0}\r\n### Summary file: {1}\r\n###\r\n", DateTime.Now, m_LastResultsPath));
            }
            catch (Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to write the test results: {0}", err.Message));
            }
            IsTestingIdle = true;
            // Re-enables the button that a Stop click disabled.
            btRun.IsEnabled = true;
            btRun.Content = "Start";
        }

        private void OnStartStop_Click(object sender, RoutedEventArgs e)
        {
            if (IsTestingIdle)
            {
                if (tvTests.ItemsSource != null)
                {
                    StartRun();
                }
            }
            else
            {
                // Stopping does not cut the chain directly. The engine is asked to stop its task,
                // and once the current test finishes, the set event keeps the next test and group
                // from starting.
                DoWriteScriptOutMsg("\r\n### The test run will stop when the current test completes...\r\n\r\n");
                m_StopRunRequestEvt.Set();
                btRun.IsEnabled = false;
                m_ScriptEngine.StopTask();
            }
        }

        private void OnShowLastResult_Click(object sender, RoutedEventArgs e)
        {
            if (m_LastResultsPath != string.Empty)
            {
                // Runs only after a session summary has been written in this control.
                Process.Start(m_LastResultsPath);
            }
        }

        private void cbTestSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // StartRun later casts this ItemsSource back to the group list type.
            tvTests.ItemsSource = (cbTestSets.SelectedItem != null) ? m_TestSets[(string)cbTestSets.SelectedItem] : null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Test sets are read once; later loads reuse them unless none were found.
            if (cbTestSets.Items.Count == 0)
            {
                LoadTestSets();
            }
        }
    }
}
