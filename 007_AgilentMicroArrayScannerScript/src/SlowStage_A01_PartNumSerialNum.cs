/*
 * Identifies the board under test and records its part and serial numbers. Setup must run before
 * Run: it binds the script environment and instrument and builds the hardware test support object
 * that both other methods use. Run gets the test group and a part number from a CSV table, fills
 * in a serial number from that part number, and lets the operator confirm or edit both before they
 * go to the summary sheet. If the table file is missing or no row matches the test group, the part
 * number keeps its earlier value, which starts out empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;


using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class SlowStage_A01_PartNumSerialNum
    {
        private ScriptEnvironment Env;

        private Instrument Instr;
        private HWTestLibSupport HTLS;

        private string PartNumberFile = "MfgPartNums.csv";
        private string PartNumFilePath = string.Empty;

        private string CurrentPartNumber = string.Empty;
        private string CurrentSerialNumber = string.Empty;
        private string CurrentTestGroup = string.Empty;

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

            // This must come first, because it sets CurrentTestGroup and CurrentPartNumber, which
            // the heading, the serial lookup and the dialog all use.
            this.GetPartNumbers();

            Env.Report.WriteLine(String.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));

            // Acquire the serial number
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
            // Both numbers are passed by ref, so whatever the operator enters replaces the
            // looked-up values before UpdateDutInformation records them.
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, string.Empty, ref CurrentSerialNumber, ref CurrentPartNumber);

            // Update summary sheet
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        public void GetPartNumbers()
        {
            string[] slot = new string[] { string.Empty, string.Empty };
            string[] arr;            
            Dictionary<string, List<string>> PartNumbers;

            // For example, if SwSummaryPath is C:\Results\MrBiggs\Summary.csv, its directory is
            // C:\Results\MrBiggs and its last segment, MrBiggs, becomes the test group.
            arr = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(new char[] { Path.DirectorySeparatorChar });
            CurrentTestGroup = (arr[arr.Length-1]);

            // Determine the Part Number
            PartNumFilePath = Globals.ReadOnlyConfigDir + @"\" + PartNumberFile;
            // Root part number database
            if (File.Exists(PartNumFilePath))
            {
                // The '.csv' table looks like this (where A, B, C are Slots A, B, C):
                // "Slot A","Slot B","Slot C"
                // "TestGroup","PartNumber","PartNumber","PartNumber","PartNumber"
                // Temperature
                // "MrBiggs","G4100-66520","","G4090-60001","G4090-60003"
                // HFStage
                // "RockiHorror","G4100-66510","G4096-60530","G4066-60010","G4066-60010"
                // ....

                // Fetch one of the lists, starting with the 0th index.
                int index = 0;
                PartNumbers = Stats.LoadCSVTable(PartNumFilePath);
                // This keeps only the first two keys the loaded table yields. The first is
                // searched for the test group and the second supplies the part number.
                foreach (string key in PartNumbers.Keys)
                {
                    slot[index] = key;  // MrBiggs, RockiHorror...
                    ++index;
                    if (index > 1) // there are only two Keys
                        break;
                }

                // We're looking for the one that matches the test group
                index = 0;
                // Rows are matched by position across the two lists. The first match wins, so when
                // a test group appears more than once, the earliest row is used.
                for (; index < PartNumbers[slot[0]].Count; ++index)
                {
                    if (PartNumbers[slot[0]][index].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = PartNumbers[slot[1]][index];
                        break;
                    }
                }
            }
        }
    }
}
