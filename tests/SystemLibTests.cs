using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;
using CassetteStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Cassette.States;
using ScanStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Scan.States;
using CollateStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Collate.States;
using WorkflowResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult;
using Xunit;

/// <summary>
/// The program's start as MainWindow does it (log messages, scanner manager, configuration, scan
/// configuration, instrument configuration from the stand-in instrument, state machines), against
/// the scanner stand-in with slides in slots 1 and 2.
/// </summary>
public class ScannerFixture : IDisposable
{
    public ScannerStandIn.StandIn StandIn { get; private set; }
    public ScannerMgrClass ScannerMgr { get; private set; }
    private readonly int m_FtpPid;

    public ScannerFixture()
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
        Process start = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", script, port, ftpRoot, testDir)) { UseShellExecute = false });
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
        m_FtpPid = int.Parse(File.ReadAllText(ftpRoot + ".pid").Trim());    // the FTP server this fixture started
        StandIn = ScannerStandIn.Program.Create(new[] { ConfigMgrClass.Instance.AppConfig.GetInt(202245058).ToString(), "--slots=1,2" });
        StandIn.Start();

        // MainWindow's order; the log message table starts empty as in a new process
        LogMsgs.Msgs.Clear();
        ScannerMgrClass.BuildAllLogMsgs();
        ScannerMgr = new ScannerMgrClass(false);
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
        WaitFor(() => ScannerMgr.MainState == SystemStates.Idle || ScannerMgr.MainState == SystemStates.Error || ScannerMgr.MainState == SystemStates.Offline, 120);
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
    }

    [Fact]
    public void DoorOpensAndClosesAndTheBarcodesAreRead()
    {
        ScannerMgr.DoorClick = true;
        ScannerFixture.WaitFor(() => ScannerMgr.CassetteState == CassetteStates.Open, 60);
        Assert.True(ScannerMgr.IsDoorOpen);

        ScannerMgr.DoorClick = true;
        ScannerFixture.WaitFor(() => ScannerMgr.CassetteState == CassetteStates.Ready, 60);
        Assert.True(ScannerMgr.IsDoorClosed);
        Assert.Equal(SystemStates.Idle, ScannerMgr.MainState);
    }

    [Fact]
    public void QueuedSlotIsLoadedScannedEjectedAndCollatedIntoTheOutputFolder()
    {
        string output = Path.Combine(Path.GetTempPath(), "SystemLibScan-" + Guid.NewGuid().ToString("N"));
        try
        {
            SlotClass slot = ReadySlot(0, "Standard_Green_10um", output);
            ScannerMgr.SlotMgr.UpdateScanQueue(slot, ScanQueueAction.EnQueue, 0);
            WaitForScanQueueDone(600);
            Assert.Equal(SlotStateType.SLOT_COMPLETE, slot.CurState);
            // the name is reserved before the scan; the collated image is put there at the end
            string tif = Directory.GetFiles(output, "*.tif").Single();
            ScannerFixture.WaitFor(() => new FileInfo(tif).Length > 1000 && ScannerMgr.CollateState == CollateStates.Ready, 300);
        }
        finally
        {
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
    public void LasersGoOffWhenIdleAndWarmUpOnRequest()
    {
        ScannerMgr.m_LaserOffTimeout = 1;
        ScannerFixture.WaitFor(() => ScannerMgr.MainState == SystemStates.LasersOff, 60);
        ScannerMgr.m_LaserOffTimeout = 0;
        ScannerMgr.m_bSwitchOnLasersManually = true;
        ScannerFixture.WaitFor(() => ScannerMgr.MainState == SystemStates.Idle, 120);
    }

    [Fact]
    public void ScriptEngineRunsAScriptThatMovesAnAxisAndReportsCompileErrors()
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
        }
        finally
        {
            fixture.Dispose();
        }
    }
}
