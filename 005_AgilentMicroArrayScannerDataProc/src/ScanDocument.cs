using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// A class for reading and writing hi and lowres scans.
    /// </summary>
    public class ScanDocument
    {
        private FileStream m_Stream;
        private TIFF_HEADER m_TiffHeader;
        private TiffDirectory[] m_Directories;

        private byte[] m_outputbuffer;
        private byte[] m_bscanline;
        private byte[] m_uncompressed;
        private byte[] m_previewbuffer;
        private byte[] m_uncompressedPreview;

        private uint[] m_accumulatedScanline;
        private uint[] m_numpixelsSampled;

        private uint[] m_packedScanline;

        //for preview scans
        private uint CountLineNo;

        /// <summary>
        /// A class for storing structured image headers
        /// </summary>
        public ScanImageHeader ImageHeader
        {
            get;
            protected set;
        }

        /// <summary>
        /// A value indicating the number of tiff directoies in the document
        /// </summary>
        public uint NumPages
        {
            get;
            protected set;
        }

        /// <summary>
        /// A value indicating if this is an agilent scan
        /// </summary>
        public bool HasAgilentTag
        {
            get
            {
                if (m_Directories == null || m_Directories.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < m_Directories.Length; i++)
                {
                    if (m_Directories[i].StandardTags.HasAgilentTag) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Constructor for reading image files
        /// </summary>
        /// <param name="imageFileToRead">Filename to open</param>
        public ScanDocument(string imageFileToRead)
        {
            Setup(imageFileToRead);
            List<TiffDirectory> myDirs = new List<TiffDirectory>();
            // The first directory is read with resolution 0; later ones are given its resolution.
            TiffDirectory currentDir = new TiffDirectory(m_Stream, m_TiffHeader.FirstIFD, 0);
            currentDir.StandardTags.ConvertTo(ImageHeader);

            myDirs.Add(currentDir);
            uint currentResolution = currentDir.Resolution;
            // A directory without tags is dropped, but its NextIFD is still followed.
            while (currentDir.NextIFD != 0)
            {
                currentDir = new TiffDirectory(m_Stream, currentDir.NextIFD, currentResolution);
                //skip preview scans
                if (currentDir.NumOfTags > 0)
                {
                    myDirs.Add(currentDir);
                }
            }
            m_Directories = myDirs.ToArray();
            NumPages = (uint)m_Directories.Length;
            // Read mode sizes only the strip buffer; the decode buffer is created on the first
            // GetScanline.
            AllocateBuffers(false);
            m_uncompressed = null;
        }
        /// <summary>
        /// Constructor for reading image files including response curves
        /// </summary>
        /// <param name="imageFileToRead">Filename to open</param>
        public ScanDocument(string imageFileToRead, string[] channels)
        {
            Setup(imageFileToRead);
            List<TiffDirectory> myDirs = new List<TiffDirectory>();
            TiffDirectory currentDir = new TiffDirectory(m_Stream, m_TiffHeader.FirstIFD, 0, channels);
            uint currentResolution = 0;

            currentDir.StandardTags.ConvertTo(ImageHeader);

            // Only directories at resolution 10 or finer are kept. If the first is coarser,
            // currentResolution stays 0 and the first kept later directory fills ImageHeader.
            if (currentDir.Resolution <= 10)
            {
                myDirs.Add(currentDir);
                currentResolution = currentDir.Resolution;
            }
            while (currentDir.NextIFD != 0)
            {
                currentDir = new TiffDirectory(m_Stream, currentDir.NextIFD, currentResolution, channels);
                //skip preview scans
                if (currentDir.NumOfTags > 0 && currentDir.Resolution <= 10)
                {
                    if (currentResolution == 0)
                    {
                        currentDir.StandardTags.ConvertTo(ImageHeader);
                        currentResolution = currentDir.Resolution;
                    }

                    myDirs.Add(currentDir);

                    // For these files the channel list is built from the kept directories in
                    // order; AddChannel holds at most two.
                    if (!ImageHeader.IsAgilentScan)
                    {
                        ChannelProperties cp = new ChannelProperties();
                        cp.channel = currentDir.Channel;
                        ImageHeader.AddChannel(cp);
                    }
                }
            }
            m_Directories = myDirs.ToArray();
            NumPages = (uint)m_Directories.Length;
            AllocateBuffers(false);
        }
        /// <summary>
        /// Constructor for creating image docs
        /// </summary>
        /// <param name="imageFile">Filename to create</param>
        /// <param name="newHeader">ImageHeader that is the template for the file</param>
        /// <param name="numchannels">Number of image channels scanned</param>
        public ScanDocument(string imageFile, ScanImageHeader newHeader, uint numchannels, bool previewscan, bool generateSpecialTags)
        {
            m_accumulatedScanline = null;
            m_numpixelsSampled = null;
            m_packedScanline = null;

            // FileMode.Create truncates any existing file.
            m_Stream = new FileStream(imageFile, FileMode.Create);
            NumPages = 0;
            ImageHeader = newHeader;
            ImageHeader.NumChannels = numchannels;
            // Full-resolution pages occupy indices 0..numchannels-1 and reduced pages follow. With
            // two channels and a reduced page there are four directories, and page 2 is the
            // reduced copy of channel 0.
            uint numPages = numchannels * ImageHeader.NumPages(previewscan);
            uint j = 0;
            m_Directories = new TiffDirectory[numPages];
            for (j = 0; j < numchannels; j++)
            {
                m_Directories[j] = new TiffDirectory(ImageHeader, j, 1, generateSpecialTags);
            }
            if (ImageHeader.NumPages(previewscan) > 1)
            {
                for (j = 0; j < numchannels; j++)
                {
                    // The reduced pages use the header's factor; for example, ResolutionX 2 gives
                    // 5.
                    m_Directories[j + numchannels] = new TiffDirectory(ImageHeader, j, ImageHeader.ReductionFactor(), generateSpecialTags);
                }
            }
            NumPages = (uint)m_Directories.Length;
            // Write mode also allocates the directory output buffer and the accumulators.
            AllocateBuffers(true);
        }

        /// <summary>
        /// A method for writing the image file's tiff header to file.
        /// </summary>
        public void WriteTiffHeader()
        {
            m_Stream.Seek(0, SeekOrigin.Begin);
            m_TiffHeader = new TIFF_HEADER();
            m_TiffHeader.ByteOrder = TiffDict.TIFF_LITTLENDIAN;
            m_TiffHeader.Version = TiffDict.TIFF_VERSION;
            // The first directory is expected straight after the header, so the first
            // WriteDirectory must land at this offset.
            m_TiffHeader.FirstIFD = m_TiffHeader.SizeOf();
            m_TiffHeader.ToArray(m_outputbuffer, 0);
            m_Stream.Write(m_outputbuffer, 0, (int)m_TiffHeader.SizeOf());
        }
        
        /// <summary>
        /// A method for writing the diectories after the scan has completed
        /// </summary>
        /// <param name="page">The directory number to write</param>
        public void WriteDirectory(uint page)
        {
            // The current position is passed as the directory's offset. The flag is true for every
            // page but the last, and reading stops at a NextIFD of 0.
            uint packed = m_Directories[page].ToArray(m_outputbuffer, (uint)m_Stream.Position, (page < (NumPages - 1)));

            if ((long)m_Directories[page].DirOffset != m_Stream.Position)
            {
                m_Stream.Seek((long)m_Directories[page].DirOffset, SeekOrigin.Begin);
            }
            m_Stream.Write(m_outputbuffer, 0, (int)packed);
        }

        /// <summary>
        /// A method for writing the diectories after the scan has completed
        /// </summary>
        /// <param name="page">The directory number to write</param>
        public void UpdateImageStripOffsetsInDirectory(uint page)
        {
            // The position is saved so that scanline writing resumes where it was after the
            // directory is rewritten at its own offset.
            long temp = m_Stream.Position;
            uint packed = m_Directories[page].UpdateImageStripOffsetsInDirectory(m_outputbuffer, (uint)m_Directories[page].DirOffset, (page < (NumPages - 1)));

            if ((long)m_Directories[page].DirOffset != m_Stream.Position)
            {
                m_Stream.Seek((long)m_Directories[page].DirOffset, SeekOrigin.Begin);
            }
            m_Stream.Write(m_outputbuffer, 0, (int)packed);

            //go back to where we were
            m_Stream.Seek(temp, SeekOrigin.Begin);
        }

        /// <summary>
        /// A method to add a scanline to the image file
        /// </summary>
        /// <param name="page">The directory number to write to</param>
        /// <param name="linenumber">The linenumber to write to</param>
        /// <param name="line">The linedata from scanning</param>
        public void AddScanline(uint page, uint linenumber, uint[] line)
        {
            uint rf = m_Directories[page].ReductionFactor;

            //check to see if we are making a hi res scan or we are making a preview scan
            //or this is an Agilent tiff (which goes double channel for preview scans and 
            //has its own UnPackBuffer call™.  Enough vociferous complaining?
            if (rf > 1)
            {
                // Reduced pages hold 16-bit samples, two bytes per pixel.
                uint lsize = m_Directories[page].LineSize / 2;
                TestAndSeek(page, linenumber, lsize, rf, (uint)line.Length, true);

                if (linenumber == 0)
                {
                    ZeroAccumulators(lsize);
                    m_accumulatedScanline = new uint[lsize];
                    m_numpixelsSampled = new uint[lsize];

                    CountLineNo = 0;
                }
                else if (((linenumber + 1) % rf) == 0)
                {
                    ConvertAndWriteAccumulators(lsize, page, linenumber);
                    ZeroAccumulators(lsize);
                }

                // The flushing line itself contributes nothing to any output line.
                if (((linenumber + 1) % rf) != 0)
                {
                    // Output pixel i sums input pixels i*rf to i*rf+rf-1 (rf 5, i 3 gives inputs
                    // 15..19). The per-pixel count lets a partial group at the right edge still
                    // average correctly.
                    for (uint i = 0; i < lsize; i++)
                    {
                        //we have to stay within the region we scanned or we run off the edge	
                        for (uint j = 0; j < m_Directories[page].ReductionFactor && (i * rf + j) < line.Length; j++)
                        {
                            m_accumulatedScanline[i] += line[i * rf + j];
                            m_numpixelsSampled[i]++;
                        }
                    }
                }
            }
            else if (ImageHeader.ScanTIFFType == TiffDict.TIFF_TYPE_W1)
            {
                // Samples are 16-bit, and values above 65535 are clamped.
                uint lsize = (uint)(m_Directories[page].LineSize / 2);
                TestAndSeek(page, linenumber, lsize, rf, (uint)line.Length, true);

                for (uint i = 0; i < lsize; i++)
                {
                    //saturate at 65535
                    if (line[i] > 65535)
                    {
                        BitConverter.GetBytes((ushort)(65535)).CopyTo(m_bscanline, (i * 2));
                    }
                    else
                    {
                        BitConverter.GetBytes((ushort)(line[i])).CopyTo(m_bscanline, (i * 2));
                    }
                }


                if (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_COMPRESSION) == TiffDict.COMPRESSION_LZW)
                {
                    if (m_uncompressed == null)
                    {
                        // Encoder output buffer, twice a raw strip, leaving room for output longer
                        // than its input.
                        m_uncompressed = new byte[m_Directories[page].LineSize * m_Directories[page].RowsPerStrip * 2];
                    }
                    int ret = m_Directories[page].Compressor.Encode(m_bscanline, ref m_uncompressed);
                    m_Stream.Write(m_uncompressed, 0, ret);

                    //write the size of the packed file
                    m_Directories[page].StandardTags.ImageStripByteCounts.Value[linenumber] = (uint)ret;
                    //recompute the offsets
                    uint oldOffset = m_Directories[page].StandardTags.ImageStripOffsets.Value[0];
                    // Offsets are rebuilt from the first strip by summing byte counts. A first
                    // offset of 1000 with counts 300 and 280 puts the strips at 1000 and 1300 and
                    // the next one at 1580.
                    for (int i = 0; i < (linenumber + 1); i++)
                    {
                        //write the old offset and then compute the new one
                        m_Directories[page].StandardTags.ImageStripOffsets.Value[i] = oldOffset;
                        oldOffset += m_Directories[page].StandardTags.ImageStripByteCounts.Value[i];
                    }
                    //write the offset of the next strip
                    if (linenumber < (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_IMAGELENGTH) - 1))
                    {
                        m_Directories[page].StandardTags.ImageStripOffsets.Value[linenumber + 1] = oldOffset;
                    }
                }
                else
                {
                    m_Stream.Write(m_bscanline, 0, (int)lsize * 2);
                }
            }
            else
            {
                //this path handles scanner tiffs (which are packed into 32 bit units), GASI, and previewscans
                uint lsize = m_Directories[page].LineSize / 4;
                // Packed path: the line is packed into 32-bit words, lsize words per line, and
                // TestAndSeek gets the packed length.
                TestAndSeek(page, linenumber, lsize, rf, m_Directories[page].CustomTags.PackedLineLength((uint)line.Length), true);
                m_Directories[page].CustomTags.PackBuffer(m_packedScanline, line, lsize, (uint)line.Length);

                // BitConverter uses the host byte order, and the header declares little-endian, so
                // the two agree only on little-endian hosts.
                for (uint i = 0; i < lsize; i++)
                {
                    BitConverter.GetBytes(m_packedScanline[i]).CopyTo(m_bscanline, (i * 4));
                }

                if (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_COMPRESSION) == TiffDict.COMPRESSION_LZW)
                {
                    if (m_uncompressed == null)
                    {
                        m_uncompressed = new byte[m_Directories[page].LineSize * m_Directories[page].RowsPerStrip * 2];
                    }
                    int ret = m_Directories[page].Compressor.Encode(m_bscanline, ref m_uncompressed);
                    m_Stream.Write(m_uncompressed, 0, ret);

                    //write the size of the packed file
                    m_Directories[page].StandardTags.ImageStripByteCounts.Value[linenumber] = (uint)ret;
                    //recompute the offsets
                    uint oldOffset = m_Directories[page].StandardTags.ImageStripOffsets.Value[0];
                    for (int i = 0; i < (linenumber + 1); i++)
                    {
                        //write the old offset and then compute the new one
                        m_Directories[page].StandardTags.ImageStripOffsets.Value[i] = oldOffset;
                        oldOffset += m_Directories[page].StandardTags.ImageStripByteCounts.Value[i];
                    }
                    //write the offset of the next strip
                    if (linenumber < (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_IMAGELENGTH) - 1))
                    {
                        m_Directories[page].StandardTags.ImageStripOffsets.Value[linenumber + 1] = oldOffset;
                    }

                }
                else
                {
                    m_Stream.Write(m_bscanline, 0, (int)lsize * 4);
                }
            }
        }

        /// <summary>
        /// A method to close the file
        /// </summary>
        public void Close()
        {
            // The stream is cleared afterwards, so a second call does nothing.
            if (m_Stream != null)
            {
                m_Stream.Flush();
                m_Stream.Close();
                m_Stream.Dispose();
                m_Stream = null;
            }
        }

        /// <summary>
        /// Strip index of the strip held in m_uncompressed. It starts at -1 so the first request
        /// always reads.
        /// </summary>
        private int lastscanlineread = -1;
        private uint lastpageread = 0;
        /// <summary>
        /// A method to retrieve a scanline
        /// </summary>
        /// <param name="page">Directory number to retrieve</param>
        /// <param name="linenumber">Linenumber to retrieve</param>
        /// <param name="line">Array in which to store line data</param>
        public void GetScanline(uint page, uint linenumber, ref uint[] line)
        {
            int pos = 0;
            uint rf = m_Directories[page].ReductionFactor;

            //check to see if we are making a hi res scan or we are making a preview scan
            //or this is an Agilent tiff (which goes double channel for preview scans and 
            //has its own UnPackBuffer call™.  Enough vociferous complaining?
            if (ImageHeader.ScanTIFFType == TiffDict.TIFF_TYPE_W1 || (rf > 1))
            {
                // A null line is allocated at the page width; a caller may pass one array and
                // reuse it across calls.
                uint lsize = (uint)(m_Directories[page].LineSize / 2);
                if (line == null)
                {
                    line = new uint[lsize];
                }
                //only seek and read new strips
                if (lastscanlineread != (linenumber / m_Directories[page].RowsPerStrip) || lastpageread != page)
                {
                    if (m_uncompressed == null)
                    {
                        m_uncompressed = new byte[m_Directories[page].LineSize * m_Directories[page].RowsPerStrip];
                    }
                    //we read the compressed strip
                    uint llen = TestAndSeek(page, linenumber, lsize, rf, (uint)line.Length, false);
                    if (llen > m_bscanline.Length)
                    {
                        //a compressed strip can be longer than the line it holds
                        m_bscanline = new byte[llen];
                    }
                    m_Stream.Read(m_bscanline, 0, (int)llen);
                    m_Directories[page].Compressor.Decode(m_bscanline, ref m_uncompressed);
                    //this will prevent the buffer from being read next time
                    lastscanlineread = (int)(linenumber / m_Directories[page].RowsPerStrip);
                    lastpageread = page;
                }

                //get linenumber mod RowsPerStrip and start at that offset
                pos = (int)lsize * 2 * (int)(linenumber % m_Directories[page].RowsPerStrip);

                for (int i = 0; i < lsize; i++)
                {
                    // Samples past the end of the decoded data read as 0.
                    if (pos + 1 < m_uncompressed.Length)
                    {
                        line[i] = BitConverter.ToUInt16(m_uncompressed, pos);
                    }
                    else
                    {
                        line[i] = 0;
                    }
                    pos += 2;
                }
            }
            else
            {
                //this path handles scanner tiffs (which are packed into 32 bit units), GASI, and previewscans
                uint lsize = m_Directories[page].LineSize / 4;
                // The unpacked line is ImageWidth pixels, not the lsize packed words.
                if (line == null)
                {
                    line = new uint[ImageHeader.ImageWidth];
                }

                //only seek and read new strips
                if (lastscanlineread != (linenumber / m_Directories[page].RowsPerStrip))
                {
                    if (m_packedScanline == null)
                    {
                        m_packedScanline = new uint[lsize];
                    }
                    if (m_uncompressed == null)
                    {
                        m_uncompressed = new byte[m_Directories[page].LineSize * m_Directories[page].RowsPerStrip];
                    }
                }
                //we read the compressed strip - byte aligned
                uint llen = TestAndSeek(page, linenumber, lsize, rf, (uint)m_packedScanline.Length, false);
                if (llen > m_bscanline.Length)
                {
                    //a compressed strip can be longer than the line it holds
                    m_bscanline = new byte[llen];
                }
                m_Stream.Read(m_bscanline, 0, (int)llen);
                m_Directories[page].Compressor.Decode(m_bscanline, ref m_uncompressed);
                //this will prevent the buffer from being read next time
                lastscanlineread = (int)(linenumber / m_Directories[page].RowsPerStrip);
                lastpageread = page;

                //get linenumber mod RowsPerStrip and start at that offset
                pos = (int)lsize * 4 * (int)(linenumber % m_Directories[page].RowsPerStrip);
                // Each packed row is lsize*4 bytes.
                for (int i = 0; i < lsize; i++)
                {
                    m_packedScanline[i] = BitConverter.ToUInt32(m_uncompressed, pos);
                    pos += 4;
                }

                // Expands lsize packed words into ImageWidth pixels.
                m_Directories[page].CustomTags.UnPackBuffer(m_packedScanline, line, lsize, ImageHeader.ImageWidth);
            }
        }

        /// <summary>
        /// A method to test a requested region for validity.
        /// </summary>
        /// <param name="region">Region to test</param>
        public void TestRegion(tRegion region)
        {
            // A 0x0 region means the whole image, and tRegion is a class, so the caller's region
            // is changed.
            if ((region.m_Width == 0) && (region.m_Height == 0))
            {
                region.m_Left = 0;
                region.m_Width = ImageHeader.ImageWidth;
                region.m_Top = 0;
                region.m_Height = ImageHeader.ImageLength;
            }
            // The right and bottom edges may equal the image size but not exceed it.
            if (((region.m_Left + region.m_Width) > ImageHeader.ImageWidth) || ((region.m_Top + region.m_Height) > ImageHeader.ImageLength))
            {
                throw new Exception("Region outside of Scan");
            }
        }

        /// <summary>
        /// A method to scan the image and build the scaling tables for the r and g channel
        /// </summary>
        /// <param name="region">Region to scan</param>
        /// <param name="red">Scaling type to apply to red (1000nm)</param>
        /// <param name="green">Scaling type to apply to green (532nm)</param>
        /// <returns>An array of ProcessImageOperation containing the visitpixel runs.</returns>
        public ProcessImageOperation[] BuildScaling(
                        tRegion region,
                        ProcessImageOperation red,
                        ProcessImageOperation green)
        {
            // Channel 0 uses red and channel 1 uses green; any other channel stays null and is
            // skipped.
            ProcessImageOperation[] PIO = new ProcessImageOperation[ImageHeader.NumChannels];
            uint[] line = null;
            //build the processimageoperation array based on the channels in the image
            for (int k = 0; k < ImageHeader.NumChannels; k++)
            {
                if (ImageHeader.Channels[k].channel == 0)
                {
                    PIO[k] = red;
                }
                else if (ImageHeader.Channels[k].channel == 1)
                {
                    PIO[k] = green;
                }
                if (PIO[k] != null)
                {
                    // Resetting first makes the statistics cover only this region.
                    PIO[k].Reset();
                }
            }
            //we have a valid PIO structure to do visitpixel on
            if (PIO != null)
            {
                for (int k = 0; k < ImageHeader.NumChannels; k++)
                {
                    if (PIO[k] == null) { continue; }
                    for (uint i = region.m_Top; i < (region.m_Height + region.m_Top); i++)
                    {
                        // Page k is read as channel k, relying on full-resolution pages coming
                        // first.
                        GetScanline((uint)k, i, ref line);
                        for (uint j = region.m_Left; j < (region.m_Width + region.m_Left); j++)
                        {
                            // The line is indexed by absolute column, so it must hold the full
                            // image width.
                            PIO[k].VisitPixel((int)j, (int)i, (int)line[j]);
                        }
                    }
                }
            }
            return PIO;
        }

        /// <summary>
        /// A method to retrieve the image given a region and a scaling table
        /// </summary>
        /// <param name="region">Region to extract</param>
        /// <param name="BM">The bitmap to write to (created null)</param>
        /// <param name="red">Scaling table for the lower wavelength channel</param>
        /// <param name="green">Scaling table for the higher wavelength channel</param>
        /// <param name="doVisit">Build a new scaling table.</param>
        /// <returns>The scaled image</returns>
        public Bitmap GetImage(
                tRegion region,
                Bitmap BM,
                ProcessImageOperation red,
                ProcessImageOperation green,
                bool doVisit)
        {
            uint NumChannels = ImageHeader.NumChannels;

            if (BM == null)
            {
                // A bitmap passed in must be 24bpp and at least as large as the region, since
                // pixels are written 3 bytes apart.
                BM = new Bitmap((int)region.m_Width, (int)region.m_Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }
            ProcessImageOperation[] PIO = new ProcessImageOperation[NumChannels];
            uint[] line = null;
            //build the processimageoperation array based on the channels in the image
            for (int k = 0; k < NumChannels; k++)
            {
                if (ImageHeader.Channels[k].channel == 0)
                {
                    PIO[k] = red;
                }
                else if (ImageHeader.Channels[k].channel == 1)
                {
                    PIO[k] = green;
                }
                // With doVisit false, tables from an earlier call are applied unchanged.
                if (doVisit && PIO[k] != null)
                {
                    PIO[k].Reset();
                }
            }
            //we have a valid PIO structure to do visitpixel on
            if (doVisit && PIO != null)
            {
                for (int k = 0; k < NumChannels; k++)
                {
                    if (PIO[k] == null) { continue; }
                    for (uint i = region.m_Top; i < (region.m_Height + region.m_Top); i++)
                    {
                        GetScanline((uint)k, i, ref line);
                        for (uint j = region.m_Left; j < (region.m_Width + region.m_Left); j++)
                        {
                            PIO[k].VisitPixel((int)j, (int)i, (int)line[j]);
                        }
                    }
                }
            }

            //copy the scaled channels into the bitmap
            Rectangle rect = new Rectangle(0, 0, (int)region.m_Width, (int)region.m_Height);
            // The whole locked area is copied out, edited and copied back; rows start at multiples
            // of Stride, which can include padding.
            System.Drawing.Imaging.BitmapData bmpData = BM.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, BM.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            int bytes = bmpData.Stride * BM.Height;
            byte[] rgbValues = new byte[bytes];
            Marshal.Copy(ptr, rgbValues, 0, bytes);

            for (int k = 0; k < NumChannels; k++)
            {
                //pixels are stored as BGR
                int channelOffset = 2 - (int)ImageHeader.Channels[k].channel;
                // In 24bpp data a pixel is stored B,G,R, so channel 0 goes to byte 2 (red) and
                // channel 1 to byte 1 (green); blue is left as it was.
                for (uint i = region.m_Top; i < (region.m_Height + region.m_Top); i++)
                {
                    GetScanline((uint)k, i, ref line);
                    int pos = (int)(i - region.m_Top) * bmpData.Stride + channelOffset;
                    for (uint j = region.m_Left; j < (region.m_Width + region.m_Left); j++)
                    {
                        // Without a table the byte cast keeps the low 8 bits: 300 becomes 44.
                        rgbValues[pos] = (byte)line[j];
                        if (PIO[k] != null)
                        {
                            rgbValues[pos] = (byte)PIO[k].TransformPixel((int)line[j]);
                        }
                        pos += 3;
                    }
                }
            }

            Marshal.Copy(rgbValues, 0, ptr, bytes);
            BM.UnlockBits(bmpData);
            return BM;
        }
        /// <summary>
        /// A method to allocate all the buffers necessary to read the image
        /// </summary>
        /// <param name="writeBuffers"></param>
        protected void AllocateBuffers(bool writeBuffers)
        {
            uint i = 0;
            uint bsize = 0;
            uint hsize = 0;
            // One set of buffers serves every page, sized by the largest LineSize*RowsPerStrip and
            // the largest directory header.
            for (i = 0; i < NumPages; i++)
            {
                uint testhsize = m_Directories[i].HeaderSize();
                uint testbsize = m_Directories[i].LineSize;

                if (testhsize > hsize) { hsize = testhsize; }
                if ((testbsize * m_Directories[i].RowsPerStrip) > bsize) { bsize = testbsize * m_Directories[i].RowsPerStrip; }
            }
            m_bscanline = new byte[bsize];

            if (writeBuffers)
            {
                m_outputbuffer = new byte[hsize];

                m_accumulatedScanline = new uint[bsize / 4];
                m_numpixelsSampled = new uint[bsize / 4];
                m_packedScanline = new uint[bsize / 4];
            }

        }

        /// <summary>
        /// A routine to test and seek to the correct strip given a linenumber
        /// </summary>
        /// <param name="page">The directory number we are at</param>
        /// <param name="linenumber">The line number we are reading</param>
        /// <param name="lsize">How big is the strip?</param>
        /// <param name="rf">Reduction factor</param>
        /// <param name="LineLength">Unpacked line length</param>
        /// <param name="AssertOnSeek">Are we writing or reading?</param>
        /// <returns>The length of the current strip in bytes</returns>
        protected uint TestAndSeek(
            uint page,
            uint linenumber,
            uint lsize,
            uint rf,
            uint LineLength,
            bool AssertOnSeek)
        {
            //should be the same, but you never know in this crazy world of ours
            uint RowsPerStrip = m_Directories[page].RowsPerStrip;
            int imgOffIter = (int)(linenumber / (RowsPerStrip * rf));
            // An index past the last strip is clamped to the last one, and in that case no seek is
            // done.
            if (imgOffIter >= m_Directories[page].ImageOffsets.Length)
            {
                imgOffIter = m_Directories[page].ImageOffsets.Length - 1;
            }
            else if (m_Directories[page].ImageOffsets[imgOffIter] != m_Stream.Position)
            {
                // A seek happens only when the stream is not already at the strip, which it is
                // when lines are written in order.
                m_Stream.Seek(m_Directories[page].ImageOffsets[imgOffIter], SeekOrigin.Begin);
            }

            uint strpOff = m_Directories[page].ImageOffsets[imgOffIter];

            uint llen = m_Directories[page].StandardTags.ImageStripByteCounts.Value[imgOffIter];
            // Below the last offset, the length is the gap to the next offset rather than the
            // recorded byte count. Offsets 1000 and 1300 give 300 bytes.
            if (linenumber < (m_Directories[page].ImageOffsets.Length - 1))
            {
                llen = m_Directories[page].ImageOffsets[imgOffIter + 1] - strpOff;
            }

            return llen;
        }
        /// <summary>
        /// Zero out the preview accumulators
        /// </summary>
        /// <param name="lsize">Line length unpacked</param>
        protected void ZeroAccumulators(uint lsize)
        {
            for (uint i = 0; i < lsize; i++)
            {
                m_accumulatedScanline[i] = 0;
                m_numpixelsSampled[i] = 0;
            }
        }
        /// <summary>
        /// Write the reformed preview bits
        /// </summary>
        /// <param name="lsize">Line length unpacked</param>
        /// <param name="page">The preview directory number</param>
        /// <param name="linenumber">The line number</param>
        protected void ConvertAndWriteAccumulators(uint lsize, uint page, uint linenumber)
        {

            for (uint i = 0; i < lsize; i++)
            {
                // A count of 0 is taken as 1, so an unsampled pixel writes 0 instead of dividing
                // by zero.
                if (m_numpixelsSampled[i] == 0)
                {
                    m_numpixelsSampled[i] = 1;
                }
                //saturate if necessary
                if ((m_accumulatedScanline[i] / m_numpixelsSampled[i]) > 65535)
                {
                    BitConverter.GetBytes((ushort)(65535)).CopyTo(m_bscanline, (i * 2));
                }
                else
                {
                    BitConverter.GetBytes((ushort)(m_accumulatedScanline[i] / m_numpixelsSampled[i])).CopyTo(m_bscanline, (i * 2));
                }
            }
            if (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_COMPRESSION) == TiffDict.COMPRESSION_LZW)
            {
                if (m_uncompressedPreview == null)
                {
                    m_uncompressedPreview = new byte[lsize * 2 * 2];
                }
                if (m_previewbuffer == null)
                {
                    m_previewbuffer = new byte[lsize * 2];
                }
                // Only one line's bytes are handed to the encoder, since m_bscanline may be
                // larger.
                for (int i = 0; i < m_previewbuffer.Length; i++)
                {
                    m_previewbuffer[i] = m_bscanline[i];
                }
                int ret = m_Directories[page].Compressor.Encode(m_previewbuffer, ref m_uncompressedPreview);
                m_Stream.Write(m_uncompressedPreview, 0, ret);

                //write the size of the packed file
                linenumber = CountLineNo;
                CountLineNo++;
                m_Directories[page].StandardTags.ImageStripByteCounts.Value[linenumber] = (uint)ret;
                //recompute the offsets
                uint oldOffset = m_Directories[page].StandardTags.ImageStripOffsets.Value[0];
                for (int i = 0; i < (linenumber + 1); i++)
                {
                    //write the old offset and then compute the new one
                    m_Directories[page].StandardTags.ImageStripOffsets.Value[i] = oldOffset;
                    oldOffset += m_Directories[page].StandardTags.ImageStripByteCounts.Value[i];
                }
                //write the offset of the next strip
                if (linenumber < (m_Directories[page].StandardTags.GetInt(TiffDict.TIFFTAG_IMAGELENGTH) - 1))
                {
                    m_Directories[page].StandardTags.ImageStripOffsets.Value[linenumber + 1] = oldOffset;
                }
            }
            else
            {
                m_Stream.Write(m_bscanline, 0, (int)lsize * 2);
            }
        }
        private void Setup(string imageFileToRead)
        {
            //Retry loop for reading the file, if the scanner is writing to it
            //this loop will retry
            m_accumulatedScanline = null;
            m_numpixelsSampled = null;
            m_packedScanline = null;
            int trysleepTotal = 30; //30 x 200ms = 6000 ms = 6s
            int counter = 0;
            // Opening is retried up to 30 times, 200 ms apart, on IOException only; FileShare.Read
            // makes the open fail while another process holds the file for writing.
            while (counter < trysleepTotal)
            {
                try
                {
                    m_Stream = new FileStream(imageFileToRead, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (IOException ioe)
                {
                    //rethrow the exception if we are on the last try
                    if (counter + 1 == trysleepTotal)
                    {
                        throw ioe;
                    }
                    else
                    {
                        //sleep for 200 ms
                        Thread.Sleep(200);
                        ++counter;

                        continue;
                    }
                }

                //success!!!!!    now get out of the while loop
                break;
            }

            m_TiffHeader = new TIFF_HEADER();
            // A file shorter than the header is rejected before anything is read.
            if (m_Stream.Length < m_TiffHeader.SizeOf())
            {
                throw new Exception("Bad File size");
            }
            // In read mode this buffer first holds the raw header bytes.
            m_outputbuffer = new byte[(int)m_TiffHeader.SizeOf()];
            m_Stream.Seek(0, SeekOrigin.Begin);
            m_Stream.Read(m_outputbuffer, 0, (int)m_TiffHeader.SizeOf());
            m_TiffHeader.ToClass(m_outputbuffer, 0, 0);

            // Only a little-endian header with the expected version is accepted.
            if (m_TiffHeader.ByteOrder != TiffDict.TIFF_LITTLENDIAN || m_TiffHeader.Version != TiffDict.TIFF_VERSION)
            {
                throw new Exception("Bad magic header");
            }
            ImageHeader = new ScanImageHeader();
        }
    }
}
