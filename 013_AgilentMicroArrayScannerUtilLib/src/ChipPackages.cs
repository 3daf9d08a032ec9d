/*
 * Root XML container for chip package data: a list of package file names and a list of package
 * definitions. Each item is written as a repeated PackageFile or ChipPackage element with no
 * wrapping element around the list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Agilent.MicroArrayScanner.UtilLib
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema", IsNullable = false)]
    public class ChipPackages
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PackageFile")]
        public List<string> PackageFiles
        {
            get
            {
                return this.m_PackageFiles;
            }
            set
            {
                this.m_PackageFiles = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ChipPackage")]
        public List<ChipPackageClass> Packages
        {
            get
            {
                return this.m_Packages;
            }
            set
            {
                this.m_Packages = value;
            }
        }
        /// <summary>
        /// Both lists start empty rather than null, so callers can add entries to a new instance
        /// directly; the setters replace the list objects themselves.
        /// </summary>
        private List<string> m_PackageFiles = new List<string>();
        private List<ChipPackageClass> m_Packages = new List<ChipPackageClass>();
    }
}
