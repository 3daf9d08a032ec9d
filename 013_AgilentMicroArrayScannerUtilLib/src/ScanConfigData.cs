/*
 * Defines the XML data model for scan configuration files. ScanConfigData wraps one payload, which
 * is a ChipPackages, ScanProtocols or ScanRegions element, together with runtime-only path and
 * state flags. ChipPackageClass describes a chip package as a datum point, scannable and
 * autofocusable regions and a minimum scan size held in PointClass and SizeClass objects, plus a
 * list of default autofocus locations. Flat proxy properties expose those nested values to
 * property grids, while XML stores only the nested objects. OptionalParamClass holds a name, value
 * and remark.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.UtilLib
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(
            AnonymousType = true,
            Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute(
            Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema",
            IsNullable = false)]
    public class ScanConfigData
    {
        /// <summary>
        /// When writing, XmlSerializer picks the element name from the runtime type of the value;
        /// when reading, it picks the type from the element name. A value of any other type cannot
        /// be serialized.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(
                "ChipPackages",
                typeof(ChipPackages))]
        [System.Xml.Serialization.XmlElementAttribute(
                "ScanProtocols",
                typeof(ScanProtocols))]
        [System.Xml.Serialization.XmlElementAttribute(
                "ScanRegions",
                typeof(ScanRegions))]
        public object ConfigData
        {
            get
            {
                return this.m_ConfigData;
            }
            set
            {
                this.m_ConfigData = value;
            }
        }

        /// <summary>
        /// IsMainFile, IsModified and XmlFilePath are XmlIgnore and never written, so after
        /// deserialization they hold their defaults (false, false and null) until the caller sets
        /// them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsMainFile
        {
            get
            {
                return this.m_IsMainFile;
            }
            set
            {
                m_IsMainFile = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModified
        {
            get
            {
                return this.m_IsModified;
            }
            set
            {
                this.m_IsModified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string XmlFilePath
        {
            get
            {
                return this.m_XmlFilePath;
            }
            set
            {
                this.m_XmlFilePath = value;
            }
        }

        /// <summary>
        /// Holds whichever of the three payload types was read or assigned, and is null until then.
        /// </summary>
        private object m_ConfigData;
        private string m_XmlFilePath;
        private bool m_IsMainFile = false;
        private bool m_IsModified = false;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(
        Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class OptionalParamClass
    {
        [XmlElementAttribute ("Name")]
        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }
        [XmlElementAttribute("Value")]
        public string Value
        {
            get
            {
                return this.m_Value;
            }
            set
            {
                this.m_Value = value;
            }
        }
        [XmlElementAttribute("Remark")]
        public string Remark
        {
            get
            {
                return this.m_Remark;
            }
            set
            {
                this.m_Remark = value;
            }
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, which is enough here because every field is an
        /// immutable string.
        /// </summary>
        public OptionalParamClass Clone()
        {
            return (OptionalParamClass)this.MemberwiseClone();
        }
        /// <summary>
        /// Copies into this existing instance so references to it stay valid; a null source throws
        /// NullReferenceException on the first field read.
        /// </summary>
        public void Copy(OptionalParamClass source)
        {
            this.Name = source.m_Name;
            this.Value = source.m_Value;
            this.Remark = source.m_Remark;
        }

        private string m_Name;
        private string m_Value;
        private string m_Remark;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class ChipPackageClass : Observable
    {
        /// <summary>
        /// Name and Remark are plain fields that do not go through Set, so assigning them directly
        /// raises no change notification; Copy raises those notifications itself.
        /// </summary>
        [XmlElement("Name")]
        [Browsable(false)]
        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        [XmlElement("Remark")]
        [Browsable(false)]
        public string Remark
        {
            get
            {
                return this.m_Remark;
            }
            set
            {
                this.m_Remark = value;
            }
        }

        /// <summary>
        /// Browsable(false) hides the nested objects from property grids. The grid instead shows
        /// the flat XmlIgnore properties such as DatumX and DatumY, which read and write through to
        /// these objects.
        /// </summary>
        [XmlElement("Datum")]
        [Browsable(false)]
        public PointClass Datum
        {
            get
            {
                return this.m_Datum;
            }
            set
            {
                this.m_Datum = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("Datum X")]
        public double DatumX
        {
            get
            {
                return this.m_Datum.X;
            }
            // Writes into the current m_Datum object, so a PointClass assigned through Datum is
            // modified in place, and any other holder of that object sees the change.
            set
            {
                this.m_Datum.X = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("Datum Y")]
        public double DatumY
        {
            get
            {
                return this.m_Datum.Y;
            }
            set
            {
                this.m_Datum.Y = value;
            }
        }
        [XmlElement("ScannableRegionTL")]
        [Browsable(false)]
        public PointClass ScannableRegionTL
        {
            get
            {
                return this.m_ScannableRegionTL;
            }
            set
            {
                this.m_ScannableRegionTL = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("ScannableRegion Top")]
        public double ScannableRegionTop
        {
            get
            {
                // Top maps to Y and Left maps to X of the stored top-left corner; the same mapping
                // is used for the autofocusable region.
                return this.m_ScannableRegionTL.Y;
            }
            set
            {
                this.m_ScannableRegionTL.Y = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("ScannableRegion Left")]
        public double ScannableRegionLeft
        {
            get
            {
                return this.m_ScannableRegionTL.X;
            }
            set
            {
                this.m_ScannableRegionTL.X = value;
            }
        }
        /// <summary>
        /// The Width and Height of this object are exposed as ScannableRegionSizeWidth and
        /// ScannableRegionSizeHeight for the grid.
        /// </summary>
        [XmlElement("ScannableRegionSize")]
        [Browsable(false)]
        public SizeClass ScannableRegionSize
        {
            get
            {
                return this.m_ScannableRegionSize;
            }
            set
            {
                this.m_ScannableRegionSize = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("ScannableRegionSize Width")]
        public double ScannableRegionSizeWidth
        {
            get
            {
                return this.m_ScannableRegionSize.Width;
            }
            set
            {
                this.m_ScannableRegionSize.Width = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("ScannableRegionSize Height")]
        public double ScannableRegionSizeHeight
        {
            get
            {
                return this.m_ScannableRegionSize.Height;
            }
            set
            {
                this.m_ScannableRegionSize.Height = value;
            }
        }

        [XmlElement("MinimumScanSize")]
        [Browsable(false)]
        public SizeClass MinimumScanSize
        {
            get
            {
                return this.m_MinimumScanSize;
            }
            set
            {
                this.m_MinimumScanSize = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("MinimumScanSize Width")]
        public double MinimumScanSizeWidth
        {
            get
            {
                return this.m_MinimumScanSize.Width;
            }
            set
            {
                this.m_MinimumScanSize.Width = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("MinimumScanSize Height")]
        public double MinimumScanSizeHeight
        {
            get
            {
                return this.m_MinimumScanSize.Height;
            }
            set
            {
                this.m_MinimumScanSize.Height = value;
            }
        }

        [XmlElement("AutofocusableRegionTL")]
        [Browsable(false)]
        public PointClass AutofocusableRegionTL
        {
            get
            {
                return this.m_AutofocusableRegionTL;
            }
            set
            {
                this.m_AutofocusableRegionTL = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("AutofocusableRegion Top")]
        public double AutofocusableRegionTop
        {
            get
            {
                return this.m_AutofocusableRegionTL.Y;
            }
            set
            {
                this.m_AutofocusableRegionTL.Y = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("AutofocusableRegion Bottom")]
        public double AutofocusableRegionBottom
        {
            get
            {
                // Derived, read-only and not serialized: it is the top plus the height, so a top
                // of 0.002 and a height of 0.020 give 0.022.
                return this.m_AutofocusableRegionTL.Y + this.m_AutofocusableRegionSize.Height;
            }
        }
        [XmlIgnore()]
        [DisplayName("AutofocusableRegion Left")]
        public double AutofocusableRegionLeft
        {
            get
            {
                return this.m_AutofocusableRegionTL.X;
            }
            set
            {
                this.m_AutofocusableRegionTL.X = value;
            }
        }

        [XmlElement("AutofocusableRegionSize")]
        [Browsable(false)]
        public SizeClass AutofocusableRegionSize
        {
            get
            {
                return this.m_AutofocusableRegionSize;
            }
            set
            {
                this.m_AutofocusableRegionSize = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("AutofocusableRegionSize Height")]
        public double AutofocusableRegionSizeHeight
        {
            get
            {
                return this.m_AutofocusableRegionSize.Height;
            }
            set
            {
                this.m_AutofocusableRegionSize.Height = value;
            }
        }
        [XmlIgnore()]
        [DisplayName("AutofocusableRegionSize Width")]
        public double AutofocusableRegionSizeWidth
        {
            get
            {
                return this.m_AutofocusableRegionSize.Width;
            }
            set
            {
                this.m_AutofocusableRegionSize.Width = value;
            }
        }

        /// <summary>
        /// Not hidden from the grid, and serialized as one repeated DefaultAFPos element per
        /// AFLocation in list order; Equals depends on that order.
        /// </summary>
        [XmlElement("DefaultAFPos")]
        public List<AFLocation> DefaultAFPositions
        {
            get
            {
                return this.m_DefAFPositions;
            }
            set
            {
                this.m_DefAFPositions = value;
            }
        }

        /// <summary>
        /// Copy copies this value, but Equals ignores it and Copy raises no notification for it.
        /// </summary>
        [XmlElement("Checksum")]
        [Browsable(false)]
        public string Checksum
        {
            get
            {
                return this.m_Checksum;
            }
            set
            {
                this.m_Checksum = value;
            }
        }

        private string m_Name;
        private string m_Remark;
        /// <summary>
        /// The nested geometry objects are created when the package is constructed, so the proxies
        /// and Copy can write into them before any XML is read.
        /// </summary>
        private PointClass m_Datum = new PointClass();
        private PointClass m_ScannableRegionTL = new PointClass();
        private SizeClass m_ScannableRegionSize = new SizeClass();
        private SizeClass m_MinimumScanSize = new SizeClass();
        private PointClass m_AutofocusableRegionTL = new PointClass();
        private SizeClass m_AutofocusableRegionSize = new SizeClass();
        private List<AFLocation> m_DefAFPositions = new List<AFLocation>();
        private string m_Checksum;

        public ChipPackageClass()
        {
            // Clone starts from this placeholder name and empty remark before Copy overwrites
            // them.
            this.Name = "<Undefined>";
            this.Remark = "";
        }

        /// <summary>
        /// Sets every geometry value inside the nested objects; the default autofocus list stays
        /// empty and Checksum stays null.
        /// </summary>
        public ChipPackageClass(string name, string remark, 
            Double datumX, Double datumY, 
            Double scannableTLX, Double scannableTLY, 
            Double scannableWidth, Double scannableHeight, 
            Double miniScanWidth, Double miniScanHeight, 
            Double AFableTLX, Double AFableTLY, 
            Double sAFableWidth, Double AFableHeight)
        {
            this.Name = name;
            this.Remark = remark;
            this.Datum.X = datumX;
            this.Datum.Y = datumY;
            this.ScannableRegionTL.X = scannableTLX;
            this.ScannableRegionTL.Y = scannableTLY;
            this.ScannableRegionSize.Width = scannableWidth;
            this.ScannableRegionSize.Height = scannableHeight;
            this.MinimumScanSize.Width = miniScanWidth;
            this.MinimumScanSize.Height = miniScanHeight;
            this.AutofocusableRegionTL.X = AFableTLX;
            this.AutofocusableRegionTL.Y = AFableTLY;
            this.AutofocusableRegionSize.Width = sAFableWidth;
            this.AutofocusableRegionSize.Height = AFableHeight;
        }
        /// <summary>
        /// Copy ctor.
        /// </summary>
        public ChipPackageClass(ChipPackageClass source) 
        {
            // Field initializers have already created the nested objects, so Copy can fill them,
            // and it raises change notifications during construction. A null source leaves Name
            // and Remark null, because the default constructor is not chained.
            this.Copy(source);
        }

        public override object Clone()
        {
            // Starts from a default instance, then Copy replaces every field, including Checksum
            // and the autofocus list.
            ChipPackageClass clonedpackage = new ChipPackageClass();
            clonedpackage.Copy(this);

            return clonedpackage;
        }

        /// <summary>
        /// Copy the dst package data from the src package. 
        /// </summary>
        /// <param name="source"></param>
        public override void Copy(object source)
        {
            // A null source is ignored and leaves this package unchanged; a source that is not a
            // ChipPackageClass throws InvalidCastException on the first cast.
            if (source == null)
            {
                return;
            }

            m_Name = ((ChipPackageClass)source).Name;
            m_Remark = ((ChipPackageClass)source).Remark;
            m_Checksum = ((ChipPackageClass)source).Checksum;

            // Each nested object is filled in place from the source, so this package never shares
            // geometry objects with the source.
            m_Datum.Copy(((ChipPackageClass)source).Datum);
            m_ScannableRegionTL.Copy(((ChipPackageClass)source).ScannableRegionTL);
            m_ScannableRegionSize.Copy(((ChipPackageClass)source).ScannableRegionSize);
            m_MinimumScanSize.Copy(((ChipPackageClass)source).MinimumScanSize);
            m_AutofocusableRegionTL.Copy(((ChipPackageClass)source).AutofocusableRegionTL);
            m_AutofocusableRegionSize.Copy(((ChipPackageClass)source).AutofocusableRegionSize);
            // Ensure deep copying of object instances contained
            m_DefAFPositions.Clear ();
            AFLocation location = null;
            foreach (AFLocation l in ((ChipPackageClass)source).DefaultAFPositions)
            {
                location = new AFLocation();
                location.Copy(l);
                m_DefAFPositions.Add(location);
            }

            // This is a user-interactive copy, need to notify the user change.
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("Remark");

            // Notifications are raised only after every field has been copied, so a listener
            // reading any property sees the complete new state; Checksum has no notification.
            this.OnPropertyChanged("Datum");
            this.OnPropertyChanged("ScannableRegionTL");
            this.OnPropertyChanged("ScannableRegionSize");

            this.OnPropertyChanged("MinimumScanSize");
            this.OnPropertyChanged("AutofocusableRegionTL");
            this.OnPropertyChanged("AutofocusableRegionSize");

            this.OnPropertyChanged("DefaultAFPositions");
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares internal properties to determine whether 2 objects are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ChipPackageClass package = obj as ChipPackageClass;
            if (package == null)
            {
                return false;
            }
            if (Object.ReferenceEquals(this, package))
            {
                return true;
            }
            if (package.Name != m_Name)
            {
                return false;
            }

            // Remark and Checksum take no part in equality. Only a differing Name returns early;
            // the geometry checks all run, and any mismatch clears matched.
            bool matched = true;
            if (!package.Datum.Equals(this.Datum))
            {
                matched = false;
            }

            if (!package.ScannableRegionTL.Equals(this.ScannableRegionTL))
            {
                matched = false;
            }

            if (!package.ScannableRegionSize.Equals(this.ScannableRegionSize))
            {
                matched = false;
            }

            if (!package.MinimumScanSize.Equals(this.MinimumScanSize))
            {
                matched = false;
            }

            if (!package.AutofocusableRegionTL.Equals(this.AutofocusableRegionTL))
            {
                matched = false;
            }

            if (!package.AutofocusableRegionSize.Equals(this.AutofocusableRegionSize))
            {
                matched = false;
            }

            // If both packages hold the same list object, the element comparison is skipped.
            // Otherwise the counts must match and elements are compared pairwise by index, so the
            // same locations in a different order compare unequal.
            if (!Object.ReferenceEquals(package.DefaultAFPositions, this.DefaultAFPositions))
            {
                if (package.DefaultAFPositions.Count != this.DefaultAFPositions.Count)
                {
                    matched = false;
                }
                else
                {
                    for (int i = 0; i < package.DefaultAFPositions.Count; ++i)
                    {
                        if (!package.DefaultAFPositions[i].Equals(this.DefaultAFPositions[i]))
                        {
                            matched = false;
                        }
                    }
                }
            }
            return matched;
        }

        /// <summary>
        /// Return information of this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var str = new System.Text.StringBuilder();
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Name:                          {0}\r\n", this.m_Name);
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Description:                   {0}\r\n", this.m_Remark);
            
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Datum:                         {0}\r\n", this.m_Datum);
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Scannable Region Top Left:     {0}\r\n", this.m_ScannableRegionTL.ToString());
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Scannable Region Size:         {0}\r\n", this.m_ScannableRegionSize.ToString());
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Minimum Scan Size:             {0}\r\n", this.m_MinimumScanSize.ToString());
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Autofocusable Region Top Left: {0}\r\n", this.m_AutofocusableRegionTL.ToString());
            str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Autofocusable Region Size:     {0}\r\n", this.m_AutofocusableRegionSize.ToString());

            // Autofocus locations are numbered from 1, so the first entry prints as "AF Location
            // 1:".
            for (int i = 0; i < m_DefAFPositions.Count; ++i)
            {
                str.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "AF Location {0}:                 {1}\r\n", i + 1, this.m_DefAFPositions[i].ToString());
            }
            // Trim removes the CRLF after the last line, so the text ends without a line break.
            return (str.ToString().Trim());
        }
    }
}
