/*
 * Tests saving, restarting and re-reading scan protocols, scan regions, settings and the
 * design-to-protocol map through the scanner manager. Each test changes data through one manager,
 * then builds a new manager with Start and checks only what reached the files. DataJobsConfig
 * gives every test its own folder of configuration copies and an application configuration
 * rewritten to point there. Dispose deletes that folder and reloads the shipped application
 * configuration. One test drives a ScannerFixture instead, and the slot test flips the cassette's
 * sensor bits directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UILib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;
using Xunit;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using MgrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Errs;
using CassetteStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Cassette.States;

/// <summary>
/// The scanner manager on copies of the shipped configuration: the application configuration
/// (pointed at the copies), the user's settings and the scan configuration (protocols, regions,
/// chip packages) in a fresh folder, so what a job saves stays out of the program folder and the
/// machine's configuration folder.
/// </summary>
public sealed class DataJobsConfig : IDisposable
{
    /// <summary>
    /// Static, so every instance shares one lock. Two constructors running at once cannot both
    /// clear and rebuild the process-wide LogMsgs.Msgs table.
    /// </summary>
    private static readonly object m_Lock = new object();
    public string Dir { get; private set; }
    public string AppConfigPath { get; private set; }

    public DataJobsConfig()
    {
        UtilLibSetup.Init();
        lock (m_Lock)
        {
            // The table is rebuilt only when the load-failure message key is missing. Once that
            // key is present, later instances leave the table as it is.
            if (!LogMsgs.Msgs.ContainsKey((int)MgrErrs.LoadScanConfigFailed))
            {
                LogMsgs.Msgs.Clear();
                ScannerMgrClass.BuildAllLogMsgs();
            }
        }
        // The "N" format gives 32 hex digits with no hyphens. Each instance gets its own folder,
        // including the second one in the import test.
        Dir = Path.Combine(Path.GetTempPath(), "DataJobs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        // Only these four files are copied from the factory defaults. The application
        // configuration is written separately below.
        foreach (string f in new[] { "HostReadWriteConfig.xml", "ScanProtocols.xml", "ScanRegions.xml", "ChipPackages.xml" })
            File.Copy(Path.Combine(Globals.FactoryDefaultHostConfigDir, f), Path.Combine(Dir, f));
        AppConfigPath = Path.Combine(Dir, "ApplicationConfig.xml");
        // Every "(ReadWriteConfigDir)\" keyword becomes the temp folder plus "/". For example,
        // "(ReadWriteConfigDir)\ScanProtocols.xml" turns into Dir + "/ScanProtocols.xml", so reads
        // and writes land in Dir. A keyword not followed by a backslash is left unchanged.
        File.WriteAllText(AppConfigPath, File.ReadAllText(Globals.ApplicationConfigPath).Replace("(ReadWriteConfigDir)\\", Dir + "/"));
    }

    /// <summary>The program's start as far as these jobs need it (MainWindow: no instrument).</summary>
    public ScannerMgrClass Start()
    {
        ScannerMgrClass mgr = new ScannerMgrClass(false);
        mgr.Configure(AppConfigPath);
        // The stored setting is multiplied by 60. The settings test saves 5 and expects 300 after
        // a restart, and the missing-setting test expects 60 * 60, so this line is read again on
        // every Start.
        mgr.m_LaserOffTimeout = mgr.AppConfig.GetInt(202245572) * 60;
        // Protocols, regions and packages come from the copied files. A manager returned by Start
        // sees only what earlier managers wrote to disk, not their in-memory changes.
        mgr.LoadScanConfig(false);
        return mgr;
    }

    public void Dispose()
    {
        // The recursive delete removes the copies and everything the jobs wrote there: exports,
        // the ScanData folder and rewritten catalogues.
        Directory.Delete(Dir, true);
        // Reloads the shipped application configuration into the shared ConfigMgrClass instance.
        // Code run after this test then reads the program's own settings and not the deleted
        // folder's.
        ConfigMgrClass.Instance.LoadAppConfig(Globals.ApplicationConfigPath);
    }
}

/// <summary>
/// xUnit runs tests that share a collection one after another. These tests change process-wide
/// state (globals, the cassette, the configuration singleton), so they must not overlap.
/// </summary>
[Collection("Instrument")]
public class DataJobsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts on fresh copies, which
    /// Dispose removes.
    /// </summary>
    private readonly DataJobsConfig m_Config = new DataJobsConfig();

    public void Dispose()
    {
        m_Config.Dispose();
    }

    private string TempFile(string ext)
    {
        // The file sits inside Dir, so the folder delete in Dispose also removes it.
        return Path.Combine(m_Config.Dir, Guid.NewGuid().ToString("N") + ext);
    }

    [Fact]
    public void ScanProtocolIsSavedAsChangedLockedExportedRemovedAndImported()
    {
        ScannerMgrClass mgr = m_Config.Start();

        // Save As (DoProtocolSaveAs) from a protocol shipped with the program and locked
        ScanProtocolClass selected = mgr.ScanProtocolMgr.GetProtocol("Standard_RedGreen_5um");
        Assert.True(selected.AgilentDefined && selected.IsLocked);          // Save and Remove refuse it
        ScanProtocolUIClass grid = new ScanProtocolUIClass(selected);
        Assert.False(mgr.ScanProtocolMgr.HasProtocol("JobProtocol"));
        ScanProtocolClass addProtocol = new ScanProtocolClass();
        // The copy takes over the source's locked and shipped flags. Both are cleared before the
        // add, or the new protocol would be refused by Save and Remove like its source.
        addProtocol.Copy(grid);
        addProtocol.AgilentDefined = false;
        addProtocol.IsLocked = false;
        addProtocol.Name = "JobProtocol";
        mgr.AddScanProtocol(addProtocol);

        // Save (DoProtocolSave) of a change
        selected = mgr.ScanProtocolMgr.GetProtocol("JobProtocol");
        Assert.False(selected.AgilentDefined || selected.IsLocked);
        grid = new ScanProtocolUIClass(selected);
        grid.ScanResPassInfo = ScanConfig.ScanResPassType.Res10um;
        grid.ScanRegion = mgr.ScanRegionMgr.GetRegion("Center10mm");
        // The change is written to the protocols file; the restart below checks that.
        mgr.UpdateScanProtocol(grid);

        // the program started again reads both protocols from the saved file
        mgr = m_Config.Start();
        ScanProtocolClass saved = mgr.ScanProtocolMgr.GetProtocol("JobProtocol");
        Assert.Equal(ScanConfig.ScanResPassType.Res10um, saved.ScanResPassInfo);
        Assert.Equal("Center10mm", saved.ScanRegionName);
        // The dye channel was never set on the grid, so it must have come across unchanged from
        // the Save As source.
        Assert.Equal(ScanConfig.DyeChannelType.RedGreen, saved.DyeChannel);
        Assert.True(mgr.ScanProtocolMgr.HasProtocol("Standard_RedGreen_5um"));

        // Export (ScanConfigDataExportDialog.ExportProtocols), then Remove (OnRemove_Click)
        string exp = TempFile(".exp");
        ScanConfigDataExport export = new ScanConfigDataExport();
        export.AddProtocol(mgr.ScanProtocolMgr.GetProtocol("JobProtocol"));
        export.Serialize(exp);
        // mgr still holds its in-memory catalogue. The removal is checked on a freshly started
        // manager instead.
        mgr.RemoveScanProtocol("JobProtocol");
        Assert.False(m_Config.Start().ScanProtocolMgr.HasProtocol("JobProtocol"));

        // Import (OnImport_Click): name free, checksum right, same region here -> added
        ScanProtocolClass read = ScanConfigDataExport.DeSerialize(exp).ScanProtocolList.Single();
        Assert.False(mgr.ScanProtocolMgr.HasProtocol(read.Name));
        // The import rule: the stored checksum must equal the MD5 of ToStringForValidation. A
        // match means the protocol text is unchanged since export.
        Assert.Equal(read.Checksum, ScanConfigDataMgr.GetMd5Sum(read.ToStringForValidation()));
        // The region carried in the file must match this scanner's region of the same name,
        // checksum for checksum.
        Assert.Equal(mgr.ScanRegionMgr.GetRegion(read.ScanRegionName).Checksum, read.ScanRegion.Checksum);
        mgr.AddScanProtocol(read);
        // Res10um after a restart shows that the imported protocol, not the removed one, was
        // written back.
        Assert.Equal(ScanConfig.ScanResPassType.Res10um, m_Config.Start().ScanProtocolMgr.GetProtocol("JobProtocol").ScanResPassInfo);

        // Save with the lock set: the protocol stays locked, so Save and Remove refuse it from now on
        grid = new ScanProtocolUIClass(mgr.ScanProtocolMgr.GetProtocol("JobProtocol"));
        grid.IsLocked = true;
        mgr.UpdateScanProtocol(grid);
        mgr = m_Config.Start();
        Assert.True(mgr.ScanProtocolMgr.GetProtocol("JobProtocol").IsLocked);
        // Both the protocol's flag and the manager's lookup report the lock after a restart.
        Assert.True(mgr.ScanProtocolMgr.IsProtocolLocked("JobProtocol"));
    }

    [Fact]
    public void ScanRegionIsSavedAsChangedAndRemoved()
    {
        ScannerMgrClass mgr = m_Config.Start();

        // Save As (DoScanRegionSaveAs) from the shipped locked region
        ScanRegionClass selected = mgr.ScanRegionMgr.GetRegion("FullSlide");
        Assert.False(mgr.ScanRegionMgr.HasRegion("JobRegion"));
        ScanRegionClass newRegion = new ScanRegionClass();
        // As with protocols, the copy inherits the source's flags, which are cleared before the
        // add.
        newRegion.Copy(selected);
        newRegion.AgilentDefined = false;
        newRegion.IsLocked = false;
        newRegion.Name = "JobRegion";
        mgr.AddScanRegion(newRegion);

        // Save (DoSaveScanRegion) of the preview copy with a new rectangle (the grid's mm / 1000)
        selected = mgr.ScanRegionMgr.GetRegion("JobRegion");
        // The clone is edited so the stored region stays untouched until UpdateScanRegion saves
        // it.
        ScanRegionClass preview = (ScanRegionClass)selected.Clone();
        // Grid values in mm are divided by 1000: 10 becomes 0.01 and 20 becomes 0.02, the values
        // checked after the restart.
        preview.TopLeft = new PointClass { X = 10.0 / 1000, Y = 5.0 / 1000 };
        preview.Size = new SizeClass { Width = 20.0 / 1000, Height = 10.0 / 1000 };
        mgr.UpdateScanRegion(preview);

        mgr = m_Config.Start();
        ScanRegionClass saved = mgr.ScanRegionMgr.GetRegion("JobRegion");
        // A precision of 6 decimal places absorbs rounding when the doubles go through the file.
        Assert.Equal(0.01, saved.TopLeft.X, 6);
        Assert.Equal(0.02, saved.Size.Width, 6);
        Assert.False(saved.IsLocked || saved.AgilentDefined);
        // The chip package name came through from FullSlide by way of Copy and Clone.
        Assert.Equal("AgilentSlide", saved.ChipPackageName);

        // Remove (btnRemove_Click): no protocol or slot uses it
        Assert.DoesNotContain("JobRegion", mgr.ScanProtocolMgr.ProtocolNames.Select(p => mgr.ScanProtocolMgr.GetRegionName(p)));
        mgr.RemoveScanRegion("JobRegion");
        mgr = m_Config.Start();
        Assert.False(mgr.ScanRegionMgr.HasRegion("JobRegion"));
        // Removing one region leaves the others in the file.
        Assert.True(mgr.ScanRegionMgr.HasRegion("FullSlide") && mgr.ScanRegionMgr.HasRegion("Center10mm"));
    }

    [Fact]
    public void SettingsAndTheDesignToProtocolMapAreSavedAndReadAtTheNextStart()
    {
        string amadidFile = Globals.AmadidSettingsFilePath;
        // The design-ID map file lives at a global path outside Dir, so its bytes are kept for the
        // finally block. Null means the file did not exist and is deleted afterwards.
        byte[] amadidSaved = File.Exists(amadidFile) ? File.ReadAllBytes(amadidFile) : null;
        string dataDir = Globals.DefaultDataDir;
        string folder = Path.Combine(m_Config.Dir, "ScanData");
        Directory.CreateDirectory(folder);
        try
        {
            ScannerMgrClass mgr = m_Config.Start();

            // General settings (btnSaveGeneralSettings_Click)
            string exMsg;
            // The folder must be writable before it is stored; exMsg holds the reason when it is
            // not.
            Assert.True(Utils.IsFolderWriteAccessible(folder, out exMsg), exMsg);
            mgr.AppConfig.SetString((int)ApplicationSettings.DefaultScanDataFolder, folder);
            Globals.DefaultDataDir = folder;
            mgr.AppConfig.SetInt((int)ApplicationSettings.AutoLaserTimeout, 5);
            // Only the in-memory value changes here. The assertion after the restart reads the
            // saved setting, not this field.
            mgr.m_LaserOffTimeout = 5 * 60;
            mgr.SaveAppConfig();

            // Design ID mapping (Save_Click: UpdateAmadidSettingsFromGrid, SaveAmadidInfo)
            List<BarcodeInfo> rows = mgr.BarcodeInfoMgr.GetAmadidMap().Values.ToList();
            // Any existing row for this barcode is dropped first, so a rerun leaves one row, not
            // two.
            rows.RemoveAll(r => r.InputBarcode == "24680");
            rows.Add(new BarcodeInfo { InputBarcode = "24680", PreferredProtocolName = "Standard_Green_10um", DesignDescription = "job 7" });
            // The map is rebuilt from the rows. Rows with an empty barcode or an empty protocol
            // name are skipped and not saved.
            mgr.BarcodeInfoMgr.Clear();
            foreach (BarcodeInfo row in rows)
                if (!string.IsNullOrEmpty(row.InputBarcode) && !string.IsNullOrEmpty(row.PreferredProtocolName))
                    mgr.BarcodeInfoMgr.AddNewBarcodeInfo(row.InputBarcode, row.PreferredProtocolName, row.DesignDescription, false);
            mgr.BarcodeInfoMgr.SaveAmadidInfo();

            mgr = m_Config.Start();
            Assert.Equal(folder, mgr.AppConfig.GetString((int)ApplicationSettings.DefaultScanDataFolder));
            Assert.Equal(5 * 60, mgr.m_LaserOffTimeout);
            BarcodeInfo info;
            // The lookup returns true when the barcode is in the map read from the saved file at
            // the next start.
            Assert.True(mgr.BarcodeInfoMgr.GetBarcodeInfo("24680", out info));
            Assert.Equal("Standard_Green_10um", info.PreferredProtocolName);
            Assert.Equal("job 7", info.DesignDescription);
        }
        finally
        {
            // Runs whether or not an assertion failed. A saved value equal to TempDataDir is put
            // back as the empty string, not as that path.
            Globals.DefaultDataDir = dataDir == Globals.TempDataDir ? string.Empty : dataDir;
            if (amadidSaved != null)
                File.WriteAllBytes(amadidFile, amadidSaved);
            else
                File.Delete(amadidFile);
        }
    }

    /// <summary>
    /// Runs a job with the cassette's slot sensors (the process's one cassette) all clear, and
    /// puts them back after it.
    /// </summary>
    private static void WithClearSlotSensors(ScannerMgrClass mgr, Action<BitArray> job)
    {
        // This is the cassette's own BitArray, changed in place. The clone keeps the starting
        // bits.
        BitArray sensors = mgr.Instrument.Cassette.SlotSensors;
        BitArray saved = (BitArray)sensors.Clone();
        // With every bit clear, no slot reads a slide, so GetNextAvailableSlot starts from the
        // first slot.
        sensors.SetAll(false);
        try
        {
            job(sensors);
        }
        finally
        {
            // The bits are copied back into the same array and not replaced, because the cassette
            // keeps this instance.
            for (int i = 0; i < saved.Count; i++)
                sensors[i] = saved[i];
        }
    }

    [Fact]
    public void EnteredBarcodeGoesToTheSlotTheSlideWasPutInAndResolvesItsProtocol()
    {
        // the program started against the instrument (slides in slots 1 and 2); the door is opened
        using (ScannerFixture instrument = new ScannerFixture())
        {
            ScannerMgrClass mgr = instrument.ScannerMgr;
            // The same flag is set both to open and to close the door; the second use comes
            // further down.
            mgr.DoorClick = true;
            ScannerFixture.WaitFor(() => mgr.CassetteState == CassetteStates.Open, 60);

            // InputBarcodeWnd: the slot a slide goes in next
            SlotClass curSlot = mgr.SlotMgr.GetNextAvailableSlot();
            // Slots 1 and 2 already hold slides, so slot 3 is next.
            Assert.Equal(3, curSlot.SlotNum);
            // Set before the slide is in: the next available slot is still this one -> refused
            Assert.Same(curSlot, mgr.SlotMgr.GetNextAvailableSlot());

            // a slide without a label is put in: the program sees it in its slot
            instrument.StandIn.InsertSlide(curSlot.SlotNum, null);
            // The slide has no label, so its slot waits in SLOT_NO_PROTOCOL until a barcode is
            // entered.
            ScannerFixture.WaitFor(() => curSlot.CurState == SlotStateType.SLOT_NO_PROTOCOL, 10);

            // btSet_Click
            SlotClass slot = mgr.SlotMgr.GetNextAvailableSlot();
            // With slot 3 occupied, the next slot moves on. The entered barcode must go to
            // curSlot, which was captured before the slide went in.
            Assert.NotSame(curSlot, slot);
            curSlot.UpdateBarcode("251234510001", true);
            Assert.Equal(4, slot.SlotNum);

            // the door is closed: the design in the entered barcode (AMADID 12345) gives the
            // slot its protocol
            mgr.DoorClick = true;
            ScannerFixture.WaitFor(() => mgr.CassetteState == CassetteStates.Ready, 60);
            Assert.Equal("251234510001", curSlot.Barcode);
            Assert.Equal("Standard_RedGreen_5um", curSlot.ScanProtocolName);
            // Closing the door resolves the barcode's design into a protocol, and the slot ends up
            // READY.
            Assert.Equal(SlotStateType.SLOT_READY, curSlot.CurState);
        }
    }

    [Fact]
    public void CataloguesRefuseTakenNamesUnknownNamesAndUnknownReferencesAndKeepTheirFiles()
    {
        ScannerMgrClass mgr = m_Config.Start();
        ScanProtocolClass protocol = mgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
        // The name is already taken.
        Assert.Throws<ScannerException>(() => mgr.AddScanProtocol(protocol));
        protocol.Name = "JobProtocol";
        // No protocol named JobProtocol exists, so Update has nothing to replace.
        Assert.Throws<ScannerException>(() => mgr.UpdateScanProtocol(protocol));
        Assert.Throws<ScannerException>(() => mgr.RemoveScanProtocol("JobProtocol"));
        protocol.ScanRegion.Name = "NoSuchRegion";
        // The name is now free, so the unknown region is the only reason for the refusal.
        Assert.Throws<ScannerException>(() => mgr.AddScanProtocol(protocol));

        ScanRegionClass region = mgr.ScanRegionMgr.GetRegion("Center10mm");
        Assert.Throws<ScannerException>(() => mgr.AddScanRegion(region));
        region.Name = "JobRegion";
        Assert.Throws<ScannerException>(() => mgr.UpdateScanRegion(region));
        Assert.Throws<ScannerException>(() => mgr.RemoveScanRegion("JobRegion"));
        region.ChipPackage.Name = "NoSuchPackage";
        // As with protocols, an unknown chip package makes the add fail.
        Assert.Throws<ScannerException>(() => mgr.AddScanRegion(region));

        mgr = m_Config.Start();
        // OrderBy makes the check independent of file order. The lists equal the shipped
        // catalogues, so none of the refused calls wrote anything.
        Assert.Equal(new[] { "Devel-CalibrationReference", "Devel-SmallCenter_5um", "Standard_Green_10um", "Standard_RedGreen_5um" }, mgr.ScanProtocolMgr.ProtocolNames.OrderBy(n => n));
        Assert.Equal(new[] { "Center10mm", "FullSlide", "SmallCenter" }, mgr.ScanRegionMgr.RegionNames.OrderBy(n => n));
    }

    [Fact]
    public void ImportOnAnotherScannerBringsTheProtocolsRegionAndPackageAlongAndRefusesAChangedProtocol()
    {
        // exported where the protocol, its own region and that region's own chip package exist
        ScannerMgrClass mgr = m_Config.Start();
        // The package is renamed and added as its own entry. The region and protocol below are
        // chained to it by name and object, so the export carries a three-level chain.
        ChipPackageClass package = mgr.ChipPackageMgr.GetPackage("AgilentSlide");
        package.Name = "JobPackage";
        mgr.ChipPackageMgr.AddPackage(package);
        ScanRegionClass region = mgr.ScanRegionMgr.GetRegion("Center10mm");
        region.Name = "JobRegion";
        // Both the package object and its name are set; the later checks read the name.
        region.ChipPackage = mgr.ChipPackageMgr.GetPackage("JobPackage");
        region.ChipPackageName = "JobPackage";
        mgr.AddScanRegion(region);
        ScanProtocolClass protocol = mgr.ScanProtocolMgr.GetProtocol("Standard_Green_10um");
        protocol.Name = "JobProtocol";
        protocol.ScanRegion = mgr.ScanRegionMgr.GetRegion("JobRegion");
        mgr.AddScanProtocol(protocol);
        string exp = TempFile(".exp");
        ScanConfigDataExport export = new ScanConfigDataExport();
        export.AddProtocol(mgr.ScanProtocolMgr.GetProtocol("JobProtocol"));
        export.Serialize(exp);

        // A second folder and manager stand for another scanner. The nested using disposes it
        // before the test's own config.
        using (DataJobsConfig other = new DataJobsConfig())
        {
            mgr = other.Start();

            // a changed copy of the file fails the protocol's checksum (OnImport_Click skips it)
            string changed = TempFile(".exp");
            // Only the resolution text is changed. Parsing picks up 5 um, but the stored checksum
            // no longer matches.
            File.WriteAllText(changed, File.ReadAllText(exp).Replace("<Resolution>10 um</Resolution>", "<Resolution>5 um</Resolution>"));
            ScanProtocolClass read = ScanConfigDataExport.DeSerialize(changed).ScanProtocolList.Single();
            Assert.Equal(ScanConfig.ScanResPassType.Res5umSingle, read.ScanResPassInfo);
            Assert.NotEqual(read.Checksum, ScanConfigDataMgr.GetMd5Sum(read.ToStringForValidation()));

            // the file as exported: neither its region nor the region's package is here
            read = ScanConfigDataExport.DeSerialize(exp).ScanProtocolList.Single();
            // Each level is checked for absence and a matching checksum before anything is added.
            Assert.False(mgr.ScanProtocolMgr.HasProtocol(read.Name));
            Assert.Equal(read.Checksum, ScanConfigDataMgr.GetMd5Sum(read.ToStringForValidation()));
            Assert.False(mgr.ScanRegionMgr.HasRegion(read.ScanRegionName));
            Assert.Equal(read.ScanRegion.Checksum, ScanConfigDataMgr.GetMd5Sum(read.ScanRegion.ToString()));
            Assert.False(mgr.ChipPackageMgr.HasPackage(read.ScanRegion.ChipPackageName));
            Assert.Equal(read.ScanRegion.ChipPackage.Checksum, ScanConfigDataMgr.GetMd5Sum(read.ScanRegion.ChipPackage.ToString()));
            // Added bottom-up: an add that names an unknown region or package is refused, as the
            // catalogue test shows.
            mgr.ChipPackageMgr.AddPackage(read.ScanRegion.ChipPackage);
            mgr.AddScanRegion(read.ScanRegion);
            mgr.AddScanProtocol(read);

            mgr = other.Start();
            Assert.Equal("JobRegion", mgr.ScanProtocolMgr.GetRegionName("JobProtocol"));
            Assert.Equal("JobPackage", mgr.ScanRegionMgr.GetChipPackageName("JobRegion"));
            // After a restart the protocol still points to the region, and the region to the
            // package.
            Assert.True(mgr.ChipPackageMgr.HasPackage("JobPackage"));
        }
    }

    [Fact]
    public void ScanConfigurationThatFailsItsChecksumIsNotLoadedNorWhatUsesIt()
    {
        // a region's rectangle edited in the file: the region and the protocol on it are dropped
        string regions = Path.Combine(m_Config.Dir, "ScanRegions.xml");
        // The edit breaks the checksum of the region holding this value.
        File.WriteAllText(regions, File.ReadAllText(regions).Replace("<X>0.0325</X>", "<X>0.03</X>"));
        ScannerMgrClass mgr = m_Config.Start();
        // No OrderBy here, so the lists also keep the files' order. The protocol on the dropped
        // region is missing as well.
        Assert.Equal(new[] { "FullSlide", "SmallCenter" }, mgr.ScanRegionMgr.RegionNames);
        Assert.Equal(new[] { "Standard_RedGreen_5um", "Devel-SmallCenter_5um", "Devel-CalibrationReference" }, mgr.ScanProtocolMgr.ProtocolNames);
    }

    [Fact]
    public void SettingsMissingFromTheUsersFileAreTakenFromTheFactoryDefaultAndKept()
    {
        string settings = Path.Combine(m_Config.Dir, "HostReadWriteConfig.xml");
        // Every line naming the setting in quotes is removed from the user's copy.
        File.WriteAllLines(settings, File.ReadAllLines(settings).Where(l => !l.Contains("\"AutoLaserTimeout\"")));
        ScannerMgrClass mgr = m_Config.Start();
        // The missing value is taken from the factory default: 60 × 60 = 3600.
        Assert.Equal(60 * 60, mgr.m_LaserOffTimeout);
        // The value taken from the default is also written back into the user's file.
        Assert.Contains("AutoLaserTimeout", File.ReadAllText(settings));
    }

    [Fact]
    public void BarcodeEnteredForASlideIsNotGivenToTheNextSlideInThatSlot()
    {
        ScannerMgrClass mgr = m_Config.Start();
        WithClearSlotSensors(mgr, sensors =>
        {
            SlotClass slot = mgr.SlotMgr.GetNextAvailableSlot();
            // Sensor bits run opposite to slot numbers: slot 1 is bit NumSlots - 1, and slot
            // NumSlots is bit 0.
            sensors[CassetteClass.NumSlots - slot.SlotNum] = true;
            // The slots only see a sensor change once this call reads the bits again.
            mgr.UpdateSlotSlideStatus();
            slot.UpdateBarcode("251234510001", true);

            // the slide is taken out, another one put in
            sensors[CassetteClass.NumSlots - slot.SlotNum] = false;
            mgr.UpdateSlotSlideStatus();
            // The emptied slot is available again.
            Assert.Same(slot, mgr.SlotMgr.GetNextAvailableSlot());
            sensors[CassetteClass.NumSlots - slot.SlotNum] = true;
            mgr.UpdateSlotSlideStatus();
            // Putting a slide back clears the barcode entered for the one before it.
            Assert.Equal(string.Empty, slot.Barcode);
        });
    }
}
