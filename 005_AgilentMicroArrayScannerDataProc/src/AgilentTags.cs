/*
 * Carries a scan's acquisition values between a ScanImageHeader and a flat set of properties, and
 * packs scanline pixels into 20 bit fields. Convert copies a header into the properties, including
 * up to two ChannelTag objects, and ConvertTo rebuilds a header from them, so the two methods must
 * stay in step field by field. Initialize prepares the properties for a new scan without a header.
 * PackedLineLength sizes the buffer that PackBuffer fills and UnPackBuffer reads, and all three
 * follow the same bit layout.
 */
using System;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// The private scan data tag (TIFFTAG_AT_BSP_STRU): the acquisition values of the scan and of each of
    /// its channels, which have no standard tag, as one block of bytes.  It also knows how pixels of
    /// more than 16 bits are packed into the 32 bit units of a scanline.
    /// </summary>
    internal class AgilentTags : TiffMultiElement
    {
        /// <summary>
        /// Caps NumChannels in Initialize and sizes the Channels array that ConvertTo gives the
        /// header; only Channel0 and Channel1 exist to hold channel values.
        /// </summary>
        private const uint MaxChannels = 2;
        /// <summary>
        /// Each packed pixel takes 20 bits, so 8 pixels fill exactly 5 units (160 bits) and the
        /// pattern of unit boundaries repeats from there.
        /// </summary>
        private const int PackedBits = 20;
        /// <summary>
        /// Equals 1048575: larger values are saturated to it by PackBuffer, and UnPackBuffer masks
        /// with it to keep one pixel's bits.
        /// </summary>
        private const uint PackedMax = (1u << PackedBits) - 1;

        /// <summary>
        /// The values of one channel
        /// </summary>
        internal class ChannelTag : TiffMultiElement
        {
            public uint Channel { get; set; }
            public double DarkOffsetAverage { get; set; }
            public double DarkOffsetStDev { get; set; }
            public double DarkOffsetMedian { get; set; }
            public uint DarkOffsetNumCounts { get; set; }
            public double Sensitivity { get; set; }
            public double LaserPower { get; set; }
            public double PMTVoltage { get; set; }
            public uint SaturationValue { get; set; }

            /// <summary>
            /// Copies every channel field from cp; ConvertTo below is its exact inverse, so a field
            /// added to one must be added to the other.
            /// </summary>
            public void Convert(ChannelProperties cp)
            {
                Channel = cp.channel;
                DarkOffsetAverage = cp.DarkOffsetAverage;
                DarkOffsetStDev = cp.DarkOffsetStDev;
                DarkOffsetMedian = cp.DarkOffsetMedian;
                DarkOffsetNumCounts = cp.DarkOffsetNumCounts;
                Sensitivity = cp.Sensitivity;
                LaserPower = cp.LaserPower;
                PMTVoltage = cp.PMTVoltage;
                SaturationValue = cp.SaturationValue;
            }

            public ChannelProperties ConvertTo()
            {
                ChannelProperties cp = new ChannelProperties();
                cp.channel = Channel;
                cp.DarkOffsetAverage = DarkOffsetAverage;
                cp.DarkOffsetStDev = DarkOffsetStDev;
                cp.DarkOffsetMedian = DarkOffsetMedian;
                cp.DarkOffsetNumCounts = DarkOffsetNumCounts;
                cp.Sensitivity = Sensitivity;
                cp.LaserPower = LaserPower;
                cp.PMTVoltage = PMTVoltage;
                cp.SaturationValue = SaturationValue;
                return cp;
            }
        }

        #region Block
        /// <summary>
        /// Initialize sets this to at most MaxChannels, and Convert sets it to 1 or 2; ConvertTo
        /// adds channels to the header according to it.
        /// </summary>
        public uint NumChannels { get; set; }
        public uint ImageWidth { get; set; }
        public uint ImageLength { get; set; }
        public uint ScanLeft { get; set; }
        public uint ScanTop { get; set; }
        public uint ScanWidth { get; set; }
        public uint ScanHeight { get; set; }
        public uint CropLeft { get; set; }
        public uint CropTop { get; set; }
        public uint CropWidth { get; set; }
        public uint CropHeight { get; set; }
        public uint NumberOfPassesPerScanLine { get; set; }
        public SizeElement BinSize { get; set; }
        public uint NumberOfRescans { get; set; }
        public uint Orientation { get; set; }
        public double GlassThickness { get; set; }
        public double PercentAutoFocusHold { get; set; }
        public double PMTVoltage { get; set; }
        public double CalibratedLaserValue0 { get; set; }
        public double CalibratedLaserValue1 { get; set; }
        public uint CalibrationErrorStatus0 { get; set; }
        public uint CalibrationErrorStatus1 { get; set; }
        public uint NumberOfFiles { get; set; }
        public Guid CreationGUID { get; set; }
        public Guid OriginalGUID { get; set; }
        public FixedStringElement Barcode { get; set; }
        public FixedStringElement XDRScanID { get; set; }
        public FixedStringElement SerialNumber { get; set; }
        public FixedStringElement Status { get; set; }
        public ChannelTag Channel0 { get; set; }
        public ChannelTag Channel1 { get; set; }
        #endregion //Block

        /// <summary>
        /// The nested elements are created here because Convert and ConvertTo assign and read their
        /// members rather than replacing the objects; the numbers are the sizes passed to each
        /// FixedStringElement.
        /// </summary>
        public AgilentTags()
        {
            m_isTag = true;
            BinSize = new SizeElement();
            Barcode = new FixedStringElement(64);
            XDRScanID = new FixedStringElement(64);
            SerialNumber = new FixedStringElement(32);
            Status = new FixedStringElement(256);
            Channel0 = new ChannelTag();
            Channel1 = new ChannelTag();
        }

        /// <summary>
        /// Prepare the block of a new scan
        /// </summary>
        /// <param name="channels">Number of channels in the scan</param>
        public void Initialize(uint channels)
        {
            // Counts above two are clipped, so a 3 channel scan records 2; a count of 0 stays 0.
            NumChannels = Math.Min(channels, MaxChannels);
            Channel0.Channel = 0;
            Channel1.Channel = 1;
            NumberOfFiles = 1;
        }

        /// <summary>
        /// Fill the block from an image header
        /// </summary>
        public void Convert(ScanImageHeader header, uint channel, uint reductionFactor)
        {
            ImageWidth = header.ImageWidth;
            ImageLength = header.ImageLength;
            ScanLeft = header.ScanRegion.m_Left;
            ScanTop = header.ScanRegion.m_Top;
            ScanWidth = header.ScanRegion.m_Width;
            ScanHeight = header.ScanRegion.m_Height;
            CropLeft = header.CropRegion.m_Left;
            CropTop = header.CropRegion.m_Top;
            CropWidth = header.CropRegion.m_Width;
            CropHeight = header.CropRegion.m_Height;
            NumberOfPassesPerScanLine = header.NumberOfPassesPerScanLine;
            BinSize.cx = header.BinSizeX;
            BinSize.cy = header.BinSizeY;
            NumberOfRescans = header.NumberOfRescans;
            Orientation = (uint)header.Orientation;
            GlassThickness = header.GlassThickness;
            PercentAutoFocusHold = header.PercentAutoFocusHold;
            PMTVoltage = header.PMTVoltage;
            // Reads indexes 0 and 1, so the header's CalibratedLaserValues and
            // CalibrationErrorStatus arrays must hold at least two entries.
            CalibratedLaserValue0 = header.CalibratedLaserValues[0];
            CalibratedLaserValue1 = header.CalibratedLaserValues[1];
            CalibrationErrorStatus0 = header.CalibrationErrorStatus[0];
            CalibrationErrorStatus1 = header.CalibrationErrorStatus[1];
            NumberOfFiles = header.NumberOfFiles;
            CreationGUID = header.CreationGUID;
            OriginalGUID = header.OriginalGUID;
            Barcode.Value = header.Barcode;
            XDRScanID.Value = header.XDRScanID;
            SerialNumber.Value = header.SerialNumber;
            Status.Value = header.Status;

            // Channel1 is only read when Channels[0] is present, so a header whose Channels[0] is
            // null records one channel even if Channels[1] is set.
            NumChannels = 0;
            if (header.Channels[0] != null)
            {
                Channel0.Convert(header.Channels[0]);
                NumChannels++;
                if (header.Channels[1] != null)
                {
                    Channel1.Convert(header.Channels[1]);
                    NumChannels++;
                }
            }
            else
            {
                //a page without channel values still names its channel
                Channel0.Channel = channel;
                // With this count ConvertTo later restores Channel0, whose number is the page's
                // channel passed in here.
                NumChannels = 1;
            }
        }

        /// <summary>
        /// Fill an image header from the block
        /// </summary>
        /// <param name="header">The header to fill</param>
        /// <param name="channel">The channel of the page the block was read from</param>
        public void ConvertTo(ScanImageHeader header, int channel)
        {
            header.ImageWidth = ImageWidth;
            header.ImageLength = ImageLength;
            header.ScanRegion = new tRegion(ScanLeft, ScanTop, ScanWidth, ScanHeight);
            header.CropRegion = new tRegion(CropLeft, CropTop, CropWidth, CropHeight);
            header.NumberOfPassesPerScanLine = NumberOfPassesPerScanLine;
            header.BinSizeX = BinSize.cx;
            header.BinSizeY = BinSize.cy;
            header.NumberOfRescans = NumberOfRescans;
            // The stored number is cast back without a range check, so any value read into
            // Orientation reaches the header unchanged.
            header.Orientation = (eScanOrientation)Orientation;
            header.GlassThickness = GlassThickness;
            header.PercentAutoFocusHold = PercentAutoFocusHold;
            header.PMTVoltage = PMTVoltage;
            // These write into the header's existing arrays, which must already hold two entries,
            // unlike Channels below, which is replaced.
            header.CalibratedLaserValues[0] = CalibratedLaserValue0;
            header.CalibratedLaserValues[1] = CalibratedLaserValue1;
            header.CalibrationErrorStatus[0] = CalibrationErrorStatus0;
            header.CalibrationErrorStatus[1] = CalibrationErrorStatus1;
            header.NumberOfFiles = NumberOfFiles;
            header.CreationGUID = CreationGUID;
            header.OriginalGUID = OriginalGUID;
            header.Barcode = Barcode.Value;
            header.XDRScanID = XDRScanID.Value;
            header.SerialNumber = SerialNumber.Value;
            header.Status = Status.Value;

            // Replacing the array and zeroing the count drops any channels the header held before
            // the AddChannel calls below.
            header.Channels = new ChannelProperties[MaxChannels];
            header.NumChannels = 0;
            // A block without channels still gives the header one channel that carries only the
            // page's channel number; for NumChannels 2, Channel0 then Channel1 are added, and
            // larger counts also add only those two.
            if (NumChannels == 0)
            {
                header.AddChannel(new ChannelProperties() { channel = (uint)channel });
            }
            if (NumChannels > 0)
            {
                header.AddChannel(Channel0.ConvertTo());
            }
            if (NumChannels > 1)
            {
                header.AddChannel(Channel1.ConvertTo());
            }
        }

        #region Packing
        /// <summary>
        /// The number of 32 bit units that hold a scanline of packed pixels
        /// </summary>
        /// <param name="lineLength">Pixels in the line</param>
        public uint PackedLineLength(uint lineLength)
        {
            // Rounds the bit count up to whole units: 100 pixels take 2000 bits, and (2000 + 31) /
            // 32 = 63 units; the ulong product keeps large line lengths from overflowing before
            // the division.
            return (uint)(((ulong)lineLength * PackedBits + 31) / 32);
        }

        /// <summary>
        /// Pack a scanline: each pixel (saturated at 20 bits) follows the previous one bit for bit,
        /// starting at the low bits of the first unit.
        /// </summary>
        /// <param name="packed">Receives the packed units</param>
        /// <param name="line">The pixels</param>
        /// <param name="lsize">Number of packed units</param>
        /// <param name="lineLength">Number of pixels</param>
        public void PackBuffer(uint[] packed, uint[] line, uint lsize, uint lineLength)
        {
            // The units must start at zero because pixels are merged in with OR below.
            for (uint i = 0; i < lsize; i++)
            {
                packed[i] = 0;
            }
            for (uint p = 0; p < lineLength; p++)
            {
                // Pixel p starts at bit p * 20; the unit is that bit divided by 32 and the shift
                // is the remainder.
                uint v = Math.Min(line[p], PackedMax);
                ulong bit = (ulong)p * PackedBits;
                uint word = (uint)(bit >> 5);
                int shift = (int)(bit & 31);
                // Pixels that start past the last unit are dropped, so an lsize smaller than
                // PackedLineLength truncates the line.
                if (word >= lsize)
                {
                    break;
                }
                packed[word] |= v << shift;
                // Only a pixel whose shift exceeds 12 crosses into the next unit. For p = 3 the
                // bit is 60, the unit 1 and the shift 28: the low 4 bits land at the top of unit 1
                // and v >> 4 puts the other 16 bits at the bottom of unit 2.
                if (shift > 32 - PackedBits && word + 1 < lsize)
                {
                    packed[word + 1] |= v >> (32 - shift);
                }
            }
        }

        /// <summary>
        /// Unpack a scanline packed by PackBuffer
        /// </summary>
        /// <param name="packed">The packed units</param>
        /// <param name="line">Receives the pixels</param>
        /// <param name="lsize">Number of packed units</param>
        /// <param name="width">Number of pixels</param>
        public void UnPackBuffer(uint[] packed, uint[] line, uint lsize, uint width)
        {
            // The loop stops at width or at the end of line, whichever comes first.
            for (uint p = 0; p < width && p < line.Length; p++)
            {
                ulong bit = (ulong)p * PackedBits;
                uint word = (uint)(bit >> 5);
                int shift = (int)(bit & 31);
                // A pixel starting past the last unit reads as 0, and one crossing the last unit
                // keeps only the bits inside it.
                uint v = 0;
                if (word < lsize)
                {
                    // The low part comes from the start unit shifted down, and for a crossing
                    // pixel the next unit shifted up supplies the rest; for p = 3, packed[1] >> 28
                    // gives 4 bits and packed[2] << 4 adds the upper 16.
                    v = packed[word] >> shift;
                    if (shift > 32 - PackedBits && word + 1 < lsize)
                    {
                        v |= packed[word + 1] << (32 - shift);
                    }
                }
                // The mask removes the bits of following pixels that the shift leaves above bit
                // 19.
                line[p] = v & PackedMax;
            }
        }
        #endregion //Packing
    }
}
