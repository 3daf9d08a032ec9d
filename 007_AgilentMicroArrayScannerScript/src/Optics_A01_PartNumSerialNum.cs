/*
 * Finds the part number of the board under test and has the operator confirm its serial and part
 * numbers before recording them for the unit under test. Setup must run first, because it builds
 * the HTLS helper whose SwSummaryPath GetPartNumbers reads. Run then calls GetPartNumbers and asks
 * GetHWDutSerialNumber for a serial number. It shows the serial/part number dialog, which can
 * change both values through its ref arguments, and passes the final pair to UpdateDutInformation.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class Optics_A01_PartNumSerialNum
    {
        ScriptEnvironment Env;
        Instrument Instr;
        HWTestLibSupport HTLS;
        string PartNumberFile = "MfgPartNums.csv";
        string PartNumFilePath = String.Empty;

        string CurrentPartNumber = String.Empty;
        string CurrentSerialNumber = String.Empty;
        string CurrentTestGroup = String.Empty;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {

            this.Env = env;
            this.Instr = scannerMgr.Instrument;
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

            Env.Report.WriteLine(string.Format("Testing {0} P/N {1}",CurrentTestGroup,CurrentPartNumber));
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
            Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

        public void GetPartNumbers()
        {
            // Holds the CSV's first two column names: slot 0 is the column matched against the
            // test group, slot 1 the column the part number is read from.
            string[] TestParamNames = { String.Empty, String.Empty };
            string[] partPath = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            // The test group is the name of the folder that holds the summary file; for a summary
            // path ending in Optics\summary.htm it is "Optics".
            CurrentTestGroup = partPath[partPath.Length - 1];

            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;
            // Without the file, CurrentPartNumber keeps its previous value, which is empty on a
            // fresh instance.
            if (File.Exists(PartNumFilePath))
            {
                int numFiles = 0;
                Dictionary<string, List<string>> partsTable = Stats.LoadCSVTable(PartNumFilePath);
                foreach (string key in partsTable.Keys)
                {
                    TestParamNames[numFiles] = key;
                    numFiles++;
                    // Stopping after two keys keeps writes within the two-slot array; any further
                    // columns are ignored.
                    if (numFiles > 1)
                        break;
                }

                for (int i = 0; i < partsTable[TestParamNames[0]].Count; i++)
                {
                    // The first row whose first column equals the test group supplies the part
                    // number; if no row matches, CurrentPartNumber is left as it was.
                    if (partsTable[TestParamNames[0]][i].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = partsTable[TestParamNames[1]][i];
                        break;
                    }
                }
            }
        }
    }
}
