/*
 * Runs a set of scanner self-test scripts group by group and shows their '#' result lines. When
 * the control loads, the built-in test sets are read from ScriptList.csv into HWTestSetDict, and
 * the "SelfTest" set becomes CurrentTestSet. The Start/Stop button queues the set's groups, each
 * group queues its tests, and RunTest starts one script at a time. Each time the script engine
 * reports completion through OnScriptRunFinished, the next test and then the next group is
 * dequeued. This goes on until both queues are empty or the stop event is set, and then
 * OnTestSetRunFinished writes the session summary and returns the control to idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Diagnostics;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
	public partial class SelfTestCtrl : ExtendedUICtrlBase
	{
		/// <summary>
		/// Signalled to end the run after the current test. It is created on the first start and
		/// reset on each start. It is checked only between tests and between groups, so the event
		/// by itself does not interrupt a running script.
		/// </summary>
		protected ManualResetEvent m_StopRunRequestEvt = null;
		
		/// <summary>
		/// Maps a test-set name to its groups; each group's Children are its test scripts.
		/// LoadHWTestSets rebuilds it.
		/// </summary>
		protected Dictionary<string, List<TestScriptViewModel>> HWTestSetDict { get; set; }
		/// <summary>
		/// Maps CurTestSetResultsKey to the path of the summary file from the last finished run of
		/// that set.
		/// </summary>
		protected Dictionary<string, string> LastTestSetResultsDict { get; set; }
		public List<TestScriptViewModel> CurrentTestSet { get; protected set; }
		public TestScriptViewModel CurrentTestGroup { get; protected set; }
		public TestScriptViewModel CurrentTest { get; protected set; }
		/// <summary>
		/// Groups of CurrentTestSet still to run; StartTestSetRun fills it and takes the first, and
		/// OnTestGroupRunFinished takes the rest.
		/// </summary>
		private Queue m_TestGroupsQueue;
		/// <summary>
		/// Tests of CurrentTestGroup still to run; StartGroupTestsRun refills it for each group and
		/// OnTestRunFinished drains it.
		/// </summary>
		private Queue m_TestsQueue;
		public string SelfTestTitle { get; protected set; }
		public bool IsShowResults { get; set; }
		public bool IsNewSession { get; set; }
		public int TestLevel { get; set; }
		
		public string CurTestSetResultsKey { get; protected set; }
		/// <summary>
		/// Sum of the child counts over all groups of CurrentTestSet, computed at start.
		/// NumTestsDone counts finished tests, including those whose script failed to start.
		/// </summary>
		public uint TotalTests { get; protected set; }
		public uint NumTestsDone { get; protected set; }
		/// <summary>
		/// Valid only after UserControl_Loaded has set CurTestSetResultsKey, because a null key
		/// makes the dictionary lookup throw.
		/// </summary>
		public bool HasLastTestResult
		{
			get { return LastTestSetResultsDict.ContainsKey(CurTestSetResultsKey); }
		}
		public string LastResultsPath
		{
			get
			{
				if (!HasLastTestResult)
					return string.Empty;
				else
					return LastTestSetResultsDict[CurTestSetResultsKey];
			}
		}
		/// <summary>
		/// False from Start until OnTestSetRunFinished; it chooses the Start or Stop action and the
		/// button text. Changes are announced only through explicit OnPropertyChanged calls.
		/// </summary>
		public bool IsTestingIdle { get; set; }
		public string LastResultPath { get; set; }
		/// <summary>
		/// The property is used for run button content bind purpose.
		/// </summary>
		public string RunButtonContent
		{
			get
			{
				if(IsTestingIdle)
					return XamlLocalized.Resources.btStart_Text;
				else
					return XamlLocalized.Resources.btStop_Text;
			}
			set
			{ }
		}

		/// <summary>
		/// Percentage done, truncated: 2 of 3 tests gives 66. It returns 0 before any tests are
		/// counted and caps at 100 if more tests finish than were counted.
		/// </summary>
		public uint TestProgress
		{
			get
			{
				if (TotalTests <= 0)
					return 0;
				else if (TotalTests < NumTestsDone)
					return 100;
				else
					return (uint)((double)NumTestsDone / TotalTests * 100);
			}
		}
		/// <summary>
		/// Leading newline characters, trimmed before the '#' check in DoWriteScriptOutMsg.
		/// </summary>
		private char[] m_newLineChar = new char[] { '\n', '\r' };
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scannerMgr">The scanner instrument manager.</param>
		public SelfTestCtrl(Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr) : base(scannerMgr)
		{
			SelfTestTitle = "Instrument Self Test";
			IsTestingIdle = true;
			HWTestSetDict = new Dictionary<string, List<TestScriptViewModel>>();
			LastTestSetResultsDict = new Dictionary<string, string>();
			m_TestGroupsQueue = new Queue();
			m_TestsQueue = new Queue();

			CurrentTestGroup = null;
			CurrentTest = null;
			IsShowResults = true;
			IsNewSession = true;
			TestLevel = 1;
			IsUseDefaultScript = true;
			// Roots for scripts and session output; UserControl_Loaded later overwrites
			// ScriptFilesRootPath with "BuiltInScripts".
			ScriptFilesRootPath = UtilLib.Globals.ScriptDir;
			ScriptResultsDir = UtilLib.Globals.TestOutputDir;
			TotalTests = 0;
			NumTestsDone = 0;
			
			InitializeComponent();

			btRun.IsEnabled = true;
		}
		
		/// <summary>
		/// Text reaches the box only when its first character after leading newlines is '#'. So the
		/// framing markers written by this class and a script's '#' lines are shown, and all other
		/// output is dropped. Text is appended as given, with no newline added.
		/// </summary>
		public override void DoWriteScriptOutMsg(string str)
		{
			if (str.TrimStart(m_newLineChar).StartsWith("#"))  // a line starts with '#' will be considered as result line
			{
				txScriptOutMsg.AppendText(str);
				txScriptOutMsg.LineDown();
			}
		}
		
		public override void DoClearScriptOutMsg()
		{ txScriptOutMsg.Clear(); }		
		
		/// <summary>
		/// Advances the test chain first and then dumps the whole output box. If OnTestRunFinished
		/// starts the next test, that test's begin marker is already part of the dumped text.
		/// </summary>
		public override void OnScriptRunFinished()
		{
			OnTestRunFinished();
			DoScriptOutputDump(txScriptOutMsg.Text);
		}

		/// <summary>
		/// Stops a live script engine thread and then always allows the close;
		/// SelfTesterDlg.OnClosing is what refuses to close while testing.
		/// </summary>
		public override bool CanClose()
		{
			if(m_ScriptEngine != null)
				if(m_ScriptEngine.IsThreadAlive())
					m_ScriptEngine.StopRun();
			return true;
		}

		/// <summary>
		/// Builds one group from a directory. Each file with a .cs extension, matched
		/// case-insensitively, becomes a child test in the order Directory.GetFiles returns. Other
		/// files are ignored, and I/O errors reach the caller.
		/// </summary>
		protected TestScriptViewModel LoadHWTestGroup(string testGroupDir)
		{
			TestScriptViewModel testGroup = new TestScriptViewModel(testGroupDir, true);
			
			try
			{
				// get test files in test group directory
				string[] testFiles = Directory.GetFiles(testGroupDir);
				foreach (string testFile in testFiles)
				{
					// look for ".cs" file and store them in test group
					if (System.IO.Path.GetExtension(testFile).ToLower() != ".cs")
						continue;
					TestScriptViewModel test = new TestScriptViewModel(testFile, false);
					testGroup.Children.Add(test);
				}

				// initialize test group
				testGroup.Initialize();
			}
			catch (Exception)
			{
				throw;
			}
			
			return testGroup;
		}

		/// <summary>
		/// Builds a test set with one group per subdirectory of testSetDir; files that sit directly
		/// in testSetDir are not loaded.
		/// </summary>
		protected List<TestScriptViewModel> LoadHWTestSet(string testSetDir)
		{
			List<TestScriptViewModel> testSet = new List<TestScriptViewModel>();
			
			try
			{
				// get test groups in test set directory
				String[] testGroupDirs = Directory.GetDirectories(testSetDir);
				foreach (string testGroupDir in testGroupDirs)
				{
					TestScriptViewModel testGroup = LoadHWTestGroup(testGroupDir);
					testSet.Add( testGroup);
				}
			}
			catch (Exception)
			{
				throw;
			}

			return testSet;
		}
		
		/// <summary>
		/// Rebuilds HWTestSetDict either from ScriptList.csv when IsUseDefaultScript is set, where
		/// testRootDir is not read, or from the folder tree under testRootDir. Any exception,
		/// including a row that is not a .cs script, ends loading with a message box and leaves the
		/// sets loaded so far in place.
		/// </summary>
		protected void LoadHWTestSets(string testRootDir, string preSelectSetName)
		{
			HWTestSetDict.Clear();
			
			try
			{
				if (IsUseDefaultScript)
				{
					DoWriteScriptOutMsg(string.Format("###\r\n### Load test scripts [Scripts root folder: {0}]\r\n###\r\n\r\n",
					                                  "Built-in Scripts"));
					// read from scriptList.csv
					using (StreamReader reader = new StreamReader(Globals.ReadOnlyConfigDir + "\\ScriptList.csv"))
					{
						string readLine;
						string[] lineInfo;
						// read title
						string[] title = reader.ReadLine().Split(',');
						// create first level
						for(int i = 1; i < title.Length; i ++)
						{
							if(HWTestSetDict.ContainsKey(title[i]) == false)
							{
								List<TestScriptViewModel> items = new List<TestScriptViewModel>();
								HWTestSetDict.Add(title[i], items);
							}
						}
						// Each row not starting with '#' has a relative .cs path in column 0, and
						// column i names its group under set title[i]. Header "Script,SelfTest"
						// with row "Laser\Power.cs,Laser" adds ScriptDir\SelfTest\Laser\Power.cs
						// to group "Laser" of set "SelfTest".
						while(reader.Peek() != -1)
						{
							readLine = reader.ReadLine();
							if(readLine.StartsWith("#") == false)
							{
								lineInfo = readLine.Split(',');
								if(System.IO.Path.GetExtension(lineInfo[0]).ToLower() != ".cs")
								{
									throw new Exception(string.Format("Specified built-in script file '{0}' is invalid.", lineInfo[0]));
								}
								string sVession = lineInfo[0];
								string sVessionPath = Path.GetDirectoryName(sVession);
								// The length test skips every cell of a row whose column count
								// differs from the header's; column 0 of that row is still checked
								// above.
								for(int i = 1; i < title.Length && lineInfo.Length == title.Length; i ++)
								{
									if(lineInfo[i].Length == 0)
										continue;
									bool bFistExist = false;
									string sCategory = lineInfo[i];
									// The script is looked up under the set and group folders, not
									// at the path in column 0; only column 0's file name is used.
									string sScriptPath = Globals.ScriptDir + "\\" + title[i] + "\\" + lineInfo[i] + "\\" + Path.GetFileName(sVession);
									string sPathKey = string.Empty;
									// When the group differs from column 0's folder, the key is
									// that folder plus the file name: "Laser\Power.cs" under group
									// "Optics" gives "Laser_Power". Otherwise the key stays empty.
									if(sCategory != sVessionPath)
									{
										sPathKey = sVessionPath + "_" + Path.GetFileNameWithoutExtension(sVession);
									}
									TestScriptViewModel scriptViewModel = new TestScriptViewModel(sScriptPath, false, sPathKey);
									// Groups are matched by Name, so a group is created at its
									// first mention and later rows append to it in file order.
									for(int j = 0; j < HWTestSetDict[title[i]].Count; j ++)
									{
										if(HWTestSetDict[title[i]][j].Name == lineInfo[i])
										{
											HWTestSetDict[title[i]][j].Children.Add(scriptViewModel);
											bFistExist = true;
											break;
										}
									}
									if(!bFistExist)
									{
										TestScriptViewModel firstLevel = new TestScriptViewModel(lineInfo[i], true);
										firstLevel.Children.Add(scriptViewModel);
										HWTestSetDict[title[i]].Add(firstLevel);
									}
								}
								// After each row, every group of every set is initialized again,
								// so each group has been initialized after its latest child was
								// added.
								for(int i = 1; i < title.Length; i ++)
								{
									for(int j = 0; j < HWTestSetDict[title[i]].Count; j ++)
									{
										HWTestSetDict[title[i]][j].Initialize();
									}
								}
							}							
						}
					}
				}
				else
				{
					DoWriteScriptOutMsg(string.Format("###\r\n### Load test scripts [Scripts root folder: {0}]\r\n###\r\n\r\n",
					                                  testRootDir));
		
					// get the test set directories in root directory (exclude "." and "..")
					String[] testSetDirs = Directory.GetDirectories(testRootDir);
					// Each subdirectory of testRootDir becomes a set named after its folder.
					foreach (string testSetDir in testSetDirs)
					{
						List<TestScriptViewModel> testSet = LoadHWTestSet(testSetDir);
						string testSetName = Path.GetFileName(testSetDir);
						HWTestSetDict.Add(testSetName, testSet);
					}
				}
				ArrayList arrSetName = new ArrayList();
				foreach(string name in HWTestSetDict.Keys)
				{
					 arrSetName.Add(name);
				}
			}
			catch (Exception err)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Load test script set failed: {0}",
				                                                   err.Message));				
			}
		}
		
		/// <summary>
		/// Starts one test script; its completion arrives later through OnScriptRunFinished. If the
		/// script can't start, the stop event is set and OnTestRunFinished is called directly. So
		/// the count still advances, the remaining tests and groups are skipped, and the session
		/// summary is still produced.
		/// </summary>
		protected void RunTest(TestScriptViewModel test)
		{	
			CurrentTest = test;
			DoWriteScriptOutMsg(string.Format("#\r\n# Begin test: {0} @ {1}\r\n#\r\n\r\n",
			                                  CurrentTest.Name, DateTime.Now));
			bool startOK = StartRunScript(CurrentTest.ScriptPath, IsUseDefaultScript);
			
			if (!startOK)
			{
				string errInfo = string.Format("Start test failed.\r\n\r\nTest group = '{0}'\r\nTest script = '{1}'\r\n\r\n" +
				                               "Please check for compilation errors.",
				                               CurrentTestGroup.Name, CurrentTest.Name);
				ShowMessageBox(MsgBoxType.MsgBoxErr, errInfo);
				m_StopRunRequestEvt.Set();
				OnTestRunFinished();
			}
		}

		/// <summary>
		/// Sets up the report for a group and starts its first test. With no tests, or on an
		/// exception, the group ends at once through OnTestGroupRunFinished. An exception also sets
		/// the stop event, so later groups don't start.
		/// </summary>
		protected void StartGroupTestsRun(TestScriptViewModel group)
		{
			CurrentTestGroup = group;
			
			try
			{
				// The level is copied to the engine before SetupSummary, so the summary gets the
				// same level.
				m_ScriptEngine.Env.TestLevel = TestLevel;

				// update report generation
				HWTestSupport.SerialNumber			= m_ScriptEngine.Instr.SerialNumber;
				HWTestSupport.Make					= m_ScriptEngine.Instr.Make;
				HWTestSupport.Model					= m_ScriptEngine.Instr.Model;
				HWTestSupport.SetupSummary(CurrentTestGroup.Name, string.Format("{0} Test Summary", CurrentTestGroup.Name), m_ScriptEngine.Env.TestLevel);

				// run tests in group
				DoWriteScriptOutMsg(string.Format("##\r\n## Begin test group: {0} @ {1}\r\n##\r\n\r\n",
				                                  CurrentTestGroup.Name, DateTime.Now));
				m_TestsQueue.Clear();
				CurrentTest = null;
				foreach (TestScriptViewModel test in group.Children)
					m_TestsQueue.Enqueue(test);
				if (m_TestsQueue.Count > 0)
				{
					RunTest((TestScriptViewModel)m_TestsQueue.Dequeue());
					return;
				}
			}
			catch (Exception err)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to run test group '{0}': {1}",
				                                                   CurrentTestGroup.Name, err.Message));
				m_StopRunRequestEvt.Set();
			}
			OnTestGroupRunFinished();
		}

		/// <summary>
		/// Starts a session. It clears the output and counters, and it opens a new session folder
		/// when IsNewSession is set or no folder exists yet. It then queues the groups and starts
		/// the first one. With no groups, or on an exception, it goes straight to
		/// OnTestSetRunFinished.
		/// </summary>
		protected void StartTestSetRun()
		{
			m_TestGroupsQueue.Clear();
			txScriptOutMsg.Clear();
			TotalTests = 0;
			NumTestsDone = 0;
			DoWriteScriptOutMsg(
				string.Format("###\r\n### Begin session: Test set '{0}' @ {1} \r\n###\r\n\r\n",
				              SelfTestTitle, DateTime.Now));
			
			try
			{
				if (IsNewSession || CurSessionOutputDir == "")
				{
					HWTestLibSupport.UpdateSessionInfo(ScriptResultsDir, "Self Test", "");
					CurSessionOutputDir = HWTestLibSupport.HWSessionTestDir;
				}

				// run test groups
				foreach (object group in CurrentTestSet)
				{
					m_TestGroupsQueue.Enqueue(group);
					// Summed before any test runs, so TestProgress keeps a fixed denominator:
					// groups of 3 and 2 tests give 5.
					TotalTests += (uint) ((TestScriptViewModel)group).Children.Count;
				}
				if (m_TestGroupsQueue.Count > 0)
				{
					StartGroupTestsRun((TestScriptViewModel)m_TestGroupsQueue.Dequeue());
					return;
				}
			}
			catch (Exception err)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to run test set: {0}", err.Message));
			}

			OnTestSetRunFinished();
		}

		/// <summary>
		/// Runs after each test. WaitOne(10) returns true at once if a stop was requested and
		/// otherwise waits 10 ms. The check comes before the dequeue, so a stop leaves the
		/// remaining tests in the queue and ends the group.
		/// </summary>
		private void OnTestRunFinished()
		{
			DoWriteScriptOutMsg(string.Format("\r\n#\r\n# End test: {0} @ {1}\r\n#\r\n\r\n",
			                                  CurrentTest.Name, DateTime.Now));
			NumTestsDone++;			
			OnPropertyChanged("TestProgress");
			if (!m_StopRunRequestEvt.WaitOne(10) && (m_TestsQueue.Count > 0))
			{
				RunTest( (TestScriptViewModel) m_TestsQueue.Dequeue());
				return;
			}
			
			OnTestGroupRunFinished();
		}

		/// <summary>
		/// Closes the group's summary and then starts the next group, unless a stop was requested
		/// or no groups remain.
		/// </summary>
		private void OnTestGroupRunFinished()
		{
			DoWriteScriptOutMsg(string.Format("##\r\n## End test group: {0} @ {1}\r\n##\r\n\r\n",
			                                  CurrentTestGroup.Name, DateTime.Now));
			HWTestLibSupport.CloseSummary();
			if (!m_StopRunRequestEvt.WaitOne(10) && (m_TestGroupsQueue.Count > 0))
			{
				StartGroupTestsRun( (TestScriptViewModel) m_TestGroupsQueue.Dequeue());
				return;
			}
			
			OnTestSetRunFinished();
		}

		/// <summary>
		/// Ends the session by generating the summary file, opening it when IsShowResults is set,
		/// and recording its path under the current set's key. Even if that fails, the control
		/// returns to idle and the Run button, disabled by a Stop, is enabled again.
		/// </summary>
		private void OnTestSetRunFinished()
		{
			try
			{
				DoWriteScriptOutMsg(string.Format("###\r\n### End session: Test set '{0}' @ {1}\r\n",
				                                  SelfTestTitle, DateTime.Now));
				string resultsfilePath;
				resultsfilePath = HWTestSupport.GenerateSessionSummary(true);
				
				DoWriteScriptOutMsg(string.Format("### Summary file: {0}\r\n###\r\n",
				                                  resultsfilePath));
				if (IsShowResults)
					System.Diagnostics.Process.Start(resultsfilePath);

				// save results
				if (LastTestSetResultsDict.ContainsKey(CurTestSetResultsKey))
					LastTestSetResultsDict[CurTestSetResultsKey] = resultsfilePath;
				else
					LastTestSetResultsDict.Add(CurTestSetResultsKey, resultsfilePath);
				OnPropertyChanged("HasLastTestResult");
			}
			catch (Exception err)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr,
				               string.Format("Failed to open test results: {0}", err.Message));
			}			
			
			btRun.IsEnabled = true;
			IsTestingIdle = true;
			OnPropertyChanged("IsTestingIdle");
			OnPropertyChanged("RunButtonContent");
		}

		/// <summary>
		/// When idle, it starts a run if a non-empty set is loaded, creating the stop event on
		/// first use and resetting it. When running, it sets the stop event, asks the engine to
		/// stop its task, and disables the button until OnTestSetRunFinished enables it again.
		/// </summary>
		private void OnStartStop_Click(object sender, RoutedEventArgs e)
		{
			if(IsTestingIdle)
			{
				if (CurrentTestSet == null || CurrentTestSet.Count == 0)
					return;

				ScannerMgr.IsInSelfTest = true;
				IsTestingIdle = false;
				OnPropertyChanged("IsTestingIdle");

				if (m_StopRunRequestEvt == null)
					m_StopRunRequestEvt = new ManualResetEvent(false);
				m_StopRunRequestEvt.Reset();

				StartTestSetRun();
			}
			else
			{
				DoWriteScriptOutMsg("\r\n### Self test will stop when the current test completes…\r\n\r\n");
				if (m_StopRunRequestEvt != null) m_StopRunRequestEvt.Set();
				btRun.IsEnabled = false;
				m_ScriptEngine.StopTask();
			}
			
			OnPropertyChanged("RunButtonContent");		
			OnPropertyChanged("TestProgress");		
		}
		
		/// <summary>
		/// The button text and progress bar are bound in code to computed properties, which refresh
		/// only on explicit OnPropertyChanged calls.
		/// </summary>
		private void UserControl_Initialized(object sender, EventArgs e)
		{
			Binding binding = new Binding("RunButtonContent");
			binding.Source = this;
			btRun_AccessText.SetBinding(AccessText.TextProperty, binding);
			
			binding = new System.Windows.Data.Binding("TestProgress");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			pgbProgress.SetBinding(ProgressBar.ValueProperty, binding);
		}
		
		/// <summary>
		/// Loads the built-in sets and selects "SelfTest". The results key joins the root folder
		/// name and the set name, giving "BuiltInScripts_SelfTest". If the set is missing,
		/// CurrentTestSet stays null and Start does nothing.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{			
			try
			{
				string testSetName = "SelfTest";
				ScriptFilesRootPath = "BuiltInScripts";
				LoadHWTestSets(ScriptFilesRootPath, testSetName);

				if (!HWTestSetDict.ContainsKey(testSetName))
					throw new Exception(string.Format("Self test set is not defined."));
				CurrentTestSet = HWTestSetDict[testSetName];
				CurTestSetResultsKey = string.Format("{0}_{1}", System.IO.Path.GetFileName(ScriptFilesRootPath), testSetName);

				OnPropertyChanged("HasLastTestResult");
				OnPropertyChanged("RunButtonContent");
			}
			catch (Exception err)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr,
				               string.Format("Failed to load self test set: {0}", err.Message));
			}
		}

		private void txScriptOutMsg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Copy is offered only when some text is selected.
			OutMsgMenu_Copy.IsEnabled = (txScriptOutMsg.SelectionLength > 0);
		}

		private void txScriptOutMsg_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
		}

		private void OutMsgMenuClear_Click(object sender, RoutedEventArgs e)
		{
			txScriptOutMsg.Clear();
		}

		private void OutMsgMenuCopy_Click(object sender, RoutedEventArgs e)
		{
			txScriptOutMsg.Copy();
		}

		private void OutMsgMenuSelAll_Click(object sender, RoutedEventArgs e)
		{
			txScriptOutMsg.SelectAll();
		}

		/// <summary>
		/// Opens the last summary file for the current set, if one has been recorded.
		/// </summary>
		private void OnShowLastResult_Click(object sender, RoutedEventArgs e)
		{
			if (LastTestSetResultsDict.ContainsKey(CurTestSetResultsKey))
				System.Diagnostics.Process.Start(LastTestSetResultsDict[CurTestSetResultsKey]);
		}

	}
}
