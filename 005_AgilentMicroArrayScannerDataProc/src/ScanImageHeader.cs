using System;
using System.Runtime.InteropServices;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    public class ScanImageHeader
    {
        /// <summary>
        /// Construct based on an image adjusting for x and y flip
        /// </summary>
        /// <param name="rhs">Image to derive setting from</param>
        /// <param name="FlipXandY">Flip the x and y axis</param>
        public ScanImageHeader(ScanImageHeader rhs, bool FlipXandY)
        {
            Channels = new ChannelProperties[2];
            CalibratedLaserValues = new double[2];
            CalibrationErrorStatus = new UInt32[2];

            ScanTIFFType = rhs.ScanTIFFType;

            if (FlipXandY)
            {
                ImageWidth = rhs.ImageLength;
                ImageLength = rhs.ImageWidth;
            }
            else
            {
                ImageWidth = rhs.ImageWidth;
                ImageLength = rhs.ImageLength;
            }
            if (rhs.ScanRegion.m_Width == 0 || rhs.ScanRegion.m_Height == 0)
            {
                rhs.ScanRegion.m_Width = rhs.ImageWidth * rhs.ResolutionX;
                rhs.ScanRegion.m_Height = rhs.ImageLength * rhs.ResolutionY;
            }
            ResolutionX = rhs.ResolutionX;
            ResolutionY = rhs.ResolutionY;
            ScanRegion = new tRegion(rhs.ScanRegion, FlipXandY);
            CropRegion = new tRegion(rhs.CropRegion, FlipXandY);
            CompressTiff = rhs.CompressTiff;
            Operator = rhs.Operator;
            HostComputer = rhs.HostComputer;
            Barcode = rhs.Barcode;
            XDRScanID = rhs.XDRScanID;
            NumberOfPassesPerScanLine = rhs.NumberOfPassesPerScanLine;
            BinSizeX = rhs.BinSizeX;
            BinSizeY = rhs.BinSizeY;
            SerialNumber = rhs.SerialNumber;
            NumberOfRescans = rhs.NumberOfRescans;
            Make = rhs.Make;
            Model = rhs.Model;
            Status = rhs.Status;
            Software = rhs.Software;
            Orientation = rhs.Orientation;
            GlassThickness = rhs.GlassThickness;
            PercentAutoFocusHold = rhs.PercentAutoFocusHold;
            PMTVoltage = rhs.PMTVoltage;

            CreationGUID = Guid.NewGuid();
            OriginalGUID = CreationGUID;

            ScanCreationDate = rhs.ScanCreationDate;

            for (int i = 0; i < 2; i++)
            {
                CalibratedLaserValues[i] = rhs.CalibratedLaserValues[i];
                CalibrationErrorStatus[i] = rhs.CalibrationErrorStatus[i];
            }

            NumberOfFiles = rhs.NumberOfFiles;
            Description = rhs.Description;
        }
        /// <summary>
        /// A class for storing structured image headers
        /// </summary>
        public ChannelProperties[] Channels { get; set; }

        /// <summary>
        /// Tiff Dynamic Range
        /// </summary>
        public UtilLib.Lexicon.Host.ScanConfig.TiffDynamicRangeType ScanTIFFType
        {
            get; set;
        }

        /// <summary>
        /// A class for storing structured scan regions
        /// </summary>
        public tRegion ScanRegion
        {
            get
            {
                return m_sRegion;
            }
            set
            {
                m_sRegion = value;
                CropRegion = value;	// initially
            } // set ScanRegion
        }

        /// <summary>
        /// Number of image channels in the document
        /// </summary>
        public UInt32 NumChannels { get; set; }

        /// <summary>
        /// A value indicating whether the file is compressed
        /// </summary>
        public bool CompressTiff { get; set; }

        /// <summary>
        /// The person running the scanner
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// The computer driving the scanner
        /// </summary>
        public string HostComputer { get; set; }

        /// <summary>
        /// LIMS barcode.
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// X microns per pixel
        /// </summary>
        public UInt32 ResolutionX { get; set; }

        /// <summary>
        /// Y microns per pixel
        /// </summary>
        public UInt32 ResolutionY { get; set; }

        /// <summary>
        /// Number of passes per line
        /// </summary>
        public UInt32 NumberOfPassesPerScanLine { get; set; }

        /// <summary>
        /// MTF of hardware
        /// </summary>
        public UInt32 BinSizeX { get; set; }

        /// <summary>
        /// MTF of hardware
        /// </summary>
        public UInt32 BinSizeY { get; set; }

        /// <summary>
        /// XDR Serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Number of times to rescan to increase the appearance of the hardware MTF
        /// </summary>
        public UInt32 NumberOfRescans { get; set; }

        /// <summary>
        /// TIFF producer (Axon)
        /// </summary>
        public string Make { get; set; }


        /// <summary>
        ///  TIFF model (Axon 2)
        /// </summary>
        public string Model { get; set; }


        /// <summary>
        ///  TIFF status (e.g. configuration-blob)
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// TIFF software version
        /// </summary>
        public string Software { get; set; }

        /// <summary>
        /// Scanner configuration orientation.  Sample initially..
        /// </summary>
        public eScanOrientation Orientation { get; set; }

        /// <summary>
        /// The thickness of the slide
        /// </summary>
        public double GlassThickness { get; set; }

        public double PercentAutoFocusHold { get; set; }

        /// <summary>
        /// The internal scan ID
        /// </summary>
        public string XDRScanID { get; set; }

        /// <summary>
        /// The PMT voltage
        /// </summary>
        public double PMTVoltage { get; set; }

        /// <summary>
        /// Calibrated laser power values
        /// </summary>
        public double[] CalibratedLaserValues { get; set; }

        /// <summary>
        /// Error flag from laser calibration
        /// </summary>
        public UInt32[] CalibrationErrorStatus { get; set; }

        /// <summary>
        /// Number of files to match in Scandocument
        /// </summary>
        public UInt32 NumberOfFiles { get; set; }

        /// <summary>
        /// Description tag
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Cropped scan region
        /// </summary>
        public tRegion CropRegion
        {
            get
            {
                return m_cRegion;
            }
            set
            {
                m_cRegion = value;
                if (m_cRegion.m_Height > 0 && ResolutionY > 0 && ImageLength == 0)
                {
                    ImageLength = m_cRegion.m_Height / ResolutionY;
                }
                if (m_cRegion.m_Width > 0 && ResolutionX > 0 && ImageWidth == 0)
                {
                    ImageWidth = m_cRegion.m_Width / ResolutionX;
                }
            } // set CropRegion
        } // CropRegion

        /// <summary>
        /// Creation GUID for each creation (or cached) image
        /// </summary>
        public Guid CreationGUID { get; internal set; }

        /// <summary>
        /// Original GUID in original creation of an image (ie from ADC)
        /// </summary>
        public Guid OriginalGUID { get; internal set; }

        /// <summary>
        /// Scan creation date
        /// </summary>
        public string ScanCreationDate { get; internal set; }

        /// <summary>
        /// Cropped scan width
        /// </summary>
        public UInt32 ImageWidth { get; set; }

        /// <summary>
        /// Cropped scan height
        /// </summary>
        public UInt32 ImageLength { get; set; }

        /// <summary>
        /// Check for agilent scan. If Make or Software mentions "Agilent", Model is G2600XX or Software is "Scan Control" then it is Agilent scan.  
        /// </summary>
        public bool IsAgilentScan
        {
            get
            {
                if ((Make.Contains("Agilent") || Model.Contains("G2600") || Software.Contains("Agilent") || Software.Contains("Scan Control")))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #region Constructors
        /// <summary>
        /// Empty constructor
        /// </summary>
        public ScanImageHeader()
        {
            Channels = new ChannelProperties[2];
            CalibratedLaserValues = new double[2];
            CalibrationErrorStatus = new UInt32[2];

            ScanCreationDate = System.DateTime.Now.ToString("yyyy:MM:dd HH:mm:ss");
            CompressTiff = false;
            CreationGUID = Guid.NewGuid();
            OriginalGUID = CreationGUID;

            ScanRegion = new tRegion(0, 0, 0, 0);
            CropRegion = new tRegion(0, 0, 0, 0);

            Operator = "";
            HostComputer = "";
            Barcode = "";
            XDRScanID = "";
            SerialNumber = "";
            Make = "";
            Model = "";
            Status = "";
            Software = "";
            Description = "";

            NumberOfFiles = 1;
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Add a channel to the image
        /// </summary>
        /// <param name="ch">Structured channel property</param>
        public void AddChannel(ChannelProperties ch)
        {
            if (Channels[0] != null)
            {
                Channels[1] = ch;
                NumChannels = 2;
            }
            else
            {
                Channels[0] = ch;
                NumChannels = 1;
            }

        }
        /// <summary>
        /// A convenience function for computing the reduction factor
        /// </summary>
        /// <returns>The reduction factor</returns>
        public uint ReductionFactor()
        {
            if ((ResolutionX == 10) && (ScanTIFFType == TiffDict.TIFF_TYPE_W2))
            {
                return 2;
            }
            else
            {
                return 10 / ResolutionX;
            }
        }
        /// <summary>
        /// A convenience function returning the number of pages
        /// </summary>
        /// <param name="multipage">Multiple passes</param>
        /// <returns></returns>
        internal uint NumPages(bool multipage)
        {
            uint np = 1;

            if ((multipage && ((ResolutionX < 5) || (ResolutionY < 5))) || ScanTIFFType == TiffDict.TIFF_TYPE_W2)
            {
                np = 2;
            }
            return np;
        }
        #endregion
        #region Private Member Data
        private tRegion m_sRegion;
        private tRegion m_cRegion;

        #endregion
    }
    /// <summary>
    /// An object for dealing with tiff size struct (uint, uint)
    /// </summary>
    class SizeElement : TiffMultiElement
    {
        public SizeElement()
        {
            cx = 1;
            cy = 1;
        }
        public UInt32 cx { get; set; }
        public UInt32 cy { get; set; }
    }
    /// <summary>
    /// An attribute to differentiate scan and standard tags
    /// </summary>
    class TifAttr : System.Attribute
    {
        public UInt32 Num;
        public TifAttr() { }
    }
}
