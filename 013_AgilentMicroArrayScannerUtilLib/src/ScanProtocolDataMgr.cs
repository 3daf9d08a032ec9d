/*
 * Keeps the scan protocols of one main XML file and the sub files it lists. ProtocolDict maps each
 * name to its cached object, and the inherited m_ConfigDataDict keeps each loaded file, whose
 * Protocols list holds the same objects. Loading needs the region manager already loaded, because
 * each protocol is bound to its region and checked against its MD5 checksum before it enters the
 * cache. Add, update and remove each log a line, change both the cache and the owning file's list,
 * mark that file modified, then call SaveConfigFiles; readers get clones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
      //==========================================================================
      //===============                                             ==============
      //===============  ScanProtocolDataMgr                        ==============
      //===============                                             ==============
      //==========================================================================

      /// <summary>
      /// Cache of the scan protocols of a main protocols file and its sub files. Each protocol is
      /// bound to its scan region (taken from the region manager) when it is loaded.
      /// </summary>
      public class ScanProtocolDataMgr : ScanConfigDataMgr
      {
            #region Properties
            /// <summary>
            /// Source of the regions that protocols are bound to. It is set by the constructor and
            /// checked for null only when data is validated.
            /// </summary>
            private ScanRegionDataMgr RegionMgr { get; set; }
            /// <summary>
            /// Holds the same objects as the files' Protocols lists, so a change made through one
            /// is seen through the other.
            /// </summary>
            protected Dictionary<string, ScanProtocolClass> ProtocolDict { get; private set; }

            /// <summary>
            /// A live view of the dictionary keys: it follows later adds and removes, and
            /// enumerating it while the dictionary changes throws.
            /// </summary>
            public Dictionary<string, ScanProtocolClass>.KeyCollection ProtocolNames
            {
                  get { return ProtocolDict.Keys; }
            }

            public int Count
            {
                  get { return ProtocolDict.Count; }
            }
            #endregion

            #region public methods

            /// <summary>
            /// The region manager is stored as given. A null one lets construction succeed but
            /// makes LoadConfigFiles throw in ValidateProtocolData.
            /// </summary>
            public ScanProtocolDataMgr(ScanRegionDataMgr regionMgr)
            {
                  ProtocolDict = new Dictionary<string, ScanProtocolClass>();
                  RegionMgr = regionMgr;
            }

            /// <summary>
            /// Loads the main protocol file and, unless skipSubFiles is set, each sub file it
            /// lists. The region manager must already be loaded.
            /// </summary>
            public override void LoadConfigFiles(string xmlFile, bool skipSubFiles)
            {
                  // The main file is read and validated before the caches are cleared, so a
                  // failure here leaves the previously loaded protocols in place.
                  ScanConfigData scanConfigData = LoadConfigData(xmlFile, typeof(ScanProtocols), "");
                  ValidateProtocolData(scanConfigData);

                  // From here on the caches are rebuilt. If a sub file fails to load or a name
                  // repeats, they keep only what was added before the failure.
                  m_ConfigDataDict.Clear();
                  ProtocolDict.Clear();

                  // Keyed by the path LoadConfigData returns; Dictionary.Add throws if two files
                  // give the same path.
                  m_ConfigDataDict.Add(scanConfigData.XmlFilePath, scanConfigData);    // add main config file
                  LoadProtocolDict(((ScanProtocols)scanConfigData.ConfigData).Protocols);

                  if (skipSubFiles == false)
                  {
                        // Each sub file is given the main file's directory as the third argument,
                        // where the main file was given an empty string.
                        string mainFileDir = Path.GetDirectoryName(scanConfigData.XmlFilePath);
                        foreach (string subFile in ((ScanProtocols)scanConfigData.ConfigData).ProtocolFiles)
                        {
                              // Empty entries in the ProtocolFiles list are skipped.
                              if (subFile != "")
                              {
                                    ScanConfigData cfgData = LoadConfigData(subFile, typeof(ScanProtocols), mainFileDir);
                                    ValidateProtocolData(cfgData);
                                    m_ConfigDataDict.Add(cfgData.XmlFilePath, cfgData);
                                    // Throws if a sub file repeats a name already loaded from the
                                    // main file or from an earlier sub file.
                                    LoadProtocolDict(((ScanProtocols)cfgData.ConfigData).Protocols);
                              }
                        }
                  }
            }

            public bool HasProtocol(string protocolName)
            {
                  return ProtocolDict.ContainsKey(protocolName);
            }

            /// <summary>
            /// These lookups read the cached object directly and throw e_ProtocolNotFound, with the
            /// action "Get", for an unknown name.
            /// </summary>
            public bool IsProtocolLocked(string protocolName)
            {
                  return GetCachedProtocol("Get", protocolName).IsLocked;
            }

            public bool IsAgilentProtocol(string protocolName)
            {
                  return GetCachedProtocol("Get", protocolName).AgilentDefined;
            }

            public string GetRegionName(string protocolName)
            {
                  return GetCachedProtocol("Get", protocolName).ScanRegionName;
            }

            /// <summary>
            /// Returns a copy, so callers can change it without touching the cache.
            /// </summary>
            public ScanProtocolClass GetProtocol(string protocolName)
            {
                  return (ScanProtocolClass)GetCachedProtocol("Get", protocolName).Clone();
            }

            /// <summary>
            /// New protocols go into the main file; the name must be unused and the region known.
            /// </summary>
            public void AddProtocol(ScanProtocolClass protocol)
            {
                  // Logged before any check, so a rejected add still leaves its info line.
                  Logger.Instance.Log(ScanProtocolDataMgrLogMsg.i_AddProtocol, protocol.Name);
                  // Copied so the caller's object is not the one cached.
                  ScanProtocolClass newProtocol = new ScanProtocolClass(protocol);
                  BindRegion("Add", newProtocol, protocol.ScanRegionName);
                  // The checksum is computed after the region is bound, the same order
                  // ValidateProtocolData uses, so both compute it over the same state.
                  newProtocol.Checksum = ScanConfigDataMgr.GetMd5Sum(newProtocol.ToStringForValidation());
                  // Throws e_ProtocolAlreadyExists for a name already in use; the region check has
                  // already passed by then.
                  AddConfigDataItem(newProtocol);
                  SaveConfigFiles();
            }

            /// <summary>
            /// The protocol must exist; the cached instance is overwritten in place.
            /// </summary>
            public void UpdateProtocol(ScanProtocolClass protocol)
            {
                  Logger.Instance.Log(ScanProtocolDataMgrLogMsg.i_UpdateProtocol, protocol.Name);
                  // Looked up first, so an unknown name throws e_ProtocolNotFound before the
                  // region is checked.
                  ScanProtocolClass cachedProtocol = GetCachedProtocol("Update", protocol.Name);
                  ScanProtocolClass newProtocol = new ScanProtocolClass(protocol);
                  BindRegion("Update", newProtocol, protocol.ScanRegionName);
                  newProtocol.Checksum = ScanConfigDataMgr.GetMd5Sum(newProtocol.ToStringForValidation());

                  // Copying into the cached object keeps its reference in the file's Protocols
                  // list, which GetCfgData needs to find the owning file.
                  cachedProtocol.Copy(newProtocol);
                  GetCfgData(cachedProtocol).IsModified = true;
                  SaveConfigFiles();
            }

            public void RemoveProtocol(string protocolName)
            {
                  Logger.Instance.Log(ScanProtocolDataMgrLogMsg.i_RemoveProtocol, protocolName);
                  // Throws e_ProtocolNotFound for an unknown name before anything is saved.
                  RemoveConfigDataItem(protocolName);
                  SaveConfigFiles();
            }

            #endregion

            #region private methods

            private ScanProtocolClass GetCachedProtocol(string action, string protocolName)
            {
                  // The action names the operation in the exception, for example "Update" from
                  // UpdateProtocol.
                  if (ProtocolDict.ContainsKey(protocolName) == false)
                        throw new ScannerException(ScanProtocolDataMgrLogMsg.e_ProtocolNotFound, action, protocolName);
                  return ProtocolDict[protocolName];
            }

            /// <summary>
            /// Attaches a copy of the named region (with its chip package) to the protocol.
            /// </summary>
            private void BindRegion(string action, ScanProtocolClass protocol, string regionName)
            {
                  // A null region name counts as unknown, and HasRegion is then not called.
                  if (regionName == null || RegionMgr.HasRegion(regionName) == false)
                        throw new ScannerException(ScanProtocolDataMgrLogMsg.e_ProtocolRegionNotFound, action, protocol.Name, regionName);
                  protocol.ScanRegion = RegionMgr.GetRegion(regionName);
            }

            /// <summary>
            /// Binds each protocol to its region and removes (and logs) the protocols whose region
            /// is unknown or whose checksum does not match. Nothing is thrown.
            /// </summary>
            protected void ValidateProtocolData(ScanConfigData protocolConfigData)
            {
                  // The list comes from the file's own data, so protocols removed below are
                  // removed from the file contents, not just skipped.
                  List<ScanProtocolClass> protocolList = ((ScanProtocols)protocolConfigData.ConfigData).Protocols;

                  // Thrown as a plain Exception rather than a ScannerException, and before any
                  // protocol is inspected.
                  if (RegionMgr == null)
                        throw new Exception("Failed to validate ScanProtocol data: Invalid ScanRegion data manager");

                  List<ScanProtocolClass> invalidProtocolList = new List<ScanProtocolClass>();
                  foreach (ScanProtocolClass protocol in protocolList)
                  {
                        string regionName = protocol.ScanRegionName;
                        // A protocol with an unknown region is dropped without a checksum check.
                        if (regionName == null || RegionMgr.HasRegion(regionName) == false)
                        {
                              invalidProtocolList.Add(protocol);
                              continue;
                        }
                        protocol.ScanRegion = RegionMgr.GetRegion(regionName);
                        // A missing checksum counts as a mismatch. A mismatched protocol is still
                        // bound and reset here, but it is removed below.
                        if (protocol.Checksum == null
                            || protocol.Checksum.Equals(ScanConfigDataMgr.GetMd5Sum(protocol.ToStringForValidation())) == false)
                              invalidProtocolList.Add(protocol);
                        // loaded data is not a change
                        protocol.IsModified = false;
                  }

                  // The names are joined for one log line: one name gives 'A', two give 'A' and
                  // 'B', three give 'A', 'B' and 'C'.
                  if (invalidProtocolList.Count > 0)
                  {
                        string protocolNames = string.Empty;
                        int i = 0;
                        foreach (ScanProtocolClass protocol in invalidProtocolList)
                        {
                              if (i > 0)
                              {
                                    if (i == invalidProtocolList.Count - 1)
                                          protocolNames += " and ";
                                    else
                                          protocolNames += ", ";
                              }
                              protocolNames += string.Format("'{0}'", protocol.Name);
                              // Removing from protocolList is allowed here because the loop walks
                              // invalidProtocolList, a separate list.
                              protocolList.Remove(protocol);
                              i++;
                        }
                        // One log entry per file. Nothing here marks the file modified for the
                        // removal.
                        Logger.Instance.Log(ScanProtocolDataMgrLogMsg.e_ProtocolDataCorrupted, protocolNames, protocolConfigData.XmlFilePath);
                  }
            }

            /// <summary>
            /// Adds to the main file's list and to the name dictionary together, after a duplicate
            /// check against every loaded file.
            /// </summary>
            protected override void AddConfigDataItem(object itemObj)
            {
                  string protocolName = ((ScanProtocolClass)itemObj).Name;
                  if (ProtocolDict.ContainsKey(protocolName))
                        throw new ScannerException(ScanProtocolDataMgrLogMsg.e_ProtocolAlreadyExists, "Add", protocolName);

                  // The same reference goes into the main file's list and into ProtocolDict, so
                  // later updates through either one reach both.
                  ScanConfigData mainCfgData = GetMainCfgData();
                  ((ScanProtocols)mainCfgData.ConfigData).Protocols.Add((ScanProtocolClass)itemObj);
                  ProtocolDict.Add(protocolName, (ScanProtocolClass)itemObj);
                  mainCfgData.IsModified = true;
            }

            protected override void RemoveConfigDataItem(string itemName)
            {
                  ScanProtocolClass protocol = GetCachedProtocol("Remove", itemName);

                  // Every file is searched with List.Contains. Each file that holds the protocol
                  // loses it and is marked modified.
                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ScanProtocols)(cfgData.ConfigData)).Protocols.Contains(protocol))
                        {
                              // Dictionary.Remove of a missing key returns false, so a second
                              // matching file does not throw here.
                              ProtocolDict.Remove(itemName);
                              ((ScanProtocols)(cfgData.ConfigData)).Protocols.Remove(protocol);
                              cfgData.IsModified = true;
                        }
                  }
            }

            protected override ScanConfigData GetCfgData(object cfgItem)
            {
                  // The owning file is found by list membership, so the argument must be the
                  // cached instance, as UpdateProtocol passes.
                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ScanProtocols)(cfgData.ConfigData)).Protocols.Contains((ScanProtocolClass)cfgItem))
                              return cfgData;
                  }
                  throw new ScannerException(ScanProtocolDataMgrLogMsg.e_ProtocolNotFound, "Get", ((ScanProtocolClass)cfgItem).Name);
            }

            /// <summary>
            /// Protocol names must be unique across the main file and all sub files.
            /// </summary>
            protected void LoadProtocolDict(List<ScanProtocolClass> protocols)
            {
                  // A duplicate throws with the action "Load" partway through, leaving the earlier
                  // protocols of this list in the dictionary.
                  foreach (ScanProtocolClass protocol in protocols)
                  {
                        if (ProtocolDict.ContainsKey(protocol.Name))
                              throw new ScannerException(ScanProtocolDataMgrLogMsg.e_ProtocolAlreadyExists, "Load", protocol.Name);
                        ProtocolDict.Add(protocol.Name, protocol);
                  }
            }
            #endregion
      }
}
