/*
 * Cycles every slide found in the autoloader cassette through a load and then an eject, for a
 * chosen number of rounds or until stopped, and records a Pass, Fail or Aborted result. Setup must
 * run before Run, because it caches the environment, instrument and cassette and builds the report
 * helper that Run writes through. Run first checks the slots, then asks for a cycle count and a
 * go-ahead, and then loops cycles over slides. Any load or eject exception ends both loops. The
 * finally block always writes the count of completed pairs, sets ScriptResult and closes the
 * report, including on the early returns.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using System.Linq;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for AutoLoader_G5_LoadAndEjectSlides.
	/// </summary>
	public class AutoLoader_G5_LoadAndEjectSlides
	{
		private ScriptEnvironment		Env;
		private ScannerMgrClass			ScannerMgr;
		private Instrument				Instr;
		private CassetteClass			Cass;
		private string					outputFolder = "";
        private int						NumberOfCycles;
        /// <summary>
        /// Static, so one helper is shared by every instance of this class, and each Setup call
        /// replaces it.
        /// </summary>
        private static HWTestLibSupport HTLS;

		public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr ) 
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
			Cass = Instr.Cassette;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;
		}
    ////////////////////////////////////////////////////////////

		public void Run( ) 
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Autoloader Test: Load and Eject Slides");
            Env.Report.WriteLine("-");

            string folderName = "Autoloader";
            // Opens the report under the Autoloader folder; outputFolder is passed by ref, so the
            // helper can set it.
            HTLS.SetupReport( ref outputFolder, folderName, "Load and Eject Slides", "Load and Eject Slides" );

            Env.Report.WriteLine("OutputFolder =  " + HTLS.OutputFolder);
            HTLS.WriteLine("");

            bool bError = false;
            string errorString = string.Empty;
            List<int> passedBPs      = new List<int>();
            // Counts each slide whose load and eject both succeeded; with three slides and two
            // full cycles it reaches 6.
            int executedLoadEjectCycleTotal = 0;

            try
            {
                // Slot indexes are zero-based here; text shown to the user adds 1.
                List<uint> slidesToBeTested = new List<uint>();

                //test scanner for a sample of slides 
                for (int slot = 0; slot < CassetteClass.NumSlots; slot++)
                    if (Cass.IsSlidePresent(slot))
                        slidesToBeTested.Add((uint)slot);

                // An empty cassette ends the run early; the finally block still runs and, with no
                // error set, records Aborted.
                if (slidesToBeTested.Count == 0)
                {
                    Env.InputYn.ShowYnDialog("No slide has been deteced in cassette, please insert some slides and try again.", false);
                    HTLS.WriteLine("Detected no slide in cassette!");
                    HWTestLibSupport.TestAborted = true;
                    return;
                }

                // Builds a one-based list for display; for example, slots 0 and 2 give "1, 3".
                string slotList = string.Empty;
                foreach (uint sl in slidesToBeTested)
                {
                    if (slotList != string.Empty)
                        slotList += ", ";
                    slotList += string.Format("{0}", sl + 1);
                }

                string strNumberCycle = Env.Input.ShowDialog("Enter the number of test cycles you want. (NOTE: number '0' or a negative number means infinite cycles):");
                // int.Parse throws on non-numeric input, and the outer catch turns that into a
                // Fail. Negative counts are folded to 0, which the cycle loop treats as no limit.
                NumberOfCycles = int.Parse(strNumberCycle);
                if (NumberOfCycles < 0) NumberOfCycles = 0;

                string statusStr  = string.Format("Detected {0} slide(s) presented in the following slot(s): {1}", slidesToBeTested.Count, slotList);
                HTLS.WriteLine(statusStr);

                string cycleNumberStr = "Number of test cycles: ";
                if (NumberOfCycles > 0)
                    cycleNumberStr += string.Format("{0}", NumberOfCycles);
                else
                    cycleNumberStr += "Infinite";

                string showUserMsg = string.Format("{0}\r\n{1}\r\n\r\nAre you sure you want to start the test?", statusStr, cycleNumberStr);
                if (NumberOfCycles <= 0)
                    showUserMsg += "\r\n(Please note: to finish the testing, you have to click the 'Stop Test' button.)";

                if (!Env.InputYn.ShowYnDialog(showUserMsg, true))
                {
                    HTLS.WriteLine("User cancelled test!");
                    HWTestLibSupport.TestAborted = true;
                    return;
                }

                // Each load and eject call gets 10 s, and the same SlotClass instance is
                // renumbered for every slide.
                uint timeout = 10000; //in millisecond
                SlotClass slot1 = new SlotClass();

                //for each cycle
                for (int cycle = 0; ; cycle++)
                {
                    // The cycle loop has no condition of its own: it ends on an error, on a stop
                    // request or, when a positive count was given, after that many cycles.
                    if (bError || Env.StopRequested) break;
                    if (NumberOfCycles > 0 && cycle >= NumberOfCycles)
                        break;

                    Env.Report.Write(string.Format("Start test cycle {0}", cycle+1));

                    foreach (uint sl in slidesToBeTested)
                    {
                        int slot = (int)sl;

                        // A stop request only leaves the slide loop. The cycle is then reported as
                        // completed, and the check at the top of the next cycle ends the run,
                        // which finishes as Pass when no error occurred.
                        if (Env.StopRequested) break;

                        //Test loading
                        try
                        {
                            // SetSlotNumber is given the one-based slot number.
                            slot1.SetSlotNumber(slot + 1);

                            Env.Report.WriteLine(string.Format("Starting load slide from slot {0} ...", slot + 1));

                            Instr.LoadSlide(passedBPs, slot1, true, timeout);

                            Env.Report.Write("Load Slide completed ...");
                        }
                        catch (Exception ex)
                        {
                            bError = true;
                            errorString = string.Format("Load Slide from slot {0} of test cycle {1} failed: {2}", slot + 1, cycle + 1, ex.Message);
                            // This break only leaves the slide loop, so the eject is skipped for
                            // this slide; the bError check after the loop also leaves the cycle
                            // loop.
                            break;
                        }
                        // A half-second pause separates each load from the eject that follows it.
                        System.Threading.Thread.Sleep(500); //sleep 0.5 second

                        //Test eject
                        try
                        {
                            Env.Report.Write("Starting eject Slide...");

                            Instr.EjectSlide(passedBPs, slot1, timeout);
                            Env.Report.Write("Eject Slide completed ...");
                        }
                        catch (Exception ex)
                        {
                            bError = true;
                            errorString = string.Format("Eject Slide from slot {0} of test cycle {1} failed: {2}", slot + 1, cycle + 1, ex.Message);
                            break;
                        }

                        // Reached only when both the load and the eject for this slide succeeded.
                        executedLoadEjectCycleTotal ++;
                    }

                    if (bError)
                    {
                        Env.Report.WriteLine(errorString);
                        HTLS.WriteLine(errorString);
                        break;
                    }

                    Env.Report.Write(string.Format("Test cycle {0} completed", cycle + 1));
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-slide steps, such as bad cycle input or slot
                // detection, and marks the run as failed.
                bError = true;
                errorString = string.Format("Load/eject slides test failed: {0}", ex.Message);
                Env.Report.WriteLine(errorString);
                HTLS.WriteLine(errorString);
            }
            finally
            {
                HTLS.WriteLine("");
                HTLS.WriteLine(string.Format("Total {0} loading/ejecting cycle(s) completed", executedLoadEjectCycleTotal));
                HTLS.WriteLine("");

                // An error takes priority over an abort. Only Fail and Pass write a result line to
                // the report; Aborted only sets ScriptResult.
                if (bError)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Load and Eject Slides Test [Fail]");
                }
                else if (HWTestLibSupport.TestAborted)
                {
                    Env.ScriptResult = "Aborted";
                }
                else
                {
                    Env.ScriptResult = "Pass";
                    HTLS.WriteReportResult("Load and Eject Slides Test [Pass]");
                }

                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
		}
	}
}
