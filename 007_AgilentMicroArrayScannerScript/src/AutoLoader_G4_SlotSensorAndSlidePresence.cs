/*
 * Runs an interactive slot sensor test: after the user confirms, it homes the cassette, opens the
 * door and polls every cassette slot's slide sensor, pausing 200 ms between passes, until a stop
 * is requested while the user inserts and removes slides. Each slot is tracked by two flags:
 * slotOn once a slide is seen, and slotOnThenOff once that slide is later seen gone, after which
 * the slot is no longer polled. After the stop, slots are sorted into on-then-off, on-then-stay
 * and never-on groups and each group is listed in the report. The verdict depends only on whether
 * an exception occurred; the sensor readings never fail the test.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_G4_SlotSensorAndSlidePresence
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        LoaderClass Ldr;
        CassetteClass Cass;
        DoorClass Door;
        HWTestLibSupport HTLS;
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Filled by HTLS.SetupReport through its ref argument.
        /// </summary>
        String outputFolder = "";
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Ldr = Instr.Loader;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            Cass = Instr.Cassette;
            Door = Instr.Door;
        }

        /// <summary>
        /// The stop request is the only exit from the polling loop, so the test runs until the user
        /// presses Stop Test; declining the start dialog returns before any motion with
        /// ScriptResult set to "Aborted".
        /// </summary>
        public void Run()
        {
            //
            // Initialization
            //
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test G4: Slot Sensor and Slide Presence Test.");
            Env.Report.WriteLine("-");

            // HTLS setup and variables
            HTLS.SetupReport(ref outputFolder, "AutoLoader", "Slot Sensors", "Slot Sensor and Slide Presence Test");

            // Ask the user if they are ready to start the test
            string msg = "Please insert and/or remove slide to/from slot(s) during the testing.";
            msg += "\r\nYou can test any slot in any order, and as many slots as you want.";
            msg += "\r\n\r\nAre you sure you want to start the test?";
            msg += "\r\n(Please note: to finish the testing, you have to click the 'Stop Test' button.)";
            if (!Env.InputYn.ShowYnDialog(msg, true))
            {
                HTLS.WriteLine("User cancelled test!");
                HWTestLibSupport.TestAborted = true;
                Env.ScriptResult = "Aborted";
                return;
            }

            bool TestAborted = false;
            String TestAbortedReason = String.Empty;
            try
            {
                Env.Report.WriteLine("Running slot sensor and slide presence test...");
                HTLS.ReportSectionHeader("Slot Sensors and Slide presence.");

                Env.Report.WriteLine("Homing Cassette...");
                // Move Cassette homing routine 
                ((AutoLoaderMotors)Cass).Home();
                ((AutoLoaderMotors)Cass).Hold();

                // Open Door
                Env.Report.WriteLine("Open Door...");
                // The door is homed first only when it is not already in hold mode; otherwise the
                // open move starts from its current held position.
                if (Door.Mode != UtilLib.Lexicon.AutoLoader.Door.Modes.ModeHold)
                {
                    ((AutoLoaderMotors)Door).Home();
                    ((AutoLoaderMotors)Door).Hold();
                }
                ((AutoLoaderMotors)Door).Move(((AutoLoaderMotors)Door).Position((int)UtilLib.Lexicon.AutoLoader.Door.Positions.Opened));

                // Both lists get one entry per slot, indexed by zero-based slot number, and start
                // false.
                List<bool> slotOn = new List<bool>();
                List<bool> slotOnThenOff = new List<bool>();
                for (int i = 0; i < CassetteClass.NumSlots; i++)
                {
                    slotOn.Add(false);  // slide detected ON
                    slotOnThenOff.Add(false);  // slide detected as On then Off
                }

                // Wait until user stop the test
                while (!Env.StopRequested)
                {
                    for (int slot = 0; slot < CassetteClass.NumSlots; slot++)
                    {
                        // A slot already marked on-then-off is skipped, so later insertions or
                        // removals there change nothing.
                        if (!slotOnThenOff[slot])
                        {
                            // A slide already in place when polling starts counts as inserted,
                            // since the first pass sets slotOn.
                            if (Cass.IsSlidePresent(slot))
                            {
                                slotOn[slot] = true;
                            }
                            else
                            {
                                // Absence counts only after presence was seen, so a slot that
                                // stays empty keeps both flags false.
                                if (slotOn[slot])
                                {
                                    slotOnThenOff[slot] = true;
                                }
                            }
                        }
                    }
                    Thread.Sleep(200);
                }

                // Process the slide insert/remove per slot
                List<int> slidePresentAlwaysSlotNumbers = new List<int>();
                List<int> slidePresentOnThenStaySlotNumbers = new List<int>();
                List<int> slidePresentOnThenOffSlotNumbers = new List<int>();
                // Each slot lands in exactly one group, checked in the order on-then-off, then
                // on-then-stay, else slidePresentAlwaysSlotNumbers, which receives slots where no
                // slide was ever seen; numbers are one-based (i + 1) for the report.
                for (int i = 0; i < CassetteClass.NumSlots; i++)
                {
                    if (slotOnThenOff[i])
                    {
                        slidePresentOnThenOffSlotNumbers.Add(i + 1);
                    }
                    else if (slotOn[i])
                    {
                        slidePresentOnThenStaySlotNumbers.Add(i + 1);
                    }
                    else
                    {
                        slidePresentAlwaysSlotNumbers.Add(i + 1);
                    }
                }

                // Report On-then-Off
                String slotText = String.Empty;
                String slotValues = String.Empty;
                HTLS.ReportSubSectionHeader("Slot sensor On-then-Off (detected a slide has been inserted and removed at least once) ");
                // Zero slots print "slot: None", one slot prints its number, and other counts list
                // the numbers comma-separated after "N slots", e.g. slots 3, 7 and 12 read "The
                // following 3 slots: 3, 7, 12".
                switch (slidePresentOnThenOffSlotNumbers.Count)
                {
                    case 0:
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    case 1:
                        slotText = "slot";
                        slotValues = String.Format("{0}", slidePresentOnThenOffSlotNumbers[0]);
                        break;
                    case 24: // CassetteClass.NumSlots
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    default:
                        slotText = String.Format("{0} slots", slidePresentOnThenOffSlotNumbers.Count);
                        foreach (int item in slidePresentOnThenOffSlotNumbers)
                        {
                            // A separator goes before every value except the first, so the list
                            // has no trailing comma.
                            if (!(slotValues == String.Empty))
                                slotValues += ", ";
                            slotValues += String.Format("{0}", item);
                        }
                        break;
                }
                HTLS.WriteLine(String.Format("The following {0}: {1}", slotText, slotValues));
                HTLS.WriteLine("");

                // Report On-and-Stay
                slotText = String.Empty;
                slotValues = String.Empty;
                HTLS.ReportSubSectionHeader("Slot sensor On-then-stay (Detected a slide has been inserted and never removed)");
                // Formatted the same way as the on-then-off group, for slots that still held a
                // slide when the test stopped.
                switch (slidePresentOnThenStaySlotNumbers.Count)
                {
                    case 0:
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    case 1:
                        slotText = "slot";
                        slotValues = String.Format("{0}", slidePresentOnThenStaySlotNumbers[0]);
                        break;
                    case 24: // CassetteClass.NumSlots
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    default:
                        slotText = String.Format("{0} slots", slidePresentOnThenStaySlotNumbers.Count);
                        foreach (int item in slidePresentOnThenStaySlotNumbers)
                        {
                            if (!(slotValues == String.Empty))
                                slotValues += ", ";
                            slotValues += String.Format("{0}", item);
                        }
                        break;
                }
                HTLS.WriteLine(String.Format("The following {0}: {1}", slotText, slotValues));
                HTLS.WriteLine("");

                // Report Off-Always
                slotText = String.Empty;
                slotValues = String.Empty;
                HTLS.ReportSubSectionHeader("Slot sensor Off-Always (Detected no slide has been inserted during the testing)");
                // Formatted the same way again, for slots where no slide was detected at any poll.
                switch (slidePresentAlwaysSlotNumbers.Count)
                {
                    case 0:
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    case 1:
                        slotText = "slot";
                        slotValues = String.Format("{0}", slidePresentAlwaysSlotNumbers[0]);
                        break;
                    case 24: // CassetteClass.NumSlots
                        slotText = "slot";
                        slotValues = "None";
                        break;
                    default:
                        slotText = String.Format("{0} slots", slidePresentAlwaysSlotNumbers.Count);
                        foreach (int item in slidePresentAlwaysSlotNumbers)
                        {
                            if (!(slotValues == String.Empty))
                                slotValues += ", ";
                            slotValues += String.Format("{0}", item);
                        }
                        break;
                }
                HTLS.WriteLine(String.Format("The following {0}: {1}", slotText, slotValues));
                HTLS.WriteLine("");
            }
            catch (Exception e)
            {
                // Only an exception from homing, the door move or a sensor read reaches this path
                // and turns the result into Fail.
                TestAborted = true;
                TestAbortedReason = String.Format("Slot Sensors and Slide presence test failed: {0}", e.Message);
                Env.Report.WriteLine(TestAbortedReason);
                HTLS.WriteLine(TestAbortedReason);
                HTLS.ExceptionOccurred = true;
            }
            finally
            {
                // Result & cleanup
                HTLS.ReportSubSectionHeader("Results");
                // With no exception the result is Pass whatever the slots reported, since the
                // three groups are informational only.
                string overallResult = "Pass";

                if (TestAborted)
                {
                    overallResult = "Fail";
                }

                Env.ScriptResult = overallResult;
                HTLS.WriteReportResult(String.Format("Overall: Sensors and Slide Presence Test [{0}]", overallResult));
                HTLS.WriteSummaryResult(String.Format("Overall: Sensors and Slide Presence Test [{0}]", overallResult));

                // Helper library, cleanup
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }       // Run()

    }
}
