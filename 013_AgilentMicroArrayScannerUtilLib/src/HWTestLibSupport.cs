/*
 * Writes HTML test reports and summaries, dumps trace data to text files, and tracks part and
 * serial numbers of a tested unit and its sub-units. SetupSummary recreates a group folder and
 * starts the static summary buffer; each test runs SetupReport, writes results and ends with
 * CloseReport; CloseSummary then flushes the buffer. GenerateSessionSummary links each group
 * summary with a verdict read back from its markup and, for self tests, builds a record from
 * selected test codes. Sub-unit pairs sit in a static table keyed by part number, fed by callers
 * and by an external query program.
 */
namespace Agilent.MicroArrayScanner.UtilLib
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Hardware Test Library Support
    /// </summary>
    public partial class HWTestLibSupport
    {
#region DataContainer
        /// <summary>
        /// To facilitate dumping the hw debug variables into data files 
        /// </summary>
        public class DataContainer
        {
            /// <summary>
            /// Item count of the most recently stored collection. It is fixed when StoreThis runs
            /// and bounds GetNextItem. Before any StoreThis it is 0, so the first GetNextItem
            /// throws the bounds exception.
            /// </summary>
            public int Size { get; private set; }
            /// <summary>
            /// Read cursor for GetNextItem. It is set back to 0 by every StoreThis and by Reset.
            /// </summary>
            private int indx;
            /// <summary>
            /// Chooses whether GetNextItem reads the array field or the list field for the current
            /// type.
            /// </summary>
            private bool IsArry;
            /// <summary>
            /// Selects which pair of fields GetNextItem reads. Storing a different type switches
            /// this, and the fields of the previous type are simply no longer read.
            /// </summary>
            private string myType;
            private List<string> myStringList;
            private List<int> myIntList;
            private List<double> myDoubleList;
            private string[] myStringArry;
            private int[] myIntArry;
            private double[] myDoubleArry;
            /// <summary>
            /// Keeps the caller's list itself rather than a copy, so changes to its items show
            /// through. Size still stays at the count taken here, so items added later are never
            /// read.
            /// </summary>
            public void StoreThis(List<string> data)
            {
                indx = 0;
                myType = "string";
                IsArry = false;
                myStringList = data;
                Size = data.Count;
            }
            public void StoreThis(List<int> data)
            {
                indx = 0;
                myType = "int";
                IsArry = false;
                myIntList = data;
                Size = data.Count;
            }
            public void StoreThis(List<double> data)
            {
                indx = 0;
                myType = "double";
                IsArry = false;
                myDoubleList = data;
                Size = data.Count;
            }
            public void StoreThis(string[] data)
            {
                indx = 0;
                IsArry = true;
                myType = "string";
                myStringArry = data;
                Size = data.Length;
            }
            public void StoreThis(int[] data)
            {
                indx = 0;
                IsArry = true;
                myType = "int";
                myIntArry = data;
                Size = data.Length;
            }
            public void StoreThis(double[] data)
            {
                indx = 0;
                IsArry = true;
                myType = "double";
                myDoubleArry = data;
                Size = data.Length;
            }
            /// <summary>
            /// Returns the item at the cursor as text and advances the cursor. For an int array {3,
            /// 7}, the first call gives "3", the second "7", and the third throws because the
            /// cursor has reached Size.
            /// </summary>
            public string GetNextItem()
            {
                string ret = string.Empty;
                if (indx < Size)
                {
                    switch (myType)
                    {
                        case "string":
                            ret = IsArry ? myStringArry[indx] : myStringList[indx];
                            break;
                        case "int":
                            int intVal = IsArry ? myIntArry[indx] : myIntList[indx];
                            ret = intVal.ToString();
                            break;
                        case "double":
                            double dblVal = IsArry ? myDoubleArry[indx] : myDoubleList[indx];
                            // The invariant culture always writes '.' as the decimal point, so a
                            // value never brings in a ',' that would split a column in a
                            // comma-delimited dump.
                            ret = dblVal.ToString(CultureInfo.InvariantCulture);
                            break;
                        default:
                            throw new Exception("Data Container Class Uninitialized");
                    }
                    indx++;
                }
                else
                {
                    throw new Exception("Data Container Array Bounds Exceeded");
                }

                return ret;
            }
            /// <summary>
            /// Rewinds the cursor so the same data can be written again, for example by a second
            /// DumpTraceData call.
            /// </summary>
            public void Reset()
            {
                indx = 0;
            }
        }
#endregion

        /// <summary>
        /// test aborted flag for test programs to set
        /// </summary>
        public static bool TestAborted { get; set; }

        /// <summary>
        /// Writes one value per line using default number formatting. The ".txt" extension is added
        /// to fileName, and an existing file with that name is overwritten.
        /// </summary>
        public void DumpData2File(List<double> data, string fileName)
        {
            //ideally should check cmdline args before creating any files
            if (!Directory.Exists("C:\\Data"))
                Directory.CreateDirectory("C:\\Data");
            StreamWriter sWriter = new StreamWriter(string.Format("C:\\Data\\{0}.txt", fileName));
            foreach (double d in data)
            {
                sWriter.WriteLine(string.Format("{0}", d));
            }
            sWriter.Close();
        }

        /// <summary>
        /// Records the unit's numbers and writes them as two summary lines. The summary buffer must
        /// already have been opened by SetupSummary.
        /// </summary>
        public void UpdateDutInformation(string partNum, string serialNum)
        {
            DutSerialNumberString = serialNum;
            DutPartNumberString = partNum;
            WriteSummaryResult(string.Format("DUT PartNumber: {0}", DutPartNumberString));
            WriteSummaryResult(string.Format("DUT SerialNumber: {0}", DutSerialNumberString));
        }

        /// <summary>
        /// Without a parent part number this writes the plain DUT lines. With one, it writes SUBDUT
        /// entries in the form GetHWSubDutNameAndPnSn parses, for example "SUBDUT Board
        /// SerialNumber: X1". Either way the pair is then entered in the sub-unit table.
        /// </summary>
        public void UpdateDutInformationEx(string testGrpName, string partNum, string serialNum, string parentPn)
        {
            DutSerialNumberString = serialNum;
            DutPartNumberString = partNum;
            if (parentPn == null || parentPn == string.Empty)
            {
                WriteSummaryResult(string.Format("DUT PartNumber: {0}", partNum));
                WriteSummaryResult(string.Format("DUT SerialNumber: {0}", serialNum));
            }
            else
            {
                WriteSummaryResult(string.Format("{0} {1} {2} {3}", HWSubDutEntryKey, testGrpName, HWDutSnEntryKey, serialNum));
                WriteSummaryResult(string.Format("{0} {1} {2} {3}", HWSubDutEntryKey, testGrpName, HWDutPnEntryKey, partNum));
            }
            // Runs even in the no-parent case, so the unit is always stored and, while enabled,
            // its children are queried.
            UpdateHWTestDutPnSnInfo(partNum, serialNum, testGrpName, parentPn);
        }

        /// <summary>
        /// Defaults to true, which places group folders under the session folder instead of
        /// directly under the test output directory.
        /// </summary>
        private bool UseSessionLocation = true;
        public bool UseSession { get { return UseSessionLocation; } set { UseSessionLocation = value; } }

        /// <summary>
        /// Falls back to the global output directory when the root is empty or does not exist. The
        /// session path gets a new timestamp on every call, but no folder is created here.
        /// </summary>
        public static void UpdateSessionInfo(string testOutputRootDir, string testSetName, string sessionDesc)
        {
            if (testOutputRootDir == "" || !Directory.Exists(testOutputRootDir))
                testOutputRootDir = Globals.TestOutputDir;

            m_HdwTestSessionPath = string.Format("{0}\\Session_{1}_{2}", testOutputRootDir, testSetName, Globals.TimeStamp());
            SessionDesc = sessionDesc;
            SessionName = testSetName;
            // Clearing the group name lets the next SetupReport adopt its own summary name as the
            // current group.
            m_CurGroupSummaryFloderName = string.Empty;
        }

        public static void UpdateSessionDesc(string sessionDesc)
        {
            SessionDesc = sessionDesc;
        }

        /// <summary>
        /// Emits an opening font tag into the current report. Pair it with ClearReportFont, because
        /// nothing closes the tag automatically.
        /// </summary>
        public void SetReportFont(int size)
        {
            string fontLine = "<font size=\"" + size + "\">";
            SWReport.WriteLine(fontLine);
        }

        public void ClearReportFont()
        {
            SWReport.WriteLine("</font>");
        }

        /// <summary>
        /// SerialNumber is used by every header. The time, host and operator values replace the
        /// live environment values only in the global summary written next, since
        /// GenerateGlobalSummary clears UseSuppliedParams afterwards.
        /// </summary>
        public void SupplyParams(string serial, DateTime timeStamp, string hostID, string operatr, string summaryPath)
        {
            SerialNumber = serial;
            TimeStamp = timeStamp;
            MachineName = hostID;
            UserName = operatr;
            SummaryPath = summaryPath;
            UseSuppliedParams = true;
        }

        /// <summary>
        /// Writes one column per container under its label. The row count is the smallest container
        /// Size: with sizes 5 and 3, three rows are written and the rest stay unread. Each
        /// container is read from its current cursor, so call Reset before reusing one.
        /// </summary>
        public void DumpTraceData(string fileName, string[] labels, DataContainer[] datas)
        {
            char delim = '\t'; //Default output as tab delimited file
            // The match is case-sensitive per spelling, so only ".csv" or ".CSV" switches to
            // commas; any other casing keeps tabs.
            if (fileName.Contains(".csv") || fileName.Contains(".CSV")) 
                delim = ',';   //If option is specified then output as comma delimited file

            int labelCount = labels.Length;
            if (labelCount == datas.Length)
            {
                // Takes the first container as the starting minimum, so at least one container is
                // expected.
                int size = datas[0].Size;
                for (int idx = 1; idx < datas.Length; idx++)
                {
                    if (datas[idx].Size < size)
                        size = datas[idx].Size;
                }

                try
                {
                    // Only the file-name part of fileName is kept, and the file always lands in
                    // the current OutputFolder.
                    using (TextWriter tw = new StreamWriter(OutputFolder + "\\" + Path.GetFileName(fileName)))
                    {
                        for (int l = 0; l < labelCount; l++)
                        {
                            tw.Write(labels[l]);
                            if (l == labelCount - 1)
                                tw.WriteLine();
                            else
                                tw.Write(delim);
                        }
                        for (int i = 0; i < size; i++)
                        {
                            for (int d = 0; d < labelCount; d++)
                            {
                                tw.Write(datas[d].GetNextItem());
                                if (d == labelCount - 1)
                                    tw.WriteLine();
                                else
                                    tw.Write(delim);
                            }
                        }
                        tw.Close();
                    }
                }
                catch (Exception err)
                {
                    // Any write or read failure, including the bounds exception from GetNextItem,
                    // is rethrown with just its message added.
                    throw new Exception("Data File Dump Output Error:" + err.Message);
                }
            }
            else
            {
                // Each label must pair with exactly one container. A mismatch throws before any
                // file is created.
                throw new Exception("Data File Dump Label Column Count Mismatch");
            }
        }

        /// <summary>
        /// Loads MfgPartNums.csv only on the first lookup, mapping first-column values to
        /// second-column values. Load errors are swallowed, and the table then stays as far as it
        /// got, because it is no longer null. Lookup is exact, and an unknown name gives an empty
        /// string.
        /// </summary>
        public static string GetHWDutPartNumberFromName(string dutName)
        {
            if (m_HWDutPartNumbers == null)
            {
                m_HWDutPartNumbers = new Dictionary<string, string>();
                try
                {
                    // Reads from the read-only config directory. A missing file leaves the table
                    // empty for the rest of the process.
                    string filePath = Globals.ReadOnlyConfigDir + "\\" + "MfgPartNums.csv";
                    if (File.Exists(filePath))
                    {
                        // "Name" or "PN" can be the key column.
                        Dictionary<string, List<string>> content = Stats.LoadCSVTable(filePath);
                        // Dictionary must have 2 entries: "Name" and "PN".
                        if (content.Keys.Count == 2)
                        {
                            string[] keys = content.Keys.ToArray();
                            // Store items in both rows
                            for (int i = 0; i < content[keys[0]].Count; i++)
                            {
                                // Add throws on a repeated first-column value. The catch below
                                // then keeps only the rows loaded before it.
                                m_HWDutPartNumbers.Add(content[keys[0]][i], content[keys[1]][i]);
                            }
                        }
                    }
                }
                catch
                { }
            }
            if (m_HWDutPartNumbers.Keys.Count == 0 || !m_HWDutPartNumbers.Keys.Contains(dutName))
                return string.Empty;
            else
                return m_HWDutPartNumbers[dutName];
        }

        /// <summary>
        /// Shares the lazy table with GetHWDutPartNumberFromName but searches its values instead.
        /// The scan is linear and case-insensitive, returns the first matching key, and gives an
        /// empty string when no value matches.
        /// </summary>
        public static string GetHWDutNameFromPartNumber(string dutPn)
        {
            if (m_HWDutPartNumbers == null)
            {
                m_HWDutPartNumbers = new Dictionary<string, string>();
                try
                {
                    string filePath = Globals.ReadOnlyConfigDir + "\\" + "MfgPartNums.csv";
                    if (File.Exists(filePath))
                    {
                        // "Name" or "PN" can be the key column.
                        Dictionary<string, List<string>> content = Stats.LoadCSVTable(filePath);
                        // Dictionary can only have 2 entries: "Name" and "PN".
                        if (content.Keys.Count == 2)
                        {
                            string[] keys = content.Keys.ToArray();
                            // Store items in both rows
                            for (int i = 0; i < content[keys[0]].Count; i++)
                            {
                                m_HWDutPartNumbers.Add(content[keys[0]][i], content[keys[1]][i]);
                            }
                        }
                    }
                }
                catch
                { }
            }
            // Enumeration order decides which name is returned when several names share one part
            // number.
            foreach (string key in m_HWDutPartNumbers.Keys)
            {
                if (string.Compare(m_HWDutPartNumbers[key], dutPn, true) == 0)
                    return key;
            }
            return string.Empty;
        }

        #region XML Format File Utilities

        /// <summary>   Find the subdut element in the dut info string </summary>
        /// <param name="dutPnSnInfo">   dut info string separated by tab </param>
        /// <param name="dutName">       Name of the sub dut </param>
        /// <param name="dutPnSn">       SN or PN corresponding to sub dut </param>
        /// <param name="isPn">          True if PN, false if SN </param>
        /// <returns>   True if found, false otherwise  </returns>
        public static bool GetHWSubDutNameAndPnSn(string dutPnSnInfo, ref string dutName, ref string dutPnSn, ref bool isPn)
        {
            dutName = string.Empty;
            dutPnSn = string.Empty;
            if (!dutPnSnInfo.Contains(HWDutPnEntryKey) && !dutPnSnInfo.Contains(HWDutSnEntryKey))
                return false;
            if (dutPnSnInfo.Contains(HWSubDutEntryKey))
                dutPnSnInfo = dutPnSnInfo.Substring(HWSubDutEntryKey.Length, dutPnSnInfo.Length - HWSubDutEntryKey.Length);
            char[] delims = new char[] { ' ' };
            string[] items = dutPnSnInfo.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than three tokens cannot hold name, key and value. Extra tokens after the
            // value are ignored.
            if (items.Length < 3)
                return false;
            // The key must be the second token, so a name containing spaces makes the parse fail.
            if (items[1] != HWDutPnEntryKey && items[1] != HWDutSnEntryKey)
                return false;
            isPn = items[1] == HWDutPnEntryKey;
            dutName = items[0];
            dutPnSn = items[2];
            return true;
        }

        #endregion

        #region IME Format File Utilities
        /// <summary>   Get subduts from IME </summary>
        /// <param name="parentPn">   Parent PN </param>
        /// <param name="parentSn">   Parent SN </param>
        /// <param name="subDutList">   List of sub duts </param>
        /// <returns>   True if success, false otherwise  </returns>
        public static bool GetHWSubDutInfoFromIme(string parentPn, string parentSn, ref ArrayList subDutList)
        {
            if (!IsImeInterfaceEnabled)
                return false;

            if (subDutList == null)
                subDutList = new ArrayList();

            subDutList.Clear();
            return GetChildPnSnInfoFromProcess(parentPn, parentSn, ref subDutList);
        }


#region Get subduts using process
        /// <summary>
        /// Runs the query program from the query folder with the quoted PN and SN, and parses its
        /// standard output into child entries. A negative exit code disables later queries but
        /// still parses the output. An exception also disables them and returns false, keeping
        /// children added so far.
        /// </summary>
        public static bool GetChildPnSnInfoFromProcess(string pn, string sn, ref ArrayList childList)
        {
            try
            {
                string WorkingFolder = GetImeQueryInterfaceFolderPath();
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo();
                p.StartInfo.Arguments = string.Format("{0} {1}", QuoteArgument(pn), QuoteArgument(sn));
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.StartInfo.WorkingDirectory = WorkingFolder;
                p.StartInfo.FileName = WorkingFolder + "\\ImeChildSnQueryer.exe";
                p.Start();
                // Standard error is drained asynchronously so it cannot block the child while
                // standard output is read. No handler is attached, so those lines are discarded.
                p.BeginErrorReadLine();
                // Reading all output before WaitForExit keeps a child that fills the output pipe
                // from waiting forever on this process.
                string ret = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode < 0)
                    m_HasImeSupport = false;
                string[] delims1 = new string[] { "\r\n" };
                // Only CRLF separates lines, and blank lines are dropped.
                string[] items = ret.Split(delims1, StringSplitOptions.RemoveEmptyEntries);
                DutPnSnInfoClass subDutInfo = null;
                foreach (string line in items)
                {
                    // Lines starting with '#' carry no record and are skipped.
                    if (line.StartsWith("#"))
                        continue;
                    // Expects four single-space-separated fields: child PN, child SN, parent PN
                    // and parent SN. A shorter line throws into the catch below.
                    string[] dutDescr = line.Split(' ');
                    subDutInfo = new DutPnSnInfoClass();
                    subDutInfo.PN = dutDescr[0];
                    subDutInfo.SN = dutDescr[1];
                    // Addtion info provided by new PWA Query which provides Parent's info as well 
                    subDutInfo.ParentPN = dutDescr[2];
                    subDutInfo.ParentSN = dutDescr[3];
                    childList.Add(subDutInfo);
                }
                return true;
            }
            catch
            {
                m_HasImeSupport = false;
            }
            return false;
        }

        /// <summary>
        /// Quotes a value so that it is passed to the query tool as a single argument
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    // Backslashes are held back until the next character shows whether they
                    // precede a quote.
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Doubling trailing backslashes keeps the closing quote from being escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
#endregion

        /// <summary>
        /// Initialize all the sub-duts based on the scanner info
        /// </summary>
        /// <param name="scannerSn"></param>
        public static void ResetHWTestDutPnSnInfo(string scannerSn)
        {
            m_HWTestDutPnSnInfoList.Clear();
            if (scannerSn == null || scannerSn == string.Empty)
                return;
            // ScannerPartNumber is the key under which the scanner itself is filed.
            UpdateHWTestDutPnSnInfo(ScannerPartNumber, scannerSn, "Scanner", "");
        }
        /// <summary>
        /// Update the subduts info in the dictionary
        /// </summary>
        /// <param name="dutPn"></param>
        /// <param name="dutSn"></param>
        /// <param name="dutName"></param>
        public static void UpdateHWTestDutPnSnInfo(string dutPn, string dutSn, string dutName, string parentPN)
        {
            DutPnSnInfoClass newSubDut;
            ArrayList fruInfoList;
            if (!m_HWTestDutPnSnInfoList.Keys.Contains(dutPn))
            {
                newSubDut = new DutPnSnInfoClass();
                newSubDut.Name = dutName;
                newSubDut.PN = dutPn;
                newSubDut.SN = dutSn;
                newSubDut.ParentPN = parentPN;
                // Parent can only be a subdut(mother board, power supply etc)
                newSubDut.ParentSN = GetHWDutSerialNumber(parentPN);
                m_HWTestDutPnSnInfoList.Add(newSubDut.PN, newSubDut);
            }
            else
            {
                // Update the Name, SN, and parent info
                m_HWTestDutPnSnInfoList[dutPn].Name = dutName;
                m_HWTestDutPnSnInfoList[dutPn].ParentPN = parentPN;
                m_HWTestDutPnSnInfoList[dutPn].ParentSN = GetHWDutSerialNumber(parentPN);
                // IF the SN does not change, do not need update more.
                if (m_HWTestDutPnSnInfoList[dutPn].SN == dutSn)
                    return;
                m_HWTestDutPnSnInfoList[dutPn].SN = dutSn;
            }

            // Once the interface is disabled, only the caller's own unit is recorded.
            if (!IsImeInterfaceEnabled)
                return;
            
            // Query the subduts info from IME
            fruInfoList = new ArrayList();
            // Children are queried one level deep. Their own children are not queried here.
            if (GetChildPnSnInfoFromProcess(dutPn, dutSn, ref fruInfoList))
            {
                foreach (object element in fruInfoList)
                {
                    // Update PN/SN in the Dictionary
                    if (m_HWTestDutPnSnInfoList.Keys.Contains(((DutPnSnInfoClass)element).PN))
                    {
                        // A known child keeps its existing name; only SN and parent data are
                        // overwritten.
                        m_HWTestDutPnSnInfoList[((DutPnSnInfoClass)element).PN].SN = ((DutPnSnInfoClass)element).SN;
                        m_HWTestDutPnSnInfoList[((DutPnSnInfoClass)element).PN].ParentPN = ((DutPnSnInfoClass)element).ParentPN;
                        m_HWTestDutPnSnInfoList[((DutPnSnInfoClass)element).PN].ParentSN = ((DutPnSnInfoClass)element).ParentSN;
                    }
                    else
                    {
                        // Cannot get the duts Name from IME.
                        ((DutPnSnInfoClass)element).Name = GetHWDutNameFromPartNumber(((DutPnSnInfoClass)element).PN);
                        m_HWTestDutPnSnInfoList.Add(((DutPnSnInfoClass)element).PN, ((DutPnSnInfoClass)element));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored SN for a part number, or an empty string for a null, empty or unknown
        /// PN.
        /// </summary>
        public static string GetHWDutSerialNumber(string dutPn)
        {
            if (dutPn == null || dutPn == string.Empty)
                return string.Empty;

            if (m_HWTestDutPnSnInfoList.Keys.Contains(dutPn))
                return m_HWTestDutPnSnInfoList[dutPn].SN;
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the stored object itself, so edits by the caller change the table. An unknown PN
        /// gives null.
        /// </summary>
        public static DutPnSnInfoClass GetHWDutPnSnInfo(string dutPn)
        {
            if (m_HWTestDutPnSnInfoList.Keys.Contains(dutPn))
                return m_HWTestDutPnSnInfoList[dutPn];
            else
                return null;
        }

        #region Others
        /// <summary>
        /// Reads the first line of IMEPath.txt, trimmed. If the file is missing, it writes a
        /// default path into a new file and returns that. Any failure returns an empty string,
        /// including an empty file, whose null line makes Trim throw.
        /// </summary>
        public static string GetImeDataOutputPath()
        {
            string filePath = Globals.ReadWriteConfigDir + "\\" + "IMEPath.txt";
            string IMEPath = string.Empty;
            try
            {
                if (File.Exists(filePath))
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        IMEPath = sr.ReadLine();
                        IMEPath = IMEPath.Trim();
                    }
                }
                else
                {
                    IMEPath = "D:\\mfgData\\ime";
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        sw.WriteLine(IMEPath);
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
            return IMEPath;
        }

        /// <summary>
        /// Builds the query-tool folder on the drive of the configured data path. For a path on
        /// drive E it returns E:\ followed by the fixed subfolder. A failed, relative or empty path
        /// falls back to the default drive.
        /// </summary>
        public static string GetImeQueryInterfaceFolderPath()
        {
            string ImeRootDrive = string.Empty;
            try
            {
                // Devdrv at D on lab PCs.
                ImeRootDrive = Path.GetPathRoot(GetImeDataOutputPath());
            } 
            catch
            {}
            // Shipped one at D on Scanner PC.
            if (ImeRootDrive == null || ImeRootDrive == string.Empty)
                ImeRootDrive = "D:\\";
            return ImeRootDrive + "mfgTestProgs\\ime\\Dll";
        }
        #endregion
        #endregion

#region Constructors, Fields and Properties
        /// <summary>
        /// Only the serial is set here. The summary and report writers stay null until SetupSummary
        /// and SetupReport open them.
        /// </summary>
        public HWTestLibSupport(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Static, so all instances share one open group summary, which is why CloseSummary is
        /// static too.
        /// </summary>
        private static SummaryReport SWSummary = null;
        /// <summary>
        /// Open only between SetupGlobalSummary and CloseGlobalSummary.
        /// </summary>
        private StreamWriter GlobalSWSummary = null;
        /// <summary>
        /// The current test's report, opened by SetupReport and closed by CloseReport or
        /// CloseOutput.
        /// </summary>
        private StreamWriter SWReport = null;
        /// <summary>
        /// Holds the group folder after SetupSummary and the test's own data folder after
        /// SetupReport. Dumps and plots are written into whichever is current.
        /// </summary>
        public string OutputFolder = null;

        private bool UseSuppliedParams;
        /// <summary>
        /// Section and subsection counters for report headings, both set back to 0 by SetupReport.
        /// </summary>
        private int sectionNum;
        private int subSectionNum;
        private DateTime TimeStamp;
        private string MachineName;
        private string UserName;
        private string SummaryPath;

        /// <summary>
        /// A pointer size of 4 bytes means the process runs as 32-bit.
        /// </summary>
        private static bool Is32BitProcess { get { return IntPtr.Size == 4; } }

        private static string m_HdwTestSessionPath = null;
        /// <summary>
        /// Output sub-folder for single test or test group
        /// This property will be updated when the instrument is selected
        /// and when the session starts/completes.
        /// </summary>
        public static string HWSessionTestDir
        {
            get
            {
                if (m_HdwTestSessionPath == null)
                {
                    // Create the default one
                    m_HdwTestSessionPath = Globals.TestOutputDir +
                        "\\Session_" + Globals.TimeStamp();
                }
                return m_HdwTestSessionPath;
            }
            private set { m_HdwTestSessionPath = value; }
        }

        private static string m_CurGroupSummaryFloderName = string.Empty;
        /// <summary>
        /// Output sub-folder for test group summary
        /// This property will be updated when the instrument is selected
        /// and when the session starts/completes.
        /// </summary>
        public static string CurrentGroupSummaryFloderName
        {
            get
            {
                if (m_CurGroupSummaryFloderName == null)
                {
                    m_CurGroupSummaryFloderName = string.Empty;
                }
                return m_CurGroupSummaryFloderName;
            }
            private set{m_CurGroupSummaryFloderName = value;}
        }

        /// <summary>
        /// Set true by SetupReport and cleared by any report result containing "fail" in any case.
        /// </summary>
        public bool testPassed { get; private set; }
        /// <summary>
        /// Set by callers when a test throws. CloseReport clears it after writing the failure
        /// verdict.
        /// </summary>
        public bool ExceptionOccurred { get; set; }

        /// <summary>
        /// Tracks only the summary comment block, so CloseReport can close it when an exception
        /// interrupted a test.
        /// </summary>
        private bool CommentBlockOpen = false;
        /// <summary>
        /// The "&lt;reportName&gt;\" prefix that links in the report use to reach files in the
        /// test's data folder, because the report file sits one level above that folder.
        /// </summary>
        public string RelativeOutputFolder = null;

        public static string SessionDesc { get; private set; }

        public static string SessionName { get; private set; }

        public string Model { get; set; }
        public string Make { get; set; }

        public string DutSerialNumberString { get; private set; }
        public string DutPartNumberString { get; private set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// These tokens build and parse the sub-unit summary lines. The trailing colon is part of
        /// each key token.
        /// </summary>
        public static string HWSubDutEntryKey { get { return "SUBDUT"; } }
        public static string HWDutSnEntryKey { get { return "SerialNumber:"; } }
        public static string HWDutPnEntryKey { get { return "PartNumber:"; } }
        public static string ScannerPartNumber { get { return "G4900-64101"; } }

#endregion

#region IME Support
        /// <summary>
        /// Starts true and is cleared by a failed or negative-exit query, after which no further
        /// child queries run.
        /// </summary>
        private static bool m_HasImeSupport = true;
        public static bool IsImeInterfaceEnabled { get { return m_HasImeSupport; } }

        /// <summary>
        /// The sub-unit table, keyed by part number and shared by all instances.
        /// </summary>
        private static Dictionary<string, DutPnSnInfoClass> m_HWTestDutPnSnInfoList = new Dictionary<string, DutPnSnInfoClass>();
        /// <summary>
        /// Null until the first name/part-number lookup loads the CSV file.
        /// </summary>
        private static Dictionary<string, string> m_HWDutPartNumbers= null;

        /// <summary>
        /// Every field starts as an empty string rather than null, so comparisons and formatting
        /// need no null checks.
        /// </summary>
        public class DutPnSnInfoClass
        {
            public string Name { get; set; }
            public string SN { get; set; }
            public string PN { get; set; }
            public string ParentSN { get; set; }
            public string ParentPN { get; set; }

            public DutPnSnInfoClass()
            {
                Name = string.Empty;
                SN = string.Empty;
                PN = string.Empty;
                ParentSN = string.Empty;
                ParentPN = string.Empty;
            }

            public override string ToString()
            {
                return Utils.ParameterObjectToString(this);
            }
        }
#endregion

#region Summary Report Buffer
        /// <summary>
        /// Buffers the summary lines in memory and writes them to the file on close
        /// </summary>
        public class SummaryReport
        {
            public string FilePath { get; private set; }
            private List<string> FileOutput = new List<string>();

            /// <summary>
            /// Leaves FilePath null, so Close would have no file to write to.
            /// </summary>
            public SummaryReport()
            {
            }

            public SummaryReport(string fileName)
            {
                FilePath = fileName;
            }

            /// <summary>
            /// Appends to the last buffered line rather than starting a new one. WriteLine("a")
            /// followed by Write("b") buffers "ab". Into an empty buffer, it starts the first line.
            /// </summary>
            public void Write(string line)
            {
                if (FileOutput.Count > 0)
                {
                    FileOutput[FileOutput.Count - 1] = FileOutput[FileOutput.Count - 1] + line;
                    return;
                }
                FileOutput.Add(line);
            }

            public void WriteLine(string line)
            {
                FileOutput.Add(line);
            }

            /// <summary>
            /// These overloads match the StreamWriter format calls, so the summary can be written
            /// the same way as the report.
            /// </summary>
            public void WriteLine(string format, object arg0)
            {
                string line = string.Format(format, arg0);
                FileOutput.Add(line);
            }

            public void WriteLine(string format, object arg0, object arg1)
            {
                string line = string.Format(format, arg0, arg1);
                FileOutput.Add(line);
            }

            public void WriteLine(string format, object arg0, object arg1, object arg2)
            {
                string line = string.Format(format, arg0, arg1, arg2);
                FileOutput.Add(line);
            }

            /// <summary>
            /// Writes every buffered line and empties the buffer. An empty buffer writes nothing,
            /// leaving any existing file alone. A later Close after more lines replaces the file
            /// with just those lines.
            /// </summary>
            public void Close()
            {
                if (FileOutput.Count > 0)
                {
                    using (StreamWriter sw = new StreamWriter(FilePath))
                    {
                        foreach (string line in FileOutput)
                        {
                            sw.WriteLine(line);
                        }
                        sw.Close();
                        FileOutput.Clear();
                    }
                }
            }
        }
#endregion

        #region Report

        public enum HTMLFontStyles
        {
            None,       //enum uses Int value for the strings; e.g.   <b> <i> <u> <sup> <sub>
            Bold,
            Italics,
            Underline,
            Superscript,
            Subscript
        }

#region File Name Accesors
        /// <summary>
        /// Empty until the first SetupSummary creates the static summary buffer.
        /// </summary>
        public string SwSummaryPath
        {
            get
            {
                if (SWSummary == null)
                    return string.Empty;
                return SWSummary.FilePath;
            }
        }
#endregion File Name Accesors

#region Report Setup
        /// <summary>
        /// An HTML comment keeps the enclosed lines in the report file but hides them in a browser.
        /// </summary>
        public void OpenReportCommentBlock()
        {
            SWReport.WriteLine("<!--");            
        }

        public void CloseReportCommentBlock()
        {
            SWReport.WriteLine("-->");
        }

        /// <summary>
        /// Sets the flag that lets CloseReport close this block if a test throws inside it.
        /// </summary>
        public void OpenSummaryCommentBlock()
        {
            SWSummary.WriteLine("<!--");
            CommentBlockOpen = true;
        }

        public void CloseSummaryCommentBlock()
        {
            SWSummary.WriteLine("-->");
            CommentBlockOpen = false;
        }

        /// <summary>
        /// Recursively deletes any existing group folder with all earlier results, then recreates
        /// it. The folder name becomes the current group, and a new summary buffer is started with
        /// a header. The time, host and operator lines are always taken live here.
        /// </summary>
        public void SetupSummary(string summaryName, string summaryHeader, int testLevel)
        {
            if (UseSession)
                OutputFolder = HWSessionTestDir + "\\" + summaryName + "\\";
            else
                OutputFolder = Globals.TestOutputDir + "\\" + summaryName + "\\";
            if (Directory.Exists(OutputFolder))
            {
                Directory.Delete(OutputFolder, true);
            }
            Directory.CreateDirectory(OutputFolder);
            
            // Update the local copy of incase of fail to new this object, so the finalSummary can work still
            CurrentGroupSummaryFloderName = Path.GetFileName(Path.GetDirectoryName(OutputFolder));
            SWSummary = new SummaryReport(OutputFolder + "\\Summary.html");
            SWSummary.WriteLine("<html>");
            SWSummary.WriteLine("<head>");
            SWSummary.WriteLine(string.Format("<title>{0}</title>", (summaryName + " Test Group Summary")));
            SWSummary.WriteLine("</head>");
            SWSummary.WriteLine("<body>");
            SWSummary.WriteLine(string.Format("<h2>{0}</h2>", (summaryName + " Test Group Summary")));
            
            SWSummary.WriteLine(string.Format("Serial: {0}<br>", SerialNumber));
            SWSummary.WriteLine(string.Format("Model: {0}<br>", Model));
            SWSummary.WriteLine(string.Format("TimeStamp: {0}<br>", DateTime.Now));
            SWSummary.WriteLine(string.Format("Host ID: {0}<br>", System.Environment.MachineName));
            SWSummary.WriteLine(string.Format("Operator: {0}<br>", System.Environment.UserName));
            SWSummary.WriteLine(string.Format("TestLevel: {0}<br>", testLevel));
        }

        /// <summary>
        /// Replaces any earlier file and writes the header straight to disk. Supplied parameters,
        /// when set, replace the live time, host and operator values. Session lines appear only in
        /// session mode.
        /// </summary>
        private void SetupGlobalSummary(string fileLocation, string summaryName, string summaryHeader)
        {
            if (File.Exists(fileLocation))
            {
                File.Delete(fileLocation);
            }
            GlobalSWSummary = new StreamWriter(fileLocation);
            GlobalSWSummary.WriteLine("<html>");
            GlobalSWSummary.WriteLine("<head>");
            GlobalSWSummary.WriteLine(string.Format("<title>{0}</title>", summaryHeader));
            GlobalSWSummary.WriteLine("</head>");
            GlobalSWSummary.WriteLine("<body>");
            GlobalSWSummary.WriteLine(string.Format("<h2>{0}</h2>", summaryName));
            GlobalSWSummary.WriteLine(string.Format("Instrument Serial: {0}<br>", SerialNumber));
            GlobalSWSummary.WriteLine(string.Format("Instrument Model: {0}<br>", Model));
            if (UseSuppliedParams)
            {
                GlobalSWSummary.WriteLine(string.Format("TimeStamp: {0}<br>", TimeStamp));
                GlobalSWSummary.WriteLine(string.Format("Host ID: {0}<br>", MachineName));
                GlobalSWSummary.WriteLine(string.Format("Operator: {0}<br>", UserName));
            }
            else
            {
                GlobalSWSummary.WriteLine(string.Format("TimeStamp: {0}<br>", DateTime.Now));
                GlobalSWSummary.WriteLine(string.Format("Host ID: {0}<br>", System.Environment.MachineName));
                GlobalSWSummary.WriteLine(string.Format("Operator: {0}<br>", System.Environment.UserName));
            }
            if (UseSession)
            {
                GlobalSWSummary.WriteLine(string.Format("Test Set Name: {0}<br>", SessionName));
                GlobalSWSummary.WriteLine(string.Format("Session comment: {0}<br>", SessionDesc));
            }
        }

        /// <summary>
        /// Places the test inside the current group folder, which must already exist. If it does
        /// not, the method returns with outputFolder set and no report writer opened. The data
        /// folder is deleted and recreated, and both outputFolder and OutputFolder end with a
        /// backslash.
        /// </summary>
        public void SetupReport(ref string outputFolder, string summaryName, string reportName, string reportHeader)
        {
            // Initialize the overall test passed status to true.
            TestAborted = false; // This should only be set to true when the test starts; Created a seperate property specifically for this.
            testPassed = true;

            // Links written into the report are relative to the folder that holds the report file.
            RelativeOutputFolder = reportName + "\\";

            // When no group is active, this test's summary name becomes the group.
            if (CurrentGroupSummaryFloderName == string.Empty)
            {
                CurrentGroupSummaryFloderName = summaryName;
            }
            if (UseSession)
                OutputFolder = HWSessionTestDir + "\\" + CurrentGroupSummaryFloderName + "\\";
            else
                OutputFolder = Globals.TestOutputDir + "\\" + CurrentGroupSummaryFloderName + "\\";
            outputFolder = OutputFolder;
            // If the group was deleted, abandon this test group
            if (!Directory.Exists(OutputFolder))
            {
                return;
            }
            string relFolder = "";
            string summaryRelPath = "";
            string reportLink = string.Format("<a href=\"{0}Report.html\">{0}Report.html</a><br>", reportName);
            // Compared case-insensitively. Example: group "Optics", summaryName "Laser",
            // reportName "Power" puts the report at Optics\Laser\PowerReport.html and the data in
            // Optics\Laser\Power\. Its Summary link then goes up one level.
            if(string.Compare(CurrentGroupSummaryFloderName, summaryName, true)!= 0)
            {
                relFolder = summaryName + "\\";
                if (!Directory.Exists(outputFolder + relFolder))
                    Directory.CreateDirectory(outputFolder + relFolder);
                summaryRelPath = ".\\..\\";
                reportLink = string.Format("<a href=\"{0}\\{1}Report.html\">{2}Report</a><br>", summaryName, reportName, reportName);
            }
                
            // Adds a heading and a link to this test's report in the group summary.
            SWSummary.WriteLine("<h4>{0}</h4>", reportHeader);
            SWSummary.WriteLine(reportLink);
            SWReport = new StreamWriter(outputFolder + relFolder + reportName + "Report.html");
            SWReport.WriteLine("<html>");
            SWReport.WriteLine("<head>");
            SWReport.WriteLine("<title>{0}</title>", "Test: " + reportName);
            SWReport.WriteLine("</head>");
            SWReport.WriteLine("<body>");
            SWReport.WriteLine(string.Format("<h2>{0}</h2>", "Test: " + reportName));
            SWReport.WriteLine(string.Format("<a href=\"{0}Summary.html\">Summary</a><br>", summaryRelPath));
            SWReport.WriteLine("Serial: {0}<br>", SerialNumber);
            SWReport.WriteLine("Model: {0}<br>", Model);
            SWReport.WriteLine("TimeStamp: {0}<br>", DateTime.Now);
            SWReport.WriteLine("Host ID: {0}<br>", System.Environment.MachineName);
            SWReport.WriteLine("Operator: {0}<br>", System.Environment.UserName);
            // The data folder sits beside the report file, so RelativeOutputFolder resolves from
            // the report.
            outputFolder = outputFolder + relFolder + reportName +  "\\";
            OutputFolder = outputFolder;
            if (Directory.Exists(outputFolder))
            {
                Directory.Delete(outputFolder, true);
            }
            Directory.CreateDirectory(outputFolder);
            // Numbering restarts for each new report.
            sectionNum = 0;
            subSectionNum = 0;
        }

        public void SummarySectionHeader(string header)
        {
            SWSummary.WriteLine("<h3>{0}</h3>", header);
        }

        public void SummarySubSectionHeader(string header)
        {
            SWSummary.WriteLine("<h4>{0}</h4>", header);
        }

        /// <summary>
        /// Raises the section number and restarts subsections. Two calls give headings "1:" and
        /// "2:".
        /// </summary>
        public void ReportSectionHeader(string header)
        {
            sectionNum++;
            subSectionNum = 0;
            SWReport.WriteLine("<h3>{0}: {1}</h3>", sectionNum, header);
        }

        /// <summary>
        /// Numbers under the current section. Two calls after the second section give "2.1" and
        /// "2.2", and a call before any section gives "0.1".
        /// </summary>
        public void ReportSubSectionHeader(string header)
        {
            subSectionNum++;
            SWReport.WriteLine("<h4>{0}.{1}: {2}</h4>", sectionNum, subSectionNum, header);
        }

        /// <summary>
        /// Prints the actual value to three decimals. This goes straight to the report writer, so a
        /// fail here does not clear testPassed, unlike WriteReportResult.
        /// </summary>
        public void ReportTwoParamResults(double expected, double actual, bool passed)
        {
            if (passed)
                SWReport.WriteLine(string.Format("Expected {0} (volts)&nbsp;&nbsp;Actual {1:F3} (volts) : Test Pass<br>", expected, actual));
            else
                SWReport.WriteLine(string.Format("Expected {0} (volts)&nbsp;&nbsp;Actual {1:F3} (volts) : Test <font color=\"red\">Fail</font><br>", expected, actual));
        }
#endregion

        public void PlotChannel(List<double> data, int decimation, string acqName, string channelName)
        { PlotChannel(Stats.ConvertListToArray(data), decimation, acqName, channelName); }

        /// <summary>
        /// Treats the data as counts sampled at the fixed input rate given here.
        /// </summary>
        public void PlotChannel(double[] data, int decimation, string acqName, string channelName)
        {
            PlotData(data, 4.5e+07, decimation, acqName, channelName, "Counts");
        }

        /// <summary>
        /// Uses only the first power-of-two number of samples, so 1000 samples use 512. It writes a
        /// time plot in ms, a 101-bin histogram and a dB spectrum in kHz, and links each plot's
        /// .csv and .emf files from the report.
        /// </summary>
        public void PlotData(double[] data, double inputSampleFreq, int decimation, string acqName, string dataName, string units)
        {
            // Each decimation step halves the rate, so decimation 3 divides the input rate by 8.
            double outputSampleFreq = inputSampleFreq / (1 << decimation);
            double timeDelta = 1.0 / outputSampleFreq;

            //TDBuffer.Length is the largest power of 2 not above the data length.
            double[] TDBuffer = new double[FFT.FloorToPowerOf2(data.Length)];
            double[] Time = new double[TDBuffer.Length];
            double[] TDData = new double[TDBuffer.Length];
            double[] FD;
            double[] Freq;
            double[] Hist;
            double[] HistBuffer;
            for (int i = 0; i < Time.Length; i++)
            {
                Time[i] = i * timeDelta * 1000.0; //Time in ms
                TDData[i] = data[i];
            }

            // The histogram uses the same truncated samples as the time plot, in sorted order.
            double[] sortedData = new double[Time.Length];
            for (int i = 0; i < Time.Length; i++)
            {
                sortedData[i] = data[i];
            }
            Array.Sort<double>(sortedData);

            // These header lines are passed to every plot written below.
            string[] extraLines = new string[] { "Serial: " + SerialNumber, "Model: " + Model, 
                "TimeStamp: " + DateTime.Now, "System ID: " + Environment.MachineName,
                "Operator: " + Environment.UserName };

            // With dataName "Ch1" and an empty acqName, files are named "Ch1_Time" and so on; with
            // acqName "Run2" they become "Ch1_Run2_Time".
            string baseName = dataName + "_";
            if (acqName.Length > 0) baseName += acqName + "_";

            //Time-Domain
            Stats.Plot(Time, TDData, OutputFolder + baseName + "Time", "Time (ms)", units, extraLines, false, false);
            // The links assume the plot routine writes .csv and .emf files under the base name it
            // was given.
            SWReport.WriteLine("<a href=\"{0}.csv\">[Time.csv]</a>", RelativeOutputFolder + baseName + "Time");
            SWReport.WriteLine("<a href=\"{0}.emf\">[Time.emf]</a>", RelativeOutputFolder + baseName + "Time");

            //Histogram
            double range = Stats.Percentile99(sortedData) - Stats.Percentile1(sortedData);
            range = Stats.Max(sortedData) - Stats.Min(sortedData);
            // Widens the histogram by one eighth of the range on each side. With data spanning 2
            // to 10, the range is 8 and bins run from 1 to 11.
            double rangeSlop = 0.125;
            double min = Stats.Min(sortedData) - rangeSlop * range;
            double max = Stats.Max(sortedData) + rangeSlop * range;
            int numBins = 101; //make numBins odd to get bins symmetric around zero
            HistBuffer = null;
            Hist = Stats.Histogram(sortedData, numBins, min, max, ref HistBuffer);
            Stats.Plot(HistBuffer, Hist, OutputFolder + baseName +  "Hist", "Signal (" + units + ")", "Frequency", extraLines, false, false);
            SWReport.WriteLine("<a href=\"{0}.csv\">[Histogram.csv]</a>", RelativeOutputFolder + baseName + "Hist");
            SWReport.WriteLine("<a href=\"{0}.emf\">[Histogram.emf]</a>", RelativeOutputFolder + baseName + "Hist");

            //Freq-Domain
            FD = FFT.PowerSpectrum(TDData, outputSampleFreq / 1000.0, out Freq);
            FD = FFT.LogSpectrum(FD);
            Stats.Plot(Freq, FD, OutputFolder + baseName + "Freq", "Frequency (kHz)", "dB", extraLines, false, false);
            SWReport.WriteLine("<a href=\"{0}.csv\">[Freq.csv]</a>", RelativeOutputFolder + baseName + "Freq");
            SWReport.WriteLine("<a href=\"{0}.emf\">[Freq.emf]</a><br>", RelativeOutputFolder + baseName + "Freq");
        }

        /// <summary>
        /// Reports whether sorted data holds at least Counts distinct values, counting each change
        /// between neighbours and stopping early. For {1, 1, 2, 3} with Counts 3, it returns true.
        /// Counting starts at 1, so Counts of 1 or less is always true, even for an empty array.
        /// </summary>
        private bool ValueCount(double[] stData, int Counts)
        {
            int Index = 1, ValueCount = 1;
            while ((Index < stData.Length) && (ValueCount < Counts))
            {
                if (stData[Index] != stData[Index - 1])
                {
                    ValueCount++;
                }
                Index++;
            }
            return ValueCount >= Counts;
        }

        /// <summary>
        /// Writes one line of statistics with default number formatting.
        /// </summary>
        public void ReportStats(string fieldName, List<double> data)
        {
            SWReport.WriteLine("{0}: Mean={1}, StdDev={2}, Min={3}, %1={4}, Median={5}, %99={6}, Max={7}<br>",
                    fieldName,
                    Stats.Mean(data),
                    Stats.StdDev(data),
                    Stats.Min(data),
                    Stats.Percentile1(data),
                    Stats.Median(data),
                    Stats.Percentile99(data),
                    Stats.Max(data));
        }

        /// <summary>
        /// Builds "F&lt;precision&gt;" formats and scales each statistic first. With precision 2
        /// and scaler 1000, a mean of 0.0123 prints as "12.30".
        /// </summary>
        public void ReportStatsWithPrecision(string fieldName, List<double> data, double scaler, int precision)
        {
            string forMater = "{0}:&nbsp;&nbsp;Mean={1:F" + precision.ToString() + "},&nbsp;&nbsp;StdDev={2:F" + precision.ToString() +
                "},&nbsp;&nbsp;Min={3:F" + precision.ToString() + "},&nbsp;&nbsp;%1={4:F" + precision.ToString() + "},&nbsp;&nbsp;Median={5:F" + precision.ToString() +
                "},&nbsp;&nbsp;%99={6:F" + precision.ToString() + "},&nbsp;&nbsp;Max={7:F" + precision.ToString() + "}<br>";
                SWReport.WriteLine(forMater, fieldName,
                    Stats.Mean(data) * scaler,
                    Stats.StdDev(data) * scaler,
                    Stats.Min(data) * scaler,
                    Stats.Percentile1(data) * scaler,
                    Stats.Median(data) * scaler,
                    Stats.Percentile99(data) * scaler,
                    Stats.Max(data) * scaler);
        }

        /// <summary>
        /// Index 5 repeats the units after every value. Percentiles and median are left out.
        /// </summary>
        public void ReportMediumStats(string fieldName, List<double> data, string units, double scaleFactor, int decimalPrecision)
        {
            string format = "{0}:&nbsp;&nbsp;Mean={1:F" + decimalPrecision.ToString() + 
                "} {5}&nbsp;&nbsp;StdDev={2:F" + decimalPrecision.ToString() +
                "} {5}&nbsp;&nbsp;Min={3:F" + decimalPrecision.ToString() +
                "} {5}&nbsp;&nbsp;Max={4:F" + decimalPrecision.ToString() + "} {5}<br>";

            SWReport.WriteLine(format,
                        fieldName,
                        Stats.Mean(data) * scaleFactor,
                        Stats.StdDev(data) * scaleFactor,
                        Stats.Min(data) * scaleFactor,  
                        Stats.Max(data) * scaleFactor,                        
                        units);
        }

        /// <summary>
        /// Like ReportMediumStats, but with only mean and standard deviation, and the units at
        /// index 3.
        /// </summary>
        public void ReportBasicStats(string fieldName, List<double> data, string units, double scaleFactor, int decimalPrecision)
        {
            string format = "{0}:&nbsp;&nbsp;Mean={1:F" + decimalPrecision.ToString() +"} {3}&nbsp;&nbsp;StdDev={2:F" + decimalPrecision.ToString() + "} {3}<br>";
            SWReport.WriteLine(format,
                        fieldName,
                        Stats.Mean(data) * scaleFactor,
                        Stats.StdDev(data) * scaleFactor,
                        units);
        }

        /// <summary>
        /// Closes the report without the verdict and closing tags that CloseReport writes.
        /// </summary>
        public void CloseOutput()
        {
            SWReport.Close();
        }

        /// <summary>
        /// Appends a line break tag, so the line stands alone in the rendered page.
        /// </summary>
        public void WriteLine(string line)
        {
            SWReport.WriteLine(line + "<br>");
        }
        public void Write(string line)
        {
            SWReport.Write(line);
        }
        /// <summary>
        /// Both links share the same base name with .csv and .emf added, resolved from the report
        /// folder.
        /// </summary>
        public void InsertLinkForPlotFiles(string fileName, string csvLinkCaption, string emfLinkCaption)
        {
            SWReport.WriteLine(string.Format("<a href=\"{0}.csv\">{1}</a>&nbsp;&nbsp;<a href=\"{0}.emf\">{2}</a><br>", RelativeOutputFolder + fileName, csvLinkCaption, emfLinkCaption));
        }
        public void InsertLink(string fileName, string linkCaption)
        {
            SWReport.WriteLine("<a href=\"{0}.emf\">{1}</a><br>", RelativeOutputFolder + fileName, linkCaption);
        }
        public void InsertExplicitLink(string fileName, string linkCaption)
        {
            SWReport.WriteLine("<a href=\"{0}\">{1}</a><br>", RelativeOutputFolder + fileName, linkCaption);
        }

#region HTML Formatting
        /// <summary>
        /// Wraps the text in the tag for the chosen style. None and any unlisted value return the
        /// text unchanged.
        /// </summary>
        public string FormatHTMLFontStyle(string text, HTMLFontStyles fontStyle)
        {
            string format = string.Empty;
            switch (fontStyle)
            {
                case HTMLFontStyles.Bold:
                    format = "<b>" + text + "</b>";
                    break;
                case HTMLFontStyles.Italics:
                    format = "<i>" + text + "</i>";
                    break;
                case HTMLFontStyles.Subscript:
                    format = "<sub>" + text + "</sub>";
                    break;
                case HTMLFontStyles.Superscript:
                    format = "<sup>" + text + "</sup>";
                    break;
                case HTMLFontStyles.Underline:
                    format = "<u>" + text + "</u>";
                    break;
                default:
                    format = text;
                    break;
            }
            return format;
        }
#endregion
        #region Summary methods
        public void WriteSummaryLine(string info)
        {
            SWSummary.WriteLine(info + "<br>");
        }
        /// <summary>
        /// Joins the text onto the last buffered summary line.
        /// </summary>
        public void WriteSummary(string info)
        {
            SWSummary.Write(info);
        }
        /// <summary>
        /// Normally writes an abort or pass/fail verdict to both report and summary. After an
        /// exception it closes any open summary comment block so the verdict shows, records a fail,
        /// and clears the flag for the next test. It always ends and closes the report, but leaves
        /// the summary open.
        /// </summary>
        public void CloseReport()
        {
            if (!ExceptionOccurred)
            {
                WriteLine(" ");
                WriteLine(" ");

                // Bug 9596, Do not try to close summary if test aborted.
                if (TestAborted)
                {
                    WriteReportResult("Overall: Test Aborted");
                    WriteSummaryResult("Overall: Test Aborted");
                }
                else
                {
                    // The verdict is read before writing. A "Fail" here also clears testPassed
                    // through WriteReportResult.
                    WriteReportResult(string.Format("Overall: Test [{0}]", testPassed ? "Pass" : "Fail"));
                    WriteSummaryResult(string.Format("Overall: Test [{0}]", testPassed ? "Pass" : "Fail"));
                }
            }
            else
            {
                //need to close the comment block in the summary
                if (CommentBlockOpen)
                    CloseSummaryCommentBlock();
                WriteReportResult("Test failed to execute: Test [Fail]");
                WriteLine(" ");
                WriteLine(" ");
                WriteReportResult("Overall: Test [Fail]");
                WriteSummaryResult("Overall: Test [Fail]");
                ExceptionOccurred = false;
            }
            SWReport.WriteLine("</body>");
            SWReport.WriteLine("</html>");
            SWReport.Close();
        }

        /// <summary>
        /// "+/-" becomes an entity, and each exact "Fail" is wrapped in red markup. The resulting
        /// "&gt;Fail&lt;" is what CheckPassStatus later looks for, so a lowercase "fail" is never
        /// counted against the group.
        /// </summary>
        public void WriteSummaryResult(string str)
        {
            str = str.Replace("+/-","&plusmn");
            str = str.Replace("Fail", "<font color=\"red\">Fail</font>");
            SWSummary.WriteLine("{0}<br>", str);
        }
        /// <summary>
        /// Any case of "fail" anywhere clears testPassed, so "Failures: 0" also marks the test
        /// failed. Only exact "Fail" is shown in red.
        /// </summary>
        public void WriteReportResult(string str)
        {
            if (str.ToUpper().Contains("FAIL"))
            {
                testPassed = false;
            }
            str = str.Replace("+/-","&plusmn");
            str = str.Replace("Fail", "<font color=\"red\">Fail</font>");
            SWReport.WriteLine("{0}<br>", str);
        }
        /// <summary>
        /// Ends the shared summary and writes the buffer to Summary.html. SetupSummary must have
        /// run first.
        /// </summary>
        public static void CloseSummary()
        {
            SWSummary.WriteLine("</body>");
            SWSummary.WriteLine("</html>");
            SWSummary.Close();
        }
        /// <summary>
        /// The null check and reset make a second call do nothing.
        /// </summary>
        private void CloseGlobalSummary()
        {
            if (GlobalSWSummary != null)
            {
                GlobalSWSummary.WriteLine("</body>");
                GlobalSWSummary.WriteLine("</html>");
                GlobalSWSummary.Close();
                GlobalSWSummary = null;
            }
        }

        /// <summary>
        /// The red markup makes a failed group's link stand out in the session page.
        /// </summary>
        private void InsertGlobalLink(string fileName, string filePath, string linkCaption)
        {
            if (linkCaption.Contains("Fail"))
                linkCaption = linkCaption.Replace("Fail", "<font color=\"red\">Fail</font>");
            GlobalSWSummary.WriteLine("Test Group:&nbsp;&nbsp;<a href=\"{0}\">{1}</a>&nbsp;&nbsp;{2}<br>", filePath, fileName, linkCaption);
        }

        private void WriteGlobalLine(string line)
        {
            GlobalSWSummary.WriteLine(line + "<br>");
        }
#endregion Summary methods

        #region Final Self Test Summary report

        /// <summary>
        /// Returns four parallel columns holding only the TestCodes.csv rows whose
        /// IncludeInSelfTestReport value is "yes" in any case. Index i follows the row, so every
        /// named column must be present and as long as that one.
        /// </summary>
        public Dictionary<string, List<string>> CreateCodesListForFinalReport()
        {
            Dictionary<string, List<string>> codesForFinalSummaryReport = new Dictionary<string, List<string>>();
            codesForFinalSummaryReport.Add("TestGroup", new List<string>());
            codesForFinalSummaryReport.Add("TestCode", new List<string>());
            codesForFinalSummaryReport.Add("IncludeInFinalReport", new List<string>());
            codesForFinalSummaryReport.Add("SelfTestReportDisplayName", new List<string>());

            string testCodeFile = Globals.ReadOnlyConfigDir + "\\TestCodes.csv";

            Dictionary<string, List<string>> testCodes = null;
            if (File.Exists(testCodeFile))
                testCodes = Stats.LoadCSVTable(testCodeFile);
            else
                return codesForFinalSummaryReport;   // no table of test codes: the record lists none

            int i = 0;
            foreach (string include in testCodes["IncludeInSelfTestReport"])
            {
                if (include.ToUpper().CompareTo("YES") == 0)
                {
                    // copy the current row of TestCode.csv to codesForFinalSummaryReport
                    codesForFinalSummaryReport["IncludeInFinalReport"].Add(include);
                    codesForFinalSummaryReport["TestGroup"].Add(testCodes["TestGroup"][i]);
                    codesForFinalSummaryReport["TestCode"].Add(testCodes["TestCode"][i]);
                    codesForFinalSummaryReport["SelfTestReportDisplayName"].Add(testCodes["SelfTestReportDisplayName"][i]);
                }
                i++;
            }
            return codesForFinalSummaryReport;
        }

        /// <summary>
        /// For each summary file whose parent folder is a known group, reads its lines. Each group
        /// code then gets the last line whose first word matches it. Header values come from the
        /// last matched file, with a trailing break tag removed and spaces trimmed, so "Serial:
        /// X1&lt;br&gt;" gives "X1".
        /// </summary>
        public string ReadSummaryFilesAndCreateReport(ref List<string> FinalSummaryReportFiles, ref Dictionary<string, List<string>> CodesForFinalSummaryReport)
        {
            Dictionary<string, Dictionary<string, string>> results = new Dictionary<string, Dictionary<string, string>>();
            Utils.CreateGroups(ref results, CodesForFinalSummaryReport, "TestGroup", "SelfTestReportDisplayName");
            Dictionary<string, string> summaries = new Dictionary<string, string>();
            string[] lines = null;
            string testReportName = Path.GetFileNameWithoutExtension(Path.GetTempFileName());

            foreach (string file in FinalSummaryReportFiles)
            {
                string[] directoryNames = Path.GetDirectoryName(file).Split(Path.DirectorySeparatorChar);
                if (directoryNames.Length <= 0)
                    continue;
                string groupName = directoryNames[directoryNames.Length - 1];
                // Files outside the selected groups are skipped, and do not supply the header
                // values either.
                if (!results.ContainsKey(groupName))
                    continue;
                string summaryContent = string.Empty;
                using (StreamReader sr = new StreamReader(file))
                {
                    summaryContent = sr.ReadToEnd();
                }
                string[] delims = new string[] { "\r\n" };
                lines = summaryContent.Split(delims, System.StringSplitOptions.None);

                foreach (string code in results[groupName].Keys)
                {
                    // Codes start empty, so a code without a matching line still appears in the
                    // record.
                    summaries.Add(code, "");
                }
                foreach (string line in lines)
                {
                    string[] items = line.Split(' ');
                    if (items.Length <= 0)
                        continue;
                    // The first space-separated word must equal the code exactly for the line to
                    // be taken.
                    if (summaries.ContainsKey(items[0]))
                        summaries[items[0]] = line;
                }
            }
            string serial = null, model = null, timeStamp = null, hostID = null, operatr = null;
            string[] entryKeys = { "Serial: ", "Model:", "TimeStamp: ", "Host ID: ", "Operator: ", "DUT SerialNumber: ", "DUT PartNumber: " };
            // If no file matched, lines stays null and all header values remain null.
            if (lines != null)
            {
                foreach (string entry in lines)
                {
                    // Text after the key is taken from the start of the line, so each key is
                    // expected to begin its line.
                    if (entry.Contains(entryKeys[0]))
                        serial = entry.Substring(entryKeys[0].Length, entry.Length - entryKeys[0].Length);
                    else if (entry.Contains(entryKeys[1]))
                        model = entry.Substring(entryKeys[1].Length, entry.Length - entryKeys[1].Length);
                    else if (entry.Contains(entryKeys[2]))
                        timeStamp = entry.Substring(entryKeys[2].Length, entry.Length - entryKeys[2].Length);
                    else if (entry.Contains(entryKeys[3]))
                        hostID = entry.Substring(entryKeys[3].Length, entry.Length - entryKeys[3].Length);
                    else if (entry.Contains(entryKeys[4]))
                        operatr = entry.Substring(entryKeys[4].Length, entry.Length - entryKeys[4].Length);
                }

                if (serial.EndsWith("<br>"))
                    serial = serial.Substring(0, serial.Length - "<br>".Length);
                if (model.EndsWith("<br>"))
                    model = model.Substring(0, model.Length - "<br>".Length);
                if (timeStamp.EndsWith("<br>"))
                    timeStamp = timeStamp.Substring(0, timeStamp.Length - "<br>".Length);
                if (hostID.EndsWith("<br>"))
                    hostID = hostID.Substring(0, hostID.Length - "<br>".Length);
                if (operatr.EndsWith("<br>"))
                    operatr = operatr.Substring(0, operatr.Length - "<br>".Length);
                serial = serial.Trim();
                model = model.Trim();
                timeStamp = timeStamp.Trim();
                hostID = hostID.Trim();
                operatr = operatr.Trim();
            }

#region Create report file
            string reportPath = Globals.SelfTestReportDir + "\\";
            // The record name joins the serial and a timestamp, so each run creates a separate
            // file.
            string reportName = "SelfTestRecord" + "_" + serial + "_" + Globals.TimeStamp();
            string reportHeader = "Agilent Scanner Self Test Record";
#endregion Create report file

            return Utils.GenerateHtmlReport(reportPath, reportName, reportHeader, serial, model,
                hostID, operatr, true, results, summaries);
        }

#endregion Final Self Test Summary report

        /// <summary>
        /// Falls back to the global output directory when sessions are off or the session folder
        /// does not exist. Self tests write the global summary and return the record from
        /// ReadSummaryFilesAndCreateReport; other runs return the global summary path.
        /// </summary>
        public string GenerateSessionSummary(bool bSelfTest)
        {
            string sessionFolder = HWSessionTestDir;
            if (!UseSession || !Directory.Exists(sessionFolder))
            {
                sessionFolder = Globals.TestOutputDir;
            }
            List<string> finalSummaryReportFiles = new List<string>();
            Utils.FindSummaryFiles(sessionFolder, ref finalSummaryReportFiles);
            if (bSelfTest)
            {
                Dictionary<string, List<string>> codesForFinalSummaryReport = CreateCodesListForFinalReport();
                //Create final summary html...
                GenerateGlobalSummary(sessionFolder);

                // Read in all data from each final summary file
                // Create output structure for ReadSummaryFilesAndCreateReport() and organize the output according to CodesForFinalSummaryReport
                //   and output as HTML
                string selfTestReportName = ReadSummaryFilesAndCreateReport(ref finalSummaryReportFiles, ref codesForFinalSummaryReport);
                return selfTestReportName;
            }

            return GenerateGlobalSummary(sessionFolder);
        }

        public string GenerateSessionSummary()
        {
            return GenerateSessionSummary(false);
        }

        /// <summary>
        /// Names the summary after the last folder in the path, so "...\Session_A" gives "Session_A
        /// Summary". Each immediate subfolder holding a Summary.html gets a link with a verdict,
        /// and supplied parameters are cleared so they apply only once.
        /// </summary>
        public string GenerateGlobalSummary(string startPath)
        {
            string[] startPaths = startPath.Split(Path.DirectorySeparatorChar);
            string SummaryName = string.Format("{0} Summary", startPaths[startPaths.Length - 1]);
            string fileLocation = (startPath + (UseSession ? "\\TestSessionSummary.html" : "\\TestSummary.html"));
            SetupGlobalSummary(fileLocation, SummaryName, SummaryName);
            WriteGlobalLine(" ");
            WriteGlobalLine(" ");
            foreach (string dir in Directory.GetDirectories(startPath))
            {
                string file = dir + "\\Summary.html";
                if (File.Exists(file))
                {
                    // The folder name is taken after the last backslash, and the link is relative
                    // to the summary file.
                    int lenStart = dir.LastIndexOf('\\') + 1;
                    int lenOfName = dir.Length - lenStart;
                    string fileName = dir.Substring(lenStart, lenOfName);
                    string filePath = ".\\" + fileName + "\\Summary.html";
                    // The static abort flag marks every group as aborted, whatever its own results
                    // were.
                    if (TestAborted)
                    {
                        InsertGlobalLink(fileName, filePath, "[Test Aborted]");
                    }
                    else
                    {
                        if (CheckPassStatus(file))
                            InsertGlobalLink(fileName, filePath, "[Pass]");
                        else
                            InsertGlobalLink(fileName, filePath, "[Fail]");
                    }

                    WriteGlobalLine(" ");                    
                }             
            }
            CloseGlobalSummary();
            UseSuppliedParams = false;
            return fileLocation;
        }

        /// <summary>
        /// A summary passes unless some line contains "&gt;FAIL&lt;" in any case, which matches the
        /// red markup from WriteSummaryResult. A plain "Fail" without that markup does not count.
        /// </summary>
        private bool CheckPassStatus(string fileName)
        {
            bool bPassed = true; // assume pass
            string summaryContent = string.Empty;
            using (StreamReader sr = new StreamReader(fileName))
            {
                summaryContent = sr.ReadToEnd();
            }
            string[] delims = new string[] { "\r\n" };
            string[] lines = summaryContent.Split(delims, System.StringSplitOptions.None);
            foreach (string line in lines)
            {
                if (line.ToUpper().Contains(">FAIL<"))
                {
                    bPassed = false;
                    break;
                }
            }
            return bPassed;
        }
        #endregion Report
    }
}
