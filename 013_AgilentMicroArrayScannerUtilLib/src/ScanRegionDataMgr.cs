/*
 * Keeps scan region definitions from an XML scan configuration file and its sub-files, indexed by
 * region name, and ties each region to a chip package supplied by a ChipPackageDataMgr. The
 * package manager must be loaded before LoadConfigFiles runs here. Validation drops any region
 * whose package name is unknown or whose stored checksum does not match, and attaches a package
 * copy to every region it keeps. Queries throw for unknown names, and GetRegion hands out clones.
 * AddRegion, UpdateRegion and RemoveRegion change the cached objects, flag the file that owns them
 * as modified and save immediately. The base class's per-file table and RegionDict hold the same
 * region instances, which is how a region's owning file is found.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
      //==========================================================================
      //===============                                             ==============
      //===============  ScanRegionDataMgr                          ==============
      //===============                                             ==============
      //==========================================================================

      public class ScanRegionDataMgr : ScanConfigDataMgr
      {
            #region Properties
            /// <summary>
            /// The source of package existence checks and package copies. This class neither loads
            /// it nor creates it.
            /// </summary>
            private ChipPackageDataMgr PackageMgr { get; set; }
            /// <summary>
            /// Each value is the same instance that sits in one loaded file's region list.
            /// </summary>
            protected Dictionary<string, ScanRegionClass> RegionDict { get; private set; }

            /// <summary>
            /// A live key view, not a snapshot.
            /// </summary>
            public Dictionary<string, ScanRegionClass>.KeyCollection RegionNames
            {
                  get { return RegionDict.Keys; }
            }

            public int Count
            {
                  get { return RegionDict.Count; }
            }
            #endregion

            #region public methods

            /// <summary>
            /// A null packageMgr is accepted here, but it makes ValidateRegionData throw on the
            /// first load.
            /// </summary>
            public ScanRegionDataMgr(ChipPackageDataMgr packageMgr)
            {
                  RegionDict = new Dictionary<string, ScanRegionClass>();
                  PackageMgr = packageMgr;
            }

            public override void LoadConfigFiles(string xmlFile, bool skipSubFiles)
            {
                  // The main file is read and validated before the tables are cleared, so a
                  // failure at this stage keeps the previous regions.
                  ScanConfigData scanConfigData = LoadConfigData(xmlFile, typeof(ScanRegions), "");
                  ValidateRegionData(scanConfigData);

                  m_ConfigDataDict.Clear();
                  RegionDict.Clear();

                  m_ConfigDataDict.Add(scanConfigData.XmlFilePath, scanConfigData);    // add main config file
                  LoadRegionDict(((ScanRegions)scanConfigData.ConfigData).Regions);

                  if (skipSubFiles == false)
                  {
                        // Sub-files with bare names are looked up in the main file's directory.
                        string mainFileDir = Path.GetDirectoryName(scanConfigData.XmlFilePath);
                        ScanConfigData cfgData = null;
                        foreach (string subFile in ((ScanRegions)(scanConfigData.ConfigData)).RegionFiles)
                        {
                              if (subFile != "")
                              {
                                    cfgData = LoadConfigData(subFile, typeof(ScanRegions), mainFileDir);
                                    // Each sub-file's regions are checked against the package
                                    // manager and their checksums before they are indexed, the
                                    // same as the main file's.
                                    ValidateRegionData(cfgData);
                                    m_ConfigDataDict.Add(cfgData.XmlFilePath, cfgData);		// add to a data file list
                                    // A region name repeated across files makes LoadRegionDict
                                    // throw, and the files indexed before it stay indexed.
                                    LoadRegionDict(((ScanRegions)cfgData.ConfigData).Regions);
                              }
                        }
                  }
            }

            public bool HasRegion(string regionName)
            {
                  return RegionDict.ContainsKey(regionName);
            }

            /// <summary>
            /// This method and the two lookups after it read the cached object directly. They throw
            /// for unknown names rather than returning a default.
            /// </summary>
            public bool IsRegionLocked(string regionName)
            {
                  if (RegionDict.ContainsKey(regionName) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Get", regionName);
                  return RegionDict[regionName].IsLocked;
            }

            public bool IsAgilentRegion(string regionName)
            {
                  if (RegionDict.ContainsKey(regionName) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Get", regionName);
                  return RegionDict[regionName].AgilentDefined;
            }

            public string GetChipPackageName(string regionName)
            {
                  if (RegionDict.ContainsKey(regionName) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Get", regionName);
                  return RegionDict[regionName].ChipPackageName;
            }

            public ScanRegionClass GetRegion(string regionName)
            {
                  if (RegionDict.ContainsKey(regionName) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Get", regionName);

                  // return a copy of the object because optimization involves changing the regions' 
                  //     settings, and we don't want to alter the cached region settings in this class.
                  return (ScanRegionClass)RegionDict[regionName].Clone();
            }

            /// <summary>
            /// Changes an existing region in place, so anyone holding the cached instance sees the
            /// change. The region must already exist, and its package name must be known to the
            /// package manager.
            /// </summary>
            public void UpdateRegion(ScanRegionClass region)
            {
                  if (RegionDict.ContainsKey(region.Name) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Update", region.Name);
                  if (PackageMgr.HasPackage(region.ChipPackage.Name) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_ChipPackNotFound, "Update", region.Name, region.ChipPackage.Name);

                  // Fetches a fresh package copy from the manager, so the cached region does not
                  // share the package object the caller passed in.
                  ChipPackageClass package = PackageMgr.GetPackage(region.ChipPackage.Name);
                  package.Equals(region.ChipPackage);

                  // The checksum is computed from the caller's region text before the values are
                  // copied into the cached instance.
                  region.Checksum = ScanConfigDataMgr.GetMd5Sum(region.ToString());
                        
                  ScanRegionClass cachedRegion = RegionDict[region.Name];
                  cachedRegion.Copy(region);
                  // Assigned after Copy, so the cached region ends up with the manager's package
                  // copy whatever Copy did with the caller's package.
                  cachedRegion.ChipPackage = package;
                  // Flags whichever loaded file holds this region, which may be a sub-file, so the
                  // save below rewrites that file.
                  GetCfgData(cachedRegion).IsModified = true;

                  SaveConfigFiles();
            }

            /// <summary>
            /// A new region needs a known package. The duplicate-name check happens later, in
            /// AddConfigDataItem, after the checksum has already been set on the caller's object.
            /// </summary>
            public void AddRegion(ScanRegionClass region)
            {
                  if (PackageMgr.HasPackage(region.ChipPackage.Name) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_ChipPackNotFound, "Add", region.Name, region.ChipPackage.Name);

                  ChipPackageClass package = PackageMgr.GetPackage(region.ChipPackage.Name);
                  package.Equals(region.ChipPackage);
 
                  region.Checksum = ScanConfigDataMgr.GetMd5Sum(region.ToString());

                  ScanRegionClass newRegion = (ScanRegionClass)region.Clone();
                  newRegion.ChipPackage = package;
                  // Stores the caller's object itself in the main file's list and in the
                  // dictionary, so the caller and the cache share one instance.
                  AddConfigDataItem(region);
                  SaveConfigFiles();
            }

            /// <summary>
            /// Removes the region from every file that lists it and saves those files. An unknown
            /// name throws before anything changes.
            /// </summary>
            public void RemoveRegion(string regionName)
            {
                  RemoveConfigDataItem(regionName);
                  SaveConfigFiles();
            }

            #endregion

            #region private methods

            /// <summary>
            /// Edits the deserialized list in place. Bad regions are dropped rather than thrown,
            /// and they are reported in a single log entry that names them and the file.
            /// </summary>
            protected void ValidateRegionData(ScanConfigData regionConfigData)
            {
                  List<ScanRegionClass> regionList = ((ScanRegions)regionConfigData.ConfigData).Regions;

                  if (PackageMgr == null)
                        throw new Exception("Failed to validate ScanRegion data: Invalid ChipPackage data manager");

                  // remove invalid region
                  // Note: validation can only be done after the ChipPackage files are loaded
                  List<ScanRegionClass> invalidRegionList = new List<ScanRegionClass>();
                  foreach (ScanRegionClass region in regionList)
                  {
                        // A region whose package name is unknown is dropped without its checksum
                        // being checked.
                        if (PackageMgr.HasPackage(region.ChipPackageName) == false)
                        {
                              invalidRegionList.Add(region);
                              continue;
                        }
                        else
                              region.ChipPackage = PackageMgr.GetPackage(region.ChipPackageName);
                        // The package copy is attached before the checksum comparison, so the
                        // comparison runs on the region with its package already set.
                        if (region.Checksum != null)
                        {
                              if (region.Checksum.Equals(ScanConfigDataMgr.GetMd5Sum(region.ToString())) == false)
                                    invalidRegionList.Add(region);
                        }
                        else
                              invalidRegionList.Add(region);
                  }

                  if (invalidRegionList.Count > 0)
                  {
                        // Uses the same name list format as the package check: three bad regions
                        // X, Y and Z give 'X', 'Y' and 'Z'.
                        string regionNames = string.Empty;
                        int i = 0;
                        foreach (ScanRegionClass region in invalidRegionList)
                        {
                              if (i > 0)
                              {
                                    if (i == invalidRegionList.Count - 1)
                                          regionNames += " and ";
                                    else
                                          regionNames += ", ";
                              }
                              regionNames += string.Format("'{0}'", region.Name);
                              // Removes from the original list, not from the list being looped
                              // over.
                              regionList.Remove(region);
                              i++;
                        }
                        Logger.Instance.Log(ScanRegionDataMgrLogMsg.e_RegionDataCorrupted, regionNames, regionConfigData.XmlFilePath);
                  }
            }

            /// <summary>
            /// New regions always go into the main file. A duplicate name throws before either
            /// table changes.
            /// </summary>
            protected override void AddConfigDataItem(object itemObj)
            {
                  string regionName = ((ScanRegionClass)itemObj).Name;
                  if (RegionDict.ContainsKey(regionName))
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionAlreadyExists, "Add", regionName);

                  ScanConfigData mainCfgData = GetMainCfgData();
                  ((ScanRegions)mainCfgData.ConfigData).Regions.Add((ScanRegionClass)itemObj);
                  RegionDict.Add(regionName, (ScanRegionClass)itemObj);
                  mainCfgData.IsModified = true;
            }

            /// <summary>
            /// Removes the region from each file whose list contains the cached instance and flags
            /// each such file as modified. Saving is left to RemoveRegion.
            /// </summary>
            protected override void RemoveConfigDataItem(string itemName)
            {
                  if (RegionDict.ContainsKey(itemName) == false)
                        throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Remove", itemName);

                  ScanRegionClass scanRegion = RegionDict[itemName];

                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ScanRegions)(cfgData.ConfigData)).Regions.Contains(scanRegion))
                        {
                              RegionDict.Remove(itemName);
                              ((ScanRegions)(cfgData.ConfigData)).Regions.Remove(scanRegion);
                              cfgData.IsModified = true;
                        }
                  }
            }

            /// <summary>
            /// Returns the first loaded file whose region list contains the item. A non-region
            /// argument or no match throws.
            /// </summary>
            protected override ScanConfigData GetCfgData(object cfgItem)
            {
                  if ((cfgItem is ScanRegionClass) == false)
                        throw new Exception(string.Format("A ScanRegionClass object is expected: specified is a type of '{0}' object", cfgItem.GetType().ToString()));

                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ScanRegions)(cfgData.ConfigData)).Regions.Contains((ScanRegionClass)cfgItem) == true)
                              return cfgData;
                  }

                  throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionNotFound, "Get", ((ScanRegionClass)cfgItem).Name);
            }

            /// <summary>
            /// Names must be unique across all loaded files. On a duplicate, the regions added so
            /// far stay in the dictionary.
            /// </summary>
            protected void LoadRegionDict(List<ScanRegionClass> regions)
            {
                  // load regions into dictionary
                  foreach (ScanRegionClass reg in regions)
                  {
                        if (RegionDict.ContainsKey(reg.Name) == true)
                              throw new ScannerException(ScanRegionDataMgrLogMsg.e_RegionAlreadyExists, "Load", reg.Name);

                        RegionDict.Add(reg.Name, reg);
                  }
            }
            #endregion
      }
}
