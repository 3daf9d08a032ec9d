/*
 * Runs subsystems from the scanner's subsystem library against a ScannerStandIn process reached
 * over 127.0.0.1. SubSysFixture is built once for the test class and sets process-wide singletons:
 * it registers the libraries' log messages, sets every scanner time-out to 10, starts the
 * ScannerStandIn and points CommandMgr at its port. Dispose undoes this in reverse. MemoryConfig
 * builds the configurations that each subsystem's Configure reads, from chained Set calls.
 * Subsystems come from SubSystemFactory.Instance and keep their settings between tests, so tests
 * undo changes in finally blocks. ScanRawImages produces the two raw images that the line data
 * processor and collator tests check.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Door = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using LDP = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataCollection.LineDataProcessor;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using Trace = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;
using Collator = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataCollection.ScanCollator;
using Instr = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument;
using Laser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser;
using JTag = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;
using Xunit;

/// <summary>An instrument configuration held in memory: one main file, items added by code.</summary>
public class MemoryConfig : Config
{
    /// <summary>
    /// The configuration holds a single file, flagged as the main data, and its XMLFilePath is also
    /// the key it is registered under.
    /// </summary>
    public MemoryConfig()
    {
        MainConfigFile = new ConfigFile { ConfigData = new ConfigData(), XMLFilePath = "memory", IsMainData = true };
        m_ConfigFiles.Add(MainConfigFile.XMLFilePath, MainConfigFile);
    }

    /// <summary>
    /// Returns the same instance, so calls can be chained in one expression as the door and DAQ
    /// configurations do.
    /// </summary>
    public MemoryConfig Set(object code, object value)
    {
        // The code goes through Convert.ToInt32, so enum members and int constants both work; for
        // example, Set(Door.Positions.Opened, 0.04) stores type "Double" and text "0.04", and the
        // invariant culture keeps the decimal point whatever the machine locale.
        AddItem(Convert.ToInt32(code), value.GetType().Name, Convert.ToString(value, CultureInfo.InvariantCulture), "");
        return this;
    }
}

/// <summary>
/// The scanner stand-in on a free port of 127.0.0.1 with the program's command manager connected
/// to it, the time-outs configured and the log messages of the libraries registered.
/// </summary>
public class SubSysFixture : IDisposable
{
    public ScannerStandIn.StandIn StandIn { get; private set; }
    /// <summary>
    /// A unique folder per fixture that holds the trace, parameter, log and image files; Dispose
    /// deletes it with everything in it.
    /// </summary>
    public string OutputDir { get; private set; }

    /// <summary>
    /// The order matters: log messages and time-outs are in place before any command is sent, and
    /// CommandMgr.Init reads StandIn.Port only after Start, because the ScannerStandIn is created
    /// with "0" rather than a fixed port.
    /// </summary>
    public SubSysFixture()
    {
        UtilLibSetup.Init();
        // Looks for public static methods declared on each type of the three assemblies and marked
        // with a ScannerMethodAttribute whose LogMsgBuilder is true, then calls each one with no
        // arguments. Only TargetInvocationException is swallowed; any other exception fails the
        // fixture and with it every test in the class.
        foreach (string lib in new[] { "UtilLib", "CommLib", "SubSysLib" })
            foreach (Type type in LoadableTypes(Assembly.Load(lib)))
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttributes(typeof(ScannerMethodAttribute), false).Cast<ScannerMethodAttribute>().Any(a => a.LogMsgBuilder))
                        try { m.Invoke(null, null); } catch (TargetInvocationException) { }   // registered before

        // Each public field of ScannerTimeOutLexicon supplies a code through its static value, and
        // every code gets 10.0. That gives the ScannerStandIn a uniform time-out per operation.
        MemoryConfig timeOuts = new MemoryConfig();
        foreach (FieldInfo f in typeof(ScannerTimeOutLexicon).GetFields())
            timeOuts.Set(f.GetValue(null), 10.0);
        ScannerTimeOut.Instance.Configure(timeOuts);

        // The "N" format gives 32 hex digits without hyphens, so separate runs never share a
        // folder.
        OutputDir = Path.Combine(Path.GetTempPath(), "subsys-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(OutputDir);
        StandIn = ScannerStandIn.Program.Create(new[] { "0" });
        StandIn.Start();
        CommandMgr.Instance.Init("127.0.0.1", StandIn.Port);
    }

    /// <summary>
    /// GetTypes throws ReflectionTypeLoadException when any type fails to load. The exception's
    /// Types array holds null in those places, so filtering nulls still lets the loadable types be
    /// scanned.
    /// </summary>
    private static Type[] LoadableTypes(Assembly lib)
    {
        try { return lib.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }

    /// <summary>
    /// The command manager shuts down before the ScannerStandIn stops, so its connection closes
    /// from the client side first.
    /// </summary>
    public void Dispose()
    {
        CommandMgr.Instance.ShutDown();
        StandIn.Stop();
        Directory.Delete(OutputDir, true);
    }
}

/// <summary>SubSysLib's subsystems against the scanner stand-in.</summary>
[Collection("Instrument")]
public class SubSysLibTests : IClassFixture<SubSysFixture>
{
    private readonly SubSysFixture m_Fixture;

    /// <summary>
    /// xUnit passes in the single fixture shared by every test in this class.
    /// </summary>
    public SubSysLibTests(SubSysFixture fixture)
    {
        m_Fixture = fixture;
    }

    [Fact]
    public void DoorHomesAndMovesWithinItsLimits()
    {
        DoorClass door = (DoorClass)SubSystemFactory.Instance(SS.SSDoor);
        // Motion limits run from 0 to 0.05, and the Closed, Park and Opened positions of 0, 0.01
        // and 0.04 lie inside them.
        door.Configure(new MemoryConfig()
            .Set(Door.GeneralParams.StepResolution, 100.0).Set(Door.GeneralParams.EncoderResolution, 100.0)
            .Set(Door.GeneralParams.LowMotionLimit, 0.0).Set(Door.GeneralParams.HighMotionLimit, 0.05)
            .Set(Door.GeneralParams.HomeFlagPosition, 0.0).Set(Door.GeneralParams.FollowingErrorTolerance, 0.001)
            .Set(Door.GeneralParams.FollowingErrorTimeConstant, 0.1).Set(Door.TrajectoryParams.V, 0.05)
            .Set(Door.TrajectoryParams.A, 0.5).Set(Door.TrajectoryHomeParams.VHome, 0.05).Set(Door.TrajectoryHomeParams.AHome, 0.5)
            .Set(Door.MoveParams.MoveCompletionTolerance, 0.0001).Set(Door.Positions.Closed, 0.0)
            .Set(Door.Positions.Opened, 0.04).Set(Door.Positions.Park, 0.01));
        door.Init();

        // Homing leaves the door in open-loop mode, and the door must be put into hold before it
        // can move.
        door.Home();
        Assert.Equal(Door.Modes.ModeOpenLoop, door.Mode);
        door.Hold();
        door.Move(door.Position((int)Door.Positions.Opened));
        Assert.Equal(Door.Modes.ModeHold, door.Mode);
        // The precision of 5 compares the two values after rounding to five decimal places.
        Assert.Equal(0.04, door.CurrentPosition, 5);
        door.Move(door.Position((int)Door.Positions.Closed));
        Assert.True(door.IsDoorClosed);

        // 0.06 is beyond the HighMotionLimit of 0.05, so the move is refused before any motion.
        ScannerException outside = Assert.Throws<ScannerException>(() => door.Move(0.06));
        Assert.Equal((int)Door.Errs.TargetPositionOutsideLimits, outside.ByteCode);
        // After OpenLoop even a target inside the limits, 0.01, is rejected, because of the mode
        // rather than the position.
        door.OpenLoop();
        ScannerException illegal = Assert.Throws<ScannerException>(() => door.Move(0.01));   // a move starts from hold only
        Assert.Equal((int)Door.Errs.IllegalModeChange, illegal.ByteCode);
    }

    [Fact]
    public void SubsystemsFollowTheStatusStream()
    {
        // every subsystem reads its status on the reader thread; one bad read would end the stream
        foreach (SS id in new[] { SS.SSAutoFocus, SS.SSCassette, SS.SSLoader, SS.SSDoor, SS.SSDAQ, SS.SSFastStage, SS.SSSlowStage,
            SS.SSLineDataProcessor, SS.SSScanCollator, SS.SSGreenLaser, SS.SSRedLaser, SS.SSGreenChannel, SS.SSRedChannel,
            SS.SSAdcDCM, SS.SSSDRamDCM, SS.SSDSPTrace, SS.SSDSPInstr, SS.SSStatusMonitor, SS.SSSimHostInterop })
            Assert.Equal(id, SubSystemFactory.Instance(id).GetID());
        // The received-atom count must grow by at least two within 500 ms after every subsystem
        // above was created, which shows the status stream is still running.
        long atoms = HWStatus.Instance.NumAtomsReceived;
        System.Threading.Thread.Sleep(500);
        Assert.True(HWStatus.Instance.NumAtomsReceived > atoms + 1);

        // the loader's and the cassette's own door words read closed (they move with the door open)
        foreach (int word in new[] { (int)Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader.StageDoorSensors.DoorClosedSensor,
            (int)Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette.CassetteIO.DoorClosedSensor })
        {
            // A fresh Status is filled for each word, and GetStatus must report success.
            Status status = new Status();
            Assert.True(HWStatus.Instance.GetStatus(status));
            // Tests the bit at the HighBitPos that the lexicon records for that word.
            Assert.True(Status.GetBit(status.GetUInt32Value(word), ScannerLexicon.Instance[word].Attr.HighBitPos));
        }
    }

    [Fact]
    public void DSPTraceCollectsAndDumpsATrace()
    {
        DSPTraceClass trace = (DSPTraceClass)SubSystemFactory.Instance(SS.SSDSPTrace);
        trace.Configure(new MemoryConfig());
        trace.SetTraceChannel((int)Door.TraceChannels.TCCommandedPosition);    // left on by an earlier test
        // Init runs before Clear, and the channels are selected only after the clear, so the trace
        // starts with just the two channels chosen here.
        trace.Init();
        trace.Clear();
        int position = (int)Door.TraceChannels.TCActualPosition, mode = (int)Door.TraceChannels.TCMode;
        trace.SetTraceChannel(mode);
        trace.SetTraceChannel(position);
        // 8 samples before the trigger plus 4 after gives the 12 samples the channel assertions
        // expect.
        trace.DSPTraceParams.PreTriggerSize = 8;
        trace.DSPTraceParams.PostTriggerSize = 4;
        trace.DSPTraceParams.TraceRate = 1;
        trace.SetTraceParams();
        // Maps the actual-position and time-stamp channels to the dump file's columns; the header
        // line "Position\tTime" comes from these names.
        trace.SetDumpFileMap(new[] { position, (int)Trace.TraceChannels.TCTimeStamp }, new[] { "Position", "Time" });

        trace.Start();
        Assert.Equal(Trace.TraceModes.ModeTrace, trace.Mode);
        // While the mode is ModeTrace, the parameters are locked and SetTraceParams fails with
        // CannotSetTraceParams.
        ScannerException busy = Assert.Throws<ScannerException>(() => trace.SetTraceParams());
        Assert.Equal((int)Trace.Errs.CannotSetTraceParams, busy.ByteCode);
        trace.Stop();
        string file = Path.Combine(m_Fixture.OutputDir, "trace.txt");
        trace.Dump(file, true);

        Assert.Equal(Trace.TraceModes.ModeIdle, trace.Mode);
        Assert.Equal(file, trace.LastTraceFileName);
        string[] lines = File.ReadAllLines(file);
        // the door stands at 0 in its mode through the trace
        Assert.Equal(new[] { "Position\tTime", "0\t0", "0\t1" }, lines.Take(3));
        // 13 lines is one header line plus the 12 samples.
        Assert.Equal(13, lines.Length);
        Status status = new Status();
        Assert.True(HWStatus.Instance.GetStatus(status));
        // Every mode sample equals the door's current mode read from status, which shows the door
        // did not change mode during the trace.
        Assert.Equal(Enumerable.Repeat(status.GetIntValue((int)Door.Mode.Mode), 12), trace.GetChannelAsInt(mode));
        Assert.Equal(0, trace.GetChannelAsDouble(position).Last(), 6);
        // Reading the position channel back from the dumped file gives the same sequence as the
        // copy held in memory.
        Assert.Equal(trace.GetChannelAsDouble(position), trace.GetChannelAsDouble(position, file));
        // The position channel cannot be read as integers, and the call fails with
        // TCValuesNotInts.
        ScannerException notInts = Assert.Throws<ScannerException>(() => trace.GetChannelAsInt(position));
        Assert.Equal((int)Trace.Errs.TCValuesNotInts, notInts.ByteCode);
    }

    [Fact]
    public void ParameterFileWritesAndReadsBack()
    {
        ScanCalibParamsClass written = new ScanCalibParamsClass { IsValid = true, RedGainRatio = 11.5, GreenLowOffset = -3.25, RedNoOfPts = 4096 };
        string file = Path.Combine(m_Fixture.OutputDir, "scan.cal");
        // Writes the parameters to a plain-text file and reads them into a new object; the
        // ToString texts must then match.
        new ManageScanParams().SerializeObject(written, file);

        ScanCalibParamsClass read = new ScanCalibParamsClass();
        new ManageScanParams().DeSerializeObject(read, file);
        Assert.Equal(written.ToString(), read.ToString());
        // One line of the file reads "RatioGG,11.5", with the 11.5 written above.
        Assert.Contains("RatioGG,11.5", File.ReadAllLines(file));
    }

    [Fact]
    public void LaserRefusesAPowerBeyondTheIntRangeOfNanowatts()
    {
        // 3000 mW typed for a laser whose maximum is 50 mW: 3 W in nanowatts does not fit an int
        RedLaserClass red = (RedLaserClass)SubSystemFactory.Instance(SS.SSRedLaser);
        // Every flash value is 1.0 except PowerDACFullScale, which is 0.05, and PowerDACOffset,
        // which is 0.
        MemoryConfig cfg = new MemoryConfig().Set(Laser.RedLaser.Power.MfgDeltaCurrent, 0.0);
        foreach (Laser.RedLaser.FlashValues code in Enum.GetValues(typeof(Laser.RedLaser.FlashValues)))
            cfg.Set(code, code == Laser.RedLaser.FlashValues.PowerDACFullScale ? 0.05 : code == Laser.RedLaser.FlashValues.PowerDACOffset ? 0.0 : 1.0);
        red.Configure(cfg);
        red.Init();
        red.Enable();
        try
        {
            // 3.0 W is 3,000,000,000 nW, which exceeds int.MaxValue (2,147,483,647), so SetPower
            // fails with LaserPowerInvalid.
            ScannerException e = Assert.Throws<ScannerException>(() => red.SetPower(3.0));
            Assert.Equal((int)Laser.GeneralLaser.Errs.LaserPowerInvalid, e.ByteCode);
        }
        finally
        {
            // Standby runs even when an assertion fails, so the laser is never left enabled for
            // later tests.
            red.Standby();
        }
    }

    [Fact]
    public void JTagTransferTimesOutWhenTheBoardNeverFinishesTheFile()
    {
        // a file without its closing command: after the last block the board keeps waiting for more
        string file = Path.Combine(m_Fixture.OutputDir, "open.xsvf");
        File.WriteAllBytes(file, new byte[] { 0x07, 0, 0x13, 0, 0x14, 0, 0x12, 0, 0x02, 8, 0xFE, 0x08, 0, 0, 0, 32, 0x12, 0, 0x13, 0 });
        DSPInstrClass dsp = (DSPInstrClass)SubSystemFactory.Instance(SS.SSDSPInstr);
        dsp.SetJTagXSVFile(file);
        try
        {
            dsp.StartJTag(JTag.JTagDevice.DevDriver);
            // The transfer runs on a pool thread, with Record.Exception catching whatever it
            // throws, so the test can bound its wait.
            Task<Exception> send = Task.Run(() => Record.Exception(() => dsp.SendXSVFDataToDSP()));
            // Wait returns false if the transfer is still running after 20 seconds, which fails
            // the test instead of hanging it.
            Assert.True(send.Wait(20000));
            // IsType fails when Result is null, which is the case when the transfer completed
            // without throwing.
            Assert.Equal((int)JTag.Errs.JTagTransferDataTimeout, Assert.IsType<ScannerException>(send.Result).ByteCode);
        }
        finally
        {
            // Leaves JTag mode even after a failure, so later tests talk to the DSP normally.
            dsp.ExitJTag();
        }
    }

    [Fact]
    public void StatusMonitorLogsTheStatusNamedInTheLoggerPolicy()
    {
        // the log configuration names a status and a rate; the logger opens the monitor's file at
        // start-up and the instrument's Configure hands the monitor the policy
        StatusMonitorClass monitor = (StatusMonitorClass)SubSystemFactory.Instance(SS.SSStatusMonitor);
        // The policy is null when the logger has not been configured in this process, so a fresh
        // LogPolicy(false) is installed.
        if (Logger.Instance.Policy == null)
            Logger.Instance.Policy = new LogPolicy(false);
        LogPolicy policy = Logger.Instance.Policy;
        // Saves the rate so the finally block can restore it.
        int rate = policy.StatusMonitorRate;
        string name = ScannerLexicon.Instance[(int)Door.Mode.Mode].FQName, file = Path.Combine(m_Fixture.OutputDir, "policy.csv");
        policy.StatusMonitorFQNames.Add(name);
        policy.StatusMonitorRate = 1;
        try
        {
            Logger.Instance.OpenSMLogFile(file);
            monitor.Configure(new MemoryConfig());
            // At a rate of 1, half a second is enough to write a header and several rows.
            System.Threading.Thread.Sleep(500);
            monitor.CloseLogFile();
        }
        finally
        {
            // Removes the name, restores the rate and reconfigures, so the monitor stops following
            // the door's mode in later tests.
            policy.StatusMonitorFQNames.Remove(name);
            policy.StatusMonitorRate = rate;
            monitor.Configure(new MemoryConfig());
        }

        string[] rows = File.ReadAllLines(file);
        // The header is "TimeStamp," followed by the monitored name, and each data row has a time
        // stamp and one value.
        Assert.Equal("TimeStamp," + name, rows[0]);
        Assert.True(rows.Length > 2);
        Assert.Equal(2, rows[1].Split(',').Length);
    }

    [Fact]
    public void FailedCalibrationAcquisitionReleasesTheCalibrationReceiver()
    {
        // the mode change is refused (the DAQ is shut down) after the receiver was armed with the buffer
        DAQClass daq = (DAQClass)SubSystemFactory.Instance(SS.SSDAQ);
        // Shutting down puts the DAQ into the not-configured state that the error below names.
        daq.ShutDown();
        ScannerException e = Assert.Throws<ScannerException>(() => daq.AcquireCalibration(new DAQDataClass()));
        Assert.Equal((int)DAQ.Errs.ModeChangeWhenNotConfigured, e.ByteCode);
        // A buffer left on the receiver after the failed call would make this non-null.
        Assert.Null(AtomHandler.Instance.CalibDataAtom.Buffer);
    }

    /// <summary>
    /// The same 20 x 20 size serves as the DAQ scan parameters, the processor's image size and the
    /// collator's dimensions.
    /// </summary>
    private const int Lines = 20, Pixels = 20;

    /// <summary>
    /// Scans Lines x Pixels with the DAQ and the line data processor as the instrument's scan does;
    /// the stand-in draws a spot centred on (10, 10) in red and on (3, 3) in green.
    /// </summary>
    private LineDataProcessorClass ScanRawImages(string dir)
    {
        MemoryConfig cfg = new MemoryConfig()
            .Set(DAQ.Flash.CalibratedSensitivity, 1.0).Set(DAQ.CalibrationModeParams.NumCalibSamples, 1024)
            .Set(DAQ.CalibrationModeParams.DecimationRate, 1).Set(DAQ.RefLightControl.RLSLightIntensity, 32767)
            .Set(DAQ.ConversionFactors.DACFullScaleVoltage, 5.0).Set(DAQ.ConversionFactors.ADCFullScaleVoltage, 5.0)
            .Set(DAQ.Flash.PMTSafety, false).Set(DAQ.Flash.PMTMaxSignal, 1.0).Set(DAQ.Flash.PMTMaxSignalTimeConstant, 1.0)
            .Set(DAQ.Flash.PMTMaxMaxSignal, 1.0).Set(DAQ.Flash.PMTMaxMaxSignalTimeConstant, 1.0)
            .Set(LDP.Params.StoreDataToDisk, false).Set(LDP.Params.ReadDataFromDisk, false).Set(LDP.Params.NoOfScanLinesForLaserCorrection, 4)
            .Set(LDP.Params.GreenLaserPowerCorrectionOption, (int)ScanConfig.eLaserCorrectionOptions.eNoCorrection)
            .Set(LDP.Params.RedLaserPowerCorrectionOption, (int)ScanConfig.eLaserCorrectionOptions.eNoCorrection)
            .Set(Instr.Identification.ScannerMake, "Make").Set(Instr.Identification.ScannerModel, "Model")
            .Set(Laser.GeneralLaser.FlashValues.ExternalPowerToleranceWarning, 0.15).Set(Laser.GeneralLaser.FlashValues.ExternalPowerToleranceLimit, 0.3);
        // Enum.Parse looks up each name on both laser enums and throws ArgumentException if one of
        // them lacks it.
        foreach (Type laser in new[] { typeof(Laser.RedLaser.FlashValues), typeof(Laser.GreenLaser.FlashValues) })
            foreach (string name in new[] { "CalibratedPower", "PowerADCFullScaleCounts", "ExternalPowerADCFullScale", "ExternalPowerADCOffset" })
                cfg.Set(Enum.Parse(laser, name), 1.0);

        DAQClass daq = (DAQClass)SubSystemFactory.Instance(SS.SSDAQ);
        daq.Configure(cfg);
        daq.Init();
        daq.DAQScanParams.NumPixelsPerLine = Pixels;
        daq.DAQScanParams.NumScanLines = Lines;
        // The pixel and line counts take effect only when SetScanParams runs after Init.
        daq.SetScanParams();

        LineDataProcessorClass ldp = (LineDataProcessorClass)SubSystemFactory.Instance(SS.SSLineDataProcessor);
        ldp.Configure(cfg);
        ldp.Init();
        LDScanParamsClass sp = ldp.ScanParams;
        // Both target powers are zero, and laser correction is off in the configuration.
        sp.CurTargetPowerRed = sp.CurTargetPowerGreen = 0;   // the lasers are off
        sp.NumDataLines = Lines;
        sp.NumPixelsY = Pixels;
        sp.NumScanPasses = sp.PixelBinning = sp.LineBinning = 1;
        sp.ChannelsToScan = ScanConfig.DyeChannelType.RedGreen;
        sp.TiffDynamicRange = ScanConfig.TiffDynamicRangeType.Tiff16bits;
        sp.ScanResolution = 5;
        sp.ImagePixelSizeX = sp.ImagePixelSizeY = 5e-6;
        sp.TopLeft = new PointClass(0, 0);
        // These fields are set directly so that the images are 20 x 20.
        ldp.m_NumImageLines = Lines;
        ldp.m_NumImagePixels = Pixels;
        ldp.RedScanFilePath = Path.Combine(dir, "Red.tif");
        ldp.GreenScanFilePath = Path.Combine(dir, "Green.tif");

        // The processor begins before the DAQ starts producing lines and ends after the DAQ stops.
        ldp.BeginScan();
        daq.BeginScan();
        // Polls until the processor expects no more lines, fetching lines only when some are
        // available; if lines stop arriving before the last one, the loop keeps waiting.
        while (ldp.ExpectMoreScanLines() == 1)
            if (ldp.ScanLinesAvailable())
                ldp.GetNextLines();
        daq.EndScan();
        ldp.EndScan();
        Assert.Equal(Lines, ldp.LinesProcessed);
        return ldp;
    }

    /// <summary>
    /// GetScanline fills the array passed by ref, which starts as null, with the pixels of the
    /// given page and row.
    /// </summary>
    private static uint[] Row(ScanDocument doc, uint page, uint row)
    {
        uint[] line = null;
        doc.GetScanline(page, row, ref line);
        return line;
    }

    [Fact]
    public void LineDataProcessorWritesRawImagesFromLineAtoms()
    {
        string dir = Directory.CreateDirectory(Path.Combine(m_Fixture.OutputDir, "raw")).FullName;
        LineDataProcessorClass ldp = ScanRawImages(dir);

        ScanDocument red = new ScanDocument(ldp.RedScanFilePath), green = new ScanDocument(ldp.GreenScanFilePath);
        Assert.Equal((uint)Pixels, red.ImageHeader.ImageWidth);
        Assert.Equal((uint)Lines, red.ImageHeader.ImageLength);
        // odd lines come back reversed, so the spots are checked on even lines
        Assert.True(Row(red, 0, 10)[10] > 10 * Row(red, 0, 0)[0]);
        // For the green spot centred on (3, 3), row 4 is the nearest even line; the comparison
        // pixel is column 12 of row 0, away from the spot.
        Assert.True(Row(green, 0, 4)[3] > 10 * Row(green, 0, 0)[12]);
        // Two red pixels away from the red spot hold the same background value.
        Assert.Equal(Row(red, 0, 0)[0], Row(red, 0, 4)[3]);
        // Closing both documents releases the files before the fixture deletes its folder.
        red.Close();
        green.Close();
    }

    [Fact]
    public void CollatorProducesTheOutputImageFromTheRawImages()
    {
        string dir = Directory.CreateDirectory(Path.Combine(m_Fixture.OutputDir, "collate")).FullName;
        // Raw images go into a subfolder of their own so the collated file sits beside it.
        LineDataProcessorClass ldp = ScanRawImages(Directory.CreateDirectory(Path.Combine(dir, "raw")).FullName);

        ScanCollatorClass collator = (ScanCollatorClass)SubSystemFactory.Instance(SS.SSScanCollator);
        // The calibrated laser powers, 0.01 for red and 0.02 for green, are what the output
        // header's calibrated laser values carry.
        collator.Configure(new MemoryConfig()
            .Set(Instr.Identification.ScannerMake, "Make").Set(Instr.Identification.ScannerModel, "Model")
            .Set(Instr.Identification.SerialNumber, "SN1").Set(Collator.ScanCollationConfig.CollationCacheSize, 4)
            .Set(Collator.ScanCollationConfig.MaxAFHoldPercent, 5.0).Set(LDP.Params.StoreDataToDisk, false)
            .Set(LDP.Params.ReadDataFromDisk, false)
            .Set(Laser.RedLaser.FlashValues.CalibratedPower, 0.01).Set(Laser.GreenLaser.FlashValues.CalibratedPower, 0.02));
        collator.Init();
        SCollatorParamsClass cp = collator.SCollatorParams;
        cp.RedChannelFileName = ldp.RedScanFilePath;
        cp.GreenChannelFileName = ldp.GreenScanFilePath;
        cp.CollatedFileName = Path.Combine(dir, "Collated.tif");
        cp.ChannelsToScan = ScanConfig.DyeChannelType.RedGreen;
        cp.Transform = ScanConfig.TransformType.TFNone;
        // A single pass with scan lines equal to data lines matches the 20-line raw images.
        cp.NumScanLines = cp.NumDataLines = Lines;
        cp.NumPixelsPerLine = Pixels;
        cp.NumScanPasses = 1;
        cp.ImagePixelSizeX = cp.ImagePixelSizeY = 5e-6;
        cp.TopLeft = new PointClass(0, 0);
        cp.ResType = ScanConfig.ScanResPassType.Res5umSingle;
        cp.CompressTiff = cp.SplitImage = ScanConfig.BoolExtType.False;
        // Reads the red and green raw files and writes one collated TIFF at CollatedFileName.
        collator.PerformCollation();

        Assert.False(File.Exists(ldp.RedScanFilePath));   // the raw images are removed once collated
        ScanDocument output = new ScanDocument(cp.CollatedFileName);
        Assert.Equal((uint)Pixels, output.ImageHeader.ImageWidth);
        Assert.Equal((uint)Lines, output.ImageHeader.ImageLength);
        // The first calibrated value is red's 0.01 from the configuration above.
        Assert.Equal(0.01, output.ImageHeader.CalibratedLaserValues[0]);
        Assert.True(Row(output, 0, 10)[10] > 10 * Row(output, 0, 0)[0]);   // red page
        Assert.True(Row(output, 1, 4)[3] > 10 * Row(output, 1, 0)[12]);     // green page
        output.Close();
    }
}
