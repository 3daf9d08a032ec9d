/*
 * Finds the part number for the current test group and lets the operator confirm it together with
 * a serial number. The test group is the name of the folder that holds the helper's software
 * summary file. That name is looked up in the first column of a read-only CSV to get the part
 * number from the second column of the same row. Run then seeds a serial number from that part
 * number, shows the serial/part number dialog with both values passed by ref, and stores what
 * comes back with UpdateDutInformation.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
        public class MainBoard_A01_PartNumSerialNum
        {
            private ScriptEnvironment Env;
            private Instrument Instr;
            private HWTestLibSupport HTLS;
            #region Script Parameters
            /// <summary>
            /// File name only; it is joined to Globals.ReadOnlyConfigDir in GetPartNumbers.
            /// </summary>
            private string PartNumberFile = @"MfgPartNums.csv";
            private string PartNumFilePath = String.Empty;

            private string CurrentPartNumber = String.Empty;
            private string CurrentSerialNumber = String.Empty;
            private string CurrentTestGroup = String.Empty;
            #endregion

            public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr)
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
                // The serial number is derived from whatever GetPartNumbers found; if no row
                // matched, CurrentPartNumber is still empty here.
                CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);

                // Both values are passed by ref, so any edits made in the dialog replace the
                // looked-up ones before they are stored.
                Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, String.Empty, ref CurrentSerialNumber, ref CurrentPartNumber);

                HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
            }
            public void GetPartNumbers()
            {
                string[] headings = { String.Empty, String.Empty };
                var swPath = HTLS.SwSummaryPath;

                // Takes the last folder name of the summary file's directory. For a summary at
                // C:\a\Group\sum.txt, the directory is C:\a\Group and the test group is "Group".
                var swPaths = Path.GetDirectoryName(swPath).Split(Path.DirectorySeparatorChar);
                CurrentTestGroup = swPaths[swPaths.Length - 1];

                PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;
                // If the CSV is absent, nothing is looked up and CurrentPartNumber keeps its
                // existing value.
                if (File.Exists(PartNumFilePath))
                {
                    int index = 0;
                    var pnList = Stats.LoadCSVTable(PartNumFilePath);
                    // Records only the first two column keys of the table; the break after the
                    // second keeps the index inside the two-element headings array.
                    foreach (var key in pnList.Keys)
                    {
                        headings[index++] = key;
                        if (index > 1) break;
                    }

                    index = 0;
                    // Scans the first column for an exact, case-sensitive match of the test group
                    // and takes the second column's value from that row. Only the first matching
                    // row is used.
                    for (int i = 0; i < pnList[headings[0]].Count; i++)
                    {
                        if (pnList[headings[0]][i].CompareTo(CurrentTestGroup) == 0)
                        {
                            CurrentPartNumber = pnList[headings[1]][i];
                            break;
                        }
                    }
                }

                return;
            }
        }
}
