/*
 * Runs the two-pass cassette slot check as a standalone test and appends a legend explaining the
 * symbols to both the detailed and the summary report. Setup stores the environment and creates
 * the HTLS report helper. Run then reads every slot with SetCassetteLedSensors(true) and expects
 * all of them empty. It reads them again with SetCassetteLedSensors(false) and expects all of them
 * present. The overall flag is reset at the start of Run and set from both passes. The finally
 * block switches the sensors back on before closing the report.
 */
using System;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Script module.
	/// </summary>
    public class AutoLoader_B1_CassetteSlotSensors
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        CassetteClass Cass;
        LoaderClass Ldr;
        DSPTraceClass DSPTrace;
        HWTestLibSupport HTLS;

        private string outputFolder = "";
        int numCycles = 10;
        /// <summary>
        /// Reset to true at the start of each Run and then overwritten from both passes, so an
        /// earlier run on the same instance does not affect the result.
        /// </summary>
        bool testPassed = true;

        public AutoLoader_B1_CassetteSlotSensors()
        {}

        /// <summary>
        /// Stores the environment and instrument handles and builds the report helper with the
        /// serial number, make and model; Run uses Cass, Env and HTLS, so this must be called
        /// first.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Cass = Instr.Cassette;

            Ldr = Instr.Loader;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Sets test parameters based on test level.
        /// </summary>
        private void SetTestParams()
        {
            // Level 2 gives 10 cycles; level 1 and every other level give 1. The count is written
            // into the open report, so SetupReport must already have run.
            switch (Env.TestLevel)
            {
                case 1:
                    numCycles = 1;
                    break;

                case 2:
                    numCycles = 10;
                    break;

                default:
                    numCycles = 1;
                    break;
            }

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test cycles: {0}", numCycles));
        }

        public void Run()
        {
            // These flags are locals, so each Run starts with both passes assumed to pass until a
            // slot reading contradicts them.
            bool test1Pass = true;
            bool test2Pass = true;

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Autoloader Test B1: Cassette Slot Sensors.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "Autoloader", "Cassette Slot Sensor", "Cassette Slot Sensor Test");

            try
            {
                Env.Report.WriteLine("Running cassette slot sensor test...");
                testPassed = true;

                string slotSensorStr = "";

                HTLS.ReportSectionHeader("Slot Sensor Test");
                Cass.SetCassetteLedSensors(true);
                // Blocks the calling thread for one second after the sensors are switched on,
                // before the first slot is read.
                Thread.Sleep(1000);
                // One character per slot: '-' means not detected and 'X' means detected; any 'X'
                // fails AllEmpty, so four slots reading "--X-" report Fail.
                for (int slotIndex = 0; slotIndex < CassetteClass.NumSlots; slotIndex++)
                {
                    if (Cass.IsSlidePresent(slotIndex))
                    {
                        slotSensorStr += "X";
                        test1Pass = false;
                    }
                    else
                    {
                        slotSensorStr += "-";
                    }
                }

                HTLS.WriteReportResult(String.Format("AllEmpty: {0} [= All -] [{1}]", slotSensorStr, test1Pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("AllEmpty: {0} [= All -] [{1}]", slotSensorStr, test1Pass ? "Pass" : "Fail"));

                slotSensorStr = "";
                Cass.SetCassetteLedSensors(false);
                Thread.Sleep(1000);
                // With the sensors off every slot must read present; a '-' at any index marks that
                // slot and clears test2Pass.
                for (int slotIndex = 0; slotIndex < CassetteClass.NumSlots; slotIndex++)
                {
                    if (Cass.IsSlidePresent(slotIndex))
                    {
                        slotSensorStr += "X";
                    }
                    else
                    {
                        slotSensorStr += "-";
                        test2Pass = false;
                    }
                }

                HTLS.WriteReportResult(String.Format("AllFilled: {0} [= All X] [{1}]", slotSensorStr, test2Pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("AllFilled: {0} [= All X] [{1}]", slotSensorStr, test2Pass ? "Pass" : "Fail"));

                HTLS.WriteSummaryLine("");
                HTLS.WriteLine("");

                // The note is wrapped in italics here and in bold when it is written, so it
                // appears bold italic; the other legend lines are bold only.
                string tmpStr = HTLS.FormatHTMLFontStyle("NOTE: All slide holders must be removed from cassette for the test to pass",
                    HWTestLibSupport.HTMLFontStyles.Italics);
                HTLS.WriteSummaryLine(HTLS.FormatHTMLFontStyle(tmpStr, HWTestLibSupport.HTMLFontStyles.Bold));
                HTLS.WriteLine(HTLS.FormatHTMLFontStyle(tmpStr, HWTestLibSupport.HTMLFontStyles.Bold));

                tmpStr = HTLS.FormatHTMLFontStyle("Key: '-' = sensor beam detected (path not blocked) , "
                                                           + "'X' = sensor beam blocked", HWTestLibSupport.HTMLFontStyles.Bold);
                HTLS.WriteSummaryLine(tmpStr);
                HTLS.WriteLine(tmpStr);

                tmpStr = HTLS.FormatHTMLFontStyle("Any 'X' in the AllEmpty test indicates a slide holder present or a sensor or control circuit failure",
                        HWTestLibSupport.HTMLFontStyles.Bold);
                HTLS.WriteSummaryLine(tmpStr);
                HTLS.WriteLine(tmpStr);

                tmpStr = HTLS.FormatHTMLFontStyle("Any '-' in the AllFilled test indicates a sensor or control circuit failure",
                    HWTestLibSupport.HTMLFontStyles.Bold);
                HTLS.WriteSummaryLine(tmpStr);
                HTLS.WriteLine(tmpStr);
                HTLS.WriteSummaryLine("");

                // Assignment rather than AND, so the result depends only on this run's two passes;
                // & evaluates both flags.
                testPassed = test1Pass & test2Pass;
                Env.ScriptResult = (testPassed) ? "Pass" : "Fail";
            }
            finally
            {
                // The sensors are switched back on before the report closes, on normal and on
                // exceptional exit.
                Cass.SetCassetteLedSensors(true);
                HTLS.CloseReport();
            }
        }
    }
}
