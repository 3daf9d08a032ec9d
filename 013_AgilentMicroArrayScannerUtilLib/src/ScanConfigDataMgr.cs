/*
 * Base class for managers that load scan configuration XML files into ScanConfigData objects,
 * track which ones changed, and serialize the changed ones back. A derived class implements
 * LoadConfigFiles using LoadConfigData. That method resolves a sub-file's path against the main
 * file's directory, validates the XML against a schema embedded in the assembly, and checks the
 * type of the deserialized data. Results are kept in m_ConfigDataDict, keyed by full path. An edit
 * sets a ScanConfigData's IsModified flag, and SaveConfigFiles writes only those entries. The
 * class also supplies the MD5 helper used for item checksums and registers the log message texts
 * that the scanner exceptions and logger look up by code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using System.Reflection.Emit;

namespace Agilent.MicroArrayScanner.UtilLib
{
      public abstract class ScanConfigDataMgr
      {
            #region members

            /// <summary>
            /// Keyed by the resolved XML path. It holds the main file and each loaded sub-file, and
            /// it is the table that SaveConfigFiles and GetMainCfgData walk.
            /// </summary>
            protected Dictionary<string, ScanConfigData> m_ConfigDataDict = new Dictionary<string, ScanConfigData>();
            #endregion

            #region Properties
            /// <summary>
            /// Collects schema validation messages from the most recent read. Problems are gathered
            /// here rather than thrown, so a caller has to inspect this list to see them.
            /// </summary>
            public List<string> ValErrors { get; private set; }
            #endregion

            #region Overridables
            /// <summary>
            /// Implementations read the main file and, unless skipSubFiles is true, the sub-files
            /// it lists.
            /// </summary>
            public abstract void LoadConfigFiles(string xmlFile, bool skipSubFiles);
            #endregion

            #region methods
            public ScanConfigDataMgr()
                : base()
            {
                  ValErrors = new List<string>();
            }

            /// <summary>
            /// Writes only entries whose IsModified flag is set; files that were not changed are
            /// left alone on disk.
            /// </summary>
            public void SaveConfigFiles()
            {
                  ScanConfigData cfgData = null;
                  foreach (string xmlFile in m_ConfigDataDict.Keys)
                  {
                        cfgData = m_ConfigDataDict[xmlFile];
                        if (cfgData.IsModified == true)
                              SaveConfigData(cfgData);
                  }
            }

            //==========================================================================
            public static string GetMd5Sum(string str)
            {
                  // Returns the uppercase hex MD5 of the string's UTF-16 little-endian bytes. For
                  // example, "AB" becomes the four bytes 41 00 42 00, and the 16-byte hash becomes
                  // 32 hex characters. Each char is one UTF-16 code unit, so a buffer of Length
                  // times two bytes is exactly the right size.
                  Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
                  byte[] unicodeText = new byte[str.Length * 2];
                  enc.GetBytes(str.ToCharArray(), 0, str.Length, unicodeText, 0, true);

                  MD5 md5 = new MD5CryptoServiceProvider();
                  byte[] result = md5.ComputeHash(unicodeText);

                  // Build the final string
                  StringBuilder sb = new StringBuilder();
                  for (int i = 0; i < result.Length; i++)
                  {
                        // X2 pads each byte to two uppercase digits, so a byte of 0x0A gives 0A
                        // and the output length is always 32.
                        sb.Append(result[i].ToString("X2"));
                  }
                  return sb.ToString();
            }

            // Display the validation warning, error and exception messages.
            private void ValidationCallBack(object sender, ValidationEventArgs e)
            {
                  // The XmlReader calls this for each schema warning or error. Because a handler
                  // is attached, the reader reports problems here instead of throwing, and the
                  // messages only end up in ValErrors.
                  ValErrors.Add(e.Message + "\r\n");
            }

            /// <summary>
            /// An empty mainFileDir means filePath is the main file. Any other value marks a
            /// sub-file and is used to resolve its path.
            /// </summary>
            protected ScanConfigData LoadConfigData(string filePath, Type dataType, string mainFileDir)
            {
                  string xmlFile = filePath;
                  if (mainFileDir != "")
                  {
                        // file is a subfile: the Xml file path is last relative to the mainfile path unless
                        //     a full user/macro-expanded path is used.
                        xmlFile = Globals.Expand(xmlFile);
                        // Only a bare file name is placed in the main file's directory. With
                        // mainFileDir Cfg, Sub.xml becomes Cfg\Sub.xml, while a name that already
                        // has a directory part is kept as expanded.
                        if (Path.GetDirectoryName(xmlFile) == "")
                              xmlFile = string.Format("{0}\\{1}", mainFileDir, xmlFile);
                  }

                  // A missing file is reported through a ScannerException, whose constructor also
                  // writes the log entry.
                  if (File.Exists(xmlFile) == false)
                        throw new ScannerException(ScanConfigDataMgrLogMsg.e_FileNotFound, xmlFile);

                  ScanConfigData cfgData = new ScanConfigData();
                  XmlReaderSettings xmlSettings = XRS();
                  using (XmlReader rdr = XmlReader.Create(xmlFile, xmlSettings))
                  {
                        // The serializer targets ScanConfigData itself. The concrete type that
                        // ends up in ConfigData is decided by the XML content and checked below.
                        XmlSerializer serializer = new XmlSerializer(cfgData.GetType());

                        // Cleared again right before reading, after XRS has already cleared it, so
                        // only this file's validation messages are collected.
                        ValErrors.Clear();
                        cfgData = (ScanConfigData)serializer.Deserialize(rdr);
                  }

                  // Requires an exact type match: a derived type or a different section type in
                  // ConfigData throws, so a regions file passed to the package loader is rejected.
                  if (cfgData.ConfigData.GetType() != dataType)
                        throw new Exception(string.Format("Mismatched data type '{0}' found from specified Scan Configuration file '{1}",
                                                          dataType.ToString(), xmlFile));

                  // correct the path: 
                  //    Note: the deserialization process replaces the escape character.
                  cfgData.XmlFilePath = xmlFile;
                  // Main-file status comes only from whether a main directory was passed, not from
                  // the XML. GetMainCfgData, and through it the placement of new items, relies on
                  // this flag.
                  cfgData.IsMainFile = mainFileDir == "";
                  cfgData.IsModified = false;                         // reset data modification flag after XML deserialization

                  return cfgData;
            }

            /// <summary>
            /// Builds reader settings that validate against the schema embedded as the resource
            /// UtilLib.ScanConfig.xsd in the calling assembly, and routes findings to
            /// ValidationCallBack. A fresh schema set is read on every call.
            /// </summary>
            private XmlReaderSettings XRS()
            {
                  XmlReaderSettings xmlSettings = new XmlReaderSettings();
                  xmlSettings.ValidationType = ValidationType.Schema;

                  XmlSchemaSet xSchemaSet = new XmlSchemaSet();
                  XmlSchema xSchema;
                  Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream("UtilLib.ScanConfig.xsd");
                  using (stream)
                  {
                        xSchema = XmlSchema.Read(stream, null);
                  }
                  xSchemaSet.Add(xSchema);

                  xmlSettings.Schemas = xSchemaSet;
                  xmlSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                  ValErrors.Clear();

                  return xmlSettings;
            }

            /// <summary>
            /// These defaults throw NotImplementedException, so a manager that adds, removes or
            /// locates items must override them.
            /// </summary>
            protected virtual void AddConfigDataItem(object itemObj)
            {
                  throw new NotImplementedException();
            }

            protected virtual void RemoveConfigDataItem(string itemName)
            {
                  throw new NotImplementedException();
            }

            protected void SaveConfigData(ScanConfigData cfgData)
            {
                  SaveConfigData(cfgData, cfgData.XmlFilePath);
            }

            /// <summary>
            /// Overwrites xmlFile with the serialized cfgData, indented, with each attribute on its
            /// own line.
            /// </summary>
            protected void SaveConfigData(ScanConfigData cfgData, string xmlFile)
            {
                  // A read-only target is made writable first. Setting Normal replaces all of the
                  // file's attributes, not only the read-only bit.
                  if (File.Exists(xmlFile))
                  {
                        // Remove the read-only property.
                        if ((File.GetAttributes(xmlFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                              File.SetAttributes(xmlFile, FileAttributes.Normal);
                  }

                  XmlWriterSettings xmlSettings = new XmlWriterSettings();
                  xmlSettings.Indent = true;
                  xmlSettings.NewLineOnAttributes = true;
                  // XmlWriter.Create creates or truncates the file, and the using block closes it
                  // even if serialization throws.
                  using (XmlWriter wWriter = XmlWriter.Create(xmlFile, xmlSettings))
                  {
                        XmlSerializer serializer = new XmlSerializer(cfgData.GetType());
                        serializer.Serialize(wWriter, cfgData);
                  }
            }

            /// <summary>
            /// Returns the first entry marked IsMainFile, or null when nothing has been loaded yet.
            /// </summary>
            protected ScanConfigData GetMainCfgData()
            {
                  ScanConfigData mainCfgData = null;
                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (cfgData.IsMainFile)
                        {
                              mainCfgData = cfgData;
                              break;
                        }
                  }
                  return mainCfgData;
            }

            /// <summary>
            /// Derived classes map an item back to the loaded file that holds it.
            /// </summary>
            protected virtual ScanConfigData GetCfgData(object cfgItem)
            {
                  throw new NotImplementedException();
            }

            /// <summary>
            /// Registers each message text under its numeric code, Info entries first and then
            /// Error entries, all with Subsystem scope. The placeholders {0}, {1} and {2} are
            /// filled from the parameters later passed with that code.
            /// </summary>
            [ScannerMethod(LogMsgBuilder = true)]
            public static void BuildLogMsgs()
            {
                  LogMsg.LogScope scope = LogMsg.LogScope.Subsystem;

                  LogMsg.LogLevel level = LogMsg.LogLevel.Info;
                  LogMsgs.Add(new LogMsg(level, scope, 201592321, "Getting scan protocols from cached data file '{0}'."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592322, "Getting scan regions from cached data file '{0}'."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592323, "Getting chip packages from cached data file '{0}'."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592325, "Adding scan protocol '{0}' to cached data file."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592326, "Updating scan protocol '{0}' to cached data file."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592324, "Locking scan protocol '{0}'."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592329, "Adding scan region '{0}' to cached data file."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592330, "Updating scan region '{0}'."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592327, "Removing scan protocol '{0}' from cached data file."));
                  LogMsgs.Add(new LogMsg(level, scope, 201592331, "Removing scan region '{0}' from cached data file."));

                  // Texts that begin with {0} read as an operation name followed by the item, so
                  // their first parameter is expected to be a verb such as Get or Add.
                  LogMsg.LogLevel errorLevel = LogMsg.LogLevel.Error;
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588997, "No scan protocols have been loaded."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589002, "{0} scan protocol '{1}' failed: Protocol not found."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589003, "{0} scan protocol '{1}' failed: A protocol with the same name already exists."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588999, "{0} scan protocol '{1}' failed: Protocol is locked."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588998, "{0} scan protocol '{0}' failed: Agilent protocols cannot be saved."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589000, "Save scan protocol '{0}' failed: XML validation failed."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589001, "{0} scan protocol '{1}' failed: Region '{2}' not found."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589008, "{0} scan region '{1}' failed: Region not found."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589009, "{0} scan region '{1}' failed: A region with the same name already exists."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589005, "Save scan region '{0}' failed: Agilent regions cannot be saved."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589006, "Save scan region '{1}' failed: XML validation failed."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589010, "Save scan region '{0}' failed: Region is referenced by protocol '{1}'."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589007, "{0} scan region '{1}' failed: Chip package '{2}' not found."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589011, "{0} chip package '{1}' failed: package not found."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589012, "{0} chip package '{1}' failed: A package with the same name already exists."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588994, "Get all scan protocols from cached data file failed."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588995, "Get all scan regions from cached data file failed."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588996, "Get all chip packages from cached data file failed."));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201588993, "Load scan configuration file '{0}' failed: File not found."));
                  // These three corruption messages use UserLog rendering. They take a list of
                  // item names first and the file path second.
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589013, "Scan protocol {0} cannot be loaded from the scan configuration file '{1}': File data corrupted (or an invalid scan region is used).", LogMsg.LogRendering.UserLog));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589014, "Scan region {0} cannot be loaded from the scan configuration file '{1}': File data corrupted (or an invalid scan chip package is used).", LogMsg.LogRendering.UserLog));
                  LogMsgs.Add(new LogMsg(errorLevel, scope, 201589015, "Scan chip package {0} cannot be loaded from the scan configuration file '{1}': File data corrupted.", LogMsg.LogRendering.UserLog));
            }
            #endregion
      }
}
