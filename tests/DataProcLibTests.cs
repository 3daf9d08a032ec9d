/*
 * These tests check that scan images written through ScanDocument and TransformImage come back
 * pixel for pixel. Each test reads the result back through ScanDocument, and most tests also read
 * it through LibTiff. WriteScan writes the header, then each page's directory followed by its rows
 * in order, and closes the document before any reader opens the file. Pixel computes every value
 * from channel, row and column, so expected values are recomputed on demand and never stored. Each
 * test instance works in its own temporary folder: the constructor creates it and Dispose deletes
 * it with everything inside.
 */
using System;
using System.IO;
using Agilent.MicroArrayScanner.DataProcLib;
using BitMiracle.LibTiff.Classic;
using Xunit;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

public class DataProcLibTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for every test, so every test gets a fresh,
    /// uniquely named folder.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dataproc-" + Guid.NewGuid().ToString("N"));

    public DataProcLibTests() { Directory.CreateDirectory(m_dir); }
    public void Dispose() { Directory.Delete(m_dir, true); }

    /// <summary>
    /// Returns the expected sample for a position, cut to the image's bit depth by mask (0xFFFF for
    /// 16-bit, 0xFFFFF for 20-bit). The channel term makes page 0 and page 1 differ, so reading the
    /// wrong page fails the comparison.
    /// </summary>
    private static uint Pixel(uint channel, uint row, uint col, uint mask)
    {
        //noisy values, so that the LZW table fills and is cleared within a line
        uint x = (channel + 1) * 2654435761u ^ (row * 40503u + col) * 2246822519u;
        return (x ^ (x >> 13)) & mask;
    }

    /// <summary>
    /// The tests read back ImageWidth = width and ImageLength = length from a scan region of
    /// width*res by length*res, for example 60*2 = 120 by 23*2 = 46. Channel 0 carries a saturation
    /// value wider than 16 bits and a fractional PMT voltage, so both show whether channel
    /// properties survive the round trip.
    /// </summary>
    private static ScanImageHeader Header(ScanConfig.TiffDynamicRangeType type, uint res, uint width, uint length)
    {
        var hdr = new ScanImageHeader();
        hdr.ScanTIFFType = type;
        hdr.ResolutionX = res;
        hdr.ResolutionY = res;
        hdr.Make = "Make";
        hdr.Model = "Model";
        hdr.Software = "Scan Control 1.0";
        hdr.Barcode = "US00000001_1234_S01";
        hdr.ScanRegion = new tRegion(0, 0, width * res, length * res);
        hdr.AddChannel(new ChannelProperties { channel = 0, SaturationValue = 785242, PMTVoltage = 600.5 });
        hdr.AddChannel(new ChannelProperties { channel = 1, SaturationValue = 65526 });
        return hdr;
    }

    //writes every page as the scan does: the scan pages, then the preview pages from the same lines
    private string WriteScan(ScanImageHeader hdr, uint mask, Func<uint, uint, uint, uint> pixel)
    {
        // A Guid file name keeps several scans in one test from overwriting each other.
        string path = Path.Combine(m_dir, Guid.NewGuid().ToString("N") + ".tif");
        // With these arguments NumPages also counts the preview pages. The first theory finds four
        // directories with LibTiff but only two pages when the file is reopened through
        // ScanDocument.
        var doc = new ScanDocument(path, hdr, 2, true, true);
        // The file header has to be written before any page directory.
        doc.WriteTiffHeader();
        var line = new uint[hdr.ImageWidth];
        for (uint page = 0; page < doc.NumPages; page++)
        {
            // A page's directory is written before its rows, and rows go from 0 to ImageLength-1
            // in order.
            doc.WriteDirectory(page);
            for (uint row = 0; row < hdr.ImageLength; row++)
            {
                for (uint col = 0; col < line.Length; col++)
                    line[col] = pixel(page % 2, row, col);
                // The same line buffer is refilled for every row and page.
                doc.AddScanline(page, row, line);
            }
        }
        doc.Close();
        return path;
    }

    /// <summary>
    /// line starts as null and is passed by ref, so GetScanline supplies the buffer on the first
    /// row and later rows reuse it.
    /// </summary>
    private static void AssertPixels(ScanDocument doc, uint page, uint channel, uint mask)
    {
        uint[] line = null;
        for (uint row = 0; row < doc.ImageHeader.ImageLength; row++)
        {
            doc.GetScanline(page, row, ref line);
            for (uint col = 0; col < doc.ImageHeader.ImageWidth; col++)
                Assert.Equal(Pixel(channel, row, col, mask), line[col]);
        }
    }

    /// <summary>
    /// Checks one directory independently of ScanDocument: its size and compression, then every
    /// sample as two bytes at offset col*2. The mask is fixed at 0xFFFF, so this helper only fits
    /// 16-bit pages.
    /// </summary>
    private static void AssertLibTiffPixels(Tiff tif, short dir, uint channel, int width, int length, Compression compression)
    {
        Assert.True(tif.SetDirectory(dir));
        Assert.Equal(width, tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
        Assert.Equal(length, tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
        Assert.Equal(compression, (Compression)tif.GetField(TiffTag.COMPRESSION)[0].ToInt());
        var buf = new byte[tif.ScanlineSize()];
        for (int row = 0; row < length; row++)
        {
            Assert.True(tif.ReadScanline(buf, row));
            for (int col = 0; col < width; col++)
                Assert.Equal(Pixel(channel, (uint)row, (uint)col, 0xFFFF), BitConverter.ToUInt16(buf, col * 2));
        }
    }

    [Theory]
    [InlineData(ScanConfig.TiffDynamicRangeType.Tiff16bits, 0xFFFFu)]
    [InlineData(ScanConfig.TiffDynamicRangeType.Tiff20bits, 0xFFFFFu)]
    public void TwoChannelScan_ReadsBackPixelForPixel(ScanConfig.TiffDynamicRangeType type, uint mask)
    {
        // rf is the preview reduction factor used by the size checks below.
        const uint width = 60, length = 23, res = 2, rf = 5;
        string path = WriteScan(Header(type, res, width, length), mask, (ch, r, c) => Pixel(ch, r, c, mask));

        var doc = new ScanDocument(path);
        Assert.Equal(2u, doc.NumPages); //the preview pages are not read
        Assert.True(doc.HasAgilentTag);
        Assert.Equal(type, doc.ImageHeader.ScanTIFFType);
        Assert.Equal(width, doc.ImageHeader.ImageWidth);
        Assert.Equal(length, doc.ImageHeader.ImageLength);
        Assert.Equal(res, doc.ImageHeader.ResolutionX);
        Assert.Equal("US00000001_1234_S01", doc.ImageHeader.Barcode);
        Assert.Equal(2u, doc.ImageHeader.NumChannels);
        Assert.Equal(1u, doc.ImageHeader.Channels[1].channel);
        Assert.Equal(785242u, doc.ImageHeader.Channels[0].SaturationValue);
        Assert.Equal(600.5, doc.ImageHeader.Channels[0].PMTVoltage);
        AssertPixels(doc, 0, 0, mask);
        AssertPixels(doc, 1, 1, mask);
        doc.Close();

        using (Tiff tif = Tiff.Open(path, "r"))
        {
            Assert.Equal(4, tif.NumberOfDirectories());
            // 16-bit channel pages are stored uncompressed, so LibTiff can decode them sample by
            // sample.
            if (type == ScanConfig.TiffDynamicRangeType.Tiff16bits)
            {
                AssertLibTiffPixels(tif, 0, 0, (int)width, (int)length, Compression.NONE);
                AssertLibTiffPixels(tif, 1, 1, (int)width, (int)length, Compression.NONE);
            }
            else
            {
                //20 bit pixels packed into 32 bit units
                Assert.True(tif.SetDirectory(1));
                // Width counts 32-bit units, not pixels: (60*20+31)/32 = 1231/32 = 38 units for 60
                // pixels.
                Assert.Equal(32, tif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                Assert.Equal((int)(width * 20 + 31) / 32, tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
            }
            // On both branches the current directory is 1 at this point, so this checks the tag on
            // the second channel page.
            Assert.NotNull(tif.GetField((TiffTag)65300)); //the scan data block
            //reduced preview page
            Assert.True(tif.SetDirectory(3));
            // Integer division: 60/5 = 12 columns and 23/5 = 4 rows.
            Assert.Equal((int)(width / rf), tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
            Assert.Equal((int)(length / rf), tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
            Assert.Equal(16, tif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
            Assert.Equal("Green", tif.GetField(TiffTag.IMAGEDESCRIPTION)[0].ToString());
        }
    }

    [Fact]
    public void SingleChannelRawScan_WithoutPreviewPage_ReadsBack()
    {
        //as the line data processor writes a channel: one page; the preview directory announced by it is never written
        var hdr = Header(ScanConfig.TiffDynamicRangeType.Tiff16bits, 2, 40, 9);
        // Channel 1's properties move into slot 0 and slot 1 is cleared. The header then describes
        // a single channel whose number is 1, and the file must keep that number rather than the
        // slot index.
        hdr.Channels[0] = hdr.Channels[1];
        hdr.Channels[1] = null;
        string path = Path.Combine(m_dir, "green.tif");
        // One page is requested here, where WriteScan requests two channels with previews.
        var doc = new ScanDocument(path, hdr, 1, true, true);
        doc.WriteTiffHeader();
        doc.WriteDirectory(0);
        var line = new uint[40];
        for (uint row = 0; row < 9; row++)
        {
            for (uint col = 0; col < 40; col++)
                line[col] = Pixel(1, row, col, 0xFFFF);
            doc.AddScanline(0, row, line);
        }
        doc.Close();

        doc = new ScanDocument(path);
        Assert.Equal(1u, doc.NumPages);
        Assert.Equal(1u, doc.ImageHeader.NumChannels);
        Assert.Equal(1u, doc.ImageHeader.Channels[0].channel);
        // Expected values use channel 1 because the single page was filled as channel 1.
        AssertPixels(doc, 0, 1, 0xFFFF);
        doc.Close();
    }

    [Fact]
    public void TwoChannelScan_SameRowOfEachChannel_ReadsItsOwnChannel()
    {
        //as a one-row cross section reads the image: row 4 of the red page, then row 4 of the green page
        const uint width = 60, length = 23, row = 4;
        string path = WriteScan(Header(ScanConfig.TiffDynamicRangeType.Tiff16bits, 2, width, length), 0xFFFF, (ch, r, c) => Pixel(ch, r, c, 0xFFFF));

        var doc = new ScanDocument(path);
        // Unlike AssertPixels, this test passes a preallocated buffer of the image width.
        uint[] line = new uint[width];
        for (uint page = 0; page < 2; page++)
        {
            doc.GetScanline(page, row, ref line);
            for (uint col = 0; col < width; col++)
                Assert.Equal(Pixel(page, row, col, 0xFFFF), line[col]);
        }
        doc.Close();
    }

    [Fact]
    public void CompressedTransform_LzwRoundTrips()
    {
        // 3000 noisy samples give 6000 bytes per row for the LZW encoder.
        const uint width = 3000, length = 12;
        string src = WriteScan(Header(ScanConfig.TiffDynamicRangeType.Tiff16bits, 5, width, length), 0xFFFF, (ch, r, c) => Pixel(ch, r, c, 0xFFFF));
        string dst = Path.Combine(m_dir, "lzw.tif");

        var input = new ScanDocument(src);
        // The flag is set on the input header before the transform, and the output written from
        // that header is expected to be LZW-compressed and to report CompressTiff as true.
        input.ImageHeader.CompressTiff = true;
        TransformBothChannels(new TransformImage(ScanConfig.TransformType.TFNone, 1.0), input, dst);

        var doc = new ScanDocument(dst);
        Assert.True(doc.ImageHeader.CompressTiff);
        AssertPixels(doc, 0, 0, 0xFFFF);
        AssertPixels(doc, 1, 1, 0xFFFF);
        doc.Close();

        using (Tiff tif = Tiff.Open(dst, "r"))
        {
            AssertLibTiffPixels(tif, 0, 0, (int)width, (int)length, Compression.LZW);
            AssertLibTiffPixels(tif, 1, 1, (int)width, (int)length, Compression.LZW);
        }
    }

    [Fact]
    public void RotateTransform_MovesPixel()
    {
        const uint width = 120, length = 30, row = 7, col = 110;
        // Only one pixel is lit, at row 7 and column 110, with value 50000 plus the channel, so
        // its new position shows exactly where the rotation moved it.
        string src = WriteScan(Header(ScanConfig.TiffDynamicRangeType.Tiff16bits, 5, width, length), 0xFFFF,
            (ch, r, c) => (r == row && c == col) ? 50000u + ch : 0u);
        string dst = Path.Combine(m_dir, "rotated.tif");

        var input = new ScanDocument(src);
        //a small cache: the rotated image is written in two passes
        TransformBothChannels(new TransformImage(ScanConfig.TransformType.TFRotateL, 0.01), input, dst);

        //RotateL ((0,-1), (1,0)) on (x = row, y = column): new row = -column, new column = row
        var doc = new ScanDocument(dst);
        // Rotation swaps the dimensions: the output is 30 wide and 120 long.
        Assert.Equal(length, doc.ImageHeader.ImageWidth);
        Assert.Equal(width, doc.ImageHeader.ImageLength);
        for (uint page = 0; page < 2; page++)
        {
            uint[] line = null;
            for (uint r = 0; r < width; r++)
            {
                doc.GetScanline(page, r, ref line);
                for (uint c = 0; c < length; c++)
                    Assert.Equal((r == width - 1 - col && c == row) ? 50000u + page : 0u, line[c]);
            }
        }
        doc.Close();
    }

    [Fact]
    public void TransformWithoutPreview_FineResolution_WritesOnlyTheChannelPages()
    {
        //as the NDI collation writes a 2 micron image: no preview pages, so every page announced is written
        const uint width = 60, length = 23;
        string src = WriteScan(Header(ScanConfig.TiffDynamicRangeType.Tiff16bits, 2, width, length), 0xFFFF, (ch, r, c) => Pixel(ch, r, c, 0xFFFF));
        string dst = Path.Combine(m_dir, "ndi.tif");

        var input = new ScanDocument(src);
        TransformBothChannels(new TransformImage(ScanConfig.TransformType.TFNone, 1.0), input, dst);

        using (Tiff tif = Tiff.Open(dst, "r"))
        {
            // Only the two channel pages exist, because TransformBothChannels asks for no preview
            // pages.
            Assert.Equal(2, tif.NumberOfDirectories());
            AssertLibTiffPixels(tif, 0, 0, (int)width, (int)length, Compression.NONE);
            AssertLibTiffPixels(tif, 1, 1, (int)width, (int)length, Compression.NONE);
            Assert.True(tif.LastDirectory()); //the last page links to no further page
        }
    }

    /// <summary>Both channels of the input written through the transform into dst, without preview pages.</summary>
    private static void TransformBothChannels(TransformImage xform, ScanDocument input, string dst)
    {
        // The input's channel 0 and channel 1 properties are handed over as the output's pair of
        // channels, and the final false leaves out the preview pages.
        xform.InitializeScan(dst, input.ImageHeader, input.ImageHeader.Channels[0], input.ImageHeader.Channels[1], false);
        // Channels are transformed in page order, 0 and then 1.
        xform.TransformWithImage(0, input, 0);
        xform.TransformWithImage(1, input, 1);
        // The transform is closed first so the output is complete. The input is closed here as
        // well, so callers must not use or close it afterwards.
        xform.Close();
        input.Close();
    }
}
