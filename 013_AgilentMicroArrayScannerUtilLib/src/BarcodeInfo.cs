/*
 * Defines the per-design settings record and a keyed table of them that is stored as XML.
 * `BarcodeInfo` validates its own design ID and protocol name through `IDataErrorInfo`.
 * `BarcodeInfoList` keys these records by `InputBarcode` in `AmadidMap`. `LoadAmadidInfo` fills
 * the map from `Globals.AmadidSettingsFilePath` and drops any record that fails validation or
 * names a protocol unknown to the given `ScanProtocolDataMgr`. `SaveAmadidInfo` writes the whole
 * map back to the same file, and `AddNewBarcodeInfo` can trigger that save after an insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using System.ComponentModel;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// One design's stored settings plus transient scan details; only the members without
    /// `[XmlIgnore]` are written by `BarcodeInfoList`'s XML serializer.
    /// </summary>
    public class BarcodeInfo : Observable, System.ComponentModel.IDataErrorInfo
    {

        /// <summary>
        /// Design ID and the key under which `BarcodeInfoList` stores this record; the indexer
        /// requires it to be non-empty, at most six characters and parseable as an `Int32`.
        /// </summary>
        public string InputBarcode { get; set; }

        /// <summary>
        /// Excluded from XML, like every property marked this way, so it holds its default after a
        /// load.
        /// </summary>
        [XmlIgnore]
        public ScanStateType sst { get; set; }



        /// <summary>
        /// Persisted; a load keeps this record only if `ScanProtocolDataMgr.HasProtocol` accepts
        /// this name.
        /// </summary>
        public string PreferredProtocolName { get; set; }

        [XmlIgnore]
        public bool SlideHasBeenAnnotated { get; set; }

        [XmlIgnore]
        public string PreferredWorkflowName { get; set; }

        [XmlIgnore]
        public List<string> PossibleWorkflows { get; set; }
        

        [XmlIgnore]
        public int NumberOfScans { get; set; }

        [XmlIgnore]
        public string DesignName { get; set; }

        /// <summary>
        /// Persisted alongside `InputBarcode` and `PreferredProtocolName`; of the properties
        /// declared here, only these three are written.
        /// </summary>
        public string DesignDescription { get; set; }

        [XmlIgnore]
        public string ArrayFormat { get; set; }

        [XmlIgnore]
        public string ApplicationType { get; set; }

        [XmlIgnore]
        public int NumberOfPacks { get; set; }

        /// <summary>
        /// Creates the list up front so callers can add workflows without a null check.
        /// </summary>
        public BarcodeInfo()
        {
            PossibleWorkflows = new List<string>();
        }

        /// <summary>
        /// `MemberwiseClone` is shallow, so the clone and the original share the same
        /// `PossibleWorkflows` list instance.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }

        public override void Copy(object source)
        {

        }
        #region IDataErrorInfo Members

        /// <summary>
        /// Returns an error text for the named property, or an empty string when it is valid or is
        /// not one of the two checked properties.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "InputBarcode")
                {
                    // The checks run in order. For example, "1234567" fails the length test, and
                    // "12a45" passes the length test but fails `TryParse`.
                    if (InputBarcode == null || InputBarcode == String.Empty)
                        return "Design ID cannot be null or empty";
                    else if (InputBarcode.Length > 6)
                        return "Design ID should be a Five or Six digit number";
                    else
                    {
                        int Value;
                        // Only parseability is tested, so any text `Int32.TryParse` accepts within
                        // six characters passes.
                        if (!Int32.TryParse(InputBarcode, out Value))
                            return "Design ID can not contain characters, it should be only a number";
                    }
                }
                if (columnName == "PreferredProtocolName")
                {
                    if (PreferredProtocolName == null || PreferredProtocolName == String.Empty)
                        return "Scan Protocol cannot be null or empty";
                }
                // An empty string means "no error" both to `IDataErrorInfo` consumers and to the
                // `Error` property below.
                return "";
            }
        }

        /// <summary>
        /// Combines the indexer's result for every property `TypeDescriptor` reports into one
        /// comma-separated text; it is empty only when every property is valid.
        /// </summary>
        public string Error
        {
            get
            {
                StringBuilder errorMessages = new StringBuilder();
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(this))
                {
                    var validationResult = this[pd.Name];
                    // Separators are added only between messages. For example, two failures yield
                    // "A, B" with no leading comma.
                    if (validationResult != String.Empty)
                        errorMessages.Append((errorMessages.Length != 0 ? ", " : "") + validationResult);
                }
                return errorMessages.ToString();
            }
        }
       
        #endregion IDataErrorInfo Members
    }

    
    
    
    
    
    /// <summary>
    /// In-memory table of `BarcodeInfo` records keyed by design ID, mirrored to the XML file at
    /// `Globals.AmadidSettingsFilePath`.
    /// </summary>
    public class BarcodeInfoList

    {
        //
        // Public interface functions
        //
        public Dictionary<string, BarcodeInfo> AmadidMap;
        /// <summary>
        /// `AmadidMap` is also public, so callers can read and change it directly as well as
        /// through these methods.
        /// </summary>
        public BarcodeInfoList()
        {
            // Construct the collection
            AmadidMap = new Dictionary<string, BarcodeInfo>();
        }

        

        /// <summary>
        /// The map is not cleared first, so reloading records already present makes
        /// `Dictionary.Add` throw; call `Clear` before a reload. A missing file leaves the map
        /// unchanged.
        /// </summary>
        public void LoadAmadidInfo(ScanProtocolDataMgr ScanProtocolDataMgr)
        {
            if (File.Exists(Globals.AmadidSettingsFilePath))
            {
                XmlSerializer serializer 
                    = new XmlSerializer(typeof(List<BarcodeInfo>));
                TextReader tr = new StreamReader(Globals.AmadidSettingsFilePath);
                List<BarcodeInfo> tempList = (List<BarcodeInfo>)serializer.Deserialize(tr);
                tr.Close();
                BarcodeInfo info;
                for (int i = 0; i < tempList.Count; i++)
                {
                    info = tempList[i];
                    // A record is kept only if its `Error` is empty and its protocol is known;
                    // this also guarantees a non-empty key for the `Add` below.
                    if (((info.Error == null) || (info.Error == String.Empty)) 
                        && ScanProtocolDataMgr.HasProtocol(info.PreferredProtocolName))
                    {
                        // Duplicate design IDs within the file make `Add` throw an
                        // `ArgumentException`, which ends the load part-way.
                        AmadidMap.Add(tempList[i].InputBarcode, tempList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the file with every value in the map; record order follows the dictionary's
        /// enumeration order.
        /// </summary>
        public void SaveAmadidInfo()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<BarcodeInfo>));
            TextWriter tw = new StreamWriter(Globals.AmadidSettingsFilePath);
            serializer.Serialize(tw, AmadidMap.Values.ToList<BarcodeInfo>());
            tw.Close();
        }

        
        /// <summary>
        /// Returns the live dictionary, so changes made through it show up in this list.
        /// </summary>
        public Dictionary<string, BarcodeInfo> GetAmadidMap()
        {
            return AmadidMap;
        }

        /// <summary>
        /// Returns false for a null or empty barcode or one already in the map. No validation runs
        /// here, so a record that fails the indexer checks is saved but later filtered out by
        /// `LoadAmadidInfo`.
        /// </summary>
        public bool AddNewBarcodeInfo(string Barcode, string Protocol, string Description, bool bSerialize)
        {

            bool bstatus = true;
            if (Barcode != null && Barcode != String.Empty)
            {
                // Only a new key is inserted; an existing record is never overwritten.
                if (!AmadidMap.ContainsKey(Barcode))
                {
                    BarcodeInfo binfo = new BarcodeInfo();
                    binfo.InputBarcode = Barcode;
                    binfo.PreferredProtocolName = Protocol;
                    binfo.DesignDescription = Description;
                    AmadidMap.Add(binfo.InputBarcode, binfo);
                    if (bSerialize == true)
                    {
                        SaveAmadidInfo();
                    }
                }
                else
                {
                    bstatus = false;
                }
            }
            else
            {
                bstatus = false;
            }



            return bstatus;
        }

        /// <summary>
        /// Guards against null because `ContainsKey` throws `ArgumentNullException` on a null key.
        /// </summary>
        public bool IsBarcodeInfoPresent(string Barcode)
        {
            if (Barcode == null)
                return false;

            return AmadidMap.ContainsKey(Barcode);
        }

        /// <summary>
        /// Unlike `IsBarcodeInfoPresent`, there is no null guard here, so a null barcode throws
        /// from `ContainsKey`.
        /// </summary>
        public bool GetBarcodeInfo(string Barcode, out BarcodeInfo info)
        {
            // Sets `info` to the stored record and returns true when the key exists; otherwise
            // sets `info` to null and returns false.
            if (AmadidMap.ContainsKey(Barcode))
            {
                return AmadidMap.TryGetValue(Barcode, out info);
            }

            info = null;
            return false;
        }

        public void Clear()
        {
            AmadidMap.Clear();
        }

        /// <summary>
        /// Extracts a design ID from a scanned barcode by its two-digit prefix, and returns null
        /// for null input or any other prefix.
        /// </summary>
        public string ResolveAMADID(string barcode)
        {
            if (barcode != null)
            {
                // "2512345678" gives `Substring(2, 5)` = "12345", and "1612345678" gives
                // `Substring(1, 6)` = "612345". A barcode shorter than start plus length makes
                // `Substring` throw `ArgumentOutOfRangeException`.
                if (barcode.StartsWith("25"))     // Currently 5 digits only
                    return barcode.Substring(2, 5);
                else if (barcode.StartsWith("16"))     // Currently 6 digits only
                    return barcode.Substring(1, 6);
            }
            return null;
        }

    }

}
