using System;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// One entry of a configuration file. The XML holds the four name parts of its lexicon entry
    /// (Class.SubSys.ParamClass.ParamName), its type, value, default value and remark; ByteCode is
    /// not stored and is filled in from the lexicon after a load.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-HostConfig-Schema")]
    public class ConfigItem
    {
        public ConfigItem()
        {
        }

        /// <summary>
        /// Builds an item for a lexicon entry; the given value is also its default.
        /// </summary>
        public ConfigItem(int byteCode, string paramType, string value, string remark)
        {
            LexiconEntry le = ScannerLexicon.Instance[byteCode];
            ByteCode = byteCode;
            Class = le.ClassName;
            SubSys = le.SubSystemName;
            ParamClass = le.ParamClass;
            ParamName = le.Name;
            ParamType = paramType;
            ParamValue = value;
            DefaultValue = value;
            ParamRemark = remark;
        }

        [XmlIgnore()]
        public int ByteCode { get; set; }

        [XmlAttribute("Class")]
        public string Class { get; set; }

        [XmlAttribute("SubSys")]
        public string SubSys { get; set; }

        [XmlAttribute("ParamClass")]
        public string ParamClass { get; set; }

        [XmlAttribute("ParamName")]
        public string ParamName { get; set; }

        [XmlAttribute("ParamType")]
        public string ParamType { get; set; }

        [XmlAttribute("ParamValue")]
        public string ParamValue { get; set; }

        /// <summary>
        /// Optional in the XML; null when the file gives none.
        /// </summary>
        [XmlAttribute("DefaultValue")]
        public string DefaultValue { get; set; }

        [XmlAttribute("ParamRemark")]
        public string ParamRemark { get; set; }

        /// <summary>
        /// The lexicon name of the item, e.g. "Host.AppConfig.Addresses.IPAddress".
        /// </summary>
        public string FQName()
        {
            return string.Format("{0}.{1}.{2}.{3}", Class, SubSys, ParamClass, ParamName);
        }

        public void UpdateDefaultValue(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// An item without a default keeps its value.
        /// </summary>
        public void SetValueToDefault()
        {
            if (DefaultValue != null)
                ParamValue = DefaultValue;
        }

        /// <summary>
        /// One comma-separated line: Class,SubSys,ParamClass,Param,FQName,Type,Value,Remark
        /// (Config.ToString puts the file path in front, ConfigMgrClass.Dump writes the header).
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", new string[] { Class, SubSys, ParamClass, ParamName, FQName(), ParamType, ParamValue, ParamRemark });
        }
    }
}
