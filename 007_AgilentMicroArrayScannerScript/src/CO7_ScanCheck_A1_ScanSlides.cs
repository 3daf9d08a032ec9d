/*
 * Runs an autoloader scan marathon: each slide present in the 24-slot cassette is scanned once per
 * cycle, and the test level sets the number of cycles. Run opens the HWTestLibSupport report and a
 * timestamped CSV in its output folder, initializes the instrument and calibrates the cassette
 * positions. It then loops over cycles and slots, starting a scan-slot workflow for each slide and
 * waiting for it. Each slide gets a CSV row closed by RecordEndOfLoop with stage following errors,
 * plus a Pass or Fail report line. OnWFExit serves both the initialize and the scan workflows, and
 * the finally block compares the totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Agilent.MicroArrayScanner.UtilLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon;
using Agilent.MicroArrayScanner.SystemLib;

using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.Script
   {
    public class CO7_ScanCheck_A1_ScanSlides
        {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        CassetteClass Cass;

        /// <summary>
        /// Static, so the instance made in each Setup replaces the one held for every other
        /// instance of this class.
        /// </summary>
        private static HWTestLibSupport HTLS;
        private ScanSlotWf wfScanSlot;
        private ScannerWorkflow wfInitInstr;
        private string outputFolder = "";
        private StreamWriter ScanResults;
        private int NumberOfCycles;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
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

        private void SetTestParams()
            {
            // Test level 2 gives 10 cycles, level 3 gives 100, and level 1 or any other level
            // gives 1.
            switch (Env.TestLevel)
                {
                default:
                    NumberOfCycles = 1;
                    break;

                case 1:
                    NumberOfCycles = 1;
                    break;
                case 2:
                    NumberOfCycles = 10;
                    break;
                case 3:
                    NumberOfCycles = 100;
                    break;
                }
            // Writes through HTLS, so the report must already be open; Run calls this after
            // SetupReport.
            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of scan cycles: {1}", Env.TestLevel, NumberOfCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of scan cycles: {1}", Env.TestLevel, NumberOfCycles));
            }

        public void Run()
            {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Autoloader Test: Scan Slides");
            Env.Report.WriteLine("-");

            String FIDO = "CO7-ScanCheck";
            String testScript = "Scan Slide Sequence";
            String testPlan = "Scan Slide Sequence";

            // outputFolder is passed by ref and then used for the CSV path, so this call must come
            // before the StreamWriter is created.
            HTLS.SetupReport (ref outputFolder, FIDO, testScript, testPlan);
            Env.Report.WriteLine("OutputFolder =  " + HTLS.OutputFolder);

            SetTestParams();

            ScanResults = new StreamWriter(outputFolder + @"\" + "Complete-" + Globals.TimeStamp() + ".csv");
            Stopwatch watch = new Stopwatch();

            int totalExpected = 0;
            int totalPasses = 0;
            // Slot indices 0 to 23 cover the 24 cassette slots; the count times NumberOfCycles
            // gives the expected scans, for example 20 slides at level 2 give 200.
            for (int iSlotNum = 0; iSlotNum <= 23; iSlotNum++)
                {
                    if (Cass.IsSlidePresent(iSlotNum))
                        {
                        totalExpected ++;
                        }
                }

             totalExpected = totalExpected * NumberOfCycles;

            int cycleNum = 0;
            int slideNum = 0;
            try
                {
                Env.InputYn.ShowYnDialog("Please leave at least 1 empty slot to enable successful instrument initialization.", false);

                // The position table runs from 1 to 24 while IsSlidePresent takes 0 to 23, hence
                // slideNum-1 in the slide loop.
                int FirstPosTableIndex     = 1;
                int MaximumPosTableIndex  = 24;
                Env.Report.WriteLine("Scan Slide Sequence (homing stages):");
                List<int> badPositionIndices = new List<int>();

                Env.Report.WriteLine("Initializing Instrument");
                wfInitInstr = new InitializeWf(ScannerMgr);
                Env.Report.WriteLine("Starting initialize instrument...");
                wfInitInstr.Start(OnWFExit);
                Env.Report.WriteLine("Waiting for completion of initialize instrument workflow...");
                // 240000 ms is 4 minutes; the initialize result reaches ScriptResult only through
                // OnWFExit.
                wfInitInstr.WaitForCompletion(240000);

                Env.Report.WriteLine("Calibrating Cassette Slots ...");
                Instr.CalibrateCassettePositions(badPositionIndices);

                //Recommend test be run with all cassette slots filled.
                Env.InputYn.ShowYnDialog("Please ensure all 24 slots are filled with slides for this Scan Check Marathon.", true);

                // Recounted after the user has been asked to fill all slots, so the expected total
                // reflects the slides loaded now rather than before initialization.
                totalExpected = 0;
                for (int iSlotNum = 0; iSlotNum <= 23; iSlotNum++)
                    {
                    if (Cass.IsSlidePresent(iSlotNum))
                        totalExpected++;
                    }
                totalExpected = totalExpected * NumberOfCycles;

                // The header names the columns; each slide row starts with the time cell, and
                // RecordEndOfLoop appends the three following-error values.
                ScanResults.WriteLine (FIDO + " Report. " + DateTime.Now.ToString("MM.dd.yyyy hh:mm:ss") );
                ScanResults.WriteLine("Time, Slide Number, Loop Number,Sequence Actions,,,,,,,,,,,,,Following Errors,Slow Stage, Cass, Loader");
                bool abortTest = false;
                for (cycleNum = 1; cycleNum <= NumberOfCycles && !abortTest; cycleNum++)
                    {
                     for (slideNum = FirstPosTableIndex; slideNum <= MaximumPosTableIndex; slideNum++)
                        {
                        // A stop request ends the slide loop, and abortTest then ends the cycle
                        // loop, so no further slides are scanned.
                        if (Env.StopRequested)
                            {
                            abortTest = true;
                            break;
                            }
                        try
                            {
                                if (Cass.IsSlidePresent(slideNum-1))
                                    {
                                    // The stopwatch times one slide and is reset after
                                    // RecordEndOfLoop on both the success path and the failure
                                    // path.
                                    watch.Start ();
                                    ScanResults.Write ("Time: " + DateTime.Now.ToString("hh:mm:ss")+ ",");

                                    SlotClass locSlot = new SlotClass (slideNum);
                                    // Every slide uses this same named protocol.
                                    locSlot.ScanProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-SmallCenter_3um");
                                    Env.Report.WriteLine("Starting scan slot workflow...");
                                    wfScanSlot = new ScanSlotWf(locSlot, ScannerMgr);
                                    wfScanSlot.Start(OnWFExit);
                                    Env.Report.WriteLine("Waiting for scan slot to finish...");
                                    // Waits up to 600000 ms, which is 10 minutes, per slide; the
                                    // pass count goes up only when the workflow reports a normal
                                    // result.
                                    wfScanSlot.WaitForCompletion(600000);
                                    if (wfScanSlot.WfResult != UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success)
                                        throw new Exception("Scan slot workflow result: " + wfScanSlot.WfResult.ToString());
                                    Env.Report.WriteLine("Finished wait on scan slot exit.");
                                    totalPasses++;
                                    HTLS.WriteReportResult (String.Format ("Scan Slide {0} of cycle {1} [Pass]", slideNum, cycleNum));
                                    RecordEndOfLoop (watch.ElapsedMilliseconds);
                                    watch.Reset ();
                                    }
                            }
                        catch (Exception ex)
                            {
                            // A failed slide is logged and the loop moves on to the next slot;
                            // ScriptResult becomes Fail and totalPasses is not raised.
                            RecordEndOfLoop (watch.ElapsedMilliseconds);
                            watch.Reset ();
                            HTLS.WriteReportResult (String.Format ("Scan Slide {0} of cycle {1} [Fail]", slideNum, cycleNum));
                            ScanResults.WriteLine ("Script Failure: " + ex.Message);
                            Env.Report.WriteLine (ex.Message);
                            Env.ScriptResult = "Fail";
                            }
                        }
                    }

                if (abortTest)
                    {
                    Env.Report.WriteLine("CO7-ScanCheck Test aborted by user.");
                    // "Aborted" replaces any earlier Fail, and the static TestAborted flag is set
                    // on HWTestLibSupport.
                    Env.ScriptResult = "Aborted";
                    HWTestLibSupport.TestAborted = true;
                    }
                }
            catch (Exception ex)
                {
                HTLS.WriteReportResult(String.Format("Scan Slide Unknown Cause) [Fail]", slideNum, cycleNum));
                ScanResults.WriteLine("Script Failure: " + ex.Message);
                Env.Report.WriteLine(ex.Message);
                Env.ScriptResult = "Fail";
                }
            finally
                {
                // Pass only when totalPasses equals totalExpected: with 24 slides over 10 cycles,
                // 239 passes against 240 expected gives Fail.
                HTLS.WriteReportResult(String.Format("Total Scans Completed: {0} [Expected: {1}] [{2}]", totalPasses , totalExpected, (totalPasses == totalExpected)? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Total Scans Completed: {0} [Expected: {1}] [{2}]", totalPasses , totalExpected, (totalPasses == totalExpected)? "Pass" : "Fail"));
                // The HTLS report is closed before the CSV writer, and both close even when an
                // exception ended the loop.
                HTLS.CloseReport();
                ScanResults.Close ();
                Env.Report.WriteLine("Script Finished");
                }
            }

        private void RecordEndOfLoop (long ms)
            {
            // Joins the maximum following errors of the slow stage, the cassette and the loader
            // into comma-separated cells that end the current CSV row.
            String Line = Instr.SlowStage.MaxFollowingError.ToString() + "," + Cass.MaxFollowingError.ToString() + "," + Instr.Loader.MaxFollowingError.ToString();
            ScanResults.WriteLine (Line);
            // Integer division drops the fraction, so 95500 ms prints as 95 seconds.
            Env.Report.WriteLine ("Elapsed Time = " + ms/1000 + " seconds." );
            }

        protected void OnWFExit(ScannerWorkflow wf)
            {
            try
                {
                // Pass is set only if no earlier step has set Fail, so one failed workflow keeps
                // the result at Fail for the rest of the run.
                if (Env.ScriptResult != "Fail")
                    Env.ScriptResult = "Pass";
                string resultString = wf.WfResult.ToString();
                Env.Report.WriteLine(string.Format("TestScanSlot workflow completed.  Activity result code = {0}", resultString));

                if (wf.WfResult != UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success)
                    {
                    Env.ScriptResult = "Fail";
                    }
                }
            catch (Exception ex)
                {
                Env.Report.WriteLine(ex.Message);
                }
            }
        }
}
