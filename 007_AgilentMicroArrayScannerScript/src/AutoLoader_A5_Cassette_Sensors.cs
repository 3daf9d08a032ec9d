/*
 * Checks the cassette slot sensors in two passes and writes the outcome to the HTML report and to
 * Env.ScriptResult. Setup must run first, because it stores the environment and builds the HTLS
 * report helper and the Cass handle that Run uses. Run switches the cassette sensors on with
 * SetCassetteLedSensors(true) and expects every slot to read empty. It then switches them off and
 * expects every slot to read present. The finally block switches them back on even if a step
 * throws.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Script module.
	/// </summary>
	    public class AutoLoader_A5_Cassette_Sensors
    {
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        LoaderClass Ldr;
        DSPTraceClass DSPTrace;
        CassetteClass Cass;
        HWTestLibSupport HTLS;

        private string outputFolder = "";
        private int NumberOfCycles = 3;
        /// <summary>
        /// Starts true and Run only ANDs into it, so on this instance it stays false once any pass
        /// has failed.
        /// </summary>
        private bool testPassed = true;

        public AutoLoader_A5_Cassette_Sensors()
        {
        }

        public class SensorPos
        {
            public double min;
            public double max;

            /// <summary>
            /// Stores the two positions in ascending order, so the caller may pass them either way
            /// round; for example (5.2, 4.8) gives min 4.8 and max 5.2.
            /// </summary>
            public SensorPos(double pos1, double pos2)
            {
                min = Math.Min(pos1, pos2);
                max = Math.Max(pos1, pos2);
            }
        }

        List<SensorPos> InCass = new List<SensorPos>();
        List<SensorPos> AtPark = new List<SensorPos>();
        List<SensorPos> AtLoaded = new List<SensorPos>();
        List<SensorPos> AtEject = new List<SensorPos>();

        Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();

        private enum SensorMask
        {
            InCassette = 0x1,
            Parked = 0x2,
            Loaded = 0x4,
            RdyToEject = 0x8,
        }    

        #region Setup
        /// <summary>
        /// Caches the instrument subsystems and creates the report helper stamped with the serial
        /// number, make and model; Run depends on every field set here, so this must be called
        /// first.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;

            Instr = ScannerMgr.Instrument;

            Ldr = Instr.Loader;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            Cass = Instr.Cassette;
        }

        /// <summary>
        /// Sets test parameters based on test level.
        /// </summary>
        private void SetTestParams()
        {
            // Level 2 gives 100 cycles; level 1 and any other level give 10. The value goes to
            // both the plain script report and the HTML report.
            switch (Env.TestLevel)
            {
                case 1:
                    NumberOfCycles = 10;
                    break;

                case 2:
                    NumberOfCycles = 100;
                    break;

                default:
                    NumberOfCycles = 10;
                    break;
            }

            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
        }
        #endregion

        /// <summary>
        /// Print the specified object.
        /// </summary>
        private void Print(object obj)
        {
            // ToString is called directly on obj, so a null argument throws
            // NullReferenceException.
            Env.Report.WriteLine(obj.ToString());
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Cassette Sensor Test.");
            Env.Report.WriteLine("-");

            // SetupReport fills outputFolder through ref and opens the report that the finally
            // block closes; SetTestParams must come after it because it writes into that report.
            HTLS.SetupReport(ref outputFolder, "AutoLoader", "Sensors", "Cassette Sensors Test");
            SetTestParams();

            try
            {
                Env.Report.WriteLine("Running Cassette Sensor test...");
                Env.Report.WriteLine("Running cassette slot sensor test...");

                string slotSensorStr = "";
                bool test1Pass = true;
                bool test2Pass = true;

                HTLS.ReportSectionHeader("Slot Sensor Test");
                Cass.SetCassetteLedSensors(true);
                // Gives the slot readings one second to follow the new sensor setting before they
                // are sampled.
                Env.Sleep(1000);
                // Builds one character per slot: '-' when no slide is detected and 'X' when one
                // is; for example, four slots with slot 1 detected give "-X--" and fail AllEmpty.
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
                Env.Sleep(1000);
                // The second pass inverts the expectation: with the sensors switched off every
                // slot must read present, so any '-' clears test2Pass.
                for (int slotIndex = 0; slotIndex < CassetteClass.NumSlots; slotIndex++)
                {
                    if (!Cass.IsSlidePresent(slotIndex))
                    {
                        slotSensorStr += "-";
                        test2Pass = false;
                    }
                    else
                    {
                        slotSensorStr += "X";
                    }
                }

                HTLS.WriteReportResult(String.Format("AllFilled: {0} [= All X] [{1}]", slotSensorStr, test2Pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("AllFilled: {0} [= All X] [{1}]", slotSensorStr, test2Pass ? "Pass" : "Fail"));

                // Non-short-circuit & evaluates both flags, and the result is Pass only when both
                // passes succeeded.
                testPassed &= test1Pass & test2Pass;
                Env.ScriptResult = (testPassed) ? "Pass" : "Fail";
            }
            finally
            {
                HTLS.CloseReport();
                // Runs on every exit path, including after an exception, so the sensors are left
                // switched on once CloseReport has run.
                Cass.SetCassetteLedSensors(true);
            }
        }
    }
}
