/*
 * Root XML container for scan protocol data: a list of protocol file names and a list of inline
 * protocol definitions. They are written as repeated ProtocolFile and Protocol elements with no
 * wrapping element around either list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema", IsNullable = false)]
    public class ScanProtocols
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ProtocolFile")]
        public List<string> ProtocolFiles
        {
            get
            {
                return this.m_ProtocolFiles;
            }
            set
            {
                this.m_ProtocolFiles = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Protocol")]
        public List<ScanProtocolClass> Protocols
        {
            get
            {
                return this.m_Protocols;
            }
            set
            {
                this.m_Protocols = value;
            }
        }

        /// <summary>
        /// Both lists start empty, so a new instance can be filled without null checks; assigning
        /// through the setters replaces the list objects.
        /// </summary>
        private List<string> m_ProtocolFiles = new List<string>();
        private List<ScanProtocolClass> m_Protocols = new List<ScanProtocolClass>();
    }
}
