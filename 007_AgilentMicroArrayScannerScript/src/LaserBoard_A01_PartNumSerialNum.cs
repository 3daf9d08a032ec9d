using System;
using System.IO;
using System.Collections.Generic;

using System.Reflection;            // For ability to introspect Repro Props
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Finds the part number for this test group in MfgPartNums.csv, asks the operator to confirm
    /// part and serial numbers, and records them in the summary.
    /// </summary>
    public class LaserBoard_A01_PartNumSerialNum
    {
        private string PartNumberFile = "MfgPartNums.csv";

        private string PartNumFilePath = string.Empty;
        private string CurrentPartNumber = string.Empty;
        private string CurrentSerialNumber = string.Empty;
        private string CurrentTestGroup = string.Empty;

        #region Script Vars
        private ScriptEnvironment Env;
        private Instrument Instr;

        // HWTest Libray
        HWTestLibSupport HTLS;
        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Acquire Board Part Number and Serial Number.");
            Env.Report.WriteLine("-");

            GetPartNumbers();

            Env.Report.WriteLine(String.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));

            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);

            // The operator may edit both values in the dialog; what it leaves in them is what gets
            // recorded.
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);

            // Add SN/PN to Collated image descrption, and serial summary header
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }
        #region Methods
        /// <summary>
        /// Get Configured Part and Serial numbers for this instrument and its subcomponents
        /// </summary>
        public void GetPartNumbers()
        {
            Dictionary<string, List<string>> dictionaryPartNumbers;
            // Holds the first two column keys of the CSV: column 0 holds test group names, column
            // 1 the matching part numbers.
            string[] temp = new string[2] { "", "" };

            // Get current test name from path (directory name), any directory within SWSummary should be a the 
            // same as PartNumber file TestGroups
            string[] tempString = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            // The test group is the last folder name of the summary path, so it has to match a
            // name in the CSV's first column.
            CurrentTestGroup = tempString[tempString.Length - 1];

            // Get part numbers from file and see if PN/SN is in config folder
            this.PartNumFilePath = Globals.ReadOnlyConfigDir + @"\" + PartNumberFile;

            // With no file, or no matching row, CurrentPartNumber keeps its earlier value,
            // initially empty.
            if (File.Exists(this.PartNumFilePath))
            {
                // Get Part Numbers for this instrument and its subassemblis
                int i = 0;
                dictionaryPartNumbers = Stats.LoadCSVTable(this.PartNumFilePath);

                // Load dictionary
                foreach (string key in dictionaryPartNumbers.Keys)
                {
                    temp[i] = key;
                    i++;

                    // Cant have more the 2 dictionaries
                    if (i > 1)
                        break;
                }

                // look up pn using test-group/ SummaryFile folder name
                for (i = 0; i < dictionaryPartNumbers[temp[0]].Count; i++)
                {
                    // Exact, case-sensitive match; the first matching row wins.
                    if (dictionaryPartNumbers[temp[0]][i].CompareTo(CurrentTestGroup) == 0)
                    {
                        // Test PN
                        CurrentPartNumber = dictionaryPartNumbers[temp[1]][i];
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
