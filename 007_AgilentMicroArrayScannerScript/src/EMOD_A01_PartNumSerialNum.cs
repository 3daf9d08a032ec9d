/*
 * Has the operator confirm part and serial numbers for three assemblies in turn: the EMOD card
 * cage, its main board and its PMT board. For each one, a default part number is looked up by name
 * and a default serial by part number. Both are shown in an editable dialog and the results are
 * recorded through the report helper. The two boards pass the card cage's part number as the last
 * argument, while the card cage passes an empty string, so the card cage must be handled first.
 */
using System;
using System.Windows.Forms;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class EMOD_A01_PartNumSerialNum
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
            Env.Report.WriteLine("- Acquire EMOD Cardcage Assembly Part Number and Serial Number.");
            Env.Report.WriteLine("-");

            //The card cage P/N and S/N must be set
            CurrentTestGroup = "EMOD";
            CurrentPartNumber = HWTestLibSupport.GetHWDutPartNumberFromName(CurrentTestGroup);
            Env.Report.WriteLine(string.Format("Testing {0} P/N {1}", CurrentTestGroup, CurrentPartNumber));
            CurrentSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(CurrentPartNumber);

            string memo = String.Empty;
            // The dialog takes serial and part number by ref, so whatever the operator enters
            // replaces the defaults before they are recorded.
            Env.InputSnPn.ShowSnPnDialogEx.Invoke("EMOD",memo, ref CurrentSerialNumber, ref CurrentPartNumber);
            HTLS.UpdateDutInformationEx(CurrentTestGroup, CurrentPartNumber, CurrentSerialNumber, String.Empty);

            //The MainBoard P/N and S/N must be set
            string mainBoardPartNumber = HWTestLibSupport.GetHWDutPartNumberFromName("MainBoard");
            string mainBoardSerialNumber = HWTestLibSupport.GetHWDutSerialNumber(mainBoardPartNumber);
            Env.InputSnPn.ShowSnPnDialogEx.Invoke("EMOD - MainBoard", memo, ref mainBoardSerialNumber, ref mainBoardPartNumber);
            HTLS.UpdateDutInformationEx("MainBoard", mainBoardPartNumber, mainBoardSerialNumber, CurrentPartNumber);

            //The PMT P/N and S/N must be set
            string pmt_PN = HWTestLibSupport.GetHWDutPartNumberFromName("PMTBoard");
            string pmt_SN = HWTestLibSupport.GetHWDutSerialNumber(pmt_PN);
            Env.InputSnPn.ShowSnPnDialogEx.Invoke("EMOD - PMTBoard", memo, ref pmt_SN, ref pmt_PN);
            HTLS.UpdateDutInformationEx("PMTBoard", pmt_PN, pmt_SN, CurrentPartNumber);
        }

        /// <summary>
        /// These hold the card cage values and are set only in Run.
        /// </summary>
        private string CurrentPartNumber = string.Empty;
        private string CurrentSerialNumber = string.Empty;
        private string CurrentTestGroup = string.Empty;

    }
}
