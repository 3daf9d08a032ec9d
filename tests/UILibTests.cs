/*
 * Tests two non-UI pieces. The first writes a scan protocol export to a temporary file, reads it
 * back, and repeats the MD5 checksum comparisons that the import path makes. The second has the
 * XSVF reader pull a user code out of a hand-built byte stream. Each test writes to a GUID-named
 * file in the temp folder and deletes it in a finally block, so separate runs never share a file.
 */
using System.IO;
using Agilent.MicroArrayScanner.UILib;
using Agilent.MicroArrayScanner.UtilLib;
using Xunit;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

/// <summary>
/// The non-WPF parts of UILib that the scan protocol/region editors and the JTag player rest on.
/// </summary>
public class UILibTests
{
    [Fact]
    public void ExportPackageCarriesProtocolRegionAndPackageThatPassTheImportChecks()
    {
        // Checksums are built from the inside out: package, then region, then protocol. Each one
        // is set after the object's other fields, the same way the asserts recompute them after
        // reading.
        ChipPackageClass package = new ChipPackageClass { Name = "TestPackage" };
        package.Checksum = ScanConfigDataMgr.GetMd5Sum(package.ToString());
        ScanRegionClass region = new ScanRegionClass { Name = "TestRegion", ChipPackage = package, TopLeftX = 0.002, SizeX = 0.06 };
        region.Checksum = ScanConfigDataMgr.GetMd5Sum(region.ToString());
        ScanProtocolClass protocol = new ScanProtocolClass
        {
            Name = "TestProtocol", ScanRegion = region,
            DyeChannel = ScanConfig.DyeChannelType.RedGreen, ScanResPassInfo = ScanConfig.ScanResPassType.Res5umSingle,
            TiffDynamicRange = ScanConfig.TiffDynamicRangeType.Tiff16bits, ImageTransform = ScanConfig.TransformType.TFNone,
            SplitImage = ScanConfig.BoolExtType.False, CompressTiff = ScanConfig.BoolExtType.True,
            FileNamingPrefix1 = new FileNamingPrefixClass(ScanConfig.NamingPrefixType.SlideID, ""),
            FileNamingPrefix2 = new FileNamingPrefixClass(ScanConfig.NamingPrefixType.ScanDateTime, ""),
            FileNamingPrefix3 = new FileNamingPrefixClass(ScanConfig.NamingPrefixType.None, ""),
        };
        // The protocol is hashed over ToStringForValidation, while the region and the package use
        // ToString. The asserts below recompute each checksum with the same method.
        protocol.Checksum = ScanConfigDataMgr.GetMd5Sum(protocol.ToStringForValidation());

        ScanConfigDataExport export = new ScanConfigDataExport();
        export.AddProtocol(protocol);
        // Adding the same protocol twice gives two protocol entries. The asserts expect the shared
        // region to be stored once, in ProtocolRegionList, and never in ScanRegionList.
        export.AddProtocol(protocol);
        string file = Path.Combine(Path.GetTempPath(), "UILibTests_" + System.Guid.NewGuid().ToString("N") + ".exp");
        try
        {
            export.Serialize(file);
            // DeSerialize returns a new export object, so every assert checks what came back from
            // the file rather than the objects built above.
            ScanConfigDataExport read = ScanConfigDataExport.DeSerialize(file);

            Assert.Equal(2, read.ScanProtocolList.Count);
            Assert.Single(read.ProtocolRegionList);
            Assert.Empty(read.ScanRegionList);
            ScanProtocolClass p = read.ScanProtocolList[0];
            // The checks ScanProtocolEditor.OnImport_Click makes before adding what it read
            Assert.Equal(p.Checksum, ScanConfigDataMgr.GetMd5Sum(p.ToStringForValidation()));
            Assert.Equal("TestRegion", p.ScanRegion.Name);
            Assert.Equal(p.ScanRegion.Checksum, ScanConfigDataMgr.GetMd5Sum(p.ScanRegion.ToString()));
            Assert.Equal("TestPackage", p.ScanRegion.ChipPackage.Name);
            Assert.Equal(p.ScanRegion.ChipPackage.Checksum, ScanConfigDataMgr.GetMd5Sum(p.ScanRegion.ChipPackage.ToString()));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void XsvfUserCodeIsTheExpectedTdoAfterTheUsercodeInstruction()
    {
        // The expected result, "L012", comes from the TDO bytes of the second XSDRTDO. The reader
        // must skip the earlier XSDRTDO and take only the one that follows the USERCODE
        // instruction.
        byte[] withCode = {
            0x16, (byte)'x', 0,                      // XCOMMENT
            0x08, 0, 0, 0, 32,                       // XSDRSIZE 32
            0x02, 8, 0x01,                           // XSIR 8 bits: another instruction
            0x09, 0, 0, 0, 0, 1, 2, 3, 4,            // XSDRTDO: not a usercode check
            0x12, 1,                                 // XSTATE
            0x02, 8, 0xFD,                           // XSIR 8 bits: USERCODE
            0x09, 0xFF, 0xFF, 0xFF, 0xFF, (byte)'L', (byte)'0', (byte)'1', (byte)'2',
            0x00 };
        byte[] withoutCode = { 0x08, 0, 0, 0, 8, 0x02, 8, 0x01, 0x03, 0x55, 0x00 };

        string file = Path.Combine(Path.GetTempPath(), "UILibTests_" + System.Guid.NewGuid().ToString("N") + ".xsvf");
        try
        {
            string userCode = string.Empty;
            File.WriteAllBytes(file, withCode);
            Assert.True(XSVFReader.GetXSVFUserCode(file, ref userCode));
            Assert.Equal("L012", userCode);

            // The value is reset so that the final check shows a false return left the ref
            // argument empty.
            userCode = string.Empty;
            File.WriteAllBytes(file, withoutCode);
            Assert.False(XSVFReader.GetXSVFUserCode(file, ref userCode));
            Assert.Equal(string.Empty, userCode);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
