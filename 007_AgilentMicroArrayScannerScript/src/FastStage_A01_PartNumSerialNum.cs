/*
 * Finds the part number of the board under test, then has the operator confirm it together with a
 * serial number. The test group is the name of the last folder in the summary path. GetPartNumbers
 * looks that name up in a part-number CSV table in the read-only config folder. Run then proposes
 * a serial for that part number, shows the dialog, and records what the operator confirms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class FastStage_A01_PartNumSerialNum
	{
		ScriptEnvironment Env;
		Instrument Instr;
        HWTestLibSupport HTLS;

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
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
            Env.InputSnPn.ShowSnPnDialogEx.Invoke(CurrentTestGroup,"",ref CurrentSerialNumber,ref CurrentPartNumber);
            HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }
        public void GetPartNumbers()
        {
            string[] PN = new string[2] { "", "" };
            // GetDirectoryName drops the file name, so the last segment is the containing folder;
            // for example, C:\Results\FastStage\sum.csv gives FastStage.
            String[] subdirs = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
            CurrentTestGroup = subdirs[subdirs.Length-1];
            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;

            if (File.Exists(PartNumFilePath))
            {
                int index = 0;
                Dictionary<string, List<string>> m = Stats.LoadCSVTable(PartNumFilePath);
                // The first two keys enumerated become column names: PN[0] is the column searched
                // for the group name, and PN[1] supplies the part number.
                foreach (string key in m.Keys)
                {
                    PN[index] = key;
                    index++;
                    if (index > 1)
                        break;
                }
                // The part number is taken from the same row index in the PN[1] column; if row 3
                // of PN[0] is the group, row 3 of PN[1] is used. If the file or the group is
                // missing, the part number stays as it was, which is empty at first.
                index = 0;
                for (; index < m[PN[0]].Count; index++)
                {
                    if (m[PN[0]][index].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = m[PN[1]][index];
                        return;
                    }
                }
            }
        }
        private string CurrentPartNumber = string.Empty;
        private string CurrentSerialNumber = string.Empty;
        private string CurrentTestGroup = string.Empty;

        private string PartNumberFile = @"MfgPartNums.csv";
        private string PartNumFilePath = string.Empty;
    }
}
