using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Text;

using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;


namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class Config
    {					
        #region Public interface

		public Config()		
		{
            XMLValErrors = new List<string>();
        }

        public ConfigFile MainConfigFile { get; set; }
        public List<string> XMLValErrors { get; protected set; }
        
        /// <summary>
        /// Update this config DataSchema with config items from another config.
        /// </summary>
        /// Items in cfg whose lexicon entry has a preserve attribute keep their value; all other values in cfg are ignored.
        /// <param name="cfg">A populated DataSchema to read from</param>
        public void UpdateSelf(Config cfg)
        {
            // Merging is only supported when exactly one file was loaded; a main file that
            // references sub files throws CommonConfigUpdateNotSupported.
            if (m_ConfigFiles.Count == 1)
            {
                // Items are paired by name, not by index, so cfg may list its items in another
                // order or hold fewer of them.
                int numConfigItems = MainConfigFile.ConfigData.Count;
                for (int i = 0; i < numConfigItems; ++i)
                {
                    string fullName = MainConfigFile.ConfigData[i].FQName();
                    // The main data is marked modified for every pass, even when no value is
                    // copied, so the next Save always rewrites the main file.
                    MainConfigFile.ConfigData.IsModified = true;
                    // Names missing from the lexicon are skipped here rather than rejected, so an
                    // item unknown to the lexicon keeps its current value.
                    if (ScannerLexicon.Instance.ContainsFQName(fullName))
                    {
                        LexiconEntry le = ScannerLexicon.Instance[fullName];
                        // The value is copied only when cfg holds the item and its lexicon entry
                        // has Preserve set. Every other item keeps the value already loaded into
                        // this config.
                        if ((cfg.MainConfigFile.ConfigData.ContainsItem(le.ByteCode)) &&  
                            (le.Attr != null) && 
                            (le.Attr.Preserve == true))
                        {
                            MainConfigFile.ConfigData[i].ParamValue = cfg.MainConfigFile.ConfigData.GetItem(le.ByteCode).ParamValue;
                        }
                    }
                    // The file path is taken from cfg, so a later Save writes to cfg's location
                    // rather than to the file this config was loaded from.
                    MainConfigFile.XMLFilePath = cfg.MainConfigFile.XMLFilePath;
                }
            }
            else
            {
                throw new ScannerException(UtilLibErrors.CommonConfigUpdateNotSupported);
            }          
        }        

        /// <summary>
        /// Initialize a DataSchema by reading a given config file (must exist)
        /// and the sub config files it references.
        /// </summary>
        /// <param name="mainFilePath">Fully specified file path to the main config file</param>
        /// <param name="FtpUtils">FTP helper used for files on the instrument</param>
        public virtual void Load(string mainFilePath, FtpUtilsClass FtpUtils)
        {
            // Each Load starts with a fresh dictionary, so files from an earlier load are dropped
            // rather than merged in.
            m_ConfigFiles = new Dictionary<string, ConfigFile>();
            MainConfigFile = LoadConfigFile(mainFilePath, FtpUtils);
            MainConfigFile.IsMainData = true;
            // The dictionary is keyed by file path. A sub file that resolves to the same path as
            // the main file, or a sub file listed twice, makes Add throw.
            m_ConfigFiles.Add(MainConfigFile.XMLFilePath, MainConfigFile);

            foreach (string fileName in MainConfigFile.SubConfigFiles)
            {
                // Sub file names go through Globals.Expand before loading. Main file paths are
                // passed in already expanded.
                string expandedFilename = Globals.Expand(fileName);

                ConfigFile cfg = LoadConfigFile(expandedFilename, FtpUtils);
                m_ConfigFiles.Add(cfg.XMLFilePath, cfg);
            }
        }

        /// <summary>
        /// Save the SchemaData to a XML file or FTP server
        /// </summary>
        /// <param name="FtpUtils">FTP helper used for files on the instrument</param>
        public virtual void Save(FtpUtilsClass FtpUtils)
        {
            Logger.Instance.Log(LogMsgId.CommonCFSaveAll);
            // Each file decides for itself whether to write. Files that are not modified are
            // skipped inside ConfigFile.Save.
            foreach (string XMLFilePath in m_ConfigFiles.Keys)
            {
                m_ConfigFiles[XMLFilePath].Save(FtpUtils);
            }
        }

        /// <summary>
        /// Returns the the file that contains the config item whose byteCode matches the given value.
        /// </summary>
        /// <param name="byteCode"></param>
        /// <returns>If no matching item is found, String.Empty is returned.</returns>
        public string ContainsItem(int byteCode)
        {
            // Files are searched in dictionary order, and the path of the first file holding the
            // item is returned.
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    return cf.XMLFilePath;
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Add the config item located in the above config object into the CF (default) section.
        /// </summary>
        /// <param name="byteCode"></param>
        public void AddItem(int byteCode, string paramType, string paramValue, string paramRemark)
        {
            // The lexicon lookup throws for an unknown byteCode before anything is logged or
            // added.
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            Logger.Instance.Log(LogMsgId.CommonCFAddItem, fullName, paramValue);
            ConfigItem newItem = new ConfigItem(byteCode, paramType, paramValue, paramRemark);
            //Always add to main file.
            MainConfigFile.ConfigData.Add(newItem);
        }

        /// <summary>
        /// Add the config item located in the above config object into the CF (default) section.
        /// </summary>
        /// <param name="byteCode"></param>
        public void AddItem(int byteCode, string paramType, string paramValue, string paramRemark, string subConfigFileName)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            Logger.Instance.Log(LogMsgId.CommonCFAddItem, fullName, paramValue);
            ConfigItem newItem = new ConfigItem(byteCode, paramType, paramValue, paramRemark);
            ConfigFile targetConfigFile = null; 
            // A null or empty file name means the item goes to the main file.
            if (String.IsNullOrEmpty(subConfigFileName))
            {
                targetConfigFile = MainConfigFile;
            }
            else
            {
                foreach (ConfigFile cf in m_ConfigFiles.Values)
                {
                    // The name is matched as a substring of each file path, so a short name can
                    // match several files. Because the loop does not stop, the last match wins. If
                    // nothing matches, targetConfigFile stays null and the Add below throws.
                    if (cf.XMLFilePath.Contains(subConfigFileName))
                    {
                        targetConfigFile = cf;
                    }
                }
            }
            targetConfigFile.ConfigData.Add(newItem);
            // This overload marks the target data modified. The other overload does not, so an
            // item added that way is only written if something else marks the main data modified.
            targetConfigFile.ConfigData.IsModified = true;
        }

        #region Typed value retrieval and set routines using byteCode as an index
        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Paramvalue string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>bool value of this ConfigItem's paramValue.</returns>
        public bool GetBool(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            // GetItem throws if the item is missing or appears more than once, so the parse below
            // always sees exactly one item.
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                // Boolean.Parse accepts "True" or "False" in any case, with surrounding white
                // space. A null value throws ArgumentNullException, which this catch does not
                // wrap.
                return Boolean.Parse(cfg.ParamValue);
            }
            catch (FormatException ex)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.ParamValue, "boolean");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Paramvalue string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>int value of this ConfigItem's paramValue.</returns>
        public int GetInt(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                // The invariant culture keeps parsing the same whatever the host locale. A value
                // outside the Int32 range throws OverflowException, which this catch does not
                // wrap.
                return Int32.Parse(cfg.ParamValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.ParamValue, "integer");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Paramvalue string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>double value of this ConfigItem's paramValue.</returns>
        public double GetDouble(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                // The invariant culture means "1.5" parses the same on hosts whose locale uses a
                // comma as the decimal separator.
                return Double.Parse(cfg.ParamValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.ParamValue, "double");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Paramvalue string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>string value of this ConfigItem's paramValue.</returns>
        public string GetString(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            return cfg.ParamValue;
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetBool(int byteCode, bool newValue)
        {
            // Only the first file holding the item is updated, unlike GetItem, which throws when
            // an item appears in more than one file.
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    // The value is logged before it is set, so the log shows the attempt even if
                    // setting it fails.
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString());
                    cf.ConfigData.SetBool(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);

        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetInt(int byteCode, int newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString());
                    cf.ConfigData.SetInt(byteCode, newValue);
                    return;
                }
            }
        
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);

        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetDouble(int byteCode, double newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    // The invariant culture keeps the logged text the same as the stored text. For
                    // example, 0.25 is written as "0.25" on every host.
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString(CultureInfo.InvariantCulture));
                    cf.ConfigData.SetDouble(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetString(int byteCode, string newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue);
                    cf.ConfigData.SetString(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);

        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Default value string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>bool value of this ConfigItem's paramValue.</returns>
        public bool GetDefaultBool(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            // This reads DefaultValue, not ParamValue. The default is parsed with the same rules
            // as the current value.
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                return Boolean.Parse(cfg.DefaultValue);
            }
            catch (FormatException ex)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.DefaultValue, "default boolean");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Default value string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>int value of this ConfigItem's paramValue.</returns>
        public int GetDefaultInt(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                return Int32.Parse(cfg.DefaultValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                // The leading space in " default integer" becomes part of the error message text.
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.DefaultValue, " default integer");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Default value string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>double value of this ConfigItem's paramValue.</returns>
        public double GetDefaultDouble(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            try
            {
                return Double.Parse(cfg.DefaultValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigTypeErr, ex, fullName, cfg.DefaultValue, "default double");
            }
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema and convert its
        /// Default value string field to the appropriate type and return it.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>string value of this ConfigItem's paramValue.</returns>
        public string GetDefaultString(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem cfg = GetItem(byteCode);
            return cfg.DefaultValue;
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetDefaultBool(int byteCode, bool newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString());
                    cf.ConfigData.SetDefaultBool(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetDefaultInt(int byteCode, int newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString());
                    cf.ConfigData.SetDefaultInt(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetDefaultDouble(int byteCode, double newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue.ToString(CultureInfo.InvariantCulture));
                    cf.ConfigData.SetDefaultDouble(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);

        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema, set its 
        /// value correctly for the given type, and mark this DataSchema
        /// as modified.        
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        public void SetDefaultString(int byteCode, string newValue)
        {
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                if (cf.ConfigData.ContainsItem(byteCode))
                {
                    string fullName = ScannerLexicon.Instance[byteCode].FQName;
                    Logger.Instance.Log(LogMsgId.CommonCFSetItem, fullName, newValue);
                    cf.ConfigData.SetDefaultString(byteCode, newValue);
                    return;
                }
            }
            throw new ScannerException(UtilLibErrors.CommonConfigNotFound, ScannerLexicon.Instance[byteCode].FQName);
        }
        #endregion
        #region ToString
        /// <summary>
        /// Dump the CF file
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The main file is printed first and then printed again inside the loop, because the
            // dictionary also contains it.
            sb.AppendLine(Utils.Prepend(MainConfigFile.XMLFilePath, MainConfigFile.ConfigData.ToString()));
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            {
                sb.AppendLine(Utils.Prepend(cf.XMLFilePath, cf.ConfigData.ToString()));
            }
            // TrimEnd removes the final newline added by AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Display expects each dumped line to be comma-separated with at least 8 fields. Field 5
        /// is used as the label and field 7 as the value, and lines with fewer fields are skipped.
        /// </summary>
        public string Display(string name)
        {
            StringBuilder sb = new StringBuilder();
            StringReader sr = new StringReader(this.ToString());

            // figure out how long the longest paramName.type is
            int maxWidth = 0;
            // The first pass only measures the longest label so that the second pass can
            // right-align every label to that width. For example, labels "Gain" and "LaserPower"
            // give a width of 10, and "Gain" is padded to "      Gain".
            while (sr.Peek() != -1)
            {
                string[] line = sr.ReadLine().Split(',');
                if (line.Length >= 8)
                {
                    maxWidth = Math.Max(maxWidth, line[5].Length);
                }
            }

            sb.AppendLine(name.PadLeft(maxWidth));
            // The underline matches the length of the name and is padded to the same width as the
            // name above it.
            sb.AppendLine(new string('=', name.Length).PadLeft(maxWidth));

            // format each line
            sr = new StringReader(this.ToString());
            while (sr.Peek() != -1)
            {
                string[] line = sr.ReadLine().Split(',');
                if (line.Length >= 8)
                {
                    sb.AppendLine(line[5].PadLeft(maxWidth) + ": " + line[7]);
                }
            }

            return sb.ToString().TrimEnd();
        }

        #endregion // ToString
        #endregion // Public Interface

        #region Implementation
        /// <summary>
        /// Initialize a DataSchema object from an XML configuration file.
        /// Also validates the file against the current schema.
        /// </summary>
        /// <param name="xmlFilePath">file path to XML configuration file</param>
        public ConfigFile LoadConfigFile(string xmlFilePath, FtpUtilsClass FtpUtils)
        {
            ConfigFile config = null;

            // Setup XML validation
            XmlReaderSettings xrs = XRS();

            // Paths that start with "ftp" are loaded from the instrument. Every other path is read
            // from disk.
            if (xmlFilePath.StartsWith("ftp"))
            {
                // The "(Server)" placeholder in the path is replaced with the instrument's IP
                // address from FtpUtils.
                string testxmlFilePath = xmlFilePath.Replace("(Server)",FtpUtils.ipAddress);
                Logger.Instance.Log(LogMsgId.CommonCFLoad, testxmlFilePath);
                // load XML file
                try
                {
                    // No XMLValErrors check follows on this branch, so whether schema errors stop
                    // an FTP load depends on LoadConfigFileFTP.
                    config = FtpUtils.LoadConfigFileFTP(testxmlFilePath,xrs);

                }
                catch (Exception ftpex)
                {
                    throw new ScannerException(UtilLibErrors.CommonCFLoadFailed, ftpex, testxmlFilePath);
                }
                           

            }
            else
            {
                Logger.Instance.Log(LogMsgId.CommonCFLoad, xmlFilePath);
                config = new ConfigFile();
                // load XML file
                try
                {
                    using (XmlReader xmlFile = XmlReader.Create(xmlFilePath, xrs))
                    {
                        // Schema validation runs while the serializer reads. Errors are collected
                        // by the callback and do not throw here.
                        XmlSerializer cfgSerializer = new XmlSerializer(config.GetType());
                        config = (ConfigFile)(cfgSerializer.Deserialize(xmlFile));
                    }
                    // XMLFilePath is XmlIgnore'd, so it has to be set after deserializing or it
                    // would stay null.
                    config.XMLFilePath = xmlFilePath;
                }
                catch (Exception ex)
                {
                    throw new ScannerException(UtilLibErrors.CommonCFLoadFailed, ex, xmlFilePath);
                }

                // The whole file is read before the collected validation errors are checked. Only
                // the first error is reported.
                if (XMLValErrors.Count > 0)
                {
                    throw new ScannerException(UtilLibErrors.CommonCFInvalidXML, xmlFilePath, XMLValErrors[0].Trim());
                }              
            }            
           
            // add byteCode field to each config item
            foreach (ConfigItem cfg in config.ConfigData)
            {
                // Every item must exist in the lexicon. One unknown item rejects the whole file.
                if (!ScannerLexicon.Instance.ContainsFQName(cfg.FQName()))
                {
                    throw new ScannerException(UtilLibErrors.CommonCFMissingLexEntry, xmlFilePath, cfg.FQName());
                }
                // ByteCode is not stored in the XML, so it is filled in from the lexicon after
                // each load.
                cfg.ByteCode = ScannerLexicon.Instance[cfg.FQName()].ByteCode;
            }
            return config;
        }

        /// <summary>
        /// XRS also clears XMLValErrors, so each load starts with an empty error list. XRS must be
        /// called before every load, never shared across loads.
        /// </summary>
        public XmlReaderSettings XRS()
        {
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.ValidationType = ValidationType.Schema;
            XmlSchemaSet schemaSet = new XmlSchemaSet();

            XmlSchema s;
            // GetCallingAssembly returns the assembly that called XRS, so the schema resource is
            // looked up in that assembly.
            using (Stream st = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream("UtilLib.HostConfigMulti.xsd"))
            {
                s = XmlSchema.Read(st, null);
            }
            schemaSet.Add(s);
            xrs.Schemas = schemaSet;
            // The validation handler is needed so that schema errors are collected instead of
            // thrown as exceptions during reading.
            xrs.ValidationEventHandler += new ValidationEventHandler(XMLValidationCallBack);
            this.XMLValErrors.Clear();
            return xrs;
        }

        /// <summary>
        /// Files are keyed by path. The main file is included in this dictionary, not kept
        /// separately.
        /// </summary>
        protected Dictionary<string, ConfigFile> m_ConfigFiles = new Dictionary<string,ConfigFile>();


        /// <summary>
        /// Retrieve a ConfigItem.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>The ConfigItem.</returns>
        public ConfigItem GetItem(int byteCode)
        {
            string fullName = ScannerLexicon.Instance[byteCode].FQName;
            ConfigItem found = null;
            string path = "";
            // All files are scanned so that duplicates are caught. An item must appear exactly
            // once across all loaded files.
            foreach (ConfigFile cf in m_ConfigFiles.Values)
            { 
                IEnumerable<ConfigItem> items = cf.ConfigData.GetItems(byteCode);
                if (items.Count() != 0)
                {
                    if (items.Count() > 1)
                    {
                       // A duplicate within a single file is reported before a duplicate across
                       // files.
                       throw new ScannerException(UtilLibErrors.CommonConfigMultiple, fullName, cf.XMLFilePath);
                    }
                    if (found != null)
                    {
                        throw new ScannerException(UtilLibErrors.CommonConfigMultipleFiles, fullName, path, cf.XMLFilePath);
                    }
                    found = items.First();
                    path = cf.XMLFilePath; 
                }
            }
            if (found == null)
            {
                throw new ScannerException(UtilLibErrors.CommonConfigNotFound, fullName);
            }
            return found;
        }

        /// <summary>
        /// A line break is appended to each message. LoadConfigFile trims it off when it reports an
        /// error.
        /// </summary>
        private void XMLValidationCallBack(object sender, ValidationEventArgs e)
        {
            this.XMLValErrors.Add(e.Message + "\r\n");
        }       

        #endregion // Implementation

        /// <summary>
        /// The ScannerMethod attribute with LogMsgBuilder set marks this method as a builder of log
        /// message definitions.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Utilities;

            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFLoad, "Loading config file '{0}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFSaveAll, "Saving all modified configuration files."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFSave, "Saving config file '{0}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFAddItem, "Adding config item '{0}' with value '{1}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFSetItem, "Setting config item '{0}' with value '{1}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFDump, "Dumping config file '{0}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonCFRestore, "Restoring config file '{0}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonFirmwareValidating, "Validating {0} firmware package."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonFirmwareChecksum, "Firmware '{0}' checksum: file='{1}'; manifest='{2}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonFirmwareVersion, "Firmware version check: Released='{0}' Installed='{1}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, scope, (int)LogMsgId.CommonFirmwareUpload, "Uploading firmware file '{0}'."));

            // Format placeholders such as {0} and {1} must match the arguments passed to
            // Logger.Instance.Log for each id.
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning , scope, (int)LogMsgId.CommonCFNotFoundToSet, "Instrument ReadWrite config item '{0}' not found, a default value '{1}' is being set"));

            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonWrongFirmware, "The instrument is not running the current version of firmware."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFirmwareChecksumFailed, "{0} firmware package is invalid: Incorrect firmware checksum."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFirmwareVersionFailed, "Firmware version check failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFirmwareUpdateFailed, "Firmware update failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonAppConfigNotFound, "AppConfig file '{0}' not found."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonReadConfigNotFound, "Instrument ReadOnly config file '{0}' not found."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonReadWriteConfigNotFound, "Instrument ReadWriteDefault config file '{0}' not found."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFInvalidXML, "Load config file '{0}' failed: Config file XML is invalid; first validation error = '{1}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFMissingLexEntry, "Load config file '{0}' failed: Item '{1}' is not a member of the scanner lexicon."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigMultiple, "Retrieve config item '{0}' from file '{1}' failed: Multiple entries were found for this item."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigMultipleFiles, "Retrieve config item '{0}' failed: Multiple entries were found for this item in files '{1}' and '{2}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigNotFound, "Find config item '{0}' failed: Entry not found in any config file."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigTypeErr, "Parse config item '{0}' failed: String '{1}' could not be parsed to type '{2}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFLoadFailed, "Load config file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFtpRetrieveFailed, "FTP retrieve file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFtpStoreFailed, "FTP store file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFtpRenameFailed, "FTP rename file (directory) from '{0}' to '{1}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFtpDeleteFailed, "FTP delete file (directory) '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFtpMakeDirFailed, "FTP make directory '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFSaveFailed, "Save config file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFDumpFailed, "Dump config file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonCFRestoreFailed, "Restore config file '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonFTPConnectivityFailed, "FTP connectivity check failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigUpdateNotSupported, "Configuration update failed: Cannot update a configuration file that references additional files."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigUpdateRWDirFailed, "A problem was encountered updating the Read/Write config directory."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigUpdateFTPNotInit, "VersionCheck failed: FTPUtils has not been initialized."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigUpdateFailed, "Configuration update failed: Error message '{0}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, scope, (int)LogMsgId.CommonConfigUpdateFCFailed, "First connection check failed."));
        }
    }

    #region Nested Class
    /// <summary>
    /// This is the XML root of a config file. SubConfigFiles lists the other files the main file
    /// pulls in.
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-HostConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute("ConfigurationData", Namespace = "urn:Agilent-MicroArrayScanner-HostConfig-Schema", IsNullable = false)]
    public class ConfigFile
    {
        [System.Xml.Serialization.XmlElementAttribute("ConfigDataFile")]
        public List<string> SubConfigFiles { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ConfigItem")]
        public ConfigData ConfigData { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public string XMLFilePath { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool IsMainData { get; set; }

        #region Main Methods
        /// <summary>
        /// Save the SchemaData to a XML file or FTP server
        /// </summary>
        /// <param name="FtpUtils">FTP helper used for files on the instrument</param>
        public void Save(FtpUtilsClass FtpUtils)
        {
            // IsModified lives on ConfigData, so any setter on the data causes the whole file to
            // be rewritten.
            if (!this.ConfigData.IsModified)
            {
                // no changes since last save, no need to waste time writing the file
                return;
            }

            Logger.Instance.Log(LogMsgId.CommonCFSave, XMLFilePath);
            if (XMLFilePath.StartsWith("ftp"))
            {
                // Write it to a MemoryStream, then send that via FTP upload 
                SaveXMLFTP(XMLFilePath, FtpUtils);
            }
            else
            {
                // Write it to the local file system
                this.SaveXML(XMLFilePath);
            }
            // The flag is cleared only after a successful write. A failed save throws first and
            // leaves the flag set, so the file is retried on the next save.
            this.ConfigData.IsModified = false;
        }

        /// <summary>
        /// Save the SchemaData to a XML file on the local file system.
        /// </summary>
        public void SaveXML(string xmlFilePath)
        {
            if (File.Exists(xmlFilePath))
            {
                // A read-only flag would make XmlWriter.Create fail, so it is cleared first. This
                // also drops any other attributes the file had.
                if ((File.GetAttributes(xmlFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(xmlFilePath, FileAttributes.Normal);
                }
            }
            XmlWriterSettings xws = XWS();
            try
            {
                using (XmlWriter xmlFile = XmlWriter.Create(xmlFilePath, xws))
                {
                    XmlSerializer cfgSerializer = new XmlSerializer(this.GetType());
                    cfgSerializer.Serialize(xmlFile, this);                    
                }
            }
            catch (Exception ex)
            {                
                throw new ScannerException(UtilLibErrors.CommonCFSaveFailed, ex, xmlFilePath);
            }
        }

        /// <summary>
        /// Save the XML to a Stream and write the Stream via FTP
        /// </summary>
        private void SaveXMLFTP(string URI, FtpUtilsClass FtpUtils)
        {
            // The whole document is serialized into memory first, and only then uploaded. The
            // stream position is left at the end after writing.
            MemoryStream memStream = new MemoryStream();
            XmlWriterSettings xws = XWS();
            using (XmlWriter xmlFile = XmlWriter.Create((Stream)memStream, xws))
            {
                XmlSerializer cfgSerializer = new XmlSerializer(this.GetType());
                cfgSerializer.Serialize(xmlFile, this);
            }

            try
            {
                FtpUtils.SaveXMLFTP(URI, memStream);
            }
            catch (Exception ftpex)
            {
                throw new ScannerException(UtilLibErrors.CommonCFSaveFailed, ftpex, URI);
            }
        }

        private XmlWriterSettings XWS()
        {
            XmlWriterSettings uout = new XmlWriterSettings();
            uout.Indent = true;
            // NewLineOnAttributes puts each attribute on its own line, which keeps the saved files
            // easy to diff.
            uout.NewLineOnAttributes = true;
            uout.Encoding = Encoding.UTF8;

            return uout;
        }
        #endregion
    } // class ConfigFile
    #endregion

    #region Nested Class
    /// <summary>
    /// The collection serializes as repeated ConfigItem elements. Its XmlType namespace
    /// (ScanConfig) differs from its XmlRoot namespace (HostConfig).
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [System.Xml.Serialization.XmlRootAttribute("ConfigurationData", Namespace = "urn:Agilent-MicroArrayScanner-HostConfig-Schema", IsNullable = false)]
    public class ConfigData : ObservableCollection<ConfigItem>
    {
        public void SetBool(int byteCode, bool newValue)
        {
            // Writes bool.ToString(), which gives "True" or "False", and GetBool parses that back.
            this.GetItem(byteCode).ParamValue = newValue.ToString();
            this.IsModified = true;
        }

        public void SetInt(int byteCode, int newValue)
        {
            // int.ToString uses the current culture, unlike the invariant parsing in GetInt.
            this.GetItem(byteCode).ParamValue = newValue.ToString();
            this.IsModified = true;
        }

        public void SetDouble(int byteCode, double newValue)
        {
            this.GetItem(byteCode).ParamValue = newValue.ToString(CultureInfo.InvariantCulture);
            this.IsModified = true;
        }

        public void SetString(int byteCode, string newValue)
        {
            this.GetItem(byteCode).ParamValue = newValue;
            this.IsModified = true;
        }

        public void SetDefaultBool(int byteCode, bool newValue)
        {
            this.GetItem(byteCode).UpdateDefaultValue(newValue.ToString());
            this.IsModified = true;
        }

        public void SetDefaultInt(int byteCode, int newValue)
        {
            this.GetItem(byteCode).UpdateDefaultValue(newValue.ToString());
            this.IsModified = true;
        }

        public void SetDefaultDouble(int byteCode, double newValue)
        {
            this.GetItem(byteCode).UpdateDefaultValue(newValue.ToString(CultureInfo.InvariantCulture));
            this.IsModified = true;
        }

        public void SetDefaultString(int byteCode, string newValue)
        {
            this.GetItem(byteCode).UpdateDefaultValue(newValue);
            this.IsModified = true;
        }


        /// <summary>
        /// Not serialized, so IsModified is false after every load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool IsModified { get; set; }

        #region Main Methods
        /// <summary>
        /// Check if the configuration item with the given address exists in this ConfigData.
        /// </summary>
        /// <param name="byteCode">byteCode of requested ConfigItem</param>
        /// <returns></returns>
        public bool ContainsItem(int byteCode)
        {
            return this.GetItems(byteCode).Count() != 0;
        }

        public IEnumerable<ConfigItem> GetItems(int byteCode)
        {
            LexiconEntry lexEntry = ScannerLexicon.Instance[byteCode];
            // Items are matched on class, subsystem, parameter class and name rather than on the
            // stored ByteCode, so items added before their ByteCode is set are still found.
            return this.Where(cfg => (cfg.Class == lexEntry.ClassName) &&
                                     (cfg.SubSys == lexEntry.SubSystemName) &&
                                     (cfg.ParamClass == lexEntry.ParamClass) &&
                                     (cfg.ParamName == lexEntry.Name));
        }

        /// <summary>
        /// Retrieve a ConfigItem out of the config schema.
        /// </summary>
        /// <param name="byteCode">byteCode identifying the ConfigItem.</param>
        /// <returns>The ConfigItem.</returns>
        public ConfigItem GetItem(int byteCode)
        {
            // First throws InvalidOperationException when the item is missing, and it silently
            // takes the first of any duplicates.
            return this.GetItems(byteCode).First();
        }

        /// <summary>
        /// Display the data schema.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (ConfigItem f in this)
            {
                sb.AppendLine(f.ToString());
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Set all item values to their "default". Typically used after loading Instrument ReadOnly
        /// </summary>
        public void SetAllItemValuesToDefault()
        {
            // SetAllItemValuesToDefault does not set IsModified, so resetting values alone does
            // not cause a save.
            foreach (ConfigItem cfg in this)
            {
                cfg.SetValueToDefault();
            }
        }

        public void SetItemValueToDefault(int byteCode)
        {
            this.GetItem(byteCode).SetValueToDefault();
        }

        public void UpdateItemDefaultValue(int byteCode, string defValue)
        {
            this.GetItem(byteCode).UpdateDefaultValue(defValue);
        }
        #endregion

    } // class ConfigData
    #endregion

}// namespace
