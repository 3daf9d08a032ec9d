/*
 * Finds the part number for the current test group, gets a serial number for it, lets the operator
 * confirm or edit both, and records them as the device details. The test group is the last folder
 * of the summary path. GetPartNumbers maps the group to a part number through a two-column CSV in
 * the read-only config folder. Setup must run first so the helper and instrument details exist.
 */
using System;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using System.Collections.Generic;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoaderBoard_A01_PartNumSerialNum
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private HWTestLibSupport HTLS;
        
        // Part and Serial Number variables
        private string PartNumberFile = "MfgPartNums.csv";
        private string PartNumFilePath = String.Empty;
        /// <summary>
        /// Stays empty when the CSV is missing or has no row for the group, and Run then passes
        /// that empty value on.
        /// </summary>
        private string CurrentPartNumber = String.Empty;
        private string CurrentSerialNumber = String.Empty;
        private string CurrentTestGroup = String.Empty;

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
            
            // Get Serial Number for this HW
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
            
            // Prompt the User with part number and serial number info..
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);
            
            // Setup the Part Number and Serial Number in the System
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        // Added common method to keep this shared across test scripts
        public void GetPartNumbers()
        {
            Dictionary<string, List<string>> partNumberData;
            string[] columnKeys = { "", "" };
            // Example: a summary file in ...\AutoLoaderBoard\ gives the group AutoLoaderBoard, the
            // last folder of its directory.
            string[] testNameFolders = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            CurrentTestGroup = testNameFolders[testNameFolders.Length - 1];
            
            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;
            if (File.Exists(PartNumFilePath))
            {
                int index = 0;
                partNumberData = Stats.LoadCSVTable(PartNumFilePath);
                // The first two keys the dictionary enumerates serve as the group column and the
                // part-number column.
                foreach (string key in partNumberData.Keys)
                {
                    columnKeys[index] = key;
                    index++;
                    if (index > 1)
                    {
                        // This load CSV method returns the column and row values so we stop at 2 and exit the loop
                        break;
                    }
                }
                // The first row whose group cell compares equal (CompareTo returns 0) sets the
                // part number, so later duplicate rows are ignored.
                for (index = 0; index < partNumberData[columnKeys[0]].Count; index++)
                {
                    if (partNumberData[columnKeys[0]][index].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = partNumberData[columnKeys[1]][index];
                        break;
                    }
                }
            }
        }
    }
}
