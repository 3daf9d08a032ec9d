/*
 * Identifies the board under test. GetPartNumbers takes the test group from the folder that holds
 * the software summary and looks that group up in a CSV table to pick a part number. Run then
 * fetches a default serial number for that part number and shows a dialog where the operator can
 * change both values. It records the final pair on the HWTestLibSupport built in Setup.
 */
namespace Agilent.MicroArrayScanner.Script
{
  using System;
  using System.IO;
  using System.Collections.Generic;
    using Agilent.MicroArrayScanner.SystemLib;
  using Agilent.MicroArrayScanner.UtilLib;

    public class GreenLaser_A01_PartNumSerialNum
    {
        ScriptEnvironment Env;
    Instrument Instr;
        HWTestLibSupport HTLS;

        string PartNumberFile = "MfgPartNums.csv";
        string PartNumFilePath = string.Empty;

        string CurrentPartNumber = string.Empty;
        string CurrentSerialNumber = string.Empty;
        string CurrentTestGroup = string.Empty;

        #region IScript Members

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

      // Get Part Numbers
      GetPartNumbers();
      Env.Report.WriteLine(String.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));

      // The serial lookup is keyed by part number, so GetPartNumbers has to run first.
      CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);
      // Both values are passed by ref, so what the dialog returns replaces the looked-up values
      // before UpdateDutInformation.
      Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);
      HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);

      return;
        }

        public void GetPartNumbers()
        {
            Dictionary<string, List<string>> partNumData;
            string[] keys = new string[2] { "", "" };

            // Takes the last folder name of the summary path; for example, a summary in
            // ...\GreenLaser\ gives the test group GreenLaser.
            CurrentTestGroup = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar)[Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar).Length - 1];
            PartNumFilePath = Globals.ReadOnlyConfigDir + "\\" + PartNumberFile;

            // If the file is absent or no row matches, CurrentPartNumber keeps the value it
            // already held.
            if (File.Exists(PartNumFilePath))
            {
                int i = 0;

                // Part Number File format
                // TestGroup, PartNumber
                partNumData = Stats.LoadCSVTable(PartNumFilePath);

                // Puts the 1st and 2nd header names into an array
                foreach (string key in partNumData.Keys)
                {
                    // The first two column headers, in the dictionary's key order, are used as the
                    // test group and part number columns; any later columns are ignored.
                    keys[i] = key;
                    i++;
                    if (i > 1) { break; }
                }

                // Reset value
                i = 0;
                // find the row of the current test group and take its part number
                for (i = 0; i < partNumData[keys[0]].Count; i++)
                {
                    if (partNumData[keys[0]][i].CompareTo(CurrentTestGroup) == 0)
                    {
                        CurrentPartNumber = partNumData[keys[1]][i];
                        return;
                    }

                }

            }

            return;

        }

        #endregion
    }
}
