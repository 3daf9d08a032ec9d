/*
 * Works out which board is under test and records its part and serial numbers. Run takes the test
 * group from the folder that holds the summary file and looks up that group's part number in a CSV
 * table. It then gets a default serial number for that part number and shows both values in a
 * dialog, so the operator can confirm or edit them. The results go to the support object built in
 * Setup, so Setup must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoFocus_A01_PartNumSerialNum
    {
        private ScriptEnvironment Env = null;
        private Instrument Instr = null;
        private string PartNumberFile = "MfgPartNums.csv";
        private string PartNumFilePath = string.Empty;
        private string CurrentPartNumber = string.Empty;
        private string CurrentSerialNumber = string.Empty;
        private string CurrentTestGroup = string.Empty;
        private HWTestLibSupport HTLS;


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
            Env.Report.WriteLine(string.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));

            // The default serial number is derived from the part number found above. If no part
            // number was found, CurrentPartNumber keeps its earlier value, which starts empty.
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);

            // Both values are passed by ref, so whatever the operator enters replaces the
            // looked-up ones.
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        public void GetPartNumbers()
        {
            string[] headers = new string[] { "", "" };

            // The test group is the name of the folder that holds the summary file. For a summary
            // path ending in "\AutoFocus\Summary.htm" it is "AutoFocus".
            string[] dirs = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            CurrentTestGroup = dirs[dirs.Length - 1];

            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;

            if (File.Exists(PartNumFilePath))
            {
                int i = 0;
                Dictionary<string, List<string>> PartNumFile = Stats.LoadCSVTable(PartNumFilePath);
                // The first two keys of the table are used as the group column and the part-number
                // column. Stopping after two keeps the loop within the two slots of headers.
                foreach (string header in PartNumFile.Keys)
                {
                    headers[i] = header;
                    i++;
                    if (i > 1) break;
                }

                // The first row whose group value matches wins. If the file is missing or no row
                // matches, CurrentPartNumber keeps its earlier value.
                for (i = 0; i < PartNumFile[headers[0]].Count; i++)
                {
                    if (PartNumFile[headers[0]][i].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = PartNumFile[headers[1]][i];
                        break;
                    }
                }
            }
        }
    }
}
