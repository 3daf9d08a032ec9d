using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using Agilent.MicroArrayScanner.UtilLib;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    #region TAGS
    /// <summary>
    /// One TIFF image directory. Entries are keyed by tag id, and each kept entry has a parsed
    /// element under the same key. One constructor reads a directory from a file; the other builds
    /// one for writing.
    /// </summary>
    internal class TiffTags
    {
        private Dictionary<ushort, IFD_ENTRY> m_listOfTags;
        private Dictionary<ushort, TiffElement> m_listOfElements;

        bool bOffsetsUpdated;

        public uint NumberOfTags { get; protected set; }
        public string[] ChannelNames { get; set;  }

        public AgilentTags CustomTags { get; protected set; }
        public uint NextIFD { get; protected set; }

        public IntElementList ImageStripOffsets { get; protected set; }
        public IntElementList ImageStripByteCounts { get; protected set; }
        public IntElement RowsPerStrip { get; protected set; }

        public CompressCodec Compressor { get; protected set; }

        private bool readCustomTags;
        public bool HasAgilentTag { get { return readCustomTags;  } }
        private static string[] m_channels = new string[] { "Red", "Green" };

        /// <summary>
        /// The stream must be positioned just after the 2-byte entry count. The directory takes 12
        /// bytes per entry plus a 4-byte next-directory offset, e.g. 15 entries read 184 bytes.
        /// </summary>
        public TiffTags(FileStream stream, ushort numDirEntries)
        {
            ChannelNames = m_channels;

            readCustomTags = false;

            int len = 0;

            NumberOfTags = numDirEntries;

            //ALLOCATE SPACE FOR ELEMENTS ABOUT WHICH CHANNEL AND WHAT ARE OUR ELEMENTS

            CustomTags = new AgilentTags();
            ImageStripOffsets = new IntElementList();
            RowsPerStrip = new ShortElement(true);
            ImageStripByteCounts = new IntElementList();
            Compressor = new CompressCodec();

            //IO OPERATIONS.  Reading in the IFD and custom tags.
            byte[] data = new byte[Math.Max((int)CustomTags.DataSize(), numDirEntries * 12 + 4)]; //make the buffer the size of the cusotn tags, or of the directory if that is larger.
            m_listOfTags = new Dictionary<ushort, IFD_ENTRY>();

            // The buffer is later reused as scratch space for each tag's value, because the
            // directory bytes are no longer needed once all entries are parsed.
            stream.Read(data, 0, data.Length); //read in the TIFF directory which holds offsets.
            uint offset = 0;
            for (int i = 0; i < NumberOfTags; i++)
            {
                IFD_ENTRY newDirs = new IFD_ENTRY();
                // ToClass returns the position after the entry, so after the loop offset points at
                // the next-directory field.
                offset = newDirs.ToClass(data, offset, 0);

                // A duplicate tag id makes Dictionary.Add throw ArgumentException.
                m_listOfTags.Add(newDirs.Tag, newDirs);

            }

            // Zero means this is the last directory. ConvertTo uses this to guess the channel
            // count.
            NextIFD = (uint)BitConverter.ToInt32(data, (int)offset);

            m_listOfElements = new Dictionary<ushort, TiffElement>();

            // A value that fits in 4 bytes sits in the entry's Offset field itself. Otherwise
            // Offset is a file position. Either way, the value is moved to the start of data and
            // parsed from position 0.
            foreach (KeyValuePair<ushort, IFD_ENTRY> IFD_TAG in m_listOfTags)
            {
                //Create a TiffElment based on data type of tag, and then get the data from whichever tag it appears in.
                TiffElement tiffElement = null;
                len = (int)IFD_TAG.Value.ItemCount;
                if (IFD_TAG.Value.Type == TiffDict.TIFF_LONG)
                {
                
                    // A count of 0 is treated as a single value.
                    if (len == 1 || len == 0)
                    {
                        tiffElement = new IntElement(true);
                        CopyData(IFD_TAG.Value.Offset, data, 0, 4); //long so fits into 4 bytes.
                       
                    }
                    else if (len > 1)
                    {
                        // Of the multi-value LONG tags, only strip offsets and strip byte counts
                        // are kept. Any other such tag leaves tiffElement null and is dropped.
                        if (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_STRIPOFFSETS)
                        {
                            tiffElement = ImageStripOffsets;
                            // ReadTagData may return a new, larger buffer, so data must be
                            // reassigned. The count is computed as long so len * 4 cannot overflow
                            // int.
                            data = ReadTagData(stream, data, IFD_TAG.Value.Offset, (long)len * 4);
                        }
                        else if (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_STRIPBYTECOUNTS)
                        {
                            tiffElement = ImageStripByteCounts;
                            data = ReadTagData(stream, data, IFD_TAG.Value.Offset, (long)len * 4);
                        }
                    }
                    
                }
                else if (IFD_TAG.Value.Type == TiffDict.TIFF_SHORT)
                {
                    if (len == 1)
                    {
                        // RowsPerStrip reuses the property's object, so the property sees the
                        // parsed value.
                        if (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_ROWSPERSTRIP)
                            tiffElement = RowsPerStrip;
                        else
                            tiffElement = new ShortElement(true);
                        CopyData(IFD_TAG.Value.Offset, data, 0, 4); //SHORT so fits into 4 bytes.
                    }
                    else if (len > 1)
                    {
                        // SHORT byte counts are widened to 32 bits each, so IntElementList parses
                        // them like LONG counts. For example, 3 counts read 6 bytes and become 12.
                        // Other multi-value SHORT tags are dropped.
                        if (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_STRIPBYTECOUNTS)
                        {
                            tiffElement = ImageStripByteCounts;
                            if (len == 2)
                                CopyData(IFD_TAG.Value.Offset, data, 0, 4); //two SHORTs fit into the 4 bytes.
                            else
                                data = ReadTagData(stream, data, IFD_TAG.Value.Offset, (long)len * 2);
                            // len is above 1 here, so wide holds at least 8 bytes; later tags copy
                            // their 4 inline bytes into it.
                            byte[] wide = new byte[(long)len * 4];
                            for (int k = 0; k < len; k++)
                                BitConverter.GetBytes((uint)BitConverter.ToUInt16(data, k * 2)).CopyTo(wide, k * 4);
                            data = wide;
                        }
                    }

                }
                else if (IFD_TAG.Value.Type == TiffDict.TIFF_ASCII)
                {
                    tiffElement = new TiffStringElement(true);
                    // Up to 4 characters, terminator included, are stored inline in the Offset
                    // field.
                    if (len <= 4)
                        CopyData(IFD_TAG.Value.Offset, data, 0, 4);
                    else
                    {
                        data = ReadTagData(stream, data, IFD_TAG.Value.Offset, len);
                    }
                    
                }
                else if (IFD_TAG.Value.Type == TiffDict.TIFF_RATIONAL)
                {
                    tiffElement = new TiffRational();
                    // A TIFF rational takes 8 bytes, so it never fits inline and is always read
                    // from the offset.
                    stream.Seek(IFD_TAG.Value.Offset, SeekOrigin.Begin);//set the file stream to the write offset.
                    
                    stream.Read(data, 0, (int)tiffElement.SizeOf());
                    
                }
                else if ((IFD_TAG.Value.Type == TiffDict.TIFF_BYTE) && (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_AT_BSP_STRU) )
                {
                    // BYTE tags other than this custom block are dropped.
                    tiffElement = CustomTags;
                    data = ReadTagData(stream, data, IFD_TAG.Value.Offset, len);

                    // This changes how Channel() matches names and which branch ConvertTo takes.
                    readCustomTags = true;
                }

                // Tags of an unhandled type or count get no element. Later Get calls on them throw
                // KeyNotFoundException.
                if (tiffElement == null)
                    continue;

                //General action for all data types, now that they're central in the "data" buffer...
                tiffElement.ToClass(data, 0, (uint)len);
                IFD_TAG.Value.SetElement(tiffElement); //the IFD Entry needs to know about the element object, to know its size when writing offset values etc.
                m_listOfElements.Add(IFD_TAG.Key, tiffElement); //put element in by name...no more parsing about what the element IS.

                // A single SHORT sits in the Offset field, so the compression code can be compared
                // directly. Only LZW changes the codec; any other code keeps the default
                // CompressCodec.
                if (IFD_TAG.Value.Tag == TiffDict.TIFFTAG_COMPRESSION)
                {
                    if (IFD_TAG.Value.Offset == TiffDict.COMPRESSION_LZW)
                        Compressor = new LZWcompression();
                }


            }

            // A zero is treated as one row per strip, the layout this class always writes.
            if (RowsPerStrip.Value == 0)
                RowsPerStrip.Value = 1;
        }
        /// <summary>
        /// Builds a fresh directory for writing with all values at defaults. The directory is
        /// written by enumerating these dictionaries, and TIFF readers expect entries in ascending
        /// tag order, so add new tags in that order.
        /// </summary>
        public TiffTags(uint channels, bool generateSpecialTags)
        {
            //MAKE NEW TIFF TAG structure.
            CustomTags = new AgilentTags();
            CustomTags.Initialize(channels);

            ImageStripOffsets = new IntElementList();
            ImageStripByteCounts = new IntElementList();
            RowsPerStrip = new ShortElement(true);

            m_listOfTags = new Dictionary<ushort, IFD_ENTRY>();
            m_listOfElements = new Dictionary<ushort, TiffElement>();

            //THIS ENTIRE IF-BLOCK IS REDUNDANT WITH the datafile header constructors of the scan
            { //Scan if block
                m_listOfElements.Add(TiffDict.TIFFTAG_SUBFILETYPE, new IntElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_IMAGEWIDTH, new IntElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_IMAGELENGTH, new IntElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_BITSPERSAMPLE, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_COMPRESSION, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_PHOTOMETRIC, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_IMAGEDESCRIPTION, new TiffStringElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_MAKE, new TiffStringElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_MODEL, new TiffStringElement(true));
                // The same list objects as the properties are registered here, so values written
                // through the dictionary are visible through ImageStripOffsets,
                // ImageStripByteCounts and RowsPerStrip.
                m_listOfElements.Add(TiffDict.TIFFTAG_STRIPOFFSETS, ImageStripOffsets);
                m_listOfElements.Add(TiffDict.TIFFTAG_SAMPLESPERPIXEL, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_ROWSPERSTRIP, RowsPerStrip);
                m_listOfElements.Add(TiffDict.TIFFTAG_STRIPBYTECOUNTS, ImageStripByteCounts);
                m_listOfElements.Add(TiffDict.TIFFTAG_MINSAMPLEVALUE, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_MAXSAMPLEVALUE, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_XRESOLUTION, new TiffRational());
                m_listOfElements.Add(TiffDict.TIFFTAG_YRESOLUTION, new TiffRational());
                m_listOfElements.Add(TiffDict.TIFFTAG_PLANARCONFIG, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_PAGENAME, new TiffStringElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_RESOLUTIONUNIT, new ShortElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_SOFTWARE, new TiffStringElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_DATETIME, new FixedStringElement(TiffDict.DATETIME_SIZE));
                m_listOfElements.Add(TiffDict.TIFFTAG_ARTIST, new TiffStringElement(true));
                m_listOfElements.Add(TiffDict.TIFFTAG_HOSTCOMPUTER, new TiffStringElement(true));

                // The custom block and its description exist only when requested. Setting
                // readCustomTags makes Channel() require an exact name match.
                if (generateSpecialTags)
                {
                    m_listOfElements.Add(TiffDict.TIFFTAG_MDFILETAG, new IntElement(true));
                    m_listOfElements.Add(TiffDict.TIFFTAG_MDSCALEPIXEL, new TiffRational());

                    m_listOfElements.Add(TiffDict.TIFFTAG_AT_BSP_STRU, CustomTags);
                    m_listOfElements.Add(TiffDict.TIFFTAG_AT_BSP_DESC, new TiffStringElement(true));

                    readCustomTags = true;
                }
            } //Scan if block

            foreach (KeyValuePair<ushort, TiffElement> item in m_listOfElements)
            {
                // One IFD entry per element under the same key, so both dictionaries hold the same
                // tag set.
                m_listOfTags.Add(item.Key, new IFD_ENTRY(item.Key, item.Value));
            }

            NumberOfTags = (uint)m_listOfElements.Count;

            // Must run after the elements exist, since every setter looks its tag up by key.
            InitializeConstants();

            Compressor = new CompressCodec();

        }

        /// <summary>
        /// Fills the tags for one channel from the header. channel indexes the two channel names,
        /// so only 0 or 1 are valid. reductionFactor must be nonzero because it divides the sizes.
        /// </summary>
        public void Convert(ScanImageHeader header, uint channel, uint reductionFactor)
        {
            // Unreduced 20-bit data is stored as 32 bits per sample, with the width replaced by
            // the packed line length.
            if ((header.ScanTIFFType == ScanConfig.TiffDynamicRangeType.Tiff20bits) && (reductionFactor == 1))
            {
                SetInt(TiffDict.TIFFTAG_BITSPERSAMPLE, 32);
                SetInt(TiffDict.TIFFTAG_IMAGEWIDTH, CustomTags.PackedLineLength(header.ImageWidth));
            }
            else
            {
                SetInt(TiffDict.TIFFTAG_BITSPERSAMPLE, 16);
                SetInt(TiffDict.TIFFTAG_IMAGEWIDTH, header.ImageWidth/reductionFactor);
            }
            SetInt(TiffDict.TIFFTAG_IMAGELENGTH, header.ImageLength/reductionFactor);

            SetInt(TiffDict.TIFFTAG_COMPRESSION, (uint)(header.CompressTiff ? TiffDict.COMPRESSION_LZW : TiffDict.COMPRESSION_NONE));

            // The codec must agree with the compression tag just set, or image data would be
            // written in a form the tag does not describe.
            if (header.CompressTiff)
                Compressor = new LZWcompression();
            else
                Compressor = new CompressCodec();

            //Standard metadata:
            SetString(TiffDict.TIFFTAG_IMAGEDESCRIPTION, m_channels[channel]);
            SetString(TiffDict.TIFFTAG_PAGENAME, m_channels[channel]);
            SetString(TiffDict.TIFFTAG_MAKE, header.Make);
            SetString(TiffDict.TIFFTAG_MODEL, header.Model);

            // Resolution is stored as pixels per cm, i.e. 10000 over microns per pixel. For
            // example, 5 microns with reduction 2 gives 10000/10 = 1000.
            SetRational(TiffDict.TIFFTAG_XRESOLUTION, 10000 /*cm*/ , header.ResolutionX*reductionFactor);
            SetRational(TiffDict.TIFFTAG_YRESOLUTION, 10000 /*cm*/ , header.ResolutionY*reductionFactor);
            SetString(TiffDict.TIFFTAG_SOFTWARE, header.Software);
            SetString(TiffDict.TIFFTAG_DATETIME, header.ScanCreationDate);
            SetString(TiffDict.TIFFTAG_ARTIST, header.Operator);
            SetString(TiffDict.TIFFTAG_HOSTCOMPUTER, header.HostComputer);
            // This tag exists only when special tags were generated. The other strings are always
            // present in a directory built for writing.
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_AT_BSP_DESC))
                SetString(TiffDict.TIFFTAG_AT_BSP_DESC, header.Description);

            //Computed values, that cannot be in the header object...
            SetByteCountsReserveOffsets(GetInt(TiffDict.TIFFTAG_IMAGEWIDTH), GetInt(TiffDict.TIFFTAG_IMAGELENGTH),
                GetInt(TiffDict.TIFFTAG_COMPRESSION), GetInt(TiffDict.TIFFTAG_ROWSPERSTRIP), GetInt(TiffDict.TIFFTAG_BITSPERSAMPLE));

            CustomTags.Convert(header, channel, reductionFactor);

        } //eo Convert from a Header object

        /// <summary>
        /// Fills the header from this directory. Mandatory tags (width, length, bits per sample,
        /// compression, resolutions, description) must exist or GetInt/GetString throws.
        /// </summary>
        public void ConvertTo(ScanImageHeader header)
        {
            header.Orientation = eScanOrientation.eUnknown;
            
            if (GetInt(TiffDict.TIFFTAG_BITSPERSAMPLE) == 32)
                header.ScanTIFFType = ScanConfig.TiffDynamicRangeType.Tiff20bits;
            else
                header.ScanTIFFType = ScanConfig.TiffDynamicRangeType.Tiff16bits;

            //Attributes in th Image obj, not custom TIFF obj
            header.ImageWidth = GetInt(TiffDict.TIFFTAG_IMAGEWIDTH);
            header.ImageLength = GetInt(TiffDict.TIFFTAG_IMAGELENGTH);

            uint comp = GetInt(TiffDict.TIFFTAG_COMPRESSION);
            if (comp == TiffDict.COMPRESSION_LZW)
                header.CompressTiff = true;
            else if (comp == TiffDict.COMPRESSION_NONE)
                header.CompressTiff = false;
            else
                header.CompressTiff = false; //FOR NOW, we live with uncompressed as default.

            //General meta-data
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_MAKE))
                header.Make = GetString(TiffDict.TIFFTAG_MAKE);
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_MODEL))
                header.Model = GetString(TiffDict.TIFFTAG_MODEL);
            TiffRational r = GetRational(TiffDict.TIFFTAG_XRESOLUTION);

            // A zero numerator or denominator yields a resolution of 0 instead of a division by
            // zero.
            if ((r.Denominator.Value == 0) || (r.Numerator.Value == 0))
                header.ResolutionX = 0;
            else
            {
                uint resunit = GetInt(TiffDict.TIFFTAG_RESOLUTIONUNIT);
                if (resunit == TiffDict.RESUNIT_INCH)
                    header.ResolutionX = 25400 / (r.Numerator.Value / r.Denominator.Value);
                else if (resunit == TiffDict.RESUNIT_CENTIMETER)
                    header.ResolutionX = 10000 / (r.Numerator.Value / r.Denominator.Value);
                else
                    header.ResolutionX = (r.Numerator.Value / r.Denominator.Value);
            }
            r = GetRational(TiffDict.TIFFTAG_YRESOLUTION);
            if ((r.Denominator.Value == 0) || (r.Numerator.Value == 0))
                header.ResolutionY = 0;
            else
            {
                uint resunit = GetInt(TiffDict.TIFFTAG_RESOLUTIONUNIT);
                if (resunit == TiffDict.RESUNIT_INCH)
                    header.ResolutionY = 25400 / (r.Numerator.Value / r.Denominator.Value);
                else if (resunit == TiffDict.RESUNIT_CENTIMETER)
                    header.ResolutionY = 10000 / (r.Numerator.Value / r.Denominator.Value);
                else
                    header.ResolutionY = (r.Numerator.Value / r.Denominator.Value);
            }
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_SOFTWARE))
                header.Software = GetString(TiffDict.TIFFTAG_SOFTWARE);
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_DATETIME))
                header.ScanCreationDate = GetString(TiffDict.TIFFTAG_DATETIME);
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_ARTIST))
                header.Operator = GetString(TiffDict.TIFFTAG_ARTIST);
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_HOSTCOMPUTER))
                header.HostComputer = GetString(TiffDict.TIFFTAG_HOSTCOMPUTER);
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_AT_BSP_DESC))
                header.Description = GetString(TiffDict.TIFFTAG_AT_BSP_DESC);

            // Only an Agilent scan with the custom block takes its settings from that block.
            // Otherwise just the barcode is copied, and the channel count is guessed.
            if (readCustomTags && header.IsAgilentScan)
            {
                CustomTags.ConvertTo(header, Channel());
            }
            else
            {
                if (readCustomTags)
                    header.Barcode = CustomTags.Barcode.Value;

                // When more directories follow, two channels are assumed. Only this directory's
                // channel is added, and only when the header has none yet.
                if ((NextIFD != 0) && (header.NumChannels == 0))
                {
                    header.NumChannels = 2;
                    ChannelProperties chan1 = new ChannelProperties() { channel = (uint)Channel() };
                    header.AddChannel(chan1);
                }
                else if (NextIFD == 0 && header.NumChannels == 0)
                {
                    header.NumChannels = 1;
                    ChannelProperties chan1 = new ChannelProperties() { channel = (uint)Channel() };
                    header.AddChannel(chan1);
                }
                
            }

            
            

        }

        /// <summary>
        /// Lays the data table directly after the directory. Each element's offset is fileoffset
        /// plus the directory size plus the sizes of earlier elements. For example, a directory of
        /// 200 bytes at 8 with elements of 16 and 8 bytes gives offsets 208 and 224 and returns
        /// 232. The return value is where image data starts.
        /// </summary>
        public uint UpdateOffsets(uint fileoffset)
        {
            //the offsets stored in the IFD must be last updated during the toArray.  Update them first.
            uint addtooffset = 0;
            // newoffset is only the directory size; it becomes a file position once fileoffset is
            // added.
            uint newoffset = SizeOfDirectory();
            foreach (KeyValuePair<ushort,TiffElement> item in m_listOfElements)
            {
                
                //FIRST - Update offsets for each element in the data table, sizeof this IFD, plus fileoffset, plus addtooffset which accumulates each datasize of each prior element.
                item.Value.SetOffset(newoffset+fileoffset+addtooffset);
                addtooffset += item.Value.DataSize();//ACCUMULATE: must be cumulative to all previous elements in this IFD...this directory
                
            }//END - post IFD data table in file offsets updated
            //When exiting this for loop, have access to sizeof(IFD) and to sizeof(DataTable) of all entries in IFD...
            //accumulate the total offset, with our knowledge these are BEFORE the image data...
            if ( !bOffsetsUpdated )
                SetImageOffsets(newoffset + fileoffset + addtooffset);
            //PROBLEM: the Strip offsets are in a virgin generated IFD which gets called during writeDirectory call...
            //SIMPLE SOLUTION - only do this once ever per object TiffTags - init a member var to false.  Doesn't change through each channel object created.
            //once done, set to true, move along nothing to see...

            bOffsetsUpdated = true;
            return newoffset + fileoffset + addtooffset; 
        }
        /// <summary>
        /// 2-byte entry count, the entries, then the 4-byte next-directory offset. For example, 24
        /// entries of 12 bytes give 2 + 288 + 4 = 294.
        /// </summary>
        public uint SizeOfDirectory()
        {
            uint len = 0;

            //2 bytes of directory count
            len += 2;

            //size of each IFD entry, which assume 12 bytes have been specified as the element doesn't exist, or they're in there as 4 bytes of data and 8 for nothing.
            foreach (KeyValuePair<ushort, IFD_ENTRY> item in m_listOfTags)
            {
                len += m_listOfTags[item.Key].SizeOf();
            }
            //4 bytes mandatory last IFD directory offset.
            len += 4;

            //so the offset to write a given element is NODE_OFFSET+IFD_OFFSET(data).
            return len;
        }
        public uint SizeOfData()
        {
            uint len = 0;
            foreach (KeyValuePair<ushort, TiffElement>item in m_listOfElements)
            {
                len += item.Value.DataSize();
            }
            return len;
        }
        /// <summary>
        /// With LZW the size is the sum of the strip byte counts. Uncompressed, it is width ×
        /// length × bytes per sample, e.g. 1000 × 2000 × 2 = 4,000,000. The uint product wraps
        /// above 4 GB.
        /// </summary>
        public uint ImageSize()
        {

            if (GetInt(TiffDict.TIFFTAG_COMPRESSION) == TiffDict.COMPRESSION_LZW)
            {
                uint size = 0;
                for (int i = 0; i < ImageStripByteCounts.Value.Length; i++)
                    size += ImageStripByteCounts.Value[i];
                return size; 
            }
            else
                return (GetInt(TiffDict.TIFFTAG_IMAGEWIDTH) * GetInt(TiffDict.TIFFTAG_IMAGELENGTH) * (GetInt(TiffDict.TIFFTAG_BITSPERSAMPLE)/8));

        }
        /// <summary>
        /// Bytes in one uncompressed row; 32-bit samples give width × 4.
        /// </summary>
        public uint LineSize()
        {
            return (GetInt(TiffDict.TIFFTAG_IMAGEWIDTH) * (GetInt(TiffDict.TIFFTAG_BITSPERSAMPLE)/8));
        }
        /// <summary>
        /// Returns the index of the channel name in ImageDescription, or -1 when none matches.
        /// Substring matches count only for files without the custom block.
        /// </summary>
        public int Channel()
        {
            int  res = 0;
            
            string value = GetString(TiffDict.TIFFTAG_IMAGEDESCRIPTION);
            for (res = 0; res < ChannelNames.Length; res++)
            {
                if (value == ChannelNames[res])
                    return res;
                else if (!readCustomTags && value.Contains(ChannelNames[res]))
                    return res;
            }
            
            return -1;
        }
        /// <summary>
        /// Microns per pixel from XResolution, e.g. 2000/1 per cm gives 10000/2000 = 5. A zero
        /// denominator or a zero truncated ratio returns 0.
        /// </summary>
        public uint Resolution()
        {
            uint numerator = GetRational(TiffDict.TIFFTAG_XRESOLUTION).Numerator.Value;
            uint denominator = GetRational(TiffDict.TIFFTAG_XRESOLUTION).Denominator.Value;
            uint units = GetInt(TiffDict.TIFFTAG_RESOLUTIONUNIT);
            if (denominator == 0)
                return 0;
            uint value = numerator/denominator;

            if (value == 0)
                return 0;

            if (units == TiffDict.RESUNIT_INCH)
                return (25400 / value); //1 inch = 25400 microns.  inches/inch
            else if (units == TiffDict.RESUNIT_CENTIMETER)
                return (10000 / value);//1 cm = 10000 microns
            else
                return value;
        }


        /// <summary>
        /// Writes the entry count, the entries, the next-directory offset, then the data table,
        /// starting at array position 0. array must hold SizeOfDirectory() + SizeOfData() bytes.
        /// Returns the number of bytes written.
        /// </summary>
        public uint ToArray(byte[] array, uint fileoffset, bool setIFD)
        {
            uint retval = 0;
            // UPDATE OFFSETS, get new offset at end of dir.
            NextIFD = UpdateOffsets(fileoffset);

            //push in how many entries there are
            BitConverter.GetBytes((ushort)(m_listOfTags.Count)).CopyTo(array, retval);
            retval += 2;


            //push directory array of size m_listOfTags.Count
            foreach (KeyValuePair<ushort, IFD_ENTRY> item in m_listOfTags)
            {
                item.Value.InitializeValues();
                retval = item.Value.ToArray(array, retval);
            }
            //push next IFD offset, or 0 when this is the last IFD
            NextIFD += ImageSize();
            if (!setIFD)
                NextIFD = 0;
            BitConverter.GetBytes(NextIFD).CopyTo(array, retval);
            retval += 4;

            //push data table of size m_listOfElements.Count
            foreach (KeyValuePair<ushort, TiffElement> item in m_listOfElements)
            {
                retval = item.Value.ToArray(array, retval);
            }

            return retval;
        }

        /// <summary>
        /// Rejects data that would run past the end of the file. The buffer is replaced only when
        /// too small, so the returned array may be longer than count; callers parse from index 0.
        /// </summary>
        private static byte[] ReadTagData(FileStream stream, byte[] data, uint offset, long count)
        {
            if (count < 0 || offset + count > stream.Length)
                throw new InvalidDataException("TIFF tag data extends past the end of the file.");
            if (data.Length < count)
                data = new byte[count]; //make sure there's room on the data chunk...
            stream.Seek(offset, SeekOrigin.Begin);//set the file stream to the write offset.
            stream.Read(data, 0, (int)count);
            return data;
        }

        /// <summary>
        /// Writes value in machine byte order at pos. When len is below 4, the rest of the 4-byte
        /// slot is zeroed. Always returns pos + 4.
        /// </summary>
        protected uint CopyData(uint value, byte[] array, uint pos, int len)
        {
            BitConverter.GetBytes(value).CopyTo(array, (int)pos);
            pos += (uint)len;

            for (int i = len; i< 4; i++)
            {
                array[pos] = 0;
                pos++;
            }

            return pos;
        } //CopyData

        //////////////////////////////////////////////////////////////////////////////////////
        //Obejct model of strongly-typed setter getters, not using object value and ref such that callers
        //tryt to cast to a given odel and rewrite back, but rather a converter that gets out values from the tiff tag object model and puts
        //them into the validated header object.
        /////////////////////////////////////////////////////////////////////////////////////

        //Central dispath center/lookup using the Dictionary pattern
        private TiffElement IndexOf(ushort tag)
        {
            // Throws KeyNotFoundException for a tag not in this directory; every getter and setter
            // below inherits that.
            return m_listOfElements[tag] ;
        }

        private void SetInt(ushort idx, uint val)
        {
            ((IntElement)IndexOf(idx)).Value = val;
        } //SetInt

        public uint GetInt(ushort idx)
        {
            return ((IntElement)IndexOf(idx)).Value;
        } //GetInt Tag

        //////////////////////////////////////////////////
        private void SetString(ushort idx, string str)
        {
            ((TiffStringElement)IndexOf(idx)).Value = str;
        } //SetString

        private string GetString(ushort idx)
        {
            return ((TiffStringElement)IndexOf(idx)).Value;
        } //GetString
        private void SetRational(ushort idx, uint num, uint denom)
        {
            TiffRational rat = (TiffRational)IndexOf(idx);
            rat.Numerator.Value = num;
            rat.Denominator.Value = denom;
        }

        private TiffRational GetRational(ushort idx)
        {
            return (TiffRational)IndexOf(idx);
        }

        /// <summary>
        /// Fixed values for every written file: a single page of grayscale, one sample per pixel,
        /// contiguous planes, centimetre units.
        /// </summary>
        private void InitializeConstants()
        {
            //These channels we will not allow to change, NONE of our software captures multi-page TIFF.
            SetInt(TiffDict.TIFFTAG_SUBFILETYPE, TiffDict.FILETYPE_PAGE);

            //Monochromatic grayscale.
            SetInt(TiffDict.TIFFTAG_PHOTOMETRIC, TiffDict.PHOTOMETRIC_MINISBLACK);

            //One sample per pixel, one strip per pixel.
            SetInt(TiffDict.TIFFTAG_SAMPLESPERPIXEL, 1);

            //This is more strips are easier code...
            SetInt(TiffDict.TIFFTAG_ROWSPERSTRIP, 1);

            SetInt(TiffDict.TIFFTAG_MINSAMPLEVALUE, 0);
            SetInt(TiffDict.TIFFTAG_MAXSAMPLEVALUE, 0xFFFF);

            SetInt(TiffDict.TIFFTAG_PLANARCONFIG, TiffDict.PLANARCONFIG_CONTIG);

            SetInt(TiffDict.TIFFTAG_RESOLUTIONUNIT, TiffDict.RESUNIT_CENTIMETER);

            // These tags exist only when special tags were generated.
            if (m_listOfElements.ContainsKey(TiffDict.TIFFTAG_MDFILETAG))
            {
                SetInt(TiffDict.TIFFTAG_MDFILETAG, 128); //128 extended tags containing acquistion info for all channels.
                SetRational(TiffDict.TIFFTAG_MDSCALEPIXEL, 1, 1);
            }
        }
        /// <summary>
        /// Gives every strip the uncompressed row size, with offsets relative to the start of image
        /// data. SetImageOffsets later makes them absolute. For example, width 1000 at 16 bits
        /// gives 2000 bytes per strip and offsets 0, 2000, 4000, and so on.
        /// </summary>
        private void SetByteCountsReserveOffsets(uint width, uint height, uint compress, uint rowsPerStrip, uint pixsize)
        {
            // The product equals the row count only for rowsPerStrip 1.
            uint stripCount = height * rowsPerStrip; //Spec for TIFF setting, which does not neccessarily imply there are N strips of rowsPerStrip row pixels...

            uint imageBytesPerStrip = (pixsize/8) * width;

            IntElementList byteCounts = (IntElementList)(m_listOfElements[TiffDict.TIFFTAG_STRIPBYTECOUNTS]);
            byteCounts.Value = new uint[stripCount];
            for (int i = 0; i < stripCount; i++)
                byteCounts.Value[i] = imageBytesPerStrip;

            IntElementList imageOffsets = (IntElementList)(m_listOfElements[TiffDict.TIFFTAG_STRIPOFFSETS]);
            imageOffsets.Value = new uint[stripCount];
            for (int i = 0; i < stripCount; i++)
                imageOffsets.Value[i] = ((uint)i) * imageBytesPerStrip;

        }
        //RUN THIS ONLY ON THE FIRST CHANNEL OBJ UPDATING TO ARRAY - ELSE CAN'T BE "cumulative"

        private void SetImageOffsets(uint imageoffset)
        {
            // Adds the base in place, so a second call would shift the offsets twice;
            // UpdateOffsets guards this with bOffsetsUpdated.
            IntElementList imageOffsets = (IntElementList)(m_listOfElements[TiffDict.TIFFTAG_STRIPOFFSETS]);
            //update in place, don't need to allocate property by property, just edit in place.
            for (int i = 0; i < imageOffsets.Value.Length; i++)
                imageOffsets.Value[i] = imageOffsets.Value[i]+imageoffset;
        }

    }//eo TIFF Tag Array

    #endregion //TAGS

    #region HEADER
    /// <summary>
    /// The file header. FirstIFD defaults to the header's own size, so the first directory directly
    /// follows it.
    /// </summary>
    internal class TIFF_HEADER : TiffMultiElement
    {
        public ushort ByteOrder { get;  set; }
        public ushort Version { get;  set; }
        public uint FirstIFD { get;  set; }

        public TIFF_HEADER()
        {
            FirstIFD = SizeOf();
        }
        
    }
    #endregion //HEADER
}
