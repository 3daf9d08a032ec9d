/*
 * Describes a file naming prefix as a prefix-type enum plus a custom string, with change
 * notifications routed through the Observable base and hooks for property-grid editing. Setting
 * PrefixType also raises a notification for the derived IsCustomized flag. Equality looks at the
 * custom text only when the type is Customize.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;


namespace Agilent.MicroArrayScanner.UtilLib
{
    [Serializable()]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverter(typeof(FileNamingPrefixTypeConverter))]
    public class FileNamingPrefixClass
        : Observable
    {
        [XmlElementAttribute("PrefixType")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [NotifyParentPropertyAttribute(true)]
        [Browsable(false)]
        public Lexicon.Host.ScanConfig.NamingPrefixType PrefixType
        {
            get
            {
                return this.m_PrefixType;
            }
            set
            {
                // Assigned through the base Set helper with the property name, and that name then
                // reaches the OnPropertyChanged override below.
                Set (ref m_PrefixType, value, "PrefixType");
            }
        }

        [XmlElementAttribute("Customized")]
        [NotifyParentPropertyAttribute(true)]
        public string Customized
        {
            get
            {
                return this.m_Customized;
            }
            set
            {
                Set(ref m_Customized, value, "Customized");
            }
        }

        /// <summary>
        /// This property will only be used in the program, not to be serialized.
        /// </summary>
        [Browsable(false)]
        public Boolean IsCustomized
        {
            get
            {
                // Computed from m_PrefixType on every read and has no backing field; because it is
                // get-only, XmlSerializer does not write it.
                return m_PrefixType == Lexicon.Host.ScanConfig.NamingPrefixType.Customize;
            }
        }

        /// <summary>
        /// Default parameterless constructor to stisfy the compiler
        /// </summary>
        public FileNamingPrefixClass() 
        {
            // Assigning through the properties rather than the fields sends these initial values
            // through Set as well.
            this.PrefixType = Lexicon.Host.ScanConfig.NamingPrefixType.Customize;
            this.Customized = "";
        }

        public FileNamingPrefixClass(Lexicon.Host.ScanConfig.NamingPrefixType prefix, String custom)
        {
            this.PrefixType = prefix;
            this.Customized = custom;
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void Copy(Object source)
        {
            // Casts the argument on each read, so a source that is not a FileNamingPrefixClass
            // throws InvalidCastException, and a null source throws when its PrefixType is read.
            this.PrefixType = ((FileNamingPrefixClass)source).PrefixType;
            this.Customized = ((FileNamingPrefixClass)source).Customized;
        }

        public override object Clone()
        {
            return new FileNamingPrefixClass(this.PrefixType, this.Customized);
        }
        public override Boolean Equals(Object obj)
        {
            FileNamingPrefixClass prefix = obj as FileNamingPrefixClass;
            if (prefix == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, prefix))
            {
                return true;
            }
            if (prefix.PrefixType != m_PrefixType)
            {
                return false;
            }
            // Example: two prefixes with the same non-Customize type but different Customized
            // strings compare equal, because the string is checked only when the type is
            // Customize.
            if (m_PrefixType != Lexicon.Host.ScanConfig.NamingPrefixType.Customize)
            {
                return true;
            }
            if (prefix.Customized != m_Customized)
            {
                return false;
            }
            return (true);
        }
        #region ========== Designer Support ==========
        public void ResetPrefixType()
        {
        }

        /// <summary>
        /// Under the System.ComponentModel ShouldSerializeX convention, returning true makes
        /// designers always treat the value as changed from its default; the empty Reset methods
        /// leave values untouched.
        /// </summary>
        public Boolean ShouldSerializePrefixType()
        {
            return (true);
        }

        public void ResetCustomized()
        {
        }

        public Boolean ShouldSerializeCustomized()
        {
            return (true);
        }
        #endregion

        /// <summary>
        /// Add notification of the IsCustomized property.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // IsCustomized has no setter, so listeners learn that it changed only from this extra
            // notification raised after a PrefixType change.
            if ((propertyName == "PrefixType"))
            {
                base.OnPropertyChanged("IsCustomized");
            }
        }
        private Lexicon.Host.ScanConfig.NamingPrefixType m_PrefixType;
        private String m_Customized = "";
    }
}
