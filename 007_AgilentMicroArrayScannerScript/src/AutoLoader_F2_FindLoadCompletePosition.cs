/*
 * Finds the loader's LoadComplete position as the point where its following error rises to twice a
 * measured baseline. Run checks that a holder is in slot 1, loads it, moves the slow stage to
 * CassetteLoad and averages the following error over five 0.1 mm steps. It then steps left until
 * the threshold is reached, backs off to the right, steps left again, and averages the two
 * positions. The loader is homed and the slide ejected before the result is judged, and only a
 * value from 107 to 109 mm is stored and saved to the config; the finally block turns the outcome
 * into Pass, Fail or Aborted.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_F2_FindLoadCompletePosition
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private CassetteClass Cass;
        private SlowStageClass SS;
        private LoaderClass Loader;
        /// <summary>
        /// The report object is static, so every instance of this class shares it, and Setup
        /// replaces it each time it runs.
        /// </summary>
        static private HWTestLibSupport HTLS;
        private string outputFolder = "";

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Cass = Instr.Cassette;
            SS = Instr.SlowStage;
            Loader = Instr.Loader;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;

        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Autoloader Test: Find LoadComplete position");
            Env.Report.WriteLine("-");

            string subsystemname = "Autoloader";

            HTLS.SetupReport(ref outputFolder, subsystemname, "Find LoadComplete Position", "Find LoadComplete Position");
            Env.Report.WriteLine("OutputFolder =  " + HTLS.OutputFolder);
            HTLS.WriteLine("");

            bool exception = false;
            string exceptionmessage = string.Empty;

            List<int> ErrorCode = new List<int>();

            // Step size in millimetres; each move divides it by 1000 because the loader moves in
            // metres.
            double moveStepSize = 0.1 ; // in mm

            try
            {
                // Declining here sets the shared TestAborted flag, and the finally block then
                // reports Aborted, not Pass.
                if (!Env.InputYn.ShowYnDialog("Please insert a slide holder into slot 1\r\nOnce ready, press YES to start the testing", true))
                {
                    HTLS.WriteLine("User cancelled test!");
                    // Returning here still runs the finally block, which reports the test as
                    // aborted.
                    HWTestLibSupport.TestAborted = true;
                    return;
                }

                if (!Cass.IsSlidePresent(0))
                {
                    Env.InputYn.ShowYnDialog("No slide has been deteced in slot 1", false);
                    HTLS.WriteLine("Detected no slide in slot 1!");
                    HWTestLibSupport.TestAborted = true;
                    return;
                }


                // Slot 1 is slot index 0 for IsSlidePresent but SlotClass(1) here.
                uint timeout = 10000;



                //Load Slide

                SlotClass fromSlot = new SlotClass(1);


                Env.Report.WriteLine("Starting load slide from slot 1 ...");
                Instr.LoadSlide(ErrorCode, fromSlot, true, timeout);
                Env.Report.WriteLine("Load Slide completed.");

                Env.Report.WriteLine(String.Format("Current Loader position: {0}", Loader.CurrentPosition));

                Env.Report.WriteLine("Move Loader to position 107mm.");
                // 0.1064 m is 106.4 mm, the starting point for the stepping below.
                Loader.Move(0.1064);

                Env.Report.WriteLine(String.Format("Current Loader position: {0}", Loader.CurrentPosition));

                double readingSum;



                //Use slow stage to pull the slide to its CassetteLoad position
                Env.Report.WriteLine("Move SlowStage to CassetteLoad position.");
                SS.Move(SS.Position((int)UtilLib.Lexicon.Motor.SlowStage.Positions.CassetteLoad));

                double initErrorAvg = 0;
                // The baseline is taken over five steps of 0.1 mm each, so the loader has already
                // moved 0.5 mm when stepping starts.
                for (int i = 0; i < 5; i++)
                {
                    Loader.MoveRelative(moveStepSize / 1000);
                    initErrorAvg += Loader.MaxFollowingError;
                }
                double initialError = initErrorAvg / 5;
                Env.Report.WriteLine(String.Format("Noted the initial value of Loader MaxFollowingError (average of 5 left moves at {0}mm step): {1}", moveStepSize, initialError));

                Env.Report.WriteLine(String.Format("Current Loader position: {0}", Loader.CurrentPosition));

                // The threshold is twice the baseline: a baseline of 3 gives 6.
                double testThreshold = initialError * 2;

                Env.Report.WriteLine(String.Format("Left move Loader at {0}mm step utill MaxFollowingError rises above the test threshold {1} (twice the initial value)....", moveStepSize, testThreshold));

                // This loops until the error reaches the threshold, and stops with a failure once
                // the loader passes the allowed range.
                while (Loader.MaxFollowingError < testThreshold)
                {
                    Loader.MoveRelative(moveStepSize / 1000);

                    Env.Report.WriteLine(String.Format("Current Loader MaxFollowingError value: {0}", Loader.MaxFollowingError));

                    // The check runs in millimetres: it throws once the position passes 109.1 mm.
                    if ((Loader.CurrentPosition * 1e3) - 0.1 > 109)
                    {
                        throw new Exception(String.Format("Loader passed the allowed range without MaxFollowingError reaching the test threshold {0}", testThreshold));
                    }
                }

                // readingSum holds the first position here and the sum of both readings after the
                // second approach.
                readingSum = Loader.CurrentPosition;

                Env.Report.WriteLine(String.Format("Got the 1st reading of Loader position when the MaxFollowingError reached the test threshold: {0}", readingSum));

                Env.Report.WriteLine(String.Format("Right move Loader at {0}mm step utill MaxFollowingError drops below the test threshold...", moveStepSize));

                // Backing off until the error falls, then stepping in again, gives a second
                // reading taken from the same side.
                while (Loader.MaxFollowingError >= testThreshold)
                {
                    Loader.MoveRelative(-moveStepSize / 1000);

                    Env.Report.WriteLine(String.Format("Current Loader MaxFollowingError value: {0}", Loader.MaxFollowingError));
                }

                Env.Report.WriteLine(String.Format("Current Loader position: {0}", Loader.CurrentPosition));

                Env.Report.WriteLine(String.Format("Left move Loader at {0}mm step utill MaxFollowingError rises above the test threshold again....", moveStepSize, testThreshold));

                while (Loader.MaxFollowingError < testThreshold)
                {
                    Loader.MoveRelative(moveStepSize / 1000);

                    Env.Report.WriteLine(String.Format("Current Loader MaxFollowingError value: {0}", Loader.MaxFollowingError));

                }

                readingSum += Loader.CurrentPosition;

                Env.Report.WriteLine(String.Format("Got the 2nd reading of Loader position when the MaxFollowingError reached the test threshold: {0}", Loader.CurrentPosition));

                // For example, readings of 0.1082 m and 0.1084 m average 0.1083 m, which is 108.3
                // mm, minus 0.1 mm gives 108.2 mm.
                double loadCompletePos = ((readingSum / 2) * 1e3) - 0.1; // offset 100 um for the back alignment of slide holder

                Env.Report.WriteLine(String.Format("Detected LoadComplete position : {0}mm", loadCompletePos));

                // Bounds are inclusive and in millimetres.
                bool isLoadComplPosOk = loadCompletePos >= 107 && loadCompletePos <= 109;

                Env.Report.WriteLine("Move SlowStage to the CassetteClear position.");
                // The slow stage is cleared and the loader homed before the eject, whether or not
                // the position is within range.
                SS.Move(SS.Position((int)UtilLib.Lexicon.Motor.SlowStage.Positions.CassetteClear));


                Env.Report.WriteLine("Home the Loader and set to Hold mode");
                Loader.Home();
                Loader.Hold();


                //Eject the slideholder
                Env.Report.WriteLine("Starting eject slide...");
                Instr.EjectSlide(ErrorCode, fromSlot, timeout);
                Env.Report.WriteLine("Eject Slide completed");

                if (isLoadComplPosOk)
                {
                    Env.Report.WriteLine(String.Format("Updating the current Loader's LoadComplete flash value ({0}) with the new value ({1})",
                    Loader.Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete) * 1e3, loadCompletePos));


                    // SetPosition takes metres, so the millimetre result is divided by 1000 before
                    // it is copied into the config and saved.
                    Loader.SetPosition((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete, loadCompletePos / 1000);
                    Config configParams = ScannerMgr.ConfigMgr.InstrumentConfig;
                    Loader.UpdateConfigParams(configParams);
                    ScannerMgr.ConfigMgr.SaveInstrumentConfig();
                    Env.InputYn.ShowYnDialog("To use the updated flash value, you need to disconnect and reconnect the scanner.", false);
                }
                else
                {
                    // An out-of-range result is not thrown; setting this flag makes the finally
                    // block report Fail.
                    exception = true;
                    Env.Report.WriteLine(String.Format("Detected LoadComplete position {0} is not in the allowed range [107 mm ~ 109 mm]", loadCompletePos));
                }
            }
            catch (Exception x)
            {
                exception = true;
                exceptionmessage = string.Format("Find LoadComplete position test failed to execute: {0}", x.Message);
                Env.Report.WriteLine(exceptionmessage);
                HTLS.WriteLine(exceptionmessage);

            }
            finally
            {
                // Fail takes priority over Aborted, and Pass is reported only when neither was
                // set.
                if (exception)
                {
                    Env.ScriptResult = "Fail";
                    HTLS.WriteReportResult("Find LoadComplete Position Test [Fail]");
                }
                else if (HWTestLibSupport.TestAborted)
                {
                    Env.ScriptResult = "Aborted";
                }
                else
                {
                    Env.ScriptResult = "Pass";
                    HTLS.WriteReportResult("Find LoadComplete Position Test [Pass]");
                }
                // The report is closed on every path, including the early returns after a cancel
                // or a missing slide.
                HTLS.CloseReport();
                Env.Report.WriteLine("Script Finished");
            }
        }
    }
}
