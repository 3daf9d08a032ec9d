/*
 * Finds the part number of the board under test and records it, with the serial number, in the
 * HTML summary. GetPartNumbers takes the test group from the last folder name of the summary path.
 * It then looks that group up in a part-number CSV in the read-only config directory and sets
 * CurrentTestGroup and CurrentPartNumber. Run uses those fields: it gets a default serial number
 * for the part number, shows a dialog that can change both values through ref, and writes the
 * final pair into the summary. Setup must run first so that HTLS exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.SystemLib;
using System.IO;
using Agilent.MicroArrayScanner.DataProcLib;
using D = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
	using make = ScannerLexicon;

    public class DriverBoard_A01_PartNumSerialNum
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// A bare file name. GetPartNumbers joins it onto Globals.ReadOnlyConfigDir.
        /// </summary>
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
        } // Setup()

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Acquire Board Part Number and Serial Number.");
            Env.Report.WriteLine("-");

            GetPartNumbers();
            Env.Report.WriteLine(string.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));

            // The default serial number comes from the part number. If no part number was found,
            // CurrentPartNumber is still empty here.
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);
            
            /// Update the part number and serial number inside the html summary file
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        public void GetPartNumbers()
        {
            // Holds the names of the first two CSV columns: keys[0] is matched against test groups
            // and keys[1] supplies the part number.
            string[] keys = new string[2] { "", "" };

            // Get the folder name from HTLS which will match the test group
            string[] splitStr = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            // The test group is the last segment of the summary directory, so a summary under
            // ...\DriverBoard\ gives "DriverBoard".
            CurrentTestGroup = splitStr[splitStr.Length - 1];

            PartNumFilePath = Globals.ReadOnlyConfigDir + @"\" + PartNumberFile;


            // If the CSV is missing, CurrentPartNumber keeps its empty value and no error is
            // raised.
            if (File.Exists(PartNumFilePath))
            {
                Dictionary<string, List<string>> pnList;
                int i = 0;

                // Load the csv file with the part numbers
                pnList = Stats.LoadCSVTable(PartNumFilePath);

                // Takes the first two keys in the dictionary's enumeration order and stops after
                // two. If there are fewer than two columns, an empty key is left, and the
                // Dictionary indexer below throws KeyNotFoundException.
                foreach (string key in pnList.Keys)
                {
                    keys[i] = key;
                    i++;

                    if (i > 1)
                        break;
                }

                // Get the index of the current test group
                for (i = 0; i < pnList[keys[0]].Count; i++)
                {
                    // CompareTo uses a culture-sensitive comparison, and the first matching row
                    // wins. If no row matches, the part number stays empty.
                    if (pnList[keys[0]][i].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = pnList[keys[1]][i];
                        break;
                    }
                }
            }
        }
    } // DriverBoard_A01_PartNumSerialNum
}
