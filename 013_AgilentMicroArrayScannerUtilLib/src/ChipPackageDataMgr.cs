/*
 * Keeps the chip package definitions read from an XML scan configuration file and the sub-files it
 * lists, indexed by package name, and writes changes back to disk. LoadConfigFiles must run first.
 * It reads the main file through the base class loader and drops packages whose stored MD5
 * checksum is missing or does not match. Only after that does it replace the cached file table and
 * name table. GetPackage hands out clones. AddPackage stamps a fresh checksum, puts the package
 * into the main file's list and the name table together, and saves every file flagged as modified.
 * The base class's per-file table and this class's name table hold the same package instances, and
 * lookups by name use one while file searches and saves use the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib
{
      //==========================================================================
      //===============                                             ==============
      //===============  ChipPackageDataMgr                         ==============
      //===============                                             ==============
      //==========================================================================
      public class ChipPackageDataMgr : ScanConfigDataMgr
      {
            #region Properties
            /// <summary>
            /// Maps each package name to the cached package object that also sits in one loaded
            /// file's package list. Because it is the same reference, GetCfgData and
            /// RemoveConfigDataItem can find the file that owns it.
            /// </summary>
            protected Dictionary<string, ChipPackageClass> PackageDict { get; private set; }

            /// <summary>
            /// A live view of the dictionary keys, so it reflects later loads, adds and removals
            /// rather than being a snapshot.
            /// </summary>
            public Dictionary<string, ChipPackageClass>.KeyCollection PackageNames
            {
                  get { return PackageDict.Keys; }
            }

            public int Count
            {
                  get { return PackageDict.Count; }
            }
            #endregion

            #region Methods
            //==============           Construction/Initialization          ==============

            public ChipPackageDataMgr()
                : base()
            {
                  // Starts empty, so HasPackage returns false and Count is 0 until LoadConfigFiles
                  // runs.
                  PackageDict = new Dictionary<string, ChipPackageClass>();
            }

            //==============           Public methods             ==============

            public override void LoadConfigFiles(string xmlFile, bool skipSubFiles)
            {
                  // An empty main directory marks this as the main file. A missing file or a root
                  // data type other than ChipPackages throws here, before any cached state is
                  // touched.
                  ScanConfigData cfgData = LoadConfigData(xmlFile, typeof(ChipPackages), "");
                  // Invalid packages are removed from the deserialized list before it is indexed.
                  // They never reach the dictionary, and they are left out when that file is next
                  // saved.
                  ValidatePackageData(cfgData);

                  // Both tables are cleared only after the new main file has loaded and been
                  // checked, so a failure on the main file leaves the previous contents in place.
                  m_ConfigDataDict.Clear();
                  PackageDict.Clear();

                  m_ConfigDataDict.Add(cfgData.XmlFilePath, cfgData);    // add main config file
                  LoadPackageDict(((ChipPackages)cfgData.ConfigData).Packages);

                  if (skipSubFiles == false)
                  {
                        // Sub-file names without a directory part are placed under this directory
                        // by LoadConfigData.
                        string mainFileDir = Path.GetDirectoryName(cfgData.XmlFilePath);
                        foreach (string subFileName in ((ChipPackages)(cfgData.ConfigData)).PackageFiles)
                        {
                              // Blank entries in the sub-file list are skipped.
                              if (subFileName != "")
                              {
                                    ScanConfigData subFileData = LoadConfigData(subFileName, typeof(ChipPackages), mainFileDir);
                                    m_ConfigDataDict.Add(subFileData.XmlFilePath, subFileData);       // add to a data file list
                                    // If a package name was already loaded from the main file or
                                    // an earlier sub-file, LoadPackageDict throws and the tables
                                    // stay partly filled.
                                    LoadPackageDict(((ChipPackages)(subFileData.ConfigData)).Packages);
                              }
                        }
                  }
            }

            public bool HasPackage(string packageName)
            {
                  return PackageDict.ContainsKey(packageName);
            }

            /// <summary>
            /// Throws for an unknown name instead of returning null.
            /// </summary>
            public ChipPackageClass GetPackage(string packageName)
            {
                  if (PackageDict.ContainsKey(packageName) == false)
                        throw new ScannerException(ChipPackageDataMgrLogMsg.e_PackageNotFound, "Get", packageName);

                  // return a copy of the object because optimization involves changing the package settings, and
                  //     we don't want to alter the cached package settings in this class.
                  return (ChipPackageClass)PackageDict[packageName].Clone();
            }

            /// <summary>
            /// The checksum is computed from the package's ToString text, which is the same text
            /// ValidatePackageData checks on the next load. It is set on the caller's object even
            /// when the add then fails on a duplicate name.
            /// </summary>
            public void AddPackage(ChipPackageClass package)
            {
                  package.Checksum = ScanConfigDataMgr.GetMd5Sum(package.ToString());

                  ChipPackageClass newPackage = (ChipPackageClass)package.Clone();
                  // Stores the caller's object itself in the main file's list and in the
                  // dictionary, so the caller and the cache share one instance.
                  AddConfigDataItem(package);
                  // Writes every file flagged as modified, and after this add that includes the
                  // main file.
                  SaveConfigFiles();
            }


            //==============           Private methods             ==============

            protected void LoadPackageDict(List<ChipPackageClass> packages)
            {
                  // load packages into dictionary
                  foreach (ChipPackageClass pack in packages)
                  {
                        // Names must be unique across the main file and all sub-files; the first
                        // duplicate throws with the operation label Load.
                        if (PackageDict.ContainsKey(pack.Name) == false)
                        {
                              PackageDict.Add(pack.Name, pack);
                        }
                        else
                              throw new ScannerException(ChipPackageDataMgrLogMsg.e_PackageAlreadyExists, "Load", pack.Name);
                  }
            }

            /// <summary>
            /// Works on the deserialized list in place. A package is invalid when its Checksum is
            /// null or differs from the MD5 of its ToString text. Invalid packages are removed and
            /// reported in one log entry instead of being thrown.
            /// </summary>
            protected void ValidatePackageData(ScanConfigData pckageConfigData)
            {
                  List<ChipPackageClass> PackageList = ((ChipPackages)pckageConfigData.ConfigData).Packages;
                  List<ChipPackageClass> invalidPackageList = new List<ChipPackageClass>();
                  foreach (ChipPackageClass pack in PackageList)
                  {
                        if (pack.Checksum != null)
                        {
                              if (pack.Checksum.Equals(ScanConfigDataMgr.GetMd5Sum(pack.ToString()))== false)
                                    invalidPackageList.Add(pack);
                        }
                        else
                              invalidPackageList.Add(pack);
                  }

                  // remove invalid package
                  if (invalidPackageList.Count > 0)
                  {
                        // Builds a readable list of names. For invalid packages A, B and C the
                        // loop yields 'A', 'B' and 'C'; for two it yields 'A' and 'B'; for one it
                        // yields just 'A'.
                        string packageNames = string.Empty;
                        int i = 0;
                        foreach (ChipPackageClass pack in invalidPackageList)
                        {
                              if (i > 0)
                              {
                                    if (i == invalidPackageList.Count - 1)
                                          packageNames += " and ";
                                    else
                                          packageNames += ", ";
                              }
                              packageNames += string.Format("'{0}'", pack.Name);
                              // Removes from the original list while looping over the separate
                              // invalid list, so the loop's own enumeration is not disturbed.
                              PackageList.Remove(pack);
                              i++;
                        }
                        Logger.Instance.Log(ChipPackageDataMgrLogMsg.e_PackageDataCorrupted, packageNames, pckageConfigData.XmlFilePath);
                  }
            }

            /// <summary>
            /// Finds the loaded file that holds the given package by searching each file's list.
            /// The first match wins, and no match throws a package-not-found error.
            /// </summary>
            protected override ScanConfigData GetCfgData(object cfgItem)
            {
                  if ((cfgItem is ChipPackageClass) == false)
                        throw new Exception(string.Format("A ChipPackageClass object is expected: specified is a type of '{0}' object", cfgItem.GetType().ToString()));

                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ChipPackages)(cfgData.ConfigData)).Packages.Contains((ChipPackageClass)cfgItem) == true)
                              return cfgData;
                  }

                  throw new ScannerException(ChipPackageDataMgrLogMsg.e_PackageNotFound, "Get", ((ChipPackageClass)cfgItem).Name);
            }

            /// <summary>
            /// New packages always go into the main file, never into a sub-file. A duplicate name
            /// throws before either table changes.
            /// </summary>
            protected override void AddConfigDataItem(object itemObj)
            {
                  string packName = ((ChipPackageClass)itemObj).Name;
                  if (PackageDict.ContainsKey(packName))
                        throw new ScannerException(ChipPackageDataMgrLogMsg.e_PackageAlreadyExists, "Add", packName);

                  ScanConfigData mainCfgData = GetMainCfgData();
                  ((ChipPackages)mainCfgData.ConfigData).Packages.Add((ChipPackageClass)itemObj);
                  PackageDict.Add(packName, (ChipPackageClass)itemObj);
                  mainCfgData.IsModified = true;
            }

            /// <summary>
            /// Looks up the cached instance by name, then removes it from every file whose list
            /// contains it and flags those files as modified. Saving is left to the caller.
            /// </summary>
            protected override void RemoveConfigDataItem(string itemName)
            {
                  if (PackageDict.ContainsKey(itemName) == false)
                        throw new ScannerException(ChipPackageDataMgrLogMsg.e_PackageNotFound, "Remove", itemName);

                  ChipPackageClass chipPackage = PackageDict[itemName];

                  foreach (ScanConfigData cfgData in m_ConfigDataDict.Values)
                  {
                        if (((ChipPackages)(cfgData.ConfigData)).Packages.Contains(chipPackage))
                        {
                              PackageDict.Remove(itemName);
                              ((ChipPackages)(cfgData.ConfigData)).Packages.Remove(chipPackage);
                              cfgData.IsModified = true;
                        }
                  }
            }

            #endregion
      }
}
