using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// One scan region: a rectangle (top-left point and size, in metres, relative to the datum of
    /// its chip package) plus optional autofocus positions. Only the package name is written to
    /// XML; the package itself is attached by ScanRegionDataMgr when the regions are loaded.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverter(typeof(ScanRegionTypeConverter))]
    public class ScanRegionClass : Observable
    {
        private string m_Name;
        private bool m_AgilentDefined;
        private bool m_IsLocked;
        private string m_ChipPackageName;
        private PointClass m_TopLeft = new PointClass();
        private SizeClass m_Size = new SizeClass();
        private List<AFLocation> m_AFPositions = new List<AFLocation>();
        private string m_Checksum;
        private ChipPackageClass m_ChipPackage = new ChipPackageClass();

        /// <summary>
        /// A new region has no name (null), so ScanProtocolClass keeps the region name it read
        /// from XML until a named region is attached.
        /// </summary>
        public ScanRegionClass()
        {
            m_ChipPackageName = m_ChipPackage.Name;
        }

        [XmlElement("Name")]
        [Browsable(false)]
        public string Name
        {
            get { return m_Name; }
            set { Set<string>(ref m_Name, value, "Name"); }
        }

        [XmlElement("AgilentDefined")]
        [Browsable(false)]
        public bool AgilentDefined
        {
            get { return m_AgilentDefined; }
            set { Set<bool>(ref m_AgilentDefined, value, "AgilentDefined"); }
        }

        [XmlElement("IsLocked")]
        [Browsable(false)]
        public bool IsLocked
        {
            get { return m_IsLocked; }
            set { Set<bool>(ref m_IsLocked, value, "IsLocked"); }
        }

        [XmlElement("PackageName")]
        [Browsable(false)]
        public string ChipPackageName
        {
            get { return m_ChipPackageName; }
            set { Set<string>(ref m_ChipPackageName, value, "ChipPackageName"); }
        }

        [XmlElement("TopLeft")]
        [Browsable(false)]
        public PointClass TopLeft
        {
            get { return m_TopLeft; }
            set
            {
                m_TopLeft = value;
                OnPropertyChanged("TopLeft");
            }
        }

        [XmlElement("Size")]
        [Browsable(false)]
        public SizeClass Size
        {
            get { return m_Size; }
            set
            {
                m_Size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Autofocus positions of this region; when empty, those of the chip package are used.
        /// </summary>
        [XmlElement("AFPosition")]
        [Browsable(false)]
        public List<AFLocation> AFPositions
        {
            get { return m_AFPositions; }
            set { m_AFPositions = value; }
        }

        [XmlElement("Checksum")]
        [Browsable(false)]
        public string Checksum
        {
            get { return m_Checksum; }
            set { m_Checksum = value; }
        }

        /// <summary>
        /// Setting the package also sets the package name.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public ChipPackageClass ChipPackage
        {
            get { return m_ChipPackage; }
            set
            {
                m_ChipPackage = value;
                if (value != null)
                    ChipPackageName = value.Name;
                OnPropertyChanged("ChipPackage");
            }
        }

        [XmlIgnore]
        [DisplayName("Top Left X")]
        public double TopLeftX
        {
            get { return m_TopLeft.X; }
            set { m_TopLeft.X = value; OnPropertyChanged("TopLeftX"); }
        }

        [XmlIgnore]
        [DisplayName("Top Left Y")]
        public double TopLeftY
        {
            get { return m_TopLeft.Y; }
            set { m_TopLeft.Y = value; OnPropertyChanged("TopLeftY"); }
        }

        [XmlIgnore]
        [DisplayName("Width")]
        public double SizeX
        {
            get { return m_Size.Width; }
            set { m_Size.Width = value; OnPropertyChanged("SizeX"); }
        }

        [XmlIgnore]
        [DisplayName("Height")]
        public double SizeY
        {
            get { return m_Size.Height; }
            set { m_Size.Height = value; OnPropertyChanged("SizeY"); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double TopLeftX_mm
        {
            get { return TopLeftX * 1000d; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double TopLeftY_mm
        {
            get { return TopLeftY * 1000d; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double SizeX_mm
        {
            get { return SizeX * 1000d; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public double SizeY_mm
        {
            get { return SizeY * 1000d; }
        }

        public override object Clone()
        {
            ScanRegionClass clone = new ScanRegionClass();
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// Copies every value into this instance's own objects (point, size, positions and
        /// package). A null source is ignored.
        /// </summary>
        public override void Copy(object source)
        {
            if (source == null)
                return;

            ScanRegionClass other = (ScanRegionClass)source;
            m_Name = other.Name;
            m_AgilentDefined = other.AgilentDefined;
            m_IsLocked = other.IsLocked;
            m_ChipPackageName = other.ChipPackageName;
            m_TopLeft.Copy(other.TopLeft);
            m_Size.Copy(other.Size);
            m_Checksum = other.Checksum;
            m_AFPositions.Clear();
            foreach (AFLocation l in other.AFPositions)
                m_AFPositions.Add(l.Clone());
            // the package is copied into this region's own package object, so a Transform built
            // on this region keeps seeing the current package
            if (other.ChipPackage == null || m_ChipPackage == null)
                m_ChipPackage = other.ChipPackage == null ? null : (ChipPackageClass)other.ChipPackage.Clone();
            else
                m_ChipPackage.Copy(other.ChipPackage);

            OnPropertyChanged("Name");
            OnPropertyChanged("AgilentDefined");
            OnPropertyChanged("IsLocked");
            OnPropertyChanged("ChipPackageName");
            OnPropertyChanged("TopLeft");
            OnPropertyChanged("Size");
            OnPropertyChanged("AFPositions");
            OnPropertyChanged("ChipPackage");
        }

        /// <summary>
        /// Equal when name, package name, rectangle and autofocus positions are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ScanRegionClass region = obj as ScanRegionClass;
            if (region == null)
                return false;
            if (Object.ReferenceEquals(this, region))
                return true;
            if (region.Name != m_Name || region.ChipPackageName != m_ChipPackageName)
                return false;
            if (!region.TopLeft.Equals(m_TopLeft) || !region.Size.Equals(m_Size))
                return false;
            if (region.AFPositions.Count != m_AFPositions.Count)
                return false;
            for (int i = 0; i < m_AFPositions.Count; ++i)
            {
                if (!region.AFPositions[i].Equals(m_AFPositions[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Description of the region; the checksum of a stored region is the MD5 of this text.
        /// </summary>
        public override string ToString()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(ci, "Name:              {0}\r\n", m_Name);
            sb.AppendFormat(ci, "Agilent Region:    {0}\r\n", m_AgilentDefined);
            sb.AppendFormat(ci, "Locked:            {0}\r\n", m_IsLocked);
            sb.AppendFormat(ci, "Chip Package:      {0}\r\n", m_ChipPackageName);
            sb.AppendFormat(ci, "Top Left:          {0}\r\n", m_TopLeft);
            sb.AppendFormat(ci, "Size:              {0}\r\n", m_Size);
            for (int i = 0; i < m_AFPositions.Count; ++i)
                sb.AppendFormat(ci, "AF Location {0}:     {1}\r\n", i + 1, m_AFPositions[i]);
            return sb.ToString().Trim();
        }
    }
}
