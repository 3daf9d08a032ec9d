/*
 * Runs the utility library against the shipped configuration files: configuration loading, saving
 * and merging, scan protocol storage with checksums, the lexicon, the logger, encryption and the
 * FFT. Each test class calls UtilLibSetup.Init in its constructor, so Globals paths and log
 * messages are set before any test uses them. Tests that write files first copy the shipped files
 * into a fresh temporary folder, which leaves the originals unchanged. The scan tests rebuild the
 * package, region and protocol managers, in that order, through one private helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Xunit;

/// <summary>
/// The program folder (Globals) on the test output folder, where the build copies the shipped
/// configuration, and the log messages registered as the program registers them.
/// </summary>
public static class UtilLibSetup
{
    /// <summary>
    /// Guards Init because xUnit may construct test classes on parallel threads, and both steps
    /// check shared static state and then set it.
    /// </summary>
    private static readonly object m_Lock = new object();

    public static void Init()
    {
        lock (m_Lock)
        {
            // Only the first call sets ExePath. Later calls keep the value, so Globals resolves
            // its folders under the test output folder.
            if (Globals.ExePath == null)
                Globals.ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scanner.exe");
            // the program's whole log message table, as the main window builds it
            if (!LogMsgs.Msgs.ContainsKey(LogMsgId.CommonCFLoad))
                Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass.BuildAllLogMsgs();
        }
    }

    /// <summary>A fresh folder holding copies of the given shipped files.</summary>
    public static string CopyToTemp(params string[] files)
    {
        // The GUID in the name keeps each call's folder distinct across tests and runs. Nothing
        // here deletes the folder afterwards.
        string dir = Path.Combine(Path.GetTempPath(), "UtilLibTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // With no files the result is an empty folder, which the settings merge test uses as a
        // destination. File.Copy does not overwrite, so two sources with the same file name would
        // throw.
        foreach (string f in files)
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        return dir;
    }
}

public class UtilLibConfigTests
{
    /// <summary>
    /// Runs before every test, because xUnit creates a new instance for each Fact.
    /// </summary>
    public UtilLibConfigTests()
    {
        UtilLibSetup.Init();
    }

    [Fact]
    public void ApplicationConfigurationLoadsAndPointsAtThisMachine()
    {
        // Instance is shared by all tests, so it holds whatever the most recent load put into it.
        ConfigMgrClass mgr = ConfigMgrClass.Instance;
        // Reads the program's own configuration path rather than a copy, so this test only reads.
        mgr.LoadAppConfig(Globals.ApplicationConfigPath);

        Assert.Equal("127.0.0.2", mgr.AppConfig.GetString(HostConfigClass.HostConfigParams.DSP_HOST));
        Assert.Equal(50000, mgr.AppConfig.GetInt(HostConfigClass.HostConfigParams.DSP_PORT));
        Assert.Equal("127.0.0.2", mgr.FtpUtils.ipAddress);
        // the user settings come from the read-write sub file
        Assert.Equal(60, mgr.AppConfig.GetInt((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig.ApplicationSettings.AutoLaserTimeout));

        // Both instrument loads come before Configure, which takes its timeouts from
        // InstrumentConfig.
        mgr.LoadInstrReadOnlyConfig();
        mgr.LoadInstrReadWriteDefaultConfig();
        ScannerTimeOut.Instance.Configure(mgr.InstrumentConfig);
        Assert.Equal(10d, ScannerTimeOut.Instance.Connection);
        Assert.Equal("G4900", mgr.InstrumentConfig.GetString((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Identification.ScannerModel));
    }

    [Fact]
    public void ConfigurationSavesBackAndRejectsWhatTheSchemaOrLexiconRefuse()
    {
        // Works on a copy of the log configuration, because the Save call below rewrites the file
        // it loaded.
        string dir = UtilLibSetup.CopyToTemp(Globals.LogConfigFilePath);
        string file = Path.Combine(dir, "LogConfig.xml");
        int maxLines = (int)LogSysParamIDs.MaxFileLines;

        Config cfg = new Config();
        cfg.Load(file, null);
        // The new value stays in memory until Save writes it back to the file that Load opened.
        cfg.SetInt(maxLines, 1234);
        cfg.Save(null);

        Config reloaded = new Config();
        reloaded.Load(file, null);
        Assert.Equal(1234, reloaded.GetInt(maxLines));
        Assert.Throws<ScannerException>(() => reloaded.GetInt((int)LogSysParamIDs.LogLevel));   // "Release" is no integer

        string text = File.ReadAllText(file);
        // Renaming every ConfigItem element leaves well-formed XML that no longer fits the schema,
        // so Load fails with CommonCFInvalidXML.
        File.WriteAllText(file, text.Replace("<ConfigItem", "<Item"));
        ScannerException invalid = Assert.Throws<ScannerException>(() => new Config().Load(file, null));
        Assert.Equal(UtilLibErrors.CommonCFInvalidXML, invalid.ByteCode);

        // Here the XML still fits the schema but names an entry the lexicon lacks, which gives a
        // different error code than the schema case.
        File.WriteAllText(file, text.Replace("ParamName=\"MaxViewLines\"", "ParamName=\"NoSuchEntry\""));
        ScannerException unknown = Assert.Throws<ScannerException>(() => new Config().Load(file, null));
        Assert.Equal(UtilLibErrors.CommonCFMissingLexEntry, unknown.ByteCode);
    }

    [Fact]
    public void SettingsUpdateKeepsPreservedValuesOfAFileInAnotherOrder()
    {
        string src = Path.Combine(Globals.FactoryDefaultInstrumentConfigDir, "Identity.xml");
        // The shipped Identity.xml is the new file. dst stands for the kept file, written by hand
        // just below.
        string dst = Path.Combine(UtilLibSetup.CopyToTemp(), "Identity.xml");
        // the kept file lists its items in another order and lacks one the new file brings
        string item = "  <ConfigItem Class=\"Instrument\" SubSys=\"Instrument\" ParamClass=\"Identification\" ParamName=\"{0}\" ParamType=\"String\" ParamValue=\"{1}\" />\n";
        File.WriteAllText(dst, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ConfigurationData xmlns=\"urn:Agilent-MicroArrayScanner-HostConfig-Schema\">\n"
            + string.Format(item, "ScannerMake", "MakeX") + string.Format(item, "SerialNumber", "SN123") + "</ConfigurationData>\n");

        // After the merge, the kept values SN123 and MakeX survive even though they are listed in
        // another order. ScannerModel, which is absent from the kept file, comes from the shipped
        // file as G4900.
        ConfigMgrClass.Instance.UpdateConfigSettings(src, dst);

        Config merged = new Config();
        merged.Load(dst, null);
        Assert.Equal("SN123", merged.GetString((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Identification.SerialNumber));
        Assert.Equal("MakeX", merged.GetString((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Identification.ScannerMake));
        Assert.Equal("G4900", merged.GetString((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Identification.ScannerModel));
    }

    [Fact]
    public void ScanConfigurationLoadsChangesAndSaves()
    {
        string dir = UtilLibSetup.CopyToTemp(
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ChipPackages.xml"),
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ScanRegions.xml"),
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ScanProtocols.xml"));

        // The shipped protocol file yields four protocols, and the steps below keep that count at
        // four: one is added and one is removed.
        ScanProtocolDataMgr protocols = Load(dir);
        Assert.Equal(4, protocols.Count);
        ScanProtocolClass p = protocols.GetProtocol("Standard_Green_10um");
        Assert.Equal("Center10mm", p.ScanRegion.Name);
        Assert.Equal("AgilentSlide", p.ScanRegion.ChipPackage.Name);
        Assert.Equal(1000, p.NumImageLines);   // 10 mm at 10 um

        // UpdateProtocol stores PMTScaleGreen 55 under the current name. Renaming the same object
        // and adding it then creates "Copy", while the reload still shows 55 on
        // Standard_Green_10um.
        p.PMTScaleGreen = 55;
        protocols.UpdateProtocol(p);
        p.Name = "Copy";
        protocols.AddProtocol(p);
        // Each change reaches the file, since a separate Load of the folder sees the added,
        // updated and removed protocols.
        protocols.RemoveProtocol("Standard_RedGreen_5um");

        ScanProtocolDataMgr reloaded = Load(dir);
        Assert.Equal(new[] { "Copy", "Devel-CalibrationReference", "Devel-SmallCenter_5um", "Standard_Green_10um" }, reloaded.ProtocolNames.OrderBy(n => n).ToArray());
        Assert.Equal(55, reloaded.GetProtocol("Standard_Green_10um").PMTScaleGreen);

        // a protocol changed outside the program fails its checksum and is left out
        string file = Path.Combine(dir, "ScanProtocols.xml");
        // Edits the stored value directly, bypassing the manager, so the protocol's saved checksum
        // no longer matches its content.
        File.WriteAllText(file, File.ReadAllText(file).Replace("<PMTScaleGreen>55<", "<PMTScaleGreen>56<"));
        Assert.False(Load(dir).HasProtocol("Standard_Green_10um"));
    }

    [Fact]
    public void ScanHandedToCollatingKeepsItsProtocolWhenTheSlotTakesTheNext()
    {
        string dir = UtilLibSetup.CopyToTemp(
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ChipPackages.xml"),
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ScanRegions.xml"),
            Path.Combine(Globals.FactoryDefaultHostConfigDir, "ScanProtocols.xml"));
        ScanProtocolDataMgr protocols = Load(dir);

        SlotClass slot = new SlotClass(1);
        slot.ScanProtocol = protocols.GetProtocol("Standard_Green_10um");
        // Takes the scan before the slot is reassigned. The assertions show the collating scan
        // keeps Standard_Green_10um after the slot moves on.
        ScanClass collating = slot.GetCurrentScanForCollating();
        // the slot is set up for its next scan while the copy is collated
        slot.ScanProtocol = protocols.GetProtocol("Standard_RedGreen_5um");

        Assert.Equal("Standard_Green_10um", collating.ScanProtocol.Name);
        Assert.Equal("Standard_RedGreen_5um", slot.ScanProtocol.Name);
    }

    /// <summary>
    /// Each manager is built on the previous one: regions refer to packages, and protocols refer to
    /// regions. The loads must therefore run packages, then regions, then protocols. Every
    /// LoadConfigFiles call passes false.
    /// </summary>
    private static ScanProtocolDataMgr Load(string dir)
    {
        ChipPackageDataMgr packages = new ChipPackageDataMgr();
        packages.LoadConfigFiles(Path.Combine(dir, "ChipPackages.xml"), false);
        ScanRegionDataMgr regions = new ScanRegionDataMgr(packages);
        regions.LoadConfigFiles(Path.Combine(dir, "ScanRegions.xml"), false);
        ScanProtocolDataMgr protocols = new ScanProtocolDataMgr(regions);
        protocols.LoadConfigFiles(Path.Combine(dir, "ScanProtocols.xml"), false);
        return protocols;
    }
}

public class UtilLibServiceTests
{
    public UtilLibServiceTests()
    {
        UtilLibSetup.Init();
    }

    [Fact]
    public void LexiconBuildsFromTheLibrariesWithStableHashes()
    {
        ScannerLexicon lex = ScannerLexicon.Instance;

        // Door is a namespace, so its names split into class, subsystem, parameter class and name
        LexiconEntry door = lex[(int)Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door.Modes.ModeHome];
        // The fully qualified name drops the namespace prefix and keeps the four parts after it.
        Assert.Equal("AutoLoader.Door.Modes.ModeHome", door.FQName);
        Assert.Equal("Door", door.SubSystemName);
        // the two type bits give Float alone and String together
        Assert.Equal(LexiconEntry.ParamTypes.Float, lex[(int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.PIDParams.DACLimit].ParamType);
        Assert.Equal(LexiconEntry.ParamTypes.String, lex[(int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig.Addresses.FTPAddress].ParamType);
        // the WPF library gives its lexicon enums although not all its types load here
        Assert.Equal("Activity.CalibLaserPDWiz.Errs.FailedToCalAllLPScalingFactors", lex[167904001].FQName);

        // The private parameterless constructor builds a second lexicon apart from Instance.
        // Matching hash and version show that building the lexicon twice in one process gives the
        // same result.
        ConstructorInfo ctor = typeof(ScannerLexicon).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
        ScannerLexicon rebuilt = (ScannerLexicon)ctor.Invoke(null);
        Assert.Equal(lex.DSPLexiconHash(), rebuilt.DSPLexiconHash());
        Assert.Equal(lex.DSPLexiconVersion(), rebuilt.DSPLexiconVersion());
        // The hash is 32 lowercase hex digits.
        Assert.Matches("^[0-9a-f]{32}$", lex.DSPLexiconHash());
    }

    [Fact]
    public void LoggerWritesTheSystemAndExceptionLogs()
    {
        Logger.Instance.Configure(false);
        // A unique marker lets the search find this run's entry among older entries in log files
        // shared with earlier runs.
        string marker = "Entry" + Guid.NewGuid().ToString("N");
        // The exception is constructed and never thrown. Constructing it is enough to get it
        // logged, as the checks below show.
        ScannerException ex = new ScannerException(LogMsgId.CommonConfigTypeErr, new FormatException("bad " + marker), marker, "x", "integer");
        Assert.Contains(marker, ex.Message);

        // the message goes to the system log, the stack dump with its cause to the exception log
        string sysLog = WaitForText(Logger.Instance.CurSysLogFilePath, marker);
        Assert.Contains(marker, sysLog);
        Assert.Contains("Host.Config.Errs.ParseError", sysLog);
        // Polls every exception log file and keeps the first one containing the marker, or null if
        // none does. Each file that lacks the marker costs the full wait in WaitForText.
        string exceptionLog = Directory.GetFiles(Globals.LogDir, "ExceptionLog*.txt")
            .Select(f => WaitForText(f, marker)).FirstOrDefault(t => t.Contains(marker));
        Assert.NotNull(exceptionLog);

        // one built from a code alone dumps its stack to the exception log as well
        string alone = "Alone" + Guid.NewGuid().ToString("N");
        // As above, the exception is only constructed. The ?? turns a miss into an empty string,
        // so the Contains check fails instead of receiving null.
        new ScannerException(LogMsgId.CommonConfigTypeErr, alone, "x", "integer");
        Assert.Contains(alone, Directory.GetFiles(Globals.LogDir, "ExceptionLog*.txt")
            .Select(f => WaitForText(f, alone)).FirstOrDefault(t => t.Contains(alone)) ?? string.Empty);
    }

    /// <summary>
    /// Rereads the whole file up to 300 times, 100 ms apart, which is about 30 seconds. It sleeps
    /// before the first read and returns the last content even if the text never appears.
    /// </summary>
    private static string WaitForText(string file, string text)
    {
        string content = string.Empty;
        // the log thread may be behind a busy run's backlog
        for (int i = 0; i < 300 && !content.Contains(text); i++)
        {
            Thread.Sleep(100);
            // FileShare.ReadWrite lets the file open while the logger still holds it for writing.
            // FileMode.Open throws if the file does not exist.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs))
                content = sr.ReadToEnd();
        }
        return content;
    }

    [Fact]
    public void CryptRoundTripsUnderItsKeyOnlyAndHashesMd5()
    {
        // The ciphertext must differ from the input, and decrypting it under the same key must
        // restore the input.
        string secret = Crypt.Encrypt("scan me", "DScanner");
        Assert.NotEqual("scan me", secret);
        Assert.Equal("scan me", Crypt.Decrypt(secret, "DScanner"));
        // ThrowsAny also accepts subclasses of CryptographicException, so any of them raised by a
        // wrong key passes.
        Assert.ThrowsAny<CryptographicException>(() => Crypt.Decrypt(secret, "other key"));
        // Compares the hash with a fixed lowercase hex digest.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypt.MD5Hash("abc"));
    }

    [Fact]
    public void FftGivesTheSpectrumOfASine()
    {
        const int n = 256;
        const double rate = 1000d;                     // Hz; bins are 1000/256 Hz apart
        double[] signal = new double[n];
        for (int i = 0; i < n; i++)
            signal[i] = 3d * Math.Sin(2d * Math.PI * 32 * i / n) + 1d;   // bin 32 and a constant

        double[] f;
        // Returns n/2 = 128 bins, and f gives the frequency of each bin.
        double[] spectrum = FFT.PowerSpectrum(signal, rate, out f);
        Assert.Equal(n / 2, spectrum.Length);
        // Skip(1) leaves the constant's bin 0 out of the maximum, but IndexOf searches the whole
        // array. That still works because the peak, 384/16 = 24, exceeds the constant's 16.
        int peak = Array.IndexOf(spectrum, spectrum.Skip(1).Max());
        Assert.Equal(32, peak);
        // Bin 32 lies at 32 × 1000 / 256 = 125 Hz.
        Assert.Equal(32 * rate / n, f[peak], 9);
        Assert.Equal(3d * n / 2 / Math.Sqrt(n), spectrum[peak], 9);   // symmetric scaling 1/sqrt(N)
        Assert.Equal(Math.Sqrt(n), spectrum[0], 9);                    // the constant 1

        double[] re, im, back;
        // A forward transform followed by a backward one must give back the signal to nine decimal
        // places.
        FFT.FFTfw(signal, out re, out im);
        FFT.FFTbw(re, im, out back);
        for (int i = 0; i < n; i++)
            Assert.Equal(signal[i], back[i], 9);
        // 1000 rounds down to 512, the largest power of two not above it.
        Assert.Equal(512, FFT.FloorToPowerOf2(1000));
    }
}
