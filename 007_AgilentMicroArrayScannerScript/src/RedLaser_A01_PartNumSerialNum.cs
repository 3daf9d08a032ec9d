/*
 * Looks up the part number for the current test group, lets the operator confirm or change the
 * part and serial numbers, and stores them as the device details. GetPartNumbers must run before
 * the rest of Run. It names the group after the folder that holds HTLS.SwSummaryPath and searches
 * a two-column CSV for it. The part number found there drives the serial-number lookup and seeds
 * the dialog.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;


namespace Agilent.MicroArrayScanner.Script
{
	public class RedLaser_A01_PartNumSerialNum
	{
		ScriptEnvironment	Env;
		Instrument			Instr;
		HWTestLibSupport	HTLS;

		private string		PartNumberFile			= "MfgPartNums.csv";
		private string		PartNumFilePath			= string.Empty;
		private string		CurrentPartNumber		= string.Empty;
		private string		CurrentSerialNumber		= string.Empty;
		private string		CurrentTestGroup		= string.Empty;

		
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
			// The dialog gets both values by ref, so its edits are what UpdateDutInformation
			// records.
			Env.InputSnPn.ShowSnPnDialogEx(CurrentTestGroup, "", ref CurrentSerialNumber, ref CurrentPartNumber);

			HTLS.UpdateDutInformation(CurrentPartNumber, CurrentSerialNumber);
        }

		public void GetPartNumbers()
		{
			string[] titles = { "", "" };
			Dictionary<string, List<string>> CsvTable;

			// Pull out test group name from the summary folder
			string[] m = Path.GetDirectoryName(HTLS.SwSummaryPath).Split(Path.DirectorySeparatorChar);
			// The group is the final segment of the summary file's directory, so a path ending
			// "...\Group\file" yields "Group".
			CurrentTestGroup = m[m.Length - 1];

			PartNumFilePath = Globals.ReadOnlyConfigDir + @"\" + PartNumberFile;

			if (File.Exists(PartNumFilePath))
			{
				int i = 0;
				CsvTable = Stats.LoadCSVTable(PartNumFilePath);
				// Keeps the first two column names the table enumerates, for group and part
				// number; the break prevents writing past the two-element titles array.
				foreach (string key in CsvTable.Keys)
				{
					titles[i] = key;
					i++;

					// Limit load to only 2 columns
					if (i > 1)
						break;
				}

				for (i = 0; i < (CsvTable[titles[0]].Count); i++)
				{
					// Only the first matching row is used. With no file or no match,
					// CurrentPartNumber is left unchanged, which is empty on a new instance.
					if (CsvTable[titles[0]][i].CompareTo(CurrentTestGroup) == 0)
					{
						CurrentPartNumber = CsvTable[titles[1]][i];
						return;
					}
				}
			}
		}
	}
}
