/*
 * Turns user script text into a C# class, compiles it in memory with the CodeDOM C# provider, and
 * runs it on a background thread named "Script". MakeScript picks a wrapping from a marker on the
 * script's first line and adds a fixed header: a Script class whose Setup copies the scanner
 * manager, instrument and subsystem objects into fields. Compile must succeed before Run, while
 * RunMulti compiles each text itself. RunScriptThread creates the class, calls Setup then Run by
 * reflection, writes banners and the result to Env.Report, and finally signals the end-of-run
 * callback and event. ScriptEnvironment is the one shared object every script receives, holding
 * the report writer, dialog hooks, stop event and result text. LaserTemperatureStatusFilter drops
 * temperature readings that are far from a rolling average.
 */
namespace Agilent.MicroArrayScanner.SystemLib
{
    #region Using clauses

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.CodeDom.Compiler;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using ScriptLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Script;
using StateInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo;
using LexNS = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using FastStageNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using SlowStageNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using AutoFocusNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using GreenLaserNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using RedLaserNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using DAQNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using GreenChannelNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.GreenChannel;
using RedChannelNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel;
using MASimNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.MicroArraySim;
using PMTBMNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor;

    #endregion

    #region Script Engine
    /// <summary>
    /// One engine holds one compiled assembly and one script thread reference at a time. Each
    /// Compile replaces the assembly, and each Run or RunMulti replaces the thread reference.
    /// </summary>
    public class ScriptEngine
    {

    /// <summary>
    /// Pairs a dotted name prefix with a type. Most prefixes match field names declared in the
    /// common script header, such as Env, SC and FS. Nested names such as Env.Report. are separate
    /// keys rather than being built from Env. The map is read only through TypeMap in this class.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Type> m_TypeMap = new System.Collections.Generic.Dictionary<string, System.Type>() {
        { "Env.", typeof(Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment)},
        { "Env.Report.", typeof(Agilent.MicroArrayScanner.SystemLib.ScriptReport)},
        { "Env.Status.", typeof(Agilent.MicroArrayScanner.CommLib.Status)},
        { "ScannerMgr.", typeof(Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass)},
        { "SC.", typeof(Agilent.MicroArrayScanner.SubSysLib.ScanCollatorClass)},
        { "SlotMgr.", typeof(Agilent.MicroArrayScanner.SystemLib.SlotMgrClass)},
        { "Slot.", typeof(Agilent.MicroArrayScanner.UtilLib.SlotClass)},
        { "Instr.", typeof(Agilent.MicroArrayScanner.SystemLib.Instrument)},
        { "Crypt.", typeof(Agilent.MicroArrayScanner.UtilLib.Crypt)},
        { "SL.", typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon)},
        { "LP.", typeof(Agilent.MicroArrayScanner.SubSysLib.LineDataProcessorClass)},
        { "SPMgr.", typeof(Agilent.MicroArrayScanner.UtilLib.ScanProtocolDataMgr)},
        { "SRMgr.", typeof(Agilent.MicroArrayScanner.UtilLib.ScanRegionDataMgr)},
        { "CPMgr.", typeof(Agilent.MicroArrayScanner.UtilLib.ChipPackageDataMgr)},
        { "SP.", typeof(Agilent.MicroArrayScanner.UtilLib.ScanProtocolClass)},
        { "SR.", typeof(Agilent.MicroArrayScanner.UtilLib.ScanRegionClass)},
        { "CP.", typeof(Agilent.MicroArrayScanner.UtilLib.ChipPackageClass)},
        { "FS.", typeof(Agilent.MicroArrayScanner.SubSysLib.FastStageClass)},
        { "SS.", typeof(Agilent.MicroArrayScanner.SubSysLib.SlowStageClass)},
        { "AF.", typeof(Agilent.MicroArrayScanner.SubSysLib.AutoFocusClass)},
        { "Cass.", typeof(Agilent.MicroArrayScanner.SubSysLib.CassetteClass)},
        { "Ldr.", typeof(Agilent.MicroArrayScanner.SubSysLib.LoaderClass)},
        { "Dr.", typeof(Agilent.MicroArrayScanner.SubSysLib.DoorClass)},
        { "GL.", typeof(Agilent.MicroArrayScanner.SubSysLib.GreenLaserClass)},
        { "RL.", typeof(Agilent.MicroArrayScanner.SubSysLib.RedLaserClass)},
        { "DSPTrace.", typeof(Agilent.MicroArrayScanner.SubSysLib.DSPTraceClass)},
        { "DSPInstr.", typeof(Agilent.MicroArrayScanner.SubSysLib.DSPInstrClass)},
        { "Sim.", typeof(Agilent.MicroArrayScanner.SubSysLib.SimClass)},
        { "DAQ.", typeof(Agilent.MicroArrayScanner.SubSysLib.DAQClass)},
        { "GC.", typeof(Agilent.MicroArrayScanner.SubSysLib.GreenChannelClass)},
        { "RC.", typeof(Agilent.MicroArrayScanner.SubSysLib.RedChannelClass)},
        { "Ftp.", typeof(Agilent.MicroArrayScanner.UtilLib.FtpUtilsClass)},
        { "SM.", typeof(Agilent.MicroArrayScanner.SubSysLib.StatusMonitorClass)},
        };
    /// <summary>
    /// Returns the live dictionary, so a caller's changes affect every later lookup.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, System.Type> TypeMap { get { return m_TypeMap; } }
    /// <summary>
    /// Source text placed before the user's code. It leaves namespace
    /// Agilent.MicroArrayScanner.Script and class Script open, so a footer must close them. Setup
    /// always sets Env. The manager fields stay null when mgr is null, and the subsystem fields
    /// stay null when the manager has no Instrument. Because this text already contains "public
    /// void Setup(", the Setup check in Compile can fail only for advanced scripts.
    /// </summary>
    private const string m_CommonScriptHeader =
@"using System;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UILib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.Script;
using LexNS = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using FastStageNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using SlowStageNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using AutoFocusNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using GreenLaserNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using RedLaserNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using DSPTraceNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using DAQNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using GreenChannelNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.GreenChannel;
using RedChannelNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel;
using MASimNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.MicroArraySim;
using PMTBMNS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor;
namespace Agilent.MicroArrayScanner.Script
{
    public class Script
    {
        ScriptEnvironment Env = null;
        ScannerMgrClass ScannerMgr = null;
        ScanCollatorClass SC = null;
        ScanProtocolDataMgr SPMgr = null;
        ScanProtocolClass SP = null;
        ScanRegionDataMgr SRMgr = null;
        ScanRegionClass SR = null;
        ChipPackageDataMgr CPMgr = null;
        ChipPackageClass CP = null;
        SlotMgrClass SlotMgr = null;
        SlotClass Slot = null;
        ConfigMgrClass ConfigMgr = null;
        Config AppConfig = null;
        Config InstrumentConfig = null;
        Instrument Instr = null;
        FastStageClass FS;
        SlowStageClass SS;
        AutoFocusClass AF;
        GreenLaserClass GL;
        RedLaserClass RL;
        GreenChannelClass GC;
        RedChannelClass RC;
        CassetteClass Cass;
        DoorClass Dr;
        LoaderClass Ldr;
        DSPTraceClass DSPTrace;
        DSPInstrClass DSPInstr;
        DAQClass DAQ;
        SimClass Sim;
        StatusMonitorClass SM;
        LineDataProcessorClass LP;
        LexNS.ScannerLexicon SL;
        FtpUtilsClass Ftp;
	     const int YLine = 800;
		 const int XLine = 200;
        
        public void Setup(ScriptEnvironment env, ScannerMgrClass mgr)
        {
            Env = env;
            ScannerMgr = mgr;
            if(ScannerMgr != null)
            {
                SlotMgr = ScannerMgr.SlotMgr;
                SPMgr = ScannerMgr.ScanProtocolMgr;
                SRMgr = ScannerMgr.ScanRegionMgr;
                CPMgr = ScannerMgr.ChipPackageMgr;
                ConfigMgr = ScannerMgr.ConfigMgr;
                AppConfig = ScannerMgr.AppConfig;
                InstrumentConfig = ScannerMgr.InstrumentConfig;
                Instr = ScannerMgr.Instrument;
                if(Instr != null)
                {
                    SL = Instr.Lex;                    SC = Instr.ScanCollator;
                    LP = Instr.LineDataProcessor;
                    FS = Instr.FastStage;
                    SS = Instr.SlowStage;
                    AF = Instr.AutoFocus;
                    GL = Instr.GreenLaser;
                    RL = Instr.RedLaser;
                    GC = Instr.GreenChannel;
                    RC = Instr.RedChannel;
                    Cass = Instr.Cassette;
                    Ldr = Instr.Loader;
                    Dr = Instr.Door;
                    DSPTrace = Instr.DSPTrace;
                    DSPInstr = Instr.DSPInstr;
                    DAQ = Instr.DAQ;
                    Sim = Instr.Sim;
                    Ftp = Instr.FtpUtils;
                    SM = Instr.StatusMonitor;
                }
            }
        }
        private void Print(Object obj)
        {
            Env.Report.WriteLine(obj.ToString());        }
";

    /// <summary>
    /// Closes only the class and the namespace. It is used for "//standard" scripts, whose body
    /// must supply Run and any other members.
    /// </summary>
    private const string m_CommonScriptFooter =
@"    }
}
";

        #region Public Properties
        /// <summary>
        /// Created once in the constructor and reused by every run, so Report handlers, StopEvent
        /// and ScriptResult carry over from one script to the next.
        /// </summary>
        public Agilent.MicroArrayScanner.SystemLib.ScriptEnvironment Env { get; private set; }
        public ScannerMgrClass ScannerMgr { get; set; }
        /// <summary>
        /// Reads through ScannerMgr, so it throws NullReferenceException until ScannerMgr is
        /// assigned.
        /// </summary>
        public Instrument Instr { get { return ScannerMgr.Instrument; } }
        public bool ScriptTextDirty { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes no arguments. RunScriptThread calls it on the script thread at the end of each
        /// run.
        /// </summary>
        public delegate void EndOfRunCallback();

        public ScriptEngine()
        {
            Env = new ScriptEnvironment();
        }

        /// <summary>
        /// Replaces any earlier callback and event. A caller still waiting on an event returned
        /// earlier is never signalled again. The new AutoResetEvent starts unsignalled, and each
        /// Set releases one waiter.
        /// </summary>
        public AutoResetEvent SetupEndOfRunCallback(EndOfRunCallback callback)
        {
            m_EndOfRunCallback = callback;
            m_EndOfRunCallbackEvt = new AutoResetEvent(false);

            return m_EndOfRunCallbackEvt;
        }

        /// <summary>
        /// Chooses a wrapping from the first characters of the body. Advanced text is returned
        /// unchanged, standard text goes between the common header and footer, and list or plain
        /// text becomes the body of a generated Run method. A null runBody throws
        /// NullReferenceException.
        /// </summary>
        public string MakeScript(string runBody)
        {
            // Only spaces are removed before the lowercase compare, so "// Advanced" matches and
            // so does "//advancedX", but a tab after the slashes does not. The checks run in the
            // order advanced, standard, list.
            if (runBody.Replace(" ", "").ToLower().StartsWith("//advanced"))
            {
                return runBody;
            }
            if (runBody.Replace(" ", "").ToLower().StartsWith("//standard"))
            {
                // Example: "//standard\npublic void Run(){...}" is placed between the fixed header
                // and the two closing braces of the footer.
                return m_CommonScriptHeader + runBody + m_CommonScriptFooter;
            }
            // The matching footer below has three braces, which close Run, the Script class and
            // the namespace.
            string header = m_CommonScriptHeader + @"
        public void Run()
        {
";
            string footer = @"
        }
    }
}
";
            // Example: "// List\nA.cs\nB.cs\n" splits into "// List", "A.cs", "B.cs" and "". The
            // contents of A.cs and B.cs, each followed by "\n", become the Run body.
            if (runBody.Replace(" ", "").ToLower().StartsWith("//list"))
            {
                return (header + ConcatBasicScripts(runBody.Split('\n')) + footer);
            }
            else
            {
                // The whole text, including any leading comment line, becomes the statements of
                // Run.
                return (header + runBody + footer);
            }
        }

        /// <summary>
        /// Skips the first line, which holds the list marker, and joins the
        /// contents of the script files named on the remaining lines.
        /// </summary>
        /// <param name="scriptFileNames"></param>
        /// <returns></returns>
        private string ConcatBasicScripts(string[] scriptFileNames)
        {
            string combinedScript = "";
            // Index 0 is the marker line, so reading starts at 1. A blank line, such as the one
            // left by a final newline, names no file and is skipped.
            for (int i = 1; i < scriptFileNames.Length; i++)
            {
                // Removes the carriage return left by CRLF text, since the split was done on '\n'
                // only.
                string fileName = scriptFileNames[i].Replace("\r", "");
                if (String.IsNullOrWhiteSpace(fileName)) continue;
                // A relative name resolves against the process's current directory. A missing or
                // unreadable file throws out of Compile.
                combinedScript += File.ReadAllText(fileName);
                combinedScript += "\n";
            }
            return combinedScript;
        }

        /// <summary>
        /// Wraps the text, checks that it names Run and Setup, then compiles it. On success the
        /// assembly is kept for the next Run. On compiler errors it returns with no assembly, and
        /// the errors are left in CompileResults.
        /// </summary>
        public void Compile(string scriptText)
        {
            Microsoft.CSharp.CSharpCodeProvider cscp = new Microsoft.CSharp.CSharpCodeProvider();
            CompilerParameters parms = new CompilerParameters();
            string sLibFolder;
            string script = (MakeScript(scriptText));
            // These are plain text searches, so a comment containing the signature also passes. A
            // Setup or Run that is really missing is only found when RunScriptThread looks the
            // method up.
            if (!script.Contains("public void Run()"))
            {
                throw new ScannerException((int)ScriptLex.Errs.RunFunctionMissing);
            }
            if (!script.Contains("public void Setup("))
            {
                throw new ScannerException((int)ScriptLex.Errs.SetupFunctionMissing);
            }
            // the program folder, ending in a separator (a test host's base folder has none)
            sLibFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The assembly is loaded into the current AppDomain instead of being written out, and
            // debug information lets exceptions from the script report source positions.
            parms.IncludeDebugInformation = true;
            parms.GenerateInMemory = true;
            // don't generate an exe - we just need one of the user derived
            // classes and then we can create a real class of that type
            parms.GenerateExecutable = false;
            // The scanner libraries are loaded from the program folder so that scripts compile
            // against the same types that the running host passes into Setup.
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "SubSysLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "UtilLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "CommLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "SystemLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "LogLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "DataProcLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "ExtDataLib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "UILib.dll"));
            parms.ReferencedAssemblies.Add(Path.Combine(sLibFolder, "HWTestLib.dll"));
            // Framework assemblies are given by file name only, and the compiler resolves them
            // from the framework directory.
            parms.ReferencedAssemblies.Add("System.dll");
            parms.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            parms.ReferencedAssemblies.Add("System.Drawing.dll");
            parms.ReferencedAssemblies.Add("System.Xml.dll");
            parms.ReferencedAssemblies.Add("System.Windows.Forms.dll");

            // This is cleared only after the text checks. A ScannerException thrown above leaves
            // the earlier assembly and CompileResults in place.
            m_CompiledAssembly = null;
            CompileResults = cscp.CompileAssemblyFromSource(parms, new string[] { script });
            // A compile with errors returns with m_CompiledAssembly still null, and the caller
            // must inspect CompileResults for the errors. Output is not the test: it also holds
            // the compiler's warnings (the common header alone gives some) and, under Mono, the
            // compiler command line.
            if (CompileResults.Errors.HasErrors)
            {
                return;
            }
            // With a header-wrapped script this always finds at least the Script class. Only an
            // advanced script that declares no type reaches the throw.
            Type[] objs = CompileResults.CompiledAssembly.GetTypes();
            if (objs.Count<Type>() == 0)
            {
                throw new ScannerException((int)ScriptLex.Errs.NoTypesInScript);
            }
            // The assembly is assigned only after both checks pass, so a failed compile leaves it
            // null.
            m_CompiledAssembly = CompileResults.CompiledAssembly;
        }

        public CompilerResults CompileResults { get; private set; }

        /// <summary>
        /// Set true just before a thread starts. It is cleared in RunScriptThread's finally block,
        /// before the end-of-run callback runs.
        /// </summary>
        public bool ScriptTaskRunning { get; private set; }

        /// <summary>
        /// Measured from just before Run is invoked, so Setup time is excluded. If the run fails
        /// before that point, the time is counted from the start of the run.
        /// </summary>
        public TimeSpan RunTime { get; private set; }

        public void Run()
        {
            // The thread runs the assembly from the last successful Compile. If that compile
            // failed, or none ran, the run ends as failed and the end of run is still signalled.
            m_ScriptThread = new Thread(RunScriptThread);
            m_ScriptThread.Name = "Script";
            ScriptTaskRunning = true;
            m_ScriptThread.Start(); 
        }

        /// <summary>
        /// Compiling and running both happen on the new thread, so this returns at once, and
        /// compile errors show only in the report and in the run result.
        /// </summary>
        public void RunMulti(List<String> scriptTexts)
        {
            m_ScriptTexts = scriptTexts;
            m_ScriptThread = new Thread(RunScriptThreadMulti);
            m_ScriptThread.Name = "Script";
            ScriptTaskRunning = true;
            m_ScriptThread.Start(); 
        }
        #endregion
        #region Private Implementation

        private EndOfRunCallback m_EndOfRunCallback;
        /// <summary>
        /// The same event that SetupEndOfRunCallback returned. It is set after every script's run,
        /// so RunMulti sets it once per script.
        /// </summary>
        private AutoResetEvent m_EndOfRunCallbackEvt;
        /// <summary>
        /// Set only by a successful Compile. RunScriptThread creates the script object from this
        /// assembly.
        /// </summary>
        private Assembly m_CompiledAssembly;
        /// <summary>
        /// Holds the most recently started thread. IsThreadAlive, StopRun and StopTask act on this
        /// thread only.
        /// </summary>
        private Thread m_ScriptThread;
        /// <summary>
        /// Kept by reference and enumerated on the script thread. Changing the list before that
        /// thread ends makes foreach throw InvalidOperationException.
        /// </summary>
        private List<String> m_ScriptTexts;

        /// <summary>
        /// Each script is compiled on the script thread and then run in turn. A compile error is
        /// not checked here: the run that follows a failed compile, or one that throws (no Run or
        /// Setup, an unreadable list file), ends as failed and still signals its end.
        /// </summary>
        private void RunScriptThreadMulti()
        {
            foreach (String scriptText in m_ScriptTexts)
            {
                try
                {
                    Compile(scriptText);
                }
                catch (Exception exc)
                {
                    // Nulling the results makes the following run fail when it reads them, rather
                    // than running an assembly built from an earlier script.
                    CompileResults = null;
                    Env.Report.WriteLine(exc.Message);
                }
                // Called directly on the same thread, so each script gets its own banners, result
                // and end-of-run signal, one after another.
                RunScriptThread();                
            }
        }

        private void RunScriptThread()
        {
            var startTime = DateTime.Now;

            Object obj;
            Object[] setupArgs = new object[2];
            MethodInfo make;
            String funcName = "unknown";
            try
            {
                // StopEvent is a manual-reset event, so a stop left from an earlier run would stay
                // set without this reset.
                Env.StopEvent.Reset();
                Env.Report.WriteLine("*");
                Env.Report.WriteLine(String.Format("* Begin script execution @ {0}", startTime));
                Env.Report.WriteLine("*");
                Env.Report.WriteLine("");
                // This is the default result. A script may overwrite it, and the catch below
                // replaces it on any unexpected exception.
                Env.ScriptResult = "Pass";

                // The script class is taken as the first type in the assembly. Scripts that declare
                // several types depend on the order of GetTypes(). After a failed compile, or
                // before any, this throws and the run ends as failed below.
                Type Type = CompileResults.CompiledAssembly.GetTypes()[0];

                // CreateInstance uses the full type name, such as
                // Agilent.MicroArrayScanner.Script.Script for wrapped scripts, and calls the
                // public parameterless constructor.
                obj = m_CompiledAssembly.CreateInstance(Type.ToString());
                // The argument order must match Setup(ScriptEnvironment, ScannerMgrClass) as
                // declared in the common header.
                setupArgs[0] = Env;
                setupArgs[1] = ScannerMgr;

                // 
                // First, call the Setup method so that the script code has access
                // to all of the classes that we expose
                // 
                make = Type.GetMethod("Setup");
                // GetMethod returns null when no public Setup exists, and the
                // NullReferenceException that follows ends the run as failed.
                make.Invoke(obj, setupArgs);

                // 
                // OK, startTime here so that we don't count the time that we spend
                // setting up our variables.  This should be a small number anyway.
                // 
                startTime = DateTime.Now;
                // As with Setup, a missing public Run gives null here and then an exception that
                // ends the run as failed.
                make = Type.GetMethod("Run");
                // For wrapped scripts this is "Script". It tags the start, stop and end log
                // entries of this run.
                funcName = make.DeclaringType.Name;
                Logger.Instance.Log((int)ScriptLex.Info.StartScript, funcName);
                //--------------------------------------------------
                // Call the Run Method here
                //--------------------------------------------------
                make.Invoke(obj, null);
            }
            catch (ThreadAbortException)
            {
                // Reached when StopRun aborts the thread. ScriptResult keeps whatever value it had
                // when the abort came.
                Logger.Instance.Log((int)ScriptLex.Info.StopScript, funcName);
                // Cancels the automatic rethrow at the end of this catch block, so the finally
                // block runs and the thread ends without an unhandled abort.
                Thread.ResetAbort();
            }
            catch (Exception exc)
            {
                Env.ScriptResult = "Fail -- Unexpected exception";
                Env.Report.WriteLine("");
                Env.Report.WriteLine("* ");
                Env.Report.WriteLine("* Exception during script execution:");
                // Reflection wraps exceptions thrown inside Setup or Run in
                // TargetInvocationException, so the inner exception carries the script's own
                // message.
                Exception excToReport = exc.InnerException ?? exc;
                // Continues the report prefix on each message line. For example, "A\r\nB" is
                // written as "*     A\r\n*     B".
                Env.Report.WriteLine("*     " + (excToReport).Message.Replace("\r\n", "\r\n*     ").TrimEnd(' '));
                // The exact type is compared, so only ScannerException itself skips the error log,
                // and subclasses are still logged.
                if (excToReport.GetType() != typeof(ScannerException))
                {
                    Logger.Instance.Log((int)ScriptLex.Errs.ScriptException, excToReport.Message);
                }
            }
            finally
            {
                Env.Report.WriteLine("");
                Env.Report.WriteLine("*");
                Env.Report.WriteLine(String.Format("* End script execution @ {0}.  Result: {1}.", DateTime.Now,(Env.ScriptResult)));
                Env.Report.WriteLine("*");
                // Taken before the callback and the event, so a waiter woken by either sees the
                // final RunTime.
                RunTime = DateTime.Now - startTime;
                ScriptTaskRunning = false;

                // 
                // Run the EndOfRunCallback - this is set by the user class
                // so that the interface can be informed when the script
                // ends.
                // 
                if (m_EndOfRunCallback != null)
                {
                    // Runs on the script thread, not on the thread that called Run.
                    m_EndOfRunCallback();
                }

                if (m_EndOfRunCallbackEvt != null)
                {
                    // Set after the callback, so anything the callback does is finished before a
                    // waiter on the event resumes.
                    m_EndOfRunCallbackEvt.Set();
                }

                Logger.Instance.Log((int)ScriptLex.Info.EndScript, funcName);
            }
        }

        /// <summary>
        /// Reports the thread itself, which stays alive until RunScriptThread's finally block and
        /// every later script in RunMulti have finished.
        /// </summary>
        public bool IsThreadAlive()
        {
            return ((m_ScriptThread != null) && (m_ScriptThread.IsAlive));
        }

        /// <summary>
        /// This is the hard stop. Abort raises ThreadAbortException inside the script, even in the
        /// middle of Sleep or hardware calls. Join then blocks the caller until the thread,
        /// including its finally block and callback, has ended.
        /// </summary>
        public void StopRun()
        {
            if (m_ScriptThread != null && m_ScriptThread.IsAlive)
            {
                m_ScriptThread.Abort();
                m_ScriptThread.Join();
            }
        }

        /// <summary>
        /// This is the cooperative stop. It only sets StopEvent, and a script ends early only if it
        /// polls Env.StopRequested. The event stays set until the next run resets it.
        /// </summary>
        public void StopTask()
        {
            if (m_ScriptThread != null && Env != null && m_ScriptThread.IsAlive)
            {
                Env.StopEvent.Set();
            }
        }
        #endregion
        #region ScriptEngine logging
        /// <summary>
        /// Registers message templates by lexicon code. The placeholders {0} and {1} are filled
        /// from the extra arguments passed to Logger.Instance.Log.
        /// </summary>
        [ScannerMethod(LogMsgBuilder=true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Script;
            LogMsg.LogLevel information = LogMsg.LogLevel.Info;

            // {0} receives funcName, the declaring type name of the script's Run method.
            LogMsgs.Add(new LogMsg(information, scope, (int)ScriptLex.Info.StartScript, "Beginning script execution [script object name = '{0}']."));
            LogMsgs.Add(new LogMsg(information, scope, (int)ScriptLex.Info.EndScript, "Script execution complete [script object name = '{0}']."));
            LogMsgs.Add(new LogMsg(information, scope, (int)ScriptLex.Info.StopScript, "Script stopped by user [script object name = '{0}']."));

            LogMsg.LogLevel exception = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(exception, scope, (int)ScriptLex.Errs.RunFunctionMissing, "Compile error: The script does not contain a Run method."));
            LogMsgs.Add(new LogMsg(exception, scope, (int)ScriptLex.Errs.SetupFunctionMissing, "Compile error: The script does not contain a Setup method."));
            LogMsgs.Add(new LogMsg(exception, scope, (int)ScriptLex.Errs.NoTypesInScript, "Compile error: The script does not contain a Class declaration."));
            LogMsgs.Add(new LogMsg(exception, scope, (int)ScriptLex.Errs.ScriptException, "Exception during script execution.\r\n\r\n{0}"));
            // Used by LaserTemperatureStatusFilter with the rejected reading and the current
            // average. For example, 28.5 and 25.0 log as "28.50" and "25.00".
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning, scope, (int)StateInfo.Info.LaserTempBadReading, "Laser temperature reading {0:F2} discarded (average {1:F2})."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning, scope, (int)StateInfo.Errs.LaserTempTooManyBadReadings, "Too many bad laser temperature readings: the reading history was restarted."));
        }
        #endregion

    }
    #endregion

    #region ScriptVariables
    /// <summary>
    /// Output is sent through delegates attached by the host. With no ConsoleWriter attached, every
    /// write is silently dropped.
    /// </summary>
    public class ScriptReport
    {
        public delegate void WriterDelegate(string str);
        public delegate void ClearDelegate();

        public ScriptReport.WriterDelegate ConsoleWriter;
        public ScriptReport.ClearDelegate ConsoleClear;
        /// <summary>
        /// Appends "\r\n", so each call produces one complete line.
        /// </summary>
        public void WriteLine(string str)
        {
            if (ConsoleWriter != null)
            {
                ConsoleWriter.Invoke(str + "\r\n");
            }
        }
        /// <summary>
        /// Calls ToString on the argument, so a null object throws NullReferenceException even when
        /// no writer is attached.
        /// </summary>
        public void WriteLine(Object obj)
        {
            if (ConsoleWriter != null)
            {
                ConsoleWriter.Invoke(obj.ToString() + "\r\n");
            }
        }
        public void Write(string str)
        {
            if (ConsoleWriter != null)
            {
                ConsoleWriter.Invoke(str);
            }
        }
        public void Write(Object obj)
        {
            if (ConsoleWriter != null)
            {
                ConsoleWriter.Invoke(obj.ToString());
            }
        }
        /// <summary>
        /// Does nothing when no ConsoleClear handler is attached.
        /// </summary>
        public void Clear()
        {
            if (ConsoleClear != null)
            {
                ConsoleClear.Invoke();
            }
        }

    }
    /// <summary>
    /// Lets a script ask the host for text through a delegate the host supplies.
    /// </summary>
    public class ScriptInputDlg
    {
        public delegate string DlgDelegate(string str);

        public ScriptInputDlg.DlgDelegate ShowDialog;

        /// <summary>
        /// Returns null when no host handler is attached, so scripts must treat null as no answer.
        /// </summary>
        public string ShowDlg(string str)
        {
            if (ShowDialog != null)
            {
                return ShowDialog(str);
            }
            return null;
        }
    }
    /// <summary>
    /// Lets a script ask the host a yes or no question through a delegate the host supplies.
    /// </summary>
    public class ScriptYesNoDlg
    {
        public delegate bool DlgDelegate(String msg, bool bNeedYn);

        public ScriptYesNoDlg.DlgDelegate ShowYnDialog;

        /// <summary>
        /// Returns false when no handler is attached, which a caller cannot tell apart from an
        /// answer of no.
        /// </summary>
        public bool ShowYnDlg(string str, bool bNeedYn)
        {
            if (ShowYnDialog != null)
            {
                return ShowYnDialog(str, bNeedYn);
            }
            return false;
        }
    }
    /// <summary>
    /// Lets a script ask the host for a serial number and a part number.
    /// </summary>
    public class ScriptSnPnDlg
    {
        public delegate bool DlgDelegate(ref string serNum, ref string partNum);
        public delegate bool DlgDelegateEx(string dlgTitle, string promptMsg, ref string serNum, ref string partNum);

        public ScriptSnPnDlg.DlgDelegate ShowSnPnDialog;
        public ScriptSnPnDlg.DlgDelegateEx ShowSnPnDialogEx;

        public string SnPnDlgTitle { get; set; }
        public string SnPnDlgPromptMsg { get; set; }

        public ScriptSnPnDlg()
        {
            SnPnDlgTitle = string.Empty;
            SnPnDlgPromptMsg = string.Empty;
        }

        /// <summary>
        /// Only the short delegate is tried here. With no handler, the values passed by reference
        /// come back unchanged and the result is false.
        /// </summary>
        public bool ShowSnPnDlg(ref string serNum, ref string partNum)
        {
            if (ShowSnPnDialog != null)
            {
                return ShowSnPnDialog(ref serNum, ref partNum);
            }
            return false;
        }
    }
    /// <summary>
    /// Passed as the first argument of the script's Setup. It is shared by the engine, the host and
    /// the running script across all runs of one engine.
    /// </summary>
    public class ScriptEnvironment
    {
        #region Public Members
        /// <summary>
        /// Empty strings instead of null, so FileName and MD5 can be read without null checks.
        /// </summary>
        public ScriptEnvironment()
        {
            MD5 = String.Empty;
            FileName = String.Empty;
        }
        public Status Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }
        public string FileName { get; set; }
        public string MD5 { get; set; }
        public ScriptReport Report { get { return m_Report; } }
        public ScriptInputDlg Input { get { return m_Dlg; } }
        public ScriptYesNoDlg InputYn { get { return m_YnDlg; } }
        public ScriptSnPnDlg InputSnPn { get { return m_SnPnDlg; } }
        public ManualResetEvent StopEvent { get { return m_StopEvent; } }
        /// <summary>
        /// WaitOne(0) tests the event without blocking. It becomes true after StopTask and stays
        /// true until the next run resets StopEvent.
        /// </summary>
        public bool StopRequested { get { return m_StopEvent.WaitOne(0); } }
        public string ProgressMsg
        {
            get { return m_ProgressMsg; }
            set { m_ProgressMsg = value; }
        }
        public int TestLevel
        {
            get { return m_TestLevel; }
            set { m_TestLevel = value; }
        }

        /// <summary>
        /// The engine sets this to "Pass" at the start of each run and to a fail text on an
        /// unexpected exception. Scripts may set their own value, which is printed in the end
        /// banner.
        /// </summary>
        public string ScriptResult
        {
            get { return m_ScriptResult; }
            set { m_ScriptResult = value; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Blocks the script thread for delay milliseconds and does not wake on StopEvent. Only
        /// StopRun's abort cuts the sleep short.
        /// </summary>
        public void Sleep(int delay)
        {
            Thread.Sleep(delay);
        }
        #endregion

        #region Private data
        /// <summary>
        /// Starts at 0 and is changed only by the TestLevel setter.
        /// </summary>
        internal int m_TestLevel = 0;

        internal Agilent.MicroArrayScanner.CommLib.Status m_Status = new Agilent.MicroArrayScanner.CommLib.Status();
        internal ScriptReport m_Report = new ScriptReport();
        internal ScriptInputDlg m_Dlg = new ScriptInputDlg();
        internal ScriptYesNoDlg m_YnDlg = new ScriptYesNoDlg();
        internal ScriptSnPnDlg m_SnPnDlg = new ScriptSnPnDlg();
        /// <summary>
        /// Created once per environment, so every run and every StopTask call share the same event.
        /// </summary>
        private ManualResetEvent m_StopEvent = new ManualResetEvent(false);
        private string m_ProgressMsg = "";
        
        internal string m_ScriptResult = String.Empty;
        #endregion
    }
    #endregion

    #region Laser Temperature Filter

    /// <summary>
    /// For laser on tests, create a classer to filter the noise of laser temperature status reading
    /// </summary>
    public class LaserTemperatureStatusFilter
    {
        #region Public  Properties

        /// <summary>
        /// const data to reduce 'magic number' in code
        /// </summary>
        private const double m_AlwaysGoodTemp = -100;
        /// <summary>
        /// A reading is rejected when it differs from the rolling average by more than this, once
        /// the history is full. For example, with an average of 25.0, a reading of 28.5 differs by
        /// 3.5 and is rejected, while 27.9 differs by 2.9 and is kept.
        /// </summary>
        private const double m_AcceptableJump = 3.0;
        /// <summary>
        /// This is both the size of the rolling history and the number of kept readings needed
        /// before the filter reports a real average.
        /// </summary>
        private const int m_MaxStatusRecorded = 100;
        /// <summary>
        /// The reset point for DiscardCount. Because each kept reading lowers that count by one, it
        /// measures net bad readings, not strictly consecutive ones.
        /// </summary>
        private const int m_MaxStatusDiscarded = 100;

        /// <summary>
        /// Record all temperate status used for average calculation
        /// </summary>
        public List<double> TempRecordList { get { return m_tempRecordList; } }

        /// <summary>
        /// Count of acceptable data, e.g., not be considered as 'discard data point'
        /// </summary>
        public int AverageCount
        {
            // Never exceeds m_MaxStatusRecorded, because RecordTempStatus drops the oldest entries
            // first.
            get { return m_tempRecordList.Count; }
        }

        /// <summary>
        /// Average temperate calculated from temperate status record
        /// </summary>
        public double AverageTemp
        {
            get
            {
                // Returns 0.0 for an empty history, because Enumerable.Average throws
                // InvalidOperationException on an empty list.
                if (m_tempRecordList.Count <= 0)
                {
                    return 0.0;
                }
                return m_tempRecordList.Average();
            }
        }

        /// <summary>
        /// No. of discarded data set when receive unacceptable data
        /// </summary>
        public int DiscardCount { get; set; }

        /// <summary>
        /// Whether a bad reading is still to be logged. Cleared once too many
        /// consecutive bad readings have been discarded.
        /// </summary>
        protected bool NeedLogBadReading { get; set; }

        /// <summary>
        /// Total number of bad readings in the filter output since the
        /// start of the sweep (doesn't count consecutive bad readings
        /// discarded at start with no other readings)
        /// </summary>
        public long TotalDiscards { get; protected set; }

        /// <summary>
        /// Total number of prolongued (eg exceeding m_MaxStatusDiscarded)
        /// bad readings in the filter output since the
        /// start of the sweep 
        /// </summary>
        public long TotalMaxDiscards { get; protected set; }

        #endregion
        #region Private Data

        /// <summary>
        /// Record temperate status used to calculated average temperature
        /// </summary>
        private List<double> m_tempRecordList = new List<double>();

        #endregion

        /// <summary>
        /// NeedLogBadReading starts true, so each bad reading is logged until the first reset.
        /// </summary>
        public LaserTemperatureStatusFilter()
        {
            DiscardCount = 0;
            NeedLogBadReading = true;
            TotalDiscards = 0;
            TotalMaxDiscards = 0;
        }

        /// <summary>
        /// Keeps a sliding window of at most 100 readings by removing the oldest one from the front
        /// before adding the new one.
        /// </summary>
        private void RecordTempStatus(double temp)
        {
            while (TempRecordList.Count >= m_MaxStatusRecorded)
            {
                TempRecordList.RemoveAt(0);
            }
            TempRecordList.Add(temp);
        }

        /// <summary>
        /// receive newTempStatus and return good (removed bad) 
        /// value based on historical temperatrue status
        /// </summary>
        /// <param name="newTempStatus"></param>
        /// <returns></returns>
        public double GetFilteredTemp(double newTempStatus)
        {

            // if newTemp is very different from average of recorded tempstatus then it is a bad temp status.
            // (but only if we have plenty of recent history)
            if (AverageCount >= m_MaxStatusRecorded
                && Math.Abs(newTempStatus - AverageTemp) > m_AcceptableJump)
            {
                // After the first reset, no individual bad readings are logged for the rest of
                // this filter's life.
                if (NeedLogBadReading)
                {
                    Logger.Instance.Log((int)StateInfo.Info.LaserTempBadReading, newTempStatus, AverageTemp);
                }
                // A rejected reading is not added to the history, so it cannot drag the average
                // toward itself.
                DiscardCount++;
                TotalDiscards++;
            }
            else
            {
                // Record newTempStatus as the good status
                RecordTempStatus(newTempStatus);
                // A kept reading cancels one earlier rejection. For example, alternating bad and
                // good readings keep DiscardCount between 0 and 1, so they never trigger a reset.
                if (DiscardCount > 0)
                {
                    DiscardCount--;
                }
            }

            // if too many successive bad data points, then we seem to be stale.
            // so fake things by resetting the recorded temp status and just
            // go with the new data.
            if (AverageCount >= m_MaxStatusRecorded || DiscardCount > m_MaxStatusDiscarded)
            {
                // Reached on the 101st net rejection, for example 101 rejections in a row with no
                // kept readings between them.
                if (DiscardCount > m_MaxStatusDiscarded)
                {
                    TotalMaxDiscards++;
                    Logger.Instance.Log((int)StateInfo.Errs.LaserTempTooManyBadReadings);

                    NeedLogBadReading = false;
                    // After clearing, the next 100 readings are all accepted without any check,
                    // and -100 is returned until the history is full again.
                    m_tempRecordList.Clear();
                    DiscardCount = 0;
                }
            }

            // Every call returns -100 until 100 readings have been kept, whether at start-up or
            // after a reset.
            if (AverageCount < m_MaxStatusRecorded)
            {
                // Not enough data, return -100.0
                return m_AlwaysGoodTemp;
            }
            // Once the history is full, the caller receives the rolling average, not the new
            // reading, even when the new reading was kept.
            return AverageTemp;
        }
    }

    #endregion
}
