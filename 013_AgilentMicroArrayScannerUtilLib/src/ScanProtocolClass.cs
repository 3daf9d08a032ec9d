/*
 * Holds one scan protocol: the user-facing scan and image settings, serialized as an XML
 * "Protocol" element, plus instrument-wide offsets and timing constants kept in static properties.
 * Choosing a ScanResPassInfo value is the trigger for most derived state: the OnPropertyChanged
 * override calls UpdateScanResPassParams, which fills the private pixel-size, pass and binning
 * fields and rebuilds m_Transform. The geometry, file-size and scan-time properties then read
 * those fields together with the ScanRegion sizes. Copy and Clone go through the public setters
 * and the nested objects' own Copy methods. A caller has to set ScanResPassInfo and ScanRegion
 * before reading any derived sizes or stage positions.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using System.Collections.Generic;
using System.Globalization;
using System.Text;


namespace Agilent.MicroArrayScanner.UtilLib
{
	/// <summary>
	/// Serializable protocol object whose XML root is "Protocol" in the scan-config namespace; it
	/// inherits change notification, Clone and Copy from Observable and is loaded from and written
	/// back to a Config through IConfigurable.
	/// </summary>
	[Serializable()]
	[XmlRoot("Protocol", Namespace="urn:Agilent-MicroArrayScanner-ScanConfig-Schema", IsNullable=false)]
	[XmlType(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class ScanProtocolClass : Observable, IConfigurable
	{
        /// <summary>
        /// The settings fields below are written by the public setters, by DEFAULT and by Copy, and
        /// are read directly by ToString and ToStringForValidation.
        /// </summary>
        protected string m_Name;
        protected bool m_AgilentDefined;
        protected bool m_IsLocked;
        protected string m_Remark;
        protected bool m_IsModified;
        protected string m_ScanRegionName;
        protected DyeChannelType m_DyeChannel;
        protected ScanResPassType m_ScanResPassInfo;
        protected int m_PMTScaleRed;
        protected int m_PMTScaleGreen;
        protected double m_XDRRatio;
        protected int m_LaserPowerSetPtScaleRed;
        protected int m_LaserPowerSetPtScaleGreen;
        protected TiffDynamicRangeType m_TiffDynamicRange;
        protected TransformType m_ImageTransform;
        protected BoolExtType m_CompressTiff;
        protected BoolExtType m_SplitImage;
        protected FileNamingPrefixClass m_FileNamingPrefix1;
        protected FileNamingPrefixClass m_FileNamingPrefix2;
        protected FileNamingPrefixClass m_FileNamingPrefix3;
        /// <summary>
        /// Plain stored value: it is copied and serialized but never computed or checked anywhere
        /// in this class.
        /// </summary>
        private string m_Checksum;
        /// <summary>
        /// m_ScanRes and m_ScanPass are derived from m_ScanResPassInfo by UpdateScanResPassParams
        /// and are not serialized.
        /// </summary>
        protected ScanResType m_ScanRes;
        protected ScanPassType m_ScanPass;
        /// <summary>
        /// The pass, pixel-size, velocity, binning and keep-lines fields below are filled only as
        /// side effects of GetScanResType and GetScanPassType, or by the PixelSizeX/PixelSizeY
        /// setters. They stay 0 until one of those runs.
        /// </summary>
        private int m_NumScanPasses;
        private double m_PixelSizeX;
        private double m_PixelSizeY;
        private double m_ScanVelocityRatio;
        private double m_ImagePixelSizeX;
        private double m_ImagePixelSizeY;
        private int m_LineBinning;
        private int m_PixelBinning;
        private ScanKeepLinesType m_KeepLines;
        /// <summary>
        /// Converts between package and stage coordinates for the current region. It is null until
        /// the ScanRegion setter or UpdateScanResPassParams builds it, so the stage-edge properties
        /// need one of those to have run first.
        /// </summary>
        private Transform m_Transform;
        /// <summary>
        /// Both collections are created by field initializers, not by DEFAULT, so the default
        /// constructor leaves them empty but non-null.
        /// </summary>
        protected List<OptionalParamClass> m_OptionalParams = new List<OptionalParamClass>();
        protected ScanRegionClass m_ScanRegion = new ScanRegionClass();

        /// <summary>
        /// Static instrument calibration values shared by every protocol instance. They are
        /// XmlIgnore, so they never travel inside a protocol file. The four offsets are read and
        /// written by Configure and UpdateConfigParams.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public static double GreenLaserOffsetX { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double GreenLaserOffsetY { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double GreenEvenOddOffset { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double RedEvenOddOffset { get; set; }

        /// <summary>
        /// The timing constants used by GetScanTime are also static and XmlIgnore. Nothing in this
        /// class assigns them, so they stay 0 until other code sets them.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public static int ScanSlotOverheadTime { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double FSTurnAroundTime { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double FSMaxVelocity { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double FSMaxVelocityForHiSensitivity { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public static double FSExtraScanLines { get; set; }

        /// <summary>
        /// Starts with the "&lt;Undefined&gt;" name, so IsUndefined is true until a real name is
        /// assigned.
        /// </summary>
        public ScanProtocolClass()
        {
            DEFAULT("<Undefined>");
        }

        /// <summary>
        /// Resets to defaults first, so any value Copy does not transfer keeps its default rather
        /// than being left unset.
        /// </summary>
        public ScanProtocolClass(ScanProtocolClass source)
        {
            DEFAULT("<Undefined>");
            Copy(source);
        }

        /// <summary>
        /// Set to true by the OnPropertyChanged override on any notification. Its own setter raises
        /// nothing, so clearing it does not re-mark the object.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        [XmlElement("Name")]
        [Browsable(false)]
        public string Name
        {
            get { return m_Name; }
            set { Set<string>(ref m_Name, value, "Name"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsUndefined
        {
            // Three names count as undefined: the constructors' placeholder, "<NONE>" and the
            // empty string. A null name does not match any of them and is not treated as
            // undefined.
            get { return m_Name == "<Undefined>" || m_Name == "<NONE>" || m_Name == string.Empty; }
        }

        [XmlElement("AgilentDefined")]
        [ReadOnly(true)]
        [DisplayName("Agilent Defined")]
        [Description("Agilent defined scan protocol.")]
        public bool AgilentDefined
        {
            get { return m_AgilentDefined; }
            set { m_AgilentDefined = value; }
        }

        [XmlElement("IsLocked")]
        [DisplayName("Locked")]
        [Description("Locked scan protocol (read only).")]
        public bool IsLocked
        {
            get { return m_IsLocked; }
            set { Set<bool>(ref m_IsLocked, value, "IsLocked"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsUnlocked
        {
            get { return !m_IsLocked; }
        }

        [XmlElement("Remark")]
        [Browsable(false)]
        public string Remark
        {
            get { return m_Remark; }
            set { Set<string>(ref m_Remark, value, "Remark"); }
        }

        [XmlElement("RegionName")]
        [Browsable(false)]
        public virtual string ScanRegionName
        {
            // The getter quietly resyncs the stored name to the current region's non-null Name
            // without raising a notification. The serialized RegionName element therefore reflects
            // the live region even though ScanRegion itself is XmlIgnore.
            get
            {
                if (m_ScanRegion != null && m_ScanRegion.Name != null && m_ScanRegionName != m_ScanRegion.Name)
                    m_ScanRegionName = m_ScanRegion.Name;
                return m_ScanRegionName;
            }
            set { Set<string>(ref m_ScanRegionName, value, "ScanRegionName"); }
        }

        /// <summary>
        /// The Category, DisplayName, Description and TypeConverter attributes on the following
        /// properties drive how they appear in a property grid. Browsable(false) hides a property
        /// there.
        /// </summary>
        [XmlElement("DyeChannel")]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 0)]
        [DisplayName("Dye Channel(s)")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [Description("Dye channels (Red, Green, Red+Green) to acquire.")]
        public DyeChannelType DyeChannel
        {
            get { return m_DyeChannel; }
            set { Set<DyeChannelType>(ref m_DyeChannel, value, "DyeChannel"); }
        }

        [XmlElement("Resolution")]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 1)]
        [DisplayName("Resolution")]
        [TypeConverter(typeof(ScanResPassTypeConverter))]
        [Description("Pixel size and averaging.")]
        public ScanResPassType ScanResPassInfo
        {
            get { return m_ScanResPassInfo; }
            // A change here reaches the OnPropertyChanged override as "ScanResPassInfo", which
            // runs UpdateScanResPassParams to refresh pixel sizes, passes, binning and the
            // transform.
            set { Set<ScanResPassType>(ref m_ScanResPassInfo, value, "ScanResPassInfo"); }
        }

        /// <summary>
        /// Both protected properties are computed by UpdateScanResPassParams. Their names trigger
        /// the derived size and time notifications in OnPropertyChanged.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        protected ScanResType ScanRes
        {
            get { return m_ScanRes; }
            set { Set<ScanResType>(ref m_ScanRes, value, "ScanRes"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        protected ScanPassType ScanPass
        {
            get { return m_ScanPass; }
            set { Set<ScanPassType>(ref m_ScanPass, value, "ScanPass"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsHiResScan
        {
            // True only for the 2 µm and 3 µm modes, in any pass variant.
            get { return IsHiResolutionType(m_ScanResPassInfo); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsHiSensitivityScan
        {
            get
            {
                // Only the four HiSensitivity modes select FSMaxVelocityForHiSensitivity in
                // GetScanTime.
                switch (ScanResPassInfo)
                {
                    case ScanResPassType.Res2umHiSensitivity:
                    case ScanResPassType.Res3umHiSensitivity:
                    case ScanResPassType.Res5umHiSensitivity:
                    case ScanResPassType.Res10umHiSensitivity:
                        return true;
                    default:
                        return false;
                }
            }
        }

        [XmlElement("PMTScaleRed")]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 3)]
        [DisplayName("Red PMT Sensitivity (%)")]
        [Description("Red PMT sensitivity.")]
        public int PMTScaleRed
        {
            get { return m_PMTScaleRed; }
            set { Set<int>(ref m_PMTScaleRed, value, "PMTScaleRed"); }
        }

        [XmlElement("PMTScaleGreen")]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 4)]
        [DisplayName("Green  PMT Sensitivity (%)")]
        [Description("Green PMT sensitivity.")]
        public int PMTScaleGreen
        {
            get { return m_PMTScaleGreen; }
            set { Set<int>(ref m_PMTScaleGreen, value, "PMTScaleGreen"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsXDRScan
        {
            // An XDR scan needs three things: a non-20-bit TIFF, a positive minimum low/high ratio
            // (so both PMT scales must be at least 10), and a positive XDRRatio. The default
            // XDRRatio of -1 keeps this false. For example, with red 30 and green 15 the minimum
            // ratio is 0.1, so XDRRatio 0.2 makes it true; with green 8 it is false whatever the
            // ratio.
            get
            {
                if (IsTiff20BitsScan)
                    return false;
                if (MinAllowedXDRLoPMTRatio <= 0d)
                    return false;
                return m_XDRRatio > 0d;
            }
        }

        [XmlElement("XDRRatio")]
        [Description("Ratio of PMT sensitivity between first and second scan of XDR pair.")]
        [Browsable(false)]
        public double XDRRatio
        {
            get { return m_XDRRatio; }
            set { Set<double>(ref m_XDRRatio, value, "XDRRatio"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double MinAllowedXDRLoPMTRatio
        {
            // Computed from the current high PMT scales rather than stored, so it changes whenever
            // either scale changes.
            get { return GetMinAllowedXDRLoPMTRatio(m_PMTScaleRed, m_PMTScaleGreen); }
        }

        [XmlElement("LaserPowerSetPtScaleRed")]
        [Browsable(false)]
        public int LaserPowerSetPtScaleRed
        {
            // The laser-power setters assign directly without Set or notification, so changing
            // them does not set IsModified.
            get { return m_LaserPowerSetPtScaleRed; }
            set { m_LaserPowerSetPtScaleRed = value; }
        }

        [XmlElement("LaserPowerSetPtScaleGreen")]
        [Browsable(false)]
        public int LaserPowerSetPtScaleGreen
        {
            get { return m_LaserPowerSetPtScaleGreen; }
            set { m_LaserPowerSetPtScaleGreen = value; }
        }

        [XmlElement("TiffDynamicRange")]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 0)]
        [DisplayName("Tiff Dynamic Range")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [Description("Standard TIFF (16 bit) or high dynamic range TIFF (20 bit).")]
        public TiffDynamicRangeType TiffDynamicRange
        {
            get { return m_TiffDynamicRange; }
            set { Set<TiffDynamicRangeType>(ref m_TiffDynamicRange, value, "TiffDynamicRange"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsTiff20BitsScan
        {
            // Only Tiff20bits counts. An Undefined range is treated as not 20-bit, which leaves
            // XDR possible.
            get { return m_TiffDynamicRange == TiffDynamicRangeType.Tiff20bits; }
        }

        [XmlElement("SplitImage")]
        [Category("Image Settings")]
        [ScanCfgData(SortRank = 2)]
        [DisplayName("Split")]
        [Description("Split Red+Green acquisition into separate TIFF files.")]
        public BoolExtType SplitImage
        {
            get { return m_SplitImage; }
            set { Set<BoolExtType>(ref m_SplitImage, value, "SplitImage"); }
        }

        [XmlElement("TransformImage")]
        [Category("Image Settings")]
        [ScanCfgData(SortRank = 1)]
        [DisplayName("Transform Image")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [Description("Output TIFF orientation.")]
        public TransformType ImageTransform
        {
            get { return m_ImageTransform; }
            set { Set<TransformType>(ref m_ImageTransform, value, "ImageTransform"); }
        }

        [XmlElement("CompressTiff")]
        [Category("Image Settings")]
        [ScanCfgData(SortRank = 3)]
        [DisplayName("Compress")]
        [Description("Compress the TIFF file.")]
        public BoolExtType CompressTiff
        {
            get { return m_CompressTiff; }
            set { Set<BoolExtType>(ref m_CompressTiff, value, "CompressTiff"); }
        }

        [XmlElement("FileNamingPrefix1")]
        [Category("File Naming")]
        [ScanCfgData(SortRank = 0)]
        [DisplayName("Field 1")]
        [Description("First field of TIFF file name.")]
        public virtual FileNamingPrefixClass FileNamingPrefix1
        {
            // The prefix setters replace the object and notify directly. DEFAULT guarantees
            // non-null prefixes, which FileNamingInfo and Copy dereference.
            get { return m_FileNamingPrefix1; }
            set
            {
                m_FileNamingPrefix1 = value;
                OnPropertyChanged("FileNamingPrefix1");
            }
        }

        [XmlElement("FileNamingPrefix2")]
        [Category("File Naming")]
        [ScanCfgData(SortRank = 1)]
        [TypeConverter(typeof(FileNamingPrefixTypeConverter))]
        [DisplayName("Field 2")]
        [Description("Second field of TIFF file name.")]
        public virtual FileNamingPrefixClass FileNamingPrefix2
        {
            get { return m_FileNamingPrefix2; }
            set
            {
                m_FileNamingPrefix2 = value;
                OnPropertyChanged("FileNamingPrefix2");
            }
        }

        [XmlElement("FileNamingPrefix3")]
        [Category("File Naming")]
        [ScanCfgData(SortRank = 2)]
        [TypeConverter(typeof(FileNamingPrefixTypeConverter))]
        [DisplayName("Field 3")]
        [Description("Third field of TIFF file name.")]
        public virtual FileNamingPrefixClass FileNamingPrefix3
        {
            get { return m_FileNamingPrefix3; }
            set
            {
                m_FileNamingPrefix3 = value;
                OnPropertyChanged("FileNamingPrefix3");
            }
        }

        [XmlElement("Checksum")]
        [Browsable(false)]
        public string Checksum
        {
            get { return m_Checksum; }
            set { m_Checksum = value; }
        }

        [XmlArrayItem("Param", IsNullable = false)]
        [Browsable(false)]
        public List<OptionalParamClass> OptionalParams
        {
            // The setter replaces the whole list. GetOptionalParam, HasOptionalParam and Copy
            // assume it is non-null.
            get { return m_OptionalParams; }
            set { m_OptionalParams = value; }
        }

        [XmlIgnore]
        [Category("Scan Settings")]
        [ScanCfgData(SortRank = 2)]
        [DisplayName("Scan Region")]
        [Description("Region to scan.  New regions can be created using the Scan Region Editor Tool.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public virtual ScanRegionClass ScanRegion
        {
            get { return m_ScanRegion; }
            // Rebuilds the transform from the new region before notifying, so listeners reading
            // stage positions see the new region. The name is synced last. A null value is not
            // accepted: the Name read throws if nothing earlier does.
            set
            {
                m_ScanRegion = value;
                m_Transform = new Transform(m_ScanRegion);
                OnPropertyChanged("ScanRegion");
                ScanRegionName = m_ScanRegion.Name;
            }
        }

        [XmlIgnore]
        public string ImageFileSizeInfo
        {
            // Formats the byte estimate from ImageFileSize using GB, MB or KB units.
            get { return Utils.GetFormatedFileSizeInfo(ImageFileSize, "GB", "MB", "KB"); }
        }

        [XmlIgnore]
        public string ScanTimeInfo
        {
            // Uses the full scan time including slot overhead (scanningOnly false).
            get { return Utils.GetFormatedTimeInfo(GetScanTime(false), "hr", "min"); }
        }

        [XmlIgnore]
        public string FileNamingInfo
        {
            get
            {
                // Each field shows the customized text if one is set, otherwise a placeholder for
                // its prefix type. Undefined types give an empty string, and empty fields are
                // skipped together with their underscore. Example: field 1 customized "Exp1",
                // field 2 SlideID, field 3 Undefined, with XDR active gives
                // "Exp1_<SlideID>_Sxxx_Hi(Lo).tif".
                string field1 = FileNamingPrefix1.IsCustomized
                    ? FileNamingPrefix1.Customized
                    : GetNamingPrefixTypeShortString(FileNamingPrefix1.PrefixType);
                string field2 = FileNamingPrefix2.IsCustomized
                    ? FileNamingPrefix2.Customized
                    : GetNamingPrefixTypeShortString(FileNamingPrefix2.PrefixType);
                string field3 = FileNamingPrefix3.IsCustomized
                    ? FileNamingPrefix3.Customized
                    : GetNamingPrefixTypeShortString(FileNamingPrefix3.PrefixType);

                string suffix = "Sxxx";
                if (IsXDRScan)
                    suffix += "_Hi(Lo)";

                string fileName = string.Empty;
                if (field1 != string.Empty)
                    fileName += field1 + "_";
                if (field2 != string.Empty)
                    fileName += field2 + "_";
                if (field3 != string.Empty)
                    fileName += field3 + "_";
                fileName += suffix + ".tif";
                return fileName;
            }
        }

        /// <summary>
        /// Only the value 1 is tested. The default 0 and every other value select the opposite
        /// direction in IncrementDistance and LowScanRegionEdgeX.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public short IncrementDirection { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public DyeChannelType ChannelsToScan
        {
            get { return m_DyeChannel; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int NumDataLines
        {
            // Double and unidirectional modes set two passes, so they double the data lines
            // compared with NumScanLines.
            get { return NumScanLines * NumScanPasses; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int LineBinning
        {
            get { return m_LineBinning; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int PixelBinning
        {
            get { return m_PixelBinning; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public ScanKeepLinesType KeepLines
        {
            get { return m_KeepLines; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int ScanResolution
        {
            get
            {
                // Whole-micron resolution of the selected mode. Undefined or any unlisted mode
                // falls through to 1.
                switch (ScanResPassInfo)
                {
                    case ScanResPassType.Res2umSingle:
                    case ScanResPassType.Res2umHiSensitivity:
                    case ScanResPassType.Res2umDouble:
                    case ScanResPassType.Res2umUnidirectional:
                        return 2;
                    case ScanResPassType.Res3umSingle:
                    case ScanResPassType.Res3umHiSensitivity:
                    case ScanResPassType.Res3umDouble:
                    case ScanResPassType.Res3umUnidirectional:
                        return 3;
                    case ScanResPassType.Res5umSingle:
                    case ScanResPassType.Res5umHiSensitivity:
                    case ScanResPassType.Res5umDouble:
                    case ScanResPassType.Res5umUnidirectional:
                        return 5;
                    case ScanResPassType.Res10um:
                    case ScanResPassType.Res10umHiSensitivity:
                        return 10;
                    default:
                        return 1;
                }
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        [Category("Scan Image File Info")]
        [DisplayName("Image Width (Pixels)")]
        [Description("Number of columns in scan image.")]
        public int NumImageLines
        {
            // Region width in image pixels, forced to an even count by halving, rounding and
            // doubling. Math.Round rounds halves to even: a width of 4023 pixels gives 2011.5,
            // which rounds to 2012, so the result is 4024. This requires m_ImagePixelSizeX to be
            // set first, since it is 0 by default.
            get { return (int)(Math.Round(ScanRegion.SizeX / m_ImagePixelSizeX / 2d) * 2d); }
        }

        [XmlIgnore]
        [Browsable(false)]
        [Category("Scan Image File Info")]
        [DisplayName("Image Height (Pixels)")]
        [Description("Number of rows in scan image.")]
        public int NumImagePixels
        {
            // Same even-count rounding as NumImageLines, applied to SizeY and the Y image pixel
            // size.
            get { return (int)(Math.Round(ScanRegion.SizeY / m_ImagePixelSizeY / 2d) * 2d); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int NumPixelsY
        {
            // Converts image rows back to scan pixels using the ratio of image to scan pixel size,
            // then adds the green laser Y offset measured in pixels. The int cast truncates the
            // sum. GetScanTime uses this as the length of one scan line.
            get { return (int)(Math.Round(NumImagePixels * m_ImagePixelSizeY / m_PixelSizeY / 2d * 2d) + Math.Abs(GreenLaserOffsetY) / m_PixelSizeX); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int NumScanLines
        {
            // Image columns are scaled to scan lines and rounded to an even count, then the green
            // laser X offset in pixels is added before truncation. In the 10 µm mode the image
            // pixel (1e-05) is twice the scan pixel (5e-06), so 2000 image lines become 4000 scan
            // lines.
            get { return (int)(Math.Round(NumImageLines * m_ImagePixelSizeX / m_PixelSizeX / 2d) * 2d + Math.Abs(GreenLaserOffsetX) / m_PixelSizeX); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int NumScanPasses
        {
            get { return m_NumScanPasses; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double PixelSizeY
        {
            get { return m_PixelSizeY; }
            // Setting either axis directly makes the image pixel equal to the scan pixel on that
            // axis, overriding the different image size chosen for the 10 µm mode.
            set
            {
                m_PixelSizeY = value;
                m_ImagePixelSizeY = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double PixelSizeX
        {
            get { return m_PixelSizeX; }
            set
            {
                m_PixelSizeX = value;
                m_ImagePixelSizeX = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double LowScanRegionEdgeY
        {
            // Maps the region's top edge from package to stage coordinates, which needs
            // m_Transform to be built.
            get { return m_Transform.FSPackageToStage(ScanRegion.TopLeftY); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double IncrementDistance
        {
            // Signed per-line step: +PixelSizeX when IncrementDirection is 1, otherwise
            // -PixelSizeX.
            get { return IncrementDirection == 1 ? m_PixelSizeX : -m_PixelSizeX; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double ScanVelocityRatio
        {
            get { return m_ScanVelocityRatio; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double LowScanRegionEdgeX
        {
            get
            {
                // Direction 1 starts from the region's 0 edge; any other direction starts from its
                // SizeX edge.
                if (IncrementDirection == 1)
                    return m_Transform.SSScanRegionToStage(0d);
                return m_Transform.SSScanRegionToStage(ScanRegion.SizeX);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double PackageAutofocusableRegionTop
        {
            // Both autofocus bounds come from the region's chip package, mapped to stage
            // coordinates through the current transform.
            get { return m_Transform.FSPackageToStage(ScanRegion.ChipPackage.AutofocusableRegionTop); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double PackageAutofocusableRegionBottom
        {
            get { return m_Transform.FSPackageToStage(ScanRegion.ChipPackage.AutofocusableRegionBottom); }
        }

        [XmlIgnore]
        public long ImageFileSize
        {
            get
            {
                // Estimate in bytes built up step by step. Example: 1000 x 2000 pixels at 16 bits
                // gives 4,000,000; Red+Green doubles it to 8,000,000; one header brings it to
                // 8,004,096; compression gives 6,003,072; XDR doubles that to 12,006,144.
                int headerSize = 4096;
                int numPixels = NumImagePixels * NumImageLines;
                // Only Tiff16bits uses 2 bytes per pixel. The 20-bit and Undefined ranges both use
                // 2.5.
                double bytesPerPixel = TiffDynamicRange == TiffDynamicRangeType.Tiff16bits ? 2d : 2.5;
                double fileSize = numPixels * bytesPerPixel;
                if (DyeChannel == DyeChannelType.RedGreen)
                    fileSize *= 2d;
                // A split image gets two headers, one per file. Compression is applied after this,
                // so it scales the header bytes too.
                fileSize += SplitImage == BoolExtType.True ? headerSize * 2 : headerSize;
                if (CompressTiff == BoolExtType.True)
                    fileSize = Math.Round(fileSize * 0.75);
                if (IsXDRScan)
                    fileSize *= 2d;
                return (long)Math.Ceiling(fileSize);
            }
        }

        public static double GetMinAllowedXDRLoPMTRatio(int redHiPMTScale, int greenHiPMTScale)
        {
            // The smaller of the two scales decides: 20 or more gives 0.05, 10 to 19 gives 0.1,
            // and below 10 gives 0, which IsXDRScan treats as XDR not allowed.
            int minScale = Math.Min(redHiPMTScale, greenHiPMTScale);
            if (minScale >= 20)
                return 0.05;
            if (minScale < 10)
                return 0d;
            return 0.1;
        }

        public static bool IsHiResolutionType(ScanResPassType type)
        {
            switch (type)
            {
                case ScanResPassType.Res2umSingle:
                case ScanResPassType.Res2umDouble:
                case ScanResPassType.Res2umHiSensitivity:
                case ScanResPassType.Res2umUnidirectional:
                case ScanResPassType.Res3umSingle:
                case ScanResPassType.Res3umDouble:
                case ScanResPassType.Res3umHiSensitivity:
                case ScanResPassType.Res3umUnidirectional:
                    return true;
                default:
                    return false;
            }
        }

        public OptionalParamClass GetOptionalParam(string name)
        {
            // Returns the first parameter with an exact, case-sensitive name match, or null when
            // none matches.
            return OptionalParams.Find(param => param.Name == name);
        }

        public bool HasOptionalParam(string name)
        {
            return OptionalParams.Exists(param => param.Name == name);
        }

        public static string GetNamingPrefixTypeShortString(NamingPrefixType type)
        {
            // Placeholder text used in the FileNamingInfo preview. Undefined and any other type
            // give an empty string, which drops that field from the name.
            switch (type)
            {
                case NamingPrefixType.InstrSN:
                    return "<InstrSN>";
                case NamingPrefixType.SlideID:
                    return "<SlideID>";
                case NamingPrefixType.SlotNumber:
                    return "<SlotNum>";
                case NamingPrefixType.ScanDateTime:
                    return "<TimeStamp>";
                default:
                    return string.Empty;
            }
        }

        public void Configure(Config cfg)
        {
            // Loads the four static offsets by numeric config key. Since they are static, this
            // changes the offsets for every protocol instance. The timing statics are not read
            // here.
            GreenLaserOffsetX = cfg.GetDouble(33688900);
            GreenLaserOffsetY = cfg.GetDouble(33623364);
            RedEvenOddOffset = cfg.GetDouble(33623366);
            GreenEvenOddOffset = cfg.GetDouble(33623365);
        }

        public void UpdateConfigParams(Config cfg)
        {
            // Writes the same four offsets back under the same keys that Configure reads, so a
            // Configure/UpdateConfigParams round trip keeps each value paired with its key.
            cfg.SetDouble(33688900, GreenLaserOffsetX);
            cfg.SetDouble(33623364, GreenLaserOffsetY);
            cfg.SetDouble(33623366, RedEvenOddOffset);
            cfg.SetDouble(33623365, GreenEvenOddOffset);
        }

        public override object Clone()
        {
            // Built with the default constructor and then filled by Copy, so the clone gets its
            // own prefix, region and parameter objects rather than sharing them with the source.
            ScanProtocolClass clone = new ScanProtocolClass();
            clone.Copy(this);
            return clone;
        }

        public override void Copy(object source)
        {
            // A null source is ignored. Any object that is not a ScanProtocolClass makes the cast
            // throw InvalidCastException.
            if (source == null)
                return;

            ScanProtocolClass other = (ScanProtocolClass)source;
            Name = other.Name;
            AgilentDefined = other.AgilentDefined;
            IsLocked = other.IsLocked;
            Remark = other.Remark;
            DyeChannel = other.DyeChannel;
            // Assigned through its setter so the "ScanResPassInfo" notification, if raised,
            // recomputes pixel sizes and passes. Those derived fields are never copied directly.
            ScanResPassInfo = other.ScanResPassInfo;
            PMTScaleRed = other.PMTScaleRed;
            PMTScaleGreen = other.PMTScaleGreen;
            XDRRatio = other.XDRRatio;
            LaserPowerSetPtScaleRed = other.LaserPowerSetPtScaleRed;
            LaserPowerSetPtScaleGreen = other.LaserPowerSetPtScaleGreen;
            TiffDynamicRange = other.TiffDynamicRange;
            SplitImage = other.SplitImage;
            ImageTransform = other.ImageTransform;
            CompressTiff = other.CompressTiff;
            Checksum = other.Checksum;
            // Nested objects are copied into this instance's existing objects rather than
            // replaced. That is why the notifications for them are raised explicitly at the end.
            FileNamingPrefix1.Copy(other.FileNamingPrefix1);
            FileNamingPrefix2.Copy(other.FileNamingPrefix2);
            FileNamingPrefix3.Copy(other.FileNamingPrefix3);
            ScanRegion.Copy(other.ScanRegion);
            ScanRegionName = ScanRegion.Name;

            // Each parameter is cloned, so later edits to either protocol's list entries do not
            // affect the other.
            OptionalParams.Clear();
            foreach (OptionalParamClass param in other.OptionalParams)
                OptionalParams.Add(param.Clone());

            OnPropertyChanged("FileNamingPrefix1");
            OnPropertyChanged("FileNamingPrefix2");
            OnPropertyChanged("FileNamingPrefix3");
            OnPropertyChanged("ScanRegion");
            OnPropertyChanged("OptionalParams");
        }

        public override string ToString()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            // Human-readable summary that always uses the invariant culture, so numbers format the
            // same on every machine.
            sb.AppendFormat(ci, "Name:              {0}\r\n", m_Name);
            sb.AppendFormat(ci, "Description:       {0}\r\n", m_Remark);
            sb.AppendFormat(ci, "Agilent Protocol:  {0}\r\n", m_AgilentDefined);
            sb.AppendFormat(ci, "Locked:            {0}\r\n", m_IsLocked);
            sb.AppendFormat(ci, "Channel(s):        {0}\r\n", m_DyeChannel.ToString());
            sb.AppendFormat(ci, "Resolution:        {0}\r\n", m_ScanResPassInfo.ToString());
            sb.AppendFormat(ci, "Red Sensitivity:   {0} %\r\n", m_PMTScaleRed);
            sb.AppendFormat(ci, "Green Sensitivity: {0} %\r\n", m_PMTScaleGreen);
            sb.AppendFormat(ci, "XDR Ratio:         {0:0.00}\r\n", m_XDRRatio);
            sb.AppendFormat(ci, "Dynamic Range:     {0} \r\n", m_TiffDynamicRange.ToString());
            sb.AppendFormat(ci, "Image Transform:   {0} \r\n", m_ImageTransform.ToString());
            sb.AppendFormat(ci, "Compress:          {0} \r\n", m_CompressTiff);
            sb.AppendFormat(ci, "Split:             {0} \r\n", m_SplitImage);
            sb.AppendFormat(ci, "Scan Region:\r\n");
            // Indents the region's multi-line text by four spaces per line. TrimEnd removes the
            // trailing indent left after its final line break.
            sb.Append("    " + m_ScanRegion.ToString().Replace("\r\n", "\r\n    ").TrimEnd() + "\r\n");
            sb.AppendFormat("Chip Package:\r\n");
            sb.Append("    " + m_ScanRegion.ChipPackage.ToString().Replace("\r\n", "\r\n    ").TrimEnd() + "\r\n");
            return sb.ToString().Trim();
        }

        public string ToStringForValidation()
        {
            // Same layout as ToString, but it also includes both laser-power set points, which
            // ToString leaves out.
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(ci, "Name:              {0}\r\n", m_Name);
            sb.AppendFormat(ci, "Description:       {0}\r\n", m_Remark);
            sb.AppendFormat(ci, "Agilent Protocol:  {0}\r\n", m_AgilentDefined);
            sb.AppendFormat(ci, "Locked:            {0}\r\n", m_IsLocked);
            sb.AppendFormat(ci, "Channel(s):        {0}\r\n", m_DyeChannel.ToString());
            sb.AppendFormat(ci, "Resolution:        {0}\r\n", m_ScanResPassInfo.ToString());
            sb.AppendFormat(ci, "Red Sensitivity:   {0} %\r\n", m_PMTScaleRed);
            sb.AppendFormat(ci, "Green Sensitivity: {0} %\r\n", m_PMTScaleGreen);
            sb.AppendFormat(ci, "XDR Ratio:         {0:0.00}\r\n", m_XDRRatio);
            sb.AppendFormat(ci, "Red Laser Power:   {0} %\r\n", m_LaserPowerSetPtScaleRed);
            sb.AppendFormat(ci, "Green Laser Power: {0} %\r\n", m_LaserPowerSetPtScaleGreen);
            sb.AppendFormat(ci, "Dynamic Range:     {0} \r\n", m_TiffDynamicRange.ToString());
            sb.AppendFormat(ci, "Image Transform:   {0} \r\n", m_ImageTransform.ToString());
            sb.AppendFormat(ci, "Compress:          {0} \r\n", m_CompressTiff);
            sb.AppendFormat(ci, "Split:             {0} \r\n", m_SplitImage);
            sb.AppendFormat(ci, "Scan Region:\r\n");
            sb.Append("    " + m_ScanRegion.ToString().Replace("\r\n", "\r\n    ").TrimEnd() + "\r\n");
            sb.AppendFormat("Chip Package:\r\n");
            sb.Append("    " + m_ScanRegion.ChipPackage.ToString().Replace("\r\n", "\r\n    ").TrimEnd() + "\r\n");
            return sb.ToString().Trim();
        }

        public static string OffsetToString()
        {
            // Produces "name,value" lines for the four static offsets. The values are formatted
            // with the current culture's plain ToString.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GreenLaserOffsetX," + GreenLaserOffsetX.ToString());
            sb.AppendLine("GreenLaserOffsetY," + GreenLaserOffsetY.ToString());
            sb.AppendLine("GreenEvenOddOffset," + GreenEvenOddOffset.ToString());
            sb.AppendLine("RedEvenOddOffset," + RedEvenOddOffset.ToString());
            return sb.ToString().Trim();
        }

        public int GetScanTime(bool scanningOnly)
        {
            // Per line, time is the travel length (NumPixelsY times PixelSizeY) divided by the
            // maximum velocity, plus the turnaround. That is multiplied by (lines + extra lines)
            // times passes, doubled for XDR, and the slot overhead is added unless scanningOnly is
            // set. Example: 10000 x 5e-06 / 0.5 = 0.1, plus 0.05 turnaround gives 0.15; x (4000 +
            // 10) x 1 = 601.5; XDR gives 1203; overhead 60 gives 1263.
            double maxVelocity = IsHiSensitivityScan ? FSMaxVelocityForHiSensitivity : FSMaxVelocity;
            double time = NumPixelsY * PixelSizeY / maxVelocity;
            time += FSTurnAroundTime;
            time *= (NumScanLines + FSExtraScanLines) * NumScanPasses;
            if (IsXDRScan)
                time *= 2d;
            if (!scanningOnly)
                time += ScanSlotOverheadTime;
            // The cast truncates any fractional part.
            return (int)time;
        }

        /// <summary>
        /// Resets only the serialized settings and the prefixes. It does not touch the region, the
        /// optional parameters, the pixel or pass fields, or the transform. The XDR ratio of -1
        /// keeps IsXDRScan false until a positive ratio is set.
        /// </summary>
        protected void DEFAULT(string name)
        {
            m_Name = name;
            m_AgilentDefined = false;
            m_IsLocked = false;
            m_Remark = "";
            m_DyeChannel = DyeChannelType.Undefined;
            m_ScanResPassInfo = ScanResPassType.Undefined;
            m_PMTScaleRed = 0;
            m_PMTScaleGreen = 0;
            m_XDRRatio = -1d;
            m_LaserPowerSetPtScaleRed = 100;
            m_LaserPowerSetPtScaleGreen = 100;
            m_TiffDynamicRange = TiffDynamicRangeType.Undefined;
            m_SplitImage = BoolExtType.Undefined;
            m_ImageTransform = TransformType.Undefined;
            m_CompressTiff = BoolExtType.Undefined;
            m_FileNamingPrefix1 = new FileNamingPrefixClass(NamingPrefixType.Undefined, "");
            m_FileNamingPrefix2 = new FileNamingPrefixClass(NamingPrefixType.Undefined, "");
            m_FileNamingPrefix3 = new FileNamingPrefixClass(NamingPrefixType.Undefined, "");
            m_IsModified = false;
        }

        /// <summary>
        /// Public entry point so outside code can raise a notification, with the same IsModified
        /// and cascade effects as an internal change.
        /// </summary>
        public void OnPropertyChangedNotify(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Every notification, including those raised during Copy, marks the protocol as
            // modified.
            IsModified = true;
            base.OnPropertyChanged(propertyName);

            // Dependent names are raised through base, so they reach listeners without re-entering
            // this override or marking anything again.
            if (propertyName == "IsLocked")
                base.OnPropertyChanged("IsUnlocked");

            // A region change can affect the displayed region fields, the lock state and all the
            // derived size and time values, so all of those are refreshed.
            if (propertyName == "ScanRegion")
            {
                base.OnPropertyChanged("ScanRegionName");
                base.OnPropertyChanged("SizeX");
                base.OnPropertyChanged("SizeY");
                base.OnPropertyChanged("TopleftY");
                base.OnPropertyChanged("TopleftY");
                base.OnPropertyChanged("SizeX_mm");
                base.OnPropertyChanged("Size_mm");
                base.OnPropertyChanged("TopLeftX_mm");
                base.OnPropertyChanged("TopLeft_mm");
                base.OnPropertyChanged("IsLocked");
                base.OnPropertyChanged("NumScanLines");
                base.OnPropertyChanged("NumImageLines");
                base.OnPropertyChanged("NumImagePixels");
                base.OnPropertyChanged("ImageFileSize");
                base.OnPropertyChanged("ScanTimeInfo");
            }

            // The only place the derived pixel, pass and transform state is recomputed after
            // construction.
            if (propertyName == "ScanResPassInfo")
                UpdateScanResPassParams();

            // Image size and scan time depend on these values through the pixel sizes, pass count,
            // TIFF depth and IsXDRScan.
            if (propertyName == "ScanRes" || propertyName == "ScanPass" || propertyName == "TiffDynamicRange" || propertyName == "XDRRatio")
            {
                base.OnPropertyChanged("NumImagePixels");
                base.OnPropertyChanged("NumScanLines");
                base.OnPropertyChanged("NumImageLines");
                base.OnPropertyChanged("ImageFileSize");
                base.OnPropertyChanged("ScanTimeInfo");
            }

            // Refreshes the prefix sub-properties shown for whichever naming field changed.
            if (propertyName == "FileNamingPrefix1" || propertyName == "FileNamingPrefix2" || propertyName == "FileNamingPrefix3")
            {
                base.OnPropertyChanged("PrefixType");
                base.OnPropertyChanged("Customize");
                base.OnPropertyChanged("IsCustomized");
            }
        }

        private void SetPixelSizes(double scanPixelSize, double imagePixelSize, double velocityRatio)
        {
            // One pixel size applies to both scan axes and one to both image axes, so pixels are
            // always square in each.
            m_PixelSizeX = scanPixelSize;
            m_PixelSizeY = scanPixelSize;
            m_ImagePixelSizeX = imagePixelSize;
            m_ImagePixelSizeY = imagePixelSize;
            m_ScanVelocityRatio = velocityRatio;
        }

        protected ScanResType GetScanResType(ScanResPassType scanResPassInfo)
        {
            switch (scanResPassInfo)
            {
                case ScanResPassType.Res2umSingle:
                case ScanResPassType.Res2umHiSensitivity:
                case ScanResPassType.Res2umDouble:
                case ScanResPassType.Res2umUnidirectional:
                    // Each case sets the pixel sizes as a side effect before returning the
                    // resolution type.
                    SetPixelSizes(2e-06, 2e-06, 2d);
                    return ScanResType.Res2Micron;
                case ScanResPassType.Res3umSingle:
                case ScanResPassType.Res3umHiSensitivity:
                case ScanResPassType.Res3umDouble:
                case ScanResPassType.Res3umUnidirectional:
                    SetPixelSizes(3e-06, 3e-06, 5d);
                    return ScanResType.Res3Micron;
                case ScanResPassType.Res5umSingle:
                case ScanResPassType.Res5umHiSensitivity:
                case ScanResPassType.Res5umDouble:
                case ScanResPassType.Res5umUnidirectional:
                    SetPixelSizes(5e-06, 5e-06, 5d);
                    return ScanResType.Res5Micron;
                case ScanResPassType.Res10um:
                case ScanResPassType.Res10umHiSensitivity:
                    // The 10 µm modes scan at 5 µm but produce a 10 µm image pixel and report
                    // Res5Micron. GetScanPassType pairs this with 2 x 2 binning.
                    SetPixelSizes(5e-06, 1e-05, 5d);
                    return ScanResType.Res5Micron;
                // Undefined or unlisted modes leave the existing pixel sizes unchanged and report
                // Res5Micron.
                default:
                    return ScanResType.Res5Micron;
            }
        }

        private void SetPassParams(int numScanPasses, int pixelBinning, int lineBinning, ScanKeepLinesType keepLines)
        {
            m_NumScanPasses = numScanPasses;
            m_PixelBinning = pixelBinning;
            m_LineBinning = lineBinning;
            m_KeepLines = keepLines;
        }

        protected ScanPassType GetScanPassType(ScanResPassType scanResPassInfo)
        {
            switch (scanResPassInfo)
            {
                case ScanResPassType.Res2umSingle:
                case ScanResPassType.Res2umHiSensitivity:
                case ScanResPassType.Res3umSingle:
                case ScanResPassType.Res3umHiSensitivity:
                case ScanResPassType.Res5umSingle:
                case ScanResPassType.Res5umHiSensitivity:
                    // Single-pass modes keep every line with no binning.
                    SetPassParams(1, 1, 1, ScanKeepLinesType.All);
                    return ScanPassType.Single;
                case ScanResPassType.Res2umDouble:
                case ScanResPassType.Res3umDouble:
                case ScanResPassType.Res5umDouble:
                    // Double modes take two passes and bin lines by 2, keeping all lines.
                    // Unidirectional modes also take two passes but keep only forward lines,
                    // without line binning.
                    SetPassParams(2, 1, 2, ScanKeepLinesType.All);
                    return ScanPassType.Double;
                case ScanResPassType.Res2umUnidirectional:
                case ScanResPassType.Res3umUnidirectional:
                case ScanResPassType.Res5umUnidirectional:
                    SetPassParams(2, 1, 1, ScanKeepLinesType.Forward);
                    return ScanPassType.Double;
                case ScanResPassType.Res10um:
                case ScanResPassType.Res10umHiSensitivity:
                    SetPassParams(1, 2, 2, ScanKeepLinesType.All);
                    return ScanPassType.Single;
                // Undefined or unlisted modes leave the existing pass and binning fields
                // unchanged.
                default:
                    return ScanPassType.Single;
            }
        }

        protected void UpdateScanResPassParams()
        {
            // The getters run first and set the pixel and pass fields as side effects. Any size
            // notifications raised by the ScanRes and ScanPass setters therefore already see the
            // new values. The transform is rebuilt last, from the current region.
            ScanRes = GetScanResType(ScanResPassInfo);
            ScanPass = GetScanPassType(ScanResPassInfo);
            m_Transform = new Transform(ScanRegion);
        }
    }
}
