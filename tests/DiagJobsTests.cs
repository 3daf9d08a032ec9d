using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UILib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;
using Xunit;
using FastStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using SlowStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using AutoFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using GreenLaserLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using RedLaserLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using GeneralLaserLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GeneralLaser;
using DAQLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using LoadSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide;
using EjectSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.EjectSlide;
using ScriptLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Script;
using ActivityResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ActivityResult;
using CompareResult = Agilent.MicroArrayScanner.UtilLib.FirmwareManifest.FirmwareVersionCompare.CompareResult;

/// <summary>
/// The diagnostics screens (012 Diag*Ctrl) on the running program: each test calls the
/// Instrument, subsystem and ConfigMgr members in the order the screen's handler and its task
/// body call them (the tasks themselves are UI workflows of the WPF screens).
/// </summary>
[Collection("Instrument")]
public class DiagJobsTests : IClassFixture<ScannerFixture>
{
    private readonly ScannerFixture m_Fixture;
    private ScannerMgrClass ScannerMgr { get { return m_Fixture.ScannerMgr; } }
    private Instrument Instr { get { return ScannerMgr.Instrument; } }

    public DiagJobsTests(ScannerFixture fixture)
    {
        m_Fixture = fixture;
    }

    /// <summary>DiagMotionStageCtrlBase's task bodies: the stage lock around the stage call.</summary>
    private static void Locked(MotionStage stage, Action action)
    {
        Assert.True(stage.SetLock());
        try
        {
            action();
        }
        finally
        {
            stage.ReleaseLock();
        }
    }

    [Fact]
    public void StagePanelsHomeAndMoveEachStage()
    {
        // DiagFastStageCtrl, DiagSlowStageCtrl, DiagAFStageCtrl: Home (Home, Hold), MoveAbs and
        // Move to Pos (Move(mm / 1000)), MoveRelInc/Dec (MoveRelative(+-mm / 1000))
        FastStageClass fs = Instr.FastStage;
        Locked(fs, () => { fs.Home(); fs.Hold(); });
        Assert.Equal(FastStageLex.Modes.ModeHold, fs.Mode);
        Locked(fs, () => fs.Move(12.5 / 1000));
        Assert.Equal(0.0125, fs.CurrentPosition, 5);
        Locked(fs, () => fs.MoveRelative(2.0 / 1000));
        Locked(fs, () => fs.MoveRelative(-1 * (0.5 / 1000)));
        Assert.Equal(0.014, fs.CurrentPosition, 5);
        Locked(fs, () => fs.Move(fs.Position((int)FastStageLex.Positions.SlideLoad) * 1000 / 1000));
        Assert.Equal(fs.Position((int)FastStageLex.Positions.SlideLoad), fs.CurrentPosition, 5);

        SlowStageClass ss = Instr.SlowStage;
        Locked(ss, () => { ss.Home(); ss.Hold(); });
        Assert.Equal(SlowStageLex.Modes.ModeHold, ss.Mode);
        Locked(ss, () => ss.Move(ss.Position((int)SlowStageLex.Positions.FOVCenter) * 1000 / 1000));
        Locked(ss, () => ss.MoveRelative(-1 * (3.0 / 1000)));
        Assert.Equal(ss.Position((int)SlowStageLex.Positions.FOVCenter) - 0.003, ss.CurrentPosition, 5);

        AutoFocusClass af = Instr.AutoFocus;
        Locked(af, () => { af.Home(); af.Hold(); });
        Assert.Equal(AutoFocusLex.Modes.ModeHold, af.Mode);
        Locked(af, () => af.Move(0.5 / 1000));
        Locked(af, () => af.MoveRelative(0.25 / 1000));
        Assert.Equal(0.00075, af.CurrentPosition, 6);
        Assert.Equal(AutoFocusLex.Modes.ModeHold, af.Mode);
    }

    [Fact]
    public void StageMovesOutsideTheMotionLimitsAreRefused()
    {
        // each stage checks the target against its motion limits before it moves
        var stages = new[] {
            Tuple.Create((MotionStage)Instr.FastStage, (int)FastStageLex.Errs.TargetPositionOutsideLimits),
            Tuple.Create((MotionStage)Instr.SlowStage, (int)SlowStageLex.Errs.TargetPositionOutsideLimits),
            Tuple.Create((MotionStage)Instr.AutoFocus, (int)AutoFocusLex.Errs.MoveTargetPositionOutsideMotionLimits) };
        foreach (var s in stages)
        {
            MotionStage stage = s.Item1;
            ScannerException e = Assert.Throws<ScannerException>(() => Locked(stage, () => stage.Move(stage.GeneralParams.HighMotionLimit + 0.001)));
            Assert.Equal(s.Item2, e.ByteCode);
            e = Assert.Throws<ScannerException>(() => Locked(stage, () => stage.Move(stage.GeneralParams.LowMotionLimit - 0.001)));
            Assert.Equal(s.Item2, e.ByteCode);
        }
    }

    [Fact]
    public void AutoloaderPanelLoadsAndEjectsASlide()
    {
        // DiagAutoloaderCtrl with "Slot 2" chosen (ActivitySlide 1): Load Slide when the slot holds
        // a slide (LoadSlide of slot ActivitySlide + 1), Eject Slide when it is empty (EjectSlide)
        int activitySlide = 1;
        Assert.True(Instr.Cassette.IsSlidePresent(activitySlide));
        Assert.Equal(ActivityResult.ResultCodes.Success, Instr.LoadSlide(new List<int>(), new SlotClass(activitySlide + 1), true, 10000));
        Assert.False(Instr.Cassette.IsSlidePresent(activitySlide));
        Assert.True(Instr.Cassette.IsSlidePresent(0));

        Assert.Equal(ActivityResult.ResultCodes.Success, Instr.EjectSlide(new List<int>(), new SlotClass(activitySlide + 1), 10000));
        Assert.True(Instr.Cassette.IsSlidePresent(activitySlide));
    }

    [Fact]
    public void AutoloaderRefusesToLoadFromAnEmptySlotAndToEjectIntoAFullOne()
    {
        Assert.False(Instr.Cassette.IsSlidePresent(2));
        Assert.Equal(ActivityResult.ResultCodes.SubSystemError, Instr.LoadSlide(new List<int>(), new SlotClass(3), true, 10000));
        Assert.Equal((int)LoadSlideLex.Errs.LoadSlideEmptySlot, Instr.LastErrorByteCode);

        Assert.True(Instr.Cassette.IsSlidePresent(0));
        Assert.Equal(ActivityResult.ResultCodes.SubSystemError, Instr.EjectSlide(new List<int>(), new SlotClass(1), 10000));
        Assert.Equal((int)EjectSlideLex.Errs.EjectSlideSlotNotEmpty, Instr.LastErrorByteCode);
        Assert.True(Instr.Cassette.IsSlidePresent(0));
        Assert.False(Instr.Cassette.IsSlidePresent(2));
    }

    [Fact]
    public void LaserPanelSetsPowerAndSwitchesStandbyAndEnabled()
    {
        // DiagLaserCtrl per laser: Get Max (AllowedPowerRangeMax), Set Power (mW / 1000),
        // Disable (Standby), Enable; the laser is left enabled at its calibrated power
        GreenLaserClass green = Instr.GreenLaser;
        double power = green.AllowedPowerRangeMax * 1000.0 / 2 / 1000.0;   // half the maximum typed in mW
        green.SetPower(power);
        ScannerFixture.WaitFor(() => Math.Abs(green.ExternalPower - power) < 1e-6, 10);
        green.Standby();
        Assert.Equal(GreenLaserLex.Modes.ModeStandby, green.Mode);
        green.Enable();
        Assert.Equal(GreenLaserLex.Modes.ModeEnabled, green.Mode);

        RedLaserClass red = Instr.RedLaser;
        power = red.AllowedPowerRangeMax * 1000.0 / 4 / 1000.0;
        red.SetPower(power);
        ScannerFixture.WaitFor(() => Math.Abs(red.ExternalPower - power) < 1e-6, 10);
        red.Standby();
        Assert.Equal(RedLaserLex.Modes.ModeStandby, red.Mode);
        red.Enable();
        Assert.Equal(RedLaserLex.Modes.ModeEnabled, red.Mode);

        green.SetPower();
        red.SetPower();
        ScannerFixture.WaitFor(() => Math.Abs(green.ExternalPower - green.LaserParams.CalibratedPower) < 1e-6
            && Math.Abs(red.ExternalPower - red.LaserParams.CalibratedPower) < 1e-6, 10);
    }

    [Fact]
    public void LaserPowerIsRefusedAboveTheAllowedRangeAndInStandby()
    {
        GreenLaserClass green = Instr.GreenLaser;
        double before = green.TargetPower;
        ScannerException e = Assert.Throws<ScannerException>(() => green.SetPower(green.AllowedPowerRangeMax * 1.5));
        Assert.Equal((int)GeneralLaserLex.Errs.LaserPowerInvalid, e.ByteCode);

        green.Standby();
        try
        {
            e = Assert.Throws<ScannerException>(() => green.SetPower(before));
            Assert.Equal((int)GeneralLaserLex.Errs.ModeNotEnabled, e.ByteCode);
        }
        finally
        {
            green.Enable();
        }
        Assert.Equal(before, green.TargetPower);
    }

    [Fact]
    public void PMTPanelSwitchesThePMTsAndTheDAQInputs()
    {
        // DiagPMTCtrl: PMT Off / PMT On (SetPMTSwitchPos); its input switch and reference light
        // tasks (SetInputSwitch, SetReferenceLight)
        DAQClass daq = Instr.DAQ;
        int input = daq.InputSwitchPosition;
        DAQLex.RefLightStates light = daq.ReferenceLight;
        try
        {
            daq.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOff);
            ScannerFixture.WaitFor(() => Instr.GreenChannel.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOff
                && Instr.RedChannel.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOff, 10);
            daq.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOn);
            ScannerFixture.WaitFor(() => Instr.GreenChannel.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOn
                && Instr.RedChannel.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOn, 10);

            daq.SetInputSwitch(DAQLex.InputSwitchPositions.ISPReference);
            ScannerFixture.WaitFor(() => daq.InputSwitchPosition == (int)DAQLex.InputSwitchPositions.ISPReference, 10);
            daq.SetReferenceLight(DAQLex.RefLightStates.RLSLightOn);
            ScannerFixture.WaitFor(() => daq.ReferenceLight == DAQLex.RefLightStates.RLSLightOn, 10);
        }
        finally
        {
            daq.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOn);
            if (input != 0)
                daq.SetInputSwitch((DAQLex.InputSwitchPositions)input);
            daq.SetReferenceLight(light == DAQLex.RefLightStates.RLSLightOn ? light : DAQLex.RefLightStates.RLSLightOff);
        }
    }

    [Fact]
    public void PMTVoltageIsRefusedWithTheSwitchOffAndOutsideTheLimits()
    {
        GreenChannelClass green = Instr.GreenChannel;
        Instr.DAQ.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOff);
        try
        {
            ScannerFixture.WaitFor(() => green.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOff, 10);
            ScannerException e = Assert.Throws<ScannerException>(() => green.SetPMTVoltage(green.MaxPMTVoltage));
            Assert.Equal((int)DAQLex.Errs.PMTSwitchNotOn, e.ByteCode);
        }
        finally
        {
            Instr.DAQ.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOn);
        }
        ScannerFixture.WaitFor(() => green.PMTSwitchStatus == (int)DAQLex.PMTSwitchPositions.PMTSwitchOn, 10);
        foreach (double voltage in new[] { green.MaxPMTVoltage + 1, -1.0 })
        {
            ScannerException e = Assert.Throws<ScannerException>(() => green.SetPMTVoltage(voltage));
            Assert.Equal((int)DAQLex.Errs.RequestedVoltageOutsideLimits, e.ByteCode);
        }
    }

    /// <summary>The newest backup of a read-write configuration file in the dump folder.</summary>
    private static string NewestDump(string name)
    {
        return new DirectoryInfo(Globals.FlashFileDumpDir.Replace('\\', '/')).GetFiles(name + "_*.xml")
            .OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
    }

    private static XElement Item(XDocument config, string subSys, string name)
    {
        return config.Root.Elements().First(e => (string)e.Attribute("SubSys") == subSys && (string)e.Attribute("ParamName") == name);
    }

    [Fact]
    public void FlashConfigurationIsBackedUpAndRestoredOverFtp()
    {
        // DiagSystemCtrl: Backup (DumpFlashFiles into FlashFileDumpDir as <name>_<SN>_<time>.xml);
        // Reset (the factory default Field file copied beside the backups as
        // Field_FactoryDefault.xml, the file chosen there restored by RestoreFlashFile)
        ScannerMgr.ConfigMgr.DumpFlashFiles();
        string backup = NewestDump("Field");
        Assert.StartsWith("Field_" + ScannerMgr.SerialNumber + "_", Path.GetFileName(backup));
        Assert.StartsWith("Identity_" + ScannerMgr.SerialNumber + "_", Path.GetFileName(NewestDump("Identity")));

        string factoryDefault = Path.Combine(Path.GetDirectoryName(backup), "Field_FactoryDefault.xml");
        File.Copy(ScannerMgr.ConfigMgr.InstrumentConfig.GetReadWriteDefaultConfigFilePath("Field"), factoryDefault, true);
        XDocument config = XDocument.Load(factoryDefault);
        Item(config, "GreenChannel", "LastGoodVoltage").SetAttributeValue("ParamValue", "432.5");
        config.Save(factoryDefault);
        try
        {
            ScannerMgr.ConfigMgr.RestoreFlashFile(factoryDefault);
            Thread.Sleep(1100);   // the next backup gets a name of its own (to the second)
            ScannerMgr.ConfigMgr.DumpFlashFiles();
            Assert.Equal("432.5", (string)Item(XDocument.Load(NewestDump("Field")), "GreenChannel", "LastGoodVoltage").Attribute("ParamValue"));
        }
        finally
        {
            ScannerMgr.ConfigMgr.RestoreFlashFile(backup);
            File.Delete(factoryDefault);
        }
    }

    [Fact]
    public void OnlyReadWriteConfigurationFilesAreRestored()
    {
        string other = Path.Combine(Globals.FlashFileDumpDir.Replace('\\', '/'), "Unknown_Backup.xml");
        File.Copy(ScannerMgr.ConfigMgr.InstrumentConfig.GetReadWriteDefaultConfigFilePath("Field"), other, true);
        try
        {
            ScannerException e = Assert.Throws<ScannerException>(() => ScannerMgr.ConfigMgr.RestoreFlashFile(other));
            Assert.Equal(ScannerUtilLibErrors.Config_Restore_FROM_BACKUP, e.ByteCode);
            Assert.Contains("not a valid instrument read-write config file", e.InnerException.Message);
        }
        finally
        {
            File.Delete(other);
        }
    }

    /// <summary>A copy of the released firmware whose scan server is older (other bytes, earlier time).</summary>
    private static string OlderFirmware()
    {
        string dir = Path.Combine(Path.GetTempPath(), "DiagJobsFirmware-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string released = Globals.ReleasedFirmwareDir.Replace('\\', '/');
        File.WriteAllText(Path.Combine(dir, "ScanServer"), "older scan server\n");
        string hash = Crypt.MD5FileStreamHash(Path.Combine(dir, "ScanServer"));
        IEnumerable<string> manifest = File.ReadAllLines(Path.Combine(released, "VersionManifest.csv"))
            .Select(l => l.StartsWith("ScanServer,") ? "ScanServer,NA,2013-01-06 10:00:00,18," + hash : l);
        File.WriteAllLines(Path.Combine(dir, "VersionManifest.csv"), manifest);
        return dir;
    }

    /// <summary>
    /// Load FW: the chosen files are uploaded; the files they replace go to a backup folder named
    /// to the second, so one upload a second.
    /// </summary>
    private void UploadFirmware(params string[] files)
    {
        Thread.Sleep(1100);
        ScannerMgr.ConfigMgr.UploadScannerFirmware(files);
    }

    [Fact]
    public void FirmwareIsCheckedUploadedAndUpgradedOverFtp()
    {
        // DiagSystemCtrl: Load FW (UploadScannerFirmware of the chosen files), then Connect with
        // the firmware check (CheckScannerFWVersion; HostNewer offers ScannerFirmwareUpgrade)
        Assert.Equal(CompareResult.ResultType.Same, ScannerMgr.ConfigMgr.CheckScannerFWVersion().ResultCode);
        string older = OlderFirmware();
        try
        {
            UploadFirmware(Directory.GetFiles(older));
            CompareResult result = ScannerMgr.ConfigMgr.CheckScannerFWVersion();
            Assert.Equal(CompareResult.ResultType.HostNewer, result.ResultCode);
            Assert.Equal(Crypt.MD5FileStreamHash(Path.Combine(older, "VersionManifest.csv")), result.InstalledManifestFileHash);
        }
        finally
        {
            Thread.Sleep(1100);
            ScannerMgr.ConfigMgr.ScannerFirmwareUpgrade();
            Directory.Delete(older, true);
        }
        CompareResult upgraded = ScannerMgr.ConfigMgr.CheckScannerFWVersion();
        Assert.Equal(CompareResult.ResultType.Same, upgraded.ResultCode);
        Assert.Equal(upgraded.ReleasedManifestFileHash, upgraded.InstalledManifestFileHash);
    }

    [Fact]
    public void FirmwareThatDoesNotMatchItsManifestOrIsNoFirmwareFileIsRefused()
    {
        string dir = Path.Combine(Path.GetTempPath(), "DiagJobsFirmware-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // a file the manifest does not name is not uploaded
            File.WriteAllText(Path.Combine(dir, "Notes.txt"), "not firmware\n");
            ScannerException e = Assert.Throws<ScannerException>(() => UploadFirmware(Path.Combine(dir, "Notes.txt")));
            Assert.Equal(ScannerUtilLibErrors.Config_Upgrade_Scanner_Firmware, e.ByteCode);

            // an installed DSP program other than the one its manifest names fails the check
            File.WriteAllText(Path.Combine(dir, "DspProgram.ldr"), "another dsp program\n");
            UploadFirmware(Path.Combine(dir, "DspProgram.ldr"));
            e = Assert.Throws<ScannerException>(() => ScannerMgr.ConfigMgr.CheckScannerFWVersion());
            Assert.Equal(ScannerUtilLibErrors.Config_Check_Scanner_Firmware, e.ByteCode);
            Assert.Contains("Installed", e.InnerException.Message);
        }
        finally
        {
            UploadFirmware(Path.Combine(Globals.ReleasedFirmwareDir.Replace('\\', '/'), "DspProgram.ldr"));
            Directory.Delete(dir, true);
        }
        Assert.Equal(CompareResult.ResultType.Same, ScannerMgr.ConfigMgr.CheckScannerFWVersion().ResultCode);
    }

    [Fact]
    public void JTagPlayerProgramsACpldAndReadsTheFilesUsercodeBack()
    {
        // JTagPlayerCtrl: Browse (XSVFReader: the file's usercode, "D..." the driver board's),
        // Start Upgrade (SetJTagXSVFile, then the task: StartJTag, SendXSVFDataToDSP, ExitJTag; the
        // exit callback looks at the mode and error code), then Get Current CPLD Usercode
        List<byte> xsvf = new List<byte> { 0x07, 0, 0x13, 0, 0x14, 0, 0x12, 0,     // XREPEAT, XENDIR, XENDDR, XSTATE
            0x02, 8, 0xFE, 0x08, 0, 0, 0, 32, 0x01, 0x0F, 0xFF, 0xFF, 0xFF,        // XSIR IDCODE, XSDRSIZE 32, XTDOMASK
            0x09, 0, 0, 0, 0, 0x09, 0x60, 0x80, 0x93,                              // XSDRTDO: an XC95144XL
            0x02, 8, 0xEA, 0x08, 0, 0, 0, 216 };                                   // program rows of 27 bytes
        for (int row = 0; row < 12; row++)
        {
            xsvf.Add(0x03);                                                        // XSDR
            xsvf.AddRange(Enumerable.Repeat((byte)(row + 1), 27));
        }
        xsvf.AddRange(new byte[] { 0x02, 8, 0xFD, 0x08, 0, 0, 0, 32, 0x01, 0xFF, 0xFF, 0xFF, 0xFF,   // XSIR USERCODE, XSDRSIZE, XTDOMASK
            0x09, 0, 0, 0, 0, (byte)'D', (byte)'0', (byte)'4', (byte)'2', 0x00 }); // XSDRTDO "D042", XCOMPLETE
        string file = Path.Combine(Path.GetTempPath(), "DiagJobs-" + Guid.NewGuid().ToString("N") + ".xsvf");
        File.WriteAllBytes(file, xsvf.ToArray());
        try
        {
            string userCode = string.Empty;
            Assert.True(XSVFReader.GetXSVFUserCode(file, ref userCode));
            DSPInstrClass dsp = Instr.DSPInstr;
            dsp.SetJTagXSVFile(file);
            try
            {
                dsp.StartJTag(JTagDevice.DevDriver);
                dsp.SendXSVFDataToDSP();
            }
            finally
            {
                dsp.ExitJTag();
            }
            Assert.False(dsp.JTagMode == JTagModes.ModeError || dsp.IsJTageXferError);
            Assert.Equal("D042", dsp.GetJTagDeviceUsercode(JTagDevice.DevDriver));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ChangeScannerIpUploadsTheScriptRunsItOverTelnetAndTheNextReadShowsIt()
    {
        // ChangeScannerNIConfigCtrl: the FTP account of the application configuration and the
        // scanner address; Get (GetScannerNIConfigInfo); Change: SetupChangeIPScript (the
        // scanner's ipSetup folder holds no script yet: the one MakeChangeIPScript, a WPF
        // control's, writes is uploaded), ChangeScannerNIConfig with the new address and the
        // gateway and mask the control derives from it; then Get again
        string user = ((Config)ScannerMgr.ConfigMgr.AppConfig).GetString(202245059);
        string password = Crypt.Decrypt(((Config)ScannerMgr.ConfigMgr.AppConfig).GetString(202245060), "DScanner");
        string scannerIp = ((Config)ScannerMgr.AppConfig).GetString(202245057);
        SmartCardUtilsClass scUtils = new SmartCardUtilsClass(scannerIp, user, password);
        ManualResetEvent stop = new ManualResetEvent(false);
        ScannerIPInfoClass info = scUtils.GetScannerNIConfigInfo(scannerIp, stop);
        Assert.Equal(scannerIp, info.IpAddress);

        FtpUtilsClass ftpu = new FtpUtilsClass(scannerIp, user, password);
        bool isFolder = false;
        Assert.True(ScannerMgr.ConfigMgr.FtpUtils.CheckFileOrFolderExist("ftp://" + scannerIp, SmartCardUtilsClass.SC4ChangeIPScriptFileDirName, ref isFolder) && isFolder);
        Assert.False(ftpu.CheckFileOrFolderExist("ftp://" + scannerIp + "/" + SmartCardUtilsClass.SC4ChangeIPScriptFileDirName, SmartCardUtilsClass.SC4ChangeIPScriptFileName, ref isFolder));
        string script = Path.Combine(Globals.TempDataDir.Replace('\\', '/'), SmartCardUtilsClass.SC4ChangeIPScriptFileName);
        File.WriteAllText(script, "#!/bin/sh\n");
        ftpu.StoreFileFTP("ftp://" + scannerIp + "/" + SmartCardUtilsClass.SC4ChangeIPScriptFilePath, script, false);

        scUtils.ChangeScannerNIConfig(scannerIp, "10.1.2.3", "255.0.0.0", "10.0.0.4", stop);
        info = scUtils.GetScannerNIConfigInfo(scannerIp, stop);
        Assert.Equal("10.1.2.3", info.IpAddress);
        Assert.Equal("255.0.0.0", info.SubnetMask);
        Assert.Equal("10.0.0.4", info.Gateway);
    }

    [Fact]
    public void SelfTestRunsAGroupOfTheScriptListSetToTheSessionSummary()
    {
        // SelfTestCtrl Start: a session, then per group of the ScriptList.csv set the test level,
        // the instrument on the summary, the group summary, each test's default script compiled
        // and run in list order, the summary closed; at the end the session summary and the self
        // test record; MainWindow then loads and sends the instrument configuration again
        string group = "SafetyChecks";
        string[] tests = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReadOnlyConfig", "ScriptList.csv"))
            .Skip(1).Where(l => !l.StartsWith("#") && l.EndsWith("," + group))
            .Select(l => Globals.ScriptDir + "\\SelfTest\\" + group + "\\" + Path.GetFileName(l.Split(',')[0].Replace('\\', '/'))).ToArray();
        Assert.Equal(2, tests.Length);

        ScriptEngine engine = new ScriptEngine { ScannerMgr = ScannerMgr };
        StringBuilder output = new StringBuilder();
        engine.Env.Report.ConsoleWriter = text => { lock (output) output.Append(text); };
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        HWTestLibSupport support = new HWTestLibSupport(Instr.SerialNumber);
        ScannerMgr.IsInSelfTest = true;
        HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "Self Test", "");

        engine.Env.TestLevel = 1;
        support.SerialNumber = engine.Instr.SerialNumber;
        support.Make = engine.Instr.Make;
        support.Model = engine.Instr.Model;
        support.SetupSummary(group, group + " Test Summary", engine.Env.TestLevel);
        foreach (string test in tests)
        {
            engine.Compile(HWTestLibTests.DefaultScript(test));
            Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
            engine.Run();
            Assert.True(ended.WaitOne(60000));
            Assert.True(engine.Env.ScriptResult == "Pass", output.ToString());
        }
        HWTestLibSupport.CloseSummary();
        string record = support.GenerateSessionSummary(true);

        string sessionDir = HWTestLibSupport.HWSessionTestDir.Replace('\\', '/');
        string summary = File.ReadAllText(Path.Combine(sessionDir, group, "Summary.html"));
        Assert.True(summary.IndexOf("Temperatures Test") < summary.IndexOf("FanSpeed Test"), summary);
        string session = File.ReadAllText(Path.Combine(sessionDir, "TestSessionSummary.html")).Replace('\\', '/');
        Assert.Contains(group + "/Summary.html\">", session);
        Assert.Contains("[Pass]", session);
        Assert.True(File.Exists(record.Replace('\\', '/')), record);

        ScannerMgr.LoadReadWriteConfig();
        ScannerMgr.ConfigureInstrument();
        ScannerMgr.IsInSelfTest = false;
        Assert.Equal(Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States.Idle, ScannerMgr.MainState);
    }

    [Fact]
    public void ScriptWindowTakesStandardAndListScriptsAndRefusesScriptsWithoutRunOrSetup()
    {
        // ScriptWin: "//standard" text brings its own Run to the script class, "//list" names
        // script files whose bodies make one Run; a script without Run or Setup is refused
        ScriptEngine engine = new ScriptEngine { ScannerMgr = ScannerMgr };
        StringBuilder report = new StringBuilder();
        engine.Env.Report.ConsoleWriter = text => { lock (report) report.Append(text); };
        AutoResetEvent done = engine.SetupEndOfRunCallback(null);

        engine.Compile("//standard\npublic void Run() { Print(\"standard \" + SS.GetBriefDisplayName()); }");
        Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
        engine.Run();
        Assert.True(done.WaitOne(60000));
        Assert.Contains("standard SS", report.ToString());

        string dir = Path.Combine(Path.GetTempPath(), "DiagJobsScripts-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllText(Path.Combine(dir, "first.cs"), "Print(\"first part\");");
            File.WriteAllText(Path.Combine(dir, "second.cs"), "Print(\"second part\");");
            engine.Compile("//list\r\n" + Path.Combine(dir, "first.cs") + "\r\n" + Path.Combine(dir, "second.cs"));
            Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
            engine.Run();
            Assert.True(done.WaitOne(60000));
            string text = report.ToString();
            Assert.True(text.IndexOf("first part") >= 0 && text.IndexOf("first part") < text.IndexOf("second part"), text);
            Assert.Equal("Pass", engine.Env.ScriptResult);
        }
        finally
        {
            Directory.Delete(dir, true);
        }

        ScannerException e = Assert.Throws<ScannerException>(() => engine.Compile("//standard\npublic void Go() { }"));
        Assert.Equal((int)ScriptLex.Errs.RunFunctionMissing, e.ByteCode);
        e = Assert.Throws<ScannerException>(() => engine.Compile("//advanced\npublic class S { public void Run() { } }"));
        Assert.Equal((int)ScriptLex.Errs.SetupFunctionMissing, e.ByteCode);
    }
}
