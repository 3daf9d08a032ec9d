using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using Agilent.MicroArrayScanner.SystemLib;
using System.ComponentModel;


/// <summary>
/// This file defines data and methods for the Scan Protocol and provides an interface 
/// to edit details of Scan Protocols. 
/// 
/// A Scan Protocol has the following properties: 
/// Settings include Dye Channel,
///   Scan Region to use
///   Scan Resolution, Scan Passes
///   HiPMT scale(deprecated)
///   
/// Protocol flags include
///   Locked - whether the protocol can be modified
///   PassFiltering - whether a 5 micron filter is used 
///   Category - 
///   
/// The scanner Config Data Editor uses a slightly different method to enforce required string entries. I am 
/// unsure why a different method is used, but if a change is made to the property pages, don't forget to 
/// modify the Config Editor correspondingly. 
/// </summary>


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Editable view of a scan protocol. It keeps a snapshot in m_DefaultValueCopy, and the
    /// ResetX/ShouldSerializeX pairs compare against that snapshot so that only changed values are
    /// written out.
    /// </summary>
    public class ScanProtocolUIClass : ScanProtocolClass
    {
        /// <summary>
        /// Snapshot of the values as they stood at construction or at the last
        /// ResetDefaultValueCopy. It is never null after construction.
        /// </summary>
        private ScanProtocolClass m_DefaultValueCopy;
        [Browsable(false)]
        public ScanProtocolClass DefaultValueCopy { get { return m_DefaultValueCopy; } }
        /// <summary>
        /// Protocols that are AgilentDefined or locked can never be removed, whatever their other
        /// settings.
        /// </summary>
        [Browsable(false)]
        public bool CanRemoved { get { return !AgilentDefined && !IsLocked; } }

        // For UI interface, since we wants the Scan Region to be editted has to be a Scan Region in the Global Catalogue, 
        // we change both m_ScanRegion and m_ScanRegionName to sync them, but we made it hide to the UI.
        [Browsable(false)]
        public override string ScanRegionName 
        {
            get
            {
                return m_ScanRegionName;
            }
            set
            {
                // Only the name changes here; the region object is left alone. UpdateScanRegion
                // changes both.
                Set(ref m_ScanRegionName, value, "ScanRegionName");
            }
        }

        public override ScanRegionClass ScanRegion
        {
            get
            {
                return m_ScanRegion;
            }
            set
            {
                // The value is copied into the existing region instance rather than replacing the
                // reference, so anything holding m_ScanRegion sees the new contents. The name is
                // kept in step with the copied region.
                if (!m_ScanRegion.Equals(value))
                {
                    m_ScanRegion.Copy(value);
                    m_ScanRegionName = m_ScanRegion.Name;
                }
                // The notification is raised even when the value was equal. Because "ScanRegion"
                // is in the watched list, the size and time estimates are refreshed as well.
                OnPropertyChanged("ScanRegion");
            }
        }

        public override FileNamingPrefixClass FileNamingPrefix1
        {
            get
            {
                return m_FileNamingPrefix1;
            }
            set
            {
                // As with ScanRegion, the existing prefix object is updated in place rather than
                // replaced.
                if (!m_FileNamingPrefix1.Equals(value))
                {
                    m_FileNamingPrefix1.Copy(value);
                }
                OnPropertyChanged("FileNamingPrefix1");
            }
        }

        public override FileNamingPrefixClass FileNamingPrefix2
        {
            get
            {
                return m_FileNamingPrefix2;
            }
            set
            {
                if (!m_FileNamingPrefix2.Equals(value))
                {
                    m_FileNamingPrefix2.Copy(value);
                }
                OnPropertyChanged("FileNamingPrefix2");
            }
        }

        public override FileNamingPrefixClass FileNamingPrefix3
        {
            get
            {
                return m_FileNamingPrefix3;
            }
            set
            {
                if (!m_FileNamingPrefix3.Equals(value))
                {
                    m_FileNamingPrefix3.Copy(value);
                }
                OnPropertyChanged("FileNamingPrefix3");
            }
        }

        /// <summary>
        /// This property is NOT serialized out or in!  Its use is to allow serializing in XAML and is primarily intended
        /// for XML editor property grid.
        /// Its being set within Inspector while editing BUT it IS NOT in the GET within the Inspector.
        /// </summary>
        [Category("Scan Settings")]
        [DisplayName("XDR Ratio")]
        [ScanCfgData(SortRank = 5)]
        [Description("Ratio of PMT sensitivity between first and second scan of XDR pair.")]
        public string XDRRatioAsString
        {
            get
            {
                return XDRRatioToString(m_XDRRatio);
            }

            set
            {
                // A null value leaves the ratio unchanged and raises no notification.
                if (value == null) return;
                // Any string is normalised to a supported ratio before it is stored. For example
                // "0.32" is stored as 0.5, and text that does not parse is stored as 0 (no XDR).
                base.XDRRatio = StringToXDRRatio(value);
                OnPropertyChanged("XDRRatioAsString");
            }
        }

        [Category("Scan Image File Info")]
        [DisplayName("Disk space required")]
        [Description("Estimated scan TIFF file size.")]
        public string ImageFileSizeAsString
        {
            get
            {
                // ImageFileSize is reformatted with localized GB/MB/KB unit names on every read.
                // OnPropertyChanged raises this property whenever a value feeding the estimate
                // changes.
                return Utils.GetFormatedFileSizeInfo((double)ImageFileSize,
                    LocalizedUILibMsgResources.GetString("strSizeGB"),
                    LocalizedUILibMsgResources.GetString("strSizeMB"),
                    LocalizedUILibMsgResources.GetString("strSizeKB"));
            }
        }

        [Category("Scan Image File Info")]
        [DisplayName("Scan time")]
        [Description("Estimated scan time.")]
        public string ScanTimeAsString
        {
            get
            {
                // The estimate is recomputed on each read. The set of inputs that trigger a
                // refresh is listed in OnPropertyChanged.
                return Utils.GetFormatedTimeInfo((double)GetScanTime(false),
                    LocalizedUILibMsgResources.GetString("strTimeHour"),
                                    LocalizedUILibMsgResources.GetString("strTimeMinute"));
            }
        }

        [Category("Scan Image File Info")]
        [DisplayName("File Name")]
        [Description("Scan TIFF file name.")]
        public string FileNameAsString
        {
            get
            {
                return FileNamingInfo;
            }
        }

        // Naming prefix 
        [Browsable(false)]
        public NamingPrefixType FileNamingPrefix1Type
        {
            get
            {
                return FileNamingPrefix1.PrefixType;
            }
            set
            {
                // This mutates the shared prefix object and then raises the aggregate
                // "FileNamingPrefix1" notification, so bindings to the whole prefix also refresh.
                FileNamingPrefix1.PrefixType = value;
                OnPropertyChanged("FileNamingPrefix1");
            }
        }

        [Browsable(false)]
        public string FileNamingPrefix1Customized
        {
            get
            {
                return FileNamingPrefix1.Customized;
            }
            set
            {
                // The customized text is stored on the prefix object itself, so it is kept even if
                // PrefixType changes later.
                FileNamingPrefix1.Customized = value;
                OnPropertyChanged("FileNamingPrefix1");
            }
        }

        [Browsable(false)]
        public NamingPrefixType FileNamingPrefix2Type
        {
            get
            {
                return FileNamingPrefix2.PrefixType;
            }
            set
            {
                FileNamingPrefix2.PrefixType = value;
                OnPropertyChanged("FileNamingPrefix2");
            }
        }

        [Browsable(false)]
        public string FileNamingPrefix2Customized
        {
            get
            {
                return FileNamingPrefix2.Customized;
            }
            set
            {
                FileNamingPrefix2.Customized = value;
                OnPropertyChanged("FileNamingPrefix2");
            }
        }

        [Browsable(false)]
        public NamingPrefixType FileNamingPrefix3Type
        {
            get
            {
                return FileNamingPrefix3.PrefixType;
            }
            set
            {
                FileNamingPrefix3.PrefixType = value;
                OnPropertyChanged("FileNamingPrefix3");
            }
        }

        [Browsable(false)]
        public string FileNamingPrefix3Customized
        {
            get
            {
                return FileNamingPrefix3.Customized;
            }
            set
            {
                FileNamingPrefix3.Customized = value;
                OnPropertyChanged("FileNamingPrefix3");
            }
        }

        /// <summary>
		/// Convert scale int value into string representation.
		/// </summary>
		/// <param name="scale">Scale integer value.</param>
		/// <returns>Scalestring representation.</returns>
		public static string PMTScaleToString(int scale)
        {
            return "";
        }

        /// <summary>
        /// Convert a scale string into an integer value.
        /// </summary>
        /// <param name="scaleString">Scale string to parse.</param>
        /// <returns>Scale integer value.</returns>
        public static int StringToPMTScale(string scaleString)
        {
            return 100;
        }

        /// <summary>
        /// m_DefaultValueCopy must exist before ResetDefaultValueCopy, which reads and writes
        /// through it.
        /// </summary>
        public ScanProtocolUIClass()
        {
            m_DefaultValueCopy = new ScanProtocolClass();

            ResetDefaultValueCopy();
        }

        public ScanProtocolUIClass(ScanProtocolClass source)
        {
            m_DefaultValueCopy = new ScanProtocolClass();
            // The source is copied before the snapshot is taken, so the snapshot matches the
            // source and every ShouldSerializeX starts out false.
            Copy(source);

            ResetDefaultValueCopy();
        }

        /// <summary>
        /// Conversion methods between XDR ratio and string representation.
        /// </summary>
        /// <param name="ratio">Ratio to translate</param>
        /// <returns>String representation</returns>
        public static string XDRRatioToString(double ratio)
        {
            // Unsupported ratios are snapped first. For example 0.07 is shown as "0.10", and 0.6
            // falls outside the 5..50 range, becomes 0 and is shown as "<NoXDR>".
            if (!IsValidXDRLoPMTRatio(ratio))
            {
                ratio = AdjustXDRLoPMTRatio(ratio);
            }
            if (ratio == 0)
            {
                return "<NoXDR>";
            }
            // Two fixed decimals are used, so 0.5 becomes "0.50". This is the same text that
            // LoadXDRRatioStringList offers.
            return string.Format("{0:F2}", ratio);
        }

        /// <summary>
        /// Converts an string representing an XDR ratio into a double
        /// </summary>
        /// <param name="xdrString">String representation of an XDR ratio</param>
        /// <returns>Double representation of an XDR ratio, 0.0 (no XDR), .05, .1, .2, or .5</returns>
        public static double StringToXDRRatio(string xdrString)
        {
            double ratio = 0.0;
            try
            {
                // The "<NoXDR>" sentinel maps to 0 and is not parsed.
                if (xdrString != "<NoXDR>")
                {
                    // Parsing uses the current culture, matching the culture used by
                    // XDRRatioToString for formatting.
                    ratio = double.Parse(xdrString);
                }
            }
            catch (Exception)
            {
                // Empty, null or malformed text falls back to 0, meaning no XDR, instead of
                // throwing.
                ratio = 0;
            }

            if (IsValidXDRLoPMTRatio(ratio))
            {
                return ratio;
            }
            return AdjustXDRLoPMTRatio(ratio);
        }

        /// <summary>
        /// Convert from an enumerated XDR ratio type to a double XDR ratio
        /// </summary>
        /// <param name="ratioType">XDR Ratio as an enumerated type</param>
        /// <returns>XDR Ratio as a double</returns>
        public static double XDRRatioTypeToRatio(XDRRatioType ratioType)
        {
            double ratio = 0.0;
            switch (ratioType)
            {
                case XDRRatioType.XDR5Percent:
                    ratio = 0.05;
                    break;
                case XDRRatioType.XDR10Percent:
                    ratio = 0.1;
                    break;
                case XDRRatioType.XDR20Percent:
                    ratio = 0.2;
                    break;
                case XDRRatioType.XDR50Percent:
                    ratio = 0.5;
                    break;
                // NoXDR and any unknown enum value both map to 0.
                case XDRRatioType.XDRNone:
                default:
                    break;
            }

            return ratio;
        }

        /// <summary>
        /// Convert from a double XDR ratio into an enumerated XDR ratio type.
        /// </summary>
        /// <param name="ratio">XDR Ratio as a double</param>
        /// <returns>XDR Ratio as an enumerated type</returns>
        public static XDRRatioType XDRRatioToType(double ratio)
        {
            if (!IsValidXDRLoPMTRatio(ratio))
            {
                ratio = AdjustXDRLoPMTRatio(ratio);
            }
            XDRRatioType ratioType = XDRRatioType.XDRNone;
            // The ratio is truncated to hundredths. For example 0.2 * 100 gives 20, which maps to
            // Point2. Any value not in the switch maps to NoXDR.
            int dRatio = (int)(ratio*100);
            switch (dRatio)
            {
                case 5:
                    ratioType = XDRRatioType.XDR5Percent;
                    break;
                case 10:
                    ratioType = XDRRatioType.XDR10Percent;
                    break;
                case 20:
                    ratioType = XDRRatioType.XDR20Percent;
                    break;
                case 50:
                    ratioType = XDRRatioType.XDR50Percent;
                    break;
                default:
                    break;
            }
            return ratioType;
        }


        /// <summary>
        /// Load an array of XDR ratio strings to be displayed in the UI.  The presented string array depends upon
        /// the currently selected PMT Scales.
        /// </summary>
        /// <returns>The string array containing strings for the XDR Ratios available</returns>
        public static List<string> LoadXDRRatioStringList(int redHiPMTScale, int greenHiPMTScale)
        {
            List<string> retList = new List<string>();

            for (int i = 0; i < DefaultXDRRatios.Count(); i++)
            {
                // Index 0 holds the 0 "no XDR" entry, which is always offered. The other entries
                // are offered only if allowed for the smaller of the two HiPMT scales. The list
                // keeps the array order, largest ratio first. For example, with scales 10 and 10
                // the result is "<NoXDR>", "0.50", "0.20", "0.10". The 0.05 entry is dropped
                // because 10 * 0.05 = 0.5, which is below 1.
                if (i == 0 || IsAllowedXDRLoPMTRatio(DefaultXDRRatios[i], redHiPMTScale, greenHiPMTScale))
                {
                    string section = XDRRatioToString(DefaultXDRRatios[i]);
                    retList.Add(section);
                }
            }
            return retList;
        }

        /// <summary>
        /// Load an array of double ratios based on the currently selected PMT scales.
        /// </summary>
        /// <returns>A double array containing XDR ratios given the currently selected PMT scals.</returns>
        public static List<double> LoadXDRRatioList(int redHiPMTScale, int greenHiPMTScale)
        {
            List<double> retList = new List<double>();

            for (int i = 0; i < DefaultXDRRatios.Count(); i++)
            {
                // This uses the same filter as LoadXDRRatioStringList, so the two lists stay
                // index-aligned.
                if (i == 0 || IsAllowedXDRLoPMTRatio(DefaultXDRRatios[i], redHiPMTScale, greenHiPMTScale))
                {
                    retList.Add(DefaultXDRRatios[i]);
                }
            }
            return retList;
        }

        /// <summary>
        /// Given an xdr ratio, determine if it matches one of the supported constants.
        /// </summary>
        /// <param name="ratio">XDR ratio to test.</param>
        /// <returns>True if the ratio is one of the valid doubles, false otherwise</returns>
        private static bool IsValidXDRLoPMTRatio(double ratio)
        {
            // Zero means no XDR and is always accepted.
            if (ratio == 0) return true;
            // The value is truncated, not rounded. For example 0.109 becomes 10 and counts as 0.1.
            int dRatio = (int)(ratio * 100); //drop double value to two decimal points

            switch (dRatio)
            {
                case 5:
                case 10:
                case 20:
                case 50:
                    return true;
                default:
                    // Negative values count as valid, so the converters pass them through without
                    // snapping them.
                    if (dRatio < 0)
                    {
                        return true;
                    }
                    return false;
            }
        }

        public static bool IsAllowedXDRLoPMTRatio(double PMTRatio, int redHiPMTScale, int greenHiPMTScale)
        {
            // 0 is valid default, it means XDR not used
            if (PMTRatio <= 0)
                return true;

            // Less than the minimum XDR PMT ratio is not allowed
            if (PMTRatio < .05)
                return false;

            // Red PMT 100 (0.4/2.5) with .05 ratio would yield 5 casts, which are barely visible.
            int minHiPMTScale = Math.Min(redHiPMTScale, greenHiPMTScale);
            // If either channel's HiPMT scale is below 10, no nonzero ratio is allowed.
            if (minHiPMTScale < 10)
                return false;

            // Only a few values are allowed
            if (!IsValidXDRLoPMTRatio(PMTRatio))
                return false;

            // The scaled HiPMT value used to convert PostToPanel minimum PMT value (value of 1) must be greater than or equal to 1
            double lowestScaledHiPMT = minHiPMTScale * PMTRatio;
            // The smallest scale times the ratio must reach 1. For example 20 * 0.05 = 1 passes,
            // while 10 * 0.05 = 0.5 fails.
            if (lowestScaledHiPMT < 1)
                return false;

            return true;
        }

        /// <summary>
        /// Adjust an invalid XDR Ratio to the next highest supported value. IE. .32 becomes .5
        /// </summary>
        /// <param name="ratio">Value to adjust, must lie between .05 and .50 inclusive</param>
        /// <returns>a value from DefaultXDRRatios guaranteed to be no smaller than ratio parameter.</returns>
        private static double AdjustXDRLoPMTRatio(double ratio)
        {
            // The ratio is truncated to hundredths before bucketing. For example 0.32 becomes 32,
            // which goes to 0.5, and 0.07 becomes 7, which goes to 0.10.
            int dRatio = (int)(ratio * 100);

            // Anything above 0.50 or below 0.05 after truncation maps to 0, meaning no XDR.
            if (dRatio > 50 || dRatio < 5)
            {
                // Should never happen, but just in case,
                // fix an error
                return 0;
            }

            double ratioAdjusted = 0.0;
            if (dRatio > 20)
            {
                ratioAdjusted = .50;
            }
            else if (dRatio > 10)
            {
                ratioAdjusted = .20;
            }
            else if (dRatio > 5)
            {
                ratioAdjusted = .10;
            }
            else
            {
                ratioAdjusted = .05;
            }
            return ratioAdjusted;
        }

        /// <summary>
        /// Update the current ScanRegion from a source.  Allows XAML notification of property change to fire.
        /// </summary>
        /// <param name="source">source ScanRegion to update from</param>
        public void UpdateScanRegion(ScanRegionClass source)
        {
            // The region is copied into the existing instance. Setting the name through its
            // property raises a "ScanRegionName" notification as well as the "ScanRegion" one
            // below.
            m_ScanRegion.Copy(source);
            ScanRegionName = source.Name;

            OnPropertyChanged("ScanRegion");
        }

        /// <summary>
        /// Copy the given ScanProtocol to the current ScanProtocol.
        /// </summary>
        /// <param name="source">ScanProtocol to copy</param>
        public override void Copy(object source)
        {
            base.Copy(source);
        }

        /// <summary>
        /// Hand off call to parent to allow binding to List<string>.
        /// </summary>
        /// <returns>List of Xdr Ratios</returns>
        public List<string> LoadXDRRatioStringList()
        {
            // This uses this protocol's current red and green PMT scales, so the list changes when
            // those scales change.
            return LoadXDRRatioStringList(PMTScaleRed, PMTScaleGreen);
        }

        /// <summary>
        /// Hand off to parent call to allow binding to List<double>.
        /// </summary>
        /// <returns>List of Xdr Ratios</returns>
        public List<double> LoadXDRRatioList()
        {
            return LoadXDRRatioList(PMTScaleRed, PMTScaleGreen);
        }

        /// <summary>
        /// Determine if a given ratio is allowed with the HiPmts currently supported.
        /// </summary>
        /// <param name="ratio">PMT Ratio</param>
        /// <returns>true if the ratio is allowed.</returns>
        public bool IsAllowedXDRLoPMTRatio(double ratio)
        {
            return IsAllowedXDRLoPMTRatio(ratio, PMTScaleRed, PMTScaleGreen);
        }

        /// <summary>
        /// Reset the default value copy to the current ScanProtocol
        /// </summary>
        public void ResetDefaultValueCopy()
        {
            //Serailze and Deserialize Performance fix
            //Instead of cloning the entire protocol 3 times,
            //just use resulting cloned copy for the backup
            ChipPackageClass deBone = m_DefaultValueCopy.ScanRegion.ChipPackage;
            ChipPackageClass bone = ScanRegion.ChipPackage;

            //Call this instead of Clone function
            m_DefaultValueCopy.Copy(this);

            deBone = m_DefaultValueCopy.ScanRegion.ChipPackage;
            bone = ScanRegion.ChipPackage;

            // The region and prefixes are then given cloned objects. The snapshot therefore does
            // not hold this protocol's own region and prefix instances, and in-place edits through
            // the setters above are not reflected in it.
            m_DefaultValueCopy.ScanRegion = (ScanRegionClass)ScanRegion.Clone();
            deBone = m_DefaultValueCopy.ScanRegion.ChipPackage;
            bone = ScanRegion.ChipPackage;
            
            m_DefaultValueCopy.FileNamingPrefix1 = (FileNamingPrefixClass)FileNamingPrefix1.Clone();
            m_DefaultValueCopy.FileNamingPrefix2 = (FileNamingPrefixClass)FileNamingPrefix2.Clone();
            m_DefaultValueCopy.FileNamingPrefix3 = (FileNamingPrefixClass)FileNamingPrefix3.Clone();
        }

        #region Observable properties
        /// <summary>
        /// Reset the current ScanProtocol's DyeChannel to the DefaultValueCopy version
        /// </summary>
        public void ResetDyeChannel()
        {
            // The ResetX and ShouldSerializeX methods follow the naming pattern that the component
            // model and property grid look for. ResetX restores the snapshot value, and
            // ShouldSerializeX reports whether the current value differs from it.
            DyeChannel = m_DefaultValueCopy.DyeChannel;
        }

        /// <summary>
        /// Determine if we need to serialize the DyeChannel.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the DyeChannel</returns>
        public bool ShouldSerializeDyeChannel()
        {
            return !(DyeChannel == m_DefaultValueCopy.DyeChannel);
        }

        /// <summary>
        /// Reset the current ScanProtocol's ScanRegion to the DefaultValueCopy version
        /// </summary>
        public void ResetScanRegion()
        {
            // Both the region object and its name are restored from the snapshot.
            m_ScanRegion.Copy(m_DefaultValueCopy.ScanRegion);
            ScanRegionName = m_DefaultValueCopy.ScanRegionName;
            OnPropertyChanged("ScanRegion");
        }

        /// <summary>
        /// Determine if we need to serialize the ScanRegion.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the ScanRegion</returns>
        public bool ShouldSerializeScanRegion()
        {
            // The comparison is by region name only. A region whose contents changed but whose
            // name stayed the same is treated as unchanged.
            return !(ScanRegionName == m_DefaultValueCopy.ScanRegionName);
        }

        /// <summary>
        /// Determine if we need to serialize the IsLocked.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the IsLocked</returns>
        public bool ShouldSerializeIsLocked()
        {
            return !(IsLocked == m_DefaultValueCopy.IsLocked);
        }

        /// <summary>
        /// Reset the current ScanProtocol's ScanResPassInfo to the DefaultValueCopy version
        /// </summary>
        public void ResetScanResPassInfo()
        {
            ScanResPassInfo = m_DefaultValueCopy.ScanResPassInfo;
        }

        /// <summary>
        /// Determine if we need to serialize the ScanResPassInfo.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the ScanResPassInfo</returns>
        public bool ShouldSerializeScanResPassInfo()
        {
            return !(ScanResPassInfo == m_DefaultValueCopy.ScanResPassInfo);
        }

        /// <summary>
        /// Reset the current ScanProtocol's PMTScaleRed to the DefaultValueCopy version
        /// </summary>
        public void ResetPMTScaleRed()
        {
            PMTScaleRed = m_DefaultValueCopy.PMTScaleRed;
        }

        /// <summary>
        /// Determine if we need to serialize the PMTScaleRed.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the PMTScaleRed</returns>
        public bool ShouldSerializePMTScaleRed()
        {
            return !(PMTScaleRed == m_DefaultValueCopy.PMTScaleRed);
        }

        /// <summary>
        /// Reset the current ScanProtocol's PMTScaleGreen to the DefaultValueCopy version
        /// </summary>
        public void ResetPMTScaleGreen()
        {
            PMTScaleGreen = m_DefaultValueCopy.PMTScaleGreen;
        }

        /// <summary>
        /// Determine if we need to serialize the PMTScaleGreen.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the PMTScaleGreen</returns>
        public bool ShouldSerializePMTScaleGreen()
        {
            return !(PMTScaleGreen == m_DefaultValueCopy.PMTScaleGreen);
        }

        /// <summary>
        /// Reset the current ScanProtocol's XDRRatio to the DefaultValueCopy version
        /// </summary>
        public void ResetXDRRatio()
        {
            XDRRatio = m_DefaultValueCopy.XDRRatio;
        }

        /// <summary>
        /// Determine if we need to serialize the XDRRatio.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the XDRRatio</returns>
        public bool ShouldSerializeXDRRatio()
        {
            return !(XDRRatio == m_DefaultValueCopy.XDRRatio);
        }

        /// <summary>
        /// Reset the current ScanProtocol's XDRRatioAsString to the DefaultValueCopy version
        /// </summary>
        public void ResetXDRRatioAsString()
        {
            // XDRRatioAsString has no storage of its own. It resets and compares the underlying
            // XDRRatio.
            XDRRatio = m_DefaultValueCopy.XDRRatio;
        }

        /// <summary>
        /// Determine if we need to serialize the XDRRatioAsString.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the XDRRatioAsString</returns>
        public bool ShouldSerializeXDRRatioAsString()
        {
            return !(XDRRatio == m_DefaultValueCopy.XDRRatio);
        }

        /// <summary>
        /// Reset the current ScanProtocol's TiffDynamicRange to the DefaultValueCopy version
        /// </summary>
        public void ResetTiffDynamicRange()
        {
            TiffDynamicRange = m_DefaultValueCopy.TiffDynamicRange;
        }

        /// <summary>
        /// Determine if we need to serialize the TiffDynamicRange.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the TiffDynamicRange</returns>
        public bool ShouldSerializeTiffDynamicRange()
        {
            return !(TiffDynamicRange == m_DefaultValueCopy.TiffDynamicRange);
        }

        /// <summary>
        /// Reset the current ScanProtocol's SplitImage to the DefaultValueCopy version
        /// </summary>
        public void ResetSplitImage()
        {
            SplitImage = m_DefaultValueCopy.SplitImage;
        }

        /// <summary>
        /// Determine if we need to serialize the SplitImage.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the SplitImage</returns>
        public bool ShouldSerializeSplitImage()
        {
            return !(SplitImage == m_DefaultValueCopy.SplitImage);
        }

        /// <summary>
        /// Reset the current ScanProtocol's ImageTransform to the DefaultValueCopy version
        /// </summary>
        public void ResetImageTransform()
        {
            ImageTransform = m_DefaultValueCopy.ImageTransform;
        }

        /// <summary>
        /// Determine if we need to serialize the ImageTransform.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the ImageTransform</returns>
        public bool ShouldSerializeImageTransform()
        {
            return !(ImageTransform == m_DefaultValueCopy.ImageTransform);
        }

        /// <summary>
        /// Reset the current ScanProtocol's CompressTiff to the DefaultValueCopy version
        /// </summary>
        public void ResetCompressTiff()
        {
            CompressTiff = m_DefaultValueCopy.CompressTiff;
        }

        /// <summary>
        /// Determine if we need to serialize the CompressTiff.  The DefaultCpy version guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the CompressTiff</returns>
        public bool ShouldSerializeCompressTiff()
        {
            return !(CompressTiff == m_DefaultValueCopy.CompressTiff);
        }

        /// <summary>
        /// Reset the current ScanProtocol's FileNamingPrefix1 to the DefaultValueCopy version
        /// </summary>
        public void ResetFileNamingPrefix1()
        {
            // A clone is assigned, and the setter copies it into this protocol's own prefix
            // object.
            FileNamingPrefix1 = (FileNamingPrefixClass)m_DefaultValueCopy.FileNamingPrefix1.Clone();
        }

        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix1.  The type guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the FileNamingPrefix1</returns>
        public bool ShouldSerializeFileNamingPrefix1()
        {
            // Only PrefixType decides this. Changes to the customized text are reported separately
            // by ShouldSerializeFileNamingPrefix1Customized.
            return !(FileNamingPrefix1.PrefixType == m_DefaultValueCopy.FileNamingPrefix1.PrefixType);
        }

        /// <summary>
        /// Reset the current ScanProtocol's FileNamingPrefix2 to the DefaultValueCopy version
        /// </summary>
        public void ResetFileNamingPrefix2()
        {
            FileNamingPrefix2 = (FileNamingPrefixClass)m_DefaultValueCopy.FileNamingPrefix2.Clone();
        }

        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix2.  The type guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the FileNamingPrefix2</returns>
        public bool ShouldSerializeFileNamingPrefix2()
        {
            return !(FileNamingPrefix2.PrefixType == m_DefaultValueCopy.FileNamingPrefix2.PrefixType);
        }

        /// <summary>
        /// Reset the current ScanProtocol's FileNamingPrefix3 to the DefaultValueCopy version
        /// </summary>
        public void ResetFileNamingPrefix3()
        {
            FileNamingPrefix3 = m_DefaultValueCopy.FileNamingPrefix3;
        }

        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix3.  The type guides the comparison.
        /// </summary>
        /// <returns>true if we need to serialzie the FileNamingPrefix3</returns>
        public bool ShouldSerializeFileNamingPrefix3()
        {
            return !(FileNamingPrefix3.PrefixType == m_DefaultValueCopy.FileNamingPrefix3.PrefixType);
        }

        // Prefix Customized file naming prefix comparison methods
        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix1's customized prefix
        /// </summary>
        public bool ShouldSerializeFileNamingPrefix1Customized()
        {
            // This is a string comparison, so null and empty customized text count as different.
            return FileNamingPrefix1.Customized != m_DefaultValueCopy.FileNamingPrefix1.Customized;
        }

        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix2's customized prefix
        /// </summary>
        public bool ShouldSerializeFileNamingPrefix2Customized()
        {
            return FileNamingPrefix2.Customized != m_DefaultValueCopy.FileNamingPrefix2.Customized;
        }

        /// <summary>
        /// Determine if we need to serialize the FileNamingPrefix3's customized prefix
        /// </summary>
        public bool ShouldSerializeFileNamingPrefix3Customized()
        {
            return FileNamingPrefix3.Customized != m_DefaultValueCopy.FileNamingPrefix3.Customized;
        }
        #endregion

        /// <summary>
        /// Given an XDRRatioType, determine the real double value of the ratio.
        /// </summary>
        /// <param name="ratioType">XDR ratio as an enumerated type</param>
        /// <returns>XDR ratio as a double</returns>
        protected double GetXDRRatio(XDRRatioType ratioType)
        {
            double ratio = 0.0;
            switch (ratioType)
            {
                // Unknown enum values, like NoXDR, give 0.
                case XDRRatioType.XDRNone:
                    ratio = 0;
                    break;
                case XDRRatioType.XDR5Percent:
                    ratio = 0.05;
                    break;
                case XDRRatioType.XDR10Percent:
                    ratio = 0.1;
                    break;
                case XDRRatioType.XDR20Percent:
                    ratio = 0.2;
                    break;
                case XDRRatioType.XDR50Percent:
                    ratio = 0.5;
                    break;
                default:
                    ratio = 0;
                    break;
            }

            return ratio;
        }

        /// <summary>
        /// Given a double XDR Ratio, determine the XDRRatioType best suited to that ratio.  The code will attempt to 
        /// round to the next highest or next lowest value if the value is within the bounds of valid XDR values.
        /// </summary>
        /// <param name="ratio">XDR ratio in double format</param>
        /// <returns>an appropriate value of the XDRRatioType</returns>
        protected XDRRatioType GetXDRRatioType(double ratio)
        {
            // Values between steps round down to the nearest lower step. For example 0.3 gives
            // Point2 and 0.75 gives Point5. Values below 0.05 or above 1.0 give NoXDR.
            if (ratio < 0.05 || ratio > 1.0)
            {
                return XDRRatioType.XDRNone;
            }
            else if (ratio < 0.1)
            {
                return XDRRatioType.XDR5Percent;
            }
            else if (ratio < 0.2)
            {
                return XDRRatioType.XDR10Percent;
            }
            else if (ratio < 0.5)
            {
                return XDRRatioType.XDR20Percent;
            }
            else
            {
                return XDRRatioType.XDR50Percent;
            }
        }

		/// <summary>
		///  When the property change, if that is a property which need to update the scan time and image size properties, do so. 
		/// </summary>
		/// <param name="propertyName">Name of the changed property</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base notification is raised first, so listeners see the changed property before
            // the derived estimates.
            base.OnPropertyChanged(propertyName);
            // The names raised from inside this block are not in this list, so the nested calls do
            // not recurse further.
            if (propertyName == "ScanRegion" ||
                propertyName == "ScanRes" ||
                propertyName == "ScanPass" ||
                propertyName == "TiffDynamicRange" ||
                propertyName == "XDRRatio")
            {
                // Scan region, resolution, pass count, dynamic range and XDR ratio all feed the
                // size and time estimates.
                OnPropertyChanged("ImageFileSizeAsString");
                OnPropertyChanged("ScanTimeAsString");
                if (propertyName == "XDRRatio")
                {
                    // The string view of the ratio is refreshed as well so that both bindings stay
                    // in step.
                    OnPropertyChanged("XDRRatioAsString");
                }
            }
        }
        #region static
        /// <summary>
        /// Array of supported Valid XDR ratios.  XDR is only available to ratios for which
        /// at least 0.5 hipmt values are available (.05 ratio with 10 hipmt values is the
        /// lowest allowed ratio because it gives us 50 cast values)
        /// </summary>
        public static double[] DefaultXDRRatios = { 0, .5, .2, .1, .05 };
        public static int[] DefaultPMTScales = { 100, 50, 20, 10, 5, 2, 1 };

        #endregion

    }
}
