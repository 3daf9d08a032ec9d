/*
 * Tests FileDataLink on the ExtData folder next to the test binaries. They cover how users are
 * granted roles and how barcodes resolve to protocols. One test writes the catalogues to a temp
 * cache and loads them through the chained data managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.UtilLib;
using Xunit;

/// <summary>
/// The file data link on the source folder shipped beside the program (ExtData).
/// </summary>
public class ExtDataLibTests
{
    public ExtDataLibTests()
    {
        // xUnit creates a new instance for each test, so this setup runs before every test.
        UtilLibSetup.Init();
    }

    private static FileDataLink ShippedLink()
    {
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtData");
        return new FileDataLink
        {
            SourceDirPath = dir,
            ScanProtocolsSourceFilePath = Path.Combine(dir, "ScanProtocols.xml"),
            ScanRegionsSourceFilePath = Path.Combine(dir, "ScanRegions.xml"),
            ChipPackagesSourceFilePath = Path.Combine(dir, "ChipPackages.xml"),
        };
    }

    private static AuthenticationRecord LogOn(FileDataLink link, string user)
    {
        return link.Authenticate(new AuthenticationRecord { UserName = user, AGWServer = "local" });
    }

    [Fact]
    public void FileDataLinkGrantsItsUsersAndNoOneElse()
    {
        FileDataLink link = ShippedLink();

        Assert.Equal(eAGWRoles.eAdmin, LogOn(link, "DScanner").Role);
        AuthenticationRecord anonymous = LogOn(link, "Anonymous");
        Assert.Equal(eAGWRoles.eAdmin, anonymous.Role);
        Assert.Equal(eAuthentication.eWeakAuthentication, anonymous.AuthenticationStrength);
        // An unknown user is still authenticated, with the anonymous role, rather than rejected.
        Assert.Equal(eAGWRoles.eAnonymous, LogOn(link, "somebody").Role);
    }

    [Fact]
    public void FileDataLinkServesTheProtocolOfABarcode()
    {
        FileDataLink link = ShippedLink();
        AuthenticationRecord login = LogOn(link, "Anonymous");

        // One result per requested barcode, in request order. The unknown "99" still gets an
        // entry, with a null protocol.
        List<BarcodeInfo> infos = link.GetByBarcode(login, new List<string> { "2512345000123", "16543210000042", "99" });
        Assert.Equal("Standard_RedGreen_5um", infos[0].PreferredProtocolName);
        Assert.Equal(new[] { "Scan", "Scan and Extract" }, infos[0].PossibleWorkflows);
        Assert.Equal("Standard_Green_10um", infos[1].PreferredProtocolName);
        Assert.Null(infos[2].PreferredProtocolName);

        // The served protocol is in the protocols the link hands out to the program's cache.
        string cache = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(cache);
        try
        {
            link.GetAllChipPackages(login, Path.Combine(cache, "ChipPackages.xml"));
            link.GetAllScanRegions(login, Path.Combine(cache, "ScanRegions.xml"));
            link.GetAllScanProtocols(login, Path.Combine(cache, "ScanProtocols.xml"));
            // Packages, then regions, then protocols: each data manager is built on the previous
            // one to resolve the names it refers to.
            ChipPackageDataMgr packages = new ChipPackageDataMgr();
            packages.LoadConfigFiles(Path.Combine(cache, "ChipPackages.xml"), true);
            ScanRegionDataMgr regions = new ScanRegionDataMgr(packages);
            regions.LoadConfigFiles(Path.Combine(cache, "ScanRegions.xml"), true);
            ScanProtocolDataMgr protocols = new ScanProtocolDataMgr(regions);
            protocols.LoadConfigFiles(Path.Combine(cache, "ScanProtocols.xml"), true);

            // The protocol served for the first barcode is found in the cache, together with its
            // resolved region.
            Assert.Equal("FullSlide", protocols.GetProtocol(infos[0].PreferredProtocolName).ScanRegion.Name);
        }
        finally
        {
            // Runs even when an assertion fails, so the random cache folder does not stay behind.
            Directory.Delete(cache, true);
        }
    }
}
