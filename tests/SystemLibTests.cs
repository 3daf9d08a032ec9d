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
    private readonly string m_FtpPidFile;

    public ScannerFixture()
    {
        // the instrument: its file storage (FTP at the shipped host configuration's address) and
        // the stand-in scan server with slides in slots 1 and 2
        string testDir = AppDomain.CurrentDomain.BaseDirectory;
        if (Globals.ExePath == null)
            Globals.ExePath = Path.Combine(testDir, "Scanner.exe");
        ConfigMgrClass.Instance.LoadAppConfig(Globals.ApplicationConfigPath);
        string[] ftp = ConfigMgrClass.Instance.FtpUtils.ipAddress.Split(':');
        string port = ftp.Length > 1 ? ftp[1] : "21";
        string ftpRoot = Path.Combine(Path.GetTempPath(), "scanner-ftp-" + port);
        m_FtpPidFile = ftpRoot + ".pid";
        string script = Path.GetFullPath(Path.Combine(testDir, "..", "..", "stubs", "InstrumentFtp", "start.sh"));
        Process start = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", script, port, ftpRoot, testDir)) { UseShellExecute = false });
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
        StandIn = ScannerStandIn.Program.Create(new[] { "0", "--slots=1,2" });
        StandIn.Start();

        // MainWindow's order; the log message table starts empty as in a new process
        LogMsgs.Msgs.Clear();
        ScannerMgrClass.BuildAllLogMsgs();
        ScannerMgr = new ScannerMgrClass(false);
        Logger.Instance.Configure(false);
        ScannerMgr.Configure(Globals.ApplicationConfigPath);
        ScannerMgr.AppConfig.SetInt(202245058, StandIn.Port);       // the stand-in's port on 127.0.0.1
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
        while (!done() && DateTime.Now < end)
            Thread.Sleep(50);
        Assert.True(done());
    }

    public void Dispose()
    {
        if (ScannerMgr.StateMachineExitStatus())
            ScannerMgr.OnExit();
        StandIn.Stop();
        if (File.Exists(m_FtpPidFile))
            Process.GetProcessById(int.Parse(File.ReadAllText(m_FtpPidFile).Trim())).Kill();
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

    [Fact]
    public void StartsConnectsInitializesAndWarmsUp()
    {
        Assert.Equal(SystemStates.Idle, ScannerMgr.MainState);
        Assert.True(ScannerMgr.Connected);
        Assert.Equal("StandIn-0001", ScannerMgr.SerialNumber);
        Assert.Equal(SlotStateType.SLOT_NO_PROTOCOL, ScannerMgr.SlotMgr.Slots[0].CurState);
        Assert.Equal(SlotStateType.SLOT_AVAILABLE, ScannerMgr.SlotMgr.Slots[2].CurState);
    }
}
