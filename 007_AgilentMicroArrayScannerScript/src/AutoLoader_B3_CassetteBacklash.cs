/*
 * Measures cassette backlash at each of 24 slots by moving to a slot's load position, creeping
 * forward in small steps until the front tab sensor clears, then creeping back until it reads true
 * again. The return travel is taken as that slot's backlash. Run homes both axes, calibrates the
 * cassette positions, then calls FindFrontSensorEdge once per slot; each call appends one
 * Measurements record to the shared meas list, and the creep helpers clear the shared testPassed
 * flag on a timeout. Run then compares the largest backlash with dBacklashTestLimit and writes
 * report lines and a plot, and its finally block writes both CSV files from meas. SetTestParams
 * must run first, because it fills outputFolder and opens the writers that OutputData uses.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

//Insert further using statements here as required

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_B3_CassetteBacklash
    {
		private ScriptEnvironment Env;
		private ScannerMgrClass ScannerMgr;
		private Instrument Instr;
        private CassetteClass Cass;
        private LoaderClass Loader;
        private HWTestLibSupport HTLS;

        /// <summary>
        /// Filled by HTLS.SetupReport through its ref argument; the two CSV paths and the plot path
        /// are all built from this folder.
        /// </summary>
        private string outputFolder = "";
        /// <summary>
        /// Limit in mm. The check uses &gt;=, so a maximum of exactly 1.00 fails and 0.99 passes.
        /// </summary>
        private double dBacklashTestLimit = 1.00;

        /// <summary>
        /// Starts true and is only ever set to false, by the limit check or by either creep helper
        /// timing out; nothing resets it between Run calls on one instance.
        /// </summary>
        private bool testPassed = true;
        /// <summary>
        /// Guards the close in the finally block, so the summary comment block is closed only once
        /// it has been opened.
        /// </summary>
        private bool CommentBlockOpen = false;
        /// <summary>
        /// SW1 receives one slot-and-backlash row per measurement; SW2 receives the full row of
        /// time, slot, position, dropout and backlash.
        /// </summary>
        private System.IO.StreamWriter SW1;
        private System.IO.StreamWriter SW2;

        /// <summary>
        /// One record per slot, filled by FindFrontSensorEdge and both creep helpers; the mm fields
        /// are hardware values multiplied by 1000.
        /// </summary>
        public class Measurements
        {
            public string TimeStamp;
            public int slotNo;
            public double slotPos;
            public double dropOut;    //(mm)
            public double backLash;   //(mm)
        }

        /// <summary>
        /// Creates the report folder, opens the two timestamp-named CSV files in it and writes
        /// their header rows; nothing may write to SW1 or SW2 before this runs.
        /// </summary>
        private void SetTestParams()
        {
            HTLS.SetupReport(ref outputFolder,
                "AutoLoader",
                "Backlash Test",
                "Cassette Backlash Test");
            HTLS.ReportSectionHeader("Cassette Backlash Test");
            SW1 = new StreamWriter(outputFolder + "\\Summary-" +
                Globals.TimeStamp() + ".csv");
            SW2 = new StreamWriter(outputFolder + "\\Complete-" +
                Globals.TimeStamp() + ".csv");
            SW2.WriteLine(@"Time, SlotNumber, Position, Dropout, Backlash");
            SW1.WriteLine(@" SlotNumber, Backlash");
        }

        /// <summary>
        /// Holds one record per slot in slot order; both the maximum search in Run and OutputData
        /// read it.
        /// </summary>
        List<Measurements> meas = new List<Measurements>();

        /// <summary>
        /// Caches the instrument's cassette and loader and creates the report helper, tagged with
        /// serial number, make and model; must be called before Run.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
            Cass = Instr.Cassette;
            Loader = Instr.Loader;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
		}

		public void Run()
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoLoader Test B3: Cassette Backlash Test.");
            Env.Report.WriteLine("-");
            
            // Runs before the try, so the writers and the report already exist when the finally
            // block closes them.
            SetTestParams();
            HTLS.OpenSummaryCommentBlock();
            CommentBlockOpen = true;
            try
            {
                // The loader is homed and held before the cassette moves, and both are homed
                // before calibration and the slot moves.
                Loader.Home();
                Loader.Hold();
                Cass.Home();
                Cass.Hold();

                Instr.CalibrateCassettePositions(new List<int>());

                // Slot is a 0-based index from 0 to 23 passed to MoveToSlotLoad; the report and
                // the Measurements record use Slot + 1, so slots appear as 1 to 24.
                for (int Slot = 0; Slot < 24; Slot++)
                {
                    Env.Report.WriteLine("*******  Slot = " + (Slot + 1).ToString() + " ********");
                    FindFrontSensorEdge(Slot);
                    Env.Sleep(100);
                }
                            
                    
                // Kept as doubles because Stats.Plot takes double arrays for both axes.
                List<double> slotNo = new List<double>();
                List<double> backlash = new List<double>();
                // Starting at zero means max stays 0 when no measurements exist. A slot whose
                // creep never crossed the edge records 0 backlash, but has already failed the test.
                double max = 0;

                foreach (Measurements m in meas)
                {
                    slotNo.Add((double)m.slotNo);
                    backlash.Add((double)m.backLash);
                    if (max < m.backLash)
                        max = m.backLash;
                }

                // For example, backlash values of 0.40, 1.00 and 0.70 give a maximum of 1.00,
                // which fails here.
                if (max >= dBacklashTestLimit)
                {
                    Env.Report.WriteLine(String.Format("Measured maximum backlash '{0:0.00}' exceeded the limit '{1:0.00}'.", max, dBacklashTestLimit));
                    testPassed = false;
                }

                // Pass or Fail comes from testPassed, so a creep timeout on any slot reports Fail
                // even when the maximum is under the limit.
                HTLS.WriteReportResult(String.Format("Maximum Backlash Measured: {0:0.00} mm [< {1:0.00} mm] [{2}]", max, dBacklashTestLimit, testPassed ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Maximum Backlash Measured: {0:0.00} mm [< {1:0.00} mm] [{2}]", max, dBacklashTestLimit, testPassed ? "Pass" : "Fail"));
                HTLS.WriteReportResult("");

                string baseName = @"Cassette_Backlash_Plot";
                string[] titles = { "SlotNum", "Backlash" };
                // Writes the plot to outputFolder\Cassette_Backlash_Plot; the InsertLink call
                // below points to the same base name.
                Stats.Plot(slotNo.ToArray(), backlash.ToArray(),
                    String.Format(@"{0}{1}", outputFolder + @"\", baseName),
                    @"Slot Number",
                    String.Format(@"Backlash (mm) [Limit = {0:0.00}]", dBacklashTestLimit), titles, false, false);
                HTLS.WriteReportResult(String.Format(@"Backlash Plot"));
                HTLS.InsertLink(baseName, "[Cassette Backlash Plot]");

                Env.ScriptResult = testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {               
                // Marks the run failed and flags the helper before rethrowing, so the caller still
                // sees the exception after the finally block runs.
                Env.ScriptResult = "Fail";
                string msg = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // Runs on success and on failure: the cassette returns home, and whatever
                // measurements exist are written, so an exception partway through still leaves
                // partial CSV files.
                Cass.Home();
                Cass.Hold();
                OutputData();
                SW1.Close();
                SW2.Close();
                if (CommentBlockOpen) HTLS.CloseSummaryCommentBlock();
                HTLS.CloseReport();

            }
		}

        /// <summary>
        /// Handles one slot. Its load position is recorded in mm after the move and before any
        /// creep; the forward creep and then the backward creep fill the same record. The record is
        /// added even when a creep times out, and in that case its field stays 0.
        /// </summary>
        private void FindFrontSensorEdge(int slotNo)
        {
            Cass.Move(0.001);
            Cass.MoveToSlotLoad(slotNo);
            Env.Report.WriteLine("Front = " + Cass.TabSensorFront.ToString()
                + ", Back = " + Cass.TabSensorBack.ToString());
            Measurements ms = new Measurements();
            // Uses a 12-hour clock, so the tt field carries the AM or PM marker.
            ms.TimeStamp = DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff tt");
            ms.slotNo = slotNo + 1;
            ms.slotPos = Cass.CurrentPosition * 1000; //mm
            CreepTilFalse(ref ms);
            CreepTilTrue(ref ms);
            meas.Add(ms);            
        }

        /// <summary>
        /// Steps forward 0.025 mm at a time until the front sensor clears, for at most 200 steps (5
        /// mm). The distance is recorded before adding the current step, so clearing on the first
        /// step records 0. If the sensor never clears, dropOut keeps its default of 0 and the test fails.
        /// </summary>
        private void CreepTilFalse(ref Measurements ms)
        {
            double step = 0.000025;
            double tot = 0.0;
            for (int i = 0; i < 200; i++)
            {
                Cass.MoveRelative(step);

                // The sensor is read after every step, and the 100 ms pause follows only the steps
                // where it is still true.
                if (!(Cass.TabSensorFront))
                {
                    ms.dropOut = tot * 1000;
                    Env.Report.WriteLine(String.Format("FrontDropOut = {0:0.00}", ms.dropOut));
                    return;
                }
                tot += step;
                Env.Sleep(100);
            }
            Env.Report.WriteLine("Front sensor did not clear.");
            testPassed = false;
            
        }

        /// <summary>
        /// Steps back by the same 0.025 mm until the front sensor reads true again. The absolute
        /// travel is the backlash, for example a return on the 5th step gives 4 x 0.025 = 0.10 mm.
        /// If the sensor never returns within 200 steps, backlash stays 0 and the test fails.
        /// </summary>
        private void CreepTilTrue(ref Measurements ms) 
        {
            // The negative step reverses the direction, so tot becomes negative; Math.Abs below
            // turns it into a positive backlash.
            double step = -0.000025;
            double tot = 0.0;
            for (int i = 0; i < 200; i++)
            {
                Cass.MoveRelative(step);

                if (Cass.TabSensorFront)
                {
                    ms.backLash = Math.Abs(tot * 1000);
                    Env.Report.WriteLine(String.Format("FrontReturn = {0:0.00}", ms.backLash));
                    return;
                }
                tot += step;
                Env.Sleep(100);
            }
            Env.Report.WriteLine("Front sensor did not return.");
            testPassed = false;
        }

        /// <summary>
        /// Writes one row per measurement to each CSV, formatted to two decimals; it is called from
        /// Run's finally block, so it also runs after a failure.
        /// </summary>
        public void OutputData()
        {
            foreach (Measurements m in meas)
            {
                SW2.WriteLine("{0},{1},{2:0.00},{3:0.00},{4:0.00}", m.TimeStamp, m.slotNo, m.slotPos, m.dropOut, m.backLash);
                SW1.WriteLine("{0},{1:0.00}", m.slotNo, m.backLash);
            }
           
        }
    }
}
