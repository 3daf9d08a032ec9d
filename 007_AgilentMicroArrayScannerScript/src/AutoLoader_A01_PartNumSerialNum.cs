/*
 * Determines the part number and serial number of the board under test and records them with the
 * report helper. GetPartNumbers takes the test group from the last folder name of the helper's
 * summary path. It then looks that group up in a two-column table in the read-only config
 * directory. Run fetches a hardware serial number for that part, lets the operator confirm or edit
 * both values in a blocking dialog, and passes the final pair to UpdateDutInformation. If the
 * table file is missing or has no matching group, CurrentPartNumber stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_A01_PartNumSerialNum
    {
        // class objects
        ScriptEnvironment Env;
        Instrument Instr;
        HWTestLibSupport HTLS;

        // Global Locations
        string PartNumberFile = "MfgPartNums.csv";
        string PartNumFilePath = String.Empty;

        // Global Data
        string CurrentPartNumber = String.Empty;
        string CurrentSerialNumber = String.Empty;
        string CurrentTestGroup = String.Empty;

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

            // Collect the current hardware serial number in this process
            // non-blocking
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);

            // Prompt user for s/n and p/n
            // blocking
            Env.InputSnPn.ShowSnPnDialogEx((CurrentTestGroup), "", ref CurrentSerialNumber, ref CurrentPartNumber);

            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        public void GetPartNumbers()
        {
            // Holds the first two column names of the table: the first column is matched against
            // the test group and the second supplies the part number.
            string[] keys = new string[] { "", "" };
            string[] splitc = System.IO.Path.GetDirectoryName(HTLS.SwSummaryPath).Split(System.IO.Path.DirectorySeparatorChar);
            // The test group is the last segment of the summary file's directory, e.g. a directory
            // ending in \Autoloader gives Autoloader.
            CurrentTestGroup = splitc[splitc.Length - 1];
            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;

            if (System.IO.File.Exists(PartNumFilePath))
            {
                int index = 0;
                Dictionary<string, List<string>> inputDictionary = Stats.LoadCSVTable(PartNumFilePath);
                // Only the first two keys are taken; the loop breaks once index reaches 2, so the
                // two-slot array is never overrun.
                foreach (string key in inputDictionary.Keys)
                {
                    keys[index] = key;
                    index++;
                    if (index > 1)
                        break;
                }

                index = 0;
                while (index < inputDictionary[keys[0]].Count)
                {
                    // Scans rows in order and stops at the first row whose group equals the
                    // current test group, so later duplicate rows are ignored.
                    if (inputDictionary[keys[0]][index].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = inputDictionary[keys[1]][index];
                        break;
                    }
                    index++;
                }
            }
        }
    }
}
