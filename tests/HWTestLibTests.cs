using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Xunit;

/// <summary>
/// The hardware test classes (HWTestLib) as the test screens reach them: ScriptEngine compiles the
/// default script text that ExtendedUICtrlBase.StartRunScript makes from a script path.
/// </summary>
[Collection("Instrument")]
public class HWTestLibTests
{
    static HWTestLibTests()
    {
        // ScriptEngine takes the libraries from the program folder, BaseDirectory + "X.dll": the
        // program's BaseDirectory ends in a separator, the test host's does not
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            AppDomain.CurrentDomain.SetData("APPBASE", dir + Path.DirectorySeparatorChar);
    }

    /// <summary>StartRunScript's default text: class "folder_file" of the script path.</summary>
    public static string DefaultScript(string scriptFile)
    {
        scriptFile = scriptFile.Replace('\\', Path.DirectorySeparatorChar);
        string name = Path.GetFileNameWithoutExtension(scriptFile).Replace('-', '_');
        string[] directories = Path.GetDirectoryName(scriptFile).Split(new char[] { '\\', '/' });
        name = (directories[directories.Length - 1] + "_" + name).Replace('-', '_');
        return string.Format("{0} obj = new {1}();\r\n obj.Setup(Env,ScannerMgr);\r\nobj.Run();", name, name);
    }

    public static string Errors(ScriptEngine engine)
    {
        return string.Join("\n", engine.CompileResults.Output.Cast<string>());
    }

    [Fact]
    public void SelfTestSetOfScriptListCompiles()
    {
        // SelfTestCtrl: title row, then "<folder>\<file>.cs,<group>" rows; the test path is
        // ScriptDir + set + "\" + group + "\" + file
        string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReadOnlyConfig", "ScriptList.csv"));
        string[] title = lines[0].Split(',');
        int set = Array.IndexOf(title, "SelfTest");
        Assert.True(set > 0);
        ScriptEngine engine = new ScriptEngine();
        int tests = 0;
        foreach (string line in lines.Skip(1).Where(l => !l.StartsWith("#")))
        {
            string[] cells = line.Split(',');
            if (cells.Length != title.Length || cells[set].Length == 0)
                continue;
            string scriptPath = Globals.ScriptDir + "\\" + title[set] + "\\" + cells[set] + "\\" + Path.GetFileName(cells[0].Replace('\\', '/'));
            engine.Compile(DefaultScript(scriptPath));
            Assert.False(engine.CompileResults.Errors.HasErrors, line + ": " + Errors(engine));
            tests++;
        }
        Assert.True(tests > 0);
    }
}

/// <summary>A hardware test class run through ScriptEngine against the scanner stand-in.</summary>
[Collection("Instrument")]
public class HWTestLibRunTests : IClassFixture<ScannerFixture>
{
    private readonly ScannerFixture m_Fixture;

    public HWTestLibRunTests(ScannerFixture fixture)
    {
        m_Fixture = fixture;
    }

    [Fact]
    public void HardwareTestRunsThroughScriptEngineToItsReport()
    {
        // as SelfTestCtrl runs a test group: session, group summary, then the test's default script
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        string resultsDir = Path.Combine(Path.GetTempPath(), "hwtest-results");
        Directory.CreateDirectory(resultsDir);
        HWTestLibSupport.UpdateSessionInfo(resultsDir, "Self Test", "");
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        support.SetupSummary("SafetyChecks", "SafetyChecks Test Summary", 1);

        ScriptEngine engine = new ScriptEngine();
        engine.ScannerMgr = scannerMgr;
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        engine.Env.TestLevel = 1;
        engine.Compile(HWTestLibTests.DefaultScript(Globals.ScriptDir + "\\SelfTest\\SafetyChecks\\A0_TempChecks.cs"));
        Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
        engine.Run();
        Assert.True(ended.WaitOne(60000));
        HWTestLibSupport.CloseSummary();

        Assert.Contains("- Temperatures Test", output.ToString());
        Assert.Contains(engine.Env.ScriptResult, new[] { "Pass", "Fail" });
        string report = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "SafetyChecks", "TemperaturesReport.html"));
        Assert.Contains("Cassette: ", report);
        Assert.Contains("Overall: Test [", report);
    }
    [Fact]
    public void HWTestTabListsTheShippedScriptsAndRunsATestToItsVerdict()
    {
        // DiagHWTestCtrl.LoadTestSets: each folder of the scripts folder (put in place at start) is a
        // test set, each of its folders a group of .cs tests; Start on one test: session, group
        // summary, StartRunScript's default script, summary closed, session summary
        string set = Directory.GetDirectories(Globals.ScriptDir).Single(d => Path.GetFileName(d) == "SelfTest");
        string group = Directory.GetDirectories(set).Single(d => Path.GetFileName(d) == "SlowStage");
        string test = Directory.GetFiles(group).Single(f => Path.GetFileName(f) == "A2_HomingRepeatability.cs");

        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary("SlowStage", "SlowStage Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(test));
        Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
        engine.Run();
        Assert.True(ended.WaitOne(120000));
        HWTestLibSupport.CloseSummary();
        support.GenerateSessionSummary();

        // its own verdict, not a stop on a code that the lexicon lacks
        Assert.True(engine.Env.ScriptResult == "Pass" || engine.Env.ScriptResult == "Fail", output.ToString());
        string report = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "SlowStage", "Homing Repeatability TestReport.html"));
        Assert.Contains("50 mm Position Repeatability: ", report);
    }

    [Fact]
    public void HWTestTabRunsAMonitorModeTestToItsVerdict()
    {
        // the green laser ladder reads the DAQ's monitor input (input switch at the monitor
        // position, then a calibration acquisition of monitor words) at each laser power
        string test = Directory.GetFiles(Path.Combine(Globals.ScriptDir, "SelfTest", "GreenLaser")).Single(f => Path.GetFileName(f) == "A4_Ladder.cs");
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary("GreenLaser", "GreenLaser Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(test));
        engine.Run();
        Assert.True(ended.WaitOne(180000));
        HWTestLibSupport.CloseSummary();

        Assert.True(engine.Env.ScriptResult == "Pass" || engine.Env.ScriptResult == "Fail", output.ToString());
        string report = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "GreenLaser", "LadderReport.html"));
        Assert.Contains("Green Laser @15 mw: ", report);
    }

    [Fact]
    public void OpticsAlignmentRunsWithTheInstalledViewerToItsReport()
    {
        // the user installs the bench's camera program as
        // <common application data>\Agilent\MicroArrayScanner\Alignment\AlignmentViewer.exe
        string alignDir = Path.Combine(Globals.CommonApplicationDataDir.Replace('\\', '/'), "Alignment");
        Directory.CreateDirectory(alignDir);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlignmentViewer.exe"), Path.Combine(alignDir, "AlignmentViewer.exe"), true);

        // HW Test tab, Mfg-Interactive set: Start on A1 alone, the operator aligns in the viewer
        // and closes it, then Start on A2 alone; each as DiagHWTestCtrl runs one test
        string group = Path.Combine(Globals.ScriptDir, "Mfg-Interactive", "Optics");
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        StringBuilder output = new StringBuilder();
        Func<string, ScriptEngine> start = file =>
        {
            ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
            engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
            AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
            HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
            HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "Mfg-Interactive");
            support.SetupSummary("Optics", "Optics Test Summary", engine.Env.TestLevel);
            engine.Compile(HWTestLibTests.DefaultScript(Directory.GetFiles(group).Single(f => Path.GetFileName(f) == file)));
            engine.Run();
            Assert.True(ended.WaitOne(30000));
            HWTestLibSupport.CloseSummary();
            support.GenerateSessionSummary();
            return engine;
        };
        Assert.Equal("Pass", start("A1_StartAlignment.cs").Env.ScriptResult);
        ScannerFixture.WaitFor(() => File.Exists(Path.Combine(alignDir, "Output.txt")), 30);
        Assert.Equal("Pass", start("A2_FinishAlignment.cs").Env.ScriptResult);

        // the viewer's result lines and its spot images, moved into the report's folder
        string optics = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "Optics");
        string report = File.ReadAllText(Path.Combine(optics, "AlignmentReport.html"));
        Assert.Contains("LaserSpotImage: not measured", report);
        foreach (string image in new[] { "LaserSpotImage.jpg", "PMTSpotImage.jpg", "CompositeSpotImage.jpg" })
        {
            Assert.Contains("<a href=\"Alignment\\" + image + "\">", report);
            Assert.True(File.Exists(Path.Combine(optics, "Alignment", image)), output.ToString());
            Assert.False(File.Exists(Path.Combine(alignDir, image)));
        }
    }

    [Fact]
    public void HWTestTabCalibratesTheSDRamClockToItsVerdict()
    {
        // the SDRAM clock calibration sweeps the clock's DCM phase both ways until it loses lock,
        // reads the SDRAM test pattern at each step and takes the middle of the longest good run
        string test = Directory.GetFiles(Path.Combine(Globals.ScriptDir, "SelfTest", "MainBoard")).Single(f => Path.GetFileName(f) == "C1_SDRamDCM.cs");
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary("MainBoard", "MainBoard Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(test));
        engine.Run();
        Assert.True(ended.WaitOne(120000));
        HWTestLibSupport.CloseSummary();

        Assert.True(engine.Env.ScriptResult == "Pass" || engine.Env.ScriptResult == "Fail", output.ToString());
        string report = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "MainBoard", "SDRAMDCMReport.html"));
        Assert.Contains("SDRAMEyewidth: ", report);
        Assert.Contains("SDRAMStability: ", report);
    }

    [Fact]
    public void HWTestTabRunsATestThatPlotsToItsVerdictAndPlotFiles()
    {
        // the auto-loader board's power-supply test plots each rail's samples, histogram and
        // spectrum with the program's GnuPlot\pgnuplot.exe (Stats.Plot waits for the EMF file)
        string test = Directory.GetFiles(Path.Combine(Globals.ScriptDir, "SelfTest", "AutoLoaderBoard")).Single(f => Path.GetFileName(f) == "A1_PowerSupply.cs");
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary("AutoLoaderBoard", "AutoLoaderBoard Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(test));
        engine.Run();
        Assert.True(ended.WaitOne(120000));
        HWTestLibSupport.CloseSummary();

        Assert.True(engine.Env.ScriptResult == "Pass" || engine.Env.ScriptResult == "Fail", output.ToString());
        string group = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "AutoLoaderBoard");
        Assert.Contains("AL_V5_Mean: ", File.ReadAllText(Path.Combine(group, "Summary.html")));
        // the plot itself, not an empty file left by a failed plot command
        Assert.True(new FileInfo(Directory.GetFiles(group, "AL_V5_Time.emf", SearchOption.AllDirectories).Single()).Length > 0);
    }

    [Fact]
    public void HWTestTabRunsADevelProtocolTestToItsVerdict()
    {
        // the surface slope test takes the shipped Devel-SmallCenter_5um protocol, loads the slide,
        // finds focus on it and traces the autofocus along both stage axes
        string test = Directory.GetFiles(Path.Combine(Globals.ScriptDir, "SelfTest", "AutoFocus")).Single(f => Path.GetFileName(f) == "A3_SurfaceSlope.cs");
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        // SlowStage A2 leaves the slow stage uninitialized: the diagnostic stage panel's Home
        // (DoHome: lock, Home, Hold) makes it ready again
        SlowStageClass slowStage = scannerMgr.Instrument.SlowStage;
        Assert.True(slowStage.SetLock());
        slowStage.Home();
        slowStage.Hold();
        slowStage.ReleaseLock();
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary("AutoFocus", "AutoFocus Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(test));
        engine.Run();
        Assert.True(ended.WaitOne(180000));
        HWTestLibSupport.CloseSummary();

        Assert.True(engine.Env.ScriptResult == "Pass" || engine.Env.ScriptResult == "Fail", output.ToString());
        string report = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "AutoFocus", "Surface Slope TestReport.html"));
        Assert.True(report.Contains("Max_Combined_Slope: "), output.ToString());
    }

    /// <summary>Start on one test of the SelfTest set, as DiagHWTestCtrl runs it: session, group summary, default script.</summary>
    private ScriptEngine RunSelfTest(string group, string file, StringBuilder output, ScriptYesNoDlg.DlgDelegate yesNo = null, ScriptInputDlg.DlgDelegate input = null)
    {
        ScannerMgrClass scannerMgr = m_Fixture.ScannerMgr;
        ScriptEngine engine = new ScriptEngine { ScannerMgr = scannerMgr };
        engine.Env.Report.ConsoleWriter = s => { lock (output) output.Append(s); };
        engine.Env.InputYn.ShowYnDialog = yesNo;
        engine.Env.Input.ShowDialog = input;
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(scannerMgr.Instrument.SerialNumber);
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "HW Test", "SelfTest");
        support.SetupSummary(group, group + " Test Summary", engine.Env.TestLevel);
        engine.Compile(HWTestLibTests.DefaultScript(Directory.GetFiles(Path.Combine(Globals.ScriptDir, "SelfTest", group)).Single(f => Path.GetFileName(f) == file)));
        engine.Run();
        Assert.True(ended.WaitOne(120000));
        HWTestLibSupport.CloseSummary();
        return engine;
    }

    [Fact]
    public void HWTestTabRunsTheAutofocusStepResponseToItsVerdict()
    {
        // the step response asks for a 100,000,000-sample trace and takes the second or so that
        // it ran, in which the closed-loop step rises; the slow stage is made ready as in A3's test
        SlowStageClass slowStage = m_Fixture.ScannerMgr.Instrument.SlowStage;
        Assert.True(slowStage.SetLock());
        slowStage.Home();
        slowStage.Hold();
        slowStage.ReleaseLock();
        StringBuilder output = new StringBuilder();
        Assert.True(RunSelfTest("AutoFocus", "A5_StepResp.cs", output).Env.ScriptResult == "Pass", output.ToString());
        string trace = Directory.GetFiles(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "AutoFocus"), "AF_StepResp_Trace.txt", SearchOption.AllDirectories).Single();
        Assert.InRange(File.ReadAllLines(trace).Length, 12500, 100000);
        // the trace holds a second (12.5 kHz) before the step it commands and a second after
        double[] commanded = File.ReadAllLines(trace).Select(l => double.Parse(l.Split('\t')[1], CultureInfo.InvariantCulture)).ToArray();
        int edge = Enumerable.Range(1, commanded.Length - 1).First(i => commanded[i] > commanded[i - 1]);
        Assert.True(edge >= 12000 && commanded.Length - edge >= 12000, string.Format("step at sample {0} of {1}", edge, commanded.Length));
    }

    [Fact]
    public void HWTestTabRunsALoaderMotionTestToItsVerdictFromItsMoves()
    {
        // G1 traces the loader's moves between ReadyToLoad (80 mm) and LoadComplete (50 mm) and
        // takes its position error statistics and plot from the trace's move regions
        StringBuilder output = new StringBuilder();
        Assert.True(RunSelfTest("AutoLoader", "G1_LoaderHomeAndLoadPositions.cs", output).Env.ScriptResult == "Passed", output.ToString());
        string group = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "AutoLoader");
        double[] moving = File.ReadAllLines(Directory.GetFiles(group, "LoaderLoadingMotionTest.txt", SearchOption.AllDirectories).Single())
            .Where(l => l.Contains(".ModeMove")).Select(l => double.Parse(l.Split('\t')[2], CultureInfo.InvariantCulture)).ToArray();
        Assert.True(moving.Length > 100 && moving.Max() > 0.079 && moving.Any(p => p > 0.051 && p < 0.079));
        Assert.Contains("Commanded/Actual Position Error: Max = 0.000 mm", File.ReadAllText(Directory.GetFiles(group, "LoaderMotionReport.html", SearchOption.AllDirectories).Single()));
    }

    [Fact]
    public void HWTestTabRecordsATestCancelledAtItsStartPromptAsAborted()
    {
        // the operator answers No at the test's start prompt, so the test does not run
        StringBuilder output = new StringBuilder();
        Assert.True(RunSelfTest("AutoLoader", "F2_FindLoadCompletePosition.cs", output, (msg, yn) => false).Env.ScriptResult == "Aborted", output.ToString());
        // the load and eject test asks for its number of cycles first
        Assert.True(RunSelfTest("AutoLoader", "G5_LoadAndEjectSlides.cs", output, (msg, yn) => false, msg => "1").Env.ScriptResult == "Aborted", output.ToString());
        Assert.True(RunSelfTest("AutoLoader", "G4_SlotSensorAndSlidePresence.cs", output, (msg, yn) => false).Env.ScriptResult == "Aborted", output.ToString());
        Assert.True(RunSelfTest("PMTBoard", "D2_RefLightIntensityMeasuring.cs", output, (msg, yn) => false, msg => "10").Env.ScriptResult == "Aborted", output.ToString());
    }

    [Fact]
    public void HWTestTabRecordsAFailedTestAsFailInItsResultAndClosedReport()
    {
        // E1's slot load positions from the stand-in's trace fail its validation, as its report says
        StringBuilder output = new StringBuilder();
        Assert.True(RunSelfTest("AutoLoader", "E1_CassetteTabSensorPosMapping.cs", output).Env.ScriptResult == "Fail", output.ToString());
        // a datum entry of 0 is rejected; the report is closed with its verdict
        Assert.True(RunSelfTest("Misc", "SetDatumPositionManually.cs", output, null, msg => "0").Env.ScriptResult == "Fail", output.ToString());
        Assert.Contains("Overall: Test [", File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "Misc", "SetDatumPositionManuallyReport.html")));
    }

    [Fact]
    public void StatusMonitorWritesTheRowsOfAShortRunWhenClosed()
    {
        // the laser warm-up test logs a few seconds of laser status and reads the file back
        StatusMonitorClass monitor = m_Fixture.ScannerMgr.Instrument.StatusMonitor;
        string file = Path.Combine(Globals.TestOutputDir, "monitor.csv");
        monitor.Configure(new List<int> { 0x04030442 }, file, 1);
        Thread.Sleep(500);
        monitor.CloseLogFile();

        string[] rows = File.ReadAllLines(file);
        Assert.Equal("TimeStamp," + Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon.Instance[0x04030442].FQName, rows[0]);
        Assert.True(rows.Length > 2);

        // a path with a folder keyword, under a decimal comma culture: the rows keep their columns
        // and the plot reads the file written
        CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try { monitor.Configure(new List<int> { 0x04030442 }, "(SMDataDir)\\monitor.csv", 1); Thread.Sleep(500); monitor.CloseLogFile(); }
        finally { CultureInfo.DefaultThreadCurrentCulture = culture; }
        Assert.All(File.ReadAllLines(Path.Combine(Globals.SMDataDir, "monitor.csv")).Skip(1), row => Assert.Equal(2, row.Split(',').Length));
        monitor.PlotSMLog(new int[] { 2 }, new double[] { 1000.0 }, "Power", false, false);
        Assert.True(File.Exists(Path.Combine(Globals.SMDataDir, "monitor.csv.emf")));
    }
}
