/*
 * Holds the contents of one regions file for the XmlSerializer: each RegionFile element maps to a
 * path string in RegionFiles and each Region element to a ScanRegionClass in Regions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Root for a regions file: it holds both paths to further region files and regions defined
    /// inline.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema", IsNullable = false)]
    public class ScanRegions
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RegionFile")]
        public List<string> RegionFiles
        {
            get
            {
                // Returns the live list, so callers that add to or remove from it change this
                // object directly.
                return this.m_RegionFiles;
            }
            set
            {
                this.m_RegionFiles = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Region")]
        public List<ScanRegionClass> Regions
        {
            get
            {
                return this.m_Regions;
            }
            set
            {
                // Replaces the list reference itself; no items are copied.
                this.m_Regions = value;
            }
        }

        /// <summary>
        /// Both lists start empty, so a new instance serializes with no RegionFile or Region
        /// elements.
        /// </summary>
        private List<string> m_RegionFiles = new List<string>();
        private List<ScanRegionClass> m_Regions = new List<ScanRegionClass>();
    }
}
