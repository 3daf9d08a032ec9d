using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Export package (*.exp) of scan protocols or scan regions, written by
    /// ScanConfigDataExportDialog and read back by the Import buttons of the scan protocol and scan
    /// region editors. Regions and chip packages are not serialized inside the protocols and
    /// regions that use them, so the package carries them in lists of their own and links them
    /// again when it is read. Each item keeps its checksum, which the importer checks.
    /// </summary>
    [XmlRoot("ScanConfigDataExport", Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema", IsNullable = false)]
    public class ScanConfigDataExport
    {
        private List<ScanProtocolClass> m_ScanProtocolList = new List<ScanProtocolClass>();
        private List<ScanRegionClass> m_ScanRegionList = new List<ScanRegionClass>();
        private List<ScanRegionClass> m_ProtocolRegionList = new List<ScanRegionClass>();
        private List<ChipPackageClass> m_ChipPackageList = new List<ChipPackageClass>();

        /// <summary>
        /// Exported protocols; each is linked to its region in ProtocolRegionList when read.
        /// </summary>
        [XmlArray("Protocols")]
        [XmlArrayItem("Protocol")]
        public List<ScanProtocolClass> ScanProtocolList
        {
            get { return m_ScanProtocolList; }
            set { m_ScanProtocolList = value; }
        }

        /// <summary>
        /// Exported regions (a region export).
        /// </summary>
        [XmlArray("Regions")]
        [XmlArrayItem("Region")]
        public List<ScanRegionClass> ScanRegionList
        {
            get { return m_ScanRegionList; }
            set { m_ScanRegionList = value; }
        }

        /// <summary>
        /// The regions of the exported protocols, each once.
        /// </summary>
        [XmlArray("ProtocolRegions")]
        [XmlArrayItem("Region")]
        public List<ScanRegionClass> ProtocolRegionList
        {
            get { return m_ProtocolRegionList; }
            set { m_ProtocolRegionList = value; }
        }

        /// <summary>
        /// The chip packages of all exported regions, each once.
        /// </summary>
        [XmlArray("ChipPackages")]
        [XmlArrayItem("ChipPackage")]
        public List<ChipPackageClass> ChipPackageList
        {
            get { return m_ChipPackageList; }
            set { m_ChipPackageList = value; }
        }

        public void AddProtocol(ScanProtocolClass protocol)
        {
            m_ScanProtocolList.Add(protocol);
            if (protocol.ScanRegion != null && protocol.ScanRegion.Name != null)
            {
                if (FindRegion(m_ProtocolRegionList, protocol.ScanRegion.Name) == null)
                    m_ProtocolRegionList.Add(protocol.ScanRegion);
                AddPackage(protocol.ScanRegion.ChipPackage);
            }
        }

        public void AddRegion(ScanRegionClass region)
        {
            m_ScanRegionList.Add(region);
            AddPackage(region.ChipPackage);
        }

        public void Serialize(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ScanConfigDataExport));
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings() { Indent = true }))
            {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Reads a package and links every protocol to its region and every region to its chip
        /// package, as the data managers do when they load their files.
        /// </summary>
        public static ScanConfigDataExport DeSerialize(string fileName)
        {
            ScanConfigDataExport export;
            XmlSerializer serializer = new XmlSerializer(typeof(ScanConfigDataExport));
            using (XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                export = (ScanConfigDataExport)serializer.Deserialize(reader);
            }

            foreach (ScanRegionClass region in export.ScanRegionList)
                export.LinkPackage(region);
            foreach (ScanRegionClass region in export.ProtocolRegionList)
                export.LinkPackage(region);
            foreach (ScanProtocolClass protocol in export.ScanProtocolList)
            {
                ScanRegionClass region = FindRegion(export.ProtocolRegionList, protocol.ScanRegionName);
                if (region != null)
                    protocol.ScanRegion = region;
                // Read data are not a change.
                protocol.IsModified = false;
            }
            return export;
        }

        private void AddPackage(ChipPackageClass package)
        {
            if (package == null || package.Name == null)
                return;
            foreach (ChipPackageClass p in m_ChipPackageList)
            {
                if (p.Name == package.Name)
                    return;
            }
            m_ChipPackageList.Add(package);
        }

        private void LinkPackage(ScanRegionClass region)
        {
            foreach (ChipPackageClass package in m_ChipPackageList)
            {
                if (package.Name == region.ChipPackageName)
                {
                    region.ChipPackage = package;
                    return;
                }
            }
        }

        private static ScanRegionClass FindRegion(List<ScanRegionClass> regions, string name)
        {
            foreach (ScanRegionClass region in regions)
            {
                if (region.Name == name)
                    return region;
            }
            return null;
        }
    }
}
