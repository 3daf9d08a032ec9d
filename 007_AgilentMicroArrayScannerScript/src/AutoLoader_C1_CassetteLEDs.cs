/*
 * Runs a cassette LED check that the operator verifies by eye. After a yes/no prompt, it steps the
 * cassette through its LED modes, then sets all 24 slot annunciators to a series of steady and
 * blinking colours, and asks whether the LEDs looked right. A no at either prompt fails the test.
 * Only a no at the second prompt asks for a typed reason, which replaces "Verified" in the report
 * and summary lines; a no at the first leaves the reason empty. The report is closed in finally.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using LEDModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette.LEDModes;

//Insert further using statements here as required

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_C1_CassetteLEDs
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private CassetteClass Cas;
        private HWTestLibSupport HTLS;

        private string outputFolder = "";

        /// <summary>
        /// Holds the answer to the last prompt shown, which decides the reported result.
        /// </summary>
        private bool testPassed = true;
        
        private void SetTestParams()
        {
        }

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
            Cas = Instr.Cassette;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
		}

		public void Run()
		{
            string reason = "";
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoLoader Test C1: Cassette LEDs.");
            Env.Report.WriteLine("-");
            HTLS.SetupReport(ref outputFolder,
                "AutoLoader", 
                "LEDTest", 
                "Cassette LED");
            HTLS.ReportSectionHeader("LED Test");
            
            SetTestParams();
            try
            {
                // Declining here skips the LED sequence and reports Fail with an empty reason.
                testPassed = Env.InputYn.ShowYnDialog("Ready to proceed with Cassette LED test?",true);
                if (testPassed)
                {
                    AcquireData();
                    testPassed = Env.InputYn.ShowYnDialog("Did the LEDs operate correctly?", true);
                    if (!testPassed)
                    {
                        reason = Env.Input.ShowDialog("Failure reason");
                    }
                }
                HTLS.WriteReportResult(String.Format("CassetteLEDTest: {0} [= Verified] [{1}]", testPassed ? "Verified" : reason, testPassed ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("CassetteLEDTest: {0} [= Verified] [{1}]", testPassed ? "Verified" : reason, testPassed ? "Pass" : "Fail"));
                Env.ScriptResult = testPassed ? "Pass" : "Fail";
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Sets the modes Active, Idle, Active and Pending with 200 ms between each, then runs the
        /// colour sequence.
        /// </summary>
        public void AcquireData()
        {
            Cas.SetLedMode(LEDModes.LEDModeActive);
            Env.Sleep(200);
            Cas.SetLedMode(LEDModes.LEDModeIdle);
            Env.Sleep(200);
            Cas.SetLedMode(LEDModes.LEDModeActive);
            Env.Sleep(200);
            Cas.SetLedMode(LEDModes.LEDModePending);
            Env.Sleep(200);
            Intensity();
        }

        #region Intensity

        public void Intensity()
        {
            Env.Report.WriteLine("Intensity Testing");

            // Each call holds its colour for 4 s, so the ten calls take about 40 s; yellow uses
            // equal red and green values.
            SetColor("Off", 0, 0, 0, false);
            SetColor("Blue", 0, 0, (192 + 4), false);
            SetColor("Flash blue", 0, 0, (192 + 4), true);
            SetColor("Yellow", (224 + 4), (224 + 4), 0, false);
            SetColor("Flash yellow", (224 + 4), (224 + 4), 0, true);
            SetColor("Green", 0, (224 + 4), 0, false);
            SetColor("Flash green", 0, (224 + 4), 0, true);
            SetColor("Red", (192 + 4), 0, 0, false);
            SetColor("Flash Red", (192 + 4), 0, 0, true);
            SetColor("Off", 0, 0, 0, false);

        }

        /// <summary>
        /// Applies the same colour and blink setting to annunciators 0 to 23, then waits dt ms once
        /// for the whole bank, not once per LED.
        /// </summary>
        private void SetColor(string name, int R, int G, int B, bool blink)
        {
            int dt = 4000;
            Env.Report.WriteLine("    " + name);
            for (int i = 0; i < 24; i++)
                Cas.SetLEDAnnuciator(i, R, G, B, blink);
            Env.Sleep(dt);
        }
        #endregion


    }
}
