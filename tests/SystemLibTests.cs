using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Lasers = Agilent.MicroArrayScanner.SubSysLib.Lasers;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;
using CassetteStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Cassette.States;
using ScanStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Scan.States;
using CollateStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Collate.States;
using ErrorStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Error.States;
using WorkflowResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult;
using LaserModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes;
using GreenLaserModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes;
using RedChannelFlash = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel.Flash;
using MgrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Errs;
using StateErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo.Errs;
using Xunit;

/// <summary>
/// The program's start as MainWindow does it (log messages, scanner manager, configuration, scan
/// configuration, instrument configuration from the stand-in instrument, state machines), against
/// the scanner stand-in with slides in slots 1 and 2 (slot 2's labelled with a barcode of a
/// design the data link knows); in normal mode or, as the AllowDiag start mode does it, with
/// diagnostics allowed.
/// </summary>
public class ScannerFixture : IDisposable
{
    public const string Slot2Barcode = "16543210000042";     // AMADID 654321: Standard_Green_10um
    public ScannerStandIn.StandIn StandIn { get; private set; }
    public ScannerMgrClass ScannerMgr { get; private set; }
    private readonly int m_FtpPid;

    public ScannerFixture() : this(false)
    {
    }

    internal ScannerFixture(bool allowDiag)
    {
        // the instrument: its file storage (FTP at the shipped host configuration's address) and
        // the stand-in scan server with slides in slots 1 and 2
        UtilLibSetup.Init();
        string testDir = AppDomain.CurrentDomain.BaseDirectory;
        ConfigMgrClass.Instance.LoadAppConfig(Globals.ApplicationConfigPath);
        string[] ftp = ConfigMgrClass.Instance.FtpUtils.ipAddress.Split(':');
        string port = ftp.Length > 1 ? ftp[1] : "21";
        string ftpRoot = Path.Combine(Path.GetTempPath(), "scanner-ftp-" + port);
        string script = Path.GetFullPath(Path.Combine(testDir, "..", "..", "stubs", "InstrumentFtp", "start.sh"));
        Process start = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" {1} \"{2}\" \"{3}\" {4}", script, port, ftpRoot, testDir, ftp[0])) { UseShellExecute = false });
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
        m_FtpPid = int.Parse(File.ReadAllText(ftpRoot + ".pid").Trim());    // the FTP server this fixture started
        StandIn = ScannerStandIn.Program.Create(new[] { ConfigMgrClass.Instance.AppConfig.GetInt(202245058).ToString(), "--address=" + ConfigMgrClass.Instance.AppConfig.GetString(202245057), "--slots=1,2", "--barcodes=2:" + Slot2Barcode });
        StandIn.Start();

        // MainWindow's order; the log message table starts empty as in a new process
        LogMsgs.Msgs.Clear();
        ScannerMgrClass.BuildAllLogMsgs();
        ScannerMgr = new ScannerMgrClass(allowDiag);
        Logger.Instance.Configure(false);
        ScannerMgr.Configure(Globals.ApplicationConfigPath);
        ScannerMgr.m_LaserOffTimeout = ScannerMgr.AppConfig.GetInt(202245572) * 60;
        ScannerMgr.LoadScanConfig(false);
        ScannerMgr.LoadReadOnlyDeafultConfig();
        ScannerMgr.ConfigureInstrument();
        ScannerMgr.ConfigMgr.TryFtpService();
        CommLayer.Instance.TryTcpConnection(ScannerMgr.AppConfig.GetString(202245057), ScannerMgr.AppConfig.GetInt(202245058));
        ScannerMgr.ConfigMgr.CheckScannerFWVersion();
        ScannerMgr.LoadReadWriteConfig();
        ScannerMgr.ConfigureInstrument();
        ScannerMgr.StartSMProc(SystemStates.StartUp);
        WaitFor(() => ScannerMgr.MainState == SystemStates.Idle || ScannerMgr.MainState == SystemStates.Diagnostic
            || ScannerMgr.MainState == SystemStates.Error || ScannerMgr.MainState == SystemStates.Offline, 120);
    }

    public static void WaitFor(Func<bool> done, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        bool ok;
        while (!(ok = done()) && DateTime.Now < end)
            Thread.Sleep(50);
        Assert.True(ok);
    }

    public void Dispose()
    {
        if (ScannerMgr.StateMachineExitStatus())
            ScannerMgr.OnExit();
        StandIn.Stop();
        try
        {
            Process.GetProcessById(m_FtpPid).Kill();
        }
        catch (ArgumentException)
        {
            // already gone
        }
    }
}

[Collection("Instrument")]
public class SystemLibTests : IClassFixture<ScannerFixture>
{
    private readonly ScannerFixture m_Fixture;
    private ScannerMgrClass ScannerMgr { get { return m_Fixture.ScannerMgr; } }

    public SystemLibTests(ScannerFixture fixture)
    {
        m_Fixture = fixture;
    }

    private SlotClass ReadySlot(int index, string protocol, string outputPath)
    {
        SlotClass slot = ScannerMgr.SlotMgr.Slots[index];
        slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(protocol);
        slot.OutputPath = outputPath;
        Assert.Equal(SlotStateType.SLOT_READY, slot.CurState);
        return slot;
    }

    private void WaitForScanQueueDone(int seconds)
    {
        ScannerFixture.WaitFor(() => ScannerMgr.SlotMgr.ScanQueue.Count == 0 && ScannerMgr.SlotMgr.ScanningSlot == null
            && ScannerMgr.MainState == SystemStates.Idle, seconds);
    }

    [Fact]
    public void StartsConnectsInitializesAndWarmsUp()
    {
        Assert.Equal(SystemStates.Idle, ScannerMgr.MainState);
        Assert.True(ScannerMgr.Connected);
        Assert.Equal("StandIn-0001", ScannerMgr.SerialNumber);
        Assert.Equal(CassetteStates.Ready, ScannerMgr.CassetteState);
        // slides found in slots 1 and 2, none in slot 3
        Assert.NotEqual(SlotStateType.SLOT_AVAILABLE, ScannerMgr.SlotMgr.Slots[0].CurState);
        Assert.Equal(SlotStateType.SLOT_AVAILABLE, ScannerMgr.SlotMgr.Slots[2].CurState);
        // the barcodes read at initialization give slot 2 its design's protocol
        Assert.Equal(ScannerFixture.Slot2Barcode, ScannerMgr.SlotMgr.Slots[1].Barcode);
        Assert.Equal("Standard_Green_10um", ScannerMgr.SlotMgr.Slots[1].ScanProtocolName);
    }

    [Fact]
    public void DoorOpensAndClosesAndTheBarcodesAreRead()
    {
        ScannerMgr.DoorClick = true;
        ScannerFixture.WaitFor(() => ScannerMgr.CassetteState == CassetteStates.Open, 60);
        Assert.True(ScannerMgr.IsDoorOpen);

        // a slide labelled with a barcode of a known design goes into slot 4 while the door is open
        const string barcode = "25123450000007";     // AMADID 12345: Standard_RedGreen_5um
        m_Fixture.StandIn.InsertSlide(4, barcode);
        ScannerMgr.DoorClick = true;
        ScannerFixture.WaitFor(() => ScannerMgr.CassetteState == CassetteStates.Ready, 60);
        Assert.True(ScannerMgr.IsDoorClosed);
        Assert.Equal(SystemStates.Idle, ScannerMgr.MainState);
        SlotClass slot = ScannerMgr.SlotMgr.Slots[3];
        Assert.Equal(barcode, slot.Barcode);
        Assert.Equal("Standard_RedGreen_5um", slot.ScanProtocolName);
        Assert.Equal(SlotStateType.SLOT_READY, slot.CurState);
    }

    [Fact]
    public void QueuedSlotIsLoadedScannedEjectedAndCollatedIntoTheOutputFolder()
    {
        string output = Path.Combine(Path.GetTempPath(), "SystemLibScan-" + Guid.NewGuid().ToString("N"));
        System.Collections.Generic.List<string> scanPane = new System.Collections.Generic.List<string>();
        try
        {
            // MainWindow's InitLog: the scan log pane and file
            Logger.Instance.InitScanLogViewer((msg, level) => { lock (scanPane) scanPane.Add(msg); });
            // the whole-slide protocol
            SlotClass slot = ReadySlot(0, "Standard_RedGreen_5um", output);
            slot.SlideID = "JobSlide";
            ScannerMgr.SlotMgr.UpdateScanQueue(slot, ScanQueueAction.EnQueue, 0);
            WaitForScanQueueDone(600);
            Assert.Equal(SlotStateType.SLOT_COMPLETE, slot.CurState);
            // the name is reserved before the scan (the protocol's naming prefix: slide ID, scan
            // date and time, then the sequence number); the collated image is put there at the end
            string tif = Directory.GetFiles(output, "*.tif").Single();
            Assert.Matches(@"^JobSlide_\d{14}_S001\.tif$", Path.GetFileName(tif));
            ScannerFixture.WaitFor(() => new FileInfo(tif).Length > 1000 && ScannerMgr.CollateState == CollateStates.Ready, 300);
            // the completed scan's lines in the scan log (its image file among them)
            ScannerFixture.WaitFor(() => { lock (scanPane) return scanPane.Any(m => m.Contains(Path.GetFileName(tif)))
                && ReadShared(Path.Combine(Globals.LogDir, "ScanLog.csv")).Contains(Path.GetFileName(tif)); }, 10);
        }
        finally
        {
            Logger.Instance.InitScanLogViewer(null);
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void StopImmediatelyAbortsTheRunningScan()
    {
        string output = Path.Combine(Path.GetTempPath(), "SystemLibStop-" + Guid.NewGuid().ToString("N"));
        try
        {
            SlotClass slot = ReadySlot(1, "Standard_Green_10um", output);
            ScannerMgr.SlotMgr.UpdateScanQueue(slot, ScanQueueAction.EnQueue, 0);
            ScannerFixture.WaitFor(() => ScannerMgr.ScanState == ScanStates.Scanning || ScannerMgr.MainState == SystemStates.Idle && ScannerMgr.SlotMgr.ScanQueue.Count == 0, 300);
            Assert.Equal(ScanStates.Scanning, ScannerMgr.ScanState);
            ScannerMgr.StopImmediateClick = true;
            WaitForScanQueueDone(300);
            Assert.Equal(SlotStateType.SLOT_CANCELLED, slot.CurState);
            Assert.Empty(ScannerMgr.SlotMgr.ScanQueue);
            // the image file name reserved for the scan is given up again
            Assert.Empty(Directory.GetFiles(output));
        }
        finally
        {
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void LasersGoToStandbyAfterTheIdleTimeOutAndWarmUpOnRequest()
    {
        ScannerMgr.m_LaserOffTimeout = 1;
        ScannerFixture.WaitFor(() => ScannerMgr.MainState == SystemStates.LasersOff, 60);
        Assert.Equal(LaserModes.ModeStandby, ScannerMgr.Instrument.RedLaser.Mode);
        Assert.Equal(GreenLaserModes.ModeStandby, ScannerMgr.Instrument.GreenLaser.Mode);
        ScannerMgr.m_LaserOffTimeout = 0;
        ScannerMgr.m_bSwitchOnLasersManually = true;
        ScannerFixture.WaitFor(() => ScannerMgr.MainState == SystemStates.Idle, 120);
        Assert.Equal(LaserModes.ModeEnabled, ScannerMgr.Instrument.RedLaser.Mode);
    }

    [Fact]
    public void ScanSlotWorkflowOfTheScanCheckScan()
    {
        string output = Path.Combine(Path.GetTempPath(), "SystemLibScanSlot-" + Guid.NewGuid().ToString("N"));
        try
        {
            // the scan check script (CO7): the scan slot workflow calibrates, loads, focuses (as
            // the instrument configuration's DoFindFocus says), scans and ejects
            SlotClass check = new SlotClass(1);
            check.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
            check.OutputPath = output;
            ScanSlotWf wf = new ScanSlotWf(check, ScannerMgr);
            wf.Start(null);
            Assert.True(wf.WaitForCompletion(600000));
            Assert.Equal(WorkflowResult.ResultCodes.Success, wf.WfResult);
            Assert.Equal(ScanStateType.SCAN_SCANNED, check.ScanState);
            Assert.True(ScannerMgr.Instrument.Cassette.IsSlidePresent(0));
        }
        finally
        {
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void ScanSlotWorkflowFailsWhenFocusFailsAndTheSlideIsEjected()
    {
        // a region without autofocus positions (nor package defaults) fails the focus; the slide
        // is ejected and the workflow must not report success
        bool doFindFocus = ScannerMgr.Instrument.SAP.DoFindFocus;
        ScannerMgr.Instrument.SAP.DoFindFocus = true;
        SlotClass slot = new SlotClass(1);
        slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
        ScanRegionClass region = slot.ScanProtocol.ScanRegion;
        var afPositions = region.AFPositions;
        var defaultPositions = region.ChipPackage.DefaultAFPositions;
        try
        {
            region.AFPositions = new System.Collections.Generic.List<AFLocation>();
            region.ChipPackage.DefaultAFPositions = new System.Collections.Generic.List<AFLocation>();
            ScanSlotWf wf = new ScanSlotWf(slot, ScannerMgr);
            wf.Start(null);
            Assert.True(wf.WaitForCompletion(120000));
            Assert.Equal(WorkflowResult.ResultCodes.ActivityFailed, wf.WfResult);
            Assert.True(ScannerMgr.Instrument.Cassette.IsSlidePresent(0));
        }
        finally
        {
            region.AFPositions = afPositions;
            region.ChipPackage.DefaultAFPositions = defaultPositions;
            ScannerMgr.Instrument.SAP.DoFindFocus = doFindFocus;
        }
    }

    [Fact]
    public void ScanSlideWorkflowFailsWhenTheRecalibrationOfASecondAttemptFails()
    {
        // the ADC offsets fail their check (no tolerance), so the calibration before a second
        // attempt's scan fails and the scan slide workflow must not report success
        CalibActivitiesParamsClass cap = ScannerMgr.Instrument.CAP;
        bool doADCCal = cap.DoADCCal;
        double tolerance = cap.OffsetRelToleranceError;
        cap.DoADCCal = true;
        cap.OffsetRelToleranceError = 0;
        try
        {
            SlotClass slot = new SlotClass(1);
            slot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
            slot.SecondAttempt = true;
            ScanSlideWf wf = new ScanSlideWf(slot, ScannerMgr);
            wf.Start(null);
            Assert.True(wf.WaitForCompletion(120000));
            Assert.Equal(WorkflowResult.ResultCodes.WorkflowFailed, wf.WfResult);
        }
        finally
        {
            cap.DoADCCal = doADCCal;
            cap.OffsetRelToleranceError = tolerance;
        }
    }

    [Fact]
    public void StateSnapshotCalibrationWarningsResetAndRecentErrors()
    {
        // the safety monitor reads the instrument's temperatures and fans against the limits of
        // the instrument configuration
        Assert.Equal(40d, ScannerMgr.LaserTempWarningLimit);
        Assert.Equal(20d, ScannerMgr.SystemFanAlarmLimit);
        Assert.Equal("OK", ScannerMgr.GetStatus(ScannerMgr.SystemFanSpeed, ScannerMgr.SystemFanWarningLimit, ScannerMgr.SystemFanAlarmLimit));
        Assert.Equal(ErrorStates.Monitoring, ScannerMgr.ErrorState);

        // State Snapshot: the machines' states, the instrument's own dump (a file of its own), the
        // full status with the laser temperature and the configuration
        string snapshot = File.ReadAllText(ScannerMgr.DumpSystemStateSnapshot());
        Assert.Contains("ErrorState = Monitoring", snapshot);
        Assert.Contains("OK [30.00]", snapshot);
        string instrumentDump = snapshot.Split('\n').Select(l => l.Trim()).First(l => l.Contains("Snapshot-") && l.EndsWith(".csv"));
        Assert.NotEqual(0, new FileInfo(instrumentDump).Length);

        // Reset Calibration Warnings: a PMT calibration that failed leaves its flag in the
        // instrument configuration; the reset clears both
        ScannerMgr.Instrument.RedChannel.CalibrationError = true;
        ScannerMgr.InstrumentConfig.SetInt((int)RedChannelFlash.CalibrationError, 1);
        ScannerMgr.ResetCalibWarnings();
        Assert.False(ScannerMgr.Instrument.RedChannel.CalibrationError);
        Assert.Equal(0, ScannerMgr.InstrumentConfig.GetInt((int)RedChannelFlash.CalibrationError));

        // Show Recent Errors writes the logger's error list: an error the program met is in it
        string missing = Path.Combine(Path.GetTempPath(), "NoSuchConfig-" + Guid.NewGuid().ToString("N") + ".xml");
        Assert.Throws<ScannerException>(() => ScannerMgr.Configure(missing));
        ScannerFixture.WaitFor(() => Logger.Instance.ErrorList.ToArray().Any(e => e.Contains(Path.GetFileName(missing))), 30);
    }

    [Fact]
    public void SystemUserAndScanLogsAreWrittenAndOldFilesRemoved()
    {
        // files past the retention period in the log and trace data folders, and a recent one
        string oldLog = Path.Combine(Globals.LogDir, "Old-" + Guid.NewGuid().ToString("N") + ".csv");
        string oldTrace = Path.Combine(Globals.TraceDataDir, "Old-" + Guid.NewGuid().ToString("N") + ".csv");
        string recentTrace = Path.Combine(Globals.TraceDataDir, "Recent-" + Guid.NewGuid().ToString("N") + ".csv");
        foreach (string file in new[] { oldLog, oldTrace, recentTrace })
            File.WriteAllText(file, "x");
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-400));
        File.SetLastWriteTime(oldTrace, DateTime.Now.AddDays(-400));
        System.Collections.Generic.List<string> userPane = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> scanPane = new System.Collections.Generic.List<string>();
        try
        {
            // MainWindow's InitLog
            Logger.Instance.Configure(false);
            Logger.Instance.RemoveOldFiles();
            Logger.Instance.InitSysLogViewer((msg, level) => { }, header => { });
            Logger.Instance.InitUserLogViewer((msg, level) => { lock (userPane) userPane.Add(msg); });
            Logger.Instance.InitScanLogViewer((msg, level) => { lock (scanPane) scanPane.Add(msg); });
            Assert.False(File.Exists(oldLog));
            Assert.False(File.Exists(oldTrace));
            Assert.True(File.Exists(recentTrace));

            // a message for the user and a scan report line (the image file of a scan)
            string marker = "Sensor" + Guid.NewGuid().ToString("N");
            Logger.Instance.Log((int)StateErrs.HighTempWarning, marker, 50.0, 40.0);
            Logger.Instance.Log(0x0C030004, marker + ".tif");
            ScannerFixture.WaitFor(() => { lock (userPane) lock (scanPane) return userPane.Any(m => m.Contains(marker)) && scanPane.Any(m => m.Contains(marker + ".tif")); }, 30);
            string sysLog = ReadShared(Logger.Instance.CurSysLogFilePath);
            Assert.Contains(marker + " is 50.00", sysLog);
            Assert.Contains(marker + ".tif", sysLog);
            string scanLog = ReadShared(Path.Combine(Globals.LogDir, "ScanLog.csv"));
            Assert.Contains(marker + ".tif", scanLog);
            Assert.DoesNotContain(marker + " is 50.00", scanLog);
        }
        finally
        {
            Logger.Instance.InitUserLogViewer(null);
            Logger.Instance.InitScanLogViewer(null);
            File.Delete(recentTrace);
        }
    }

    private static string ReadShared(string file)
    {
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader sr = new StreamReader(fs))
            return sr.ReadToEnd();
    }

    [Fact]
    public void ScriptEngineRunsAScriptThatMovesAnAxisAndReportsCompileErrorsAndAFailedRun()
    {
        ScriptEngine engine = new ScriptEngine { ScannerMgr = ScannerMgr };
        System.Text.StringBuilder report = new System.Text.StringBuilder();
        engine.Env.Report.ConsoleWriter = text => { lock (report) report.AppendLine(text); };
        AutoResetEvent done = engine.SetupEndOfRunCallback(null);

        engine.Compile("FS.Move(0.012);\nPrint(string.Format(\"at {0:F4}\", FS.CurrentPosition));");
        Assert.False(engine.CompileResults.Errors.HasErrors, string.Join("\n", engine.CompileResults.Output.Cast<string>()));
        engine.Run();
        Assert.True(done.WaitOne(60000));
        Assert.True(engine.Env.ScriptResult == "Pass", report.ToString());
        Assert.Contains("at 0.0120", report.ToString());
        Assert.Equal(0.012, ScannerMgr.Instrument.FastStage.CurrentPosition, 4);

        engine.Compile("FS.MoveNowhere();");
        Assert.True(engine.CompileResults.Errors.HasErrors);
        // the script window shows the compiler's "(line,col): error ..." lines
        Assert.Contains(engine.CompileResults.Output.Cast<string>(), line => line.Contains("): error ") && line.Contains("MoveNowhere"));

        // a run after the failed compile ends as failed and still signals its end
        engine.Run();
        Assert.True(done.WaitOne(60000));
        Assert.False(engine.ScriptTaskRunning);
        Assert.StartsWith("Fail", engine.Env.ScriptResult);

        // a list whose text ends with a newline compiles its files; a list run of a script without
        // Run (the advanced list's own text) ends as failed and still signals its end
        string listed = Path.Combine(Globals.TestOutputDir, "listed.cs");
        File.WriteAllText(listed, "Print(\"listed\");");
        engine.Compile("//list\r\n" + listed + "\r\n");
        Assert.False(engine.CompileResults.Errors.HasErrors);
        engine.RunMulti(new System.Collections.Generic.List<string> { "//advancedlist\r\nA1.cs\r\n" });
        Assert.True(done.WaitOne(60000));
        Assert.False(engine.ScriptTaskRunning);
        Assert.StartsWith("Fail", engine.Env.ScriptResult);
    }

    [Fact]
    public void NoHighResolutionLicenseWithoutAValidLicenseFile()
    {
        Assert.False(ScannerMgr.HasHiResLicense);
        string dir = Globals.CommonApplicationDataDir + "\\License";
        string file = Path.Combine(dir, "ScannerLicense.lic");
        bool existed = File.Exists(file);
        string saved = existed ? File.ReadAllText(file) : null;
        try
        {
            // a file that names this scanner and the high resolution licence but is not signed
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "LicenseType=eTypeHiRes\nSerialNumber=" + ScannerMgr.SerialNumber
                + "\nExpirationDate=2099-01-01\nSignature=" + Convert.ToBase64String(new byte[128]) + "\n");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.False(ScannerMgr.HasHiResLicense);
        }
        finally
        {
            if (existed)
                File.WriteAllText(file, saved);
            else
                File.Delete(file);
        }
    }
}

[Collection("Instrument")]
public class SystemLibExitTests
{
    [Fact]
    public void ExitStopsTheStateMachinesAndShutsTheInstrumentDown()
    {
        ScannerFixture fixture = new ScannerFixture();
        try
        {
            Assert.True(fixture.ScannerMgr.CanExit);
            fixture.ScannerMgr.OnExit();
            Assert.False(fixture.ScannerMgr.StateMachineExitStatus());
            Assert.Equal(SystemStates.Exit, fixture.ScannerMgr.MainState);
            Assert.False(fixture.ScannerMgr.Connected);
            // the shutdown left the lasers in standby
            Assert.Equal(LaserModes.ModeStandby, fixture.ScannerMgr.Instrument.RedLaser.Mode);
            Assert.Equal(GreenLaserModes.ModeStandby, fixture.ScannerMgr.Instrument.GreenLaser.Mode);
        }
        finally
        {
            fixture.Dispose();
        }
    }
}

[Collection("Instrument")]
public class SystemLibDiagnosticModeTests
{
    [Fact]
    public void ScanTestTabScansTheSlideOfSlot1AndCollatesItsImage()
    {
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "SystemLibScanTest-" + Guid.NewGuid().ToString("N"));
        try
        {
            // DiagScanTestCtrl (Scan Test tab, diagnostic mode) OnStartScanClicked: a slot of its
            // own for the slide in slot 1, the PMTs calibrated (Skip PMT calibration unticked),
            // the lasers at the default 13 mW; DoScan runs DoScanSlotWorkflows, DoCollate collates
            // and submits the scan
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Assert.Equal(SystemStates.Diagnostic, mgr.MainState);
            Directory.CreateDirectory(output);
            SlotClass slot = new SlotClass(1);
            slot.CurScanType = ScanType.SCANTYPE_NORMAL;
            slot.SetSlotNumber(1);
            slot.OutputPath = output;
            slot.CurState = SlotStateType.SLOT_SCANNING;
            slot.UpdateBarcode("", true);
            slot.UpdateBarcode("", false);
            mgr.Instrument.CAP.DoPMTCal = true;
            foreach (Lasers laser in new[] { (Lasers)mgr.Instrument.RedLaser, (Lasers)mgr.Instrument.GreenLaser })
            {
                laser.Enable();
                laser.SetPower(13 * 0.001);
            }
            slot.ScanProtocol = mgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
            Assert.Equal(WorkflowResult.ResultCodes.Success, mgr.DoScanSlotWorkflows(slot, false, false, null, null));
            Assert.Equal(ScanStateType.SCAN_SCANNED, slot.ScanState);
            Assert.True(mgr.Instrument.Cassette.IsSlidePresent(0));

            ScanClass scan = slot.GetCurrentScanForCollating();
            ((InstrumentBase)mgr.Instrument).CollateScan(scan, 10000);
            ((InstrumentBase)mgr.Instrument).SubmitResults(mgr, scan, 10000);
            Assert.True(new FileInfo(Directory.GetFiles(output, "*.tif").Single()).Length > 1000);
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }
}
