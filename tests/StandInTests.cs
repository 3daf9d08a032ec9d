using System;
using System.Diagnostics;
using System.IO;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;
using Door = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using Xunit;

/// <summary>
/// Starts the device side for the tests: the scanner stand-in (stubs/ScannerStandIn) on a free
/// port of 127.0.0.1, and the instrument's FTP storage (stubs/InstrumentFtp, vsftpd) at the
/// address of the shipped host configuration, which ConfigMgrClass loads here.
/// </summary>
public class StandInFixture : IDisposable
{
    public ScannerStandIn.StandIn StandIn { get; private set; }
    public string DeviceIp { get; private set; }
    private readonly string m_FtpPidFile;

    public StandInFixture()
    {
        string testDir = AppDomain.CurrentDomain.BaseDirectory;
        if (Globals.ExePath == null)
            Globals.ExePath = Path.Combine(testDir, "Scanner.exe");

        ConfigMgrClass config = ConfigMgrClass.Instance;
        config.LoadAppConfig(Globals.ApplicationConfigPath);
        config.LoadInstrReadOnlyConfig();
        config.LoadInstrReadWriteDefaultConfig();
        DeviceIp = config.AppConfig.GetString(202245057);

        string[] ftp = config.FtpUtils.ipAddress.Split(':');
        string port = ftp.Length > 1 ? ftp[1] : "21";
        string ftpRoot = Path.Combine(Path.GetTempPath(), "scanner-ftp-" + port);
        m_FtpPidFile = ftpRoot + ".pid";
        string script = Path.GetFullPath(Path.Combine(testDir, "..", "..", "stubs", "InstrumentFtp", "start.sh"));
        Process start = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", script, port, ftpRoot, testDir)) { UseShellExecute = false });
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);

        StandIn = ScannerStandIn.Program.Create(new[] { "0" });
        StandIn.Start();
    }

    public void Dispose()
    {
        StandIn.Stop();
        if (File.Exists(m_FtpPidFile))
            Process.GetProcessById(int.Parse(File.ReadAllText(m_FtpPidFile).Trim())).Kill();
    }
}

/// <summary>The program's CommLib and ConfigMgrClass against the stand-in instrument.</summary>
[Collection("Instrument")]
public class StandInTests : IClassFixture<StandInFixture>
{
    private readonly StandInFixture m_Fixture;

    public StandInTests(StandInFixture fixture)
    {
        m_Fixture = fixture;
    }

    [Fact]
    public void CommLayerReadsTheVersionLine()
    {
        string hash = CommLayer.Instance.TryTcpConnection(m_Fixture.DeviceIp, m_Fixture.StandIn.Port);

        Assert.Equal(Crypt.MD5FileStreamHash(Path.Combine(Globals.ReleasedFirmwareDir, ManifestBase.ManifestFileName)), hash);
    }

    [Fact]
    public void CommandIsAcknowledgedAndStatusArrives()
    {
        ScannerTimeOut.Instance.Configure(ConfigMgrClass.Instance.InstrumentConfig);
        CommandMgr.Instance.Init(m_Fixture.DeviceIp, m_Fixture.StandIn.Port);
        try
        {
            long atoms = HWStatus.Instance.NumAtomsReceived;
            Command home = new Command((int)Door.PC.PCMode);
            home.AddParameter((int)Door.Mode.Mode, (int)Door.Modes.ModeHome);
            CommandMgr.Instance.Send(home);

            Status status = new Status();
            Assert.True(HWStatus.Instance.GetStatus(status));
            Assert.Equal((int)Door.Modes.ModeOpenLoop, status.GetIntValue((int)Door.Mode.Mode));
            Assert.True(HWStatus.Instance.NumAtomsReceived > atoms);
        }
        finally
        {
            CommandMgr.Instance.ShutDown();
        }
    }

    [Fact]
    public void ConfigMgrReadsTheInstrumentOverFtp()
    {
        ConfigMgrClass config = ConfigMgrClass.Instance;
        config.TryFtpService();

        config.UpdateInstrReadWriteConfig();
        Assert.Equal("StandIn-0001", config.InstrumentConfig.CurrentScannerSN);

        FirmwareVersionCompare.CompareResult result = config.CheckScannerFWVersion();
        Assert.Equal(FirmwareVersionCompare.CompareResult.ResultType.Same, result.ResultCode);
    }
}
