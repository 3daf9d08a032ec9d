/*
 * Runs scripts through a script engine hosted in a WPF control. The constructor wires the engine's
 * console, clear and input-dialog hooks to methods of this class and registers an end-of-run
 * callback. Console text is marshalled to the UI dispatcher and added to ScriptOutputCatch, which
 * is written to a timestamped file when a run finishes. Input requests from the script thread are
 * posted to the UI dispatcher, and the calling thread then blocks until the reused dialog signals
 * its InputReady event. StartRunScript reads or builds the script text, compiles it or each file
 * named by an "advanced list", and starts the engine; the end-of-run callback logs the end and
 * posts OnScriptRunFinished to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib {
    public class ExtendedUICtrlBase : UICtrlBase   {
        /// <summary>
        /// Stays null after the parameterless constructor, which also leaves the dialogs unset, so
        /// the input, compile and run members need the scannerMgr constructor.
        /// </summary>
        protected ScriptEngine m_ScriptEngine;		// Scripting engine object
        public UtilLib.HWTestLibSupport HWTestSupport { get; protected set; }
        public string CurSessionOutputDir { get; protected set; }
        public string CurScriptFilePath { get; protected set; }
        public string ScriptFilesRootPath { get; set; }
        public string ScriptResultsDir { get; set; }
        /// <summary>
        /// Set only when StartRunScript builds the default script; otherwise it keeps its previous
        /// value ("Unknown" at first) and is what the begin and end log messages show.
        /// </summary>
        public string CurScriptingObjName { get; protected set; }  // Name  of current script run engine  (Name of the structure/class created from the script)
        /// <summary>
        /// Grows with every DoWriteScriptOutMsg call and is written in full by each
        /// DoScriptOutputDump; nothing shown here empties it.
        /// </summary>
        protected string ScriptOutputCatch { get; set; }

        /// <summary>
        /// These signatures match the DoShow* methods so they can be posted through
        /// Dispatcher.BeginInvoke with their arguments.
        /// </summary>
        private delegate void InputPnSnDlgArgDelegate(string title, string prompt, ref string arg1 , ref string arg2);
        private delegate void InputYnDlgArgDelegate(string arg1, bool arg2);
        private delegate void TwoStrArgDelegate(ref string arg1, ref string arg2);

        public ExtendedUICtrlBase()  {
            m_ScriptEngine = null;
        }

        public ExtendedUICtrlBase(ScannerMgrClass scannerMgr) :base(scannerMgr)     {
            // Setup scripting system
            m_ScriptEngine = new ScriptEngine();
            m_ScriptEngine.ScannerMgr = scannerMgr;
            // Engine console writes and clears go through ScriptOutput and ScriptClear, which
            // marshal them to the UI thread.
            m_ScriptEngine.Env.Report.ConsoleWriter = ScriptOutput;
            m_ScriptEngine.Env.Report.ConsoleClear = ScriptClear;
            // These hooks are called from the script's thread and block it until the user answers
            // the dialog.
            m_ScriptEngine.Env.Input.ShowDialog = InputDialog;
            m_ScriptEngine.Env.InputYn.ShowYnDialog = InputYnDialog;
            m_ScriptEngine.Env.InputSnPn.ShowSnPnDialog = InputSnPnDialog;
            m_ScriptEngine.Env.InputSnPn.ShowSnPnDialogEx = InputSnPnDialogEx;
            // The returned event is reset in StartRunScript before each compile and run.
            m_ScriptThreadEndOfRunEvt = m_ScriptEngine.SetupEndOfRunCallback(ScriptEndOfRunCallback);
            // One instance of each dialog is created and reused for every prompt, so results are
            // read from the same object that was shown.
            m_iBox = new InputBox();
            m_iYnBox = new InputYnBox();
            m_iSnPnBox = new InputSnPnBox();
            HWTestSupport = new UtilLib.HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
            HWTestSupport.Make = scannerMgr.Instrument.Make;
            HWTestSupport.Model = scannerMgr.Instrument.Model;

            ScriptFilesRootPath = UtilLib.Globals.ScriptDir;
            ScriptResultsDir = UtilLib.Globals.TestOutputDir;
            CurSessionOutputDir = "";
            CurScriptFilePath = "";
            CurScriptingObjName = "Unknown";
            ScriptOutputCatch = string.Empty;
            // Any failure while checking or creating the folders is swallowed, leaving the paths
            // as already assigned.
            try {
                // Verify the script results dir exists.  If not, create one.
                if (!Directory.Exists(ScriptResultsDir)) {
                    Directory.CreateDirectory(ScriptResultsDir);
                }
                // Verify the script folder root exists.
                if (!Directory.Exists(ScriptFilesRootPath)) {
                    ScriptOutput(string.Format("###\n###ERROR: The default test scripts root folder [{0}] does not exist.\n###\n",ScriptFilesRootPath));
                    // Cleared so that later code sees no usable script root instead of a missing
                    // folder.
                    ScriptFilesRootPath = "";
                }
            }
            catch(Exception)
            {}
        }


        #region Code to handle the output delegation and refresh to the QS business workflow UI group (cleaner than acting on the debug events when active)

        /// <summary>
        /// The base version only appends the text; subclasses can override it to show the text
        /// elsewhere.
        /// </summary>
        public virtual void DoWriteScriptOutMsg(string str)
        {
            ScriptOutputCatch += str;
        }

        public virtual void DoClearScriptOutMsg()
        {
        }

        // When the script run is complete, save the console output to a file
        public virtual void DoScriptOutputDump(string curOutput)
        {
            // Example: with CurSessionOutputDir empty the file is
            // Globals.TestOutputDir\ScriptOutput_<TimeStamp()>.txt, holding all captured text
            // followed by curOutput.
            try {
                // Timestamp added to file name
                StreamWriter interpreterOut = new StreamWriter(
                   string.Format("{0}\\ScriptOutput_{1}.txt", (CurSessionOutputDir == string.Empty) ? UtilLib.Globals.TestOutputDir : CurSessionOutputDir, UtilLib.Globals.TimeStamp()
                                 ));
                interpreterOut.Write(ScriptOutputCatch);
                interpreterOut.Write(curOutput);
                interpreterOut.Close();
            }
            catch (Exception Ex) {
                // A failure is reported through ScriptOutput, so the message itself lands in
                // ScriptOutputCatch.
                ScriptOutput("Failed to save the script output info: " + Ex.Message + "\n");
            }

        }
 
        // This method gets called when the script run is complete
        public virtual void OnScriptRunFinished()
        {
            // Reached on the UI thread through ScriptEndOfRunCallback; passing "" dumps only the
            // captured console text.
            DoScriptOutputDump("");
        }

        /// <summary>
        /// On the UI thread the text is added at once; from any other thread it is queued at
        /// ApplicationIdle priority, so it shows up later, in posting order.
        /// </summary>
        public void ScriptOutput(string str) {
            // To handle the cross-thread exception, check the dispatcher 
            // accessiblity and use Begin/ Invoke to it.
            if(this.Dispatcher.CheckAccess())
                DoWriteScriptOutMsg(str);
            else
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, 
                    new OneStrArgDelegate(DoWriteScriptOutMsg), str);

        }

        /// <summary>
        /// Always queued, even when already called on the UI thread.
        /// </summary>
        public void ScriptClear() {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new NoArgDelegate(DoClearScriptOutMsg));
        }

        private InputBox m_iBox;
        private InputYnBox m_iYnBox;
        private InputSnPnBox m_iSnPnBox;

        /// <summary>
        /// Must run on a thread other than the UI thread: the dialog is only queued there, and this
        /// thread waits on InputReady until the dialog sets it.
        /// </summary>
        public string InputDialog(string str) {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new OneStrArgDelegate(DoShowInput), str);
            m_iBox.InputReady.WaitOne();
            return m_iBox.InputParameter;
        }

        public bool InputYnDialog(string str,bool bNeedYn) {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new InputYnDlgArgDelegate(DoShowYnInput), str, bNeedYn);
            m_iYnBox.InputReady.WaitOne();
            return m_iYnBox.Result;
        }

        /// <summary>
        /// The ref values are passed into BeginInvoke as plain arguments, so the caller's variables
        /// are updated only here, from the dialog's properties after it signals.
        /// </summary>
        public bool InputSnPnDialog(ref string serNum, ref string partNum)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, 
                new TwoStrArgDelegate(DoShowSnPnInput), serNum,partNum);
            m_iSnPnBox.InputReady.WaitOne();
            serNum = m_iSnPnBox.SerialNumber;
            partNum = m_iSnPnBox.PartNumber;
            return m_iSnPnBox.Result;
        }

        /// <summary>
        /// Same handshake as InputSnPnDialog, adding a title and a prompt that is built when empty.
        /// </summary>
        public bool InputSnPnDialogEx(string dlgTitle, string promptMsg, ref string serNum, ref string partNum) {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new InputPnSnDlgArgDelegate(DoShowSnPnInputEx), dlgTitle, promptMsg, serNum, partNum);
            m_iSnPnBox.InputReady.WaitOne();
            serNum = m_iSnPnBox.SerialNumber;
            partNum = m_iSnPnBox.PartNumber;
            return m_iSnPnBox.Result;
        }

        /// <summary>
        /// ShowDialog is modal, so the queued call holds the UI dispatcher until the box closes.
        /// </summary>
        public void DoShowInput(string str) {
            m_iBox.PromptLabel(str);
            m_iBox.ShowDialog();
        }

        public void DoShowYnInput(string str, bool bNeedYn) {
            m_iYnBox.PromptLabel(str, bNeedYn);
            m_iYnBox.ShowDialog();
        }

        public void DoShowSnPnInput(ref string serNum, ref string partNum)
        {
            // The values are copied into the dialog and UpdateSource is called before showing, so
            // the fields display them.
            m_iSnPnBox.SerialNumber = serNum;
            m_iSnPnBox.PartNumber = partNum;
            m_iSnPnBox.UpdateSource();
            m_iSnPnBox.ShowDialog();
        }

        public void DoShowSnPnInputEx(string title, string prompt, ref string serNum, ref string partNum)
        {
            m_iSnPnBox.TitleInfo = title;
            // Example: partNum "" and serNum "123" yields "Please enter the part number and verify
            // the serial number", then the DUT suffix. A null number is not equal to string.Empty,
            // so it counts as present and gets "verify".
            if (prompt == null || prompt == string.Empty) {
                if (serNum == string.Empty && partNum == string.Empty)
                    prompt = string.Format("Please enter the part number and serial number");
                else if (serNum != string.Empty && partNum != string.Empty)
                    prompt = string.Format("Please verify the part number and serial number");
                else
                    prompt = string.Format("Please {0} the part number and {1} the serial number", (partNum==string.Empty) ? "enter" : "verify",
                        (serNum == string.Empty) ? "enter" : "verify");
                // Get the part name corresponding to this part number (if any) and display it...
                string dutName = UtilLib.HWTestLibSupport.GetHWDutNameFromPartNumber(partNum);
                // An empty lookup result falls back to the generic wording "current DUT".
                if (dutName == string.Empty)
                    dutName = "current DUT";
                prompt += string.Format(" for the DUT '{0}'.", dutName);
            }
                
            // A caller-supplied prompt is used unchanged, without the DUT suffix.
            m_iSnPnBox.PromptMsg = prompt;
            m_iSnPnBox.SerialNumber = serNum;
            m_iSnPnBox.PartNumber = partNum;
            m_iSnPnBox.UpdateSource();
            m_iSnPnBox.ShowDialog();
        }

        #endregion

        #region Code to manage the UI Wizard Script File... 
        // Read the script file (or build the default script), compile it and start running it.
        protected bool StartRunScript(string scriptFile,bool bIsUseDefaultScript) {
            // Returns false when compilation reports errors and true once the engine has been
            // started. Any exception is reported to the console and rethrown.
            try {
                ScriptOutput(string.Format("*\n* Script: {0} @ {1}\n", scriptFile, DateTime.Now));
                string str = "";
                // A real script file is read whole; otherwise a three-line script is generated
                // that only creates and runs a class that must already be known to the engine.
                if (!bIsUseDefaultScript) {
                    // Need to read from the script file
                    using (StreamReader interpreterReader = new StreamReader(scriptFile)){
                        str = interpreterReader.ReadToEnd();
                    }
                }
                else {
                    // Dummy script text to invoke the engine
                    string scriptObjName = System.IO.Path.GetFileNameWithoutExtension(scriptFile);
                    scriptObjName = scriptObjName.Replace('-', '_');
                    string[] directories = System.IO.Path.GetDirectoryName(scriptFile).Split(new char[] { '\\'});
                    // Example: "...\Cal-Tests\Laser-Check.cs" gives "Laser_Check", then
                    // "Cal-Tests_Laser_Check", then "Cal_Tests_Laser_Check"; the second Replace
                    // covers dashes in the folder name.
                    scriptObjName = directories[directories.Length-1] + "_" + scriptObjName;
                    scriptObjName = scriptObjName.Replace('-', '_');
                    str = string.Format("{0} obj = new {1}();\r\n obj.Setup(Env,ScannerMgr);\r\nobj.Run();",scriptObjName,scriptObjName);
                    // Uses the "Begin scripted testing" message registered in
                    // CalibWizardBaseBuildLogMsgs.
                    Logger.Instance.Log(184615169, scriptObjName);
                    CurScriptingObjName = scriptObjName;
                }
                    // Reset before compiling so this run's completion is signalled afresh.
                    m_ScriptThreadEndOfRunEvt.Reset();
                // Spaces are removed and case is ignored, so "// Advanced List" also matches; tabs
                // are not removed.
                if (str.Replace(" ", "").ToLower().StartsWith("//advancedlist")) {
                    // Compile the test script list/file.
                    string rootPath = System.IO.Path.GetDirectoryName(scriptFile);
                    StringReader sr = new StringReader(str);
                    string line = sr.ReadLine();
                    if (line.Contains("TestLevel")) {
                        // Example: "//AdvancedList TestLevel=2" splits on '=' to give "2", so
                        // TestLevel is 2. A non-numeric value makes Int32.Parse throw, which goes
                        // to the catch below.
                        m_ScriptEngine.Env.TestLevel = Int32.Parse(line.Split(new char[] { '=' })[1]);
                    }
                    List<string>  compiledScriptList = new List<String>();
                    // Each further line names a file relative to the list's folder. An empty line
                    // yields the folder path itself, which File.Exists rejects, so the exception
                    // is thrown.
                    while (sr.Peek() != -1) {
                        string s = sr.ReadLine();
                        if (!System.IO.File.Exists(rootPath + "\\" + s)) {
                            throw new ApplicationException(string.Format("File '{0}' not found.", rootPath + "\\" + s));
                        }
                        ScriptOutput(string.Format("Compiling {0}.\n", rootPath + "\\" + s));
                        using (StreamReader interpreterReader = new StreamReader(rootPath + "\\" + s)) {
                            string subScript = interpreterReader.ReadToEnd();
                            CompileScript(subScript, false);
                        }
                        // Stops at the first file with errors; files listed before it have already
                        // been compiled.
                        if (m_ScriptEngine.CompileResults.Errors.HasErrors) {
                            // This sub script list resulted compiling errors
                            EndRunScript();
                            return false;
                        }
                        compiledScriptList.Add(str);
                    }
                    // Start executing the test scripts.
                    m_ScriptEngine.RunMulti(compiledScriptList);
                    // Already ran all the scripts so return.
                    return true;
                }
                else {
                    CompileScript(str, true);
                    if (m_ScriptEngine.CompileResults.Errors.HasErrors) {
                        // This script resulted compiling errors
                        EndRunScript();
                        return false;
                    }
                }
                // Start executing the test script.
                m_ScriptEngine.Run();
            }
            catch (Exception ex) {
                // On this path EndRunScript is not called, so no end message is logged.
                ScriptOutput("Exception while compiling the script: " + ex.Message + "\n");
                throw; // Let bubble up, can't do anything much here.
            }
            return true;
        }

        // Compile the script text and report any compile errors to the console.
        protected void CompileScript(string scriptText, bool showText) {
            // Errors are numbered from 1. Example: an output line "x.cs(12,5): error CS1002: ;
            // expected" becomes "- Error 1: (12,5): error CS1002: ; expected". Lines without "):
            // error ", such as warnings, are skipped.
            m_ScriptEngine.Compile(scriptText);
            if (m_ScriptEngine.CompileResults.Errors.HasErrors) {
                ScriptOutput("Script compile failed.\n");
                // Show output messages to console.
                int i = 1;
                foreach (string s in m_ScriptEngine.CompileResults.Output) {
                    if (s.Contains("): error ")) {
                        int firstPar = s.IndexOf('(');
                        ScriptOutput(string.Format("- Error {0}: {1}\n",i++,s.Substring(firstPar)));
                    }
                }
                return;
            }
        }

        // Compile a script with a common process
        protected void DoCompileScript(string baseScriptPath) {
            // Follows the same list or single-file handling as StartRunScript but only compiles.
            // It keeps compiling after a file with errors, does not reset the end-of-run event and
            // does not start the engine.
            try {
                string str = "";
                // Need to read from the script file
                using (StreamReader interpreterReader = new StreamReader(baseScriptPath)) {
                    str = interpreterReader.ReadToEnd();
                }

                if (str.Replace(" ", "").ToLower().StartsWith("//advancedlist")) {
                    // Compile the test script list/file.
                    string rootPath = System.IO.Path.GetDirectoryName(baseScriptPath);
                    StringReader sr = new StringReader(str);
                    string line = sr.ReadLine();       // first line
                    if (line.Contains("TestLevel")) {  // if first line sets the Test Level parameter
                        m_ScriptEngine.Env.TestLevel = Int32.Parse(line.Split(new char[] { '=' })[1]);
                    }
                    while (sr.Peek() != -1) {
                        string s = sr.ReadLine();
                        if (!System.IO.File.Exists(rootPath + "\\" + s)) {
                            throw new ApplicationException(string.Format("File '{0}' not found.", rootPath + "\\" + s));
                        }
                        ScriptOutput(string.Format("Compiling {0}.\n", rootPath + "\\" + s));
                        using (StreamReader interpreterReader = new StreamReader(rootPath + "\\" + s)) {
                            string subScript = interpreterReader.ReadToEnd();
                            CompileScript(subScript, false);
                        }
                    }
                }
                else {
                    CompileScript(str, true);
                }
            }
            catch (Exception) {
                // Rethrown with its original stack trace.
                throw; // Let the caller handle this
            }
        }

        /// <summary>
        /// Logs the "End scripted testing" message; called after a compile failure and at the end
        /// of each run.
        /// </summary>
        private void EndRunScript() {
            Logger.Instance.Log(184615172, CurScriptingObjName);
        }

        /// <summary>
        /// Registered with the engine in the constructor. It logs the end and then queues
        /// OnScriptRunFinished, so overrides of that method run on the UI thread.
        /// </summary>
        private void ScriptEndOfRunCallback() {
            EndRunScript();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                        new NoArgDelegate(OnScriptRunFinished));
        }

       /// <summary>
       /// Registers four Info-level UI messages; their numeric IDs must match those passed to
       /// Logger.Instance.Log above, which uses only the begin and end ones.
       /// </summary>
       [ScannerMethodAttribute(LogMsgBuilder = true)]
        public static void  CalibWizardBaseBuildLogMsgs() {
            // Setup log messages for this class.
            LogMsg.LogScope lc = LogMsg.LogScope.UI;
            LogMsg.LogLevel ll = LogMsg.LogLevel.Info;

            LogMsgs.Add(new LogMsg(ll, lc, 184615169, "Begin scripted testing '{0}'."));
            LogMsgs.Add(new LogMsg(ll, lc, 184615170, "Scripted testing '{0}' is being canceled."));
            LogMsgs.Add(new LogMsg(ll, lc, 184615171, "Scripted testing '{0}' canceled."));
            LogMsgs.Add(new LogMsg(ll, lc, 184615172, "End scripted testing '{0}'."));
        }
        #endregion
    }
}
